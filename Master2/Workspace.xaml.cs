using System.Windows.Controls;

namespace Master2
{
    /// <summary>
    /// The workspace app's main control, which the framework host creates by name in its main
    /// window (so the workspace has no application of its own): it starts the modules, whose views
    /// fill its region.
    /// </summary>
    public partial class Workspace : UserControl
    {
        public Workspace()
        {
            InitializeComponent();
            new WorkspaceBootstrapper(this).Run();
        }
    }
}
