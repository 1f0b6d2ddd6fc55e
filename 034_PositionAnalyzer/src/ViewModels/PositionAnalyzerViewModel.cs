/*
 * Drives a position analysis grid and chart of summed PnL and greeks across a range of underlying
 * price moves. Provider events, ChartParameters edits and the auto-refresh timer all go through
 * DelayQuery, a 500 ms debounce that runs Query. Query gathers symbol parameters and optionally
 * waits for each symbol's implied volatility. It then gets results keyed by vol shock from the
 * greeks data provider and fills two DataTables with the same row layout: one spaced by GapPercent
 * for the grid, one by a finer interval for the chart. IsLoading, guarded by loadingLocker, stops
 * queries overlapping and pauses auto-refresh until RenderDataSeries restarts it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using PositionAnalyzer.DataStruct;
using PositionAnalyzer.Interface;
using PositionAnalyzer.Model;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;

namespace PositionAnalyzer.ViewModels
{
    internal class PositionAnalyzerViewModel : BindableBase
    {
        /// <summary>
        /// Set once by Release; Query checks it after the provider call and after the tables are
        /// built, so results arriving after release are not applied.
        /// </summary>
        private bool isDispose;
        /// <summary>
        /// Guards the check-and-set of IsLoading in Query so two timer callbacks cannot both start
        /// a query.
        /// </summary>
        private readonly object loadingLocker = new object();
        private bool isLoading;
        /// <summary>
        /// Periodic timer for auto-refresh; its callback only schedules a debounced query, and
        /// CheckAutoRefreshTimer starts or stops it.
        /// </summary>
        private System.Threading.Timer autoRefreshTimer;
        private bool isAutoRefresh;
        private int autoRefreshSecond;
        /// <summary>
        /// One-shot debounce timer; DelayQuery replaces it on each call, so requests closer
        /// together than 500 ms end in a single Query.
        /// </summary>
        private Timer delayTimer;
        /// <summary>
        /// Captured at construction; RenderDataSeries and ClearRenderableSeriesViewModel send
        /// collection changes through it, so the view model must be built on the thread that owns
        /// the bound collections.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;
        private readonly ISymbolInfoService symbolInfoService;
        private readonly IGreeksService greeksService;
        private IGreeksDataProvider greeksDataProvider;
        /// <summary>
        /// Signalled by OnGreeks when the symbol GetIv is waiting on receives greeks.
        /// </summary>
        private readonly AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        private readonly IQuoteService quoteService;
        private readonly IGobalSetting gobalSetting;
        private readonly IChartSymbolParameterProvider chartSymbolParameterProvider;
        /// <summary>
        /// Set true only inside loadingLocker in Query; cleared by Query's early exits and end and
        /// by RenderDataSeries. While true, CheckAutoRefreshTimer keeps the auto-refresh timer
        /// stopped.
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value) return;
                isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Turning this on starts the periodic timer at AutoRefreshSecond unless a query is
        /// loading; turning it off stops it.
        /// </summary>
        public bool IsAutoRefresh
        {
            get => isAutoRefresh;
            set
            {
                if (IsAutoRefresh == value) return;
                isAutoRefresh = value;
                CheckAutoRefreshTimer(value, AutoRefreshSecond);
                RaisePropertyChanged(nameof(IsAutoRefresh));
            }
        }

        /// <summary>
        /// Changing the seconds reprograms the timer at once when auto-refresh is on and nothing is
        /// loading.
        /// </summary>
        public int AutoRefreshSecond
        {
            get => autoRefreshSecond;
            set
            {
                if (autoRefreshSecond == value) return;
                autoRefreshSecond = value;
                CheckAutoRefreshTimer(IsAutoRefresh, value);
                RaisePropertyChanged(nameof(AutoRefreshSecond));
            }
        }

        /// <summary>
        /// Choices come from the global setting; the constructor selects the first one when the
        /// list is not empty.
        /// </summary>
        public IEnumerable<int> AutoRefreshSecondItemsSource { get; }

        /// <summary>
        /// ZoomExtents is called on it after each chart rebuild so the axes fit the new series.
        /// </summary>
        public SciChart.Charting.ViewportManagers.IViewportManager ViewportManager { get; } = new SciChart.Charting.ViewportManagers.DefaultViewportManager();

        /// <summary>
        /// Holds every chart series; UpRenderableSeriesViewModel and DownRenderableSeriesViewModel
        /// split the same series objects by whether the row name is a SIMs row. All three are
        /// changed only on the captured synchronization context.
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModel { get; } =
                new ObservableCollection<IRenderableSeriesViewModel>();

        public ObservableCollection<IRenderableSeriesViewModel> UpRenderableSeriesViewModel { get; } =
                new ObservableCollection<IRenderableSeriesViewModel>();

        public ObservableCollection<IRenderableSeriesViewModel> DownRenderableSeriesViewModel { get; } =
                new ObservableCollection<IRenderableSeriesViewModel>();

        private DataTable dataGridItemsSource;

        /// <summary>
        /// Grid table: the first column holds row names, the rest hold values per GapPercent step
        /// of the price move. Setting it always raises PropertyChanged, even for the same instance.
        /// </summary>
        public DataTable DataGridItemsSource
        {
            get => dataGridItemsSource;
            set
            {
                dataGridItemsSource = value;
                RaisePropertyChanged(nameof(DataGridItemsSource));
            }
        }

        private DataTable renderDataSeriesItemsSource;

        /// <summary>
        /// Chart table at the finer interval; kept so a ShowType change can redraw from it without
        /// a new query.
        /// </summary>
        public DataTable RenderDataSeriesItemsSource
        {
            get => renderDataSeriesItemsSource;
            set
            {
                renderDataSeriesItemsSource = value;
                RaisePropertyChanged(nameof(RenderDataSeriesItemsSource));
            }
        }

        private ChartParameters chartParameters;

        /// <summary>
        /// The value must not be null, since the new instance is subscribed to at once. Swapping
        /// instances moves the PropertyChanged handler to the new one and pushes its DisplayType to
        /// the provider.
        /// </summary>
        public ChartParameters ChartParameters
        {
            get => chartParameters;
            set
            {
                if (chartParameters != null)
                    chartParameters.PropertyChanged -= ChartParameters_PropertyChanged;
                chartParameters = value;
                chartParameters.PropertyChanged += ChartParameters_PropertyChanged;
                chartSymbolParameterProvider.DisplayType = chartParameters.DisplayType;
                RaisePropertyChanged(nameof(ChartParameters));
            }
        }

        public PositionAnalyzerViewModel(
            IQuoteService quoteService, 
            IGreeksService greeksService,
            ISymbolInfoService symbolInfoService,
            IChartSymbolParameterProvider chartSymbolParameterProvider, 
            IGobalSetting gobalSetting
            )
        {
            synchronizationContext = SynchronizationContext.Current;
            this.quoteService = quoteService;
            this.symbolInfoService = symbolInfoService;
            this.greeksService = greeksService;
            this.gobalSetting = gobalSetting;
            AutoRefreshSecondItemsSource = this.gobalSetting.TechnologyChartAutoRefreshSeconds;
            // Created with no due time, so it stays idle until CheckAutoRefreshTimer changes it;
            // it must exist before AutoRefreshSecond is set because that setter calls
            // CheckAutoRefreshTimer.
            autoRefreshTimer = new Timer(OnAutoRefresh);
            if (this.gobalSetting.TechnologyChartAutoRefreshSeconds.Count > 0)
                AutoRefreshSecond =this.gobalSetting.TechnologyChartAutoRefreshSeconds.First();
            this.chartSymbolParameterProvider = chartSymbolParameterProvider;
            this.quoteService.OnGreeksData += OnGreeks;
            this.chartSymbolParameterProvider.CheckedUpdate += ChartSymbolParameterProvider_CheckedUpdate;
            this.chartSymbolParameterProvider.ItemsSourceUpdate += ChartSymbolParameterProvider_ItemsSourceUpdate;
            this.gobalSetting.PropertyChanged += GobalSetting_PropertyChanged;
            
            // Assigned after chartSymbolParameterProvider because the ChartParameters setter
            // writes DisplayType to it.
            ChartParameters = new ChartParameters();
        }

        /// <summary>
        /// When the margin rounding setting changes, rebuilds only the grid from the last query's
        /// data instead of querying again, so SetValue re-rounds every value under the new setting.
        /// The chart table is left as it was.
        /// </summary>
        private void GobalSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(gobalSetting.MarginIsIntegerType))
            {
                if(!(lastQueryResult is null))
                {
                    // Cleared first because CreateDataTableRow adds each row name with
                    // Dictionary.Add, which throws on a name already present.
                    rowNameAndRealRowIndexMap.Clear();
                    var dataTable = new DataTable();
                    // The continuation fills the table only after its columns and rows exist.
                    // lastQueryResult.Count > 1 means results for more than one vol shock, which
                    // calls for the shock rows, as in Query.
                    Task.Run(() =>
                    {
                        CreateDataTableColumn(dataTable, chartParameters.Percent, (decimal)chartParameters.GapPercent);
                        CreateDataTableRow(dataTable, chartParameters, (lastQueryResult.Count > 1), 
                            rowNameAndRealRowIndexMap);
                    }).ContinueWith((task) => {
                        ParseDataToTable(lastQueryResult, dataTable);
                        DataGridItemsSource = dataTable; 
                    });
                }
            }
        }

        /// <summary>
        /// Converts seconds to milliseconds for both due time and period, e.g. 5 becomes 5000 ms
        /// between refreshes. While loading it stops the timer instead; RenderDataSeries calls it
        /// again with the current settings after a draw. After Release the timer is null and this
        /// returns at once.
        /// </summary>
        private void CheckAutoRefreshTimer(bool isAutoRefresh, int second)
        {
            if (autoRefreshTimer == null) return;
            if (isAutoRefresh && !IsLoading)
            {
                int interval = second * 1000;
                autoRefreshTimer.Change(interval, interval);
            }
            else
            {
                // -1 is Timeout.Infinite for both arguments, which disables the timer.
                autoRefreshTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Nulls the field through ref after disposing, so later CheckAutoRefreshTimer calls see no
        /// timer and return.
        /// </summary>
        private void Release(ref Timer timer)
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Passes true so Query skips the run when the provider reports it is outside the session.
        /// </summary>
        private void OnAutoRefresh(object state)
        {
            DelayQuery(true);
        }

        /// <summary>
        /// Both provider events only schedule a debounced query, so several updates in quick
        /// succession cost one Query.
        /// </summary>
        private void ChartSymbolParameterProvider_ItemsSourceUpdate(IChartSymbolParameterProvider obj)
        {
            DelayQuery();
        }

        private void ChartSymbolParameterProvider_CheckedUpdate(IChartSymbolParameterProvider obj)
        {
            DelayQuery();
        }

        /// <summary>
        /// DisplayType is forwarded to the provider rather than queried here. ShowType only changes
        /// which rows are drawn, so it redraws from RenderDataSeriesItemsSource without a query.
        /// Every other property, Percent and GapPercent included, schedules a new query.
        /// </summary>
        private void ChartParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChartParameters.DisplayType))
            {
                chartSymbolParameterProvider.DisplayType = ChartParameters.DisplayType;
            }
            else if (e.PropertyName == nameof(ChartParameters.ShowType))
            {
                // Skipped before the first successful query, when there is nothing to redraw.
                if (DataGridItemsSource != null)
                {
                    ClearRenderableSeriesViewModel();
                    RenderDataSeries(RenderDataSeriesItemsSource, ChartParameters.ShowType == ShowTypeEnum.PNL);
                }
            }
            else if (e.PropertyName == nameof(ChartParameters.GapPercent) || e.PropertyName == nameof(ChartParameters.Percent))
            {
                DelayQuery();
            }
            else DelayQuery();
        }

        /// <summary>
        /// Disposes any pending debounce timer and starts a new one due in 500 ms with no period,
        /// so the query carries the flag of the latest call.
        /// </summary>
        public void DelayQuery(bool isAutoRefresh = false)
        {
            if (delayTimer != null)
                delayTimer.Dispose();
            // The flag is boxed as the timer state; Query casts it back to bool.
            delayTimer = new Timer(Query, isAutoRefresh, 500, -1);
        }

        /// <summary>
        /// Only handles a symbol GetIv has put in ivMap; greeks for any other symbol are ignored.
        /// An ImpVolString that does not parse as a double stores 0. The subscription is dropped
        /// after the first reply and the waiting thread is woken.
        /// </summary>
        private void OnGreeks(string symbol, GreeksData greeksData)
        {
            if (ivMap.ContainsKey(symbol))
            {
                if (double.TryParse(greeksData.ImpVolString, out double v))
                {
                    ivMap[symbol] = v;
                }
                else
                {
                    ivMap[symbol] = 0;
                }
                quoteService.UnSubGreeks(symbol);
                autoResetEvent.Set();
            }
        }

        /// <summary>
        /// Holds at most the one symbol GetIv is waiting on, mapped to its implied volatility once
        /// OnGreeks fills it; also serves as GetIv's lock object.
        /// </summary>
        private readonly Dictionary<string, double> ivMap = new Dictionary<string, double>();

        /// <summary>
        /// Returns a symbol's implied volatility from a one-off greeks subscription, or 0 on
        /// timeout or unreadable data. The lock makes concurrent calls take one symbol at a time,
        /// each blocking a pool thread for up to 5 s.
        /// </summary>
        private async Task<double> GetIv(string symbol)
        {
            double result = 0;
            await Task.Run(() =>
            {
                lock (ivMap)
                {
                    // A reply that came after an earlier symbol stopped waiting must not end this
                    // wait.
                    autoResetEvent.Reset();
                    // Added before subscribing so a reply that arrives at once already finds the
                    // key; inside the lock the Remove below always runs before the next Add, so
                    // the key is never present here.
                    ivMap.Add(symbol, 0);
                    quoteService.SubGreeks(symbol);
                    // A symbol that sends no greeks within 5 s keeps 0, as an unreadable value does,
                    // so the query goes on.
                    if (!autoResetEvent.WaitOne(5000))
                    {
                        quoteService.UnSubGreeks(symbol);
                    }
                    result = ivMap[symbol];
                    // Removed after reading so later greeks for this symbol fail the ContainsKey
                    // check in OnGreeks.
                    ivMap.Remove(symbol);
                }
            });
            return result;
        }

        /// <summary>
        /// Runs on a pool thread from the debounce timer; state is the auto-refresh flag passed by
        /// DelayQuery.
        /// </summary>
        private async void Query(object state)
        {
            // Checks and sets IsLoading atomically, so a trigger that fires while a query is
            // loading is dropped rather than queued. The auto-refresh timer is stopped for the
            // duration.
            lock (loadingLocker)
            {
                if (IsLoading)
                    return;
                IsLoading = true;
                CheckAutoRefreshTimer(false, -1);
            }

            // A copy, so edits to ChartParameters during the awaits below do not change the
            // parameters of this run.
            var chartParameters = ChartParameters.Clone() as ChartParameters;
            //避免 Task.Run GetGreeksAndPnl 出时异常
            bool isPnl = chartParameters.ShowType == ShowTypeEnum.PNL;

            // Only auto-refresh runs are skipped outside the session; manual triggers still query.
            if ((bool)state && !chartSymbolParameterProvider.IsInSession)
            {
                lock (loadingLocker)
                {
                    IsLoading = false;
                }
                return;
            }

            int count;
            decimal interval;
            // Picks a point spacing fine enough for the smoothness setting. Example: Percent 10
            // and a minimum of 50 points give count 80 and interval 0.25; halving count gives 40
            // steps per side, which is 10 / 0.25.
            GetGoodPercent(chartParameters.Percent, gobalSetting.TechnologyChartSmoothPointCount, out count, out interval);
            count /= 2;
            // A zero interval ends the run without querying.
            if (interval == 0)
            {
                lock (loadingLocker)
                {
                    IsLoading = false;
                }
                return;
            }
            var symbol_OptionChildren_Map = await chartSymbolParameterProvider.GetSymbolParameter();
            PositionAnalyzerModule.Logger.Info("PositionAnalyzerViewModel" + $"Query() GetSymbolParameter. count:{symbol_OptionChildren_Map.Count}");

            // No symbols, or an empty first list, clears the chart and both tables instead of
            // querying.
            if (symbol_OptionChildren_Map.Count == 0|| symbol_OptionChildren_Map.First().Value.Count == 0)
            {
                ClearRenderableSeriesViewModel();
                DataGridItemsSource = null;
                RenderDataSeriesItemsSource = null;
                
                lock (loadingLocker)
                {
                    IsLoading = false;
                }
                return;
            }

            // A provider is made for each query from the centre price, date, steps per side and
            // step size.
            greeksDataProvider = greeksService.GetGreeksDataProvider(chartParameters.CenterPrice, chartParameters.Date, count, interval);
            Dictionary<string,double> tempIV = new Dictionary<string, double>();
            foreach (var i in symbol_OptionChildren_Map.Values)
            {
                foreach (var parameter in i)
                {
                    // -1 is passed to AddQuery when the skew type is not Dynamic; with Dynamic,
                    // each symbol's volatility is fetched once per query and reused from tempIV
                    // for repeated symbols.
                    var iv = -1.0;
                    if (chartParameters.SkewType == SkewTypeEnum.Dynamic)
                    {
                        if (tempIV.ContainsKey(parameter.Symbol))
                            iv = tempIV[parameter.Symbol];
                        else
                        {
                            iv = await GetIv(parameter.Symbol);
                            tempIV.Add(parameter.Symbol, iv);
                        }
                    }

                    PositionAnalyzerModule.Logger.Debug(
                        "PositionAnalyzerViewModel Query() AddQueryToGreeksDataProvider Symbol = " +
                        parameter.Symbol + ", VolShock = " + parameter.VolShock + ", iv = " + iv);
                    greeksDataProvider.AddQuery(parameter.Symbol, parameter.VolShock, iv, parameter);
                }
            }
            PositionAnalyzerModule.Logger.Info("PositionAnalyzerViewModel Query() GetGreeksAndPnlAsync ");
            // Results are keyed by vol shock, which QueryCallBack reads as negative, zero or
            // positive, and each key holds a list of per-symbol collections.
            var queryData = await Task.Run(() => { return greeksDataProvider.GetGreeksAndPnlAsync(); });
            PositionAnalyzerModule.Logger.Info("PositionAnalyzerViewModel Query() GetGreeksAndPnlAsync end");
            // Release may have run during the await; nothing is applied afterwards.
            if (isDispose)
                return;
            
            // More than one vol-shock key means the shock rows must be laid out.
            bool isVolShock = queryData.Count > 1;
            DataTable dataTable = null;
            DataTable renderDataTable = null;
            // Cleared before the grid task adds row names, since Dictionary.Add throws on a name
            // left from the previous run.
            rowNameAndRealRowIndexMap.Clear();
            dataTable = new DataTable();
            var createDataTableTask = Task.Run(() =>
            {
                CreateDataTableColumn(dataTable, chartParameters.Percent, (decimal)chartParameters.GapPercent);
                CreateDataTableRow(dataTable, chartParameters, isVolShock, rowNameAndRealRowIndexMap);
            });

            renderDataTable = new DataTable();
            // Passes no map, so only the grid task writes rowNameAndRealRowIndexMap; the same
            // parameters and flag give both tables identical row order, which lets SetValue and
            // RenderDataSeries use the grid's indices on this table.
            var renderTask = Task.Run(() =>
            {
                CreateDataTableColumn(renderDataTable, chartParameters.Percent, interval);
                CreateDataTableRow(renderDataTable, chartParameters, isVolShock, null);
            });
            // Both tables must have their columns and rows before any value is summed into them;
            // this blocks the current thread until they do.
            Task.WaitAll(createDataTableTask, renderTask);
            if (isDispose)
                return;
            // The grid and chart fills run in parallel; they read the shared map but each writes
            // only its own table.
            var dataGridTask = Task.Run(() =>
            {
                ParseDataToTable(queryData, dataTable);
                DataGridItemsSource = dataTable;
            });

            // RenderDataSeries on this task clears IsLoading and restarts the auto-refresh timer
            // once the series are on screen.
            var dataChartTask = Task.Run(() =>
            {
                ParseDataToTable(queryData, renderDataTable);
                RenderDataSeriesItemsSource = renderDataTable;
                RenderDataSeries(renderDataTable, isPnl);
            });
            Task.WaitAll(dataGridTask, dataChartTask);
            
            // Kept so a margin rounding change can rebuild the grid without another query.
            lastQueryResult = queryData;
            lock (loadingLocker)
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Walks every vol-shock key and every collection under it, summing each into the table
        /// through QueryCallBack.
        /// </summary>
        private void ParseDataToTable(Dictionary<int, List<PositionAnalyzerDataCollection>> queryData, DataTable dataTable)
        {
            foreach (var i in queryData)
            {
                foreach (var j in i.Value)
                {
                    QueryCallBack(dataTable, i.Key, j, j.State);
                }
            }
        }

        /// <summary>
        /// Results of the last completed query; null until one finishes.
        /// </summary>
        private  Dictionary<int, List<PositionAnalyzerDataCollection>> lastQueryResult = null;

        /// <summary>
        /// Starts at two points per percent with a spacing of 1 and doubles the points, halving the
        /// spacing, until there are at least min. A count of 0 or less leaves interval at 1.
        /// Example: percent 3, min 10: 6 becomes 12 points at interval 0.5.
        /// </summary>
        private void GetGoodPercent(int percent, int min, out int count, out decimal interval)
        {
            count = percent * 2;
            interval = 1m;
            while (count > 0 && count < min)
            {
                count = count * 2;
                interval = interval / 2;
            }
        }

        /// <summary>
        /// Static, so the series colours are shared by every instance. RecordColor and SetColorList
        /// overwrite entries by position; GetColor cycles through them.
        /// </summary>
        private static List<Color> colorList = new List<Color>
        {
            Color.FromRgb(228, 135, 001),
            Color.FromRgb(165, 188, 078),
            Color.FromRgb(027, 149, 217),
            Color.FromRgb(202, 202, 158),
            Color.FromRgb(102, 147, 176)
        };

        /// <summary>
        /// Next index into colorList; reset at the start of each render so the n-th drawn series
        /// takes the n-th colour.
        /// </summary>
        private int currentColor = 0;

        /// <summary>
        /// Builds one line series per PnL row or per greek row, chosen by isPnl, plotting each
        /// row's value against the underlying price in the same column. Series are built on the
        /// calling thread and swapped into the bound collections on the captured context in one
        /// Send.
        /// </summary>
        private void RenderDataSeries(DataTable dataTable, bool isPnl)
        {
            List<IRenderableSeriesViewModel> renderableSeriesViewModel = new List<IRenderableSeriesViewModel>();
            List<IRenderableSeriesViewModel> downRenderableSeriesViewModel = new List<IRenderableSeriesViewModel>();
            List<IRenderableSeriesViewModel> upRenderableSeriesViewModel = new List<IRenderableSeriesViewModel>();
            currentColor = 0;
            // Starts at 1 because row 0 is the underlying price row, which every display type adds
            // first.
            for (int rowIndex = 1; rowIndex < dataTable.Rows.Count; rowIndex++)
            {
                string name = dataTable.Rows[rowIndex][ColumnName.COLUMN_NAME_GAP].ToString();

                if (isPnl && !RowName.IsPNL(name)) continue;
                if (!isPnl && !RowName.IsGreeks(name)) continue;


                var dataSeries = new XyDataSeries<double, double>
                        {
                            SeriesName = name,
                            AcceptsUnsortedData = true
                        };
                IRenderableSeriesViewModel lineRenderableSeriesViewModel =
                        new LineRenderableSeriesViewModelEx
                        {
                            DataSeries = dataSeries,
                            StyleKey = "RenderableSeriesStyle",
                            Stroke = GetColor(),
                            StrokeThickness = 2
                        };
                try
                {
                    for (int columnIndex = 0; columnIndex < dataTable.Columns.Count; columnIndex++)
                    {
                        DataColumn dataColumn = dataTable.Columns[columnIndex];


                        // Only decimal columns hold values; the row-name column is a string and is
                        // skipped.
                        if (dataColumn.DataType == typeof(decimal))
                        {
                            // The x value comes from the underlying row at the grid map's index,
                            // which matches this table because both share one row layout. A column
                            // whose price is missing or 0 is left out of every series.
                            double x = GetPointValue(dataTable.Rows[rowNameAndRealRowIndexMap[
                                    RowName.ROW_UNDERLYING]][
                                    dataColumn
                                        .ColumnName]);
                            if (x == 0) continue;
                            double y = 0;
                            // An empty cell plots as 0 rather than being skipped.
                            if (dataTable.Rows[rowIndex][dataColumn.ColumnName] != DBNull.Value)
                            {
                                y = GetPointValue(dataTable.Rows[rowIndex][
                                        dataColumn
                                            .ColumnName]);
                            }
                            // Points must rise in price; a column whose price is not above the
                            // previous point is logged and dropped. Example: prices 98, 99, 99
                            // keep only the first 99.
                            if (dataSeries.XValues.Count > 0 && x <= dataSeries.XValues[dataSeries.XValues.Count - 1])
                            {
                                PositionAnalyzerModule.Logger.Error(string.Format("{0} RenderDataSeries() Underlying price not sorted, x:{1}", nameof(PositionAnalyzerViewModel), x));
                                continue;
                            }
                            dataSeries.Append(x, y);
                        }

                        
                    }

                    renderableSeriesViewModel.Add(lineRenderableSeriesViewModel);
                        // SIMs rows go to DownRenderableSeriesViewModel and all others to
                        // UpRenderableSeriesViewModel; every series is also in
                        // RenderableSeriesViewModel.
                        if (RowName.IsSims(name))
                            downRenderableSeriesViewModel.Add(lineRenderableSeriesViewModel);
                        else
                            upRenderableSeriesViewModel.Add(lineRenderableSeriesViewModel);
                }catch(Exception ex)
                {
                     // A row that throws is logged and left out; the remaining rows still draw.
                     PositionAnalyzerModule.Logger.Error(nameof(PositionAnalyzerViewModel) + " RenderDataSeries() Exception"+Environment.NewLine +ex.StackTrace);
                    continue;
                }
            }
            // Send waits until the captured context has replaced all three collections and zoomed
            // to fit.
            synchronizationContext.Send(_ =>
            {
                RenderableSeriesViewModel.Clear();
                DownRenderableSeriesViewModel.Clear();
                UpRenderableSeriesViewModel.Clear();
                for (int i = 0; i < renderableSeriesViewModel.Count; i++)
                {
                    RenderableSeriesViewModel.Add(renderableSeriesViewModel[i]);

                }

                for (int i = 0; i < downRenderableSeriesViewModel.Count; i++)
                {
                    DownRenderableSeriesViewModel.Add(downRenderableSeriesViewModel[i]);

                }

                for (int i = 0; i < upRenderableSeriesViewModel.Count; i++)
                {
                    UpRenderableSeriesViewModel.Add(upRenderableSeriesViewModel[i]);
                }

                ViewportManager.ZoomExtents();
            }, null);
            // Runs for both Query and ShowType redraws; clears loading and restarts auto-refresh
            // under the current settings.
            IsLoading = false;
            CheckAutoRefreshTimer(IsAutoRefresh, AutoRefreshSecond);
        }

        /// <summary>
        /// Adds one symbol's results for one vol shock into the table. volShock picks the row set:
        /// positive uses the up-shock rows, negative the down-shock rows, and 0 the base rows plus
        /// the underlying price; forward PnL is written only at 0. parameter must be a
        /// QuerySymbolParameters.
        /// </summary>
        private void QueryCallBack(DataTable dataTable, int volShock, Dictionary<decimal, PositionAnalyzerData> data, object parameter)
        {
            PositionAnalyzer.DataStruct.QuerySymbolParameters querySymbolParameters = parameter as PositionAnalyzer.DataStruct.QuerySymbolParameters;
            PositionAnalyzerModule.Logger.Debug("PositionAnalyzerViewModel, volShock = " + volShock + ", querySymbolParameters.Quantity = " + querySymbolParameters.Quantity + ", IsSims = " + querySymbolParameters.IsSims);

            // In PositionAndSIMs mode SIMs and positions share unprefixed rows and so sum
            // together; in other modes SIMs results target SimsHeader-prefixed rows. A name with
            // no row in the table is dropped by SetValue.
            string insertRowName = chartParameters.DisplayType == DisplayTypeEnum.PositionAndSIMs ? string.Empty : (querySymbolParameters.IsSims ? RowName.SimsHeader : string.Empty);

            string underlyingRowName = string.Empty;
            string currentPnlRowName = insertRowName;
            string forwardPnlRowName = insertRowName;
            string deltaRowName = insertRowName;
            string gammaRowName = insertRowName;
            string thetaRowName = insertRowName;
            string vegaRowName = insertRowName;
            string rhoRowName = insertRowName;
            if (volShock > 0)
            {
                currentPnlRowName += RowName.ROW_VOL_SHOCK_UP_PNL;
                forwardPnlRowName = string.Empty;
                deltaRowName += RowName.ROW_VOL_SHOCK_UP_DELTA;
                gammaRowName += RowName.ROW_VOL_SHOCK_UP_GAMMA;
                thetaRowName += RowName.ROW_VOL_SHOCK_UP_THETA;
                vegaRowName += RowName.ROW_VOL_SHOCK_UP_VEGA;
                rhoRowName += RowName.ROW_VOL_SHOCK_UP_RHO;
            }
            else if (volShock < 0)
            {
                currentPnlRowName += RowName.ROW_VOL_SHOCK_DOWN_PNL;
                forwardPnlRowName = string.Empty;
                deltaRowName += RowName.ROW_VOL_SHOCK_DOWN_DELTA;
                gammaRowName += RowName.ROW_VOL_SHOCK_DOWN_GAMMA;
                thetaRowName += RowName.ROW_VOL_SHOCK_DOWN_THETA;
                vegaRowName += RowName.ROW_VOL_SHOCK_DOWN_VEGA;
                rhoRowName += RowName.ROW_VOL_SHOCK_DOWN_RHO;
            }
            else
            {
                underlyingRowName = RowName.ROW_UNDERLYING;
                currentPnlRowName += RowName.ROW_CURRENT_PNL;
                forwardPnlRowName += RowName.ROW_FORWARD_PNL;
                deltaRowName += RowName.ROW_DELTA;
                gammaRowName += RowName.ROW_GAMMA;
                thetaRowName += RowName.ROW_THETA;
                vegaRowName += RowName.ROW_VEGA;
                rhoRowName += RowName.ROW_RHO;
            }

            // The factor comes from symbolInfoService for this symbol and scales every value
            // below; gamma is then written at half its scaled value.
            decimal factor = symbolInfoService.GetFactor(querySymbolParameters.Symbol);
            var keys = data.Keys.ToList();
            keys.Sort();
            for (int dataIndex = 0; dataIndex < keys.Count; dataIndex++)
            {
                var tmpData = data[keys[dataIndex]];
                // Written with plus false, so the cell holds the last symbol's price for that
                // column instead of a sum.
                SetValue(dataTable, underlyingRowName, keys[dataIndex], tmpData.UnderlyingPrice, false);

                decimal currentPnlValue = GetPositionGreeks(querySymbolParameters.Quantity, tmpData.CurrentPNL, factor);
                SetValue(dataTable, currentPnlRowName, keys[dataIndex], currentPnlValue);

                decimal forwardPnlValue = GetPositionGreeks(querySymbolParameters.Quantity, tmpData.ForwardPNL, factor);
                SetValue(dataTable, forwardPnlRowName, keys[dataIndex], forwardPnlValue);

                decimal deltaValue = GetPositionGreeks(querySymbolParameters.Quantity, tmpData.Delta, factor);
                SetValue(dataTable, deltaRowName, keys[dataIndex], deltaValue);

                decimal gammaValue = GetPositionGreeks(querySymbolParameters.Quantity, tmpData.Gamma, factor);
                SetValue(dataTable, gammaRowName, keys[dataIndex], gammaValue * 0.5m);

                decimal thetaValue = GetPositionGreeks(querySymbolParameters.Quantity, tmpData.Theta, factor);
                SetValue(dataTable, thetaRowName, keys[dataIndex], thetaValue);

                decimal vegaValue = GetPositionGreeks(querySymbolParameters.Quantity, tmpData.Vega, factor);
                SetValue(dataTable, vegaRowName, keys[dataIndex], vegaValue);

                decimal rhoValue = GetPositionGreeks(querySymbolParameters.Quantity, tmpData.Rho, factor);
                SetValue(dataTable, rhoRowName, keys[dataIndex], rhoValue);

            }

        }


        /// <summary>
        /// Saves the current strokes into colorList before clearing, so colour edits made on the
        /// chart survive the next draw.
        /// </summary>
        private void ClearRenderableSeriesViewModel()
        {
            RecordColor();
            synchronizationContext.Send(_ =>
            {
                RenderableSeriesViewModel.Clear();
                UpRenderableSeriesViewModel.Clear();
                DownRenderableSeriesViewModel.Clear();
            }, null);
        }

        /// <summary>
        /// Copies series strokes back by position; series beyond colorList's size are not recorded.
        /// Reads the bound collection on the caller's thread.
        /// </summary>
        private void RecordColor()
        {
            for (int i = 0; i < RenderableSeriesViewModel.Count; i++)
            {
                if (colorList.Count > i)
                    colorList[i] = RenderableSeriesViewModel[i].Stroke.Value;
            }
        }

        /// <summary>
        /// Example: greeks 0.4, qty 5, factor 100 gives 200.
        /// </summary>
        private decimal GetPositionGreeks(int qty, decimal greeks, decimal factor)
        {
            return greeks * qty * factor;
        }

        /// <summary>
        /// Adds value to the cell at the row named rowName and the column for cellInterval, or
        /// overwrites it when plus is false. Empty names, unknown rows and columns missing from
        /// this table are skipped, which is how results at chart-only steps stay out of the grid.
        /// </summary>
        private void SetValue(DataTable dataTable, string rowName, decimal cellInterval, decimal value, bool plus = true)
        {
            if (string.IsNullOrEmpty(rowName)) return;
            if (!rowNameAndRealRowIndexMap.ContainsKey(rowName))
            {
                return;
            }
            // Same normalisation as CreateDataTableColumn: 2.0 becomes 2, so the name matches the
            // column built there.
            if (cellInterval % 1 == 0)
                cellInterval = Math.Round(cellInterval);
            var columnName = cellInterval + ColumnName.COLUMN_NAME_INTERVAL;
            DataColumn dataColumn = dataTable.Columns[columnName];
            if (dataColumn == null) return;
            var rowIndex = rowNameAndRealRowIndexMap[rowName];
            if (dataColumn.DataType == typeof(decimal))
            {
                decimal oldValue = value;
                if (plus)
                {
                    var obj = dataTable.Rows[rowIndex][columnName];
                    // An empty cell holds DBNull, which counts as 0 for the first addition.
                    decimal last = obj is decimal ? (decimal)obj : 0;
                    oldValue = last + value;
                }

                // Only the Integer setting rounds to whole numbers; every other setting keeps two
                // decimals.
                int accuracy = gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer ? 0 : 2;
                switch(gobalSetting.MarginIsIntegerType)
                {
                    case MarginIsIntegerTypeEnum.Ceiling:
                    case MarginIsIntegerTypeEnum.Flooring:
                    case MarginIsIntegerTypeEnum.Rounding:
                    {
                        accuracy = 2;
                        }
                    break;
                }

                // The underlying price row uses the provider's tick size decimals instead.
                dataTable.Rows[rowIndex][columnName] = (rowName == RowName.ROW_UNDERLYING) ? Math.Round(oldValue, chartSymbolParameterProvider.TickSizeDecimals) : Math.Round(oldValue, accuracy);
            }
        }

        /// <summary>
        /// Parses via ToString, so null, DBNull and anything that is not a number become 0.
        /// </summary>
        private double GetPointValue(object obj)
        {
            if (obj == null)
                return 0;
            if (double.TryParse(obj.ToString(), out double result))
                return result;
            return 0;
        }

        /// <summary>
        /// A second call returns at once. Unhooks every handler the constructor attached and
        /// disposes both timers; a Query still running stops at its next isDispose check.
        /// </summary>
        public void Release()
        {
            if (isDispose)
                return;
            isDispose = true;
            chartParameters.PropertyChanged -= ChartParameters_PropertyChanged;
            chartSymbolParameterProvider.CheckedUpdate -= ChartSymbolParameterProvider_CheckedUpdate;
            chartSymbolParameterProvider.ItemsSourceUpdate -= ChartSymbolParameterProvider_ItemsSourceUpdate;
            quoteService.OnGreeksData -= OnGreeks;
            gobalSetting.PropertyChanged -= GobalSetting_PropertyChanged;

            Release(ref autoRefreshTimer);
            Release(ref delayTimer);
        }

        /// <summary>
        /// PositionVsSIMs stacks a full position block and a SIMs block in one table, adding the
        /// underlying row only once; the other modes add one block.
        /// </summary>
        private void CreateDataTableRow(DataTable dataTable, ChartParameters chartParameters, bool isVolShock, Dictionary<string, int> rowNameAndRealRowIndexMap)
        {
            switch (chartParameters.DisplayType)
            {
                case DisplayTypeEnum.PositionsOnly: //Positions Only
                    AddDataTableRow(dataTable, isVolShock, string.Empty, true, rowNameAndRealRowIndexMap);
                    break;
                case DisplayTypeEnum.PositionAndSIMs:
                    AddDataTableRow(dataTable, isVolShock, string.Empty, true, rowNameAndRealRowIndexMap);
                    break;
                case DisplayTypeEnum.SIMsOnly:
                    AddDataTableRow(dataTable, isVolShock, RowName.SimsHeader, true, rowNameAndRealRowIndexMap);
                    break;
                case DisplayTypeEnum.PositionVsSIMs:
                    AddDataTableRow(dataTable, isVolShock, string.Empty, true, rowNameAndRealRowIndexMap);
                    AddDataTableRow(dataTable, isVolShock, RowName.SimsHeader, false, rowNameAndRealRowIndexMap);
                    break;
            };
        }

        /// <summary>
        /// Builds the row-name column, then one decimal column per step from -|percent| to
        /// +|percent| in gapPercent steps, ascending. Example: percent 1, gap 0.5 gives -1, -0.5,
        /// 0, 0.5, 1, each followed by the interval suffix.
        /// </summary>
        private static void CreateDataTableColumn(DataTable dataTable, int percent, decimal gapPercent)
        {
            dataTable.Columns.Add(ColumnName.COLUMN_NAME_GAP, typeof(string));
            int upIndex = Math.Abs(percent);
            int downIndex = upIndex * -1;
            var outList = new List<decimal>();
            // Negatives are built downward from -gapPercent and reversed, so the 0 column comes
            // only from the second loop.
            for (decimal i = 0 - gapPercent; i >= downIndex; i -= gapPercent)
                outList.Add(i);
            outList.Reverse();
            for (decimal i = 0; i <= upIndex; i += gapPercent)
                outList.Add(i);
            for (int i = 0; i < outList.Count; i++)
            {
                // Repeated arithmetic keeps trailing zeros, e.g. -0.5 - 0.5 is -1.0; rounding
                // turns it into -1 so names match those SetValue builds.
                if (outList[i] % 1 == 0)
                    outList[i] = Math.Round(outList[i]);
                dataTable.Columns.Add(outList[i] + ColumnName.COLUMN_NAME_INTERVAL, typeof(decimal));
            }
        }


        /// <summary>
        /// Row order is fixed: underlying, current PnL, forward PnL, then, when isVolShock,
        /// up-shock and down-shock PnL, then each greek from delta to rho with its up-shock row
        /// just before it and its down-shock row just after.
        /// </summary>
        private void AddDataTableRow(DataTable dataTable, bool isVolShock, string insertRowName, bool createUnderlying, 
            Dictionary<string, int> rowNameAndRealRowIndexMap)
        {
            if (createUnderlying)
                AddRow(dataTable, RowName.ROW_UNDERLYING, rowNameAndRealRowIndexMap);
            AddRow(dataTable, insertRowName + RowName.ROW_CURRENT_PNL, rowNameAndRealRowIndexMap);
            AddRow(dataTable, insertRowName + RowName.ROW_FORWARD_PNL, rowNameAndRealRowIndexMap);
            if (isVolShock)
            {
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_PNL, rowNameAndRealRowIndexMap);
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_PNL, rowNameAndRealRowIndexMap);
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_DELTA, rowNameAndRealRowIndexMap);
            }
            AddRow(dataTable, insertRowName + RowName.ROW_DELTA, rowNameAndRealRowIndexMap);
            if (isVolShock)
            {
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_DELTA, rowNameAndRealRowIndexMap);
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_GAMMA, rowNameAndRealRowIndexMap);
            }

            AddRow(dataTable, insertRowName + RowName.ROW_GAMMA, rowNameAndRealRowIndexMap);
            if (isVolShock)
            {
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_GAMMA, rowNameAndRealRowIndexMap);
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_THETA, rowNameAndRealRowIndexMap);
            }

            AddRow(dataTable, insertRowName + RowName.ROW_THETA, rowNameAndRealRowIndexMap);
            if (isVolShock)
            {
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_THETA, rowNameAndRealRowIndexMap);
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_VEGA, rowNameAndRealRowIndexMap);
            }

            AddRow(dataTable, insertRowName + RowName.ROW_VEGA, rowNameAndRealRowIndexMap);
            if (isVolShock)
            {
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_VEGA, rowNameAndRealRowIndexMap);
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_UP_RHO, rowNameAndRealRowIndexMap);
            }

            AddRow(dataTable, insertRowName + RowName.ROW_RHO, rowNameAndRealRowIndexMap);
            if (isVolShock)
                AddRow(dataTable, insertRowName + RowName.ROW_VOL_SHOCK_DOWN_RHO, rowNameAndRealRowIndexMap);
        }

        /// <summary>
        /// Row names must be unique within a table that has a map, because Dictionary.Add throws on
        /// a repeat. The stored index is the row's position at insertion.
        /// </summary>
        private void AddRow(DataTable dataTable, string rowName, Dictionary<string, int> nameIndexMap)
        {
            var row = dataTable.NewRow();
            row[ColumnName.COLUMN_NAME_GAP] = rowName;
            dataTable.Rows.Add(row);
            if (nameIndexMap != null) nameIndexMap.Add(rowName, dataTable.Rows.IndexOf(row));
        }

        /// <summary>
        /// Wraps to the first colour after the last, so with five colours the sixth series reuses
        /// the first.
        /// </summary>
        private Color GetColor()
        {
            if (currentColor >= colorList.Count) currentColor = 0;
            return colorList[currentColor++];
        }
        /// <summary>
        /// Saves current strokes first, then joins all colours in Color.ToString form with commas;
        /// SetColorList parses the same form. Any exception yields the empty result.
        /// </summary>
        public string GetColorList()
        {
            try
            {
                var strList = new List<string>();
                RecordColor();
                for (int i = 0; i < colorList.Count; i++)
                {
                    strList.Add(colorList[i].ToString());
                }
                return string.Join(",", strList);
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Replaces colours by position from a comma-separated list. Extra entries are ignored and
        /// missing ones leave the rest as they were. An entry ColorConverter cannot parse throws
        /// and is swallowed, so colours before it change and those after stay.
        /// </summary>
        public void SetColorList(string strColorList)
        {
            try
            {
                if (!string.IsNullOrEmpty(strColorList))
                {
                    var strArray = strColorList.Split(',');
                    for (int i = 0; i < colorList.Count; i++)
                    {
                        if (strArray.Length <= i) break;

                        var realColor = (Color)ColorConverter.ConvertFromString(strArray[i]);
                        colorList[i] = realColor;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Maps each row name to its index in the grid table; cleared and refilled each time a grid
        /// table is built, and read by SetValue and RenderDataSeries for both tables.
        /// </summary>
        private readonly Dictionary<string, int> rowNameAndRealRowIndexMap = new Dictionary<string, int>();
    }
}
