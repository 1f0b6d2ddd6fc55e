/*
 * Sets up the strategy settings module when the framework initializes it. It captures the
 * container and caches the order, quote, Greeks, RTD, account, log and symbol-info services in
 * static properties, so other classes in the module can reach them without a container of their
 * own. It then links the strategy setting view to its region and adds that view to the main menu
 * as a single-instance widget. RegisterTypes registers nothing.
 */
using I4Framework;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StrategySetting.Views;
using CommonServiceLocator;
using Puzzle.Predefine.Domains.Services.Order;

namespace StrategySetting
{
    public class StrategySettingModule : IModule
    {
        #region Properties
        /// <summary>
        /// The container is captured on the first initialization and kept static; the service
        /// lookups below resolve through it rather than through the parameter.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }

        /// <summary>訂單服務</summary>
        public static IOrderService OrderService { get; private set; }
        /// <summary>ServiceLocator => 訂閱服務</summary>
        public static IQuoteService QuoteService { get; private set; }
        /// <summary>希臘字母服務</summary>
        public static IGreeksService GreeksService { get; private set; }
        /// <summary>RTDService</summary>
        public static IRTDService RTDService { get; private set; }
        /// <summary>交易帳戶服務</summary>
        public static IAccountService AccountService { get; private set; }
        /// <summary>共用 Logs 服務</summary>
        public static ICommonLogs CommonLogs { get; private set; }
        /// <summary>商品服務</summary>
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        #endregion

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each service is fetched only while its property is still null, so a second
            // OnInitialized call keeps the instances from the first call.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }
            if (OrderService == null) { OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService(); }
            // The quote service is the one exception: it comes from the global ServiceLocator
            // rather than from the captured container.
            if (QuoteService == null) { QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService(); }
            if (GreeksService == null) { GreeksService = ContainerProvider.Resolve<IGreeksService>(); }
            if (RTDService == null) { RTDService = ContainerProvider.Resolve<IRTDService>(); }
            if (AccountService == null) { AccountService = ContainerProvider.Resolve<IAccountService>(); }
            if (CommonLogs == null) { CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance(); }
            if (SymbolInfoService == null) { SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>(); }

            // The region name here must match RegionName in the menu context below, or the menu
            // entry will not show this view.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionStrategySetting", typeof(StrategySettingView));

            // 增加策略設定頁到視窗清單
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // Replaces the widget entry for this item in the main menu: single instance, default
            // size 800x400 with a 300x200 minimum, and no account filter.
            menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName()).
                UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_StrategySetting, new MenuContext()
                {
                    WindowTitle = "StrategySetting",
                    MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_StrategySetting,
                    WidgetType = MenuGroupItems.ItemWidget_StrategySetting,
                    Group = MenuGroup.MenuGroup_Widget,
                    RegionName = "ContentRegionStrategySetting",
                    ControlName = "StrategySetting",
                    
                    Top = 0,
                    Left = 0,
                    Height = 400,
                    MinHeight = 200,
                    Width = 800,
                    MinWidth = 300,
                    RegionType = typeof(StrategySettingView),
                    EnableFilterAccount = false,
                    SingleInstance = true,
                });
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
