/*
 * Code-behind of the ATM-IV chart: it creates its own view model, makes it the DataContext, and
 * passes setup, settings and disposal straight to it. Mouse events are hit-tested against each
 * series at the point's position on the chart's grid-lines panel. On a move, each hit series' name
 * and Y value go to the view model; on a left-button release, the X time of the first hit goes to
 * it.
 */
using Puzzle.Predefine.Domains;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Views
{
    /// <summary>
    /// The ATM-IV trend of the shown months (view model ATMVolatilityGraphViewModel). The point
    /// under the mouse sets the months' axis markers; a click sends its time to the IV chart.
    /// </summary>
    public partial class ATMVolatilityGraphView : UserControl
    {
        /// <summary>
        /// Created with the view, so it exists before Initial is called, and the view never
        /// replaces it.
        /// </summary>
        private readonly ATMVolatilityGraphViewModel m_objViewModel = new ATMVolatilityGraphViewModel();

        public ATMVolatilityGraphView()
        {
            InitializeComponent();
            DataContext = m_objViewModel;
        }

        public void Initial(ClassTypeInfo objInfo)
        {
            m_objViewModel.Initial(objInfo);
        }

        public DataObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        public void SetSetting(DataObject objSetting)
        {
            m_objViewModel.SetSetting(objSetting);
        }

        /// <summary>
        /// A plain method, not IDisposable, so the owner has to call it to release the view model.
        /// </summary>
        public void Dispose()
        {
            m_objViewModel.Dispose();
        }

        private void SciChart_MouseEnter(object sender, MouseEventArgs e)
        {
            m_objViewModel.SciChartMouseEnter();
        }

        private void SciChart_MouseLeave(object sender, MouseEventArgs e)
        {
            m_objViewModel.SciChartMouseLeave();
        }

        private void SciChart_MouseMove(object sender, MouseEventArgs e)
        {
            // Every series that is hit is reported, so one move can update several months; a hit
            // without a Y value is skipped.
            foreach (IRenderableSeries objSeries in sciChart.RenderableSeries)
            {
                HitTestInfo objHit = objSeries.HitTest(e.GetPosition(sciChart.GridLinesPanel), true);
                if (objHit.IsHit && objHit.YValue != null)
                {
                    m_objViewModel.SciChartMouseMove(objSeries.DataSeries.SeriesName, Convert.ToDouble(objHit.YValue));
                }
            }
        }

        private void SciChart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            foreach (IRenderableSeries objSeries in sciChart.RenderableSeries)
            {
                HitTestInfo objHit = objSeries.HitTest(e.GetPosition(sciChart.GridLinesPanel), true);
                // Only a hit whose X value is a DateTime counts, and the loop stops at the first
                // one, so one click sends one time.
                if (objHit.IsHit && objHit.XValue is DateTime objTime)
                {
                    m_objViewModel.OnChartClick(objTime);
                    return;
                }
            }
        }
    }
}
