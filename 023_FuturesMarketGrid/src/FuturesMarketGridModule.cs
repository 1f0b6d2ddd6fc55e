/*
 * Prism module that, once initialized, stores a shared logger and registers FuturesMarketGridView
 * with the region named "FuturesMarketGridView". It then updates the futures market grid entry in
 * the main menu's quote group. The menu context carries the window title, the control name, a
 * default size of 1000 by 540 with a 320 by 320 minimum, and the view type, and it turns on
 * account filtering. RegisterTypes adds nothing to the container, so the logger factory, region
 * manager and menu factory resolved here must already be registered.
 */
namespace FuturesMarketGrid
{
    using FuturesMarketGrid.Views;
    using Prism.Ioc;
    using Prism.Modularity;
    using Prism.Regions;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains.Menu;
    using Puzzle.Predefine.Enum.Menu;
    using Puzzle.Predefine.Interfaces.Menu;

    public class FuturesMarketGridModule : IModule
    {
        /// <summary>
        /// Set in OnInitialized, so static readers get null until Prism has initialized the module.
        /// </summary>
        public static ICommonLogs Logger
        {
            get;
            private set;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            Logger = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("FuturesMarketGridView", typeof(FuturesMarketGrid.Views.FuturesMarketGridView));

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The main menu is looked up by the name the factory reports, not by a fixed string.
            IMenuManager newOrderMenu = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            newOrderMenu.UpdateMenuItem(MenuGroup.MenuGroup_Quote, (int)MenuGroupItems.ItemQuote_FuturesMarketGrid, new MenuContext
            {
                WindowTitle = "FuturesMarketGridView",
                Group = MenuGroup.MenuGroup_Quote,
                WidgetType = MenuGroupItems.ItemQuote_FuturesMarketGrid,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemQuote_FuturesMarketGrid,
                ControlName = "FuturesMarketGridView",
                Width = 1000,
                Height = 540,
                MinWidth = 320,
                MinHeight = 320,
                RegionType = typeof(FuturesMarketGrid.Views.FuturesMarketGridView),
                MdiChildMaskRegionType = MenuGroupItems.NewOrderMask.ToString(),
                EnableFilterAccount = true
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
