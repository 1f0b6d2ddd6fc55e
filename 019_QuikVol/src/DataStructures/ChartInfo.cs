using System.Collections.Concurrent;
using System.Threading;
using SciChart.Data.Model;

namespace QuikVol.DataStructures
{
    /// <summary>
    /// The chart: its series by name, and the visible range and its limit.
    /// </summary>
    public class ChartInfo<TX, TY>
    {
        public ConcurrentDictionary<string, SeriesInfo<TX, TY>> SeriesInfos { get; set; }
        public AutoResetEvent StopSign { get; set; }
        public IRange VisibleRange { get; set; }
        public IRange VisibleRangeLimit { get; set; }
    }
}
