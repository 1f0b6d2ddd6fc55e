/*
 * When Prism initializes the module, OnInitialized resolves the log, an order service and the
 * symbol service from the container into static properties. It then looks up the main menu's
 * manager and updates the position widget's item with a MenuContext that names PositionView as the
 * window title, control name and region type. The statics stay null until OnInitialized has run,
 * so any code reading them must run after module initialization.
 */
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using PositionModule.Views;

namespace PositionModule
{
    /// <summary>
    /// Prism module of the position grid. It keeps the services that the part's classes reach as
    /// statics (the log, the default order service, the symbol service) and registers the widget
    /// in the main menu.
    /// </summary>
    public class PositionModuleModule : IModule
    {
        /// <summary>
        /// Only OnInitialized assigns these three; the private setters keep other classes from
        /// replacing them.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }

        public static IOrderService OrderService { get; private set; }

        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            // One enum value is both the widget type and, cast to int, the item index; the window
            // opens at 1000 by 400 and has minimums of 400 by 200.
            menuManager.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemTest_PositionModuleView, new MenuContext
            {
                WindowTitle         = nameof(PositionView),
                Group               = MenuGroup.MenuGroup_Widget,
                WidgetType          = MenuGroupItems.ItemTest_PositionModuleView,
                MenuGroupItemIndex  = (int)MenuGroupItems.ItemTest_PositionModuleView,
                ControlName         = nameof(PositionView),
                Width               = 1000,
                Height              = 400,
                MinWidth            = 400,
                MinHeight           = 200,
                RegionType          = typeof(PositionView),
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
