/*
 * When Prism initializes the module, OnInitialized fetches the main menu's manager by the name
 * that the factory itself reports. It then updates the filled-report widget's item with a
 * MenuContext that names FilledReportView as the title, control name and region type.
 */
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using FilledReportModule.Views;

namespace FilledReportModule
{
    /// <summary>
    /// Prism module that registers the filled-report widget in the main menu. It registers nothing
    /// in the container: the widget's view model reaches its services through the service locator.
    /// </summary>
    public class FilledReportModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            // The item index is the enum value cast to int, and the window opens at 900 by 400
            // with minimums of 300 by 200. Unlike the position widget's entry, this one also
            // carries RegionTypeGroup "ReportGroup".
            menuManager.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemTest_FilledReportModuleView, new MenuContext
            {
                WindowTitle         = nameof(FilledReportView),
                Group               = MenuGroup.MenuGroup_Widget,
                WidgetType          = MenuGroupItems.ItemTest_FilledReportModuleView,
                MenuGroupItemIndex  = (int)MenuGroupItems.ItemTest_FilledReportModuleView,
                ControlName         = nameof(FilledReportView),
                Width               = 900,
                Height              = 400,
                MinWidth            = 300,
                MinHeight           = 200,
                RegionType          = typeof(FilledReportView),
                RegionTypeGroup     = "ReportGroup",
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
