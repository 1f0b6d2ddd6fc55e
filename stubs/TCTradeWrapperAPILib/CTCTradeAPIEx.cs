// Stands in for the trading server's client library TCTradeWrapperAPILib (a COM library not served here):
// written from this program's callers; it connects nowhere and fills no order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TCoreTopics;

namespace TCTradeWrapperAPILib
{
    public delegate void _ITCTradeAPIEventsEx_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _ITCTradeAPIEventsEx_OnExecutionReportEventHandler(string strReportID);
    public delegate void _ITCTradeAPIEventsEx_OnFilledReportEventHandler(string strReportID);
    public delegate void _ITCTradeAPIEventsEx_OnExecTCReportEventHandler(string strReportID);
    public delegate void _ITCTradeAPIEventsEx_OnReportResetEventHandler();
    public delegate void _ITCTradeAPIEventsEx_OnAccountUpdateEventHandler(int nType, string strAcctMask, int nCount);
    public delegate void _ITCTradeAPIEventsEx_OnExtendReportEventHandler(int nType, string strReportData);
    public delegate void _ITCTradeAPIEventsEx_OnGeneralQueryReturnEventHandler(int lIndex, string strQueryName, ref object varQueryResult);
    public delegate void _ITCTradeAPIEventsEx_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);
    public delegate void _ITCTradeAPIEventsEx_OnUserAppConfigEventHandler(string queryKey, string appConfig);
    public delegate void _ITCTradeAPIEventsEx_OnInstrumentInfoUpdateEventHandler();
    public delegate void _ITCTradeAPIEventsEx_OnPositionTrackerEventHandler();

    /// <summary>
    /// The order client. It keeps the orders it is handed as reports and tells of each change
    /// through OnExecutionReport: a new order stands placed (ExecType 0) with its whole quantity
    /// left, a cancel cancels it (ExecType 2), a replace changes it. It makes no fill. Account,
    /// position and margin data come only through <see cref="PushAccountData"/>, the results of
    /// general queries only through <see cref="PushGeneralQueryResult"/>, the position tracker only
    /// through <see cref="PushPositionTracker"/>.
    /// </summary>
    public class CTCTradeAPIEx
    {
        public event _ITCTradeAPIEventsEx_OnCommandMsgEventHandler OnCommandMsg;
        public event _ITCTradeAPIEventsEx_OnExecutionReportEventHandler OnExecutionReport;
        public event _ITCTradeAPIEventsEx_OnFilledReportEventHandler OnFilledReport;
        public event _ITCTradeAPIEventsEx_OnExecTCReportEventHandler OnExecTCReport;
        public event _ITCTradeAPIEventsEx_OnReportResetEventHandler OnReportReset;
        public event _ITCTradeAPIEventsEx_OnAccountUpdateEventHandler OnAccountUpdate;
        public event _ITCTradeAPIEventsEx_OnExtendReportEventHandler OnExtendReport;
        public event _ITCTradeAPIEventsEx_OnGeneralQueryReturnEventHandler OnGeneralQueryReturn;
        public event _ITCTradeAPIEventsEx_OnSetTopicEventHandler OnSetTopic;
        public event _ITCTradeAPIEventsEx_OnUserAppConfigEventHandler OnUserAppConfig;
        public event _ITCTradeAPIEventsEx_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;
        public event _ITCTradeAPIEventsEx_OnPositionTrackerEventHandler OnPositionTracker;

        private readonly object _lock = new object();
        private readonly List<RPTExecutionReport> _reports = new List<RPTExecutionReport>();
        private readonly Dictionary<string, RPTExecutionReport> _reportById = new Dictionary<string, RPTExecutionReport>();
        private readonly Dictionary<string, int> _orderActions = new Dictionary<string, int>();
        private readonly Dictionary<int, List<KeyValuePair<string, object>>> _accountData = new Dictionary<int, List<KeyValuePair<string, object>>>();
        private readonly Dictionary<string, object> _queryResults = new Dictionary<string, object>();
        private readonly adiPositionTracker _positionTracker = new adiPositionTracker();
        // Topics go at once to every object of this class in the process that subscribed them; the
        // topic bus (TopicBus.cs) carries them to the other programs and client types, as the
        // trading core carries them between programs.
        private static readonly Dictionary<string, HashSet<CTCTradeAPIEx>> TopicSubscribers = new Dictionary<string, HashSet<CTCTradeAPIEx>>();
        // The thread a topic the bus brings is raised on: the SynchronizationContext of the last TopicSub.
        private SynchronizationContext _topicContext;

        static CTCTradeAPIEx()
        {
            TopicBus.Received = (topic, lParam, strParam, pvParam) => Raise(topic, lParam, strParam, ref pvParam, true);
        }

        private int _nextReportId;

        private string _hostAddress;
        private string _systemName;
        private bool _isConnected;

        /// <summary>Records where the code would connect and reports the connection (type 2, code 1).</summary>
        public int Connect(string hostAddress, string systemName, string serviceKey, int connectType)
        {
            _hostAddress = hostAddress;
            _systemName = systemName;
            _isConnected = true;
            OnCommandMsg?.Invoke(2, 1, "");
            return 0;
        }

        public void Disconnect()
        {
            if (!_isConnected) return;
            _isConnected = false;
            OnCommandMsg?.Invoke(2, 0, "");
        }

        /// <summary>
        /// Takes a NOPStock or NOPFutOpt, keeps it as a placed report and returns 1 (the callers
        /// take 1 as sent and a negative code as refused). Refused: a quantity below 1 (-24), an
        /// account that no account data handed in names (-13); anything else with -1.
        /// </summary>
        public int NewOrder2(int funcCode, object order)
        {
            var report = new RPTExecutionReport { ExecType = (int)TCExecType.Placed, AvgPrice = long.MinValue, TriggeredPrice = long.MinValue };
            if (order is NOPStock s)
            {
                report.BrokerID = s.BrokerID; report.Account = s.Account; report.Exchange = s.Exchange; report.Symbol = s.Symbol;
                report.Side = s.Side; report.OrderType = s.OrderType; report.TimeInForce = s.TimeInForce; report.OrderQty = s.OrderQty;
                report.Price = ParsePrice(s.Price); report.StopPrice = ParsePrice(s.StopPrice); report.TouchCondition = s.TouchCondition;
                report.Strategy = s.Strategy; report.TrailingAmount = s.TrailingAmount;
                report.UserKey1 = s.UserKey1; report.UserKey2 = s.UserKey2; report.UserKey3 = s.UserKey3;
                KeepItems(report, s.TouchPrice, s.Synthetic, s.SlicedType, s.DiscloseQty);
            }
            else if (order is NOPFutOpt f)
            {
                report.BrokerID = f.BrokerID; report.Account = f.Account; report.Symbol = f.Symbol;
                report.Side = f.Side; report.OrderType = f.OrderType; report.TimeInForce = f.TimeInForce; report.OrderQty = f.OrderQty;
                report.PositionEffect = f.PositionEffect; report.Price = ParsePrice(f.Price); report.StopPrice = ParsePrice(f.StopPrice);
                report.TouchCondition = f.TouchCondition; report.Strategy = f.Strategy; report.TrailingAmount = f.TrailingAmount;
                report.UserKey1 = f.UserKey1; report.UserKey2 = f.UserKey2; report.UserKey3 = f.UserKey3;
                KeepItems(report, f.TouchPrice, f.Synthetic, f.SlicedType, f.DiscloseQty);
            }
            else
            {
                return -1;
            }
            if (report.OrderQty < 1) return -24;
            if (!HasAccount(report.BrokerID, report.Account)) return -13;
            report.OriginalQty = report.OrderQty;
            report.LeavesQty = report.OrderQty;
            report.Items["SendQty"] = report.OrderQty.ToString(CultureInfo.InvariantCulture);
            lock (_lock)
            {
                report.ReportID = (++_nextReportId).ToString(CultureInfo.InvariantCulture);
                report.OrderID = report.ReportID;
                Stamp(report);
                _reports.Add(report);
                _reportById[report.ReportID] = report;
            }
            OnExecutionReport?.Invoke(report.ReportID);
            return 1;
        }

        // The order's fields that a report has no property for, kept under the names its readers
        // ask for (GetItemData: 030's FetchExecutionReport, 031's report rows).
        private static void KeepItems(RPTExecutionReport report, string touchPrice, int synthetic, int slicedType, int discloseQty)
        {
            report.Items["TouchPrice"] = touchPrice ?? "";
            report.Items["Synthetic"] = synthetic.ToString(CultureInfo.InvariantCulture);
            report.Items["SlicedType"] = slicedType.ToString(CultureInfo.InvariantCulture);
            report.Items["DiscloseQty"] = discloseQty.ToString(CultureInfo.InvariantCulture);
        }

        private bool HasAccount(string brokerID, string account) => FindAccount(brokerID, account) != null;

        /// <summary>The account or account group handed in (types 1 and 0x1f) that is the broker's account; null when none is.</summary>
        private ADIAccount FindAccount(string brokerID, string account)
        {
            lock (_lock)
            {
                foreach (int type in new[] { (int)ADI_ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT, (int)ADI_ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT_GROUP })
                    if (_accountData.TryGetValue(type, out var items))
                        foreach (var kv in items)
                            if (kv.Value is ADIAccount a && a.BrokerID == brokerID && a.Account == account) return a;
            }
            return null;
        }

        /// <summary>Cancels a report that still has quantity left; -1 for one unknown or done.</summary>
        public int CancelOrder(string reportID, string param)
        {
            lock (_lock)
            {
                if (!_reportById.TryGetValue(reportID ?? "", out var report) || report.LeavesQty <= 0) return -1;
                report.ExecType = (int)TCExecType.Cancelled;
                report.LeavesQty = 0;
                Stamp(report);
            }
            OnExecutionReport?.Invoke(reportID);
            return 0;
        }

        /// <summary>
        /// Replaces quantity, price, stop price or time in force of a working report; type 6 makes
        /// it a market order with the time in force sent (030's ChangeMarketOrder, 031's market button).
        /// </summary>
        public int ReplaceOrder(NOPReplaceOrder order)
        {
            if (order == null) return -1;
            lock (_lock)
            {
                if (!_reportById.TryGetValue(order.ReportID ?? "", out var report) || report.LeavesQty <= 0) return -1;
                int type = order.ReplaceExecType;
                // The quantity is what comes off the quantity left (the callers send left less
                // wanted; below 0 it adds); it leaves some working.
                if ((type == 1 || type == 2) && order.OrderQty != 0 && order.OrderQty < report.LeavesQty)
                {
                    report.OrderQty -= order.OrderQty;
                    report.LeavesQty -= order.OrderQty;
                }
                if (type == 0 || type == 2) report.Price = order.Price;
                if (order.StopPrice != 0) report.StopPrice = order.StopPrice;
                if (type == 6) report.OrderType = (int)TCOrderType.Market;
                if (type == 6 && order.TimeInForce != 0) report.TimeInForce = order.TimeInForce;
                Stamp(report);
            }
            OnExecutionReport?.Invoke(order.ReportID);
            return 0;
        }

        /// <summary>Keeps the action asked for a report.</summary>
        public int ChangeOrderAction(string reportID, int action)
        {
            lock (_lock)
            {
                if (!_reportById.ContainsKey(reportID ?? "")) return -1;
                _orderActions[reportID] = action;
            }
            return 0;
        }

        /// <summary>
        /// Type 0 copies the report with the given ID into an RPTExecutionReport (1 found, 0 not);
        /// type 3 lists the report IDs into an RPTReports, type 5 those still working for a
        /// "broker@account@symbol" key and type 4 the last of them. No fills are kept, so type 1
        /// finds none.
        /// </summary>
        public int GetReportData(int type, string reportID, object target)
        {
            lock (_lock)
            {
                if (type == 0 && target is RPTExecutionReport to && _reportById.TryGetValue(reportID ?? "", out var report))
                {
                    report.CopyTo(to);
                    return 1;
                }
                if (type >= 3 && type <= 5 && target is RPTReports list)
                {
                    list.ReportIDs.Clear();
                    foreach (var r in _reports)
                        if (type == 3 || r.LeavesQty > 0 && reportID == r.BrokerID + "@" + r.Account + "@" + r.Symbol)
                            list.ReportIDs.Add(r.ReportID);
                    if (type == 4 && list.Count > 1) list.ReportIDs.RemoveRange(0, list.Count - 1);
                    return list.Count;
                }
            }
            return 0;
        }

        /// <summary>
        /// Hands account data (an ADIAccount, ADIPosition, ADIMargin, ...) of a data type to the
        /// object as the server would, and raises OnAccountUpdate with the count kept for the
        /// mask (for tests, and for a source that a machine may have); the stand-in makes none.
        /// </summary>
        public void PushAccountData(int dataType, string accountMask, object item)
        {
            int count;
            lock (_lock)
            {
                if (!_accountData.TryGetValue(dataType, out var items))
                    _accountData[dataType] = items = new List<KeyValuePair<string, object>>();
                items.Add(new KeyValuePair<string, object>(accountMask ?? "", item));
                count = Matching(dataType, accountMask).Count;
            }
            OnAccountUpdate?.Invoke(dataType, accountMask ?? "", count);
        }

        /// <summary>
        /// Copies the index-th item of a data type (for a mask, or all when the mask is empty) into
        /// the object given; 1 when copied, 0 when there is no such item (its callers read 1 as filled,
        /// 0 as the end of the data).
        /// </summary>
        public int GetAccountData(int dataType, int index, string accountMask, object target)
        {
            object item;
            lock (_lock)
            {
                var items = Matching(dataType, accountMask);
                if (index < 0 || index >= items.Count || target == null || items[index].GetType() != target.GetType()) return 0;
                item = items[index];
            }
            foreach (var p in item.GetType().GetProperties())
            {
                if (!p.CanRead || p.GetIndexParameters().Length > 0) continue;
                if (p.CanWrite)
                    p.SetValue(target, p.GetValue(item));
                else if (p.GetValue(target) is IDictionary toMap && p.GetValue(item) is IDictionary fromMap)
                {
                    toMap.Clear();
                    foreach (DictionaryEntry e in fromMap) toMap[e.Key] = e.Value;
                }
                else if (p.GetValue(target) is IList toList && p.GetValue(item) is IList fromList)
                {
                    toList.Clear();
                    foreach (var e in fromList) toList.Add(e);
                }
            }
            return 1;
        }

        private List<object> Matching(int dataType, string accountMask)
        {
            var found = new List<object>();
            if (_accountData.TryGetValue(dataType, out var items))
                foreach (var kv in items)
                    if (string.IsNullOrEmpty(accountMask) || kv.Key == accountMask) found.Add(kv.Value);
            return found;
        }

        /// <summary>
        /// Asks the server for an account's data of a type (every account's when both are empty);
        /// it comes back through OnAccountUpdate under the mask "broker-account", as 031 and 030
        /// read the answer. Here that is the data handed in for the type; with none, nothing comes back.
        /// </summary>
        public int QueryAccountData(int dataType, string brokerID, string account)
        {
            var answers = new Dictionary<string, int>();
            lock (_lock)
                if (_accountData.TryGetValue(dataType, out var items))
                    foreach (var kv in items)
                        if (string.IsNullOrEmpty(brokerID) && string.IsNullOrEmpty(account) || kv.Key == brokerID + "-" + account)
                            answers[kv.Key] = Matching(dataType, kv.Key).Count;
            foreach (var answer in answers)
                OnAccountUpdate?.Invoke(dataType, answer.Key, answer.Value);
            return 0;
        }

        /// <summary>
        /// Hands in the server's position tracker (its sums by item and sub-key), which later
        /// GetPositionTracker calls copy out, and raises OnPositionTracker, as the server tells of a
        /// changed tracker (for tests, and for a source that a machine may have); the stand-in sums none.
        /// </summary>
        public void PushPositionTracker(adiPositionTracker tracker)
        {
            lock (_lock)
            {
                _positionTracker.Values.Clear();
                foreach (var item in tracker.Values) _positionTracker.Values[item.Key] = new Dictionary<string, long>(item.Value);
            }
            OnPositionTracker?.Invoke();
        }

        /// <summary>Copies the tracker handed in last into the one given; with none, it stays empty.</summary>
        public void GetPositionTracker(adiPositionTracker tracker)
        {
            lock (_lock)
            {
                tracker.Values.Clear();
                foreach (var item in _positionTracker.Values) tracker.Values[item.Key] = new Dictionary<string, long>(item.Value);
            }
        }

        /// <summary>
        /// Hands in the server's result of a general query (the path of its result file or an
        /// "ERROR..." text) under the query's name, and raises it at once with index 0, as the server
        /// sends some results unasked (for tests, and for a source that a machine may have).
        /// </summary>
        public void PushGeneralQueryResult(string queryName, object result)
        {
            lock (_lock) _queryResults[queryName ?? ""] = result;
            OnGeneralQueryReturn?.Invoke(0, queryName, ref result);
        }

        /// <summary>
        /// A query goes to the server; here it is answered with the result handed in for its name,
        /// under the index and name asked. With none handed in, it is not answered.
        /// </summary>
        public int GeneralQuery(int index, string queryName, string queryParam, int contentEncodeType, string accountMask)
        {
            object result;
            lock (_lock)
                if (!_queryResults.TryGetValue(queryName ?? "", out result)) return 0;
            OnGeneralQueryReturn?.Invoke(index, queryName, ref result);
            return 0;
        }

        public int ExtendOrder(int type, int action, string orderData) => 0;

        public void DoSomething(int funcType, int param1, string param2, ref object param3)
        {
        }

        /// <summary>
        /// The order types an account takes, each with its times in force ("LIMIT:ROD,IOC;MARKET:IOC"),
        /// as handed in with the account (PushAccountData, type 1 or 0x1f): its string item
        /// "OrderTypeMatrix", or "SyntheticOrderTypeMatrix" for the synthetic orders (type 1).
        /// The same for every symbol; "" for an account not handed in.
        /// </summary>
        public string GetOrderTypeMatrix(string brokerID, string account, string symbol, int type = 0)
            => FindAccount(brokerID, account)?.GetStringItem(type == (int)Synthetic.yes ? "SyntheticOrderTypeMatrix" : "OrderTypeMatrix") ?? "";

        // The server's other trading rules are not here: no waiting time, and the calendar date
        // is the trading date.
        public string GetNoMarketTrans(string brokerAccount, string symbol) => "";
        public int GetTradeDate(string symbol, int date, int time, int n) => date;
        // The server's general services (its broker mode, ...) are not here: none is set.
        public string GetGeneralService(string name) => "";

        public void TopicSub(string topic)
        {
            _topicContext = SynchronizationContext.Current;
            lock (TopicSubscribers)
            {
                if (!TopicSubscribers.TryGetValue(topic ?? "", out var subscribers))
                    TopicSubscribers[topic ?? ""] = subscribers = new HashSet<CTCTradeAPIEx>();
                subscribers.Add(this);
            }
            TopicBus.Subscribe(topic ?? "");
        }

        /// <summary>
        /// A published topic reaches every object in the process that subscribed it at once, and
        /// through the topic bus the subscribers in the other programs and client types.
        /// </summary>
        public void TopicPublish(string topic, int lParam, string strParam, ref object pvParam)
        {
            Raise(topic, lParam, strParam, ref pvParam, false);
            TopicBus.Publish(topic ?? "", lParam, strParam, pvParam);
        }

        // Raises a topic on its subscribers: on the publisher's thread when it was published here,
        // on each subscriber's own thread (TopicBus.Post) when the bus brought it.
        private static void Raise(string topic, int lParam, string strParam, ref object pvParam, bool carried)
        {
            CTCTradeAPIEx[] subscribers;
            lock (TopicSubscribers)
                subscribers = TopicSubscribers.TryGetValue(topic ?? "", out var set) ? new List<CTCTradeAPIEx>(set).ToArray() : new CTCTradeAPIEx[0];
            foreach (var subscriber in subscribers)
            {
                if (!carried) subscriber.OnSetTopic?.Invoke(topic, lParam, strParam, ref pvParam);
                else
                {
                    object value = pvParam;
                    TopicBus.Post(subscriber._topicContext, () => subscriber.OnSetTopic?.Invoke(topic, lParam, strParam, ref value));
                }
            }
        }

        private static long ParsePrice(string price)
            => long.TryParse(price, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

        // Report times are UTC, packed as yyyyMMdd and HHmmss; the callers show them in local time.
        private static void Stamp(RPTExecutionReport report)
        {
            var now = DateTime.UtcNow;
            report.TransactDate = now.Year * 10000 + now.Month * 100 + now.Day;
            report.TransactTime = now.Hour * 10000 + now.Minute * 100 + now.Second;
        }
    }
}
