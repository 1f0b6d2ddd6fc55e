using System.Collections.Generic;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A trading account of one broker on one order exchange, as the order service lists it. A group
    /// account carries its sub-accounts.
    /// </summary>
    public class TradingAccount
    {
        public string BrokerId { get; set; }
        public string BrokerName { get; set; }
        public string AccountId { get; set; }
        public string AccountName { get; set; }
        /// <summary>
        /// One letter per kind of product the account trades, for example "FO".
        /// </summary>
        public string AccountType { get; set; }
        public string DisplayAccountType { get; set; }
        public string LoginId { get; set; }
        public string OrderExchange { get; set; }
        public AccountGroupType AccountGroupType { get; set; }
        public GrpAcctOrdTypeType GrpAcctOrdType { get; set; }
        public List<SubAccount> SubAccounts { get; } = new List<SubAccount>();
        public HashSet<SymbolType> SymbolTypeHashSet { get; } = new HashSet<SymbolType>();

        /// <summary>
        /// The account as users pick it: the same broker and account on several exchanges share
        /// one name, for example "B1-A9".
        /// </summary>
        public string DisplayName
        {
            get { return string.Format("{0}-{1}", BrokerId, AccountId); }
        }

        /// <summary>
        /// Takes the values of another listing of this account; returns whether any changed.
        /// </summary>
        public bool update(TradingAccount account)
        {
            bool changed = BrokerName != account.BrokerName || AccountName != account.AccountName
                || AccountType != account.AccountType || DisplayAccountType != account.DisplayAccountType
                || LoginId != account.LoginId || AccountGroupType != account.AccountGroupType
                || GrpAcctOrdType != account.GrpAcctOrdType || !SymbolTypeHashSet.SetEquals(account.SymbolTypeHashSet);
            BrokerName = account.BrokerName;
            AccountName = account.AccountName;
            AccountType = account.AccountType;
            DisplayAccountType = account.DisplayAccountType;
            LoginId = account.LoginId;
            AccountGroupType = account.AccountGroupType;
            GrpAcctOrdType = account.GrpAcctOrdType;
            SymbolTypeHashSet.Clear();
            SymbolTypeHashSet.UnionWith(account.SymbolTypeHashSet);
            SubAccounts.Clear();
            SubAccounts.AddRange(account.SubAccounts);
            return changed;
        }

        /// <summary>
        /// The account key, in PuzzleConstant.AccountKeyFormat: for example "(TWF)B1-A9".
        /// </summary>
        public override string ToString()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, OrderExchange, BrokerId, AccountId);
        }
    }

    /// <summary>
    /// One account of a group account, with the quantity or multiplier its orders get.
    /// </summary>
    public class SubAccount
    {
        public string BrokerId { get; set; }
        public string AccountId { get; set; }
        public string AccountType { get; set; }
        public int QtyOrMultiplier { get; set; }
        public GrpAcctOrdTypeType GrpAcctOrdType { get; set; }
    }
}
