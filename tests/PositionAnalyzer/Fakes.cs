/*
 * Implements the order, quote, symbol info and session service interfaces for view model tests,
 * giving behaviour only to the members those tests rely on. The order service appends position
 * query ids and simulated positions to public lists. The quote service accepts subscribe and
 * unsubscribe calls without effect and exposes settable callbacks that tests can inspect or
 * invoke. The symbol service answers from two public dictionaries, and the session service builds
 * a week from two dates. Every other method throws NotSupportedException, so a path that reaches
 * an unexpected member fails at once instead of getting a silent empty answer.
 */
using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Services.Enum;

namespace Client.Tests.PositionAnalyzer
{
    /// <summary>
    /// Services for the position and option views (034, 046), kept to what they ask: the order
    /// service records position queries and simulated positions, whose answers the tests fire on
    /// its events as the server would; the quote service takes subscriptions; the symbol service
    /// answers from the symbols it is given.
    /// </summary>
    internal static class Fakes
    {
        /// <summary>
        /// Records two kinds of call in public lists so tests can assert what was requested. The
        /// callback properties are plain auto-properties that the code under test assigns and that
        /// tests can invoke to play the server's answers.
        /// </summary>
        internal sealed class OrderService : IOrderService
        {
            /// <summary>
            /// Only the txid of each position query is kept, in call order; exchange, broker,
            /// account and symbols are dropped.
            /// </summary>
            public readonly List<string> PositionQueries = new List<string>();
            /// <summary>
            /// Each SetSimPosition call adds a (symbol, quantity) pair; the Param string is
            /// dropped, so tests cannot check it.
            /// </summary>
            public readonly List<Tuple<string, int>> SimPositions = new List<Tuple<string, int>>();

            public void QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid) => PositionQueries.Add(txid);
            public void SetSimPosition(string Symbol, int Qty, string Param) => SimPositions.Add(Tuple.Create(Symbol, Qty));
            /// <summary>
            /// Does nothing and fires no callback; a test that wants a query result invokes
            /// OnQuerySimPosition itself.
            /// </summary>
            public void QuerySimPosition() { }

