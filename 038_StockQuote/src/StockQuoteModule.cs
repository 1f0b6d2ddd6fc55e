/*
 * Prism module that, in OnInitialized, resolves the log and the quote service into static fields,
 * registers StockQuoteView with the "StockQuoteView" region, and updates the main menu's widget
 * entry with the window's size, limits and mask region.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StockQuote.Views;

namespace StockQuote
{
    /// <summary>
    /// Registers the quote board for its region and its menu entry (ItemWidget_StockQuote), and
    /// holds the quote service and the log that its view model and windows reach statically.
    /// </summary>
    public class StockQuoteModule : IModule
    {
        /// <summary>
        /// Null until OnInitialized runs; anything that reads it earlier gets null.
        /// </summary>
        public static IQuoteService m_objQuoteService;
        private static ICommonLogs commonLogs;

        /// <summary>
        /// Messages written before OnInitialized sets commonLogs are silently dropped. isException
        /// picks Error over Debug.
        /// </summary>
        public static void WriteLog(string message, bool isException = false)
        {
            if (isException)
                commonLogs?.Error(message);
            else
                commonLogs?.Debug(message);
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            commonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            m_objQuoteService = containerProvider.Resolve<IQuoteService>();
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("StockQuoteView", typeof(StockQuoteView));

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The entry is keyed by the widget group and the enum's integer value, and that same
            // integer is stored as MenuGroupItemIndex.
            menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_StockQuote, new MenuContext
            {
                WindowTitle = "StockQuoteView",
                Group = MenuGroup.MenuGroup_Widget,
                WidgetType = MenuGroupItems.ItemWidget_StockQuote,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_StockQuote,
                ControlName = "StockQuoteView",
                Width = 1000,
                Height = 540,
                MinWidth = 320,
                MinHeight = 320,
                RegionType = typeof(StockQuoteView),
                MdiChildMaskRegionType = MenuGroupItems.NewOrderMask.ToString(),
                EnableFilterAccount = true
            });
        }

        /// <summary>
        /// Registers nothing; the module only resolves services, in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
