// Stands in for the trading server's client library TCQuoteWrapperAPILib (a COM library not served here):
// written from this program's callers; it connects nowhere and invents no market data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TCoreTopics;

namespace TCQuoteWrapperAPILib
{
    // The event delegates OnCommandMsg, OnQuoteData, OnSetTopic and OnSymbolClassificationsUpdate
    // are the interop fragment that part 005 holds (005_GreeksCalculators/src/TCQuoteWrapperAPILib),
    // built into this project.
    public delegate void _ITCQuoteAPIExEvents_OnGeneralQueryReturnEventHandler(int lIndex, string strQueryName, ref object varQueryResult);
    public delegate void _ITCQuoteAPIExEvents_OnUserConfigUpdateEventHandler(string strQueryName, string strData);
    public delegate void _ITCQuoteAPIExEvents_OnUserAppConfigEventHandler(string queryKey, string appConfig);
    public delegate void _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler();
    public delegate void _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler();
    public delegate void _ITCQuoteAPIExEvents_OnProductCurrencyUpdateEventHandler();

    /// <summary>
    /// The quote client. It keeps the subscriptions (a symbol until it is unsubscribed as often as
    /// it was subscribed), topics and user settings it is handed and answers from them: a connect
    /// reports itself connected and its symbol classifications ready, a history request is
    /// answered with the series of the symbol and range asked, a published topic reaches every
    /// quote client in the process that subscribed it, and through the topic bus (TopicBus.cs) its
    /// subscribers in the other programs and on the other client types. Live quotes and Greeks
    /// come only through <see cref="PushQuoteData"/>, the symbols a search finds only through
    /// <see cref="PushSymbols"/>, the classifications only through
    /// <see cref="PushSymbolClassifications"/>, the history only through <see cref="PushHistory"/>,
    /// the results of general queries only through <see cref="PushGeneralQueryResult"/>.
    /// </summary>
    public class TCQuoteAPIEx
    {
        public event _ITCQuoteAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ITCQuoteAPIExEvents_OnQuoteDataEventHandler OnQuoteData;
        public event _ITCQuoteAPIExEvents_OnSetTopicEventHandler OnSetTopic;
        public event _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler OnSymbolClassificationsUpdate;
        public event _ITCQuoteAPIExEvents_OnGeneralQueryReturnEventHandler OnGeneralQueryReturn;
        public event _ITCQuoteAPIExEvents_OnUserConfigUpdateEventHandler OnUserConfigUpdate;
        public event _ITCQuoteAPIExEvents_OnUserAppConfigEventHandler OnUserAppConfig;
        public event _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler OnSymbolLookupUpdate;
        public event _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;
        public event _ITCQuoteAPIExEvents_OnProductCurrencyUpdateEventHandler OnProductCurrencyUpdate;
        /// <summary>
        /// A Greeks subscription (data type 6) as the trading core hands it to its Greeks engine
        /// (TCQuoteAdvAPILib), which answers the Greeks types it was set up for on the client asked.
        /// </summary>
        public static event Action<TCQuoteAPIEx, DataParameters> GreeksSubscribed;

        private readonly object _lock = new object();
        private readonly Dictionary<int, Dictionary<string, DataParameters>> _subscriptions = new Dictionary<int, Dictionary<string, DataParameters>>();
        // How many times each data type and symbol ("1|TC.F.TWF.FITX.202406") is subscribed on this
        // client: the program's widgets share one client, so a symbol stays subscribed until each
        // subscription is withdrawn.
        private readonly Dictionary<string, int> _subscriptionCounts = new Dictionary<string, int>();
        // Topics go at once to every object of this class in the process that subscribed them; the
        // topic bus (TopicBus.cs) carries them to the other programs and client types, as the
        // trading core carries them between programs. As with symbols, a topic stays subscribed on a
        // client until it is unsubscribed as often as it was subscribed.
        private static readonly Dictionary<string, Dictionary<TCQuoteAPIEx, int>> TopicSubscribers = new Dictionary<string, Dictionary<TCQuoteAPIEx, int>>();
        // The thread a topic the bus brings is raised on: the SynchronizationContext of the last TopicSub.
        private SynchronizationContext _topicContext;

        static TCQuoteAPIEx()
        {
            TopicBus.Received = (topic, lParam, strParam, pvParam) => Raise(topic, lParam, strParam, ref pvParam, true);
        }

