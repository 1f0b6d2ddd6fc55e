using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace VolatilityTrend
{
    /// <summary>
    /// One pane of the chart with its four series, named as ChartGrid's callers name them: the
    /// lines Line1, Line2 and Line4, and the volume columns Volumn, whose Z value (above, below or
    /// at zero) colours each column through MyFillPaletteProvider.
    /// </summary>
    public class PaneViewModel : BaseChartPaneViewModel
    {
        public Dictionary<string, BaseRenderableSeriesViewModel> dic_ViewModel = new Dictionary<string, BaseRenderableSeriesViewModel>();

        public PaneViewModel(CreateMultiPaneStockChartsViewModel parentViewModel) : base(parentViewModel)
        {
            foreach (string strLine in new[] { "Line1", "Line2", "Line4" })
            {
                AddSeries(strLine, new LineRenderableSeriesViewModel { DataSeries = new XyDataSeries<DateTime, double> { SeriesName = strLine } });
            }
            AddSeries("Volumn", new ColumnRenderableSeriesViewModel
            {
                DataSeries = new XyzDataSeries<DateTime, double, double> { SeriesName = "Volumn" },
                PaletteProvider = new MyFillPaletteProvider()
            });
        }

        private void AddSeries(string strSeriesName, BaseRenderableSeriesViewModel objSeries)
        {
            dic_ViewModel[strSeriesName] = objSeries;
            ChartSeriesViewModels.Add(objSeries);
        }

        /// <summary>
        /// One point per time: a time the series already holds has its values replaced (the
        /// callers round times to the bar and send a bar again as it grows), a new time is
        /// appended. dbValue2 is the Z value of the volume columns; lines have none.
        /// </summary>
        public void AddPoint(string strSeriesName, DateTime dateTime, double dbValue, double dbValue2)
        {
            BaseRenderableSeriesViewModel objSeries;
            if (!dic_ViewModel.TryGetValue(strSeriesName, out objSeries))
            {
                return;
            }
            var objData = (XyDataSeries<DateTime, double>)objSeries.DataSeries;
            int iIndex = objData.Count - 1;
            while (iIndex >= 0 && objData.XValues[iIndex] != dateTime)
            {
                iIndex--;
            }
            var objXyz = objData as XyzDataSeries<DateTime, double, double>;
            if (iIndex < 0)
            {
                if (objXyz != null)
                {
                    objXyz.Append(dateTime, dbValue, dbValue2);
                }
                else
                {
                    objData.Append(dateTime, dbValue);
                }
                return;
            }
            objData.YValues[iIndex] = dbValue;
            if (objXyz != null)
            {
                objXyz.ZValues[iIndex] = dbValue2;
            }
        }

        public void RemoveALLPoint(string strSeriesName)
        {
            BaseRenderableSeriesViewModel objSeries;
            if (dic_ViewModel.TryGetValue(strSeriesName, out objSeries))
            {
                objSeries.DataSeries.Clear();
            }
        }

        public void SetVisiblity(string strSeriesName, bool bIsVisible)
        {
            BaseRenderableSeriesViewModel objSeries;
            if (dic_ViewModel.TryGetValue(strSeriesName, out objSeries))
            {
                objSeries.IsVisible = bIsVisible;
            }
        }

        public void ChangeColor(string strSeriesName, Color color)
        {
            BaseRenderableSeriesViewModel objSeries;
            if (dic_ViewModel.TryGetValue(strSeriesName, out objSeries))
            {
                objSeries.Stroke = color;
            }
        }

        /// <summary>
        /// Names the data series of a line; ChartGrid tells the series apart by these names when it
        /// writes their values into the labels.
        /// </summary>
        public void ChangeSeriesName(string strLine, string strSeriesName)
        {
            BaseRenderableSeriesViewModel objSeries;
            if (dic_ViewModel.TryGetValue(strLine, out objSeries))
            {
                objSeries.DataSeries.SeriesName = strSeriesName;
            }
        }
    }
}
