/*
 * Holds one history point as settable properties with no constructor, so Symbol starts null and
 * every number starts at 0 until assigned. Each long pairs with an XxxString holding its display
 * text, while Date, Time and ItemIndex place the point in the reply.
 */
namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// One point of a symbol's tick or greeks history.
    /// </summary>
    public class HistoryTickData
    {
        public long ATV { get; set; }
        public string ATVString { get; set; }
        public long CallD { get; set; }
        public string CallDString { get; set; }
        public long CPIV { get; set; }
        public string CPIVString { get; set; }
        public int Date { get; set; }
        /// <summary>
        /// Whoever fills the point sets both IsLast and ItemIndex. A reader walking the reply by
        /// index can stop at the item whose IsLast is true.
        /// </summary>
        public bool IsLast { get; set; }
        public int ItemIndex { get; set; }
        public long PreImpVol { get; set; }
        public string PreImpVolString { get; set; }
        public long PutD { get; set; }
        public string PutDString { get; set; }
        public string Symbol { get; set; }
        public int Time { get; set; }
        public long TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
        public long TV { get; set; }
        public string TVString { get; set; }
        public long Volatility { get; set; }
        public string VolatilityString { get; set; }
        public long YATV { get; set; }
        public string YATVString { get; set; }
        public long YTV { get; set; }
        public string YTVString { get; set; }
    }
}
