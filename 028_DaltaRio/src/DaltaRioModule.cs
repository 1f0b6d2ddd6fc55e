/*
 * The static constructor builds the factory and the default DaltaRio once and runs Initialize on
 * it. RegisterTypes then puts those same two objects into the Prism container.
 */
using Puzzle.Predefine.Interfaces.Services.PositionService;
using Prism.Ioc;
using Prism.Modularity;
using CommonServiceLocator;

namespace DaltaRio
{
	/// <summary>
	/// 部位服務模組初始化
	/// </summary>
	public class DaltaRioModule : IModule
	{
        private static readonly IPositionServiceFactory PositionServiceFactory;
        private static readonly DaltaRio daltaRioInstance;

        static DaltaRioModule()
        {
            PositionServiceFactory = new DaltaRioFactory();
            daltaRioInstance = PositionServiceFactory.FetchPositionService() as DaltaRio;
            daltaRioInstance.Initialize();
        }

        public void OnInitialized(IContainerProvider containerProvider)
		{
		}

		//RegisterTypes，主要用於執行任務註冊功能。
		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
            containerRegistry.RegisterInstance(PositionServiceFactory);
            // Registered as instances, so each resolve returns the objects made in the static
            // constructor.
            containerRegistry.RegisterInstance(daltaRioInstance as IPositionService);
		}
	}
}
