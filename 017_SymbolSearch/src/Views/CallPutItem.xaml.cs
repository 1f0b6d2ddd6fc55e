using SymbolSearch.ViewModels;
using System.Windows.Controls;

namespace SymbolSearch.Views
{
    /// <summary>
    /// The call or the put choice of the extend panel; it shows its Tag.
    /// </summary>
    public partial class CallPutItem : UserControl
    {
        public CallPutItemViewModel viewModel = new CallPutItemViewModel();

        public CallPutItem()
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
