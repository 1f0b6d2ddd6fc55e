/*
 * Builds a two-pane price and volume chart for one symbol and keeps it current. Historical
 * one-minute bars arrive through OnMinKData, and live trades queued by OnQuoteData are folded into
 * minute bars by a background worker; both sources feed _AllDatas. A grouped cache for the chosen
 * period is rebuilt from _AllDatas whenever it is cleared, and UpdateChartWithinTheRange turns
 * that cache into full-length data series that are NaN outside the visible window. Period changes,
 * day-mode changes and live updates all end by assigning XAxisVisibleRange, whose setter clamps
 * the window with SetGoodRange and redraws. Callers construct the object and then call one
 * Initialize method, which loads trading intervals and tick size, subscribes and finally releases
 * the worker; Dispose stops the worker and unsubscribes.
 */
using CandlestickChart.DataStructures;
using CandlestickChart.Tools;
using CandlestickChart.Enums;
using CandlestickChart.Models;
using CandlestickChart.LabelProviders;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System.Collections.ObjectModel;
using SciChart.Data.Model;
using System.Windows.Media;
using System.Windows.Documents;
using SciChart.Charting.Model.DataSeries;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Collections.Concurrent;
using System.Windows;
using SciChart.Charting.Model;
using System.Windows.Threading;
using SciChart.Charting.Visuals.Annotations;

namespace CandlestickChart.ViewModels
{
    /// <summary>
    /// Bindable view model that owns both panes' series, the hover readout and the last-price line;
    /// its state is touched from the worker task and from the UI thread, with redraws marshalled
    /// through the dispatcher.
    /// </summary>
    public class CandlestickChartViewModel : BindableBase
    {
        /// <summary>
        /// Set once from GetHashCode in the constructor and put in front of every log line, so
        /// messages from several chart instances can be told apart.
        /// </summary>
        public readonly int HASH;
        public readonly string SPREAD_HEADER = "TC.SP.Algo.CandlestickChart.Spreads.";

        private Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService _QuoteService;
        private string _SubscribedSymbol;
        /// <summary>
        /// Raw one-minute bars, history plus live updates; live bars are stamped with the minute at
        /// which they end. The list is sorted by time after history loads, and the grouped cache is
        /// derived from it.
        /// </summary>
        private List<KData> _AllDatas;

        private BrushConverter _BrushConverter;
        private PaletteProviderEx _MainColorPalette;
        private bool _IsFillNaN;
        /// <summary>
        /// Set only after an Initialize method has loaded trading intervals and subscribed; until
        /// then the worker waits and leaves queued trades alone.
        /// </summary>
        private bool _IsInitialized;
        /// <summary>
        /// Stop flag for the worker loop and for its restart after exceptions; Dispose clears it.
        /// </summary>
        private bool _IsKeepGettingData = true;
        /// <summary>
        /// Numeric format for the hover readout, kept in step with the tick size by the TickSize
        /// setter.
        /// </summary>
        private string _DataInfoFormat = "f0";

        /// <summary>
        /// Passed as both the start and the end argument of every history request, and used again
        /// to match the reply in SubscriptionCheck.
        /// </summary>
        private readonly int _FixedDayCount;
        private Color _BlueStorke;
        /// <summary>
        /// Grouped bar count the chart last redrew with; the worker compares its fresh estimate
        /// against it to learn how many bars appeared and how far to move the window.
        /// </summary>
        private int _LastUpdatedDataIndex;

        private BaseRenderableSeriesViewModel _TopPaneSeries;
        private BaseRenderableSeriesViewModel _BottomPaneSeries;

        private ObservableCollection<IAnnotationViewModel> _AnnotaionSet;

        private List<TradingInterval> _TradingInterval;
        /// <summary>
        /// Bars grouped by the current period; an empty list means "rebuild on the next
        /// UpdateChartWithinTheRange". This instance is handed to PaletteProviderEx in the
        /// constructor and never reassigned, so it is cleared and refilled in place.
        /// </summary>
        private List<KData> _AllDatasForPeriodMode;
        /// <summary>
        /// Index in the grouped cache of the first bar of each trading day, in ascending order; it
        /// is rebuilt with the cache and read by ShowDayMode.
        /// </summary>
        private List<int> _DayIndexList { get; set; }
        /// <summary>
        /// Window start chosen by ShowDayMode; the XAxisVisibleRange setter keeps day mode only
        /// while the new minimum equals this value.
        /// </summary>
        private int _ShowDayModeStartIndex;

        private Brush _UpBrush;
        private Brush _DropBrush;
        private Brush _WhiteBrush;
        private int _TickSize;
        public ObservableCollection<IAnnotationViewModel> AnnotaionSet
        {
            get { return _AnnotaionSet; }
            set
            {
                _AnnotaionSet = value;
                RaisePropertyChanged("AnnotaionSet");
            }
        }

        /// <summary>
        /// Pending history requests. SubscriptionCheck removes an entry when its reply arrives, so
        /// a reply with no matching entry is ignored.
        /// </summary>
        private List<SubscribedHistory> _HistoryList;
        /// <summary>
        /// Every history request made; entries are not removed when replies arrive, so UnsubAll can
        /// still cancel them.
        /// </summary>
        private List<SubscribedHistory> _HistoryList_Backup;

        private List<SubscribedHistory> _RealtimeList;

        /// <summary>
        /// Besides driving the busy indicator, this holds the worker off: while it is true, queued
        /// trades are not drained, so live ticks wait until history has loaded.
        /// </summary>
        private bool _IsShowProgressBar;
        /// <summary>
        /// Index of the hovered grouped bar, or -1 for none.
        /// </summary>
        private int _CurrentHoverXIndex;

        private SeriesTypeEnum _SeriesType;
        private PeriodModeEnum _PeriodMode;
        private ShowDayModeEnum _ShowDayMode;

        /// <summary>
        /// Backing range for XAxisVisibleRange; SetGoodRange writes its Min and Max in place.
        /// </summary>
        public IRange _XAxisVisibleRange;

        /// <summary>
        /// Smallest visible width counted in one-minute bars; SetGoodRange divides it by the period
        /// length for longer periods.
        /// </summary>
        public int MinimalZoomConstrain { get; } = 150;
        public string SubscribedSymbol
        {
            get { return _SubscribedSymbol; }
        }

        /// <summary>
        /// Carries trades from the quote service's callback to the worker task; ConcurrentQueue
        /// lets both sides enqueue and dequeue without extra locking.
        /// </summary>
        private ConcurrentQueue<Tuple<string, QuoteData>> _QueueForOnQuoteData;
        /// <summary>
        /// Number of decimals in the instrument's tick. Setting it also rebuilds the readout
        /// format, e.g. 2 gives "f2", so 123.4 shows as 123.40.
        /// </summary>
        private int TickSize
        {
            get { return _TickSize; }
            set
            {
                _TickSize = value;
                _DataInfoFormat = string.Format("f{0}", _TickSize);
            }
        }

