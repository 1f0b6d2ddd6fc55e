/*
 * Keeps a WPF position grid in step with the order service and carries out close and reverse
 * orders for the chosen row. Position and account events from the order service go into a shared
 * queue, and a wake flag signals a long-running worker loop. That loop merges queued positions by
 * key and feeds them into DefaultPositionView. A null entry in the queue means "reset": the view
 * is cleared and a filter predicate is installed again. That predicate reads the four filter sets
 * and the open/closed toggles. Every order command first asks for confirmation in a modal dialog,
 * then sends a MARKET, ROD request tagged with UserKey3. Dispose sets the disposed flag and wakes
 * the worker so that it exits.
 */
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Notifications;
using Puzzle.Predefine.Services;
using PositionModule.DataStruct;
using PositionModule.Models;
using Puzzle.Predefine.Enum.Services.Order;
using Prism.Interactivity.InteractionRequest;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using static PositionModule.PositionModuleModule;
using I4Framework;
using TCoreAPI;

namespace PositionModule.ViewModels
{
    /// <summary>
    /// Implements IDisposable. Dispose must run to unsubscribe from the order service events and to
    /// end the background loop started in the constructor.
    /// </summary>
    public class PositionViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Holds the SynchronizationContext of whichever thread builds the instance.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;
        private bool _isShowTotalRow = true;
        private IOrderService _orderService;
        private IQuoteService _quoteService;
        public FrameworkElement parentView;
        /// <summary>
        /// Account list fetched once at construction and cleared in Dispose.
        /// </summary>
        private List<TradingAccount> _accList;
        private bool isShowOpen = true;
        private bool isShowClosed = true;
        private readonly DefaultPositionView defaultPositionView;
        private PositionViewData _selectedPosition;
        /// <summary>
        /// Producers are OrderService_OnPosition, OnAccountUpdate and Dispose, and the consumer is
        /// ProcPositionUpdate. A null entry is a reset marker, not a missing position.
        /// </summary>
        private ConcurrentQueue<Position> PosUpdtQueue = new ConcurrentQueue<Position>();
        private PositionGroupingTypeEnum _selectedGroup;
        private ObservableCollection<string> _groupingItems;
        private List<PositionGroupingTypeEnum> _positionGroupingList;
        private RelayCommand<object> _filterColumnCommand;
        private ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Set in Dispose before the worker is woken, so the worker sees it on its next pass and
        /// leaves its loop.
        /// </summary>
        private bool _isDispose;
        public bool IsDebugMode = false;
        /// <summary>
        /// Wake flag the worker polls with SpinWait. It is set by the last position of a batch, by
        /// an account update and by Dispose, and the worker clears it before it drains the queue.
        /// </summary>
        private bool bUpdtPos = false;

