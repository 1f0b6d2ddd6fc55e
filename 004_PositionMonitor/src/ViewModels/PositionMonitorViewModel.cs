/*
 * Sums per-account option position figures into month and total summary rows for one chosen
 * section, and shows them in either a column-style or a row-style grid on the attached view.
 * setSymbolCollect picks the section, marks the model ready and builds the summary objects through
 * setGridData. Callers then pass per-account maps to updateMonthGreeks. DoUpdateMonthGreeks sums
 * those maps across the accounts that pass the view's filter and copies each sum into its rows
 * through setMonthData. Account updates from the order service clear the stored maps, and a quote
 * topic makes every summary raise its update notification again.
 */
using I4Framework;
using PositionTracker.DataModels;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CommonServiceLocator;
using PositionMonitor.Views;

namespace PositionMonitor.ViewModels
{
    /// <summary>
    /// View-model handling the binding support for the position monitor grids.
    /// </summary>
    public class PositionMonitorViewModel : BindableBase
    {
        /// <summary>
        /// The attached view. It must be set before setSymbolCollect runs, because that method and
        /// the ready-state account handler use its dispatcher, grids and text blocks directly.
        /// </summary>
        public PositionMonitorView view;

        /// <summary>
        /// Order service resolved in SetService; it is null until then and again after Dispose.
        /// </summary>
        private IOrderService _orderService;
        private string _strSection;
        /// <summary>
        /// Backing field for IsReady. It stays false until setSymbolCollect has run, and
        /// OnAccountUpdate does nothing while it is false.
        /// </summary>
        private bool _isInitEnd;
        /// <summary>
        /// Maps each section key to the value passed with it to setSymbolCollect; the code here
        /// only adds to it.
        /// </summary>
        private Dictionary<string, string> _mapSelect = new Dictionary<string, string>();
        /// <summary>
        /// Maps each section key to its month strings from
        /// PositionMonitorModule.getSymbolMonthList. A section only gets an entry when that list is
        /// non-empty, so every lookup checks ContainsKey first.
        /// </summary>
        private Dictionary<string, List<string>> _mapMonList = new Dictionary<string, List<string>>();

        /// <summary>
        /// Maps each account to its SumPosGreeks, keyed "{underlying}-{month}" or
        /// "{underlying}-Total". updateMonthGreeks fills it, OnAccountUpdate empties it and
        /// DoUpdateMonthGreeks reads it, always under a lock on this dictionary.
        /// </summary>
        private Dictionary<string, Dictionary<string, SumPosGreeks>> _mapAccToMonthGreeks = new Dictionary<string, Dictionary<string, SumPosGreeks>>();
        /// <summary>
        /// Column-mode lookup from "{Section}-{Security}" keys, such as "Day-Total" or "Position-"
        /// plus a month string, to the summary object shown there. setGridData rebuilds it and
        /// getColumnSummary reads it.
        /// </summary>
        private Dictionary<string, PositionSummary> _mapGreeksBinding = new Dictionary<string, PositionSummary>();
        /// <summary>
        /// Backing list for RowGreekSummaries. In row mode it holds the Position rows first, then
        /// the Day rows.
        /// </summary>
        private ObservableCollection<PositionSummary> _positionSummariesByRow = new ObservableCollection<PositionSummary>();
        /// <summary>
        /// Grid layout as an EnumList.GridType value cast to int; it starts in column mode.
        /// </summary>
        private int _nGridType = (int) EnumList.GridType.Column;
        private bool _isShowMonth = true;
        private bool _isShowToday = true;
        /// <summary>
        /// Stays -1 until a selection index is set.
        /// </summary>
        private int _ColumnGridSelectIndex = -1;

