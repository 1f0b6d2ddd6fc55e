/*
 * Holds the state and entry points of an order service that talks to a native trade API and keeps
 * accounts, execution and fill reports, positions and margins in dictionaries, each group guarded
 * by its own reader-writer lock. The static constructor runs once per process and resolves the
 * system name, host address, service key and strategy file paths from XML and ini files. Each
 * instance constructor resolves logging and service factories from the service locator, starts one
 * shared leaves-quantity worker and subscribes to event-platform channels. Account lookups read
 * the dictionaries under _AccountLock, and time-in-force queries parse the order-type matrix
 * string the trade API returns. A silent-mode event either disconnects and clears account,
 * position and report state, or reconnects.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;

using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Domains.Services;

using Puzzle.Predefine.Interfaces;

using Puzzle.Predefine.Interfaces.Infrastructure;

using CommonServiceLocator;

using Puzzle.Interfaces.Infrastructure;

using TCoreAPI;
using static TCoreAPI.Util;

using Puzzle.Predefine.Enum;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// 用以構造存取永久資料與應用程式資訊的檔名
        /// </summary>

        private const string PERMENENTDATA_FILE_NAME = "I4Framework.PermanentData.xml";
        /// <summary>
        /// AppInfo.xml is read from the folder one level above the base directory; PROPERTY_ENTRY
        /// is passed to both XmlDictionary instances as the entry name.
        /// </summary>
        private const string APPINFO_FILE_NAME = "AppInfo.xml";
        private const string PROPERTY_ENTRY = "property";

        /// <summary>
        /// Lookup keys: the system name goes through the global permanent-data lookup, the host
        /// address through the permanent-data XML and the service key through the AppInfo XML.
        /// </summary>
        private const string GET_SYSTEMNAME = "TCSystemName";
        private const string GET_TCHOSTADDRESS = "TCHostAddress";
        private const string GET_SERVICE_KEY = "ServiceKey";

        private const string PORTFOLIO_DEFAULT_FILE_NAME = "InvestGroupSetting_default.ini";
        private const string PORTFOLIO_FILE_NAME = "InvestGroupSetting.ini";

        private const string GET_APP_ID = "APPID";
        private const string GET_APP_NAME = "APPNAME";
        private const string GET_ENGLISH_APP_NAME = "ENGLISHAPPNAME";
        private const string GET_WEB_URL = "WEBURL";
        private const string GET_DISPLAY_WEB_URL = "DISPLAYWEBURL";

        /// <summary>
        /// 用以存取永久資料與應用程式資訊的檔案格式转换器
        /// </summary>
        private static XmlDictionary _xmlAppInfo_ = null;
        /// <summary>
        /// Both are assigned once in the static constructor and stay null if that constructor
        /// throws before reaching them.
        /// </summary>
        private static XmlDictionary _xmlPermanentData_ = null;

        /// <summary>
        /// _serviceID_拿來連線使用，需問行情商取得服務ID
        /// </summary>
        private static string _serviceID_ = "YOUR_SERVICE_ID";

        /// <summary>
        /// 拿來連線的行情host註冊位置，没抓到預設為本機
        /// </summary>
        private static string _hostAddress_ = ".";

        /// <summary>
        /// 拿來連線的統一接點系統名稱，正式系統預設正式
        /// </summary>
        private static string _systemName_ = "AlgoMaster64UAT";

        private static int _connectType_ = 1;

        /// <summary>
        /// Used by the time-in-force, no-market and topic-publish methods without a null check, so
        /// those calls need it to be set first; only the silent-mode handler checks it for null.
        /// </summary>
        private TCTradeWrapperAPILib.CTCTradeAPIEx _tradeApi;

        private TCTradeAdvAPILib.TradeAdvAPI _tradeAdvAPI;

        public static string TCoreExtCommand_FitOrderFreq = "FitOrderFreq=1";

        private bool _isConnected = false;

        private bool _isConnecting = false;

        /// <summary>
        /// Makes InitializeProcessMessageService run its subscription only on the first call.
        /// </summary>
        private bool _isProcessMessageServiceInitialized = false;

        /// <summary>
        /// 保留符號的換算乘數，供款值與買賣力道計算使用
        /// </summary>
        private static ReaderWriterLock _coverterLock_ = new ReaderWriterLock();
        /// <summary>
        /// Both dictionaries are meant to be read and written under _coverterLock_.
        /// </summary>
        private static Dictionary<string, decimal> _convertDict_ = new Dictionary<string, decimal>();
        private static Dictionary<string, string> _productShowNameDict_ = new Dictionary<string, string>();

        /// <summary>
        /// 保留所有委託的商品內容字典，供IsValiablePrice委託商品價格檢查使用
        /// </summary>
        private static ReaderWriterLock _instrumentLock_ = new ReaderWriterLock();
        private static Dictionary<string, InstrumentInfo> _instrumentDict_ = new Dictionary<string, InstrumentInfo>();

        /// <summary>
        /// Static, but each constructor assigns it again, so every instance logs through the logger
        /// resolved by the most recently constructed one.
        /// </summary>
        private static ICommonLogs _logManager;

        private string _orderWorkSetID;

        private string _reportStoreID;

        /// <summary>
        /// 取得各種獨立服務介面的服務工廠
        /// </summary>
        private IDedicatedEventServiceFactory _dsFactor;

        private IMassiveEventService _orderWorkSet;

        private IDedicatedEventService _reportStore;

        private IGobalSetting _gobalSetting;

        /// <summary>
        /// 向報價或推播主機訂閱與取消訂閱的事件推動平台
        /// </summary>
        private IEventPlatformFactory _eventPlatformFactory;

        /// <summary>
        /// Filled by the constructor with one entry per channel. UpdateCanOpenVolume indexes
        /// CanOpenVolumeUpdate directly, so it depends on the constructor having added that entry.
        /// </summary>
        private Dictionary<EventPlatformChannelEnum, IEventPlatform> eventPlatformDictionary = new Dictionary<EventPlatformChannelEnum, IEventPlatform>();

        private readonly char[] __delim = new char[] { ':' };

        /// <summary>
        /// GetTradingAccount(bool) picks between these two. The silent-mode handler clears both
        /// under the writer lock.
        /// </summary>
        private Dictionary<string, TradingAccount> _singleExchangeAccounts = new Dictionary<string, TradingAccount>();
        private Dictionary<string, TradingAccount> _accounts = new Dictionary<string, TradingAccount>();

        /// <summary>
        /// Nested index broker id → account id → order exchange → symbol type, read by the
        /// four-argument GetTradingAccount.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<SymbolType, TradingAccount>>>> _brokerid_accountid_orderexchange_symboltype_map = new Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<SymbolType, TradingAccount>>>>();

        /// <summary>
        /// Guards _singleExchangeAccounts, _accounts and the four-level map.
        /// </summary>
        private ReaderWriterLock _AccountLock = new ReaderWriterLock();

        /// <summary>
        /// 保留成交資訊
        /// </summary>
        private ReaderWriterLock _FillReportLock = new ReaderWriterLock();
        private ReaderWriterLock _ExecReportLock = new ReaderWriterLock();
        private ReaderWriterLock _MarginLock = new ReaderWriterLock();
        /// <summary>
        /// Slim lock paired with the static infoDictionary below, so it is shared across all
        /// instances.
        /// </summary>
        private static readonly ReaderWriterLockSlim infoReaderWriterLockSlim = new ReaderWriterLockSlim();
        private static readonly Dictionary<string, InstrumentInfo> infoDictionary = new Dictionary<string, InstrumentInfo>();
        public bool _bReplyWorgingOrderQty = false;

        private ReaderWriterLock _PositionLock = new ReaderWriterLock();
        private ReaderWriterLock _StrategyReportLock = new ReaderWriterLock();

        /// <summary>
        /// Static: only the first constructed instance creates and starts it, and later instances
        /// reuse it.
        /// </summary>
        private static LeavesQtyWorker leavesqtyWorker = null;

        /// <summary>
        /// A fresh GUID per instance. _shortID keeps the part before the first hyphen and is used
        /// as the log prefix, for example "[1a2b3c4d]".
        /// </summary>
        private string _serviceGUID = System.Guid.NewGuid().ToString();
        private string _shortID = string.Empty;

        /// <summary>
        /// When still empty at static construction, these are set to OrderStrategy.ini and
        /// OrderStrategyHistory.ini next to the entry assembly.
        /// </summary>
        public static string OrderStrategyFile = "";
        public static string OrderStrategyHistoryFile = "";
        public static string _workSetOrderGroupName_ = "TCoreOrderService";
        public static string _workSetOrderSubGroup_ = "WorkSetOrderGroup";

        /// <summary>
        /// Exposed through AllowExchange as the same set instance, so callers that change the
        /// returned set change this field.
        /// </summary>
        private HashSet<string> _allowExchange = new HashSet<string>() { "SSE", "CFFEX", "DCE", "SHFE", "CZCE", "INE" };

        private Dictionary<string, string> _accountsName = new Dictionary<string, string>();
        private Dictionary<string, string> _accountsShowName = new Dictionary<string, string>();
        private Dictionary<string, Dictionary<string, ExecutionReport>> _executionReport = new Dictionary<string, Dictionary<string, ExecutionReport>>();
        private Dictionary<string, List<string>> _executionReport_list = new Dictionary<string, List<string>>();
        private Dictionary<string, ExecutionReport> _executionReport_all = new Dictionary<string, ExecutionReport>();
        private List<string> _executionReport_list_all = new List<string>();
        private Dictionary<string, Dictionary<string, FilledReport>> _filledReports = new Dictionary<string, Dictionary<string, FilledReport>>();
        private Dictionary<string, Dictionary<string, Position>> _positions = new Dictionary<string, Dictionary<string, Position>>();
        private Dictionary<string, Dictionary<string, Position>> _grpacctpositions = new Dictionary<string, Dictionary<string, Position>>();
        private Dictionary<string, Dictionary<string, BalanceMargin>> _balMargins = new Dictionary<string, Dictionary<string, BalanceMargin>>();
        private Dictionary<string, Dictionary<string, HedgePool>> _hedgePools = new Dictionary<string, Dictionary<string, HedgePool>>();
        private Dictionary<string, string> _T0Stock = new Dictionary<string, string>();
        private Dictionary<string, SimPosition> _simPositions = new Dictionary<string, SimPosition>();
        private Dictionary<string, Action<object>> _queryMarginCallback = new Dictionary<string, Action<object>>();
        private Dictionary<string, decimal> _queryMarginTopicToMargin = new Dictionary<string, decimal>();
        private Dictionary<string, string> _WaitMarginTopic = new Dictionary<string, string>();

        private List<Portfolio> _portfolios = new List<Portfolio>();

        private Dictionary<string, Dictionary<string, int>> _dctLeavesQty = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> _dctFireLeavesQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Object available for lock statements, alongside the leaves-quantity dictionaries above.
        /// </summary>
        private readonly object lockObj = new object();

        /// <returns>回傳帳戶的清單 GetProperty("status")=="ACTIVE"的都是可下單的，(無下權限的在盤中查詢帳戶，會收到RejectEventHandler)</returns>
        public List<TradingAccount> GetTradingAccount()
        {
            // Defaults to single-exchange mode.
            return GetTradingAccount(true);
        }

        public List<TradingAccount> GetTradingAccount(bool SingleExchangeMode = true)
        {
            List<TradingAccount> accounts = new List<TradingAccount>();
            // A timeout of -1 waits indefinitely for the reader lock. Only the single-exchange
            // branch logs and catches exceptions.
            _AccountLock.AcquireReaderLock(-1);
            if (SingleExchangeMode)
            {
                _logManager.Info(string.Format("[{0}] TCoreOrderService GetTradingAccount", _shortID));
                try
                {
                    // ToList builds a new list, so later changes to the dictionary do not alter
                    // what the caller receives; the account objects themselves are shared.
                    accounts = _singleExchangeAccounts.Values.ToList();
                }
                catch (Exception ex)
                {
                    _logManager.Error(string.Format("[{0}] TCoreOrderService GetTradingAccount Excpetion[{1}]", _shortID, ex.ToString()));
                }
            }
            else
            {
                // Returns every account, not only those in the single-exchange set.
                accounts = _accounts.Values.ToList();
            }
            _AccountLock.ReleaseReaderLock();
            return accounts;
        }

        public string GetNoMarketTrans(TradingAccount tradingAccount, string symbol)
        {
            return GetNoMarketTrans(tradingAccount.BrokerId, tradingAccount.AccountId, symbol);
        }

        public string GetNoMarketTrans(string brokerId, string accountId, string symbol)
        {
            // Joins broker and account into one key with a hyphen, for example "B1" and "A9"
            // become "B1-A9". GetTimeInForce passes them as separate arguments instead.
            return _tradeApi.GetNoMarketTrans(brokerId + "-" + accountId, symbol);
        }

        /// <summary>
        /// Searches only the single-exchange dictionary and returns null when the key is absent.
        /// </summary>
        public TradingAccount GetTradingAccount(string accountKey)
        {
            if (_singleExchangeAccounts.ContainsKey(accountKey))
            {
                return _singleExchangeAccounts[accountKey];
            }
            return null;
        }

        public string GetTimeInForce(TradingAccount tradingAccount, string symbol, int synthetic = 0)
        {
            return GetTimeInForce(tradingAccount.BrokerId, tradingAccount.AccountId, symbol, synthetic);
        }

        public string GetTimeInForce(string brokerId, string accountId, string symbol, int synthetic = 0)
        {
            // Returns the raw order-type matrix, upper-cased, with no parsing.
            return _tradeApi.GetOrderTypeMatrix(brokerId, accountId, symbol, synthetic).ToUpper();
        }

        public List<TimeInForce> GetTimeInForce(TradingAccount tradingAccount, string symbol, OrderType orderType, int synthetic = 0)
        {
            return GetTimeInForce(tradingAccount.BrokerId, tradingAccount.AccountId, symbol, orderType, synthetic);
        }

        /// <summary>
        /// Parses the matrix into the time-in-force values allowed for one order type. Segments are
        /// separated by ';' and the first segment containing the order-type word is used. For
        /// example, "LIMIT:ROD:IOC;MARKET:IOC:FOK" with MARKET selects "MARKET:IOC:FOK" and returns
        /// [IOC, FOK].
        /// </summary>
        public List<TimeInForce> GetTimeInForce(string brokerId, string accountId, string symbol, OrderType orderType, int synthetic = 0)
        {
            //ROD:IOC:FOK;ROD:IOC:FOK
            string tif = _tradeApi.GetOrderTypeMatrix(brokerId, accountId, symbol, synthetic).ToUpper();

            // A matrix with no ';' yields a one-element list holding default(TimeInForce), not an
            // empty list.
            if (!tif.Contains(";"))
            {
                return new List<TimeInForce>() { default(TimeInForce) };
            }

            string[] tiflist = tif.Split(new char[] { ';' });

            string write_tif = string.Empty;
            string asking_for_tif = string.Empty;

            // STOP and STOPLIMIT both search for the word "STOP"; Undefined and unknown types
            // return the one-element default list.
            switch (orderType)
            {
                case OrderType.LIMIT:
                    asking_for_tif = "LIMIT";
                    break;

                case OrderType.MARKET:
                    asking_for_tif = "MARKET";
                    break;

                case OrderType.STOP:
                case OrderType.STOPLIMIT:
                    asking_for_tif = "STOP";
                    break;

                case OrderType.Undefined:
                default:
                    return new List<TimeInForce>() { default(TimeInForce) };
            }

            // Matching uses Contains, so a segment such as "STOPLIMIT:..." placed before the
            // "LIMIT" segment would also be taken for a LIMIT request.
            for (int i = 0; i < tiflist.Length; i++)
            {
                if (tiflist[i].ToUpper().Contains(asking_for_tif))
                {
                    write_tif = tiflist[i].ToUpper();
                    break;
                }
            }

            // Results always come in the order ROD, IOC, FOK, whatever their order in the segment.
            // If no segment matched, write_tif stays empty and the list is empty.
            List<TimeInForce> TimeInforceMode = new List<TimeInForce>();
            if (write_tif.Contains("ROD"))
            {
                TimeInforceMode.Add(TimeInForce.ROD);
            }
            if (write_tif.Contains("IOC"))
            {
                TimeInforceMode.Add(TimeInForce.IOC);
            }

            if (write_tif.Contains("FOK"))
            {
                TimeInforceMode.Add(TimeInForce.FOK);
            }

            return TimeInforceMode;
        }

        /// <summary>
        /// Any empty key part, or SymbolType.Undefined, returns null without taking the lock. A miss
        /// at any level of the four-level map also returns null.
        /// </summary>
        public TradingAccount GetTradingAccount(string brokerId, string accountId, string orderExchange, SymbolType symbolType)
        {
            TradingAccount tradingAccount = null;

            if (string.IsNullOrEmpty(brokerId)
                || string.IsNullOrEmpty(accountId)
                || string.IsNullOrEmpty(orderExchange)
                || symbolType == SymbolType.Undefined)
            {
                return tradingAccount;
            }

            // Each level is checked with ContainsKey before indexing the next, so a miss at any
            // depth leaves the result null instead of throwing.
            _AccountLock.AcquireReaderLock(-1);
            if (_brokerid_accountid_orderexchange_symboltype_map.ContainsKey(brokerId)
                && _brokerid_accountid_orderexchange_symboltype_map[brokerId].ContainsKey(accountId)
                && _brokerid_accountid_orderexchange_symboltype_map[brokerId][accountId].ContainsKey(orderExchange)
                && _brokerid_accountid_orderexchange_symboltype_map[brokerId][accountId][orderExchange].ContainsKey(symbolType))
            {
                tradingAccount = _brokerid_accountid_orderexchange_symboltype_map[brokerId][accountId][orderExchange][symbolType];
            }
            _AccountLock.ReleaseReaderLock();

            return tradingAccount;
        }

        /// <summary>
        /// 註冊ProcessMessageService事件，管理ICR至BIND
        /// </summary>
        public void InitializeProcessMessageService()
        {
            if (_isProcessMessageServiceInitialized)
            {
                return;
            }
            _isProcessMessageServiceInitialized = true;

            // Every non-null message sent on the UI send channel is forwarded as a string to the
            // trade API topic; the result reference is ignored.
            EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.UIFrameworkSendMessage).Subscribe(s =>
            {
                if (s == null)
                {
                    return;
                }
                object result = string.Empty;
                _tradeApi.TopicPublish("ProcessMessageServiceTopicName", 0, s.ToString(), ref result);
            });
        }

        /// <summary>
        /// Resolved from the service locator on first access and cached afterwards.
        /// </summary>
        private IEventPlatformFactory EventPlatformFactory
        {
            get
            {
                if (_eventPlatformFactory == null)
                {
                    _eventPlatformFactory = ServiceLocator.Current.GetInstance<IEventPlatformFactory>();
                }

                return _eventPlatformFactory;
            }
        }

        /// <summary>
        /// Fetches the channel from the factory on each call rather than caching it.
        /// </summary>
        public IEventPlatform GetReceiveEventPlatform()
        {
            return EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.UIFrameworkReceiveMessage);
        }

        public IEventPlatform GetSendEventPlatform()
        {
            return EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.UIFrameworkSendMessage);
        }

        public Action OnReportReset { get; set; }

        /// <summary>
        /// OrderService註冊用
        /// </summary>
        public Action<bool> OnInitialized { get; set; }

        public Action OnAccountUpdate { get; set; }

        /// <summary>
        /// PositionService重算部位註冊
        /// </summary>
        public Action<string, string, string, List<string>> OnPositionRemove { get; set; }

        public Action<string, string, string, List<string>> OnGrpAcctPositionRemove { get; set; }

        public Action<Position, string /*CurrentBrokerId*/, bool> OnPosition { get; set; }

        public Action<Position, string /*CurrentBrokerId*/, bool> OnGrpAcctPosition { get; set; }

        public Action<BalanceMargin, string /*CurrentBrokerId*/, bool> OnBalanceMargin { get; set; }

        public Action<ExecutionReport, string /*CurrentBrokerId*/, bool> OnExecutionReport { get; set; }

        public Action<ExecutionReport, string /*CurrentBrokerId*/, bool> OnQueryExecutionReport { get; set; }

        public Action<FilledReport, string /*CurrentBrokerId*/, bool> OnFilledReport { get; set; }

        public Action<HedgePool, string /*CurrentBrokerId*/, bool> OnHedgePool { get; set; }

        public Action<string, string, string> OnError { get; set; }

        public Action<SimPosition, bool> OnSimPosition { get; set; }

        public Action<List<SimPosition>> OnQuerySimPosition { get; set; }

        public Action<List<Portfolio>> OnPortfolioUpdate { get; set; }

        public Action<string, string, string, int, int> OnWorgingOrderQty { get; set; }

        public Action<StrategyReport, string, bool> OnStrategyReport { get; set; }

        public Action<StrategyReport, string, bool> OnQueryStrategyReport { get; set; }

        /// <summary>
        /// Returns the live set rather than a copy.
        /// </summary>
        public HashSet<string> AllowExchange
        {
            get { return _allowExchange; }
        }

        /// <summary>
        ///建構函式
        /// </summary>
        static TCoreOrderService()
        {
            // Exceptions are caught and traced so type initialization does not fail. Fields
            // assigned before the failing step keep their new values, and later ones keep their
            // defaults.
            try
            {
                //用检索法取得程式啟動目錄，建構存取永久大档與程式資訊用的格式轉換器
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Permanent data lives three folders above the base directory. The
                // null-conditional chain gives a null folder when the directory is too shallow.
                _xmlPermanentData_ = new XmlDictionary(dir?.Parent?.Parent?.Parent?.FullName,
                    PERMENENTDATA_FILE_NAME,
                    PROPERTY_ENTRY);
                _xmlAppInfo_ = new XmlDictionary(dir?.Parent?.FullName,
                      APPINFO_FILE_NAME,
                      PROPERTY_ENTRY);

                //SystemName會先檢索 永久資料 中是否有Key，沒有則使用App Key
                string systemName = I4Framework.Func.GetAppGlobalPermanentData(GET_SYSTEMNAME);
                string sessionType = "";

                // The last non-blank trimmed line of SessionType.ini wins; for example, lines
                // "REAL", "", "SIM" give "SIM".
                string sessionFullPath = I4Framework.Prop.AppManagerPath + "SessionType.ini";
                if (File.Exists(sessionFullPath))
                {
                    string[] line = File.ReadAllLines(sessionFullPath);
                    foreach (string str in line)
                    {
                        if (str.Trim() == "")
                            continue;
                        sessionType = str.Trim();
                    }
                }

                // Appends "_SIM" only once: "X" becomes "X_SIM" and "X_SIM" stays as it is. If the
                // lookup returned null, EndsWith throws here and the catch leaves the default
                // system name.
                if (sessionType == "SIM" && !systemName.EndsWith("_SIM"))
                {
                    systemName += "_SIM";
                }


                // If the lookup returned null and the session is not SIM, the system name becomes
                // null rather than keeping its default.
                _systemName_ = systemName;

                //HostAddresss會先檢索 永久資料 中是否有Host資料，沒有則使用本機位址
                string hostAddress;
                // A null or empty lookup keeps the "." default.
                if (string.IsNullOrEmpty(hostAddress = _xmlPermanentData_.LookupXml(GET_TCHOSTADDRESS)))
                {
                }
                else
                {
                    _hostAddress_ = hostAddress;
                }

                string serviceID;
                // A null or empty lookup keeps the initial service ID.
                if (string.IsNullOrEmpty(serviceID = _xmlAppInfo_.LookupXml(GET_SERVICE_KEY)))
                {
                }
                else
                {
                    _serviceID_ = serviceID;
                }

                if (string.IsNullOrEmpty(OrderStrategyFile))
                {
                    // The path is built with a backslash separator next to the entry assembly's
                    // folder.
                    FileInfo fi = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                    OrderStrategyFile = fi.Directory.FullName + "\\OrderStrategy.ini";
                }

                if (string.IsNullOrEmpty(OrderStrategyHistoryFile))
                {
                    FileInfo fi = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                    OrderStrategyHistoryFile = fi.Directory.FullName + "\\OrderStrategyHistory.ini";
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        public TCoreOrderService()
        {
            // A GUID string always contains a hyphen, so IndexOf never returns -1 here.
            _shortID = _serviceGUID.Substring(0, _serviceGUID.IndexOf('-'));
            // These locator lookups require the container to be configured before the first
            // instance is created.
            _logManager = ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance();
            _dsFactor = ServiceLocator.Current.GetInstance<IDedicatedEventServiceFactory>();
            _gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();

            // Only the first instance reaching this check starts the worker, and it is handed that
            // instance.
            if (leavesqtyWorker == null)
            {
                leavesqtyWorker = new LeavesQtyWorker(this);
                leavesqtyWorker.Start();
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService Created _serviceGUID[{1}]", _shortID, _serviceGUID));

            // QueryCanOpenVolume is the only subscriber added here. CanOpenVolumeUpdate and
            // SummaryPositionGreeksUpdate are only stored for later publishing.
            var platform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.QueryCanOpenVolume);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.QueryCanOpenVolume, platform);
            platform.Subscribe(QueryCanOpenVolume);

            platform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.CanOpenVolumeUpdate);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.CanOpenVolumeUpdate, platform);
            platform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.SummaryPositionGreeksUpdate);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.SummaryPositionGreeksUpdate, platform);

            // Dictionary.Add throws on a duplicate key; each channel is added once per instance.
            var silentMode = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.SilentMode);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.SilentMode, silentMode);
            eventPlatformDictionary[EventPlatformChannelEnum.SilentMode].Subscribe(OnSilentMode);

            var reconnectPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EVENT_PLATFORM_RECONNECT_TXSVR);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.EVENT_PLATFORM_RECONNECT_TXSVR, reconnectPlatform);

            // FireAccountUpdate runs on a long-running task for the instance's lifetime.
            Task.Factory.StartNew(FireAccountUpdate, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// A Tuple&lt;int&gt; of 1 turns silent mode on and any other integer turns it off. Other
        /// payloads leave the flag unchanged but still schedule the delayed step below.
        /// </summary>
        private void OnSilentMode(object obj)
        {
            if (obj is Tuple<int> v)
            {
                switch (v.Item1)
                {
                    case 1:
                        bSilentMode = true;
                        break;
                    default:
                        bSilentMode = false;
                        break;
                }
            }

            // Work runs on a continuation after 100 ms, and any exception is logged instead of
            // propagating.
            Task.Delay(100).ContinueWith(x =>
            {
                try
                {
                    if (bSilentMode)
                    {
                        if (_tradeApi != null)
                        {
                            // Disconnects first, then clears accounts and positions under their
                            // writer locks, resets reports and leaves quantities, and finally
                            // raises OnAccountUpdate. A null OnAccountUpdate throws here and is
                            // caught by the handler.
                            _tradeApi.Disconnect();

                            _AccountLock.AcquireWriterLock(-1);
                            _accounts.Clear();
                            _singleExchangeAccounts.Clear();
                            _AccountLock.ReleaseWriterLock();

                            _PositionLock.AcquireWriterLock(-1);
                            _grpacctpositions.Clear();
                            _positions.Clear();
                            _PositionLock.ReleaseWriterLock();

                            DoReportReset();

                            ClearLeavesQty();
                            OnAccountUpdate();
                        }
                    }
                    else
                    {
                        if (_tradeApi != null)
                        {
                            // Leaving silent mode reconnects with the existing API object; nothing
                            // happens if it was never created.
                            Connect(_tradeApi);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
            });
        }

        private bool bFireAccountUpdate = false;

        /// <summary>
        /// Only this exact six-item tuple shape is handled; anything else is ignored.
        /// </summary>
        private void QueryCanOpenVolume(object args)
        {
            if (args is Tuple<string, string, string, string, BSType, decimal> tuple)
                QueryCanOpenVolume(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5, tuple.Item6);
        }


        /// <summary>
        /// Publishes (side, value, txid) as one tuple on the CanOpenVolumeUpdate channel.
        /// </summary>
        private void UpdateCanOpenVolume(BSType bSType, long value, string txid)
        {
            var tuple = Tuple.Create(bSType, value, txid);
            eventPlatformDictionary[EventPlatformChannelEnum.CanOpenVolumeUpdate].Publish(tuple);
        }
        private FilledReport lastFillReport;

        #region 生僻Call

        /// <summary>
        /// Native loader entry points: LoadApi returns a dispatch interface for a named library
        /// under a given path, and FreeApiLib releases it.
        /// </summary>
        [DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);

        [DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void FreeApiLib();

        /// <summary>
        /// The Win32 call that sets the extra directory searched when native DLLs are loaded.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetDllDirectory(string lpPathName);

        private const int NUM_OF_ORDWORKSET_ACTOR = 5;

        private string[] Define_Price_String = new string[] { "BID", "ASK", "LAST" };

        /// <summary>
        /// Written by OnSilentMode and read by its delayed continuation on another thread.
        /// </summary>
        private bool bSilentMode = false;

        /// <summary>
        /// 策略報單量(v7)
        /// </summary>
        public static Dictionary<string, Dictionary<string, StrategyReport>> dict_strategy_report = new Dictionary<string, Dictionary<string, StrategyReport>>();

        /// <summary>
        /// Timer and queue used together to process set-sim-position requests.
        /// </summary>
        public System.Threading.Timer setSimPositionTimer;
        private Dictionary<string, int> dict_setSimPosition = new Dictionary<string, int>();
        private Queue<string> setSimPositionQueue = new Queue<string>();
        #endregion
    }
}
