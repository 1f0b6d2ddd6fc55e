/*
 * Contract for an order and account service. Query methods return void, so their results come back
 * through the settable Action properties or, on some overloads, a callback argument.
 * Account-scoped calls identify an account by broker ID and account ID, often together with
 * exchange, symbol type or a set of symbols. Orders go in through SendOrder and the cancel, close,
 * reverse, replace and extend-order methods. Strategy orders are addressed by strategy GUID and
 * order GUID. Initialize sits beside OnInitialized, which reports a bool.
 */
using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Services.Enum;

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IOrderService
    {
        #region Properties

        /// <summary>
        /// These callbacks are properties with get and set, so plain assignment replaces any
        /// earlier handler, while += reads the value, combines the delegates and sets the result.
        /// </summary>
        Action<bool>                                                      OnInitialized { get; set; }
                
        Action                                                            OnAccountUpdate { get; set; }
                
        /// <summary>
        /// Takes three strings and a List&lt;string&gt;; OnGrpAcctPositionRemove has exactly the
        /// same shape.
        /// </summary>
        Action<string, string, string, List<string>>                      OnPositionRemove { get; set; }

        Action<string, string, string, List<string>>                      OnGrpAcctPositionRemove { get; set; }

        /// <summary>
        /// The Position, BalanceMargin, HedgePool, ExecutionReport, FilledReport and StrategyReport
        /// callbacks all share the shape (item, string, bool).
        /// </summary>
        Action<Position, string, bool>                                    OnPosition { get; set; }

        Action<Position, string, bool>                                    OnGrpAcctPosition { get; set; }

        Action<BalanceMargin, string, bool>                               OnBalanceMargin { get; set; }

        Action<HedgePool, string, bool>                                   OnHedgePool { get; set; }

        /// <summary>
        /// Live and query deliveries are separate properties, so code that wants both must set
        /// OnExecutionReport and OnQueryExecutionReport.
        /// </summary>
        Action<ExecutionReport, string, bool>                             OnExecutionReport { get; set; }

        Action<ExecutionReport, string, bool>                             OnQueryExecutionReport { get; set; }

        Action<FilledReport, string, bool>                                OnFilledReport { get; set; }

        /// <summary>
        /// Simulated positions arrive one at a time with a bool here, and as a whole list through
        /// OnQuerySimPosition.
        /// </summary>
        Action<SimPosition, bool>                                         OnSimPosition { get; set; }

        Action<List<SimPosition>>                                         OnQuerySimPosition { get; set; }

        Action<List<Portfolio>>                                           OnPortfolioUpdate { get; set; }

        Action<string, string, string>                                    OnError { get; set; }

        Action                                                            OnReportReset { get; set; }

        /// <summary>
        /// Takes three strings and two ints.
        /// </summary>
        Action<string, string, string, int, int>                          OnWorgingOrderQty { get; set; }

        Action<StrategyReport, string, bool>                              OnStrategyReport { get; set; }

        Action<StrategyReport, string, bool>                              OnQueryStrategyReport { get; set; }

        #endregion

        #region Public Methods

        string                                                            GetAccountKey(TradingAccount account);

        /// <summary>
        /// Every Query method except QuerySimPosition takes a txid string.
        /// </summary>
        void                                                              QueryExecutionReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid);

        /// <summary>
        /// Unlike QueryExecutionReport, this takes a symbol filter and hands results to a callback
        /// as a HashSet, so reports that are equal under ExecutionReport's equality appear once.
        /// </summary>
        void                                                              QueryActiveReports(string exchange, SymbolType symbolType, string brokerId, string accountId, HashSet<string> symbols, string txid, Action<HashSet<ExecutionReport>> callback);

        void                                                              QueryFilledReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid, Action<List<FilledReport>> callback);

        /// <summary>
        /// This five-argument overload omits bFromServer; the six-argument one below lets the
        /// caller pass it.
        /// </summary>
        void                                                              QueryPosition(string exchange,  string brokerId, string accountId, HashSet<string> symbols, string txid);

        void                                                              QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid, bool bFromServer);

        void                                                              QueryGrpAcctPosition(string exchange,  string brokerId, string accountId, HashSet<string> symbols, string txid);

        /// <summary>
        /// QueryMargin also has an overload that delivers one BalanceMargin to a callback.
        /// </summary>
        void                                                              QueryMargin(string brokerId, string accountId, string txid);

        void                                                              QueryWorkingOrderQty(string txid);

        void                                                              QueryStrategyReport(string StrategyGuid, string OrderGuid, string txid);

        void                                                              QueryMargin(string brokerId, string accountId, string txid, Action<BalanceMargin> callback);

        void                                                              QueryHedgePool(string brokerId, string accountId, string txid);

        void                                                              QueryPortfolio(string txid, Action<List<Portfolio>> callback);

        /// <summary>
        /// For GetTradingAccount(), C# picks the parameterless overload below, because a candidate
        /// that needs no default arguments filled in is preferred. This one runs only when a bool
        /// is passed.
        /// </summary>
        List<TradingAccount>                                              GetTradingAccount(bool SingleExchangeMode = true);

        List<TradingAccount>                                              GetTradingAccount();

        void                                                              SendOrder(OrderData ordData);

        //close positions by different browse rule
        void                                                              CancelLastOne(string brokerID, string account, string symbol);

        void                                                              CancelAllOrders(string brokerID, string account, string symbol);

        /// <summary>
        /// The close and reverse methods default orderType to OrderType.Undefined, timeInForce to
        /// TimeInForce.None and objParam to null, so callers may pass only broker, account and
        /// symbol.
        /// </summary>
        void                                                              CloseAllPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null);

        void                                                              CloseNetPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null);

        /// <summary>
        /// percent is a decimal; QtyOfCloseNetPositionByPercent takes the same inputs plus an
        /// optional Position and returns the int quantity.
        /// </summary>
        void                                                              CloseNetPositionByPercent(string brokerID, string account, string symbol, decimal percent, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null);

        /// <summary>
        /// qty is an int count, an alternative to the decimal percent of CloseNetPositionByPercent.
        /// </summary>
        void                                                              CloseNetPositionByQty(string brokerID, string account, string symbol, int qty, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null);

        void                                                              ReverseNetPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null);

        int                                                               QtyOfCloseNetPositionByPercent(string brokerID, string account, string symbol, decimal percent, Position pos = null);

        void                                                              ChangeOrderAction(OrderData ord, int Action);

        /// <summary>
        /// Cancels one order by its report ID string, whereas CancelLastOne and CancelAllOrders
        /// take broker, account and symbol.
        /// </summary>
        void                                                              CancelOrder(string reportId);

        //extend orders
        void                                                              ChangeMarketOrder(OrderData ord);
        /// <summary>
        /// Extended orders are created from an ExtendOrder, then stopped, deleted or activated by
        /// ReportID string.
        /// </summary>
        void                                                              NewExtendOrder(ExtendOrder ord);
        void                                                              StopExtendOrder(string ReportID);
        void                                                              DeleteExtendOrder(string ReportID);
        void                                                              ActiveExtendOrder(string ReportID);

        void                                                              Initialize();
        
        void                                                              SetSimPosition(string Symbol, int Qty, string Param);

        void                                                              QuerySimPosition();

        /// <summary>
        /// A generic query taking an index, a name, a parameter string, an int encoding type and an
        /// account mask; it returns void and takes no callback.
        /// </summary>
        void                                                              GeneralQuery(int index, String queryName, String queryParam, int lContentEncodeType, String acctMask);

        /// <summary>
        /// Converts a long or a decimal price with a digit count; IQuoteService's version takes a
        /// long and no digit count.
        /// </summary>
        string                                                            TCoreConvertToDisplay(string symbolkey, long lng, int digit);

        string                                                            TCoreConvertToDisplay(string symbolkey, decimal price, int digit);

        /// <summary>
        /// Returns the report IDs linked to one ReportID as a List of strings.
        /// </summary>
        List<string>                                                      GetSubOrderReportID(string ReportID);

        /// <summary>
        /// replaceExecType is an int code; the call carries a qty plus both a decimal price and a
        /// decimal stop_price.
        /// </summary>
        void                                                              ReplaceOrder(int replaceExecType, string report_id, int qty, string symbol, decimal price, decimal stop_price);

        string                                                            GetTradePreferenceSetting(string symbol, string key);

        int                                                               GetTradeDate(string symbol, int date, int time, int n);

        /// <summary>
        /// Strategy-order calls take strategyGuid, orderGuid and symbol; ChaseStrategyOrder adds an
        /// int tick and ResendStrategyOrder an OrderData that defaults to null.
        /// </summary>
        void                                                              CancelStrategyOrder(string strategyGuid, string orderGuid, string symbol);

        void                                                              ChaseStrategyOrder(string strategyGuid, string orderGuid, string symbol, int tick);

        void                                                              ResendStrategyOrder(string strategyGuid, string orderGuid, string symbol, OrderData od = null);

        #endregion
    }
}