        /// <summary>
        /// Subscribes to the order service events before the worker starts. The worker then spins
        /// until the first signal, so events that arrive early simply queue up.
        /// </summary>
        public PositionViewModel(IQuoteService quoteService, IOrderService orderService, ICommonLogsFactory commonLogsFactory)
        {
            synchronizationContext = SynchronizationContext.Current;
            _quoteService = quoteService;
            _orderService = orderService;
            defaultPositionView = new DefaultPositionView(_orderService, _quoteService);
            // Account list taken from the order service at construction time only.
            _accList = _orderService.GetTradingAccount();
            _orderService.OnAccountUpdate += OnAccountUpdate;
            _orderService.OnPosition += OrderService_OnPosition;

            PositionGroupingList = new List<PositionGroupingTypeEnum>
            {
                PositionGroupingTypeEnum.None,
                PositionGroupingTypeEnum.RiskGroup,
                PositionGroupingTypeEnum.Account,
                PositionGroupingTypeEnum.Exchange,
                PositionGroupingTypeEnum.Contract,
                PositionGroupingTypeEnum.Product
            };

            try
            {
                // Entry 0 is the localized "Set" item, which opens the custom percent dialog in
                // the ClosePercentSelectedItem setter. The rest are preset percentages kept as
                // text and parsed by ClosePercentCommandExcute.
                ClosePercents.Add(new StringItems { Value = Func.GetResource("PositionModule.SetPercent", "Set").ToString() });
                ClosePercents.Add(new StringItems { Value = "100" });
                ClosePercents.Add(new StringItems { Value = "50" });
                ClosePercents.Add(new StringItems { Value = "20" });
                // Starts with the 100 percent preset selected, so closing by percent defaults to
                // the whole net position.
                ClosePercentSelectedItem = ClosePercents.FirstOrDefault(p => p.Value == "100");
            }
            catch (Exception ex)
            {
                // A failure while building the percent list is only logged at error level, so
                // construction still completes.
                WriteLog(string.Format("[{0}] {1}", nameof(PositionViewModel), ex.Message), 3);
            }

            FilterDialogConfirm = new InteractionRequest<FilterDialogConfirmNotification>();
            // LongRunning is used because ProcPositionUpdate never returns until Dispose, so it
            // would otherwise hold a pool thread indefinitely.
            Task.Factory.StartNew(new Action(ProcPositionUpdate), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Type 0 goes to Trace, 1 is a debug entry written only when IsDebugMode is true, 2 is a
        /// warning and 3 is an error. Any other value is dropped silently.
        /// </summary>
        public void WriteLog(string strMsg, int nType = 1)
        {
            switch (nType)
            {
                case 0:
                    Trace.WriteLine(strMsg);
                    break;
                case 1:
                    if (IsDebugMode)
                        CommonLogs.Debug(strMsg);
                    break;
                case 2:
                    CommonLogs.Warn(strMsg);
                    break;
                case 3:
                    CommonLogs.Error(strMsg);
                    break;
            }
        }

        public void Dispose()
        {
            // Order matters here: _isDispose is set before the null marker and the flag, so the
            // woken worker breaks out before it drains the queue.
            _accList.Clear();
            _isDispose = true;
            PosUpdtQueue.Enqueue(null);
            bUpdtPos = true;
            // The view's filter is cleared before the view itself is disposed.
            DefaultPositionView.ClearFilter();
            DefaultPositionView.Dispose();
            // Detaching both handlers stops new items from entering the queue once the worker has
            // stopped.
            _orderService.OnAccountUpdate -= OnAccountUpdate;
            _orderService.OnPosition -= OrderService_OnPosition;
            ClosePercents.Clear();
        }

        /// <summary>
        /// An account change queues the reset marker and wakes the worker. The view is then rebuilt
        /// from the positions that follow the marker.
        /// </summary>
        private void OnAccountUpdate()
        {
            WriteLog(string.Format("[{0}] OnAccountUpdate", nameof(PositionViewModel)));
            PosUpdtQueue.Enqueue(null);
            bUpdtPos = true;
        }

        #region [OnPosition]

        /// <summary>
        /// Runs on the order service's event thread. Positions without a Symbol are dropped, and
        /// the worker is woken only when isLast is true, so the earlier items of a batch accumulate
        /// in the queue.
        /// </summary>
        private void OrderService_OnPosition(Position pos, string arg2, bool isLast)
        {
            // Logged at debug level, so it is written only in debug mode, but the message is still
            // formatted for every event.
            WriteLog(string.Format("[{0}] {1} {2} ({3}):{4},{5}, {6}", nameof(PositionViewModel), arg2, pos.Symbol, pos.Key, pos.Quantity.ToString(),
                pos.TodayNetQty.ToString(), isLast.ToString()));
            if (pos.Symbol == null)
                return;
            PosUpdtQueue.Enqueue(pos);
            bUpdtPos = isLast;
        }

        /// <summary>
        /// Worker loop. For example, if the queue holds P1 (key k1, qty 5), P2 (key k1, qty 3) and
        /// P3 (key k2), the dictionary ends as k1→P2 and k2→P3, so Feed runs twice and the newer k1
        /// wins. A null after P1 would clear the view and the dictionary, so only what follows the
        /// null is fed.
        /// </summary>
        private void ProcPositionUpdate()
        {
            while (true)
            {
                // SpinUntil busy-waits, spinning and then yielding, until the flag is true. The
                // flag is cleared before draining, so a signal that arrives during the drain
                // causes one more pass.
                SpinWait.SpinUntil(() => { return bUpdtPos; });
                bUpdtPos = false;
                // Dispose wakes the loop only so that it can end here.
                if (_isDispose)
                    break;
                // A new dictionary each pass merges repeated updates for the same key into one
                // Feed call.
                Dictionary<string, Position> posDictionary = new Dictionary<string, Position>();
                while (true)
                {
                    Position pos;
                    if (!PosUpdtQueue.TryDequeue(out pos))
                        break;
                    // Reset marker: the view is cleared and the filter is installed again, the
                    // same as in ReloadPosition.
                    if (pos == null)
                    {
                        DefaultPositionView.Clear();
                        // The narrowing sets are checked first, and an empty set means no
                        // restriction. A row then passes if IsShowOpen is on and it holds long or
                        // short quantity, or if IsShowClosed is on and both quantities are zero.
                        // With both toggles off, nothing is shown. The filter sets and toggles are
                        // read each time the predicate runs, so UpdateFilter applies later
                        // changes.
                        defaultPositionView.AddFilter(x =>
                        {
                            if (FilterContact.Count > 0 && !FilterContact.Contains(x.ProductShowName))
                                return false;
                            if (FilterAccount.Count > 0 && !FilterAccount.Contains(x.ShowAccount))
                                return false;
                            if (FilterSymbolType.Count > 0 && !FilterSymbolType.Contains(SymbolTypeName(x.SymbolType)))
                                return false;
                            if (FilterExchange.Count > 0 && !FilterExchange.Contains(x.Exchange))
                                return false;
                            if (IsShowOpen && (x.SumLongQty > 0 || x.SumShortQty > 0))
                                return true;
                            if (IsShowClosed && x.SumLongQty == 0 && x.SumShortQty == 0)
                                return true;
                            return false;
                        });
                        WriteLog(string.Format("[{0}] ProcPositionUpdate:null", nameof(PositionViewModel)));
                        // Positions merged before the reset are discarded, because they belong to
                        // the view that was just cleared.
                        posDictionary.Clear();
                    }
                    else
                    {
                        if (pos.Symbol == null)
                            return;
                        // A later position with the same Key replaces the earlier one, so only the
                        // latest state per key is fed.
                        if (!posDictionary.ContainsKey(pos.Key))
                        {
                            posDictionary.Add(pos.Key, pos);
                        }
                        else
                            posDictionary[pos.Key] = pos;
                    }

                }

                // Feeding happens after the queue is drained, so each key is fed once per pass.
                foreach (var item in posDictionary)
                {
                    try
                    {
                        DefaultPositionView.Feed(item.Value);
                    }
                    catch (Exception ex)
                    {
                        // A failing Feed is logged and the loop continues, so one bad position
                        // neither stops the rest nor ends the worker thread.
                        WriteLog(string.Format("[{0}] {1}", nameof(PositionViewModel), ex.Message), 3);
                    }

                }
            }
        }
        #endregion

        #region [命令] ReloadCommand / CloseAllPositionCommand / ReversePositionCommand / ClosePercentCommand
        /// <summary>
        /// Each read of this property builds a new RelayCommand. Its CanExecute always returns
        /// true.
        /// </summary>
        public ICommand ReloadCommand
        {
            get
            {
                return new RelayCommand(ReloadCommandExcute, CanReloadCommandExcute);
            }
        }

        private bool CanReloadCommandExcute()
        {
            return true;
        }

        /// <summary>
        /// The bound command asks for a server query, while the public ReloadPosition() overload
        /// does not.
        /// </summary>
        private void ReloadCommandExcute()
        {
            ReloadPosition(true);
        }

        public void ReloadPosition()
        {
            ReloadPosition(false);
        }

        /// <summary>
        /// Clears the selection and the view, installs the same predicate the worker uses on reset,
        /// then asks the order service for positions with empty broker, account and symbol
        /// arguments.
        /// </summary>
        private void ReloadPosition(bool isServerQuery)
        {
            SelectedPosition = null;
            DefaultPositionView.Clear();
            defaultPositionView.AddFilter(x =>
            {
                //重設過濾條件時 先看有無設過濾聯絡人
                if (FilterContact.Count > 0 && !FilterContact.Contains(x.ProductShowName))
                    return false;
                if (FilterAccount.Count > 0 && !FilterAccount.Contains(x.ShowAccount))
                    return false;
                if (FilterSymbolType.Count > 0 && !FilterSymbolType.Contains(SymbolTypeName(x.SymbolType)))
                    return false;
                if (FilterExchange.Count > 0 && !FilterExchange.Contains(x.Exchange))
                    return false;
                if (IsShowOpen && (x.SumLongQty > 0 || x.SumShortQty > 0))
                    return true;
                if (IsShowClosed && x.SumLongQty == 0 && x.SumShortQty == 0)
                    return true;
                return false;
            });
            // The query id comes from this instance's hash code.
            string queryId = this.GetHashCode().ToString();
            _orderService.QueryPosition(string.Empty, string.Empty, string.Empty, null, queryId, isServerQuery);
        }

        private RelayCommand<object> _closeAllPositionCommand;
        public ICommand CloseAllPositionCommand
        {
            get
            {
                if (_closeAllPositionCommand == null)
                {
                    _closeAllPositionCommand = new RelayCommand<object>(CloseAllPosition, CanExecuteCloseAllPosition);
                }
                return _closeAllPositionCommand;
            }
        }

        /// <summary>
        /// Shows a confirmation dialog, then sends one CloseAllPosition request per row in
        /// ItemsSource.
        /// </summary>
        private void CloseAllPosition(object obj)
        {
            // The message is built by joining two localized resource strings.
            string msg = Func.GetResource("PositionModule.Msg.k01", null).ToString() + Func.GetResource("PositionModule.Msg.k02", null).ToString();

            DialogWindow msgBox = new DialogWindow(false);
            msgBox.Owner = System.Windows.Application.Current.MainWindow;
            msgBox.txtBlock1.Text = msg;
            msgBox.ShowDialog();
            // Only an explicit false cancels. A null DialogResult goes on to send the orders.
            if (msgBox.DialogResult != null && msgBox.DialogResult == false)
            {
                return;
            }


            foreach (var item in DefaultPositionView.ItemsSource)
            {
                // The extra argument is the compact JSON {"UserKey3":"PositionView"}, the same tag
                // used by every order call in this class.
                _orderService.CloseAllPosition(item.BrokerID, item.AccountID, item.Symbol,
                        OrderType.MARKET, TimeInForce.ROD, new Newtonsoft.Json.Linq.JObject
                        {
                            ["UserKey3"] = "PositionView",
                        }.ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        /// <summary>
        /// Enabled only when ItemsSource exists and has at least one row.
        /// </summary>
        bool CanExecuteCloseAllPosition(object obj)
        {
            if (DefaultPositionView.ItemsSource != null &&
                DefaultPositionView.ItemsSource.Count() > 0)
                return true;
            return false;
        }

        private RelayCommand<object> _reversePositionCommand;
        public ICommand ReversePositionCommand
        {
            get
            {
                if (_reversePositionCommand == null)
                {
                    _reversePositionCommand = new RelayCommand<object>(ReversePosition, CanExecuteReversePosition);
                }
                return _reversePositionCommand;
            }
        }

        /// <summary>
        /// The dialog is posted to the application dispatcher at Background priority, and Wait
        /// blocks the caller until it closes. Only an explicit true confirms, unlike in
        /// CloseAllPosition.
        /// </summary>
        private void ReversePosition(object obj)
        {

            if (SelectedPosition == null)
                return;
            string error_msg = Func.GetResource("PositionModule.Msg.ReversePositions", null).ToString();
            bool isOK = false;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                DialogWindow msgBox = new DialogWindow(false);
                msgBox.Owner = Application.Current.MainWindow;
                msgBox.txtBlock1.Text = error_msg;
                msgBox.ShowDialog();

                if (msgBox.DialogResult != null && msgBox.DialogResult == true)
                {
                    isOK = true;
                }
            })).Wait();

            if (!isOK)
            {
                return;
            }

            // SelectedPosition is read again after the dialog, so whatever is selected at that
            // moment is reversed.
            var item = SelectedPosition;
            _orderService.ReverseNetPosition(item.BrokerID, item.AccountID, item.Symbol, OrderType.MARKET,
                TimeInForce.ROD, new Newtonsoft.Json.Linq.JObject
                {
                    ["UserKey3"] = "PositionView",
                }.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// Allowed only in the ungrouped view, for a selected row with nonzero Quantity, zero
        /// Covered and some available quantity. For example, LongAvailable 0 and ShortAvailable 2
        /// give a sum of 2, so the command is enabled.
        /// </summary>
        bool CanExecuteReversePosition(object obj)
        {
            if (SelectedPositionGrouping == PositionGroupingTypeEnum.None
                && SelectedPosition != null
                && SelectedPosition.Quantity != 0
                && SelectedPosition.Covered == 0
                && SelectedPosition.LongAvailable + SelectedPosition.ShortAvailable > 0)
                return true;
            return false;
        }

        private RelayCommand<object> _closePercentCommand;
        public ICommand ClosePercentCommand
        {
            get
            {
                if (_closePercentCommand == null)
                {
                    _closePercentCommand = new RelayCommand<object>(ClosePercentCommandExcute, CanExecuteClosePercentPosition);
                }
                return _closePercentCommand;
            }
        }

        /// <summary>
        /// Turns the selected text into a fraction: "50" gives 50 and then 0.5. The "Set" entry
        /// does not parse, so nothing happens for it.
        /// </summary>
        private void ClosePercentCommandExcute(object obj)
        {
            if (obj is StringItems && Decimal.TryParse((obj as StringItems).Value, out decimal percent))
                CloseNetPositionByPercent(percent / 100);
        }

        /// <summary>
        /// Requires the ungrouped view and a selected row that still holds long or short quantity.
        /// </summary>
        bool CanExecuteClosePercentPosition(object obj)
        {
            if (SelectedPositionGrouping == PositionGroupingTypeEnum.None
                && SelectedPosition != null
                && (SelectedPosition.SumShortQty > 0 || SelectedPosition.SumLongQty > 0))
                return true;
            return false;

        }
        #endregion

        #region [Group / Filter] SelectedPositionGrouping / GroupingItems

        public List<PositionGroupingTypeEnum> PositionGroupingList
        {
            get { return _positionGroupingList; }
            set { SetProperty(ref _positionGroupingList, value); }
        }

        /// <summary>
        /// Changing the grouping also clears the contract filter through ClearFilter.
        /// </summary>
        public PositionGroupingTypeEnum SelectedPositionGrouping
        {
            get { return _selectedGroup; }
            set
            {
                SetProperty(ref _selectedGroup, value);
                ClearFilter();
            }
        }

        public ObservableCollection<string> GroupingItems
        {
            get { return _groupingItems; }
            set { SetProperty(ref _groupingItems, value); }
        }
        #endregion

        /// <summary>
        /// Switching the selection hides the detail of a previous DetailPositionViewData and shows
        /// the detail of a new one.
        /// </summary>
        public PositionViewData SelectedPosition
        {
            get { return _selectedPosition; }
            set
            {
                if (_selectedPosition is DetailPositionViewData)
                    (_selectedPosition as DetailPositionViewData).IsShowDetail = false;
                SetProperty(ref _selectedPosition, value);
                if (value is DetailPositionViewData)
                    (value as DetailPositionViewData).IsShowDetail = true;
            }
        }

        public DefaultPositionView DefaultPositionView { get { return defaultPositionView; } }

        public bool IsShowOpen
        {
            get
            {
                return isShowOpen;
            }

            set
            {
                // Returning early when the value is unchanged avoids filtering again. Otherwise
                // the view is filtered again before the change is announced.
                if (isShowOpen == value)
                    return;
                isShowOpen = value;
                DefaultPositionView.UpdateFilter();
                RaisePropertyChanged(nameof(IsShowOpen));
            }
        }

        public bool IsShowClosed
        {
            get
            {
                return isShowClosed;
            }

            set
            {
                // Same pattern as IsShowOpen: no work when unchanged, and the filter is updated
                // before notification.
                if (isShowClosed == value)
                    return;
                isShowClosed = value;
                DefaultPositionView.UpdateFilter();
                RaisePropertyChanged(nameof(IsShowClosed));
            }
        }

        public bool IsShowTotalRow
        {
            get { return _isShowTotalRow; }
            set { SetProperty(ref _isShowTotalRow, value); }
        }

        // 單日損益
        private int _ColorFloatProfitByDate;
        public int ColorFloatProfitByDate
        {
            get { return _ColorFloatProfitByDate; }
            set { SetProperty(ref _ColorFloatProfitByDate, value); }
        }

        /// <summary>
        /// Takes a fraction in (0, 1]. For example, 0.2 closes 20 percent, while 0 or 1.5 returns
        /// without a dialog.
        /// </summary>
        public void CloseNetPositionByPercent(decimal percent)
        {
            if (SelectedPosition == null)
                return;
            if (percent <= 0 || percent > 1)
                return;

            string error_msg = Func.GetResource("OrderManager.DialogWindow.k03", null).ToString();
            bool isOK = false;

            // Same blocking dispatcher dialog as ReversePosition, and only an explicit true
            // continues.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                DialogWindow msgBox = new DialogWindow(false);
                msgBox.Owner = Application.Current.MainWindow;
                msgBox.txtBlock1.Text = error_msg;
                msgBox.ShowDialog();

                if (msgBox.DialogResult != null && msgBox.DialogResult == true)
                {
                    isOK = true;
                }
            })).Wait();

            if (!isOK)
            {
                return;
            }

            var item = SelectedPosition;
            // Checked again because the selection can change while the dialog is open.
            if (item != null)
            {
                _orderService.CloseNetPositionByPercent(item.BrokerID, item.AccountID, item.Symbol, percent,
                OrderType.MARKET, TimeInForce.ROD, new Newtonsoft.Json.Linq.JObject
                {
                    ["UserKey3"] = "PositionView",
                }.ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        /// <summary>
        /// Closes a fixed quantity of the selected row's net position. The quantity must be
        /// positive, and the dialog and recheck match CloseNetPositionByPercent.
        /// </summary>
        public void CloseNetPosition(int qty)
        {
            if (SelectedPosition == null)
                return;
            if (qty <= 0)
                return;

            string error_msg = Func.GetResource("OrderManager.DialogWindow.k03", null).ToString();
            bool isOK = false;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                DialogWindow msgBox = new DialogWindow(false);
                msgBox.Owner = Application.Current.MainWindow;
                msgBox.txtBlock1.Text = error_msg;
                msgBox.ShowDialog();

                if (msgBox.DialogResult != null && msgBox.DialogResult == true)
                {
                    isOK = true;
                }
            })).Wait();

            if (!isOK)
            {
                return;
            }

            var item = SelectedPosition;
            if (item != null)
            {
                _orderService.CloseNetPositionByQty(item.BrokerID, item.AccountID, item.Symbol, qty,
                OrderType.MARKET, TimeInForce.ROD, new Newtonsoft.Json.Linq.JObject
                {
                    ["UserKey3"] = "PositionView",
                }.ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        /// <summary>
        /// Returns the localized name for Stock, Futures and Options, falling back to the given
        /// default text. Undefined gives an empty string and any other value gives "-". The filter
        /// predicate and the SymbolType filter dialog both use this text, so their values match.
        /// </summary>
        public static string SymbolTypeName(SymbolType Param)
        {
            string TypeName = "-";
            switch (Param)
            {
                case SymbolType.Stock:
                    TypeName = Func.GetResource("PositionModule.Stock", "证券").ToString();
                    break;
                case SymbolType.Futures:
                    TypeName = Func.GetResource("PositionModule.Futures", "期货").ToString();
                    break;
                case SymbolType.Options:
                    TypeName = Func.GetResource("PositionModule.Options", "期权").ToString();
                    break;
                case SymbolType.Undefined:
                    TypeName = "";
                    break;
                default:
                    break;
            }
            return TypeName;
        }

        public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm { get; private set; }

        /// <summary>
        /// Restores saved settings. Grouping is set last, so its setter also clears the contract
        /// filter. Any exception is logged rather than thrown.
        /// </summary>
        public void SetSettingString(PositionGroupingTypeEnum positionGroupingType, int closePercentSelectedIndex, object tag)
        {
            try
            {
                ClosePercentSelectedIndex = closePercentSelectedIndex;
                Tag = tag;
                SelectedPositionGrouping = positionGroupingType;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("[{0}] {1}", nameof(PositionViewModel), ex.Message), 3);
            }
        }

        private StringItems _closePercentSelectedItem;

        public StringItems ClosePercentSelectedItem
        {
            get { return _closePercentSelectedItem; }
            set
            {
                SetProperty(ref _closePercentSelectedItem, value);
                // Picking the "Set" entry removes it, so that SimpleDialog edits only the preset
                // list. It is then inserted again at index 0 and index 1, the first preset, is
                // selected. The dialog's result is not used, and any exception is swallowed.
                if (value != null && ClosePercentSelectedItem.Value == Func.GetResource("PositionModule.SetPercent", "Set").ToString())
                    try
                    {
                        ClosePercents.RemoveAt(0);
                        bool? set = new SimpleDialog
                        {
                            Owner = Window.GetWindow(parentView),
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            ListItems = ClosePercents
                        }.ShowDialog();
                        ClosePercents.Insert(0, new StringItems { Value = Func.GetResource("PositionModule.SetPercent", "Set").ToString() });
                        ClosePercentSelectedIndex = 1;
                    }
                    catch { }
            }
        }

        /// <summary>
        /// Index of the selected percent entry. Restored by SetSettingString and set to 1 after the
        /// "Set" dialog.
        /// </summary>
        private int _closePercentSelectedIndex;

        public int ClosePercentSelectedIndex
        {
            get { return _closePercentSelectedIndex; }
            set { SetProperty(ref _closePercentSelectedIndex, value); }
        }

        private ObservableCollection<StringItems> _closePercents = new ObservableCollection<StringItems>();

        public ObservableCollection<StringItems> ClosePercents
        {
            get { return _closePercents; }
            set { SetProperty(ref _closePercents, value); }
        }

        public object Tag { get; internal set; }

        private HashSet<string> _filterContact = new HashSet<string>();

        /// <summary>Filter Contracts</summary>
        public HashSet<string> FilterContact
        {
            get { return _filterContact; }
            // Assigning a new set through any of these setters filters the view again. Changing a
            // set in place does not pass through the setter, which is why ClearFilter calls
            // UpdateFilter itself.
            set { SetProperty(ref _filterContact, value); FilterUpdate(); }
        }

        private HashSet<string> _filterAccount = new HashSet<string>();

        /// <summary>Filter Account</summary>
        public HashSet<string> FilterAccount
        {
            get { return _filterAccount; }
            set { SetProperty(ref _filterAccount, value);FilterUpdate(); }
        }

        private HashSet<string> _filterSymbolType = new HashSet<string>();

        /// <summary>Filter SymbolType</summary>
        public HashSet<string> FilterSymbolType
        {
            get { return _filterSymbolType; }
            set { SetProperty(ref _filterSymbolType, value); FilterUpdate(); }
        }

        private HashSet<string> _filterExchange = new HashSet<string>();
        /// <summary>Filter Exchange</summary>
        public HashSet<string> FilterExchange
        {
            get { return _filterExchange; }
            set { SetProperty(ref _filterExchange, value); FilterUpdate(); }
        }

        /// <summary>篩選欄位命令</summary>
        public RelayCommand<object> FilterColumnCommand
        {
            get
            {
                if (_filterColumnCommand == null)
                {
                    _filterColumnCommand = new RelayCommand<object>(FilterColumn);
                }
                return _filterColumnCommand;
            }
        }

        private void FilterUpdate()
        {
            DefaultPositionView.UpdateFilter();
        }


        /// <summary>清除合約篩選條件</summary>
        private void ClearFilter()
        {
            // Only the contract filter is emptied. Account, symbol type and exchange filters stay
            // as they are.
            FilterContact.Clear();
            DefaultPositionView.UpdateFilter();
        }

        /// <summary>篩選欄位事件</summary>
        private void FilterColumn(object obj)
        {
            // Expects a two-element array holding the header ToggleButton and a column name. Any
            // other shape, or an unknown column name, does nothing.
            if (obj is Array a && a.Length == 2 && a.GetValue(0) is ToggleButton tb)
            {
                string columnName;
                switch (columnName = a.GetValue(1) as string)
                {
                    case "Contract":
                        // The choices are the distinct display values of the rows whose IsTopMost
                        // is false. Values in the current filter start out selected.
                        List<SimpleListItem> tabItems = new List<SimpleListItem>();
                        if (DefaultPositionView.ItemsSource != null)
                            tabItems = DefaultPositionView.ItemsSource.Where(p => !p.IsTopMost).Select(p => p.ProductShowName)
                                .Distinct().Select(p => new SimpleListItem(p)).ToList();
                        if (FilterContact.Count > 0)
                        {
                            foreach (var tabItem in tabItems)
                            {
                                if (FilterContact.Contains(tabItem.Text))
                                    tabItem.IsSelected = true;
                            }
                        }
                        // The title comes from application resources, and a missing key gives an
                        // empty title.
                        string title = Application.Current.TryFindResource("ReportModule.Contract") as string;
                        FilterDialogConfirm.Raise(new FilterDialogConfirmNotification { Title = title == null ? string.Empty : title, AllItems = new ObservableCollection<SimpleListItem>(tabItems) },
                            returned =>
                            {
                                if (returned.Confirmed)
                                {
                                    HashSet<string> set = new HashSet<string>();
                                    foreach (var item in returned.SelectedItems.Select(p => p.Text))
                                        set.Add(item);
                                    // On confirm, the filter is replaced with a new set, which
                                    // filters the view again through the setter.
                                    FilterContact = set;
                                }
                                // The toggle reflects whether any items are in the returned
                                // selection, whether or not the dialog was confirmed.
                                tb.IsChecked = returned.SelectedItems.Count() > 0;
                            }
                        );
                        break;
                    case "Account":
                        // The Account column repeats the Contract flow, keyed on ShowAccount and
                        // stored in FilterAccount.
                        tabItems = new List<SimpleListItem>();
                        if (DefaultPositionView.ItemsSource != null)
                            tabItems = DefaultPositionView.ItemsSource.Where(p => !p.IsTopMost).Select(p => p.ShowAccount)
                                .Distinct().Select(p => new SimpleListItem(p)).ToList();
                        if (FilterAccount.Count > 0)
                        {
                            foreach (var tabItem in tabItems)
                            {
                                if (FilterAccount.Contains(tabItem.Text))
                                    tabItem.IsSelected = true;
                            }
                        }
                        title = Application.Current.TryFindResource("PositionModule.Account") as string;
                        FilterDialogConfirm.Raise(new FilterDialogConfirmNotification { Title = title == null ? string.Empty : title, AllItems = new ObservableCollection<SimpleListItem>(tabItems) },
                            returned =>
                            {
                                if (returned.Confirmed)
                                {
                                    HashSet<string> set = new HashSet<string>();
                                    foreach (var item in returned.SelectedItems.Select(p => p.Text))
                                        set.Add(item);
                                    FilterAccount = set;
                                }
                                tb.IsChecked = returned.SelectedItems.Count() > 0;
                            }
                        );
                        break;
                    case "SymbolType":
                        // Items hold display names from SymbolTypeName, so FilterSymbolType stores
                        // text rather than enum values, which matches the predicate's comparison.
                        tabItems = new List<SimpleListItem>();
                        if (DefaultPositionView.ItemsSource != null)
                            tabItems = DefaultPositionView.ItemsSource.Where(p => !p.IsTopMost).Select(p => p.SymbolType)
                                .Distinct().Select(p => new SimpleListItem(SymbolTypeName(p))).ToList();
                        if (FilterSymbolType.Count > 0)
                        {
                            foreach (var tabItem in tabItems)
                            {
                                if (FilterSymbolType.Contains(tabItem.Text))
                                    tabItem.IsSelected = true;
                            }
                        }
                        title = Application.Current.TryFindResource("PositionModule.SymbolType") as string;
                        FilterDialogConfirm.Raise(new FilterDialogConfirmNotification { Title = title == null ? string.Empty : title, AllItems = new ObservableCollection<SimpleListItem>(tabItems) },
                            returned =>
                            {
                                if (returned.Confirmed)
                                {
                                    HashSet<string> set = new HashSet<string>();
                                    foreach (var item in returned.SelectedItems.Select(p => p.Text))
                                        set.Add(item);
                                    FilterSymbolType = set;
                                }
                                tb.IsChecked = returned.SelectedItems.Count() > 0;
                            }
                        );
                        break;
                    case "Exchange":
                        // The Exchange column repeats the same flow, keyed on Exchange and stored
                        // in FilterExchange.
                        tabItems = new List<SimpleListItem>();
                        if (DefaultPositionView.ItemsSource != null)
                            tabItems = DefaultPositionView.ItemsSource.Where(p => !p.IsTopMost).Select(p => p.Exchange).Distinct().Select(p => new SimpleListItem(p))
                                .ToList();
                        if (FilterExchange.Count > 0)
                        {
                            foreach (var tabItem in tabItems)
                            {
                                if (FilterExchange.Contains(tabItem.Text))
                                    tabItem.IsSelected = true;
                            }
                        }
                        title = Application.Current.TryFindResource("ReportModule.Exchange") as string;
                        FilterDialogConfirm.Raise(new FilterDialogConfirmNotification { Title = title == null ? string.Empty : title, AllItems = new ObservableCollection<SimpleListItem>(tabItems) },
                            returned =>
                            {
                                if (returned.Confirmed)
                                {
                                    HashSet<string> set = new HashSet<string>();
                                    foreach (var item in returned.SelectedItems.Select(p => p.Text))
                                        set.Add(item);
                                    FilterExchange = set;
                                }
                                tb.IsChecked = returned.SelectedItems.Count() > 0;
                            }
                        );
                        break;
                }
            }
        }
    }
}
