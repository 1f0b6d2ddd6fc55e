/*
 * Hosts one candlestick chart as a symbol widget and passes each symbol request to a view model
 * that it takes from its DataContext. A symbol can arrive from saved settings, an event platform
 * message, a new tab parameter or an open parameter. Each of these ends in the view model's
 * initialization, with the widget Tag set on the UI thread. Settings are stored as a JSON
 * dictionary holding the symbol and the tag. Mouse movement over a chart pane is turned into a
 * hovered bar index. The view model is disposed when the widget is disposed and also when the main
 * window closes.
 */
using CandlestickChart.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace CandlestickChart.Views
{
    /// <summary>
    /// CandlestickChartView.xaml 的交互逻辑
    /// </summary>
    public partial class CandlestickChartView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// The field initializer reads the module's static property when the view is constructed,
        /// so the module must already be initialized or this stays null.
        /// </summary>
        private ISymbolInfoService _SymbolInfoService = CandlestickChartModule.SymbolInfoService;
        private CandlestickChartViewModel _CandlestickChartViewModel;
        public CandlestickChartView()
        {
            this.InitializeComponent();
            // The as cast yields null if the XAML DataContext is some other type, and later
            // members use this field without a null check.
            _CandlestickChartViewModel = this.DataContext as CandlestickChartViewModel;
            // Hooks application shutdown so the view model is disposed even if Dispose is never
            // called; Dispose removes the handler.
            Application.Current.MainWindow.Closing += MainWindow_Closing;
        }

        /// <summary>
        /// Builds a dictionary with three keys, where WidgetTag and Tag both hold the Tag text, and
        /// returns it as JSON. Tag is read through the dispatcher so the call also works off the UI
        /// thread.
        /// </summary>
        public override string GetSettingString()
        {
            WriteLog("GetSettingString(): Started");
            Dictionary<string, string> dicForSetting = new Dictionary<string, string>();
            dicForSetting.Add("SubscribedSymbol", _CandlestickChartViewModel.SubscribedSymbol);
            Application.Current.Dispatcher.Invoke(() =>
            {
                dicForSetting.Add("WidgetTag", this.Tag.ToString());
                dicForSetting.Add("Tag", this.Tag.ToString());
            });
            return Utility.SerializableToJson(dicForSetting);
        }

        public override void SetSettingString(string setting)
        {
            // The work runs on a background task, so the caller returns at once, and any exception
            // inside it is logged as fatal instead of reaching the caller.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(setting))
                    {
                        return;
                    }

                    WriteLog("SetSettingString()");
                    // Busy-waits on this pool thread, with no timeout, until the symbol info
                    // service reports it is ready.
                    SpinWait.SpinUntil(() => { return this._SymbolInfoService.IsSymbolInfoServiceReady; });
                    WriteLog("SetSettingString() SymbolInfoServiceReady Okay");
                    Dictionary<string, string> dicForSetting;
                    if ((dicForSetting = Utility.DeserializableFromJson<Dictionary<string, string>>(setting)) != null)
                    {
                        DataObject objSetting = new DataObject();
                        // The dictionary indexer throws KeyNotFoundException when a key is
                        // missing, which the catch below logs. The stored Tag key is not read
                        // back.
                        objSetting.SetData("SubscribedSymbol", dicForSetting["SubscribedSymbol"]);
                        objSetting.SetData("WidgetTag", dicForSetting["WidgetTag"]);
                        // Invoke blocks the background task until the Tag is set and the view
                        // model has been initialized on the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this.Tag = objSetting.GetData("WidgetTag").ToString();
                            _CandlestickChartViewModel.InitializeFromTheSetting(objSetting);
                        });
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("SetSettingString(): Exception: {0}", ex), true);
                }
            });
        }

        /// <summary>
        /// Acts only on an AddNewTab message addressed to this widget's channel whose Args is a
        /// SymbolInfoBase. If the message is an AddNewTabEventPlatformArgs with IsAddNewTab set,
        /// the symbol opens in a new tab. Otherwise it replaces the symbol charted here.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null && eventPlatformArgs.Guid == this.channel && eventPlatformArgs.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
                {
                    SymbolInfoBase symbolInfoBase = eventPlatformArgs.Args as SymbolInfoBase;
                    if (symbolInfoBase != null)
                    {
                        AddNewTabEventPlatformArgs addNewTabEventPlatformArgs = obj as AddNewTabEventPlatformArgs;
                        if (addNewTabEventPlatformArgs != null && addNewTabEventPlatformArgs.IsAddNewTab)
                        {
                            this.mdiWindow.AddTab(symbolInfoBase, symbolInfoBase.Name, true);
                        }
                        else
                        {
                            this.Initialize(symbolInfoBase);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as fatal with the widget title, then passed with the MDI
                // window to ExitMultiWindowsTip.
                CandlestickChartModule.CommonLogs.Fatal(string.Concat(new object[]
                {
                    "[",
                    base.WidgetTitle,
                    "]多tab唯一性错误：",
                    ex.ToString()
                }));
                AddtabService.ExitMultiWindowsTip(ex.ToString(), this.mdiWindow);
            }
        }


        /// <summary>
        /// A parameter that is not a SymbolInfoBase is ignored.
        /// </summary>
        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
            SymbolInfoBase symbolInfoBase = parameter as SymbolInfoBase;
            if (symbolInfoBase != null)
            {
                this.Initialize(symbolInfoBase);
            }
        }

        /// <summary>
        /// A symbol handed with OpenWidget (SetOpenParameter) is charted as a picked one is.
        /// </summary>
        protected override void ApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            // The base handling runs before the chart is initialized.
            base.ApplySymbol(symbolInfoBase);
            if (symbolInfoBase != null)
            {
                this.Initialize(symbolInfoBase);
            }
        }

        /// <summary>
        /// Sets the Tag to the symbol's display name on the UI thread, then gives the view model
        /// the symbol code on the calling thread.
        /// </summary>
        private void Initialize(SymbolInfoBase symbolInfoBase)
        {
            string _subscribedSymbol = symbolInfoBase.Symbol;
            string tagName = symbolInfoBase.Name;
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.Tag = tagName;
            });
            _CandlestickChartViewModel.InitializeFromTheOutside(_subscribedSymbol);
        }

        /// <summary>
        /// Exceptions from unhooking or disposing are logged and not rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                Application.Current.MainWindow.Closing -= MainWindow_Closing;
                _CandlestickChartViewModel.Dispose();
                WriteLog("Dispose(): Completed ");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Dispose(): Exception: {0}", ex), true);
            }
        }

        /// <summary>
        /// Disposes the view model on application shutdown without removing this handler.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            _CandlestickChartViewModel.Dispose();
            WriteLog("Dispose(): Completed ");
        }

        /// <summary>
        /// The button is disabled by its own click and enabled again only by the info card's close
        /// button.
        /// </summary>
        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            btnInfo.IsEnabled = false;
        }

        private void btnInfoCardClose_Click(object sender, RoutedEventArgs e)
        {
            btnInfo.IsEnabled = true;
        }

        /// <summary>
        /// Adds a second prefix inside the module's prefix, so "Dispose(): Completed " is logged as
        /// "[CandlestickChart][CandlestickChartView]Dispose(): Completed ".
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            CandlestickChartModule.WriteLog(string.Format("[CandlestickChartView]{0}", strMsg), bIsException);
        }

        /// <summary>
        /// Only surfaces whose DataContext is a PaneViewModel and that have at least one X axis are
        /// handled. The first axis's category calculator maps the pointer X, measured against the
        /// grid lines panel, to a fractional bar index. The int cast then truncates it toward zero,
        /// so 41.7 becomes 41 and -0.3 becomes 0.
        /// </summary>
        private void MainSciChartSurface_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var sciChartSurface = sender as SciChart.Charting.Visuals.SciChartSurface;
            if (sciChartSurface != null &&
                sciChartSurface.DataContext is PaneViewModel &&
                sciChartSurface.XAxes != null && sciChartSurface.XAxes.Count > 0)
            {
                var xAxis = sciChartSurface.XAxes[0];
                var calculator = xAxis.GetCurrentCoordinateCalculator() as ICategoryCoordinateCalculator<DateTime>;
                if (calculator != null)
                {
                    var point = e.GetPosition(sciChartSurface.GridLinesPanel as UIElement);
                    double index = calculator.GetDataValue(point.X);
                    _CandlestickChartViewModel.CurrentHoverXIndex = (int)index;
                }
            }
        }

        /// <summary>
        /// Scrolling to the latest bars is handled entirely by the view model.
        /// </summary>
        private void btnToTheRightMost_Click(object sender, RoutedEventArgs e)
        {
            _CandlestickChartViewModel.MoveToTheMostRight();
        }
    }
}
