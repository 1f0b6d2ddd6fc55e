// Stands in for the trading server's client library TCTradeWrapperAPILib (a COM library not served here):
// written from this program's callers. Prices and amounts are scaled integers as the server sends
// them; long.MinValue stands for "no value", which the callers test for.
using System.Collections.Generic;

namespace TCTradeWrapperAPILib
{
    /// <summary>An order's report (GetReportData type 0).</summary>
    public class RPTExecutionReport
    {
        public string ReportID { get; set; } = "";
        public string OrderID { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string Account { get; set; } = "";
        public string Group { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string SymbolA { get; set; } = "";
        public string SymbolB { get; set; } = "";
        public string SecurityType { get; set; } = "";
        public string CallPut { get; set; } = "";
        public string Strategy { get; set; } = "";
        public string TouchCondition { get; set; } = "";
        public string ExecTypeText { get; set; } = "";
        public string OrderResult { get; set; } = "";
        public string UserKey1 { get; set; } = "";
        public string UserKey2 { get; set; } = "";
        public string UserKey3 { get; set; } = "";
        public int TrailingAmount { get; set; }
        public int ExecType { get; set; }
        public int ErrorCode { get; set; }
        public int Side { get; set; }
        public int PositionEffect { get; set; }
        public int OrderType { get; set; }
        public int TimeInForce { get; set; }
        public int DayTrade { get; set; }
        public int OrderQty { get; set; }
        public int OriginalQty { get; set; }
        public int CumQty { get; set; }
        public int LeavesQty { get; set; }
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public long Price { get; set; }
        public long StopPrice { get; set; }
        public long AvgPrice { get; set; }
        public long StrikePrice { get; set; }
        public long TriggeredPrice { get; set; }
        public List<string> FilledOrderReportIDs { get; } = new List<string>();
        public int FilledOrdersCount => FilledOrderReportIDs.Count;
        public string GetFilledOrderReportID(int index) => FilledOrderReportIDs[index];

        /// <summary>Fields that have no property, by name, as the server fills them.</summary>
        public Dictionary<string, string> Items { get; } = new Dictionary<string, string>();

        public string GetItemData(string name) => Items.TryGetValue(name, out var v) ? v : "";

        internal void CopyTo(RPTExecutionReport to)
        {
            to.ReportID = ReportID; to.OrderID = OrderID; to.BrokerID = BrokerID; to.Account = Account; to.Group = Group;
            to.Exchange = Exchange; to.Symbol = Symbol; to.SymbolA = SymbolA; to.SymbolB = SymbolB; to.SecurityType = SecurityType;
            to.CallPut = CallPut; to.Strategy = Strategy; to.TouchCondition = TouchCondition; to.TrailingAmount = TrailingAmount;
            to.ExecTypeText = ExecTypeText; to.OrderResult = OrderResult; to.UserKey1 = UserKey1; to.UserKey2 = UserKey2; to.UserKey3 = UserKey3;
            to.ExecType = ExecType; to.ErrorCode = ErrorCode; to.Side = Side; to.PositionEffect = PositionEffect; to.OrderType = OrderType;
            to.TimeInForce = TimeInForce; to.DayTrade = DayTrade; to.OrderQty = OrderQty; to.OriginalQty = OriginalQty; to.CumQty = CumQty;
            to.LeavesQty = LeavesQty; to.TransactDate = TransactDate; to.TransactTime = TransactTime;
            to.Price = Price; to.StopPrice = StopPrice; to.AvgPrice = AvgPrice; to.StrikePrice = StrikePrice; to.TriggeredPrice = TriggeredPrice;
            to.FilledOrderReportIDs.Clear(); to.FilledOrderReportIDs.AddRange(FilledOrderReportIDs);
            to.Items.Clear();
            foreach (var kv in Items) to.Items[kv.Key] = kv.Value;
        }
    }

    /// <summary>A fill (GetReportData type 1).</summary>
    public class RptFilledOrder
    {
        public string ReportID { get; set; }
        public string OrderID { get; set; }
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Exchange { get; set; }
        public string ExCode { get; set; }
        public string Symbol { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string Security { get; set; }
        public string SecurityType { get; set; }
        public string CallPut { get; set; }
        public string UserKey1 { get; set; }
        public string UserKey2 { get; set; }
        public int Side { get; set; }
        public int PositionEffect { get; set; }
        public int TradeType { get; set; }
        public int MatchedQty { get; set; }
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public long MatchedPrice { get; set; }
        public long StrikePrice { get; set; }
        /// <summary>Fields that have no property, by name, as the server fills them.</summary>
        public Dictionary<string, string> Items { get; } = new Dictionary<string, string>();

        public string GetItemData(string name) => Items.TryGetValue(name, out var v) ? v : "";
    }

    /// <summary>The report IDs that GetReportData types 3 to 5 list.</summary>
    public class RPTReports
    {
        public List<string> ReportIDs { get; } = new List<string>();
        public int Count => ReportIDs.Count;
        public string GetReportID(int index) => ReportIDs[index];
    }
}
