namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// One second of a symbol's trading, read by index from a 1-second subscription; it has the
    /// shape of a time and sales entry.
    /// </summary>
    public class SecData : MatchListData
    {
        public SecData(string symbol, long ask, long bid, long tradingPrice, int date, int filledTime, int itemIndex, long tradeQuantity, long tradeVolume)
            : base(symbol, ask, bid, tradingPrice, date, filledTime, itemIndex, tradeQuantity, tradeVolume)
        {
        }
    }
}
