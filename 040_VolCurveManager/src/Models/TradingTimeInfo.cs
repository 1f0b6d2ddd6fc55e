using System;

namespace VolCurveManager.Models
{
    /// <summary>One trading session of the trading day, in local time.</summary>
    public class TradingTimeInfo
    {
        public DateTime OpenTime { get; set; }
        public DateTime CloseTime { get; set; }
    }
}
