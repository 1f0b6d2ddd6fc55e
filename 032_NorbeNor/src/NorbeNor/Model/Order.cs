/*
 * Holds one order or execution report as public string properties with no logic, so quantities,
 * prices and flags all stay text that callers must parse.
 */
using NLog;
using Newtonsoft.Json;

namespace NorbeNor.Model
{
    public class Order
    {
        /// <summary>
        /// An explicit empty constructor; every property is null until assigned.
        /// </summary>
        public Order()
        {
        }

        /// <summary>
        /// ReportID, Account, BrokerID, Symbol and OrderID are all unvalidated text; a null in any
        /// of them is possible.
        /// </summary>
        public string ReportID { get; set; }
        public string Account { get; set; }
        public string BrokerID { get; set; }
        public string Symbol { get; set; }
        public string Side { get; set; }
        public string OrderID { get; set; }
        /// <summary>
        /// OriginalQty, OrderQty, CumQty and LeavesQty are separate strings, and nothing here keeps
        /// filled plus remaining equal to ordered.
        /// </summary>
        public string OriginalQty { get; set; }
        public string OrderQty { get; set; }
        public string Price { get; set; }
        public string StopPrice { get; set; }
        public string OrderType { get; set; }
        public string TradeType { get; set; }
        public string ExCode { get; set; }
        public string PositionEffect { get; set; }
        public string DayTrade { get; set; }
        public string TimeInForce { get; set; }
        public string TrailingAmount { get; set; }
        public string TouchCondition { get; set; }
        public string Group { get; set; }
        public string UserKey1 { get; set; }
        public string UserKey2 { get; set; }
        public string CumQty { get; set; }
        public string LeavesQty { get; set; }
        /// <summary>
        /// ExecType and ExecTypeText are set independently, so nothing keeps them consistent with
        /// each other.
        /// </summary>
        public string ExecType { get; set; }
        public string ErrorCode { get; set; }
        public string TriggeredPrice { get; set; }
        public string TransactDate { get; set; }
        public string TransactTime { get; set; }
        public string AvgPrice { get; set; }
        public string ExecTypeText { get; set; }
        public string FilledOrdersCount { get; set; }
        /// <summary>
        /// IsRestoreData is a string rather than a bool, so any text value is accepted.
        /// </summary>
        public string IsRestoreData { get; set; }
        public string HedgeFlag { get; set; }
        public string OrgSource { get; set; }
        public string TradeDate { get; set; }
        public string SetPRIADJ { get; set; }
        public string QryIndex { get; set; }
        public string SecurityType { get; set; }
        public string Strategy { get; set; }
    }
}
