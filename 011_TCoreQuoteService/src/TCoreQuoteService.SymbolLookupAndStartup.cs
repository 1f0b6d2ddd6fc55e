/*
 * Serves symbol search, exchange and class-type metadata and per-instrument details, and sets up
 * the quote client and the parity-by-reference request channel. Reads of the shared symbol maps go
 * through UseReadLock, which runs each read under the ReaderWriterLockSlim read lock. SymbolLookup
 * briefly swaps that read lock for the write lock so it can add newly seen symbols to
 * allSymbolMap. Instrument details come from TCoreAPI.Util.GetInstrumentInfo and are cached per
 * symbol in infoDictionary; factor, tick size, adjustment and underlying are read from that cache.
 * The constructor resolves logging and event services and subscribes QueryParityByRef, and
 * Initialize must then run to create the quote client and register for I4_SystemReady, which leads
 * to Connect.
 */
using CommonServiceLocator;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static TCoreAPI.Util;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService, Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService
    {
        /// <summary>
        /// SymbolLookup()
        /// </summary>
        /// <param name="pageIndex"> 0..n</param>
        /// <param name="getCount">要取的筆數(1..n)</param>
        /// <param name="filterString"> 條件 </param>
        /// <returns></returns>        
        public SymbolLookupStruct SymbolLookup(int pageIndex, int getCount, string filterString)
        {
            // The whole lookup runs under the read lock so allSymbolMap can be read safely; the
            // write lock is taken only for inserts further down.
            return UseReadLock(() =>
            {
                SymbolLookupStruct symbolLookupStruct = new SymbolLookupStruct();
                symbolLookupStruct.PageIndex = pageIndex;
                // The API takes one string joined by "||" in the order page, count, filter; e.g.
                // page 0, count 20, filter "TX" gives "0||20||TX".
                string parameterString = string.Format("{0}||{1}||{2}", pageIndex.ToString(), getCount.ToString(),
                    filterString);
                try
                {
                    //執行TCoreAPI的SymbolLookup
                    List<string> list = TCoreAPI.Quote.SymbolLookup(_quoteApi, 0, parameterString);
                    // An empty reply is only logged here; list[0] below then throws, and the catch
                    // at the end logs it, so the caller receives a struct with only PageIndex set.
                    if (list.Count == 0)
                    {
                        _logManager.Debug(string.Format
                            ("ISymbolInfoServiceSymbolLookup() count is 0, parameters = {0}", parameterString));
                    }
                    //Check totalCount
                    int totalCount = 0;
                    // The first entry holds the total number of matches across all pages, not the
                    // number in this reply; a non-numeric value ends the lookup through the catch
                    // below.
                    bool success = Int32.TryParse(list[0], out totalCount);
                    if (success)
                    {
                        symbolLookupStruct.TotalCount = totalCount;
                    }
                    else
                    {
                        throw new Exception("totalCount parse fail");
                    }
                    // Entries from index 1 on are symbols; the loop stops at the end of the reply
                    // or once getCount symbols are collected, so entries left out for having no
                    // name do not count toward the limit.
                    for (int i = 1; i < list.Count && symbolLookupStruct.SymbolList.Count < getCount; i++)
                    {
                        var rs = list[i];
                        // Entries without a comma are ignored; the others are read as symbol code
                        // in field 0 and name in field 1.
                        if (rs.Contains(","))
                        {
                            //取出商品個別屬性
                            var commaParsed = rs.Split(',');
                            var SymbolCode = commaParsed[0];
                            _logManager.Debug(string.Format("ISymbolInfoServiceSymbolLookup() symbol = {0}, name = {1}",
                                commaParsed[0], commaParsed[1]));
                            // A code that contains any of virtualKeywords takes its name from the
                            // quote client rather than from the reply's second field.
                            var isContainsVirtual = false;
                            foreach (var virtualKeyword in virtualKeywords)
                            {
                                if (SymbolCode.Contains(virtualKeyword))
                                {
                                    isContainsVirtual = true;
                                    break;
                                }
                            }
                            // A symbol already in allSymbolMap is reused as it is and added only
                            // if it has a name, so repeated lookups return the same SymbolInfoBase
                            // objects.
                            if (allSymbolMap.ContainsKey(SymbolCode))
                            {
                                if (!string.IsNullOrEmpty(allSymbolMap[SymbolCode].Name))
                                {
                                    symbolLookupStruct.SymbolList.Add(allSymbolMap[SymbolCode]);
                                }
                            }
                            else
                            {
                                var name = isContainsVirtual ? _quoteApi.GetSymbolName(SymbolCode) : commaParsed[1];
                                string ExchangeCode, ClassTypeCode;
                                // MakeSymbolInfo builds the object from the code and reports the
                                // exchange and class type codes, which are then wrapped in new
                                // ExchangeInfo and ClassTypeInfo objects carrying only Code.
                                SymbolInfoBase si = MakeSymbolInfo(SymbolCode, out ExchangeCode, out ClassTypeCode);
                                si.Name = commaParsed.Length != 0 ? name : SymbolCode;
                                si.ExchangeInfo = new ExchangeInfo();
                                si.ExchangeInfo.Code = ExchangeCode;
                                si.ClassTypeInfo = new ClassTypeInfo();
                                si.ClassTypeInfo.Code = ClassTypeCode;
                                // Symbols with an empty name are left out of the result but are
                                // still added to allSymbolMap below.
                                if (!string.IsNullOrEmpty(si.Name))
                                {
                                    symbolLookupStruct.SymbolList.Add(si);
                                }

                                try
                                {
                                    if (readerWriterLockSlim.IsReadLockHeld)
                                    {
                                        // The lookup runs inside UseReadLock, and
                                        // ReaderWriterLockSlim will not upgrade a read lock to a
                                        // write lock, so the read lock is released before
                                        // EnterWriteLock. The read lock is taken again once the
                                        // write lock is released, and UseReadLock's finally only
                                        // exits it when IsReadLockHeld is still true.
                                        readerWriterLockSlim.ExitReadLock();
                                    }
                                    readerWriterLockSlim.EnterWriteLock();
                                    // Dictionary.Add throws on a key already present, e.g. one
                                    // another thread inserted after the read check; the catch logs
                                    // it and the loop goes on.
                                    allSymbolMap.Add(si.Symbol, si);
                                }
                                catch (Exception ex)
                                {
                                    _logManager.Error(this, ex);
                                }
                                finally
                                {
                                    // The read lock is entered again after the write lock is
                                    // released, so the rest of the loop and UseReadLock's finally
                                    // run with the read lock held as before.
                                    readerWriterLockSlim.ExitWriteLock();
                                    readerWriterLockSlim.EnterReadLock();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing or unparsable total count, is logged with
                    // the instance's short ID and the request string, and the partly filled struct
                    // is still returned.
                    _logManager.Error(string.Format("[{0}] {1} {2}[{3} {4}] Exception[{5}]",
                        _shortID, nameof(TCoreQuoteService), nameof(SymbolLookup),
                        0, parameterString, ex.ToString()));
                }
                return symbolLookupStruct;
            });
        }

        public List<ExchangeInfo> GetAllExchangeInfos()
        {
            return UseReadLock(() =>
            {
                List<ExchangeInfo> result = new List<ExchangeInfo>();
                // The sets of every symbol type are joined into one list; an ExchangeInfo listed
                // under several types appears once per type.
                foreach (var set in symbolTypeExchangeInfosMap.Values)
                {
                    foreach (var other in set)
                    {
                        result.Add(other);
                    }
                }
                return result;
            });
        }

        public List<ExchangeInfo> GetExchangeInfos(Puzzle.Predefine.Domains.Services.Quote.SymbolType symbolType)
        {
            return UseReadLock(() =>
          {
              // Undefined asks for all symbol types; an unknown type gives null rather than an
              // empty list, and a known type gives a copy of its set.
              if (symbolType == SymbolType.Undefined)
              {
                  return GetAllExchangeInfos();
              }
              else if (symbolTypeExchangeInfosMap.ContainsKey(symbolType))
              {
                  return symbolTypeExchangeInfosMap[symbolType].ToList();
              }
              return null;
          });
        }

        public List<ClassTypeInfo> GetAllClassInfos()
        {
            return UseReadLock(() =>
            {
                List<ClassTypeInfo> result = new List<ClassTypeInfo>();
                // As with exchanges, the class infos of every symbol type are joined into one
                // list, and repeats across types are kept.
                foreach (var set in symbolTypeClassInfosMap.Values)
                {
                    foreach (var other in set)
                    {
                        result.Add(other);
                    }
                }
                return result;
            });
        }

        public List<ClassTypeInfo> GetClassInfos(Puzzle.Predefine.Domains.Services.Quote.SymbolType symbolType)
        {
            return UseReadLock(() =>
            {
                // Same rule as GetExchangeInfos: Undefined returns everything, an unknown type
                // returns null, and a known type returns a copy.
                if (symbolType == SymbolType.Undefined)
                {
                    return GetAllClassInfos();
                }
                else if (symbolTypeClassInfosMap.ContainsKey(symbolType))
                {
                    return symbolTypeClassInfosMap[symbolType].ToList();
                }
                return null;
            });
        }

        /// <summary>
        /// Runs func with the read lock held and returns its result; any exception is logged and
        /// rethrown unchanged.
        /// </summary>
        private T UseReadLock<T>(Func<T> func)
        {
            try
            {
                // IsReadLockHeld is per thread, so a call already inside the read lock, such as a
                // nested UseReadLock or SymbolLookup's loop, runs without entering it again.
                if (!readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.EnterReadLock();
                }
                return func.Invoke();
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
                throw;
            }
            finally
            {
                // The check uses the same per-thread flag, so the first UseReadLock to finish
                // while the lock is held releases it, even a lock taken by its caller; the outer
                // finally then finds it released and skips the exit.
                if (readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.ExitReadLock();
                }

            }
        }
        public ClassTypeInfo GetClassTypeInfo(string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            return UseReadLock<ClassTypeInfo>(() =>
            {
                // Class type infos are indexed by a key built from the exchange code, class type
                // code and symbol type; a miss is logged at debug level and returns null.
                var key = GetClassTypeInfoKey(exchangeCode, classTypeInfoCode, symbolType);
                if (exchangeCodeClassInfosMap.ContainsKey(key))
                {
                    return exchangeCodeClassInfosMap[key];
                }
                _logManager.Debug(this, string.Format("[GetClassTypeInfo] exchangeCode={0} classTypeInfoCode={1} symbolType={2} --> return null", exchangeCode, classTypeInfoCode, symbolType));
                return null;
            });
        }
        public bool IsHot(SymbolInfoBase symbolInfoBase)
        {
            return UseReadLock(() =>
            {
                // Membership is checked by the full Symbol string.
                return hotMonthHashSet.Contains(symbolInfoBase.Symbol);
            });
        }

        /// <summary>
        /// The quote client returns the expiration date as text holding an eight-digit
        /// year-month-day number, which is split by arithmetic: value / 10000 gives the year, value
        /// % 10000 / 100 the month and value % 100 the day.
        /// </summary>
        public DateTime GetExpirationDateByDateTime(string symbol)
        {
            int intExpirationDate;
            //因為是新的SDK介面 要把回傳的string型態轉乘int32 並用TryParse判斷是否轉換成功
            if (Int32.TryParse(_quoteApi.GetExpirationDate(symbol), out intExpirationDate))
            {
                int year = intExpirationDate / 10000, month = intExpirationDate % 10000 / 100, day = intExpirationDate % 100;
                return new DateTime(year, month, day);
            }
            else
            {
                // Unparsable text yields default(DateTime), which is DateTime.MinValue; a parsed
                // number whose month or day is out of range makes the constructor above throw
                // instead.
                return new DateTime();
            }
        }

        public decimal GetFactor(string symbol)
        {
            // GetInfo returns an empty InstrumentInfo rather than null when the fetch fails.
            InstrumentInfo instrumentInfo = GetInfo(symbol);
            decimal factor;
            // PointValue is text; when it does not parse as a decimal, a warning is logged and 1
            // is returned, so a caller that multiplies by the factor keeps its value unchanged.
            if (decimal.TryParse(instrumentInfo.PointValue, out factor))
            {
                return factor;
            }
            else
            {
                _logManager.Warn("ISymbolInfoService Parse PointValue error. " + instrumentInfo.PointValue);
                return decimal.One;
            }
        }

        public decimal GetTickSize(string symbol)
        {
            InstrumentInfo instrumentInfo = GetInfo(symbol);
            decimal size;
            if (decimal.TryParse(instrumentInfo.TickSize, out size))
            {
                // The parsed tick is scaled by Numerator; e.g. TickSize "0.25" with Numerator 2
                // gives 0.5.
                size = size * Convert.ToInt32(instrumentInfo.Numerator);
            }
            else
            {
                // On parse failure TryParse leaves size at 0, and that 0 is what is returned.
                _logManager.Warn("ISymbolInfoService Parse TickSize error. " + instrumentInfo.TickSize);
            }
            return size;
        }

        //調整係數
        public string GetADJ(string symbol)
        {
            // Symbols with fewer than four dot-separated parts return an empty string without any
            // lookup.
            string adj = "";
            string[] arrSymbol = symbol.Split('.');
            if (arrSymbol.Length >= 4)
            {
                // The cache key keeps only the first four parts, so "A.B.C.D.E" and "A.B.C.D.F"
                // share one adjustment value, taken from whichever symbol is seen first.
                string key = arrSymbol[0] + "." + arrSymbol[1] + "." + arrSymbol[2] + "." + arrSymbol[3];
                if (adjDictionary.ContainsKey(key))
                {
                    return adjDictionary[key];
                }
                else
                {
                    adj = GetInfo(symbol).SetPRIADJ;
                    // The value is cached even when it is empty, so that key is not looked up
                    // again.
                    adjDictionary[key] = adj;
                }
            }
            return adj;
        }

        private InstrumentInfo GetInfo(string symbol)
        {
            try
            {
                // Instrument info is fetched once per full symbol string and kept in
                // infoDictionary.
                if (!infoDictionary.ContainsKey(symbol))
                {
                    infoDictionary.Add(symbol, TCoreAPI.Util.GetInstrumentInfo(symbol));
                }
                return infoDictionary[symbol];
            }
            catch (Exception ex)
            {
                // A failed fetch is logged with its stack trace and answered with a new empty
                // InstrumentInfo that is not cached, so the next call for that symbol tries again.
                _logManager.Warn("ISymbolInfoService" + Environment.NewLine + ex.StackTrace);
            }
            return new TCoreAPI.Util.InstrumentInfo();
        }

        public string GetUnderlying(string symbol)
        {
            return GetInfo(symbol).Underlying;
        }

        public string GetUnderlyingF(string symbol)
        {
            return GetInfo(symbol).Underlying_F;
        }

        private IEventPlatformFactory EventPlatformFactory
        {
            get
            {
                // The factory is resolved from the service locator on first access and reused
                // after that.
                if (_eventPlatformFactory == null)
                {
                    _eventPlatformFactory = ServiceLocator.Current.GetInstance<IEventPlatformFactory>();
                }
                return _eventPlatformFactory;
            }
        }

        /// <summary>
        /// Public callback slots; each one is null until it is assigned.
        /// </summary>
        public Action<string, QuoteData> OnQuoteData { get; set; }
        public Action<string, GreeksData> OnGreeksData { get; set; }
        public Action<string, UserDefineData> OnUserDefineData { get; set; }
        public Action<string, int, int, int> On1SecData { get; set; }
        public Action<string, int, int, int> OnMatchListData { get; set; }
        public Action<string, int, int, int> OnPriceListData { get; set; }
        public Action<string, int, int, int> OnMinKData { get; set; }
        public Action<string, int, int, int> OnDayKData { get; set; }
        public Action<string, int, int, int> OnVolData { get; set; }
        public Action<string, int, int, int> OnHistoryTickData { get; set; }
        public Action<string> OnSubSecurityClear { get; set; }
        public Action<string, int, string, object> OnSetTopic { get; set; }
        public Action OnInitialized { get; set; }
        public Action<object, object[]> OnExchangeListReply { get; set; }
        public Action<object, object, object[]> OnCategoryListReply { get; set; }
        public Action<object, object, object, object[]> OnMonthListReply { get; set; }
        public Action<object, object, object, object, object[]> OnSymbolListReply { get; set; }
        public Action<object[]> OnClassifyListReply { get; set; }

        /// <summary>
        /// Runs once before the first instance is created or any static member is used, so
        /// ServiceLocator must already be configured; a failure is only traced and leaves the
        /// remaining static fields unset.
        /// </summary>
        static TCoreQuoteService()
        {
            try
            {
                DirectoryInfo baseDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // The permanent-data file is looked up three directory levels above the
                // application base directory and the app info file one level above it; a missing
                // parent passes null as the path.
                _xmlPermanentData_ = new XmlDictionary(baseDirectory?.Parent?.Parent?.Parent?.FullName, PERMENENTDATA_FILE_NAME, PROPERTY_ENTRY);
                _xmlAppInfo_ = new XmlDictionary(baseDirectory?.Parent?.FullName, APPINFO_FILE_NAME, PROPERTY_ENTRY);
                symbolInfoUpdateEventPlatform = ServiceLocator.Current.GetInstance<IEventPlatformFactory>()
                    .FetchEventPlatform(EventPlatformChannelEnum.SymbolInfoUpdate);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private readonly object serviceReadyEventLock = new object();
        private readonly char[] __delim = new char[] { ':' };
        private string _serviceGUID = Guid.NewGuid().ToString();
        private string _shortID = string.Empty;
        /// <summary>
        /// Maps a parity key, the first five dot-separated parts of a symbol, to its parity symbol;
        /// it is read under _QryPrtByRefLock, and a hit lets QueryParityByRef reply at once.
        /// </summary>
        private Dictionary<string, string> _dctQryPrtSym = new Dictionary<string, string>();
        /// <summary>
        /// Maps each underlying symbol to its parity keys and their parsed strike prices;
        /// QueryParityByRef fills it under the writer lock of _QryPrtByRefLock.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<decimal>>> _dctSubQuotePrtRef = new Dictionary<string, Dictionary<string, List<decimal>>>();
        private ReaderWriterLock _QryPrtByRefLock = new ReaderWriterLock();
        private Dictionary<string, List<ATMbyRef>> _dctSubQuoteCPQtyPrt = new Dictionary<string, List<ATMbyRef>>();
        private ReaderWriterLock _SubQuoteCPQtyPrtLock = new ReaderWriterLock();
        private Dictionary<string, TCQuoteWrapperAPILib.TimeAndSales> dict_matchListData = new Dictionary<string, TCQuoteWrapperAPILib.TimeAndSales>();
        private Dictionary<string, TCQuoteWrapperAPILib.PriceByVolume> dict_priceListData = new Dictionary<string, TCQuoteWrapperAPILib.PriceByVolume>();
        private Dictionary<string, TCQuoteWrapperAPILib.TechanicalAnalysis> dict_minKData = new Dictionary<string, TCQuoteWrapperAPILib.TechanicalAnalysis>();
        private Dictionary<string, List<string>> dict_minKData_greeks = new Dictionary<string, List<string>>();
        private Dictionary<string, TCQuoteWrapperAPILib.TechanicalAnalysis> dict_dayKData = new Dictionary<string, TCQuoteWrapperAPILib.TechanicalAnalysis>();
        private Dictionary<string, List<string>> dict_dayKData_greeks = new Dictionary<string, List<string>>();
        private Dictionary<string, TCQuoteWrapperAPILib.TechanicalAnalysis> dict_volKData = new Dictionary<string, TCQuoteWrapperAPILib.TechanicalAnalysis>();
        private Dictionary<string, TCQuoteWrapperAPILib.TimeAndSales> dict_HistoryTickData = new Dictionary<string, TCQuoteWrapperAPILib.TimeAndSales>();

        public TCoreQuoteService()
        {
            // The short ID is the GUID text before its first hyphen, its leading eight hex digits,
            // and prefixes this instance's log lines.
            _shortID = _serviceGUID.Substring(0, _serviceGUID.IndexOf('-'));
            ICommonLogsFactory logsFactory = ServiceLocator.Current.GetInstance<ICommonLogsFactory>();
            _logManager = logsFactory.GetInstance();
            _dsFactor = ServiceLocator.Current.GetInstance<IDedicatedEventServiceFactory>();
            SetWorkSetAndStore(_serviceGUID);
            // The update worker is created and started only when none exists yet.
            if (qUptWorker == null)
            {
                qUptWorker = new QuoteUpdateWorker(this);
                qUptWorker.Start();
            }
            // Requests on the QueryParityByRef channel go to QueryParityByRef, and replies are
            // published on ReturnParityByRef through UpdateQryPrtByRef.
            QryParityByRefPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.QueryParityByRef);
            QryParityByRefPlatform.Subscribe(new Action<object>(QueryParityByRef));
            RtnParityByRefPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ReturnParityByRef);
            _logManager.Info(string.Format("[{0}] TCoreQuoteService Created _serviceGUID[{1}]", _shortID, _serviceGUID));
        }

        public void Initialize()
        {
            _logManager.Info(string.Format("[{0}] TCoreQuoteService Initialize", _shortID));
            Init();
        }

        /// <summary>
        /// Creates the quote client on first use and hooks this service to its events; the client
        /// is connected once the framework sends I4_SystemReady (OnFrameworkMessageEx).
        /// </summary>
        private void Init()
        {
            // The quote client is created only once, but the handlers below are added on every
            // call, so a second Init would deliver each event twice.
            if (_quoteApi == null)
            {
                _quoteApi = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
            }
            _quoteApi.OnCommandMsg += QuoteAPI_OnCommandMsg;
            _quoteApi.OnQuoteData += QuoteAPI_OnQuoteData;
            _quoteApi.OnSetTopic += QuoteAPI_OnSetTopic;
            _quoteApi.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            _quoteApi.OnUserAppConfig += QuoteAPI_OnUserAppConfig;
            _quoteApi.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
            _quoteApi.OnInstrumentInfoUpdate += QuoteAPI_OnInstrumentInfoUpdate;
            _quoteApi.OnProductCurrencyUpdate += QuoteAPI_OnProductCurrencyUpdate;
            I4Framework.Func.RegisterMessage(this, "I4_SystemReady");
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Only the I4_SystemReady group is handled here; all other messages are ignored.
            if (Group.ToString() == "I4_SystemReady")
            {
                // Connect runs on a thread-pool continuation after a 100 ms delay, so this handler
                // returns at once; its exceptions are logged here because nothing observes the
                // returned task.
                Task.Delay(100).ContinueWith(task =>
                {
                    try
                    {
                        Connect(_quoteApi);
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                });
            }
        }

        /// <summary>
        /// Handles a parity request that carries a symbol. If the parity symbol for its key is
        /// known, it replies at once; otherwise it records the strike list for the key under the
        /// symbol's underlying and subscribes to that underlying.
        /// </summary>
        private void QueryParityByRef(object args)
        {
            // Payloads of any type other than Tuple<string> are ignored.
            var request = args as Tuple<string>;
            if (request == null)
            {
                return;
            }

            string symbol = request.Item1;
            string[] symbolParts = symbol.Split('.');
            // The key is the first five dot-separated parts; e.g. "a.b.c.d.e.f" gives "a.b.c.d.e".
            // A symbol with fewer than five parts throws IndexOutOfRangeException here, outside
            // any catch.
            string parityKey = string.Format("{0}.{1}.{2}.{3}.{4}",
                symbolParts[0], symbolParts[1], symbolParts[2], symbolParts[3], symbolParts[4]);

            _QryPrtByRefLock.AcquireReaderLock(Timeout.Infinite);
            if (_dctQryPrtSym.ContainsKey(parityKey))
            {
                string paritySymbol = _dctQryPrtSym[parityKey];
                // The reader lock is released before publishing, so reply subscribers do not run
                // while it is held.
                _QryPrtByRefLock.ReleaseReaderLock();
                UpdateQryPrtByRef(parityKey, paritySymbol);
                return;
            }
            _QryPrtByRefLock.ReleaseReaderLock();

            // GetInfo runs before the writer lock is taken, so the lock is not held during the
            // instrument fetch.
            string underlying = GetInfo(symbol).Underlying;
            Dictionary<string, List<decimal>> strikesByKey;
            _QryPrtByRefLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
            // The reader check above and this writer section are separate steps, so both maps are
            // checked again here, and a key another thread has already filled is kept as it is.
            if (!_dctSubQuotePrtRef.ContainsKey(underlying))
            {
                strikesByKey = new Dictionary<string, List<decimal>>();
                _dctSubQuotePrtRef[underlying] = strikesByKey;
            }
            else
            {
                strikesByKey = _dctSubQuotePrtRef[underlying];
            }

            if (!strikesByKey.ContainsKey(parityKey))
            {
                var strikes = new List<decimal>();
                SymbolInfoBase symbolInfo = GetSymbolInfo(symbol);
                List<string> strikeList = new List<string>();
                // Without symbol info the key is stored with an empty strike list.
                if (symbolInfo != null)
                {
                    strikeList = symbolInfo.ClassTypeInfo.StrikeList;
                }
                foreach (var strike in strikeList)
                {
                    // decimal.Parse throws on a non-numeric strike, and the writer lock is then
                    // released by the finally block.
                    strikes.Add(decimal.Parse(strike));
                }
                strikesByKey[parityKey] = strikes;
            }
            }
            finally
            {
                _QryPrtByRefLock.ReleaseWriterLock();
            }

            // The underlying is subscribed on every request that missed the parity cache, after
            // the writer lock has been released.
            SubSymbol(underlying);
        }

        private void UpdateQryPrtByRef(string symbol, string prtsymbol)
        {
            // The reply is a tuple of the parity key and its parity symbol, published on the
            // ReturnParityByRef channel.
            object result = Tuple.Create(symbol, prtsymbol);
            RtnParityByRefPlatform.Publish(result);
        }
    }
}
