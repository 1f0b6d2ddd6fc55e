/*
 * Collects position updates from an order service, keeps only the selected products, and shows
 * them three ways in a WPF view: a grouped detail grid, per-contract summary rows, and per-month
 * Greek rows. Position callbacks store rows in a pending map and queue a marker. The worker
 * started with DoUpdateContractSummary drains that map, merges rows into the tracked list, posts
 * grid changes to the view dispatcher, feeds the summary rows, and queues keys for the worker
 * started with DoUpdateRank. That ranking pass keeps a top-N list per detail-monitor
 * classification, and ReSortDetail paints the ranked cells. Monitor settings are restored from,
 * and saved to, framework common properties as comma-joined strings. SetService has to run before
 * setSubTitle queries positions and before Dispose detaches handlers, and the view field must be
 * set before InitUI.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.PositionService;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Notifications;
using Puzzle.Predefine.Utilities;
using PositionTracker.DataModels;
using PositionTracker.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using CommonServiceLocator;

namespace PositionTracker.ViewModels
{
    /// <summary>
    /// Several fields are static, so every instance shares the total monitor, the total summaries,
    /// the detail colour list, the rank size, the resort flag and the detail save flag. The
    /// position maps, the workers and the contract rows belong to one instance.
    /// </summary>
    public class PositionTrackerViewModel : BindableBase
    {
        /// <summary>
        /// Single account binding
        /// </summary>
        public PositionTrackerView view;


        /// <summary>
        /// The Summary List Collection(USE)
        /// </summary>
        private static ObservableCollection<PositionSummary> _totalPositionSummaries =
                        new ObservableCollection<PositionSummary>();
        /// <summary>
        /// 各個Account的Position 
        /// </summary>
        public static List<TradingAccount> accountGroupMap = new List<TradingAccount>();

        #region Monitor
        /// <summary>
        /// 總計監控設定
        /// </summary>
        public static bool RTIsinit = true;
        /// <summary>
        /// 分類監控
        /// </summary>
        public static bool CTIsinit = true;
        /// <summary>
        /// 總計監控物件
        /// </summary>
        public static TotalMonitor TMonitor = new TotalMonitor();
        /// <summary>
        /// 分類監控物件
        /// </summary>
        public TotalMonitor CTMonitor = new TotalMonitor();
        /// <summary>
        /// 明細監控設定
        /// </summary>
        public List<DetailMonitor> DetailRankingList = new List<DetailMonitor>();
        /// <summary>
        /// Colour strings indexed by rank position. ReSortDetail converts entry i into the
        /// background of the row ranked i, so rank colours follow this list's order. It is replaced
        /// as a whole under its own lock in RestoreDetailMonitor and copied under the same lock in
        /// SaveDetailMonitor.
        /// </summary>
        public static List<string> DetailColorList = new List<string>();

        public Dictionary<DetailMonitorClassification, DetailMonitor> _mapDetailRankingList = new Dictionary<DetailMonitorClassification, DetailMonitor>();
        #endregion


        private IPositionService _positionService;
        /// <summary>
        /// Assigned in SetService and set back to null in Dispose. setSubTitle and OnAccountUpdate
        /// dereference it without a check.
        /// </summary>
        private IOrderService _orderService;


        /// <summary>
        /// Started in the constructor with DoUpdateContractSummary. OrderService_OnPosition calls
        /// Resume after it queues a marker in DataUpdateQueue.
        /// </summary>
        private Worker _DataUpdate = new Worker();
        /// <summary>
        /// Started in the constructor with DoUpdateRank. It is resumed each time position keys are
        /// put into _mapCalRank, from the data pass, RestoreDetailMonitor or
        /// ChangeDetailMonitorSetting.
        /// </summary>
        private Worker _RankUpdate = new Worker();
        /// <summary>
        /// Serves only as a pending flag: every entry is the same marker text.
        /// DoUpdateContractSummary clears the whole queue at once, so ten callbacks between two
        /// runs still cause a single data pass.
        /// </summary>
        private Queue<string> DataUpdateQueue = new Queue<string>();

        public TradingAccount selectedAccount;
        /// <summary>
        /// True from the QueryPosition call in setSubTitle until a callback arrives with isLast.
        /// While it is true, callbacks only fill the pending map and do not queue a pass. The last
        /// callback clears it first and then queues the one pass that merges the whole snapshot.
        /// </summary>
        private bool _isQuery;
        /// <summary>
        /// Set in setSubTitle when exactly one product is selected and a month list is obtained for
        /// it. In that mode contract rows are per month, and rows match a summary by Month plus
        /// Security or GroupName. Otherwise they match by GroupName against the row's Section.
        /// </summary>
        private bool _isSingle;
        /// <summary>
        /// The list bound to the detail grid and exposed as PositionLists. It holds group header
        /// rows, each followed by its position rows. Outside FilterUpdate with isUI set, it is
        /// changed inside view dispatcher callbacks.
        /// </summary>
        private ObservableCollection<PositionData> _positionList = new ObservableCollection<PositionData>();

        /// <summary>
        /// Registers for the three save messages handled in OnFrameworkMessageEx, sets up
        /// cross-thread binding for two summary collections, and starts both workers. The view and
        /// the order service are assigned later, through the view field and SetService.
        /// </summary>
        public PositionTrackerViewModel(IPositionService positionService)
        {
            _positionService = positionService;
            // Created before any command can run, because FilterColumn raises it to show the
            // column filter dialog and applies the result in the callback.
            FilterDialogConfirm = new InteractionRequest<FilterDialogConfirmNotification>();
            I4Framework.Func.RegisterMessage(this, "PositionTracker_SaveRTMonitorSetting");
            I4Framework.Func.RegisterMessage(this, "PositionTracker_SaveCMonitorSetting");
            I4Framework.Func.RegisterMessage(this, "PositionTracker_SaveDetailMonitorSetting");


            // Registers each collection instance with its own lock object so WPF binding can
            // follow changes raised on other threads. The registration belongs to the instance
            // present now, so a collection assigned later through the PositionSummariesByContract
            // or TotalPositionSummaries setter is not covered.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(PositionSummariesByContract, uiThreadLockObject_PositionSummariesByContract);
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(TotalPositionSummaries, uiThreadLockObject_TotalPositionSummaries);

            // The workers start before SetService and InitUI. DoUpdateContractSummary does nothing
            // while the queue is empty, and DoUpdateRank does nothing while _mapCalRank has no
            // keys, so runs before the first position return without work.
            _DataUpdate.Start(DoUpdateContractSummary);
            _RankUpdate.Start(DoUpdateRank);
        }

        /// <summary>
        /// Builds the default product map, the month lists and the header summary rows, then
        /// restores the detail monitor settings. SetSettingString calls it before setSubTitle,
        /// whose early return depends on the single ALL row this leaves behind.
        /// </summary>
        public void InitUI()
        {
            setsubtitlelist();
            RestoreDetailMonitor();
        }

        /// <summary>
        /// Unregisters the save messages, stops both workers, detaches the order-service handlers
        /// and clears the contract summaries. Any exception is logged instead of thrown. If
        /// SetService never ran, the handler removal throws after the workers have stopped, and the
        /// summaries are left as they were.
        /// </summary>
        public void Dispose()
        {
            PositionTrackerModule.WriteLog("[lee test] [" + this.GetHashCode().ToString() + "] Dispose.", 1);

            try
            {
                I4Framework.Func.UnRegisterMessage(this, "PositionTracker_SaveRTMonitorSetting");
                I4Framework.Func.UnRegisterMessage(this, "PositionTracker_SaveCMonitorSetting");
                I4Framework.Func.UnRegisterMessage(this, "PositionTracker_SaveDetailMonitorSetting");
                // The workers are stopped before the order-service handlers are removed.
                _DataUpdate.Stop();
                _RankUpdate.Stop();

                _orderService.OnAccountUpdate -= OnAccountUpdate;
                _orderService.OnPosition -= OrderService_OnPosition;
                _orderService = null;

                // Clears only the instance's contract rows. The static total summaries stay shared
                // with other instances.
                PositionSummariesByContract.Clear();
            }
            catch (Exception x)
            {
                PositionTrackerModule.WriteLog(string.Format("[{0}] {1}", nameof(PositionTrackerViewModel), x.Message), 3);
            }
        }
        #region Order/Quote
        /// <summary>
        /// Resolves the order service through the service locator and subscribes to account
        /// changes. It then runs OnAccountUpdate once, because the subscription only covers later
        /// changes. It also subscribes to the App_MarginIsInteger quote topic, so
        /// QuoteService_OnSetTopic can re-notify the summary rows when that topic is set.
        /// </summary>
        public void SetService()
        {
            IOrderServiceFactory factory = ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = factory.FetchOrderService();
            _orderService.OnAccountUpdate += OnAccountUpdate;
            OnAccountUpdate();

            PositionTrackerModule.QuoteService.TopicSub("App_MarginIsInteger");
            PositionTrackerModule.QuoteService.OnSetTopic += new Action<string, int, string, object>(QuoteService_OnSetTopic);
        }
        #endregion

        /// <summary>
        /// Routes the three registered message groups to their save methods. The group arrives as
        /// an object and is compared as a string, so any other group, or a group that is not a
        /// string, does nothing. Exceptions are logged together with the line number of the
        /// throwing frame.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {

            try
            {
                string NowGroup = Group as string;
                if (NowGroup == "PositionTracker_SaveRTMonitorSetting")
                {
                    SaveRTMonitor();
                }
                else if (NowGroup == "PositionTracker_SaveCMonitorSetting")
                {
                    SaveCMonitor();
                }
                else if (NowGroup == "PositionTracker_SaveDetailMonitorSetting")
                {
                    SaveDetailMonitor();
                }
            }
            catch (Exception x)
            {
                // GetFileLineNumber returns 0 when no debug symbols are available, so the logged
                // number can be 0.
                int line = new StackTrace(x, true).GetFrame(0).GetFileLineNumber();
                string sLog = x.Message + "  " + line + Environment.NewLine + x.StackTrace;
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, sLog);
            }
        }


        /// <summary>
        /// The set of position keys already merged into _postrackList, with each key mapped to
        /// itself. Its lock also guards _postrackList and _groupList in AccountUpdate, RemoveDetail
        /// and DoUpdateContractSummary.
        /// </summary>
        private Dictionary<string, string> _mapPositionKey = new Dictionary<string, string>();
        /// <summary>
        /// Every merged position row of this instance, whatever the filters. FilterUpdate rebuilds
        /// the visible list from it, DoExpand reads a group's rows from it, and DoUpdateRank clones
        /// rows from it.
        /// </summary>
        private List<PositionData> _postrackList = new List<PositionData>();
        /// <summary>
        /// One header row per GroupName, created the first time the group is seen and then reused.
        /// Headers therefore keep their IsExpanded state and ChidlRows count across data passes
        /// until AccountUpdate clears the list.
        /// </summary>
        private List<PositionData> _groupList = new List<PositionData>();

        private List<string> _subtitleList = new List<string>();
        /// <summary>
        /// Maps a product key in exchange.product form to its short code. It is used only to
        /// preload month lists in setsubtitlelist and OnAccountUpdate.
        /// </summary>
        private Dictionary<string, string> _mapDefault = new Dictionary<string, string>();
        /// <summary>
        /// Maps a product key to its month codes. Only products whose month list is non-empty from
        /// the module get an entry, so a missing key means no month rows for that product.
        /// </summary>
        private Dictionary<string, List<string>> _mapMonList = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps an account to SumPosGreeks entries, replaced per key by updateMonthGreeks.
        /// DoUpdateMonthGreeks looks entries up as underlying-month and underlying-Total.
        /// </summary>
        private Dictionary<string, Dictionary<string, SumPosGreeks>> _mapAccToMonthGreeks = new Dictionary<string, Dictionary<string, SumPosGreeks>>();

        /// <summary>
        /// Maps each selected product key to its code. It is the filter for incoming positions, the
        /// source of the contract rows, and the first half of the saved setting string.
        /// </summary>
        private Dictionary<string, string> _mapSelect = new Dictionary<string, string>();
        private Dictionary<string, string> _mapSelectName = new Dictionary<string, string>();
        /// <summary>
        /// Pending rows by position key, written by OrderService_OnPosition and drained by
        /// DoUpdateContractSummary. A second callback for the same key before a pass updates the
        /// pending row in place, so only the latest state is merged.
        /// </summary>
        private Dictionary<string, PositionData> _mapPositionData = new Dictionary<string, PositionData>();
        /// <summary>
        /// Keys waiting for a ranking pass, used as a set that maps each key to itself. A position
        /// updated many times before DoUpdateRank runs is ranked once.
        /// </summary>
        private Dictionary<string, string> _mapCalRank = new Dictionary<string, string>();


        /// <summary>
        /// Fills the subtitle entry and the default product map, then loads month lists for the
        /// defaults that have months. It then resets the summary rows on the view dispatcher and
        /// blocks until that reset has run.
        /// </summary>
        private void setsubtitlelist()
        {
            // The list and the defaults are built once: a merge into a loaded view runs InitUI again.
            if (_mapDefault.Count == 0)
            {
                // SubtitleList gets this single entry.
                _subtitleList.Add(I4Framework.Func.GetResource("PositionSubtitle.k01", "ByUnderlying").ToString());
                _mapDefault.Add("SSE.510050", "510050");
                _mapDefault.Add("SSE.510300", "510300");
                _mapDefault.Add("SZSE.159919", "159919");
                _mapDefault.Add("DCE.m", "m");
                _mapDefault.Add("DCE.c", "c");
                _mapDefault.Add("DCE.i", "i");
                _mapDefault.Add("DCE.pg", "pg");
                _mapDefault.Add("CZCE.SR", "SR");
                _mapDefault.Add("CZCE.CF", "CF");
                _mapDefault.Add("CZCE.MA", "MA");
                _mapDefault.Add("CZCE.TA", "TA");
                _mapDefault.Add("CZCE.RM", "RM");
                _mapDefault.Add("SHFE.cu", "cu");
                _mapDefault.Add("SHFE.ru", "ru");
                _mapDefault.Add("SHFE.au", "au");
                _mapDefault.Add("CFFEX.IO", "IO");
            }

            // Skipped once any month list is loaded. OnAccountUpdate runs the same loading under
            // the same lock, so whichever of the two runs first fills the cache.
            if (_mapMonList.Count == 0)
            {
                lock (_mapDefault)
                {
                    foreach (var item in _mapDefault)
                    {
                        var monthList = PositionTrackerModule.getSymbolMonthList(item.Key);
                        if (monthList.Count > 0)
                        {
                            _mapMonList.Add(item.Key, monthList);
                        }

                    }
                }
            }

            // Wait makes the caller continue only after resetSubTitle has rebuilt the rows.
            // setSubTitle relies on this when it checks that only the ALL row exists.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                resetSubTitle();
            }
            )).Wait();
        }

        /// <summary>
        /// Leaves exactly one contract row, the ALL total row, and applies the restored
        /// classification monitor to it. It then appends three Total rows, Day, Position and Sum,
        /// to the month collection. OnSubTitleSelectedSummaryChanged keeps only the first three
        /// month rows, so these rows must come first.
        /// </summary>
        private void resetSubTitle()
        {
            PositionSummariesByContract.Clear();
            // Setting the index also raises a change for SubTitleSummary through
            // setsubtitlefilter.
            SelctedSubTitle = 0;
            // Level 1 like the contract rows. Its Section of ALL is what FilterUpdate,
            // DoUpdateContractSummary and OnSubTitleSelectedSummaryChanged use to treat it as the
            // whole-portfolio row.
            var totalRow = new PositionSummary(new PositionData(), 1, "");
            totalRow.Security = "ALL";
            totalRow.Section = "ALL";
            PositionSummariesByContract.Add(totalRow);

            // Runs after the ALL row is added, so the restored monitor reaches it through the loop
            // at the end of RestoreCTMonitor.
            RestoreCTMonitor();

            PositionSummary monthGreek = new PositionSummary(new PositionData(), 0, I4Framework.Func.GetResource("PositionTracker.Classfication04", "Day").ToString());
            monthGreek.Security = "Total";
            monthGreek.Section = "Day";
            monthGreek.isBlock = false;
            MonthGreekSummaries.Add(monthGreek);

            monthGreek = new PositionSummary(new PositionData(), 0, I4Framework.Func.GetResource("PositionTracker.Classfication03", "Position").ToString());
            monthGreek.Security = "Total";
            monthGreek.Section = "Position";
            monthGreek.isBlock = false;
            MonthGreekSummaries.Add(monthGreek);

            monthGreek = new PositionSummary(new PositionData(), 0, I4Framework.Func.GetResource("PositionTracker.Classfication01", "Total").ToString());
            monthGreek.Security = "Total";
            monthGreek.Section = "Sum";
            monthGreek.isBlock = false;
            MonthGreekSummaries.Add(monthGreek);
        }

        /// <summary>
        /// Builds the contract rows for the selected products, subscribes to positions and starts
        /// the query, then drops detail rows whose exchange.product is no longer selected. The
        /// early return means all of this runs only while the ALL row is the sole contract row,
        /// that is, after a reset.
        /// </summary>
        public void setSubTitle()
        {
            if (PositionSummariesByContract.Count > 1) return;

            if (_mapSelect.Count > 0)
            {
                // With one product, the rows are per month of that product. With several, there is
                // one row per product.
                if (_mapSelect.Count == 1)
                {
                    foreach (var item in _mapSelect)
                    {
                        // The cached month list is preferred. The module lookup covers products
                        // outside the default map.
                        List<string> list = null;
                        if (_mapMonList.ContainsKey(item.Key))
                        {
                            list = _mapMonList[item.Key];
                        }
                        else
                        {
                            list = PositionTrackerModule.getSymbolMonthList(item.Key);
                        }
                        // A null list falls back to a single product row, and _isSingle stays
                        // false so positions match by GroupName.
                        if (list != null)
                        {
                            _isSingle = true;

                            // In single mode the ALL row takes the product code as its title.
                            var titleRow = SubTitleSummary.FirstOrDefault(p => p.Security == "ALL");
                            if (titleRow != null)
                            {
                                titleRow.Title = item.Value;
                            }

                            foreach (var mon in list)
                            {
                                var ptdata = new PositionData();
                                // The title is the month code without its first two characters.
                                // Section keeps the full code, which is what a position's Month is
                                // compared with in single mode, and GroupName keeps the product
                                // key.
                                var contractRow = new PositionSummary(ptdata, 1, mon.Substring(2));
                                contractRow.Security = item.Value;
                                contractRow.Section = mon;
                                contractRow.GroupName = item.Key;
                                PositionSummariesByContract.Add(contractRow);
                                // Invoke blocks until the dispatcher has applied CTMonitor to the
                                // new row. The brushes in CTMonitor are created inside the same
                                // dispatcher's Invoke in RestoreCTMonitor.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    contractRow.RestoreStatus(CTMonitor);
                                });
                            }
                        }
                        else
                        {
                            PositionTrackerModule.WriteLog("[setSubTitle] no Month!", 2);
                            var ptdata = new PositionData();
                            var contractRow = new PositionSummary(ptdata, 1, item.Value);
                            contractRow.Security = item.Value;
                            contractRow.Section = item.Key;
                            PositionSummariesByContract.Add(contractRow);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                contractRow.RestoreStatus(CTMonitor);
                            });
                        }
                    }
                }
                else
                {
                    // In this mode Section is the product key, and DoContractGroupingSummary
                    // matches a position when its GroupName equals that Section.
                    foreach (var item in _mapSelect)
                    {
                        var ptdata = new PositionData();
                        var contractRow = new PositionSummary(ptdata, 1, item.Value);
                        contractRow.Security = item.Value;
                        contractRow.Section = item.Key;
                        PositionSummariesByContract.Add(contractRow);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            contractRow.RestoreStatus(CTMonitor);
                        });
                    }
                }
                // Set before subscribing and querying, so the callbacks answering this query fill
                // the pending map without queuing passes until the last one.
                _isQuery = true;
                // The key includes the instance hash so that the query and its log line can be
                // told apart between several open trackers.
                var key = "tracker-" + this.GetHashCode().ToString();
                PositionTrackerModule.WriteLog("[PositionTrack] query key:" + key, 1);
                // The position handler is attached only here, after the contract rows exist, so
                // position updates are summed into rows that are already in place.
                _orderService.OnPosition += new Action<Position, string, bool>(OrderService_OnPosition);
                _orderService.QueryPosition("", "", "", null, key);
            }

            // Cleans up detail rows left from an earlier selection. The key is rebuilt as
            // exchange.product to match _mapSelect keys.
            if (_mapSelect.Count > 0 && _positionList != null)
            {
                List<string> removeList = new List<string>();
                foreach (PositionData item in _positionList)
                {
                    string sKey = item.Exchange + "." + item.Product;
                    if (!_mapSelect.ContainsKey(sKey))
                    {
                        removeList.Add(item.PositionKey);
                    }
                }
                if (removeList.Count > 0)
                {
                    // The ALL row is looked up once before dispatching, and its Positions entries
                    // with the removed keys are dropped together with the detail rows.
                    var totalRow = SubTitleSummary.FirstOrDefault(p => p.Security == "ALL");
                    // Runs on the view dispatcher because RemoveDetail edits the bound
                    // _positionList. The ALL row is notified once after the loop instead of once
                    // per key.
                    view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        foreach (var key in removeList)
                        {
                            RemoveDetail(key);
                            if (totalRow != null)
                            {
                                var pos = totalRow.Positions.FirstOrDefault(p => p.Key == key);
                                if (pos != null)
                                {
                                    totalRow.Positions.Remove(pos);
                                }
                            }
                        }
                        if (totalRow != null)
                        {
                            totalRow.NotifyUpdate();
                        }
                    }
                ));
                }

            }
        }

        /// <summary>
        /// Step 1 - 輸入報價與選擇Symbol相關,傳msg
        /// </summary>
        public void setSymbolCollect(string key, ClassTypeInfo value)
        {
            // Dictionary.Add throws if the key is already selected, so each product can be
            // collected once per instance. The code and the display name are stored under the same
            // key in the two maps.
            _mapSelect.Add(key, value.Code);
            _mapSelectName.Add(key, value.Name);
        }



        /// <summary>
        /// 儲存監控商品
        /// </summary>
        /// <returns></returns>
        public string GetSettingString()
        {
            try
            {
                // Serialises the selection map and the name map as JSON and joins them with #@#,
                // the separator SetSettingString splits on. On failure it logs and returns an
                // empty string.
                string sSetting = Utility.SerializableToJson(_mapSelect);
                return $"{sSetting}#@#{Utility.SerializableToJson(_mapSelectName)}";
            }
            catch (Exception x)
            {
                int line = new StackTrace(x, true).GetFrame(0).GetFileLineNumber();
                string sLog = x.Message + "  " + line + Environment.NewLine + x.StackTrace;
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, sLog);
            }

            return string.Empty;
        }
        /// <summary>
        /// 恢復監控商品
        /// </summary>
        /// <param name="setting"></param>
        public void SetSettingString(string setting)
        {
            try
            {
                // None of the characters in #@# are special in a regular expression, so
                // Regex.Split cuts on that literal text, and IgnoreCase has no effect. Part 0 is
                // the selection map and part 1, if present, is the name map.
                string[] settings = System.Text.RegularExpressions.Regex.Split(setting, "#@#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // A null result from deserialising is replaced with an empty map, so the branch
                // below shows the search mask instead of building rows.
                _mapSelect = Utility.DeserializableFromJson<Dictionary<string, string>>(settings[0]);
                if (_mapSelect == null)
                {
                    _mapSelect = new Dictionary<string, string>();
                }
                // With restored products this behaves like a first load: it marks the view as
                // loaded, builds the rows and queries positions. The name map is read afterwards
                // and is restored only in this branch.
                if (_mapSelect.Count > 0)
                {
                    view._FirstLoaded = true;
                    InitUI();
                    setSubTitle();

                    if (settings.Length > 1)
                    {
                        _mapSelectName = Utility.DeserializableFromJson<Dictionary<string, string>>(settings[1]);
                        if (_mapSelectName == null)
                        {
                            _mapSelectName = new Dictionary<string, string>();
                        }
                        // Only a single selected name is shown as the view's tag. With several
                        // names, no tag is set.
                        if (_mapSelectName.Count == 1)
                        {
                            foreach (var item in _mapSelectName)
                            {
                                view.SetTag(item.Value);
                            }
                        }

                    }

                }
                else
                {
                    view.mdiWindow.ShowSearchMask();
                }
            }
            catch (Exception x)
            {
                int line = new StackTrace(x, true).GetFrame(0).GetFileLineNumber();
                string sLog = x.Message + "  " + line + Environment.NewLine + x.StackTrace;
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, sLog);
            }
        }

        public bool IsSymbolExist(string symbol)
        {
            return true;
        }


        public ObservableCollection<PositionData> PositionLists
        {
            get
            {
                return _positionList;
            }
        }

        private Visibility _MonthVisibility = Visibility.Hidden;
        /// <summary>
        /// Hiding the month grid also selects the detail tab. The early return keeps an unchanged
        /// value from reselecting the tab.
        /// </summary>
        public Visibility MonthVisibility
        {
            get { return _MonthVisibility; }
            set
            {
                if (_MonthVisibility == value) return;
                SetProperty(ref _MonthVisibility, value);
                if (value != Visibility.Visible)
                {
                    DetailTabSelected = true;
                }

            }
        }

        private bool _isDetail = true;
        public bool DetailTabSelected
        {
            get { return _isDetail; }
            set
            {
                SetProperty(ref _isDetail, value);
            }
        }
        /// <summary>
        /// Backs MonthTabSelected. updateMonthGreeks and DoUpdateContractSummary recompute month
        /// rows only while it is true.
        /// </summary>
        private bool _isMonthGreeks = false;
        public bool MonthTabSelected
        {
            get { return _isMonthGreeks; }
            set
            {
                SetProperty(ref _isMonthGreeks, value);
            }
        }

        public List<string> SubtitleList
        {
            get { return _subtitleList; }
            set
            {
                SetProperty(ref _subtitleList, value);
            }
        }
        public List<TradingAccount> _accountList = new List<TradingAccount>();
        public List<TradingAccount> AccountList
        {
            get { return _accountList; }
            set
            {
                SetProperty(ref _accountList, value);
            }
        }



        private PositionSummary _subTitleSelectedSummary;
        /// <summary>
        /// The selection handler runs on every assignment, even when the same row is set again.
        /// Each call rebuilds the month rows and refilters the detail list.
        /// </summary>
        public PositionSummary SubTitleSelectedSummary
        {
            get { return _subTitleSelectedSummary; }
            set
            {
                SetProperty(ref _subTitleSelectedSummary, value);
                this.OnSubTitleSelectedSummaryChanged();
            }
        }
        private ObservableCollection<PositionSummary> _positionSummariesByContract =
            new ObservableCollection<PositionSummary>();
        /// <summary>
        /// Reads the same field as PositionSummariesByContract, so both names always refer to one
        /// collection, even after the setter replaces it.
        /// </summary>
        public ObservableCollection<PositionSummary> SubTitleSummary => _positionSummariesByContract;

        [JsonIgnore]
        public ObservableCollection<PositionSummary> PositionSummariesByContract
        {
            get { return _positionSummariesByContract; }
            set
            {
                SetProperty(ref _positionSummariesByContract, value);
            }
        }

        /// <summary>
        /// The setter writes the static field, so a collection assigned here is seen by every
        /// instance.
        /// </summary>
        public ObservableCollection<PositionSummary> TotalPositionSummaries
        {
            get { return _totalPositionSummaries; }
            set
            {
                SetProperty(ref _totalPositionSummaries, value);
            }
        }

        /// <summary>
        /// 歷史部位統計-By Month
        /// </summary>
        private ObservableCollection<PositionSummary> _positionSummariesByMonth =
             new ObservableCollection<PositionSummary>();
        /// <summary>
        /// Ordered as three Total rows (Day, Position, Sum), then four rows per month of the
        /// selected product: Title, Day, Position and Total.
        /// </summary>
        public ObservableCollection<PositionSummary> MonthGreekSummaries
        {
            get { return _positionSummariesByMonth; }
            set
            {
                SetProperty(ref _positionSummariesByMonth, value);
            }
        }

        private PositionSummary _totalTitleSelectedSummary;
        public PositionSummary TotalPositionSelectedSummary
        {
            get { return _totalTitleSelectedSummary; }
            set
            {
                SetProperty(ref _totalTitleSelectedSummary, value);
                this.OnTotalPositionSummaryChanged();
            }
        }

        /// <summary>
        /// Loads the total monitor's flags and colours from common properties into the static
        /// TMonitor. A list with fewer than nine comma-separated entries is ignored as a whole. Any
        /// entry other than "0" turns a flag on, so "1,0,1,1,1,1,1,1,1" leaves only CDGamma off.
        /// </summary>
        private void RestoreRTMonitor()
        {
            try
            {
                string sCheckCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_RTModifyCheck", "").ToString();
                string sSettingCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_RTModifySetting", "").ToString();
                string sColorCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_RTModifyColor", "").ToString();
                string sSCheckCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_RTModifySCheck", "").ToString();
                if (sCheckCommon != "")
                {
                    string[] IDArray = sCheckCommon.Split(',');
                    if (IDArray.Length > 8)
                    {
                        TMonitor.CDDelta = IDArray[0] == "0" ? false : true;
                        TMonitor.CDGamma = IDArray[1] == "0" ? false : true;
                        TMonitor.CDTheta = IDArray[2] == "0" ? false : true;
                        TMonitor.CDVega = IDArray[3] == "0" ? false : true;
                        TMonitor.CDRho = IDArray[4] == "0" ? false : true;
                        TMonitor.COpenPL = IDArray[5] == "0" ? false : true;
                        TMonitor.CTimeValue = IDArray[6] == "0" ? false : true;
                        TMonitor.CLongTimeValue = IDArray[7] == "0" ? false : true;
                        TMonitor.CShortTimeValue = IDArray[8] == "0" ? false : true;
                    }
                }
                if (sColorCommon != "")
                {
                    string[] ColorArray = sColorCommon.Split(',');
                    if (ColorArray.Length > 8)
                    {
                        // BrushConverter parses colour text such as the #AARRGGBB form that
                        // Color.ToString writes in SaveRTMonitor, so saved colours round-trip. A
                        // value it cannot parse throws, and the catch skips the rest of the
                        // restore.
                        TMonitor.DDeltaC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[0]));
                        TMonitor.DGammaC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[1]));
                        TMonitor.DThetaC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[2]));
                        TMonitor.DVegaC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[3]));
                        TMonitor.DRhoC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[4]));
                        TMonitor.OpenPLC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[5]));
                        TMonitor.TimeValueC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[6]));
                        TMonitor.LongTimeValueC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[7]));
                        TMonitor.ShortTimeValueC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[8]));
                    }
                }
                // The message goes out after the settings are applied, and then every shared total
                // row takes the updated TMonitor.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Info, null, "PositionTracker_ChangeTotalMonitor");
                foreach (PositionSummary item in _totalPositionSummaries)
                {
                    item.RestoreStatus(TMonitor);
                }
            }
            catch (Exception x)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, x.Message + Environment.NewLine + x.StackTrace);
            }
        }

        /// <summary>
        /// 分類監控設定恢復
        /// </summary>
        private void RestoreCTMonitor()
        {
            // Uses the same nine-entry format as the total restore, but for this instance's
            // CTMonitor. It adds sound flags from the SCheck property and numeric values from the
            // Setting property. Those are the values ChangeClassifiMonitorSetting stores from its
            // price argument.
            try
            {
                string sCheckCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_CTModifyCheck", "").ToString();
                string sSettingCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_CTModifySetting", "").ToString();
                string sColorCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_CTModifyColor", "").ToString();
                string sSCheckCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_CTModifySCheck", "").ToString();
                if (sCheckCommon != "")
                {
                    string[] IDArray = sCheckCommon.Split(',');
                    if (IDArray.Length > 8)
                    {
                        CTMonitor.CDDelta = IDArray[0] == "0" ? false : true;
                        CTMonitor.CDGamma = IDArray[1] == "0" ? false : true;
                        CTMonitor.CDTheta = IDArray[2] == "0" ? false : true;
                        CTMonitor.CDVega = IDArray[3] == "0" ? false : true;
                        CTMonitor.CDRho = IDArray[4] == "0" ? false : true;
                        CTMonitor.COpenPL = IDArray[5] == "0" ? false : true;
                        CTMonitor.CTimeValue = IDArray[6] == "0" ? false : true;
                        CTMonitor.CLongTimeValue = IDArray[7] == "0" ? false : true;
                        CTMonitor.CShortTimeValue = IDArray[8] == "0" ? false : true;
                    }
                }
                if (sSCheckCommon != "")
                {
                    string[] IDArray = sSCheckCommon.Split(',');
                    if (IDArray.Length > 8)
                    {
                        CTMonitor.SDDelta = IDArray[0] == "0" ? false : true;
                        CTMonitor.SDGamma = IDArray[1] == "0" ? false : true;
                        CTMonitor.SDTheta = IDArray[2] == "0" ? false : true;
                        CTMonitor.SDVega = IDArray[3] == "0" ? false : true;
                        CTMonitor.SDRho = IDArray[4] == "0" ? false : true;
                        CTMonitor.SOpenPL = IDArray[5] == "0" ? false : true;
                        CTMonitor.STimeValue = IDArray[6] == "0" ? false : true;
                        CTMonitor.SLongTimeValue = IDArray[7] == "0" ? false : true;
                        CTMonitor.SShortTimeValue = IDArray[8] == "0" ? false : true;
                    }
                }
                if (sColorCommon != "")
                {
                    string[] ColorArray = sColorCommon.Split(',');
                    if (ColorArray.Length > 8)
                    {
                        // The brushes for the classification monitor are created inside
                        // Application dispatcher Invoke, and the restore waits for them.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            CTMonitor.DDeltaC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[0]));
                            CTMonitor.DGammaC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[1]));
                            CTMonitor.DThetaC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[2]));
                            CTMonitor.DVegaC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[3]));
                            CTMonitor.DRhoC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[4]));
                            CTMonitor.OpenPLC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[5]));
                            CTMonitor.TimeValueC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[6]));
                            CTMonitor.LongTimeValueC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[7]));
                            CTMonitor.ShortTimeValueC = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorArray[8]));

                        });
                    }
                }
                if (sSettingCommon != "")
                {
                    string[] IDArray = sSettingCommon.Split(',');
                    if (IDArray.Length > 8)
                    {
                        // Convert.ToDecimal parses with the current culture, the same culture
                        // string.Join used when SaveCMonitor wrote these values. A value that
                        // fails to parse throws, and the catch then skips the message and the
                        // per-row restore.
                        CTMonitor.DDelta = Convert.ToDecimal(IDArray[0]);
                        CTMonitor.DGamma = Convert.ToDecimal(IDArray[1]);
                        CTMonitor.DTheta = Convert.ToDecimal(IDArray[2]);
                        CTMonitor.DVega = Convert.ToDecimal(IDArray[3]);
                        CTMonitor.DRho = Convert.ToDecimal(IDArray[4]);
                        CTMonitor.OpenPL = Convert.ToDecimal(IDArray[5]);
                        CTMonitor.TimeValue = Convert.ToDecimal(IDArray[6]);
                        CTMonitor.LongTimeValue = Convert.ToDecimal(IDArray[7]);
                        CTMonitor.ShortTimeValue = Convert.ToDecimal(IDArray[8]);

                    }
                }
                // Applied to the contract rows present now. When called from resetSubTitle that is
                // only the ALL row, and setSubTitle applies CTMonitor to each row it adds later.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Info, null, "PositionTracker_ChangeClassifiMonitor");

                foreach (PositionSummary item in _positionSummariesByContract)
                {
                    item.RestoreStatus(CTMonitor);
                }
            }
            catch (Exception x)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, x.Message + Environment.NewLine + x.StackTrace);
            }
        }

        /// <summary>
        /// 明細監控設定恢復
        /// </summary>
        private void RestoreDetailMonitor()
        {
            // Restores the rank size, the monitored classifications and the rank colours, then
            // queues every tracked row for ranking.
            try
            {
                string sCheckCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_DetailModifyCheck", "").ToString();
                string sSettingCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_DetailModifySetting", "").ToString();
                string sColorCommon = I4Framework.Func.GetAppCommonProperty("PositionTracker_DetailModifyColor", "").ToString();
                // int.TryParse sets Rankend to 0 when the property is empty or not a number.
                // DoUpdateRank then clears colours instead of ranking.
                int.TryParse(sCheckCommon, out Rankend);
                // OriRankend starts equal to the restored size, so clearrankcolor does not clear
                // colours on the first repaint.
                OriRankend = Rankend;
                if (sSettingCommon != "")
                {
                    string[] sSettingArray = sSettingCommon.Split(',');
                    DetailMonitorClassification dmClass = DetailMonitorClassification.Non;
                    // Each entry maps a digit to a classification. An unknown entry keeps the
                    // previous classification, which starts as Non, and the Any check skips
                    // classifications already listed. Example: "3,9" adds DThetaRank once, and the
                    // 9 repeats DThetaRank and is skipped.
                    foreach (string item in sSettingArray)
                    {
                        switch (item)
                        {
                            case "0":
                                dmClass = DetailMonitorClassification.PositionDataRank;
                                break;
                            case "1":
                                dmClass = DetailMonitorClassification.DDetlaRank;
                                break;
                            case "2":
                                dmClass = DetailMonitorClassification.DGammaRank;
                                break;
                            case "3":
                                dmClass = DetailMonitorClassification.DThetaRank;
                                break;
                            case "4":
                                dmClass = DetailMonitorClassification.DVegaRank;
                                break;
                            case "5":
                                dmClass = DetailMonitorClassification.DTimeValueRank;
                                break;
                            case "6":
                                dmClass = DetailMonitorClassification.TheoryPLRank;
                                break;
                        }
                        lock (DetailRankingList)
                        {
                            if (!DetailRankingList.Any(x => x.Classification == dmClass))
                            {
                                DetailMonitor detailMonitor = new DetailMonitor()
                                {
                                    Classification = dmClass
                                };
                                DetailRankingList.Add(detailMonitor);
                            }

                        }
                    }
                }
                // The colour list is replaced only when the property is non-empty. Otherwise the
                // previous static list stays in use.
                if (sColorCommon != "")
                {
                    string[] sColorArray = sColorCommon.Split(',');
                    lock (DetailColorList) 
                    { 
                        DetailColorList.Clear();
                        foreach (string item in sColorArray)
                        {
                            DetailColorList.Add(item);
                        }
                    }
                }

                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Info, null, "PositionTracker_ChangeDetailMonitor");

                // When any classification is monitored, every tracked row is queued and the rank
                // worker resumed, so existing rows are ranked under the restored settings.
                if (_positionList != null && DetailRankingList.Count > 0)
                {
                    foreach (var ptdata in _postrackList.ToList())
                    {
                        lock (_mapCalRank)
                        {
                            if (!_mapCalRank.ContainsKey(ptdata.PositionKey))
                            {
                                _mapCalRank.Add(ptdata.PositionKey, ptdata.PositionKey);
                            }
                        }
                    }
                    _RankUpdate.Resume();
                }
            }
            catch (Exception x)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, x.Message + Environment.NewLine + x.StackTrace);
            }
        }


        private object uiThreadLockObject_PositionSummariesByAccount = new object();
        private object uiThreadLockObject_PositionSummariesByExchange = new object();
        private object uiThreadLockObject_PositionSummariesByContract = new object();
        private object uiThreadLockObject_PositionSummariesByProduct = new object();
        private object uiThreadLockObject_TotalPositionSummaries = new object();



        #region Order/Quote
        /// <summary>
        /// Refills AccountList in place from the order service, so the property setter's
        /// notification is not raised. It then resets all position state through AccountUpdate and
        /// loads month lists if none are cached yet.
        /// </summary>
        private void OnAccountUpdate()
        {
            AccountList.Clear();
            var acList = _orderService.GetTradingAccount(false);
            PositionTrackerModule.WriteLog("[PositionTrack-OnAccountUpdate] [" + this.GetHashCode().ToString() + "] AccCount=" + acList.Count.ToString(), 1);
            foreach (var trdUnit in acList)
            {
                AccountList.Add(trdUnit);
            }
            // _positionList is created with the instance and never reassigned here, so
            // AccountUpdate runs on each account change.
            if (_positionList != null)
            {
                AccountUpdate();
            }
            if (_mapMonList.Count == 0)
            {
                lock (_mapDefault)
                {
                    foreach (var item in _mapDefault)
                    {
                        var monthList = PositionTrackerModule.getSymbolMonthList(item.Key);
                        if (monthList.Count > 0)
                        {
                            _mapMonList.Add(item.Key, monthList);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Position Data Update
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="arg2"></param>
        /// <param name="isLast"></param>
        private void OrderService_OnPosition(Puzzle.Predefine.Domains.Services.Order.Position pos, string arg2, bool isLast)
        {
            // While the initial query runs, callbacks only fill the pending map. The isLast
            // callback clears the flag first, so it also queues the pass for the whole snapshot.
            // During the query a null position returns here, including on the last callback.
            if (_isQuery)
            {
                if (isLast)
                {
                    _isQuery = false;
                }
                if (pos == null)
                {
                    return;
                }
            }
            // With products selected, a position passes only if its exchange.product key, adjusted
            // below, is in _mapSelect.
            if (_mapSelect.Count > 0)
            {
                string sProduct = "";
                // For futures, a non-empty SetPRIADJ from the instrument info drops the last
                // character of Security before building the key. A five-character Security keeps
                // its first four characters.
                if (pos.SymbolType == SymbolType.Futures)
                {
                    sProduct = TCoreAPI.Util.GetInstrumentInfo(pos.Symbol).SetPRIADJ;
                }
                string sSecurity;
                if (Utility.IsNullOrEmpty(sProduct))
                {
                    sSecurity = pos.Security;
                }
                else
                {
                    sSecurity = pos.Security.Substring(0, pos.Security.Length - 1);
                }
                string sKey = pos.Exchange + "." + sSecurity;
                // The module's futures map replaces the computed key for symbols it lists.
                if (PositionTrackerModule._mapFutToClassType.ContainsKey(pos.Symbol))
                {
                    sKey = PositionTrackerModule._mapFutToClassType[pos.Symbol];
                }
                // Unselected positions are not stored. If they arrive on the last callback while
                // rows are pending, the pass is queued here, because the queuing at the end of the
                // method is not reached.
                if (!_mapSelect.ContainsKey(sKey))
                {
                    if (isLast && _mapPositionData.Count > 0)
                    {
                        DataUpdateQueue.Enqueue("upate");
                        _DataUpdate.Resume();
                    }
                    return;
                }
            }
            else 
            {
                PositionTrackerModule.WriteLog("", 1);
            }

            PositionData pData = null;
            var keyData = pos.ToPositionKey();

            // Under the lock, a pending row with the same key is updated in place. Otherwise a new
            // row gets its expiry date from the module and is stored.
            lock (_mapPositionData)
            {
                if (_mapPositionData.ContainsKey(keyData))
                {
                    pData = _mapPositionData[keyData];
                    pData.Update(pos);
                }
                else
                {
                    pData = new PositionData(pos);
                    pData.EndDate = PositionTrackerModule.GetExpirationDate(pos.Symbol);
                    _mapPositionData.Add(keyData, pData);
                }
            }

            // Outside the initial query, each stored update queues a marker and resumes the data
            // worker.
            if (!_isQuery)
            {
                DataUpdateQueue.Enqueue("upate");
                _DataUpdate.Resume();
            }
        }
        private void QuoteService_OnSetTopic(string strTopic, int arg2, string arg3, object arg4)
        {
            // Only the App_MarginIsInteger topic matters. It re-notifies every month row and
            // contract row, and other topics are ignored.
            if (strTopic == "App_MarginIsInteger")
            {
                MonthGreekSummaries.ForEach(x=>x.NotifyUpdate());
                SubTitleSummary.ForEach(x => x.NotifyUpdate());
            }
        }
        private void OnSetTopic(string strTopic, int nParam, string sParam, object vObj)
        {
            PositionTrackerModule.WriteLog("[OnSetTopic] " + strTopic + ", " + nParam.ToString() + ", " + sParam, 1);
        }

        #endregion


        private int _selctedSubTitle = 0;
        public int SelctedSubTitle
        {
            get { return _selctedSubTitle; }
            set
            {
                // The setter always raises a change for SubTitleSummary, even when the index is
                // unchanged.
                SetProperty(ref _selctedSubTitle, value);

                setsubtitlefilter();
            }
        }
        int _selectAccList = 0;
        public int SelctedAccList
        {
            get { return _selectAccList; }
            set
            {
                SetProperty(ref _selectAccList, value);
            }
        }

        private void setsubtitlefilter()
        {
            RaisePropertyChanged("SubTitleSummary");
        }


        private void OnSubTitleSelectedSummaryChanged()
        {
            // Selecting the ALL row, or any row while only one product is selected, hides the
            // month grid. Otherwise the month rows for the selected product are rebuilt and
            // filled. In every case the detail list is refiltered on a task.
            if (SubTitleSelectedSummary == null) return;
            if (_subTitleSelectedSummary.Section == "ALL" || _mapSelect.Count == 1)
            {
                MonthVisibility = Visibility.Hidden;
            }
            else
            {
                MonthVisibility = Visibility.Visible;
                // A Section starting with SSE. or SZSE. takes the first set of header resources
                // for the month grid columns at index 11 to 13. Other products take the second
                // set.
                if (SubTitleSelectedSummary.Section.IndexOf("SSE.") == 0 || SubTitleSelectedSummary.Section.IndexOf("SZSE.") == 0)
                {
                    view.MonthGrid.Columns[11].Header = I4Framework.Func.GetResource("PositionTracker.TGrid22", "Call OI").ToString();
                    view.MonthGrid.Columns[12].Header = I4Framework.Func.GetResource("PositionTracker.TGrid23", "Put OI").ToString();
                    view.MonthGrid.Columns[13].Header = I4Framework.Func.GetResource("PositionTracker.TGrid25", "Net OI").ToString();

                }
                else
                {
                    view.MonthGrid.Columns[11].Header = I4Framework.Func.GetResource("PositionTracker.TGrid18", "Call OI").ToString();
                    view.MonthGrid.Columns[12].Header = I4Framework.Func.GetResource("PositionTracker.TGrid19", "Put OI").ToString();
                    view.MonthGrid.Columns[13].Header = I4Framework.Func.GetResource("PositionTracker.TGrid24", "Net OI").ToString();
                }
                // Keeps the three Total rows added by resetSubTitle and drops the per-month rows
                // of the previous selection.
                while (MonthGreekSummaries.Count() > 3)
                {
                    MonthGreekSummaries.RemoveAt(MonthGreekSummaries.Count() - 1);
                }

                Dictionary<string, string> mapMonth = new Dictionary<string, string>();
                if (_mapMonList.ContainsKey(SubTitleSelectedSummary.Section))
                {
                    // isE flips after each month, so consecutive months alternate their isBlock
                    // shading: months A, B, C get true, false, true.
                    bool isE = true;
                    foreach (var item in _mapMonList[SubTitleSelectedSummary.Section])
                    {
                        string key = string.Format("{0}.{1}", SubTitleSelectedSummary.Section, item);
                        string sMon = item.Substring(2);
                        // Expiry dates are looked up as section.month. Without one, the title is
                        // the shortened month code alone.
                        if (PositionTrackerModule._mapExpirationDate.ContainsKey(key))
                        {
                            var dateData = PositionTrackerModule._mapExpirationDate[key];
                            // Keeps characters 2 to 7 as yy/MM/dd and prefixes 20 before parsing,
                            // so an eight-digit year-month-day value becomes a four-digit-year
                            // date.
                            dateData = dateData.Substring(2, 2) + "/" + dateData.Substring(4, 2) + "/" + dateData.Substring(6, 2);
                            DateTime exData = Convert.ToDateTime("20" + dateData);
                            // Today is formatted and parsed back so the time of day is dropped. An
                            // expiry tomorrow shows 1, today shows 0, and a past date shows a
                            // negative count.
                            DateTime nowData = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                            int diffData = exData.Subtract(nowData).Days;

                            sMon = item.Substring(2) + "  (" + diffData.ToString() + I4Framework.Func.GetResource("OptionChains.column.47", "Day").ToString() + ")";
                        }
                        PositionSummary monthGreek = new PositionSummary(new PositionData(), 0, sMon);
                        monthGreek.Security = item;
                        monthGreek.Section = "Title";
                        monthGreek.isBlock = isE;
                        MonthGreekSummaries.Add(monthGreek);

                        PositionSummary d1Greek = new PositionSummary(new PositionData(), 0, I4Framework.Func.GetResource("PositionTracker.Classfication04", "Day").ToString());
                        d1Greek.Security = item;
                        d1Greek.Section = "Day";
                        d1Greek.isBlock = isE;
                        MonthGreekSummaries.Add(d1Greek);

                        PositionSummary closeGreek = new PositionSummary(new PositionData(), 0, I4Framework.Func.GetResource("PositionTracker.Classfication03", "Position").ToString());
                        closeGreek.Security = item;
                        closeGreek.Section = "Position";
                        closeGreek.isBlock = isE;
                        MonthGreekSummaries.Add(closeGreek);

                        PositionSummary totalGreek = new PositionSummary(new PositionData(), 0, I4Framework.Func.GetResource("PositionTracker.Classfication01", "Total").ToString());
                        totalGreek.Security = item;
                        totalGreek.Section = "Total";
                        totalGreek.isBlock = isE;
                        MonthGreekSummaries.Add(totalGreek);
                        isE = !isE;
                        // Collects month to product pairs for DoUpdateMonthGreeks, which fills the
                        // rows just added.
                        mapMonth.Add(item, SubTitleSelectedSummary.Section);
                    }
                }
                DoUpdateMonthGreeks(mapMonth);
            }

            // FilterUpdate with false posts its result to the view dispatcher, so building the
            // list on a pool task keeps that work off the UI thread.
            Task.Run(() =>
            {
                FilterUpdate(false);
            });
        }

        /// <summary>
        /// Copies one SumPosGreeks into a month row according to nType: 1 for the all-position
        /// figures, 2 for today's figures, 3 for the previous-day original figures. It then
        /// notifies the row. A null row does nothing. int.MinValue in an open-interest or fill
        /// field means no value: it is shown as "-" and left out of the derived counts.
        /// </summary>
        private void setMonthData(PositionSummary greekRow, SumPosGreeks sumGreeks, int nType)
        {
            if (greekRow != null)
            {
                int iCallOIData = 0; //Call - Put
                int iYdPosData = 0;  //昨持倉淨數量
                int iTotalLSData = 0; //總持倉多空數量和
                int iPosData = 0; //可平數量
                int iFillData = 0; //可平數量

                switch (nType)
                {
                    case 1:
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

                        // NetOI is call minus put, with missing sides skipped. Call 30 and put 12
                        // give "18", and call 30 with put missing gives "30".
                        if (sumGreeks.D_CallOI != int.MinValue)
                        {
                            iCallOIData += sumGreeks.D_CallOI;
                            greekRow.CallOI = sumGreeks.D_CallOI.ToString();
                        }
                        else
                        {
                            greekRow.CallOI = "-";
                        }
                        if (sumGreeks.D_PutOI != int.MinValue)
                        {
                            iCallOIData -= sumGreeks.D_PutOI;
                            greekRow.PutOI = sumGreeks.D_PutOI.ToString();
                        }
                        else
                        {
                            greekRow.PutOI = "-";
                        }
                        greekRow.NetOI = iCallOIData.ToString();
                        greekRow.PNL = sumGreeks.TotalPnLString;
                        greekRow.TheoPNL = sumGreeks.TotalTheoPnLString;
                        greekRow.RightQty = sumGreeks.D_LongOI;
                        greekRow.TotalQty = sumGreeks.D_LongOI + sumGreeks.D_ShortOI;

                        greekRow.OpenQty = sumGreeks.D_TdOpenQty;
                        // The long/short figure is the absolute difference, not the sum: long 10
                        // and short 4 give 6.
                        if (sumGreeks.D_LongOI != int.MinValue)
                        {
                            iTotalLSData += sumGreeks.D_LongOI;
                        }
                        if (sumGreeks.D_ShortOI != int.MinValue)
                        {
                            iTotalLSData -= sumGreeks.D_ShortOI;
                        }
                        iTotalLSData = Math.Abs(iTotalLSData);
                        if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                        {
                            iYdPosData += sumGreeks.D_YdOrgCallOI;
                        }
                        if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                        {
                            iYdPosData += sumGreeks.D_YdOrgPutOI;
                        }
                        // The signed previous-day net is shown, and its absolute value is used for
                        // the ratio below.
                        greekRow.YdOrgNetQty = iYdPosData.ToString();
                        iYdPosData = Math.Abs(iYdPosData);
                        if (sumGreeks.D_BuyFill != int.MinValue)
                        {
                            iFillData += sumGreeks.D_BuyFill;
                        }
                        if (sumGreeks.D_SellFill != int.MinValue)
                        {
                            iFillData += sumGreeks.D_SellFill;
                        }

                        // Example: long/short 6, previous-day 8 and fills 4 use the 8, giving
                        // "50.00%". When the chosen figure is 0, the ratio shows "-".
                        if (iTotalLSData >= iYdPosData) //可平量取(昨持數量與多空數量和)的較大值
                        {
                            if (iTotalLSData != 0)
                            {
                                greekRow.PosFillRatio = string.Format("{0:0.00}%", ((decimal)iFillData / (decimal)iTotalLSData) * 100m);
                            }
                            else
                            {
                                greekRow.PosFillRatio = "-";
                            }
                        }
                        else
                        {
                            if (iYdPosData != 0)
                            {
                                greekRow.PosFillRatio = string.Format("{0:0.00}%", ((decimal)iFillData / (decimal)iYdPosData) * 100m);
                            }
                            else
                            {
                                greekRow.PosFillRatio = "-";
                            }
                        }

                        break;
                    // Today's figures. The open-interest columns do not apply to today's rows and
                    // show "-". The fill ratio is derived the same way as for the total row.
                    case 2:
                        greekRow.QtyDelta = sumGreeks.D_TdDelta;
                        greekRow.QtyGamma = sumGreeks.D_TdGamma;
                        greekRow.QtyVega = sumGreeks.D_TdVega;
                        greekRow.QtyTheta = sumGreeks.D_TdTheta;
                        greekRow.QtyRho = sumGreeks.D_TdRho;

                        greekRow.QtyCharm = sumGreeks.D_TdCharm;
                        greekRow.QtyVanna = sumGreeks.D_TdVanna;
                        greekRow.QtyVomma = sumGreeks.D_TdVomma;
                        greekRow.QtySpeed = sumGreeks.D_TdSpeed;
                        greekRow.QtyZomma = sumGreeks.D_TdZomma;

                        greekRow.QtyTimeValue = sumGreeks.TdTimeValue;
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
                            iTotalLSData += sumGreeks.D_LongOI;
                        }
                        if (sumGreeks.D_ShortOI != int.MinValue)
                        {
                            iTotalLSData -= sumGreeks.D_ShortOI;
                        }
                        iTotalLSData = Math.Abs(iTotalLSData);
                        if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                        {
                            iYdPosData += sumGreeks.D_YdOrgCallOI;
                        }
                        if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                        {
                            iYdPosData += sumGreeks.D_YdOrgPutOI;
                        }
                        iYdPosData = Math.Abs(iYdPosData);
                        if (sumGreeks.D_BuyFill != int.MinValue)
                        {
                            iFillData += sumGreeks.D_BuyFill;
                        }
                        if (sumGreeks.D_SellFill != int.MinValue)
                        {
                            iFillData += sumGreeks.D_SellFill;
                        }

                        if (iTotalLSData >= iYdPosData) //可平量取(昨持數量與多空數量和)的較大值
                        {
                            if (iTotalLSData != 0)
                            {
                                greekRow.PosFillRatio = string.Format("{0:0.00}%", ((decimal)iFillData / (decimal)iTotalLSData) * 100m);
                            }
                            else
                            {
                                greekRow.PosFillRatio = "-";
                            }
                        }
                        else
                        {
                            if (iYdPosData != 0)
                            {
                                greekRow.PosFillRatio = string.Format("{0:0.00}%", ((decimal)iFillData / (decimal)iYdPosData) * 100m);
                            }
                            else
                            {
                                greekRow.PosFillRatio = "-";
                            }
                        }

                        break;
                    // Previous-day figures. The fill ratio, fill counts and higher-order Greeks
                    // are not written in this case, so the row keeps its earlier values for them.
                    case 3:
                        greekRow.QtyDelta = sumGreeks.D_YdOrgDelta;
                        greekRow.QtyGamma = sumGreeks.D_YdOrgGamma;
                        greekRow.QtyVega = sumGreeks.D_YdOrgVega;
                        greekRow.QtyTheta = sumGreeks.D_YdOrgTheta;
                        greekRow.QtyRho = sumGreeks.D_YdOrgRho;

                        greekRow.QtyTimeValue = sumGreeks.YdOrgTimeValue;
                        if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                        {
                            iCallOIData += sumGreeks.D_YdOrgCallOI;
                            greekRow.CallOI = sumGreeks.D_YdOrgCallOI.ToString();
                        }
                        else
                        {
                            greekRow.CallOI = "-";
                        }
                        if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                        {
                            iCallOIData -= sumGreeks.D_YdOrgPutOI;
                            greekRow.PutOI = sumGreeks.D_YdOrgPutOI.ToString();
                        }
                        else
                        {
                            greekRow.PutOI = "-";
                        }
                        greekRow.NetOI = iCallOIData.ToString();
                        greekRow.PNL = sumGreeks.YdOrgPnLString;
                        greekRow.TheoPNL = sumGreeks.YdOrgTheoPnLString;

                        if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                        {
                            iYdPosData += sumGreeks.D_YdOrgCallOI;
                        }
                        if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                        {
                            iYdPosData += sumGreeks.D_YdOrgPutOI;
                        }
                        // Call plus put, shown with its sign.
                        greekRow.YdOrgNetQty = iYdPosData.ToString();
                        break;

                }
                greekRow.NotifyUpdate();
            }
        }

        /// <summary>
        /// Drops pending and merged rows, group headers and per-account month totals under their
        /// locks. If the detail grid is bound, it then clears the visible list on the view
        /// dispatcher and clears every contract and month summary row. Headers are rebuilt on the
        /// next data pass.
        /// </summary>
        private void AccountUpdate()
        {
            lock (_mapPositionData)
            {
                _mapPositionData.Clear();
            }
            lock (_mapPositionKey)
            {
                _mapPositionKey.Clear();
                _postrackList.Clear();
                _groupList.Clear();
            }
            lock (_mapAccToMonthGreeks)
            {
                _mapAccToMonthGreeks.Clear();
            }
            // Before the view has bound the grid, only the maps and lists above are cleared.
            if(view.DetailGrid.ItemsSource != null)
            {
                view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    _positionList.Clear();
                }));
                PositionSummariesByContract.ForEach(x => x.ClearAll());
                MonthGreekSummaries.ForEach(x => x.ClearAll());
            }
        }

        #region 交互查詢
        /// <summary>
        /// Raised by FilterColumn. Its callback receives the dialog result and updates the matching
        /// filter.
        /// </summary>
        public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm { get; private set; }
        private List<string> _filterContact = new List<string>();
        /// <summary>
        /// Each filter setter reruns FilterUpdate, which posts a rebuilt list to the view
        /// dispatcher, even when the assigned list equals the current one.
        /// </summary>
        public List<string> FilterContact
        {
            get { return _filterContact; }
            set
            {
                SetProperty(ref _filterContact, value);
                DoFilterUpdate();
            }
        }

        private List<string> _filterAccount = new List<string>();
        public List<string> FilterAccount
        {
            get { return _filterAccount; }
            set
            {
                SetProperty(ref _filterAccount, value);
                DoFilterUpdate();
            }
        }
        private List<string> _filterExchange = new List<string>();
        public List<string> FilterExchange
        {
            get { return _filterExchange; }
            set
            {
                SetProperty(ref _filterExchange, value);
                DoFilterUpdate();
            }
        }

        #region FilterColumnCommand
        private RelayCommand<object> _filterColumnCommand;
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
        /// <summary>
        /// Expects a two-element array holding the column's toggle button and a column name.
        /// Anything else does nothing. For each column it offers the distinct values found in all
        /// tracked rows, preselects the current filter, and on confirm replaces that filter.
        /// </summary>
        private void FilterColumn(object obj)
        {
            Array array = obj as Array;
            if (obj is Array && array.Length == 2)
            {
                if (array.GetValue(0) is System.Windows.Controls.Primitives.ToggleButton && array.GetValue(1) is string)
                {
                    System.Windows.Controls.Primitives.ToggleButton tb = array.GetValue(0) as System.Windows.Controls.Primitives.ToggleButton;
                    if (tb == null) return;
                    switch (array.GetValue(1) as string)
                    {
                        case "Contract":
                            // The choices come from _postrackList rather than the visible list, so
                            // values hidden by other filters can still be picked.
                            var itemSource = _postrackList
                                .Select(p => p.ProductShowName).Distinct()
                                .Select(p => new SimpleListItem(p))
                                .ToList();
                            if (FilterContact.Count > 0)
                            {
                                foreach (var item in itemSource)
                                    if (FilterContact.Contains(item.Text))
                                        item.IsSelected = true;
                            }
                            // TryFindResource returns null when the resource is missing, and the
                            // title then falls back to an empty string.
                            string strContactTitle = Application.Current.TryFindResource("PositionReport.k04") as string;
                            FilterDialogConfirm.Raise(
                                new FilterDialogConfirmNotification
                                {
                                    Title = strContactTitle == null ? string.Empty : strContactTitle,
                                    AllItems = new ObservableCollection<SimpleListItem>(itemSource)
                                },
                                (FilterDialogConfirmNotification returned) =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        FilterContact = returned.SelectedItems
                                            .Select(p => p.Text).ToList();
                                    }
                                    // The toggle shows checked whenever the dialog returns any
                                    // selection, whether or not it was confirmed.
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;
                                }
                            );




                            break;
                        case "Account":
                            itemSource = _postrackList
                                .Select(p => p.AccountID).Distinct()
                                .Select(p => new SimpleListItem(p))
                                .ToList();
                            if (FilterAccount.Count > 0)
                            {
                                foreach (var item in itemSource)
                                    if (FilterAccount.Contains(item.Text))
                                        item.IsSelected = true;
                            }
                            string strAccountTitle = Application.Current.TryFindResource("ReportModule.Account") as string;
                            FilterDialogConfirm.Raise(
                                new FilterDialogConfirmNotification
                                {
                                    Title = strAccountTitle == null ? string.Empty : strAccountTitle,
                                    AllItems = new ObservableCollection<SimpleListItem>(itemSource)
                                },
                                (FilterDialogConfirmNotification returned) =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        FilterAccount = returned.SelectedItems
                                            .Select(p => p.Text).ToList();
                                    }
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;
                                }
                            );
                            break;
                        case "Exchange":
                            itemSource = _postrackList
                                .Select(p => p.Exchange).Distinct()
                                .Select(p => new SimpleListItem(p))
                                .ToList();
                            if (FilterExchange.Count > 0)
                            {
                                foreach (var item in itemSource)
                                    if (FilterExchange.Contains(item.Text))
                                        item.IsSelected = true;
                            }
                            string strExchange = Application.Current.TryFindResource("ReportModule.Exchange") as string;
                            FilterDialogConfirm.Raise(
                                new FilterDialogConfirmNotification
                                {
                                    Title = strExchange == null ? string.Empty : strExchange,
                                    AllItems = new ObservableCollection<SimpleListItem>(itemSource)
                                },
                                (FilterDialogConfirmNotification returned) =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        FilterExchange = returned.SelectedItems
                                            .Select(p => p.Text).ToList();
                                    }
                                    tb.IsChecked = returned.SelectedItems.Count() > 0;
                                }
                            );
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        #endregion

        private ICommand _filterCommand;
        public ICommand FilterCommand
        {
            get
            {
                if (_filterCommand == null)
                {
                    _filterCommand = new RelayCommand(DoFilterUpdate);
                }
                return _filterCommand;
            }
        }
        /// <summary>
        /// A row passes when each non-empty filter contains its value, and empty filters accept
        /// everything. With the account filter {A1} and the other filters empty, an A2 row fails
        /// and an A1 row passes.
        /// </summary>
        private bool DataFilter(PositionData rd)
        {
            bool isTrue = true;
            if (FilterContact.Count > 0 && !FilterContact.Contains(rd.ProductShowName))
                isTrue = false;
            if (isTrue && FilterAccount.Count > 0 && !FilterAccount.Contains(rd.AccountID))
                isTrue = false;
            if (isTrue && FilterExchange.Count > 0 && !FilterExchange.Contains(rd.Exchange))
                isTrue = false;

            return isTrue;
        }
        private void DoFilterUpdate()
        {
            FilterUpdate();
        }

        /// <summary>
        /// Rebuilds the visible detail list from the tracked rows in three steps: narrow to the
        /// selected subtitle row, apply the column filters, then order by group with each header
        /// first. isUI true writes the bound list directly and so belongs on the UI thread.
        /// Otherwise the write is posted to the view dispatcher.
        /// </summary>
        private void FilterUpdate(bool isUI = false)
        {
            List<PositionData> arList = null;
            if (SubTitleSelectedSummary != null && SubTitleSelectedSummary.Section != "ALL")
            {
                arList = new List<PositionData>();
                foreach (var ptData in _postrackList.ToList())
                {
                    // Uses the same matching rule as DoUpdateContractSummary: month and security
                    // in single mode, group name otherwise.
                    if (_isSingle)
                    {
                        if (SubTitleSelectedSummary.Section == ptData.Month && SubTitleSelectedSummary.Security == ptData.Security)
                        {
                            arList.Add(ptData);
                        }
                    }
                    else
                    {
                        if (SubTitleSelectedSummary.Section == ptData.GroupName)
                        {
                            arList.Add(ptData);
                        }

                    }
                }
            }
            else
            {
                arList = _postrackList.ToList();
            }

            // A positive sum means at least one column filter is set.
            if (FilterContact.Count + FilterAccount.Count + FilterExchange.Count > 0)
            {
                List<PositionData> newList = new List<PositionData>();
                foreach (var rd in arList)
                {
                    if (DataFilter(rd))
                    {
                        newList.Add(rd);
                    }
                }
                arList = newList.ToList();
            }

            if (arList.Count > 0)
            {
                Dictionary<string, List<PositionData>> mapWaitAdd = new Dictionary<string, List<PositionData>>();
                List<string> sortList = new List<string>();
                foreach (var pos in arList)
                {
                    List<PositionData> groupList = null;
                    if (mapWaitAdd.ContainsKey(pos.GroupName))
                    {
                        groupList = mapWaitAdd[pos.GroupName];
                    }
                    else
                    {
                        groupList = new List<PositionData>();
                        mapWaitAdd.Add(pos.GroupName, groupList);


                        // Existing headers are reused, so a group's IsExpanded state survives
                        // refiltering.
                        var groupPosition = _groupList.FirstOrDefault(p => p.GroupName == pos.GroupName);
                        if (groupPosition == null)
                        {
                            groupPosition = new PositionData();
                            groupPosition.GroupName = pos.GroupName;
                            groupPosition.IsGroup = true;
                            groupPosition.IsExpanded = true;
                            groupPosition.viewModel = this;
                            _groupList.Add(groupPosition);
                        }
                        sortList.Add(pos.GroupName);
                        groupList.Add(groupPosition);
                    }
                    if (mapWaitAdd != null)
                    {
                        groupList.Add(pos);
                    }
                }
                // Groups keep first-seen order. Rows [a in G1, b in G2, c in G1] become [G1
                // header, a, c, G2 header, b].
                arList.Clear();
                foreach (string key in sortList)
                {
                    foreach (var ptdata in mapWaitAdd[key])
                    {
                        arList.Add(ptdata);
                    }
                }
            }

            if (isUI)
            {
                _positionList.Clear();
                foreach (PositionData pData in arList)
                {
                    _positionList.Add(pData);
                }
            }
            else
            {
                // Exceptions inside the posted update are caught and ignored.
                view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        _positionList.Clear();
                        foreach (PositionData pData in arList)
                        {
                            _positionList.Add(pData);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                ));
            }
        }

        #endregion

        #region GridSort


        private void SortGrid()
        {

        }
        #endregion

        private void OnTotalPositionSummaryChanged()
        {

        }

        #region Monitor Setting

        /// <summary>
        /// 總計監控
        /// </summary>
        /// <param name="TC"></param>
        /// <param name="price"></param>
        /// <param name="IsMonitor"></param>
        /// <param name="Col"></param>
        public void ChangeTotalMonitorSetting(TotalMonitorClassification TC, decimal price, bool IsMonitor, System.Windows.Media.Color Col, bool IsPlaySound)
        {
            // Does nothing while RTIsinit is true, its initial value. Otherwise it recolours every
            // shared total row, marks TMonitor for saving, and stores the flag and brush of the
            // given classification. Price and sound flag go only to SetGridColor.
            if (RTIsinit) return;
            foreach (PositionSummary item in _totalPositionSummaries)
            {
                item.SetGridColor(TC, price, IsMonitor, Col, IsPlaySound);
            }
            // SaveRTMonitor writes only when this flag is set, and clears it.
            TMonitor.isNeedSave = true;
            switch (TC)
            {
                case TotalMonitorClassification.DDelta:
                    TMonitor.CDDelta = IsMonitor;
                    TMonitor.DDeltaC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.DGamma:
                    TMonitor.CDGamma = IsMonitor;
                    TMonitor.DGammaC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.DTheta:
                    TMonitor.CDTheta = IsMonitor;
                    TMonitor.DThetaC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.DVega:
                    TMonitor.CDVega = IsMonitor;
                    TMonitor.DVegaC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.DRho:
                    TMonitor.CDRho = IsMonitor;
                    TMonitor.DRhoC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.TimeValue:
                    TMonitor.CTimeValue = IsMonitor;
                    TMonitor.TimeValueC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.LongTimeValue:
                    TMonitor.CLongTimeValue = IsMonitor;
                    TMonitor.LongTimeValueC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.ShortTimeValue:
                    TMonitor.CShortTimeValue = IsMonitor;
                    TMonitor.ShortTimeValueC = new SolidColorBrush(Col);
                    break;
            }






        }

        /// <summary>
        /// 分類監控
        /// </summary>
        /// <param name="TC"></param>
        /// <param name="price"></param>
        /// <param name="IsMonitor"></param>
        /// <param name="Col"></param>
        public void ChangeClassifiMonitorSetting(TotalMonitorClassification TC, decimal price, bool IsMonitor, System.Windows.Media.Color Col, bool IsPlaySound)
        {
            // Does nothing while CTIsinit is true. Unlike the total version, it also stores the
            // sound flag and the price in CTMonitor, and then pushes the changed classification to
            // every contract row through SetMonitor.
            if (CTIsinit) return;
            CTMonitor.isNeedSave = true;
            switch (TC)
            {
                case TotalMonitorClassification.DDelta:
                    CTMonitor.CDDelta = IsMonitor;
                    CTMonitor.DDeltaC = new SolidColorBrush(Col);
                    CTMonitor.SDDelta = IsPlaySound;
                    CTMonitor.DDelta = price;
                    break;
                case TotalMonitorClassification.DGamma:
                    CTMonitor.CDGamma = IsMonitor;
                    CTMonitor.DGammaC = new SolidColorBrush(Col);
                    CTMonitor.SDGamma = IsPlaySound;
                    CTMonitor.DGamma = price;
                    break;
                case TotalMonitorClassification.DTheta:
                    CTMonitor.CDTheta = IsMonitor;
                    CTMonitor.DThetaC = new SolidColorBrush(Col);
                    CTMonitor.SDTheta = IsPlaySound;
                    CTMonitor.DTheta = price;
                    break;
                case TotalMonitorClassification.DVega:
                    CTMonitor.CDVega = IsMonitor;
                    CTMonitor.DVegaC = new SolidColorBrush(Col);
                    CTMonitor.SDVega = IsPlaySound;
                    CTMonitor.DVega = price;
                    break;
                case TotalMonitorClassification.DRho:
                    CTMonitor.CDRho = IsMonitor;
                    CTMonitor.DRhoC = new SolidColorBrush(Col);
                    CTMonitor.SDRho = IsPlaySound;
                    CTMonitor.DRho = price;
                    break;
                case TotalMonitorClassification.TimeValue:
                    CTMonitor.CTimeValue = IsMonitor;
                    CTMonitor.TimeValueC = new SolidColorBrush(Col);
                    CTMonitor.STimeValue = IsPlaySound;
                    CTMonitor.TimeValue = price;
                    break;
                case TotalMonitorClassification.LongTimeValue:
                    CTMonitor.CLongTimeValue = IsMonitor;
                    CTMonitor.LongTimeValueC = new SolidColorBrush(Col);
                    CTMonitor.SLongTimeValue = IsPlaySound;
                    CTMonitor.LongTimeValue = price;
                    break;
                case TotalMonitorClassification.ShortTimeValue:
                    CTMonitor.CShortTimeValue = IsMonitor;
                    CTMonitor.ShortTimeValueC = new SolidColorBrush(Col);
                    CTMonitor.SShortTimeValue = IsPlaySound;
                    CTMonitor.ShortTimeValue = price;
                    break;
            }

            foreach (PositionSummary item in _positionSummariesByContract)
            {
                item.SetMonitor(TC, CTMonitor);
            }


        }

        /// <summary>
        /// 明細監控
        /// </summary>
        public void ChangeDetailMonitorSetting(DetailMonitorClassification Class)
        {
            // Marks the detail settings for saving. With Class Non and the first monitor's list
            // holding exactly Rankend entries, it only sets Resort. That repaint happens at the
            // end of the next ranking pass that has keys. Otherwise every tracked row is queued
            // and the rank worker resumed.
            isDetailSave = true;

            if (_positionList == null) return;
            bool isR = true;
            if (Class == DetailMonitorClassification.Non && DetailRankingList.Count > 0 && DetailRankingList[0].RankList.Count == Rankend)
            {
                Resort = true;
                isR = false;
            }
            if (isR)
            {
                foreach (var ptdata in _postrackList.ToList())
                {
                    lock (_mapCalRank)
                    {
                        if (!_mapCalRank.ContainsKey(ptdata.PositionKey))
                        {
                            _mapCalRank.Add(ptdata.PositionKey, ptdata.PositionKey);
                        }
                    }
                }
                _RankUpdate.Resume();
            }
        }

        #endregion


        static SolidColorBrush GetFontColor(Color bg)
        {
            // Uses the weighted luminance 0.299R + 0.587G + 0.114B. White (255,255,255) gives 255,
            // at least 178, so the text is black. Pure red (255,0,0) gives about 76.2, so the text
            // is white.
            double Luminance = (0.299 * bg.R) + (0.587 * bg.G) + (0.114 * bg.B);
            if (Luminance >= 178)
                return PositionTrackerView.Black;
            else
                return PositionTrackerView.White;
        }


        /// <summary>
        /// Under the key-set lock, removes the row from the tracked and visible lists and forgets
        /// its key, so a later position with that key is merged as new. Callers run it on the view
        /// dispatcher because it edits the bound list.
        /// </summary>
        public void RemoveDetail(string key)
        {
            try
            {
                lock (_mapPositionKey)
                {
                    if (_mapPositionKey.ContainsKey(key))
                    {
                        // The row object is found in the visible list and then removed from both
                        // lists by reference.
                        var temp = _positionList.FirstOrDefault(p => p.PositionKey == key);

                        if (temp != null)
                        {
                            _postrackList.Remove(temp);
                            if (_positionList != null)
                            {
                                _positionList.Remove(temp);
                            }
                        }
                        _mapPositionKey.Remove(key);
                    }
                }
            }
            catch (Exception x)
            {
                PositionTrackerModule.WriteLog(x.Message + Environment.NewLine + x.StackTrace, 3);
            }
        }



        /// <summary>
        /// 明細監控功能重排
        /// </summary>
        private void ReSortDetail()
        {
            // Runs only when Resort is set, and clears it first. For each monitor it clears old
            // colours if the rank size changed, then posts a dispatcher update for each ranked key
            // found in the visible list, up to Rankend. That update paints the row with the colour
            // for its rank position.
            if (Resort)
            {
                Resort = false;
                List<DetailMonitor> arr = null;
                lock (DetailRankingList)
                {
                    arr = DetailRankingList.ToList();
                }
                if (arr != null)
                {
                    // Monitors are processed in parallel. Each posts its own Background-priority
                    // dispatcher updates, so the painting itself happens on the UI thread.
                    arr.AsParallel().ForAll(a =>
                    {
                        {
                            clearrankcolor(a);
                            for (int i = 0; i < Rankend; i++)
                            {
                                if (a.RankList.Count <= i) break;
                                // The rank index is copied so that each posted update uses its own
                                // position in the colour list.
                                int index = i;
                                var key = a.RankList[i].PData.PositionKey;
                                //每次資料庫的資料
                                var accRow = _positionList.ToList().FirstOrDefault(p => p.PositionKey == key);
                                // A ranked key missing from the visible list but still tracked
                                // sets Resort again and stops painting this monitor. A key that is
                                // no longer tracked is skipped.
                                if (accRow == null)
                                {
                                    if (_mapPositionKey.ContainsKey(key))
                                    {
                                        //如果資料庫有資料 重排有問題
                                        Resort = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                    {
                                        SolidColorBrush NCol = null;
                                        // The count is checked under the rank list's lock. If the
                                        // list shrank after the update was posted, the row gets
                                        // the default background instead.
                                        lock (a.RankList)
                                        {
                                            if (a.RankList.Count > index)
                                                NCol = (SolidColorBrush)(new BrushConverter().ConvertFrom(DetailColorList[index]));
                                            else
                                                NCol = PositionTrackerView.BG_Par;
                                        }
                                        switch (a.Classification)
                                        {
                                            case DetailMonitorClassification.DDetlaRank:
                                                accRow.DDeltaRound = true;
                                                accRow.DDeltaColor = NCol;
                                                accRow.FDDeltaColor = GetFontColor(NCol.Color);
                                                break;
                                            case DetailMonitorClassification.DGammaRank:
                                                accRow.DGammaRound = true;
                                                accRow.DGammaColor = NCol;
                                                accRow.FDGammaColor = GetFontColor(NCol.Color);
                                                break;
                                            case DetailMonitorClassification.PositionDataRank:
                                                accRow.PositionDeltaRound = true;
                                                accRow.PositionDeltaColor = NCol;
                                                accRow.FPositionDeltaColor = GetFontColor(NCol.Color);
                                                break;
                                            case DetailMonitorClassification.DThetaRank:
                                                accRow.DThetaRound = true;
                                                accRow.DThetaColor = NCol;
                                                a.RankList[index].PData.FDThetaColor = GetFontColor(NCol.Color);
                                                break;
                                            case DetailMonitorClassification.DVegaRank:
                                                accRow.DVegaRound = true;
                                                accRow.DVegaColor = NCol;
                                                accRow.FDVegaColor = GetFontColor(NCol.Color);
                                                break;
                                            case DetailMonitorClassification.DTimeValueRank:
                                                accRow.DTimeValueRound = true;
                                                accRow.TimeValueColor = NCol;
                                                accRow.FTimeValueColor = GetFontColor(NCol.Color);
                                                break;
                                            case DetailMonitorClassification.TheoryPLRank:
                                                accRow.TheoryPLRound = true;
                                                accRow.TheoryBPLColor = NCol;
                                                accRow.FTheoryBPLColor = GetFontColor(NCol.Color);
                                                break;
                                        }
                                        PositionTrackerModule.WriteLog("[OnPositionTrack] ChgColor:" + accRow.Symbol + ", " + accRow.QtyDeltaString + ", " + accRow.Quantity.ToString() + ", " + accRow.DDeltaColor.Color.ToString(), 1);
                                    }
                                    ));
                                }
                            }
                        }
                    });
                }
            }
        }

        private void clearrankcolor(DetailMonitor DM)
        {
            // When Rankend differs from the size recorded at the last clear, this monitor's
            // colours are cleared and the new size recorded.
            if (_positionList == null) return;
            if (OriRankend != Rankend)
            {
                RemoveDetailColor(DM);
                OriRankend = Rankend;
            }
        }

        //清除所有色彩
        public void RemoveDetailColor(DetailMonitor DM)
        {
            // Resets each of the monitor's ranked rows still in the visible list to the default
            // background and font. For TheoryPLRank the font returns to the row's DefaultPLColor.
            lock (DM.RankList)
            {
                foreach (var item in DM.RankList)
                {
                    var key = item.PData.PositionKey;
                    var acc = _positionList.FirstOrDefault(p => p.PositionKey == key);
                    if (acc != null)
                    {
                        switch (DM.Classification)
                        {
                            case DetailMonitorClassification.DDetlaRank:
                                acc.DDeltaRound = false;
                                acc.DDeltaColor = PositionTrackerView.BG_Par;
                                acc.FDDeltaColor = PositionTrackerView.FG_Par;
                                break;
                            case DetailMonitorClassification.DGammaRank:
                                acc.DGammaRound = false;
                                acc.DGammaColor = PositionTrackerView.BG_Par;
                                acc.FDGammaColor = PositionTrackerView.FG_Par;
                                break;
                            case DetailMonitorClassification.PositionDataRank:
                                acc.PositionDeltaRound = false;
                                acc.PositionDeltaColor = PositionTrackerView.BG_Par;
                                acc.FPositionDeltaColor = PositionTrackerView.FG_Par;
                                break;
                            case DetailMonitorClassification.DThetaRank:
                                acc.DThetaRound = false;
                                acc.DThetaColor = PositionTrackerView.BG_Par;
                                acc.FDThetaColor = PositionTrackerView.FG_Par;
                                break;
                            case DetailMonitorClassification.DVegaRank:
                                acc.DVegaRound = false;
                                acc.DVegaColor = PositionTrackerView.BG_Par;
                                acc.FDVegaColor = PositionTrackerView.FG_Par;
                                break;
                            case DetailMonitorClassification.DTimeValueRank:
                                acc.DTimeValueRound = false;
                                acc.TimeValueColor = PositionTrackerView.BG_Par;
                                acc.FTimeValueColor = PositionTrackerView.FG_Par;
                                break;
                            case DetailMonitorClassification.TheoryPLRank:
                                acc.TheoryPLRound = false;
                                acc.TheoryBPLColor = PositionTrackerView.BG_Par;
                                acc.FTheoryBPLColor = acc.DefaultPLColor;
                                break;
                        }
                    }
                }
            }
        }

        //清除指定 key的單一色彩
        public void RemoveDetailColor(string key, DetailMonitorClassification DMC)
        {
            // Resets the cells of one classification for a single key. DoUpdateRank calls it for
            // rows that drop out of a top list.
            var acc = _positionList.FirstOrDefault(x => x.PositionKey == key);
            if (acc != null)
            {
                switch (DMC)
                {
                    case DetailMonitorClassification.DDetlaRank:
                        acc.DDeltaRound = false;
                        acc.DDeltaColor = PositionTrackerView.BG_Par;
                        acc.FDDeltaColor = PositionTrackerView.FG_Par;
                        break;
                    case DetailMonitorClassification.DGammaRank:
                        acc.DGammaRound = false;
                        acc.DGammaColor = PositionTrackerView.BG_Par;
                        acc.FDGammaColor = PositionTrackerView.FG_Par;
                        break;
                    case DetailMonitorClassification.PositionDataRank:
                        acc.PositionDeltaRound = false;
                        acc.PositionDeltaColor = PositionTrackerView.BG_Par;
                        acc.FPositionDeltaColor = PositionTrackerView.FG_Par;
                        break;
                    case DetailMonitorClassification.DThetaRank:
                        acc.DThetaRound = false;
                        acc.DThetaColor = PositionTrackerView.BG_Par;
                        acc.FDThetaColor = PositionTrackerView.FG_Par;
                        break;
                    case DetailMonitorClassification.DVegaRank:
                        acc.DVegaRound = false;
                        acc.DVegaColor = PositionTrackerView.BG_Par;
                        acc.FDVegaColor = PositionTrackerView.FG_Par;
                        break;
                    case DetailMonitorClassification.DTimeValueRank:
                        acc.DTimeValueRound = false;
                        acc.TimeValueColor = PositionTrackerView.BG_Par;
                        acc.FTimeValueColor = PositionTrackerView.FG_Par;
                        break;
                    case DetailMonitorClassification.TheoryPLRank:
                        acc.TheoryPLRound = false;
                        acc.TheoryBPLColor = PositionTrackerView.BG_Par;
                        acc.FTheoryBPLColor = acc.DefaultPLColor;
                        break;
                }
            }
        }

        /// <summary>
        /// 明細監控中排行榜計算
        /// </summary>
        private void DoUpdateRank()
        {
            // Takes and clears the queued keys under their lock, copies the monitor list, and for
            // each still-tracked key clones its row and updates every monitor's top list. Any
            // change of order or membership sets Resort, and ReSortDetail runs once after all
            // keys.
            List<string> wairList = null;
            lock (_mapCalRank)
            {
                if (_mapCalRank.Count > 0)
                {
                    wairList = _mapCalRank.Values.ToList();
                    _mapCalRank.Clear();
                }
            }
            if (wairList != null)
            {
                List<DetailMonitor> newRankList = null;
                lock (DetailRankingList)
                {
                    newRankList = DetailRankingList.ToList();
                }
                if (newRankList == null) return;
                foreach (var key in wairList)
                {
                    PositionData newRow = null;
                    if (_mapPositionKey.ContainsKey(key))
                    {
                        var temp = _postrackList.FirstOrDefault(p => p.PositionKey == key);
                        // Cloning gives the rank list a snapshot. Later changes to the row reach
                        // the ranking only when its key is queued again.
                        newRow = temp.Clone();
                    }

                    if (newRow != null && newRankList != null)
                    {
                        foreach (var item in newRankList)
                        {
                            try
                            {
                                // A rank size of 0 clears the monitor's colours instead of
                                // ranking.
                                if (Rankend == 0)
                                {
                                    RemoveDetailColor(item);
                                    continue;
                                }
                                decimal showNum = 0;
                                bool addC = false;
                                switch (item.Classification)
                                {
                                    case DetailMonitorClassification.DDetlaRank:
                                        // decimal.TryParse uses the current culture and allows
                                        // group separators, so "1,234.50" reads as 1234.50 where
                                        // comma is the group separator. A failed parse leaves 0.
                                        decimal.TryParse(newRow.QtyDeltaString, out showNum);
                                        if (string.IsNullOrWhiteSpace(newRow.QtyDeltaString) || newRow.QtyDeltaString == "-")
                                        {
                                            // Empty or "-" values become -10000000000, so they
                                            // sort below any real value in the descending list.
                                            showNum = -10000000000;
                                        }
                                        break;
                                    case DetailMonitorClassification.DGammaRank:
                                        decimal.TryParse(newRow.QtyGammaString, out showNum);
                                        if (string.IsNullOrWhiteSpace(newRow.QtyGammaString) || newRow.QtyGammaString == "-")
                                            showNum = -10000000000;
                                        break;
                                    case DetailMonitorClassification.PositionDataRank:
                                        decimal.TryParse(newRow.PositionDeltaString, out showNum);
                                        if (string.IsNullOrWhiteSpace(newRow.PositionDeltaString) || newRow.PositionDeltaString == "-")
                                            showNum = -10000000000;
                                        break;
                                    case DetailMonitorClassification.DThetaRank:
                                        decimal.TryParse(newRow.QtyThetaString, out showNum);
                                        if (string.IsNullOrWhiteSpace(newRow.QtyThetaString) || newRow.QtyThetaString == "-")
                                            showNum = -10000000000;
                                        break;
                                    case DetailMonitorClassification.DVegaRank:
                                        decimal.TryParse(newRow.QtyVegaString, out showNum);
                                        if (string.IsNullOrWhiteSpace(newRow.QtyVegaString) || newRow.QtyVegaString == "-")
                                            showNum = -10000000000;
                                        break;
                                    case DetailMonitorClassification.DTimeValueRank:
                                        decimal.TryParse(newRow.QtyTimeValueString, out showNum);
                                        if (string.IsNullOrWhiteSpace(newRow.QtyTimeValueString) || newRow.QtyTimeValueString == "-")
                                            showNum = -10000000000;
                                        break;
                                    case DetailMonitorClassification.TheoryPLRank:
                                        decimal.TryParse(newRow.FloatProfitByDateString, out showNum);
                                        if (string.IsNullOrWhiteSpace(newRow.FloatProfitByDateString) || newRow.FloatProfitByDateString == "-")
                                            showNum = -10000000000;
                                        break;
                                }
                                lock (item.RankList)
                                {
                                    // For a key already ranked, the list is first trimmed to
                                    // Rankend, which handles a smaller rank size, and the colours
                                    // and map entries of dropped keys are removed. If the value
                                    // changed, it is re-sorted. Example: [9,5,3] with the 3
                                    // becoming 7 gives [9,7,5], and the moved index sets addC.
                                    if (item.mapData.ContainsKey(newRow.PositionKey))
                                    {
                                        while (item.RankList.Count > Rankend)
                                        {
                                            var waitK = item.RankList[item.RankList.Count - 1].PData.PositionKey;
                                            RemoveDetailColor(waitK, item.Classification);

                                            item.mapData.Remove(waitK);

                                            item.RankList.RemoveAt(item.RankList.Count - 1);
                                        }
                                        var rankRow = item.RankList.FirstOrDefault(x => x.PData.PositionKey == newRow.PositionKey);
                                        if (rankRow != null && rankRow.Value != showNum)
                                        {
                                            rankRow.Value = showNum;
                                            int oldIndex = item.RankList.IndexOf(rankRow);
                                            item.RankList = item.RankList.OrderByDescending(x => x.Value).ToList();
                                            if (oldIndex != item.RankList.IndexOf(rankRow))
                                            {
                                                addC = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Example with Rankend 3: [9,5] plus 6 becomes [9,6,5].
                                        if (item.RankList.Count < Rankend)//要補足排行榜沒有填滿
                                        {
                                            item.mapData.Add(newRow.PositionKey, showNum);
                                            item.RankList.Add(new numanddata() { Value = showNum, PData = newRow }); 
                                            item.RankList = item.RankList.OrderByDescending(x => x.Value).ToList();
                                            addC = true;
                                        }
                                        else if(item.RankList[Rankend - 1].Value < showNum)
                                        {
                                            // The list is full and the new value beats the last
                                            // entry. The last key's colours and map entry are
                                            // dropped, the new row takes its slot, and the list is
                                            // re-sorted. [9,6,5] with a new 7 gives [9,7,6]. A
                                            // value equal to the last entry does not enter.
                                            var waitK = item.RankList[Rankend - 1].PData.PositionKey;
                                            RemoveDetailColor(waitK, item.Classification);

                                            item.mapData.Remove(waitK);
                                            item.mapData.Add(newRow.PositionKey, showNum);

                                            item.RankList[Rankend - 1] = new numanddata() { Value = showNum, PData = newRow };
                                            item.RankList = item.RankList.OrderByDescending(x => x.Value).ToList();
                                            addC = true;
                                        }
                                    }
                                    // Resort is only ever raised here. ReSortDetail clears it.
                                    if (addC)
                                    {
                                        Resort = addC;
                                    }
                                }

                            }
                            catch (Exception x)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ("Ranklist " + x.Message + Environment.NewLine + x.StackTrace));
                            }
                        }
                    }
                }
                ReSortDetail();
            }
        }

        /// <summary>
        /// 月份合計資訊 reset
        /// </summary>
        /// <param name="mapMonth"></param>
        private void DoUpdateMonthGreeks(Dictionary<string, string> mapMonth)
        {
            // Sums each month's figures over the accounts allowed by the view's account filter,
            // then writes the Day, Position and Total rows of each month and the three Total rows.
            // A null map takes the months of the selected product. With no months it returns
            // without changes.
            if (mapMonth == null)
            {
                mapMonth = new Dictionary<string, string>();
                if (SubTitleSelectedSummary != null && _mapMonList.ContainsKey(SubTitleSelectedSummary.Section))
                {
                    foreach (var Mon in _mapMonList[SubTitleSelectedSummary.Section])
                    {
                        mapMonth.Add(Mon, SubTitleSelectedSummary.Section);
                    }
                }
            }
            if (mapMonth.Count == 0) return;
            Dictionary<string, SumPosGreeks> mapTotalGreeks = new Dictionary<string, SumPosGreeks>();
            lock (_mapAccToMonthGreeks)
            {
                foreach (var item in _mapAccToMonthGreeks)
                {
                    // An empty view filter includes all accounts. Otherwise the account key must
                    // appear in the view's list as written.
                    if (view.list_filter_account.Count == 0 || view.list_filter_account.IndexOf(item.Key) >= 0)
                    {
                        foreach (var moGreek in item.Value)
                        {
                            if (!mapTotalGreeks.ContainsKey(moGreek.Key))
                            {
                                // The first account's entry is cloned, so adding further accounts
                                // does not change the stored per-account values.
                                mapTotalGreeks.Add(moGreek.Key, moGreek.Value.Clone());
                            }
                            else
                            {
                                var monthTotal = mapTotalGreeks[moGreek.Key];
                                monthTotal.D_Delta += moGreek.Value.D_Delta;
                                monthTotal.D_Gamma += moGreek.Value.D_Gamma;
                                monthTotal.D_Vega += moGreek.Value.D_Vega;
                                monthTotal.D_Theta += moGreek.Value.D_Theta;
                                monthTotal.D_Rho += moGreek.Value.D_Rho;

                                monthTotal.D_Charm += moGreek.Value.D_Charm;
                                monthTotal.D_Vanna += moGreek.Value.D_Vanna;
                                monthTotal.D_Vomma += moGreek.Value.D_Vomma;
                                monthTotal.D_Speed += moGreek.Value.D_Speed;
                                monthTotal.D_Zomma += moGreek.Value.D_Zomma;

                                monthTotal.TotalTimeValue += moGreek.Value.TotalTimeValue;
                                monthTotal.D_BSFill += moGreek.Value.D_BSFill;
                                monthTotal.D_BuyFill += moGreek.Value.D_BuyFill;
                                monthTotal.D_SellFill += moGreek.Value.D_SellFill;
                                // Open interest merges with int.MinValue treated as absent: absent
                                // plus 5 gives 5, 5 plus absent stays 5, and 5 plus 3 gives 8.
                                if (monthTotal.D_CallOI != int.MinValue && moGreek.Value.D_CallOI != int.MinValue)
                                    monthTotal.D_CallOI += moGreek.Value.D_CallOI;
                                else if (moGreek.Value.D_CallOI != int.MinValue)
                                    monthTotal.D_CallOI = moGreek.Value.D_CallOI;
                                if (monthTotal.D_PutOI != int.MinValue && moGreek.Value.D_PutOI != int.MinValue)
                                    monthTotal.D_PutOI += moGreek.Value.D_PutOI;
                                else if (moGreek.Value.D_PutOI != int.MinValue)
                                    monthTotal.D_PutOI = moGreek.Value.D_PutOI;
                                monthTotal.TotalPnL += moGreek.Value.TotalPnL;
                                // Display strings are reformatted with N0 after each addition. A
                                // month held by one account keeps the strings from its clone.
                                monthTotal.TotalPnLString = monthTotal.TotalPnL.ToString("N0");

                                monthTotal.TotalTheoPnL += moGreek.Value.TotalTheoPnL;
                                monthTotal.TotalTheoPnLString = monthTotal.TotalTheoPnL.ToString("N0");

                                monthTotal.D_LongOI += moGreek.Value.D_LongOI;
                                monthTotal.D_ShortOI += moGreek.Value.D_ShortOI;

                                monthTotal.D_TdOpenQty += moGreek.Value.D_TdOpenQty;
                                monthTotal.D_TdDelta += moGreek.Value.D_TdDelta;
                                monthTotal.D_TdGamma += moGreek.Value.D_TdGamma;
                                monthTotal.D_TdVega += moGreek.Value.D_TdVega;
                                monthTotal.D_TdTheta += moGreek.Value.D_TdTheta;
                                monthTotal.D_TdRho += moGreek.Value.D_TdRho;

                                monthTotal.D_TdCharm += moGreek.Value.D_TdCharm;
                                monthTotal.D_TdVanna += moGreek.Value.D_TdVanna;
                                monthTotal.D_TdVomma += moGreek.Value.D_TdVomma;
                                monthTotal.D_TdSpeed += moGreek.Value.D_TdSpeed;
                                monthTotal.D_TdZomma += moGreek.Value.D_TdZomma;

                                monthTotal.TdTimeValue += moGreek.Value.TdTimeValue;
                                monthTotal.TdBSPnL += moGreek.Value.TdBSPnL;
                                monthTotal.TdBSPnLString = monthTotal.TdBSPnL.ToString("N0");
                                monthTotal.TdBSTheoPnL += moGreek.Value.TdBSTheoPnL;
                                monthTotal.TdBSTheoPnLString = monthTotal.TdBSTheoPnL.ToString("N0");

                                monthTotal.D_YdOrgDelta += moGreek.Value.D_YdOrgDelta;
                                monthTotal.D_YdOrgGamma += moGreek.Value.D_YdOrgGamma;
                                monthTotal.D_YdOrgVega += moGreek.Value.D_YdOrgVega;
                                monthTotal.D_YdOrgTheta += moGreek.Value.D_YdOrgTheta;
                                monthTotal.D_YdOrgRho += moGreek.Value.D_YdOrgRho;

                                monthTotal.YdOrgTimeValue += moGreek.Value.YdOrgTimeValue;
                                if (monthTotal.D_YdOrgCallOI != int.MinValue && moGreek.Value.D_YdOrgCallOI != int.MinValue)
                                    monthTotal.D_YdOrgCallOI += moGreek.Value.D_YdOrgCallOI;
                                else if (moGreek.Value.D_YdOrgCallOI != int.MinValue)
                                    monthTotal.D_YdOrgCallOI = moGreek.Value.D_YdOrgCallOI;
                                if (monthTotal.D_YdOrgPutOI != int.MinValue && moGreek.Value.D_YdOrgPutOI != int.MinValue)
                                    monthTotal.D_YdOrgPutOI += moGreek.Value.D_YdOrgPutOI;
                                else if (moGreek.Value.D_YdOrgPutOI != int.MinValue)
                                    monthTotal.D_YdOrgPutOI = moGreek.Value.D_YdOrgPutOI;
                                monthTotal.YdOrgPnL += moGreek.Value.YdOrgPnL;
                                monthTotal.YdOrgPnLString = monthTotal.YdOrgPnL.ToString("N0");

                                monthTotal.YdOrgTheoPnL += moGreek.Value.YdOrgTheoPnL;
                                monthTotal.YdOrgTheoPnLString = monthTotal.YdOrgTheoPnL.ToString("N0");
                            }
                        }
                    }
                }
            }
            if (mapTotalGreeks.Count > 0)
            {
                string Underlying = null;
                // Month rows are filled only when the selected product has an underlying in the
                // module map. That underlying, taken from the first month's product, also unlocks
                // the Total rows below.
                if (PositionTrackerModule._mapUnderlying.ContainsKey(SubTitleSelectedSummary.Section))
                {
                    foreach (var item in mapMonth)
                    {
                        if (Utility.IsNullOrEmpty(Underlying))
                        {
                            Underlying = PositionTrackerModule._mapUnderlying[item.Value];
                        }
                        SumPosGreeks sumGreek = null;
                        // Entries are keyed as underlying-month: underlying U and month M give
                        // "U-M".
                        string key = string.Format("{0}-{1}", Underlying, item.Key);
                        if (mapTotalGreeks.ContainsKey(key))
                        {
                            sumGreek = mapTotalGreeks[key];
                        }
                        if (sumGreek != null)
                        {
                            // Each month's Day row gets today's figures (2), its Position row the
                            // previous-day figures (3), and its Total row all figures (1).
                            PositionSummary greekRow = (from p in MonthGreekSummaries
                                                        where p.Security == item.Key && p.Section == "Day"
                                                        select p).FirstOrDefault();
                            setMonthData(greekRow, sumGreek, 2);
                            greekRow = (from p in MonthGreekSummaries
                                        where p.Security == item.Key && p.Section == "Position"
                                        select p).FirstOrDefault();
                            setMonthData(greekRow, sumGreek, 3);
                            greekRow = (from p in MonthGreekSummaries
                                        where p.Security == item.Key && p.Section == "Total"
                                        select p).FirstOrDefault();
                            setMonthData(greekRow, sumGreek, 1);
                        }
                    }
                }
                if (!Utility.IsNullOrEmpty(Underlying))
                {
                    SumPosGreeks sumGreek = null;
                    // The product total comes from the underlying-Total key. When that key is
                    // absent, a new SumPosGreeks is written into the Total rows instead.
                    string key = string.Format("{0}-Total", Underlying);
                    if (mapTotalGreeks.ContainsKey(key))
                    {
                        sumGreek = mapTotalGreeks[key];
                    }
                    else
                    {
                        sumGreek = new SumPosGreeks();
                    }
                    if (sumGreek != null)
                    {
                        var tempS = (from p in MonthGreekSummaries
                                     where p.Security == "Total" && p.Section == "Sum"
                                     select p).FirstOrDefault();
                        setMonthData(tempS, sumGreek, 1);
                        var tempD = (from p in MonthGreekSummaries
                                     where p.Security == "Total" && p.Section == "Day"
                                     select p).FirstOrDefault();
                        setMonthData(tempD, sumGreek, 2);
                        var tempP = (from p in MonthGreekSummaries
                                     where p.Security == "Total" && p.Section == "Position"
                                     select p).FirstOrDefault();
                        setMonthData(tempP, sumGreek, 3);
                    }
                }
            }
        }

        /// <summary>
        /// 更新個帳戶的月部位總計
        /// </summary>
        /// <param name="sAccount"></param>
        /// <param name="mapMonthGreeks"></param>
        /// <param name="bUpdate"></param>
        public void updateMonthGreeks(string sAccount, Dictionary<string, SumPosGreeks> mapMonthGreeks, bool bUpdate)
        {
            // Merges one account's entries into the per-account map, replacing entries with the
            // same key and keeping the rest. The month rows are recomputed only when the month tab
            // is selected and bUpdate is set.
            lock (_mapAccToMonthGreeks)
            {
                Dictionary<string, SumPosGreeks> mapGreek = null;
                if (_mapAccToMonthGreeks.ContainsKey(sAccount))
                {
                    mapGreek = _mapAccToMonthGreeks[sAccount];
                }
                else
                {
                    mapGreek = new Dictionary<string, SumPosGreeks>();
                    _mapAccToMonthGreeks[sAccount] = mapGreek;
                }
                foreach (var item in mapMonthGreeks)
                {
                    if (!mapGreek.ContainsKey(item.Key))
                    {
                        mapGreek.Add(item.Key, item.Value);
                    }
                    else
                    {
                        mapGreek[item.Key] = item.Value;
                    }
                }
            }

            if (_isMonthGreeks & bUpdate)
            {
                DoUpdateMonthGreeks(null);
            }
        }

        public void DoFilterAccount()
        {
            // Rebuilds FilterAccount from the view's account filter, which also refilters the
            // detail list. Each entry keeps the text after its first hyphen: "X-ACC" gives "ACC",
            // and an entry without a hyphen is kept whole, because IndexOf returns -1.
            List<string> arr = new List<string>();
            foreach (var item in view.list_filter_account)
            {
                string sAccount = item.Substring(item.IndexOf("-") + 1);
                arr.Add(sAccount);
            }
            FilterAccount = arr;
            if (SubTitleSelectedSummary == null) return;
            Dictionary<string, string> mapMonth = new Dictionary<string, string>();
            if (_mapMonList.ContainsKey(SubTitleSelectedSummary.Section))
            {
                foreach (var Mon in _mapMonList[SubTitleSelectedSummary.Section])
                {
                    mapMonth.Add(Mon, SubTitleSelectedSummary.Section);
                }
            }
            // Every month row and Total row is first written from an empty SumPosGreeks.
            // DoUpdateMonthGreeks then refills the months that still have data under the new
            // filter.
            SumPosGreeks sumGreek = new SumPosGreeks();
            string Underlying = null;
            foreach (var item in mapMonth)
            {
                if (Utility.IsNullOrEmpty(Underlying))
                {
                    Underlying = PositionTrackerModule._mapUnderlying[item.Value];
                }
                if (sumGreek != null)
                {
                    PositionSummary greekRow = (from p in MonthGreekSummaries
                                                where p.Security == item.Key && p.Section == "Day"
                                                select p).FirstOrDefault();
                    setMonthData(greekRow, sumGreek, 2);
                    greekRow = (from p in MonthGreekSummaries
                                where p.Security == item.Key && p.Section == "Position"
                                select p).FirstOrDefault();
                    setMonthData(greekRow, sumGreek, 3);
                    greekRow = (from p in MonthGreekSummaries
                                where p.Security == item.Key && p.Section == "Total"
                                select p).FirstOrDefault();
                    setMonthData(greekRow, sumGreek, 1);
                }
            }
            if (!Utility.IsNullOrEmpty(Underlying))
            {
                var tempS = (from p in MonthGreekSummaries
                             where p.Security == "Total" && p.Section == "Sum"
                             select p).FirstOrDefault();
                setMonthData(tempS, sumGreek, 1);
                var tempD = (from p in MonthGreekSummaries
                             where p.Security == "Total" && p.Section == "Day"
                             select p).FirstOrDefault();
                setMonthData(tempD, sumGreek, 2);
                var tempP = (from p in MonthGreekSummaries
                             where p.Security == "Total" && p.Section == "Position"
                             select p).FirstOrDefault();
                setMonthData(tempP, sumGreek, 3);
            }
            DoUpdateMonthGreeks(mapMonth);
        }
        private void DoContractGroupingSummary()
        {
            List<PositionData> myPositionRows = _postrackList.ToList();
            foreach (var pos in myPositionRows)
            {
            }
        }

        private void DoUpdateContractSummary()
        {
            // One data pass. It takes all pending rows and updates known keys through the visible
            // row, which is the same object as the tracked row. New keys are registered and
            // collected by group if they match the current subtitle selection. Grid changes are
            // posted to the view dispatcher, then rows are queued for ranking and added to the
            // contract summaries.
            if (DataUpdateQueue.Count > 0)
            {
                // The queue is cleared before the pending map is drained. A callback during the
                // pass adds a new marker, so its row is picked up by the next run.
                DataUpdateQueue.Clear();
                PositionTrackerModule.WriteLog("[lee test] [" + this.GetHashCode().ToString() + "] begin:" + _mapPositionData.Count.ToString(), 1);
                List<PositionData> updateData = null;
                //再使用-前先複製存放 不將鎖住的副本繼續傳遞
                lock (_mapPositionData)
                {
                    if (_mapPositionData.Count > 0)
                    {
                        // Copying and clearing under the lock lets callbacks keep filling the
                        // emptied map while the copy is processed without the lock.
                        updateData = _mapPositionData.Values.ToList();
                        _mapPositionData.Clear();
                    }
                }
                if (updateData != null)
                {
                    Dictionary<string, List<PositionData>> mapWaitAddList = new Dictionary<string, List<PositionData>>();
                    Dictionary<string, PositionData> mapWaitAddGroup = new Dictionary<string, PositionData>();
                    foreach (var pos in updateData)
                    {
                        var key = pos.PositionKey;
                        try
                        {
                            lock (_mapPositionKey)
                            {
                                if (_mapPositionKey.ContainsKey(key))
                                {
                                    var temp = _positionList.FirstOrDefault(p => p.PositionKey == key);
                                    if (temp != null)
                                    {
                                        temp.Update(pos);
                                    }
                                }
                                else
                                {
                                    _mapPositionKey.Add(key, key);

                                    pos.viewModel = this;
                                    _postrackList.Add(pos);
                                    bool isQ = false;

                                    // Same matching rule as FilterUpdate. With no row selected, or
                                    // the ALL row selected, every new row is shown.
                                    if (SubTitleSelectedSummary != null && SubTitleSelectedSummary.Section != "ALL")
                                    {
                                        if (_isSingle)
                                        {
                                            if (SubTitleSelectedSummary.Section == pos.Month && SubTitleSelectedSummary.Security == pos.Security)
                                            {
                                                isQ = true;
                                            }
                                        }
                                        else
                                        {
                                            if (SubTitleSelectedSummary.Section == pos.GroupName)
                                            {
                                                isQ = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        isQ = true;
                                    }
                                    if (isQ)
                                    {
                                        List<PositionData> _objList = null;

                                        if (mapWaitAddList.ContainsKey(pos.GroupName))
                                        {
                                            _objList = mapWaitAddList[pos.GroupName];
                                        }
                                        else
                                        {
                                            _objList = new List<PositionData>();
                                            mapWaitAddList.Add(pos.GroupName, _objList);
                                        }
                                        if (mapWaitAddList != null)
                                        {
                                            //先存起來等檢查完加以請求
                                            _objList.Add(pos);
                                        }

                                        // A header is created only for a group not seen before.
                                        // Only such headers go into mapWaitAddGroup, which the UI
                                        // step uses to append the whole group.
                                        var groupPosition = _groupList.FirstOrDefault(p => p.GroupName == pos.GroupName);
                                        if (groupPosition == null)
                                        {
                                            groupPosition = new PositionData();
                                            groupPosition.GroupName = pos.GroupName;
                                            groupPosition.IsGroup = true;
                                            groupPosition.ChidlRows = 0;
                                            groupPosition.IsExpanded = true;
                                            groupPosition.viewModel = this;
                                            _groupList.Add(groupPosition);

                                            mapWaitAddGroup.Add(pos.GroupName, groupPosition);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            PositionTrackerModule.WriteLog(x.Message + Environment.NewLine + x.StackTrace, 3);
                        }
                    }
                    view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        // Only expanded groups are touched. A group created in this pass is
                        // appended with its new rows. An existing group has its previous child
                        // rows removed after the header and is rebuilt by DoExpand from all
                        // tracked rows of the group.
                        foreach (var grgp in _groupList)
                        {
                            if (grgp.IsExpanded)
                            {
                                PositionData waitod = null;
                                List<PositionData> newList = null;
                                if (mapWaitAddList.ContainsKey(grgp.GroupName))
                                {
                                    newList = mapWaitAddList[grgp.GroupName];
                                    if (mapWaitAddGroup.ContainsKey(grgp.GroupName))
                                    {
                                        _positionList.Add(grgp);
                                        foreach (var id in newList)
                                        {
                                            // Shading flips when the month changes: months M1, M1,
                                            // M2 get false, false, true.
                                            if (waitod == null)
                                            {
                                                id.IsBlock = false;
                                            }
                                            else
                                            {
                                                if (waitod.Month == id.Month)
                                                {
                                                    id.IsBlock = waitod.IsBlock;
                                                }
                                                else
                                                {
                                                    id.IsBlock = !waitod.IsBlock;
                                                }
                                            }
                                            waitod = id;
                                            _positionList.Add(id);
                                        }
                                    }
                                    else
                                    {
                                        int tempI = -1;
                                        for (int i = 0; i < PositionLists.Count; i++)
                                        {
                                            PositionData change = PositionLists[i];
                                            if (change.GroupName == grgp.GroupName && change.IsGroup)
                                            {
                                                tempI = i;
                                                break;
                                            }
                                        }
                                        if (tempI != -1)
                                        {
                                            // Removes ChidlRows rows after the header, so that
                                            // count must match the children currently shown under
                                            // it.
                                            for (int i = 0; i < grgp.ChidlRows; i++)
                                            {
                                                if (PositionLists.Count > tempI + 1)
                                                {
                                                    PositionLists.RemoveAt(tempI + 1);
                                                }
                                            }
                                            DoExpand(grgp);
                                        }
                                    }
                                    // The header's child count grows by the number of rows added
                                    // to the group in this pass.
                                    grgp.ChidlRows += newList.Count;
                                }
                            }
                        }
                    }));
                    if (_positionList != null)
                    {
                        if (DetailRankingList.Count > 0)
                        {
                            foreach (var ptdata in updateData.ToList())
                            {
                                lock (_mapCalRank)
                                {
                                    if (!_mapCalRank.ContainsKey(ptdata.PositionKey))
                                    {
                                        _mapCalRank.Add(ptdata.PositionKey, ptdata.PositionKey);
                                    }
                                }
                            }
                            _RankUpdate.Resume();
                        }
                        // Every row of the pass is passed to the contract summaries. Rows are only
                        // flagged there, and the loop below notifies each flagged row once.
                        foreach (var ptdata in updateData)
                        {
                            DoContractGroupingSummary(ptdata);
                        }
                    }
                }
                foreach (PositionSummary item in SubTitleSummary)
                {
                    if (item.isNeedUpdate)
                    {
                        item.NotifyUpdate();
                        item.isNeedUpdate = false;
                    }
                }
                // The month rows are recomputed after each data pass while the month grid is
                // visible and the month tab is selected.
                if (MonthVisibility == Visibility.Visible && _isMonthGreeks)
                {
                    DoUpdateMonthGreeks(null);
                }
                PositionTrackerModule.WriteLog("[lee test] [" + this.GetHashCode().ToString() + "] end.", 1);
            }
        }

        public void DoContractGroupingSummary(PositionData pos, bool bUpdate = false)
        {
            // Unless bUpdate is set, a tracked row whose IsShow is false is not summed.
            if (!bUpdate)
            {
                lock (_mapPositionKey)
                {
                    var temp = _postrackList.FirstOrDefault(p => p.PositionKey == pos.PositionKey);
                    if (temp != null && !temp.IsShow) return;
                }
            }
            // In single mode the contract row must match both month and group. Otherwise the row
            // whose Section equals the position's group is used. A match also adds the position to
            // the ALL row.
            var greekRow = _positionSummariesByContract.FirstOrDefault(p => p.iLevel == 1 && ((_isSingle && pos.Month == p.Section && pos.GroupName == p.GroupName) || (!_isSingle && pos.GroupName == p.Section)));
            if (greekRow != null)
            {
                greekRow.AddPositions(pos);
                var sumRow = (from p in this._positionSummariesByContract
                              where p.Security == "ALL"
                              select p).FirstOrDefault();
                if (sumRow != null)
                {
                    sumRow.AddPositions(pos);
                    if (bUpdate)
                    {
                        sumRow.NotifyUpdate();
                    }
                    else
                    {
                        sumRow.isNeedUpdate = true;
                    }
                }
                if (bUpdate)
                {
                    greekRow.NotifyUpdate();
                }
                else
                {
                    greekRow.isNeedUpdate = true;
                }
            }
            else
            {
                // A stock position without a contract row is still added to the ALL row.
                if (pos.SymbolType == SymbolType.Stock)
                {
                    var sumRow = (from p in this._positionSummariesByContract
                                  where p.Security == "ALL"
                                  select p).FirstOrDefault();
                    if (sumRow != null)
                    {
                        sumRow.AddPositions(pos);
                        if (bUpdate)
                        {
                            sumRow.NotifyUpdate();
                        }
                        else
                        {
                            sumRow.isNeedUpdate = true;
                        }
                    }
                }
            }
        }
        public void DoRemoveContractGroupingSummary(PositionData pos, bool bUpdate = false)
        {
            // Mirror of DoContractGroupingSummary for removal, without the IsShow check. With
            // bUpdate false, rows are flagged for the next notify pass.
            var greekRow = _positionSummariesByContract.FirstOrDefault(p => p.iLevel == 1 && ((_isSingle && pos.Month == p.Section && pos.GroupName == p.GroupName) || (!_isSingle && pos.GroupName == p.Section)));
            if (greekRow != null)
            {
                greekRow.RemovePositions(pos);
                if (bUpdate)
                {
                    greekRow.NotifyUpdate();
                }
                else
                {
                    greekRow.isNeedUpdate = true;
                }
                var greekRow2 = (from p in _positionSummariesByContract
                                 where p.Security == "ALL"
                                 select p).FirstOrDefault();
                if (greekRow2 != null)
                {
                    greekRow2.RemovePositions(pos);
                    if (bUpdate)
                    {
                        greekRow2.NotifyUpdate();
                    }
                    else
                    {
                        greekRow2.isNeedUpdate = true;
                    }
                }
            }
            else
            {
                if (pos.SymbolType == SymbolType.Stock)
                {
                    var greekRow2 = (from p in _positionSummariesByContract
                                     where p.Security == "ALL"
                                     select p).FirstOrDefault();
                    if (greekRow2 != null)
                    {
                        greekRow2.RemovePositions(pos);
                        if (bUpdate)
                        {
                            greekRow2.NotifyUpdate();
                        }
                        else
                        {
                            greekRow2.isNeedUpdate = true;
                        }
                    }
                }
            }
        }

        public void DoExpand(PositionData pos)
        {
            // Gathers every tracked non-header row of the group. When expanded with the header
            // visible, it sorts them by symbol type, then by symbol, and inserts them after the
            // header. When collapsed, it removes them from the visible list.
            List<PositionData> newList = new List<PositionData>();
            foreach (var a in _postrackList)
            {
                if (a.GroupName == pos.GroupName && !a.IsGroup)
                {
                    newList.Add(a);
                }
            }
            if (pos.IsExpanded)
            {
                int tempI = -1;
                for (int i = 0; i < PositionLists.Count; i++)
                {
                    PositionData change = PositionLists[i];
                    if (change.GroupName == pos.GroupName && change.IsGroup)
                    {
                        tempI = i;
                        break;
                    }
                }
                if (tempI != -1)
                {
                    newList.Sort(delegate (PositionData x, PositionData y)
                    {
                        if (x.SymbolType != y.SymbolType)
                        {
                            return x.SymbolType.CompareTo(y.SymbolType);
                        }
                        else
                        {
                            return x.Symbol.CompareTo(y.Symbol);
                        }
                    });
                    PositionData waitod = null;
                    // Rows are inserted from last to first at the same index, so sorted [a,b,c]
                    // ends as a, b, c. Shading runs from the bottom: c false, b with c's month
                    // false, a with another month true.
                    for (int i = newList.Count - 1; i >= 0; i--)
                    {
                        var id = newList[i];
                        if (waitod == null)
                        {
                            id.IsBlock = false;
                        }
                        else
                        {
                            if (waitod.Month == id.Month)
                            {
                                id.IsBlock = waitod.IsBlock;
                            }
                            else
                            {
                                id.IsBlock = !waitod.IsBlock;
                            }
                        }
                        waitod = id;
                        PositionLists.Insert(tempI + 1, id);
                    }
                }
            }
            else
            {
                foreach (var item in newList)
                {
                    PositionLists.Remove(item);
                }
            }
        }
        #region 儲存設定檔
        /// <summary>
        /// 總計監控設定
        /// </summary>
        private void SaveRTMonitor()
        {
            // Writes the nine total flags as 0/1 and the nine colours in the order
            // RestoreRTMonitor reads them, only when isNeedSave is set. Flags on, off, then seven
            // on give "1,0,1,1,1,1,1,1,1".
            if (TMonitor == null) return;
            try
            {

                List<int> Checklist = new List<int>() { };
                List<string> Colorlist = new List<string>() { };

                if (TMonitor.isNeedSave)
                {
                    // The flag is cleared, and the values are read inside Application dispatcher
                    // Invoke, which the save waits for.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TMonitor.isNeedSave = false;
                        Checklist.Add(TMonitor.CDDelta == false ? 0 : 1);
                        Checklist.Add(TMonitor.CDGamma == false ? 0 : 1);
                        Checklist.Add(TMonitor.CDTheta == false ? 0 : 1);
                        Checklist.Add(TMonitor.CDVega == false ? 0 : 1);
                        Checklist.Add(TMonitor.CDRho == false ? 0 : 1);
                        Checklist.Add(TMonitor.COpenPL == false ? 0 : 1);
                        Checklist.Add(TMonitor.CTimeValue == false ? 0 : 1);
                        Checklist.Add(TMonitor.CLongTimeValue == false ? 0 : 1);
                        Checklist.Add(TMonitor.CShortTimeValue == false ? 0 : 1);

                        Colorlist.Add(TMonitor.DDeltaC.Color.ToString());
                        Colorlist.Add(TMonitor.DGammaC.Color.ToString());
                        Colorlist.Add(TMonitor.DThetaC.Color.ToString());
                        Colorlist.Add(TMonitor.DVegaC.Color.ToString());
                        Colorlist.Add(TMonitor.DRhoC.Color.ToString());
                        Colorlist.Add(TMonitor.OpenPLC.Color.ToString());
                        Colorlist.Add(TMonitor.TimeValueC.Color.ToString());
                        Colorlist.Add(TMonitor.LongTimeValueC.Color.ToString());
                        Colorlist.Add(TMonitor.ShortTimeValueC.Color.ToString());

                        I4Framework.Func.SetAppCommonProperty("PositionTracker_RTModifyCheck", string.Join(",", Checklist), false);
                        I4Framework.Func.SetAppCommonProperty("PositionTracker_RTModifyColor", string.Join(",", Colorlist), false);
                    });
                }
            }
            catch (Exception x)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, x.Message + Environment.NewLine + x.StackTrace);
            }
        }

        /// <summary>
        /// 分類監控設定
        /// </summary>
        private void SaveCMonitor()
        {
            // Same as the total save, for this instance's CTMonitor, plus the sound flags and the
            // numeric values. Those values are joined with current-culture decimal text and read
            // back with Convert.ToDecimal in RestoreCTMonitor.
            if (CTMonitor == null) return;
            try
            {
                List<int> Checklist = new List<int>() { };
                List<string> Colorlist = new List<string>() { };
                if (CTMonitor.isNeedSave)
                {
                    List<int> SChecklist = new List<int>() { };
                    List<decimal> Monitorlist = new List<decimal>() { };
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CTMonitor.isNeedSave = false;
                        Checklist.Add(CTMonitor.CDDelta == false ? 0 : 1);
                        Checklist.Add(CTMonitor.CDGamma == false ? 0 : 1);
                        Checklist.Add(CTMonitor.CDTheta == false ? 0 : 1);
                        Checklist.Add(CTMonitor.CDVega == false ? 0 : 1);
                        Checklist.Add(CTMonitor.CDRho == false ? 0 : 1);
                        Checklist.Add(CTMonitor.COpenPL == false ? 0 : 1);
                        Checklist.Add(CTMonitor.CTimeValue == false ? 0 : 1);
                        Checklist.Add(CTMonitor.CLongTimeValue == false ? 0 : 1);
                        Checklist.Add(CTMonitor.CShortTimeValue == false ? 0 : 1);

                        SChecklist.Add(CTMonitor.SDDelta == false ? 0 : 1);
                        SChecklist.Add(CTMonitor.SDGamma == false ? 0 : 1);
                        SChecklist.Add(CTMonitor.SDTheta == false ? 0 : 1);
                        SChecklist.Add(CTMonitor.SDVega == false ? 0 : 1);
                        SChecklist.Add(CTMonitor.SDRho == false ? 0 : 1);
                        SChecklist.Add(CTMonitor.SOpenPL == false ? 0 : 1);
                        SChecklist.Add(CTMonitor.STimeValue == false ? 0 : 1);
                        SChecklist.Add(CTMonitor.SLongTimeValue == false ? 0 : 1);
                        SChecklist.Add(CTMonitor.SShortTimeValue == false ? 0 : 1);

                        Colorlist.Add(CTMonitor.DDeltaC.Color.ToString());
                        Colorlist.Add(CTMonitor.DGammaC.Color.ToString());
                        Colorlist.Add(CTMonitor.DThetaC.Color.ToString());
                        Colorlist.Add(CTMonitor.DVegaC.Color.ToString());
                        Colorlist.Add(CTMonitor.DRhoC.Color.ToString());
                        Colorlist.Add(CTMonitor.OpenPLC.Color.ToString());
                        Colorlist.Add(CTMonitor.TimeValueC.Color.ToString());
                        Colorlist.Add(CTMonitor.LongTimeValueC.Color.ToString());
                        Colorlist.Add(CTMonitor.ShortTimeValueC.Color.ToString());

                        Monitorlist.Add(CTMonitor.DDelta);
                        Monitorlist.Add(CTMonitor.DGamma);
                        Monitorlist.Add(CTMonitor.DTheta);
                        Monitorlist.Add(CTMonitor.DVega);
                        Monitorlist.Add(CTMonitor.DRho);
                        Monitorlist.Add(CTMonitor.OpenPL);
                        Monitorlist.Add(CTMonitor.TimeValue);
                        Monitorlist.Add(CTMonitor.LongTimeValue);
                        Monitorlist.Add(CTMonitor.ShortTimeValue);

                        I4Framework.Func.SetAppCommonProperty("PositionTracker_CTModifyCheck", string.Join(",", Checklist), false);
                        I4Framework.Func.SetAppCommonProperty("PositionTracker_CTModifySCheck", string.Join(",", SChecklist), false);
                        I4Framework.Func.SetAppCommonProperty("PositionTracker_CTModifySetting", string.Join(",", Monitorlist), false);
                        I4Framework.Func.SetAppCommonProperty("PositionTracker_CTModifyColor", string.Join(",", Colorlist), false);
                    });
                }
            }
            catch (Exception x)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, x.Message + Environment.NewLine + x.StackTrace);
            }
        }

        /// <summary>
        /// Static, so it is shared by all instances. ChangeDetailMonitorSetting sets it, and the
        /// first SaveDetailMonitor call clears it for everyone.
        /// </summary>
        public static bool isDetailSave = false;
        /// <summary>
        /// 明細監控設定
        /// </summary>
        private void SaveDetailMonitor()
        {
            // Saves Rankend, the numeric value of each classification in DetailRankingList without
            // duplicates, and the rank colours. It copies each list under its lock before writing
            // the properties.
            if (isDetailSave)
            {
                isDetailSave = false;

                List<int> Settinglist = new List<int>() { };
                lock (DetailRankingList)
                {
                    foreach (var item in DetailRankingList)
                    {
                        // Duplicates are detected on the value cast to short, which is the number
                        // written to the setting.
                        if (!Settinglist.Any(x => x == (short)item.Classification))
                            Settinglist.Add((short)item.Classification);
                    }
                }
                List<string> Colorlist = new List<string>() { };
                lock (DetailColorList)
                {
                    foreach (var item in DetailColorList)
                    {
                        Colorlist.Add(item);
                    }
                }
                I4Framework.Func.SetAppCommonProperty("PositionTracker_DetailModifyCheck", Rankend.ToString(), false);
                I4Framework.Func.SetAppCommonProperty("PositionTracker_DetailModifySetting", string.Join(",", Settinglist), false);
                I4Framework.Func.SetAppCommonProperty("PositionTracker_DetailModifyColor", string.Join(",", Colorlist), false);
            }
        }
        #endregion
        #region ExtendMethod



        /// <summary>
        ///     顯示部位類型
        /// </summary>
        /// <param name="Param">PosSymbolType</param>
        public static string SymbolTypeName(PosSymbolType Param)
        {
            // Returns "-" for any value without a case and an empty string for Undefined. Stock
            // and futures get resource text with the given fallback, and the two option types get
            // fixed text.
            string result = "-";
            switch (Param)
            {
                case PosSymbolType.Stock:
                    result = Func.GetResource("PositionModule.Stock", "证券").ToString();
                    break;
                case PosSymbolType.Futures:
                    result = Func.GetResource("PositionModule.Futures", "期货").ToString();
                    break;
                case PosSymbolType.OptionsCall:
                    result = "Call";
                    break;
                case PosSymbolType.OptionsPut:
                    result = "Put";
                    break;
                case PosSymbolType.Undefined:
                    result = "";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Decimal轉字串
        /// </summary>
        /// <param name="dval"></param>
        /// <returns></returns>
        public static string DecimalToDisplay(decimal dval)
        {
            // Formats with grouping and either no decimals or two. 1234.567 gives "1,235" or
            // "1,234.57" in a culture using comma grouping.
            if (PositionTrackerModule.GobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
            {
                return dval.ToString("N0");
            }
            return dval.ToString("N2");
        }

        /// <summary>
        /// Top-N size shared by every instance. It is restored in RestoreDetailMonitor, saved in
        /// SaveDetailMonitor, and read by DoUpdateRank and ReSortDetail.
        /// </summary>
        public static int Rankend = 3;
        /// <summary>
        /// The rank size at the last colour clear, so clearrankcolor can tell when Rankend changed.
        /// </summary>
        static int OriRankend = 3;
        /// <summary>
        /// Set by DoUpdateRank and ChangeDetailMonitorSetting, and consumed by ReSortDetail, which
        /// clears it before painting.
        /// </summary>
        static bool Resort = false;

        #endregion
    }
}
