using System.Windows.Input;

namespace VolatilityTrend
{
    /// <summary>
    /// A mouse event ChartGrid queues for its label timer; bLeave marks the mouse leaving the chart.
    /// </summary>
    public class MouseEventDataStruct
    {
        public MouseEventArgs eventArgs;
        public bool bLeave;
    }
}
