using System.Windows.Media;

namespace VolCurveManager.Models
{
    /// <summary>One line of a chart's line list: its name, colour and visibility.</summary>
    public class ChartLineControl
    {
        public string Name { get; set; }
        public SolidColorBrush LineColor { get; set; }
        public bool IsLineVisible { get; set; }
    }
}
