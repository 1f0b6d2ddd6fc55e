// Stand-in for Prism's modularity (Prism.Modularity): what the catalog knows of one module.
using System;
using System.Collections.ObjectModel;

namespace Prism.Modularity
{
    public enum ModuleState
    {
        NotStarted,
        Initializing,
        Initialized
    }

    public class ModuleInfo
    {
        public ModuleInfo(Type moduleType, params string[] dependsOn)
        {
            ModuleName = moduleType.Name;
            ModuleType = moduleType.AssemblyQualifiedName;
            Ref = moduleType.Assembly.Location;
            DependsOn = new Collection<string>(dependsOn);
        }

        public string ModuleName { get; }

        /// <summary>
        /// Assembly-qualified name of the IModule class.
        /// </summary>
        public string ModuleType { get; }

        /// <summary>
        /// The file the module comes from.
        /// </summary>
        public string Ref { get; }

        public Collection<string> DependsOn { get; }

        public ModuleState State { get; set; }
    }
}
