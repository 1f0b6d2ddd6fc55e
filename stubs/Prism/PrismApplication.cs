// Stand-in for Prism.Unity's PrismApplication: the application class a program's start derives from.
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private Bootstrapper bootstrapper;

        public IContainerExtension Container
        {
            get { return bootstrapper?.Container; }
        }

        /// <summary>
        /// Runs the start through PrismBootstrapper with this application's registrations, modules
        /// and shell, the shell being the main window before the modules load, and shows the shell.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            bootstrapper = new Bootstrapper(this);
            bootstrapper.Run();
            MainWindow.Show();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();

        private sealed class Bootstrapper : PrismBootstrapper
        {
            private readonly PrismApplication application;

            public Bootstrapper(PrismApplication application)
            {
                this.application = application;
            }

            protected override void RegisterTypes(IContainerRegistry containerRegistry)
            {
                application.RegisterTypes(containerRegistry);
            }

            protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
            {
                application.ConfigureModuleCatalog(moduleCatalog);
            }

            protected override DependencyObject CreateShell()
            {
                return application.CreateShell();
            }

            protected override void InitializeShell(DependencyObject shell)
            {
                application.MainWindow = (Window)shell;
            }
        }
    }
}
