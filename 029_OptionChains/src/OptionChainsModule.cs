/*
 * Prism module that resolves the order, quote, Greeks, RTD, account, log and symbol-info services
 * into static properties that other classes in the module read. It then ties the option chain view
 * to its region and updates its entry in the main menu. Prism calls RegisterTypes, which registers
 * nothing here, before OnInitialized, so every type resolved below must already be registered in
 * the container. Each static property is filled only while it is null, so once it has been set,
 * later initializations keep the existing instance.
 */
using I4Framework;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using OptionChains.Views;
using Prism.Regions;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using CommonServiceLocator;

namespace OptionChains
{
    public class OptionChainsModule : IModule
    {
        /// <summary>
        /// 父容器供应器.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        /// <summary>
        /// 订单服务
        /// </summary>
        public static IOrderService OrderService { get; private set; }
        /// <summary>
        /// 报价服务
        /// </summary>
        public static IQuoteService QuoteService { get; private set; }
        /// <summary>
        /// 希腊值服务
        /// </summary>
        public static IGreeksService GreeksService { get; private set; }
        /// <summary>
        /// 智报服务
        /// </summary>
        public static IRTDService RTDService { get; private set; }
        /// <summary>
        /// 资金服务
        /// </summary>
        public static IAccountService AccountService { get; private set; }
        /// <summary>
        /// The column settings window copies this value into its own static field when that type is
        /// first used, so OnInitialized has to run before then.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        /// <summary>
        /// 初始化模块时调用
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            if (OrderService == null)
            {
                // The order and quote services come from factories rather than from direct
                // registrations. The quote factory is fetched through the CommonServiceLocator
                // global locator instead of the stored container provider.
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            if (QuoteService == null)
            {
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (GreeksService == null)
            {
                GreeksService = ContainerProvider.Resolve<IGreeksService>();
            }
            if (RTDService == null)
            {
                RTDService = ContainerProvider.Resolve<IRTDService>();
            }
            if (AccountService == null)
            {
                AccountService = ContainerProvider.Resolve<IAccountService>();
            }
            if (CommonLogs == null)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (SymbolInfoService == null)
            {
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
            }

            #region 主菜单
            // Region and menu lookups use the method's parameter, not the stored
            // ContainerProvider, so they follow whichever container this call receives.
            IRegionManager regionmanager = containerProvider.Resolve<IRegionManager>();
            // Ties OptionChainsView to the "ContentRegionOptionChains" region, the same name that
            // the menu context below passes as RegionName.
            regionmanager.RegisterViewWithRegion("ContentRegionOptionChains", typeof(OptionChainsView));

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var mainMenuManger = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            // Describes the widget window that the menu item opens: 800 by 600 at the top-left
            // corner, and it cannot be shrunk below 300 by 200.
            var menuContext = new MenuContext
            {
                WindowTitle = "OptionChains",
                MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_OptionChains,
                WidgetType = MenuGroupItems.ItemWidget_OptionChains,
                Group = MenuGroup.MenuGroup_Widget,
                RegionName = "ContentRegionOptionChains",
                ControlName = "OptionChains",
                Width = 800,
                Height = 600,
                MinWidth = 300,
                MinHeight = 200,
                Left = 0,
                Top = 0,
                RegionType = typeof(OptionChainsView),
                MdiChildMaskRegionType = MenuGroupItems.Functions.ToString(),
                EnableFilterAccount = true,
            };
            // Replaces the main menu's widget-group entry at the OptionChains index with this
            // context.
            mainMenuManger.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_OptionChains, menuContext);
            #endregion
        }

        /// <summary>
        /// 注册Module 中提供的类型。
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
