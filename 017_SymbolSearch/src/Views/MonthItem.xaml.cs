using SymbolSearch.ViewModels;
using System.Windows.Controls;

namespace SymbolSearch.Views
{
    /// <summary>
    /// One month of the extend panel; the panel sets its header and selection.
    /// </summary>
    public partial class MonthItem : UserControl
    {
        public MonthItemViewModel viewModel = new MonthItemViewModel();

        public MonthItem()
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
