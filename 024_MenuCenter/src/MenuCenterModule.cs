using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;

namespace MenuCenter
{
    public class MenuCenterModule : Prism.Modularity.IModule
    {
        /// <summary>
        /// Stays null until Prism calls OnInitialized, so anything that reads it earlier gets null.
        /// </summary>
        internal static IContainerProvider ContainerProvider { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            System.Diagnostics.Trace.WriteLine("[OnInitialized] MenuControlModule");
            ContainerProvider = containerProvider;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // One factory for the program, so that every module that resolves it reaches the same
            // menu managers and their entries reach the widgets container's menu.
            containerRegistry.RegisterSingleton<IMenuManagerFactory, MenuManagerFactory>();
        }
    }
}
