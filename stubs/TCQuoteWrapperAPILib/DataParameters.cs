// Stands in for the trading server's client library TCQuoteWrapperAPILib (a COM library not served here):
// written from this program's callers.
namespace TCQuoteWrapperAPILib
{
    /// <summary>What SubQuote and UnsubQuote are asked for: a symbol, its kind and, for history, a range.</summary>
    public class DataParameters
    {
        public enum HisData { TICK = 0, bar = 1 }
        public enum HisOHLCVDateType { Today = 0 }
        public enum HisOHLCVPeriodValue { OneMin = 1, Daily = 1440 }

        public string Symbol { get; set; }
        public int SecurityType { get; set; }
        public string Exchange { get; set; }
        public string Security { get; set; }
        public string Month { get; set; }
        public string Month2 { get; set; }
        public string CallPut { get; set; }
        public string CallPut2 { get; set; }
        public int StrikePrice { get; set; }
        public int StrikePrice2 { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public string GreeksType { get; set; }
        public string ExtParam { get; set; }
        public int OnlyCache { get; set; }
    }
}
