/*
 * Lists stock and futures symbols. Each double-clicked row is published to the event platform on
 * the SymbolInfoPicker channel. SymbolInfoPickerView reacts to that channel only when the sender
 * is this view type. In strategy mode it then publishes an Add request; otherwise it raises its OK
 * button's Click event.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.ViewModels;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SymbolPicker.Views
{
    public partial class StockAndFuturesSymbolInfoPickerView : SymbolInfoPickerBaseView
    {
        public StockAndFuturesSymbolInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            // Valid only after InitializeComponent, which is where the XAML creates the
            // DataContext.
            viewModel = this.DataContext as StockAndFuturesSymbolInfoPickerViewModel;
            this.eventPlatformFactory = eventPlatformFactory;
        }

        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the element under the cursor, and its DataContext is the row's
            // item. A click on blank list space has no SymbolInfoBase, so nothing is published.
            if (e.OriginalSource is FrameworkElement element)
            {
                if (element.DataContext is SymbolInfoBase symbolInfo)
                {
                    EventPlatformArgs _EventPlatformArgs = new EventPlatformArgs(this, channel);

                    _EventPlatformArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_SymbolInfoPicker);
                    _EventPlatformArgs.Args = symbolInfo;
                    eventPlatform.Publish(_EventPlatformArgs);
                }
            }
        }
    }
}
