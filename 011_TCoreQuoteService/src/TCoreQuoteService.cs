/*
 * Builds and serves an in-memory catalog of symbols from the TCore quote API's classification
 * tree. When the API reports a classification update, LoadAllSymbolInfos runs on a background task
 * under a static write lock. It clears the static maps and walks futures, options and stocks level
 * by level. Each dot-separated symbol code is parsed into a SymbolInfoBase and linked to its
 * exchange and class objects. GetSymbolInfo reads the same maps under the read lock and falls back
 * to SymbolLookup on a miss. ServiceReady is raised once a rebuild completes and the lock is
 * released; handlers added while the catalog is ready are called at once.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.TextFormatting;
using TCQuoteWrapperAPILib;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// 期貨代號
        /// </summary>
        private const string Futures_Symbol_Source = "FUT";

        /// <summary>
        /// 選擇權代號
        /// </summary>
        private const string Option_Symbol_Source = "OPT";

        /// <summary>
        /// 證券代號
        /// </summary>
        private const string Stock_Symbol_Source = "STK";

        /// <summary>
        /// 讀寫鎖
        /// </summary>
        private static readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// 虛擬字根集合
        /// </summary>
        private static readonly HashSet<string> virtualKeywords = new HashSet<string>
                                                                     {
                                                                        "HOT", "HOT1", "HOT2",
                                                                        "NET", "NET1", "NET2",
                                                                        "NEAR1", "NEAR2", "NEAR3", "NEAR4","NEAR5","NEAR6",
                                                                        "OVER1", "OVER2","OVER3","OVER4","OVER5","OVER6"
                                                                     };

        /// <summary>
        /// 虛擬字根集合 (指數)
        /// </summary>
        private static readonly HashSet<string> indexKeywords = new HashSet<string>
                                                                     {
                                                                        "BASE1", "BASE2","BASE3","BASE4","BASE5","BASE6",
                                                                        "CURRENCY0","CURRENCY1", "CURRENCY2","CURRENCY3","CURRENCY4","CURRENCY5","CURRENCY6",
                                                                        "CURRENCY7","CURRENCY8", "CURRENCY9","CURRENCY10","CURRENCY11","CURRENCY12",
                                                                        "INDEX-6","INDEX-5","INDEX-4","INDEX-3","INDEX-2","INDEX-1", 
                                                                        "BTWN0", "BTWN1", "BTWN2", "BTWN3", "BTWN4", "BTWN5", "BTWN6", "BTWN7", "BTWN8"
                                                                     };

        /// <summary>
        /// 商品交易所映射
        /// </summary>
        private static readonly Dictionary<SymbolType, HashSet<ExchangeInfo>> symbolTypeExchangeInfosMap = new Dictionary<SymbolType, HashSet<ExchangeInfo>>();

        /// <summary>
        /// (商品交易所/類別代號) 類別映射
        /// </summary>
        private static readonly Dictionary<SymbolType, HashSet<ClassTypeInfo>> symbolTypeClassInfosMap = new Dictionary<SymbolType, HashSet<ClassTypeInfo>>();

        /// <summary>
        /// (商品交易所/商品類別) 映射
        /// </summary>
        private static readonly Dictionary<string, ClassTypeInfo> exchangeCodeClassInfosMap = new Dictionary<string, ClassTypeInfo>();

        /// <summary>
        /// (商品全碼) 商品訊息映射
        /// </summary>
        private static readonly Dictionary<string, SymbolInfoBase> allSymbolMap = new Dictionary<string, SymbolInfoBase>();

        /// <summary>
        /// (HOT月份商品) 商品序號
        /// </summary>
        private static readonly HashSet<string> hotMonthHashSet = new HashSet<string>();

        /// <summary>
        /// 台股所有商品訊息
        /// </summary>
        private static readonly Dictionary<string, TCoreAPI.Util.InstrumentInfo> infoDictionary = new Dictionary<string, TCoreAPI.Util.InstrumentInfo>();

        /// <summary>
        /// 調整型的美股訂閱字串校正
        /// </summary>
        private static readonly Dictionary<string, string> adjDictionary = new Dictionary<string, string>();

        /// <summary>
        /// 新接口列分隔字符
        /// </summary>
        private static readonly string TCORE_ROWS_SPLIT_CHAR = "|";

        /// <summary>
        /// 新接口欄分隔字符
        /// </summary>
        private static readonly string TCORE_COLUMNS_SPLIT_CHAR = ",";

        /// <summary>
        /// 新接口商品字串分隔字符
        /// </summary>
        private static readonly string TCORE_SYMBOL_SPLIT_CHAR = ".";

        /// <summary>
        /// Option
        /// </summary>
        private const string OPTION_TYPE_C = "C";
        /// <summary>
        /// MakeSymbolInfo compares the sixth dot-separated segment of an option code with "C" and
        /// "P"; any other value there sets CallPutType to Undefined.
        /// </summary>
        private const string OPTION_TYPE_P = "P";
        /// <summary>
        /// 商品
        /// </summary>
        private const string SYMBOL_TYPE_S = "S";
        /// <summary>
        /// MakeSymbolInfo matches these letters against the second dot-separated segment of a code:
        /// S gives Stock, F gives Futures and O gives Options; any other letter makes it return
        /// null.
        /// </summary>
        private const string SYMBOL_TYPE_F = "F";
        private const string SYMBOL_TYPE_O = "O";

        /// <summary>
        /// 商品字串分隔符陣列
        /// </summary>
        private static readonly string[] TCoreSymbolSplitCharArray = new string[1] { TCORE_SYMBOL_SPLIT_CHAR };

        /// <summary>
        /// 列分隔符陣列
        /// </summary>
        private static readonly string[] TCoreRowsSplitCharArray = new string[1] { TCORE_ROWS_SPLIT_CHAR };

        /// <summary>
        /// 欄分隔符陣列
        /// </summary>
        private static readonly string[] TCoreColumnsSplitCharArray = new string[1] { TCORE_COLUMNS_SPLIT_CHAR };

        /// <summary>
        /// SymbolInfo 修改事件平台。
        /// </summary>
        private static readonly IEventPlatform symbolInfoUpdateEventPlatform = null;

        /// <summary>
        /// 交易所規則表示式。
        /// </summary>
        private static readonly Regex exchangeRegex = new Regex(@"TC\.(F|S|O)\.[^\.]+\.\d+");

        /// <summary>
        /// 商品字串規則表示式。
        /// </summary>
        private static readonly Regex symbolCodeRegex = new Regex(@"TC\.(F|O|S)\..+");

        /// <summary>
        /// Backing delegate for the ServiceReady event. It is changed only under
        /// serviceReadyEventLock and is invoked after LoadAllSymbolInfos releases the write lock.
        /// </summary>
        private Action serviceReady;

        /// <summary>
        /// Backing field for IsSymbolInfoServiceReady. LoadAllSymbolInfos sets it to false before
        /// clearing the maps and to true only after all three loaders return.
        /// </summary>
        bool isSymbolInfoServiceReayd;
        #region   <Field & Property>

        #region <PermanentData>
        private const string PERMENENTDATA_FILE_NAME = "I4Framework.PermanentData.xml";
        #endregion

        #region <AppInfo>                          
        private const string APPINFO_FILE_NAME = "AppInfo.xml";
        //group name
        private const string PROPERTY_ENTRY = "property";
        //item key
        private const string GET_SYSTEMNAME = "TCSystemName";
        private const string GET_TCHOSTADDRESS = "TCHostAddress";
        private const string GET_SERVICE_KEY = "ServiceKey";
        private const string GET_APP_ID = "APPID";
        private const string GET_APP_NAME = "APPNAME";
        private const string GET_ENGLISH_APP_NAME = "ENGLISHAPPNAME";
        private const string GET_WEB_URL = "WEBURL";
        private const string GET_DISPLAY_WEB_URL = "DISPLAYWEBURL";

        private static Puzzle.Predefine.Domains.Services.XmlDictionary _xmlAppInfo_;
        private static Puzzle.Predefine.Domains.Services.XmlDictionary _xmlPermanentData_;
        #endregion

        #region <QuoteAPI>
        private static int _connectType_;
        /// <summary>
        /// Static client that every loader queries through GetSymbolClassifications. It must be
        /// assigned before LoadAllSymbolInfos runs, otherwise the first call throws
        /// NullReferenceException.
        /// </summary>
        private static TCQuoteAPIEx _quoteApi = null;
        private static bool _isConnected = false;//是否已連線website
        #endregion

        static readonly System.Threading.ReaderWriterLock _coverterLock_ = new System.Threading.ReaderWriterLock();
        static Dictionary<string, decimal> _convertDict_ = new Dictionary<string, decimal>();
        #endregion
        #region   <Structure>
        private class InfoStruct
        {
            public string SymbolCode { get; set; }

            public string SymbolName { get; set; }
        }
        #endregion      

        #region <QuoteSecurityService>
        private ICommonLogs _logManager;
        private string _quoteWorkSetID = "TCoreQuoteWorkSet";
        private string _quoteStoreID = "TCoreQuoteStore";
        private string _quoteHistoryWorkSetID = "TCoreQuoteHistoryWorkSet";
        private string _quoteHistoryStoreID = "TCoreQuoteHistoryStore";
        private IDedicatedEventServiceFactory _dsFactor;
        private IMassiveEventService _quoteWorkSet;
        private IMassiveEventService _quoteHistoryWorkSet;
        private IDedicatedEventService _quoteStore;
        private IDedicatedEventService _quoteHistoryStore;
        #endregion

        #region <訂閱>
        protected IEventPlatform QryParityByRefPlatform = null;
        protected IEventPlatform RtnParityByRefPlatform = null;
        #endregion

        #region <Event Factory>
        private IEventPlatformFactory _eventPlatformFactory;
        #endregion




        #region <Local Field>
        private static DataParameters dataParam = new DataParameters();

        private static Dictionary<string, string> _QuoteUpdateDicct_ = new Dictionary<string, string>();
        private static Dictionary<string, string> _GreeksUpdateDicct_ = new Dictionary<string, string>();

        #endregion
        #region <Queue矩陣訂閱物件>
        static ConcurrentQueue<QueueObject> SubUnsubQueue = new ConcurrentQueue<QueueObject>();
        static Worker worker; //將訂/退訂動作及快照動作移出執行緒
        static QuoteUpdateWorker qUptWorker;
        static ConcurrentQueue<string> grkUptQueue = new ConcurrentQueue<string>();//Current Greeks Queue
        static Dictionary<string, object> grkUptToObj = new Dictionary<string, object>();//key = symbol, SetData
        static ConcurrentQueue<string> quoteUptQueue = new ConcurrentQueue<string>();//Current Quote Queue
        static Dictionary<string, object> quoteUptToObj = new Dictionary<string, object>();//key = symbol, SetData
        static Dictionary<string, int> quoteSymbolToType = new Dictionary<string, int>();//key = symbol, FieldType
        static ConcurrentQueue<TimeAndSalesItem> queueTimeAndSalesItem = new ConcurrentQueue<TimeAndSalesItem>();
        static ConcurrentQueue<TechanicalAnalysisItem> queueTechanicalAnalysisItem = new ConcurrentQueue<TechanicalAnalysisItem>();
        #endregion

        /// <summary>
        /// for TCoreX調整格式
        /// </summary>
        private static int frac_Delta = 3;
        private static int frac_Gamma = 3;
        private static int frac_Theta = 3;
        private static int frac_Vega = 3;
        private static int frac_Rho = 3;
        private static int frac_IV = 3;
        private static Dictionary<string, string> dict_ProductCurrency = new Dictionary<string, string>();

        /// <summary>
        /// 商品訊息服務就緒事件。
        /// </summary>
        public event Action ServiceReady
        {
            // Adds the handler under serviceReadyEventLock, then calls it outside the lock if the
            // catalog is already ready. A subscriber that arrives after a load still gets one
            // call, and it is called again when a later reload completes.
            add
            {
                lock (serviceReadyEventLock)
                {
                    this.serviceReady += value;
                }

                // 已有Ready，直接觸發。
                if (IsSymbolInfoServiceReady && value != null)
                {
                    // 觸發事件。
                    value();
                }
            }
            remove
            {
                lock (serviceReadyEventLock)
                {
                    this.serviceReady -= value;
                }
            }
        }

        /// <summary>
        /// 商品訊息更新事件。
        /// </summary>
        public event Action SymbolInfoUpdate;

        /// <summary>
        /// 服務是否就緒。
        /// </summary>
        public bool IsSymbolInfoServiceReady
        {
            get { return isSymbolInfoServiceReayd; }
            set { isSymbolInfoServiceReayd = value; }
        }

        /// <summary>
        /// Handles the API notice that the classification tree has changed. The rebuild runs on a
        /// thread-pool task so the API callback returns at once. The continuation then publishes to
        /// symbolInfoUpdateEventPlatform and raises SymbolInfoUpdate.
        /// </summary>
        void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                this._logManager.Info($"[{this._shortID}] SymbolInfoService QuoteAPI_OnSymbolClassificationsUpdate");

                // The surrounding catch sees only exceptions thrown while the task is scheduled.
                // The continuation has no TaskContinuationOptions, so it runs whether
                // LoadAllSymbolInfos completed or faulted.
                Task.Factory.StartNew(() =>
                {
                    LoadAllSymbolInfos();
                })
                .ContinueWith(task =>
                {
                    // 發送資訊訊息平台。
                    symbolInfoUpdateEventPlatform.Publish();

                    if (this.SymbolInfoUpdate != null)
                    {
                        this.SymbolInfoUpdate.Invoke();
                    }
                });
            }
            catch (Exception ex)
            {
                this._logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 載入所有商品訊息。
        /// </summary>
        private void LoadAllSymbolInfos()
        {
            // The whole rebuild runs under the static write lock, so GetSymbolInfo blocks until
            // every loader finishes and never sees half-cleared maps. There is no catch here: if a
            // loader throws, the finally releases the lock and the exception leaves the method. In
            // that case IsSymbolInfoServiceReady stays false and serviceReady is not raised.
            try
            {
                // 設定商品訊息服務。
                SymbolInfoBase.SymbolInfoService = this;

                readerWriterLockSlim.EnterWriteLock();

                // 重置標記。
                this.IsSymbolInfoServiceReady = false;

                // 清除舊有資料。
                allSymbolMap.Clear();
                // All five collections are cleared together. Every exchange, class and symbol
                // object in them comes from a single pass, so none keeps pointing into the
                // previous one.
                symbolTypeExchangeInfosMap.Clear();
                symbolTypeClassInfosMap.Clear();
                exchangeCodeClassInfosMap.Clear();

                hotMonthHashSet.Clear();

                // The order matters. CreateSymbolInfoBase reuses an existing allSymbolMap entry
                // and fills its ExchangeInfo and ClassTypeInfo only while they are null. A code
                // returned by more than one loader therefore keeps the links from the first
                // loader: futures, then options, then stocks.
                LoadFutures(Futures_Symbol_Source);
                LoadOption(Option_Symbol_Source);

                LoadStock(Stock_Symbol_Source);

                // An empty catalog is only logged. The flag below is still set and serviceReady
                // still fires, so subscribers see a ready service with no symbols.
                if (allSymbolMap.Count == 0)
                {
                    this._logManager.Error($"[{this._shortID}] SymbolInfoService loadsymbol no data.");
                }

                // 設定已就緒。
                this.IsSymbolInfoServiceReady = true;
            }
            finally
            {
                // If EnterWriteLock itself threw, calling ExitWriteLock would raise
                // SynchronizationLockException; the IsWriteLockHeld check avoids that.
                if (readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }

            // Handlers are raised only after the write lock is released. A handler that calls
            // GetSymbolInfo takes the read lock, and a ReaderWriterLockSlim with the default
            // no-recursion policy throws LockRecursionException if this thread still held the
            // write lock.
            try
            {
                // Exceptions from a handler are logged and not rethrown, so a failing subscriber
                // does not turn into a failed rebuild.
                if (this.serviceReady != null)
                {
                    // 觸發服務就緒事件。
                    this.serviceReady();
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error(this, ex);
            }

        }

        /// <summary>
        /// Walks the stock tree three levels deep: exchanges, classes within each exchange, then
        /// symbol codes within each class. Unlike futures and options there are no product or month
        /// levels and no virtual or index checks. The exchange's SymbolType is preset to Stock.
        /// Stock classes go into exchangeCodeClassInfosMap but not into symbolTypeClassInfosMap.
        /// </summary>
        private void LoadStock(string loadName)
        {
            // 加入交易所
            foreach (var exchangeTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, string.Empty, string.Empty, string.Empty, string.Empty))))
            {
                // A failure anywhere under one exchange is logged and skips the rest of that
                // exchange; the remaining exchanges still load.
                try
                {
                    ExchangeInfo exchange = new ExchangeInfo()
                    {
                        Code = exchangeTuple.Item1,
                        Name = exchangeTuple.Item2,
                        ClissifyName = loadName,
                        SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock,
                    };

                    // 加入商品類別
                    foreach (var classTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, string.Empty, string.Empty, string.Empty))))
                    {
                        // ExchangeInfo starts as a fresh placeholder and is replaced by the real
                        // exchange after the class's contracts have been loaded.
                        ClassTypeInfo classType = new ClassTypeInfo()
                        {
                            Code = classTuple.Item1,
                            Name = classTuple.Item2,
                            ClissifyName = loadName,
                            ExchangeInfo = new ExchangeInfo()
                        };
                        exchange.ClassTypeInfoHashSet.Add(classType);

                        // 加入Contract
                        foreach (var contractTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, classTuple.Item1, string.Empty, string.Empty))))
                        {
                            try
                            {
                                exchange.ClassTypeInfoHashSet.Add(classType);
                            }
                            catch (Exception contractex)
                            {
                                _logManager.Error(this, contractex);
                            }
                            // The class still carries the placeholder exchange here. The real
                            // exchange is passed separately, so the symbol's own ExchangeInfo link
                            // points at it.
                            this.CreateSymbolInfoBase(contractTuple.Item1, contractTuple.Item2, exchange, classType);
                        }

                        classType.ExchangeInfo = exchange;
                        // 依 商品交易所/類別代號 建立字典項目。
                        string key = GetClassTypeInfoKey(exchange.Code, classType.Code, classType.SymbolType.ToString());
                        // The key is built after the contracts are loaded, so it uses the exchange
                        // and class codes that CreateSymbolInfoBase may have rewritten from the
                        // symbol's segments. Example: exchange "AB", class "CD" gives
                        // "AB#CD#Stock". The first class with a given key is kept and later ones
                        // are only logged.
                        if (!exchangeCodeClassInfosMap.ContainsKey(key))
                        {
                            exchangeCodeClassInfosMap.Add(key, classType);
                        }
                        else
                        {
                            _logManager.Error($"[{this._shortID}] SymbolInfoService 分類表可能有重複商品key = " + key);
                        }
                    }

                    // 依商品型態加入字典。
                    if (!symbolTypeExchangeInfosMap.ContainsKey(exchange.SymbolType))
                    {
                        symbolTypeExchangeInfosMap.Add(exchange.SymbolType, new HashSet<ExchangeInfo>());
                    }
                    symbolTypeExchangeInfosMap[exchange.SymbolType].Add(exchange);
                }
                catch (Exception ex)
                {
                    _logManager.Error("LoadAllSymbolInfos Error.Classify = " + loadName + " Exchange = " + exchangeTuple.Item1, ex);
                }

            }
        }

        /// <summary>
        /// 載入期貨商品訊息。
        /// </summary>
        private void LoadFutures(string loadName)
        {
            // 加入交易所
            foreach (var exchangeTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, string.Empty, string.Empty, string.Empty, string.Empty))))
            {
                // Walks the futures tree five levels deep: exchange, class, product, contract,
                // contract month. Each level calls GetSymbolClassifications with the path so far
                // and empty strings for the deeper levels. Every returned code, at any level, goes
                // to CreateSymbolInfoBase, which ignores codes that don't match symbolCodeRegex.
                // Queries always use the listed codes (exchangeTuple.Item1), not exchange.Code,
                // which may be rewritten meanwhile.
                try
                {
                    // SymbolType is not preset. CreateSymbolInfoBase sets it from each symbol
                    // created under this exchange, so the last symbol decides; an exchange with no
                    // matching symbol keeps ExchangeInfo's default.
                    ExchangeInfo exchange = new ExchangeInfo()
                    {
                        Code = exchangeTuple.Item1,
                        Name = exchangeTuple.Item2,
                        ClissifyName = loadName,
                    };


                    // 加入商品類別
                    foreach (var classTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, string.Empty, string.Empty, string.Empty))))
                    {
                        ClassTypeInfo classType = new ClassTypeInfo()
                        {
                            Code = classTuple.Item1,
                            Name = classTuple.Item2,
                            ClissifyName = loadName,
                            ExchangeInfo = exchange,
                        };
                        // The class's code is checked before its products are loaded.
                        // CreateSymbolInfoBase reads IsVirtual, VirtualString and IsIndex to
                        // decide whether to wrap settlement symbols and whether to keep the listed
                        // class code.
                        exchange.ClassTypeInfoHashSet.Add(classType);

                        // 檢查是否虛擬商品。
                        this.CheckVirtualAndIndex(classType, classTuple.Item1);

                        // 加入Product
                        foreach (var productTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, classTuple.Item1, string.Empty, string.Empty))))
                        {
                            this.CreateSymbolInfoBase(productTuple.Item1, productTuple.Item2, exchange, classType);

                            // 加入Contract
                            foreach (var contractTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, classTuple.Item1, productTuple.Item1, string.Empty))))
                            {
                                this.CreateSymbolInfoBase(contractTuple.Item1, contractTuple.Item2, exchange, classType);

                                // 加入ContractMonth
                                foreach (var contractMonthTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, classTuple.Item1, productTuple.Item1, contractTuple.Item1))))
                                {
                                    this.CreateSymbolInfoBase(contractMonthTuple.Item1, contractMonthTuple.Item2, exchange, classType);
                                }
                            }
                        }

                        // 依商品型態加入字典。
                        if (!symbolTypeClassInfosMap.ContainsKey(classType.SymbolType))
                        {
                            // classType.SymbolType here is whatever the last symbol created under
                            // this class set; the class's key below uses the same value.
                            symbolTypeClassInfosMap.Add(classType.SymbolType, new HashSet<ClassTypeInfo>());
                        }
                        symbolTypeClassInfosMap[classType.SymbolType].Add(classType);

                        // 依 商品交易所/類別代號 建立字典項目。
                        string key = GetClassTypeInfoKey(exchange.Code, classType.Code, classType.SymbolType.ToString());
                        // A duplicate key is logged, and the first class registered under that key
                        // stays in the map.
                        if (exchangeCodeClassInfosMap.ContainsKey(key))
                        {
                            _logManager.Error($"[{this._shortID}] SymbolInfoService 分類表可能有重複商品key = " + key);
                        }
                        if (!exchangeCodeClassInfosMap.ContainsKey(key))
                        {
                            exchangeCodeClassInfosMap.Add(key, classType);
                        }
                    }

                    // 依商品型態加入字典。
                    if (!symbolTypeExchangeInfosMap.ContainsKey(exchange.SymbolType))
                    {
                        symbolTypeExchangeInfosMap.Add(exchange.SymbolType, new HashSet<ExchangeInfo>());
                    }
                    symbolTypeExchangeInfosMap[exchange.SymbolType].Add(exchange);
                }
                catch (Exception ex)
                {
                    _logManager.Error("LoadAllSymbolInfos Error.Classify = " + loadName + " Exchange = " + exchangeTuple.Item1, ex);
                }
            }
        }

        /// <summary>
        /// 載入選擇權商品訊息。
        /// </summary>
        private void LoadOption(string loadName)
        {
            // 加入交易所
            foreach (var exchangeTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, string.Empty, string.Empty, string.Empty, string.Empty))))
            {
                // Walks the options tree the same way as futures. A contract-level code found in
                // virtualKeywords branches into its own virtual class instead of being created as
                // a symbol.
                try
                {
                    ExchangeInfo exchange = new ExchangeInfo()
                    {
                        Code = exchangeTuple.Item1,
                        Name = exchangeTuple.Item2,
                        ClissifyName = loadName,
                    };

                    // 加入商品類別
                    foreach (var classTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, string.Empty, string.Empty, string.Empty))))
                    {
                        ClassTypeInfo classType = new ClassTypeInfo()
                        {
                            Code = classTuple.Item1,
                            Name = classTuple.Item2,
                            ClissifyName = loadName,
                            ExchangeInfo = exchange,
                        };
                        exchange.ClassTypeInfoHashSet.Add(classType);

                        // 加入Contract
                        foreach (var contractTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, classTuple.Item1, string.Empty, string.Empty))))
                        {
                            if (virtualKeywords.Contains(contractTuple.Item1))
                            {
                                // This class shares the real class's code and name but is marked
                                // virtual with the keyword as VirtualString, so
                                // CreateSymbolInfoBase wraps the settlement symbols created under
                                // it. It joins the exchange's class set but is not added to
                                // symbolTypeClassInfosMap or exchangeCodeClassInfosMap.
                                ClassTypeInfo hotClassType = new ClassTypeInfo()
                                {
                                    Code = classTuple.Item1,
                                    Name = classTuple.Item2,
                                    ClissifyName = loadName,
                                    ExchangeInfo = exchange,
                                    IsVirtual = true,
                                    VirtualString = contractTuple.Item1
                                };
                                exchange.ClassTypeInfoHashSet.Add(hotClassType);

                                foreach (var productTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, classTuple.Item1, contractTuple.Item1, string.Empty))))
                                {
                                    // Below a virtual contract there are two more levels:
                                    // products, then the symbol codes themselves.
                                    foreach (var hotContractTypeSymbol in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, classTuple.Item1, contractTuple.Item1, productTuple.Item1))))
                                    {
                                        // Takes the fifth dot-separated segment (index 4), which
                                        // MakeSymbolInfo treats as the month. Example:
                                        // "TC.O.AB.CD.202312.C.100" gives "202312". A code with
                                        // fewer than five segments throws
                                        // IndexOutOfRangeException. The exchange-level catch
                                        // handles it, and the remaining classes of that exchange
                                        // are skipped.
                                        string contractSub = hotContractTypeSymbol.Item1.Split('.')[4];

                                        this.CreateSymbolInfoBase(hotContractTypeSymbol.Item1, hotContractTypeSymbol.Item2, exchange, hotClassType);
                                        // HOT and HOT1 both write classType.HOT, and HOT2 writes
                                        // classType.HOT2. The assignment repeats for every symbol
                                        // listed, so the last one wins. Other virtual keywords
                                        // only create symbols.
                                        if (contractTuple.Item1 == "HOT" || contractTuple.Item1 == "HOT1")
                                        {
                                            classType.HOT = contractSub;
                                        }
                                        else if (contractTuple.Item1 == "HOT2")
                                        {
                                            classType.HOT2 = contractSub;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Ordinary contracts go down two further levels, product and
                                // contract month, as in LoadFutures.
                                this.CreateSymbolInfoBase(contractTuple.Item1, contractTuple.Item2, exchange, classType);

                                // 加入Product
                                foreach (var productTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, classTuple.Item1, contractTuple.Item1, string.Empty))))
                                {
                                    this.CreateSymbolInfoBase(productTuple.Item1, productTuple.Item2, exchange, classType);

                                    // 加入ContractMonth
                                    foreach (var contractMonthTuple in this.GetRowData(this.GetRows(_quoteApi.GetSymbolClassifications(loadName, exchangeTuple.Item1, classTuple.Item1, contractTuple.Item1, productTuple.Item1))))
                                    {
                                        this.CreateSymbolInfoBase(contractMonthTuple.Item1, contractMonthTuple.Item2, exchange, classType);
                                    }
                                }
                            }
                        }

                        // 依商品型態加入字典。
                        if (!symbolTypeClassInfosMap.ContainsKey(classType.SymbolType))
                        {
                            symbolTypeClassInfosMap.Add(classType.SymbolType, new HashSet<ClassTypeInfo>());
                        }
                        symbolTypeClassInfosMap[classType.SymbolType].Add(classType);

                        // 依 商品交易所/類別代號 建立字典項目。
                        string key = GetClassTypeInfoKey(exchange.Code, classType.Code, classType.SymbolType.ToString());
                        if (exchangeCodeClassInfosMap.ContainsKey(key))
                        {
                            _logManager.Error($"[{this._shortID}] SymbolInfoService 分類表可能有重複商品key = " + key);
                        }
                        if (!exchangeCodeClassInfosMap.ContainsKey(key))
                        {
                            exchangeCodeClassInfosMap.Add(key, classType);
                        }
                    }

                    // 依商品型態加入字典。
                    if (!symbolTypeExchangeInfosMap.ContainsKey(exchange.SymbolType))
                    {
                        symbolTypeExchangeInfosMap.Add(exchange.SymbolType, new HashSet<ExchangeInfo>());
                    }
                    symbolTypeExchangeInfosMap[exchange.SymbolType].Add(exchange);
                }
                catch (Exception ex)
                {
                    _logManager.Error("ISymbolInfoService LoadOption() Error. Classify = " + loadName + " Exchange = " + exchangeTuple.Item1, ex);
                }
            }
        }

        /// <summary>
        /// 商品分類索引鍵。
        /// </summary>
        private string GetClassTypeInfoKey(string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            // Joins the three parts with '#'. Example: "AB", "CD", "Futures" gives
            // "AB#CD#Futures". The SymbolType name keeps identical exchange and class codes of
            // different types apart.
            return exchangeCode + "#" + classTypeInfoCode + "#" + symbolType;
        }

        /// <summary>
        /// 檢查是否為虛擬商品。
        /// </summary>
        private void CheckVirtualAndIndex(ClassTypeInfo classInfo, string checkString)
        {
            // The flags only ever go from false to true. Once a class is virtual, a later check
            // neither clears the flag nor replaces VirtualString.
            if (!classInfo.IsVirtual)
            {
                classInfo.IsVirtual = virtualKeywords.Contains(checkString);

                if (classInfo.IsVirtual)
                {
                    classInfo.VirtualString = checkString;
                }
            }

            if (!classInfo.IsIndex)
            {
                // The index flag is set independently, so a class can be virtual, index, both or
                // neither.
                classInfo.IsIndex = indexKeywords.Contains(checkString);
            }
        }

        /// <summary>
        /// 創建商品訊息實體。
        /// </summary>
        private void CreateSymbolInfoBase(string code, string name, ExchangeInfo exchangeInfo, ClassTypeInfo classInfo)
        {
            // Only codes matching symbolCodeRegex create or update anything. Other rows leave the
            // class and exchange objects untouched, including their SymbolType.
            if (symbolCodeRegex.IsMatch(code))
            {
                SymbolInfoBase info = null;
                // A code already in the map is reused as is. Only its class membership, month and
                // strike lists and the class and exchange SymbolType are updated below.
                if (allSymbolMap.ContainsKey(code))
                {
                    info = allSymbolMap[code];
                }
                else
                {
                    string exchange;
                    string classType;
                    // 建立新系統物件。
                    allSymbolMap.Add(code, MakeSymbolInfo(code, out exchange, out classType));
                    info = allSymbolMap[code];
                    info.Name = name;

                    // 處理清算型虛擬商品。
                    SettlementSymbolInfo settlementInfo = null;
                    // In a virtual class, a new settlement symbol is wrapped by
                    // CreateVirtualSettlementSymbolInfo with the class's VirtualString. The
                    // original stays in allSymbolMap under its code and the wrapper is stored
                    // under its own Symbol. From here on, only the wrapper is linked to the class;
                    // non-settlement symbols stay unwrapped.
                    if (classInfo.IsVirtual)
                    {
                        // 是合約(期貨或是選擇權)月份才建立，其他的當作是原始的。
                        if ((settlementInfo = info as SettlementSymbolInfo) != null)
                        {
                            info = settlementInfo.CreateVirtualSettlementSymbolInfo(classInfo.VirtualString);
                            allSymbolMap.Add(info.Symbol, info);
                        }
                    }

                    // 收集HOT月商品。
                    VirtualSettlementSymbolInfo vsInfo = info as VirtualSettlementSymbolInfo;
                    // Records the underlying symbol of each wrapper whose keyword contains "HOT"
                    // (HOT, HOT1 or HOT2).
                    if (vsInfo != null
                        && classInfo.VirtualString.Contains("HOT")
                        && !hotMonthHashSet.Contains(vsInfo.SymbolInfo.Symbol))
                    {
                        hotMonthHashSet.Add(vsInfo.SymbolInfo.Symbol);
                    }



                    // 設定類別代號。
                    if (classInfo.IsIndex == false && classInfo.IsVirtual == false)
                    {
                        // For ordinary classes, the listed code is replaced by the symbol's fourth
                        // segment (for options, with the adjustment suffix removed). Virtual and
                        // index classes keep the listed code. Either way, the exchange code is
                        // then taken from the symbol's third segment; both happen only when the
                        // symbol is first created.
                        classInfo.Code = classType;
                    }

                    // 設定交易所代號。
                    exchangeInfo.Code = exchange;
                }

                // 設定類別商品型態。
                classInfo.SymbolType = info.SymbolType;
                // Both are overwritten by every symbol passed in, so the last symbol processed
                // decides the type used for grouping and for the class key.
                exchangeInfo.SymbolType = info.SymbolType;

                // 設定類別資訊(交易所、商品類別)。
                if (info.ExchangeInfo == null)
                {
                    // The first link wins: a symbol met again under another exchange or class
                    // keeps its original ExchangeInfo and ClassTypeInfo, though it is still added
                    // to the new class's set.
                    info.ExchangeInfo = exchangeInfo;
                }
                if (info.ClassTypeInfo == null)
                {
                    info.ClassTypeInfo = classInfo;
                }

                // 加入商品類別清單。
                classInfo.SymbolInfoHashSet.Add(info);

                // 清算型商品。
                SettlementSymbolInfo settlementSymbol = info as SettlementSymbolInfo;
                // Months are kept once each, in order of first appearance; symbols with no parsed
                // month add whatever Month holds by default.
                if (settlementSymbol != null && !classInfo.MonthList.Contains(settlementSymbol.Month))
                {
                    classInfo.MonthList.Add(settlementSymbol.Month);
                }

                // 期貨。
                FutureSymbolInfo FutureSymbol = info as FutureSymbolInfo;
                // IsIndex is only raised, never reset, so a future seen once under an index class
                // stays marked.
                if (FutureSymbol != null && classInfo.IsIndex == true)
                {
                    FutureSymbol.IsIndex = true;
                }

                // 選擇權。
                OptionSymbolInfo optionSymbol = info as OptionSymbolInfo;
                // Strikes are compared as strings, so "12.5" and "12.50" count as two entries.
                if (optionSymbol != null && !classInfo.StrikeList.Contains(optionSymbol.Strike))
                {
                    classInfo.StrikeList.Add(optionSymbol.Strike);
                }
            }
        }

        /// <summary>
        /// 取得列資料。
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private string[] GetRows(string response)
        {
            // Example: "a,x|b,y" becomes ["a,x", "b,y"]. A response without '|' becomes one row,
            // and an empty response becomes [""].
            if (response.Contains(TCORE_ROWS_SPLIT_CHAR))
            {
                return response.Split(TCoreRowsSplitCharArray, StringSplitOptions.None);
            }
            return new string[] { response };
        }

        /// <summary>
        /// 取得列內容。
        /// </summary>
        private IEnumerable<Tuple<string, string>> GetRowData(string[] rows)
        {
            // This lazy iterator runs again each time it is enumerated. Rows without a comma, such
            // as "", are skipped. Only the first two columns are used, so "CODE,Name,extra" yields
            // ("CODE", "Name").
            for (int i = 0; i < rows.Length; i++)
            {
                string row = rows[i];
                if (row.Contains(TCORE_COLUMNS_SPLIT_CHAR))
                {
                    string[] colums = row.Split(TCoreColumnsSplitCharArray, StringSplitOptions.None);
                    yield return Tuple.Create(colums[0], colums[1]);
                }
            }
        }

        /// <summary>
        /// Parses a dot-separated code: segment 1 is the type letter, 2 the exchange, 3 the class
        /// or contract, 4 the month, 5 call or put, 6 onward the strike. Example:
        /// "TC.F.AB.CD.202312" gives a futures info with exchange "AB", classType "CD", ContractID
        /// "CD" and Month "202312". An unrecognised type letter returns null with both out values
        /// left empty.
        /// </summary>
        private SymbolInfoBase MakeSymbolInfo(string symbolCode, out string exchange, out string classType)
        {
            exchange = string.Empty;
            classType = string.Empty;

            var symbolArray = symbolCode.Split(TCoreSymbolSplitCharArray, StringSplitOptions.None);

            SymbolInfoBase info = null;
            switch (symbolArray[1])
            {
                case SYMBOL_TYPE_S:
                    info = SymbolInfoBase.CreateSymbolInfo(SymbolType.Stock);
                    break;
                case SYMBOL_TYPE_F:
                    info = SymbolInfoBase.CreateSymbolInfo(SymbolType.Futures);
                    break;
                case SYMBOL_TYPE_O:
                    info = SymbolInfoBase.CreateSymbolInfo(SymbolType.Options);
                    break;
            }
            if (info == null)
            {
                return null;
            }

            info.Symbol = symbolCode;
            exchange = symbolArray[2];
            if (symbolArray.Length > 3)
            {
                classType = symbolArray[3];

                // Only option codes are adjusted. The suffix from GetADJ is removed from the
                // returned class code when it ends with it; info.Symbol keeps the full code.
                if (symbolCode.StartsWith("TC.O"))
                {
                    // 調正美股調整型標題。
                    string adj = GetADJ(symbolCode);

                    if (!string.IsNullOrEmpty(adj) && classType.EndsWith(adj))
                    {
                        classType = classType.Substring(0, classType.Length - adj.Length);
                    }
                }
                var future = info as FutureSymbolInfo;
                if (future != null)
                {
                    // ContractID keeps the raw fourth segment. The suffix removal above applies
                    // only to "TC.O" codes, which never reach this futures branch.
                    future.ContractID = symbolArray[3];
                }
            }

            var settlement = info as SettlementSymbolInfo;
            if (settlement != null)
            {
                if (symbolArray.Length > 4)
                {
                    int month = 0;
                    // Month is stored, as text, only when the segment parses as an int. "202312"
                    // is kept, while "HOT" or a number outside int range leaves Month unset.
                    if (int.TryParse(symbolArray[4], out month))
                    {
                        settlement.Month = symbolArray[4];
                    }
                }

                var option = info as OptionSymbolInfo;
                if (option != null)
                {
                    if (symbolArray.Length > 6)
                    {
                        option.Strike = string.Empty;
                        // Splitting on '.' breaks decimal strikes, so segments 6 onward are
                        // rejoined with '.'. Example: "TC.O.AB.CD.202312.C.12.5" has segments "12"
                        // and "5", giving Strike "12.5".
                        for (int i = 6; i < symbolArray.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(option.Strike))
                            {
                                option.Strike += ".";
                            }
                            option.Strike += symbolArray[i];
                        }
                    }

                    if (symbolArray.Length > 5)
                    {
                        // The sixth segment picks the option side: "C" gives Call, "P" gives Put
                        // and anything else gives Undefined. A code with only five segments leaves
                        // CallPutType untouched.
                        switch (symbolArray[5])
                        {
                            case OPTION_TYPE_C:
                                option.CallPutType = CallPutTypeEnum.Call;
                                break;
                            case OPTION_TYPE_P:
                                option.CallPutType = CallPutTypeEnum.Put;
                                break;
                            default:
                                option.CallPutType = CallPutTypeEnum.Undefined;
                                break;
                        }
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// 取得商品訊息。
        /// </summary>
        /// <param name="symbol">商品代號。</param>
        /// <returns>回傳商品訊息。</returns>
        public SymbolInfoBase GetSymbolInfo(string symbol)
        {
            // Runs under the read lock through UseReadLock, so lookups can run in parallel but
            // wait while LoadAllSymbolInfos holds the write lock.
            return UseReadLock(() =>
            {
                // 檢查狀態之後從商品映射取得。
                if (string.IsNullOrEmpty(symbol))
                {
                    return null;
                }

                if (allSymbolMap.ContainsKey(symbol))
                {
                    return allSymbolMap[symbol];
                }
                else
                {
                    // On a miss, it asks SymbolLookup with arguments 0 and 1 and returns the first
                    // entry of SymbolList when TotalCount is positive. The result is not added to
                    // allSymbolMap, so the same miss repeats the lookup.
                    SymbolLookupStruct slStruct = SymbolLookup(0, 1, symbol);
                    if (slStruct.TotalCount > 0)
                    {
                        return slStruct.SymbolList[0];
                    }
                }

                return null;
            });
        }
    }
}
