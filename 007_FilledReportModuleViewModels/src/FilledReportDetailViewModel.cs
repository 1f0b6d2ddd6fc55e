/*
 * Shows a grid of filled (traded) reports and keeps it in step with the order service. The first
 * query result is loaded in one pass, and live fills arrive through OnFilledReport. Live fills are
 * queued by ReportID under a lock and drained on a worker by DoUpdateFilledReport. Every row is
 * held three ways: dict_report for lookup by ReportID, list_all_report as the unfiltered
 * oldest-first history, and reportDatas as the bound newest-first collection holding only rows
 * that pass the column filters. A second filter, VisibleIds, is applied through the collection
 * view on the UI thread by a second worker. SetService must run first, and view must be set before
 * any report arrives.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

using Prism.Mvvm;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;

using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;

using Puzzle.Predefine.Common;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Notifications;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;

namespace FilledReportModule.ViewModels
{
    public class FilledReportDetailViewModel : BindableBase, IDisposable
    {
        private IOrderService _orderService;
        /// <summary>
        /// Static, so every instance logs through the logger set by the most recently constructed
        /// instance.
        /// </summary>
        private static ICommonLogs _logManager;

        private RelayCommand<object> _filterColumnCommand;

        /// <summary>
        /// When null, every row is shown; otherwise only rows whose OrderID is in this set pass the
        /// collection-view filter.
        /// </summary>
        private ObservableCollection<string> _visibleIds;

        /// <summary>
        /// Assigned from outside; the dispatcher callbacks and FilterSummary dereference it, so it
        /// must be set before reports arrive.
        /// </summary>
        public Views.FilledReportDetailView view;

        private System.Windows.Input.ICommand _filterCommand;
        /// <summary>
        /// Bound to the grid and kept newest first; it holds only rows that pass ReportFilter, and
        /// once bound it is changed only on the UI thread.
        /// </summary>
        private ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();
        /// <summary>
        /// Maps ReportID to its row, so a repeated report updates the existing row in place instead
        /// of adding a second one.
        /// </summary>
        private Dictionary<string, ReportData> dict_report = new Dictionary<string, ReportData>();
        /// <summary>
        /// Pending live reports keyed by ReportID; this map and _arWaitList are read and written
        /// only while holding the lock on this map.
        /// </summary>
        private Dictionary<string, FilledReport> _mapWaitUpdate = new Dictionary<string, FilledReport>();
        /// <summary>
        /// Every loaded row, oldest first and unfiltered; column filters and the filter dialogs'
        /// value lists are rebuilt from it.
        /// </summary>
        private List<ReportData> list_all_report = new List<ReportData>();
        /// <summary>
        /// Keeps the arrival order of the queued ReportIDs, so the drain applies them in the order
        /// they came.
        /// </summary>
        private List<string> _arWaitList = new List<string>();

        /// <summary>
        /// Runs DoUpdateFilledReport once SetService starts it; OnFilledReport resumes it at the
        /// end of each batch.
        /// </summary>
        private Worker _DataUpdate = new Worker();
        private Worker _FilterUpdate = new Worker();
        /// <summary>
        /// Set beside each ItemsSource assignment on the UI thread. The worker and the order
        /// service's thread read this instead, since reading the grid's property off the UI thread
        /// throws.
        /// </summary>
        private volatile bool _gridBound;

        /// <summary>
        /// For each of the three column filters, an empty list means that column does not restrict
        /// rows.
        /// </summary>
        private List<string> _filterContact = new List<string>();
        private List<string> _filterAccount = new List<string>();
        private List<string> _filterExchange = new List<string>();

        /// <summary>
        /// Only the logger and the interaction request are prepared here; nothing is subscribed
        /// until SetService.
        /// </summary>
        public FilledReportDetailViewModel()
        {
            _logManager = ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance();
            // Interactivity
            this.FilterDialogConfirm = new InteractionRequest<FilterDialogConfirmNotification>();
        }
        /// <summary>
        /// Stops both workers before unsubscribing, then drops the service and empties the three
        /// collections; any exception is logged instead of thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _DataUpdate.Stop();
                _FilterUpdate.Stop();

                _orderService.OnFilledReport -= OnFilledReport;
                _orderService.OnReportReset -= OnReportReset;
                _orderService.OnAccountUpdate -= OnAccountUpdate;
                _orderService = null;

                reportDatas.Clear();
                dict_report.Clear();
                list_all_report.Clear();
            }
            catch (Exception ex)
            {
                _logManager.Error(
                    string.Format("[{0}] {1}", "FilledReportDetailViewModel", ex.Message)
                );
            }
        }

        /// <summary>
        /// Subscribes before querying, so live fills that arrive during the query are queued rather
        /// than missed.
        /// </summary>
        public void SetService()
        {
            IOrderServiceFactory factory = ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = factory.FetchOrderService();
            _orderService.OnFilledReport += OnFilledReport;
            _orderService.OnReportReset += OnReportReset;
            _orderService.OnAccountUpdate += OnAccountUpdate;
            // The query result comes back through OnQueryCompleted, which fills the collections
            // and binds the grid.
            _orderService.QueryFilledReport(string.Empty, SymbolType.Futures, string.Empty, string.Empty, Guid.NewGuid().ToString(), OnQueryCompleted);

            // Workers start after the query is sent; each runs its callback when resumed.
            _DataUpdate.Start(DoUpdateFilledReport);
            _FilterUpdate.Start(DoUpdateFilter);
        }

        /// <summary>
        /// 刷新表格
        /// </summary>
        public void Reflash()
        {
            // Only acts while the grid is bound. It detaches the grid, drops all rows and queries
            // again, and OnQueryCompleted then rebinds.
            if (this.view.dataGrid.ItemsSource != null)
            {
                view.dataGrid.ItemsSource = null;
                _gridBound = false;
                // A new collection is made, so the new query fills one with no grid listening; the
                // later bind attaches to it.
                reportDatas = new ObservableCollection<ReportData>();
                list_all_report.Clear();
                dict_report.Clear();
                _orderService.QueryFilledReport(string.Empty, SymbolType.Futures, string.Empty, string.Empty, Guid.NewGuid().ToString(), OnQueryCompleted);
            }
        }

        /// <summary>
        /// Does nothing unless the grid is bound. Otherwise it detaches the grid on the UI thread,
        /// waits for that, and only then clears the row stores.
        /// </summary>
        private void OnReportReset()
        {
            if (_gridBound)
            {
                // Wait blocks the calling thread until the UI has released the old collection, so
                // the clears below never race the grid's reads.
                view.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new ThreadStart(
                        () => {
                            view.dataGrid.ItemsSource = null;
                            _gridBound = false;
                        }
                )).Wait();
                dict_report.Clear();
                list_all_report.Clear();
                reportDatas = new ObservableCollection<ReportData>();
            }
        }

        private void OnAccountUpdate()
        {
        }

        /// <summary>
        /// Rebuilds all rows from a full query result, binds the grid if it is not bound yet, and
        /// passes the same list to the summary view model when the parent view has one.
        /// </summary>
        private void OnQueryCompleted(List<FilledReport> fillreports)
        {
            WriteLog(
                string.Format("[{0}-OnQueryCompleted] {1}", "FilledReportDetailViewModel", fillreports.Count.ToString())
                , 1);
            try
            {
                // Sorts newest first. For example, fills at 10:00 (A) and 09:00 (B) become [A, B].
                fillreports.Sort(
                    delegate (FilledReport x, FilledReport y) {
                        return y.TransactDateTime.CompareTo(x.TransactDateTime);
                    }
                );
                // Drops any bound grid and its rows, so the query result replaces them rather than
                // merging with them.
                OnReportReset();
                foreach (FilledReport fr in fillreports)
                {
                    ReportData reportData = null;
                    // A ReportID that appears twice in one result updates the row made by its
                    // first occurrence.
                    if (dict_report.ContainsKey(fr.ReportID))
                    {
                        reportData = dict_report[fr.ReportID];
                    }
                    if (reportData == null)
                    {
                        reportData = new ReportData(fr);
                        dict_report.Add(fr.ReportID, reportData);
                        // Inserting at the front while adding to the end of reportDatas gives
                        // opposite orders. For [A(10:00), B(09:00)], list_all_report becomes [B,
                        // A] (oldest first) and reportDatas becomes [A, B] (newest first).
                        list_all_report.Insert(0, reportData);
                        reportDatas.Add(reportData);
                    }
                    else
                    {
                        reportData.UpdateData(fr);
                    }
                }

                // An empty result leaves the grid unbound; DoUpdateFilledReport then binds it
                // after the first live batch.
                if (!_gridBound && fillreports.Count > 0)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new ThreadStart(
                        () => {
                            view.dataGrid.ItemsSource = reportDatas;
                            _gridBound = true;
                            ICollectionView cv = CollectionViewSource.GetDefaultView(reportDatas);
                            if (cv != null)
                            {
                                // Hides rows whose OrderID is not in VisibleIds; a null VisibleIds
                                // shows all rows.
                                cv.Filter = (o) =>
                                {
                                    bool result = true;
                                    ReportData report = o as ReportData;
                                    if (VisibleIds == null)
                                        result = true;
                                    else if (!VisibleIds.Contains(report.OrderID))
                                        result = false;

                                    return result;
                                };
                            }
                        }
                    ));
                }

                // The summary gets the same newest-first list that was sorted above.
                if (this.view != null && this.view.parent != null && this.view.parent._summaryViewModel != null) {
                    view.parent._summaryViewModel.OnQueryCompleted(fillreports);
                }
            }
            catch (Exception ex) {
                _logManager.Error(
                    string.Format("[{0}] {1}", "FilledReportDetailViewModel", ex.Message)
                );
            }
        }

        /// <summary>
        /// Runs on the service's thread. It only queues the report; the grid is touched later by
        /// DoUpdateFilledReport on its worker.
        /// </summary>
        private void OnFilledReport(FilledReport fr, string arg2, bool isLast)
        {
            WriteLog(string.Format("[{0}-OnFilledReport] {1}, {2}", "FilledReportDetailViewModel", fr.ReportID, isLast.ToString())
                , 1);

            lock (_mapWaitUpdate)
            {
                // If a ReportID is already waiting, the first queued copy is kept and this one is
                // ignored until the queue is drained.
                if (!_mapWaitUpdate.ContainsKey(fr.ReportID))
                {
                    _arWaitList.Add(fr.ReportID);
                    _mapWaitUpdate.Add(fr.ReportID, fr);
                }
            }
            // Wakes the drain only at the end of a batch, so one pass handles the whole batch.
            if (isLast)
            {
                _DataUpdate.Resume();
            }

        }

        /// <summary>
        /// Setting this re-applies the visible-id filter through FilterSummary, which does nothing
        /// while the grid is unbound.
        /// </summary>
        public ObservableCollection<string> VisibleIds
        {
            get { return _visibleIds; }
            set
            {
                SetProperty(ref _visibleIds, value);
                OnVisibleIdChanged();
            }
        }
        public void OnVisibleIdChanged()
        {
            FilterSummary(null);
        }
        public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm { get; private set; }

        /// <summary>
        /// Each column-filter setter rebuilds reportDatas at once through FilterUpdate.
        /// </summary>
        public List<string> FilterContact
        {
            get
            {
                return _filterContact;
            }
            set
            {
                SetProperty(ref _filterContact, value);
                FilterUpdate();
            }
        }
        public List<string> FilterAccount
        {
            get
            {
                return _filterAccount;
            }
            set
            {
                SetProperty(ref _filterAccount, value);
                FilterUpdate();
            }
        }
        public List<string> FilterExchange
        {
            get
            {
                return _filterExchange;
            }
            set
            {
                SetProperty(ref _filterExchange, value);
                FilterUpdate();
            }
        }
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
        /// Expects a two-element array of the column's ToggleButton and the column name. Any other
        /// argument, or a name other than "Contract", "Account" or "Exchange", does nothing.
        /// </summary>
        private void FilterColumn(object obj)
        {
            if (obj is Array)
                if (((Array)obj).Length == 2)
                    if (((Array)obj).GetValue(0) is ToggleButton)
                        if (((Array)obj).GetValue(1) is string)
                        {
                            ToggleButton tb = ((Array)obj).GetValue(0) as ToggleButton;
                            string ColName = ((Array)obj).GetValue(1) as string;
                            switch (ColName)
                            {
                                case "Contract":
                                    // The dialog lists each distinct value found in all loaded
                                    // rows, whatever the current filters hide.
                                    List<SimpleListItem> contractFilterItems = list_all_report
                                        .Select(p => p.ProductName)
                                        .Distinct()
                                        .Select(p => new SimpleListItem(p))
                                        .ToList();
                                    // Values already in the filter start checked, so the dialog
                                    // reopens with the current choice.
                                    if (FilterContact.Count > 0)
                                    {
                                        foreach (SimpleListItem si in contractFilterItems)
                                        {
                                            if (FilterContact.Contains(si.Text))
                                                si.IsSelected = true;
                                        }
                                    }

                                    string ContractTextId = Application.Current.TryFindResource("FilledReportModule.ProductName") as string;
                                    // The title comes from the resource; if it is missing or not a
                                    // string, the title is empty.
                                    FilterDialogConfirm.Raise(
                                        new FilterDialogConfirmNotification
                                        {
                                            Title = ContractTextId is string ? ContractTextId : string.Empty,
                                            AllItems = new ObservableCollection<SimpleListItem>(contractFilterItems)
                                        }, returned =>
                                        {
                                            if (returned.Confirmed)
                                            {
                                                FilterContact = returned.SelectedItems.Select(p => p.Text).ToList();
                                            }
                                            // The toggle shows checked when the dialog returns any
                                            // selection, whether or not it was confirmed; only a
                                            // confirmed result changes the filter.
                                            tb.IsChecked = returned.SelectedItems.Count() > 0 ? true : false;
                                        }
                                    );
                                    break;
                                case "Account":
                                    List<SimpleListItem> accountFilterItems = list_all_report
                                        .Select(p => p.ShowAccount)
                                        .Distinct()
                                        .Select(p => new SimpleListItem(p))
                                        .ToList();
                                    if (FilterAccount.Count > 0)
                                    {
                                        foreach (SimpleListItem si in accountFilterItems)
                                        {
                                            if (FilterAccount.Contains(si.Text))
                                                si.IsSelected = true;
                                        }
                                    }

                                    string AccountTextId = Application.Current.TryFindResource("ReportModule.Account") as string;
                                    FilterDialogConfirm.Raise(
                                        new FilterDialogConfirmNotification
                                        {
                                            Title = AccountTextId is string ? AccountTextId : string.Empty,
                                            AllItems = new ObservableCollection<SimpleListItem>(accountFilterItems)
                                        }, returned =>
                                        {
                                            if (returned.Confirmed)
                                            {
                                                FilterAccount = returned.SelectedItems.Select(p => p.Text).ToList();
                                            }
                                            tb.IsChecked = returned.SelectedItems.Count() > 0 ? true : false;
                                        }
                                    );
                                    break;
                                case "Exchange":
                                    List<SimpleListItem> exchangeFilterItems = list_all_report
                                        .Select(p => p.Exchange)
                                        .Distinct()
                                        .Select(p => new SimpleListItem(p))
                                        .ToList();
                                    if (FilterExchange.Count > 0)
                                    {
                                        foreach (SimpleListItem si in exchangeFilterItems)
                                        {
                                            if (FilterExchange.Contains(si.Text))
                                                si.IsSelected = true;
                                        }
                                    }

                                    string ExchangeTextId = Application.Current.TryFindResource("ReportModule.Exchange") as string;
                                    FilterDialogConfirm.Raise(
                                        new FilterDialogConfirmNotification
                                        {
                                            Title = ExchangeTextId is string ? ExchangeTextId : string.Empty,
                                            AllItems = new ObservableCollection<SimpleListItem>(exchangeFilterItems)
                                        }, returned =>
                                        {
                                            if (returned.Confirmed)
                                            {
                                                FilterExchange = returned.SelectedItems.Select(p => p.Text).ToList();
                                            }
                                            tb.IsChecked = returned.SelectedItems.Count() > 0 ? true : false;
                                        }
                                    );

                                    break;
                            }
                        }
        }

        public System.Windows.Input.ICommand FilterCommand
        {
            get
            {
                if (this._filterCommand == null)
                    this._filterCommand = new RelayCommand(FilterUpdate);
                return this._filterCommand;
            }
        }
        /// <summary>
        /// Rebuilds the bound collection from list_all_report. It walks the history oldest first,
        /// keeps rows that pass ReportFilter, then adds them back in reverse so the grid stays
        /// newest first.
        /// </summary>
        public void FilterUpdate()
        {
            List<ReportData> datas = new List<ReportData>();
            foreach (ReportData report in list_all_report)
            {
                if(ReportFilter(report))
                    datas.Add(report);
            }

            try
            {
                reportDatas.Clear();
                // For example, with kept rows [B(09:00), A(10:00)], this adds A and then B.
                for (int i = datas.Count - 1; i >= 0; i--)
                {
                    reportDatas.Add(datas[i]);
                }
            }
            catch (Exception ex)
            {
                // A failure leaves reportDatas holding whatever was added before it; the error is
                // logged at level 3.
                FilledReportDetailViewModel.WriteLog(ex.Message + System.Environment.NewLine + ex.StackTrace, 3);
                return;
            }
        }

        /// <summary>
        /// Applies the three column filters as an AND; anything that is not a ReportData is
        /// rejected.
        /// </summary>
        private bool ReportFilter(object o)
        {
            ReportData report = o as ReportData;
            if (report != null)
            {
                bool result = true;
                // For example, with FilterAccount ["A1"] and the other two lists empty, a row
                // passes if its ShowAccount is "A1", whatever its product or exchange.
                if (result && FilterContact.Count > 0 && !FilterContact.Contains(report.ProductName))
                {
                    result = false;
                }
                if (result && FilterAccount.Count > 0 && !FilterAccount.Contains(report.ShowAccount))
                {
                    result = false;
                }
                if (result && FilterExchange.Count > 0 && !FilterExchange.Contains(report.Exchange))
                {
                    result = false;
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Reads the grid's ItemsSource, so it must be called on the UI thread; callers inside
        /// dispatcher work and the VisibleIds setter meet this.
        /// </summary>
        private void FilterSummary(object obj)
        {
            // While the grid is unbound there is nothing to filter; the bind step calls this again
            // afterwards.
            if (this.view.dataGrid.ItemsSource == null)
                return;

            // Hands the work to the filter worker, which queues it back onto the UI thread.
            _FilterUpdate.Resume();
            return;

        }

        /// <summary>
        /// Pauses its worker, then assigns the collection view's Filter on the UI thread. Assigning
        /// Filter makes WPF re-evaluate every row against the current VisibleIds.
        /// </summary>
        private void DoUpdateFilter()
        {
            _FilterUpdate.Pause();
            view.Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new ThreadStart(
                    () => {
                        ICollectionView cv = CollectionViewSource.GetDefaultView(reportDatas);
                        if (cv == null)
                            return;
                        if (VisibleIds != null)
                        {
                            // Level 1 is discarded by WriteLog, so this count is not recorded.
                            WriteLog(string.Format("[FilledReport]-FilterSummary:{0}", VisibleIds.Count.ToString()), 1);
                        }
                        cv.Filter = (o) =>
                        {
                            bool result = true;
                            ReportData report = o as ReportData;
                            if (VisibleIds == null)
                                result = true;
                            else if (!VisibleIds.Contains(report.OrderID))
                                result = false;

                            return result;
                        };
                    }
                ));
        }

        /// <summary>
        /// Drains the queued live reports on the data worker. It takes a snapshot of the queue
        /// under the lock, then turns each report into a new row or an in-place update, and binds
        /// the grid if it is not bound yet.
        /// </summary>
        private void DoUpdateFilledReport()
        {
            _DataUpdate.Pause();

            // Nothing queued means nothing to do; the worker stays paused until the next batch end
            // resumes it.
            if (_arWaitList.Count <= 0)
                return;

            List<FilledReport> list_fr = new List<FilledReport>();
            // Taking and clearing both queue structures under one lock means reports that arrive
            // during the row work below wait for the next pass.
            lock (_mapWaitUpdate)
            {
                foreach (string key in _arWaitList)
                {
                    if (_mapWaitUpdate.ContainsKey(key))
                    {
                        FilledReport fr = _mapWaitUpdate[key];
                        list_fr.Add(fr);
                    }
                }
                _arWaitList.Clear();
                _mapWaitUpdate.Clear();
            }
            // Snapshot order is arrival order, and each new row is inserted at index 0, so the
            // newest arrival ends on top.
            foreach (FilledReport fr in list_fr)
            {
                ReportData reportData = null;

                // New rows are added to the row stores in one of two ways depending on binding;
                // rows already in dict_report are updated in place through UpdateData.
                if (dict_report.ContainsKey(fr.ReportID))
                {
                    reportData = dict_report[fr.ReportID];
                }
                if (reportData == null)
                {
                    reportData = new ReportData(fr);

                    // Before the grid is bound, reportDatas has no UI listener, so the collections
                    // can be changed directly on the worker thread. After binding, every change to
                    // the lists has to go through the dispatcher, because a bound
                    // ObservableCollection must be changed on the UI thread.
                    if (!_gridBound)
                    {
                        try
                        {
                            dict_report.Add(fr.ReportID, reportData);
                            list_all_report.Add(reportData);
                            if (ReportFilter(reportData))
                                reportDatas.Insert(0, reportData);
                        }
                        catch (Exception ex)
                        {
                            FilledReportDetailViewModel.WriteLog(ex.Message + System.Environment.NewLine + ex.StackTrace, 3);
                        }
                        continue;
                    }

                    // The id is set here, before the queued work runs, so a later batch for it
                    // updates this row instead of adding it again.
                    dict_report[fr.ReportID] = reportData;
                    Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new ThreadStart(
                        () =>
                        {
                            // Set again, as a refresh may have cleared the map since.
                            dict_report[fr.ReportID] = reportData;
                            list_all_report.Add(reportData);
                            if (ReportFilter(reportData))
                            {
                                reportDatas.Insert(0, reportData);
                                // Re-applies the visible-id filter so the new row is judged
                                // against the current VisibleIds.
                                FilterSummary(null);
                            }
                        }
                    ));
                }
                else
                {
                    reportData.UpdateData(fr);
                }
            }

            // Reached only when this pass had queued reports; it binds the first live data when
            // OnQueryCompleted had nothing to bind.
            if (!_gridBound)
            {
                WriteLog(string.Format("[{0}-DoUpdateFilledReport] First", "FilledReportDetailViewModel"), 1);
                view.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new ThreadStart(
                        () =>
                        {
                            view.dataGrid.ItemsSource = reportDatas;
                            _gridBound = true;
                            // Installs the VisibleIds filter on the freshly bound collection; the
                            // grid is bound on the line before, so FilterSummary proceeds.
                            FilterSummary(null);
                        }
                    ));
            }
        }

        /// <summary>
        /// The level selects the target: 0 goes to Trace, 2 to the logger's warning and 3 to its
        /// error; 1 and any other value are discarded.
        /// </summary>
        public static void WriteLog(string strMsg, int nType = 1)
        {
            switch (nType)
            {
                case 0:
                    System.Diagnostics.Trace.WriteLine(strMsg);
                    break;
                case 1:
                    break;
                case 2:
                    _logManager.Warn(strMsg);
                    break;
                case 3:
                    _logManager.Error(strMsg);
                    break;
                default:
                    break;
            }
        }

        public string GetSettingString()
        {
            return string.Empty;
        }
        public void SetSettingString(string setting)
        {
        }
        public void SetGroupGuid(Guid guid)
        {
        }
    }
}
