/*
 * Carries one fill with its price as a raw integer, and builds the string keys the fill is filed
 * under: the report key, an account key and a channel key that adds the symbol. GetClone gives a
 * copy whose properties can be set without touching the original.
 */
using System;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// One fill of an order as the order service reports it.
    /// </summary>
    public class FilledReport : IReportTemplate
    {
        public string OrderID { get; set; }
        /// <summary>
        /// ToReportKey returns this, not ReportID.
        /// </summary>
        public string Key { get; set; }
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string ShowAccount { get; set; }
        public string ReportID { get; set; }
        public string Security { get; set; }
        public string Symbol { get; set; }
        public string ProductName { get; set; }
        public SymbolType SymbolType { get; set; }
        public string Exchange { get; set; }
        public BSType BSType { get; set; }
        /// <summary>
        /// The raw integer price; DisplayDigit says where its decimal point goes.
        /// </summary>
        public long MatchPrice { get; set; }
        public int MatchQty { get; set; }
        public int DisplayDigit { get; set; }
        public string TransactDate { get; set; }
        public string TransactTime { get; set; }
        public DateTime TransactDateTime { get; set; }
        public string MatchPriceString { get; set; }
        public OpenCloseType OpenClose { get; set; }
        public int PositionEffect { get; set; }
        public string PositionEffectString { get; set; }
        public int Side { get; set; }
        public bool IsMultiLegs { get; set; }
        public bool IsRecoveredReport { get; set; }
        /// <summary>
        /// Set on the last report of a batch.
        /// </summary>
        public bool IsLast { get; set; }

        /// <summary>
        /// A shallow MemberwiseClone; setting a property on the copy never changes the original.
        /// </summary>
        public FilledReport GetClone()
        {
            return (FilledReport)MemberwiseClone();
        }

        public string ToReportKey()
        {
            return Key;
        }

        public string ToAccountKey()
        {
            // Uses exchange, broker and account in that order, so every fill of one account gives
            // the same key whatever its symbol.
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, Account);
        }

        public string ToChannelKey()
        {
            // Same format and argument order as OrderData.ToChannelKey, so a fill and an order
            // with equal exchange, symbol, broker and account give equal keys.
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, Symbol, BrokerID, Account);
        }
    }
}
