/*
 * Holds one quote push of a symbol as a flat set of settable properties with no behaviour of its
 * own. It is built with the symbol and its SymbolType, and every other field is left for the
 * caller to assign, so the object reflects only what was written to it. Most prices come as a long
 * with the feed's raw integer plus an XxxString with display text. Level-2 prices, counts and
 * greek figures carry only the long. Members are laid out alphabetically, which is why Ask1 to
 * Ask9 sit between Ask and AskImpliedVolatility.
 */
using System;

namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// One quote of a symbol as the quote service pushes it. Prices are the raw integers of the
    /// feed, with Int64.MinValue for no value; each XxxString holds the display text of Xxx.
    /// </summary>
    public class QuoteData
    {
        /// <summary>
        /// Until a field is assigned it reads 0 or null, not the Int64.MinValue marker. A price
        /// that was never filled reads 0 and will not be caught by a check against Int64.MinValue.
        /// </summary>
        public QuoteData(string symbol, SymbolType symbolType)
        {
            Symbol = symbol;
            SymbolType = symbolType;
        }

        /// <summary>
        /// Symbol can be reassigned after construction, but SymbolType is get-only. A quote's type
        /// therefore stays what the constructor was given even if its symbol text changes.
        /// </summary>
        public string Symbol { get; set; }
        public SymbolType SymbolType { get; }
        public long Amount { get; set; }
        public long Ask { get; set; }
        /// <summary>
        /// Ask and Ask1 to Ask9 give ten price slots on the ask side, each with a string and an int
        /// AskVolume of the same suffix. Bid, Bid1 to Bid9 and BidVolume to BidVolume9 mirror them.
        /// Volume slots are int, so they cannot hold the Int64.MinValue marker used by the long
        /// prices.
        /// </summary>
        public long Ask1 { get; set; }
        public string Ask1String { get; set; }
        public long Ask2 { get; set; }
        public string Ask2String { get; set; }
        public long Ask3 { get; set; }
        public string Ask3String { get; set; }
        public long Ask4 { get; set; }
        public string Ask4String { get; set; }
        public long Ask5 { get; set; }
        public string Ask5String { get; set; }
        public long Ask6 { get; set; }
        public string Ask6String { get; set; }
        public long Ask7 { get; set; }
        public string Ask7String { get; set; }
        public long Ask8 { get; set; }
        public string Ask8String { get; set; }
        public long Ask9 { get; set; }
        public string Ask9String { get; set; }
        public long AskImpliedVolatility { get; set; }
        public long AskSize { get; set; }
        public string AskString { get; set; }
        public int AskVolume { get; set; }
        public int AskVolume1 { get; set; }
        public int AskVolume2 { get; set; }
        public int AskVolume3 { get; set; }
        public int AskVolume4 { get; set; }
        public int AskVolume5 { get; set; }
        public int AskVolume6 { get; set; }
        public int AskVolume7 { get; set; }
        public int AskVolume8 { get; set; }
        public int AskVolume9 { get; set; }
        public int BeginDate { get; set; }
        /// <summary>
        /// BestAsk and BestBid are separate from the Ask and Bid slots and use long volumes rather
        /// than the int AskVolume and BidVolume. Nothing in this class keeps the two sets in step.
        /// </summary>
        public long BestAsk { get; set; }
        public string BestAskString { get; set; }
        public long BestAskVolume { get; set; }
        public long BestBid { get; set; }
        public string BestBidString { get; set; }
        public long BestBidVolume { get; set; }
        public long Bid { get; set; }
        public long Bid1 { get; set; }
        public string Bid1String { get; set; }
        public long Bid2 { get; set; }
        public string Bid2String { get; set; }
        public long Bid3 { get; set; }
        public string Bid3String { get; set; }
        public long Bid4 { get; set; }
        public string Bid4String { get; set; }
        public long Bid5 { get; set; }
        public string Bid5String { get; set; }
        public long Bid6 { get; set; }
        public string Bid6String { get; set; }
        public long Bid7 { get; set; }
        public string Bid7String { get; set; }
        public long Bid8 { get; set; }
        public string Bid8String { get; set; }
        public long Bid9 { get; set; }
        public string Bid9String { get; set; }
        public long BidImpliedVolatility { get; set; }
        public long BidSize { get; set; }
        public string BidString { get; set; }
        public int BidVolume { get; set; }
        public int BidVolume1 { get; set; }
        public int BidVolume2 { get; set; }
        public int BidVolume3 { get; set; }
        public int BidVolume4 { get; set; }
        public int BidVolume5 { get; set; }
        public int BidVolume6 { get; set; }
        public int BidVolume7 { get; set; }
        public int BidVolume8 { get; set; }
        public int BidVolume9 { get; set; }
        public long BuyCount { get; set; }
        public string CallPut { get; set; }
        /// <summary>
        /// Change has its own ChangeString, but ChangePercentString has no raw long beside it, so
        /// the percent exists here only as text.
        /// </summary>
        public long Change { get; set; }
        public string ChangePercentString { get; set; }
        public string ChangeString { get; set; }
        /// <summary>
        /// OpenTime, CloseTime, FilledTime and the date fields BeginDate, EndDate, ExpiryDate,
        /// TradeDate and YTradeDate are int, while PreciseTime is long. Only FilledTime and
        /// TradeDate have a display string.
        /// </summary>
        public int CloseTime { get; set; }
        public long ClosingPrice { get; set; }
        public string ClosingPriceString { get; set; }
        public long Delta { get; set; }
        public long Deposit { get; set; }
        public int EndDate { get; set; }
        /// <summary>
        /// Exchange, ExchangeName, Security, SecurityName, SecurityType, Future, Month, CallPut,
        /// OptionStyle, HOT and Underlying are plain text, with no raw value beside them.
        /// </summary>
        public string Exchange { get; set; }
        public string ExchangeName { get; set; }
        public int ExpiryDate { get; set; }
        public int FilledTime { get; set; }
        public string FilledTimeString { get; set; }
        public long FirstDerivedAsk { get; set; }
        public long FirstDerivedAskVolume { get; set; }
        public long FirstDerivedBid { get; set; }
        public long FirstDerivedBidVolume { get; set; }
        public long FlagOfBuySell { get; set; }
        public string Future { get; set; }
        public long Gamma { get; set; }
        public long HighPrice { get; set; }
        public string HighPriceString { get; set; }
        public string HOT { get; set; }
        /// <summary>
        /// Level2Ask to Level2Ask9 and Level2Bid to Level2Bid9 are ten long slots per side, with no
        /// volumes and no display strings.
        /// </summary>
        public long Level2Ask { get; set; }
        public long Level2Ask1 { get; set; }
        public long Level2Ask2 { get; set; }
        public long Level2Ask3 { get; set; }
        public long Level2Ask4 { get; set; }
        public long Level2Ask5 { get; set; }
        public long Level2Ask6 { get; set; }
        public long Level2Ask7 { get; set; }
        public long Level2Ask8 { get; set; }
        public long Level2Ask9 { get; set; }
        public long Level2Bid { get; set; }
        public long Level2Bid1 { get; set; }
        public long Level2Bid2 { get; set; }
        public long Level2Bid3 { get; set; }
        public long Level2Bid4 { get; set; }
        public long Level2Bid5 { get; set; }
        public long Level2Bid6 { get; set; }
        public long Level2Bid7 { get; set; }
        public long Level2Bid8 { get; set; }
        public long Level2Bid9 { get; set; }
        public long LowerLimitPrice { get; set; }
        public string LowerLimitPriceString { get; set; }
        public long LowPrice { get; set; }
        public string LowPriceString { get; set; }
        public long MidPrice { get; set; }
        public string MidPriceString { get; set; }
        public string Month { get; set; }
        public long OpeningPrice { get; set; }
        public string OpeningPriceString { get; set; }
        public long OpenInterest { get; set; }
        public int OpenTime { get; set; }
        public string OptionStyle { get; set; }
        public long PreciseTime { get; set; }
        public long ReferencePrice { get; set; }
        public string ReferencePriceString { get; set; }
        public long Rho { get; set; }
        public string Security { get; set; }
        public string SecurityName { get; set; }
        public string SecurityType { get; set; }
        public long SellCount { get; set; }
        public long SetPRIADJ { get; set; }
        public long SettlementPrice { get; set; }
        public string SettlementPriceString { get; set; }
        /// <summary>
        /// SimPrice has a display string, while SimChange and SimVolume carry only the raw long.
        /// </summary>
        public long SimChange { get; set; }
        public long SimPrice { get; set; }
        public string SimPriceString { get; set; }
        public long SimVolume { get; set; }
        public long StrikePrice { get; set; }
        public string StrikePriceString { get; set; }
        /// <summary>
        /// Theory has TheoryString, but Delta, Gamma, Theta, Vega, Rho and TimeValue have no
        /// string, so their display text is not carried in this class.
        /// </summary>
        public long Theory { get; set; }
        public string TheoryString { get; set; }
        public long Theta { get; set; }
        public long TickSize { get; set; }
        public string TickSizeString { get; set; }
        public long TimeValue { get; set; }
        public long TotalAskCount { get; set; }
        public long TotalAskVolume { get; set; }
        public long TotalBidCount { get; set; }
        public long TotalBidVolume { get; set; }
        public int TradeDate { get; set; }
        public string TradeDateString { get; set; }
        public int TradeQuantity { get; set; }
        public long TradeStatus { get; set; }
        public string TradeStatusString { get; set; }
        /// <summary>
        /// TradeSymbol is text kept apart from Symbol, and the constructor does not set it.
        /// </summary>
        public string TradeSymbol { get; set; }
        public long TradeVolume { get; set; }
        public string TradeVolumeString { get; set; }
        public long TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
        public string Underlying { get; set; }
        public long UpperLimitPrice { get; set; }
        public string UpperLimitPriceString { get; set; }
        public long Vega { get; set; }
        public long Volume { get; set; }
        public long YClosedPrice { get; set; }
        public string YClosedPriceString { get; set; }
        public long YOpenInterest { get; set; }
        public int YTradeDate { get; set; }
        public long YTradeVolume { get; set; }
        public string YTradeVolumeString { get; set; }
    }
}
