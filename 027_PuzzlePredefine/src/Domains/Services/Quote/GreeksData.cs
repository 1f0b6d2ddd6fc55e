/*
 * Carries one push of option analytics for a symbol as a flat set of settable properties, with no
 * logic of its own. It is built with only the symbol, and every other field is left for the caller
 * to assign, so the object holds only what was written to it. Most figures come as a pair: a long
 * with the feed's raw integer and an XxxString with text ready to show. A few figures have only
 * one side of the pair. The class stores no scale or decimal count, so the string is the only
 * display-ready form it holds.
 */
namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// The option analytics of a symbol as the quote service pushes them. Values are the raw
    /// integers of the feed, with Int64.MinValue for no value; each XxxString holds the display
    /// text of Xxx.
    /// </summary>
    public class GreeksData
    {
        /// <summary>
        /// Only Symbol is set here. Until a field is assigned, every long reads 0 and every string
        /// reads null, not the Int64.MinValue marker. A field that was never filled therefore looks
        /// like a plain 0 rather than like "no value".
        /// </summary>
        public GreeksData(string symbol)
        {
            Symbol = symbol;
        }

        /// <summary>
        /// Symbol has a public setter even though the constructor already sets it. Code that files
        /// these objects by symbol must not assume the key stays fixed after the object is stored.
        /// </summary>
        public string Symbol { get; set; }
        /// <summary>
        /// Ask and Bid have no XxxString partner in this class, and neither do Last, CallOI,
        /// CallVol, OI, PreOI, PutOI, PutVol, UndOI, UndVol, Vol, StraddleWeight, TheoVal or VIX to
        /// VIX2. No display text is held for any of them.
        /// </summary>
        public long Ask { get; set; }
        public long ATV { get; set; }
        public string ATVString { get; set; }
        public long BER { get; set; }
        public string BERString { get; set; }
        public long Bid { get; set; }
        /// <summary>
        /// BIV and BIV2 to BIV5 form a numbered run of five, each with its string, and SIV to SIV5
        /// mirror them further down. BIVString sits after BIV5String because members follow
        /// alphabetical order. Adding a sixth entry means adding both a long and a string.
        /// </summary>
        public long BIV { get; set; }
        public long BIV2 { get; set; }
        public string BIV2String { get; set; }
        public long BIV3 { get; set; }
        public string BIV3String { get; set; }
        public long BIV4 { get; set; }
        public string BIV4String { get; set; }
        public long BIV5 { get; set; }
        public string BIV5String { get; set; }
        public string BIVString { get; set; }
        public long CallD { get; set; }
        public string CallDString { get; set; }
        public long CallOI { get; set; }
        public long CallVol { get; set; }
        public long Charm { get; set; }
        public string CharmString { get; set; }
        public long CIV25D { get; set; }
        public string CIV25DString { get; set; }
        public long CPIV { get; set; }
        public string CPIVString { get; set; }
        public long CSkew { get; set; }
        public string CSkewString { get; set; }
        public long Delta { get; set; }
        public string DeltaString { get; set; }
        public long ExtVal { get; set; }
        public string ExtValString { get; set; }
        public long Gamma { get; set; }
        public string GammaString { get; set; }
        /// <summary>
        /// GreeksType, UnderlyingAsset and the ImpVolChange and VolatilityChange strings exist only
        /// as text, with no long beside them.
        /// </summary>
        public string GreeksType { get; set; }
        /// <summary>
        /// The HV_W group is declared in string order (13, 26, 4, 52, 8) rather than numeric order,
        /// following the alphabetical layout of the class. Keep that layout when adding a new pair.
        /// </summary>
        public long HV_W13 { get; set; }
        public string HV_W13String { get; set; }
        public long HV_W26 { get; set; }
        public string HV_W26String { get; set; }
        public long HV_W4 { get; set; }
        public string HV_W4String { get; set; }
        public long HV_W52 { get; set; }
        public string HV_W52String { get; set; }
        public long HV_W8 { get; set; }
        public string HV_W8String { get; set; }
        public long ImpVol { get; set; }
        public string ImpVolChangePercentString { get; set; }
        public string ImpVolChangeString { get; set; }
        public string ImpVolString { get; set; }
        public long IntVal { get; set; }
        public string IntValString { get; set; }
        public long Last { get; set; }
        public long LR { get; set; }
        public string LRString { get; set; }
        public long Margin { get; set; }
        public string MarginString { get; set; }
        public long MIV { get; set; }
        public string MIVString { get; set; }
        public long OI { get; set; }
        public long OPR { get; set; }
        public string OPRString { get; set; }
        public long PIV25D { get; set; }
        public string PIV25DString { get; set; }
        public long PreciseTime { get; set; }
        public long PreImpVol { get; set; }
        public string PreImpVolString { get; set; }
        public long PreOI { get; set; }
        public long PreVolatility { get; set; }
        public string PreVolatilityString { get; set; }
        public long PSkew { get; set; }
        public string PSkewString { get; set; }
        public long PutD { get; set; }
        public string PutDString { get; set; }
        public long PutOI { get; set; }
        public long PutVol { get; set; }
        public long RealLR { get; set; }
        public string RealLRString { get; set; }
        public long Rho { get; set; }
        public string RhoString { get; set; }
        public long ROI { get; set; }
        public string ROIString { get; set; }
        public long SIV { get; set; }
        public long SIV2 { get; set; }
        public string SIV2String { get; set; }
        public long SIV3 { get; set; }
        public string SIV3String { get; set; }
        public long SIV4 { get; set; }
        public string SIV4String { get; set; }
        public long SIV5 { get; set; }
        public string SIV5String { get; set; }
        public string SIVString { get; set; }
        public long Speed { get; set; }
        public string SpeedString { get; set; }
        public long Straddle { get; set; }
        public long StraddleStrike { get; set; }
        public string StraddleStrikeString { get; set; }
        public string StraddleString { get; set; }
        public long StraddleWeight { get; set; }
        public long TDTime { get; set; }
        public string TDTimeString { get; set; }
        public string TheoryString { get; set; }
        public long TheoVal { get; set; }
        public long Theta { get; set; }
        public string ThetaString { get; set; }
        /// <summary>
        /// TradingDay and TradingHours are int, so the Int64.MinValue marker used by the long
        /// fields cannot be stored in them.
        /// </summary>
        public int TradingDay { get; set; }
        public int TradingHours { get; set; }
        public long TV { get; set; }
        public string TVString { get; set; }
        public string UnderlyingAsset { get; set; }
        public long UndOI { get; set; }
        public long UndVol { get; set; }
        public long Vanna { get; set; }
        public string VannaString { get; set; }
        public long Vega { get; set; }
        public string VegaString { get; set; }
        public long VIX { get; set; }
        public long VIX1 { get; set; }
        public long VIX2 { get; set; }
        public long Vol { get; set; }
        public long Volatility { get; set; }
        public string VolatilityChangePercentString { get; set; }
        public string VolatilityChangeString { get; set; }
        public string VolatilityString { get; set; }
        public long Vomma { get; set; }
        public string VommaString { get; set; }
        public long YATV { get; set; }
        public string YATVString { get; set; }
        public long YCallD { get; set; }
        public string YCallDString { get; set; }
        public long YCSkew { get; set; }
        public string YCSkewString { get; set; }
        public long YPSkew { get; set; }
        public string YPSkewString { get; set; }
        public long YPutD { get; set; }
        public string YPutDString { get; set; }
        public long YStraddle { get; set; }
        public string YStraddleString { get; set; }
        public long YTV { get; set; }
        public string YTVString { get; set; }
        public long Zomma { get; set; }
        public string ZommaString { get; set; }
    }
}
