// Stand-in for Prism.Unity's PrismApplication: the application class a program's start derives from.
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerExtension Container { get; private set; }

        /// <summary>
        /// Builds the container with the module catalog, module manager and region manager, lets
        /// the start register its types and modules, creates the shell, loads the modules (their
        /// views fill the shell's regions) and shows the shell.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Container = new UnityContainerExtension();
            ContainerLocator.SetContainer(Container);
            var moduleCatalog = new ModuleCatalog();
            Container.RegisterInstance<IModuleCatalog>(moduleCatalog);
            Container.RegisterSingleton<IModuleManager, ModuleManager>();
            Container.RegisterSingleton<IRegionManager, RegionManager>();
            RegisterTypes(Container);
            ConfigureModuleCatalog(moduleCatalog);

            Window shell = CreateShell();
            MainWindow = shell;
            Container.Resolve<IModuleManager>().Run();
            shell.Show();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();
    }
}
