// Stands in for the trading server's client library TCTradeAccountAPILib (a COM library not served here):
// the trade-account sign-in, written from this program's callers. It connects nowhere, checks no
// password and keeps none.
using System.Collections.Generic;

namespace TCTradeAccountAPILib
{
    public delegate void _ITradeAccountEvents_OnAccountUpdateEventHandler(int lCount);
    public delegate void _ITradeAccountEvents_OnGroupAccountUpdateEventHandler(int lCount);
    public delegate void _ITradeAccountEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string Msg);
    public delegate void _ITradeAccountEvents_OnTradeStatusEventHandler(string BrokerID, string InventorID, string InventorName, int Status);

    /// <summary>
    /// The trade-account client. A login signs the account it is handed in (status 2) without
    /// looking at the password, a logout signs it out (status 0); both are told through
    /// OnTradeStatus and OnAccountUpdate. Account groups, auto-login flags and trade alerts
    /// handed to it are kept and given back.
    /// </summary>
    public class TradeAccount
    {
        private const int StatusLoggedOut = 0;
        private const int StatusLoggedIn = 2;

        public event _ITradeAccountEvents_OnAccountUpdateEventHandler OnAccountUpdate;
        public event _ITradeAccountEvents_OnGroupAccountUpdateEventHandler OnGroupAccountUpdate;
        public event _ITradeAccountEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ITradeAccountEvents_OnTradeStatusEventHandler OnTradeStatus;

        private readonly object _lock = new object();
        private readonly List<AccountItem> _accounts = new List<AccountItem>();
        private readonly List<GroupAccountItem> _groups = new List<GroupAccountItem>();
        private readonly Dictionary<string, int> _autoLogin = new Dictionary<string, int>();
        private readonly List<TradeAlertItem> _tradeAlerts = new List<TradeAlertItem>();

        /// <summary>Starts the account agent on the pipe named; reports itself connected (type 2, code 1).</summary>
        public void StartAP(string pipeName, string agentName)
        {
            OnCommandMsg?.Invoke(2, 1, "");
        }

        public void Disconnect()
        {
            OnCommandMsg?.Invoke(2, 0, "");
        }

        /// <summary>Signs the account in; the password is neither checked nor kept.</summary>
        public void Login(string brokerID, string account, string password, int flag)
        {
            int count;
            lock (_lock)
            {
                var item = Find(brokerID, account);
                if (item == null)
                    _accounts.Add(item = new AccountItem { BrokerID = brokerID, Account = account, InvestorID = account, InvestorName = account, AccountName = account });
                item.Status = StatusLoggedIn;
                count = _accounts.Count;
            }
            OnTradeStatus?.Invoke(brokerID, account, account, StatusLoggedIn);
            OnAccountUpdate?.Invoke(count);
        }

        public void Logout(string brokerID, string account)
        {
            int count;
            lock (_lock)
            {
                var item = Find(brokerID, account);
                if (item == null) return;
                _accounts.Remove(item);
                count = _accounts.Count;
            }
            OnTradeStatus?.Invoke(brokerID, account, account, StatusLoggedOut);
            OnAccountUpdate?.Invoke(count);
        }

        private AccountItem Find(string brokerID, string account)
            => _accounts.Find(a => a.BrokerID == brokerID && a.InvestorID == account);

        /// <summary>2 for an account signed in, 0 otherwise.</summary>
        public int GetAccountStatus(string brokerID, string account)
        {
            lock (_lock) return Find(brokerID, account)?.Status ?? StatusLoggedOut;
        }

        /// <summary>With index -1 the number of accounts signed in for a broker and investor; else copies one.</summary>
        public int GetAccount(string brokerID, string investorID, int index, AccountItem item)
        {
            lock (_lock)
            {
                var found = _accounts.FindAll(a => a.BrokerID == brokerID && a.InvestorID == investorID);
                if (index < 0) return found.Count;
                if (index >= found.Count || item == null) return 0;
                found[index].CopyTo(item);
                return 1;
            }
        }

        /// <summary>The index-th account signed in, as the investor it belongs to.</summary>
        public void GetInvestor(int index, InvestorItem item)
        {
            lock (_lock)
            {
                if (index < 0 || index >= _accounts.Count || item == null) return;
                item.BrokerID = _accounts[index].BrokerID;
                item.Adapter = "";
            }
        }

        /// <summary>The server's broker list is not here: no brokers, no groups, no permissions.</summary>
        public int GetBroker(int index, BrokerItem item) => 0;
        public string GetBrokerGroup(string brokerID) => "";
        public string GetPermission(string brokerID, string name) => "";
        public string AddAccountPermission(string permission) => "";

        /// <summary>No password is kept, so none is given back.</summary>
        public string GetAccountPassword(string brokerID, string account) => "";

        /// <summary>Resetting a password is the server's; nothing is kept here to reset.</summary>
        public void ResetAccountPassword(string brokerID, string account)
        {
        }

        public void SetAutoLogin(string brokerID, string account, int autoLogin)
        {
            lock (_lock) _autoLogin[brokerID + "-" + account] = autoLogin;
        }

        public int GetAutoLogin(string brokerID, string account)
        {
            lock (_lock) return _autoLogin.TryGetValue(brokerID + "-" + account, out var v) ? v : 0;
        }

        /// <summary>
        /// Keeps a user account group. The accounts are "BrokerID:Account:AccountType:Multiple:AccountName"
        /// joined by '|'.
        /// </summary>
        public void AddGroupAccount(string groupName, string accounts)
        {
            var group = new GroupAccountItem(groupName, 1);
            foreach (var entry in (accounts ?? "").Split('|'))
            {
                if (entry == "") continue;
                var f = entry.Split(':');
                var item = new AccountItem { BrokerID = f[0], Account = f.Length > 1 ? f[1] : "" };
                item.InvestorID = item.Account;
                if (f.Length > 2) item.AccountType = f[2];
                if (f.Length > 3) item.Items["Mulitple"] = f[3];
                if (f.Length > 4) item.AccountName = f[4];
                group.SubAccounts.Add(item);
            }
            int count;
            lock (_lock)
            {
                _groups.RemoveAll(g => g.GetGroupName() == groupName);
                _groups.Add(group);
                count = _groups.Count;
            }
            OnGroupAccountUpdate?.Invoke(count);
        }

        public void RemoveGroupAccount(string groupName)
        {
            int count;
            lock (_lock)
            {
                _groups.RemoveAll(g => g.GetGroupName() == groupName);
                count = _groups.Count;
            }
            OnGroupAccountUpdate?.Invoke(count);
        }

        /// <summary>Copies the index-th group; 1 when there is one.</summary>
        public int GetGroupAccount(int index, GroupAccountItem item)
        {
            lock (_lock)
            {
                if (index < 0 || index >= _groups.Count || item == null) return 0;
                _groups[index].CopyTo(item);
                return 1;
            }
        }

        /// <summary>Keeps a trade alert, replacing the one with the same alert ID.</summary>
        public void SetTradeAlert(TradeAlertItem item)
        {
            if (item == null) return;
            lock (_lock)
            {
                _tradeAlerts.RemoveAll(a => a.AlertID == item.AlertID && a.Account == item.Account);
                _tradeAlerts.Add(item.Copy());
            }
        }

        /// <summary>The symbols that have trade alerts, joined by ';'.</summary>
        public string GetTradeAlertSymbolList()
        {
            lock (_lock)
            {
                var symbols = new List<string>();
                foreach (var a in _tradeAlerts)
                    if (!symbols.Contains(a.Symbol)) symbols.Add(a.Symbol);
                return string.Join(";", symbols);
            }
        }

        public int GetTradeAlertItemCount(string brokerAccount, string symbol)
        {
            lock (_lock) return _tradeAlerts.FindAll(a => a.Account == brokerAccount && a.Symbol == symbol).Count;
        }

        public void GetTradeAlert(string brokerAccount, string symbol, int index, TradeAlertItem item)
        {
            lock (_lock)
            {
                var found = _tradeAlerts.FindAll(a => a.Account == brokerAccount && a.Symbol == symbol);
                if (index >= 0 && index < found.Count && item != null) found[index].CopyTo(item);
            }
        }
    }

    public class AccountItem
    {
        public string BrokerID { get; set; }
        public int BrokerType { get; set; }
        public string InvestorID { get; set; }
        public string InvestorName { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
        public string OrderExchange { get; set; }
        public int Status { get; set; }
        public Dictionary<string, string> Items { get; } = new Dictionary<string, string>();

        public string GetItemData(string name) => Items.TryGetValue(name, out var v) ? v : "";

        internal void CopyTo(AccountItem to)
        {
            to.BrokerID = BrokerID; to.BrokerType = BrokerType; to.InvestorID = InvestorID; to.InvestorName = InvestorName;
            to.Account = Account; to.AccountName = AccountName; to.AccountType = AccountType; to.OrderExchange = OrderExchange;
            to.Status = Status;
            to.Items.Clear();
            foreach (var kv in Items) to.Items[kv.Key] = kv.Value;
        }
    }

    public class BrokerItem
    {
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public int CanChangePassword { get; set; }
    }

    public class InvestorItem
    {
        public string BrokerID { get; set; }
        public string Adapter { get; set; }
    }

    /// <summary>An account group: its name, its sub-accounts and whether the user added it.</summary>
    public class GroupAccountItem
    {
        private string _groupName = "";
        private int _grpAcctOrdType;

        public GroupAccountItem()
        {
        }

        internal GroupAccountItem(string groupName, int userAdd)
        {
            _groupName = groupName;
            UserAdd = userAdd;
        }

        public int UserAdd { get; set; }
        internal List<AccountItem> SubAccounts { get; } = new List<AccountItem>();

        public string GetGroupName() => _groupName;
        public int GetGrpAcctOrdType() => _grpAcctOrdType;
        public int GetSubAccountCount() => SubAccounts.Count;

        /// <summary>Copies the index-th sub-account; 1 when there is one.</summary>
        public int GetSubAccountItem(int index, AccountItem item)
        {
            if (index < 0 || index >= SubAccounts.Count || item == null) return 0;
            SubAccounts[index].CopyTo(item);
            return 1;
        }

        internal void CopyTo(GroupAccountItem to)
        {
            to._groupName = _groupName; to._grpAcctOrdType = _grpAcctOrdType; to.UserAdd = UserAdd;
            to.SubAccounts.Clear();
            to.SubAccounts.AddRange(SubAccounts);
        }
    }

    public class TradeAlertItem
    {
        public string AlertID { get; set; }
        public string Account { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public string SymbolType { get; set; }
        public string UserKey { get; set; }
        public string Frequency { get; set; }
        public string Extend { get; set; }
        public int Action { get; set; }
        public int Status { get; set; }
        public int Side { get; set; }
        public int ConditionType { get; set; }
        public int Interval { get; set; }
        public int Trades { get; set; }

        internal TradeAlertItem Copy()
        {
            var copy = new TradeAlertItem();
            CopyTo(copy);
            return copy;
        }

        internal void CopyTo(TradeAlertItem to)
        {
            to.AlertID = AlertID; to.Account = Account; to.Exchange = Exchange; to.Symbol = Symbol; to.SymbolType = SymbolType;
            to.UserKey = UserKey; to.Frequency = Frequency; to.Extend = Extend; to.Action = Action; to.Status = Status;
            to.Side = Side; to.ConditionType = ConditionType; to.Interval = Interval; to.Trades = Trades;
        }
    }
}
