// Stands in for the trading server's client library TCQuoteWrapperAPILib (a COM library not served here):
// written from this program's callers. Prices are scaled integers as the server sends them;
// long.MinValue stands for "no value", which the callers test for.
using System.Collections.Generic;

namespace TCQuoteWrapperAPILib
{
    /// <summary>What every pushed quote carries; the three kinds below add their own fields.</summary>
    public abstract class QuoteDataBase
    {
        public string Symbol { get; set; }
        public string Exchange { get; set; }
        public string ExchangeName { get; set; }
        public string Security { get; set; }
        public string SecurityName { get; set; }
        public string SecurityType { get; set; }
        public int FlagOfBuySell { get; set; }
        public int TradeDate { get; set; }
        public int OpenTime { get; set; }
        public int CloseTime { get; set; }
        public int FilledTime { get; set; }
        public int PreciseTime { get; set; }
        public long TradingPrice { get; set; }
        public long Change { get; set; }
        public long ReferencePrice { get; set; }
        public long YClosedPrice { get; set; }
        public long OpeningPrice { get; set; }
        public long HighPrice { get; set; }
        public long LowPrice { get; set; }
        public long ClosingPrice { get; set; }
        public long UpperLimitPrice { get; set; }
        public long LowerLimitPrice { get; set; }
        public long Bid { get; set; }
        public long Bid1 { get; set; }
        public long Bid2 { get; set; }
        public long Bid3 { get; set; }
        public long Bid4 { get; set; }
        public long Bid5 { get; set; }
        public long Bid6 { get; set; }
        public long Bid7 { get; set; }
        public long Bid8 { get; set; }
        public long Bid9 { get; set; }
        public long Ask { get; set; }
        public long Ask1 { get; set; }
        public long Ask2 { get; set; }
        public long Ask3 { get; set; }
        public long Ask4 { get; set; }
        public long Ask5 { get; set; }
        public long Ask6 { get; set; }
        public long Ask7 { get; set; }
        public long Ask8 { get; set; }
        public long Ask9 { get; set; }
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
        public int BidSize { get; set; }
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
        public int AskSize { get; set; }
        public int TradeQuantity { get; set; }
        public int TotalBidCount { get; set; }
        public int TotalAskCount { get; set; }
        public long TradeVolume { get; set; }
        public long YTradeVolume { get; set; }
        public long TotalBidVolume { get; set; }
        public long TotalAskVolume { get; set; }

        /// <summary>Fields that have no property, by index and by name, as the server fills them.</summary>
        public Dictionary<int, long> Values { get; } = new Dictionary<int, long>();
        public Dictionary<string, string> StringItems { get; } = new Dictionary<string, string>();

        public long GetValueFromIndex(int index) => Values.TryGetValue(index, out var v) ? v : long.MinValue;
        public string GetStringItem(string name) => StringItems.TryGetValue(name, out var v) ? v : "";
    }

    /// <summary>Quote of a stock (OnQuoteData symbol type 1).</summary>
    public class QuoteDataStock : QuoteDataBase
    {
    }

    /// <summary>Fields that futures and options share.</summary>
    public abstract class QuoteDataDerivative : QuoteDataBase
    {
        public string Month { get; set; }
        public int BeginDate { get; set; }
        public int EndDate { get; set; }
        public int ExpiryDate { get; set; }
        public int YTradeDate { get; set; }
        public int BestBidVolume { get; set; }
        public int BestAskVolume { get; set; }
        public int FirstDerivedBidVolume { get; set; }
        public int FirstDerivedAskVolume { get; set; }
        public int BuyCount { get; set; }
        public int SellCount { get; set; }
        public int OpenInterest { get; set; }
        public int YOpenInterest { get; set; }
        public long BestBid { get; set; }
        public long BestAsk { get; set; }
        public long FirstDerivedBid { get; set; }
        public long FirstDerivedAsk { get; set; }
        public long SettlementPrice { get; set; }
        public long TickSize { get; set; }
        public long Deposit { get; set; }
    }

    /// <summary>Quote of a future (symbol type 2).</summary>
    public class QuoteDataFuture : QuoteDataDerivative
    {
    }

    /// <summary>Quote of an option (symbol type 3).</summary>
    public class QuoteDataOption : QuoteDataDerivative
    {
        public string CallPut { get; set; }
        public string Future { get; set; }
        public string OptionStyle { get; set; }
        public string Underlying { get; set; }
        public string TradeSymbol { get; set; }
        public long StrikePrice { get; set; }
        public long Theory { get; set; }
        public long TimeValue { get; set; }
        public long Delta { get; set; }
        public long Gamma { get; set; }
        public long Theta { get; set; }
        public long Vega { get; set; }
        public long Rho { get; set; }
        public long AskImpliedVolatility { get; set; }
        public long BidImpliedVolatility { get; set; }
        public long SetPRIADJ { get; set; }
    }

