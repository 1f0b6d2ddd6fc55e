namespace CandlestickChart.DataStructures
{
    /// <summary>
    /// A request made to the quote service: the symbol and the start and end it was asked with,
    /// which the answer carries back.
    /// </summary>
    public class SubscribedHistory
    {
        public string FullSymbol { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
    }
}
