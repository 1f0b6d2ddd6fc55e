using System;

namespace CandlestickChart.Models
{
    /// <summary>
    /// One bar: its time, open, high, low and close, and the volume traded in it.
    /// </summary>
    public class KData
    {
        public DateTime DataDateTime { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long Volume { get; set; }
        public long UnchVolume { get; set; }

        /// <summary>
        /// A copy that later changes to this bar leave alone.
        /// </summary>
        public KData Clone()
        {
            return (KData)MemberwiseClone();
        }
    }
}