    /// <summary>Greeks of an option (OnQuoteData data type 6).</summary>
    public class OptionGreeks
    {
        public string Symbol { get; set; }
        public string GreeksType { get; set; }
        public string UnderlyingAsset { get; set; }
        public int PreciseTime { get; set; }
        public int OI { get; set; }
        public int PreOI { get; set; }
        public int UndOI { get; set; }
        public long Bid { get; set; }
        public long Ask { get; set; }
        public long Last { get; set; }
        public long Vol { get; set; }
        public long UndVol { get; set; }
        public long TheoVal { get; set; }
        public long ImpVol { get; set; }
        public long PreImpVol { get; set; }
        public long BIV { get; set; }
        public long SIV { get; set; }
        public long Delta { get; set; }
        public long Gamma { get; set; }
        public long Theta { get; set; }
        public long Vega { get; set; }
        public long Rho { get; set; }
        public long IntVal { get; set; }
        public long ExtVal { get; set; }
        public long Margin { get; set; }
        public long VIX { get; set; }
        public long HV_W4 { get; set; }
        public long HV_W8 { get; set; }
        public long HV_W13 { get; set; }
        public long HV_W26 { get; set; }
        public long HV_W52 { get; set; }

        public Dictionary<int, long> Values { get; } = new Dictionary<int, long>();
        public Dictionary<string, long> GreeksValues { get; } = new Dictionary<string, long>();
        public Dictionary<string, string> GreeksStrings { get; } = new Dictionary<string, string>();

        public long GetValueFromIndex(int index) => Values.TryGetValue(index, out var v) ? v : long.MinValue;
        public long GetGreeksValue(string name) => GreeksValues.TryGetValue(name, out var v) ? v : long.MinValue;
        public string GetGreeksString(string name) => GreeksStrings.TryGetValue(name, out var v) ? v : "";
    }

    /// <summary>User-defined quote (data type 7): values by index.</summary>
    public class UsedefQuote
    {
        public Dictionary<int, long> Values { get; } = new Dictionary<int, long>();
        public Dictionary<int, string> Strings { get; } = new Dictionary<int, string>();

        public long GetValueFromIndex(int index) => Values.TryGetValue(index, out var v) ? v : long.MinValue;
        public string GetStringFromIndex(int index) => Strings.TryGetValue(index, out var v) ? v : "";
    }

    /// <summary>A history series for one symbol and time range; its items are copied out by GetItem.</summary>
    public abstract class QuoteSeries<TItem> where TItem : class
    {
        public string Symbol { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public List<TItem> Items { get; } = new List<TItem>();
        public int ItemCount => Items.Count;
    }

    /// <summary>Ticks (data types 2, 10 and 700).</summary>
    public class TimeAndSales : QuoteSeries<TimeAndSalesItem>
    {
        public void GetItem(int index, TimeAndSalesItem item)
        {
            var src = Items[index];
            item.ItemIndex = src.ItemIndex; item.Date = src.Date; item.FilledTime = src.FilledTime;
            item.TradingPrice = src.TradingPrice; item.Bid = src.Bid; item.Ask = src.Ask;
            item.TradeQuantity = src.TradeQuantity; item.TradeVolume = src.TradeVolume;
            item.Values.Clear();
            foreach (var kv in src.Values) item.Values[kv.Key] = kv.Value;
        }
    }

    public class TimeAndSalesItem
    {
        public int ItemIndex { get; set; }
        public int Date { get; set; }
        public int FilledTime { get; set; }
        public long TradingPrice { get; set; }
        public long Bid { get; set; }
        public long Ask { get; set; }
        public int TradeQuantity { get; set; }
        public long TradeVolume { get; set; }
        public Dictionary<string, long> Values { get; } = new Dictionary<string, long>();

        public long GetItemValue(string name) => Values.TryGetValue(name, out var v) ? v : long.MinValue;
    }

    /// <summary>Volume by price (data type 3).</summary>
    public class PriceByVolume : QuoteSeries<object>
    {
    }

    /// <summary>Bars (data types 4, 5 and 9).</summary>
    public class TechanicalAnalysis : QuoteSeries<TechanicalAnalysisItem>
    {
        public void GetItem(int index, TechanicalAnalysisItem item)
        {
            var src = Items[index];
            item.ItemIndex = src.ItemIndex; item.Date = src.Date; item.Time = src.Time;
            item.Open = src.Open; item.High = src.High; item.Low = src.Low; item.Close = src.Close;
            item.Volume = src.Volume; item.UpTick = src.UpTick; item.DownTick = src.DownTick;
            item.UpVolume = src.UpVolume; item.DownVolume = src.DownVolume; item.UnchVolume = src.UnchVolume;
            item.Values.Clear();
            foreach (var kv in src.Values) item.Values[kv.Key] = kv.Value;
        }
    }

    public class TechanicalAnalysisItem
    {
        public int ItemIndex { get; set; }
        public int Date { get; set; }
        public int Time { get; set; }
        public long Open { get; set; }
        public long High { get; set; }
        public long Low { get; set; }
        public long Close { get; set; }
        public long Volume { get; set; }
        public int UpTick { get; set; }
        public int DownTick { get; set; }
        public long UpVolume { get; set; }
        public long DownVolume { get; set; }
        public long UnchVolume { get; set; }
        public Dictionary<string, long> Values { get; } = new Dictionary<string, long>();

        public long GetOptValue(string name) => Values.TryGetValue(name, out var v) ? v : long.MinValue;
    }
}
