using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using SciChart.Charting.Model.ChartSeries;

namespace QuikVol.DataStructures
{
    /// <summary>
    /// One series of the chart: its line, its data (every point, and grouped by the period), the
    /// points still queued, where each day starts, its last-value line and its labels.
    /// </summary>
    public class SeriesInfo<TX, TY>
    {
        public string Name { get; set; }
        public IRenderableSeriesViewModel Series { get; set; }
        public List<Tuple<TX, TY>> AllDatas { get; set; }
        public List<Tuple<TX, TY>> AllDatasForPeriodMode { get; set; }
        public List<int> DayIndexList { get; set; }
        public ConcurrentQueue<Tuple<TX, TY>> Queue { get; set; }
        public ObservableCollection<IAnnotationViewModel> Annotations { get; set; }
        public AutoResetEvent StopSign { get; set; }
        public bool IsLoaded { get; set; }

        /// <summary>
        /// The value percentages are measured from, and the first point loaded (the base when the
        /// left edge of the view has no value).
        /// </summary>
        public TY CurrentBase { get; set; }
        public Tuple<TX, TY> FirstNonZeroItem { get; set; }

        public string AliasForToggleButton { get; set; }
        public string AliasForLeftTopBorder { get; set; }

        /// <summary>
        /// Text between the spread header and the call and put in this series' spread name.
        /// </summary>
        public string ExtraWords { get; set; }
    }

    /// <summary>
    /// The series the chart shows.
    /// </summary>
    public class SeriesInfo
    {
        public ObservableCollection<IRenderableSeriesViewModel> ChartSeries { get; set; }
    }
}
