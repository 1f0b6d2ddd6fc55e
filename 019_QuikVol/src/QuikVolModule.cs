/*
 * Loads the host services this widget needs into static properties and adds a menu entry that
 * opens QuikVolView windows. The services come from the Prism container or the global service
 * locator. Views and view models then read them as QuikVolModule members. OnInitialized must run
 * before any view is constructed or WriteLog is called, since those properties stay null until
 * then. RegisterTypes registers nothing, and WriteLog sends prefixed messages to the shared log.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using QuikVol.Views;

namespace QuikVol
{
    public class QuikVolModule : IModule
    {
        /// <summary>
        /// 共用紀錄檔
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }
        /// <summary>
        /// 報價服務
        /// </summary>
        public static IQuoteService QuoteService { get; private set; }
        /// <summary>
        /// 希臘字母服務
        /// </summary>
        public static IGreeksService GreekServices { get; private set; }
        /// <summary>
        /// 商品資訊
        /// </summary>
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        /// <summary>
        /// 多國語言
        /// </summary>
        public static ILanguageSupport m_objLanguageSupport { get; private set; }
        /// <summary>
        /// 各頁面溝通的平台
        /// </summary>
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        /// <summary>
        /// 下單服務
        /// </summary>
        public static IOrderService OrderService { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager MainMenuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // Each service is resolved only while its property is still null, so a second call to
            // OnInitialized keeps the first instances. Every QuikVolView shares these instances
            // because the properties are static.
            if (QuoteService == null)
            {
                // The quote service comes through the global ServiceLocator and its factory, not
                // through containerProvider like the other services.
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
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
            if (OrderService == null)
            {
                OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            // Adds the entry under the quote menu group, keyed by the integer value of
            // ItemWidget_QuikVol. RegionType ties the entry to QuikVolView. SingleInstance is
            // false.
            MainMenuManager.UpdateMenuItem(MenuGroup.MenuGroup_Quote, (int)MenuGroupItems.ItemWidget_QuikVol, new MenuContext()
            {
                WindowTitle = "QuikVol",
                WidgetType = MenuGroupItems.ItemWidget_QuikVol,
                Group = MenuGroup.MenuGroup_Quote,
                RegionName = $"ContentRegionQuikVol",
                ControlName = "QuikVol",
                Width = 712,
                Height = 489,
                MinWidth = 437,
                MinHeight = 300,
                Left = 0,
                Top = 0,
                RegionType = typeof(QuikVolView),
                MdiChildMaskRegionType = MenuGroupItems.未分類項目.ToString(),
                SingleInstance = false
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }

        /// <summary>
        /// bIsException picks Fatal over Info. Each message gets the "[QuikVol]" prefix, so view
        /// messages read "[QuikVol][QuikVolView]...". This throws if OnInitialized has not yet set
        /// CommonLogs.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                CommonLogs.Fatal($"[QuikVol]{strMsg}");
            }
            else
            {
                CommonLogs.Info($"[QuikVol]{strMsg}");
            }
        }
    }
}
