using SymbolSearch.ViewModels;
using System.Windows.Controls;

namespace SymbolSearch.Views
{
    /// <summary>
    /// One contract of the extend panel's list.
    /// </summary>
    public partial class SymbolItem : UserControl
    {
        public SymbolItemViewModel viewModel = new SymbolItemViewModel();

        public SymbolItem()
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
