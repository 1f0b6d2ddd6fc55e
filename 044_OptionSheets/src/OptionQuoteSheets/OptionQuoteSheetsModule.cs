using OptionSheets;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;

namespace OptionQuoteSheets
{
    /// <summary>
    /// Prism module of the option quote sheet widget: publishes the shared logger, binds the
    /// sheet (OptionSheets.MainControl, created by the container with its services) to its region
    /// and puts its entry in the main menu's quote group. A new sheet asks for its product through
    /// the options class picker.
    /// </summary>
    public class OptionQuoteSheetsModule : IModule
    {
        /// <summary>Set in OnInitialized; the sheet's classes log through it.</summary>
        public static ICommonLogs CommonLogs { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("OptionSheets", typeof(MainControl));

            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager mainMenu = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            mainMenu.UpdateMenuItem(MenuGroup.MenuGroup_Quote, (int)MenuGroupItems.ItemQuote_OptionSheets, new MenuContext
            {
                WindowTitle = "OptionSheets",
                Group = MenuGroup.MenuGroup_Quote,
                WidgetType = MenuGroupItems.ItemQuote_OptionSheets,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemQuote_OptionSheets,
                ControlName = "OptionSheets",
                Width = 1000,
                Height = 600,
                MinWidth = 320,
                MinHeight = 320,
                RegionType = typeof(MainControl),
                MdiChildMaskRegionType = MenuGroupItems.ItemWidget_OptionsSymbolPicker.ToString(),
                EnableFilterAccount = true
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
