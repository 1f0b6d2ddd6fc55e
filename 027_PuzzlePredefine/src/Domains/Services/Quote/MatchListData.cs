namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// One trade of a symbol's time and sales, read by index from a MatchList subscription.
    /// Prices are the raw integers of the feed.
    /// </summary>
    public class MatchListData
    {
        public MatchListData(string symbol, long ask, long bid, long tradingPrice, int date, int filledTime, int itemIndex, long tradeQuantity, long tradeVolume)
        {
            Symbol = symbol;
            Ask = ask;
            Bid = bid;
            TradingPrice = tradingPrice;
            Date = date;
            FilledTime = filledTime;
            ItemIndex = itemIndex;
            TradeQuantity = tradeQuantity;
            TradeVolume = tradeVolume;
        }

        public string Symbol { get; }
        public long Ask { get; }
        public long Bid { get; }
        public long TradingPrice { get; }
        public string TradingPriceString { get; set; }
        /// <summary>
        /// yyyyMMdd.
        /// </summary>
        public int Date { get; }
        /// <summary>
        /// HHmmss.
        /// </summary>
        public int FilledTime { get; }
        public int ItemIndex { get; }
        public long TradeQuantity { get; }
        public long TradeVolume { get; }
    }
}
