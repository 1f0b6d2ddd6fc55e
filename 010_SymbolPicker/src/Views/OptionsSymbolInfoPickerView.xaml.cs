/*
 * Options symbol picker: builds its view model from the symbol info service and hands it to the
 * inherited picker base.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.ViewModels;

namespace SymbolPicker.Views
{
    public partial class OptionsSymbolInfoPickerView : SymbolInfoPickerBaseView
    {
        public OptionsSymbolInfoPickerView(ISymbolInfoService symbolInfoService, IEventPlatformFactory eventPlatformFactory)
        {
            // The DataContext is assigned before InitializeComponent, so the XAML bindings resolve
            // against this view model as soon as they load.
            viewModel = new OptionsSymbolInfoPickerViewModel(symbolInfoService);

            this.DataContext = viewModel;
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;
        }
    }
}
