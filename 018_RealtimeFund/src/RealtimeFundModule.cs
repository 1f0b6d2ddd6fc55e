/*
 * Prism module that, when the host initializes it, registers the realtime fund widget in the main
 * menu's widget group and then stores shared services in static properties. Other classes in the
 * widget read those statics; for example, the settings window copies CommonLogs in a static field
 * initializer. OnInitialized must therefore run before those types are first used. Each service is
 * resolved only while its property is still null, so a repeated initialization keeps the first
 * instances.
 */
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using RealtimeFund.Views;
using CommonServiceLocator;

namespace RealtimeFund
{
    public class RealtimeFundModule : IModule
    {
        //容器提供者
        public static IContainerProvider _containerProvider { get; private set; }

        //订单服务类
        public static IOrderService _orderService { get; private set; }

        //系统配置类
        public static IGobalSetting _gobalSetting { get; private set; }

        //行情服务类
        public static IQuoteService _quoteService { get; private set; }

        //日志类
        public static ICommonLogs CommonLogs { get; private set; }
       
        /// <summary>
        /// The logger is assigned first and without a null check, unlike the services below, so a
        /// repeated call replaces it.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            //日志类
            CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // Fetches the manager of the main menu, then registers the widget under menu id 90011.
            // It gets a default size of 752 by 150, a minimum of 147 by 107, and RealtimeFundView
            // as the content placed in the named region.
            IMenuManager menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            //注册组件
            menuManager.UpdateMenuItem(MenuGroup.MenuGroup_Widget, 90011, new MenuContext
            {
                WindowTitle = "RealtimeFund",
                WidgetType = MenuGroupItems.ItemWidget_RealTimeFund,
                Group = MenuGroup.MenuGroup_Widget,
                RegionName = "ContentRegionRealtimeFund",
                ControlName = "RealtimeFund",
                Width = 752,
                Height = 150,
                MinWidth = 147,
                MinHeight = 107,
                Left = 0,
                Top = 0,
                RegionType = typeof(RealtimeFundView)
            });

            if (_containerProvider == null)
            {
                _containerProvider = containerProvider;
            }

            if (_orderService == null)
            {
                _orderService = _containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            if (_gobalSetting == null)
            {
                _gobalSetting = _containerProvider.Resolve<IGobalSetting>();
            }

            if (_quoteService == null)
            {
                // The quote service comes from the global ServiceLocator rather than from the
                // container passed in.
                _quoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
        }
        /// <summary>
        /// Registers no types; the module only resolves services during initialization.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {            
        }
    }
}
