namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// One point of a symbol's volume chart with its option figures: CallD and PutD relative to
    /// IV, and IV itself, all decimal.MinValue or zero when the feed has none.
    /// </summary>
    public class VolData
    {
        public VolData(string symbol, long close, int date, int itemIndex, int time, decimal callD, decimal putD, decimal iv)
        {
            Symbol = symbol;
            Close = close;
            Date = date;
            ItemIndex = itemIndex;
            Time = time;
            CallD = callD;
            PutD = putD;
            IV = iv;
        }

        public string Symbol { get; }
        public long Close { get; }
        public string CloseString { get; set; }
        public int Date { get; }
        public int ItemIndex { get; }
        public int Time { get; }
        public decimal CallD { get; }
        public decimal PutD { get; }
        public decimal IV { get; }
        public bool IsLast { get; set; }
    }
}
