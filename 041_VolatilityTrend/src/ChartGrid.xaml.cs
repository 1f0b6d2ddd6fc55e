/*
 * Shows a vertical stack of SciChart surfaces, one per pane view model of
 * CreateMultiPaneStockChartsViewModel, and lets the parent MainControl drive them by pane key:
 * adding points, showing or hiding panes, axes and series, and setting label text and colours.
 * Pane view models are looked up by string key in m_mapViewModel, which ReFresh takes from the
 * model's dic_ViewModel, so ReFresh has to run before the other setters; the key-based setters do
 * nothing when the key is absent. Each surface registers itself when it is initialized, and
 * SetALLXAxes then gives it axes and line series for the pane at the same index in
 * ChartPaneViewModels. Mouse moves and leaves are pushed onto a stack, and a 200 ms
 * DispatcherTimer handles only the newest one: it hit-tests every series and writes either the
 * value under the cursor or the latest value into the pane's labels. Picking an interval in the
 * combo box writes the interval to the parent and asks it to reload the current month or month
 * pair.
 */
using I4Framework;
using Puzzle.Predefine.Domains;
using SciChart.Charting.Model;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LogarithmicAxis;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace VolatilityTrend
{
    public partial class ChartGrid : UserControl
    {
        /// <summary>
        /// The model bound as m_Grid's DataContext. It is null until ReFresh runs, so the setters
        /// that use it directly throw before then and only log the exception, while SetDayBarCount
        /// and UserControl_SizeChanged check for null first. ReFresh and ResetSciChartPanel change
        /// the model or its pane list, and surfaces are matched to panes by their index in that
        /// list.
        /// </summary>
        CreateMultiPaneStockChartsViewModel createMultiPane;

        string m_strAppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

        /// <summary>
        /// Set by SetParent. MouseTimer_Tick reads iSelectType and the month strings from it
        /// without a null check, so SetParent has to be called before mouse events reach the timer;
        /// lbl_Type_SelectionChanged returns early while it is null.
        /// </summary>
        MainControl m_objParent;
        /// <summary>
        /// True after the last mouse event was a leave and false after a move; it is passed along
        /// with each queued event in CheckScichartValue.
        /// </summary>
        public bool m_bLeave=false;
        /// <summary>
        /// Holds the most recent mouse event args seen by either the move handler or the leave
        /// handler.
        /// </summary>
        public MouseEventArgs mouseEventArgs;
        /// <summary>
        /// Becomes true on every mouse move over the chart group and false on leave; only code in
        /// this assembly can set it.
        /// </summary>
        public bool IsMouseInChart { get; internal set; } = false;

        /// <summary>
        /// Maps a pane key ("FirstPaneViewModel", "SecondPaneViewModel" or "ThirdPaneViewModel") to
        /// its pane view model, stored as object and cast with as. It starts empty and ReFresh
        /// replaces it with the model's own dictionary, so calls made before ReFresh find no keys
        /// and change nothing.
        /// </summary>
        ConcurrentDictionary<string, object> m_mapViewModel=new ConcurrentDictionary<string, object>();

        /// <summary>
        /// The second value of each "Line1" point drawn on SecondPaneViewModel, keyed by the exact
        /// time DoDraw received; a later point with the same time overwrites it. MouseTimer_Tick
        /// looks entries up with whole-minute keys, so only times that fall on whole minutes ever
        /// match.
        /// </summary>
        Dictionary<DateTime, double> m_mapCall = new Dictionary<DateTime, double>();
        /// <summary>
        /// Works like m_mapCall, but for the "Line4" series of SecondPaneViewModel; MouseTimer_Tick
        /// reads it when the hovered series is the put series (seriesIndex 1).
        /// </summary>
        Dictionary<DateTime, double> m_mapPut = new Dictionary<DateTime, double>();

        /// <summary>
        /// Holds the mouse events waiting for the timer. CheckScichartValue pushes each one;
        /// MouseTimer_Tick pops only the top, which is the newest, and then clears the rest, so a
        /// burst of moves leads to a single update.
        /// </summary>
        public Stack<MouseEventDataStruct> m_arrMouseEventDataStruct = new Stack<MouseEventDataStruct>();
        /// <summary>
        /// Its interval and Tick handler are set in the constructor. CheckScichartValue starts it
        /// only when it is not already running, and MouseTimer_Tick stops it first, so each burst
        /// of events gives one tick about 200 ms after the first event.
        /// </summary>
        public DispatcherTimer m_objMouseTimer = new DispatcherTimer();

        /// <summary>
        /// A value of 1 makes SetYAxes build linear Y axes; any other value builds logarithmic ones
        /// and makes SetYaxisVisible and SetProgressBarVisible return without changing anything.
        /// SetYAxes runs only for surfaces that have no X axis yet, so changing this value later
        /// leaves existing axes as they are.
        /// </summary>
        public int type = 1;

        /// <summary>
        /// These three brushes are static, so they are resolved once from the resources for all
        /// instances. MouseTimer_Tick uses them to colour label 2 by the sign of the volume Z
        /// value: brush_down for negative values, brush_up for positive values and brush_par for
        /// zero.
        /// </summary>
        public static SolidColorBrush brush_par = Func.GetResource("DataGridFG", null) as SolidColorBrush;
        public static SolidColorBrush brush_up = Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
        public static SolidColorBrush brush_down = Func.GetResource("OM_FG_Down", null) as SolidColorBrush;

        /// <summary>
        /// InitSetText fills and selects the interval combo box before SetParent can have run, so
        /// any SelectionChanged raised by that selection reaches lbl_Type_SelectionChanged while
        /// m_objParent is null and does nothing.
        /// </summary>
        public ChartGrid()
        {
            InitializeComponent();
            InitSetText();

            // Mouse events that arrive within this 200 ms window collapse into one label update,
            // because only the newest event on the stack is handled.
            m_objMouseTimer.Interval = TimeSpan.FromMilliseconds((double)200);
            m_objMouseTimer.Tick += MouseTimer_Tick;
        }

        /// <summary>
        /// Rebuilds the whole chart: a new model, a new per-pane height and a new key map. Points,
        /// visibility flags and label text held by the old pane view models are not carried over,
        /// so callers set them again after this call.
        /// </summary>
        public void ReFresh()
        {
            try
            {
                // The surface list is emptied before the new model is bound, so the surfaces
                // created for it get Tags starting again at 0 in SciStockChartName_Initialized;
                // these Tags match their panes' indexes in the new ChartPaneViewModels.
                List_SciChartSurface.Clear();
                createMultiPane = new CreateMultiPaneStockChartsViewModel();
                // The height is split evenly over the panes of the new model. For example, a grid
                // 500 high with 3 panes gives 166.67 per pane.
                var m = this.m_Grid.ActualHeight / createMultiPane.ChartPaneViewModels.Count;

                this.m_Grid.DataContext = createMultiPane;

                // When the split height is 0 the panes get 160; otherwise 10 is subtracted, so
                // 166.67 becomes 156.67. UserControl_SizeChanged uses the same split without
                // subtracting 10.
                createMultiPane.Init(m == double.NaN || m == 0 ? 160 : m - 10);

                // From here on, every key-based setter works on the new model's panes. The model's
                // dictionary itself is adopted, not copied into the old map.
                m_mapViewModel = createMultiPane.dic_ViewModel;
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error,this,ex.Message+Environment.NewLine+ex.StackTrace);
            }
            
        }

        /// <summary>
        /// 設定Yaxis中心值
        /// </summary>
        /// <param name="dValue"></param>
        public void SetYIV(double dValue)
        {
            try
            {
                // Only the first pane has YIV. value4 is the text that SetLabelValue with label 4
                // and sub-index 0 also writes, so a later label update replaces this text. For
                // example, a value of 23.456 shows as "23.46".
                if(m_mapViewModel.ContainsKey("FirstPaneViewModel"))
                {
                    var oFirstPaneViewModel = m_mapViewModel["FirstPaneViewModel"] as PaneViewModel;
                    oFirstPaneViewModel.YIV = dValue;
                    oFirstPaneViewModel.value4 = dValue.ToString("0.00");
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定日K是否顯示
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetDayBarVisible(bool bIsVisible)
        {
            try
            {
                // The model stores a hide flag, so the argument is inverted. ResetSciChartPanel
                // then re-adds the panes so the layout is rebuilt.
                createMultiPane.IsDayBarHide = !bIsVisible;
                ResetSciChartPanel();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定網格-時間
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetGridTimeVisible(bool bIsVisible)
        {
            try
            {
                // This is passed straight to the model and the pane list is not rebuilt. Before
                // ReFresh, createMultiPane is null and the exception is only logged.
                createMultiPane.IsGridTimeVisible = bIsVisible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定網格-價格
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetGridPriceVisible(bool bIsVisible)
        {
            try
            {
                // This works like SetGridTimeVisible, but for the price grid lines.
                createMultiPane.IsGridPriceVisible = bIsVisible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定十字線是否顯示
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetCrossHairVisible(bool bIsVisible)
        {
            try
            {
                // This is passed straight to the model, so it affects every pane at once.
                createMultiPane.IsCrossHairVisible = bIsVisible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定YIV是否可見
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetYIVVisible(bool bIsVisible)
        {
            try
            {
                if (m_mapViewModel.ContainsKey("FirstPaneViewModel"))
                {
                    var oFirstPaneViewModel = m_mapViewModel["FirstPaneViewModel"] as PaneViewModel;
                    // The pane view model stores a hide flag, so the argument is inverted; only
                    // the first pane is affected.
                    oFirstPaneViewModel.IsYIVHide = !bIsVisible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 設定HighLow是否可見
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetDayHighLowVisible(bool bIsVisible)
        {
            try
            {
                if (m_mapViewModel.ContainsKey("FirstPaneViewModel"))
                {
                    var oFirstPaneViewModel = m_mapViewModel["FirstPaneViewModel"] as PaneViewModel;
                    // The pane view model stores a hide flag, so the argument is inverted before
                    // it is written to the first pane.
                    oFirstPaneViewModel.IsDayHighLowHide = !bIsVisible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void SetDayHighLow(double dHigh,double dLow)
        {
            try
            {
                if (m_mapViewModel.ContainsKey("FirstPaneViewModel"))
                {
                    var oFirstPaneViewModel = m_mapViewModel["FirstPaneViewModel"] as PaneViewModel;
                    // Both values go to the first pane only; nothing is done when that pane is not
                    // in the map.
                    oFirstPaneViewModel.DayHigh = dHigh;
                    oFirstPaneViewModel.DayLow = dLow;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// 設定Volume是否可見
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetVolumeVisible(bool bIsVisible)
        {
            try
            {
                if (m_mapViewModel.ContainsKey("FirstPaneViewModel"))
                {
                    var oFirstPaneViewModel = m_mapViewModel["FirstPaneViewModel"] as PaneViewModel;
                    // The series is looked up under the key "Volumn" in the first pane's own
                    // dictionary; if that key is missing, the lookup throws and the exception is
                    // logged without any change.
                    var oVolume = oFirstPaneViewModel.dic_ViewModel["Volumn"] as ColumnRenderableSeriesViewModel;
                    oVolume.IsVisible = bIsVisible;

                    // The second label row of the first pane follows the volume series, so its
                    // readout is hidden together with the volume series.
                    if(bIsVisible)
                    {
                        oFirstPaneViewModel.IsSecondLine = Visibility.Visible;
                    }
                    else
                    {
                        oFirstPaneViewModel.IsSecondLine = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 設定Call-Put Skew 是否可見
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetCallPutSkewVisible(bool bIsVisible)
        {
            try
            {
                if (m_mapViewModel.ContainsKey("SecondPaneViewModel"))
                {
                    var oSecondPaneViewModel = m_mapViewModel["SecondPaneViewModel"] as PaneViewModel;
                    if (bIsVisible)
                    {
                        // Inserting at index 1 keeps this pane directly under the first pane; if
                        // the third pane is already showing it moves down, which keeps the order
                        // first, second, third. It is appended only when the list is empty.
                        if (createMultiPane.ChartPaneViewModels.Count>0)
                            createMultiPane.ChartPaneViewModels.Insert(1, oSecondPaneViewModel);
                        else
                            createMultiPane.ChartPaneViewModels.Add(oSecondPaneViewModel);
                    }
                    else
                    {
                        createMultiPane.ChartPaneViewModels.Remove(oSecondPaneViewModel);
                        
                    }

                    // ResetSciChartPanel moves the X axis onto the new bottom pane.
                    // UserControl_SizeChanged, called with null arguments it does not use, then
                    // splits the grid height over the new pane count.
                    ResetSciChartPanel();
                    UserControl_SizeChanged(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定 Skew利差 是否可見
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetSpreadVisible(bool bIsVisible)
        {
            try
            {
                if (m_mapViewModel.ContainsKey("ThirdPaneViewModel"))
                {
                    var oThirdPaneViewModel = m_mapViewModel["ThirdPaneViewModel"] as PaneViewModel;
                    if (bIsVisible)
                    {
                        // Appending puts the spread pane at the bottom. With the first pane
                        // present, showing the panes in either order ends up as first, second,
                        // third, because SetCallPutSkewVisible inserts at index 1.
                        createMultiPane.ChartPaneViewModels.Add(oThirdPaneViewModel);
                    }
                    else
                    {
                        createMultiPane.ChartPaneViewModels.Remove(oThirdPaneViewModel);
                    }
                    // This works like SetCallPutSkewVisible: the X axis moves to the bottom pane
                    // and the pane heights are recomputed for the new count.
                    ResetSciChartPanel();
                    UserControl_SizeChanged(null, null);
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 重畫圖表
        /// </summary>
        private void ResetSciChartPanel()
        {
            try
            {
                // A snapshot of the current order is taken, so the panes can be flagged first and
                // the collection can then be emptied and refilled in the same order.
                List<BaseChartPaneViewModel> oPanels = createMultiPane.ChartPaneViewModels.ToList();

                for (int i = 0; i < oPanels.Count; i++)
                {
                    // Only the bottom pane shows its X axis. With three panes, indexes 0 and 1 are
                    // collapsed and index 2 is visible, and every pane shares the same time axis
                    // range.
                    if (i == oPanels.Count - 1)
                    {
                        oPanels[i].IsShowXaxis = Visibility.Visible;
                    }
                    else
                    {
                        oPanels[i].IsShowXaxis = Visibility.Collapsed;
                    }
                }
                // The surface list is cleared before the panes are re-added, so surfaces
                // initialized for the re-added panes get Tags from 0 again, matching each pane's
                // new index.
                List_SciChartSurface.Clear();
                createMultiPane.ChartPaneViewModels.Clear();
                createMultiPane.ChartPaneViewModels.AddRange(oPanels);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定日K50個數或20個數
        /// </summary>
        /// <param name="iCount"></param>
        public void SetDayBarCount(int iCount)
        {
            // Before ReFresh there is no model and the count is dropped without any message; this
            // is the only setter that checks for that.
            if(createMultiPane != null)
                createMultiPane.DayBarCount = iCount;
        }

        /// <summary>
        /// The Invoke is synchronous, so a caller on another thread waits until the point has been
        /// added on the UI thread at ContextIdle priority. dbValue2 is passed to the pane and also
        /// recorded for the call and put series.
        /// </summary>
        public void DoDraw(string strPaneName, string strSeriesName, DateTime dateTime, double dbValue, double dbValue2=0)
        {
            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    // The call and put values are recorded before the pane key is checked, so they
                    // are kept even when SecondPaneViewModel is not in the map.
                    if (strPaneName == "SecondPaneViewModel" && strSeriesName == "Line1")
                    {
                        m_mapCall[dateTime] = dbValue2;
                    }
                    else if (strPaneName == "SecondPaneViewModel" && strSeriesName == "Line4")
                    {
                        m_mapPut[dateTime] = dbValue2;
                    }

                    // A point for an unknown pane key is dropped without any message.
                    if (m_mapViewModel.ContainsKey(strPaneName))
                    {
                        var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                        objPaneViewModel.AddPoint(strSeriesName, dateTime, dbValue, dbValue2);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// 設定可視範圍
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="iMinutes"></param>
        /// <param name="start"></param>
        public void SetVisibleIndexRange(string strPaneName, int iMinutes, int start=0)
        {
            // Unlike DoDraw this uses BeginInvoke, so the call returns at once and the range
            // changes after the work already queued on the dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    // Category axes use index ranges, so the range runs from index start to index
                    // iMinutes - 1, and both ends are included. For example, start 0 with 300
                    // gives 0..299, and start 10 with 300 gives 10..299. The range and the limit
                    // are set to the same value, so the user cannot scroll past it.
                    createMultiPane.XVisibleRange = new IndexRange(start, iMinutes - 1);
                    createMultiPane.XVisibleRangeLimit = new IndexRange(start, iMinutes - 1);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// 移除Pane指定SeriesName內的點
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="strSeriesName"></param>
        public void RemoveALLPoint(string strPaneName, string strSeriesName)
        {
            // This is queued with BeginInvoke, so it runs after any DoDraw calls that are still
            // waiting. Clearing a series does not touch m_mapCall or m_mapPut.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                if (m_mapViewModel.ContainsKey(strPaneName))
                {
                    var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                    objPaneViewModel.RemoveALLPoint(strSeriesName);
                }
            }));
        }

        /// <summary>
        /// 線是否顯示
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="strSeriesName"></param>
        /// <param name="bisVisible"></param>
        public void SetLineVisible(string strPaneName, string strSeriesName, bool bisVisible)
        {
            // Unlike DoDraw, this runs on the caller's thread without going through the
            // dispatcher. The flag is passed to the pane view model; the renderable series built
            // in SetALLXAxes copied IsVisible only when they were created.
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                objPaneViewModel.SetVisiblity(strSeriesName, bisVisible);
            }
        }
        /// <summary>
        /// 設定Y軸刻度小數位
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="strYTextFormating"></param>
        public void SetYTextFormatting(string strPaneName, string strYTextFormating)
        {
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                // This format string is bound to the Y axis labels and cursor text in SetYAxes,
                // and MouseTimer_Tick uses it to choose how many decimals the readouts show.
                objPaneViewModel.YAxisTextFormatting = strYTextFormating;
            }
        }

        /// <summary>
        /// 設定線顏色
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="strSeriesName"></param>
        /// <param name="color"></param>
        public void ChangeColor(string strPaneName, string strSeriesName, Color color)
        {
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                // This calls the pane view model directly, and an unknown pane key is ignored.
                objPaneViewModel.ChangeColor(strSeriesName, color);
            }
        }

        /// <summary>
        /// 設定線名稱
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="strLine"></param>
        /// <param name="strSeriesName"></param>
        public void ChangeSeriesName(string strPaneName,string strLine ,string strSeriesName)
        {
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                // Renaming a series changes the name that MouseTimer_Tick compares with the
                // localized names. A series given a name it does not know has seriName 0, and its
                // readout is then ignored.
                objPaneViewModel.ChangeSeriesName(strLine, strSeriesName);
            }
        }

        public void ChangeSeriesStrokeThickness(string strPaneName, string strLine , int Thickness)
        {
        }

        /// <summary>
        /// 設定Label是否可見
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="iLabelIndex"></param>
        /// <param name="visibility"></param>
        public void SetLableVisible(string strPaneName, int iLabelIndex, Visibility visibility)
        {
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                // Label rows 1 to 6 map to IsFirstLine to IsSixthLine; any other index changes
                // nothing.
                switch (iLabelIndex)
                {
                    case 1:
                        objPaneViewModel.IsFirstLine = visibility;
                        break;
                    case 2:
                        objPaneViewModel.IsSecondLine = visibility;
                        break;
                    case 3:
                        objPaneViewModel.IsThirdLine = visibility;
                        break;
                    case 4:
                        objPaneViewModel.IsForthLine = visibility;
                        break;
                    case 5:
                        objPaneViewModel.IsFifthLine = visibility;
                        break;
                    case 6:
                        objPaneViewModel.IsSixthLine = visibility;
                        break;
                }
            }
        }

        /// <summary>
        /// 設定軸是否隱藏
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="visibility"></param>
        public void SetYaxisVisible(string strPaneName, Visibility visibility,int nIndex)
        {
            // Nothing changes unless the key is known and type is 1, so this has no effect when
            // the axes are logarithmic.
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                if (type != 1)
                {
                    return;
                }
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                // In SetYAxes, IsShowYaxis1 controls the right-hand axis "yAxis0", IsShowYaxis2
                // the left-hand "yAxis2", and IsShowYaxis3 the left-hand "yAxis1". nIndex values
                // other than 1 to 3 are ignored.
                if (nIndex == 1)
                {
                    objPaneViewModel.IsShowYaxis1 = visibility;
                }
                else if (nIndex == 2)
                {
                    objPaneViewModel.IsShowYaxis2 = visibility;
                }
                else if (nIndex == 3)
                {
                    objPaneViewModel.IsShowYaxis3 = visibility;
                }
            }
        }

        /// <summary>
        /// 設定Label的內容
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="iLabelIndex"></param>
        /// <param name="strLabelContent"></param>
        public void SetLableContent(string strPaneName, int iLabelIndex, string strLabelContent)
        {
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                // Besides rows 1 to 6, the values 41 and 42 address the two parts of the fourth
                // label; any other index is ignored.
                if (iLabelIndex == 1)
                {
                    objPaneViewModel.FirstLabelContent = strLabelContent;
                }
                else if (iLabelIndex == 2)
                {
                    objPaneViewModel.SecondLabelContent = strLabelContent;
                }
                else if (iLabelIndex == 3)
                {
                    objPaneViewModel.ThirdLabelContent = strLabelContent;
                }
                else if (iLabelIndex == 4)
                {
                    objPaneViewModel.ForthLabelContent = strLabelContent;
                }
                else if (iLabelIndex == 41)
                {
                    objPaneViewModel.ForthFirstLabelContent = strLabelContent;
                }
                else if (iLabelIndex == 42)
                {
                    objPaneViewModel.ForthSecondLabelContent = strLabelContent;
                }
                else if (iLabelIndex == 5)
                {
                    objPaneViewModel.FifthLabelContent = strLabelContent;
                }
                else if (iLabelIndex == 6)
                {
                    objPaneViewModel.SixthLabelContent = strLabelContent;
                }

            }
        }

        /// <summary>
        /// Label 4 has two colours chosen by iLabelIndex2 (0 or 1). With the default of -1, a call
        /// for label 4 changes nothing. MouseTimer_Tick uses this for label 2, the volume row.
        /// </summary>
        public void SetFontColor(string strPaneName, int iLabelIndex,SolidColorBrush solidColorBrush, int iLabelIndex2=-1)
        {
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                if (iLabelIndex == 1)
                {
                    objPaneViewModel.FirstLabelColor = solidColorBrush;
                }
                else if (iLabelIndex == 2)
                {
                    objPaneViewModel.SecondLabelColor = solidColorBrush;
                }
                else if (iLabelIndex == 3)
                {
                    objPaneViewModel.ThirdLabelColor = solidColorBrush;
                }
                else if (iLabelIndex == 4)
                {
                    if (iLabelIndex2 == 0)
                    {
                        objPaneViewModel.ForthLabelColor = solidColorBrush;
                    }
                    else if (iLabelIndex2 == 1)
                    {
                        objPaneViewModel.ForthLabelColor2 = solidColorBrush;
                    }
                }
                else if (iLabelIndex == 5)
                {
                    objPaneViewModel.FifthLabelColor = solidColorBrush;
                }
                else if (iLabelIndex == 6)
                {
                    objPaneViewModel.SixthLabelColor = solidColorBrush;
                }
            }
        }
        /// <summary>
        /// 設定Label值
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="iLabelIndex"></param>
        /// <param name="strValue"></param>
        public void SetLabelValue(string strPaneName, int iLabelIndex, string strValue, int iLabelIndex2 = -1)
        {
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                // Label indexes do not line up with the value fields after label 3: label 4 goes
                // to value4 or value5 depending on iLabelIndex2 (0 or 1), label 5 to value6 and
                // label 6 to value7. Any other index, including 0, changes nothing.
                switch (iLabelIndex)
                {
                    case 1:
                        objPaneViewModel.value1 = strValue;
                        break;
                    case 2:
                        objPaneViewModel.value2 = strValue;
                        break;
                    case 3:
                        objPaneViewModel.value3 = strValue;
                        break;
                    case 4:
                        if (iLabelIndex2 == 0)
                            objPaneViewModel.value4 = strValue;
                        else if (iLabelIndex2 == 1)
                            objPaneViewModel.value5 = strValue;
                        break;
                    case 5:
                        objPaneViewModel.value6 = strValue;
                        break;
                    case 6:
                        objPaneViewModel.value7 = strValue;
                        break;
                }
            }
        }
        
        /// <summary>
        /// 設定進度條是否可見
        /// </summary>
        /// <param name="strPaneName"></param>
        /// <param name="isVisible"></param>
        public void SetProgressBarVisible(string strPaneName, bool isVisible)
        {
            // Nothing changes unless the key is known and type is 1, the same rule that
            // SetYaxisVisible follows.
            if (m_mapViewModel.ContainsKey(strPaneName))
            {
                if (type != 1)
                {
                    return;
                }
                var objPaneViewModel = m_mapViewModel[strPaneName] as PaneViewModel;
                objPaneViewModel.IsLoading = isVisible;
            }
        }

        private void InitSetText()
        {
            // The other five entries are made by replacing every "1" in the localized one-minute
            // text. For example, "1分" becomes "10分". The order of the entries matches the
            // intervals 1, 3, 5, 10, 15 and 30 in lbl_Type_SelectionChanged.
            string oneMinuteText = Func.GetResource("VolatilityTrend.SciChart.k01", "1分").ToString();
            ComboBoxItem cb = new ComboBoxItem();
            cb.Content = oneMinuteText;
            lbl_Type.Items.Add(cb);
            cb = new ComboBoxItem();
            cb.Content = oneMinuteText.Replace("1", "3");
            lbl_Type.Items.Add(cb);
            cb = new ComboBoxItem();
            cb.Content = oneMinuteText.Replace("1", "5");
            lbl_Type.Items.Add(cb);
            cb = new ComboBoxItem();
            cb.Content = oneMinuteText.Replace("1", "10");
            lbl_Type.Items.Add(cb);
            cb = new ComboBoxItem();
            cb.Content = oneMinuteText.Replace("1", "15");
            lbl_Type.Items.Add(cb);
            cb = new ComboBoxItem();
            cb.Content = oneMinuteText.Replace("1", "30");
            lbl_Type.Items.Add(cb);
            // Selecting index 0 makes one minute the starting choice.
            lbl_Type.SelectedIndex = 0;
        }
        
        public void SetParent(MainControl parent)
        {
            m_objParent = parent;
        }

        private void lbl_Type_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void ScichartGroupName_Initialized(object sender, EventArgs e)
        { }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // This also runs from SetCallPutSkewVisible and SetSpreadVisible with null
                // arguments. It returns early until ReFresh has made a model.
                if (this.m_Grid == null || createMultiPane == null)
                {
                    return;
                }
                // For example, a grid 480 high with 3 panes gives 160 per pane; 10 is not
                // subtracted here the way it is in ReFresh.
                var m = this.m_Grid.ActualHeight / createMultiPane.ChartPaneViewModels.Count;
                // A split height of 0 falls back to 160.
                createMultiPane.Init(m == double.NaN || m == 0 ? 160 : m);
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        { }


        /// <summary>
        /// Surfaces in the order they were initialized. Each surface's position in this list equals
        /// its Tag and is read as an index into ChartPaneViewModels; ReFresh and ResetSciChartPanel
        /// clear it.
        /// </summary>
        List<SciChartSurface> List_SciChartSurface = new List<SciChartSurface>();
        private void SciStockChartName_Initialized(object sender, EventArgs e)
        {
            var obj = sender as SciChartSurface;
            // The Tag is the count before adding, so surfaces are numbered 0, 1, 2 in the order
            // they are created.
            obj.Tag = List_SciChartSurface.Count;

            List_SciChartSurface.Add(obj);

            // Every registered surface is checked again, so a surface skipped earlier because its
            // pane index was not yet in the list is set up on a later call.
            SetALLXAxes();
        }

        /// <summary>
        /// Gives each surface of the group that has no axes yet its pane's axes and series: the
        /// pane at its Tag in ChartPaneViewModels (the order the surfaces are made in). The X axis
        /// is a category time axis labelled by CustomCategoryDateTimeAxisLabelProvider, showing and
        /// limited to the model's visible range and shown where the pane's IsShowXaxis says; the
        /// Y axes are SetYAxes'; the series show the pane's data series, so that MouseTimer_Tick
        /// can read their values.
        /// </summary>
        private void SetALLXAxes()
        {
            try
            {
                foreach (SciChartSurface surface in List_SciChartSurface)
                {
                    int iIndex = (int)surface.Tag;
                    // Surfaces that already have an X axis were set up before and are left alone;
                    // a surface whose Tag is not yet a valid pane index waits for a later call.
                    if (surface.XAxes.Count > 0 || iIndex >= createMultiPane.ChartPaneViewModels.Count)
                    {
                        continue;
                    }
                    BaseChartPaneViewModel objPane = createMultiPane.ChartPaneViewModels[iIndex];

                    // A category axis places points by index, not by time, so gaps in time take no
                    // space. This is why SetVisibleIndexRange works with IndexRange.
                    CategoryDateTimeAxis xAxis = new CategoryDateTimeAxis() { LabelProvider = new CustomCategoryDateTimeAxisLabelProvider() };
                    xAxis.SetBinding(VisibilityProperty, new Binding("IsShowXaxis") { Source = objPane, Mode = BindingMode.OneWay });
                    // All surfaces bind to the same model properties, so they share one visible X
                    // range and one range limit.
                    xAxis.SetBinding(AxisCore.VisibleRangeProperty, new Binding("XVisibleRange") { Source = createMultiPane });
                    xAxis.SetBinding(AxisCore.VisibleRangeLimitProperty, new Binding("XVisibleRangeLimit") { Source = createMultiPane, Mode = BindingMode.OneWay });
                    surface.XAxis = xAxis;

                    // The Y axes are built for the current value of type and are not rebuilt if
                    // type changes later.
                    SetYAxes(surface);

                    foreach (IRenderableSeriesViewModel objSeries in objPane.ChartSeriesViewModels)
                    {
                        // Each renderable series uses the same DataSeries object as its series
                        // view model, so points added through the pane appear here too. IsVisible
                        // is copied once when the series is created, not bound.
                        surface.RenderableSeries.Add(new FastLineRenderableSeries() { DataSeries = objSeries.DataSeries, IsVisible = objSeries.IsVisible });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetYAxes(SciChartSurface sciChartSurface)
        {
            try
            {
                // A new collection replaces any Y axes the surface already had.
                sciChartSurface.YAxes = new AxisCollection();
                // Type 1 uses linear axes. Any other value uses base-10 logarithmic axes. In both,
                // three Y axes are created whose visibility is bound to IsShowYaxis1, IsShowYaxis2
                // and IsShowYaxis3.
                if (type == 1)
                {

                    // GrowBy (1, 1) pads the data range by its full width on each side. For
                    // example, data from 20 to 30 is shown from 10 to 40.
                    NumericAxis newNum = new NumericAxis()
                    {
                        Name = "yAxis0",
                        AxisAlignment = AxisAlignment.Right,
                        Id = "YAxis0",
                        AutoRange = AutoRange.Always,
                        AutoTicks = true,
                        DrawMinorGridLines = false,
                        MinorsPerMajor = 4,
                        MaxAutoTicks = 4,
                        GrowBy = new DoubleRange(1, 1)
                    };

                    // The bindings set no Source, so they resolve against the axis's inherited
                    // DataContext, the same way the pane's YAxisTextFormatting and IsShowYaxis
                    // flags are read.
                    Binding bindingVisibility = new Binding()
                    {
                        Path = new PropertyPath("IsShowYaxis1"),
                        Mode = BindingMode.OneWay
                    };

                    Binding binding = new Binding()
                    {
                        Path = new PropertyPath("YAxisTextFormatting"),
                        Mode = BindingMode.OneWay
                    };

                    Binding binding1 = new Binding()
                    {
                        Path = new PropertyPath("YAxisTextFormatting"),
                        Mode = BindingMode.OneWay
                    };
                    newNum.SetBinding(AxisCore.CursorTextFormattingProperty, binding1);
                    newNum.SetBinding(AxisCore.TextFormattingProperty, binding);
                    newNum.SetBinding(VisibilityProperty, bindingVisibility);

                    var newNum1_1 = new NumericAxis()
                    {
                        Name = "yAxis2",
                        AxisAlignment = AxisAlignment.Left,
                        Id = "YAxis2",
                        AutoRange = AutoRange.Always
                    };

                    Binding bindingVisibility1_1 = new Binding()
                    {
                        Path = new PropertyPath("IsShowYaxis2"),
                        Mode = BindingMode.OneWay
                    };

                    newNum1_1.SetBinding(VisibilityProperty, bindingVisibility1_1);

                    // GrowBy (0.1, 0.1) pads by a tenth of the range on each side. For example,
                    // data from 20 to 30 is shown from 19 to 31.
                    var newNum1 = new NumericAxis()
                    {
                        Name = "yAxis1",
                        AxisAlignment = AxisAlignment.Left,
                        Id = "YAxis1",
                        AutoRange = AutoRange.Always,
                        AutoTicks = true,
                        DrawMinorGridLines = false,
                        MinorsPerMajor = 4,
                        MaxAutoTicks = 4,
                        GrowBy = new DoubleRange(0.1, 0.1)
                    };

                    Binding bindingVisibility1 = new Binding()
                    {
                        Path = new PropertyPath("IsShowYaxis3"),
                        Mode = BindingMode.OneWay
                    };

                    Binding binding1_1 = new Binding()
                    {
                        Path = new PropertyPath("YAxisTextFormatting"),
                        Mode = BindingMode.OneWay
                    };

                    Binding binding1_2 = new Binding()
                    {
                        Path = new PropertyPath("YAxisTextFormatting"),
                        Mode = BindingMode.OneWay
                    };
                    newNum1.SetBinding(AxisCore.CursorTextFormattingProperty, binding1_2);
                    newNum1.SetBinding(AxisCore.TextFormattingProperty, binding1_1);
                    newNum1.SetBinding(VisibilityProperty, bindingVisibility1);
                    
                    // The axes are added in this order, so the right-hand axis is first in the
                    // collection, followed by "yAxis2" and then "yAxis1".
                    sciChartSurface.YAxes.Add(newNum);
                    sciChartSurface.YAxes.Add(newNum1_1);
                    sciChartSurface.YAxes.Add(newNum1);


                }
                else
                {
                    // This is a base-10 logarithmic axis, so its major ticks fall on powers of ten
                    // such as 1, 10 and 100.
                    LogarithmicNumericAxis newNum12 = new LogarithmicNumericAxis()
                    {
                        Name = "yAxis0",
                        AxisAlignment = AxisAlignment.Right,
                        Id = " YAxis0",
                        LogarithmicBase = 10,
                        AutoTicks = true,
                        MinorsPerMajor = 4,
                        MaxAutoTicks = 4
                    };

                    Binding bindingVisibility12 = new Binding()
                    {
                        Path = new PropertyPath("IsShowYaxis1"),
                        Mode = BindingMode.OneWay
                    };

                    Binding binding12 = new Binding()
                    {
                        Path = new PropertyPath("YAxisTextFormatting"),
                        Mode = BindingMode.OneWay
                    };

                    Binding binding1q = new Binding()
                    {
                        Path = new PropertyPath("YAxisTextFormatting"),
                        Mode = BindingMode.OneWay
                    };
                    newNum12.SetBinding(AxisCore.CursorTextFormattingProperty, binding1q);
                    newNum12.SetBinding(AxisCore.TextFormattingProperty, binding12);
                    newNum12.SetBinding(VisibilityProperty, bindingVisibility12);

                    var newNum1_12 = new LogarithmicNumericAxis()
                    {
                        Name = "yAxis2",
                        AxisAlignment = AxisAlignment.Left,
                        AutoTicks = true,
                        LogarithmicBase = 10,
                        Id = " YAxis2"
                    };

                    Binding bindingVisibility1_12 = new Binding()
                    {
                        Path = new PropertyPath("IsShowYaxis2"),
                        Mode = BindingMode.OneWay
                    };
                    newNum1_12.SetBinding(VisibilityProperty, bindingVisibility1_12);

                    var newNum1q = new LogarithmicNumericAxis()
                    {
                        Name = "yAxis1",
                        AxisAlignment = AxisAlignment.Left,
                        Id = " YAxis1",
                        AutoTicks = true,
                        LogarithmicBase = 10,
                        MinorsPerMajor = 4,
                        MaxAutoTicks = 4
                    };

                    Binding bindingVisibility1q = new Binding()
                    {
                        Path = new PropertyPath("IsShowYaxis3"),
                        Mode = BindingMode.OneWay
                    };

                    Binding binding1_12 = new Binding()
                    {
                        Path = new PropertyPath("YAxisTextFormatting"),
                        Mode = BindingMode.OneWay
                    };

                    Binding binding1_1q = new Binding()
                    {
                        Path = new PropertyPath("YAxisTextFormatting"),
                        Mode = BindingMode.OneWay
                    };
                    newNum1q.SetBinding(AxisCore.CursorTextFormattingProperty, binding1_1q);
                    newNum1q.SetBinding(AxisCore.TextFormattingProperty, binding1_12);
                    newNum1q.SetBinding(VisibilityProperty, bindingVisibility1q);

                    sciChartSurface.YAxes.Add(newNum12);
                    sciChartSurface.YAxes.Add(newNum1_12);
                    sciChartSurface.YAxes.Add(newNum1q);

                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void MouseTimer_Tick(object sender, EventArgs eventArgs)
        {
            // The timer is stopped first, so each tick runs once; the next CheckScichartValue call
            // starts it again.
            m_objMouseTimer.Stop();
            try
            {
                if (m_arrMouseEventDataStruct.Count > 0)
                {
                    // Only the newest event is used; older entries stay on the stack until the
                    // Clear after the try block.
                    MouseEventDataStruct mouse = m_arrMouseEventDataStruct.Pop();

                    MouseEventArgs e = mouse.eventArgs;
                    bool bLeave = mouse.bLeave;

                    // A copy of the surface list is iterated.
                    foreach (SciChartSurface item in List_SciChartSurface.ToList())
                    {
                        string pane = "";
                        // Tag holds the order in which each surface was created in
                        // SciStockChartName_Initialized. That position is looked up in the current
                        // pane list to find the pane key, and any other surface is skipped.
                        string strPaneKey = PaneKeyOf((SciChartSurface)item);
                        if (strPaneKey == "FirstPaneViewModel")
                        {
                            pane = "FirstPaneViewModel";
                        }
                        else if (strPaneKey == "SecondPaneViewModel")
                        {
                            pane = "SecondPaneViewModel";
                        }
                        else if (strPaneKey == "ThirdPaneViewModel")
                        {
                            pane = "ThirdPaneViewModel";
                        }
                        else
                        {
                            continue;
                        }

                        string strTextformat = "";
                        // The decimal format for the readouts comes from the pane's Y axis format.
                        // "0.00" loses "0." to become "00", which gives "F2"; "0.000" gives "F3".
                        // When the pane is not in the map the format stays empty, and values use
                        // the general format.
                        if (m_mapViewModel.ContainsKey(pane))
                        {
                            var objPaneViewModel = m_mapViewModel[pane] as PaneViewModel;
                            string str = objPaneViewModel.YAxisTextFormatting;

                            str = str.Replace("0.", "");

                            strTextformat = "F" + str.Length;
                        }

                        foreach (var ab in item.RenderableSeries.ToList())
                        {
                            // Series are processed when they are visible or have any points, so a
                            // hidden series that holds data still updates its label.
                            if (((SciChart.Charting.Visuals.RenderableSeries.IRenderableSeriesBase)ab).IsVisible
                                || ab.DataSeries.Count > 0)
                            {
                                bool btn = true;
                                IDataSeries ds = ab.DataSeries;
                                // On leave, or with no event args, the readout falls back to the
                                // latest value of each series instead of the value under the
                                // cursor.
                                if (bLeave || null == e)
                                {
                                    btn = false;
                                }
                                else
                                {
                                    // The cursor position is taken relative to the grid-lines
                                    // panel, and the hit test is run with interpolation. A hit
                                    // counts only if it gives series info that has both an X value
                                    // and a Y value.
                                    Point point1 = e.GetPosition(item.GridLinesPanel as UIElement);
                                    HitTestInfo oMap = ab.HitTest(point1, true);
                                    SeriesInfo seriesInfo = ab.GetSeriesInfo(oMap) as SeriesInfo;
                                    if (seriesInfo == null || null == seriesInfo.YValue || null == seriesInfo.XValue)
                                    {
                                        btn = false;
                                    }
                                    else
                                    {
                                        btn = true;
                                    }
                                }

                                // seriName is the label row the value is written to, and
                                // seriesIndex picks the sub-value of label 4 for call (0) and put
                                // (1). A series whose name matches none of the names below keeps
                                // 0, and SetLabelValue ignores label 0.
                                Int64 seriName = 0;
                                Int64 seriesIndex = -1;

                                string strValue1 = "-";
                                string strSeriesName = ab.DataSeries.SeriesName;

                                // When iSelectType is 1, series are identified by comparing their
                                // names with localized resource strings: underlying rise (3), VIX
                                // (1), volume (2), call (4/0), put (4/1) and the two spread series
                                // (5).
                                if (m_objParent.iSelectType == 1)
                                {
                                    if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k03", "標的漲幅").ToString())
                                    {
                                        seriName = 3;
                                    }
                                    else if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString())
                                    {
                                        seriName = 1;
                                    }
                                    else if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k02", "成交量").ToString())
                                    {
                                        seriName = 2;
                                    }
                                    else if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k06", "Calld").ToString())
                                    {
                                        seriName = 4;
                                        seriesIndex = 0;
                                    }
                                    else if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k07", "Putd").ToString())
                                    {
                                        seriName = 4;
                                        seriesIndex = 1;
                                    }
                                    else if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k05", "合成期貨-標的價差變化").ToString() ||
                                                strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k051", "主力-標的價差變化").ToString())
                                    {
                                        seriName = 5;
                                    }
                                }
                                else
                                {
                                    if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k03", "標的漲幅").ToString())
                                    {
                                        seriName = 3;
                                    }
                                    else if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString())
                                    {
                                        seriName = 1;
                                    }
                                    else if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k02", "成交量").ToString())
                                    {
                                        seriName = 2;
                                    }
                                    else if (strSeriesName == Func.GetResource("VolatilityTrend.UserControl2.k09", "遠期波動率").ToString() + " " + m_objParent.m_strMonth + "/" + m_objParent.m_strMonth2)
                                    {
                                        seriName = 6;
                                    }
                                }
                                // The current time is used only until a point is found. After
                                // that, key is the minute used to look up the call or put value.
                                DateTime key = DateTime.Now;
                                if (btn)
                                {
                                    // The hit test is run again here to get the X value, which is
                                    // safe to read because btn is true only when the first hit
                                    // test gave a non-null X value.
                                    Point point1 = e.GetPosition(item.GridLinesPanel as UIElement);
                                    HitTestInfo oMap = ab.HitTest(point1, true);
                                    SeriesInfo seriesInfo = ab.GetSeriesInfo(oMap) as SeriesInfo;
                                    DateTime dt = (DateTime)seriesInfo.XValue;

                                    // The volume series stores a Z value alongside Y, and its sign
                                    // sets the colour of label 2.
                                    if (seriName == 2)
                                    {
                                        var a = seriesInfo.RenderableSeries.DataSeries as XyzDataSeries<DateTime, double, double>;

                                        int index = -1;
                                        // This finds the point nearest to dt. An exact match wins;
                                        // otherwise the closer of the two neighbours is taken, and
                                        // a tie goes to the earlier one. For example, with points
                                        // at 10:00 and 10:01, a dt of 10:00:40 is 20 s from 10:01
                                        // and 40 s from 10:00, so 10:01 is chosen, while 10:00:30
                                        // picks 10:00. When dt lies outside all X values, index
                                        // stays -1.
                                        for (int i = 0; i < a.Count; i++)
                                        {
                                            if (dt == a.XValues[i])
                                            {
                                                index = i;
                                                break;
                                            }
                                            else if (i > 0 && dt < a.XValues[i] && dt > a.XValues[i - 1])
                                            {
                                                var spa = a.XValues[i] - dt;
                                                var spa1 = dt - a.XValues[i - 1];

                                                if (spa < spa1)
                                                {
                                                    index = i;
                                                }
                                                else
                                                {
                                                    index = i - 1;
                                                }
                                                break;
                                            }
                                            else if (i < a.Count - 1 && dt < a.XValues[i + 1] && dt > a.XValues[i])
                                            {
                                                var spa = a.XValues[i + 1] - dt;
                                                var spa1 = dt - a.XValues[i];

                                                if (spa < spa1)
                                                {
                                                    index = i + 1;
                                                }
                                                else
                                                {
                                                    index = i;
                                                }
                                                break;
                                            }
                                        }
                                        if (index >= 0)
                                        {
                                            // The volume is shown rounded with group separators
                                            // ("N0"); for example, 12345.6 becomes "12,346" in a
                                            // culture that uses commas.
                                            double num = a.ZValues[index];
                                            if (num < 0)
                                            {
                                                SetFontColor(pane, 2, brush_down);
                                            }
                                            else if (num > 0)
                                            {
                                                SetFontColor(pane, 2, brush_up);
                                            }
                                            else
                                            {
                                                SetFontColor(pane, 2, brush_par);
                                            }
                                            double dbValue = a.YValues[index];
                                            strValue1 = dbValue.ToString("N0");
                                        }
                                        else
                                        {
                                            // When no nearby point was found, the last point's
                                            // volume and colour are shown.
                                            double num = a.ZValues[a.Count - 1];
                                            if (num < 0)
                                            {
                                                SetFontColor(pane, 2, brush_down);
                                            }
                                            else if (num > 0)
                                            {
                                                SetFontColor(pane, 2, brush_up);
                                            }
                                            else
                                            {
                                                SetFontColor(pane, 2, brush_par);
                                            }
                                            double dbValue = a.YValues[a.Count - 1];

                                            strValue1 = dbValue.ToString("N0");
                                        }
                                    }
                                    else
                                    {
                                        var a = seriesInfo.RenderableSeries.DataSeries as XyDataSeries<DateTime, double>;

                                        int index = -1;
                                        // This uses the same nearest-point search as the volume
                                        // branch, on a plain XY series.
                                        for (int i = 0; i < a.Count; i++)
                                        {
                                            if (dt == a.XValues[i])
                                            {
                                                index = i;
                                                break;
                                            }
                                            else if (i > 0 && dt < a.XValues[i] && dt > a.XValues[i - 1])
                                            {
                                                var spa = a.XValues[i] - dt;
                                                var spa1 = dt - a.XValues[i - 1];

                                                if (spa < spa1)
                                                {
                                                    index = i;
                                                }
                                                else
                                                {
                                                    index = i - 1;
                                                }
                                                break;
                                            }
                                            else if (i < a.Count - 1 && dt < a.XValues[i + 1] && dt > a.XValues[i])
                                            {
                                                var spa = a.XValues[i + 1] - dt;
                                                var spa1 = dt - a.XValues[i];

                                                if (spa < spa1)
                                                {
                                                    index = i + 1;
                                                }
                                                else
                                                {
                                                    index = i;
                                                }
                                                break;
                                            }
                                        }
                                        if (index >= 0)
                                        {
                                            double dbValue = a.YValues[index];
                                            // These values use the decimal count taken from the
                                            // pane's Y axis format.
                                            strValue1 = dbValue.ToString(strTextformat);
                                        }
                                        else
                                        {
                                            double dbValue = a.YValues[a.Count - 1];
                                            strValue1 = dbValue.ToString(strTextformat);
                                        }
                                    }

                                    // The call and put rows show the percentage followed by the
                                    // recorded DoDraw value in brackets. For example, "23.45%
                                    // (0.52)" is shown, or "23.45% ()" when no value was recorded
                                    // for that minute.
                                    if (seriName == 4)
                                    {
                                        string strValue2 = "";
                                        // Rounds the hit time to the nearest whole minute, because
                                        // m_mapCall and m_mapPut are keyed by the times that
                                        // DoDraw supplies. For example, 10:14:30 becomes 10:15:00.
                                        // The minute at 59 carries over into the next hour.
                                        int min1 = dt.Minute;
                                        if (dt.Second >= 30)
                                            min1++;
                                        key = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0).AddMinutes(min1 - dt.Minute);
                                        if (seriesIndex == 0 && m_mapCall.ContainsKey(key))
                                        {
                                            strValue2 = m_mapCall[key].ToString("F2");
                                        }
                                        else if (seriesIndex == 1 && m_mapPut.ContainsKey(key))
                                        {
                                            strValue2 = m_mapPut[key].ToString("F2");
                                        }

                                        // seriesIndex sends call to value4 and put to value5
                                        // through SetLabelValue.
                                        SetLabelValue(pane, (int)seriName, string.Format("{0}% ({1})", strValue1,strValue2), (int)seriesIndex);
                                    }
                                    else if(seriesIndex < 0)
                                    {
                                        // All rows other than call and put are written with a
                                        // single value.
                                        SetLabelValue(pane, (int)seriName, strValue1);
                                    }
                                    else
                                    {
                                        SetLabelValue(pane, (int)seriName, strValue1, (int)seriesIndex);
                                    }
                                }
                                else
                                {
                                    // Without a hit, each series shows its latest point instead of
                                    // the value under the cursor.
                                    if (ds is XyzDataSeries<DateTime, double, double>)
                                    {
                                        XyzDataSeries<DateTime, double, double> a = ab.DataSeries as XyzDataSeries<DateTime, double, double>;
                                        int count1 = a.Count;
                                        if (count1 > 0)
                                        {
                                            double d = a.YValues[count1 - 1];
                                            double c = a.ZValues[count1 - 1];
                                            DateTime key1 = a.XValues[count1 - 1];
                                            // Here the time is cut down to the minute rather than
                                            // rounded; for example, 10:14:45 becomes 10:14:00,
                                            // unlike the rounding used on hover.
                                            key = new DateTime(key1.Year, key1.Month, key1.Day, key1.Hour, key1.Minute, 0);
                                            strValue1 = d.ToString("N0");
                                            // Only the volume row's colour follows the Z value
                                            // sign; other XYZ series just show "N0" text.
                                            if (seriName == 2)
                                            {
                                                if (c < 0)
                                                {
                                                    SetFontColor(pane, 2, brush_down);
                                                }
                                                else if (c > 0)
                                                {
                                                    SetFontColor(pane, 2, brush_up);
                                                }
                                                else
                                                {
                                                    SetFontColor(pane, 2, brush_par);
                                                }
                                            }
                                        }
                                    }
                                    else if (ds is XyDataSeries<DateTime, double>)
                                    {
                                        XyDataSeries<DateTime, double> a = ab.DataSeries as XyDataSeries<DateTime, double>;
                                        int count1 = a.Count;
                                        if (count1 > 0)
                                        {
                                            // The scan walks back past NaN gaps to the last real
                                            // value. If every Y value is NaN, the text stays "-"
                                            // and key stays the current time.
                                            for (int i = count1 - 1; i >= 0; i--)
                                            {
                                                double d = a.YValues[i];
                                                if (!double.IsNaN(d))
                                                {
                                                    DateTime key1 = a.XValues[i];
                                                    key = new DateTime(key1.Year, key1.Month, key1.Day, key1.Hour, key1.Minute, 0);
                                                    strValue1 = d.ToString(strTextformat);
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // The label is built the same way as in the hover branch, with
                                    // the call or put value looked up by the minute of the last
                                    // point.
                                    if (seriName == 4)
                                    {
                                        string strValue2 = "";
                                        if (seriesIndex == 0 && m_mapCall.ContainsKey(key))
                                        {
                                            strValue2 = m_mapCall[key].ToString("F2");
                                        }
                                        else if (seriesIndex == 1 && m_mapPut.ContainsKey(key))
                                        {
                                            strValue2 = m_mapPut[key].ToString("F2");
                                        }
                                        SetLabelValue(pane, (int)seriName, string.Format("{0}% ({1})", strValue1, strValue2), (int)seriesIndex);
                                    }
                                    else if (seriesIndex < 0)
                                    {
                                        SetLabelValue(pane, (int)seriName, strValue1);
                                    }
                                    else
                                    {
                                        SetLabelValue(pane, (int)seriName, strValue1, (int)seriesIndex);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // This runs even after an exception has been logged, so events that could not be
            // handled are dropped rather than retried.
            m_arrMouseEventDataStruct.Clear();
        }

        /// <summary>
        /// Returns the key of the pane at the surface's Tag index. It returns an empty string when
        /// there is no model, when the index is out of range, or when no map entry holds that exact
        /// pane object (the == between two object values compares references).
        /// </summary>
        private string PaneKeyOf(SciChartSurface surface)
        {
            int iIndex = (int)surface.Tag;
            if (createMultiPane == null || iIndex < 0 || iIndex >= createMultiPane.ChartPaneViewModels.Count)
                return "";
            object objPane = createMultiPane.ChartPaneViewModels[iIndex];
            // When nothing matches, FirstOrDefault gives a default pair whose Key is null, and the
            // ?? turns it into an empty string.
            return m_mapViewModel.FirstOrDefault(kv => kv.Value == objPane).Key ?? "";
        }

        public void CheckScichartValue(MouseEventArgs e, bool bleave=false)
        {
            MouseEventDataStruct m = new MouseEventDataStruct() { eventArgs = e, bLeave = bleave };
            // Events keep piling up while the timer runs; the tick uses only the last one pushed.
            m_arrMouseEventDataStruct.Push(m);

            if (!m_objMouseTimer.IsEnabled)
            {
                m_objMouseTimer.Start();
            }
        }

        private void ScichartGroupName_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // The leave is queued like a move, but marked so that the tick shows each series'
                // latest value instead of a hit-tested value.
                m_bLeave = true;
                mouseEventArgs = e;

                CheckScichartValue(e, m_bLeave);

                IsMouseInChart = false;
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ScichartGroupName_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Each move clears the leave flag and queues the event for the next timer tick.
                m_bLeave = false;
                mouseEventArgs = e;

                CheckScichartValue(e, m_bLeave);
                IsMouseInChart = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void lbl_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.m_objParent == null)
            {
                return;
            }
            int n = this.lbl_Type.SelectedIndex;
            // A selection index of 0 or below, including -1 when nothing is selected, means a
            // one-minute interval. Each branch sets the same m_type, and only the interval changes
            // with the selection.
            if (n <= 0)
            {
                this.m_objParent.m_type = 4;
                this.m_objParent.m_interval = 1;
            }
            else if (n == 1)
            {
                this.m_objParent.m_type = 4;
                this.m_objParent.m_interval = 3;
            }
            else if (n == 2)
            {
                this.m_objParent.m_type = 4;
                this.m_objParent.m_interval = 5;
            }
            else if (n == 3)
            {
                this.m_objParent.m_type = 4;
                this.m_objParent.m_interval = 10;
            }
            else if (n == 4)
            {
                this.m_objParent.m_type = 4;
                this.m_objParent.m_interval = 15;
            }
            else if (n == 5)
            {
                this.m_objParent.m_type = 4;
                this.m_objParent.m_interval = 30;
            }
            // In mode 1 the parent reloads the single month; in mode 2 it reloads "month-month2"
            // as a calendar spread. In any other mode only the interval fields change.
            if (this.m_objParent.iSelectType == 1)
            {
                TCoreService.DataObject dataObject = new TCoreService.DataObject();
                dataObject.Month = this.m_objParent.m_strMonth;
                this.m_objParent.VolatilityTrend_ChangeMonth(dataObject, 3);
                return;
            }
            if (this.m_objParent.iSelectType == 2)
            {
                TCoreService.DataObject dataObject = new TCoreService.DataObject();
                dataObject.Month = this.m_objParent.m_strMonth + "-" + this.m_objParent.m_strMonth2;
                this.m_objParent.VolatilityTrend_ChangeMonth(dataObject, (int)WindowMode.Calendarspread);
            }
        }
    }
}
