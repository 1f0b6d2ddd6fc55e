/*
 * Lets the user pick a futures class and publishes it when OK or Apply is pressed. The view model
 * comes from the XAML DataContext. A pick is sent on the AddNewTab channel together with the view
 * model's IsMerge flag. OK then closes the window; Apply leaves it open.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.ViewModels;
using System.Windows;

namespace SymbolPicker.Views
{
    public partial class FuturesClassTypeInfoPickerView : BaseUserControl
    {
        /// <summary>
        /// Typed reference to the same DataContext object, kept so IsMerge can be read; the
        /// inherited viewModel field supplies GetSelected.
        /// </summary>
        private FuturesClassTypeInfoPickerViewModel _viewModel;

        public FuturesClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            // DataContext is only set once InitializeComponent has loaded the XAML, so both reads
            // must come after it.
            viewModel = this.DataContext as FuturesClassTypeInfoPickerViewModel;
            _viewModel = this.DataContext as FuturesClassTypeInfoPickerViewModel;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            object _Item = viewModel.GetSelected();

            // When nothing is selected, nothing is published, and OK still closes the window.
            if (_Item != null)
            {
                FireSymbolSelectedEvent(_Item, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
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
                FireSymbolSelectedEvent(_Item, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
            }
        }
    }
}
