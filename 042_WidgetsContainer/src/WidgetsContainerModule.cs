/*
 * A Prism module that, on initialization, stores shared services in static properties for the rest
 * of the project and registers the WidgetsContainerControl view with the region of the same name.
 * Other classes, such as WidgetListItem and the control view model, read these statics, so those
 * classes are only usable after OnInitialized has run.
 */
using  Puzzle.Interfaces.Infrastructure;
using  Puzzle.Predefine.Enum;
using  Puzzle.Predefine.Interfaces.Culture;
using WidgetsContainer.ViewModels;
using Prism.Ioc;
using Prism.Modularity;
using System;

namespace WidgetsContainer
{
    public class WidgetsContainerModule : IModule
    {

        public static readonly Guid guid = Guid.NewGuid();
        internal static IContainerProvider ContainerProvider { get; private set; }
        internal static ILanguageSupport LanguageSupport { get; private set; }
        internal static ICommonLogs CommonLogs { get; private set; }
        internal static IEventPlatformFactory EventPlatformFactory { get; set; }


        public void OnInitialized(IContainerProvider containerProvider)
        {
            ContainerProvider = containerProvider;

            LanguageSupport = ContainerProvider.Resolve<ILanguageSupport>();
            CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance(CommonLogsTypeEnum.System);
            EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();

            // The MDI library receives the same event platform factory through its own static
            // property.
            WPF.MDI.MdiContainer.EventPlatformFactory = EventPlatformFactory;

            ContainerProvider.Resolve<Prism.Regions.IRegionManager>()
                             .RegisterViewWithRegion("WidgetsContainerControl", typeof(Views.WidgetsContainerControl));

            CommonLogs.Debug(this, $"[OnInitialized] MenuControlModule");
        }



        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

    }
}
