// Stand-in for Prism's module catalog (Prism.Modularity): the modules the start lists, in its order.
using System;
using System.Collections.Generic;

namespace Prism.Modularity
{
    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }

        IModuleCatalog AddModule(Type moduleType, params string[] dependsOn);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules
        {
            get { return modules; }
        }

        /// <summary>
        /// Modules load in the order they are added, so a module goes after those it depends on.
        /// </summary>
        public IModuleCatalog AddModule(Type moduleType, params string[] dependsOn)
        {
            modules.Add(new ModuleInfo(moduleType, dependsOn));
            return this;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog, params string[] dependsOn) where T : IModule
        {
            return catalog.AddModule(typeof(T), dependsOn);
        }
    }
}
