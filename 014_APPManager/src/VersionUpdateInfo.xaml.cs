using System.Windows.Controls;

namespace APPManager
{
    /// <summary>One version's update notes on an app's detail page.</summary>
    public partial class VersionUpdateInfo : UserControl
    {
        public VersionUpdateInfo()
        {
            InitializeComponent();
        }
    }
}