        #region Initailize
        /// <summary>
        /// Wires quote events, builds both panes and their series, and starts the worker, which
        /// waits on _IsInitialized; no bars load until an Initialize method subscribes.
        /// </summary>
        public CandlestickChartViewModel()
        {
            HASH = GetHashCode();

            _QuoteService = CandlestickChartModule.QuoteService;
            // Both handlers stay attached for the object's lifetime; Dispose detaches them.
            _QuoteService.OnMinKData += OnMinKData;
            _QuoteService.OnQuoteData += OnQuoteData;

            // Initial window of 0..10, used until loaded history switches the chart to one-day
            // view.
            _XAxisVisibleRange = new IndexRange(0, 10);
            _IsShowProgressBar = false;
            _AllDatasForPeriodMode = new List<KData>();

            MultiPaneViewModel = new MultiPaneViewModel(this);
            _HistoryList = new List<SubscribedHistory>();
            _HistoryList_Backup = new List<SubscribedHistory>();
            _RealtimeList = new List<SubscribedHistory>();


            // Exactly one horizontal line; UpdateAnnotationForTheLatestData addresses it as
            // element 0.
            _AnnotaionSet = new ObservableCollection<IAnnotationViewModel>() { new HorizontalLineAnnotationInCandlestickChart() };
            _BlueStorke = (Color)ColorConverter.ConvertFromString("#1AA9FF");
            _AllDatas = new List<KData>();

            _QueueForOnQuoteData = new ConcurrentQueue<Tuple<string, QuoteData>>();

            _BrushConverter = new BrushConverter();
            _PeriodMode = PeriodModeEnum.None;
            _ShowDayMode = ShowDayModeEnum.None;

            _UpBrush = (Brush)_BrushConverter.ConvertFromString("#FFF26562");
            _DropBrush = (Brush)_BrushConverter.ConvertFromString("#FF25AFA2");
            _WhiteBrush = (Brush)_BrushConverter.ConvertFromString("#FFEEEEEE");


            // The palette receives _AllDatasForPeriodMode itself plus the up and drop colors. It
            // is shared by the volume columns and the Candlestick/OHLC series, so bar colors agree
            // across panes.
            _MainColorPalette = new PaletteProviderEx(_AllDatasForPeriodMode, _UpBrush, _DropBrush, (Color)ColorConverter.ConvertFromString(_UpBrush.ToString()), (Color)ColorConverter.ConvertFromString(_DropBrush.ToString()));

            _FixedDayCount = 4;
            _SubscribedSymbol = string.Empty;


            // The worker starts now, but its loop spins until _IsInitialized is set or the object
            // is disposed.
            KeepGettingData();

            // Pane 0 holds price and annotations, pane 1 holds volume; later code indexes the
            // panes by these positions.
            MultiPaneViewModel.PaneViewModels.Add(new PaneViewModel(MultiPaneViewModel));
            MultiPaneViewModel.PaneViewModels.Add(new PaneViewModel(MultiPaneViewModel));

            // One X label provider is shared by both panes. The price Y axis starts at 4 decimals
            // until an Initialize method applies the tick size.
            var xAxisLP = new CategoryDateTimeAxisLabelProvider();
            var priceYAxisLP = new YAxisLabelProviderRaw();
            priceYAxisLP.SetFloatDigits(4);

            var volumeYAxisLP = new YAxisLabelProviderRaw();
            volumeYAxisLP.SetFloatDigits(0);

            MultiPaneViewModel.PaneViewModels[0].UpdateSeriesState += MultiPaneViewModel.UpdateTheSelectedSeries;
            MultiPaneViewModel.PaneViewModels[0].SetXAxisLabelProvider(xAxisLP);
            MultiPaneViewModel.PaneViewModels[0].SetXYAxisLabelProvider(priceYAxisLP);
            MultiPaneViewModel.PaneViewModels[0].Annotations = AnnotaionSet;

            MultiPaneViewModel.PaneViewModels[1].PaneHeight = 150;
            MultiPaneViewModel.PaneViewModels[1].UpdateSeriesState += MultiPaneViewModel.UpdateTheSelectedSeries;
            MultiPaneViewModel.PaneViewModels[1].SetXAxisLabelProvider(xAxisLP);
            MultiPaneViewModel.PaneViewModels[1].SetXYAxisLabelProvider(volumeYAxisLP);

            // Empty starting series; UpdateChartWithinTheRange later replaces DataSeries on each
            // pane's first series.
            var mainSeries = new OhlcDataSeries<DateTime, double>() { SeriesName = "OHLC" };
            var volumeSeries = new XyDataSeries<DateTime, double>() { SeriesName = "Volume" };

            _TopPaneSeries = new CandlestickRenderableSeriesViewModel();
            _TopPaneSeries.AntiAliasing = false;
            _TopPaneSeries.DataSeries = mainSeries;
            MultiPaneViewModel.PaneViewModels[0].SeriesForShowing.Add(_TopPaneSeries);

            _BottomPaneSeries = new ColumnRenderableSeriesViewModel();
            _BottomPaneSeries.AntiAliasing = false;
            _BottomPaneSeries.DataSeries = volumeSeries;
            _BottomPaneSeries.Opacity = 0.8;
            _BottomPaneSeries.PaletteProvider = _MainColorPalette;
            MultiPaneViewModel.PaneViewModels[1].SeriesForShowing.Add(_BottomPaneSeries);

            // Setting the backing field to None first makes the next assignment differ from the
            // current value, so the setter runs ChangeSeriesType and installs the OHLC renderable
            // in pane 0.
            _SeriesType = SeriesTypeEnum.None;
            SeriesType = SeriesTypeEnum.OHLC;
        }

        /// <summary>
        /// Merges one trade, passed as a bar with equal OHLC, into the minute bars. Bars are
        /// labeled by their end minute, so a trade up to 60 seconds before the last bar's time
        /// belongs to that bar. A later trade opens a new bar, first filling skipped minutes with
        /// flat zero-volume bars at the previous close. A trade more than 60 seconds before the
        /// last bar matches neither branch and is dropped. An empty list makes Last() throw, which
        /// the worker's catch logs.
        /// </summary>
        private void MakeMinKData(List<KData> dataList, KData newData)
        {
            KData lastData = dataList.Last();
            DateTime nowDateTime = newData.DataDateTime;
            double current = newData.Open;
            int secLapsed = (int)nowDateTime.Subtract(lastData.DataDateTime).TotalSeconds;
            // Example: with a last bar at 09:05:00, a trade at 09:04:30 gives -30, so the 09:05
            // bar's High, Low, Close and Volume are updated; its Open is kept.
            if (-60 <= secLapsed && secLapsed < 0)
            {
                if (current > lastData.High)
                {
                    lastData.High = current;
                }
                if (current < lastData.Low)
                {
                    lastData.Low = current;
                }
                lastData.Close = current;
                lastData.Volume += newData.Volume;
            }
            else if (secLapsed >= 0)
            {
                // The trade time is truncated to the minute, plus one. After a 09:05 bar, a trade
                // at 09:07:30 gives 09:08 and minLapsed 3, so flat bars at 09:06 and 09:07 are
                // added before the new 09:08 bar.
                DateTime timeLapsedBeginTime = DateTime.Parse(nowDateTime.ToString("yyyy/MM/dd HH:mm")).AddMinutes(1);
                DateTime lastDateTime = lastData.DataDateTime;
                int minLapsed = (int)timeLapsedBeginTime.Subtract(lastDateTime).TotalMinutes;
                for (int x = 1; x < minLapsed; x++)
                {
                    KData missedData = new KData();
                    missedData.DataDateTime = lastDateTime.AddMinutes(x);
                    missedData.Open = lastData.Close;
                    missedData.High = lastData.Close;
                    missedData.Low = lastData.Close;
                    missedData.Close = lastData.Close;
                    missedData.Volume = 0;
                    _AllDatas.Add(missedData);
                }
                KData kd = new KData() { DataDateTime = timeLapsedBeginTime, Open = current, High = current, Low = current, Close = current, Volume = newData.Volume };
                _AllDatas.Add(kd);
            }
        }

        /// <summary>
        /// Only enqueues; parsing, symbol filtering and charting all happen on the worker.
        /// </summary>
        private void OnQuoteData(string symbolName, QuoteData quoteDate)
        {
            _QueueForOnQuoteData.Enqueue(new Tuple<string, QuoteData>(symbolName, quoteDate));
        }

