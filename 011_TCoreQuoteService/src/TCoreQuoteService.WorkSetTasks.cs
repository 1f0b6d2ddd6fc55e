/*
 * Takes raw market data through a two-stage pipeline of dedicated event services and handles
 * connection messages from the quote API. SetWorkSetAndStore builds four services: a quote work
 * set, a history work set, a quote store and a history store. The work-set handlers wrap each
 * incoming object in the matching store data context and feed it to the paired store. The store
 * handlers then raise this class's public events. For live quotes, the store handler also resolves
 * reference-price-driven query symbols by choosing strikes around the reference price and
 * subscribing to the resulting call and put legs. It does this using two lock-guarded dictionaries
 * shared with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using TCQuoteWrapperAPILib;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Utilities;
using TCoreAPI;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// 報價資料來源傳回時，所使用的Task工作集
        /// :Service實作市場行情時，會固定提供3個ＴＡＳＫ[ＯＮ報價],[ＯＮ價差],[ＯＮ自訂]
        /// </summary>
        /// <param name="serviceGUID">Service取得的guidID</param>
        private void SetWorkSetAndStore(string serviceGUID)
        {
            // Everything below runs inside one try, so an exception partway leaves the services
            // built so far replaced and the later ones still pointing at the previous set; the
            // error is only logged.
            try
            {
                // One GUID is generated per call and shared as the prefix of all four service IDs.
                // The services built together in this call therefore belong to the same instance.
                string WorkStoreGUID = Guid.NewGuid().ToString();
                //Remove previous QuoteWorkSet and Store of same instance.
                if (!String.IsNullOrEmpty(_quoteWorkSetID))
                {
                    // The previous ID is kept in a field, so calling this method again first
                    // destroys the service created by the last call before building a new one
                    // under a fresh ID.
                    _dsFactor.DestroyDedicatedEventService(_quoteWorkSetID);
                }

                //Using GUID as a surfix is to prevent two instances that share the same interface(IQuoteService).
                //By taking two or more instances of same service, one could be a primary instance and the others are subcribuers that subcribed data from that primary instance.
                //But these instances should have their own data flow. For example, they might have their own work set and store.
                _quoteWorkSetID = WorkStoreGUID + "_QuoteWorkSet";

                //WorkSetService
                var workSetService = _dsFactor.FetchDedicatedEventService(_quoteWorkSetID);
                // All three tasks use the same handler, which itself branches on the runtime type
                // of the value. Supporting a new live data kind therefore needs both a task here
                // and a branch in OnQuoteWorkSetTask.
                workSetService
                    .AddTask("OnQuoteWorkSetTask1", typeof(QuoteWorkSetDataContext), OnQuoteWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask2", typeof(GreeksWorkSetDataContext), OnQuoteWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask3", typeof(UserDefineWorkSetDataContext), OnQuoteWorkSetTask);
                // The field is set only after all tasks are registered; OnQuoteWorkSetTask does
                // not read this field, it feeds _quoteStore.
                _quoteWorkSet = workSetService;

                if (!String.IsNullOrEmpty(_quoteHistoryWorkSetID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteHistoryWorkSetID);
                }

                // Same destroy-then-rebuild pattern as the quote work set, for the seven history
                // data kinds.
                _quoteHistoryWorkSetID = WorkStoreGUID + "_QuoteHistoryWorkSet";

                //HistoryWorkSetService
                var historyWorkSetService = _dsFactor.FetchDedicatedEventService(_quoteHistoryWorkSetID);
                // The seven history task types pair one-to-one with the seven branches of
                // OnQuoteHistoryWorkSetTask.
                historyWorkSetService
                    .AddTask("OnQuoteWorkSetTask1", typeof(MatchListWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask2", typeof(PriceListWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask3", typeof(MinKWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask4", typeof(DayKWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask5", typeof(VolWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask6", typeof(VolTWorkSetDataContext), OnQuoteHistoryWorkSetTask)
                    .AddTask("OnQuoteWorkSetTask7", typeof(SecWorkSetDataContext), OnQuoteHistoryWorkSetTask);
                _quoteHistoryWorkSet = historyWorkSetService;

                if (!String.IsNullOrEmpty(_quoteStoreID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteStoreID);
                }
                _quoteStoreID = WorkStoreGUID + "_QuoteStoreSet";
                //StoreService
                var storeService = _dsFactor.FetchDedicatedEventService(_quoteStoreID, 1);
                // _quoteStore is the target that OnQuoteWorkSetTask feeds; it is assigned here
                // before its tasks are added.
                _quoteStore = storeService;
                storeService
                        .AddTask("OnQuoteStoreTask1", typeof(QuoteStoreDataContext), OnQuoteStoreTask)
                        .AddTask("OnQuoteStoreTask2", typeof(GreeksStoreDataContext), OnQuoteStoreTask)
                        .AddTask("OnQuoteStoreTask3", typeof(UserDefineStoreDataContext), OnQuoteStoreTask);

                if (!String.IsNullOrEmpty(_quoteHistoryStoreID))
                {
                    _dsFactor.DestroyDedicatedEventService(_quoteHistoryStoreID);
                }
                _quoteHistoryStoreID = WorkStoreGUID + "_QuoteHistoryStoreSet";
                //HistoryStoreService
                var historyStoreService = _dsFactor.FetchDedicatedEventService(_quoteHistoryStoreID,1);
                // _quoteHistoryStore is the target that OnQuoteHistoryWorkSetTask feeds.
                _quoteHistoryStore = historyStoreService;
                historyStoreService
                        .AddTask("OnQuoteStoreTask1", typeof(MatchListStoreDataContext), OnQuoteHistoryStoreTask)
                        .AddTask("OnQuoteStoreTask2", typeof(PriceListStoreDataContext), OnQuoteHistoryStoreTask)
                        .AddTask("OnQuoteStoreTask3", typeof(MinKStoreDataContext), OnQuoteHistoryStoreTask)
                        .AddTask("OnQuoteStoreTask4", typeof(DayKStoreDataContext), OnQuoteHistoryStoreTask)
                        .AddTask("OnQuoteStoreTask5", typeof(VolStoreDataContext), OnQuoteHistoryStoreTask)
                        .AddTask("OnQuoteStoreTask6", typeof(VolTStoreDataContext), OnQuoteHistoryStoreTask)
                        .AddTask("OnQuoteStoreTask7", typeof(SecStoreDataContext), OnQuoteHistoryStoreTask);
            }
            catch (Exception ex)
            {
                // Logged with this instance as the source; the method returns normally, so callers
                // cannot tell that setup failed.
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 行情服務(提供現貨)
        /// Sink Market Data(Quote/Greek/UserDefine)
        /// Workset進來的資料全部視為Raw Data透過Workset服務內建Task轉換或分類後再Feed到Store
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cache"></param>
        /// <param name="shareCache"></param>
        private void OnQuoteWorkSetTask(string key, Object value, Dictionary<string, Object> cache, Dictionary<string, Object> shareCache)
        {
            // Wraps each live object in its store context, keyed by its Symbol, and feeds it to
            // _quoteStore. A value of any other type is dropped without a log entry.
            try
            {
                if (value is QuoteData)
                {
                    var quoteData = value as QuoteData;
                    // The context key is the symbol alone, e.g. a QuoteData for "TXF" becomes a
                    // context with Key "TXF".
                    var storeDC = new QuoteStoreDataContext() { Key = quoteData.Symbol, Value = quoteData };
                    _quoteStore.Feed(storeDC);
                }
                else if (value is GreeksData)
                {
                    var greekData = value as GreeksData;
                    var storeDC = new GreeksStoreDataContext() { Key = greekData.Symbol, Value = greekData };
                    _quoteStore.Feed(storeDC);
                }
                else if (value is UserDefineData)
                {
                    var userDefineData = value as UserDefineData;
                    var storeDC = new UserDefineStoreDataContext() { Key = userDefineData.Symbol, Value = userDefineData };
                    _quoteStore.Feed(storeDC);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with message and stack trace and otherwise swallowed, so one
                // bad item does not stop later ones.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 行情服務(歷史行情)
        /// Sink Market Data(1秒報價/成交明細/分鐘報價/日線報價)
        /// WorkSet進來的資料全部視為Raw Data透過WorkSet服務內建Task轉換或分類後再Feed到Store
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cache"></param>
        /// <param name="shareCache"></param>
        private void OnQuoteHistoryWorkSetTask(string key, Object value, Dictionary<string, Object> cache, Dictionary<string, Object> shareCache)
        {
            // Each history count object becomes a store context whose key joins symbol, start and
            // end with commas. The result goes to _quoteHistoryStore, and unmatched types are
            // ignored.
            try
            {
                if (value is SecDataCount)
                {
                    var data = value as SecDataCount;
                    // Key example: Symbol "TXF", StartTime 0900, EndTime 1000 give
                    // "TXF,0900,1000". Two requests for the same symbol and range therefore share
                    // a key.
                    var storeDC = new SecStoreDataContext() { Key = data.Symbol + "," + data.StartTime + "," + data.EndTime, Value = data };
                    _quoteHistoryStore.Feed(storeDC);
                }
                else if (value is MatchListDataCount)
                {
                    var data = value as MatchListDataCount;
                    var storeDC = new MatchListStoreDataContext() { Key = data.Symbol + "," + data.StartTime + "," + data.EndTime, Value = data };
                    _quoteHistoryStore.Feed(storeDC);
                }
                else if (value is PriceListDataCount)
                {
                    var data = value as PriceListDataCount;
                    var storeDC = new PriceListStoreDataContext() { Key = data.Symbol + "," + data.StartTime + "," + data.EndTime, Value = data };
                    _quoteHistoryStore.Feed(storeDC);
                }
                else if (value is MinKDataCount)
                {
                    var data = value as MinKDataCount;
                    var storeDC = new MinKStoreDataContext() { Key = data.Symbol + "," + data.StartTime + "," + data.EndTime, Value = data };
                    _quoteHistoryStore.Feed(storeDC);
                }
                else if (value is DayKDataCount)
                {
                    var data = value as DayKDataCount;
                    var storeDC = new DayKStoreDataContext() { Key = data.Symbol + "," + data.StartTime + "," + data.EndTime, Value = data };
                    _quoteHistoryStore.Feed(storeDC);
                }
                else if (value is VolDataCount)
                {
                    var data = value as VolDataCount;
                    var storeDC = new VolStoreDataContext() { Key = data.Symbol + "," + data.StartTime + "," + data.EndTime, Value = data };
                    _quoteHistoryStore.Feed(storeDC);
                }
                else if (value is HistoryTickDataCount)
                {
                    // HistoryTickDataCount is paired with the VolT context, matching the VolT task
                    // registered on both history services.
                    var data = value as HistoryTickDataCount;
                    var storeDC = new VolTStoreDataContext() { Key = data.Symbol + "," + data.StartTime + "," + data.EndTime, Value = data };
                    _quoteHistoryStore.Feed(storeDC);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 行情服務(提供現貨)
        /// Store feed Task
        /// 將收到的行情進行儲存，以便後續推送給Subscriber做行情使用
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cache"></param>
        /// <param name="shareCache"></param>
        private void OnQuoteStoreTask(string key, Object value, Dictionary<string, Object> cache, Dictionary<string, Object> shareCache)
        {
            // Raises the public event for each live data kind. For QuoteData it then runs two
            // resolution passes against the shared lock-guarded dictionaries.
            try
            {
                // OnQuoteData is raised before either pass, so subscribers see the quote even if a
                // later step throws.
                if (value is QuoteData)
                {
                    var quoteData = value as QuoteData;
                    if (OnQuoteData != null)
                    {
                        OnQuoteData(quoteData.Symbol, quoteData);
                    }

                    // The reader lock is released on both branches before any writer lock is
                    // taken. ReaderWriterLock does not let a thread that still holds a reader lock
                    // obtain the writer lock.
                    _QryPrtByRefLock.AcquireReaderLock(Timeout.Infinite);
                    if (_dctSubQuotePrtRef.ContainsKey(quoteData.Symbol))
                    {
                        _QryPrtByRefLock.ReleaseReaderLock();

                        // long.MinValue marks a quote without a reference price. The pending entry
                        // is then left in place so a later quote for the same symbol can resolve
                        // it.
                        long ref_Price = quoteData.ReferencePrice;
                        
                        if (ref_Price != long.MinValue)
                        {
                            // The raw price is fixed-point with ten decimal places, e.g.
                            // 175500000000000 becomes 17550.
                            decimal dec_Ref_Price = Convert.ToDecimal(ref_Price) / 10000000000;
                            
                            string org_symbol = quoteData.Symbol;

                            // The reference symbol is unsubscribed before its entry is removed,
                            // because this pass only needs one priced quote per reference symbol.
                            UnSubSymbol(quoteData.Symbol);

                            _QryPrtByRefLock.AcquireWriterLock(Timeout.Infinite);

                            // The entry is taken and removed under the writer lock. The loop below
                            // then works on the local dictionary without holding any lock.
                            Dictionary<string, List<decimal>> dct = _dctSubQuotePrtRef[org_symbol];
                            
                            _dctSubQuotePrtRef.Remove(org_symbol);

                            _QryPrtByRefLock.ReleaseWriterLock();

                            // Each key is an origin symbol waiting on this reference price; its
                            // list holds the candidate strikes.
                            foreach (string par in dct.Keys)
                            {
                                List<decimal> lst = dct[par];

                                decimal dec_c1 = 0, dec_c2 = 0;

                                // The scan treats the list as ascending. dec_c1 ends as the last
                                // strike below the price, dec_c2 as the first strike above it, and
                                // both equal the price on an exact match. Example: strikes 17400,
                                // 17500, 17600 with price 17550 give c1 17500 and c2 17600.
                                foreach (decimal prt in lst)
                                {
                                    if (dec_Ref_Price == prt)
                                    {
                                        dec_c1 = prt;
                                        dec_c2 = prt;
                                        break;
                                    }
                                    else if (dec_Ref_Price > prt)
                                    {
                                        dec_c1 = prt;
                                    }
                                    else
                                    {
                                        dec_c2 = prt;
                                        break;
                                    }
                                }

                                // Equal values mean an exact strike match, so the call symbol is
                                // published at once. An empty list also leaves both at 0 and takes
                                // this branch.
                                if (dec_c1 == dec_c2)
                                {
                                    // Example: origin "TXO" with strike 17500 gives "TXO.C.17500".
                                    string new_QryPrt = String.Format("{0}.C.{1}", par, dec_c2);
                                    _dctQryPrtSym[par] = new_QryPrt;
                                    UpdateQryPrtByRef(par, new_QryPrt);
                                }
                                else
                                {
                                    // Otherwise the call and put at both neighbouring strikes
                                    // become legs, e.g. "TXO.C.17500", "TXO.P.17500",
                                    // "TXO.C.17600" and "TXO.P.17600".
                                    string c1 = String.Format("{0}.C.{1}", par, dec_c1);
                                    string p1 = String.Format("{0}.P.{1}", par, dec_c1);
                                    string c2 = String.Format("{0}.C.{1}", par, dec_c2);
                                    string p2 = String.Format("{0}.P.{1}", par, dec_c2);


                                    // One ATMbyRef records the origin, the reference symbol and
                                    // price, and the four legs, each with a price of -1 before any
                                    // leg quote arrives.
                                    ATMbyRef new_atm = new ATMbyRef();
                                    new_atm.OrgSymbol = par;
                                    new_atm.Ref_Symbol = org_symbol;
                                    new_atm.Ref_Price = dec_Ref_Price;
                                    new_atm.AtmC1_Symbol = c1; new_atm.AtmC1_RefPrice = -1;
                                    new_atm.AtmP1_Symbol = p1; new_atm.AtmP1_RefPrice = -1;
                                    new_atm.AtmC2_Symbol = c2; new_atm.AtmC2_RefPrice = -1;
                                    new_atm.AtmP2_Symbol = p2; new_atm.AtmP2_RefPrice = -1;

                                    List<ATMbyRef> lst_temp = null;

                                    // The same ATMbyRef object is added to the list of each of its
                                    // four leg symbols under one writer lock. A quote on any leg
                                    // can therefore reach it.
                                    _SubQuoteCPQtyPrtLock.AcquireWriterLock(Timeout.Infinite);
                                    if (!_dctSubQuoteCPQtyPrt.ContainsKey(c1))
                                    {
                                        lst_temp = new List<ATMbyRef>();
                                        _dctSubQuoteCPQtyPrt[c1] = lst_temp;
                                    }
                                    else
                                    {
                                        lst_temp = _dctSubQuoteCPQtyPrt[c1];
                                    }
                                    lst_temp.Add(new_atm);


                                    if (!_dctSubQuoteCPQtyPrt.ContainsKey(p1))
                                    {
                                        lst_temp = new List<ATMbyRef>();
                                        _dctSubQuoteCPQtyPrt[p1] = lst_temp;
                                    }
                                    else
                                    {
                                        lst_temp = _dctSubQuoteCPQtyPrt[p1];
                                    }
                                    lst_temp.Add(new_atm);


                                    if (!_dctSubQuoteCPQtyPrt.ContainsKey(c2))
                                    {
                                        lst_temp = new List<ATMbyRef>();
                                        _dctSubQuoteCPQtyPrt[c2] = lst_temp;
                                    }
                                    else
                                    {
                                        lst_temp = _dctSubQuoteCPQtyPrt[c2];
                                    }
                                    lst_temp.Add(new_atm);


                                    if (!_dctSubQuoteCPQtyPrt.ContainsKey(p2))
                                    {
                                        lst_temp = new List<ATMbyRef>();
                                        _dctSubQuoteCPQtyPrt[p2] = lst_temp;
                                    }
                                    else
                                    {
                                        lst_temp = _dctSubQuoteCPQtyPrt[p2];
                                    }
                                    lst_temp.Add(new_atm);

                                    _SubQuoteCPQtyPrtLock.ReleaseWriterLock();


                                    // The legs are subscribed only after the lock is released.
                                    // Their quotes come back through this method and are handled
                                    // by the second pass below.
                                    SubSymbol(c1);
                                    SubSymbol(p1);
                                    SubSymbol(c2);
                                    SubSymbol(p2);

                                }
                            }

                            // Clears the local dictionary, which has already been removed from
                            // _dctSubQuotePrtRef.
                            dct.Clear();
                        }
                    }
                    else
                    {
                        _QryPrtByRefLock.ReleaseReaderLock();
                    }


                    
                    // The second pass handles quotes whose symbol is a leg registered by the first
                    // pass, with the same reader-release-then-writer lock order.
                    _SubQuoteCPQtyPrtLock.AcquireReaderLock(Timeout.Infinite);
                    if (_dctSubQuoteCPQtyPrt.ContainsKey(quoteData.Symbol))
                    {
                        _SubQuoteCPQtyPrtLock.ReleaseReaderLock();

                        long ref_Price = quoteData.ReferencePrice;
                        
                        // As above, a quote without a reference price leaves the leg pending.
                        if (ref_Price != long.MinValue)
                        {
                            decimal dec_Ref_Price = Convert.ToDecimal(ref_Price) / 10000000000;
                            
                            string atm_symbol = quoteData.Symbol;

                            // Each leg is unsubscribed and its list removed on its first priced
                            // quote.
                            UnSubSymbol(quoteData.Symbol);

                            
                            _SubQuoteCPQtyPrtLock.AcquireWriterLock(Timeout.Infinite);

                            List<ATMbyRef> lst_Values = _dctSubQuoteCPQtyPrt[atm_symbol];
                            
                            _dctSubQuoteCPQtyPrt.Remove(atm_symbol);
                            
                            _SubQuoteCPQtyPrtLock.ReleaseWriterLock();

                            foreach (ATMbyRef atm in lst_Values)
                            {
                                // Each ATMbyRef that includes this leg receives the leg's price. A
                                // non-empty returned symbol is taken as the resolved query symbol
                                // for that ATMbyRef's origin.
                                string new_qry_prt = atm.UpdateQuote(atm_symbol, dec_Ref_Price);
                                if (!Utility.IsNullOrEmpty(new_qry_prt))
                                {
                                    string org_par = atm.OrgSymbol;
                                    // The resolved symbol is stored in _dctQryPrtSym first and
                                    // then passed to UpdateQryPrtByRef, the same two steps as the
                                    // exact-match branch.
                                    _dctQryPrtSym[org_par] = new_qry_prt;
                                    UpdateQryPrtByRef(org_par, new_qry_prt);
                                }
                            }
                        }
                    }
                    else
                    {
                        _SubQuoteCPQtyPrtLock.ReleaseReaderLock();
                    }
                }
                else if (value is GreeksData)
                {
                    // Greeks and user-defined data need no resolution and only raise their events.
                    var greekData = value as GreeksData;
                    if (OnGreeksData != null)
                        OnGreeksData(greekData.Symbol, greekData);
                }
                else if (value is UserDefineData)
                {
                    var userDefineData = value as UserDefineData;
                    if (OnUserDefineData != null)
                        OnUserDefineData(userDefineData.Symbol, userDefineData);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the resolution passes is logged here. A lock acquired before the
                // throw is not released by this handler.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 行情服務(歷史行情)
        /// Store feed Task
        /// 將收到的行情進行儲存，以便後續推送給Subscriber做行情使用
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cache"></param>
        /// <param name="shareCache"></param>
        private void OnQuoteHistoryStoreTask(string key, Object value, Dictionary<string, Object> cache, Dictionary<string, Object> shareCache)
        {
            // Raises the history event matching the value's type with symbol, start, end and
            // count. Values of other types are ignored.
            try
            {
                if (value is SecDataCount)
                {
                    var data = value as SecDataCount;
                    if (On1SecData != null)
                    {
                        On1SecData(data.Symbol, data.StartTime, data.EndTime, data.Count);
                    }
                }
                else if (value is MatchListDataCount)
                {
                    var data = value as MatchListDataCount;
                    if (OnMatchListData != null)
                    {
                        OnMatchListData(data.Symbol, data.StartTime, data.EndTime, data.Count);
                    }
                }
                else if (value is PriceListDataCount)
                {
                    var data = value as PriceListDataCount;
                    if (OnPriceListData != null)
                    {
                        OnPriceListData(data.Symbol, data.StartTime, data.EndTime, data.Count);
                    }
                }
                else if (value is MinKDataCount)
                {
                    var data = value as MinKDataCount;
                    if (OnMinKData != null)
                    {
                        OnMinKData(data.Symbol, data.StartTime, data.EndTime, data.Count);
                    }
                }
                else if (value is DayKDataCount)
                {
                    var data = value as DayKDataCount;
                    if (OnDayKData != null)
                    {
                        OnDayKData(data.Symbol, data.StartTime, data.EndTime, data.Count);
                    }
                }
                else if (value is VolDataCount)
                {
                    var data = value as VolDataCount;
                    if (OnVolData != null)
                    {
                        OnVolData(data.Symbol, data.StartTime, data.EndTime, data.Count);
                    }
                }
                else if (value is HistoryTickDataCount)
                {
                    var data = value as HistoryTickDataCount;
                    if (OnHistoryTickData != null)
                    {
                        OnHistoryTickData(data.Symbol, data.StartTime, data.EndTime, data.Count);
                    }
                }


            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Connects through the static Quote helper using _connectType_ and logs the integer
        /// result.
        /// </summary>
        protected void Connect(TCQuoteAPIEx quoteApi)
        {
            int result = Quote.Connect(quoteApi,_connectType_);
            _logManager.Info(String.Format("[{0}] TCoreQuoteService Connect result[{0}]", result));
        }

        /// <summary>
        /// Every command message is logged with _shortID. Only connection-type messages change
        /// state, and other codes are ignored.
        /// </summary>
        protected void QuoteAPI_OnCommandMsg(int msgType, int msgCode, string msgContent)
        {
            _logManager.Info(String.Format("[{0}] TCoreQuoteService QuoteAPI_OnCommandMsg[{1},{2},{3}] ", _shortID,msgType, msgCode, msgContent));
            if ((eSYSTEM_MESSAGE_TYPE)msgType == eSYSTEM_MESSAGE_TYPE.STM_CONNECTION)
            {
                switch ((eSYSTEM_MESSAGE_CONNECTION)msgCode)
                {
                    case eSYSTEM_MESSAGE_CONNECTION.STE_CONNECTION:
                        _logManager.Info(String.Format("[{0}] TCoreQuoteService Connected",_shortID));
                        // The flag is set before OnInitialized is raised, so handlers already see
                        // the service as connected.
                        _isConnected = true;
                        if (OnInitialized != null)
                            OnInitialized();
                        

                        #region Start Worker
                        if (_isConnected)
                        {
                            // The worker is created and started on the first connection, and only
                            // resumed on later reconnections.
                            if (worker == null)
                            {
                                worker = new Worker();
                                worker.Start();
                            }
                            else
                            {
                                worker.Resume();
                            }
                        }
                        #endregion


                        break;
                    case eSYSTEM_MESSAGE_CONNECTION.STE_DISCONNECT:
                        _logManager.Info(String.Format("[{0}] TCoreQuoteService Disconnected", _shortID));
                        
                        // A disconnect only clears the flag; the worker is left as it is here.
                        _isConnected = false;

                        break;
                    case eSYSTEM_MESSAGE_CONNECTION.STE_CLEARSERIES:
                        // The message content is passed straight to OnSubSecurityClear
                        // subscribers.
                        if (OnSubSecurityClear != null)
                            OnSubSecurityClear(msgContent);
                        break;
                }
            }
        }


    }
}