            /// <summary>
            /// None of the callbacks below has any logic: whatever delegate the code under test
            /// assigns is kept, and nothing in this class ever invokes it.
            /// </summary>
            public Action<bool> OnInitialized { get; set; }
            public Action OnAccountUpdate { get; set; }
            public Action<string, string, string, List<string>> OnPositionRemove { get; set; }
            public Action<string, string, string, List<string>> OnGrpAcctPositionRemove { get; set; }
            public Action<Position, string, bool> OnPosition { get; set; }
            public Action<Position, string, bool> OnGrpAcctPosition { get; set; }
            public Action<BalanceMargin, string, bool> OnBalanceMargin { get; set; }
            public Action<HedgePool, string, bool> OnHedgePool { get; set; }
            public Action<ExecutionReport, string, bool> OnExecutionReport { get; set; }
            public Action<ExecutionReport, string, bool> OnQueryExecutionReport { get; set; }
            public Action<FilledReport, string, bool> OnFilledReport { get; set; }
            /// <summary>
            /// SetSimPosition does not raise OnSimPosition, so recording a position and answering
            /// it are separate steps in a test.
            /// </summary>
            public Action<SimPosition, bool> OnSimPosition { get; set; }
            public Action<List<SimPosition>> OnQuerySimPosition { get; set; }
            public Action<List<Portfolio>> OnPortfolioUpdate { get; set; }
            public Action<string, string, string> OnError { get; set; }
            public Action OnReportReset { get; set; }
            public Action<string, string, string, int, int> OnWorgingOrderQty { get; set; }
            public Action<StrategyReport, string, bool> OnStrategyReport { get; set; }
            public Action<StrategyReport, string, bool> OnQueryStrategyReport { get; set; }
            /// <summary>
            /// From here on every method throws NotSupportedException, so a test fails at once if
            /// the code under test starts sending orders or running other queries.
            /// </summary>
            public string GetAccountKey(TradingAccount account) => throw new NotSupportedException();
            public void QueryExecutionReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid) => throw new NotSupportedException();
            public void QueryActiveReports(string exchange, SymbolType symbolType, string brokerId, string accountId, HashSet<string> symbols, string txid, Action<HashSet<ExecutionReport>> callback) => throw new NotSupportedException();
            public void QueryFilledReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid, Action<List<FilledReport>> callback) => throw new NotSupportedException();
            /// <summary>
            /// This overload, with bFromServer, throws; only the five-parameter QueryPosition above
            /// records anything.
            /// </summary>
            public void QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid, bool bFromServer) => throw new NotSupportedException();
            public void QueryGrpAcctPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid) => throw new NotSupportedException();
            public void QueryMargin(string brokerId, string accountId, string txid) => throw new NotSupportedException();
            public void QueryWorkingOrderQty(string txid) => throw new NotSupportedException();
            public void QueryStrategyReport(string StrategyGuid, string OrderGuid, string txid) => throw new NotSupportedException();
            public void QueryMargin(string brokerId, string accountId, string txid, Action<BalanceMargin> callback) => throw new NotSupportedException();
            public void QueryHedgePool(string brokerId, string accountId, string txid) => throw new NotSupportedException();
            public void QueryPortfolio(string txid, Action<List<Portfolio>> callback) => throw new NotSupportedException();
            /// <summary>
            /// Both GetTradingAccount overloads throw, including the one with an optional argument,
            /// so any account lookup fails.
            /// </summary>
            public List<TradingAccount> GetTradingAccount(bool SingleExchangeMode = true) => throw new NotSupportedException();
            public List<TradingAccount> GetTradingAccount() => throw new NotSupportedException();
            /// <summary>
            /// SendOrder throws, so no order can be placed through this service.
            /// </summary>
            public void SendOrder(OrderData ordData) => throw new NotSupportedException();
            public void CancelLastOne(string brokerID, string account, string symbol) => throw new NotSupportedException();
            public void CancelAllOrders(string brokerID, string account, string symbol) => throw new NotSupportedException();
            public void CloseAllPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null) => throw new NotSupportedException();
            public void CloseNetPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null) => throw new NotSupportedException();
            public void CloseNetPositionByPercent(string brokerID, string account, string symbol, decimal percent, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null) => throw new NotSupportedException();
            public void CloseNetPositionByQty(string brokerID, string account, string symbol, int qty, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null) => throw new NotSupportedException();
            public void ReverseNetPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null) => throw new NotSupportedException();
            public int QtyOfCloseNetPositionByPercent(string brokerID, string account, string symbol, decimal percent, Position pos = null) => throw new NotSupportedException();
            public void ChangeOrderAction(OrderData ord, int Action) => throw new NotSupportedException();
            public void CancelOrder(string reportId) => throw new NotSupportedException();
            public void ChangeMarketOrder(OrderData ord) => throw new NotSupportedException();
            public void NewExtendOrder(ExtendOrder ord) => throw new NotSupportedException();
            public void StopExtendOrder(string ReportID) => throw new NotSupportedException();
            public void DeleteExtendOrder(string ReportID) => throw new NotSupportedException();
            public void ActiveExtendOrder(string ReportID) => throw new NotSupportedException();
            /// <summary>
            /// Initialize throws too, so the code under test cannot initialize this service itself.
            /// </summary>
            public void Initialize() => throw new NotSupportedException();
            public void GeneralQuery(int index, String queryName, String queryParam, int lContentEncodeType, String acctMask) => throw new NotSupportedException();
            /// <summary>
            /// Both price display conversions throw.
            /// </summary>
            public string TCoreConvertToDisplay(string symbolkey, long lng, int digit) => throw new NotSupportedException();
            public string TCoreConvertToDisplay(string symbolkey, decimal price, int digit) => throw new NotSupportedException();
            public List<string> GetSubOrderReportID(string ReportID) => throw new NotSupportedException();
            public void ReplaceOrder(int replaceExecType, string report_id, int qty, string symbol, decimal price, decimal stop_price) => throw new NotSupportedException();
            public string GetTradePreferenceSetting(string symbol, string key) => throw new NotSupportedException();
            public int GetTradeDate(string symbol, int date, int time, int n) => throw new NotSupportedException();
            public void CancelStrategyOrder(string strategyGuid, string orderGuid, string symbol) => throw new NotSupportedException();
            public void ChaseStrategyOrder(string strategyGuid, string orderGuid, string symbol, int tick) => throw new NotSupportedException();
            public void ResendStrategyOrder(string strategyGuid, string orderGuid, string symbol, OrderData od = null) => throw new NotSupportedException();
        }

        /// <summary>Subscriptions are taken; the tests push no quotes.</summary>
        internal sealed class QuoteService : IQuoteService
        {
            /// <summary>
            /// The callbacks are plain auto-properties, so a subscriber's += stores the combined
            /// delegate and -= removes it, leaving null once the last one goes. ChartManagerTests
            /// counts OnGreeksData's invocation list for that reason.
            /// </summary>
            public Action<string, QuoteData> OnQuoteData { get; set; }
            public Action<string, GreeksData> OnGreeksData { get; set; }
            public Action<string, UserDefineData> OnUserDefineData { get; set; }
            public Action<string, int, int, int> On1SecData { get; set; }
            public Action<string, int, int, int> OnMatchListData { get; set; }
            public Action<string, int, int, int> OnPriceListData { get; set; }
            public Action<string, int, int, int> OnMinKData { get; set; }
            public Action<string,int,int,int> OnDayKData { get; set; }
            public Action<string, int, int, int> OnVolData { get; set; }
            public Action<string, int, int, int> OnHistoryTickData { get; set; }
            public Action OnInitialized { get; set; }
            public Action<string> OnSubSecurityClear { get; set; }
            public Action<string, int, string, object> OnSetTopic { get; set; }
            /// <summary>
            /// Initialize throws, as the order service's does.
            /// </summary>
            public void Initialize() => throw new NotSupportedException();
            /// <summary>
            /// SubSymbol and UnSubSymbol accept any symbol and keep no record, so tests cannot tell
            /// which symbols were subscribed.
            /// </summary>
            public void SubSymbol(string Symbol) { }
            public void UnSubSymbol(string Symbol) { }
            public void SubUserDefine(string Symbol, string ExtParam) => throw new NotSupportedException();
            public void UnSubUserDefine(string Symbol, string ExtParam) => throw new NotSupportedException();
            /// <summary>
            /// SubGreeks and UnSubGreeks likewise do nothing, whatever GreeksType is passed.
            /// </summary>
            public void SubGreeks(string Symbol, string GreeksType = "") { }
            public void UnSubGreeks(string Symbol, string GreeksType = "") { }
            /// <summary>
            /// Every time-ranged subscription and every data getter below throws, so only live
            /// quote and Greeks subscriptions are served.
            /// </summary>
            public void Sub1Sec(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSub1Sec(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubMatchList(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubMatchList(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubPriceList(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubPriceList(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubMinK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubMinK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubDayK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubDayK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubVolK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void UnSubVolK(string Symbol, int StartTime, int EndTime) => throw new NotSupportedException();
            public void SubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "") => throw new NotSupportedException();
            public void UnSubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "") => throw new NotSupportedException();
            public bool IsHoliday(string strDate, string strSymbol) => throw new NotSupportedException();
            public string GetSymbolClassifications(string Classify, string Exchange, string Symbol, string Month, string CallPut) => throw new NotSupportedException();
            public string GetProductCurrency(string Symbol) => throw new NotSupportedException();
            public string GetCurrencyExchangeRate(string Currency) => throw new NotSupportedException();
            public string GetExpirationDate(string Symbol) => throw new NotSupportedException();
            public void DoSomething(int FuncType, int Param1, string Param2, object Param3) => throw new NotSupportedException();
            public SecData Get1SecData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public MatchListData GetMatchListData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public PriceListData GetPriceListData(string Symbol, int StartTime, int EndTime, int Index1, int Index2) => throw new NotSupportedException();
            public MinKData GetMinKData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public DayKData GetDayKData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public VolData GetVolData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public HistoryTickData GetHistoryTickData(string Symbol, int StartTime, int EndTime, int Index) => throw new NotSupportedException();
            public string TCoreConvertToDisplay(string Symbol, long Price) => throw new NotSupportedException();
            /// <summary>
            /// Topic calls throw as well.
            /// </summary>
            public void TopicSub(string Topic) => throw new NotSupportedException();
            public void TopicUnsub(string Topic) => throw new NotSupportedException();
            public void TopicPublish(string Topic, int Param1, string Param2) => throw new NotSupportedException();
        }

        /// <summary>
        /// Answers only from the two public dictionaries that a test fills; other lookups give
        /// fixed values or throw.
        /// </summary>
        internal sealed class SymbolInfoService : ISymbolInfoService
        {
            /// <summary>
            /// Keyed by the full symbol string; a missing symbol gives null from GetSymbolInfo
            /// rather than an exception.
            /// </summary>
            public readonly Dictionary<string, SymbolInfoBase> Symbols = new Dictionary<string, SymbolInfoBase>();
            /// <summary>
            /// A missing symbol gives new DateTime(), which equals DateTime.MinValue, from
            /// GetExpirationDateByDateTime.
            /// </summary>
            public readonly Dictionary<string, DateTime> Expiries = new Dictionary<string, DateTime>();

            public SymbolInfoBase GetSymbolInfo(string symbol) => Symbols.TryGetValue(symbol, out SymbolInfoBase info) ? info : null;
            public DateTime GetExpirationDateByDateTime(string symbol) => Expiries.TryGetValue(symbol, out DateTime date) ? date : new DateTime();
            /// <summary>
            /// GetUnderlying gives an empty string and GetTickSize gives zero for every symbol,
            /// whether or not it is in Symbols.
            /// </summary>
            public string GetUnderlying(string symbol) => "";
            public decimal GetTickSize(string symbol) => 0;

            /// <summary>
            /// Event accessors with empty bodies discard every handler, so ServiceReady and
            /// SymbolInfoUpdate never fire; the service instead reports itself ready from the
            /// start.
            /// </summary>
            public event Action ServiceReady { add { } remove { } }
            public event Action SymbolInfoUpdate { add { } remove { } }
            public bool IsSymbolInfoServiceReady => true;
            public List<ExchangeInfo> GetAllExchangeInfos() => throw new NotSupportedException();
            public List<ExchangeInfo> GetExchangeInfos(SymbolType symbolType) => throw new NotSupportedException();
            public List<ClassTypeInfo> GetAllClassInfos() => throw new NotSupportedException();
            public List<ClassTypeInfo> GetClassInfos(SymbolType symbolType) => throw new NotSupportedException();
            /// <summary>
            /// The string form of GetExpirationDate throws, unlike GetExpirationDateByDateTime
            /// above.
            /// </summary>
            public string GetExpirationDate(string symbol) => throw new NotSupportedException();
            public string GetUnderlyingF(string symbol) => throw new NotSupportedException();
            public ClassTypeInfo GetClassTypeInfo(string exchangeCode, string classTypeInfoCode, string symbolType) => throw new NotSupportedException();
            public SymbolLookupStruct SymbolLookup(int pageIndex, int getCount, string filterString) => throw new NotSupportedException();
            public decimal GetFactor(string symbol) => throw new NotSupportedException();
            public string GetADJ(string symbol) => throw new NotSupportedException();
            public bool IsHot(SymbolInfoBase symbolInfoBase) => throw new NotSupportedException();
        }

        /// <summary>Every symbol's week has no sessions: never in session.</summary>
        internal sealed class Sessions : BrabeZoSessionService
        {
            /// <summary>
            /// Each call builds a new WeekTradingSession from today's date to seven days later;
            /// nothing else is added to it here.
            /// </summary>
            public WeekTradingSession GetTradingSession(string symbol) => new WeekTradingSession(DateTime.Today, DateTime.Today.AddDays(7));
            /// <summary>
            /// The other three overloads throw, so only lookup by symbol string is served.
            /// </summary>
            public WeekTradingSession GetTradingSession(SymbolInfoBase symbolInfoBase) => throw new NotSupportedException();
            public WeekTradingSession GetTradingSession(string symbol, DateTime dateTime) => throw new NotSupportedException();
            public WeekTradingSession GetTradingSession(SymbolInfoBase symbolInfoBase, DateTime dateTime) => throw new NotSupportedException();
        }
    }
}