        /// <summary>
        /// Starts the long-running worker that takes queued trades, merges them into bars and
        /// scrolls the chart on the UI thread. An exception is logged and the worker started again
        /// unless Dispose has stopped it.
        /// </summary>
        private void KeepGettingData()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    while (_IsKeepGettingData)
                    {
                        // Waits for initialization, then for a queued trade; both waits also end
                        // when Dispose clears the stop flag, so the loop can exit.
                        SpinWait.SpinUntil(() => { return _IsInitialized || !_IsKeepGettingData; });
                        SpinWait.SpinUntil(() => { return !_QueueForOnQuoteData.IsEmpty || !_IsKeepGettingData; });

                        // While history is loading the queue is left untouched; the outer loop
                        // keeps returning here until the progress flag drops, so live trades are
                        // applied after the history load.
                        if (!_IsShowProgressBar)
                        {
                            while (_QueueForOnQuoteData.TryDequeue(out var data))
                            {
                                // Trades for any other symbol are removed from the queue and
                                // discarded.
                                if (data.Item1 == _SubscribedSymbol)
                                {
                                    DateTime dateTime;
                                    if (!GlobalFunction.GetLocalTime(data.Item2.TradeDate, data.Item2.FilledTime, out dateTime))
                                    {
                                        WriteLog(String.Format("KeepGettingData() time error!! Date:{0}, Time:{1}", data.Item2.TradeDate, data.Item2.FilledTime));

                                        continue;
                                    }

                                    // -1 means the trade time falls outside every trading
                                    // interval; such trades are skipped without a log entry.
                                    var index = CheckIntervalIndex(_TradingInterval, dateTime);
                                    if (index == -1)
                                    {
                                        continue;
                                    }

                                    var price = data.Item2.TradingPrice;
                                    // long.MinValue in TradingPrice is treated as a missing price,
                                    // and the trade is skipped.
                                    if (price == long.MinValue)
                                    {
                                        WriteLog(string.Format("KeepGettingData() Got NaN Data Symbol: [{0}] Time: [{1}]", data.Item1, dateTime.ToString("yyyy/MM/dd HH:mm:ss")));
                                        continue;
                                    }

                                    KData kd = new KData();
                                    kd.DataDateTime = dateTime;
                                    // All four prices come from the price string rather than the
                                    // numeric field, and they are equal for a single trade.
                                    kd.Open = Convert.ToDouble(data.Item2.TradingPriceString);
                                    kd.High = Convert.ToDouble(data.Item2.TradingPriceString);
                                    kd.Low = Convert.ToDouble(data.Item2.TradingPriceString);
                                    kd.Close = Convert.ToDouble(data.Item2.TradingPriceString);
                                    kd.Volume = data.Item2.TradeQuantity;

                                    WriteLog(String.Format("KeepGettingData(): Get Data Time: [{0}] Value: [{1}] Volume: [{2}]", kd.DataDateTime, kd.Open, kd.Volume));

                                    MakeMinKData(_AllDatas, kd);

                                    // Invoke blocks the worker until the UI thread has run the
                                    // redraw, so trades are drawn in arrival order.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        // Redraws only when the window's right edge reaches the
                                        // last grouped bar, that is, while the latest data is in
                                        // view. Otherwise the trade stays in _AllDatas and appears
                                        // at the next rebuild.
                                        if (Convert.ToInt32(_XAxisVisibleRange.Max) + 1 >= _AllDatasForPeriodMode.Count)
                                        {
                                            // Estimated grouped count: raw minute bars divided by
                                            // period minutes, rounded up. With a period value of
                                            // 300 seconds, 23 minute bars give ceil(23 / 5) = 5.
                                            var newCount = (int)Math.Ceiling(_AllDatas.Count / (Convert.ToDouble(_PeriodMode) / 60));
                                            if (newCount > _LastUpdatedDataIndex)
                                            {
                                                // changedCount is how many grouped bars appeared
                                                // since the last redraw; it is used to slide or
                                                // widen the window.
                                                var changedCount = newCount - _LastUpdatedDataIndex;
                                                _LastUpdatedDataIndex = newCount;
                                                // Rebuilds the grouped cache so the new bar is included.
                                                _AllDatasForPeriodMode.Clear();
                                                UpdateChartWithinTheRange();

                                                switch (_ShowDayMode)
                                                {
                                                    // Without day mode the whole window slides right by
                                                    // changedCount and keeps its width.
                                                    case ShowDayModeEnum.None:
                                                        XAxisVisibleRange = new IndexRange(Convert.ToInt32(_XAxisVisibleRange.Min) + changedCount, Convert.ToInt32(_XAxisVisibleRange.Max) + changedCount);
                                                        break;
                                                    // One-day mode keeps the current start. If fewer
                                                    // than MinimalZoomConstrain bars lie from the start
                                                    // to the end, the window ends at the last bar;
                                                    // otherwise it widens by changedCount.
                                                    case ShowDayModeEnum.ShowOneDay:
                                                        if (_AllDatasForPeriodMode.Count - 1 - Convert.ToInt32(XAxisVisibleRange.Min) < MinimalZoomConstrain)
                                                        {
                                                            XAxisVisibleRange = new IndexRange(Convert.ToInt32(_XAxisVisibleRange.Min), _AllDatasForPeriodMode.Count - 1);
                                                        }
                                                        else
                                                        {
                                                            XAxisVisibleRange = new IndexRange(Convert.ToInt32(_XAxisVisibleRange.Min), Convert.ToInt32(_XAxisVisibleRange.Max) + changedCount);
                                                        }
                                                        break;
                                                    default:
                                                        XAxisVisibleRange = new IndexRange(Convert.ToInt32(_XAxisVisibleRange.Min), Convert.ToInt32(_XAxisVisibleRange.Max) + changedCount);
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                // No new grouped bar, only the last one changed:
                                                // rebuild so its new values are drawn, then refresh
                                                // the hover readout in case it shows that bar.
                                                _AllDatasForPeriodMode.Clear();
                                                UpdateChartWithinTheRange();
                                                ForceUpdateDataInfo();
                                            }
                                        }
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("KeepGettingData(): Exception {0}", ex), true);
                    // A new worker task is started and the task that threw ends here; the trade
                    // being processed when the exception occurred is not retried.
                    if (_IsKeepGettingData)
                    {
                        KeepGettingData();
                    }
                }
            }
            );
        }

        /// <summary>
        /// CurrentHoverXIndex ignores an assignment of its current value, so the index is set to -1
        /// and back to make UpdatePointDataInfos run again for the same bar. If the index was
        /// already -1, nothing happens.
        /// </summary>
        private void ForceUpdateDataInfo()
        {
            int old = CurrentHoverXIndex;
            CurrentHoverXIndex = -1;
            CurrentHoverXIndex = old;
        }

