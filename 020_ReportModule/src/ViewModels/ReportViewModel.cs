/*
 * Backs a WPF order-report grid. It pulls execution reports from the order service found through
 * the service locator and keeps each one as a ReportData, both in a list of top-level orders and
 * in a dictionary keyed by ReportID. The rows that pass the current filters are mirrored into the
 * observable collection bound to the view's datagrid. SetService must run first: it subscribes to
 * the service's query, live-report, reset and account events and starts a query tagged with this
 * instance's GUID, whose answers feed OnQueryExecutionReport until the last one, while
 * OnExecutionReport applies live changes. Group orders appear as a parent row followed by child
 * rows, which ShowSubReport inserts and HideSubReprot removes; for group types 50 through 59 a
 * child is swapped into the parent's row. While the grid is bound, grid and collection changes are
 * queued on the view's dispatcher, and FilterUpdate rebuilds the rows from the cache whenever a
 * filter changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Interactivity.InteractionRequest;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Command;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using ReportModule.Views;
using System.Threading;
using I4Framework;
using Puzzle.Predefine.Notifications;
using System.Diagnostics;

namespace ReportModule.ViewModels
{
    public class ReportViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Must be assigned before SetService, FilterUpdate or any command runs, because almost
        /// every path dereferences view.Dispatcher or view.datagrid.
        /// </summary>
        public ReportView view;

        /// <summary>
        /// Shared by every instance; caught exceptions are written here, and WriteLog forwards its
        /// levels 2 and 3 to it.
        /// </summary>
        private static readonly ICommonLogs commonLogs = ReportModule.CommonLogs;

		/// <summary>
		/// Public static ExecType code tables shared by all instances; ReportFilter tests the
		/// NoDeal, Err and Pause filters against list_execType2, list_execType3 and list_execType4
		/// respectively.
		/// </summary>
		public static int[] list_execType1 = new int[] { 0, 1, 2, 4, 6, 11, 13, 14, 15, 16, 23 };
		public static int[] list_execType2 = new int[] { 3, 4, 5, 6, 7 };
		public static int[] list_execType3 = new int[] { 8, 9, 10, 12, 18 };
		public static int[] list_execType4 = new int[] { 13, 14, 15, 16, 20 };
		public static int[] list_execType6 = new int[] { 0, 1, 2, 4, 6, 9, 23 };
		public static int[] list_execType7 = new int[] { 8, 9 };
		public static int[] list_execType8 = new int[] { 10, 12, 18 };
		public static int[] list_execType9 = new int[] { 20 };
		public static int[] list_canNotCancel = new int[]{3,5,7,8,10,11,12,15,18,21,22};

        #region bool IsSelectedAll
        /// <summary>
        /// Bound to the select-all check box; SetCancelButtonEnable recomputes it from the
        /// cancelable rows after selections change.
        /// </summary>
        public bool IsSelectedAll
        {
            get { return _IsSelectedAll; }
            set { SetProperty(ref _IsSelectedAll, value); }
        }
        #endregion
        #region string GroupServiceGUID

        /// <summary>
        /// Stored without a change notification, so bindings do not see later assignments.
        /// </summary>
        public string GroupServiceGUID
        {
            get { return _groupServiceGUID; }
            set { _groupServiceGUID = value; }
        }
        #endregion
        #region string ServiceGUID

        /// <summary>
        /// Setting the value also derives _shortID, which LoadParameter writes to the log alongside
        /// the full value.
        /// </summary>
        public string ServiceGUID
        {
            get { return _serviceGUID; }
            set
            {
                _serviceGUID = value;
                // IndexOf is called on the new value, so it must not be null. With "ab12-cd34"
                // nfind is 4 and _shortID becomes "ab12"; with no dash, or a dash at index 0, the
                // whole string is kept.
                int nfind = _serviceGUID.IndexOf('-');
                if (nfind > 0)
                {
                    _shortID = _serviceGUID.Substring(0, nfind);
                }
                else
                {
                    _shortID = _serviceGUID;
                }
            }
        }
        #endregion
        #region ExecutionReport SelectedItem
        private ExecutionReport _selectedItem;
        public ExecutionReport SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }
        #endregion            
        #region ObservableCollection<string> VisibleOrderIDs
        private ObservableCollection<string> _VisibleOrderIDs = new ObservableCollection<string>();
        /// <summary>
        /// Order IDs toggled by EyeBlink and filled by ReportFilter and ShowOrHideEyes. Callers
        /// edit this collection in place and then raise a VisibleOrderIDs property change, which
        /// makes bindings on the property itself re-read it.
        /// </summary>
        public ObservableCollection<string> VisibleOrderIDs
        {
            get { return _VisibleOrderIDs; }
            set { SetProperty(ref _VisibleOrderIDs, value); RaisePropertyChanged("VisibleOrderIDs"); }
        }
        #endregion
        #region ReportFilterTypeEnum ReportFilterType
        private ReportFilterTypeEnum _reportFilterType;
        /// <summary>
        /// The setter raises and refilters on every assignment, even when the value is unchanged,
        /// and FilterUpdate rebuilds the whole grid.
        /// </summary>
        public ReportFilterTypeEnum ReportFilterType
        {
            get { return _reportFilterType; }
            set
            {
                _reportFilterType = value;
                RaisePropertyChanged("ReportFilterType");
                FilterUpdate();
            }
        }
        #endregion

        /// <summary>
        /// Maps a child ReportID to its parent ExecutionReport, filled from the SubIds of header
        /// and normal reports in both report handlers; a later parent listing the same child
        /// overwrites the entry. DoReportReset and Reflash do not clear it.
        /// </summary>
        public Dictionary<string, ExecutionReport> ReportSubToParent = new Dictionary<string, ExecutionReport>();
        /// <summary>
        /// Top-level orders only, newest live ones inserted at the front; FilterUpdate and
        /// FilterColumn enumerate it, so child reports held only in dict_all_report are never
        /// listed as top-level rows.
        /// </summary>
        private List<ReportData> list_all_report = new List<ReportData>();
        /// <summary>
        /// Every known report, parent or child, by ReportID; the ShowSubReport and HideSubReprot
        /// lookups go through it.
        /// </summary>
        private Dictionary<string, ReportData> dict_all_report = new Dictionary<string, ReportData>();
        /// <summary>
        /// The rows the grid shows once it is assigned to view.datagrid.ItemsSource in code.
        /// DoReportReset and Reflash replace this instance, so a reference taken earlier can point
        /// to a collection that is no longer displayed.
        /// </summary>
        public ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();
        private string _serviceGUID = string.Empty;
        private string _groupServiceGUID = string.Empty;
        private string _shortID = string.Empty;
        /// <summary>
        /// Passed as the request ID in QueryExecutionReport; OnQueryExecutionReport drops answers
        /// carrying any other ID, so each instance only consumes replies to its own query.
        /// </summary>
        private string _viewModelGUID = Guid.NewGuid().ToString();

        /// <summary>
        /// Only the dialog request is created here; there is no order service or data until
        /// SetService is called.
        /// </summary>
        public ReportViewModel()
        {
            FilterDialogConfirm = new InteractionRequest<FilterDialogConfirmNotification>();
        }

        /// <summary>
        /// Handlers are attached before QueryExecutionReport is sent so replies to the query have a
        /// handler when they arrive. The account list fetched here is what OnAccountUpdate later
        /// compares against.
        /// </summary>
        public void SetService()
        {
            var orderServiceFactory = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = orderServiceFactory.FetchOrderService();
            _accList = _orderService.GetTradingAccount(false);
            _orderService.OnQueryExecutionReport += OnQueryExecutionReport;
            _orderService.OnExecutionReport += OnExecutionReport;
            _orderService.OnReportReset += OnReportReset;
            _orderService.OnAccountUpdate += OnAccountUpdate;
            QueryExecutionReport();
        }

        /// <summary>
        /// Detaches the four handlers so the service no longer calls into this view model, then
        /// drops the service reference.
        /// </summary>
        public void Dispose()
        {
            if (_orderService != null)
            {
                _orderService.OnQueryExecutionReport -= OnQueryExecutionReport;
                _orderService.OnExecutionReport -= OnExecutionReport;
                _orderService.OnReportReset -= OnReportReset;
                _orderService.OnAccountUpdate -= OnAccountUpdate;
                _orderService = null;
            }

            // _accList is only assigned by SetService and OnAccountUpdate, so Dispose expects
            // SetService to have run.
            _accList.Clear();
        }
        private IOrderService _orderService;
        private List<TradingAccount> _accList;

        #region -- ICommand Event --

        /// <summary>
        /// Raised by FilterColumn; the view's interaction trigger shows the dialog and hands the
        /// notification back to the callback passed with Raise.
        /// </summary>
        public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm { get; private set; }


        private bool _IsSelectedAll;

        #region EyeBlinkCommand
        /// <summary>
        /// Each command is created on first read and reused afterward; the same lazy pattern
        /// repeats for every command below.
        /// </summary>
        private RelayCommand<object> _eyeBlinkCommand;

        public ICommand EyeBlinkCommand
        {
            get
            {
                if (_eyeBlinkCommand == null)
                    _eyeBlinkCommand = new RelayCommand<object>(EyeBlink);

                return _eyeBlinkCommand;
            }
        }

        /// <summary>
        /// Toggles an order ID in VisibleOrderIDs for the row the view passes in. The work is
        /// queued at background priority, so it runs after EyeBlink returns.
        /// </summary>
        private void EyeBlink(object rt)
        {
            view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new System.Threading.ThreadStart(() =>
            {
                // ExecutionReport and ReportData rows toggle the ID (add if absent, remove if
                // present), so two clicks on the same row restore the original set; a FilledReport
                // only ever adds. A null or empty OrderID and any other parameter type change
                // nothing.
                if (rt is ExecutionReport report)//母單使用    
                {
                    //接口使用                  
                    if (!String.IsNullOrEmpty(report.OrderID))
                    {
                        if (!VisibleOrderIDs.Contains(report.OrderID))
                        {
                            VisibleOrderIDs.Add(report.OrderID);
                        }
                        else
                        {
                            VisibleOrderIDs.Remove(report.OrderID);
                        }
                        RaisePropertyChanged("VisibleOrderIDs");
                    }

                }
                else if (rt is FilledReport fr)
                {
                    //接口使用
                    if (!String.IsNullOrEmpty(fr.OrderID))
                    {
                        if (!VisibleOrderIDs.Contains(fr.OrderID))
                        {
                            VisibleOrderIDs.Add(fr.OrderID);
                        }
                        RaisePropertyChanged("VisibleOrderIDs");
                    }

                }
                else
                {
                    var sub = rt as ReportData;//子單使用
                    if (sub != null)
                    {
                        //接口使用
                        if (!String.IsNullOrEmpty(sub.OrderID))
                        {
                            if (!VisibleOrderIDs.Contains(sub.OrderID))
                            {
                                VisibleOrderIDs.Add(sub.OrderID);
                            }
                            else
                            {
                                VisibleOrderIDs.Remove(sub.OrderID);
                            }
                            RaisePropertyChanged("VisibleOrderIDs");
                        }
                    }
                }
            }));
        }
        #endregion
        #region CancelOrderCommand
        private RelayCommand<object> _cancelOrderCommand;
        public ICommand CancelOrderCommand
        {
            get
            {
                if (_cancelOrderCommand == null)
                    _cancelOrderCommand = new RelayCommand<object>(CancelOrder);

                return _cancelOrderCommand;
            }
        }

        /// <summary>
        /// Only a ReportData parameter triggers a cancel, sent by its ReportID; any exception from
        /// the service is swallowed, so the view gets no feedback on failure.
        /// </summary>
        protected void CancelOrder(object param)
        {
            try
            {
                if (param is ReportData execData)
                {
                    _orderService.CancelOrder(execData.ReportID);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region ChangeMarketOrderCommand
        private RelayCommand<object> _changeMarketOrderCommand;
        public ICommand ChangeMarketOrderCommand
        {
            get
            {
                if (_changeMarketOrderCommand == null)
                    _changeMarketOrderCommand = new RelayCommand<object>(ChangeMarketOrder);

                return _changeMarketOrderCommand;
            }
        }
        /// <summary>
        /// Only ReportData is handled; its ReportID, broker, account and symbol are copied into a
        /// new OrderData, and service exceptions are swallowed.
        /// </summary>
        private void ChangeMarketOrder(object param)
        {
            try
            {
                if (param is ReportData execData)
                {
                    var d = new OrderData();
                    d.ReportID = execData.ReportID;
                    // The service picks the market time in force from this account's order types for the symbol.
                    d.BrokerId = execData.BrokerID; d.AccountId = execData.Account; d.Symbol = execData.Symbol;
                    _orderService.ChangeMarketOrder(d);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region DeActiveOrderCommand
        private RelayCommand<object> _deActiveOrderCommand;
        public ICommand DeActiveOrderCommand
        {
            get
            {
                if (_deActiveOrderCommand == null)
                    _deActiveOrderCommand = new RelayCommand<object>(DeActiveOrder);

                return _deActiveOrderCommand;
            }
        }
        /// <summary>
        /// Only ReportID is filled into the OrderData; the action code 2 selects deactivation in
        /// ChangeOrderAction, and exceptions are swallowed.
        /// </summary>
        private void DeActiveOrder(object param)
        {
            try
            {
                if (param is ReportData execData)
                {
                    var d = new OrderData();
                    d.ReportID = execData.ReportID;
                    _orderService.ChangeOrderAction(d, 2);	// 2: 停用
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region ActiveOrderCommand
        private RelayCommand<object> _activeOrderCommand;
        public ICommand ActiveOrderCommand
        {
            get
            {
                if (_activeOrderCommand == null)
                    _activeOrderCommand = new RelayCommand<object>(ActiveOrder);

                return _activeOrderCommand;
            }
        }
        /// <summary>
        /// Same shape as DeActiveOrder, with action code 1.
        /// </summary>
        private void ActiveOrder(object param)
        {
            try
            {
                if (param is ReportData execData)
                {
                    var d = new OrderData();
                    d.ReportID = execData.ReportID;
                    _orderService.ChangeOrderAction(d, 1);	// 啟動
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        private RelayCommand<object> _filterColumnCommand;
        public RelayCommand<object> FilterColumnCommand
        {
			get
			{
                if (_filterColumnCommand == null)
                    _filterColumnCommand = new RelayCommand<object>(FilterColumn);

                return _filterColumnCommand;
            }
        }

        /// <summary>
        /// Expects a two-element array from the view: the column's ToggleButton and a column key
        /// string; any other shape, or a key other than Contract, Account or Exchange, does
        /// nothing.
        /// </summary>
        private void FilterColumn(object obj)
        {
            if (obj is Array param && param.Length == 2)
            {
                if (param.GetValue(0) is ToggleButton tb)
                {
                    switch (param.GetValue(1) as string)
                    {
                        case "Contract":
                            {
                                // Choices are the distinct product names of top-level reports in
                                // list_all_report, in their first-seen order; values already in
                                // FilterContact start out selected.
                                List<SimpleListItem> list = list_all_report.Select(p => p.ProductName).Distinct().Select(p => new SimpleListItem(p)).ToList();
                                if (this.FilterContact.Count > 0)
                                {
                                    foreach (SimpleListItem item in list)
                                    {
                                        if (this.FilterContact.Contains(item.Text))
                                        {
                                            item.IsSelected = true;
                                        }
                                    }
                                }
                                // TryFindResource returns null when the key is missing, so the
                                // title falls back to an empty string.
                                string strTitle = Application.Current.TryFindResource("ReportModule.Contract") as string;
                                // On confirm the selection replaces FilterContact, whose setter
                                // runs FilterUpdate. The toggle's checked state follows the
                                // returned selection count even when the dialog is cancelled.
                                this.FilterDialogConfirm.Raise(new FilterDialogConfirmNotification { Title = strTitle ?? string.Empty, AllItems = new ObservableCollection<SimpleListItem>(list) }, returned =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        this.FilterContact = returned.SelectedItems.Select(p => p.Text).ToList();
                                    }

                                    tb.IsChecked = returned.SelectedItems.Count() > 0;
                                });
                            }
                            break;
                        case "Account":
                            {
                                // Same flow as Contract, over ShowAccount values, feeding
                                // FilterAccount.
                                List<SimpleListItem> list = list_all_report.Select(p => p.ShowAccount).Distinct().Select(p => new SimpleListItem(p)).ToList();
                                if (this.FilterAccount.Count > 0)
                                {
                                    foreach (SimpleListItem item in list)
                                    {
                                        if (this.FilterAccount.Contains(item.Text))
                                        {
                                            item.IsSelected = true;
                                        }
                                    }
                                }
                                string strTitle = Application.Current.TryFindResource("ReportModule.Account") as string;

                                this.FilterDialogConfirm.Raise(new FilterDialogConfirmNotification { Title = strTitle ?? string.Empty , AllItems = new ObservableCollection<SimpleListItem>(list) }, returned =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        this.FilterAccount = returned.SelectedItems.Select(p => p.Text).ToList();
                                    }

                                    tb.IsChecked = returned.SelectedItems.Count() > 0;
                                });
                            }
                            break;
                        case "Exchange":
                            {
                                // Same flow over Exchange values; the confirmed texts are gathered
                                // into a HashSet, so duplicates collapse before FilterExchange's
                                // setter refilters.
                                List<SimpleListItem> list = list_all_report.Select(p => p.Exchange).Distinct().Select(p => new SimpleListItem(p)).ToList();
                                if (this.FilterExchange.Count > 0)
                                {
                                    foreach (SimpleListItem item in list)
                                    {
                                        if (this.FilterExchange.Contains(item.Text))
                                        {
                                            item.IsSelected = true;
                                        }
                                    }
                                }
                                string strTitle = Application.Current.TryFindResource("ReportModule.Exchange") as string;
                                this.FilterDialogConfirm.Raise(new FilterDialogConfirmNotification { Title = strTitle ?? string.Empty, AllItems = new ObservableCollection<SimpleListItem>(list) }, returned =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        HashSet<string> set = new HashSet<string>();
                                        foreach (string s in returned.SelectedItems.Select(p => p.Text))
                                        {
                                            set.Add(s);
                                        }
                                        this.FilterExchange = set;
                                    }

                                    tb.IsChecked = returned.SelectedItems.Count() > 0;
                                });
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Re-runs FilterUpdate with the current filters, rebuilding every row from
        /// list_all_report.
        /// </summary>
        private ICommand _filterCommand;
        public ICommand FilterCommand
        {
            get
            {
                if (_filterCommand == null)
                    _filterCommand = new RelayCommand(FilterUpdate);

                return _filterCommand;
            }
        }

        #region SelectAllOrderCommand
        private RelayCommand<object> _selectAllOrderCommand;
        public ICommand SelectAllOrderCommand
        {
            get
            {
                if (_selectAllOrderCommand == null)
                    _selectAllOrderCommand = new RelayCommand<object>(SelectAllOrder, CanSelectAllOrder);

                return _selectAllOrderCommand;
            }
        }
        private bool CanSelectAllOrder(object obj)
        {
            return true;
        }

        /// <summary>
        /// obj is converted with ToString, so a null parameter throws. "True" or "false" parse in
        /// any letter case, and any other text gives false and deselects. Only rows with
        /// CancelBtnEnable change, then SetCancelButtonEnable refreshes the select-all and
        /// cancel-button state.
        /// </summary>
        private void SelectAllOrder(object obj)
        {
            bool.TryParse(obj.ToString(), out bool bVal);
            foreach (ReportData data in reportDatas)
            {
                if (data.CancelBtnEnable == true)
                {
                    data.IsSelected = bVal;
                }
            }
            SetCancelButtonEnable();
        }
        #endregion
        #region ReportIsExpandedAllOrder
        /// <summary>
        /// Raises only on an actual change; FilterUpdate resets it to true along with each row's
        /// bIsExpanded.
        /// </summary>
        public bool bIsExpandedAll
        {
            get { return _bIsExpandedAll; }
            set
            {
                if (_bIsExpandedAll == value)
                    return;
                _bIsExpandedAll = value;
                RaisePropertyChanged("bIsExpandedAll");
            }
        }
        private bool _bIsExpandedAll = true;
        #endregion
        #region ReportIsShowAllFillOrder
        /// <summary>
        /// Read by ShowOrHideEyes to decide between filling VisibleOrderIDs and clearing it.
        /// </summary>
        public bool bIsShowAllFill
        {
            get { return _bIsShowAllFill; }
            set
            {
                if (_bIsShowAllFill == value)
                    return;
                _bIsShowAllFill = value;
                RaisePropertyChanged("bIsShowAllFill");
            }
        }
        private bool _bIsShowAllFill = true;
        #endregion

        #region CancelSelectedOrderCommand
        private RelayCommand _cancelSelectedOrderCommand;
        public ICommand CancelSelectedOrderCommand
        {
            get
            {
                if (_cancelSelectedOrderCommand == null)
                    _cancelSelectedOrderCommand = new RelayCommand(CancelSelectedOrder);

                return _cancelSelectedOrderCommand;
            }
        }
        private bool CanExecuteCancelSelectedOrder()
        {
            return true;
        }
        /// <summary>
        /// Sends one CancelOrder per row whose IsSelected is true, by ReportID, in grid order.
        /// </summary>
        private void CancelSelectedOrder()
        {
            var selectedList = reportDatas.Where(p => p.IsSelected == true);
            foreach (ReportData data in selectedList)
            {
                _orderService.CancelOrder(data.ReportID);
            }
        }
        #endregion
        #region AllCancelCommand
        private RelayCommand _allCancelCommand;
        public ICommand AllCancelCommand
        {
            get
            {
                if (_allCancelCommand == null)
                    _allCancelCommand = new RelayCommand(AllCancel);

                return _allCancelCommand;
            }
        }
        /// <summary>
        /// Cancels every displayed row whose CancelBtnEnable is true, selected or not; orders
        /// hidden by the current filters are not in reportDatas and are left alone.
        /// </summary>
        public void AllCancel()
        {
            var selectedList = reportDatas.Where(p => p.CancelBtnEnable == true);
            foreach (ReportData data in selectedList)
            {
                _orderService.CancelOrder(data.ReportID);
            }
        }
        #endregion
        #region AllBuyCancelCommand
        private RelayCommand _allBuyCancelCommand;
        public ICommand AllBuyCancelCommand
        {
            get
            {
                if (_allBuyCancelCommand == null)
                    _allBuyCancelCommand = new RelayCommand(AllBuyCancel);

                return _allBuyCancelCommand;
            }
        }
        /// <summary>
        /// Same as AllCancel, restricted to rows with Side 1.
        /// </summary>
        public void AllBuyCancel()
        {
            var selectedList = reportDatas.Where(p => p.CancelBtnEnable == true && p.Side == 1);
            foreach (ReportData data in selectedList)
            {
                _orderService.CancelOrder(data.ReportID);
            }
        }
        #endregion
        #region AllSellCancelCommand
        private RelayCommand _allSellCancelCommand;
        public ICommand AllSellCancelCommand
        {
            get
            {
                if (_allSellCancelCommand == null)
                    _allSellCancelCommand = new RelayCommand(AllSellCancel);

                return _allSellCancelCommand;
            }
        }
        /// <summary>
        /// Same as AllCancel, restricted to rows with Side 2.
        /// </summary>
        public void AllSellCancel()
        {
            var selectedList = reportDatas.Where(p => p.CancelBtnEnable == true && p.Side == 2);
            foreach (ReportData data in selectedList)
            {
                _orderService.CancelOrder(data.ReportID);
            }
        }
        #endregion
        #region ChangeOrderPriceVolumeCommand
        private RelayCommand<object> _changeOrderPriceVolumeCommand;

        public ICommand ChangeOrderPriceVolumeCommand
        {
            get
            {
                if (_changeOrderPriceVolumeCommand == null)
                    _changeOrderPriceVolumeCommand = new RelayCommand<object>(ChangeOrderPriceVolume);

                return _changeOrderPriceVolumeCommand;
            }
        }              

		/// <summary>
		/// Opens a modal EditOrderWindow for the row, owned by the main window, and blocks until it
		/// closes; other parameter types are ignored.
		/// </summary>
		public void ChangeOrderPriceVolume(object obj)
        {
			if (obj is ReportData selectedItem)
			{
				var editWindow = new EditOrderWindow(selectedItem)
				{
					Owner = Application.Current.MainWindow
				};
				editWindow.ShowDialog();
			}
		}

		#endregion
		#endregion

		protected void OnReportReset()
        {
            DoReportReset();
        }
        /// <summary>
        /// Handles replies to this instance's query. Header and normal reports become top-level
        /// rows and are cached; GroupSub reports are cached and shown under their parent when it is
        /// visible and expanded. The last reply re-inserts children under every expanded header
        /// row.
        /// </summary>
        protected void OnQueryExecutionReport(ExecutionReport report, string reportId, bool isLast)
        {
            WriteLog("[OnQueryExecutionReport] " + report.Symbol + " " + report.ReportID + ", " + report.OpenClose.ToString() + ", " + report.GrpOrdType + ", " + isLast.ToString());

            try
            {
                // Replies tagged for other instances' queries arrive on the same event and are
                // skipped here.
                if (this._viewModelGUID != reportId)
                {
                    return;
                }

                // After the reply flagged isLast is handled, the flag stays false and later query
                // replies are ignored until Reflash re-arms it; the last reply itself still runs
                // through the rest of the method.
                if (!this.isFirstOnQueryExecutionReport)
                {
                    return;
                }
                else if (isLast)
                {
                    this.isFirstOnQueryExecutionReport = false;
                }

                if (report.GroupOrderType == Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupHeader || report.GroupOrderType == Puzzle.Predefine.Enum.Services.Order.GroupOrderType.Normal)
                {
                    // Records each listed child under this parent so later child reports can find
                    // where to be shown.
                    foreach (string id in report.SubIds)
                    {
                        ReportSubToParent[id] = report;
                    }
                    ReportData rd = new ReportData(report);
                    list_all_report.Add(rd);
                    dict_all_report[rd.ReportID] = rd;
                    // The ExecutionReport branch of ReportFilter is used here, so the Active
                    // filter tests LeavesQty rather than CancelBtnEnable.
                    if (ReportFilter(report))
                    {
                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            new System.Threading.ThreadStart(() => { reportDatas.Add(rd); }));


                        // Any child of this parent that was earlier shown as a top-level row is
                        // removed. Each removal is queued after the add above, and only the first
                        // row with the matching ReportID goes.
                        foreach (string id in report.SubIds)
                        {
                            view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                new System.Threading.ThreadStart(() =>
                                {                                    
                                    foreach (ReportData item in reportDatas.Cast<ReportData>().ToList())
                                    {
                                        if (item.ReportID == id)
                                        {
                                            reportDatas.Remove(item);
                                            break;
                                        }
                                    }
                                }));
                        }
                        // needDispatcher is true because this runs outside the queued UI work and
                        // ShowSubReport must queue its grid inserts.
                        if (report.SubIds.Count > 0 && rd.bIsExpanded == true)
                        {
                            ShowSubReport(true, rd);
                        }
                    }
                }
                else if (report.GroupOrderType == Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupSub)
                {
                    // Children are cached in dict_all_report only, never in list_all_report, so
                    // FilterUpdate reaches them only through ShowSubReport.
                    ReportData rd = new ReportData(report);
                    dict_all_report[rd.ReportID] = rd;
                    view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Threading.ThreadStart(() =>
                        {
                            if (ReportSubToParent.ContainsKey(report.ReportID))
                            {
                                if (dict_all_report.ContainsKey(ReportSubToParent[report.ReportID].ReportID))
                                {
                                    var rd_par = dict_all_report[ReportSubToParent[report.ReportID].ReportID];
                                    // A child is shown only if the service still lists it under
                                    // that parent and the parent row is in the grid and expanded.
                                    if ((_orderService.GetSubOrderReportID(rd_par.ReportID)).Contains(report.ReportID) && rd_par.bIsExpanded == true && reportDatas.Contains(rd_par))
                                        ShowSubReport(false, rd_par, rd);
                                }
                                else
                                {
                                    // Level 2 goes to the warning log, unlike the default level 1,
                                    // which WriteLog discards.
                                    WriteLog("[OnQueryExecutionReport] " + report.ReportID + ": cant find" + ReportSubToParent[report.ReportID].ReportID, 2);
                                }
                            }
                        }));
                }

                // Walks a snapshot of the rows present now and asks ShowSubReport to add missing
                // children of each expanded header; ShowSubReport's queued path skips rows already
                // present, so children inserted earlier are not duplicated.
                if (isLast == true)
                {
                    foreach (ReportData data in reportDatas.Cast<ReportData>().ToList())
                    {
                        if (data.GroupOrderType == Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupHeader && data.bIsExpanded == true)
                            ShowSubReport(true, data);
                    }
                    RaisePropertyChanged("VisibleOrderIDs");
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Inserts child rows under parent rd: every child when sub is null, otherwise just sub.
        /// Children come from the service's sub-order ID list and must already be in
        /// dict_all_report and pass ReportFilter. Last child gets "└", others "├". For group types
        /// 50–59 a child whose ExecType is not 8 takes the parent's row and rd moves down as a
        /// child, both marked IsChanged and linked through GroupMaster and GroupSlaver.
        /// needDispatcher only affects the sub == null path.
        /// </summary>
        public void ShowSubReport(bool needDispatcher, ReportData rd, ReportData sub = null)
        {
            try
            {
                string origID = rd.ReportID;
                // For type "71" the first two characters are dropped, so a parent ReportID "XY123"
                // gives origID "123"; the child whose ReportID equals origID later has its
                // OriginalQty reset.
                if (rd.GrpOrdType == "71") origID = origID.Substring(2);
                // A GrpOrdType that does not parse leaves nGrpOrdType at 0; the swap test
                // nGrpOrdType / 10 == 5 holds only for 50 through 59.
                int.TryParse(rd.GrpOrdType, out int nGrpOrdType);

                List<ReportData> list_add = new List<ReportData>();
                List<ReportData> list_chg = new List<ReportData>();
                var ids = _orderService.GetSubOrderReportID(rd.ReportID);
                if (sub == null)
                {
                    // An IsChanged rd here is a child that took its parent's row, so its siblings
                    // are read from the real parent, GroupMaster, and the parent itself is listed
                    // first so it comes back as a child row.
                    if (rd.IsChanged)
                    {
                        ids = _orderService.GetSubOrderReportID(rd.GroupMaster);
                        if (dict_all_report.ContainsKey(rd.GroupMaster))
                        {
                            ReportData rdSub = dict_all_report[rd.GroupMaster];
                            list_add.Add(rdSub);
                        }
                        // The reverse walk is undone by the repeated inserts at ii + 1 below: ids
                        // [X, Y, Z] give list_add [M, Z, Y, X], which ends up in the grid as rd,
                        // X, Y, Z, M.
                        for (int i = ids.Count() - 1; i >= 0; i--)
                        {
                            var id = ids[i];
                            if (id != rd.ReportID && dict_all_report.ContainsKey(id))
                            {
                                ReportData rdSub = dict_all_report[id];
                                if (ReportFilter(rdSub))
                                {
                                    list_add.Add(rdSub);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Each child that passes the filter goes either to list_chg, to be swapped
                        // into rd's row, or to list_add, to be inserted below rd.
                        foreach (var id in ids)
                        {
                            WriteLog("[ShowSubReport] 0:" + id);
                            if (dict_all_report.ContainsKey(id))
                            {
                                ReportData rdSub = dict_all_report[id];
                                if (ReportFilter(rdSub))
                                {
                                    int i = ids.IndexOf(id);
                                    if (nGrpOrdType / 10 == 5 && rdSub.ExecType != 8)
                                    {
                                        if (i == ids.Count - 1)
                                            rdSub.GroupSymbol = "└";
                                        else
                                            rdSub.GroupSymbol = "├";
                                        list_chg.Add(rdSub);
                                        WriteLog("[ShowSubReport] 0-change:" + rdSub.ReportID);
                                    }
                                    else
                                    {
                                        //子單會分批成交及單一部位成修改後新量異動, 原張數不一致, 改為和原母單數一致
                                        if (rd.GrpOrdType == "71" && origID == rdSub.ReportID)
                                            rdSub.OriginalQty = rdSub.OrderQty;
                                        // The last child is put at the front of list_add and the
                                        // rest appended, so after the inserts at ii + 1 the last
                                        // child sits at the bottom: ids [A, B, C] give list_add
                                        // [C, A, B] and grid order rd, B, A, C.
                                        if (i == ids.Count - 1)
                                        {
                                            rdSub.GroupSymbol = "└";
                                            list_add.Insert(0, rdSub);
                                        }
                                        else
                                        {
                                            rdSub.GroupSymbol = "├";
                                            list_add.Add(rdSub);
                                        }
                                        WriteLog("[ShowSubReport] 0-add:" + rdSub.ReportID);
                                    }
                                }
                                else
                                {
                                    WriteLog("[ShowSubReport] 0:ReportFilter:" + id);
                                }
                            }
                            else
                            {
                                WriteLog("[ShowSubReport] 0:not find dict_all_report:" + id);
                            }
                        }
                    }
                    WriteLog("[ShowSubReport] 0:idx:" + rd.ReportID + ", " + list_add.Count().ToString() +", "+ list_chg.Count().ToString());
                    // The queued path re-reads rd's index when it runs and skips rows already
                    // present, so repeated calls do not duplicate children.
                    if (needDispatcher == true)
                    {
                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            new System.Threading.ThreadStart(() =>
                            {
                                try
                                {
                                    int ii = reportDatas.IndexOf(rd);
                                    // If rd has left the grid by the time this runs, nothing is
                                    // inserted.
                                    if (ii >= 0)
                                    {
                                        foreach (var item in list_add)
                                        {
                                            if (!reportDatas.Contains(item))
                                                reportDatas.Insert(ii + 1, item);
                                        }
                                        // A swapped child inherits rd's group type and text and
                                        // points back through GroupMaster, while rd becomes
                                        // GroupSub, records the child in GroupSlaver and takes
                                        // over the child's tree symbol.
                                        foreach (var item in list_chg)
                                        {
                                            if (!reportDatas.Contains(item))
                                            {
                                                item.GrpOrdTypeString = rd.GrpOrdTypeString;
                                                item.GroupOrderType = rd.GroupOrderType;
                                                item.GroupMaster = rd.ReportID;
                                                item.IsChanged = true;
                                                rd.GroupOrderType = Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupSub;
                                                rd.GroupSymbol = item.GroupSymbol;
                                                rd.GroupSlaver = item.ReportID;
                                                item.GroupSymbol = "";
                                                // With ii = 5 and two list_add rows, the child goes
                                                // in at 5, pushing rd to 6 and the added rows to 7
                                                // and 8; Move(6, 8) then puts rd below them, so the
                                                // group reads child, added rows, rd.
                                                reportDatas.Insert(ii, item);
                                                if (rd.IsChanged == false)
                                                {
                                                    rd.IsChanged = true;
                                                    reportDatas.Move(ii + 1, ii + list_add.Count() + 1);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                    }
                    else
                    {
                        // Direct path used by FilterUpdate while the grid is unbound; list_add
                        // rows are inserted without a presence check, unlike the queued path.
                        int ii = reportDatas.IndexOf(rd);
                        if (ii >= 0)
                        {
                            foreach (var item in list_add)
                            {
                                reportDatas.Insert(ii + 1, item);
                            }
                            foreach (var item in list_chg)
                            {
                                if (!reportDatas.Contains(item))
                                {
                                    item.GrpOrdTypeString = rd.GrpOrdTypeString;
                                    item.GroupOrderType = rd.GroupOrderType;
                                    item.GroupMaster = rd.ReportID;
                                    item.IsChanged = true;
                                    rd.GroupOrderType = Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupSub;
                                    rd.GroupSymbol = item.GroupSymbol;
                                    rd.GroupSlaver = item.ReportID;
                                    item.GroupSymbol = "";
                                    reportDatas.Insert(ii, item);
                                    if (rd.IsChanged == false)
                                    {
                                        rd.IsChanged = true;
                                        reportDatas.Move(ii + 1, ii + list_add.Count() + 1);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // sub is shown only when it passes ReportFilter; otherwise nothing changes for
                    // it or its siblings.
                    if (ReportFilter(sub))
                    {
                        if (rd.IsChanged)
                        {
                            // Applies only to a child that is not ExecType 8 and not already
                            // swapped; it is inserted at its list position, or, when it is no
                            // longer the swapped slave, the old slave is swapped back.
                            if (sub.ExecType != 8 && sub.IsChanged != true)
                            {
                                foreach (var id in ids)
                                {
                                    if (sub.ReportID == id)
                                    {
                                        int idx = ids.IndexOf(id);
                                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                            new System.Threading.ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    if (!reportDatas.Contains(sub))//show子單
                                                    {
                                                        sub.GroupSymbol = "└";
                                                        // The index is taken when the queued work runs,
                                                        // after any earlier queued inserts have changed
                                                        // positions.
                                                        int ii = reportDatas.IndexOf(rd);
                                                        if (nGrpOrdType / 10 == 5 && sub.ExecType != 8)
                                                        {
                                                            sub.GrpOrdTypeString = rd.GrpOrdTypeString;
                                                            sub.GroupOrderType = rd.GroupOrderType;
                                                            sub.GroupMaster = rd.ReportID;
                                                            sub.IsChanged = true;
                                                            rd.GroupOrderType = Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupSub;
                                                            rd.GroupSymbol = sub.GroupSymbol;
                                                            rd.GroupSlaver = sub.ReportID;
                                                            sub.GroupSymbol = "";
                                                            // rd is moved idx places down before sub is inserted
                                                            // at rd's old index, so sub takes the group's top
                                                            // row.
                                                            reportDatas.Move(ii, ii + idx);
                                                            reportDatas.Insert(ii, sub);
                                                        }
                                                        else
                                                        {
                                                            // Inserting at ii + 1 + idx mirrors the child's
                                                            // position in the service list: idx 0 lands directly
                                                            // under the parent.
                                                            reportDatas.Insert(ii + 1 + idx, sub);
                                                        }
                                                        // In the plain insert case the row directly above
                                                        // the new child is re-marked "├", since sub now
                                                        // carries the closing "└".
                                                        reportDatas[ii + idx].GroupSymbol = "├";
                                                        WriteLog("[ShowSubReport] 1-chg:" + sub.ReportID + ", " + rd.ReportID + ", " + ii + ", " + idx);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                                                }
                                            }));
                                    }
                                    else if (rd.GroupSlaver == id && dict_all_report.ContainsKey(id))
                                    {
                                        ReportData rd_old = dict_all_report[id];
                                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                            new System.Threading.ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    if (rd_old.IsChanged == true)
                                                    {
                                                        int ii = reportDatas.IndexOf(rd);
                                                        int idx = reportDatas.IndexOf(rd_old);
                                                        if (ii >= 0 && idx >= 0)
                                                        {
                                                            rd_old.IsChanged = false;
                                                            rd_old.GroupOrderType = Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupSub;
                                                            rd_old.GroupSymbol = rd.GroupSymbol;
                                                            rd.GroupOrderType = Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupHeader;
                                                            rd.GroupSymbol = "";
                                                            // With rd_old at 2 and rd at 5, Move(5, 2) puts rd
                                                            // at 2 and pushes rd_old to 3, then Move(3, 5)
                                                            // returns rd_old to 5, so the two rows trade places.
                                                            reportDatas.Move(ii, idx);
                                                            reportDatas.Move(idx + 1, ii);
                                                        }
                                                        WriteLog("[ShowSubReport] 1-chg2:" + rd_old.ReportID + ", " + rd.ReportID + ", " + ii + ", " + idx);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                                                }
                                            }));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For an unswapped parent, sub is placed at its position and any
                            // sibling still without a tree symbol is given one and repositioned.
                            foreach (var id in ids)
                            {
                                if (sub.ReportID == id)
                                {
                                    if (dict_all_report.ContainsKey(id))
                                    {
                                        int idx = ids.IndexOf(id);
                                        // The symbol follows sub's place in the service list: the
                                        // final ID gets "└", any other "├".
                                        if (idx == ids.Count() - 1)
                                            sub.GroupSymbol = "└";
                                        else
                                            sub.GroupSymbol = "├";
                                        if (rd.GrpOrdType == "71" && origID == sub.ReportID)
                                            sub.OriginalQty = sub.OrderQty;
                                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                            new System.Threading.ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    if (!reportDatas.Contains(sub))//show子單
                                                    {
                                                        int ii = reportDatas.IndexOf(rd);
                                                        if (nGrpOrdType / 10 == 5 && sub.ExecType != 8)
                                                        {                                                            
                                                            sub.GrpOrdTypeString = rd.GrpOrdTypeString;
                                                            sub.GroupOrderType = rd.GroupOrderType;
                                                            sub.GroupMaster = rd.ReportID;
                                                            sub.IsChanged = true;
                                                            rd.GroupOrderType = Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupSub;
                                                            rd.GroupSymbol = sub.GroupSymbol;
                                                            rd.GroupSlaver = sub.ReportID;
                                                            sub.GroupSymbol = "";
                                                            // Unlike the IsChanged branch, rd itself is flagged
                                                            // IsChanged here once the first swap happens.
                                                            rd.IsChanged = true;
                                                            reportDatas.Move(ii, ii + idx);
                                                            reportDatas.Insert(ii, sub);
                                                        }
                                                        else
                                                        {
                                                            reportDatas.Insert(ii + 1 + idx, sub);
                                                        }
                                                        WriteLog("[ShowSubReport] 1:" + sub.ReportID + ", " + rd.ReportID + ", " + ii + ", " + idx);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                                                }
                                            }));
                                    }
                                }
                                else if (dict_all_report.ContainsKey(id))
                                {
                                    ReportData rdSub = dict_all_report[id];
                                    if (string.IsNullOrEmpty(rdSub.GroupSymbol))
                                    {
                                        int idx = ids.IndexOf(id);
                                        if (idx == ids.Count() - 1)
                                            rdSub.GroupSymbol = "└";
                                        else
                                            rdSub.GroupSymbol = "├";
                                        if (rd.GrpOrdType == "71" && origID == rdSub.ReportID)
                                            rdSub.OriginalQty = rdSub.OrderQty;
                                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                            new System.Threading.ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    WriteLog("[ShowSubReport] 2-2:" + rdSub.GetHashCode().ToString());
                                                    // Removing before reinserting keeps the sibling from
                                                    // appearing twice and moves it to its computed slot.
                                                    if (reportDatas.Contains(rdSub))
                                                    {                                                        
                                                        reportDatas.Remove(rdSub);
                                                    }
                                                    if (nGrpOrdType / 10 == 5 && rdSub.ExecType != 8)
                                                    {
                                                        rdSub.GroupOrderType = rd.GroupOrderType;
                                                    }
                                                    int ii = reportDatas.IndexOf(rd);
                                                    reportDatas.Insert(ii + 1 + idx, rdSub);
                                                    WriteLog("[ShowSubReport] 2-1:" + rdSub.ReportID);
                                                }
                                                catch (Exception ex)
                                                {
                                                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                                                }

                                            }));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes child rows from the grid, all of rd's children when sub is null or only sub
        /// otherwise; the cache is untouched, so ShowSubReport can show them again.
        /// </summary>
        public void HideSubReprot(ReportData rd, ReportData sub = null)
        {
            try
            {
                if (sub == null)
                {
                    // ids is read on the calling thread; for an IsChanged rd it is replaced inside
                    // the queued work with the real parent's list.
                    var ids = _orderService.GetSubOrderReportID(rd.ReportID);
                    view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Threading.ThreadStart(() =>
                        {
                            try
                            {
                                // For a child sitting in its parent's row, the other siblings and
                                // the real parent row (GroupMaster) are removed, leaving rd in
                                // place.
                                if (rd.IsChanged)
                                {
                                    ids = _orderService.GetSubOrderReportID(rd.GroupMaster);
                                    foreach (var id in ids)
                                    {
                                        if (dict_all_report.ContainsKey(id) && id != rd.ReportID)
                                        {
                                            ReportData rdSub = dict_all_report[id];
                                                reportDatas.Remove(rdSub);
                                        }
                                    }
                                    if (dict_all_report.ContainsKey(rd.GroupMaster))
                                    {
                                        ReportData rdSub = dict_all_report[rd.GroupMaster];
                                        reportDatas.Remove(rdSub);
                                    }
                                }
                                else
                                {
                                    foreach (var id in ids)
                                    {
                                        if (dict_all_report.ContainsKey(id))
                                        {
                                            ReportData rdSub = dict_all_report[id];
                                                reportDatas.Remove(rdSub);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                }
                else
                {
                    view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Threading.ThreadStart(() =>
                        {
                            try
                            {
                                reportDatas.Remove(sub);
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// With bIsShowAllFill on, every displayed row's non-empty OrderID is added once; with it
        /// off the set is emptied. Unlike most edits here, this runs on the caller's thread.
        /// </summary>
        public void ShowOrHideEyes()
        {
            if (bIsShowAllFill == true)
            {
                foreach (ReportData data in reportDatas)
                {
                    if (!string.IsNullOrEmpty(data.OrderID) && !VisibleOrderIDs.Contains(data.OrderID))
                    {
                        VisibleOrderIDs.Add(data.OrderID);
                    }
                }
                RaisePropertyChanged("VisibleOrderIDs");
            }
            else
            {
                _VisibleOrderIDs.Clear();
                RaisePropertyChanged("VisibleOrderIDs");
            }
        }
        /// <summary>
        /// Applies live updates. Header and normal reports update top-level rows or, when listed as
        /// someone's child, child rows; GroupSub reports are only cached. A flagged last report
        /// binds the grid if a reset left it unbound.
        /// </summary>
        protected void OnExecutionReport(ExecutionReport report, string reportId, bool isLast)
        {
            WriteLog("[OnExecutionReport] " + report.Symbol + " " + report.ReportID + ", " + report.OpenClose.ToString() + ", " + report.PositionEffect.ToString() + ", " + report.PositionEffectString + ", " + report.GrpOrdType + ", " + isLast.ToString());

            try
			{
                if (report.GroupOrderType == Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupHeader || report.GroupOrderType == Puzzle.Predefine.Enum.Services.Order.GroupOrderType.Normal)
                {
                    foreach (string id in report.SubIds)
                    {
                        ReportSubToParent[id] = report;
                    }
                    // A header or normal report that some parent lists as a child is treated as a
                    // child row, not a top-level one.
                    if (ReportSubToParent.ContainsKey(report.ReportID))
                    {
                        ReportData reportData = null;
                        if (dict_all_report.ContainsKey(report.ReportID))
                        {
                            reportData = dict_all_report[report.ReportID];
                        }
                        if (reportData == null)
                        {
                            // New child-type reports go only into dict_all_report, so FilterUpdate
                            // reaches them only through their parent.
                            reportData = new ReportData(report);
                            dict_all_report[reportData.ReportID] = reportData;
                            if (ReportFilter(reportData))
                            {
                                if (ReportSubToParent.ContainsKey(report.ReportID))
                                {
                                    if (dict_all_report.ContainsKey(ReportSubToParent[report.ReportID].ReportID))
                                    {
                                        ReportData rd_par = dict_all_report[ReportSubToParent[report.ReportID].ReportID];
                                        var ids = _orderService.GetSubOrderReportID(rd_par.ReportID);
                                        if (rd_par.bIsExpanded == true && ids.Contains(report.ReportID))
                                            ShowSubReport(true, rd_par, reportData);
                                    }
                                    else
                                    {
                                        WriteLog("[OnExecutionReport] " + report.ReportID + ":1 cant find" + ReportSubToParent[report.ReportID].ReportID, 2);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Refreshes the cached row in place, so a row already shown picks up
                            // the new values without being re-added.
                            reportData.UpdateData(report);
                            if (ReportFilter(reportData))
                            {
                                // While the grid is unbound the collection is edited directly on
                                // this thread; once bound, the same work goes through the
                                // dispatcher.
                                if (view.datagrid.ItemsSource == null) //在reset上做判斷掛上後就不會有null現象了
                                {
                                    if (!reportDatas.Contains(reportData) && ReportSubToParent.ContainsKey(report.ReportID))
                                    {
                                        if (dict_all_report.ContainsKey(ReportSubToParent[report.ReportID].ReportID))
                                        {
                                            ReportData rd_par = dict_all_report[ReportSubToParent[report.ReportID].ReportID];
                                            var ids = _orderService.GetSubOrderReportID(rd_par.ReportID);
                                            if (rd_par.bIsExpanded == true && ids.Contains(report.ReportID))
                                                ShowSubReport(false, rd_par, reportData);
                                        }
                                        else
                                        {
                                            WriteLog("[OnExecutionReport] " + report.ReportID + ":2 cant find" + ReportSubToParent[report.ReportID].ReportID, 2);
                                        }
                                    }
                                }
                                else
                                {
                                    view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                        new System.Threading.ThreadStart(() =>
                                        {
                                            if (!reportDatas.Contains(reportData) && ReportSubToParent.ContainsKey(report.ReportID))
                                            {
                                                if (dict_all_report.ContainsKey(ReportSubToParent[report.ReportID].ReportID))
                                                {
                                                    ReportData rd_par = dict_all_report[ReportSubToParent[report.ReportID].ReportID];
                                                    var ids = _orderService.GetSubOrderReportID(rd_par.ReportID);
                                                    if (rd_par.bIsExpanded == true && ids.Contains(report.ReportID))
                                                        ShowSubReport(false, rd_par, reportData);
                                                }
                                                else
                                                {
                                                    WriteLog("[OnExecutionReport] " + report.ReportID + ":3 cant find" + ReportSubToParent[report.ReportID].ReportID, 2);
                                                }
                                            }
                                        }));
                                }
                            }
                            else if (reportDatas.Contains(reportData))
                            {
                                if (view.datagrid.ItemsSource == null)
                                {
                                    reportDatas.Remove(reportData);//母單狀態被被改成ExecType.DoneForDay(e.Status == -1), 直接被重訂的母單->應該要被清除
                                }
                                else
                                {
                                    view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                        new System.Threading.ThreadStart(() =>
                                        {
                                            reportDatas.Remove(reportData);//母單狀態被被改成ExecType.DoneForDay(e.Status == -1), 直接被重訂的母單->應該要被清除
                                        }));
                                }
                            }
                        }
                    }
                    else
                    {
                        ReportData reportData = null;
                        // Linear scan by ReportID over top-level reports; dict_all_report also
                        // holds children, so it is not used to decide top-level identity here.
                        foreach (ReportData rd in list_all_report)
                        {
                            if (rd.ReportID == report.ReportID)
                            {
                                reportData = rd;
                                break;
                            }
                        }
                        List<string> list_remove = new List<string>();
                        // A child of this report currently shown as a top-level row is dropped
                        // from list_all_report and queued for removal from the grid; ContainsKey
                        // guards the dictionary indexer, which would throw on a missing ID.
                        foreach (var id in report.SubIds)
                        {
                            if (dict_all_report.ContainsKey(id))
                            {
                                foreach (ReportData item in reportDatas.Cast<ReportData>().ToList())
                                {
                                    if (item.ReportID == id)
                                    {
                                        list_remove.Add(id);
                                        list_all_report.Remove(dict_all_report[id]);
                                        break;
                                    }
                                }
                            }
                        }
                        if (reportData == null)
                        {
                            reportData = new ReportData(report);
                            // Inserting at 0 keeps the newest orders first, an order FilterUpdate
                            // preserves because it walks list_all_report in sequence.
                            list_all_report.Insert(0, reportData);
                            dict_all_report[reportData.ReportID] = reportData;
                            if (view.datagrid.ItemsSource == null)
                            {
                                foreach (var id in list_remove)
                                {
                                    foreach (ReportData item in reportDatas.Cast<ReportData>().ToList())
                                    {
                                        if (item.ReportID == id)
                                        {
                                            WriteLog("[OnExecutionReport] 3-1-remove:" + item.ReportID);
                                            reportDatas.Remove(item);
                                            break;
                                        }
                                    }
                                }
                                if (ReportFilter(reportData))
                                {
                                    reportDatas.Insert(0, reportData);
                                }
                            }
                            else
                            {
                                foreach (var id in list_remove)
                                {
                                    view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                        new System.Threading.ThreadStart(() =>
                                        {
                                            foreach (ReportData item in reportDatas.Cast<ReportData>().ToList())
                                            {
                                                if (item.ReportID == id)
                                                {
                                                    WriteLog("[OnExecutionReport] 3-2-remove:" + item.ReportID);
                                                    reportDatas.Remove(item);
                                                    break;
                                                }
                                            }
                                        }));
                                }
                                // Queued after the removals above, so stale child rows are gone
                                // before the new parent appears at the top.
                                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                    new System.Threading.ThreadStart(() =>
                                    {
                                        if (ReportFilter(reportData))
                                        {
                                            reportDatas.Insert(0, reportData);
                                        }
                                    }));
                            }
                            // ShowSubReport is called with needDispatcher true, so its insert is
                            // queued after the parent's queued insert.
                            if (report.SubIds.Count > 0 && reportData.bIsExpanded == true)
                            {
                                ShowSubReport(true, reportData);
                            }
                        }
                        else
                        {
                            // An existing top-level report is re-inserted at the top if it newly
                            // passes the filter, or removed if it no longer does.
                            reportData.UpdateData(report);
                            if (view.datagrid.ItemsSource == null)
                            {
                                if (ReportFilter(reportData))
                                {
                                    if (!reportDatas.Contains(reportData))
                                    {
                                        reportDatas.Insert(0, reportData);
                                    }
                                }
                                else if (reportDatas.Contains(reportData))
                                {
                                    reportDatas.Remove(reportData);
                                }
                            }
                            else
                            {
                                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                    new System.Threading.ThreadStart(() =>
                                    {
                                        if (ReportFilter(reportData))
                                        {
                                            if (!reportDatas.Contains(reportData))
                                            {
                                                reportDatas.Insert(0, reportData);
                                            }
                                        }
                                        else if (reportDatas.Contains(reportData))
                                        {
                                            reportDatas.Remove(reportData);
                                        }
                                    }));
                            }
                        }
                    }
                }
                else if (report.GroupOrderType == Puzzle.Predefine.Enum.Services.Order.GroupOrderType.GroupSub)
                {
                    // Only the first report for a child is cached here; an existing entry is left
                    // as it is.
                    if (!dict_all_report.ContainsKey(report.ReportID))
                    {
                        ReportData rd = new ReportData(report);
                        dict_all_report[rd.ReportID] = rd;
                    }
                }

                if (isLast == true)
                {
                    // After DoReportReset unbinds the grid, this is one of the places that binds
                    // reportDatas again, the other being FilterUpdate.
                    if (view.datagrid.ItemsSource == null)
                    {
                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            new System.Threading.ThreadStart(() =>
                            {
                                view.datagrid.ItemsSource = reportDatas;
                            }));
                    }
                    RaisePropertyChanged("VisibleOrderIDs");
                }
            }
            catch (Exception ex)
			{
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The empty strings and Futures are the service's query arguments; the instance GUID tags
        /// the replies so OnQueryExecutionReport can pick them out.
        /// </summary>
        protected void QueryExecutionReport()
        {
            _orderService.QueryExecutionReport(string.Empty, Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures, string.Empty, string.Empty, this._viewModelGUID);          
        }

        /// <summary>
        /// Wait blocks the caller until the UI thread has run the lambda, so when this returns the
        /// grid is unbound and later report handlers take their direct, unbound paths until isLast
        /// or FilterUpdate rebinds.
        /// </summary>
        protected void DoReportReset()
        {
            list_all_report.Clear();
            dict_all_report.Clear();

            view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Threading.ThreadStart(() =>
                {
					view.datagrid.ItemsSource = null;
					VisibleOrderIDs.Clear();
					reportDatas.Clear();
                    reportDatas = new ObservableCollection<ReportData>();
                })).Wait();

        }

        /// <summary>
        /// Reloads accounts, then removes rows whose broker and account pair is no longer listed,
        /// with their order IDs. The rows stay in the cache, so a later FilterUpdate can show them
        /// again.
        /// </summary>
        private void OnAccountUpdate()
        {
            _accList = _orderService.GetTradingAccount(false);
            view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Threading.ThreadStart(() =>
                {
                    foreach (ReportData data in reportDatas.Cast<ReportData>().ToList())
                    {
                        if (_accList.FirstOrDefault(acc=> acc.BrokerId ==  data.BrokerID && acc.AccountId == data.Account) == null)
                        {
                            reportDatas.Remove(data);
                            VisibleOrderIDs.Remove(data.OrderID);
                        }
                    }
                }));
        }

        //重整, 後端回報order, 但前端的list沒吃到的異常處理
        public void Reflash()
        {
            // Does nothing while the grid is unbound. It touches view.datagrid directly, so it
            // must be called on the UI thread.
            if (view.datagrid.ItemsSource != null)
            {
                view.datagrid.ItemsSource = null;
                reportDatas = new ObservableCollection<ReportData>();
                list_all_report.Clear();
                dict_all_report.Clear();
                view.datagrid.ItemsSource = reportDatas;

                // Re-arming the flag lets OnQueryExecutionReport accept the replies to the new
                // query.
                isFirstOnQueryExecutionReport = true;
                QueryExecutionReport();
            }
        }
        public void LoadParameter(object parameter)
        {
            // Only logs; the parameter is not used.
            commonLogs.Info(string.Format("[{0}] ViewAViewModel LoadParameter, _serviceGUID[{1}] ", this._shortID, this._serviceGUID));
        }

        /// <summary>
        /// An empty list means no contract filtering. Each assignment runs FilterUpdate, so
        /// replacing the list rather than editing it in place is what refreshes the grid.
        /// </summary>
        private List<string> _filterContact = new List<string>();
        public List<string> FilterContact
        {
            get { return _filterContact; }
            set
            {
                this.SetProperty(ref _filterContact, value);
                FilterUpdate();
            }
        }

        /// <summary>
        /// Same rule as FilterContact, matched against ShowAccount.
        /// </summary>
        private List<string> _filterAccount = new List<string>();
        public List<string> FilterAccount
        {
            get { return _filterAccount; }
            set
            {
                this.SetProperty(ref _filterAccount, value);
                FilterUpdate();
            }
        }

        /// <summary>
        /// Same rule, matched against Exchange; a HashSet keeps lookups fast in ReportFilter.
        /// </summary>
        private HashSet<string> _filterExchange = new HashSet<string>();
        public HashSet<string> FilterExchange
        {
            get { return _filterExchange; }
            set
            {
                this.SetProperty(ref _filterExchange, value);
                FilterUpdate(); ;
            }
        }

		/// <summary>
		/// True until the query reply flagged isLast is handled; reset only by Reflash.
		/// </summary>
		private bool isFirstOnQueryExecutionReport = true;

		/// <summary>
		/// Rebuilds the grid from list_all_report: unbinds synchronously, clears rows, re-expands
		/// every top-level order, adds those passing ReportFilter and inserts their children
		/// directly, then rebinds and scrolls to the first row.
		/// </summary>
		public void FilterUpdate()
        {
            // Cleared on the caller's thread; ReportFilter queues re-adding the order IDs of
            // passing rows with CumQty above 0, so the set refills after this method returns.
            _VisibleOrderIDs.Clear();
            view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Threading.ThreadStart(() =>
                {
                    view.datagrid.ItemsSource = null;
                })).Wait();
            
            reportDatas.Clear();
            bIsExpandedAll = true;
            // ShowSubReport is called without the dispatcher because the grid is unbound here and
            // the rows can be inserted directly.
            foreach (ReportData data in list_all_report)
            {
                data.bIsExpanded = true;
                if (ReportFilter(data))
                {
                    reportDatas.Add(data);
                    ShowSubReport(false, data);
                }
            }
            // When no row passes, the grid stays unbound, so later report handlers edit
            // reportDatas directly until a rebind.
            if (reportDatas.Count > 0)
            {
                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            view.datagrid.ItemsSource = reportDatas;
                            if (reportDatas.Count > 0)
                                view.datagrid.ScrollIntoView(reportDatas[0]);
                        }
                        catch (Exception)
                        {
                        }
                    }));
            }
        }
        /// <summary>
        /// Returns whether a ReportData or ExecutionReport belongs in the grid: the status filter
        /// must match and each non-empty contract, account and exchange list must contain the row's
        /// value. Any other object gives false.
        /// </summary>
        private bool ReportFilter(object o)
        {
            ReportData rd = o as ReportData;
            if (rd != null)
            {
                bool result = false;
                // Filter types not tested below leave result false, so such a filter hides every
                // row.
                if (ReportFilterType == ReportFilterTypeEnum.All)
                {
                    result = true;
                }
                else if (ReportFilterType == ReportFilterTypeEnum.Active) //有效
                {
                    if (rd.CancelBtnEnable == true)
                    {
                        result = true;
                    }
                }
                else if (ReportFilterType == ReportFilterTypeEnum.NoDeal) //不成交
                {
                    // NoDeal needs both conditions: an ExecType of 5 with CumQty 2 passes, while
                    // the same ExecType with CumQty 0 does not.
                    if (list_execType2.Contains(rd.ExecType) && rd.CumQty > 0)
                    {
                        result = true;
                    }
                }
                else if (ReportFilterType == ReportFilterTypeEnum.Err) //異常
                {
                    // Under Err, ExecType 9 passes because it appears in list_execType3, while
                    // ExecType 11 does not.
                    if (list_execType3.Contains(rd.ExecType))
                    {
                        result = true;
                    }
                }
                else if (ReportFilterType == ReportFilterTypeEnum.Pause) //暫停
                {
                    if (list_execType4.Contains(rd.ExecType))
                    {
                        result = true;
                    }
                }

                // These checks only narrow a passing result: with Err selected, ExecType 9 and
                // FilterExchange holding one other exchange, the row is rejected.
                if (result == true && this.FilterContact.Count > 0 && !this.FilterContact.Contains(rd.ProductName))
                {
                    result = false;
                }
                if (result == true && this.FilterAccount.Count > 0 && !this.FilterAccount.Contains(rd.ShowAccount))
                {
                    result = false;
                }
                if (result == true && this.FilterExchange.Count > 0 && !this.FilterExchange.Contains(rd.Exchange))
                {
                    result = false;
                }

                // As a side effect, each passing row with CumQty above 0 has its OrderID added to
                // VisibleOrderIDs on the UI thread, which is how FilterUpdate refills the set.
                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (ThreadStart)delegate
                {
                    WriteLog("[ReportFilter-0] " + rd.Symbol + " " + rd.OrderID + ", " + rd.CumQty.ToString() + ", " + this._VisibleOrderIDs.Count.ToString());
                    if (result && rd.CumQty > 0 && !this._VisibleOrderIDs.Contains(rd.OrderID))
                        this._VisibleOrderIDs.Add(rd.OrderID);
                });

                return result;
            }
            ExecutionReport report = o as ExecutionReport;
            if (report != null)
            {
                bool result = false;
                if (ReportFilterType == ReportFilterTypeEnum.All)
                {
                    result = true;
                }
                else if (ReportFilterType == ReportFilterTypeEnum.Active) //有效
                {
                    // For raw ExecutionReport objects the Active test uses LeavesQty above 0,
                    // since CancelBtnEnable exists only on ReportData.
                    if (report.LeavesQty > 0)
                    {
                        result = true;
                    }
                }
                else if (ReportFilterType == ReportFilterTypeEnum.NoDeal) //不成交
                {
                    if (list_execType2.Contains(report.ExecType) && report.CumQty > 0)
                    {
                        result = true;
                    }
                }
                else if (ReportFilterType == ReportFilterTypeEnum.Err) //異常
                {
                    if (list_execType3.Contains(report.ExecType))
                    {
                        result = true;
                    }
                }
                else if (ReportFilterType == ReportFilterTypeEnum.Pause) //暫停
                {
                    if (list_execType4.Contains(report.ExecType))
                    {
                        result = true;
                    }
                }

                if (result == true && this.FilterContact.Count > 0 && !this.FilterContact.Contains(report.ProductName))
                {
                    result = false;
                }
                if (result == true && this.FilterAccount.Count > 0 && !this.FilterAccount.Contains(report.ShowAccount))
                {
                    result = false;
                }
                if (result == true && this.FilterExchange.Count > 0 && !this.FilterExchange.Contains(report.Exchange))
                {
                    result = false;
                }

                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (ThreadStart)delegate
                {
                    if (result && report.CumQty > 0 && !this._VisibleOrderIDs.Contains(report.OrderID))
                        this._VisibleOrderIDs.Add(report.OrderID);
                });

                return result;
            }
            return false;
        }

        /// <summary>
        /// Lets other code raise a change for any property name, such as VisibleOrderIDs after an
        /// outside edit.
        /// </summary>
        public void Notify(string name)
        {
            RaisePropertyChanged(name);
        }

        /// <summary>
        /// Only cancelable rows count. With three cancelable rows and two selected, IsSelectedAll
        /// is false and the cancel button is enabled; with none selected both are false.
        /// </summary>
        public void SetCancelButtonEnable()
        {
            var items = reportDatas.Where(p => p.CancelBtnEnable == true);
            var select_items = items.Where(p => p.IsSelected == true);
            if (select_items.Count() == 0)
            {
                EnableCancelButton = false;
                IsSelectedAll = false;
            }
            else
            {
                if (items.Count() == select_items.Count())
                {
                    IsSelectedAll = true;
                }
                else
                {
                    IsSelectedAll = false;
                }
                this.EnableCancelButton = true;
            }
        }
        #region EnableCancelButton
        /// <summary>
        /// The setter returns early when the value is unchanged, so bindings see a change only on a
        /// real transition.
        /// </summary>
        public bool EnableCancelButton
        {
            get { return _EnableCancelButton; }
            set
            {
                if (_EnableCancelButton == value)
                    return;
                SetProperty(ref _EnableCancelButton, value);
                RaisePropertyChanged("EnableCancelButton");
            }
        }
        private bool _EnableCancelButton = false;
        #endregion
        /// <summary>
        /// Level 0 goes to Trace, the default level 1 is discarded, 2 is a warning and 3 an error;
        /// most calls in this class use the default and produce no output.
        /// </summary>
        public void WriteLog(string strMsg, int nType = 1)
        {
            switch (nType)
            {
                case 0:
                    Trace.WriteLine(strMsg);
                    break;
                case 1:
                    break;
                case 2:
                    commonLogs.Warn(strMsg);
                    break;
                case 3:
                    commonLogs.Error(strMsg);
                    break;
            }
        }
    }
}
