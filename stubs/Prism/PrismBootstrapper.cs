// Stand-in for Prism.Unity's PrismBootstrapper: the start of a program whose window it does not own
// (PrismApplication runs it as its own start).
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism.Unity
{
    public abstract class PrismBootstrapper
    {
        public IContainerExtension Container { get; private set; }

        /// <summary>
        /// Builds the container with the module catalog, module manager and region manager, lets
        /// the start register its types and modules, creates the shell, then loads the modules
        /// (their views fill the shell's regions). Showing the shell is the caller's.
        /// </summary>
        public DependencyObject Run()
        {
            Container = new UnityContainerExtension();
            ContainerLocator.SetContainer(Container);
            var moduleCatalog = new ModuleCatalog();
            Container.RegisterInstance<IModuleCatalog>(moduleCatalog);
            Container.RegisterSingleton<IModuleManager, ModuleManager>();
            Container.RegisterSingleton<IRegionManager, RegionManager>();
            RegisterTypes(Container);
            ConfigureModuleCatalog(moduleCatalog);

            DependencyObject shell = CreateShell();
            InitializeShell(shell);
            Container.Resolve<IModuleManager>().Run();
            return shell;
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract DependencyObject CreateShell();

        /// <summary>Runs before the modules load.</summary>
        protected virtual void InitializeShell(DependencyObject shell)
        {
        }
    }
}
