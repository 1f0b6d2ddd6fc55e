using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StrategyMonitor.Views;

namespace StrategyMonitor
{
    /// <summary>
    /// Prism module of the strategy monitor: the services its view model and legs read (kept in
    /// static properties, as they are not built by the container), the view for its region and
    /// the menu entry.
    /// </summary>
    public class StrategyMonitorModule : IModule
    {
        /// <summary>
        /// These stay null until OnInitialized runs. The setters are private, so only this class
        /// assigns them, and a second initialization would replace them.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            // The quote and order services come from their factories; the account and symbol
            // services are resolved directly.
            QuoteService = containerProvider.Resolve<IQuoteServiceFactory>().FetchQuoteService();
            OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            AccountService = containerProvider.Resolve<IAccountService>();
            SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();

            // This region name and the RegionName in the menu context below are the same literal.
            // Keep them equal when renaming either.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionStrategyMonitor", typeof(StrategyMonitorView));
            IMenuManagerFactory menu = containerProvider.Resolve<IMenuManagerFactory>();
            // WindowTitle and ControlName are string literals, not nameof, so renaming
            // StrategyMonitorView leaves them unchanged. No minimum size is set for this widget.
            menu.FetchMenuManager(menu.GetMainMenuName()).UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_StrategyMonitor, new MenuContext
            {
                WindowTitle = "StrategyMonitor",
                MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_StrategyMonitor,
                WidgetType = MenuGroupItems.ItemWidget_StrategyMonitor,
                Group = MenuGroup.MenuGroup_Widget,
                RegionName = "ContentRegionStrategyMonitor",
                ControlName = "StrategyMonitor",
                Width = 800.0,
                Height = 400.0,
                RegionType = typeof(StrategyMonitorView)
            });
        }

        /// <summary>
        /// Nothing is registered here; the services are resolved in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
