/*
 * Holds the parameters of one request as string properties. OMQRequest creates an instance in its
 * constructor and exposes it as Param, so callers fill in only the fields a given request needs
 * and leave the rest unset.
 */
namespace NorbeNor
{
    /// <summary>
    /// defines the request parameters, all inputs are of string type
    /// </summary>
    public class OMQRequestParam
    {
        /// <summary>
        /// Every property is an auto-property with no initializer, so an unset field stays null.
        /// Utility.ToJson writes it as a JSON null, because its settings leave null handling at the
        /// Newtonsoft default of including nulls.
        /// </summary>
        public string SystemName { get; set; }

        public string ServiceKey { get; set; }

        public string ReportID { get; set; }

        public string BrokerID { get; set; }

        public string Account { get; set; }

        public string Symbol { get; set; }

        public string SymbolA { get; set; }

        public string SymbolB { get; set; }

        /// <summary>
        /// Prices are strings rather than numbers, so the caller chooses the text format; a price
        /// of 101.5 is set as "101.5", and no rounding or parsing happens in this class.
        /// </summary>
        public string Price { get; set; }

        public string StopPrice { get; set; }

        public string Side { get; set; }

        public string Side1 { get; set; }

        public string Side2 { get; set; }

        public string TimeInForce { get; set; }

        public string OrderType { get; set; }

        public string ContingentSymbol { get; set; }

        public string TrailingField { get; set; }

        public string TrailingType { get; set; }

        public string TrailingAmount { get; set; }

        public string TouchPrice { get; set; }

        public string TouchField { get; set; }

        public string TouchCondition { get; set; }

        /// <summary>
        /// Quantities follow the same rule: an order of 10 units is set as "10", and nothing here
        /// checks that the text is numeric.
        /// </summary>
        public string OrderQty { get; set; }

        public string PositionEffect { get; set; }

        public string DayTrade { get; set; }

        public string Synthetic { get; set; }

        public string GroupType { get; set; }

        public string GroupID { get; set; }

        public string ChasePrice { get; set; }

        public string SlicedType { get; set; }

        public string DiscloseQty { get; set; }

        public string Variance { get; set; }

        public string Interval { get; set; }

        public string LeftoverAction { get; set; }
        
        public string SlicedPriceField { get; set; }

        public string SlicedTicks { get; set; }

        public string Breakeven { get; set; }

        public string BreakevenOffset { get; set; }

        public string Threshold { get; set; }

        public string ExtCommands { get; set; }

        public string Consecutive { get; set; }

        public string NumberOfRetries { get; set; }

        public string RetryInterval { get; set; }

        public string Strategy { get; set; }

        public string UserKey1 { get; set; }

        public string UserKey2 { get; set; }

        public string SubDataType { get; set; }

        public string ReplaceExecType { get; set; }
    }
}
