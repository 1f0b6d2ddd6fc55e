using OptionSkew.Enum;
using OptionSkew.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OptionSkew.Views
{
    /// <summary>
    /// The lines offered over the skew chart: one per expiry month (SkewType.StrikePrice) or one
    /// per strike (OTM_ATM), each with its visibility and colour. A line gets its call and put
    /// series and its ChartManager when it is first shown.
    /// </summary>
    public partial class ChartSelectorView : UserControl
    {
        private OptionSkewViewModel m_objViewModel;
        private SciChartSurface m_objSciChart;
        private readonly ColorManager m_objColorManager = new ColorManager();
        private readonly ObservableCollection<ChartSelectorViewModel> m_arrSelector = new ObservableCollection<ChartSelectorViewModel>();
        private readonly Dictionary<ChartSelectorViewModel, ChartManager> m_mapChartManager = new Dictionary<ChartSelectorViewModel, ChartManager>();
        private ClassTypeInfo m_objClassInfo;

        /// <summary>
        /// Chart work runs one job after another: each waits off the UI thread for the first quote
        /// of the underlying (ChartManager.UpdateChart blocks on it), then runs on the UI thread.
        /// </summary>
        private Task m_objChartWork = Task.FromResult(0);

        public ChartSelectorView()
        {
            InitializeComponent();
            LB_Selector.ItemsSource = m_arrSelector;
        }

        public void Initialize(OptionSkewViewModel objViewModel, SciChartSurface objSciChart)
        {
            m_objViewModel = objViewModel;
            m_objSciChart = objSciChart;
        }

        /// <summary>Stops every line's manager, when the widget closes.</summary>
        public void Close()
        {
            foreach (ChartManager objManager in m_mapChartManager.Values)
                objManager.Stop();
            m_mapChartManager.Clear();
        }

        /// <summary>
        /// Rebuilds the lines for the current class and SkewType; the first line is shown. The
        /// managers of the previous list are stopped and their lines hidden, which hands their
        /// symbols to the delayed unsubscribe.
        /// </summary>
        public void UpdateSelector()
        {
            foreach (ChartManager objOldManager in m_mapChartManager.Values)
            {
                objOldManager.Stop();
                RunChartWork(() => objOldManager.SetLineVisible(false));
            }
            m_mapChartManager.Clear();
            m_arrSelector.Clear();
            m_objSciChart.RenderableSeries.Clear();

            m_objClassInfo = OptionSkewModule.m_objSymbolInfoService.GetClassTypeInfo(m_objViewModel.Exchange, m_objViewModel.VarietyNameCode, SymbolType.Options.ToString());
            if (m_objClassInfo == null)
            {
                return;
            }

            List<string> arrSkewData = m_objViewModel.SkewType == SkewType.StrikePrice ? m_objClassInfo.MonthList.ToList() : GetStrikeList();
            DataTemplate objLineStyle = (DataTemplate)FindResource("LineStyleTemplate");
            for (int i = 0; i < arrSkewData.Count; ++i)
            {
                m_arrSelector.Add(new ChartSelectorViewModel()
                {
                    Name = arrSkewData[i],
                    LineColor = new SolidColorBrush(m_objColorManager.GetColor(i)),
                    LineStyle = objLineStyle
                });
            }
            if (m_arrSelector.Count > 0)
            {
                SetLineVisible(m_arrSelector[0], true);
            }
        }

        /// <summary>
        /// The strike texts of the class as its symbols write them, ascending; split-adjusted
        /// strikes only when IsDisplayStockSplit is set.
        /// </summary>
        private List<string> GetStrikeList()
        {
            Dictionary<string, double> mapStrike = new Dictionary<string, double>();
            foreach (SymbolInfoBase objSymbol in m_objClassInfo.SymbolInfoHashSet)
            {
                double dStrike = Global.GetStrikePriceFromSymbol(objSymbol.Symbol);
                int iIndex = objSymbol.Symbol.Contains(".C.") ? objSymbol.Symbol.IndexOf(".C.") : objSymbol.Symbol.IndexOf(".P.");
                string strStrike = objSymbol.Symbol.Substring(iIndex + 3);
                if (!mapStrike.ContainsKey(strStrike) && (m_objViewModel.IsDisplayStockSplit || !Global.IsStockSplit(objSymbol.Symbol)))
                {
                    mapStrike.Add(strStrike, dStrike);
                }
            }
            return mapStrike.OrderBy(x => x.Value).Select(x => x.Key).ToList();
        }

        /// <summary>Redraws every shown line (display data, option type or count changed).</summary>
        public void UpdateChart()
        {
            foreach (ChartManager objManager in m_mapChartManager.Values)
            {
                RunChartWork(objManager.UpdateChart);
            }
        }

        /// <summary>The names of the shown lines, comma-separated.</summary>
        public string GetVisibleString()
        {
            return string.Join(",", m_arrSelector.Where(x => x.IsLineVisible).Select(x => x.Name));
        }

        /// <summary>Shows exactly the lines named; an empty text leaves the lines as they are.</summary>
        public void SetVisibleString(string strVisible)
        {
            if (string.IsNullOrEmpty(strVisible))
            {
                return;
            }
            List<string> arrVisible = strVisible.Split(',').ToList();
            Dispatcher.Invoke(() =>
            {
                foreach (ChartSelectorViewModel objSelector in m_arrSelector)
                {
                    SetLineVisible(objSelector, arrVisible.Contains(objSelector.Name));
                }
            });
        }

        public string GetColorList()
        {
            return m_objColorManager.GetColorList();
        }

        public void SetColorList(string strColorList)
        {
            m_objColorManager.SetColorList(strColorList);
        }

        private void SetLineVisible(ChartSelectorViewModel objSelector, bool bVisible)
        {
            objSelector.IsLineVisible = bVisible;
            ChartManager objManager;
            if (!m_mapChartManager.TryGetValue(objSelector, out objManager))
            {
                if (!bVisible)
                {
                    return;
                }
                IRenderableSeries objCall = NewLine();
                IRenderableSeries objPut = NewLine();
                m_objSciChart.RenderableSeries.Add(objCall);
                m_objSciChart.RenderableSeries.Add(objPut);
                objManager = new ChartManager(objCall, objPut, m_objViewModel, m_objClassInfo, objSelector.Name);
                objManager.ChangeColor(objSelector.LineColor.Color);
                m_mapChartManager.Add(objSelector, objManager);
            }
            RunChartWork(() => objManager.SetLineVisible(bVisible));
        }

        private static IRenderableSeries NewLine()
        {
            return new FastLineRenderableSeries() { StrokeThickness = 2, PointMarker = new EllipsePointMarker() { Width = 5, Height = 5 } };
        }

        private void RunChartWork(Action objWork)
        {
            m_objChartWork = m_objChartWork.ContinueWith(t =>
            {
                m_objViewModel.m_eveUnderlyingQuote.WaitOne();
                Dispatcher.Invoke(objWork);
            });
        }

        private void LineVisible_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is ChartSelectorViewModel objSelector)
            {
                SetLineVisible(objSelector, objSelector.IsLineVisible);
            }
        }

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if ((sender as FrameworkElement)?.DataContext is ChartSelectorViewModel objSelector && e.NewValue.HasValue && e.NewValue.Value != objSelector.LineColor.Color)
            {
                m_objColorManager.SetColor(m_arrSelector.IndexOf(objSelector), e.NewValue.Value);
                objSelector.LineColor = new SolidColorBrush(e.NewValue.Value);
                if (m_mapChartManager.TryGetValue(objSelector, out ChartManager objManager))
                {
                    objManager.ChangeColor(e.NewValue.Value);
                }
            }
        }
    }
}