        private readonly Dictionary<string, string> _userConfig = new Dictionary<string, string>();
        private readonly HashSet<string> _userConfigSubs = new HashSet<string>();
        // The server's symbol list as "symbol,name" rows, searched by SymbolLookup.
        private readonly List<string> _symbols = new List<string>();
        // Expiration dates (yyyyMMdd) by symbol, answered by GetExpirationDate.
        private readonly Dictionary<string, string> _expirationDates = new Dictionary<string, string>();
        // The classification tree: the "code,name" rows under each path of codes ("FUT|TWF|FITX").
        private readonly Dictionary<string, List<string>> _classifications = new Dictionary<string, List<string>>();
        // History items (bars or ticks) by data type and symbol ("4|TC.F.TWF.FITX.202406").
        private readonly Dictionary<string, List<object>> _history = new Dictionary<string, List<object>>();
        // The results of general queries by query name, answered by GeneralQuery.
        private readonly Dictionary<string, object> _queryResults = new Dictionary<string, object>();

        private string _hostAddress;
        private string _systemName;
        private bool _isConnected;

        /// <summary>
        /// Records where the code would connect, reports the connection (type 2, code 1), then that
        /// the symbol classifications are there to be read (those handed in so far).
        /// </summary>
        public int Connect(string hostAddress, string systemName, string serviceKey, int connectType)
        {
            _hostAddress = hostAddress;
            _systemName = systemName;
            _isConnected = true;
            OnCommandMsg?.Invoke((int)eSYSTEM_MESSAGE_TYPE.STM_CONNECTION, (int)eSYSTEM_MESSAGE_CONNECTION.STE_CONNECTION, "");
            OnSymbolClassificationsUpdate?.Invoke();
            return 0;
        }

        public void Disconnect()
        {
            if (!_isConnected) return;
            _isConnected = false;
            lock (_lock) { _subscriptions.Clear(); _subscriptionCounts.Clear(); }
            OnCommandMsg?.Invoke((int)eSYSTEM_MESSAGE_TYPE.STM_CONNECTION, (int)eSYSTEM_MESSAGE_CONNECTION.STE_DISCONNECT, "");
        }

