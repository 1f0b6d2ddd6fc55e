/*
 * Code-behind for a symbol search widget. It routes keys and clicks from the text box and the
 * result list to commands on its view model. When a symbol is chosen, it stores the symbol,
 * publishes an add-new-tab message on its channel and closes its host. A second popup lists
 * sibling contracts of the selected symbol: GetSymbolList fills it on a worker thread and posts
 * each UI change to the Dispatcher, and the month and call/put buttons refill it using the
 * remembered m_month and m_cp. A shared one-shot timer closes that popup half a second after the
 * pointer leaves it.
 */
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolSearch.ViewModels;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace SymbolSearch.Views
{
    /// <summary>
    /// SymbolSearchControl.xaml 的交互逻辑
    /// </summary>
    public partial class SymbolSearchControl : Widget, IMdiChildAppendContent
    {

        private readonly ISymbolInfoService symbolInfoService;
        /// <summary>
        /// IsAppendContent decides whether Close removes a mask or closes the window. IsAddNewTab
        /// is copied into the add-new-tab and picker messages.
        /// </summary>
        public bool IsAppendContent { get; set; }
        public bool IsAddNewTab { get; set; }

        private readonly object otherSubscribeLockObject = new object();

        private SymbolSearchControlViewModel viewModel;

        /// <summary>
        /// These are static, so every instance shares them, and each is converted once when the
        /// type is first used.
        /// </summary>
        public static SolidColorBrush pin_color0 = new BrushConverter().ConvertFromString("#D1D1D1") as SolidColorBrush;
        public static SolidColorBrush pin_color1 = new BrushConverter().ConvertFromString("#D23636") as SolidColorBrush;
        public static SolidColorBrush border_color0 = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
        public static SolidColorBrush border_color1 = new BrushConverter().ConvertFromString("#902525") as SolidColorBrush;

        /// <summary>
        /// Tracks whether the text box holds keyboard focus. It is set and cleared by the focus
        /// handlers below.
        /// </summary>
        public bool isFocus = false;
        private System.Threading.Timer timer_leave;

        public SymbolSearchControl(ISymbolInfoService symbolInfoService)
        {
            InitializeComponent();

            this.symbolInfoService = symbolInfoService;
            // This is read after InitializeComponent, and DataContext must already hold a
            // SymbolSearchControlViewModel. Any other type leaves viewModel null, and the next
            // line throws. The view model also receives a back-reference to this control.
            this.viewModel = this.DataContext as SymbolSearchControlViewModel;
            this.viewModel.view = this;
            // Anchors the sibling-contract popup directly beneath the input panel.
            PART_ExtendPopup.PlacementTarget = PART_InputPanel;
            PART_ExtendPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }

        /// <summary>
        /// Handles only messages tagged with this control's channel. A symbol apply replaces the
        /// selection. A sync message reveals the lock button and stores the inverse of IsSync in
        /// IsLock, mirroring SetSyncSymbol.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            if (obj is SymbolApplyEventPlatformArgs symbolChangedEventPlatformArgs)
            {
                if (symbolChangedEventPlatformArgs.Guid != this.channel)
                    return;

                this.viewModel.SelectedSymbolInfo = symbolChangedEventPlatformArgs.SymbolInfo;
            }
            else if (obj is SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs
                && setSyncSymbolEventPlatformArgs.Guid == this.channel)
            {
                viewModel.LockBtnVisibility = true;
                this.viewModel.IsLock = !setSyncSymbolEventPlatformArgs.IsSync;
            }
        }

        public void SetFocus()
        {
            this.PART_SymbolTextBox.Focus();
        }

        /// <summary>
        /// Up and Down step through results, Left and Right change page, Enter commits the
        /// highlighted result and Escape clears the typed text.
        /// </summary>
        private void PART_SymbolTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    this.viewModel.PreviousSymbolCommand.Execute();
                    break;
                case Key.Down:
                    this.viewModel.NextSymbolCommand.Execute();
                    break;
                case Key.Left:
                    this.viewModel.PreviousPageCommand.Execute();
                    break;
                case Key.Right:
                    this.viewModel.NextPageCommand.Execute();
                    break;
                case Key.Enter:
                     // Enter does nothing unless the highlighted item is a SymbolInfoBase.
                     if (this.PART_SymbolList.SelectedItem is SymbolInfoBase symbolInfo)
                            this.SymbolInfoSelected(symbolInfo);
                    break;
                case Key.Escape:
                    this.PART_SymbolTextBox.Text = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Runs on the preview of the press, so the item under the pointer is resolved from its
        /// container and committed at once.
        /// </summary>
        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var symbolInfo = this.PART_SymbolList.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) as SymbolInfoBase;
            this.SymbolInfoSelected(symbolInfo);
        }

        /// <summary>
        /// Publishes to the event platform and to the host window, each only when present, and then
        /// calls Close. Close ends the search only when a host window exists.
        /// </summary>
        private void SymbolInfoSelected(SymbolInfoBase symbolInfoBase)
        {
            // 選擇丟到VM中
            this.viewModel.SelectedSymbolInfo = symbolInfoBase;

            // 送出通道訊號
            var e = new AddNewTabEventPlatformArgs(this, this.channel) { Args = symbolInfoBase, IsAddNewTab = this.IsAddNewTab };
            e.SetChannel(EventPlatformChannelEnum.AddNewTab);
            if (eventPlatform != null) eventPlatform.Publish(e);
            if (mdiWindow != null)
                mdiWindow.SendMessage(e);

            this.Close();
        }

        /// <summary>
        /// IsSync is the negation of IsLock: a locked control asks not to follow symbol sync.
        /// </summary>
        private void SetSyncSymbol()
        {
            var e = new SetSyncSymbolEventPlatformArgs(this, this.channel) { IsSync = !viewModel.IsLock };
            e.SetChannel(EventPlatformChannelEnum.SetSyncSymbol);
            if (eventPlatform != null) eventPlatform.Publish(e);
            if (mdiWindow != null)
                mdiWindow.SendMessage(e);
        }

        /// <summary>
        /// Without a host window, nothing is closed. Appended content only drops its mask;
        /// otherwise the whole MDI window is closed.
        /// </summary>
        private void Close()
        {
            if (this.mdiWindow == null)
                return;

            if (this.IsAppendContent)
                this.mdiWindow.CloseMask();
            else
                this.mdiWindow.CloseMdiWindow();
        }

        private void PART_SymbolPickerButton_Click(object sender, RoutedEventArgs e)
        {
            PART_ExtendPopup.IsOpen = false;

            //將自己的Channel拿掉，開啟的小視窗會透過Service fetch eventplatform
            Guid parentChannel = Guid.Empty;
            // When standalone, the picker answers on this control's own channel. When hosted, it
            // answers on the channel of the content the window currently shows.
            if (this.mdiWindow == null)
            {
                parentChannel = channel;
            }
            else
            {
                parentChannel = this.mdiWindow.GetCurrentContentChannel();
            }

            var args = new OpenAddNewTabWidgetEventPlatformArgs(this, parentChannel);
            args.SetChannel(EventPlatformChannelEnum.OpenWidget);
            args.Args = MenuGroupItems.ItemWidget_SymbolPicker;
            args.IsAddNewTab = this.IsAddNewTab;
            args.IsTopmost = true;
            args.From = this.mdiWindow;
            // The current symbol is included only when one is selected.
            if (viewModel.SelectedSymbolInfo != null)
                args.Symbol = viewModel.SelectedSymbolInfo.Symbol;

            // 發送當前value(symbol)
            this.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.OpenWidget).Publish(args);
        }
        public void ResetState()
        {
            this.viewModel.SelectedSymbolInfo = null;
        }

        private void PART_SymbolTextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            // Selecting everything on each click lets the next keystrokes replace the whole
            // symbol.
            textBox.SelectAll();
        }

        /// <summary>
        /// An empty Guid is ignored. Otherwise, the base class stores the channel first, and the
        /// new channel is then announced on OpenSymbolSearchSendChannel.
        /// </summary>
        public override void SetChannelId(Guid guid)
        {
            if (guid == Guid.Empty)
                return;
            
            base.SetChannelId(guid);
            var args = new EventPlatformArgs(this, this.channel);
            args.SetChannel(EventPlatformChannelEnum.OpenSymbolSearchSendChannel);
            eventPlatform.Publish(args);
        }

        /// <summary>
        /// Nothing is persisted for this widget, and SetSettingString ignores whatever it receives.
        /// </summary>
        public override string GetSettingString()
        {
            return string.Empty;
        }

        public override void SetSettingString(string setting)
        {
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        private void PART_SymbolTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        private void PART_SymbolTextBox_GotFocus(object sender, RoutedEventArgs e)
        {

        }


        private void PART_SymbolTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            isFocus = true;
        }

        private void PART_SymbolTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            isFocus = false;
            // When viewModel.IsOpen is false, losing focus calls ShowPreviousSymbol. While it is
            // true, nothing else happens.
            if (!viewModel.IsOpen)
            {
                viewModel.ShowPreviousSymbol();
            }

        }

        /// <summary>
        /// Closes the sibling popup, then flips IsLock and broadcasts the new sync state.
        /// </summary>
        private void PART_PinButton_Click(object sender, RoutedEventArgs e)
        {
            PART_ExtendPopup.IsOpen = false;
            {
                viewModel.IsLock = !viewModel.IsLock;
                SetSyncSymbol();
            }
        }

        private void btn_extend_Click(object sender, RoutedEventArgs e)
        {
            // Detaching before the work and reattaching at the end leaves exactly one MouseLeave
            // subscription, however often the button is clicked.
            btn_extend.MouseLeave -= btn_extend_MouseLeave;
            if (viewModel.SelectedSymbolInfo != null)
            {
                if (viewModel.SelectedSymbolInfo.Symbol.StartsWith("TC.S") == true)//現貨不能展開
                    return;

                // cp stays empty unless the symbol starts with "TC.O". An empty cp later matches
                // every symbol, because Contains("") is true.
                string cp = "";
                string month = "";
                if (viewModel.SelectedSymbolInfo.Symbol.StartsWith("TC.O") == true)
                {
                    stackPanel_cp.Visibility = Visibility.Visible;
                    // A symbol containing ".C." counts as a call and any other counts as a put,
                    // and the two toggles are set to match.
                    if (viewModel.SelectedSymbolInfo.Symbol.Contains(".C."))
                    {
                        cp = ".C.";
                        callItem.viewModel.IsSelected = true;
                        putItem.viewModel.IsSelected = false;
                    }
                    else
                    {
                        cp = ".P.";
                        callItem.viewModel.IsSelected = false;
                        putItem.viewModel.IsSelected = true;
                    }
                }
                else
                {
                    stackPanel_cp.Visibility = Visibility.Collapsed;
                }

                // The fifth dot-separated segment is taken as the month. With four or fewer
                // segments, month stays empty.
                string[] strs = viewModel.SelectedSymbolInfo.Symbol.Split(new char[] { '.' });
                if (strs.Length > 4)
                    month = strs[4];

                stackPanel_month.Visibility = Visibility.Visible;
                int month_int = 0;
                // A month that parses to zero hides the month row. An empty or non-numeric month,
                // such as "HOT", fails TryParse and leaves the row visible.
                if (int.TryParse(month, out month_int))
                {
                    if (month_int == 0)
                    {
                        stackPanel_month.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        stackPanel_month.Visibility = Visibility.Visible;
                    }
                }

                GetSymbolList(month, cp);
                // Toggles rather than opens, so a second click on the button closes the popup.
                PART_ExtendPopup.IsOpen = !PART_ExtendPopup.IsOpen;
            }
            else
            {
                PART_ExtendPopup.IsOpen = false;
            }

            btn_extend.MouseLeave += btn_extend_MouseLeave;
        }

        /// <summary>
        /// Refills the popup from the selected symbol's class type. A non-empty month or cp
        /// argument is stored in m_month or m_cp; an empty one keeps the old value. The lookup runs
        /// on a new thread, and every control change is posted at Normal priority, so the changes
        /// run in posting order: clear first, then the items, then SelectionChanged is reattached.
        /// Because of that order, preselecting the current item does not reach
        /// ListBox_SelectionChanged. Any exception ends the work without a message.
        /// </summary>
        void GetSymbolList(string month, string cp)
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        // Detached before clearing, so removing a selected item is not treated as
                        // a user choice.
                        listBox.SelectionChanged -= ListBox_SelectionChanged;
                        stackPanel_month.Children.Clear();
                        listBox.Items.Clear();
                    }));
                    if (string.IsNullOrEmpty(month) == false)
                        this.m_month = month;
                    if (string.IsNullOrEmpty(cp) == false)
                        this.m_cp = cp;

                    // Final 取ClassTypeInfo
                    ClassTypeInfo classTypeInfo = null;
                    string real_symbol = viewModel.SelectedSymbolInfo.Symbol;
                    string[] strs = viewModel.SelectedSymbolInfo.Symbol.Split(new char[] { '.' });
                    if (strs.Length > 4)
                    {
                        var month2 = strs[4];
                        var symbol_month = month2;
                        if (month2 == "HOT")//近月→ 抓HotMonth
                        {
                            real_symbol = TCoreAPI.Util.GetInstrumentInfo(viewModel.SelectedSymbolInfo.Symbol).HotMonth;
                            // A month argument equal to the alias is replaced by the fifth segment
                            // of the resolved symbol, so it can match entries in MonthList.
                            if (month == month2)
                                month = real_symbol.Split(new char[] { '.' })[4];
                            SymbolInfoBase s_info = viewModel.symbolInfoService.GetSymbolInfo(real_symbol);
                            // The class type comes from the resolved symbol's exchange, class code
                            // and type, not from the alias.
                            classTypeInfo = viewModel.symbolInfoService.GetClassTypeInfo(s_info.ExchangeInfo.Code, s_info.ClassTypeInfo.Code, s_info.SymbolType.ToString());
                        }
                        else if (month2 == "HOT2")//遠月→ 抓HotMonth2
                        {
                            real_symbol = TCoreAPI.Util.GetInstrumentInfo(viewModel.SelectedSymbolInfo.Symbol).HotMonth2;
                            if (month == month2)
                                month = real_symbol.Split(new char[] { '.' })[4];
                            var s_info = viewModel.symbolInfoService.GetSymbolInfo(real_symbol);
                            classTypeInfo = viewModel.symbolInfoService.GetClassTypeInfo(s_info.ExchangeInfo.Code, s_info.ClassTypeInfo.Code, s_info.SymbolType.ToString());
                        }
                        else
                        {
                            // For a concrete month, the class type comes from the selected
                            // symbol's own exchange, class code and type.
                            classTypeInfo = viewModel.symbolInfoService.GetClassTypeInfo(viewModel.SelectedSymbolInfo.ExchangeInfo.Code, viewModel.SelectedSymbolInfo.ClassTypeInfo.Code, viewModel.SelectedSymbolInfo.SymbolType.ToString());
                        }
                    }
                    // Symbols with four or fewer segments, or with no known class type, stop here
                    // and leave the cleared controls empty.
                    if (classTypeInfo == null)
                        return;

                    if (real_symbol.StartsWith("TC.O") == true || month == "000000")//一般抓cp跟month都match的新商品
                    {
                        // Adds one button per MonthList entry and preselects the one equal to the
                        // month being filtered.
                        foreach (var _month in classTypeInfo.MonthList)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                var item = new MonthItem();
                                item.Tag = _month;
                                item.MouseLeftButtonDown += Item_MouseLeftButtonDown;
                                // The caption drops the first two characters, so "ABCDEF" shows as
                                // "CDEF". The Tag keeps the full entry.
                                item.viewModel.Header = _month.Substring(2);
                                this.stackPanel_month.Children.Add(item);

                                if (_month == month)
                                    item.viewModel.IsSelected = true;
                            }));
                        }


                        // Lists only symbols that contain cp and whose fifth segment equals month.
                        foreach (var symbolInfo in classTypeInfo.SymbolInfoHashSet)
                        {
                            if (symbolInfo.Symbol.Contains(cp))
                            {
                                var strs2 = symbolInfo.Symbol.Split(new char[] { '.' });
                                if (strs2.Length > 4 && strs2[4] == month)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        var item = new SymbolItem();
                                        item.viewModel.Name = symbolInfo.Name;
                                        item.viewModel.Symbol = symbolInfo.Symbol;
                                        this.listBox.Items.Add(item);
                                        // The entry equal to real_symbol becomes the initial
                                        // selection.
                                        if (symbolInfo.Symbol == real_symbol)
                                            this.listBox.SelectedItem = item;
                                    }));
                                }
                            }
                        }
                    }
                    else if (real_symbol.StartsWith("TC.F"))
                    {
                        // Builds one sibling symbol per month by replacing text in real_symbol.
                        foreach (var _month in classTypeInfo.MonthList)
                        {
                            var real_symbol2 = real_symbol;
                            // For example, with month "M1" and list entry "M2", "a.b.c.d.M1"
                            // becomes "a.b.c.d.M2".
                            real_symbol2 = real_symbol2.Replace("." + month, "." + _month);
                            var symbolInfo = viewModel.symbolInfoService.GetSymbolInfo(real_symbol2);
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                var item = new SymbolItem();
                                item.viewModel.Name = symbolInfo.Name;
                                item.viewModel.Symbol = symbolInfo.Symbol;
                                this.listBox.Items.Add(item);
                                if (symbolInfo.Symbol == real_symbol)
                                    this.listBox.SelectedItem = item;
                            }));
                        }
                    }
					
                    // Posted after every add, so the handler is reattached only once the list is
                    // complete.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            listBox.SelectionChanged += ListBox_SelectionChanged;
                        }));
                }
                catch (Exception) { }
            }));

            thread.Start();
        }

        /// <summary>
        /// Resolves the chosen item's symbol through the symbol service and passes it to
        /// SymbolInfoSelected, which publishes the symbol and closes the host. Items with an empty
        /// symbol are skipped, and the popup closes in both cases.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                SymbolItem symbolItem = listBox.SelectedItem as SymbolItem;

                if (string.IsNullOrEmpty(symbolItem.viewModel.Symbol) == false)
                {
                    SymbolInfoBase symbolInfo = viewModel.symbolInfoService.GetSymbolInfo(symbolItem.viewModel.Symbol);
                    SymbolInfoSelected(symbolInfo);
                }

                PART_ExtendPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Restarts the close timer. Disposing any pending timer first means only the latest leave
        /// counts.
        /// </summary>
        private void PART_ExtendPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
            // A due time of 500 ms with period 0 fires the callback once.
            timer_leave = new System.Threading.Timer(ClosePupop, null, 500, 0);
        }
        private void PART_ExtendPopup_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void PART_ExtendPopup_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void btn_extend_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
            timer_leave = new System.Threading.Timer(ClosePupop, null, 500, 0);
        }
        /// <summary>
        /// Runs on a thread-pool thread, so it drops the timer and posts the actual close to the
        /// Dispatcher.
        /// </summary>
        void ClosePupop(object obj)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    PART_ExtendPopup.IsOpen = false;
                }));
        }

        /// <summary>
        /// These hold the last non-empty filters given to GetSymbolList, so a click on one row
        /// keeps the other row's choice.
        /// </summary>
        string m_month = "";
        string m_cp = "";
        /// <summary>
        /// Selecting an unselected call/put item deselects the other items and refills the list
        /// with its filter. Clicking the item that is already selected does nothing.
        /// </summary>
        private void callputItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CallPutItem item = sender as CallPutItem;
            if (item.viewModel.IsSelected == false)
            {
                item.viewModel.IsSelected = true;

                foreach (CallPutItem callPutItem in this.stackPanel_cp.Children)
                {
                    if (callPutItem != item)
                        callPutItem.viewModel.IsSelected = false;
                }

                // Tags "Call" and "Put" map to the segment markers ".C." and ".P."; any other tag
                // is used unchanged.
                string cp = item.Tag.ToString();
                if (cp == "Call")
                {
                    cp = ".C.";
                }
                else if (cp == "Put")
                {
                    cp = ".P.";
                }
                GetSymbolList(m_month, cp);
            }
        }
        /// <summary>
        /// Month buttons follow the same rule. The Tag holds the full MonthList entry rather than
        /// the shortened caption.
        /// </summary>
        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MonthItem item = sender as MonthItem;
            if (item.viewModel.IsSelected == false)
            {
                item.viewModel.IsSelected = true;

                foreach (MonthItem callPutItem in this.stackPanel_month.Children)
                {
                    if (callPutItem != item)
                        callPutItem.viewModel.IsSelected = false;
                }
                // The month comes from the Tag, and the call/put filter comes from m_cp.
                string month = item.Tag.ToString();
                GetSymbolList(month, m_cp);
            }
        }
        /// <summary>
        /// Entering the popup or the button cancels a pending close, so moving between them within
        /// 500 ms keeps the popup open.
        /// </summary>
        private void PART_ExtendPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
        }

        private void btn_extend_MouseEnter(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
        }
    }
}
