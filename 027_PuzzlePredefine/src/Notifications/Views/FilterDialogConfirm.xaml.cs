/*
 * Code-behind of the filter confirmation dialog view; InitializeComponent loads its XAML-defined
 * content.
 */
using System.Windows.Controls;


namespace Puzzle.Predefine.Notifications.Views
{
    #pragma warning disable 1591

    public partial class FilterDialogConfirm : UserControl
    {
        public FilterDialogConfirm()
        {
            InitializeComponent();
        }
    }

    #pragma warning restore 1591
}
