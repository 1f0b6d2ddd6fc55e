/*
 * Lets the user pick a stock class and publishes it on the SymbolInfoList channel with the view
 * model's IsMerge flag, after a click on OK or Apply. OK publishes and then closes. Apply
 * publishes and stays open. Cancel only closes.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.ViewModels;
using System.Windows;

namespace SymbolPicker.Views
{
    public partial class StocksClassTypeInfoPickerView : BaseUserControl
    {
        /// <summary>
        /// Same object as the DataContext, held with its concrete type so IsMerge is reachable;
        /// GetSelected goes through the inherited viewModel field.
        /// </summary>
        private StocksClassTypeInfoPickerViewModel _viewModel;

        public StocksClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            // Both fields are null until InitializeComponent has built the XAML DataContext.
            viewModel = this.DataContext as StocksClassTypeInfoPickerViewModel;
            _viewModel = this.DataContext as StocksClassTypeInfoPickerViewModel;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            object _Item = viewModel.GetSelected();

            // An empty selection publishes nothing, but the window still closes.
            if (_Item != null)
            {
                FireSymbolSelectedEvent(_Item, EventPlatformChannelEnum.EventPlatformChannel_SymbolInfoList, _viewModel.IsMerge);
            }

            MdiChildClose(false);
        }


        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            MdiChildClose(true);
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            object _Item = viewModel.GetSelected();

            if (_Item != null)
            {
                FireSymbolSelectedEvent(_Item, EventPlatformChannelEnum.EventPlatformChannel_SymbolInfoList, _viewModel.IsMerge);
            }
        }
    }
}
