/*
 * Registers the order report widget with the application when the module loads. OnInitialized
 * stores the first container it is given and a log instance from the container's
 * ICommonLogsFactory in static properties, which other code in the module can read. It then
 * updates the report entry in the main menu's widget group with the window title, default and
 * minimum size, and the ReportView type to open. RegisterTypes adds nothing to the container.
 */
using System;
using System.Reflection;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using ReportModule.Views;

namespace ReportModule
{
    public class ReportModule : IModule
    {
        /// <summary>
        /// Set only on the first OnInitialized call; later calls keep the first provider.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }

        public static ICommonLogs CommonLogs { get; private set; }
        
        private static readonly Guid guid = Guid.NewGuid();

        /// <summary>
        /// Notify to you when the module gets initialized in the current Region.
        /// </summary>
        /// <param name="containerProvider">The container that can be use to resolve types.</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {

            // Because both properties are static, they are filled once per process no matter how
            // many times the module initializes.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }
            if (CommonLogs == null)
            {
                var commonLogsFactory = ContainerProvider.Resolve<ICommonLogsFactory>();
                CommonLogs = commonLogsFactory.GetInstance();
            }

            var attr = (Puzzle.Predefine.Domains.Menu.ViewAttribute)Attribute.GetCustomAttribute(typeof(ReportView), typeof(Puzzle.Predefine.Domains.Menu.ViewAttribute));
            var regionManager = containerProvider.Resolve<IRegionManager>();

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The menu manager is looked up by the main menu's name, so the entry below changes
            // the main menu only.
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            // The item index and WidgetType use the same enum value, so both point at the order
            // report item. The window opens at 800 by 400 and cannot be shrunk below 300 by 200.
            menuManager.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemDataReport_OrderReport, new MenuContext
            {
                WindowTitle         = "ReportView",
                Group               = MenuGroup.MenuGroup_Widget,
                WidgetType          = MenuGroupItems.ItemDataReport_OrderReport,
                MenuGroupItemIndex  = (int)MenuGroupItems.ItemDataReport_OrderReport,
                ControlName         = "ReportView",

                Width               = 800,
                Height              = 400,
                MinWidth            = 300,
                MinHeight           = 200,

                RegionType          = typeof(ReportView),
                RegionTypeGroup     = "ReportGroup",
            });
        }

        /// <summary>
        ///  Implement this method to register types, services or views with your container.
        /// </summary>
        /// <param name="containerRegistry"></param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

    }
}
