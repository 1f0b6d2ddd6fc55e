/*
 * Drives a SciChart line chart of per-symbol option price or volatility series for one view.
 * Initialization picks a mode, hooks quote-service events, builds an adapter and waits on
 * _ARE_ForAdapter, then creates series and toggle buttons and sets DayMode, which subscribes
 * realtime and history data. History replies fill each series to one point per trading second and,
 * once every visible series is loaded, set the period and visible range. Realtime data goes
 * through queues drained by a background loop that appends points and slides the range. Setting
 * XAxisVisibleRange clamps the range and rebuilds the drawn series, bucketed by PeriodMode.
 */
namespace QuikVol.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System;
    using System.Windows.Threading;

    using DataStructures;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using Prism.Mvvm;
    using TCoreAPI;

    using SciChart.Charting.Model.ChartSeries;
    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Visuals.Axes.LabelProviders;
    using SciChart.Data.Model;

    using Commands;
    using Views;
    using Tools;
    using Enums;

    using QuikVol.Adapters;
    // 043 (CandlestickChart) holds the one copy of these, under the names this file uses.
    using TradingInterval = CandlestickChart.DataStructures.TradingInterval;
    using YAxisLabelProviderRaw = CandlestickChart.LabelProviders.YAxisLabelProviderRaw;

    /// <summary>
    /// History batches run on pool tasks, realtime points are drained by one looping task per mode,
    /// and SciChart series, annotations and ChartSeries are changed inside
    /// Application.Current.Dispatcher.Invoke. _Chart.SeriesInfos is a ConcurrentDictionary because
    /// all of these reach it.
    /// </summary>
    public class QuikVolViewModel : BindableBase
    {
        #region Static field

        public readonly string SPREAD_HEADER = $"TC.SP.Algo.QuikVol.Spreads.";
        /// <summary>
        /// Topic that Dispose publishes once for each entry in _HistoryList_Backup, after the
        /// regular unsubscriptions.
        /// </summary>
        private const string C_UnSubVolitlityTopic = "Volatility.Unsub";

        #endregion
        #region Private field
        /// <summary>
        /// First entry of ChartSeries. Its data series holds one NaN point per x slot of the
        /// longest series, so the category x axis has a label for every index while the template
        /// draws nothing. Setting its DataSeries to null tells UpdateChartWithinTheRange to rebuild
        /// it at the current period.
        /// </summary>
        private SciChart.Charting.Model.ChartSeries.LineRenderableSeriesViewModel _TemplateSeries;
        public QuikVol.Views.QuikVolView View;
        /// <summary>
        /// Set once from GetHashCode in the constructor and put in front of every log line by
        /// WriteLog, so the logs of several open charts can be told apart.
        /// </summary>
        public readonly int HASH;
        /// <summary>
        /// UnsubscribedAll disposes each entry; the list itself is not cleared there.
        /// </summary>
        private List<FakeDataGenerator> _FakeDataGenerators;
        private Stopwatch _Stopwatch;
        private SeriesInfo _SeriseInfo;
        private ColorManager _ColorManager;
        /// <summary>
        /// True until the first time every visible series has loaded its history. While it is true,
        /// the history handlers switch to OneSecond and ShowOneDay instead of only redrawing.
        /// DayMode sets it back to true, so a reload starts from that view again.
        /// </summary>
        private bool _IsSetInitialRange;
        /// <summary>
        /// Sessions split into a "Today" list and, for markets whose sessions pass midnight, a
        /// "Yesterday" list. GetSingleDayTimeRange builds it and GetRangeDetail reads it.
        /// </summary>
        private Dictionary<string, List<TradingInterval>> _SingleDayTimeRange;
        /// <summary>
        /// Loop condition of both consumer tasks. Only Dispose clears it, and a consumer that
        /// throws restarts itself only while it is still true.
        /// </summary>
        private bool _IsKeepGettingData = true;
        private ManualResetEvent _MRE = new ManualResetEvent(false);
        private AutoResetEvent _ARE_ForOnQuoteData = new AutoResetEvent(true);
        /// <summary>
        /// Starts signalled. Each history batch task waits on it before reading items and sets it
        /// in finally, so batches run one at a time and a failing batch does not block the next.
        /// </summary>
        private AutoResetEvent _ARE_ForOnMatchListData = new AutoResetEvent(true);
        /// <summary>
        /// Starts unsignalled and is handed to the adapter's constructor. Both initializers block
        /// on it right after InitializeAdapter and go on only once the adapter sets it.
        /// </summary>
        private AutoResetEvent _ARE_ForAdapter = new AutoResetEvent(false);
        /// <summary>
        /// Filled on the quote service's thread by OnQuoteData and drained by
        /// KeepGettingDataForQuoteData; Dispose enqueues a null pair to wake the consumer.
        /// </summary>
        private ConcurrentQueue<Tuple<string, QuoteData>> _QueueForOnQuoteData;
        /// <summary>
        /// Filled by OnGreeksData and drained by KeepGettingDataForGreekData; Dispose enqueues a
        /// null pair to wake the consumer.
        /// </summary>
        private ConcurrentQueue<Tuple<string, GreeksData>> _QueueForGreeksData;
        /// <summary>
        /// The consumer loops append to it when a gap-filled point lands on the first session's
        /// open. It is separate from the per-series DayIndexList that ShowDayMode reads.
        /// </summary>
        private List<int> _DayIndexList;
        /// <summary>
        /// GetTheAdapter records the history and realtime payload types for each mode.
        /// </summary>
        private Type _HistoryDataType;
        private Type _RealtimeDataType;
        private bool _IsShowTwoDaysButton;
        private QuikVolAdapterBase _Adapter;
        /// <summary>
        /// Set true as the last step of initialization. History callbacks return early and consumer
        /// loops spin while it is false. Dispose also sets it true, so a spinning consumer can get
        /// past its first wait and then see the stop flag.
        /// </summary>
        private bool _IsInitialized;
        private string _ExchangeCode;
        private string _ClassTypeInfoCode;
        private SymbolType _SymbolType;
        /// <summary>
        /// Start index last applied by ShowDayMode. XAxisVisibleRange leaves day mode when a new
        /// range starts anywhere else.
        /// </summary>
        private int _ShowDayModeStartIndex;
        private SelectionMenuInfo _SelectionMenuInfo;
        private bool _IsEnabledRolloverModifier;
        private bool _IsShowAddingButton; 
        private ModeEnum _Mode;
        private PeriodModeEnum _PeriodMode;
        private ValueModeEnum _ValueMode;
        private DayModeEnum _DayMode;
        private ShowDayModeEnum _ShowDayMode;
        private PercentageBaseModeEnum _PercentageBaseMode;
        /// <summary>
        /// Bucket count of the longest series the last time the view followed new data, that is
        /// ceiling(points / period). The consumer loops slide the range by how far a new count
        /// passes it.
        /// </summary>
        private DateTime _LastUpdatedDataDateTime;
        private int _LastUpdatedDataIndex;
        private ObservableCollection<ToggleButtonInfo> _ToggleButtonInfos; 
        private ObservableCollection<IAnnotationViewModel> _AnnotaionSet; 
        /// <summary>
        /// Symbols drawn on the chart, kept in the adapter's SortTheList order. CheckSeriesEmpty
        /// and RemoveSeriesContentbyToggleButtonInfo add and remove entries, and the range setter
        /// and the redraw walk it.
        /// </summary>
        private List<string> _SymbolsNeedToBeShowed;
        /// <summary>
        /// Both history handlers hold it on the dispatcher around the all-loaded check and the
        /// range or period update that follows it.
        /// </summary>
        private object _Lock;
        /// <summary>
        /// History requests still awaiting data. SubHistoryDatas adds entries, RemoveFromHistory
        /// removes one on the matching reply, and SubscriptionCheck rejects replies whose symbol,
        /// start and end are not listed.
        /// </summary>
        private List<SubscribedHistory> _HistoryList;
        /// <summary>
        /// Every history request made. SubHistoryDatas adds entries and nothing in this class
        /// removes them, so UnsubscribedAll and Dispose cover every request ever sent.
        /// </summary>
        private List<SubscribedHistory> _HistoryList_Backup;
        /// <summary>
        /// Symbols with a live realtime subscription. The consumer loops drop queued data for any
        /// symbol not listed, and UnsubscribedAll clears it.
        /// </summary>
        private List<SubscribedHistory> _RealtimeList;
        /// <summary>
        /// Holds SeriesInfos keyed by symbol name. Each entry carries the raw one-second list
        /// (AllDatas), the per-period cache (AllDatasForPeriodMode), day starts, a realtime Queue,
        /// the SciChart series and its annotations.
        /// </summary>
        private ChartInfo<DateTime, double> _Chart;
        /// <summary>
        /// Trading sessions of the instrument from GetTradingInterval, in the order the instrument
        /// info lists them. Session indices from CheckIntervalIndex refer to positions in this
        /// list.
        /// </summary>
        private List<TradingInterval> _TradingInterval;
        /// <summary>
        /// Digit count from the adapter, handed to the raw y-axis label provider.
        /// </summary>
        private int _TickSize;
        private IQuoteService _QuoteService;
        private IGreeksService _GreekServices;
        private ISymbolInfoService _SymbolInfoService;
        private IOrderService _OrderService;
        private QuikVol.Tools.CategoryDateTimeAxisLabelProvider _XAxisLabelProvider;
        private LabelProviderBase _YAxisLabelProvider;
        private YAxisLabelProviderRaw _YAxisLabelProviderRaw;
        private YAxisLabelProviderPercentage _YAxisLabelProviderPercentage;
        /// <summary>
        /// Backing index range of the x axis, counted in period buckets. SetGoodRange writes its
        /// Min and Max in place, and the getter hands out copies.
        /// </summary>
        private IRange _XAxisVisibleRange;
        private bool _IsShowProgressBar; 
        #endregion
        #region Public property
        /// <summary>
        /// Smallest zoom width in one-second points. SetGoodRange divides it by the period, so at a
        /// 60-second period the limit is 180 / 60 = 3 buckets.
        /// </summary>
        public int MinimalZoomConstrain { get; } = 180;
        /// <summary>
        /// GetTheAdapter sets it per mode; it is false only for the 平值跨式組合權利金走勢圖 mode.
        /// </summary>
        public bool IsShowTwoDaysButton
        {
            get
            {
                return _IsShowTwoDaysButton;
            }
            set
            {
                _IsShowTwoDaysButton = value;
                this.RaisePropertyChanged(nameof(IsShowTwoDaysButton));
            }
        }
        /// <summary>
        /// Plain setter with no change notification. The value feeds UpdateTheSelectionMenu and the
        /// ids built by CreateNewSeriesInfo.
        /// </summary>
        public string ExchangeCode
        {
            get
            {
                return _ExchangeCode;
            }
            set
            {
                _ExchangeCode = value;
            }
        }
        public string ClassTypeInfoCode
        {
            get
            {
                return _ClassTypeInfoCode;
            }
            set
            {
                _ClassTypeInfoCode = value;
            }
        }
        public bool IsEnabledRolloverModifier
        {
            get
            {
                return _IsEnabledRolloverModifier;
            }
            set
            {
                _IsEnabledRolloverModifier = value;
                this.RaisePropertyChanged(nameof(IsEnabledRolloverModifier));
            }
        }
        /// <summary>
        /// Set during initialization from the adapter's GetIsShowDropDownToggleButton.
        /// </summary>
        public bool IsShowAddingButton
        {
            get
            {
                return _IsShowAddingButton;
            }
            set
            {
                _IsShowAddingButton = value;
                this.RaisePropertyChanged(nameof(IsShowAddingButton));
            }
        }
        /// <summary>
        /// Initialization writes _Mode directly, so the mode taken from the symbol or the setting
        /// raises no change notification.
        /// </summary>
        public ModeEnum Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                _Mode = value;
                this.RaisePropertyChanged(nameof(Mode));
            }
        }
        /// <summary>
        /// The numeric value of PeriodModeEnum is used throughout as the number of one-second
        /// points per bucket. GetDataListByPeriod adds it as seconds, and SetGoodRange and the
        /// bucket counts divide by it. Setting it rebuilds every series at the new granularity.
        /// </summary>
        public PeriodModeEnum PeriodMode
        {
            get
            {
                return _PeriodMode;
            }
            set
            {
                /// 1. Clear the AllDatasForPeriodMode of each series
                if(value == _PeriodMode)
                {
                    // Same period: nothing is rebuilt and the range is kept.
                    return;
                }

                // The cached buckets belong to the old period. Emptying them makes
                // UpdateChartWithinTheRange regroup AllDatas and recompute DayIndexList.
                foreach(SeriesInfo<DateTime, double> info in _Chart.SeriesInfos.Values)
                {
                    info.AllDatasForPeriodMode.Clear();
                }

                /// 2. Calculate the new range
                double scale = ((int)value) / ((double)((int)_PeriodMode));
                int diff = (int)this._XAxisVisibleRange.Diff;
                // Indices are rescaled by new over old seconds per bucket. Going from 1 to 60 with
                // the view at 600..780 gives scale 60, newMin = floor(600 / 60) = 10 and newMax =
                // ceil(780 / 60) = 13.
                int newMin = (int)Math.Floor((int)this._XAxisVisibleRange.Min / scale);
                int newMax = (int)Math.Ceiling((int)this._XAxisVisibleRange.Max / scale);

                /// 3. Assign the new value to _PeriodMode
                this._PeriodMode = value;
                this.WriteLog($"Change PeriodMode to {_PeriodMode}");
                this.RaisePropertyChanged(nameof(PeriodMode));

                /// 4. Update _LastUpdatedDataIndex
                if(this._Chart.SeriesInfos.Count > 0)
                {
                    // Ceiling of the longest raw list over the new period: 3601 points at 60
                    // seconds gives 61. This is the baseline the consumer loops compare new counts
                    // with.
                    this._LastUpdatedDataIndex = (int)Math.Ceiling(this._Chart.SeriesInfos.OrderByDescending(p => p.Value.AllDatas.Count).FirstOrDefault().Value.AllDatas.Count / Convert.ToDouble(this._PeriodMode));
                }

                /// 5. Update the ChartSeries
                this.ShowDayMode = ShowDayModeEnum.None;
                // Nulling the template makes the next redraw rebuild its x slots at the new
                // period.
                this._TemplateSeries.DataSeries = null;
                // Goes through the XAxisVisibleRange setter, which clamps with SetGoodRange and
                // calls UpdateChartWithinTheRange. If the rescaled range equals the current one,
                // nothing is redrawn.
                this.XAxisVisibleRange = new IndexRange(newMin, newMax);
            }
        }
        /// <summary>
        /// Setting the mode that is already active switches back to RawData, so one button turns
        /// percentage view on and off.
        /// </summary>
        public ValueModeEnum ValueMode
        {
            get
            {
                return _ValueMode;
            }
            set
            {
                if(_ValueMode == value)
                {
                    _ValueMode = ValueModeEnum.RawData;
                }
                else
                {
                    _ValueMode = value;
                }

                // RawData uses the raw provider with tick-size digits; any other mode uses the
                // percentage provider.
                switch(_ValueMode)
                {
                    case ValueModeEnum.RawData:
                        YAxisLabelProvider = _YAxisLabelProviderRaw;
                        break;
                    default:
                        YAxisLabelProvider = _YAxisLabelProviderPercentage;
                        break;
                }
                this.RaisePropertyChanged(nameof(ValueMode));
                // Redraws at once, since percentage values are computed per visible window against
                // CurrentBase.
                UpdateChartWithinTheRange();
            }
        }

        /// <summary>
        /// Changing the number of history days drops every subscription and all stored data, then
        /// subscribes again from scratch.
        /// </summary>
        public DayModeEnum DayMode
        {
            get
            {
                return _DayMode;
            }
            set
            {
                // Same value: nothing is resubscribed.
                if(_DayMode == value)
                {
                    return;
                }

                // The progress bar is shown only when something will load; with no shown symbols,
                // SubRecentDatas hides it again.
                if(_SymbolsNeedToBeShowed.Count != 0)
                {
                    IsShowProgressBar = true;
                }
                
                this._DayMode = value;
                this.RaisePropertyChanged(nameof(DayMode));

                /// Unsubscribed all data
                UnsubscribedAll();

                /// It is necessary to set the initial Range
                this._IsSetInitialRange = true;

                /// Clear all data in the series and dictionary
                for(int i = 0; i < _Chart.SeriesInfos.Count; i++)
                {
                    // Resets each series to empty and not loaded. The fresh Queue drops realtime
                    // points held from before.
                    foreach(KeyValuePair<string, SeriesInfo<DateTime, double>> info in _Chart.SeriesInfos)
                    {
                        info.Value.AllDatasForPeriodMode.Clear();
                        info.Value.AllDatas.Clear();
                        info.Value.Queue = new ConcurrentQueue<Tuple<DateTime, double>>();
                        info.Value.Series.DataSeries.Clear();
                        info.Value.IsLoaded = false;
                    }
                }
                // Forces the template to be rebuilt from the reloaded data.
                this._TemplateSeries.DataSeries = null;

                /// Resubscribe again
                SubRealtimeDatas(this._SymbolsNeedToBeShowed);
                // Realtime first, then history. While the progress bar is shown, the consumer
                // loops keep new points in each series' Queue. They move them into AllDatas when
                // the next point for that symbol arrives after loading ends.
                SubRecentDatas(this._SymbolsNeedToBeShowed);
            }
        }
        /// <summary>
        /// Moves the view to the start of the last one or two trading days; None only records the
        /// mode.
        /// </summary>
        public ShowDayModeEnum ShowDayMode
        {
            get
            {
                return _ShowDayMode;
            }
            set
            {
                _ShowDayMode = value;
                this.RaisePropertyChanged(nameof(ShowDayMode));
                WriteLog($"Change ShowDayMode to {_ShowDayMode}");

                /// Only consider to show one day or two days
                if(_ShowDayMode == ShowDayModeEnum.None)
                {
                    return;
                }
                // The window is set by the earliest day start over all series and the largest
                // bucket count over all series.
                int startIndex = int.MaxValue;
                int endIndex = int.MinValue;
                foreach(SeriesInfo<DateTime, double> info in _Chart.SeriesInfos.Values)
                {
                    int indexCount = info.DayIndexList.Count;

                    if(indexCount > 0)
                    {
                        /// Calculate the newest targetDayIndex
                        int targetDayIndex = (0 - Convert.ToInt32(_ShowDayMode) + indexCount) % indexCount;

                        // targetDayIndex = (count - n) % count, where n is the enum value. With
                        // day starts [0, 300, 600], n = 1 picks 600, the last day, and n = 2 picks
                        // 300, the day before.
                        if(info.DayIndexList[targetDayIndex] < startIndex)
                        {
                            startIndex = info.DayIndexList[targetDayIndex];
                        }
                    }
                }

                // No series has a day start yet, so the window starts at 0.
                if(startIndex == int.MaxValue)
                {
                    startIndex = 0;
                }
                // The window ends at the longest cached bucket list.
                endIndex = _Chart.SeriesInfos.Max(p => p.Value.AllDatasForPeriodMode.Count);
                // A right margin of 5% of the window is added: start 600 and 900 buckets give 900
                // + 15 = 915.
                endIndex += Convert.ToInt32((endIndex - startIndex) * 0.05);

                // Recorded before the range is set, so the XAxisVisibleRange setter sees the
                // matching start and stays in day mode.
                this._ShowDayModeStartIndex = startIndex;
                XAxisVisibleRange = new IndexRange(startIndex, endIndex);
            }
        }

        /// <summary>
        /// Requests history for the current day count plus the adapter's compensation. That number
        /// less one is sent as both start and end, and the reply is matched on exactly that pair.
        /// </summary>
        private void SubscribeDataWithTheDayMode(string fullspread)
        {
            int numberOfDays = Convert.ToInt32(this._DayMode);

            numberOfDays += this._Adapter.GetCompensation();

            // With a DayMode value of 1 and compensation 0, both start and end are 0.
            SubHistoryDatas(fullspread, numberOfDays - 1, numberOfDays - 1);
        }
        public PercentageBaseModeEnum PercentageBaseMode
        {
            get
            {
                return _PercentageBaseMode;
            }
            set
            {
                _PercentageBaseMode = value;
                this.RaisePropertyChanged(nameof(PercentageBaseMode));
            }
        }
        /// <summary>
        /// Width of one toggle-button slot including its 2-unit margin, with two buttons per slot
        /// when the adapter shows the drop-down button. MoveTheToggleButtons scrolls by whole slots
        /// of this width.
        /// </summary>
        public double ToggleButtonWidth
        {
            get
            {
                if(_Adapter.GetIsShowDropDownToggleButton())
                {
                    return this._Adapter.GetTheLeftToggleButtonWidth() + this._Adapter.GetTheRightToggleButtonWidth()+2;
                }
                else
                {
                    
                    return this._Adapter.GetTheLeftToggleButtonWidth()+2;
                } 
            }
        }
        public ObservableCollection<ToggleButtonInfo> ToggleButtonInfos
        {
            get
            {
                return _ToggleButtonInfos;
            }
            set
            {
                _ToggleButtonInfos = value;
                this.RaisePropertyChanged(nameof(ToggleButtonInfos));
            }
        }

        public ObservableCollection<IAnnotationViewModel> AnnotaionSet
        { 
            get
            {
                return _AnnotaionSet;
            }
            set
            {
                _AnnotaionSet = value;
                this.RaisePropertyChanged(nameof(AnnotaionSet));
            }
        }
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<string> SymbolsNeedToBeShowed
        {
            get
            {
                return this._SymbolsNeedToBeShowed;
            }
        }
        public ChartInfo<DateTime, double> Chart
        {
            get
            {
                return this._Chart;
            }
        }
        public QuikVol.Tools.CategoryDateTimeAxisLabelProvider XAxisLabelProvider
        {
            get
            {
                return _XAxisLabelProvider;
            }
            set
            {
                _XAxisLabelProvider = value;
                this.RaisePropertyChanged(nameof(XAxisLabelProvider));
            }
        }
        /// <summary>
        /// Redraws every shown symbol. It builds the template if missing and builds or reuses the
        /// per-period cache. It then replaces each SciChart series with a new one of the same
        /// length, holding real values only inside the visible window and NaN elsewhere. Range,
        /// value and period changes, history completion and the consumer loops all call it.
        /// </summary>
        internal void UpdateChartWithinTheRange()
        {
            // Sentinels declared outside the try, so the catch can log which symbol was being
            // handled.
            string currentSymbol = string.Empty;
            int allDataListCount = int.MinValue;
            int visibleDataListCount = int.MinValue;
            int visibleDataMin = int.MinValue;
            int visibleDataMax = int.MinValue;
            try
            {
                // The template is rebuilt only after something has set it to null.
                if(this._TemplateSeries.DataSeries == null)
                {
                    if(this._Chart.SeriesInfos.Count > 0)
                    {
                        // The longest raw list gives the most x slots.
                        List<Tuple<DateTime,double>> tempList = this._Chart.SeriesInfos.Values.OrderByDescending(p => p.AllDatas.Count).First().AllDatas;

                        if(tempList.Count > 0)
                        {
                            XyDataSeries<DateTime,double> tempXydataSeries = new XyDataSeries<DateTime,double>();
                            tempXydataSeries.SeriesName = "Template";

                            // At a coarser period there is one slot per non-empty bucket, keyed by
                            // the bucket's end time. This matches the points the symbol loop below
                            // adds.
                            if(_PeriodMode != PeriodModeEnum.OneSecond)
                            {
                                Dictionary<DateTime, List<Tuple<DateTime, double>>> tempData = GetDataListByPeriod(this._PeriodMode, this._TradingInterval, tempList);

                                foreach(var item in tempData)
                                {
                                    if(item.Value.Count > 0)
                                    {
                                        tempXydataSeries.Append(item.Key, double.NaN);
                                    }
                                }
                            }
                            else
                            {
                                // At one second there is one slot per raw point.
                                for(int i = 0; i < tempList.Count; i++)
                                {
                                    tempXydataSeries.Append(tempList[i].Item1, double.NaN);
                                }

                            }

                            this._TemplateSeries.DataSeries = tempXydataSeries;
                        }
                    }
                }
                // Each shown symbol must have a SeriesInfos entry. A missing key throws, is logged
                // with that symbol, and ends the redraw for the symbols after it.
                for(int i = 0; i < _SymbolsNeedToBeShowed.Count; i++)
                {
                    // Visible bounds are taken from the range for each symbol. visibleDataMax is
                    // one past Max, and Min is floored at 0 below.
                    visibleDataMin = Convert.ToInt32(_XAxisVisibleRange.Min);
                    visibleDataMax = Convert.ToInt32(_XAxisVisibleRange.Max) + 1;

                    if(visibleDataMin < 0)
                    {
                        visibleDataMin = 0;
                    }

                    string symbol = _SymbolsNeedToBeShowed[i];
                    currentSymbol = symbol;
                    List<Tuple<DateTime, double>> allDataList = _Chart.SeriesInfos[symbol].AllDatas;
                    List<Tuple<DateTime, double>> dataList;

                    /// if the data for specific period mode does not exist, generate a new list and add it into the dictionary
                    /// if allDataList.Count == 0, directly assign
                    if(_Chart.SeriesInfos[symbol].AllDatasForPeriodMode.Count == 0 && allDataList.Count > 0)
                    {
                        // The cache is rebuilt only when it is empty and raw data exists. Period
                        // changes and new realtime points clear it, which sends the next redraw
                        // here.
                        dataList = new List<Tuple<DateTime, double>>();
                        _Chart.SeriesInfos[symbol].AllDatasForPeriodMode = dataList;
                        // Starts above any session index, so the first point always counts as a
                        // day start.
                        int previousIntervalIndex = int.MaxValue;
                        _Chart.SeriesInfos[symbol].DayIndexList = new List<int>();

                        if(_PeriodMode != PeriodModeEnum.OneSecond)
                        {
                            // Each bucket keeps only its last value; an empty bucket adds no
                            // point.
                            Dictionary<DateTime, List<Tuple<DateTime, double>>> tempData = GetDataListByPeriod(this._PeriodMode, this._TradingInterval, allDataList);

                            foreach(var item in tempData)
                            {
                                if(item.Value.Count > 0)
                                {
                                    dataList.Add(new Tuple<DateTime, double>(item.Key, item.Value.Last().Item2));
                                }

                                // A session index lower than the previous one means the sessions
                                // wrapped round to a new trading day. The index of the last cached
                                // point is stored as that day's start for ShowDayMode.
                                int currentIntervalIndex = this.CheckIntervalIndex(this._TradingInterval, item.Key);

                                if(currentIntervalIndex < previousIntervalIndex)
                                {
                                    _Chart.SeriesInfos[symbol].DayIndexList.Add(dataList.Count - 1);
                                }

                                previousIntervalIndex = currentIntervalIndex;
                            }

                        }
                        else
                        {
                            // At one second the cache is a copy of the raw list, with day starts
                            // found the same way.
                            for(int j = 0; j < allDataList.Count; j++)
                            {
                                dataList.Add(new Tuple<DateTime, double>(allDataList[j].Item1, allDataList[j].Item2));
                                int currentIntervalIndex = this.CheckIntervalIndex(this._TradingInterval, allDataList[j].Item1);

                                if(currentIntervalIndex < previousIntervalIndex)
                                {
                                    _Chart.SeriesInfos[symbol].DayIndexList.Add(dataList.Count - 1);
                                }

                                previousIntervalIndex = currentIntervalIndex;
                            }// for j
                        }
                    }
                    else
                    {
                        // The cache already exists for this period and is reused.
                        dataList = _Chart.SeriesInfos[symbol].AllDatasForPeriodMode;
                    }

                    /// Because there are some problems between the thread ID and the SciChart Ieditable-type object
                    /// I regenerate a new Ieditable-type variable.
                    allDataList = dataList;
                    // The series name carries the symbol; CheckSeriesEmpty and the toggle helpers
                    // read it back as the SeriesInfos key.
                    XyDataSeries<DateTime, double> tempXydataSeries = new XyDataSeries<DateTime, double>();
                    tempXydataSeries.SeriesName = symbol;
                    // Points up to index visibleDataMax get values, bounded by the list size.
                    // Range 100..280 over 1000 points gives min 100, max 281 and values for
                    // indices 100..281.
                    if(visibleDataMax >= allDataList.Count)
                    {
                        visibleDataListCount = allDataList.Count;
                    }
                    else
                    {
                        visibleDataListCount = visibleDataMax + 1;
                    }
                    allDataListCount = allDataList.Count;

                    // Skipped when the window starts past the last point; the old SciChart series
                    // then stays as it was.
                    if(allDataListCount != 0 && allDataListCount > visibleDataMin)
                    {
                        // CurrentBase is the first visible value, so in percentage mode the line
                        // starts at 0 at the left edge of the view.
                        double currentBase = allDataList[visibleDataMin].Item2;

                        // A NaN there comes from FillTheEmptyHole padding; the series' first
                        // stored point is used instead.
                        if(double.IsNaN(currentBase))
                        {
                            currentBase = _Chart.SeriesInfos[symbol].FirstNonZeroItem.Item2;
                        }
                        // Stored for UpdateAnnotationForTheNewestData, which scales the last value
                        // with the same base.
                        Chart.SeriesInfos[symbol].CurrentBase = currentBase;

                        // NaN before and after the window keeps the series as long as the
                        // template, so indices line up across all series on the category axis.
                        for(int j = 0; j < visibleDataMin; j++)
                        {
                            tempXydataSeries.Append(allDataList[j].Item1, double.NaN);
                        }

                        for(int j = visibleDataMin; j < visibleDataListCount; j++)
                        {
                            switch(ValueMode)
                            {
                                case ValueModeEnum.PercentageData:
                                    // Fractional change from the base: base 50 and value 55 give
                                    // (55 - 50) / 50 = 0.1.
                                    tempXydataSeries.Append(allDataList[j].Item1, (allDataList[j].Item2 - currentBase) / currentBase);
                                    break;
                                default:
                                    tempXydataSeries.Append(allDataList[j].Item1, allDataList[j].Item2);
                                    break;
                            }
                        }

                        for(int j = visibleDataListCount; j < allDataListCount; j++)
                        {
                            tempXydataSeries.Append(allDataList[j].Item1, double.NaN);
                        }
                        // The data series swap and the annotation move happen on the UI thread,
                        // inside SuspendUpdates of the old series.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            using(this._Chart.SeriesInfos[symbol].Series.DataSeries.SuspendUpdates())
                            {
                                this._Chart.SeriesInfos[symbol].Series.DataSeries = tempXydataSeries;
                                UpdateAnnotationForTheNewestData(symbol);
                            }
                        });

                    }// if (allDataListCount != 0)
                }//for i
            }
            catch(Exception e)
            {
                // Any failure ends this redraw; it is logged with the symbol in progress and not
                // rethrown.
                WriteLog($"UpdateChartWithinTheRange(): Symbol[{currentSymbol}] Exception: {e}", true);
            }
        }

        /// <summary>
        /// Returns the getter's copy as an IndexRange.
        /// </summary>
        private IndexRange GetTheCurrentChartVisibleDataRange()
        {
            return this.XAxisVisibleRange as IndexRange;
        }
        public LabelProviderBase YAxisLabelProvider
        {
            get
            {
                return _YAxisLabelProvider;
            }
            set
            {
                _YAxisLabelProvider = value;
                this.RaisePropertyChanged(nameof(YAxisLabelProvider));
            }
        }
        public IRange XAxisVisibleRange
        {
            get
            {
                // A new range object is returned on each read, so callers cannot change the
                // backing range by editing what they get.
                if(_XAxisVisibleRange != null)
                {
                    return RangeFactory.NewRange(typeof(IndexRange), _XAxisVisibleRange.Min, _XAxisVisibleRange.Max);
                }
                return null;
            }
            set
            {
                // Equal Min and Max return at once, with no notification or redraw.
                if(IsSameRange(_XAxisVisibleRange, value))
                {
                    return;
                }
                // Any range that does not start at the day-mode start, such as one from a user
                // scroll, drops back to ShowDayMode None.
                if(Convert.ToInt32(value.Min) != this._ShowDayModeStartIndex && _ShowDayMode != ShowDayModeEnum.None)
                {
                    ShowDayMode = ShowDayModeEnum.None;
                }

                // With no shown symbols the new range is ignored.
                if(_SymbolsNeedToBeShowed.Count > 0)
                {
                    int totalKDataCount = int.MinValue, tempKDataCount = int.MinValue;
                    for(int i = 0; i < _SymbolsNeedToBeShowed.Count; i++)
                    {
                        // The largest raw point count among shown symbols is the length limit
                        // passed to SetGoodRange.
                        tempKDataCount = this._Chart.SeriesInfos[_SymbolsNeedToBeShowed[i]].AllDatas.Count;
                        
                        if(totalKDataCount < tempKDataCount)
                        {
                            totalKDataCount = tempKDataCount;
                        }
                    }

                    // SetGoodRange writes the adjusted bounds into _XAxisVisibleRange; the value
                    // object passed in is not kept.
                    SetGoodRange(Convert.ToInt32(value.Min), Convert.ToInt32(value.Max),
                                 this.MinimalZoomConstrain, totalKDataCount, this._PeriodMode);
                    // The notification goes out even when SetGoodRange refused the change and left
                    // the range as it was.
                    this.RaisePropertyChanged(nameof(XAxisVisibleRange));
                    UpdateChartWithinTheRange();
                }
            }
        }

        /// <summary>
        /// Two nulls count as equal and one null as different; otherwise Min and Max are compared
        /// with Equals on the boxed values.
        /// </summary>
        private bool IsSameRange(IRange x, IRange y)
        {
            if(x == null && y == null)
            {
                return true;
            }
            else if(x == null && y != null) 
            {
                return false;
            }
            else if(y == null && x != null)
            {
                return false;
            }
            else
            {
                return x.Min.Equals(y.Min) && x.Max.Equals(y.Max);
            }
        }
        /// <summary>
        /// Change the new min and new max to make it suitable for the given totalKDataCount.
        /// </summary>
        /// <param name="newMin"></param>
        /// <param name="newMax"></param>
        /// <param name="minKDataCount"></param>
        /// <param name="totalKDataCount"></param>
        private void SetGoodRange(int newMin, int newMax, 
                                  int minKDataCount, int totalKDataCount, 
                                  PeriodModeEnum periodMode)
        {
            // Works in buckets of the given period; the zoom floor and the data length are both
            // divided by the period's seconds.
            int tempMin = newMin;
            int tempMax = newMax;
            int diff = (newMax - newMin);
            double scale = (int)periodMode;
            if(scale != 1)
            {
                totalKDataCount = (int)Math.Floor(totalKDataCount/ scale);
                minKDataCount = (int)Math.Floor(minKDataCount / scale);
            }
            // The right limit is the data end plus 10% of the requested width: 1000 points and
            // width 300 give ceil(1000 + 30) = 1030.
            int maxConstrain = (int)Math.Ceiling(totalKDataCount + diff * 0.1);

            // Falls back to 60 when the limit comes out negative.
            if(maxConstrain < 0)
            {
                maxConstrain = 60;
            }

            // A window narrower than the zoom floor is handled here. With less data than the
            // floor, everything from 0 to the limit is shown. Otherwise the method returns and
            // keeps the current range, so the zoom-in is refused.
            if(diff < minKDataCount)
            {
                if(totalKDataCount < minKDataCount)
                {
                    tempMin = 0;
                    tempMax = maxConstrain;
                }
                else
                {
                    return;
                }
            }

            /// Because the max value is bigger than the right margin, the range will be a little biggger than the range.
            /// So I will put it to the left, and put it by the diff.
            if(tempMax > maxConstrain)
            {
                // Past the right limit, the window is shifted left by the overshoot and keeps its
                // width: 900..1200 with limit 1030 becomes 730..1030.
                int diffNumber = tempMax - maxConstrain;
                tempMin = tempMin - diffNumber;
                tempMax = tempMax - diffNumber;
            }
            // The left edge is clamped at 0, so a shift past 0 makes the window narrower.
            if(tempMin < 0)
            {
                tempMin = 0;
            }

            // Written in place into the backing range.
            this._XAxisVisibleRange.Min = tempMin;
            this._XAxisVisibleRange.Max = tempMax;
        }
        private void SetInitialVisibleRange(int dataCount)
        {
            dataCount = (int)Math.Floor(dataCount/Convert.ToDouble(this._PeriodMode));
            int constrainNumber = (int)Math.Floor(MinimalZoomConstrain / Convert.ToDouble(this._PeriodMode));
            int kLineMin = dataCount > constrainNumber ? dataCount - constrainNumber : 0;

            XAxisVisibleRange = new IndexRange(kLineMin, dataCount + Convert.ToInt32((dataCount - kLineMin) * 0.1));
        }
        /// <summary>
        /// Also acts as a gate: both consumer loops move queued realtime points into AllDatas only
        /// while it is false.
        /// </summary>
        public bool IsShowProgressBar
        {
            get
            {
                return this._IsShowProgressBar;
            }
            set
            {
                this._IsShowProgressBar = value;
                this.RaisePropertyChanged(nameof(IsShowProgressBar));
            }
        }
        /// <summary>
        /// Groups one-second points into buckets of period seconds, keyed by bucket end time. It
        /// skips time outside sessions and creates empty buckets for periods with no data. Expects
        /// dataList sorted by time, and session OpenTime and CloseTime as four-digit HHmm strings.
        /// </summary>
        private Dictionary<DateTime, List<Tuple<DateTime, double>>> GetDataListByPeriod(PeriodModeEnum periodMode, List<TradingInterval> tradingIntervals, List<Tuple<DateTime,double>> dataList)
        {
            try
            {
                // Lower bound of the current bucket. The default minimum value puts every point
                // before the first bucket end into the first bucket.
                DateTime start = new DateTime();
                // The first bucket ends one period after the first session's open, on the first
                // point's date: open 0845 and period 60 give a key of 08:46.
                DateTime end = DateTime.Parse($"{dataList[0].Item1.ToString("yyyy/MM/dd")} {tradingIntervals[0].OpenTime.Substring(0, 2)}:{tradingIntervals[0].OpenTime.Substring(2, 2)}");
                int periodModeInt = Convert.ToInt32(periodMode);

                end = end.AddSeconds(periodModeInt);

                // Exclusive upper bound used for membership. It differs from the key only for a
                // bucket that ends at a session close.
                DateTime endForWriteLog = end;
                Dictionary<DateTime, List<Tuple<DateTime, double>>> dataListByPeriod = new Dictionary<DateTime, List<Tuple<DateTime, double>>>();
                // Session of the current bucket end, advanced when a bucket would end outside
                // trading time.
                int previousInterval = CheckIntervalIndex(this._TradingInterval, end);
                dataListByPeriod.Add(end, new List<Tuple<DateTime, double>>());
                for(int i = 0; i < dataList.Count; i++)
                {
                    Tuple<DateTime, double> currentData = dataList[i];
                    // A point with start <= time < bound goes into the current bucket.
                    if(start <= currentData.Item1 && currentData.Item1 < endForWriteLog)
                    {
                        /// In the same period
                        dataListByPeriod[end].Add(currentData);
                    }
                    else
                    {
                        // Otherwise the next bucket opens one period later.
                        start = end;
                        end = end.AddSeconds(periodModeInt);

                        // A bucket end outside every session jumps to the next session in list
                        // order, wrapping after the last, on the current point's date plus one
                        // period. If that session opens at 1500 and the period is 60, the next key
                        // is 15:01.
                        if(!CheckIsInTheTradingInterval(this._TradingInterval, end))
                        {
                            int previousIndex = previousInterval;

                            previousInterval = (previousInterval + 1) % this._TradingInterval.Count;

                            string prevCloseTime = tradingIntervals[previousIndex].OpenTime;
                            string newOpenTime = tradingIntervals[previousInterval].OpenTime;
                            if(Convert.ToInt32(prevCloseTime) < Convert.ToInt32(newOpenTime))
                            {
                                end = DateTime.Parse($"{currentData.Item1.ToString("yyyy/MM/dd")} {newOpenTime.Substring(0, 2)}:{newOpenTime.Substring(2, 2)}");
                            }
                            else
                            {
                                if(previousIndex < previousInterval)
                                {
                                    end = DateTime.Parse($"{currentData.Item1.ToString("yyyy/MM/dd")} {newOpenTime.Substring(0, 2)}:{newOpenTime.Substring(2, 2)}");
                                }
                                else
                                {
                                    end = DateTime.Parse($"{currentData.Item1.ToString("yyyy/MM/dd")} {newOpenTime.Substring(0, 2)}:{newOpenTime.Substring(2, 2)}");
                                }
                            }

                            end = end.AddSeconds(periodModeInt);
                        }

                        /// In different periods
                        i--;

                        // The i-- above makes the same point get tested again against the new
                        // bucket. A bucket ending exactly at a session close gets one extra period
                        // in its bound, so points stamped at the close join it. With close 1345
                        // and period 60, key 13:45 takes 13:44:00 up to 13:45:59.
                        if(end.ToString("HHmm") == tradingIntervals[previousInterval].CloseTime)
                        {
                            endForWriteLog = end.AddSeconds(periodModeInt);
                        }
                        else
                        {
                            endForWriteLog = end;
                        }
                        // Every opened bucket gets a key even if no point falls in it; callers
                        // skip the empty ones.
                        dataListByPeriod.Add(end, new List<Tuple<DateTime, double>>());
                    }
                }

                return dataListByPeriod;
            }
            catch (Exception e)
            {
                WriteLog($"GetDataListByPeriod(): Exception {e}" , true);
                // Logged and rethrown, so the catch in UpdateChartWithinTheRange ends that redraw.
                throw e;
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Collection bound to the chart. Index 0 holds the template once initialization has added
        /// it, and the setter ignores the same instance.
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> ChartSeries 
        {
            get
            {
                return this._SeriseInfo.ChartSeries;
            }
            set
            {
                if(this._SeriseInfo.ChartSeries == value)
                {
                    return;
                }
                this._SeriseInfo.ChartSeries = value;
                this.RaisePropertyChanged(nameof(ChartSeries));
            }
        }
        #endregion
        #region Public Commands
        public RemoveSeriesCommand RemoveSeriesCommand { get; set; }
        public ShowHideSeriesCommand ShowHideSeriesCommand { get; set; }
        public SciChartSurfaceMouseUpCommand SciChartSurfaceMouseUpCommand { get; set; }
        public CheckSeriesEmptyCommand CheckSeriesEmptyCommand { get; set; }
        public MenuContentSelectedCommand MenuContentSelectedCommand { get; set; }
        public MenuTitleSelectedCommand MenuTitleSelectedCommand { get; set; }
        public MenuToggleButtonClickCommand MenuToggleButtonClickCommand { get; set; }
        public AddNewToggleButtonCommand AddNewToggleButtonCommand { get; set; }
        public MoveTheToggleButtonsCommand MoveTheToggleButtonsCommand { get; set; }
        public PopupMenuClosedCommand PopupMenuClosedCommand { get; set; }
        public RemoveToggleButtonCommand RemoveToggleButtonCommand { get; set; }
        #endregion
        #region Ctor,Init and functions for private usage
        /// <summary>
        /// Builds empty state only. Services come from QuikVolModule, and no data flows until one
        /// of the initializers runs.
        /// </summary>
        public QuikVolViewModel()
        {
            WriteLog("Initial(): Do the initialize work");
            _SeriseInfo = new SeriesInfo();
            _SeriseInfo.ChartSeries = new ObservableCollection<IRenderableSeriesViewModel>();

            _ColorManager = new ColorManager();

            /// Command
            this.CheckSeriesEmptyCommand = new CheckSeriesEmptyCommand(this);
            this.MenuContentSelectedCommand = new MenuContentSelectedCommand(this);
            this.MenuTitleSelectedCommand = new MenuTitleSelectedCommand();
            this.MenuToggleButtonClickCommand = new MenuToggleButtonClickCommand(this);
            this.AddNewToggleButtonCommand = new AddNewToggleButtonCommand(this);
            this.MoveTheToggleButtonsCommand = new MoveTheToggleButtonsCommand(this);
            this.PopupMenuClosedCommand = new PopupMenuClosedCommand();
            this.RemoveToggleButtonCommand = new RemoveToggleButtonCommand(this);

            /// Chart structure initialization
            _Chart = new ChartInfo<DateTime, double>();
            _Chart.SeriesInfos = new ConcurrentDictionary<string, SeriesInfo<DateTime, double>>();
            _Chart.StopSign = new AutoResetEvent(true);
            _Chart.VisibleRange = null;
            _Chart.VisibleRangeLimit = null;
            _TemplateSeries = new LineRenderableSeriesViewModel();
            _IsSetInitialRange = true;

            /// Label
            this._XAxisVisibleRange = RangeFactory.NewRange(typeof(IndexRange), 1, 10);
            this._XAxisLabelProvider = new QuikVol.Tools.CategoryDateTimeAxisLabelProvider();
            this._YAxisLabelProviderRaw = new YAxisLabelProviderRaw();
            this._YAxisLabelProviderPercentage = new YAxisLabelProviderPercentage();

            /// Preset YAxisLabelProvider to _YAxisLabelProviderRaw
            this.YAxisLabelProvider = _YAxisLabelProviderRaw;

            /// List
            this._HistoryList = new List<SubscribedHistory>();
            this._HistoryList_Backup = new List<SubscribedHistory>();
            this._RealtimeList = new List<SubscribedHistory>();

            this._ToggleButtonInfos = new ObservableCollection<ToggleButtonInfo>();

            /// Annotation
            this._AnnotaionSet = new ObservableCollection<IAnnotationViewModel>();

            /// Symbol
            this._SymbolsNeedToBeShowed = new List<string>();

            this._FakeDataGenerators = new List<FakeDataGenerator>();

            /// DayIndexList is used to save some specific index to distinguish the points between two days
            this._DayIndexList = new List<int>();

            this.IsEnabledRolloverModifier = false;

            /// Initialize the mode to show Raw data
            this.ValueMode = ValueModeEnum.RawData;

            this.PeriodMode = PeriodModeEnum.None;

            this.ShowDayMode = ShowDayModeEnum.None;

            this.PercentageBaseMode = PercentageBaseModeEnum.FirstDataInCahrt;

            this.HASH = this.GetHashCode();
            this._QueueForOnQuoteData = new ConcurrentQueue<Tuple<string, QuoteData>>();
            this._QueueForGreeksData = new ConcurrentQueue<Tuple<string, GreeksData>>();

            this._SelectionMenuInfo = new SelectionMenuInfo();

            this._Lock = new object();

            // Service references are taken from QuikVolModule's static members at construction.
            _QuoteService = QuikVolModule.QuoteService;
            _GreekServices = QuikVolModule.GreekServices;
            _SymbolInfoService = QuikVolModule.SymbolInfoService;
            _OrderService = QuikVolModule.OrderService;
        }

        /// <summary>
        /// Hooks only the events of the chosen mode: history ticks and greeks for 平值隱含波動率走勢圖,
        /// one-second history and quotes for the rest. It then starts the matching consumer loop.
        /// It runs once per initialization, before the adapter exists.
        /// </summary>
        private void RegisterCallBack(ModeEnum mode)
        {
            if(mode == ModeEnum.平值隱含波動率走勢圖)
            {
                this._QuoteService.OnHistoryTickData += OnHistoryTickData;
                this._QuoteService.OnGreeksData += OnGreeksData;
                KeepGettingDataForGreekData();
            }
            else
            {
                this._QuoteService.On1SecData += On1SecData;
                this._QuoteService.OnQuoteData += OnQuoteData;
                KeepGettingDataForQuoteData();
            }
        }
        /// <summary>
        /// Only enqueues, so the service's thread returns at once; all processing happens in
        /// KeepGettingDataForGreekData.
        /// </summary>
        private void OnGreeksData(string strSymbol, GreeksData greeksData)
        {
            _QueueForGreeksData.Enqueue(new Tuple<string, GreeksData>(strSymbol, greeksData));
        }
        /// <summary>
        /// History reply for one request in the 平值隱含波動率走勢圖 mode. It checks the reply, then on a
        /// pool task reads itemCount items and forward-fills them to one point per trading second.
        /// It stores the list as AllDatas and, once all visible series are loaded, sets the view.
        /// </summary>
        private void OnHistoryTickData(string symbolName, int startTime, int endTime, int itemCount)
        {
            if(this._IsInitialized == false)
            {
                return;
            }

            // Replies for symbols without a series are ignored.
            if(this._Chart == null || this._Chart.SeriesInfos == null || !this._Chart.SeriesInfos.ContainsKey(symbolName))
            {
                return;
            }

            // Only replies matching a pending request on symbol, start and end are used.
            bool isSpreadSubscribed = SubscriptionCheck(symbolName, startTime, endTime);

            if(isSpreadSubscribed == false)
            {
                this.WriteLog($"OnHistoryTickData(): Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}] is not subscribed. Return !");
                return;
            }

            // A count of -1 leaves the request pending in _HistoryList.
            if(itemCount == -1)
            {
                WriteLog($"OnHistoryTickData(): Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}] ItemCount = -1. Return !");
                return;
            }

            // An empty reply still completes the request: it is removed, unsubscribed and marked
            // loaded, so the all-loaded check can pass.
            if(itemCount == 0)
            {
                WriteLog($"OnHistoryTickData(): Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}] ItemCount = 0. Return !");
                RemoveFromHistory(symbolName, startTime, endTime);
                UnsubHistoryDatas(symbolName, startTime, endTime);
                _Chart.SeriesInfos[symbolName].IsLoaded = true;
                // The progress bar is hidden here even if other series are still loading.
                this.IsShowProgressBar = false;
                return;
            }

            WriteLog($"OnHistoryTickData(): Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}]");
            // Removed before the task starts, so a second reply with the same key fails
            // SubscriptionCheck.
            RemoveFromHistory(symbolName, startTime, endTime);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Waits for any earlier batch to finish.
                    this._ARE_ForOnMatchListData.WaitOne();

                    List<Tuple<DateTime, double>> dataList = new List<Tuple<DateTime, double>>();

                    int last = itemCount - 1;

                    for(int i = 0; i < itemCount; i++)
                    {
                        // Items are fetched from the service by index.
                        HistoryTickData matchListData = this._QuoteService.GetHistoryTickData(symbolName, startTime, endTime, i);

                        if(matchListData != null)
                        {
                            DateTime currentTime;

                            // Items whose date and time do not convert are skipped.
                            if(!GlobalFunction.GetLocalTime(matchListData.Date, matchListData.Time, out currentTime))
                            {
                                WriteLog($"OnHistoryTickData() time error!! TradingDay:{matchListData.Date}, TradingHours:{matchListData.Time}");
                                continue;
                            }

                            // Ticks outside every trading session are dropped.
                            if(CheckIntervalIndex(this._TradingInterval, currentTime) == -1)
                            {
                                continue;
                            }
                            
                            double currentValue = double.NaN;
                            // "-" marks an item without volatility; it is skipped rather than
                            // stored as NaN.
                            if(matchListData.VolatilityString != "-")
                            {
                                currentValue = double.Parse(matchListData.VolatilityString);
                            }
                            else
                            {
                                WriteLog($"OnHistoryTickData() Got invalid volatility ");
                                continue;
                            }

                            /// Post the current data in dataList to the chartInfo
                            dataList.Add(new Tuple<DateTime, double>(currentTime, currentValue));

                            // Equal timestamps are only logged here; they are removed after
                            // sorting.
                            if(dataList.Count >= 2 && dataList[dataList.Count-2].Item1 == dataList.Last().Item1)
                            {
                                WriteLog($"OnHistoryTickData() The Data of Index: [{dataList.Count - 2}] Time: [{dataList[dataList.Count - 2].Item1}] Value: [{dataList[dataList.Count - 2].Item2}] and Index: [{dataList.Count - 1}]  Time: [{dataList[dataList.Count - 1].Item1}] Value: [{dataList[dataList.Count - 1].Item2}] ");
                            }

                            if(dataList.Count == 1)
                            {
                                WriteLog($"OnHistoryTickData(): Adding the first Data: Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}], Time: [{currentTime.ToString("yyyy/MM/dd HH:mm:ss")}], Value: [{dataList.Last().Item2}]");
                            }
                            else if (i == last)
                            {
                                WriteLog($"OnHistoryTickData(): Adding the last Data: Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}], Time: [{currentTime.ToString("yyyy/MM/dd HH:mm:ss")}], Value: [{dataList.Last().Item2}]");
                            }
                        }
                        else
                        {
                            WriteLog($"OnHistoryTickData(): Got Null data");
                        }
                    }// for i

                    /// Unsubscribe the history tick data
                    UnsubHistoryDatas(symbolName, startTime, endTime);

                    /// Sort the List
                    dataList.Sort((x, y) => { return x.Item1.CompareTo(y.Item1); });

                    /// Handle the continue time for the holiday
                    Dictionary<DateTime, Dictionary<string, List<Tuple<DateTime, DateTime>>>> rangeDetail = GetRangeDetail(symbolName, this._SingleDayTimeRange, 2, DayDirection.Add, dataList.First().Item1);

                    // GetRangeDetail gives the sessions of two trading days from the first point.
                    // h walks dataList while the loops below step through every second of those
                    // sessions.
                    int h = 0;

                    /// Prevent there are some data with the same DateTime
                    int lastIndex = 0;
                    // Of a run of equal times at the front, only the last point stays.
                    while(dataList.Count > 1 && dataList[lastIndex].Item1 == dataList[lastIndex + 1].Item1)
                    {
                        dataList.RemoveAt(lastIndex);
                    }

                    foreach(var dateData in rangeDetail.Values)
                    {
                        foreach(var intervalData in dateData.Values)
                        {
                            for(int j = 0; j < intervalData.Count; j++)
                            {
                                DateTime startPoint = intervalData[j].Item1;
                                // Seconds from session open to close. The inner loop runs count +
                                // 1 times, so both ends are included.
                                int count = Convert.ToInt32(intervalData[j].Item2.Subtract(startPoint).TotalSeconds);

                                for(int i = 0; i <= count; i++)
                                {
                                    DateTime times = startPoint.AddSeconds(i);
                                    Tuple<DateTime, double> res = null;
                                    
             
                                    // Past the last point, filling of this session stops. Later
                                    // sessions also stop at their first step, so nothing is added
                                    // after the last real point.
                                    if(h > dataList.Count - 1)
                                    {
                                        break;
                                    }
                                    res = dataList[h];

                                    /// Handle the holiday
                                    if(res.Item1 != times)
                                    {
                                        // Seconds before the first real point are not filled.
                                        if(h == 0)
                                        {
                                            continue;
                                        }
                                        // A missing second gets a copy of the previous value.
                                        // Points at 09:00:00 = 10 and 09:00:03 = 11 become
                                        // 09:00:00, :01 and :02 at 10, then 09:00:03 at 11.
                                        dataList.Insert(h, new Tuple<DateTime, double>(times, dataList[h - 1].Item2));
                                    }

                                    h++;

                                    // After moving on, earlier duplicates of the time now at h are
                                    // removed, so the later one stays.
                                    while(h+1 <= dataList.Count-1 && dataList[h].Item1 == dataList[h + 1].Item1)
                                    {
                                        dataList.RemoveAt(h);
                                    }
                                }
                            }
                        }
                    }
                    // The filled list replaces AllDatas outright, dropping anything realtime had
                    // appended before.
                    _Chart.SeriesInfos[symbolName].AllDatas = dataList;
                    // The first stored point, used as the percentage base when the first visible
                    // value is NaN.
                    _Chart.SeriesInfos[symbolName].FirstNonZeroItem = new Tuple<DateTime, double>(dataList.First().Item1, dataList.First().Item2);

                    WriteLog($"OnHistoryTickData() Symbol: [{symbolName}] FirstNonZeroItem: [{_Chart.SeriesInfos[symbolName].FirstNonZeroItem}]");

                    _Chart.SeriesInfos[symbolName].IsLoaded = true;

                    // Pads the other series with NaN at the front, so all of them start at the
                    // same time.
                    FillTheEmptyHole(this._Chart);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        lock(_Lock)
                        {
                            // The view is set only when every visible series reports loaded;
                            // earlier batches stop after storing their data.
                            if(this._Chart.SeriesInfos.Where(p => p.Value.Series.IsVisible).Count() == this._Chart.SeriesInfos.Where(p => p.Value.Series.IsVisible && p.Value.IsLoaded).Count())
                            {
                                /// Reset the ChartSeries, because the SciChart needs time to update it.
                                this._TemplateSeries.DataSeries = null;

                                // On the first full load, PeriodMode OneSecond clears the caches
                                // and rescales the range, then ShowOneDay moves to the last day's
                                // start.
                                if(this._IsSetInitialRange)
                                {
                                    this._IsSetInitialRange = false;

                                    this.PeriodMode = PeriodModeEnum.OneSecond;

                                    this.ShowDayMode = ShowDayModeEnum.ShowOneDay;
                                }
                                else
                                {
                                    // Later loads only redraw within the current range.
                                    UpdateChartWithinTheRange();
                                }

                                /// Update _LastUpdatedDataIndex
                                if(this._Chart.SeriesInfos.Count > 0)
                                {
                                    // Baseline for the consumer loops, computed as in the
                                    // PeriodMode setter.
                                    this._LastUpdatedDataIndex = (int)Math.Ceiling(this._Chart.SeriesInfos.OrderByDescending(p => p.Value.AllDatas.Count).FirstOrDefault().Value.AllDatas.Count / Convert.ToDouble(this._PeriodMode));
                                }
                                
                                this.IsShowProgressBar = false;
                                WriteLog("OnHistoryTickData() Disable the progress bar");
                            }
                        }
                    });
                }
                catch(Exception e)
                {
                    // Failures are logged here, for example when every item was skipped and
                    // dataList.First() throws. The series is then not marked loaded.
                    WriteLog($"OnHistoryTickData() Exception: {e}" , true);
                    this.IsShowProgressBar = false;
                }
                finally
                {
                    // Released on every path, so later batches are not blocked.
                    this._ARE_ForOnMatchListData.Set();
                }
            });


        }//OnHistoryTickData
        /// <summary>
        /// Consumer loop for realtime greeks in the 平值隱含波動率走勢圖 mode. It waits for initialization
        /// and data, then checks each queued item's subscription, time, session and value and
        /// pushes it onto its series' Queue. When no history is loading, it moves that series'
        /// queued points into AllDatas with gap filling and updates the chart on the dispatcher.
        /// </summary>
        private void KeepGettingDataForGreekData()
         {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    while(this._IsKeepGettingData)
                    {
                        // SpinWait.SpinUntil returns only when its condition is true, spinning and
                        // yielding in the meantime.
                        SpinWait.SpinUntil(() => { return this._IsInitialized; });

                        SpinWait.SpinUntil(() => { return !this._QueueForGreeksData.IsEmpty; });

                        while(true)
                        {
                            Tuple<string, GreeksData> data;

                            // Drains the queue until it is empty, then goes back to waiting.
                            if(!this._QueueForGreeksData.TryDequeue(out data))
                            {
                                break;
                            }


                            string symbolName = data.Item1;
                            GreeksData matchList = data.Item2;
                            // Data for symbols without a live subscription is dropped. The null
                            // pair Dispose enqueues only wakes this loop and is dropped by this
                            // check or the empty-symbol check below.
                            SubscribedHistory spread = this._RealtimeList.Where(p => p.SpreadName == symbolName).FirstOrDefault();

                            if(spread == null)
                            {
                                continue;
                            }
                            

                            if(string.IsNullOrEmpty(symbolName))
                            {
                                WriteLog($"KeepGettingDataForGreekData(): Symbol is empty");
                                continue;
                            }

                            if(matchList != null)
                            {
                                DateTime localTime;
                                if(!GlobalFunction.GetLocalTime(matchList.TradingDay, matchList.TradingHours, out localTime))
                                {
                                    WriteLog($"KeepGettingDataForGreekData() time error!! TradingDay:{matchList.TradingDay}, TradingHours:{matchList.TradingHours}");
                                    continue;
                                }

                                // Points outside trading sessions are dropped.
                                if(CheckIsInTheTradingInterval(this._TradingInterval, localTime) == false)
                                {
                                    continue;
                                }

                                double currentValue;
                                if(matchList.VolatilityString != "-")
                                {
                                    currentValue = double.Parse(matchList.VolatilityString);
                                }
                                else
                                {
                                    WriteLog($"KeepGettingDataForGreekData(): Got invalid volatility");
                                    continue;
                                }

                                if(_Chart.SeriesInfos.ContainsKey(symbolName))
                                {
                                    // Each point goes through the series' own Queue, so points
                                    // that arrive during loading are kept.
                                    _Chart.SeriesInfos[symbolName].Queue.Enqueue(new Tuple<DateTime, double>(localTime, currentValue));
                                    WriteLog($"KeepGettingDataForGreekData() Enqueue Symbol:[{symbolName}] Time: [{localTime.ToString("yyyy/MM/dd HH:mm:ss")}] Value:[{currentValue}]");
                                }
                                else
                                {
                                    continue;
                                }

                                IRenderableSeriesViewModel currentRenderableSeriesViewModel = _Chart.SeriesInfos[symbolName].Series;
                                // Current SciChart data series, used below for its count and for
                                // SuspendUpdates.
                                XyDataSeries<DateTime, double> series = currentRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                                List<Tuple<DateTime, double>> dataList = _Chart.SeriesInfos[symbolName].AllDatas;

                                // Nothing leaves the Queue while the progress bar is shown; those
                                // points wait for the next point of this symbol after loading.
                                if(this._IsShowProgressBar == false)
                                {
                                    while(_Chart.SeriesInfos[symbolName].Queue.IsEmpty == false && this._IsShowProgressBar == false)
                                    {
                                        Tuple<DateTime, double> tempData;

                                        if(_Chart.SeriesInfos[symbolName].Queue.TryDequeue(out tempData))
                                        {
                                            // Only points at or after the last stored time are
                                            // taken; an older one is logged and dropped.
                                            if(dataList.Count > 0 && DateTime.Compare(tempData.Item1, dataList.Last().Item1) >= 0 || dataList.Count == 0)
                                            {
                                                bool isDoNotAppending = false;

                                                /// Fill the break value between the two different interval
                                                if(dataList.Count > 0)
                                                {
                                                    DateTime rawTime = dataList[dataList.Count-1].Item1;
                                                    double rawValue = dataList[dataList.Count-1].Item2;
                                                    int timeIndex = CheckIntervalIndex(this._TradingInterval, rawTime);
                                                    int timeNum = CheckIntervalIndex(this._TradingInterval, tempData.Item1);
                                                    int distance = (int)tempData.Item1.Subtract(rawTime).TotalSeconds;
                                                    // Same session with a gap over one second: the last
                                                    // value is repeated for the missing seconds. A last
                                                    // point at 10:00:00 = 5 and a new one at 10:00:04
                                                    // add 10:00:01 to 10:00:03 at 5.
                                                    if(timeIndex == timeNum && distance > 1)
                                                    {
                                                        for(int i = 1; i < distance; i++)
                                                        {
                                                            dataList.Add(new Tuple<DateTime, double>(rawTime.AddSeconds(i), rawValue));
                                                        }
                                                    }
                                                    else if(distance != 1)
                                                    {
                                                        // Same second: an equal value is ignored, and a
                                                        // different one replaces the last point.
                                                        if(distance == 0)
                                                        {
                                                            if(rawValue == tempData.Item2)
                                                            {
                                                                continue;
                                                            }
                                                            /// 時間戳記一樣但資料不一樣。把舊有的資料覆蓋到新的資料，並跳過 dataList.Add
                                                            isDoNotAppending = true;
                                                        }
                                                        else
                                                        {
                                                            // A change of session with a gap is filled first up
                                                            // to the old session's close. A last point at
                                                            // 11:59:58 with close 1200 gives a distance of 2 and
                                                            // adds 11:59:59.
                                                            string closeTime = this._TradingInterval[timeIndex].CloseTime;
                                                            distance = GetTheDiffSeconds(this._TradingInterval, timeIndex, false, true, closeTime, rawTime);

                                                            for(int i = 1; i < distance; i++)
                                                            {
                                                                dataList.Add(new Tuple<DateTime, double>(rawTime.AddSeconds(i), rawValue));
                                                            }

                                                            /// Because of the special case: from the morning to the evening to the next morning
                                                            int intervalIndex = CheckIntervalIndex(this._TradingInterval, tempData.Item1);
                                                            // If the new point is not at its session's open, the
                                                            // gap from that open is filled with the last value:
                                                            // open 1330 and a new point at 13:30:05 add 13:30:00
                                                            // to 13:30:04.
                                                            if(String.Format("{0}00",this._TradingInterval[intervalIndex].OpenTime) != tempData.Item1.ToString("HHmmss"))
                                                            {
                                                                distance = this.GetTheDiffSeconds(this._TradingInterval, intervalIndex,true, false, this._TradingInterval[intervalIndex].OpenTime, tempData.Item1);
                                                                for(int i = distance; i > 0; i--)
                                                                {
                                                                    dataList.Add(new Tuple<DateTime, double>(tempData.Item1.AddSeconds(-i), rawValue));
                                                                    // A filled point landing on the first session's open
                                                                    // is recorded in _DayIndexList.
                                                                    if(dataList.Last().Item1.ToString("HHmmss") == (this._TradingInterval.First().OpenTime+"00"))
                                                                    {
                                                                        this._DayIndexList.Add(dataList.Count - 1);
                                                                    }
                                                                }
                                                            }//if(String.Format("{0}00", ...)
                                                        }
                                                    }

                                                }


                                                /// Update the dataList
                                                if(isDoNotAppending)
                                                {
                                                    // Overwrite case from the same-second branch.
                                                    dataList[dataList.Count - 1] = new Tuple<DateTime, double>(tempData.Item1, tempData.Item2);
                                                }
                                                else
                                                {
                                                    dataList.Add(new Tuple<DateTime, double>(tempData.Item1, tempData.Item2));
                                                }

                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    using(series.SuspendUpdates())
                                                    {
                                                        // The view follows only when it reaches the series'
                                                        // end (Max + 1 at least its count) and the series is
                                                        // visible; otherwise only the annotation moves.
                                                        if(Convert.ToInt32(this._XAxisVisibleRange.Max)+1 >= series.Count && currentRenderableSeriesViewModel.IsVisible)
                                                        {
                                                            // New bucket count of this series at the current
                                                            // period.
                                                            int toShowDataIndex = Convert.ToInt32(Math.Ceiling(dataList.Count / Convert.ToDouble(this.PeriodMode)));
                                                            // Cache and template are cleared so the next redraw
                                                            // includes the new point.
                                                            this._Chart.SeriesInfos[symbolName].AllDatasForPeriodMode.Clear();
                                                            this._TemplateSeries.DataSeries = null;
                                                            // More buckets than last time: both ends slide by
                                                            // the difference. In day mode only Max moves, so the
                                                            // window widens from the day start. With last 100
                                                            // and now 101, range 40..110 becomes 41..111.
                                                            if(toShowDataIndex > this._LastUpdatedDataIndex)
                                                            {
                                                                /// The distance between the new and old toShowDataIndex.
                                                                int distance = toShowDataIndex - this._LastUpdatedDataIndex;
                                                                this._LastUpdatedDataIndex = toShowDataIndex;
                                                                this.XAxisVisibleRange = new IndexRange(this._ShowDayMode == ShowDayModeEnum.None ? Convert.ToInt32(this._XAxisVisibleRange.Min) + distance : Convert.ToInt32(this._XAxisVisibleRange.Min),
                                                                                                        Convert.ToInt32(this._XAxisVisibleRange.Max) + distance);
                                                            }
                                                            else
                                                            {
                                                                // Same bucket count as before: redraw in place.
                                                                UpdateChartWithinTheRange();
                                                            }
                                                        }// if(maxValueOfVisibleRange >= series.Count)
                                                        else
                                                        {
                                                            // The view is scrolled away from the end, so the
                                                            // data is stored but only the last-value annotation
                                                            // is updated.
                                                            UpdateAnnotationForTheNewestData(symbolName);
                                                        }
                                                    }
                                                });
                                            }
                                            else
                                            {
                                                WriteLog($"KeepGettingDataForGreekData() Random real-time data collected. Symbol:[{symbolName}] Time: [{tempData.Item1.ToString("yyyy/MM/dd HH:mm:ss")}] Value:[{tempData.Item2}]");
                                            }
                                        }// if

                                    }// while

                                }// if(_IsShowProgressBar == false)
                            }// if(matchList != null)
                        }//while(true)

                    }// while(_IsKeepGettingData)

                }
                catch(Exception e)
                {
                    WriteLog($"KeepGettingDataForGreekData(): Exception: {e}" , true);
                    if(this._IsKeepGettingData)
                    {
                        // Restarts itself in a new task after an exception unless Dispose has
                        // stopped it; the item being handled is lost.
                        KeepGettingDataForGreekData();
                    }
                }
            });// Task.Factory.StartNew(() =>

        }
        /// <summary>
        /// Only enqueues, so the service's thread returns at once; all processing happens in
        /// KeepGettingDataForQuoteData.
        /// </summary>
        private void OnQuoteData(string symbolName, QuoteData quoteDate)
        {
            _QueueForOnQuoteData.Enqueue(new Tuple<string, QuoteData>(symbolName, quoteDate));
        }
        /// <summary>
        /// History reply for one request in every other mode. It is handled like OnHistoryTickData
        /// except for how items are read and valued.
        /// </summary>
        private void On1SecData(string symbolName, int startTime, int endTime, int itemCount)
        {
            if (this._IsInitialized == false)
            {
                return;
            }

            if (_Chart == null || _Chart.SeriesInfos == null || !_Chart.SeriesInfos.ContainsKey(symbolName))
            {
                return;
            }

            bool isSpreadSubscribed = SubscriptionCheck(symbolName, startTime, endTime);
            if (isSpreadSubscribed == false)
            {
                WriteLog($"On1SecData(): Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}] is not subscribed. Return !");
                return;
            }

            if (itemCount == -1)
            {
                WriteLog($"On1SecData(): Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}] ItemCount = -1. Return !");
                return;
            }

            if (itemCount == 0)
            {
                WriteLog($"On1SecData(): Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}] ItemCount = 0. Return !");
                RemoveFromHistory(symbolName, startTime, endTime);
                UnsubHistoryDatas(symbolName, startTime, endTime);
                _Chart.SeriesInfos[symbolName].IsLoaded = true;
                this.IsShowProgressBar = false;
                return;
            }

            WriteLog($"On1SecData(): Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}]");
            RemoveFromHistory(symbolName, startTime, endTime);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    this._ARE_ForOnMatchListData.WaitOne();

                    List<Tuple<DateTime, double>> dataList = new List<Tuple<DateTime, double>>();

                    int last = itemCount - 1;

                    for(int i = 0; i < itemCount; i++)
                    {
                        MatchListData matchListData = this._QuoteService.Get1SecData(symbolName, startTime, endTime, i);

                        if(matchListData != null)
                        {
                            DateTime currentTime;

                            if(!GlobalFunction.GetLocalTime(matchListData.Date, matchListData.FilledTime, out currentTime))
                            {
                                WriteLog($"On1SecData() time error!! TradingDay:{matchListData.Date}, TradingHours:{matchListData.FilledTime}");
                                continue;
                            }

                            // -1 is only a placeholder; every stored point gets a parsed price.
                            double currentValue = -1;

                            // Only items inside a trading session are stored.
                            if(CheckIntervalIndex(this._TradingInterval, currentTime) != -1)
                            {
                                // long.MinValue marks a missing price; the item is skipped.
                                if(matchListData.TradingPrice != long.MinValue)
                                {
                                    // The stored price is the raw integer divided by 10^10.
                                    currentValue = matchListData.TradingPrice / Math.Pow(10d, 10);
                                }
                                else
                                {
                                    WriteLog($"On1SecData() Got NaN Data Symbol: [{symbolName}] Time: [{currentTime.ToString("yyyy/MM/dd HH:mm:ss")}]");
                                    continue;
                                }

                                /// Post the current data in dataList to the chartInfo
                                dataList.Add(new Tuple<DateTime, double>(currentTime, currentValue));

                                if(dataList.Count >= 2 && dataList[dataList.Count-2].Item1 == dataList.Last().Item1)
                                {
                                    WriteLog($"On1SecData() The Data of Index: [{dataList.Count - 2}] Time: [{dataList[dataList.Count - 2].Item1}] Value: [{dataList[dataList.Count - 2].Item2}] and Index: [{dataList.Count - 1}]  Time: [{dataList[dataList.Count - 1].Item1}] Value: [{dataList[dataList.Count - 1].Item2}] ");
                                }

                                if(i == 0)
                                {
                                    WriteLog($"On1SecData(): Adding the first Data: Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}], Time: [{currentTime.ToString("yyyy/MM/dd HH:mm:ss")}], Value: [{currentValue}]");
                                }
                                else if (i == last)
                                {
                                    WriteLog($"On1SecData(): Adding the last Data: Symbol:[{symbolName}], StartTime:[{startTime}], EndTime:[{endTime}], ItemCount:[{itemCount}], Time: [{currentTime.ToString("yyyy/MM/dd HH:mm:ss")}], Value: [{currentValue}]");
                                }
                            }
                        }
                        else
                        {
                            WriteLog($"On1SecData(): Got Null data");
                        }
                    }// for i

                    /// Unsubscribe the history tick data
                    UnsubHistoryDatas(symbolName, startTime, endTime);

                    /// Sort the List
                    dataList.Sort((x, y) => { return x.Item1.CompareTo(y.Item1); });

                    /// Handle the continue time for the holiday
                    Dictionary<DateTime, Dictionary<string, List<Tuple<DateTime, DateTime>>>> rangeDetail = GetRangeDetail(symbolName, this._SingleDayTimeRange, 2, DayDirection.Add, dataList.First().Item1);

                    // Same sorting, front de-duplication and per-second forward fill as
                    // OnHistoryTickData.
                    int h = 0;
                    /// Prevent there are some data with the same DateTime
                    int lastIndex = 0;
                    while(dataList.Count > 1 && dataList[lastIndex].Item1 == dataList[lastIndex + 1].Item1)
                    {
                        dataList.RemoveAt(lastIndex);
                    }

                    foreach(var dateData in rangeDetail.Values)
                    {
                        foreach(var intervalData in dateData.Values)
                        {
                            for(int j = 0; j < intervalData.Count; j++)
                            {
                                DateTime startPoint = intervalData[j].Item1;
                                int count = Convert.ToInt32(intervalData[j].Item2.Subtract(startPoint).TotalSeconds);

                                for(int i = 0; i <= count; i++)
                                {
                                    DateTime times = startPoint.AddSeconds(i);
                                    Tuple<DateTime, double> res = null;
                                    
             
                                    if(h > dataList.Count - 1)
                                    {
                                        break;
                                    }
                                    res = dataList[h];

                                    /// Handle the holiday
                                    if(res.Item1 != times)
                                    {
                                        if(h == 0)
                                        {
                                            continue;
                                        }
                                        dataList.Insert(h, new Tuple<DateTime, double>(times, dataList[h - 1].Item2));
                                    }

                                    h++;

                                    while(h+1 <= dataList.Count-1 && dataList[h].Item1 == dataList[h + 1].Item1)
                                    {
                                        dataList.RemoveAt(h);
                                    }
                                }
                            }
                        }
                    }
                    _Chart.SeriesInfos[symbolName].AllDatas = dataList;
                    _Chart.SeriesInfos[symbolName].FirstNonZeroItem = new Tuple<DateTime, double>(dataList.First().Item1, dataList.First().Item2);

                    WriteLog($"On1SecData() Symbol: [{symbolName}] FirstNonZeroItem: [{_Chart.SeriesInfos[symbolName].FirstNonZeroItem}]");

                    _Chart.SeriesInfos[symbolName].IsLoaded = true;

                    FillTheEmptyHole(this._Chart);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        lock(_Lock)
                        {
                            // Same all-loaded check and first-load switch as OnHistoryTickData.
                            if(this._Chart.SeriesInfos.Where(p => p.Value.Series.IsVisible).Count() == this._Chart.SeriesInfos.Where(p => p.Value.Series.IsVisible && p.Value.IsLoaded).Count())
                            {
                                this._TemplateSeries.DataSeries = null;
                                if(this._IsSetInitialRange)
                                {
                                    this._IsSetInitialRange = false;

                                    this.PeriodMode = PeriodModeEnum.OneSecond;

                                    this.ShowDayMode = ShowDayModeEnum.ShowOneDay;
                                }
                                else
                                {
                                    UpdateChartWithinTheRange();
                                }
                                
                                /// Update _LastUpdatedDataIndex
                                if(this._Chart.SeriesInfos.Count > 0)
                                {
                                    this._LastUpdatedDataIndex = (int)Math.Ceiling(this._Chart.SeriesInfos.OrderByDescending(p => p.Value.AllDatas.Count).FirstOrDefault().Value.AllDatas.Count / Convert.ToDouble(this._PeriodMode));
                                }

                                this.IsShowProgressBar = false;
                                WriteLog("On1SecData() Disable the progress bar");
                            }
                        }
                    });
                }
                catch(Exception e)
                {
                    WriteLog($"On1SecData() Exception: {e}" , true);
                    this.IsShowProgressBar = false;
                }
                finally
                {
                    this._ARE_ForOnMatchListData.Set();
                }
            });
        }
        /// <summary>
        /// Consumer loop for quotes in every mode except 平值隱含波動率走勢圖. It works like
        /// KeepGettingDataForGreekData, except that prices come from TradingPrice and the values at
        /// a session change come from the quote's ReferencePrice.
        /// </summary>
        private void KeepGettingDataForQuoteData()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    while(this._IsKeepGettingData)
                    {
                        SpinWait.SpinUntil(() => { return this._IsInitialized; });

                        SpinWait.SpinUntil(() => { return !this._QueueForOnQuoteData.IsEmpty; });

                        while(true)
                        {
                            Tuple<string, QuoteData> data;

                            if(!this._QueueForOnQuoteData.TryDequeue(out data))
                            {
                                break;
                            }
                            

                            string symbolName = data.Item1;
                            QuoteData matchList = data.Item2;

                            SubscribedHistory spread = this._RealtimeList.Where(p => p.SpreadName == symbolName).FirstOrDefault();
                            if(spread == null)
                            {
                                continue;
                            }
                            

                            if(string.IsNullOrEmpty(symbolName))
                            {
                                WriteLog($"KeepGettingDataForQuoteData(): Symbol is empty");
                                continue;
                            }

                            if(matchList != null)
                            {
                                DateTime localTime;
                                if(!GlobalFunction.GetLocalTime(matchList.TradeDate, matchList.FilledTime, out localTime))
                                {
                                    WriteLog($"KeepGettingDataForQuoteData() time error!! TradingDay:{matchList.TradeDate}, TradingHours:{matchList.FilledTime}");
                                    continue;
                                }

                                if(CheckIsInTheTradingInterval(this._TradingInterval, localTime) == false)
                                {
                                    continue;
                                }

                                double currentValue = double.NaN;
                                // long.MinValue marks a quote without a trade price; it is
                                // skipped.
                                if(matchList.TradingPrice == long.MinValue)
                                {
                                    WriteLog($"KeepGettingDataForQuoteData() Got NaN Data Symbol: [{symbolName}] Time: [{localTime.ToString("yyyy/MM/dd HH:mm:ss")}]");
                                    continue;
                                }
                                else
                                {
                                    // Same 10^10 divisor as the one-second history.
                                    currentValue = matchList.TradingPrice / Math.Pow(10d, 10);
                                }

                                if(_Chart.SeriesInfos.ContainsKey(symbolName))
                                {
                                    _Chart.SeriesInfos[symbolName].Queue.Enqueue(new Tuple<DateTime, double>(localTime, currentValue));
                                    WriteLog($"KeepGettingDataForQuoteData() Enqueue Symbol:[{symbolName}] Time: [{localTime.ToString("yyyy/MM/dd HH:mm:ss")}] Value:[{currentValue}]");
                                }
                                else
                                {
                                    continue;
                                }

                                IRenderableSeriesViewModel currentRenderableSeriesViewModel = _Chart.SeriesInfos[symbolName].Series;
                                XyDataSeries<DateTime, double> series = currentRenderableSeriesViewModel.DataSeries as XyDataSeries<DateTime, double>;
                                List<Tuple<DateTime, double>> dataList = _Chart.SeriesInfos[symbolName].AllDatas;

                                if(this._IsShowProgressBar == false)
                                {
                                    while(_Chart.SeriesInfos[symbolName].Queue.IsEmpty == false && this._IsShowProgressBar == false)
                                    {
                                        Tuple<DateTime, double> tempData;

                                        if(_Chart.SeriesInfos[symbolName].Queue.TryDequeue(out tempData))
                                        {
                                            if(dataList.Count > 0 && DateTime.Compare(tempData.Item1, dataList.Last().Item1) >= 0 || dataList.Count == 0)
                                            {
                                                bool isDoNotAppending = false;

                                                /// Fill the break value between the two different interval
                                                if(dataList.Count > 0)
                                                {
                                                    DateTime rawTime = dataList[dataList.Count-1].Item1;
                                                    double rawValue = dataList[dataList.Count-1].Item2;
                                                    int timeIndex = CheckIntervalIndex(this._TradingInterval, rawTime);
                                                    int timeNum = CheckIntervalIndex(this._TradingInterval, tempData.Item1);
                                                    int distance = (int)tempData.Item1.Subtract(rawTime).TotalSeconds;
                                                    if(timeIndex == timeNum && distance > 1)
                                                    {
                                                        for(int i = 1; i < distance; i++)
                                                        {
                                                            dataList.Add(new Tuple<DateTime, double>(rawTime.AddSeconds(i), rawValue));
                                                        }
                                                    }
                                                    else if(distance != 1)
                                                    {
                                                        if(distance == 0)
                                                        {
                                                            if(rawValue == tempData.Item2)
                                                            {
                                                                continue;
                                                            }
                                                            /// 時間戳記一樣但資料不一樣。把舊有的資料覆蓋到新的資料，並跳過 dataList.Add
                                                            isDoNotAppending = true;
                                                        }
                                                        else
                                                        {
                                                            string closeTime = this._TradingInterval[timeIndex].CloseTime;
                                                            distance = GetTheDiffSeconds(this._TradingInterval, timeIndex, false, true, closeTime, rawTime);

                                                            for(int i = 1; i < distance; i++)
                                                            {
                                                                dataList.Add(new Tuple<DateTime, double>(rawTime.AddSeconds(i), rawValue));
                                                            }

                                                            /// Because of the special case: from the morning to the evening to the next morning
                                                            int intervalIndex = CheckIntervalIndex(this._TradingInterval, tempData.Item1);
                                                            if(String.Format("{0}00",this._TradingInterval[intervalIndex].OpenTime) != tempData.Item1.ToString("HHmmss"))
                                                            {
                                                                distance = this.GetTheDiffSeconds(this._TradingInterval, intervalIndex,true, false, this._TradingInterval[intervalIndex].OpenTime, tempData.Item1);
                                                                /// Use Reference Price
                                                                double previousItem2 = matchList.ReferencePrice / Math.Pow(10d, 10);
                                                                // Seconds from the new session's open up to the new
                                                                // point are filled with ReferencePrice / 10^10
                                                                // rather than the last traded value.
                                                                for(int i = distance; i > 0; i--)
                                                                {
                                                                    dataList.Add(new Tuple<DateTime, double>(tempData.Item1.AddSeconds(-i), previousItem2));
                                                                    if(dataList.Last().Item1.ToString("HHmmss") == (this._TradingInterval.First().OpenTime+"00"))
                                                                    {
                                                                        this._DayIndexList.Add(dataList.Count - 1);
                                                                    }
                                                                }
                                                            }//if(String.Format("{0}00", ...)
                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    // First realtime point for an empty series: the gap
                                                    // from its session's open up to it is filled with
                                                    // the reference price, then the other series are
                                                    // padded to line up.
                                                    int timeIndex = CheckIntervalIndex(this._TradingInterval, tempData.Item1);
                                                    if(String.Format("{0}00", this._TradingInterval[timeIndex].OpenTime) != tempData.Item1.ToString("HHmmss"))
                                                    {
                                                        int distance = GetTheDiffSeconds(this._TradingInterval, timeIndex, true, false, this._TradingInterval[timeIndex].OpenTime, tempData.Item1);
                                                        /// Use Reference Price
                                                        double previousItem2 = matchList.ReferencePrice / Math.Pow(10d, 10);
                                                        for(int i = distance; i > 0; i--)
                                                        {
                                                            dataList.Add(new Tuple<DateTime, double>(tempData.Item1.AddSeconds(-i), previousItem2));

                                                            if(dataList.Last().Item1.ToString("HHmmss") == (this._TradingInterval.First().OpenTime+"00"))
                                                            {
                                                                this._DayIndexList.Add(dataList.Count - 1);
                                                            }
                                                        }
                                                    }
                                                    // Pads the other series to this one's new start.
                                                    FillTheEmptyHole(this._Chart);
                                                }


                                                /// Update the dataList
                                                if(isDoNotAppending)
                                                {
                                                    dataList[dataList.Count - 1] = new Tuple<DateTime, double>(tempData.Item1, tempData.Item2);
                                                }
                                                else
                                                {
                                                    dataList.Add(new Tuple<DateTime, double>(tempData.Item1, tempData.Item2));
                                                }

                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    using(series.SuspendUpdates())
                                                    {
                                                        if(Convert.ToInt32(this._XAxisVisibleRange.Max)+1 >= series.Count && currentRenderableSeriesViewModel.IsVisible)
                                                        {
                                                            int toShowDataIndex = Convert.ToInt32(Math.Ceiling(dataList.Count / Convert.ToDouble(this.PeriodMode)));
                                                            this._Chart.SeriesInfos[symbolName].AllDatasForPeriodMode.Clear();
                                                            this._TemplateSeries.DataSeries = null;
                                                            if(toShowDataIndex > this._LastUpdatedDataIndex)
                                                            {
                                                                /// The distance between the new and old toShowDataIndex.
                                                                int distance = toShowDataIndex - this._LastUpdatedDataIndex;
                                                                this._LastUpdatedDataIndex = toShowDataIndex;
                                                                this.XAxisVisibleRange = new IndexRange(this._ShowDayMode == ShowDayModeEnum.None ? Convert.ToInt32(this._XAxisVisibleRange.Min) + distance : Convert.ToInt32(this._XAxisVisibleRange.Min),
                                                                                                        Convert.ToInt32(this._XAxisVisibleRange.Max) + distance);
                                                            }
                                                            else
                                                            {
                                                                UpdateChartWithinTheRange();
                                                            }
                                                        }// if(maxValueOfVisibleRange >= series.Count)
                                                        else
                                                        {
                                                            UpdateAnnotationForTheNewestData(symbolName);
                                                        }
                                                    }
                                                });
                                            }
                                            else
                                            {
                                                WriteLog($"KeepGettingDataForQuoteData() Random real-time data collected. Symbol:[{symbolName}] Time: [{tempData.Item1.ToString("yyyy/MM/dd HH:mm:ss")}] Value:[{tempData.Item2}]");
                                            }
                                        }// if

                                    }// while

                                }// if(_IsShowProgressBar == false)
                            }// if(matchList != null)
                        }//while(true)

                    }// while(_IsKeepGettingData)

                }
                catch(Exception e)
                {
                    WriteLog($"KeepGettingDataForQuoteData(): Exception: {e}" , true);
                    if(this._IsKeepGettingData)
                    {
                        KeepGettingDataForQuoteData();
                    }
                }
            });// Task.Factory.StartNew(() =>
        }

        /// <summary>
        /// Seconds between dateTime and the close (isCloseTime) or from the open (isOpenTime) of
        /// one session. The session time is placed on dateTime's date and moved by a day for
        /// sessions that pass midnight.
        /// </summary>
        private int GetTheDiffSeconds(List<TradingInterval> tradingIntervals, int indexOfInterval, bool isOpenTime, bool isCloseTime, string hhmm, DateTime dateTime)
        {
            int diff;
            if(isCloseTime)
            {
                string closingTime = tradingIntervals[indexOfInterval].CloseTime;
                int timeHHMM = Convert.ToInt32(dateTime.ToString("HHmm"));
                DateTime tempTime;
                // For an over-midnight session with a time after the close's HHmm, the close is
                // the next day. Session 2100~0500 at 23:00 gives 05:00 next day, 21600 seconds.
                if(tradingIntervals[indexOfInterval].IsCrossDay && timeHHMM > Convert.ToInt32(closingTime))
                {
                    tempTime = DateTime.Parse($"{dateTime.ToString("yyyy/MM/dd")} {closingTime.Substring(0, 2)}:{closingTime.Substring(2, 2)}").AddDays(1);
                }
                else
                {
                    tempTime = DateTime.Parse($"{dateTime.ToString("yyyy/MM/dd")} {closingTime.Substring(0, 2)}:{closingTime.Substring(2, 2)}");
                }
                // Positive when dateTime is before the close.
                diff = (int)tempTime.Subtract(dateTime).TotalSeconds;
            }
            else if(isOpenTime)
            {
                string openingTime = tradingIntervals[indexOfInterval].OpenTime;
                int timeHHMM = Convert.ToInt32(dateTime.ToString("HHmm"));
                DateTime tempTime;
                // For an over-midnight session with a time before the open's HHmm, the open was
                // the previous day. Open 2100 at 01:00 gives 14400 seconds.
                if(tradingIntervals[indexOfInterval].IsCrossDay && Convert.ToInt32(openingTime) > timeHHMM)
                {
                    tempTime = DateTime.Parse($"{dateTime.ToString("yyyy/MM/dd")} {openingTime.Substring(0, 2)}:{openingTime.Substring(2, 2)}").AddDays(-1);
                }
                else
                {
                    tempTime = DateTime.Parse($"{dateTime.ToString("yyyy/MM/dd")} {openingTime.Substring(0, 2)}:{openingTime.Substring(2, 2)}");
                }
                diff = (int)dateTime.Subtract(tempTime).TotalSeconds;
            }
            else
            {
                // Throws when neither flag is set.
                throw new Exception("It is not implemented !");
            }

            return diff;
        }
        private Range<DateTime, double> GetTheCurrentSeriesDataRange()
        {
            Range<DateTime, double> currentRange = new Range<DateTime, double>();

            if(this._Chart != null && this._Chart.SeriesInfos != null)
            {
                var info = this._Chart.SeriesInfos.Where(p => p.Value.AllDatas.Count != 0).FirstOrDefault();

                if(info.Value != null)
                {
                    currentRange.minX = info.Value.AllDatas[0].Item1;
                    currentRange.maxX = info.Value.AllDatas.Last().Item1;
                }

            }

            return currentRange;
        }
        public void UpdateTheRange()
        {
        }
        public void ShowOrHideSeries(IRenderableSeriesViewModel series, bool isShow)
        {
            series.IsVisible = isShow;
        }
        /// <summary>
        /// Toggles a series from its button. An empty visible series is added and subscribed, a
        /// shown one is removed from the chart with its annotations, and a hidden one with data is
        /// shown again and redrawn. ChartSeries is then reordered to match the sorted shown list.
        /// </summary>
        public void CheckSeriesEmpty(IRenderableSeriesViewModel series)
        {
            if(series != null)
            {
                // SeriesName doubles as the SeriesInfos key.
                string symbol = series.DataSeries.SeriesName;

                // Data is fetched only the first time, or after a reset has cleared it.
                if(this._Chart.SeriesInfos[symbol].AllDatas.Count == 0 && series.IsVisible)
                {
                    this.IsShowProgressBar = true;
                    this._SymbolsNeedToBeShowed.Add(symbol);
                    SubRealtimeDatas(new List<string>() { symbol });
                    SubRecentDatas(new List<string>() { symbol });
                }
                else
                {
                    if(this._SymbolsNeedToBeShowed.Contains(symbol))
                    {
                        this._SymbolsNeedToBeShowed.Remove(symbol);
                        this.ChartSeries.Remove(this._Chart.SeriesInfos[symbol].Series);
                        this.RemoveAnnotaionsBasedOnSeries(symbol);
                    }
                    else
                    {
                        this._SymbolsNeedToBeShowed.Add(symbol);
                        UpdateChartWithinTheRange();
                    }
                }

                // SortTheList returns the list the rest of the class keeps using.
                this._SymbolsNeedToBeShowed = this._Adapter.SortTheList(this._SymbolsNeedToBeShowed);

                // Inserting at 1 from the last symbol backwards keeps the template at 0 and the
                // shown order. [A, B, C] goes in as C, then B, then A, giving [template, A, B, C].
                for(int i = this._SymbolsNeedToBeShowed.Count - 1; i >= 0; i--) 
                {
                    /// For updating the position liked the _SymbolsNeedToBeShowed list.
                    this.ChartSeries.Remove(this._Chart.SeriesInfos[this._SymbolsNeedToBeShowed[i]].Series);
                    this.ChartSeries.Insert(1, this._Chart.SeriesInfos[this._SymbolsNeedToBeShowed[i]].Series);
                }
            }// if (series != null)
        }
        public void UpdateRangeData(IRenderableSeriesViewModel series, Range<DateTime,double> range)
        {
            try
            {
                string symbolName = series.DataSeries.SeriesName;

                // Asks for history between the range ends, each written as a ten-digit
                // year-month-day-hour number.
                SubHistoryDatas(symbolName, Convert.ToInt32(range.minX.ToString("yyyyMMddHH")), Convert.ToInt32(range.maxX.ToString("yyyyMMddHH")));
            }
            catch(Exception e)
            {
                WriteLog($"UpdateRangeData(): Exception: {e}" , true);
            }
        }

        /// <summary>
        /// Initializes from a symbol whose last character is the mode number. On a pool task it
        /// registers callbacks, builds the adapter and waits for it. It then does all chart setup
        /// on the dispatcher, ending with DayMode, which starts the subscriptions, and the
        /// _IsInitialized flag.
        /// </summary>
        public void InitializeFromTheOutside(string exchangeCode, string classTypeInfoCode, string month, string symbol)
        {
            Task.Factory.StartNew(() =>
            {
                this.WriteLog("InitializeFromTheOutside(): Initializing");

                /// Get the mode
                int modeInt = Convert.ToInt32(symbol.Substring(symbol.Length - 1, 1));
                // The last character must be a digit naming a ModeEnum value; a non-digit throws
                // inside the task.
                _Mode = (ModeEnum)Enum.ToObject(typeof(ModeEnum), modeInt);
                WriteLog($"InitializeFromTheOutside(): The Mode is {this._Mode}. ");

                RegisterCallBack(this._Mode);

                // Drops the mode digit and the character before it to get the base symbol.
                symbol = symbol.Substring(0, symbol.Length - 2);
                _ExchangeCode = exchangeCode;
                _ClassTypeInfoCode = classTypeInfoCode;
                _SymbolType = SymbolType.Options;

                /// Get the current adapter and the all wanted symbol
                _Adapter = this.GetTheAdapter(this._Mode);

                /// Handle the unespected situation
                if(_Adapter == null)
                {
                    // Unknown mode: returns without initializing, so callbacks keep returning
                    // early.
                    return;
                }

                List<string> queryWantedSymbols = _Adapter.GetAllWantedSymbols(_ExchangeCode, _ClassTypeInfoCode, _SymbolType.ToString());
                
                /// extend the id and add into the hashset if needed
                if(this._Mode == ModeEnum.跨式組合權利金日內走勢圖)
                {
                    // Only the 跨式組合權利金日內走勢圖 mode gets the base symbol as extra input.
                    _Adapter.InitializeAdapter(queryWantedSymbols, month, new List<string>() { symbol });
                }
                else
                {
                    _Adapter.InitializeAdapter(queryWantedSymbols, month, null);
                }

                // Blocks this pool thread until the adapter sets the event.
                this._ARE_ForAdapter.WaitOne();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Every symbol the adapter may subscribe to gets a series and a toggle button,
                    // in sorted order. The shown subset comes from GetTheSymbolsNeedToBeSub.
                    List<string> strSymbols = _Adapter.GetAllSymbolsMightBeUsedToSub();
                    strSymbols = _Adapter.SortTheList(strSymbols);

                    /// Initialize info for series
                    _Adapter.InitializeSeries(strSymbols, this._Chart, this._ColorManager, true);
                    IsShowAddingButton = _Adapter.GetIsShowDropDownToggleButton();

                    /// Create toggle buttons
                    for(int i = 0; i < strSymbols.Count; i++)
                    {

                        this.ToggleButtonInfos.Add(new ToggleButtonInfo(this._Adapter.GetIsShowDropDownToggleButton())
                        {
                            Alias = this._Chart.SeriesInfos[strSymbols[i]].AliasForToggleButton,
                            Series = this._Chart.SeriesInfos[strSymbols[i]].Series,
                            LeftToggleButtonWidth = _Adapter.GetTheLeftToggleButtonWidth(),
                            RightToggleButtonWidth = _Adapter.GetTheRightToggleButtonWidth()
                        });
                    }

                    /// Get the symbols to show
                    _SymbolsNeedToBeShowed.AddRange(_Adapter.GetTheSymbolsNeedToBeSub());

                    string firstPlaceEx;

                    // The base symbol is the source of sessions and tick digits for every series.
                    firstPlaceEx = symbol;

                    /// TradingIntervals could help you deal with many things, 
                    /// such as: cross-day spread, real trading time, missing value handling ...
                    /// Get all TradingInterval for different cases
                    this._TradingInterval = GetTradingInterval(firstPlaceEx);

                    /// Get the trading time for yesterday and today
                    _SingleDayTimeRange = GetSingleDayTimeRange(this._TradingInterval);

                    /// Get the uniform float digit number for all symbols
                    _TickSize = _Adapter.GetActualTickSize(firstPlaceEx);
                    this._YAxisLabelProviderRaw.SetFloatDigits(this._TickSize);

                    this._SymbolsNeedToBeShowed = this._Adapter.SortTheList(this._SymbolsNeedToBeShowed);
                    // The template is added first, so it stays at index 0.
                    this.ChartSeries.Add(this._TemplateSeries);
                    for(int i = 0; i < this._SymbolsNeedToBeShowed.Count; i++)
                    {
                        this.ChartSeries.Add(this._Chart.SeriesInfos[this._SymbolsNeedToBeShowed[i]].Series);
                    }
           
                    ///Initialize the visible seriels
                    foreach(var x in strSymbols)
                    {
                        // A series ends up visible only if its Name is in the shown list; with an
                        // empty list every series is hidden.
                        if(this._SymbolsNeedToBeShowed.Count != 0)
                        {
                            for(int i=0; i<this._SymbolsNeedToBeShowed.Count; i++)
                            {
                                if(this._Chart.SeriesInfos[x].Name == this._SymbolsNeedToBeShowed[i])
                                {
                                    this._Chart.SeriesInfos[x].Series.IsVisible = true;
                                    break;
                                }
                                this._Chart.SeriesInfos[x].Series.IsVisible = false;
                            }
                        }
                        else
                        {
                            foreach(var symbols in this._Chart.SeriesInfos)
                            {
                                symbols.Value.Series.IsVisible = false;
                            }
                        }
                    }

                    // Scrolls the button bar so the first shown symbol's button is centred.
                    if(this._SymbolsNeedToBeShowed.Count != 0)
                    {
                        MoveTheSelectedSymbolToggleButtonToTheCenter(this._SymbolsNeedToBeShowed[0], this._Mode);
                    }

                    ///初始化DayMode 
                    this.DayMode = DayModeEnum.OneDay;

                    // Set only after DayMode, as the last step.
                    _IsInitialized = true;

                });

            });
        }
        /// <summary>
        /// Horizontal offset = (index + 0.5) × slot width − half the viewer width, which centres
        /// the button. Index 4, slot 82 and a 400-wide viewer give 4.5 × 82 − 200 = 169.
        /// </summary>
        private void MoveTheSelectedSymbolToggleButtonToTheCenter(string selectedSymbol, ModeEnum mode)
        {
            List<string> _curSym = this._ToggleButtonInfos.Select(p => p.Series.DataSeries.SeriesName).ToList();
            int index = _curSym.IndexOf(selectedSymbol);
            // Runs at ContextIdle, so the scroll viewer has been laid out and ActualWidth is
            // current.
            this.View.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                double width = this.View.TopScrollViewer.ActualWidth;
                double xx;
                ///芥末UI 位置調整，先取得Size參考，在扣掉整體寬度的一半
                if(mode == ModeEnum.跨式組合權利金跨月比較分析 || mode == ModeEnum.跨式時間價值走勢圖)
                {
                    // These two modes show two buttons per slot, so both widths count.
                    xx = ((double)index + 0.5) * (this._Adapter.GetTheLeftToggleButtonWidth() + this._Adapter.GetTheRightToggleButtonWidth() + 2) - width / 2;
                }
                else
                {
                    xx = ((double)index + 0.5) * (this._Adapter.GetTheLeftToggleButtonWidth() + 2/* The Margin */ ) - width / 2;
                }

                this.View.TopScrollViewer.ScrollToHorizontalOffset(xx);
                this.View.TopScrollViewer.UpdateLayout();
            }));
        }
        /// <summary>
        /// Scrolls the button bar by offset whole slots of ToggleButtonWidth; a negative offset
        /// moves left.
        /// </summary>
        public void MoveTheToggleButtons(int offset)
        {
            this.View.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                this.View.TopScrollViewer.ScrollToHorizontalOffset(this.View.TopScrollViewer.HorizontalOffset  + this.ToggleButtonWidth * offset);

                this.View.TopScrollViewer.UpdateLayout();

            }));
        }
        /// <summary>
        /// Restores a saved view from a DataObject with the keys Mode, SymbolNeedToBeShowed,
        /// AllSymbols, ExchangeCode, ClassTypeInfoCode, ValueMode and DayMode. It runs on the
        /// calling thread and logs any exception instead of throwing.
        /// </summary>
        public void InitializeFromTheSetting(System.Windows.DataObject setting)
        {
            try
            {
                if(setting != null)
                {
                    // A missing key makes GetData return null, and ToString then throws into the
                    // catch.
                    string modeFromSetting = setting.GetData("Mode").ToString();
                    _Mode = (ModeEnum)Enum.Parse(typeof(ModeEnum), modeFromSetting);
                    WriteLog($"InitializeFromTheSetting(): The Mode is {this._Mode}. ");

                    RegisterCallBack(this._Mode);
                    /// Get the current adapter
                    _Adapter = this.GetTheAdapter(this._Mode);

                    /// Handle the unespected situation
                    if(_Adapter == null)
                    {
                        return;
                    }

                    string currentSymbolNeedToBeShowed = setting.GetData("SymbolNeedToBeShowed").ToString();
                    string[] allSymbols = setting.GetData("AllSymbols").ToString().Split(',');
                    _ExchangeCode = setting.GetData("ExchangeCode").ToString();
                    _ClassTypeInfoCode = setting.GetData("ClassTypeInfoCode").ToString();
                    _SymbolType = SymbolType.Options;
                    
                    if(currentSymbolNeedToBeShowed != string.Empty)
                    {
                        // Stored as a comma list with a trailing comma, so the last empty entry is
                        // dropped: "A,B," gives [A, B].
                        List<string> temp = currentSymbolNeedToBeShowed.Split(new char[] { ',' }).ToList();
                        temp.RemoveAt(temp.Count - 1);

                        this._SymbolsNeedToBeShowed = temp;
                    }
                    else
                    {
                        WriteLog("InitializeFromTheSetting(): SymbolNeedToBeShowed is Empty");
                    }

                    /// Get the all wanted symbol
                    List<string> queryWantedSymbols = _Adapter.GetAllWantedSymbols(_ExchangeCode, _ClassTypeInfoCode, _SymbolType.ToString());

                    // The month is derived only for the 跨式組合權利金日內走勢圖 mode; other modes pass an
                    // empty string.
                    string month = string.Empty;
                    /// extend the id and add into the hashset if needed
                    if(this._Mode == ModeEnum.跨式組合權利金日內走勢圖)
                    {
                        month = GlobalFunction.SymbolToYearAndMonthString(allSymbols[0]);
                    }

                    // With no candidate symbols nothing is set up and _IsInitialized stays false.
                    if(queryWantedSymbols.Count > 0)
                    {
                        _Adapter.InitializeAdapter(queryWantedSymbols, month, this._SymbolsNeedToBeShowed);

                        // Blocks the calling thread until the adapter sets the event.
                        this._ARE_ForAdapter.WaitOne();

                        List<string> strSymbols = _Adapter.GetAllSymbolsMightBeUsedToSub();
                        strSymbols = _Adapter.SortTheList(strSymbols);

                        /// Initialize info for series
                        _Adapter.InitializeSeries(strSymbols, this._Chart, this._ColorManager, true);
                        IsShowAddingButton = _Adapter.GetIsShowDropDownToggleButton();

                        /// Create toggle buttons
                        for(int i = 0; i < strSymbols.Count; i++)
                        {
                            this.ToggleButtonInfos.Add(new ToggleButtonInfo(this._Adapter.GetIsShowDropDownToggleButton())
                            {
                                Alias = this._Chart.SeriesInfos[strSymbols[i]].AliasForToggleButton,
                                Series = this._Chart.SeriesInfos[strSymbols[i]].Series,
                                LeftToggleButtonWidth = _Adapter.GetTheLeftToggleButtonWidth(),
                                RightToggleButtonWidth = _Adapter.GetTheRightToggleButtonWidth()
                            });
                        }

                        /// TradingIntervals could help you deal with many things, 
                        /// such as: cross-day spread, real trading time, missing value handling ...
                        /// Get all TradingInterval for different cases
                        string firstPlaceEx = _Adapter.GetSymbolInfoHashSet().First();
                        // Sessions and digits come from the first symbol in the adapter's hash
                        // set.
                        this._TradingInterval = GetTradingInterval(firstPlaceEx);

                        /// Get the trading time for yesterday and today
                        _SingleDayTimeRange = GetSingleDayTimeRange(this._TradingInterval);

                        /// Get the uniform float digit number for all symbols
                        this._TickSize = this._Adapter.GetActualTickSize(firstPlaceEx);
                        this._YAxisLabelProviderRaw.SetFloatDigits(this._TickSize);

                        // The restored list was only input to InitializeAdapter; the adapter's own
                        // list replaces it.
                        this._SymbolsNeedToBeShowed = _Adapter.GetTheSymbolsNeedToBeSub();
                        this._SymbolsNeedToBeShowed = _Adapter.SortTheList(this._SymbolsNeedToBeShowed);
                        this.ChartSeries.Add(this._TemplateSeries);
                        for(int i = 0; i < this._SymbolsNeedToBeShowed.Count; i++)
                        {
                            // Unlike the other initializer, shown symbols without a series are
                            // skipped.
                            if(this._Chart.SeriesInfos.ContainsKey(this._SymbolsNeedToBeShowed[i]))
                            {
                                this.ChartSeries.Add(this._Chart.SeriesInfos[this._SymbolsNeedToBeShowed[i]].Series);
                            }
                        }

                        ///Initialize the visible seriels
                        foreach(var x in strSymbols)
                        {
                            if(_SymbolsNeedToBeShowed.Count != 0)
                            {
                                for(int i = 0; i < _SymbolsNeedToBeShowed.Count; i++)
                                {
                                    if(this._Chart.SeriesInfos[x].Name == _SymbolsNeedToBeShowed[i])
                                    {
                                        this._Chart.SeriesInfos[x].Series.IsVisible = true;
                                        break;
                                    }
                                    this._Chart.SeriesInfos[x].Series.IsVisible = false;
                                }
                            }
                            else
                            {
                                foreach(var symbols in this._Chart.SeriesInfos)
                                {
                                    symbols.Value.Series.IsVisible = false;
                                }
                            }
                        }

                        if(this._SymbolsNeedToBeShowed.Count != 0)
                        {
                            MoveTheSelectedSymbolToggleButtonToTheCenter(this._SymbolsNeedToBeShowed[0], this._Mode);
                        }
                        

                        string valueMode = setting.GetData("ValueMode").ToString();
                        // The ValueMode setter toggles on a repeated value, but the constructor
                        // left RawData. A stored RawData therefore stays RawData, and any other
                        // stored value is applied.
                        this.ValueMode = (ValueModeEnum)Enum.Parse(typeof(ValueModeEnum), valueMode);

                        string dayMode = setting.GetData("DayMode").ToString();
                        // Starts the subscriptions through the DayMode setter, as in the other
                        // initializer.
                        this.DayMode = (DayModeEnum)Enum.Parse(typeof(DayModeEnum), dayMode);
                        

                        _IsInitialized = true;
                    }
                    else
                    {
                        WriteLog("InitializeFromTheSetting(): AllSymbols is Empty");
                    }
                }
            }
            catch(Exception e)
            {
                WriteLog($"InitializeFromTheSetting(): Exception: {e}" , true);
            }

        }

        /// <summary>
        /// Creates the adapter for a mode, stores it in _Adapter as well as returning it, and
        /// records the payload types and the two-days button flag. Any other mode logs and returns
        /// null.
        /// </summary>
        private QuikVolAdapterBase GetTheAdapter(ModeEnum mode)
        {
            switch(mode)
            {
                case ModeEnum.跨式組合權利金日內走勢圖:
                    _Adapter = new QuikVolAdapterForCrossCombinationsPremiunDaysTrend(this, _ARE_ForAdapter);
                    this._HistoryDataType = typeof(MatchListData);
                    this._RealtimeDataType = typeof(QuoteData);
                    this.IsShowTwoDaysButton = true;
                    break;
                case ModeEnum.平值跨式組合權利金走勢圖:
                    _Adapter = new QuikVolAdapterForNoName(this, _ARE_ForAdapter);
                    this._HistoryDataType = typeof(MatchListData);
                    this._RealtimeDataType = typeof(QuoteData);
                    this.IsShowTwoDaysButton = false;
                    break;
                case ModeEnum.跨式組合權利金跨月比較分析:
                    _Adapter = new QuikVolAdapterForFreeATM(this, _ARE_ForAdapter);
                    this._HistoryDataType = typeof(MatchListData);
                    this._RealtimeDataType = typeof(QuoteData);
                    this.IsShowTwoDaysButton = true;
                    break;
                case ModeEnum.平值隱含波動率走勢圖:
                    _Adapter = new QuikVolAdapterForIV(this, _ARE_ForAdapter);
                    this._HistoryDataType = typeof(HistoryTickData);
                    this._RealtimeDataType = typeof(GreeksData);
                    this.IsShowTwoDaysButton = true;
                    break;
                case ModeEnum.跨式時間價值走勢圖:
                    _Adapter = new QuikVolAdapterForStraddleTimeValue(this, _ARE_ForAdapter);
                    this._HistoryDataType = typeof(MatchListData);
                    this._RealtimeDataType = typeof(QuoteData);
                    this.IsShowTwoDaysButton = true;
                    break;
                case ModeEnum.期權參考標的走勢圖:
                    _Adapter = new QuikVolAdapterForModeSix(this, _ARE_ForAdapter);
                    this._HistoryDataType = typeof(MatchListData);
                    this._RealtimeDataType = typeof(QuoteData);
                    this.IsShowTwoDaysButton = true;
                    break;
                default:
                    this.WriteLog("GetTheAdapter(): The Mode is not valid. Return null !");
                    return null;
            }

            return _Adapter;
        }
        /// <summary>
        /// Subscribes live data and lists each symbol in _RealtimeList so the consumer loops accept
        /// it. The 平值隱含波動率走勢圖 mode subscribes "Volatility" greeks; other modes subscribe quotes.
        /// </summary>
        private void SubRealtimeDatas(List<string> symbols)
        {
            if(this._Mode != ModeEnum.平值隱含波動率走勢圖)
            {
                foreach(var symbol in symbols)
                {
                    WriteLog($"SubRealtimeDatas(): {symbol}");
                    /// Keep subscribing
                    this._RealtimeList.Add(new SubscribedHistory() { SpreadName = symbol });

                    this._QuoteService.SubSymbol(symbol);
                }

            }
            else
            {
                foreach(var symbol in symbols)
                {
                    WriteLog($"SubRealtimeDatas(): {symbol}");
                    this._RealtimeList.Add(new SubscribedHistory() { SpreadName = symbol });
                    this._QuoteService.SubGreeks(symbol, "Volatility");
                }
            }
        }
        /// <summary>
        /// Sends one history request per symbol. With an empty list no reply will hide the progress
        /// bar, so it is hidden here.
        /// </summary>
        private void SubRecentDatas(List<string> symbols)
        {
            foreach(var symbol in symbols)
            {
                SubscribeDataWithTheDayMode(symbol);
            }
            if(symbols.Count == 0)
            {
                this.IsShowProgressBar = false;
            }
        }



        /// <summary>
        /// Shows the progress bar and records the request in both lists before subscribing, so the
        /// reply can pass SubscriptionCheck.
        /// </summary>
        private void SubHistoryDatas(string strSymbol, int startTime, int endTime)
        { 
            try
            {
                if(string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"SubHistoryDatas(): Symbol is empty");
                    return;
                }

                this.IsShowProgressBar = true;
                this._HistoryList.Add(new SubscribedHistory() {SpreadName = strSymbol, StartTime = startTime, EndTime = endTime});
                this._HistoryList_Backup.Add(new SubscribedHistory() {SpreadName = strSymbol, StartTime = startTime, EndTime = endTime});

                // The 平值隱含波動率走勢圖 mode requests volatility history ticks and other modes request
                // one-second data. The reply arrives at OnHistoryTickData or On1SecData.
                if(this._Mode == ModeEnum.平值隱含波動率走勢圖)
                {
                    _QuoteService.SubHistoryTick(strSymbol, startTime, endTime, "Volatility");
                }
                else
                {
                    _QuoteService.Sub1Sec(strSymbol, startTime, endTime);
                }

                WriteLog($"SubHistoryDatas(): [{strSymbol}], Strat Time: [{startTime}], End Time: [{endTime}]");

            }
            catch(Exception err)
            {
                WriteLog($"SubHistoryDatas(): Exception: {err}" , true);
            }// catch
        }

        /// <summary>
        /// Unsubscribes history with the same mode split as SubHistoryDatas; failures are only
        /// logged.
        /// </summary>
        private void UnsubHistoryDatas(string strSymbol, int startTime = 1, int endTime = 1)
        {
            try
            {
                if(string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"UnsubHistoryDatas(): Symbol is empty");
                    return;
                }
                
                if(this._Mode == ModeEnum.平值隱含波動率走勢圖)
                {
                    _QuoteService.UnSubHistoryTick(strSymbol, startTime, endTime, "Volatility");
                }
                else
                {
                    _QuoteService.UnSub1Sec(strSymbol, startTime, endTime);
                }

                WriteLog($"UnsubHistoryDatas(): [{strSymbol}], Strat Time: [{startTime}], End Time: [{endTime}]");
            }
            catch(Exception err)
            {
                WriteLog($"UnsubHistoryDatas(): Exception: {err}" , true);
            }// catch
        }

        /// <summary>
        /// Removes the first pending request with the same symbol, start and end; a miss is only
        /// logged.
        /// </summary>
        private void RemoveFromHistory(string symbol, int startTime, int endTime)
        {
            /// Matching condition
            /// Reason: Not all data that we get from OnQuote are due to our subscription
            SubscribedHistory targetHistory = this._HistoryList.Where(p => p.SpreadName == symbol && p.StartTime == startTime && p.EndTime == endTime).FirstOrDefault();
            if(targetHistory != null)
            {
                this._HistoryList.Remove(targetHistory);
                WriteLog($"RemoveFromHistory(): Remove SubscribedHistory [{symbol}] StartTime: [{startTime}] EndTime: [{endTime}]");
            }
            else
            {
                WriteLog($"RemoveFromHistory(): Cannot find {symbol}] StartTime: [{startTime}] EndTime: [{endTime}]");
            }
        }

        /// <summary>
        /// Ends the live subscription for one symbol; _RealtimeList is not changed here.
        /// </summary>
        private void UnsubRealtimeDatas(string strSymbol)
        {
            try
            {
                if(string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"UnsubRealtimeDatas(): Symbol is empty");
                    return;
                }
                if(this._Mode != ModeEnum.平值隱含波動率走勢圖)
                {
                    _QuoteService.UnSubSymbol(strSymbol);
                }
                else
                {
                    _QuoteService.UnSubGreeks(strSymbol, "Volatility");
                }

                WriteLog($"UnsubRealtimeDatas(): [{strSymbol}]");
            }
            catch(Exception err)
            {
                WriteLog($"UnsubRealtimeDatas(): Exception: {err}", true);
            }
        }

        /// <summary>
        /// Splits the sessions at the first one that opens earlier in the day than the one before
        /// it. Sessions before the drop go under "Yesterday" and the rest under "Today". Opens of
        /// 1500 then 0845 give Yesterday [1500] and Today [0845]; rising opens give only Today.
        /// </summary>
        private Dictionary<string, List<TradingInterval>> GetSingleDayTimeRange(List<TradingInterval> tradingInterval)
        {
            Dictionary<string, List<TradingInterval>> _TradingDayTimeRangeDic = new Dictionary<string, List<TradingInterval>>();
            // OpenTime strings are compared as HHmm integers.
            int previousOpenTime = Convert.ToInt32(tradingInterval[0].OpenTime);
            bool isSplitPointFound = false;
            int splitIndex = -1;

            for(int i = 1; i < tradingInterval.Count; i++)
            {
                int currentOpenTime = Convert.ToInt32(tradingInterval[i].OpenTime);
                if(currentOpenTime < previousOpenTime)
                {
                    isSplitPointFound = true;
                    splitIndex = i - 1;
                    break;
                }
                previousOpenTime = currentOpenTime;
            }


            ///Cross day market
            if(isSplitPointFound)
            {
                _TradingDayTimeRangeDic.Add("Yesterday", new List<TradingInterval>());
                ///First one is yesterday

                for(int i=0; i<= splitIndex;i++)
                {
                    _TradingDayTimeRangeDic["Yesterday"].Add(tradingInterval[i]);
                }

                _TradingDayTimeRangeDic.Add("Today", new List<TradingInterval>());

                for(int i = splitIndex + 1; i < tradingInterval.Count; i++)
                {
                    _TradingDayTimeRangeDic["Today"].Add(tradingInterval[i]);
                }
            }
            else
            {
                _TradingDayTimeRangeDic.Add("Today", new List<TradingInterval>());
                for(int i = 0; i < tradingInterval.Count; i++)
                {
                    _TradingDayTimeRangeDic["Today"].Add(tradingInterval[i]);
                }
            }

            return _TradingDayTimeRangeDic;
        }

        /// <summary>
        /// Exact match of symbol, start and end against the pending requests.
        /// </summary>
        private bool SubscriptionCheck(string symbol, int startTime, int endTime)
        {
            for(int i = 0; i < this._HistoryList.Count; i++)
            {
                SubscribedHistory currSubed = this._HistoryList[i];
                if(symbol == currSubed.SpreadName && startTime == currSubed.StartTime && endTime == currSubed.EndTime)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Points every annotation of the series at its last stored value, raw or as a change
        /// against CurrentBase. It adds the annotation to the chart's set if missing and the series
        /// is visible. Empty data leaves the annotations alone.
        /// </summary>
        private void UpdateAnnotationForTheNewestData(string seriesName)
        {
            if(this._Chart.SeriesInfos.ContainsKey(seriesName))
            {
                if(this._Chart.SeriesInfos[seriesName].AllDatas.Count != 0)
                {
                    ObservableCollection<IAnnotationViewModel> currAnnotationSet = this._Chart.SeriesInfos[seriesName].Annotations;

                    IRenderableSeriesViewModel series = this._Chart.SeriesInfos[seriesName].Series;

                    List<Tuple<DateTime, double>> dataList = this._Chart.SeriesInfos[seriesName].AllDatas;

                    int lastIndex = this._Chart.SeriesInfos[seriesName].AllDatas.Count - 1;

                    // CurrentBase is the value UpdateChartWithinTheRange took from the first
                    // visible point.
                    double currentBase = this._Chart.SeriesInfos[seriesName].CurrentBase;

                    for(int j = 0; j < currAnnotationSet.Count; j++)
                    {
                        if(this.ValueMode == ValueModeEnum.RawData)
                        {
                            currAnnotationSet[j].Y1 = dataList[lastIndex].Item2;
                        }
                        else
                        {
                            currAnnotationSet[j].Y1 = (dataList[lastIndex].Item2 - currentBase) / currentBase;
                        }

                        if(!this.AnnotaionSet.Contains(currAnnotationSet[j]) && series.IsVisible)
                        {
                            this.AnnotaionSet.Add(currAnnotationSet[j]);
                        }

                    }
                }
            }
            else
            {
                WriteLog($"UpdateAnnotationForTheNewestData(): The input series name is not in the Dictionary");
            }
        }

        void UpdateAllAnotation()
        {
            foreach(var item in this._SymbolsNeedToBeShowed)
            {
                UpdateAnnotationForTheNewestData(item);
            }
        }

        private void UpdateAnnotationForTheLeftmostData(string seriesName)
        {
            if(this._Chart.SeriesInfos.ContainsKey(seriesName))
            {
                int maxValueOfVisibleRange = Convert.ToInt32(this._XAxisVisibleRange.Max) > this._Chart.SeriesInfos[seriesName].Series.DataSeries.Count - 1 ? this._Chart.SeriesInfos[seriesName].Series.DataSeries.Count - 1: Convert.ToInt32(this._XAxisVisibleRange.Max);

                ObservableCollection<IAnnotationViewModel> currAnnotationSet = this._Chart.SeriesInfos[seriesName].Annotations;

                IRenderableSeriesViewModel series = this._Chart.SeriesInfos[seriesName].Series;

                int lastIndex = series.DataSeries.Count;

                for(int j = 0; j < currAnnotationSet.Count; j++)
                {
                    currAnnotationSet[j].Y1 = (IComparable)series.DataSeries.YValues[maxValueOfVisibleRange];

                    if(!this.AnnotaionSet.Contains(currAnnotationSet[j]) && series.IsVisible)
                    {
                        this.AnnotaionSet.Add(currAnnotationSet[j]);
                    }

                }
            }
            else
            {
                WriteLog($"AddingAnnotationForEachSeries(): The input series name is not in the Dictionary");
            }
        }

        /// <summary>
        /// Takes the series' annotations off the chart; the series keeps them.
        /// </summary>
        private void RemoveAnnotaionsBasedOnSeries(string seriesName)
        {
            if(this._Chart.SeriesInfos.ContainsKey(seriesName))
            {
                ObservableCollection<IAnnotationViewModel> currAnnotationSet = this._Chart.SeriesInfos[seriesName].Annotations;

                for(int i = 0; i < currAnnotationSet.Count; i++)
                {
                    this.AnnotaionSet.Remove(currAnnotationSet[i]);
                }
            }
            else
            {
                WriteLog($"RemoveAnnotaionsBasedOnSeries(): The input series name is not in the Dictionary");
            }
        }

        /// <summary>
        /// Unsubscribes every history request ever made, from the backup list, and every live
        /// subscription. It clears _RealtimeList so queued live data is dropped, and disposes the
        /// fake data generators.
        /// </summary>
        private void UnsubscribedAll()
        {
            WriteLog($"UnsubscribedAll(): Start to Unsubscribe All");

            if(_HistoryList_Backup.Count > 0)
            {
                for(int i = 0; i < _HistoryList_Backup.Count; i++)
                {
                    UnsubHistoryDatas(_HistoryList_Backup[i].SpreadName, _HistoryList_Backup[i].StartTime, _HistoryList_Backup[i].EndTime);
                }
            }

            if(this._RealtimeList.Count > 0)
            {
                for(int i = 0; i < this._RealtimeList.Count; i++)
                {
                    UnsubRealtimeDatas(this._RealtimeList[i].SpreadName);
                }
                this._RealtimeList.Clear();
            }

            if(this._FakeDataGenerators.Count > 0)
            {
                for(int i = 0; i < this._FakeDataGenerators.Count; i++)
                {
                    this._FakeDataGenerators[i].Dispose();
                }
            }
        }

        /// <summary>
        /// Stops the consumer loops, unhooks events and unsubscribes. It then publishes the
        /// volatility unsubscribe topic for each history request and clears the raw data.
        /// </summary>
        public void Dispose()
        {
            WriteLog($"Dispose(): Start to Dispose");

            // The flag is cleared first, so a woken loop exits.
            this._IsKeepGettingData = false;
            // Lets a loop still waiting for initialization pass its first wait and then stop at
            // the flag.
            this._IsInitialized = true;
            // The null pairs wake loops blocked on an empty queue; the null symbol is then dropped
            // without processing.
            this._QueueForOnQuoteData.Enqueue(new Tuple<string, QuoteData>(null, null));
            this._QueueForGreeksData.Enqueue(new Tuple<string, GreeksData>(null, null));

            this._QuoteService.OnQuoteData -= OnQuoteData;
            this._QuoteService.On1SecData -= On1SecData;
            this._QuoteService.OnHistoryTickData -= OnHistoryTickData;
            this._QuoteService.OnGreeksData -= OnGreeksData;

            UnsubscribedAll();

            /// Send to IV
            for(int i = 0; i < this._HistoryList_Backup.Count; i++)
            {
                // Sent for every history request ever made, so a symbol requested twice gets two
                // messages.
                _QuoteService.TopicPublish(C_UnSubVolitlityTopic, 0, this._HistoryList_Backup[i].SpreadName);
            }

            foreach(var info in this._Chart.SeriesInfos.Values)
            {
                info.AllDatas.Clear();
            }
        }
        #endregion
        #region Trading interval helpers
        /// <summary>
        /// Parses TradableTime, with sessions separated by ';' and written as open~close, into
        /// TradingInterval objects; the raw text is logged.
        /// </summary>
        private List<TradingInterval> GetTradingInterval(string symbol)
        {
            List<TradingInterval> output = new List<TradingInterval>();
            string TradableTime = TCoreAPI.Util.GetInstrumentInfo(symbol).TradableTime;
            var query = TradableTime.Split(';');

            for(int i = 0; i < query.Length; i++)
            {
                string OpenTime = query[i].Split('~')[0];
                string CloseTime = query[i].Split('~')[1];
                // Each time is placed on one fixed calendar day and converted with ToLocalTime
                // before TradingInterval takes it.
                DateTime startTime = DateTime.Parse($"{"2020/06/01"} {OpenTime}:00").ToLocalTime();
                DateTime closeTime = DateTime.Parse($"{"2020/06/01"} {CloseTime}:00").ToLocalTime();
                TradingInterval tradingInterval = new TradingInterval(startTime, closeTime);
                output.Add(tradingInterval);
            }

            WriteLog($"GetTradingInterval(): TradableTime:{TradableTime}");

            return output;
        }
        private int GetTheDigitNumberOfTheFloat(string symbol)
        {
            try
            {
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(symbol);
                int digits = info.TickSize.Contains(".") ? info.TickSize.Split(new char[] { '.' })[1].Length  : 0;

                WriteLog($"GetTheFloatDigitNumber(): Symbol: [{symbol}] TickSize: [{digits}]");

                return digits;
            }
            catch(Exception e)
            {
                WriteLog($"GetTheFloatDigitNumber(): Exception: {e}", true);
                return 3;
            }
        }
        private bool CheckIsInTheSameInterval(DateTime firstTime, DateTime secondTime)
        {
            return CheckIntervalIndex(this._TradingInterval, firstTime) == CheckIntervalIndex(this._TradingInterval, secondTime);
        }
        /// <summary>
        /// Returns the first matching session, or -1 when the time is outside all sessions; a
        /// session over midnight holds the times after its open and before its close. The one
        /// copy of the match is TradingInterval's, shared with 043.
        /// </summary>
        private int CheckIntervalIndex(List<TradingInterval> tradingIntervals, DateTime dateTime)
        {
            return TradingInterval.CheckIntervalIndex(tradingIntervals, dateTime);
        }
        private bool CheckIsInTheTradingInterval(List<TradingInterval> tradingIntervals, DateTime dateTime)
        {
            return TradingInterval.CheckIsInTheTradingInterval(tradingIntervals, dateTime);
        }
        /// <summary>
        /// Every message goes to QuikVolModule.WriteLog with this instance's HASH and the class
        /// name in front.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QuikVolModule.WriteLog($"[{HASH}][QuikVolViewModel]{strMsg}", bIsException);
        }
        #endregion

        internal void MoveToTheMostRight()
        {
            int rangeDiff = (int)this._XAxisVisibleRange.Diff;
            int maxNumberPoint = this._Chart.SeriesInfos.Max(p=>p.Value.AllDatas.Count);

            if(maxNumberPoint > 0)
            {
                // Moves the window to the end and keeps its width, with 90% before the last point
                // and 10% after. Width 200 and 1000 points give 820..1020. It uses raw counts, not
                // period buckets.
                XAxisVisibleRange = new IndexRange(Convert.ToInt32(maxNumberPoint - rangeDiff * 0.9),
                                                   Convert.ToInt32(maxNumberPoint + rangeDiff * 0.1));
            }
        }

        /// <summary>
        /// Fills the selection menu from the class's options. Only call ids, those containing
        /// ".C.", count; they are grouped by settlement month with their strike text, and each
        /// month ends with an "ATM" entry.
        /// </summary>
        public void UpdateTheSelectionMenu(SelectionMenuInfo selectionMenuInfo)
        {
            ClassTypeInfo classTypeInfo = this._SymbolInfoService.GetClassTypeInfo(this._ExchangeCode, this._ClassTypeInfoCode, this._SymbolType.ToString());
            selectionMenuInfo.MenuTitles = new ObservableCollection<MenuTitle>();
            selectionMenuInfo.SelectionMenuDic = new Dictionary<string, List<string>>();
            if(classTypeInfo != null && classTypeInfo.SymbolInfoHashSet != null && classTypeInfo.SymbolInfoHashSet.Count != 0)
            {
                foreach(var symbolInfo in classTypeInfo.SymbolInfoHashSet)
                {
                    string uniqueID = Convert.ToString(symbolInfo);

                    /// Only call instrument is handled.
                    if(uniqueID.Contains(".C."))
                    {
                        // Split on dots: part 4 is the month, and part 6 (plus part 7 when there
                        // are more than seven parts) is the strike.
                        string[] uniqueIDCut = uniqueID.Split(new char[] { '.' });

                        string settlementMonth = uniqueIDCut[4];
                        // Price-adjustment text from the instrument info is appended to the
                        // strike.
                        string priceAdjustment = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", uniqueID);
                        string forShow;
                        // With seven parts the strike is part 6 alone; otherwise parts 6 and 7 are
                        // joined with a dot.
                        if(uniqueIDCut.Length == 7)
                        {
                            forShow = $"{uniqueIDCut[6]}{priceAdjustment}";
                        }
                        else
                        {
                            forShow = $"{uniqueIDCut[6]}.{uniqueIDCut[7]}{priceAdjustment}";
                        }

                        // Months and strikes are kept unique, in first-seen order.
                        if(!selectionMenuInfo.SelectionMenuDic.ContainsKey(settlementMonth))
                        {
                            selectionMenuInfo.SelectionMenuDic.Add(settlementMonth, new List<string>());
                        }

                        if(!selectionMenuInfo.SelectionMenuDic[settlementMonth].Contains(forShow))
                        {
                            selectionMenuInfo.SelectionMenuDic[settlementMonth].Add(forShow);
                        }
                    }
                }// foreach

                foreach(var title in selectionMenuInfo.SelectionMenuDic.Keys)
                {
                    selectionMenuInfo.MenuTitles.Add(new MenuTitle()
                    {
                        Title = title,
                        IsSelected = false
                    });

                    foreach(var info in selectionMenuInfo.SelectionMenuDic[title])
                    {
                        if(selectionMenuInfo.MenuTitles.Last().MenuContents == null)
                        {
                            selectionMenuInfo.MenuTitles.Last().MenuContents = new ObservableCollection<MenuContent>();
                        }
                        selectionMenuInfo.MenuTitles.Last().MenuContents.Add(new MenuContent()
                        {
                            Content = info,
                            IsSelected = false
                        });
                    }
                    // "ATM" is added after the strikes of every month; CreateNewSeriesInfo treats
                    // it specially.
                    selectionMenuInfo.MenuTitles.Last().MenuContents.Add(new MenuContent()
                    {
                        Content = "ATM",
                        IsSelected = false
                    });
                }
            }
            else
            {
                WriteLog("UpdateTheSelectionMenu(): Got Invalid ClassTypeInfo");
            }
        }
        internal void CreateANewToggleButtonInfo()
        {
            // Adds an empty button with Alias "None" and no series; RemoveTheToggleButtonInfo
            // relies on that alias to skip series cleanup.
            this.ToggleButtonInfos.Add(new DataStructures.ToggleButtonInfo(this._Adapter.GetIsShowDropDownToggleButton())
            {
                Alias = "None",
                LeftToggleButtonWidth = _Adapter.GetTheLeftToggleButtonWidth(),
                RightToggleButtonWidth = _Adapter.GetTheRightToggleButtonWidth()
            });
        }
        /// <summary>
        /// Turns a menu choice on a button into a series. It builds the option id from the selected
        /// month and strike, asks the adapter for its real name, and creates the series if it does
        /// not exist. A button that already has another series is reset and keeps its colour.
        /// </summary>
        internal void CreateNewSeriesInfo(ToggleButtonInfo toggleButtonInfo, System.Windows.Media.Color strokeColor = default)
        {
            string priceString = toggleButtonInfo.SelectionMenuInfo.SelectedContent;
            string identity = string.Empty;
            // "ATM" is used as is; otherwise trailing characters are stripped until the rest
            // parses as a number.
            if(priceString != "ATM")
            {
                // identity ends up as the leftmost stripped character: "580AB" strips B, then A,
                // leaving 580 and identity A. A string with no number in it shrinks to empty and
                // then throws on Substring.
                while(true)
                {
                    if (double.TryParse(priceString, out double num))
                    {
                        break;
                    }

                    /// identity records the trailing letter of priceString
                    /// for example: 580C, identity will be C
                    identity = priceString.Substring(priceString.Length - 1, 1);
                    priceString = priceString.Substring(0, priceString.Length - 1);
                }
            }

            // Id layout: TC.O.exchange.class+identity.month.C.strike.
            string uniqueID = $"TC.O.{_ExchangeCode}.{_ClassTypeInfoCode}{identity}.{toggleButtonInfo.SelectionMenuInfo.SelectedTitle}.C.{priceString}";

            WriteLog($"Adding toggle button for {uniqueID}");

            // EditSpreadBatch with false gives the name the series would be keyed by.
            string realSymbolName = this._Adapter.EditSpreadBatch(new List<string>() { uniqueID }, false).First();
            // A new button with no series yet gets a series only if that name is not already
            // charted.
            if(toggleButtonInfo.Series == null)
            {
                if(!_Chart.SeriesInfos.ContainsKey(realSymbolName))
                {
                    // EditSpreadBatch with true gives the names passed to InitializeSeries.
                    var symbolNamesNotFixedOptionDefine = this._Adapter.EditSpreadBatch(new List<string>() { uniqueID }, true);

                    // The default colour lets the ColorManager pick one; any other colour is
                    // applied to the series and its first annotation.
                    bool isInitialColor = strokeColor == default(System.Windows.Media.Color);
                    this._Adapter.InitializeSeries(symbolNamesNotFixedOptionDefine, this._Chart, this._ColorManager, isInitialColor);

                    SeriesInfo<DateTime, double> currentSeriesInfo = this._Chart.SeriesInfos[symbolNamesNotFixedOptionDefine.First()];
                    if(!isInitialColor)
                    {
                        currentSeriesInfo.Series.Stroke = strokeColor;
                        ((currentSeriesInfo.Annotations.First() as QuikVol.Tools.HorizontalLineAnnotationInQuikVok)).Stroke = strokeColor;
                    }
                    // Starts hidden; CheckSeriesEmpty shows it and subscribes when it is toggled.
                    currentSeriesInfo.Series.IsVisible = false;
                    toggleButtonInfo.Series = currentSeriesInfo.Series;
                    toggleButtonInfo.Alias = currentSeriesInfo.AliasForToggleButton;
                }
            }
            else// Reset the series
            {
                string previousName = toggleButtonInfo.Series.DataSeries.SeriesName;
                if(realSymbolName != previousName)
                {
                    // A new name not yet charted drops the old series and recurses with no series,
                    // so the first branch creates it in the old colour. A name that is already
                    // charted leaves the button unchanged.
                    if(!_Chart.SeriesInfos.ContainsKey(realSymbolName))
                    {
                        var currColor = toggleButtonInfo.Series.Stroke.Value;
                        this.RemoveSeriesContentbyToggleButtonInfo(toggleButtonInfo);
                        this.CreateNewSeriesInfo(toggleButtonInfo, currColor);
                    }
                }
            }
        }
        /// <summary>
        /// Removes a button, first clearing its series unless it is a placeholder.
        /// </summary>
        internal void RemoveTheToggleButtonInfo(DataStructures.ToggleButtonInfo toggleButtonInfo)
        {
            if(this._ToggleButtonInfos.Contains(toggleButtonInfo))
            {
                if(toggleButtonInfo.Alias != "None")
                {
                    RemoveSeriesContentbyToggleButtonInfo(toggleButtonInfo);
                }
                this._ToggleButtonInfos.Remove(toggleButtonInfo);
            }
        }
        /// <summary>
        /// Fully removes a button's series. It hides the series, takes it off the chart and the
        /// shown list, removes its first annotation and ends its live subscription. It then empties
        /// its data, deletes the SeriesInfos entry and leaves the button without a series.
        /// </summary>
        public void RemoveSeriesContentbyToggleButtonInfo(ToggleButtonInfo toggleButtonInfo)
        {
            string symbol = toggleButtonInfo.Series.DataSeries.SeriesName;
            toggleButtonInfo.Series.IsVisible = false;

            ChartSeries.Remove(toggleButtonInfo.Series);
            if(this._SymbolsNeedToBeShowed.Contains(symbol))
            {
                this._SymbolsNeedToBeShowed.Remove(symbol);
            }
            SeriesInfo<DateTime, double> currentSeriesInfo = this._Chart.SeriesInfos[symbol];
            _AnnotaionSet.Remove(currentSeriesInfo.Annotations.First());
            // Only live data is unsubscribed here; history requests stay in the backup list.
            UnsubRealtimeDatas(symbol);
            if(currentSeriesInfo.IsLoaded && currentSeriesInfo.Series.IsVisible)
            {
                currentSeriesInfo.IsLoaded = false;
            }
            currentSeriesInfo.AllDatasForPeriodMode.Clear();
            currentSeriesInfo.AllDatas.Clear();
            currentSeriesInfo.Queue = new ConcurrentQueue<Tuple<DateTime, double>>();
            currentSeriesInfo.Series.DataSeries.Clear();
            SeriesInfo<DateTime, double> targetValue;
            // After this the symbol has no entry. Removing it from _SymbolsNeedToBeShowed above
            // keeps later redraws from looking it up.
            _Chart.SeriesInfos.TryRemove(symbol, out targetValue);
            toggleButtonInfo.Series = null;
        }


        /// <summary>
        /// Finds the visible series whose data starts earliest and pads the other series
        /// with NaN points at the front until their own first point.
        /// For example: Symbol 1 has the times 1-2-3-4-5-6
        ///              Symbol 2 has the times       2-3-4-5-6-7-8
        ///              Symbol 3 has the times 1-2-3-4-5-6-7-8-9
        /// </summary>
        /// <param name="chartInfo"></param>
        private void FillTheEmptyHole(ChartInfo<DateTime, double> chartInfo)
        {
            // The reference is the visible series with the earliest first point; hidden series and
            // series without data are skipped in that search.
            SeriesInfo<DateTime, double> toBeModifidSeriesInfo = null;
            List<Tuple<DateTime, double>> toBeModifidDataList = null;

            DateTime targetTime = DateTime.MaxValue;

            foreach(var info in chartInfo.SeriesInfos.Values)
            {
                if(info.AllDatas != null && info.AllDatas.Count > 0 && info.Series.IsVisible)
                {
                    if(info.AllDatas.First().Item1 < targetTime)
                    {
                        targetTime = info.AllDatas.First().Item1;
                        toBeModifidSeriesInfo = info;
                    }
                }
            }

            if(toBeModifidSeriesInfo != null)
            {
                toBeModifidDataList = toBeModifidSeriesInfo.AllDatas;

                foreach(var info in chartInfo.SeriesInfos.Values)
                {
                    var tempInfo = info;
                    var tempDataList = info.AllDatas;

                    // Every other series with data is padded, visible or not.
                    if(tempInfo.Name != toBeModifidSeriesInfo.Name && tempDataList.Count > 0)
                    {
                        DateTime startTime = tempDataList.First().Item1;
                        // The cache is cleared only when padding will be added, so the next redraw
                        // regroups the longer list.
                        if(toBeModifidDataList.First().Item1 < startTime)
                        {
                            info.AllDatasForPeriodMode.Clear(); 
                        }

                        // Padding copies the reference's times that come before the series' first
                        // time. A reference at 1..6 and a series starting at 2 give one (1, NaN)
                        // at index 0.
                        for(int i = 0; i < toBeModifidDataList.Count; i++)
                        {
                            if(toBeModifidDataList[i].Item1 >= startTime)
                            {
                                break;
                            }
                            tempDataList.Insert(i, new Tuple<DateTime, double>(toBeModifidDataList[i].Item1, double.NaN));
                        }
                    }
                }
            }// if(toBeModifidSeriesInfo != null)
        }

        /// <summary>
        /// Builds each session's open and close as full DateTimes for dayCount trading dates from
        /// GlobalFunction.GetTradingDate. Results are grouped by date and by the "Yesterday" or
        /// "Today" key, and the history handlers fill gaps over these spans.
        /// </summary>
        private Dictionary<DateTime, Dictionary<string, List<Tuple<DateTime,DateTime>>>> GetRangeDetail(string symbol, Dictionary<string, List<TradingInterval>> singleDayTimeRange, int dayCount, DayDirection dayDirection, DateTime startDate)
        {
            DateTime startDateTime = startDate;
            DateTime newStart;
            // A "Yesterday" key marks sessions that belong to the evening before the trading date.
            bool isCrossDay = singleDayTimeRange.ContainsKey("Yesterday");
            if(isCrossDay)
            {
                // Cross-day markets start from the last date GetTradingDate returns for two days
                // forward from the first point.
                newStart = GlobalFunction.GetTradingDate(this._QuoteService, symbol, startDateTime, 2, DayDirection.Add).Last();
            }
            else
            {
                newStart = startDateTime;
            }

            List<DateTime> startDatetimes = GlobalFunction.GetTradingDate(this._QuoteService, symbol, newStart, dayCount, dayDirection);

            Dictionary<DateTime, Dictionary<string, List<Tuple<DateTime,DateTime>>>> daysTimeRange = new Dictionary<DateTime, Dictionary<string, List<Tuple<DateTime,DateTime>>>>();

            foreach(DateTime datetime in startDatetimes)
            {
                daysTimeRange.Add(datetime, new Dictionary<string, List<Tuple<DateTime, DateTime>>>());
                foreach(KeyValuePair<string, List<TradingInterval>> keyvaluePair in singleDayTimeRange)
                {
                    daysTimeRange[datetime].Add(keyvaluePair.Key, new List<Tuple<DateTime,DateTime>>());

                    for(int i = 0; i < keyvaluePair.Value.Count; i++)
                    {
                        DateTime start = datetime;
                        DateTime close = datetime;
                        if(isCrossDay && keyvaluePair.Key == "Yesterday")
                        {
                            // "Yesterday" sessions open on the last date GetTradingDate returns
                            // for two days back from the trading date.
                            start = GlobalFunction.GetTradingDate(this._QuoteService, symbol, datetime, 2, DayDirection.Subtract).Last();
                            // They also close on that date, unless the session passes midnight, in
                            // which case the close stays on the trading date.
                            if(!keyvaluePair.Value[i].IsCrossDay)
                            {
                                close = start;
                            }
                        }
                        // The HHmm strings in OpenTime and CloseTime become hh:mm on the chosen
                        // dates.
                        daysTimeRange[datetime][keyvaluePair.Key].Add(
                            new Tuple<DateTime, DateTime>(DateTime.Parse($"{start.ToString("yyyy/MM/dd")} {keyvaluePair.Value[i].OpenTime.Substring(0,2)}:{ keyvaluePair.Value[i].OpenTime.Substring(2, 2)}"),
                                                            DateTime.Parse($"{close.ToString("yyyy/MM/dd")} {keyvaluePair.Value[i].CloseTime.Substring(0, 2)}:{ keyvaluePair.Value[i].CloseTime.Substring(2, 2)}")));
                    }
                }
            }

            return daysTimeRange;
        }
    }// QuikVolViewModel
}// QuikVol.ViewModels
