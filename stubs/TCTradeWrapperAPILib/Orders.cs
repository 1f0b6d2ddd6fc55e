// Stands in for the trading server's client library TCTradeWrapperAPILib (a COM library not served here):
// written from this program's callers. Prices and amounts are scaled integers as the server sends
// them; long.MinValue stands for "no value", which the callers test for.
using System.Collections.Generic;

namespace TCTradeWrapperAPILib
{
    /// <summary>What NewOrder2 takes for a future or option order.</summary>
    public class NOPFutOpt
    {
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Symbol { get; set; }
        public string Price { get; set; }
        public string StopPrice { get; set; }
        public string TouchPrice { get; set; }
        public string ChasePrice { get; set; }
        public string TouchCondition { get; set; }
        public string GroupID { get; set; }
        public string ExtCommands { get; set; }
        public string Strategy { get; set; }
        public string UserKey1 { get; set; }
        public string UserKey2 { get; set; }
        public string UserKey3 { get; set; }
        public int Side { get; set; }
        public int TrailingAmount { get; set; }
        public int Side1 { get; set; }
        public int Side2 { get; set; }
        public int SpreadType { get; set; }
        public int OrderType { get; set; }
        public int TimeInForce { get; set; }
        public int PositionEffect { get; set; }
        public int OrderQty { get; set; }
        public int DiscloseQty { get; set; }
        public int Synthetic { get; set; }
        public int SlicedType { get; set; }
        public int TouchField { get; set; }
        public int GroupType { get; set; }
        public int Interval { get; set; }
        public int LeftoverAction { get; set; }
        public int Variance { get; set; }
        public int Breakeven { get; set; }
        public int BreakevenOffset { get; set; }
        public int TrailingField { get; set; }
        public int TrailingType { get; set; }
    }

    /// <summary>What NewOrder2 takes for a stock order.</summary>
    public class NOPStock
    {
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Exchange { get; set; }
        public string Security { get; set; }
        public string Symbol { get; set; }
        public string Price { get; set; }
        public string StopPrice { get; set; }
        public string TouchPrice { get; set; }
        public string ChasePrice { get; set; }
        public string TouchCondition { get; set; }
        public string GroupID { get; set; }
        public string ExtCommands { get; set; }
        public string Strategy { get; set; }
        public string UserKey1 { get; set; }
        public string UserKey2 { get; set; }
        public string UserKey3 { get; set; }
        public int Side { get; set; }
        public int TrailingAmount { get; set; }
        public int OrderType { get; set; }
        public int TimeInForce { get; set; }
        public int OrderQty { get; set; }
        public int DiscloseQty { get; set; }
        public int Synthetic { get; set; }
        public int SlicedType { get; set; }
        public int TouchField { get; set; }
        public int GroupType { get; set; }
        public int Interval { get; set; }
        public int LeftoverAction { get; set; }
        public int Variance { get; set; }
        public int Breakeven { get; set; }
        public int BreakevenOffset { get; set; }
        public int TrailingField { get; set; }
        public int TrailingType { get; set; }
    }

    /// <summary>
    /// What ReplaceOrder takes. ReplaceExecType: 0 price, 1 quantity, 2 both, 6 time in force;
    /// a stop price other than 0 is replaced too.
    /// </summary>
    public class NOPReplaceOrder
    {
        public string ReportID { get; set; }
        public int ReplaceExecType { get; set; }
        public int OrderQty { get; set; }
        public int TimeInForce { get; set; }
        public long Price { get; set; }
        public long StopPrice { get; set; }
    }
}
