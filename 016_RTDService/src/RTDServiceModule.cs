/*
 * Prism module that registers RTDService as the one shared IRTDService instance in the container;
 * OnInitialized does nothing.
 */
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces;

namespace RTDService
{
    public class RTDServiceModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IRTDService, RTDService>();
        }
    }
}
