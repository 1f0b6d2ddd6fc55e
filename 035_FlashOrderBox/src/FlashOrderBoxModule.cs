/*
 * Prepares the flash order box feature when the Prism module loads. It resolves logging, language,
 * order, quote and account services from the container into static properties, registers the flash
 * order box and number setter views with their named regions, and updates a main-menu entry so the
 * view opens as a topmost child window with maximize turned off. Other classes read these static
 * properties directly, so OnInitialized must have run before any of them is first used.
 */
using FlashOrderBox.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace FlashOrderBox
{
    public class FlashOrderBoxModule : IModule
    {
        /// <summary>
        /// These are static so that windows created outside the container can reach the services.
        /// Each is set at most once, by the first OnInitialized call that finds it null.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ILanguageSupport LanguageSupport { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IAccountService AccountService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Later calls keep the first provider. The region and menu steps below still use the
            // containerProvider argument of the current call.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            if (CommonLogs == null)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (LanguageSupport == null)
            {
                LanguageSupport = ContainerProvider.Resolve<ILanguageSupport>();
            }

            if (OrderService == null)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            if (QuoteService == null)
            {
                QuoteService = ContainerProvider.Resolve<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (AccountService == null)
            {
                AccountService = ContainerProvider.Resolve<IAccountService>();
            }

            var regionManager = containerProvider.Resolve<IRegionManager>();

            regionManager.RegisterViewWithRegion("FlashOrderBoxView", typeof(FlashOrderBoxView));
            regionManager.RegisterViewWithRegion("NumberSetterControl", typeof(NumberSetterControl));


            // The menu manager is fetched by the main menu name. The entry is updated with the
            // group and index given as cast numbers, a size of 300 by 670, a minimum of 300 by
            // 320, maximizing disabled and Topmost set.
            var mainMenuManager = containerProvider.Resolve<IMenuManagerFactory>();
            var orderMenu = mainMenuManager.FetchMenuManager(mainMenuManager.GetMainMenuName());

            orderMenu.UpdateMenuItem((MenuGroup)2000, 2000, new MenuContext
            {
                WindowTitle = "FlashOrderBoxView",
                Group = (MenuGroup)2000,
                WidgetType = (MenuGroupItems)2000,
                MenuGroupItemIndex = 2000,
                ControlName = "FlashOrderBoxView",
                Width = 300,
                Height = 670,
                MinHeight = 320,
                MinWidth = 300,
                RegionType = typeof(FlashOrderBoxView),
                MdiChildTitleRegionType = MenuGroupItems.MdiChildTitle.ToString(),
                MdiChildMaskRegionType = MenuGroupItems.MdiChildTitle.ToString(),
                EnableMaximize = false,
                Topmost = true
            });
        }

        /// <summary>
        /// Registers nothing; every dependency is resolved from the container in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
