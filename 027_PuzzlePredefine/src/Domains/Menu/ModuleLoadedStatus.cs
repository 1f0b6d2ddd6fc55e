using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Menu
{
    /// <summary>
    /// How the loading of one module went, as the menu manager records it.
    /// </summary>
    public class ModuleLoadedStatus
    {
        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
        public string ModuleFile { get; set; }
        public string ModuleStatus { get; set; }
        public List<string> DependsOn { get; set; }
        public string ErrorMsg { get; set; }
        public bool IsErrorHandled { get; set; }
    }
}
