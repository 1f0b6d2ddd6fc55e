/*
 * Drives a SciChart line chart of implied volatility over time for one product variety, with one
 * line per displayed expiry month. A month-selection event builds the lines and subscribes history
 * ticks and live Greeks for each underlying symbol. The history callback backfills each symbol
 * once, and a background loop then drains queued live Greeks and appends them. Incoming values
 * pass through DrawLine into a per-exact-time source map and a per-period bucket map, while the
 * chart series gets NaN placeholders that CalculateChartLine later fills with raw or percentage
 * values. Trading sessions computed in Initial gate every drawn time, and settings, colors and
 * chart clicks are exchanged with other views through named event platforms.
 */
using OptionSkew;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using static TCoreAPI.Util;
using VolCurveManager.Enum;
using VolCurveManager.Models;
using VolCurveManager.Provider;
using VolCurveManager.Utility;
using TCoreSymbolInfo = PositionAnalyzer.DataStruct.TCoreSymbolInfo;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// Bound properties read and write m_objModel; the private maps and lists below hold the data
    /// and subscription state behind the lines.
    /// </summary>
    internal class ATMVolatilityGraphViewModel : BindableBase
    {
        /// <summary>
        /// Last args received by MonthUpdated. OnShowEmptyDataClick replays it to rebuild the chart
        /// and OnChartClick copies its SelectedMonth, so both need a month update to have happened
        /// first.
        /// </summary>
        private ChartHistoryUpdateArgs m_objOldArg = null;
        /// <summary>
        /// Time of the newest live Greeks tick that moved the window; a tick with an older or equal
        /// time leaves the window where it is. ResetData sets it back to null.
        /// </summary>
        private DateTime? m_objLastMaxTime;

        /// <summary>
        /// Of these five platforms, this one and the volatility-curve color one are subscribed to;
        /// the other three are only published to. All are keyed by the variety code, so instances
        /// for different varieties stay apart.
        /// </summary>
        private IEventPlatform m_objProductExpirationSelectionChangedEventPlatform;
        private IEventPlatform m_objATMChartClickEventPlatform;
        private IEventPlatform m_objATmMouseCardInfoEventPlatform;
        private IEventPlatform m_objATMLineColorChangedEventPlatform;
        private IEventPlatform m_objVolatilityCurveGraphLineColorChangedEventPlatform;

        private ATMVolatilityGraph m_objModel = new ATMVolatilityGraph();
        /// <summary>
        /// Taken from the module's static quote service when the instance is created.
        /// </summary>
        private IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;
        private ColorManager m_objColorManager = new ColorManager();

        private readonly RelayCommand m_objShowEmptyDataCommand;
        private readonly RelayCommand m_objOneDayCommand;
        private readonly RelayCommand m_objNextToEndCommand;
        private readonly RelayCommand m_objPercentageChangedCommand;
        private readonly RelayCommand m_objMouseCardInfoCommand;

        /// <summary>
        /// Smallest window width in points. AdjustSciChartVisibleRange does not apply a narrower
        /// request as given, and both the initial window and the reset window run from 0 to this
        /// value.
        /// </summary>
        private readonly int m_iMinVisibleRange = 30;
        /// <summary>
        /// False while the pointer is over the chart, which stops the Greeks loop from moving the
        /// axis markers under the user's pointer.
        /// </summary>
        private bool m_bIsMouseLeave = true;
        /// <summary>
        /// Volatile because the background Greeks loop polls it from another thread; Dispose sets
        /// it to end that loop.
        /// </summary>
        private volatile bool m_bIsDisposed = false;

        private string m_strVarietyNameCode = "";
        private string m_strUnderlyingSymbol = "";
        /// <summary>
        /// Semicolon-joined names of hidden lines from the settings. It may name lines never shown
        /// in this session, so GetSetting merges into it instead of rebuilding it from the current
        /// series alone.
        /// </summary>
        private string m_objRestoreSettingHideLine = "";
        /// <summary>
        /// Trading sessions of the underlying for the current trading date. CanDraw accepts only
        /// times inside one of them, so an empty list blocks all drawing.
        /// </summary>
        private List<TradingTimeInfo> m_arrTradingTimeInfo = new List<TradingTimeInfo>();
        /// <summary>
        /// Symbols with a pending history-tick subscription. The list is also the lock object for
        /// the history restore and for unsubscribing.
        /// </summary>
        private List<string> m_arrSubHistoryQuote = new List<string>();
        private List<string> m_arrSubGreeks = new List<string>();
        /// <summary>
        /// Symbols whose history backfill has finished. The Greeks loop waits on this before
        /// drawing a symbol's live data, and UpdateLoadingBar checks it against the displayed
        /// symbols.
        /// </summary>
        private List<string> m_arrRestoreComplete = new List<string>();
        private List<string> m_arrDisplaySymbol = new List<string>();
        /// <summary>
        /// Live Greeks handed from the quote callback to the background loop; enqueue and dequeue
        /// both lock on the queue itself.
        /// </summary>
        private Queue<GreeksData> m_arrGreeksData = new Queue<GreeksData>();
        /// <summary>
        /// Chart data series per underlying symbol, reused across month updates. It is also the
        /// lock for every edit of the series and the two data maps.
        /// </summary>
        private Dictionary<string, XyDataSeries<DateTime, double>> m_mapDataSeries = new Dictionary<string, XyDataSeries<DateTime, double>>();
        /// <summary>
        /// Maps a display month to its underlying symbol; it is filled once by InitialMonthSymbol.
        /// ProcessRawData and ProcessPercentageData find a series' data through it by series name.
        /// </summary>
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();
        private Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotations = new Dictionary<string, AxisMarkerAnnotationViewModel>();
        /// <summary>
        /// Per symbol, the last time that padding or a tick reached; ReplenishTime starts filling
        /// gaps from here.
        /// </summary>
        private Dictionary<string, DateTime> m_mapLastDrawTime = new Dictionary<string, DateTime>();
        /// <summary>
        /// Every raw value keyed by its exact tick time, kept so that OnChartPeriodChanged can
        /// rebucket all history when the period changes.
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> m_mapSourceData = new Dictionary<string, SortedDictionary<DateTime, double>>();
        /// <summary>
        /// Values per period bucket, each the last value written into it. CalculateChartLine copies
        /// these onto the series, whose points are created as NaN placeholders when a new bucket
        /// appears.
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> m_mapProcessedData = new Dictionary<string, SortedDictionary<DateTime, double>>();

        /// <summary>
        /// A new period rebuckets all stored data through OnChartPeriodChanged before notifying.
        /// Setting the same value does nothing, which SetSetting relies on when it reapplies the
        /// current settings.
        /// </summary>
        public int ChartPeriod { get { return m_objModel.ChartPeriod; } set { if (m_objModel.ChartPeriod == value) { return; } m_objModel.ChartPeriod = value; OnChartPeriodChanged(); RaisePropertyChanged("ChartPeriod"); } }
        public bool ShowEmptyData { get { return m_objModel.ShowEmptyData; } set { if (m_objModel.ShowEmptyData == value) { return; } m_objModel.ShowEmptyData = value; RaisePropertyChanged("ShowEmptyData"); } }
        /// <summary>
        /// Switching modes swaps the Y label provider and blanks every point, so the next
        /// recalculation redraws all lines in the new scale.
        /// </summary>
        public bool IsPercentageMode { get { return m_objModel.IsPercentageMode; } set { if (m_objModel.IsPercentageMode == value) { return; } m_objModel.IsPercentageMode = value; OnPercentageModeChanged(); ClearAllLines(); RaisePropertyChanged("IsPercentageMode"); } }
        /// <summary>
        /// This also blanks the lines so they are recomputed for the new mode.
        /// AdjustSciChartVisibleRange turns the mode off when the window no longer starts at 0.
        /// </summary>
        public bool IsOneDayMode { get { return m_objModel.IsOneDayMode; } set { if (m_objModel.IsOneDayMode == value) { return; } m_objModel.IsOneDayMode = value; ClearAllLines(); RaisePropertyChanged("IsOneDayMode"); } }
        public bool IsLoading { get { return m_objModel.IsLoading; } set { if (m_objModel.IsLoading == value) { return; } m_objModel.IsLoading = value; RaisePropertyChanged("IsLoading"); } }
        /// <summary>
        /// The getter builds a fresh IndexRange from the model each time. The setter stores nothing
        /// directly: AdjustSciChartVisibleRange may reject or alter the value, and the notification
        /// fires in every case so the chart reads back the model's range.
        /// </summary>
        public IRange VisibleRange { get { return RangeFactory.NewRange(typeof(IndexRange), (m_objModel.VisibleRange.Min) as IComparable, (m_objModel.VisibleRange.Max) as IComparable); } set { AdjustSciChartVisibleRange(((int)value.Min), ((int)value.Max)); RaisePropertyChanged("VisibleRange"); } }
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries { get { return m_objModel.ChartSeries; } set { if (m_objModel.ChartSeries == value) { return; } m_objModel.ChartSeries = value; RaisePropertyChanged("ChartSeries"); } }
        public ObservableCollection<ChartLineControlViewModel> SelectorItem { get { return m_objModel.SelectorItem; } set { if (m_objModel.SelectorItem == value) { return; } m_objModel.SelectorItem = value; RaisePropertyChanged("SelectorItem"); } }
        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations { get { return m_objModel.Annotations; } set { if (m_objModel.Annotations == value) { return; } m_objModel.Annotations = value; RaisePropertyChanged("Annotations"); } }
        public CategoryDateTimeAxisLabelProvider XAxisLabelProvider { get { return m_objModel.XAxisLabelProvider; } set { if (m_objModel.XAxisLabelProvider == value) { return; } m_objModel.XAxisLabelProvider = value; RaisePropertyChanged("XAxisLabelProvider"); } }
        public LabelProviderBase YAxisLabelProvider { get { return m_objModel.YAxisLabelProvider; } set { if (m_objModel.YAxisLabelProvider == value) { return; } m_objModel.YAxisLabelProvider = value; RaisePropertyChanged("YAxisLabelProvider"); } }
        public ICommand ShowEmptyDataCommand => m_objShowEmptyDataCommand;
        public ICommand OneDayCommand => m_objOneDayCommand;
        public ICommand NextToEndCommand => m_objNextToEndCommand;
        public ICommand PercentageChangedCommand => m_objPercentageChangedCommand;
        public ICommand MouseCardInfoCommand => m_objMouseCardInfoCommand;

        #region Constructor
        /// <summary>
        /// 建構式
        /// </summary>
        public ATMVolatilityGraphViewModel()
        {
            // Written to the model directly, because the VisibleRange setter would run
            // AdjustSciChartVisibleRange, which walks ChartSeries, and ChartSeries is not created
            // until the next line.
            m_objModel.VisibleRange = new IndexRange(0, m_iMinVisibleRange);
            ChartSeries = new ObservableCollection<LineRenderableSeriesViewModel>();
            SelectorItem = new ObservableCollection<ChartLineControlViewModel>();
            Annotations = new ObservableCollection<AxisMarkerAnnotationViewModel>();
            XAxisLabelProvider = new CategoryDateTimeAxisLabelProvider();
            YAxisLabelProvider = new YAxisLabelProviderRaw();

            // These go through the property setters. A setter whose value already matches the
            // model returns early, so side effects such as rebucketing run only if the model
            // started with a different value.
            ChartPeriod = 1;
            IsPercentageMode = false;
            ShowEmptyData = false;
            IsOneDayMode = false;
            IsLoading = false;
            
            // Both handlers are removed again in Dispose. OnGreeksData only queues the data; the
            // long-running task started below does the drawing.
            m_objQuoteService.OnHistoryTickData += OnHistoryTickData;
            m_objQuoteService.OnGreeksData += OnGreeksData;

            m_objShowEmptyDataCommand = new RelayCommand(OnShowEmptyDataClick);
            // The one-day command and the percentage command both call ExtendChart, which refits
            // the window to run from 0 through all data plus 20%.
            m_objOneDayCommand = new RelayCommand(ExtendChart);
            m_objNextToEndCommand = new RelayCommand(OnNextToEnd);
            m_objPercentageChangedCommand = new RelayCommand(ExtendChart);
            m_objMouseCardInfoCommand = new RelayCommand(OnMouseInfoClick);

            // 開新的Task處理QuoteAPI的OnGreeksData，減少OnGreeksData的處理時間
            Task.Factory.StartNew(ProcessGreeksData, TaskCreationOptions.LongRunning);
        }
        #endregion.

        #region Initial.
        /// <summary>
        /// ViewModel初始化
        /// </summary>
        public void Initial(ClassTypeInfo objInfo)
        {
            try
            {
                // Stored first so that the log prefix and the event-platform names below carry the
                // variety code.
                m_strVarietyNameCode = objInfo.Code;
                WriteLog($"Initial()");

                if (objInfo.SymbolInfoHashSet.Count == 0)
                {
                    WriteLog("SymbolInfoHashSet is empty");
                    return;
                }

                // Whichever element the set enumerates first supplies the underlying symbol whose
                // trading hours gate the chart.
                SettlementSymbolInfo objSettlementSymbolInfo = objInfo.SymbolInfoHashSet.ToList()[0] as SettlementSymbolInfo;
                InitialMonthSymbol(objInfo);
                m_strUnderlyingSymbol = objSettlementSymbolInfo.Symbol;
                // Needs m_strUnderlyingSymbol from the line above; with an empty symbol the
                // session list stays empty.
                InitialTradingTime();
                
                // Month selection drives the rest of the view: MonthUpdated builds the lines and
                // the quote subscriptions.
                m_objProductExpirationSelectionChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductExpirationSelectionChanged-{m_strVarietyNameCode}");
                m_objProductExpirationSelectionChangedEventPlatform.Subscribe(MonthUpdated);

                m_objVolatilityCurveGraphLineColorChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.VolatilityCurveGraphLineColorChanged-{m_strVarietyNameCode}");
                m_objVolatilityCurveGraphLineColorChangedEventPlatform.Subscribe(OnVolatilityCurveGraphLineColorChanged);

                m_objATMLineColorChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMLineColorChanged-{m_strVarietyNameCode}");
                m_objATmMouseCardInfoEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMCardMouseInfoClick-{m_strVarietyNameCode}");
                m_objATMChartClickEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMVolatilityGraphChartClick-{m_strVarietyNameCode}");
            }
            catch (Exception ex)
            {
                WriteLog($"Initial() {ex}", true);
            }
        }

        /// <summary>
        /// Maps each display month to the symbol of the first entry in a run of entries with that
        /// month. A change of month starts a new run, so a month met again after another month is
        /// overwritten by the later entry's symbol. Example: months A, A, B map A to the first
        /// entry's symbol and B to the third's.
        /// </summary>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            try
            {
                string strTimeRange = "";
                foreach (SettlementSymbolInfo objSymbolInfo in objInfo.SymbolInfoHashSet)
                {
                    string strTmpTimeRange = GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month);
                    if (strTimeRange != strTmpTimeRange)
                    {
                        strTimeRange = strTmpTimeRange;
                        m_mapUnderlyingF[strTimeRange] = Util.GetUnderlying_F(objSymbolInfo.Symbol);
                        WriteLog($"InitialMonthSymbol() set {strTimeRange} -> {m_mapUnderlyingF[strTimeRange]}");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"InitialMonthSymbol() {ex}", true);
            }
        }

        /// <summary>
        /// 依據商品交易日期與交易時間，設定所有交易的時段。
        /// 如果交易商品有夜盤交易，則以收盤時間最早的交易時段為主，將所有時間單位往前推。
        /// </summary>
        private void InitialTradingTime()
        {
            try
            {
                // Cleared first, so a failed or early-returning call leaves no sessions and
                // CanDraw then refuses every time.
                m_arrTradingTimeInfo.Clear();
                if (string.IsNullOrEmpty(m_strUnderlyingSymbol))
                {
                    // 沒有標的物，不處理
                    return;
                }

                // 當日交易日期
                DateTime dtTradingDate = GlobalFunction.GetCurrentTradingDate(m_strUnderlyingSymbol);
                InstrumentInfo objInfo = Util.GetInstrumentInfo(m_strUnderlyingSymbol);
                string strTradingHour = objInfo.TradableTime;                                               // 交易時段
                bool bHasNightTrading = GlobalFunction.HasNightTrading(m_strUnderlyingSymbol);
                // Today's reset time. DateTime.Parse gives an Unspecified kind, which ToLocalTime
                // treats as UTC, so the configured time is read as UTC and converted to local
                // time.
                DateTime dtResetTime = DateTime.Parse(string.Format(("{0} {1}:00"), DateTime.Today.ToString("yyyy/MM/dd"), objInfo.ResetTime)).ToLocalTime();     // 重置時間

                WriteLog($"InitialTradingTime() {m_strUnderlyingSymbol} -> TradableTime:{strTradingHour}, ResetTime:{dtResetTime}");
                if (string.IsNullOrEmpty(strTradingHour))
                {
                    return;
                }

                // Chooses the trading date the sessions belong to. With night trading, once past
                // the reset time, the sessions are the next trading day's; without night trading,
                // before the reset time, they are still the previous trading day's.
                if (bHasNightTrading && DateTime.Now > dtResetTime)
                {
                    //夜盤後段判斷
                    dtTradingDate = GlobalFunction.GetTradingDate(DateTime.Today, m_strUnderlyingSymbol, DayDirection.Add);
                }
                else if (!bHasNightTrading && dtResetTime > DateTime.Now)
                {
                    //非夜盤前段判斷
                    dtTradingDate = GlobalFunction.GetTradingDate(DateTime.Today, m_strUnderlyingSymbol, DayDirection.Subtract);
                }

                // Sessions are ';'-separated 'start~end' pairs. Each time is joined to the trading
                // date with ':00' seconds and converted the same way as the reset time. Example:
                // '08:45~13:45' yields one session on the trading date.
                string[] arrStrTradingHour = strTradingHour.Split(';');
                for (int i = 0; i < arrStrTradingHour.Length; i++)
                {
                    string strStartTime = arrStrTradingHour[i].Split('~')[0];
                    string strEndTime = arrStrTradingHour[i].Split('~')[1];
                    TradingTimeInfo info = new TradingTimeInfo();
                    info.OpenTime = DateTime.Parse(string.Format("{0} {1}:00", dtTradingDate.ToString("yyyy/MM/dd"), strStartTime)).ToLocalTime();
                    info.CloseTime = DateTime.Parse(string.Format("{0} {1}:00", dtTradingDate.ToString("yyyy/MM/dd"), strEndTime)).ToLocalTime();
                    m_arrTradingTimeInfo.Add(info);
                }

                // With night trading, the first listed session is moved back one trading day, so
                // it falls on the evening before the trading date.
                if (bHasNightTrading && m_arrTradingTimeInfo.Count != 0)
                {
                    m_arrTradingTimeInfo[0].CloseTime = GlobalFunction.GetTradingDate(m_arrTradingTimeInfo[0].CloseTime, m_strUnderlyingSymbol, DayDirection.Subtract);
                    m_arrTradingTimeInfo[0].OpenTime = GlobalFunction.GetTradingDate(m_arrTradingTimeInfo[0].OpenTime, m_strUnderlyingSymbol, DayDirection.Subtract);
                }

                for (int i = 0; i < m_arrTradingTimeInfo.Count; i++)
                {
                    WriteLog($"InitialTradingTime() OpenTime:{m_arrTradingTimeInfo[i].OpenTime} -> CloseTime:{m_arrTradingTimeInfo[i].CloseTime}");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"InitialTradingTime() {ex}", true);
            }
        }
        #endregion.

        #region 設定檔.
        /// <summary>
        /// DataObject
        /// [Data]
        /// HideLine
        /// ColorList
        /// ShowEmptyData
        /// ChartPeriod
        /// IsPercentageMode
        /// IsOneDayMode
        /// </summary>
        /// <returns></returns>
        public DataObject GetSetting()
        {
            try
            {
                DataObject objDataObject = new DataObject();
                List<string> arrHiddenLine = new List<string>();
                arrHiddenLine = new List<string>(m_objRestoreSettingHideLine.Split(';'));       // 可能會有從未在畫面開啟過的線的設定

                // 處理隱藏的線
                foreach (LineRenderableSeriesViewModel seriesItem in ChartSeries)
                {
                    // Visible lines are removed from the hidden list and hidden lines are added
                    // once, while names not on the chart keep their stored state.
                    if (seriesItem.IsVisible)
                    {
                        int index = arrHiddenLine.IndexOf(seriesItem.DataSeries.SeriesName);
                        if (index != -1)
                        {
                            arrHiddenLine.RemoveAt(index);
                        }
                    }
                    else
                    {
                        if (!arrHiddenLine.Contains(seriesItem.DataSeries.SeriesName))
                        {
                            arrHiddenLine.Add(seriesItem.DataSeries.SeriesName);
                        }
                    }
                }

                // The keys match those read by SetSetting, which turns each value back into a
                // string with ToString.
                objDataObject.SetData("HideLine", string.Join(";", arrHiddenLine));
                objDataObject.SetData("ColorList", m_objColorManager.GetColorList());
                objDataObject.SetData("ShowEmptyData", ShowEmptyData);
                objDataObject.SetData("ChartPeriod", ChartPeriod);
                objDataObject.SetData("IsPercentageMode", IsPercentageMode);
                objDataObject.SetData("IsOneDayMode", IsOneDayMode);
                return objDataObject;
            }
            catch (Exception ex)
            {
                WriteLog($"GetSetting() {ex}", true);
            }
            // Null is returned only when building the data throws.
            return null;
        }

        /// <summary>
        /// 設定檔專用
        /// </summary>
        /// <param name="objData"></param>
        public void SetSetting(DataObject objData)
        {
            try
            {
                string strColorList = objData.GetData("ColorList").ToString();
                string strHideLine = objData.GetData("HideLine").ToString();
                string strShowEmptyData = objData.GetData("ShowEmptyData").ToString();
                string strChartPeriod = objData.GetData("ChartPeriod").ToString();
                string strIsPercentageMode = objData.GetData("IsPercentageMode").ToString();
                string strIsOneDayMode = objData.GetData("IsOneDayMode").ToString();

                // Colors and the hidden-line list are only stored here. They take effect when
                // MonthUpdated builds the selector items with this color manager and then calls
                // RestoreHideLine.
                m_objColorManager.SetColorList(strColorList);
                m_objRestoreSettingHideLine = strHideLine;
                // A stored bool turns into "True" or "False" through ToString, which is why the
                // text is compared here.
                if (strShowEmptyData == "True")
                {
                    ShowEmptyData = true;                   // 如果原本是false，照原本設定，使用SetPropery才可以使的ShowEmptyData觸發事件，否則資料沒有補齊
                }
                else
                {
                    ShowEmptyData = false;
                }
                // Applied through the properties in this order: the period rebuckets data,
                // percentage mode swaps labels and blanks lines, and one-day mode blanks lines.
                // Each step is skipped when its value is unchanged.
                ChartPeriod = Convert.ToInt32(strChartPeriod);
                IsPercentageMode = Convert.ToBoolean(strIsPercentageMode);
                IsOneDayMode = Convert.ToBoolean(strIsOneDayMode);
            }
            catch (Exception ex)
            {
                WriteLog($"SetSetting() {ex}", true);
            }
        }

        /// <summary>
        /// 恢復設定檔的隱藏線
        /// </summary>
        private void RestoreHideLine()
        {
            try
            {
                // Hides selector items whose names are in the stored list. Items not listed keep
                // their current visibility, so this only hides lines and never shows them.
                if (!string.IsNullOrEmpty(m_objRestoreSettingHideLine))
                {
                    List<string> arrHideLine = m_objRestoreSettingHideLine.Split(';').ToList();
                    foreach (ChartLineControlViewModel viewModel in SelectorItem)
                    {
                        if (arrHideLine.Contains(viewModel.Name))
                        {
                            viewModel.SetLineVisible(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"RestoreHideLine() {ex}", true);
            }
        }
        #endregion.

        #region SciChart.
        /// <summary>
        /// 取得當下Chart最大數量
        /// </summary>
        /// <returns></returns>
        private int GetMaxSeriesCount()
        {
            // 取得目前最大的數量
            int iCurrentMaxCount = 0;
            // The longest series sets the data length used for the window limits; with no series
            // the result is 0.
            foreach (LineRenderableSeriesViewModel seriesItem in ChartSeries)
            {
                if (iCurrentMaxCount < seriesItem.DataSeries.Count)
                {
                    iCurrentMaxCount = seriesItem.DataSeries.Count;
                }
            }
            return iCurrentMaxCount;
        }

        /// <summary>
        /// AdjustSciChartVisibleRange
        /// </summary>
        /// <param name="iNewMin"></param>
        /// <param name="iNewMax"></param>
        private void AdjustSciChartVisibleRange(int iNewMin, int iNewMax)
        {
            try
            {
                int iCurrentVMin = iNewMin;
                int iCurrentVMax = iNewMax;
                int iCurrentVisibleRange = iNewMax - iNewMin;
                int iCurrentMaxCount = GetMaxSeriesCount();
                // Any scroll away from index 0 leaves one-day mode, and that setter blanks all
                // lines for recalculation.
                if (iNewMin != 0)
                {
                    IsOneDayMode = false;
                }

                // A request narrower than 30 points only moves Min. When Min is 0, Max is forced
                // to 30; otherwise Max keeps its old value, and no recalculation runs in this
                // branch. Example: ExtendChart with 10 points asks for 0..12 and gets 0..30.
                if ((iNewMax - iNewMin) < m_iMinVisibleRange)
                {
                    m_objModel.VisibleRange.Min = iNewMin;

                    // 如果是1日模式要特別判斷
                    if (iNewMin == 0)
                    {
                        m_objModel.VisibleRange.Max = m_iMinVisibleRange;
                    }
                    return;
                }

                // Short data still allows a 30-point window.
                if (iCurrentMaxCount < m_iMinVisibleRange)
                {
                    iCurrentMaxCount = m_iMinVisibleRange;
                }

                // A request is accepted only when its right edge stays within the data length plus
                // 20% of the requested width. Example: with 100 points, a 50..150 request gives a
                // threshold of 100 + 20 = 120, so the request is dropped and the old window stays.
                int iMaxThreshold = iCurrentMaxCount + Convert.ToInt32(iCurrentVisibleRange * 0.2);
                if (iCurrentVMax <= iMaxThreshold)
                {
                    m_objModel.VisibleRange.Min = iCurrentVMin;
                    m_objModel.VisibleRange.Max = iCurrentVMax;
                    // The lines are recalculated only after a change is accepted, since the
                    // percentage base depends on Min.
                    CalculateChartLine();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"AdjustSciChartVisibleRange() {ex}", true);
            }
        }

        /// <summary>
        /// 依據視覺可視範圍，重新計算每個Series
        /// </summary>
        private void CalculateChartLine()
        {
            try
            {
                // Uses the same lock as DrawLine and the period rebuild, so series are not
                // refilled while points are being appended.
                lock (m_mapDataSeries)
                {
                    if (IsPercentageMode)
                    {
                        ProcessPercentageData();
                    }
                    else
                    {
                        ProcessRawData();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"CalculateChartLine() {ex}", true);
            }
        }

        /// <summary>
        /// Writes each line's values as a percent change from a base value, rounded to two places.
        /// Example: a base of 20 and a bucket value of 21.5 give (21.5 - 20) / 20 * 100 = 7.5. A
        /// base of 0 gives 0 for every point.
        /// </summary>
        private void ProcessPercentageData()
        {
            try
            {
                foreach (LineRenderableSeriesViewModel viewModel in ChartSeries)
                {
                    XyDataSeries<DateTime, double> objDataSeries = viewModel.DataSeries as XyDataSeries<DateTime, double>;
                    // Series names are display months; they are mapped back to the symbol that
                    // keys the data maps.
                    string strSymbol = m_mapUnderlyingF[objDataSeries.SeriesName];
                    List<KeyValuePair<DateTime, double>> arrData = m_mapProcessedData[strSymbol].ToList();
                    double dBaseValue = 0;
                    int iStartTimeIndex, iEndTimeIndex;
                    // In one-day mode the base is the first bucket's value, and the loop resumes
                    // from the latest point already filled. Earlier points keep their values until
                    // ClearAllLines blanks them.
                    if (IsOneDayMode)
                    {
                        iStartTimeIndex = 0;
                        iEndTimeIndex = arrData.Count - 1;

                        // 使用七日模式，會造成此處EndIndex = 0，且第一筆不等於0,為了避免EndIndex = 0，造成第一筆出現-∞，造此特別補償漲跌幅
                        if (iEndTimeIndex > 0)
                        {
                            dBaseValue = arrData[0].Value;

                            // 如果第一筆為NaN的時候，要取得終點的Index，使用倒序找法
                            for (int i = iEndTimeIndex; i >= 0; i--)
                            {
                                if (!objDataSeries.YValues[i].IsNaN())
                                {
                                    iStartTimeIndex = i;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With one bucket the end is 0 and the base stays 0, so that point
                            // draws as 0. With no buckets nothing is drawn.
                            iEndTimeIndex = 0;
                        }
                    }
                    else
                    {
                        // Outside one-day mode, the whole visible window from Min to Max is
                        // recomputed on every call.
                        iStartTimeIndex = m_objModel.VisibleRange.Min;
                        iEndTimeIndex = m_objModel.VisibleRange.Max;
                        // Outside one-day mode the base is the value at the left edge of the
                        // window, so that point reads 0% and the rest are relative to it. Nothing
                        // is drawn if Min is past the end of the data.
                        if (iStartTimeIndex < arrData.Count)
                        {
                            dBaseValue = arrData[iStartTimeIndex].Value;
                        }
                    }

                    if (iStartTimeIndex < arrData.Count)
                    {
                        for (int i = iStartTimeIndex; i <= iEndTimeIndex; i++)
                        {
                            // Max can run past the data, because the window extends 20% beyond it.
                            if (arrData.Count <= i)
                            {
                                break;
                            }

                            double dDiffValue;
                            if (dBaseValue != 0)
                            {
                                dDiffValue = (arrData[i].Value - dBaseValue) / dBaseValue * 100;
                            }
                            else
                            {
                                dDiffValue = 0;
                            }
                            // AwayFromZero rounds 0.125 to 0.13, where the default banker's
                            // rounding would give 0.12.
                            dDiffValue = Math.Round(dDiffValue, 2, MidpointRounding.AwayFromZero);
                            // Update matches by X value, so the bucket's time must already exist
                            // on the series as a placeholder from DrawLine.
                            objDataSeries.Update(arrData[i].Key, dDiffValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ProcessPercentageData() {ex}", true);
            }
        }

        /// <summary>
        /// Copies raw bucket values onto the series, starting at the last point that already holds
        /// a number and running to the end. That point is rewritten because its bucket may have
        /// changed. After ClearAllLines every point is NaN, so the start falls back to 0 and the
        /// whole line is redrawn.
        /// </summary>
        private void ProcessRawData()
        {
            try
            {
                foreach (LineRenderableSeriesViewModel viewModel in ChartSeries)
                {
                    XyDataSeries<DateTime, double> objDataSeries = viewModel.DataSeries as XyDataSeries<DateTime, double>;
                    string strSymbol = m_mapUnderlyingF[objDataSeries.SeriesName];
                    List<KeyValuePair<DateTime, double>> arrData = m_mapProcessedData[strSymbol].ToList();

                    // 找到起點位置
                    int iStartTimeIndex = 0;
                    for (int i = objDataSeries.Count - 1; i >= 0; i--)
                    {
                        if (!objDataSeries.YValues[i].IsNaN())
                        {
                            iStartTimeIndex = i;
                            break;
                        }
                    }

                    if (iStartTimeIndex < arrData.Count)
                    {
                        for (int i = iStartTimeIndex; i < arrData.Count; i++)
                        {
                            objDataSeries.Update(arrData[i].Key, arrData[i].Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ProcessRawData() {ex}", true);
            }
        }

        /// <summary>
        /// 繪製圖表線段
        /// </summary>
        /// <param name="strSymbol">SciChart上的合約</param>
        /// <param name="objTime">時間</param>
        /// <param name="dValue">(未調整)：IV，(調整後) 0為基底</param>
        private void DrawLine(string strSymbol, DateTime objTime, double dValue)
        {
            try
            {
                lock (m_mapDataSeries)
                {
                    // Times outside the trading sessions are dropped before they touch any map.
                    if (!CanDraw(objTime))
                    {
                        return;
                    }

                    // Only symbols whose series was created by MonthUpdated are drawn; other
                    // symbols are ignored.
                    if (m_mapDataSeries.ContainsKey(strSymbol))
                    {
                        XyDataSeries<DateTime, double> objDataSeries = m_mapDataSeries[strSymbol];
                        SortedDictionary<DateTime, double> arrSourceData = m_mapSourceData[strSymbol];
                        SortedDictionary<DateTime, double> arrAdjustData = m_mapProcessedData[strSymbol];

                        // The raw value is kept under its exact time before bucketing, for later
                        // period rebuilds.
                        arrSourceData[objTime] = dValue;
                        objTime = AdjustPeriodTime(objTime);
                        // A new bucket gets a NaN placeholder point, and CalculateChartLine writes
                        // its real value later. A repeated bucket only overwrites the stored
                        // value, so the last tick in a period wins.
                        if (!arrAdjustData.ContainsKey(objTime))
                        {
                            objDataSeries.Append(objTime, double.NaN);
                        }
                        arrAdjustData[objTime] = dValue;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"DrawLine() {ex}", true);
            }
        }

        /// <summary>
        /// 依據週期設定，調整時間
        /// </summary>
        /// <param name="objTime"></param>
        /// <returns></returns>
        private DateTime AdjustPeriodTime(DateTime objTime)
        {
            // Rounds up to the next multiple of ChartPeriod seconds, even when the time is already
            // on one. Example with period 5: :12 becomes :15, :10 becomes :15, and :58 becomes :00
            // of the next minute. Period 1 leaves the time unchanged.
            int iTargetSecond = objTime.Second;
            if (ChartPeriod != 1)
            {
                iTargetSecond = (objTime.Second / ChartPeriod + 1) * ChartPeriod;
            }
            int iDiffSecond = (iTargetSecond - objTime.Second);
            DateTime adjustTime = objTime.AddSeconds(iDiffSecond);

            // If rounding lands outside the sessions, for example past a close, the unrounded time
            // is kept instead.
            if (CanDraw(adjustTime))
            {
                return adjustTime;
            }
            return objTime;
        }

        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            try
            {
                WriteLog($"Dispose()");
                // Set first so the Greeks loop exits on its next check.
                m_bIsDisposed = true;
                m_objQuoteService.OnHistoryTickData -= OnHistoryTickData;
                m_objQuoteService.OnGreeksData -= OnGreeksData;
                UnsubAllHistoryTick();
                UnsubAllGreeks();
                m_mapSourceData.Clear();
                m_mapProcessedData.Clear();
                m_mapDataSeries.Clear();
                m_mapLastDrawTime.Clear();
                // ResetData clears the bound collections through Application.Current's dispatcher,
                // so disposal waits for the UI thread.
                ResetData();
                // Only these two platforms were subscribed in Initial. The null-conditional covers
                // the case where Initial returned early.
                m_objProductExpirationSelectionChangedEventPlatform?.Unsubscribe(MonthUpdated);
                m_objVolatilityCurveGraphLineColorChangedEventPlatform?.Unsubscribe(OnVolatilityCurveGraphLineColorChanged);
            }
            catch (Exception ex)
            {
                WriteLog($"Dispose() {ex}", true);
            }
        }
        #endregion.

        #region ViewModel Event Handler.
        /// <summary>
        /// 重置資料
        /// </summary>
        private void ResetData()
        {
            try
            {
                // Clears only the per-display state. The data maps and the series dictionary
                // survive, so MonthUpdated can reattach existing series to new lines.
                m_mapAnnotations.Clear();
                m_arrDisplaySymbol.Clear();
                m_objLastMaxTime = null;

                // The loading flag stays set until UpdateLoadingBar finds every displayed symbol
                // restored.
                IsLoading = true;
                lock (m_objModel.VisibleRange)
                {
                    m_objModel.VisibleRange = new IndexRange(0, m_iMinVisibleRange);
                }
                // Invoke blocks until the UI thread has cleared the bound collections.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        ChartSeries.Clear();
                        SelectorItem.Clear();
                        Annotations.Clear();
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"ResetData() {ex}", true);
                    }
                });
            }
            catch (Exception ex)
            {
                WriteLog($"ResetData() {ex}", true);
            }
        }

        /// <summary>
        /// 刷新週期性
        /// </summary>
        private void OnChartPeriodChanged()
        {
            try
            {
                WriteLog($"OnChartPeriodChanged()");

                lock (m_mapDataSeries)
                {
                    // Rebuilds every symbol's buckets and placeholders from the raw source data
                    // under the new period. All series points become NaN again; ExtendChart then
                    // refits the window, which runs CalculateChartLine when the range is accepted.
                    foreach (KeyValuePair<string, XyDataSeries<DateTime, double>> viewModel in m_mapDataSeries)
                    {
                        List<KeyValuePair<DateTime, double>> arrOldPair = m_mapSourceData[viewModel.Key].ToList();
                        SortedDictionary<DateTime, double> objNewSource = m_mapProcessedData[viewModel.Key];

                        objNewSource.Clear();
                        viewModel.Value.Clear();
                        for (int i = 0; i < arrOldPair.Count; i++)
                        {
                            DateTime objLastTime = AdjustPeriodTime(arrOldPair[i].Key);
                            if (!objNewSource.ContainsKey(objLastTime))
                            {
                                viewModel.Value.Append(objLastTime, double.NaN);
                            }
                            // When several raw ticks fall in one bucket, the bucket keeps the
                            // value of the latest, as it does in DrawLine.
                            objNewSource[objLastTime] = arrOldPair[i].Value;
                        }
                    }
                }

                ExtendChart();
            }
            catch (Exception ex)
            {
                WriteLog($"OnChartPeriodChanged() {ex}", true);
            }
        }

        /// <summary>
        /// 刷新時間
        /// 如果圖表內存在合約，刷新圖表內的資料。如果不存在則新增
        /// </summary>
        /// <param name="obj"></param>
        private void MonthUpdated(object obj)
        {
            WriteLog($"MonthUpdated()");

            ChartHistoryUpdateArgs args;
            if ((args = obj as ChartHistoryUpdateArgs) != null)
            {
                List<string> arrMonth = args.DisplayMonth;
                // Round-trips the settings so the current hidden lines are captured into the
                // restore string before ResetData clears the series. Properties that are unchanged
                // do not fire their side effects.
                SetSetting(GetSetting());
                m_objOldArg = args;
                ResetData();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        for (int i = 0; i < arrMonth.Count; i++)
                        {
                            LineRenderableSeriesViewModel viewModel = new LineRenderableSeriesViewModel();
                            XyDataSeries<DateTime, double> objDateSeries;

                            ChartLineControlViewModel selectorViewModel = new ChartLineControlViewModel();
                            AxisMarkerAnnotationViewModel objAnno = new AxisMarkerAnnotationViewModel();

                            string strCorrespondSymbol = m_mapUnderlyingF[arrMonth[i]];
                            lock (m_mapDataSeries)
                            {
                                // An existing series and its data maps are reused, so history
                                // already loaded for a symbol survives reselection.
                                if (!m_mapDataSeries.ContainsKey(strCorrespondSymbol))
                                {
                                    m_mapDataSeries[strCorrespondSymbol] = new XyDataSeries<DateTime, double>();
                                }
                                objDateSeries = m_mapDataSeries[strCorrespondSymbol];
                                if (!m_mapSourceData.ContainsKey(strCorrespondSymbol))
                                {
                                    m_mapSourceData[strCorrespondSymbol] = new SortedDictionary<DateTime, double>();
                                }
                                if (!m_mapProcessedData.ContainsKey(strCorrespondSymbol))
                                {
                                    m_mapProcessedData[strCorrespondSymbol] = new SortedDictionary<DateTime, double>();
                                }
                            }

                            viewModel.DataSeries = objDateSeries;
                            // The series name is the display month; later lookups map it back
                            // through m_mapUnderlyingF.
                            objDateSeries.SeriesName = arrMonth[i];
                            ChartSeries.Add(viewModel);
                            m_mapAnnotations[arrMonth[i]] = objAnno;
                            Annotations.Add(objAnno);
                            m_arrDisplaySymbol.Add(strCorrespondSymbol);

                            // History is requested only when the Greeks subscription is new, so a
                            // symbol that is already subscribed is not backfilled again.
                            if (SubGreeks(strCorrespondSymbol))                                             //圖上顯示的標的物
                            {
                                SubHistoryTick(strCorrespondSymbol);
                            }

                            selectorViewModel.Initial(m_strVarietyNameCode, arrMonth[i], m_objColorManager, i, true, viewModel, false, objAnno);
                            // Color edits in the selector are pushed to the shared color table by
                            // ATMColorChanged.
                            selectorViewModel.ColorChanged += ATMColorChanged;
                            SelectorItem.Add(selectorViewModel);
                        }

                        // Runs after all selector items exist, since it hides lines by selector
                        // name.
                        RestoreHideLine();
                        UpdateLineColor();
                        // Also called here, so loading ends at once when every displayed symbol
                        // was already restored earlier.
                        UpdateLoadingBar();
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"MonthUpdated() {ex}", true);
                    }
                });
            }
        }
        #endregion.

        #region Color.
        /// <summary>
        /// 將所有維護可視線段的顏色給GlobalFunction
        /// </summary>
        private void UpdateLineColor()
        {
            // Removes every shared entry for this variety, including lines that are no longer
            // displayed. It then writes the current selector colors under 'variety-name' keys and
            // notifies listeners.
            List<string> arrDelKey = new List<string>();
            foreach (KeyValuePair<string, Color> colorPair in GlobalFunction.LineColor)
            {
                if (colorPair.Key.Split('-')[0] == m_strVarietyNameCode)
                {
                    arrDelKey.Add(colorPair.Key);
                }
            }
            foreach (string key in arrDelKey)
            {
                GlobalFunction.LineColor.Remove(key);
            }

            foreach (ChartLineControlViewModel viewModel in SelectorItem)
            {
                string strKey = $"{m_strVarietyNameCode}-{viewModel.Name}";
                GlobalFunction.LineColor[strKey] = viewModel.LineColor.Color;
            }
            m_objATMLineColorChangedEventPlatform.Publish();
        }

        /// <summary>
        /// ATM線圖線段顏色更動
        /// </summary>
        private void ATMColorChanged(string strName, Color daColor)
        {
            // Updates one entry without clearing the others, then notifies the same listeners as
            // UpdateLineColor.
            string strKey = $"{m_strVarietyNameCode}-{strName}";
            GlobalFunction.LineColor[strKey] = daColor;
            m_objATMLineColorChangedEventPlatform.Publish();
        }

        /// <summary>
        /// 外部波動率曲線圖通知線顏色更動
        /// </summary>
        /// <param name="obj"></param>
        private void OnVolatilityCurveGraphLineColorChanged(object obj)
        {
            // Runs on the UI thread because it changes selector colors. Only names present in the
            // shared table are updated.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (ChartLineControlViewModel viewModel in SelectorItem)
                    {
                        string strKey = $"{m_strVarietyNameCode}-{viewModel.Name}";
                        if (GlobalFunction.LineColor.ContainsKey(strKey))
                        {
                            viewModel.SetLineColor(GlobalFunction.LineColor[strKey]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"OnVolatilityCurveGraphLineColorChanged() {ex}", true);
                }
            });
        }
        #endregion.

        #region Quote.
        private bool SubGreeks(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"SubGreeks() Symbol is empty");
                    return false;
                }
                // Returns true only for a new subscription. An empty symbol, or one already in the
                // list, gives false, and MonthUpdated uses that result to decide whether to
                // request history.
                if (!m_arrSubGreeks.Contains(strSymbol))
                {
                    m_arrSubGreeks.Add(strSymbol);
                    m_objQuoteService.SubGreeks(strSymbol, "Volatility");
                    WriteLog($"SubGreeks() {strSymbol}");

                    return true;
                }
                WriteLog($"SubGreeks() is subscribed symbol:{strSymbol}");   
            }
            catch (Exception ex)
            {
                WriteLog($"SubGreeks() {ex}", true);
            }
            return false;
        }

        private void UnsubAllGreeks()
        {
            try
            {
                for (int i = 0; i < m_arrSubGreeks.Count; i++)
                {
                    m_objQuoteService.UnSubGreeks(m_arrSubGreeks[i], "Volatility");
                    WriteLog($"UnsubAllGreeks() {m_arrSubGreeks[i]}");
                    // RemoveAt(i--) followed by the loop's i++ keeps i at 0, so each pass
                    // unsubscribes and removes the head until the list is empty.
                    m_arrSubGreeks.RemoveAt(i--);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnsubAllGreeks() {ex}", true);
            }
        }

        private bool SubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"SubHistoryTick() Symbol is empty");
                    return false;
                }
                // As with SubGreeks, true is returned only when the symbol is newly added.
                if (!m_arrSubHistoryQuote.Contains(strSymbol))
                {
                    m_arrSubHistoryQuote.Add(strSymbol);
                    m_objQuoteService.SubHistoryTick(strSymbol, 0, 0, "Volatility");            // 漲跌幅為0，單位為Tick
                    WriteLog($"SubHistoryTick() {strSymbol}");
                    return true;
                }
                WriteLog($"SubHistoryTick() is subscribed symbol:{strSymbol}");
            }
            catch (Exception ex)
            {
                WriteLog($"SubHistoryTick() {ex}", true);
            }
            return false;
        }

        /// <summary>
        /// 此函式會被呼叫兩次，分別為OnHistoryTickData跟ProcessGreeksData。==> 失敗
        /// 新情況，採用User實際遭遇的情況，Stop Server後，可以續接上最後時間，不會被Unsub
        /// 因為OnHistoryTickData只會執行最後Tick的時間，接著OnGreekData會執行第一筆Greek(會比最後Tick還要晚)，等兩邊都呼叫後再Unsub(ProcessGreeksData)
        /// </summary>
        /// <param name="strSymbol"></param>
        private void UnsubHistoryTick(string strSymbol)
        {
            try
            {
                // Uses the same lock as the backfill in OnHistoryTickData and the bulk
                // unsubscribe, so the list does not change during a restore.
                lock (m_arrSubHistoryQuote)
                {
                    if (string.IsNullOrEmpty(strSymbol))
                    {
                        WriteLog($"UnsubHistoryTick() Symbol is empty");
                        return;
                    }
                    int index = m_arrSubHistoryQuote.IndexOf(strSymbol);
                    if (index != -1)
                    {
                        m_arrSubHistoryQuote.RemoveAt(index);
                        m_objQuoteService.UnSubHistoryTick(strSymbol, 0, 0, "Volatility");
                        WriteLog($"UnsubHistoryTick() {strSymbol}");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnsubHistoryTick() {ex}", true);
            }
        }

        private void UnsubAllHistoryTick()
        {
            try
            {
                lock (m_arrSubHistoryQuote)
                {
                    // The iterator's i-- and i++ cancel out, so i stays 0 and each pass removes
                    // the first entry until the list is empty.
                    for (int i = 0; i < m_arrSubHistoryQuote.Count; i--, i++)
                    {
                        m_objQuoteService.UnSubHistoryTick(m_arrSubHistoryQuote[i], 0, 0, "Volatility");
                        WriteLog($"UnsubAllHistoryTick() {m_arrSubHistoryQuote[i]}");
                        m_arrSubHistoryQuote.RemoveAt(i);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnsubAllHistoryTick() {ex}", true);
            }
        }

        /// <summary>
        /// 接收OnHistoryTick的Start → End的SOP，欠缺的時間補0 → 正分秒補足
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <param name="iStartTime"></param>
        /// <param name="iEndTime"></param>
        /// <param name="iItemCount"></param>
        private void OnHistoryTickData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            try
            {
                // Symbols already unsubscribed after their restore fail the Contains check, so
                // late callbacks for them are dropped.
                if (!m_arrSubHistoryQuote.Contains(strSymbol) || iStartTime != 0 || iEndTime != 0)
                {
                    //不是選擇權或是不是取(0、0)的資料，不處理
                    return;
                }
                WriteLog($"OnHistoryTickData() Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}");

                if (iItemCount == -1)
                {
                    // iItemCount == -1 是連線後第一筆，不做處理
                    return;
                }

                // Each symbol is backfilled once; m_arrRestoreComplete is cleared only by
                // OnShowEmptyDataClick.
                if (m_arrRestoreComplete.Contains(strSymbol))
                {
                    WriteLog($"had been restored");
                    return;
                }
                
                lock (m_arrSubHistoryQuote)
                {
                    DateTime dtLastTime;
                    // Gap padding starts from the first session's open, so the first tick is
                    // padded back to the open.
                    if (m_arrTradingTimeInfo.Count == 0)
                    {
                        dtLastTime = DateTime.Now;
                        WriteLog($"OnHistoryTickData() TradingTime error!!");
                    }
                    else
                    {
                        dtLastTime = m_arrTradingTimeInfo[0].OpenTime;
                    }

                    // Items are read by index from the quote service. Each one is padded from the
                    // previous tick's time and then drawn.
                    for (int i = 0; i < iItemCount; i++)
                    {
                        HistoryTickData data = m_objQuoteService.GetHistoryTickData(strSymbol, 0, 0, i);
                        if (data != null)
                        {
                            if (!GlobalFunction.GetLocalTime(data.Date, data.Time, out DateTime dtTempTime))
                            {
                                WriteLog($"OnHistoryTickData() time error!! TradingDay:{data.Date}, TradingHours:{data.Time}");
                                continue;
                            }

                            if (VolCurveManagerModule.m_bIsDebugMode)
                            {
                                WriteLog($"OnHistoryTickData() [{strSymbol}] Date:{data.Date}, Time:{data.Time}, IV:{data.VolatilityString}, PIV:{data.PreImpVolString}");
                            }

                            // A '-' leaves NaN, which draws as a gap.
                            double dbIV = double.NaN, dbPIV = double.NaN;
                            if (data.VolatilityString != "-")
                            {
                                dbIV = Double.Parse(data.VolatilityString);
                            }
                            if (data.PreImpVolString != "-")
                            {
                                dbPIV = Double.Parse(data.PreImpVolString);
                            }

                            if (i == 0)
                            {
                                // 因為在實際開盤時間前可能會有結算Tick，但如果狀態是SCHOU，IV/PIV會是"-"
                                //不補IV，只補PIV
                                ReplenishTime(strSymbol, dtTempTime, dbPIV, dtLastTime);
                            }
                            else
                            {
                                ReplenishTime(strSymbol, dtTempTime, dbIV, dtLastTime);
                            }

                            // IV/PIV可能會是"-"，這時要繪製空白線段
                            DrawLine(strSymbol, dtTempTime, dbIV);
                            // The next item's padding starts from this tick.
                            dtLastTime = dtTempTime;
                        }
                        else
                        {
                            WriteLog($"OnHistoryTickData() is null. symbol:{strSymbol}, {i}");
                        }
                    }

                    // Marking the symbol complete releases the Greeks loop, which waits for this
                    // before drawing the symbol's live data.
                    m_arrRestoreComplete.Add(strSymbol);
                }
                UpdateLoadingBar();
                // The history subscription is dropped once the symbol is backfilled; live updates
                // continue through the Greeks subscription.
                UnsubHistoryTick(strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"OnHistoryTickData() {ex}", true);
            }
        }

        /// <summary>
        /// 更新ATM圖上各商品的Loading條
        /// </summary>
        private void UpdateLoadingBar()
        {
            // Returns at the first displayed symbol not yet restored. Loading ends and the window
            // refits to all data only when every symbol is restored, or when none is displayed.
            // Example: with A and B displayed and only A restored, IsLoading stays true.
            for (int j = 0; j < m_arrDisplaySymbol.Count; j++)
            {
                bool isFinish = false;
                for (int k = 0; k < m_arrRestoreComplete.Count; k++)
                {
                    if (m_arrDisplaySymbol[j] == m_arrRestoreComplete[k])
                    {
                        isFinish = true;
                        break;
                    }
                }
                if (!isFinish)
                {
                    return;
                }
            }
            IsLoading = false;
            ExtendChart();
        }

        /// <summary>
        /// 補足至收盤時間
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <param name="dtTime"></param>
        /// <param name="dValue"></param>
        private void ReplenishTime(string strSymbol, DateTime dtTime, double dValue, DateTime? dtCustomLastDrawTime = null)
        {
            try
            {
                lock (m_mapLastDrawTime)
                {
                    DateTime dtLastDrawTime;
                    // The starting time is chosen in this order: the caller's time, then this
                    // symbol's last drawn time, then the first session's open, then the current
                    // time if there are no sessions.
                    if (dtCustomLastDrawTime != null)
                    {
                        dtLastDrawTime = dtCustomLastDrawTime.Value;
                    }
                    else if (m_mapLastDrawTime.ContainsKey(strSymbol))
                    {
                        dtLastDrawTime = m_mapLastDrawTime[strSymbol];
                    }
                    else if(m_arrTradingTimeInfo.Count == 0)
                    {
                        dtLastDrawTime = DateTime.Now;
                        WriteLog($"ReplenishTime() TradingTime error!!");
                    }
                    else
                    {
                        dtLastDrawTime = m_arrTradingTimeInfo[0].OpenTime;
                    }

                    // Fills each whole second after the start and before dtTime with dValue.
                    // Example: a start of 09:00:00 and a tick at 09:00:04 draw 09:00:01, :02 and
                    // :03; the caller draws the tick itself.
                    if ((dtTime - dtLastDrawTime).TotalSeconds > 1)             // 兩個時間相差秒數
                    {
                        dtLastDrawTime = dtLastDrawTime.AddSeconds(1);          // 第一次補足要加1秒，避免重複
                        for (; dtLastDrawTime < dtTime; dtLastDrawTime = dtLastDrawTime.AddSeconds(1))
                        {
                            // 第一個符合條件的Symbol不需要補0，這是ATM圖X軸原始樣貌的基準
                            // 只要ShowEmptyData是True，就一定要補0
                            if (ShowEmptyData || m_mapDataSeries.Count != 1)
                            {
                                DrawLine(strSymbol, dtLastDrawTime, dValue);
                            }
                        }
                    }
                    else
                    {
                        // A gap of a second or less draws nothing here and just moves the mark to
                        // the tick.
                        dtLastDrawTime = dtTime;
                    }
                    // The next live tick pads from this stored mark.
                    m_mapLastDrawTime[strSymbol] = dtLastDrawTime;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ReplenishTime() {ex}", true);
            }
        }

        /// <summary>
        /// GreeksAPI
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <param name="objData"></param>
        private void OnGreeksData(string strSymbol, GreeksData objData)
        {
            try
            {
                // This lock pairs with the Dequeue in ProcessGreeksData.
                lock (m_arrGreeksData)
                {
                    m_arrGreeksData.Enqueue(objData);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnGreeksData() {ex}", true);
            }
        }

        private void ProcessGreeksData()
        {
            // The only consumer of the queue, running on the long-running task started in the
            // constructor until Dispose. Each item waits for its symbol's backfill, is padded and
            // drawn, may scroll the window, and updates the axis marker.
            while (!m_bIsDisposed)
            {
                try
                {
                    // SpinUntil with no timeout busy-waits until data arrives or the instance is
                    // disposed.
                    SpinWait.SpinUntil(() => m_bIsDisposed || m_arrGreeksData.Count != 0);
                    if (m_bIsDisposed)
                    {
                        break;
                    }
                    GreeksData objData;
                    lock (m_arrGreeksData)
                    {
                        objData = m_arrGreeksData.Dequeue();
                    }
                    DateTime dtTime;
                    int iPreIndex = 0;
                    double dbIV = double.NaN, dbPreIV = double.NaN;
                    string strSymbol = objData.Symbol;
                    // Holds this item, and every item queued behind it, until its symbol's history
                    // is restored or the symbol is no longer subscribed, so live data is not drawn
                    // before the backfill.
                    SpinWait.SpinUntil(() => !m_arrSubGreeks.Contains(strSymbol) || m_arrRestoreComplete.Contains(strSymbol));

                    // Items for symbols that are no longer subscribed are dropped.
                    if (m_arrSubGreeks.Contains(strSymbol))
                    {
                        if (!GlobalFunction.GetLocalTime(objData.TradingDay, objData.TradingHours, out dtTime))
                        {
                            WriteLog($"OnGreeksData() time error!! TradingDay:{objData.TradingDay}, TradingHours:{objData.TradingHours}");
                            continue;
                        }

                        if (VolCurveManagerModule.m_bIsDebugMode)
                        {
                            WriteLog($"ProcessGreeksData() [{strSymbol}] Date:{objData.TradingDay}, Time:{objData.TradingHours}, IV:{objData.VolatilityString}, PIV:{objData.PreVolatilityString}");
                        }

                        if (objData.VolatilityString != "-")
                        {
                            dbIV = Double.Parse(objData.VolatilityString);
                        }
                        if (objData.PreVolatilityString != "-")
                        {
                            dbPreIV = Double.Parse(objData.PreVolatilityString);
                        }

                        // With a prior draw mark, iPreIndex is the number of points the window
                        // moves: the seconds component (TimeSpan.Seconds, 0 to 59) of the bucketed
                        // time difference, divided by the period and floored at 0. Example: with
                        // period 5, a last mark of 09:00:03 and a new tick at 09:00:12 bucket to
                        // :05 and :15, giving 10 / 5 = 2.
                        if (m_mapLastDrawTime.ContainsKey(strSymbol))
                        {
                            DateTime dtNewTime = AdjustPeriodTime(dtTime);
                            DateTime dtOldTime = AdjustPeriodTime(m_mapLastDrawTime[strSymbol]);
                            TimeSpan tsTimeDiff = dtNewTime - dtOldTime;
                            iPreIndex = tsTimeDiff.Seconds;
                            iPreIndex /= ChartPeriod;
                            iPreIndex = iPreIndex < 0 ? 0 : iPreIndex;
                            ReplenishTime(strSymbol, dtTime, dbIV);
                        }
                        else
                        {
                            // Without a draw mark, padding from the session open uses the
                            // PreVolatility value.
                            ReplenishTime(strSymbol, dtTime, dbPreIV);
                        }

                        DrawLine(strSymbol, dtTime, dbIV);

                        // Auto-scrolls only when the data end lies inside the window or within 5
                        // points past its right edge. A tick no newer than the last one that
                        // scrolled reassigns the same range, which still recalculates the lines.
                        // When the data end is outside this band, nothing is recalculated here.
                        int iCurrentMaxCount = GetMaxSeriesCount();
                        if (m_objModel.VisibleRange.Min < iCurrentMaxCount && iCurrentMaxCount < (m_objModel.VisibleRange.Max + 5))
                        {
                            lock (m_objModel.VisibleRange)
                            {
                                if (m_objLastMaxTime == null || dtTime > m_objLastMaxTime)
                                {
                                    // Below 30 points the window stays at 0..30. Otherwise both
                                    // edges shift by iPreIndex, except that one-day mode keeps Min
                                    // at 0, so the window widens.
                                    if (iCurrentMaxCount < m_iMinVisibleRange)
                                    {
                                        VisibleRange = RangeFactory.NewRange(typeof(IndexRange), 0, m_iMinVisibleRange);
                                    }
                                    else
                                    {
                                        VisibleRange = RangeFactory.NewRange(typeof(IndexRange), IsOneDayMode ? 0 : m_objModel.VisibleRange.Min + iPreIndex, m_objModel.VisibleRange.Max + iPreIndex);
                                    }
                                    m_objLastMaxTime = dtTime;
                                }
                                else
                                {
                                    VisibleRange = RangeFactory.NewRange(typeof(IndexRange), m_objModel.VisibleRange.Min, m_objModel.VisibleRange.Max);
                                }
                            }
                        }

                        // 處理SetAnnotation
                        if (m_mapDataSeries.ContainsKey(strSymbol))
                        {
                            // The continue moves on to the next queued item; the data is already
                            // drawn, and only the marker update is skipped.
                            if (!m_bIsMouseLeave)
                            {
                                // 如果使用者正好在操作Chart，就不要浪費時間做註記
                                continue;
                            }

                            TCoreSymbolInfo tCoreInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                            if (m_mapDataSeries[strSymbol].Count != 0)
                            {
                                // The marker takes the series' last point, which stays NaN until a
                                // recalculation fills it, and ChangeAnnotation ignores NaN values.
                                ChangeAnnotation(GlobalFunction.ConvertMonthToDisplay(tCoreInfo.Month), m_mapDataSeries[strSymbol].YValues[m_mapDataSeries[strSymbol].Count - 1]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"ProcessGreeksData() {ex}", true);
                }
            }
        }
        #endregion.

        /// <summary>
        /// 點擊ChartSeries後發布事件給波動率曲線圖
        /// </summary>
        /// <param name="objTime"></param>
        public void OnChartClick(DateTime objTime)
        {
            // Publishes a time-mode selection for the curve view. SelectedMonth comes from the
            // last month update, so a click needs one to have arrived.
            try
            {
                ChartHistoryUpdateArgs arg = new ChartHistoryUpdateArgs();
                arg.Time = objTime;
                arg.Mode = SelectionMode.Time;
                arg.SelectedMonth = m_objOldArg.SelectedMonth;
                m_objATMChartClickEventPlatform.Publish(arg);
            }
            catch (Exception ex)
            {
                WriteLog($"OnChartClick() {ex}", true);
            }
        }

        private void ExtendChart()
        {
            // Runs on the UI thread and blocks the caller, since it reads the chart series and
            // sets the bound range.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    int iThresholdMax;
                    int iMaxCount = GetMaxSeriesCount();
                    // The window runs from 0 to the data length plus 20%. Example: 200 points give
                    // 0..240, accepted because 240 is within 200 + 48; 10 points give 0..12, which
                    // the range check widens to 0..30.
                    iThresholdMax = iMaxCount + Convert.ToInt32((iMaxCount * 0.2));
                    lock (m_objModel.VisibleRange)
                    {
                        VisibleRange = RangeFactory.NewRange(typeof(IndexRange), 0, iThresholdMax);
                    }

                    // 實踐很多次後發現，顯示上全部Line都重新計算最合適，數據主在左邊，而非最靠近時間較新的地方
                    SciChartMouseLeave();
                    WriteLog($"ExtendChart() MaxCount:{iMaxCount}");
                }
                catch (Exception ex)
                {
                    WriteLog($"ExtendChart() {ex}", true);
                }
            });
        }

        /// <summary>
        /// 是否可以繪製此時間
        /// </summary>
        /// <param name="dtTime">Local Time</param>
        /// <returns></returns>
        private bool CanDraw(DateTime dtTime)
        {
            for (int i = 0; i < m_arrTradingTimeInfo.Count; i++)
            {
                // Both session bounds are inclusive; with no sessions every time is refused.
                if (dtTime >= m_arrTradingTimeInfo[i].OpenTime && dtTime <= m_arrTradingTimeInfo[i].CloseTime)
                {
                    return true;
                }
            }
            return false;
        }

        private void ChangeAnnotation(string strMonth, double dValue)
        {
            try
            {
                // A NaN value leaves the marker at its previous value, and a month without a
                // marker is ignored.
                if (dValue.IsNaN())
                {
                    return;
                }
                if (m_mapAnnotations.ContainsKey(strMonth))
                {
                    m_mapAnnotations[strMonth].Y1 = dValue;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ChangeAnnotation() {ex}", true);
            }
        }
        
        /// <summary>
        /// 鼠標離開時調整Annotation
        /// </summary>
        public void SciChartMouseLeave()
        {
            try
            {
                m_bIsMouseLeave = true;
                // 重設所有Annotation，因為使用者游標如果最後停留在某個地方，數值上非最新的數據，Annotation那時可能設置過數值
                // 直到Quote有新資料時，才會重設那時滑鼠所在的Annotation數值
                foreach (KeyValuePair<string, XyDataSeries<DateTime, double>> viewModel in m_mapDataSeries)
                {
                    // The marker key is rebuilt from the symbol's month so that it matches the
                    // display-month keys MonthUpdated used.
                    TCoreSymbolInfo tCoreInfo = GlobalFunction.ParseTCoreSymbol(viewModel.Key);
                    List<double> arrDoubles = viewModel.Value.YValues.ToList();
                    string strKey = GlobalFunction.ConvertMonthToDisplay(tCoreInfo.Month);
                    // Walks back to the last non-NaN point; a series with no numbers leaves its
                    // marker untouched.
                    int iIndex = arrDoubles.Count - 1;
                    for (; iIndex >= 0; iIndex--)
                    {
                        if (!arrDoubles[iIndex].IsNaN())
                        {
                            break;
                        }
                    }
                    if (iIndex != -1)
                    {
                        ChangeAnnotation(strKey, arrDoubles[iIndex]);
                    }
                }
                
            }
            catch (Exception ex)
            {
                WriteLog($"SciChartMouseLeave() {ex}", true);
            }
        }

        public void SciChartMouseMove(string strMonth, double dValue)
        {
            try
            {
                // The marker follows the pointer, and the Greeks loop leaves markers alone until
                // SciChartMouseLeave resets them.
                ChangeAnnotation(strMonth, dValue);
            }
            catch (Exception ex)
            {
                WriteLog($"SciChartMouseMove() {ex}", true);
            }
        }

        public void SciChartMouseEnter()
        {
            try
            {
                // Stops the Greeks loop's marker updates while the pointer is on the chart.
                m_bIsMouseLeave = false;
            }
            catch (Exception ex)
            {
                WriteLog($"SciChartMouseEnter() {ex}", true);
            }
        }

        /// <summary>
        /// 補齊空白資料
        /// </summary>
        private void OnShowEmptyDataClick()
        {
            // The toggle itself changes no existing points. Only the rebuild below applies it, and
            // only once a month update has arrived.
            ShowEmptyData = !ShowEmptyData;
            WriteLog($"OnShowEmptyDataClick() ShowEmptyData:{ShowEmptyData}");
            if (m_objOldArg != null)
            {
                // Marks the args as a settings restore before rebuilding the chart with the
                // toggled ShowEmptyData. This matters because padding is decided only when data is
                // drawn, so the stored history is dropped and its subscriptions released; the
                // rebuild then asks for the shown symbols' history again and pads it anew.
                m_objOldArg.IsRestoreSetting = true;
                SetSetting(GetSetting());
                UnsubAllHistoryTick();
                UnsubAllGreeks();
                lock (m_mapDataSeries)
                {
                    m_mapSourceData.Clear();
                    m_mapProcessedData.Clear();
                    m_mapDataSeries.Clear();
                }
                lock (m_mapLastDrawTime)
                {
                    m_mapLastDrawTime.Clear();
                }
                lock (m_arrSubHistoryQuote)
                {
                    m_arrRestoreComplete.Clear();
                }
                MonthUpdated(m_objOldArg);
            }
        }

        public bool CanOpenMenu()
        {
            // True only while exactly one symbol series exists, which is the case where
            // ReplenishTime skips padding unless ShowEmptyData is on.
            return m_mapDataSeries.Count == 1;
        }

        private void OnNextToEnd()
        {
            try
            {
                // Keeps the window width and moves the window so Max reaches the data length plus
                // 20% of that width. Example: 300 points and a 100..200 window give a threshold of
                // 320, a shift of 120 and a new window of 220..320.
                int iNowVRange = m_objModel.VisibleRange.Max - m_objModel.VisibleRange.Min;
                int iMaxThrash = GetMaxSeriesCount() + Convert.ToInt32(iNowVRange * 0.2);
                int iPreCount = iMaxThrash - m_objModel.VisibleRange.Max;
                int iMinThrash = m_objModel.VisibleRange.Min + iPreCount;
                lock (m_objModel.VisibleRange)
                {
                    VisibleRange = RangeFactory.NewRange(typeof(IndexRange), iMinThrash, iMaxThrash);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnNextToEnd() {ex}", true);
            }
        }

        private void OnMouseInfoClick()
        {
            // Only notifies listeners for this variety; no state changes here.
            m_objATmMouseCardInfoEventPlatform.Publish();
        }
        
        private void OnPercentageModeChanged()
        {
            // Only swaps the Y label provider. The values are rescaled by the line clear and
            // recalculation that the IsPercentageMode setter runs next.
            if (IsPercentageMode)
            {
                YAxisLabelProvider = new YAxisLabelProviderPercentage();
            }
            else
            {
                YAxisLabelProvider = new YAxisLabelProviderRaw();
            }
        }
        
        private void ClearAllLines()
        {
            lock(m_mapDataSeries)
            {
                // 清除所有程式畫的線 注意Enumerable
                foreach (KeyValuePair<string, XyDataSeries<DateTime, double>> viewModel in m_mapDataSeries.ToList())
                {
                    // Blanks every point to NaN but keeps the X values. ProcessRawData and
                    // ProcessPercentageData resume from the last non-NaN point, so they then
                    // redraw from index 0.
                    for (int j = 0; j < viewModel.Value.Count; j++)
                    {
                        viewModel.Value.Update(j, double.NaN);
                    }
                }
            }
            lock(m_objModel.VisibleRange)
            {
                // Reassigning the range reruns the range check and the recalculation; in one-day
                // mode Min is reset to 0.
                VisibleRange = RangeFactory.NewRange(typeof(IndexRange), IsOneDayMode ? 0 : m_objModel.VisibleRange.Min, m_objModel.VisibleRange.Max);
            }
        }

        #region Log.
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Prefixes the variety and the class, so entries from instances for different
            // varieties can be told apart in the shared log.
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}][{nameof(ATMVolatilityGraphViewModel)}]{strMsg}", bIsException);
        }
        #endregion.
    }
}
