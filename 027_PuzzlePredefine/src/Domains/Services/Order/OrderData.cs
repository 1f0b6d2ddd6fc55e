using System;
using System.Collections.Generic;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// An order as the widgets hand it to the order service: what to send, change or cancel.
    /// </summary>
    public class OrderData
    {
        public OrderAction OrderAction { get; set; }
        public string BrokerId { get; set; }
        public string AccountId { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public SymbolType SymbolType { get; set; }
        public BSType BSType { get; set; }
        public OpenCloseType OpenClose { get; set; }
        public OrderType OrderType { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public int OrderQty { get; set; }
        /// <summary>
        /// The raw integer price.
        /// </summary>
        public long Price { get; set; }
        /// <summary>
        /// The price as the user wrote it.
        /// </summary>
        public string DisplayPrice { get; set; }
        public string StopPrice { get; set; }
        public string TouchPrice { get; set; }
        public string TouchCondition { get; set; }
        public int TouchField { get; set; }
        public int TrailingType { get; set; }
        public int TrailingField { get; set; }
        public int TrailingAmount { get; set; }
        public string StopLossPrice { get; set; }
        public string TakeProfitPrice { get; set; }
        public int DiscloseQty { get; set; }
        public int SlicedType { get; set; }
        public int Variance { get; set; }
        public int Interval { get; set; }
        public int LeftoverAction { get; set; }
        public int Breakeven { get; set; }
        public int BreakevenOffset { get; set; }
        public bool AutoAdditional { get; set; }
        public int Synthetic { get; set; }
        public string GroupID { get; set; }
        public int GroupType { get; set; }
        public string ReportID { get; set; }
        public string Strategy { get; set; }
        public string ExtCommands { get; set; }
        public string UserKey1 { get; set; }
        public string UserKey2 { get; set; }
        public string UserKey3 { get; set; }
        /// <summary>
        /// The orders of the sub-accounts when the account is a group account.
        /// </summary>
        public List<SubAcctOrdData> SubAcctOrder { get; } = new List<SubAcctOrdData>();
        /// <summary>
        /// Called with the message when the order is refused.
        /// </summary>
        public Action<string> OnErrorCallback { get; set; }

        /// <summary>
        /// In PuzzleConstant.ChannelKeyFormat, like the reports of the order.
        /// </summary>
        public string ToChannelKey()
        {
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, Symbol, BrokerId, AccountId);
        }
    }

    /// <summary>
    /// The part of a group account's order that one sub-account sends.
    /// </summary>
    public class SubAcctOrdData
    {
        public string SubBrokerId { get; set; }
        public string SubAccount { get; set; }
        public int QtyOrMtpl { get; set; }
        public OpenCloseType OpenClose { get; set; }
        public bool SendOrder { get; set; }
    }
}
