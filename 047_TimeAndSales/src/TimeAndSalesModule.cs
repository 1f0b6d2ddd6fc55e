/*
 * Registers the time-and-sales widget with the Prism shell when the module initializes. It stores
 * a shared logger, attaches the view to its named region, and fills in the Quote menu entry that
 * opens the widget. The static Logger is used by the view model, so it stays null until
 * OnInitialized has run.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using TimeAndSales.Views;
using Puzzle.Predefine;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Interfaces.Infrastructure;

namespace TimeAndSales
{
    public class TimeAndSalesModule : IModule
    {
        /// <summary>
        /// Set once in OnInitialized. Every log call in the view model goes through it, so those
        /// calls need the module to have initialized first.
        /// </summary>
        public static ICommonLogs Logger { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            
            Logger = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();


            regionManager.RegisterViewWithRegion("TimeAndSalesView", typeof(TimeAndSalesView));

            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The entry lives in the main menu. UpdateMenuItem fills the Quote group slot given by
            // the enum value's integer index, and the context sets an initial window size of 370
            // by 600 and a minimum of 320 by 320.
            IMenuManager menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            menuManager.UpdateMenuItem(MenuGroup.MenuGroup_Quote,
                (int)MenuGroupItems.ItemQuote_TimeAndSales,
                new MenuContext()
                {
                    WindowTitle = nameof(TimeAndSalesView),
                    Group = MenuGroup.MenuGroup_Quote,
                    WidgetType = MenuGroupItems.ItemQuote_TimeAndSales,
                    MenuGroupItemIndex = (int)MenuGroupItems.ItemQuote_TimeAndSales,
                    ControlName = nameof(TimeAndSalesView),
                    Width = 370,
                    Height = 600,
                    MinWidth = 320,
                    MinHeight = 320,
                    RegionType = typeof(TimeAndSalesView),
                    MdiChildTitleRegionType = MenuGroupItems.SymbolSelect.ToString(),
                    MdiChildMaskRegionType = MenuGroupItems.SymbolSelect.ToString()
                });

        }

        /// <summary>
        /// Left empty: the module adds no types of its own to the container.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