        /// <summary>
        /// Does no setup; SetService and setSymbolCollect must be called before the model does
        /// useful work.
        /// </summary>
        public PositionMonitorViewModel()
        {
        }
        /// <summary>
        /// Perform cleanup on view-model instance.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes from account updates and drops the service. If SetService never ran,
            // the unsubscribe hits a null reference, which is caught here and logged at level 3.
            try
            {
                _orderService.OnAccountUpdate -= OnAccountUpdate;
                _orderService = null;
            }
            catch (Exception ex)
            {
                PositionMonitorModule.WriteLog(string.Format("{0}", ex.Message), 3);
            }
        }
        /// <summary>
        /// Initialization which needs to be done after the objects are attached.
        /// </summary>
        public void SetService()
        {
            // Resolves the order service through the service locator, so an IOrderServiceFactory
            // must be registered before this call.
            var factory = ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = factory.FetchOrderService();
            _orderService.OnAccountUpdate += OnAccountUpdate;
            // Runs the handler once so the current account state is taken in. It returns at once
            // unless setSymbolCollect has already marked the model ready.
            OnAccountUpdate();

            // Subscribes to the "App_MarginIsInteger" topic, the only topic the handler below
            // reacts to.
            PositionMonitorModule.QuoteService.TopicSub("App_MarginIsInteger");
            PositionMonitorModule.QuoteService.OnSetTopic += QuoteService_OnSetTopic;
        }
        /// <summary>
        /// Handler for account update event from order server.
        /// </summary>
        private void OnAccountUpdate()
        {
            // Before a section is chosen there are no summary objects to reset, so updates are
            // ignored.
            if (!IsReady)
            {
                return;
            }
            {
                // Clears every stored per-account map. The lock matches updateMonthGreeks and
                // DoUpdateMonthGreeks, which may be reading or writing the same store.
                lock (_mapAccToMonthGreeks)
                {
                    _mapAccToMonthGreeks.Clear();
                }
                // With no trading accounts the column lookup is emptied, so getColumnSummary finds
                // nothing until the grid is rebuilt.
                if (_orderService.GetTradingAccount(false).Count == 0)
                {
                    _mapGreeksBinding.Clear();
                }
                else
                {
                    // An empty lookup means the grid objects were dropped by the branch above or
                    // never built. Once accounts are present, the grid is rebuilt on the UI thread
                    // at background priority.
                    if (_mapGreeksBinding.Count == 0)
                    {
                        view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            chgGridData();
                        }));
                    }
                }
                // Invoke runs this check on the UI thread and waits for the answer, because
                // ItemsSource belongs to that thread. The column grid and row summaries are
                // cleared only when the row grid is bound.
                if (view.Dispatcher.Invoke(() => view.RowDataGrid.ItemsSource != null))
                {
                    view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        view.clearColGrid();
                    }));
                    // Row summaries are cleared right away on the calling thread; the column grid
                    // clear above is only queued and runs later on the dispatcher.
                    RowGreekSummaries.ForEach(x => x.ClearAll());
                }
            }
        }
        /// <summary>
        /// Handler for quote topics change notification.
        /// </summary>
        /// <param name="strTopic"></param>
        /// <param name="arg2"></param>
        /// <param name="arg3"></param>
        /// <param name="arg4"></param>
        private void QuoteService_OnSetTopic(string strTopic, int arg2, string arg3, object arg4)
        {
            // Other topics are ignored. For this one, every row and column summary raises its
            // update notification so bound cells are read again.
            if (strTopic == "App_MarginIsInteger")
            {
                RowGreekSummaries.ForEach(x => x.NotifyUpdate());
                foreach (var greekRow in _mapGreeksBinding)
                {
                    greekRow.Value.NotifyUpdate();
                }
            }
        }
        /// <summary>
        /// Retrieve decimal(N) value concised.
        /// </summary>
        /// <param name="dval"></param>
        /// <returns></returns>
        public static string DecimalToDisplay(decimal dval)
        {
            // The Integer setting gives whole numbers and any other setting gives two decimals.
            // For example, 1234.567 shows as "1,235" or "1,234.57", with separators taken from the
            // current culture.
            if (PositionMonitorModule.GobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
                return dval.ToString("N0");

            return dval.ToString("N2");
        }
        /// <summary>
        /// Manually request a query to refresh position data on server side
        /// </summary>
        public void QueryPos()
        {
            // Sends a position query with empty strings and null for the first four arguments. The
            // tag is "tracker-" followed by this instance's hash code.
            _orderService.QueryPosition("", "", "", null, "tracker-" + GetHashCode());
        }
        /// <summary>
        /// Retrieve the month list from Underlying(section table) passed in.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void setSymbolCollect(string key, string value)
        {
            // Setting Section raises a property change before the maps are filled.
            Section = key;
            // Dictionary.Add throws when the key is already present, so a section key can be
            // passed only once per instance. The same holds for the month list added below.
            _mapSelect.Add(key, value);

            List<string> tmpMonList = PositionMonitorModule.getSymbolMonthList(key);
            if (tmpMonList.Count > 0)
                _mapMonList.Add(key, tmpMonList);
            // The model is marked ready before the queued grid work runs. An account update
            // arriving in between is therefore handled, and it can queue its own rebuild because
            // the column lookup is still empty.
            IsReady = true;
            // Header text and the grid rebuild touch WPF elements, so they are queued on the
            // view's dispatcher at background priority. _strSection is read when the queued work
            // runs, not when it is queued.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                // IndexOf(...) == 0 means the section name starts with that prefix. Such sections
                // take their column headers from a different set of resource keys than other
                // sections.
                if (_strSection.IndexOf("SSE.") == 0 || _strSection.IndexOf("SZSE.") == 0)
                {
                    // Columns 11, 12 and 13 of the row grid get the call, put and net labels. The
                    // matching text blocks get the same strings, so both layouts show the same
                    // wording.
                    view.RowDataGrid.Columns[11].Header = I4Framework.Func.GetResource("PositionTracker.TGrid22", "Call OI").ToString();
                    view.RowDataGrid.Columns[12].Header = I4Framework.Func.GetResource("PositionTracker.TGrid23", "Put OI").ToString();
                    view.RowDataGrid.Columns[13].Header = I4Framework.Func.GetResource("PositionTracker.TGrid25", "Net OI").ToString();

                    view.txtCallOI.Text= I4Framework.Func.GetResource("PositionTracker.TGrid22", "Call OI").ToString();
                    view.txtPutOI.Text = I4Framework.Func.GetResource("PositionTracker.TGrid23", "Put OI").ToString();
                    view.txtNetOI.Text = I4Framework.Func.GetResource("PositionTracker.TGrid25", "Net OI").ToString();
                }
                else
                {
                    view.RowDataGrid.Columns[11].Header = I4Framework.Func.GetResource("PositionTracker.TGrid18", "Call OI").ToString();
                    view.RowDataGrid.Columns[12].Header = I4Framework.Func.GetResource("PositionTracker.TGrid19", "Put OI").ToString();
                    view.RowDataGrid.Columns[13].Header = I4Framework.Func.GetResource("PositionTracker.TGrid24", "Net OI").ToString();

                    view.txtCallOI.Text = I4Framework.Func.GetResource("PositionTracker.TGrid18", "Call OI").ToString();
                    view.txtPutOI.Text = I4Framework.Func.GetResource("PositionTracker.TGrid19", "Put OI").ToString();
                    view.txtNetOI.Text = I4Framework.Func.GetResource("PositionTracker.TGrid24", "Net OI").ToString();
                }
                // Builds the summary objects first, then fills them from any per-account data
                // already stored.
                setGridData();
                DoUpdateMonthGreeks();
            }));
        }
        /// <summary>
        /// Rebuilds the summary objects for the current layout options and refills them from the
        /// stored per-account data. It touches view elements, so it must run on the UI thread, as
        /// OnAccountUpdate arranges.
        /// </summary>
        public void chgGridData()
        {
            setGridData();
            DoUpdateMonthGreeks();
        }
        /// <summary>
        /// Form a month-view greek to be used in column/row grid, connect month greek to the specified greek summary object via orderService object
        /// </summary>
        private void setGridData()
        {
            // Labels for the two total rows used when months are hidden.
            String strRowPos = I4Framework.Func.GetResource("PositionMonitor.TotalPos", "Position").ToString();
            String strRowToday = I4Framework.Func.GetResource("PositionMonitor.TodayPos", "Day").ToString();
            List<PositionSummary> posList = new List<PositionSummary>();
            List<PositionSummary> tdList = new List<PositionSummary>();

            // With months shown, each month of the section gets a Day row and a Position row, plus
            // one Sum row for each kind. A section with no month list gets no rows at all.
            if (_isShowMonth)
            {
                if (_mapMonList.ContainsKey(_strSection))
                {
                    foreach (string item in _mapMonList[_strSection])
                    {
                        PositionTracker.PositionData objPos = new PositionTracker.PositionData();

                        // Day and Position rows for one month share the same PositionData object.
                        // Item.Substring(2) assumes each month string has at least two characters.
                        PositionSummary tmpTodayPS = new PositionSummary(objPos, 0, item.Substring(2));
                        // Security holds the full month string. That string is the key used in
                        // _mapGreeksBinding and in the row lookups of DoUpdateMonthGreeks.
                        tmpTodayPS.Security = item;
                        tmpTodayPS.Section = "Day";
                        tmpTodayPS.isBlock = true;
                        tdList.Add(tmpTodayPS);

                        PositionSummary tmpPosPS = new PositionSummary(objPos, 0, item.Substring(2));
                        tmpPosPS.Security = item;
                        tmpPosPS.Section = "Position";
                        tmpPosPS.isBlock = true;
                        posList.Add(tmpPosPS);
                    }

                    // Each total row gets its own PositionData, unlike the month rows, whose Day
                    // and Position summaries share one.
                    PositionSummary objPosTotal = new PositionSummary(new PositionTracker.PositionData(), 0, I4Framework.Func.GetResource("PositionTracker.TGrid00", "Sum").ToString());
                    objPosTotal.Security = "Total";
                    objPosTotal.Section = "Position";
                    objPosTotal.isBlock = false;
                    posList.Add(objPosTotal);

                    PositionSummary objDayTotal = new PositionSummary(new PositionTracker.PositionData(), 0, I4Framework.Func.GetResource("PositionTracker.TGrid00", "Sum").ToString());
                    objDayTotal.Security = "Total";
                    objDayTotal.Section = "Day";
                    objDayTotal.isBlock = false;
                    tdList.Add(objDayTotal);

                    // Only the last Position entry, the Sum row, has IsVisibility set here.
                    posList[posList.Count - 1].IsVisibility = true;
                }
            }
            else
            {
                // With months hidden there is one Position total, plus one Day total when
                // IsShowToday is on.
                PositionSummary objPosTotal = new PositionSummary(new PositionTracker.PositionData(), 0, strRowPos);
                objPosTotal.Security = "Total";
                objPosTotal.Section = "Position";
                objPosTotal.isBlock = false;
                posList.Add(objPosTotal);

                if (IsShowToday)
                {
                    var objPosTodayTotal = new PositionSummary(new PositionTracker.PositionData(), 0, strRowToday);
                    objPosTodayTotal.Security = "Total";
                    objPosTodayTotal.Section = "Day";
                    objPosTodayTotal.isBlock = true;
                    tdList.Add(objPosTodayTotal);
                }
            }
            // The layout decides where the summaries go: column mode uses a keyed lookup plus
            // header names, and row mode uses the bound collection.
            if (_nGridType == (int) EnumList.GridType.Column)
            {
                //for fill data into mapping object
                _mapGreeksBinding.Clear();
                // Each key is "{Section}-{Security}", for example "Position-Total". Add throws if
                // a section's month list holds the same string twice.
                foreach (PositionSummary pos in posList)
                {
                    string key = $"{pos.Section}-{pos.Security}";
                    _mapGreeksBinding.Add(key, pos);
                }

                foreach (PositionSummary td in tdList)
                {
                    string key = $"{td.Section}-{td.Security}";
                    _mapGreeksBinding.Add(key, td);
                }

                // Column headers come from the month list when months are shown; otherwise they
                // are two fixed labels.
                List<String> colNames = new List<String>();

                if (_isShowMonth)
                {
                    // A section with no months gives no month columns, matching the row lists
                    // built above under the same check.
                    if (_mapMonList.ContainsKey(_strSection))
                        colNames = _mapMonList[_strSection].ToList();
                }
                else
                {
                    string retPos = I4Framework.Func.GetResource("PositionMonitor.TotalPos", "Position").ToString();
                    string retToday = I4Framework.Func.GetResource("PositionMonitor.TodayPos", "Position").ToString();
                    colNames.Add(retPos);
                    colNames.Add(retToday);
                }
                // Only header names go to the view; the summary behind each header can be fetched
                // through getColumnSummary.
                view.resetColGrid(colNames);
            }
            else if (_nGridType == (int) EnumList.GridType.Row)
            {
                // Row mode clears and refills the bound collection in place, so the bound grid
                // sees the change without a new collection being assigned.
                RowGreekSummaries.Clear();
                if (_isShowMonth)
                {
                    view.RowGridHeader.Visibility = Visibility.Visible;
                }
                else
                {
                    view.RowGridHeader.Visibility = Visibility.Collapsed;
                }
                foreach (PositionSummary pos in posList)
                {
                    RowGreekSummaries.Add(pos);
                }
                // Day rows are added only when IsShowToday is on, even in month mode, where tdList
                // is filled regardless.
                if (IsShowToday)
                {
                    view.DayRowHeader.Visibility = Visibility.Visible;
                    foreach (PositionSummary td in tdList)
                    {
                        RowGreekSummaries.Add(td);
                    }
                }
                else
                {
                    view.DayRowHeader.Visibility = Visibility.Collapsed;
                }

                // The Position header grows by 22 per Position row. For example, three months plus
                // the Sum row give 25 + 4 × 22 - 40 = 73.
                double heightRecord = 25 + (posList.Count * 22) - 40;

                view.PosRowHeader.Height = heightRecord;
            }
        }
        /// <summary>
        /// Update monthly greek object to the specified account number for later use.
        /// </summary>
        /// <param name="sAccount"></param>
        /// <param name="mapMonthGreeks"></param>
        public void updateMonthGreeks(string sAccount, Dictionary<string, SumPosGreeks> mapMonthGreeks)
        {
            // Entries are replaced per key rather than summed. A later map for the same account
            // overrides matching keys, keys it lacks keep their old values, and the passed objects
            // are stored as they are.
            lock (_mapAccToMonthGreeks)
            {
                Dictionary<string, SumPosGreeks> mapTmp = null;
                if (_mapAccToMonthGreeks.ContainsKey(sAccount))
                {
                    mapTmp = _mapAccToMonthGreeks[sAccount];
                }
                else
                {
                    mapTmp = new Dictionary<string, SumPosGreeks>();
                    // The first map for an account creates its entry.
                    _mapAccToMonthGreeks[sAccount] = mapTmp;
                }
                foreach (var kvp in mapMonthGreeks)
                {
                    if (!mapTmp.ContainsKey(kvp.Key))
                    {
                        mapTmp.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        mapTmp[kvp.Key] = kvp.Value;
                    }
                }
            }
            // Recomputes after the lock is released; DoUpdateMonthGreeks takes the same lock for
            // its own read.
            DoUpdateMonthGreeks();
        }
        /// <summary>
        /// Recalculate all monthly greeks and update the grid.
        /// </summary>
        /// <param name="mapMonth"></param>
        private void DoUpdateMonthGreeks(Dictionary<string, string> mapMonth = null)
        {
            // Without an explicit map, every month of the current section is mapped to that
            // section. DoFilterAccount builds the same map and passes it in.
            if (mapMonth == null)
            {
                mapMonth = new Dictionary<string, string>();

                if (_mapMonList.ContainsKey(Section))
                {
                    foreach (string cm in _mapMonList[Section])
                        mapMonth.Add(cm, Section);
                }
            }

            // Nothing happens for a section without months, so its totals are not refreshed
            // either.
            if (mapMonth.Count == 0)
            {
                return;
            }
            //計算所有account的某一個month
            Dictionary<string, SumPosGreeks> tmpSumMap = new Dictionary<string, SumPosGreeks>();
            // Summing runs under the lock so OnAccountUpdate cannot clear the store in the middle
            // of the loop.
            lock (_mapAccToMonthGreeks)
            {
                foreach (var kvpAcc in _mapAccToMonthGreeks)
                {
                    // An empty account filter on the view means every account counts; otherwise
                    // only the listed accounts are summed.
                    if (view.list_filter_account.Count == 0 || view.list_filter_account.IndexOf(kvpAcc.Key) >= 0)
                    {
                        foreach (var kvp in kvpAcc.Value)
                        {
                            if (!tmpSumMap.ContainsKey(kvp.Key))
                            {
                                // The first account's entry is cloned, so the additions below
                                // change the copy and not the stored per-account object.
                                tmpSumMap.Add(kvp.Key, kvp.Value.Clone());
                            }
                            else
                            {
                                // Each later account is added field by field. The string forms of
                                // the PnL figures are rebuilt with N0 after each addition.
                                SumPosGreeks tmpSumPosGreeks = tmpSumMap[kvp.Key];
                                tmpSumPosGreeks.D_Delta += kvp.Value.D_Delta;
                                tmpSumPosGreeks.D_Gamma += kvp.Value.D_Gamma;
                                tmpSumPosGreeks.D_Vega += kvp.Value.D_Vega;
                                tmpSumPosGreeks.D_Theta += kvp.Value.D_Theta;
                                tmpSumPosGreeks.D_Rho += kvp.Value.D_Rho;
                                tmpSumPosGreeks.D_Charm += kvp.Value.D_Charm;
                                tmpSumPosGreeks.D_Vanna += kvp.Value.D_Vanna;
                                tmpSumPosGreeks.D_Vomma += kvp.Value.D_Vomma;
                                tmpSumPosGreeks.D_Speed += kvp.Value.D_Speed;
                                tmpSumPosGreeks.D_Zomma += kvp.Value.D_Zomma;
                                tmpSumPosGreeks.D_TdCharm += kvp.Value.D_TdCharm;
                                tmpSumPosGreeks.D_TdVanna += kvp.Value.D_TdVanna;
                                tmpSumPosGreeks.D_TdVomma += kvp.Value.D_TdVomma;
                                tmpSumPosGreeks.D_TdSpeed += kvp.Value.D_TdSpeed;
                                tmpSumPosGreeks.D_TdZomma += kvp.Value.D_TdZomma;
                                tmpSumPosGreeks.TotalTimeValue += kvp.Value.TotalTimeValue;
                                tmpSumPosGreeks.D_BSFill += kvp.Value.D_BSFill;
                                tmpSumPosGreeks.D_BuyFill += kvp.Value.D_BuyFill;
                                tmpSumPosGreeks.D_SellFill += kvp.Value.D_SellFill;
                                // int.MinValue marks a missing count. Two real values add, a real
                                // value replaces a missing sum, and a missing value leaves the sum
                                // as it is. For example, MinValue then 5 gives 5, and 5 then
                                // MinValue stays 5.
                                if (tmpSumPosGreeks.D_CallOI != int.MinValue && kvp.Value.D_CallOI != int.MinValue)
                                {
                                    tmpSumPosGreeks.D_CallOI += kvp.Value.D_CallOI;
                                }
                                else if (kvp.Value.D_CallOI != int.MinValue)
                                {
                                    tmpSumPosGreeks.D_CallOI = kvp.Value.D_CallOI;
                                }
                                if (tmpSumPosGreeks.D_PutOI != int.MinValue && kvp.Value.D_PutOI != int.MinValue)
                                {
                                    tmpSumPosGreeks.D_PutOI += kvp.Value.D_PutOI;
                                }
                                else if (kvp.Value.D_PutOI != int.MinValue)
                                {
                                    tmpSumPosGreeks.D_PutOI = kvp.Value.D_PutOI;
                                }
                                tmpSumPosGreeks.TotalPnL += kvp.Value.TotalPnL;
                                tmpSumPosGreeks.TotalPnLString = tmpSumPosGreeks.TotalPnL.ToString("N0");
                                tmpSumPosGreeks.TotalTheoPnL += kvp.Value.TotalTheoPnL;
                                tmpSumPosGreeks.TotalTheoPnLString = tmpSumPosGreeks.TotalTheoPnL.ToString("N0");

                                tmpSumPosGreeks.D_LongOI += kvp.Value.D_LongOI;
                                tmpSumPosGreeks.D_ShortOI += kvp.Value.D_ShortOI;
                                tmpSumPosGreeks.D_TdOpenQty += kvp.Value.D_TdOpenQty;
                                tmpSumPosGreeks.D_TdDelta += kvp.Value.D_TdDelta;
                                tmpSumPosGreeks.D_TdGamma += kvp.Value.D_TdGamma;
                                tmpSumPosGreeks.D_TdVega += kvp.Value.D_TdVega;
                                tmpSumPosGreeks.D_TdTheta += kvp.Value.D_TdTheta;
                                tmpSumPosGreeks.D_TdRho += kvp.Value.D_TdRho;
                                tmpSumPosGreeks.TdTimeValue += kvp.Value.TdTimeValue;
                                tmpSumPosGreeks.TdBSPnL += kvp.Value.TdBSPnL;
                                tmpSumPosGreeks.TdBSPnLString = tmpSumPosGreeks.TdBSPnL.ToString("N0");
                                tmpSumPosGreeks.TdBSTheoPnL += kvp.Value.TdBSTheoPnL;
                                tmpSumPosGreeks.TdBSTheoPnLString = tmpSumPosGreeks.TdBSTheoPnL.ToString("N0");
                                tmpSumPosGreeks.D_YdOrgDelta += kvp.Value.D_YdOrgDelta;
                                tmpSumPosGreeks.D_YdOrgGamma += kvp.Value.D_YdOrgGamma;
                                tmpSumPosGreeks.D_YdOrgVega += kvp.Value.D_YdOrgVega;
                                tmpSumPosGreeks.D_YdOrgTheta += kvp.Value.D_YdOrgTheta;
                                tmpSumPosGreeks.D_YdOrgRho += kvp.Value.D_YdOrgRho;
                                tmpSumPosGreeks.YdOrgTimeValue += kvp.Value.YdOrgTimeValue;
                                // The D_YdOrg call and put counts follow the same missing-value
                                // rule as the counts above.
                                if (tmpSumPosGreeks.D_YdOrgCallOI != int.MinValue && kvp.Value.D_YdOrgCallOI != int.MinValue)
                                {
                                    tmpSumPosGreeks.D_YdOrgCallOI += kvp.Value.D_YdOrgCallOI;
                                }
                                else if (kvp.Value.D_YdOrgCallOI != int.MinValue)
                                {
                                    tmpSumPosGreeks.D_YdOrgCallOI = kvp.Value.D_YdOrgCallOI;
                                }
                                if (tmpSumPosGreeks.D_YdOrgPutOI != int.MinValue && kvp.Value.D_YdOrgPutOI != int.MinValue)
                                {
                                    tmpSumPosGreeks.D_YdOrgPutOI += kvp.Value.D_YdOrgPutOI;
                                }
                                else if (kvp.Value.D_YdOrgPutOI != int.MinValue)
                                {
                                    tmpSumPosGreeks.D_YdOrgPutOI = kvp.Value.D_YdOrgPutOI;
                                }
                                tmpSumPosGreeks.YdOrgPnL += kvp.Value.YdOrgPnL;
                                tmpSumPosGreeks.YdOrgPnLString = tmpSumPosGreeks.YdOrgPnL.ToString("N0");
                                tmpSumPosGreeks.YdOrgTheoPnL += kvp.Value.YdOrgTheoPnL;
                                tmpSumPosGreeks.YdOrgTheoPnLString = tmpSumPosGreeks.YdOrgTheoPnL.ToString("N0");
                            }
                        }
                    }
                }
            }
            // With no sums, because no accounts are stored or all are filtered out, the rows keep
            // their current values.
            if (tmpSumMap.Count > 0)
            {
                string strUndl = null;
                foreach (var item in mapMonth)
                {
                    // The underlying name is looked up once, from the first month's section. The
                    // indexer throws if that section has no entry in
                    // PositionMonitorModule._mapUnderlying.
                    if (Utility.IsNullOrEmpty(strUndl))
                    {
                        strUndl = PositionMonitorModule._mapUnderlying[item.Value];
                    }
                    if (_isShowMonth)
                    {
                        SumPosGreeks tmpSumPos = null;
                        // Month sums are keyed "{underlying}-{month}"; a month with no sum leaves
                        // its rows untouched.
                        string key = $"{strUndl}-{item.Key}";
                        if (tmpSumMap.ContainsKey(key))
                        {
                            tmpSumPos = tmpSumMap[key];
                        }
                        if (tmpSumPos != null)
                        {
                            // Each month sum feeds both its Day row and its Position row, and
                            // setMonthData picks different fields for each.
                            if (_nGridType == (int) EnumList.GridType.Column)
                            {
                                key = $"Day-{item.Key}";
                                if (_mapGreeksBinding.ContainsKey(key))
                                {
                                    setMonthData(_mapGreeksBinding[key], tmpSumPos, (int) EnumList.DayPos.day);
                                }
                                key = $"Position-{item.Key}";
                                if (_mapGreeksBinding.ContainsKey(key))
                                {
                                    setMonthData(_mapGreeksBinding[key], tmpSumPos,
                                                         (int) EnumList.DayPos.position);
                                }
                            }
                            else if (_nGridType == (int) EnumList.GridType.Row)
                            {
                                // A lookup returns null when the Day rows were left out;
                                // setMonthData skips null rows.
                                PositionSummary dayRow = RowGreekSummaries.FirstOrDefault(p => p.Security == item.Key && p.Section == "Day");
                                setMonthData(dayRow, tmpSumPos, (int) EnumList.DayPos.day);
                                PositionSummary positionRow = RowGreekSummaries.FirstOrDefault(p => p.Security == item.Key && p.Section == "Position");
                                setMonthData(positionRow, tmpSumPos, (int) EnumList.DayPos.position);
                            }
                        }
                    }
                }

                // Totals are refreshed whether or not months are shown, using the
                // "{underlying}-Total" sum.
                if (!Utility.IsNullOrEmpty(strUndl))
                {
                    SumPosGreeks tmpSumPos = null;
                    string key = $"{strUndl}-Total"; //加總全部
                    if (tmpSumMap.ContainsKey(key))
                    {
                        tmpSumPos = tmpSumMap[key];
                    }
                    if (tmpSumPos != null)
                    {
                        if (_nGridType == (int) EnumList.GridType.Column)
                        {
                            key = "Day-Total";
                            if (_mapGreeksBinding.ContainsKey(key))
                            {
                                setMonthData(_mapGreeksBinding[key], tmpSumPos, (int) EnumList.DayPos.day);
                            }
                            key = "Position-Total";
                            if (_mapGreeksBinding.ContainsKey(key))
                            {
                                setMonthData(_mapGreeksBinding[key], tmpSumPos, (int) EnumList.DayPos.position);
                            }
                        }
                        else if (_nGridType == (int) EnumList.GridType.Row)
                        {
                            PositionSummary dayRow = RowGreekSummaries.FirstOrDefault(p => p.Security == "Total" && p.Section == "Day");
                            setMonthData(dayRow, tmpSumPos, (int) EnumList.DayPos.day);
                            PositionSummary positionRow = RowGreekSummaries.FirstOrDefault(p => p.Security == "Total" && p.Section == "Position");
                            setMonthData(positionRow, tmpSumPos, (int) EnumList.DayPos.position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the column-mode summary for a "{Section}-{Security}" key, or logs the miss at
        /// level 2 and returns null.
        /// </summary>
        public PositionSummary getColumnSummary(string key)
        {
            if (_mapGreeksBinding.ContainsKey(key))
                return _mapGreeksBinding[key];

            PositionMonitorModule.WriteLog("Cant find " + key, 2);
            return null;
        }
        /// <summary>
        /// Performs the filtration of row/column respectively.
        /// </summary>
        public void DoFilterAccount()
        {
            // Builds the same month-to-section map that DoUpdateMonthGreeks would build for
            // itself.
            Dictionary<string, string> mapMonth = new Dictionary<string, string>();
            if (_mapMonList.ContainsKey(Section))
            {
                foreach (string cm in _mapMonList[Section])
                {
                    mapMonth.Add(cm, Section);
                }
            }

            //計算所有account的某一個month
            {
                // Every month and total row is first overwritten with a new SumPosGreeks, so rows
                // whose accounts are now filtered out drop their old figures. DoUpdateMonthGreeks
                // then overwrites the rows that still have sums.
                SumPosGreeks tmpSumPos = new SumPosGreeks();
                string strUndl = null;
                foreach (var item in mapMonth)
                {
                    if (Utility.IsNullOrEmpty(strUndl))
                    {
                        // The underlying name is looked up once, just as in DoUpdateMonthGreeks.
                        strUndl = PositionMonitorModule._mapUnderlying[item.Value];
                    }
                    if (_isShowMonth)
                    {
                        if (tmpSumPos != null)
                        {
                            if (_nGridType == (int) EnumList.GridType.Column)
                            {
                                string key = $"Day-{item.Key}";
                                if (_mapGreeksBinding.ContainsKey(key))
                                {
                                    setMonthData(_mapGreeksBinding[key], tmpSumPos, (int) EnumList.DayPos.day);
                                }
                                key = $"Position-{item.Key}";
                                if (_mapGreeksBinding.ContainsKey(key))
                                {
                                    setMonthData(_mapGreeksBinding[key], tmpSumPos, (int) EnumList.DayPos.position);
                                }
                            }
                            else if (_nGridType == (int) EnumList.GridType.Row)
                            {
                                PositionSummary dayRow = RowGreekSummaries.FirstOrDefault(p => p.Security == item.Key && p.Section == "Day");
                                setMonthData(dayRow, tmpSumPos, (int) EnumList.DayPos.day);
                                PositionSummary positionRow = RowGreekSummaries.FirstOrDefault(p => p.Security == item.Key && p.Section == "Position");
                                setMonthData(positionRow, tmpSumPos, (int) EnumList.DayPos.position);
                            }
                        }
                    }
                }
                // Totals are reset only when at least one month produced an underlying name.
                if (!Utility.IsNullOrEmpty(strUndl))
                {
                    if (_nGridType == (int) EnumList.GridType.Column)
                    {
                        string key = "Day-Total";
                        if (_mapGreeksBinding.ContainsKey(key))
                        {
                            setMonthData(_mapGreeksBinding[key], tmpSumPos, (int) EnumList.DayPos.day);
                        }
                        key = "Position-Total";
                        if (_mapGreeksBinding.ContainsKey(key))
                        {
                            setMonthData(_mapGreeksBinding[key], tmpSumPos, (int) EnumList.DayPos.position);
                        }
                    }
                    else if (_nGridType == (int) EnumList.GridType.Row)
                    {
                        PositionSummary dayRow = RowGreekSummaries.FirstOrDefault(p => p.Security == "Total" && p.Section == "Day");
                        setMonthData(dayRow, tmpSumPos, (int) EnumList.DayPos.day);
                        PositionSummary positionRow = RowGreekSummaries.FirstOrDefault(p => p.Security == "Total" && p.Section == "Position");
                        setMonthData(positionRow, tmpSumPos, (int) EnumList.DayPos.position);
                    }
                }
            }
            // Recomputes the same months, now applying the view's account filter.
            DoUpdateMonthGreeks(mapMonth);
        }
        /// <summary>
        /// Fill data in SumPosGreeks to PositionSummary
        /// </summary>
        /// <param name="greekRow"></param>
        /// <param name="sumGreeks"></param>
        /// <param name="nType">判斷所屬時間(position,day...)</param>
        private void setMonthData(PositionSummary greekRow, SumPosGreeks sumGreeks, int nType)
        {
            // A null row, such as a failed lookup returns, is skipped entirely, including the
            // notification.
            if (greekRow != null)
            {
                // Running counts start at zero on each call, and only non-missing inputs are added
                // to them.
                int tmpNetOI = 0;
                int itmpYdOrgNetQty = 0;
                int itmpTdNetQty = 0;
                int itmpTotalQty = 0;
                int itmpFillQty = 0;

                switch (nType)
                {
                    // The position case uses the full set of greeks, a signed call-minus-put net
                    // count and a fill ratio.
                    case (int)EnumList.DayPos.position:
                        {
                            greekRow.QtyDelta = sumGreeks.D_Delta;
                            greekRow.QtyGamma = sumGreeks.D_Gamma;
                            greekRow.QtyVega = sumGreeks.D_Vega;
                            greekRow.QtyTheta = sumGreeks.D_Theta;
                            greekRow.QtyRho = sumGreeks.D_Rho;
                            greekRow.QtyCharm = sumGreeks.D_Charm;
                            greekRow.QtyVanna = sumGreeks.D_Vanna;
                            greekRow.QtyVomma = sumGreeks.D_Vomma;
                            greekRow.QtySpeed = sumGreeks.D_Speed;
                            greekRow.QtyZomma = sumGreeks.D_Zomma;
                            greekRow.QtyTimeValue = sumGreeks.TotalTimeValue;
                            greekRow.TodayNetQty = sumGreeks.D_BSFill;
                            greekRow.TodayFillQty = sumGreeks.D_BuyFill + sumGreeks.D_SellFill;
                            // Net OI is call minus put, with missing sides skipped. Call 7 and put
                            // 3 show "7", "3" and "4"; with both missing, the sides show "-" but
                            // the net shows "0".
                            if (sumGreeks.D_CallOI != int.MinValue)
                            {
                                tmpNetOI += sumGreeks.D_CallOI;
                                greekRow.CallOI = sumGreeks.D_CallOI.ToString();
                            }
                            else
                            {
                                greekRow.CallOI = "-";
                            }
                            if (sumGreeks.D_PutOI != int.MinValue)
                            {
                                tmpNetOI -= sumGreeks.D_PutOI;
                                greekRow.PutOI = sumGreeks.D_PutOI.ToString();
                            }
                            else
                            {
                                greekRow.PutOI = "-";
                            }
                            greekRow.NetOI = tmpNetOI.ToString();
                            // YdOrgNetQty adds the two D_YdOrg counts instead of subtracting them,
                            // so call 2 and put 3 give "5".
                            if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                            {
                                itmpYdOrgNetQty += sumGreeks.D_YdOrgCallOI;
                            }
                            if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                            {
                                itmpYdOrgNetQty += sumGreeks.D_YdOrgPutOI;
                            }
                            greekRow.YdOrgNetQty = itmpYdOrgNetQty.ToString();
                            greekRow.PNL = sumGreeks.TotalPnLString;
                            greekRow.TheoPNL = sumGreeks.TotalTheoPnLString;
                            greekRow.RightQty = sumGreeks.D_LongOI;
                            greekRow.TotalQty = sumGreeks.D_LongOI + sumGreeks.D_ShortOI;
                            greekRow.OpenQty = sumGreeks.D_TdOpenQty;

                            // For the fill ratio, the code compares the absolute long-minus-short
                            // count with the absolute sum of the two D_YdOrg counts. The larger of
                            // the two divides the buy-plus-sell fills.
                            if (sumGreeks.D_LongOI != int.MinValue)
                            {
                                itmpTotalQty += sumGreeks.D_LongOI;
                            }
                            if (sumGreeks.D_ShortOI != int.MinValue)
                            {
                                itmpTotalQty -= sumGreeks.D_ShortOI;
                            }
                            itmpTotalQty = Math.Abs(itmpTotalQty);

                            if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                            {
                                itmpTdNetQty += sumGreeks.D_YdOrgCallOI;
                            }
                            if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                            {
                                itmpTdNetQty += sumGreeks.D_YdOrgPutOI;
                            }
                            itmpTdNetQty = Math.Abs(itmpTdNetQty);

                            if (sumGreeks.D_BuyFill != int.MinValue)
                            {
                                itmpFillQty += sumGreeks.D_BuyFill;
                            }
                            if (sumGreeks.D_SellFill != int.MinValue)
                            {
                                itmpFillQty += sumGreeks.D_SellFill;
                            }

                            // For example, long 10 and short 4 give 6, and D_YdOrg counts 3 and 5
                            // give 8. 8 is larger, so fills of 2 and 2 show 4 / 8 × 100 =
                            // "50.00%". The ratio is "-" whenever the long-minus-short count is 0.
                            if (itmpTotalQty >= itmpTdNetQty)
                            {
                                if (itmpTotalQty != 0)
                                {
                                    greekRow.PosFillRatio = String.Format("{0:0.00}%",
                                        (decimal)itmpFillQty / (decimal)itmpTotalQty * 100);
                                }
                                else
                                {
                                    greekRow.PosFillRatio = "-";
                                }

                            }
                            else
                            {
                                if (itmpTotalQty != 0)
                                {
                                    greekRow.PosFillRatio = String.Format("{0:0.00}%",
                                        (decimal)itmpFillQty / (decimal)itmpTdNetQty * 100);
                                }
                                else
                                {
                                    greekRow.PosFillRatio = "-";
                                }
                            }
                        }
                        break;
                    // The day case uses the D_Td greeks and the TdBS PnL strings. The count
                    // columns show "-", and the fill ratio is worked out as in the position case.
                    case (int)EnumList.DayPos.day:
                        {
                            greekRow.QtyDelta = sumGreeks.D_TdDelta;
                            greekRow.QtyGamma = sumGreeks.D_TdGamma;
                            greekRow.QtyVega = sumGreeks.D_TdVega;
                            greekRow.QtyTheta = sumGreeks.D_TdTheta;
                            greekRow.QtyRho = sumGreeks.D_TdRho;
                            greekRow.QtyTimeValue = sumGreeks.TdTimeValue;
                            greekRow.QtyCharm = sumGreeks.D_TdCharm;
                            greekRow.QtyVanna = sumGreeks.D_TdVanna;
                            greekRow.QtyVomma = sumGreeks.D_TdVomma;
                            greekRow.QtySpeed = sumGreeks.D_TdSpeed;
                            greekRow.QtyZomma = sumGreeks.D_TdZomma;
                            greekRow.TodayNetQty = sumGreeks.D_BSFill;
                            greekRow.TodayFillQty = sumGreeks.D_BuyFill + sumGreeks.D_SellFill;
                            greekRow.CallOI = "-";
                            greekRow.PutOI = "-";
                            greekRow.NetOI = "-";
                            greekRow.YdOrgNetQty = "-";
                            greekRow.PNL = sumGreeks.TdBSPnLString;
                            greekRow.TheoPNL = sumGreeks.TdBSTheoPnLString;

                            if (sumGreeks.D_LongOI != int.MinValue)
                            {
                                itmpTotalQty += sumGreeks.D_LongOI;
                            }
                            if (sumGreeks.D_ShortOI != int.MinValue)
                            {
                                itmpTotalQty -= sumGreeks.D_ShortOI;
                            }
                            itmpTotalQty = Math.Abs(itmpTotalQty);

                            if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                            {
                                itmpTdNetQty += sumGreeks.D_YdOrgCallOI;
                            }
                            if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                            {
                                itmpTdNetQty += sumGreeks.D_YdOrgPutOI;
                            }
                            itmpTdNetQty = Math.Abs(itmpTdNetQty);

                            if (sumGreeks.D_BuyFill != int.MinValue)
                            {
                                itmpFillQty += sumGreeks.D_BuyFill;
                            }
                            if (sumGreeks.D_SellFill != int.MinValue)
                            {
                                itmpFillQty += sumGreeks.D_SellFill;
                            }

                            if (itmpTotalQty >= itmpTdNetQty)
                            {
                                if (itmpTotalQty != 0)
                                {
                                    greekRow.PosFillRatio = String.Format("{0:0.00}%",
                                        (decimal)itmpFillQty / (decimal)itmpTotalQty * 100);
                                }
                                else
                                {
                                    greekRow.PosFillRatio = "-";
                                }

                            }
                            else
                            {
                                if (itmpTotalQty != 0)
                                {
                                    greekRow.PosFillRatio = String.Format("{0:0.00}%",
                                        (decimal)itmpFillQty / (decimal)itmpTdNetQty * 100);
                                }
                                else
                                {
                                    greekRow.PosFillRatio = "-";
                                }
                            }
                        }
                        break;
                    // The yesterday case sets only the basic greeks, time value, count columns and
                    // PnL, with net again as call minus put. Higher-order greeks, fill counts and
                    // the fill ratio keep their previous values.
                    case (int)EnumList.DayPos.yesterday:
                        {
                            greekRow.QtyDelta = sumGreeks.D_YdOrgDelta;
                            greekRow.QtyGamma = sumGreeks.D_YdOrgGamma;
                            greekRow.QtyVega = sumGreeks.D_YdOrgVega;
                            greekRow.QtyTheta = sumGreeks.D_YdOrgTheta;
                            greekRow.QtyRho = sumGreeks.D_YdOrgRho;
                            greekRow.QtyTimeValue = sumGreeks.YdOrgTimeValue;
                            if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                            {
                                tmpNetOI += sumGreeks.D_YdOrgCallOI;
                                greekRow.CallOI = sumGreeks.D_YdOrgCallOI.ToString();
                            }
                            else
                            {
                                greekRow.CallOI = "-";
                            }
                            if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                            {
                                tmpNetOI -= sumGreeks.D_YdOrgPutOI;
                                greekRow.PutOI = sumGreeks.D_YdOrgPutOI.ToString();
                            }
                            else
                            {
                                greekRow.PutOI = "-";
                            }
                            greekRow.NetOI = tmpNetOI.ToString();
                            if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                            {
                                itmpYdOrgNetQty += sumGreeks.D_YdOrgCallOI;
                            }
                            if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                            {
                                itmpYdOrgNetQty += sumGreeks.D_YdOrgPutOI;
                            }
                            greekRow.YdOrgNetQty = itmpYdOrgNetQty.ToString();
                            greekRow.PNL = sumGreeks.YdOrgPnLString;
                            greekRow.TheoPNL = sumGreeks.YdOrgTheoPnLString;
                        }
                        break;
                }
                // Raised for every non-null row, including for nType values no case handles, where
                // nothing is assigned.
                greekRow.NotifyUpdate();
            }
        }

        #region Binding Properties

        /// <summary>
        /// Observable collection for row grid
        /// </summary>
        public ObservableCollection<PositionSummary> RowGreekSummaries
        {
            get
            {
                return _positionSummariesByRow;
            }
            set
            {
                // Assigning a new collection raises a change notification; setGridData and
                // OnAccountUpdate change the current instance in place.
                SetProperty(ref _positionSummariesByRow, value);
            }
        }
        /// <summary>
        /// Underlying string(section table)
        /// </summary>
        public string Section
        {
            get
            {
                return _strSection;
            }
            set
            {
                // setSymbolCollect sets it, and DoUpdateMonthGreeks and DoFilterAccount read it to
                // choose the month list.
                SetProperty(ref _strSection, value);
            }
        }
        /// <summary>
        /// Indicates whether all necessary data is collected. When setSymbolCollect() receives the selected underlying, this value is set to true.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return _isInitEnd;
            }
            set
            {
                // setSymbolCollect sets it to true; OnAccountUpdate checks it before touching any
                // grid objects.
                SetProperty(ref _isInitEnd, value);
            }
        }
        /// <summary>
        /// Indicates whether to display grids as row-based or column-based
        /// </summary>
        public int GridType
        {
            get
            {
                return _nGridType;
            }
            set
            {
                // Changing the layout only raises a notification; setGridData reads the new value
                // the next time chgGridData runs.
                SetProperty(ref _nGridType, value);
            }
        }
        /// <summary>
        /// Whether to show month
        /// </summary>
        public bool IsShowMonth
        {
            get
            {
                return _isShowMonth;
            }
            set
            {
                // Read by setGridData and DoUpdateMonthGreeks; the grid does not change until the
                // summaries are rebuilt.
                SetProperty(ref _isShowMonth, value);
            }
        }
        /// <summary>
        /// Whether to show today Row
        /// </summary>
        public bool IsShowToday
        {
            get
            {
                return _isShowToday;
            }
            set
            {
                // Decides whether Day rows and the Day header appear in the row grid, and whether
                // a Day total exists when months are hidden.
                SetProperty(ref _isShowToday, value);
            }
        }
        /// <summary>
        /// Indicate which cell is selected when mark/unmark in grid.
        /// </summary>
        public int ColumnGridSelectIndex
        {
            get
            {
                return _ColumnGridSelectIndex;
            }
            set
            {
                SetProperty(ref _ColumnGridSelectIndex, value);
            }
        }

        #endregion
    }
}
