// Stands in for the trading server's client library TCTradeAdvAPILib (a COM library not served here):
// written from this program's callers; it connects nowhere.
using System.Collections.Generic;

namespace TCTradeAdvAPILib
{
    public delegate void _ITradeAdvAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _ITradeAdvAPIEvents_OnQuoteAlertUpdateEventHandler(string strData);
    public delegate void _ITradeAdvAPIEvents_OnSimPositionUpdateEventHandler(string strData);

    /// <summary>
    /// The advanced trade client: order-security, order-status, chasing, custom and monitor
    /// settings and simulated positions. It keeps what it is handed and gives it back; a connect
    /// reports itself connected (type 2, code 1).
    /// </summary>
    public class TradeAdvAPI
    {
        public event _ITradeAdvAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ITradeAdvAPIEvents_OnQuoteAlertUpdateEventHandler OnQuoteAlertUpdate;
        public event _ITradeAdvAPIEvents_OnSimPositionUpdateEventHandler OnSimPositionUpdate;

        private readonly object _lock = new object();
        private readonly List<OrderSecurityItem> _orderSecurity = new List<OrderSecurityItem>();
        private readonly OrderStatusItems _orderStatusAlert = new OrderStatusItems();
        private readonly MCGORTMonitorSettingItem _monitorSetting = new MCGORTMonitorSettingItem();
        private readonly Dictionary<string, string> _extendOrderSetup = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _tradeCustom = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, int>> _simPositions = new List<KeyValuePair<string, int>>();
        private int _syntheticOrderAction;

        public int Connect(string hostAddress, string systemName)
        {
            OnCommandMsg?.Invoke(2, 1, "");
            return 0;
        }

        public void Disconnect()
        {
            OnCommandMsg?.Invoke(2, 0, "");
        }

        /// <summary>Keeps an order-security item, replacing the one of the same account, symbol and user key.</summary>
        public void SetOrderSecurity(OrderSecurityItem item)
        {
            if (item == null) return;
            lock (_lock)
            {
                _orderSecurity.RemoveAll(i => i.Account == item.Account && i.Symbol == item.Symbol && i.UserKey == item.UserKey);
                _orderSecurity.Add(item.Copy());
            }
        }

        public int GetSecurityItemCount(string brokerAccount, string symbol)
        {
            lock (_lock) return OrderSecurityOf(brokerAccount, symbol).Count;
        }

        public void GetOrderSecurity(string brokerAccount, string symbol, int index, OrderSecurityItem item)
        {
            lock (_lock)
            {
                var items = OrderSecurityOf(brokerAccount, symbol);
                if (index >= 0 && index < items.Count) items[index].CopyTo(item);
            }
        }

        private List<OrderSecurityItem> OrderSecurityOf(string brokerAccount, string symbol)
            => _orderSecurity.FindAll(i => i.Account == brokerAccount && i.Symbol == symbol);

        public void SetOrderStatusAlert(OrderStatusItems items)
        {
            if (items == null) return;
            lock (_lock) items.CopyTo(_orderStatusAlert);
        }

        public void GetOrderStatusAlert(OrderStatusItems items)
        {
            if (items == null) return;
            lock (_lock) _orderStatusAlert.CopyTo(items);
        }

        public void SetMCGORTMonitorSetting(MCGORTMonitorSettingItem item)
        {
            if (item == null) return;
            lock (_lock) item.CopyTo(_monitorSetting);
        }

        public void GetMCGORTMonitorSetting(MCGORTMonitorSettingItem item)
        {
            if (item == null) return;
            lock (_lock) _monitorSetting.CopyTo(item);
        }

        /// <summary>Keeps a chasing (extend-order) setting for an account or "ALL", a key and a type.</summary>
        public void SetExtendOrderSetup(string brokerAccount, string key, int setType, int enable, string setting)
        {
            lock (_lock) _extendOrderSetup[brokerAccount + "|" + key + "|" + setType] = setting;
        }

