/*
 * Registers the candlestick chart widget with the host application and holds the services its
 * views share. When the module is initialized, it resolves each shared service into a static
 * property, skipping any that is already set, so every chart view reads the same instances. It
 * then registers a menu item under the Analysis group whose context names the view type, the
 * region and the default and minimum window sizes. WriteLog relies on OnInitialized having set
 * CommonLogs first.
 */
using CandlestickChart.Views;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace CandlestickChart
{
    public class CandlestickChartModule : IModule
    {
        /// <summary>
        /// These static properties are shared by every chart view and are read directly, for
        /// example in a view's field initializer, so they must be set before any view is built.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IGreeksService GreekServices { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static ILanguageSupport m_objLanguageSupport { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager mainMenuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            // Each null check means a later call to OnInitialized keeps the instances resolved the
            // first time.
            if (QuoteService == null)
            {
                // The quote service is fetched through the global service locator's factory, not
                // through the container provider passed in.
                QuoteService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (CommonLogs == null)
            {
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (GreekServices == null)
            {
                GreekServices = containerProvider.Resolve<IGreeksService>();
            }

            if (SymbolInfoService == null)
            {
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            }

            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            }

            //注册Menu，用于在Display中显示该Widget；
            MenuContext _charterMenuContext = new MenuContext
            {
                WindowTitle = "CandlestickChart",
                WidgetType = MenuGroupItems.ItemAnalysis_CandlestickChart,
                Group = MenuGroup.MenuGroup_Analysis,
                RegionName = "ContentRegionCandlestickChart",
                MenuGroupItemIndex = (int)MenuGroupItems.ItemAnalysis_CandlestickChart,
                ControlName = "CandlestickChart",
                Width = 712,
                Height = 489,
                MinWidth = 437,
                MinHeight = 300,
                Left = 0,
                Top = 0,
                RegionType = typeof(CandlestickChartView),
                MdiChildMaskRegionType = MenuGroupItems.DailyBars.ToString(),
                SingleInstance = false
            };
            // The item index passed here is the same enum value used for MenuGroupItemIndex, so
            // the menu slot and the context agree.
            mainMenuManager.UpdateMenuItem(MenuGroup.MenuGroup_Analysis, (int)MenuGroupItems.ItemAnalysis_CandlestickChart, _charterMenuContext);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>
        /// Chooses the level from the flag: Fatal when bIsException is true, otherwise Info, with
        /// the "[CandlestickChart]" prefix added; for example WriteLog("x") logs
        /// "[CandlestickChart]x" at Info level.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                CommonLogs.Fatal(string.Format("[CandlestickChart]{0}", strMsg));
            }
            else
            {
                CommonLogs.Info(string.Format("[CandlestickChart]{0}", strMsg));
            }
        }

    }
}