        /// <summary>
        /// Redraws both panes from the grouped cache, rebuilding the cache first if it is empty.
        /// Every grouped bar gets a point so that X indexes match the cache, but only the window
        /// plus one bar on the right gets real values; the rest are NaN. Example: with 500 bars and
        /// window 100..199, start is 100, finish 200 and max 201, so bars 100..200 are real while
        /// 0..99 and 201..499 are NaN. Does nothing without raw bars.
        /// </summary>
        private void UpdateChartWithinTheRange()
        {
            if (_AllDatas.Count > 0)
            {
                int min = int.MinValue;
                int max = int.MinValue;

                int start = int.MinValue;
                int finish = int.MinValue;

                start = (int)XAxisVisibleRange.Min;
                finish = (int)XAxisVisibleRange.Max + 1; //少一個所以要加一個

                if (_AllDatasForPeriodMode.Count == 0)
                {
                    // One-minute mode maps raw bars one to one; other periods are grouped through
                    // GetDataListByPeriod.
                    if (_PeriodMode == PeriodModeEnum.OneMinute)
                    {
                        for (int x = 0; x < _AllDatas.Count; x++)
                        {
                            _AllDatasForPeriodMode.Add(_AllDatas[x].Clone());
                        }
                    }
                    else
                    {
                        foreach (var item in GetDataListByPeriod(_PeriodMode, _TradingInterval, _AllDatas))
                        {
                            // Buckets without bars are skipped, so grouped indexes count only
                            // periods that had data.
                            if (item.Value.Count > 0)
                            {
                                // Aggregates a bucket: time is the bucket key (the period end),
                                // open comes from the first bar, close from the last, high and low
                                // are the extremes, and volume is summed. E.g. (O10 H12 L9 C11 V5)
                                // and (O11 H13 L10 C12 V3) give (O10 H13 L9 C12 V8).
                                KData kdataForPeriod = new KData();
                                for (int x = 0; x < item.Value.Count; x++)
                                {
                                    KData kdataForCalculate = item.Value[x];
                                    kdataForPeriod.Volume += kdataForCalculate.Volume;
                                    if (x == 0)
                                    {
                                        kdataForPeriod.DataDateTime = item.Key;
                                        kdataForPeriod.Open = kdataForCalculate.Open;
                                        kdataForPeriod.High = kdataForCalculate.High;
                                        kdataForPeriod.Low = kdataForCalculate.Low;
                                    }
                                    if (x == item.Value.Count - 1)
                                    {
                                        kdataForPeriod.Close = kdataForCalculate.Close;
                                    }

                                    if (kdataForCalculate.Low < kdataForPeriod.Low)
                                    {
                                        kdataForPeriod.Low = kdataForCalculate.Low;
                                    }
                                    if (kdataForCalculate.High > kdataForPeriod.High)
                                    {
                                        kdataForPeriod.High = kdataForCalculate.High;
                                    }
                                }
                                _AllDatasForPeriodMode.Add(kdataForPeriod);
                            }
                        }
                    }

                    //定義Day的區間
                    _DayIndexList = new List<int>();
                    // A new day starts whenever the interval index drops below the previous bar's;
                    // e.g. indexes 0,0,1,1,0 mark days at 0 and 4. Starting from Int32.MaxValue
                    // makes the first bar a day start, and an index of -1 also counts as a drop.
                    int startIndex = Int32.MaxValue;
                    for (int x = 0; x < _AllDatasForPeriodMode.Count; x++)
                    {
                        int currentIndex = CheckIntervalIndex(_TradingInterval, _AllDatasForPeriodMode[x].DataDateTime);
                        if (startIndex > currentIndex)
                        {
                            _DayIndexList.Add(x);
                        }
                        startIndex = currentIndex;
                    }
                }

                if (start < 0)
                {
                    start = 0;
                }

                //因為要再多畫一個所以加兩個
                if (finish >= _AllDatasForPeriodMode.Count)
                {
                    max = _AllDatasForPeriodMode.Count;
                }
                else
                {
                    max = finish + 1;
                }

                // min here holds the total grouped count and bounds the trailing NaN loop.
                min = _AllDatasForPeriodMode.Count;

                // A window that starts past the last bar draws nothing and leaves the current
                // series in place.
                if (start > min - 1)
                {
                    return;
                }

                var xyDataSeries = new OhlcDataSeries<DateTime, double>() { SeriesName = _SubscribedSymbol };
                var volumePrices = new XyDataSeries<DateTime, double>() { SeriesName = "Volume" };

                for (int x = 0; x < start; x++)
                {
                    xyDataSeries.Append(_AllDatasForPeriodMode[x].DataDateTime, double.NaN, double.NaN, double.NaN, double.NaN);
                    volumePrices.Append(_AllDatasForPeriodMode[x].DataDateTime, double.NaN);
                }

                for (int x = start; x < max; x++)
                {
                    xyDataSeries.Append(_AllDatasForPeriodMode[x].DataDateTime, _AllDatasForPeriodMode[x].Open, _AllDatasForPeriodMode[x].High, _AllDatasForPeriodMode[x].Low, _AllDatasForPeriodMode[x].Close);
                    volumePrices.Append(_AllDatasForPeriodMode[x].DataDateTime, _AllDatasForPeriodMode[x].Volume);
                }

                for (int x = max; x < min; x++)
                {
                    xyDataSeries.Append(_AllDatasForPeriodMode[x].DataDateTime, double.NaN, double.NaN, double.NaN, double.NaN);
                    volumePrices.Append(_AllDatasForPeriodMode[x].DataDateTime, double.NaN);
                }

                // Series are swapped on the UI thread; Invoke runs inline when the caller is
                // already on it, as property setters are.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MultiPaneViewModel.PaneViewModels[0].SeriesForShowing[0].DataSeries = xyDataSeries;
                    MultiPaneViewModel.PaneViewModels[1].SeriesForShowing[0].DataSeries = volumePrices;

                    UpdateAnnotationForTheLatestData();
                });
            }
        }

        /// <summary>
        /// Moves the last-price line to the newest grouped bar's close. For Candlestick and OHLC
        /// the line's color comes from the palette for that bar's index; other types use the fixed
        /// blue. Last() requires a non-empty cache.
        /// </summary>
        private void UpdateAnnotationForTheLatestData()
        {
            if (SeriesType == SeriesTypeEnum.OHLC || SeriesType == SeriesTypeEnum.Candlestick)
            {
                (AnnotaionSet[0] as HorizontalLineAnnotationInCandlestickChart).Stroke = _MainColorPalette.OverrideStrokeColor(null, _AllDatasForPeriodMode.Count - 1, null);
            }
            else
            {
                (AnnotaionSet[0] as HorizontalLineAnnotationInCandlestickChart).Stroke = _BlueStorke;
            }
            AnnotaionSet[0].Y1 = _AllDatasForPeriodMode.Last().Close;
        }

        /// <summary>
        /// Handles a history reply; only a reply matching a pending request is accepted. On a
        /// background task, bars are read one by one, filtered and appended, then sorted so that
        /// grouping and MakeMinKData see them in time order. The chart then switches to one-minute,
        /// one-day view on the UI thread, and clearing the progress flag lets the worker apply
        /// queued trades.
        /// </summary>
        private void OnMinKData(string symbolName, int startTime, int endTime, int itemCount)
        {


            if (!SubscriptionCheck(symbolName, startTime, endTime))
            {
                return;
            }

            WriteLog(string.Format("OnMinKData(): Symbol:[{0}], StartTime:[{1}], EndTime:[{2}], ItemCount:[{3}]", symbolName, startTime, endTime, itemCount));

            Task.Factory.StartNew(() =>
            {
                try
                {
                    for (int x = 0; x < itemCount; x++)
                    {
                        KData kd = new KData();
                        // Items are fetched by index 0..itemCount-1; null items are skipped, and
                        // an item flagged IsLast ends the read early.
                        var minKData = _QuoteService.GetMinKData(symbolName, startTime, endTime, x);
                        if (minKData != null)
                        {
                            DateTime dateTime;
                            if (!GlobalFunction.GetLocalTime(minKData.Date, minKData.Time, out dateTime))
                            {
                                WriteLog(String.Format("OnMinKData() time error!! Date:{0}, Time:{1}", minKData.Date, minKData.Time));
                                continue;
                            }

                            // Bars outside the trading intervals are dropped, matching the filter
                            // applied to live trades.
                            if (!CheckIsInTheTradingInterval(_TradingInterval, dateTime))
                            {
                                continue;
                            }

                            kd.Open = Convert.ToDouble(minKData.OpenString);
                            kd.High = Convert.ToDouble(minKData.HighString);
                            kd.Low = Convert.ToDouble(minKData.LowString);
                            kd.Close = Convert.ToDouble(minKData.CloseString);

                            // Zero prices are only logged; the bar is still added.
                            if (kd.Open == 0 || kd.High == 0 || kd.Low == 0 || kd.Close == 0)
                            {
                                WriteLog(string.Format("OnMinKData(): Get All Data all 0 Symbol: [{0}] Time: [{1}]", symbolName, dateTime.ToString("yyyyMMdd HH:mm:ss")));
                            }

                            kd.DataDateTime = dateTime;
                            kd.Volume = minKData.Volume;

                            kd.UnchVolume = minKData.UnchVolume;
                            _AllDatas.Add(kd);

                            if (_AllDatas.Count == 1)
                            {
                                WriteLog(string.Format("OnMinKData(): Getting first data Symbol: [{0}] Time: [{1}] Open: [{2}] High: [{3}] Low: [{4}] Close: [{5}] Volume: [{6}]", symbolName, kd.DataDateTime.ToString("yyyyMMdd HH:mm:ss"), kd.Open, kd.High, kd.Low, kd.Close, kd.Volume));
                            }
                            else if (x == itemCount - 1)
                            {
                                WriteLog(string.Format("OnMinKData(): Getting last data Symbol: [{0}] Time: [{1}] Open: [{2}] High: [{3}] Low: [{4}] Close: [{5}] Volume: [{6}]", symbolName, kd.DataDateTime.ToString("yyyyMMdd HH:mm:ss"), kd.Open, kd.High, kd.Low, kd.Close, kd.Volume));
                            }
                            if (minKData.IsLast)
                            {
                                break;
                            }
                        }
                    }

                    _AllDatas.Sort((x, y) =>
                    {
                        return x.DataDateTime.CompareTo(y.DataDateTime);
                    });

                    // The history subscription is cancelled once its data has been read.
                    UnsubHistoryMinKList(symbolName, startTime, endTime);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // PeriodMode is set first because its setter rebuilds the grouped cache
                        // and day list that ShowOneDay reads.
                        PeriodMode = PeriodModeEnum.OneMinute;
                        ShowDayMode = ShowDayModeEnum.ShowOneDay;
                    });

                    if (_AllDatas.Count > 0)
                    {
                        // Baseline for the worker, so its first comparison counts only bars added
                        // after history.
                        _LastUpdatedDataIndex = (int)Math.Ceiling(_AllDatas.Count / (Convert.ToDouble(_PeriodMode) / 60));
                    }

                    IsShowProgressBar = false;
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("OnMinKData(): Exception {0}", ex), true);
                }
            });
        }

        /// <summary>
        /// Accepts a history callback only if symbol, start and end all match a pending request. It
        /// removes the first such entry, so a repeated callback is rejected unless another
        /// identical request is still pending.
        /// </summary>
        private bool SubscriptionCheck(string symbol, int startTime, int endTime)
        {
            for (int i = 0; i < _HistoryList.Count; i++)
            {
                var history = _HistoryList[i];
                if (symbol == history.FullSymbol && startTime == history.StartTime && endTime == history.EndTime)
                {
                    _HistoryList.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a close-only XY series with one point per bar, in list order.
        /// </summary>
        private XyDataSeries<DateTime, double> MakeXYDataSeries(List<KData> dataList)
        {
            var result = new XyDataSeries<DateTime, double>();
            for (int x = 0; x < dataList.Count; x++)
            {
                result.Append(dataList[x].DataDateTime, dataList[x].Close);
            }

            return result;
        }

        /// <summary>
        /// Builds an OHLC series with one point per bar, in list order, without NaN padding.
        /// </summary>
        private OhlcDataSeries<DateTime, double> MakeOhlcDataSeries(List<KData> dataList)
        {
            var result = new OhlcDataSeries<DateTime, double>();
            for (int x = 0; x < dataList.Count; x++)
            {
                result.Append(dataList[x].DataDateTime, dataList[x].Open, dataList[x].High, dataList[x].Low, dataList[x].Close);
            }

            return result;
        }

        /// <summary>
        /// Sets up the chart for the given symbol. Intervals and tick size come first because the
        /// worker and the history handler filter by _TradingInterval, and _IsInitialized is set
        /// last to release the worker. An exception is logged and leaves _IsInitialized unchanged.
        /// _SubscribedSymbol is set inside SubHistoryMinKList.
        /// </summary>
        internal void InitializeFromTheOutside(string symbol)
        {
            try
            {
                WriteLog("InitializeFromTheOutside(): Initializing");

                _TradingInterval = GetTradingInterval(symbol);
                // The tick decimals drive the readout format and also replace the constructor's 4
                // digits on the price axis labels.
                TickSize = GetActualTickSize(symbol);

                (_MultiPaneViewModel.PaneViewModels[0].YAxisLabelProvider as YAxisLabelProviderRaw).SetFloatDigits(_TickSize);

                SubRealTimeMatchList(new List<string>() { symbol });
                SubHistoryMinKList(new List<string>() { symbol });

                _IsInitialized = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("InitializeFromTheOutside(): Exception {0}", ex), true);
            }
        }

        /// <summary>
        /// Same setup as InitializeFromTheOutside, but the symbol comes from the "SubscribedSymbol"
        /// entry of a DataObject; a missing entry makes ToString throw, which is logged and leaves
        /// the chart uninitialized.
        /// </summary>
        internal void InitializeFromTheSetting(System.Windows.DataObject setting)
        {
            try
            {
                WriteLog("InitializeFromTheOutside(): Initializing");

                _SubscribedSymbol = setting.GetData("SubscribedSymbol").ToString();

                _TradingInterval = GetTradingInterval(_SubscribedSymbol);
                TickSize = GetActualTickSize(_SubscribedSymbol);

                (_MultiPaneViewModel.PaneViewModels[0].YAxisLabelProvider as YAxisLabelProviderRaw).SetFloatDigits(_TickSize);
                SubRealTimeMatchList(new List<string>() { _SubscribedSymbol });
                SubHistoryMinKList(new List<string>() { _SubscribedSymbol });

                _IsInitialized = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("InitializeFromTheSetting(): Exception: {0}", ex), true);
            }
        }

        /// <summary>
        /// Counts the decimals in the instrument's tick size string: "0.05" gives 2 and "1" gives
        /// 0. Exceptions are logged and rethrown to the catch in the Initialize caller.
        /// </summary>
        public virtual int GetActualTickSize(string symbol)
        {
            try
            {
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(symbol);

                var actualTickSize = 0;

                if (info.TickSize.Contains("."))
                {
                    actualTickSize = info.TickSize.Split('.')[1].Length;
                }
                else
                {
                    actualTickSize = 0;
                }

                WriteLog(string.Format("GetActualTickSize(): Symbol: [{0}] TickSize: [{1}]", symbol, actualTickSize));

                return actualTickSize;
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("GetActualTickSize(): Exception: {0}", ex), true);
                throw ex;
            }
        }

        /// <summary>
        /// Parses the instrument's tradable time: entries are separated by ';', and each holds an
        /// open and a close separated by '~'. Both ends are parsed on one fixed calendar day and
        /// passed through ToLocalTime, which treats an unspecified DateTime as UTC and shifts it to
        /// local time. An entry without '~' throws.
        /// </summary>
        private List<TradingInterval> GetTradingInterval(string symbol)
        {
            var result = new List<TradingInterval>();
            var tradableTime = TCoreAPI.Util.GetInstrumentInfo(symbol).TradableTime;
            var tradingIntervalList = tradableTime.Split(';'); //"0820:000~1400:455", "1500:000~0500:000"

            for (int x = 0; x < tradingIntervalList.Length; x++)
            {
                var open = tradingIntervalList[x].Split('~')[0];
                var close = tradingIntervalList[x].Split('~')[1];

                var openDateTime = DateTime.Parse(String.Format("2020/06/01 {0}:00", open)).ToLocalTime();
                var closeDateTime = DateTime.Parse(String.Format("2020/06/01 {0}:00", close)).ToLocalTime();

                TradingInterval ti = new TradingInterval(openDateTime, closeDateTime);
                result.Add(ti);
            }

            WriteLog(string.Format("GetTradingInterval(): TradableTime:{0}", tradableTime));

            return result;
        }

        /// <summary>
        /// Raises the progress flag before subscribing, which holds the worker until history
        /// loading clears it; each symbol is recorded in _RealtimeList and subscribed for live
        /// trades.
        /// </summary>
        private void SubRealTimeMatchList(List<string> symbols)
        {
            IsShowProgressBar = true;

            foreach (var symbol in symbols)
            {
                WriteLog(string.Format("SubRealTimeMatchList(): {0}", symbol));

                _RealtimeList.Add(new SubscribedHistory() { FullSymbol = symbol });
                _QuoteService.SubSymbol(symbol);
            }

        }

        /// <summary>
        /// Cancels live trades for the symbol.
        /// </summary>
        private void UnsubRealTimeMatchList(string symbol)
        {
            WriteLog(string.Format("UnsubRealTimeMatchList(): {0}", symbol));

            _RealtimeList.Add(new SubscribedHistory() { FullSymbol = symbol });
            _QuoteService.UnSubSymbol(symbol);
        }

        /// <summary>
        /// Requests history for each symbol and records the request both as pending and in the
        /// backup list; the last symbol becomes _SubscribedSymbol, the only symbol whose trades the
        /// worker keeps.
        /// </summary>
        private void SubHistoryMinKList(List<string> symbols)
        {
            IsShowProgressBar = true;

            foreach (var symbol in symbols)
            {
                _HistoryList.Add(new SubscribedHistory() { FullSymbol = symbol, StartTime = _FixedDayCount, EndTime = _FixedDayCount });
                _HistoryList_Backup.Add(new SubscribedHistory() { FullSymbol = symbol, StartTime = _FixedDayCount, EndTime = _FixedDayCount });
                _SubscribedSymbol = symbol;

                _QuoteService.SubMinK(symbol, _FixedDayCount, _FixedDayCount);
            }
        }

        /// <summary>
        /// Removes the pending entry if there is one, then cancels the history subscription.
        /// </summary>
        private void UnsubHistoryMinKList(string symbol, int startTime, int endTime)
        {
            RemoveFromHistory(symbol, startTime, endTime);

            _QuoteService.UnSubMinK(symbol, startTime, endTime);
        }

        /// <summary>
        /// Removes the first entry matching all three values; an absent entry is only logged.
        /// </summary>
        private void RemoveFromHistory(string symbol, int startTime, int endTime)
        {
            var data = _HistoryList.Where(p => p.FullSymbol == symbol && p.StartTime == startTime && p.EndTime == endTime).FirstOrDefault();
            if (data != null)
            {
                _HistoryList.Remove(data);
                WriteLog(String.Format("RemoveFromHistory(): Remove SubscribedHistory [{0}] StartTime: [{1}] EndTime: [{2}]", symbol, startTime, endTime));
            }
            else
            {
                WriteLog(String.Format("RemoveFromHistory(): Cannot find {0}] StartTime: [{1}] EndTime: [{2}]", symbol, startTime, endTime));
            }
        }

        /// <summary>
        /// Clears the stop flag first so the worker's waits end, then detaches both handlers so no
        /// new data arrives, then cancels subscriptions.
        /// </summary>
        public void Dispose()
        {
            _IsKeepGettingData = false;
            _QuoteService.OnMinKData -= OnMinKData;
            _QuoteService.OnQuoteData -= OnQuoteData;
            UnsubAll();
        }

        /// <summary>
        /// Cancels every history request in the backup list, then as many live subscriptions from
        /// _RealtimeList as the backup list has entries.
        /// </summary>
        private void UnsubAll()
        {
            WriteLog("UnsubAll(): Start to UnsubAll");

            for (int i = 0; i < _HistoryList_Backup.Count; i++)
            {
                UnsubHistoryMinKList(_HistoryList_Backup[i].FullSymbol, _HistoryList_Backup[i].StartTime, _HistoryList_Backup[i].EndTime);
            }

            for (int i = 0; i < _HistoryList_Backup.Count; i++)
            {
                UnsubRealTimeMatchList(_RealtimeList[i].FullSymbol);
            }

            WriteLog("UnsubAll(): UnsubAll Completed");
        }

        /// <summary>
        /// Splits time-sorted minute bars into buckets keyed by period end. The first key is the
        /// first bar's date at the first interval's open, plus one period. A bar joins the current
        /// bucket when it lies between the previous end and the current end, both inclusive;
        /// otherwise the end advances one period and the same bar is retried (i--). Each advance
        /// adds a bucket, so some buckets stay empty. An empty list throws, and the exception is
        /// logged and rethrown.
        /// </summary>
        private Dictionary<DateTime, List<KData>> GetDataListByPeriod(PeriodModeEnum periodMode, List<TradingInterval> tradingIntervals, List<KData> dataList)
        {
            try
            {
                DateTime periodBegin = new DateTime();
                // OpenTime is read as HHmm: the first two characters are the hour and the next two
                // the minutes.
                DateTime periodEnd = DateTime.Parse(string.Format("{0} {1}:{2}", dataList[0].DataDateTime.ToString("yyyy/MM/dd"), tradingIntervals[0].OpenTime.Substring(0, 2), tradingIntervals[0].OpenTime.Substring(2, 2)));
                var seconds = Convert.ToInt32(periodMode);
                periodEnd = periodEnd.AddSeconds(seconds);

                // nextOpenTime is the inclusive upper bound of the current bucket; it equals
                // periodEnd except at a session's close.
                var nextOpenTime = periodEnd;

                Dictionary<DateTime, List<KData>> result = new Dictionary<DateTime, List<KData>>();
                var index = CheckIntervalIndex(tradingIntervals, periodEnd);

                result.Add(periodEnd, new List<KData>());
                // Example: with an 08:45 open and 300 seconds, keys run 08:50, 08:55 and so on.
                // Bars from 08:46 to 08:50 go to 08:50; 08:51 fails, the end moves to 08:55, and
                // 08:51 is retried there.
                for (int i = 0; i < dataList.Count; i++)
                {
                    KData data = dataList[i];
                    if (periodBegin <= data.DataDateTime && data.DataDateTime <= nextOpenTime)
                    {
                        result[periodEnd].Add(data);
                    }
                    else
                    {
                        periodBegin = periodEnd;
                        periodEnd = periodEnd.AddSeconds(seconds);

                        // Once the next end leaves every interval, the index moves cyclically to
                        // the next interval, and the end becomes that interval's open on the
                        // current bar's date plus one period.
                        if (!CheckIsInTheTradingInterval(tradingIntervals, periodEnd))
                        {
                            var idx = index;
                            index = (index + 1) % tradingIntervals.Count;

                            var currentOpenTime = tradingIntervals[idx].OpenTime;
                            var nextOpen = tradingIntervals[index].OpenTime;

                            if (Convert.ToInt32(currentOpenTime) < Convert.ToInt32(nextOpen))
                            {
                                periodEnd = DateTime.Parse(string.Format("{0} {1}:{2}", data.DataDateTime.ToString("yyyy/MM/dd"), nextOpen.Substring(0, 2), nextOpen.Substring(2, 2)));
                            }
                            else
                            {
                                if (idx < index)
                                {
                                    periodEnd = DateTime.Parse(string.Format("{0} {1}:{2}", data.DataDateTime.ToString("yyyy/MM/dd"), nextOpen.Substring(0, 2), nextOpen.Substring(2, 2)));
                                }
                                else
                                {
                                    periodEnd = DateTime.Parse(string.Format("{0} {1}:{2}", data.DataDateTime.ToString("yyyy/MM/dd"), nextOpen.Substring(0, 2), nextOpen.Substring(2, 2)));
                                }
                            }
                            periodEnd = periodEnd.AddSeconds(seconds);
                        }

                        i--;

                        // When the end lands on the interval's close time, the bucket accepts bars
                        // up to one extra period past it, so bars stamped just after the close
                        // join the session's last bucket.
                        if (periodEnd.ToString("HHmm") == tradingIntervals[index].CloseTime)
                        {
                            nextOpenTime = periodEnd.AddSeconds(seconds);
                        }
                        else
                        {
                            nextOpenTime = periodEnd;
                        }

                        result.Add(periodEnd, new List<KData>());
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                WriteLog(String.Format("GetDataListByPeriod(): Exception {0}", ex), true);
                throw ex;
            }
        }

        /// <summary>
        /// Returns whether the time of day falls in any interval, ends included. The one copy of
        /// the match is TradingInterval's, shared with 019.
        /// </summary>
        private bool CheckIsInTheTradingInterval(List<TradingInterval> tradingIntervals, DateTime dateTime)
        {
            return TradingInterval.CheckIsInTheTradingInterval(tradingIntervals, dateTime);
        }

        /// <summary>
        /// Index of the interval containing the time, or -1 when none does, as the callers here
        /// test.
        /// </summary>
        private int CheckIntervalIndex(List<TradingInterval> tradingIntervals, DateTime dateTime)
        {
            return TradingInterval.CheckIntervalIndex(tradingIntervals, dateTime);
        }

        /// <summary>
        /// Scrolls so the newest grouped bar sits at 90% of the window. With 500 bars and width 100
        /// the request is 410..510, which the setter then clamps.
        /// </summary>
        internal void MoveToTheMostRight()
        {
            var D = (int)_XAxisVisibleRange.Diff;
            var N = _AllDatasForPeriodMode.Count;

            if (N > 0)
            {
                XAxisVisibleRange = new IndexRange(Convert.ToInt32(N - D * 0.9), Convert.ToInt32(N + D * 0.1));
            }
        }
        #endregion


        #region Properties
        /// <summary>
        /// Also gates the worker, see the backing field.
        /// </summary>
        public bool IsShowProgressBar
        {
            get
            {
                return _IsShowProgressBar;
            }
            set
            {
                _IsShowProgressBar = value;
                RaisePropertyChanged("IsShowProgressBar");
            }
        }

        /// <summary>
        /// Ignores an assignment of the current value or of an index beyond the grouped cache; -1
        /// is stored but leaves the readout as it is.
        /// </summary>
        public int CurrentHoverXIndex
        {
            get
            {
                return _CurrentHoverXIndex;
            }
            set
            {
                if (value == _CurrentHoverXIndex || value >= _AllDatasForPeriodMode.Count)
                {
                    return;
                }
                _CurrentHoverXIndex = value;
                if (_CurrentHoverXIndex == -1)
                {
                    return;
                }
                UpdatePointDataInfos(_CurrentHoverXIndex);
            }
        }

        /// <summary>
        /// Fills the readout for one grouped bar. When the main series is Candlestick or OHLC, it
        /// adds four rows for open, high, low and close, colored by the palette's fill for that
        /// index; otherwise it adds one close row in white. The volume pane gets a fresh collection
        /// with one volume row.
        /// </summary>
        private void UpdatePointDataInfos(int currentHoverXIndex)
        {
            if (currentHoverXIndex < _AllDatasForPeriodMode.Count)
            {
                var pointDataInfos = new ObservableCollection<PointDataInfo>();
                var kData = _AllDatasForPeriodMode[currentHoverXIndex];

                if (SeriesType == SeriesTypeEnum.OHLC || SeriesType == SeriesTypeEnum.Candlestick)
                {
                    var brush = _MainColorPalette.OverrideFillBrush(null, currentHoverXIndex, null);
                    pointDataInfos.Add(new PointDataInfo() { Name = "開: ", Value = kData.Open.ToString( _DataInfoFormat), Foreground = brush });
                    pointDataInfos.Add(new PointDataInfo() { Name = "高: ", Value = kData.High.ToString(_DataInfoFormat), Foreground = brush });
                    pointDataInfos.Add(new PointDataInfo() { Name = "低: ", Value = kData.Low.ToString(_DataInfoFormat), Foreground = brush });
                    pointDataInfos.Add(new PointDataInfo() { Name = "收: ", Value = kData.Close.ToString(_DataInfoFormat), Foreground = brush });
                }
                else
                {
                    pointDataInfos.Add(new PointDataInfo() { Name = "收: ", Value = kData.Close.ToString(_DataInfoFormat), Foreground = _WhiteBrush });
                }

                _MultiPaneViewModel.PaneViewModels[0].PointDataInfos = pointDataInfos;
                _MultiPaneViewModel.PaneViewModels[1].PointDataInfos = new ObservableCollection<PointDataInfo>();
                MultiPaneViewModel.PaneViewModels[1].PointDataInfos.Add(new PointDataInfo() { Name = "成交量: ", Value = kData.Volume.ToString(), Foreground = _WhiteBrush });
            }
        }

        /// <summary>
        /// Swaps the main renderable and then redraws, so the new renderable gets data; equal
        /// values are ignored. SeriesTypeIndex is assigned after the field changes, so its setter
        /// sees no difference and does not call back here.
        /// </summary>
        public SeriesTypeEnum SeriesType
        {
            get
            {
                return _SeriesType;
            }
            set
            {
                if (_SeriesType != value)
                {
                    _SeriesType = value;
                    SeriesTypeIndex = (int)_SeriesType;

                    ChangeSeriesType(_SeriesType);
                    UpdateChartWithinTheRange();
                    RaisePropertyChanged(nameof(SeriesType));
                }
            }
        }

        /// <summary>
        /// Changing the period clears the grouped cache and rescales the window by the ratio of new
        /// to old value: a new value five times the old turns 100..200 into 20..40 (floor of min,
        /// ceiling of max). Day mode is switched off before the range is set, so the range setter
        /// leaves it alone, and the range assignment rebuilds the cache for the new period.
        /// </summary>
        public PeriodModeEnum PeriodMode
        {
            get
            {
                return _PeriodMode;
            }
            set
            {
                if (_PeriodMode == value)
                {
                    return;
                }

                _AllDatasForPeriodMode.Clear();
                var ratio = (double)value / (double)_PeriodMode;

                var newMin = (int)Math.Floor((int)_XAxisVisibleRange.Min / ratio);
                var newMax = (int)Math.Ceiling((int)_XAxisVisibleRange.Max / ratio);
                // The field is updated before the range is assigned, so SetGoodRange scales by the
                // new period.
                _PeriodMode = value;

                WriteLog(String.Format("Change PeriodMode to {0}", _PeriodMode));

                RaisePropertyChanged(nameof(PeriodMode));

                if (_AllDatas.Count > 0)
                {
                    _LastUpdatedDataIndex = (int)Math.Ceiling(_AllDatas.Count / (Convert.ToDouble(_PeriodMode) / 60));
                }

                ShowDayMode = ShowDayModeEnum.None;

                XAxisVisibleRange = new IndexRange(newMin, newMax);
            }
        }

        /// <summary>
        /// Always raises and logs, even when the value is unchanged. Any mode other than None shows
        /// one day: the day is picked from _DayIndexList by counting back from the latest, and the
        /// window runs from that day's first bar to 5% past the last bar. Without grouped bars
        /// nothing happens.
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
                RaisePropertyChanged("ShowDayMode");

                WriteLog(String.Format("Change ShowDayMode to {0}", _ShowDayMode));

                if (_ShowDayMode == ShowDayModeEnum.None)
                {
                    return;
                }

                int start = Int32.MaxValue;
                int end = Int32.MinValue;

                // Without grouped bars (no history in session) there is no day to show.
                if (_DayIndexList == null || _DayIndexList.Count == 0)
                {
                    return;
                }
                int totalCountOfDay = _DayIndexList.Count;

                // With 4 days starting at 0, 300, 600 and 900, a mode value of 1 gives (0 - 1 + 4)
                // % 4 = 3, the latest day at 900; a value of 2 gives 600.
                var resultIndex = (0 - Convert.ToInt32(_ShowDayMode) + totalCountOfDay) % totalCountOfDay;  //把日期標記為正的。數字越大代表當時越早。
                start = _DayIndexList[resultIndex];

                if (start == Int32.MaxValue)
                {
                    start = 0;
                }

                end = _AllDatasForPeriodMode.Count;
                // E.g. 1200 bars from start 900: the span is 300, so end becomes 1200 + 15 = 1215.
                end += Convert.ToInt32((end - start) * 0.05);

                // Stored so the range setter recognizes this window and keeps day mode.
                _ShowDayModeStartIndex = start;
                XAxisVisibleRange = new IndexRange(start, end);
            }
        }

        /// <summary>
        /// Builds a new renderable for the type and puts it in pane 0's first slot. Line and
        /// Mountain use the fixed blue stroke, while Candlestick and OHLC use the shared palette.
        /// The new renderable has no data until the caller redraws.
        /// </summary>
        private void ChangeSeriesType(SeriesTypeEnum seriesType)
        {
            BaseRenderableSeriesViewModel mainSeries = null;
            switch (seriesType)
            {
                case SeriesTypeEnum.Line:
                    mainSeries = new LineRenderableSeriesViewModel();
                    mainSeries.Stroke = _BlueStorke;
                    mainSeries.StrokeThickness = 2;
                    break;
                case SeriesTypeEnum.Mountain:
                    mainSeries = new MountainRenderableSeriesViewModel();
                    mainSeries.Stroke = _BlueStorke;
                    mainSeries.StrokeThickness = 2;

                    Brush sb = (Brush)_BrushConverter.ConvertFromString("#55009FFF");
                    (mainSeries as MountainRenderableSeriesViewModel).Fill = sb;
                    (mainSeries as MountainRenderableSeriesViewModel).ZeroLineY = 0;

                    break;
                case SeriesTypeEnum.Column:
                    mainSeries = new ColumnRenderableSeriesViewModel();
                    break;
                case SeriesTypeEnum.Candlestick:
                    mainSeries = new CandlestickRenderableSeriesViewModel();
                    mainSeries.PaletteProvider = _MainColorPalette;
                    mainSeries.StrokeThickness = 2;
                    break;
                case SeriesTypeEnum.OHLC:
                    mainSeries = new OhlcRenderableSeriesViewModel();
                    mainSeries.PaletteProvider = _MainColorPalette;
                    mainSeries.StrokeThickness = 2;
                    break;
                default:
                    {
                        WriteLog("ChangeSeriesType(): Invalid SeriesType");
                    }
                    break;
            }
            MultiPaneViewModel.PaneViewModels[0].SeriesForShowing[0] = mainSeries;
        }

        /// <summary>
        /// Numeric view of SeriesType; assigning a different number goes through the SeriesType
        /// setter.
        /// </summary>
        public int SeriesTypeIndex
        {
            get
            {
                return (int)_SeriesType;
            }
            set
            {
                if (value != (int)_SeriesType)
                {
                    SeriesType = (SeriesTypeEnum)value;
                    RaisePropertyChanged(nameof(SeriesTypeIndex));
                }
            }
        }

        /// <summary>
        /// Every SeriesTypeEnum value, ordered by numeric value.
        /// </summary>
        public IEnumerable<SeriesTypeEnum> EnumAlarmModes => Enum.GetValues(typeof(SeriesTypeEnum)).Cast<SeriesTypeEnum>();

        public IRange XAxisVisibleRange
        {
            get
            {
                // Builds a new IndexRange from the stored bounds on each read instead of returning
                // the field.
                if (_XAxisVisibleRange != null)
                {
                    return SciChart.Data.Model.RangeFactory.NewRange(typeof(IndexRange), _XAxisVisibleRange.Min, _XAxisVisibleRange.Max);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Moving the start away from the day-mode start counts as leaving day mode.
                if ((int)value.Min != _ShowDayModeStartIndex && _ShowDayMode != ShowDayModeEnum.None)
                {
                    ShowDayMode = ShowDayModeEnum.None;
                }

                // SetGoodRange writes the clamped bounds into _XAxisVisibleRange, or leaves them
                // unchanged if a too-narrow request is rejected; the change is raised either way,
                // so bound views read the stored range.
                SetGoodRange((int)value.Min, (int)value.Max, MinimalZoomConstrain, _AllDatas.Count, _PeriodMode);

                RaisePropertyChanged(nameof(XAxisVisibleRange));

                UpdateChartWithinTheRange();
            }
        }

        private MultiPaneViewModel _MultiPaneViewModel;
        public MultiPaneViewModel MultiPaneViewModel
        {
            get
            {
                return _MultiPaneViewModel;
            }
            set
            {
                _MultiPaneViewModel = value;
            }
        }
        #endregion

        /// <summary>
        /// Clamps a requested window. The counts arrive in minute bars and are divided by the
        /// period length in minutes. N is the grouped count plus 10% of the width as a right
        /// margin. A window narrower than the minimum shows everything when there are too few bars,
        /// is padded to the minimum in one-day mode, and is otherwise rejected. A window past N is
        /// shifted left at the same width, and the start is kept at 0 or more.
        /// </summary>
        private void SetGoodRange(int newMin, int newMax, int minKDataCount, int totalKDataCount, PeriodModeEnum periodMode)
        {
            int resultMin = newMin;
            int resultMax = newMax;

            int D = newMax - newMin;
            double modifiedTotalKDataCount = (int)periodMode / 60.0;
            if (modifiedTotalKDataCount != 1)
            {
                totalKDataCount = (int)Math.Floor(totalKDataCount / modifiedTotalKDataCount);
                minKDataCount = (int)Math.Floor(minKDataCount / modifiedTotalKDataCount);
            }

            // Example: with 1000 minute bars, a one-minute period and a request of 950..1100, the
            // width is 150 and N = 1015, so the overflow of 85 gives 865..1015.
            int N = (int)Math.Ceiling(totalKDataCount + D * 0.1);
            if (N < 0)
            {
                // A negative N is replaced by 60.
                N = 60;
            }

            if (D < minKDataCount)
            {
                if (totalKDataCount < minKDataCount) //令可縮放長度為0
                {
                    resultMin = 0;
                    resultMax = N;
                }
                else if (_ShowDayMode == ShowDayModeEnum.ShowOneDay)
                {
                    // One-shot flag, read and cleared later in this same call, that widens the max
                    // once the shift and clamp are done.
                    _IsFillNaN = true;
                }
                else
                {
                    return;
                }
            }

            if (resultMax > N)
            {
                int overflowCount = resultMax - N;
                resultMin -= overflowCount;
                resultMax -= overflowCount;
            }

            if (resultMin < 0)
            {
                resultMin = 0;
            }

            if (_IsFillNaN)
            {
                _IsFillNaN = false;
                // E.g. in one-day mode with 1000 bars, a request of 900..1000 and a minimum of
                // 150: the width is 100 and N = 1010, so there is no shift, and max becomes 1000 +
                // 50 = 1050.
                resultMax += minKDataCount - D;
            }

            _XAxisVisibleRange.Min = resultMin;
            _XAxisVisibleRange.Max = resultMax;
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Prefixes each message with HASH and the class tag before handing it to the module
            // logger.
            CandlestickChartModule.WriteLog(String.Format("[{0}][CandlestickChartViewModel]{1}", HASH, strMsg), bIsException);
        }
    }
}
