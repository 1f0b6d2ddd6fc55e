/*
 * Prism module that wires the strategy-order widget into the host application. OnInitialized runs
 * once the container is ready. It stores the order, quote, greeks, RTD, account, log and
 * symbol-info services in static properties so that plain classes such as SymbolItem can use them
 * without injection. It then registers StrategyOrderView with its content region and updates the
 * main menu's widget entry so the window can be opened. RegisterTypes adds nothing to the
 * container.
 */
using I4Framework;
using Prism.Modularity;
using Prism.Ioc;
using Prism.Regions;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Menu;
using CommonServiceLocator;
using TCoreAPI;
namespace StrategyOrder
{
    public class StrategyOrderModule : IModule
    {
        /// <summary>
        /// These statics are shared by every instance of the module and only have private setters,
        /// so OnInitialized is the only place that fills them.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IGreeksService GreeksService { get; private set; }
        public static IRTDService RTDService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each service is assigned only while it is still null, so a second initialization
            // keeps the first instances instead of replacing them.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }
            if (OrderService == null)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            if (QuoteService == null)
            {
                // The quote service comes from the global ServiceLocator, while the others are
                // resolved from the container provider passed in.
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
            // The region name here must match the RegionName in the menu context below, because
            // the widget window places the view in that region.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionStrategyOrder", typeof(Views.StrategyOrderView));
            IMenuManagerFactory menu = containerProvider.Resolve<IMenuManagerFactory>();
            // Updates the menu entry for this widget by its group and item index, and supplies the
            // default window size, minimum size and position for the widget.
            menu.FetchMenuManager(menu.GetMainMenuName()).UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_StrategyOrder, new MenuContext
            {
                WindowTitle = "StrategyOrder",
                MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_StrategyOrder,
                WidgetType = MenuGroupItems.ItemWidget_StrategyOrder,
                Group = MenuGroup.MenuGroup_Widget,
                RegionName = "ContentRegionStrategyOrder",
                ControlName = "StrategyOrder",
                Width = 800.0,
                Height = 400.0,
                MinWidth = 300.0,
                MinHeight = 200.0,
                Left = 0.0,
                Top = 0.0,
                RegionType = typeof(Views.StrategyOrderView),
                EnableFilterAccount = false,
                MdiChildMaskRegionType = MenuGroupItems.StrategyOrderMask.ToString()
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