        /// <summary>
        /// Keeps the subscription. A history request (types 2 to 5, 9, 10, 700) is answered at once
        /// with a series for the symbol and range asked, holding the items handed in for that data
        /// type and symbol (the range is not applied to them); live data types wait for a push.
        /// </summary>
        public void SubQuote(int dataType, DataParameters param)
        {
            if (param == null) return;
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(dataType, out var bySymbol))
                    _subscriptions[dataType] = bySymbol = new Dictionary<string, DataParameters>();
                bySymbol[param.Symbol ?? ""] = param;
                _subscriptionCounts.TryGetValue(dataType + "|" + param.Symbol, out int count);
                _subscriptionCounts[dataType + "|" + param.Symbol] = count + 1;
            }
            if (dataType == (int)OnQuoteDataType.LAPI_QUOTE_DATA_TYPE_GREEKS)
                GreeksSubscribed?.Invoke(this, param);
            object series = null;
            switch (dataType)
            {
                case 2: case 10: case 700:
                    series = Fill(new TimeAndSales { Symbol = param.Symbol, StartTime = param.StartTime, EndTime = param.EndTime }, dataType);
                    break;
                case 3:
                    series = Fill(new PriceByVolume { Symbol = param.Symbol, StartTime = param.StartTime, EndTime = param.EndTime }, dataType);
                    break;
                case 4: case 5: case 9:
                    series = Fill(new TechanicalAnalysis { Symbol = param.Symbol, StartTime = param.StartTime, EndTime = param.EndTime }, dataType);
                    break;
            }
            if (series != null)
                OnQuoteData?.Invoke(param.SecurityType, dataType, series);
        }

        private QuoteSeries<TItem> Fill<TItem>(QuoteSeries<TItem> series, int dataType) where TItem : class
        {
            lock (_lock)
                if (_history.TryGetValue(dataType + "|" + series.Symbol, out var items))
                    series.Items.AddRange(items.OfType<TItem>());
            return series;
        }

        public void UnsubQuote(int dataType, DataParameters param)
        {
            if (param == null) return;
            lock (_lock)
            {
                if (_subscriptionCounts.TryGetValue(dataType + "|" + param.Symbol, out int count) && count > 1)
                {
                    _subscriptionCounts[dataType + "|" + param.Symbol] = count - 1;
                    return;
                }
                _subscriptionCounts.Remove(dataType + "|" + param.Symbol);
                if (_subscriptions.TryGetValue(dataType, out var bySymbol))
                    bySymbol.Remove(param.Symbol ?? "");
            }
        }

        /// <summary>
        /// Hands a quote, Greeks or user-defined item to the subscribers as the server would
        /// (for tests, and for a feed that a machine may have); the stand-in makes none itself.
        /// A quote (data type 1) reaches them only for a symbol subscribed on this client, as the
        /// server sends quotes only of those.
        /// </summary>
        public void PushQuoteData(int symbolType, int dataType, object quoteData)
        {
            if (dataType == (int)OnQuoteDataType.LAPI_QUOTE_DATA_TYPE_QUOTE && quoteData is QuoteDataBase quote)
            {
                lock (_lock)
                {
                    if (!_subscriptions.TryGetValue(dataType, out var bySymbol) || !bySymbol.ContainsKey(quote.Symbol ?? ""))
                        return;
                }
            }
            OnQuoteData?.Invoke(symbolType, dataType, quoteData);
        }

        /// <summary>Hands over symbols of the server's list as "symbol,name" rows (for tests, and a feed a machine may have).</summary>
        public void PushSymbols(params string[] rows)
        {
            lock (_lock) _symbols.AddRange(rows);
            OnSymbolLookupUpdate?.Invoke();
        }

        /// <summary>
        /// Hands over one path of the server's symbol classifications as "code,name" rows from the
        /// top down: <paramref name="classify"/> ("FUT", "OPT", "STK", ...), then an exchange, a
        /// class, and so on to a symbol (for tests, and a feed a machine may have). Each row becomes
        /// a child of the rows before it, and the clients are told the classifications changed.
        /// </summary>
        public void PushSymbolClassifications(string classify, params string[] rows)
        {
            lock (_lock)
            {
                string path = classify ?? "";
                foreach (string row in rows)
                {
                    if (!_classifications.TryGetValue(path, out var children))
                        _classifications[path] = children = new List<string>();
                    if (!children.Contains(row)) children.Add(row);
                    path += "|" + row.Split(',')[0];
                }
            }
            OnSymbolClassificationsUpdate?.Invoke();
        }

        /// <summary>
        /// Hands over the server's history of a symbol for a data type: bars
        /// (<see cref="TechanicalAnalysisItem"/>, types 4, 5, 9) or ticks (<see cref="TimeAndSalesItem"/>,
        /// types 2, 10, 700), in time order, which later history requests are answered with (for
        /// tests, and a feed a machine may have).
        /// </summary>
        public void PushHistory(int dataType, string symbol, params object[] items)
        {
            lock (_lock)
            {
                if (!_history.TryGetValue(dataType + "|" + symbol, out var kept))
                    _history[dataType + "|" + symbol] = kept = new List<object>();
                kept.AddRange(items);
            }
        }

        /// <summary>Hands over a symbol's expiration date (yyyyMMdd) as the server knows it (for tests, and a feed a machine may have).</summary>
        public void PushExpirationDate(string symbol, string date)
        {
            lock (_lock) _expirationDates[symbol ?? ""] = date;
        }

        public void TopicSub(string topic)
        {
            _topicContext = SynchronizationContext.Current;
            lock (TopicSubscribers)
            {
                if (!TopicSubscribers.TryGetValue(topic ?? "", out var subscribers))
                    TopicSubscribers[topic ?? ""] = subscribers = new Dictionary<TCQuoteAPIEx, int>();
                subscribers[this] = subscribers.TryGetValue(this, out int count) ? count + 1 : 1;
            }
            TopicBus.Subscribe(topic ?? "");
        }

        public void TopicUnsub(string topic)
        {
            lock (TopicSubscribers)
                if (TopicSubscribers.TryGetValue(topic ?? "", out var subscribers) && subscribers.TryGetValue(this, out int count))
                    if (count > 1) subscribers[this] = count - 1; else subscribers.Remove(this);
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
            TCQuoteAPIEx[] subscribers;
            lock (TopicSubscribers)
                subscribers = TopicSubscribers.TryGetValue(topic ?? "", out var set) ? new List<TCQuoteAPIEx>(set.Keys).ToArray() : new TCQuoteAPIEx[0];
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

        /// <summary>
        /// Keeps a user setting under its query name and item (014's risk settings: 1 the user's,
        /// 2 the default) and tells the subscribers of that item, in the form a query is answered.
        /// </summary>
        public void SetUserConfig(string queryName, int type, string data)
        {
            bool subscribed;
            lock (_lock)
            {
                _userConfig[queryName + "|" + type] = data;
                subscribed = _userConfigSubs.Contains(queryName + "|" + type);
            }
            if (subscribed)
                OnUserConfigUpdate?.Invoke(queryName, type + "|" + data);
        }

        public void SubUserConfig(string queryName, int funcCode)
        {
            lock (_lock) _userConfigSubs.Add(queryName + "|" + funcCode);
        }

        /// <summary>
        /// Answers with the setting kept under the query name and item, if there is one, as
        /// "item|data" under the query name (RiskSetting's QuoteAPI_OnUserConfigUpdate reads it so).
        /// </summary>
        public void QueryUserConfig(string queryName, int funcCode)
        {
            string data;
            lock (_lock)
                if (!_userConfig.TryGetValue(queryName + "|" + funcCode, out data)) return;
            OnUserConfigUpdate?.Invoke(queryName, funcCode + "|" + data);
        }

        /// <summary>
        /// Hands in the server's result of a general query (the path of its result file or an
        /// "ERROR..." text) under the query's name, and raises it at once with index 0, as the server
        /// sends some results unasked, such as RiskNotification (for tests, and a feed a machine may have).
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

        public void DoSomething(int funcType, int param1, string param2, ref object param3)
        {
        }

        // Symbol lookups: the stand-in holds no symbol database, so every answer is empty but the
        // classifications, the names and searches of the symbols and the dates that the Push calls hand it.

        /// <summary>
        /// The "code,name" rows under the path of codes given (the arguments up to the first empty
        /// one), joined by '|'; "" for a path with nothing handed in under it.
        /// </summary>
        public string GetSymbolClassifications(string classify, string exchange, string symbol, string month, string callPut)
        {
            string path = classify ?? "";
            foreach (string code in new[] { exchange, symbol, month, callPut })
            {
                if (string.IsNullOrEmpty(code)) break;
                path += "|" + code;
            }
            lock (_lock) return _classifications.TryGetValue(path, out var rows) ? string.Join("|", rows) : "";
        }
        /// <summary>The name of a symbol in the server's list ("symbol,name" rows); "" when none.</summary>
        public string GetSymbolName(string symbol)
        {
            string prefix = (symbol ?? "") + ",";
            lock (_lock) return _symbols.Find(row => row.StartsWith(prefix, StringComparison.Ordinal))?.Substring(prefix.Length) ?? "";
        }
        public string GetExpirationDate(string symbol)
        {
            lock (_lock) return _expirationDates.TryGetValue(symbol ?? "", out var date) ? date : "";
        }
        public string GetProductCurrency(string symbol) => "";
        public string GetCurrencyExchangeRate(string currency) => "";
        /// <summary>One field of a symbol's instrument information (TCoreAPI.Util asks field by field).</summary>
        public string GetInstrumentInfo(string symbol, string key) => "";
        /// <summary>
        /// Symbol search: the server answers with items joined by '|' (TCoreAPI.Quote.SymbolLookup).
        /// The paged search (lookup type 0, "page||count||filter", pages from 0) answers the number
        /// of rows whose symbol or name holds the filter (any case), then that page's rows. A search
        /// for a text alone (lookup type 0, or the count of rows wanted: 031's and 014's lookups of a
        /// symbol) answers those rows themselves. With no symbols handed over, or another kind of
        /// search (types below 0), there is no answer ("").
        /// </summary>
        public string SymbolLookup(int lookupType, string param)
        {
            string[] parts = (param ?? "").Split(new[] { "||" }, StringSplitOptions.None);
            int page, count;
            List<string> found;
            lock (_lock)
            {
                if (_symbols.Count > 0 && lookupType >= 0 && parts.Length == 1 && parts[0] != "")
                    return string.Join("|", _symbols.FindAll(row => row.IndexOf(parts[0], StringComparison.OrdinalIgnoreCase) >= 0));
                if (_symbols.Count == 0 || lookupType != 0 || parts.Length != 3 || !int.TryParse(parts[0], out page) || !int.TryParse(parts[1], out count))
                    return "";
                found = _symbols.FindAll(row => row.IndexOf(parts[2], StringComparison.OrdinalIgnoreCase) >= 0);
            }
            return string.Join("|", new[] { found.Count.ToString() }.Concat(found.Skip(page * count).Take(count)));
        }

        /// <summary>No holiday calendar here: 0, not a holiday.</summary>
        public int isHoliday(string date, string symbol) => 0;
    }
}
