using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;

namespace TCoreGreeksService
{
    /// <summary>
    /// Prism module of the Greeks service: registers one GreeksService per container and publishes
    /// the logger that the service writes to.
    /// </summary>
    public class TCoreGreeksServiceModule : IModule
    {
        public static ICommonLogs Logger { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            Logger = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IGreeksService, GreeksService>();
        }
    }
}