        /// <summary>The setting kept for an account, key and type, or "".</summary>
        public string GetExtendOrderSetup(string brokerAccount, string key, int setType)
        {
            lock (_lock) return _extendOrderSetup.TryGetValue(brokerAccount + "|" + key + "|" + setType, out var v) ? v : "";
        }

        public void SetTradeCustom(string account, string section, string data)
        {
            lock (_lock) _tradeCustom[account + "|" + section] = data;
        }

        public string GetTradeCustom(string account, string section, string defaultValue)
        {
            lock (_lock) return _tradeCustom.TryGetValue(account + "|" + section, out var v) ? v : defaultValue;
        }

        public void SetSyntheticOrderAction(int action)
        {
            lock (_lock) _syntheticOrderAction = action;
        }

        public int GetSyntheticOrderAction()
        {
            lock (_lock) return _syntheticOrderAction;
        }

        /// <summary>Keeps a simulated position quantity for a symbol and tells of the change.</summary>
        public void SetSimPosition(string symbol, int qty, object param)
        {
            lock (_lock)
            {
                _simPositions.RemoveAll(p => p.Key == symbol);
                _simPositions.Add(new KeyValuePair<string, int>(symbol, qty));
            }
            OnSimPositionUpdate?.Invoke(symbol);
        }

        public int GetSimPositionCount()
        {
            lock (_lock) return _simPositions.Count;
        }

        public int GetSimPosition(int index, ref string symbol)
        {
            lock (_lock)
            {
                if (index < 0 || index >= _simPositions.Count) return 0;
                symbol = _simPositions[index].Key;
                return _simPositions[index].Value;
            }
        }

        // Price alerts are raised by the server, which is not here: there are none.
        public int GetQuoteAlertCount() => 0;

        public string GetQuoteAlert(int index) => "";
    }

    public class OrderSecurityItem
    {
        public string Account { get; set; }
        public string Symbol { get; set; }
        public string UserKey { get; set; }
        public string AlertID { get; set; }
        public int Action { get; set; }
        public int Status { get; set; }
        public int OpenLimit { get; set; }
        public int OcDelayTime { get; set; }

        internal OrderSecurityItem Copy()
        {
            var copy = new OrderSecurityItem();
            CopyTo(copy);
            return copy;
        }

        internal void CopyTo(OrderSecurityItem to)
        {
            to.Account = Account; to.Symbol = Symbol; to.UserKey = UserKey; to.AlertID = AlertID;
            to.Action = Action; to.Status = Status; to.OpenLimit = OpenLimit; to.OcDelayTime = OcDelayTime;
        }
    }

    public class OrderStatusItems
    {
        public int OrderSuccess { get; set; }
        public int Fail { get; set; }
        public int SomeFilled { get; set; }
        public int AllFilled { get; set; }
        public int TimeOut { get; set; }
        public int TimeOutSecond { get; set; }
        public int TimeOutFilled { get; set; }
        public int TimeOutFilledSecond { get; set; }

        internal void CopyTo(OrderStatusItems to)
        {
            to.OrderSuccess = OrderSuccess; to.Fail = Fail; to.SomeFilled = SomeFilled; to.AllFilled = AllFilled;
            to.TimeOut = TimeOut; to.TimeOutSecond = TimeOutSecond; to.TimeOutFilled = TimeOutFilled; to.TimeOutFilledSecond = TimeOutFilledSecond;
        }
    }

    public class MCGORTMonitorSettingItem
    {
        public int Enable { get; set; }
        public int QuoteInfo { get; set; }
        public int TradeInfo { get; set; }
        public int ReportInfo { get; set; }
        public int FillInfo { get; set; }
        public int SignalInfo { get; set; }
        public string ExtSetting { get; set; }

        internal void CopyTo(MCGORTMonitorSettingItem to)
        {
            to.Enable = Enable; to.QuoteInfo = QuoteInfo; to.TradeInfo = TradeInfo; to.ReportInfo = ReportInfo;
            to.FillInfo = FillInfo; to.SignalInfo = SignalInfo; to.ExtSetting = ExtSetting;
        }
    }
}
