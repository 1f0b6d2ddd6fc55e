/*
 * Holds one position row as public string properties with no logic, covering identity, quantities,
 * prices, profit figures, margin and option-measure fields, all kept as text for callers to parse.
 */
using NLog;
using Newtonsoft.Json;

namespace NorbeNor.Model
{
    /// <summary>
    /// The empty constructor leaves every property null until assigned.
    /// </summary>
    public class Position
    {
        public Position()
        {

        }

        /// <summary>
        /// LoginID through AccountName identify whose position this is.
        /// </summary>
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string SecurityType { get; set; }
        public string Symbol { get; set; }
        /// <summary>
        /// SymbolA and SymbolB sit beside Symbol, and Security2, Month2, CallPut2 and StrikePrice2
        /// repeat earlier fields with a 2 suffix; nothing here links the paired values.
        /// </summary>
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string Exchange { get; set; }
        public string Security { get; set; }
        public string Security2 { get; set; }
        public string Month { get; set; }
        public string Month2 { get; set; }
        public string CallPut { get; set; }
        public string CallPut2 { get; set; }
        public string CurrencyToSystem { get; set; }
        public string TransactDate { get; set; }
        public string TransactTime { get; set; }
        public string SpreadType { get; set; }
        /// <summary>
        /// Side, Side1 and Side2 are three independent strings.
        /// </summary>
        public string Side { get; set; }
        public string Side1 { get; set; }
        public string Side2 { get; set; }
        public string Covered { get; set; }
        /// <summary>
        /// Long and short quantities come in Sum, Today and Yd pairs, and nothing checks that the
        /// Today and Yd values add up to the Sum ones.
        /// </summary>
        public string SumLongQty { get; set; }
        public string SumShortQty { get; set; }
        public string TodayLongQty { get; set; }
        public string TodayShortQty { get; set; }
        public string YdLongQty { get; set; }
        public string YdShortQty { get; set; }
        public string WorkingLong { get; set; }
        public string WorkingShort { get; set; }
        public string TdBuyQty { get; set; }
        public string TdSellQty { get; set; }
        public string TdTotalQty { get; set; }
        public string LongFrozen { get; set; }
        public string ShortFrozen { get; set; }
        /// <summary>
        /// Lock_ExecFrozen keeps its underscore, so any name-based mapping sees it exactly as
        /// written.
        /// </summary>
        public string Lock_ExecFrozen { get; set; }
        public string LongAvailable { get; set; }
        public string ShortAvailable { get; set; }
        public string YdOrgNetQty { get; set; }
        public string YdOrgLongQty { get; set; }
        public string YdOrgShortQty { get; set; }
        public string StrikePrice { get; set; }
        public string StrikePrice2 { get; set; }
        /// <summary>
        /// Average and open prices come in overall, long and short forms, plus today's buy, sell
        /// and net averages, each set independently.
        /// </summary>
        public string AvgPrice { get; set; }
        public string OpenPrice { get; set; }
        public string LongAvgPrice { get; set; }
        public string ShortAvgPrice { get; set; }
        public string LongOpenPrice { get; set; }
        public string ShortOpenPrice { get; set; }
        public string TdBuyAvgPrice { get; set; }
        public string TdSellAvgPrice { get; set; }
        public string TdNetAvgPrice { get; set; }
        /// <summary>
        /// Float profit comes by date and by trade, each with long and short splits; no total is
        /// derived from its parts.
        /// </summary>
        public string FloatProfitByDate { get; set; }
        public string FloatProfitByTrade { get; set; }
        public string LongFloatProfitByDate { get; set; }
        public string ShortFloatProfitByDate { get; set; }
        public string LongFloatProfitByTrade { get; set; }
        public string ShortFloatProfitByTrade { get; set; }
        public string CloseProfitByTrade { get; set; }
        public string CloseProfitByDate { get; set; }
        public string TodayProfit { get; set; }
        public string MarketPrice { get; set; }
        public string OpenCost { get; set; }
        public string PositionCost { get; set; }
        public string ExchangeRate { get; set; }
        public string QryIndex { get; set; }
        public string OpenDate { get; set; }
        /// <summary>
        /// Quantity is separate from the Sum, Today and Yd quantity fields above, with no
        /// consistency enforced.
        /// </summary>
        public string Quantity { get; set; }
        public string UnrealizedPL { get; set; }
        public string SettlementPrice { get; set; }
        public string PrevSettlementPrice { get; set; }
        public string UsedMargin { get; set; }
        public string FrozenMargin { get; set; }
        public string CloseProfit { get; set; }
        public string LongFrozenAmount { get; set; }
        public string ShortFrozenAmount { get; set; }
        public string OpenVolume { get; set; }
        public string CloseVolume { get; set; }
        public string OpenAmount { get; set; }
        public string CloseAmount { get; set; }
        public string PositionProfitByDate { get; set; }
        public string PositionProfitByTrade { get; set; }
        /// <summary>
        /// Margin rates by money and by volume are text, so a rate like 0.1 arrives as the string
        /// "0.1".
        /// </summary>
        public string MarginRateByMoney { get; set; }
        public string MarginRateByVolume { get; set; }
        public string PreMargin { get; set; }
        public string FrozenCash { get; set; }
        public string CashIn { get; set; }
        public string Commission { get; set; }
        public string StrikeFrozen { get; set; }
        public string StrikeFrozenAmount { get; set; }
        public string AbandonFrozen { get; set; }
        public string CombPosition { get; set; }
        public string CombLongFrozen { get; set; }
        public string CombShortFrozen { get; set; }
        /// <summary>
        /// PosDelta through Zomma carry names of option sensitivity measures; like every other
        /// field they are stored values, and nothing is computed here.
        /// </summary>
        public string PosDelta { get; set; }
        public string Delta { get; set; }
        public string Gamma { get; set; }
        public string Theta { get; set; }
        public string Vega { get; set; }
        public string Rho { get; set; }
        public string CallOI { get; set; }
        public string PutOI { get; set; }
        public string PosTimeValue { get; set; }
        /// <summary>
        /// PNL and TheoPNL sit beside the other profit fields without any derivation between them.
        /// </summary>
        public string PNL { get; set; }
        public string TheoPNL { get; set; }
        public string Charm { get; set; }
        public string Vanna { get; set; }
        public string Vomma { get; set; }
        public string Speed { get; set; }
        public string Zomma { get; set; }
    }
}
