/*
 * Wires the order ticket screen into a Prism application once the module loads. OnInitialized
 * stores the container and several services in static properties, so other code can read them
 * without injection. It then places OrderTicketView in its content region and sets the main menu's
 * order-ticket entry to open that view. The statics are null until OnInitialized has run.
 */
using OrderTicket.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace OrderTicket
{
    public class OrderTicketModule : IModule
    {
        /// <summary>
        /// Static and shared across all instances; the setters are private, so only OnInitialized
        /// assigns these.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }

        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each property is filled only while null, so if the module initializes again, the
            // values from the first call are kept.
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
                // This service is fetched through the global service locator, not the container
                // passed in.
                QuoteService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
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
            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            }

            // The region name here must match RegionName in the menu context below, or the menu
            // entry would not find this view.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionOrderTicket", typeof(OrderTicketView));

            var factory = containerProvider.Resolve<IMenuManagerFactory>();
            var mgr = factory.FetchMenuManager(factory.GetMainMenuName());
            // Width equals MinWidth and Height equals MinHeight, so the window opens at its
            // smallest allowed size of 450 by 273. It opens at the top-left corner, stays on top
            // and cannot be maximized.
            mgr.UpdateMenuItem(MenuGroup.MenuGroup_Order, (int)MenuGroupItems.ItemOrder_OrderTicketView, new MenuContext
            {
                WindowTitle = "OrderTicket",
                MenuGroupItemIndex = (int)MenuGroupItems.ItemOrder_OrderTicketView,
                WidgetType = MenuGroupItems.ItemOrder_OrderTicketView,
                Group = MenuGroup.MenuGroup_Order,
                RegionName = "ContentRegionOrderTicket",
                ControlName = "OrderTicket",
                Width = 450d,
                Height = 273d,
                MinWidth = 450d,
                MinHeight = 273d,
                Left = 0,
                Top = 0,
                RegionType = typeof(OrderTicketView),
                EnableMaximize = false,
                MdiChildTitleRegionType = MenuGroupItems.MdiChildTitle.ToString(),
                MdiChildMaskRegionType = MenuGroupItems.MdiChildTitle.ToString(),
                Topmost = true
            });
        }

        /// <summary>
        /// Registers nothing; every type resolved above must already be registered elsewhere.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
