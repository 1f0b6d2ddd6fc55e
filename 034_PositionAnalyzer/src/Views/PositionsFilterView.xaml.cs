using System.Windows.Controls;

namespace PositionAnalyzer.Views
{
    /// <summary>
    /// The analyzer's position filter: its DataContext is the PositionsFilterViewModel that the
    /// analyzer view makes.
    /// </summary>
    public partial class PositionsFilterView : UserControl
    {
        public PositionsFilterView()
        {
            InitializeComponent();
        }
    }
}
