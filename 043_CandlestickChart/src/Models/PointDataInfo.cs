using System.Windows.Media;

namespace CandlestickChart.Models
{
    /// <summary>
    /// One line of the hover card: a caption, the value as text and the brush it is shown in.
    /// </summary>
    public class PointDataInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public Brush Foreground { get; set; }
    }
}
