/*
 * Options class picker view: OK sends the selected option classes as an AddNewTab event with the
 * view model's merge flag and then closes, while Cancel closes as cancelled.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using SymbolPicker.ViewModels;
using System.Windows;


namespace SymbolPicker.Views
{
    /// <summary>
    /// OptionsClassTypeInfoPickerView.xaml 
    /// </summary>
    public partial class OptionsClassTypeInfoPickerView : BaseUserControl
    {
        OptionsClassTypeInfoPickerViewModel _viewModel = null;
        public OptionsClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            // DataContext comes from the XAML, so it is read only after InitializeComponent; both
            // fields hold the same view model, one typed for the base class and one for IsMerge.
            viewModel = DataContext as OptionsClassTypeInfoPickerViewModel;
            _viewModel = DataContext as OptionsClassTypeInfoPickerViewModel;

        }

        private void OK_Button_Click(
            object sender,
            RoutedEventArgs e)
        {
            // With nothing selected no event is sent, but the picker still closes.
            var optionClassInfo = viewModel.GetSelected();
            if (optionClassInfo != null)
            {
                //Publish Message
                this.FireSymbolSelectedEvent(optionClassInfo, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
            }
            this.MdiChildClose();
        }

        private void Cancel_Button_Click(
            object sender,
            RoutedEventArgs e)
        {
            this.MdiChildClose(true);
        }
    }
}
