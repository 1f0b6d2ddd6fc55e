// Stand-in for Prism's module manager (Prism.Modularity): loads the catalogued modules and reports
// each load.
using System;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModuleManager
    {
        event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;

        /// <summary>
        /// Modules are loaded from the program's own assemblies, so this is never raised.
        /// </summary>
        event EventHandler<ModuleDownloadProgressChangedEventArgs> ModuleDownloadProgressChanged;

        void Run();
    }

    public class LoadModuleCompletedEventArgs : EventArgs
    {
        public LoadModuleCompletedEventArgs(ModuleInfo moduleInfo, Exception error)
        {
            ModuleInfo = moduleInfo;
            Error = error;
        }

        public ModuleInfo ModuleInfo { get; }

        public Exception Error { get; }

        /// <summary>
        /// A handler sets this to take over a load error; otherwise the manager throws it.
        /// </summary>
        public bool IsErrorHandled { get; set; }
    }

    public class ModuleDownloadProgressChangedEventArgs : EventArgs
    {
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog catalog;
        private readonly IContainerExtension container;

        public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
        {
            this.catalog = catalog;
            this.container = container;
        }

        public event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;

        public event EventHandler<ModuleDownloadProgressChangedEventArgs> ModuleDownloadProgressChanged;

        /// <summary>
        /// Each module not yet started, in catalog order: the container builds it, its RegisterTypes
        /// runs, then its OnInitialized; LoadModuleCompleted then reports it, with the error if one
        /// was thrown. An error no handler takes over stops the run.
        /// </summary>
        public void Run()
        {
            foreach (ModuleInfo moduleInfo in catalog.Modules)
            {
                if (moduleInfo.State == ModuleState.NotStarted)
                {
                    Load(moduleInfo);
                }
            }
        }

        private void Load(ModuleInfo moduleInfo)
        {
            Exception error = null;
            try
            {
                moduleInfo.State = ModuleState.Initializing;
                IModule module = (IModule)container.Resolve(Type.GetType(moduleInfo.ModuleType, true));
                module.RegisterTypes(container);
                module.OnInitialized(container);
                moduleInfo.State = ModuleState.Initialized;
            }
            catch (Exception ex)
            {
                error = ex;
            }

            var args = new LoadModuleCompletedEventArgs(moduleInfo, error);
            LoadModuleCompleted?.Invoke(this, args);
            if (error != null && !args.IsErrorHandled)
            {
                throw new InvalidOperationException("Module " + moduleInfo.ModuleName + " failed to load.", error);
            }
        }
    }
}
