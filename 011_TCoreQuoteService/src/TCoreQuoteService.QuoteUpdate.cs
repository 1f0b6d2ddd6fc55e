/*
 * Routes raw callbacks from the TCore quote API by their dataType code and turns the API's scaled
 * long prices into decimals or display strings. Real-time pushes (1) and Greeks (6) are reduced to
 * one pending entry per symbol: a key set, a FIFO of symbols and a latest-object map are updated
 * under a lock, then qUptWorker is resumed. History-type results (2, 3, 4, 5, 9, 10, 700) are
 * stored in dictionaries under a "symbol,start,end" key, and a small count record is fed to
 * _quoteHistoryWorkSet. User-defined data (7) is parsed by GetUserDefineQuote and fed to
 * _quoteWorkSet. Both price converters share _convertDict_, a per-symbol divisor cache guarded by
 * _coverterLock_.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Linq;
using TCoreAPI;
using TCQuoteWrapperAPILib;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        #region Quote Update
        /// <summary>
        /// Single entry point for quote callbacks. Each branch casts quoteData to the type that its
        /// dataType implies, so a mismatched payload throws inside the try and is only logged.
        /// Codes not listed here fall through every branch and are ignored.
        /// </summary>
        protected void QuoteAPI_OnQuoteData(int symbolType, int dataType, object quoteData)
        {
            // Any exception, such as an InvalidCastException from a wrong payload type, is caught
            // and logged below and is never passed back to the API's calling thread.
            try
            {
                if (dataType == 7)  //UserDefine
                {
                    // Parsing is skipped entirely when nobody subscribes to user-defined data, so
                    // no conversion work is done for an unused feed.
                    if (OnUserDefineData != null)
                    {
                        UserDefineData userDefineData = null;

                        userDefineData = GetUserDefineQuote((UsedefQuote)quoteData);
                        if (userDefineData != null)
                        {
                            // With no work set, the parsed record is dropped after the warning.
                            // Nothing is retried or queued for later.
                            if (_quoteWorkSet == null)
                            {
                                _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteWorkSet is null", _shortID, userDefineData.Symbol));
                            }
                            else
                            {
                                // The work set receives the record keyed by its symbol. The full
                                // UserDefineData travels as the value, unlike the history
                                // branches, which pass only a count.
                                UserDefineWorkSetDataContext userDefineWorkSetDataContext = new UserDefineWorkSetDataContext() { Key = userDefineData.Symbol, Value = userDefineData };
                                _quoteWorkSet.Feed(userDefineWorkSetDataContext);
                            }
                        }
                    }
                }
                else if (dataType == 1) //quote push
                {
                    // Only this branch and the Greeks branch check quoteData for null before
                    // casting. A null push is silently ignored.
                    if (OnQuoteData != null && quoteData != null)
                    {
                        // A symbolType other than 1, 2 or 3 leaves symbol as the empty string, and
                        // the push is still queued under that key.
                        string symbol = "";
                        switch (symbolType)
                        {
                            case 1: //stock
                                symbol = ((QuoteDataStock)quoteData).Symbol;
                                break;
                            case 2: //future
                                symbol = ((QuoteDataFuture)quoteData).Symbol;
                                break;
                            case 3: //option
                                symbol = ((QuoteDataOption)quoteData).Symbol;
                                break;
                            default:
                                break;
                        }
                        // The membership check, the three inserts and the type update run under
                        // one lock, so two callback threads cannot both queue the same symbol.
                        lock (_QuoteUpdateDicct_)
                        {
                            // While a symbol is still waiting for the worker, later pushes for it
                            // only replace its stored object and return here, so the newest quote
                            // is the one delivered and the queue holds each symbol at most once.
                            if (_QuoteUpdateDicct_.ContainsKey(symbol))
                            {
                                quoteUptToObj[symbol] = quoteData;
                                return;
                            }
                            // _QuoteUpdateDicct_ is used as a set, with key and value both the
                            // symbol, to mark symbols already waiting in quoteUptQueue.
                            _QuoteUpdateDicct_.Add(symbol, symbol);
                            quoteUptQueue.Enqueue(symbol);
                            quoteUptToObj.Add(symbol, quoteData);

                            // The indexer, not Add, is used here, so the map keeps the most recent
                            // symbolType seen for a symbol even after earlier entries are
                            // consumed.
                            quoteSymbolToType[symbol] = symbolType;
                        }
                        // Resume runs outside the lock and only for newly queued symbols, because
                        // a repeat push returns earlier after just replacing the stored object.
                        qUptWorker.Resume();
                    }
                }
                else if (dataType == 700)
                {
                    // dataType 700 carries TimeAndSales like dataType 2, but it is reported to the
                    // work set as a SecDataCount.
                    if (On1SecData != null)
                    {
                        TimeAndSales matchList = (TimeAndSales)quoteData;
                        // The full result is stored under "symbol,start,end". For example, Symbol
                        // "ABC", StartTime 1 and EndTime 2 give "ABC,1,2". This dictionary is
                        // shared with dataType 2, and a later result with the same key replaces
                        // the earlier one.
                        dict_matchListData[matchList.Symbol + "," + matchList.StartTime + "," + matchList.EndTime] = matchList;
                        // The count record carries only the symbol, item count and time range.
                        // Those are the same three values that make up the dictionary key holding
                        // the full data.
                        SecDataCount dataCount = new SecDataCount();
                        dataCount.Symbol = matchList.Symbol;
                        dataCount.Count = matchList.ItemCount;
                        dataCount.StartTime = matchList.StartTime;
                        dataCount.EndTime = matchList.EndTime;
                        if (_quoteHistoryWorkSet == null)
                        {
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, dataCount.Symbol));
                        }
                        else
                        {
                            SecWorkSetDataContext secWorkSetDataContext = new SecWorkSetDataContext() { Key = dataCount.Symbol, Value = dataCount };
                            // The work set is keyed by symbol only, while the stored data is keyed
                            // by symbol plus range, so several ranges for one symbol map to the
                            // same work-set key.
                            _quoteHistoryWorkSet.Feed(secWorkSetDataContext);
                        }


                    }

                }
                else if (dataType == 2)
                {
                    // Match-list results follow the same store-then-count pattern as dataType 700
                    // but are wrapped in MatchListWorkSetDataContext.
                    if (OnMatchListData != null)
                    {
                        TimeAndSales matchList = (TimeAndSales)quoteData;
                        dict_matchListData[matchList.Symbol + "," + matchList.StartTime + "," + matchList.EndTime] = matchList;
                        MatchListDataCount dataCount = new MatchListDataCount();
                        dataCount.Symbol = matchList.Symbol;
                        dataCount.Count = matchList.ItemCount;
                        dataCount.StartTime = matchList.StartTime;
                        dataCount.EndTime = matchList.EndTime;

                        if (_quoteHistoryWorkSet == null)
                        {
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, dataCount.Symbol));
                        }
                        else
                        {
                            MatchListWorkSetDataContext matchListWorkSetDataContext = new MatchListWorkSetDataContext() { Key = dataCount.Symbol, Value = dataCount };
                            _quoteHistoryWorkSet.Feed(matchListWorkSetDataContext);
                        }
                    }
                }
                else if (dataType == 3)
                {
                    if (OnPriceListData != null)
                    {
                        // Price-by-volume results go to their own dictionary, dict_priceListData,
                        // under the same "symbol,start,end" key format.
                        PriceByVolume priceList = (PriceByVolume)quoteData;
                        dict_priceListData[priceList.Symbol + "," + priceList.StartTime + "," + priceList.EndTime] = priceList;
                        PriceListDataCount dataCount = new PriceListDataCount();
                        dataCount.Symbol = priceList.Symbol;
                        dataCount.Count = priceList.ItemCount;
                        dataCount.StartTime = priceList.StartTime;
                        dataCount.EndTime = priceList.EndTime;
                        if (_quoteHistoryWorkSet == null)
                        {
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, dataCount.Symbol));
                        }
                        else
                        {
                            PriceListWorkSetDataContext priceListWorkSetDataContext = new PriceListWorkSetDataContext() { Key = dataCount.Symbol, Value = dataCount };
                            _quoteHistoryWorkSet.Feed(priceListWorkSetDataContext);
                        }
                    }
                }
                else if (dataType == 4)
                {
                    if (OnMinKData != null)
                    {
                        TechanicalAnalysis tech = (TechanicalAnalysis)quoteData;
                        // The write to dict_minKData is made under a lock on the dictionary object
                        // itself, so any reader locking the same object sees a complete update.
                        lock (dict_minKData)
                        {
                            dict_minKData[tech.Symbol + "," + tech.StartTime + "," + tech.EndTime] = tech;
                        }
                        MinKDataCount dataCount = new MinKDataCount();
                        dataCount.Symbol = tech.Symbol;
                        dataCount.Count = tech.ItemCount;
                        dataCount.StartTime = tech.StartTime;
                        dataCount.EndTime = tech.EndTime;
                        if (_quoteHistoryWorkSet == null)
                        {
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, dataCount.Symbol));
                        }
                        else
                        {
                            MinKWorkSetDataContext minKWorkSetDataContext = new MinKWorkSetDataContext() { Key = dataCount.Symbol, Value = dataCount };
                            _quoteHistoryWorkSet.Feed(minKWorkSetDataContext);
                        }
                    }
                }
                else if (dataType == 5)
                {
                    if (OnDayKData != null)
                    {
                        // Daily K-line results reuse TechanicalAnalysis and the same key format,
                        // but are kept in dict_dayKData, separate from minute data.
                        TechanicalAnalysis tech = (TechanicalAnalysis)quoteData;
                        dict_dayKData[tech.Symbol + "," + tech.StartTime + "," + tech.EndTime] = tech;
                        DayKDataCount dataCount = new DayKDataCount();
                        dataCount.Symbol = tech.Symbol;
                        dataCount.Count = tech.ItemCount;
                        dataCount.StartTime = tech.StartTime;
                        dataCount.EndTime = tech.EndTime;
                        if (_quoteHistoryWorkSet == null)
                        {
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, dataCount.Symbol));
                        }
                        else
                        {
                            DayKWorkSetDataContext dayKDataContext = new DayKWorkSetDataContext() { Key = dataCount.Symbol, Value = dataCount };
                            _quoteHistoryWorkSet.Feed(dayKDataContext);
                        }
                    }
                }
                else if (dataType == 6) //Greeks
                {
                    // Greeks reuse the per-symbol reduction used for quote pushes, with their own
                    // key set, queue and object map. No type map is kept, and the same qUptWorker
                    // is woken.
                    if (OnGreeksData != null && quoteData != null)
                    {
                        string symbol = ((OptionGreeks)quoteData).Symbol;
                        lock (_GreeksUpdateDicct_)
                        {
                            // A symbol already waiting only has its stored Greeks object replaced,
                            // so the worker delivers the newest values and the queue holds each
                            // symbol at most once.
                            if (_GreeksUpdateDicct_.ContainsKey(symbol))
                            {
                                grkUptToObj[symbol] = quoteData;
                                return;
                            }
                            _GreeksUpdateDicct_.Add(symbol, symbol);
                            grkUptQueue.Enqueue(symbol);
                            grkUptToObj.Add(symbol, quoteData);
                        }
                        qUptWorker.Resume();
                    }
                }
                else if (dataType == 9)
                {
                    // Unlike the other branches, dataType 9 and 10 run with no subscriber check.
                    // The cast, the dictionary store and the feed happen even when no handler is
                    // attached.
                    TechanicalAnalysis tech = (TechanicalAnalysis)quoteData;
                    dict_volKData[tech.Symbol + "," + tech.StartTime + "," + tech.EndTime] = tech;
                    VolDataCount dataCount = new VolDataCount();
                    dataCount.Symbol = tech.Symbol;
                    dataCount.Count = tech.ItemCount;
                    dataCount.StartTime = tech.StartTime;
                    dataCount.EndTime = tech.EndTime;
                    if (_quoteHistoryWorkSet == null)
                    {
                        _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, dataCount.Symbol));
                    }
                    else
                    {
                        VolWorkSetDataContext dayVolDataContext = new VolWorkSetDataContext() { Key = dataCount.Symbol, Value = dataCount };
                        _quoteHistoryWorkSet.Feed(dayVolDataContext);
                    }
                }
                else if (dataType == 10)
                {
                    // Historical ticks arrive as TimeAndSales, are kept in dict_HistoryTickData,
                    // and are reported through VolTWorkSetDataContext.
                    TimeAndSales tickData = (TimeAndSales)quoteData;
                    dict_HistoryTickData[tickData.Symbol + "," + tickData.StartTime + "," + tickData.EndTime] = tickData;
                    HistoryTickDataCount dataCount = new HistoryTickDataCount();
                    dataCount.Symbol = tickData.Symbol;
                    dataCount.Count = tickData.ItemCount;
                    dataCount.StartTime = tickData.StartTime;
                    dataCount.EndTime = tickData.EndTime;
                    if (_quoteHistoryWorkSet == null)
                    {
                        _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, dataCount.Symbol));
                    }
                    else
                    {
                        VolTWorkSetDataContext dayVolTDataContext = new VolTWorkSetDataContext() { Key = dataCount.Symbol, Value = dataCount };
                        _quoteHistoryWorkSet.Feed(dayVolTDataContext);
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData Exception[{1}]", _shortID, ex.ToString()));
            }
        }
        #endregion

        #region Symbol Info
        /// <summary>
        /// Converts a scaled long price to a decimal. Int64.MinValue, used as the "no value"
        /// marker, gives 0, and so does any exception. For non-fractional symbols it divides by a
        /// divisor cached in _convertDict_. Fractional symbols are converted from the API's display
        /// string on every call.
        /// </summary>
        public decimal TCoreConvertToDisplay3(string symbolkey, long lng)
        {
            try
            {
                if (lng == long.MinValue)
                    return 0m;
                try
                {
                    // The timeout of -1 waits without limit. Under the reader lock, many threads
                    // can divide by an already cached divisor at once.
                    _coverterLock_.AcquireReaderLock(-1);
                    if (_convertDict_.ContainsKey(symbolkey))
                    {
                        return (decimal)lng / _convertDict_[symbolkey];
                    }
                }
                finally
                {
                    _coverterLock_.ReleaseReaderLock();
                }

                // The reader lock is released before the writer lock is taken, so another thread
                // may fill the cache in between. The check below catches that case and avoids a
                // duplicate Add, which would throw.
                try
                {
                    _coverterLock_.AcquireWriterLock(-1);
                    if (_convertDict_.ContainsKey(symbolkey))
                    {
                        return (decimal)lng / _convertDict_[symbolkey];
                    }
                    // A numerator or denominator greater than 1 marks the symbol as fractional. A
                    // null or unparsable field leaves the parsed value at 0, so that field does
                    // not mark it.
                    bool isFractional = false;
                    decimal nr;
                    if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator != null)
                    {
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator, out nr);
                        if (nr > 1)
                        {
                            isFractional = true;
                        }
                    }
                    if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator != null)
                    {
                        decimal dr;
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator, out dr);
                        if (dr > 1)
                        {
                            isFractional = true;
                        }
                    }
                    if (isFractional)
                    {
                        // Fractional prices are not cached. The API's display string is converted
                        // directly each time, and a string that will not parse throws and falls
                        // through to the catch, which returns 0.
                        return Convert.ToDecimal(TCoreAPI.Util.ConvertToDisplay(symbolkey, lng));
                    }
                    else
                    {
                        decimal valR;
                        // The divisor is derived from the API's own display value. For example,
                        // lng 1234500000 shown as "123.45" gives 1234500000 / 123.45 = 10000000,
                        // and the method then returns 123.45.
                        decimal.TryParse(TCoreAPI.Util.ConvertToDisplay(symbolkey, lng), out valR);
                        // A display value of 0, or one that fails to parse, caches nothing and
                        // returns 0, so a zero price never seeds the cache.
                        if (valR != 0)
                        {
                            // This entry is shared with TCoreConvertToDisplay. Whichever method
                            // first handles a non-fractional symbol sets the divisor that the
                            // other will use for it.
                            _convertDict_.Add(symbolkey, ((decimal)lng / valR));
                            return (decimal)lng / _convertDict_[symbolkey];
                        }
                        else
                        {
                            return 0;
                        }
                    }

                }
                finally
                {
                    _coverterLock_.ReleaseWriterLock();
                }
                
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
                return 0m;
            }
        }

        /// <summary>
        /// Formats a scaled long price as a display string. Int64.MinValue and any exception give
        /// "-". The number of decimal places comes from the instrument's TickSize.
        /// </summary>
        public string TCoreConvertToDisplay(string symbolkey, long lng)
        {
            try
            {
                if (lng == long.MinValue)
                    return "-";

                // Decimal places are the digits after the dot in TickSize: "0.05" gives 2 and "1"
                // gives 0. A null or empty TickSize leaves -1, which becomes the default of 4
                // below.
                int fraction = -1;
                var info = TCoreAPI.Util.GetInstrumentInfo(symbolkey);
                if (info.TickSize != null && info.TickSize != "")
                {
                    if (info.TickSize.Contains("."))
                    {
                        fraction = info.TickSize.Split('.')[1].Length;
                    }
                    else
                    {
                        fraction = 0;
                    }
                }

                if (fraction < 0)
                {
                    fraction = 4;
                }

                try
                {
                    _coverterLock_.AcquireReaderLock(-1);
                    // On a cache hit, the scaled value is divided by the cached divisor and
                    // formatted. For example, lng 1234500000000 / 10000000000 = 123.45, which with
                    // TickSize "0.01" prints "123.45".
                    if (_convertDict_.ContainsKey(symbolkey))
                    {
                        return Normalize((decimal)lng / _convertDict_[symbolkey]).ToString("f" + fraction);
                    }
                }
                finally
                {
                    _coverterLock_.ReleaseReaderLock();
                }

                try
                {
                    _coverterLock_.AcquireWriterLock(-1);

                    // This path does not re-check the cache after taking the writer lock. It goes
                    // straight to the fractional test on the instrument's numerator and
                    // denominator.
                    bool isFractional = false;
                    if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator != null)
                    {
                        decimal nr;
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator, out nr);
                        if (nr > 1)
                        {
                            isFractional = true;
                        }
                    }
                    if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator != null)
                    {
                        decimal dr;
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator, out dr);
                        if (dr > 1)
                        {
                            isFractional = true;
                        }
                    }
                    if (isFractional)
                    {
                        // Fractional prices use the API's own formatting from ConvertToDisplay2,
                        // which ignores the TickSize-based fraction and adds nothing to the cache.
                        return TCoreAPI.Util.ConvertToDisplay2(symbolkey, lng, true, 0);
                    }

                    // Non-fractional symbols are cached with a fixed divisor of 10^10, the same
                    // scale that GetUserDefineQuote applies to its volatility fields.
                    // TCoreConvertToDisplay3 will then reuse this divisor for the symbol.
                    _convertDict_.Add(symbolkey, 10000000000);

                    return Normalize((decimal)lng / 10000000000).ToString("f" + fraction);
                }
                finally
                {
                    _coverterLock_.ReleaseWriterLock();
                }
                
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
                return "-";
            }
        }

        /// <summary>
        /// Dividing by 1 written with many trailing zeros strips trailing zeros from the decimal's
        /// scale, so 123.4500000000m becomes 123.45m with the value unchanged.
        /// </summary>
        private decimal Normalize(decimal value)
        {
            return value / 1.000000000000000000000000000000000m;
        }
        #endregion
        /// <summary>
        /// Reads one user-defined quote by fixed positions: 1 is the symbol, 2 is commKey, 10–19
        /// are RTHV, 20–29 are Price, 30–39 are HV and 40–49 are GVX. It fills both the raw longs
        /// and their display strings.
        /// </summary>
        protected UserDefineData GetUserDefineQuote(UsedefQuote quote)
        {
            string symbol = quote.GetStringFromIndex(1);
            string commKey = quote.GetStringFromIndex(2);

            UserDefineData userDefineData = new UserDefineData(symbol, commKey);
            userDefineData.RTHV1 = quote.GetValueFromIndex(10);
            userDefineData.RTHV2 = quote.GetValueFromIndex(11);
            userDefineData.RTHV3 = quote.GetValueFromIndex(12);
            userDefineData.RTHV4 = quote.GetValueFromIndex(13);
            userDefineData.RTHV5 = quote.GetValueFromIndex(14);
            userDefineData.RTHV6 = quote.GetValueFromIndex(15);
            userDefineData.RTHV7 = quote.GetValueFromIndex(16);
            userDefineData.RTHV8 = quote.GetValueFromIndex(17);
            userDefineData.RTHV9 = quote.GetValueFromIndex(18);
            userDefineData.RTHV10 = quote.GetValueFromIndex(19);
            // Each volatility string is "-" for the Int64.MinValue marker. Otherwise the value is
            // divided by 10^10, rounded to frac_IV places with Math.Round's default to-even rule,
            // and printed with that many places. For example, 2534000000 with frac_IV 2 gives
            // "0.25".
            userDefineData.RTHV1String = userDefineData.RTHV1 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV1 / 10000000000m, frac_IV));
            userDefineData.RTHV2String = userDefineData.RTHV2 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV2 / 10000000000m, frac_IV));
            userDefineData.RTHV3String = userDefineData.RTHV3 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV3 / 10000000000m, frac_IV));
            userDefineData.RTHV4String = userDefineData.RTHV4 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV4 / 10000000000m, frac_IV));
            userDefineData.RTHV5String = userDefineData.RTHV5 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV5 / 10000000000m, frac_IV));
            userDefineData.RTHV6String = userDefineData.RTHV6 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV6 / 10000000000m, frac_IV));
            userDefineData.RTHV7String = userDefineData.RTHV7 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV7 / 10000000000m, frac_IV));
            userDefineData.RTHV8String = userDefineData.RTHV8 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV8 / 10000000000m, frac_IV));
            userDefineData.RTHV9String = userDefineData.RTHV9 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV9 / 10000000000m, frac_IV));
            userDefineData.RTHV10String = userDefineData.RTHV10 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.RTHV10 / 10000000000m, frac_IV));


            // Price fields use the same positional layout and raw long scale as the quote feed, so
            // they are formatted per symbol rather than with the fixed frac_IV.
            userDefineData.Price1 = quote.GetValueFromIndex(20);
            userDefineData.Price2 = quote.GetValueFromIndex(21);
            userDefineData.Price3 = quote.GetValueFromIndex(22);
            userDefineData.Price4 = quote.GetValueFromIndex(23);
            userDefineData.Price5 = quote.GetValueFromIndex(24);
            userDefineData.Price6 = quote.GetValueFromIndex(25);
            userDefineData.Price7 = quote.GetValueFromIndex(26);
            userDefineData.Price8 = quote.GetValueFromIndex(27);
            userDefineData.Price9 = quote.GetValueFromIndex(28);
            userDefineData.Price10 = quote.GetValueFromIndex(29);

            // Each call formats using the symbol's TickSize and may add the symbol's divisor to
            // _convertDict_ on first use. A failed conversion yields "-" for that field alone.
            userDefineData.Price1String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price1);
            userDefineData.Price2String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price2);
            userDefineData.Price3String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price3);
            userDefineData.Price4String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price4);
            userDefineData.Price5String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price5);
            userDefineData.Price6String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price6);
            userDefineData.Price7String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price7);
            userDefineData.Price8String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price8);
            userDefineData.Price9String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price9);
            userDefineData.Price10String = TCoreConvertToDisplay(userDefineData.Symbol, userDefineData.Price10);


            // HV values at positions 30–39 use the same 10^10 scale and frac_IV rounding as RTHV.
            userDefineData.HV1 = quote.GetValueFromIndex(30);
            userDefineData.HV2 = quote.GetValueFromIndex(31);
            userDefineData.HV3 = quote.GetValueFromIndex(32);
            userDefineData.HV4 = quote.GetValueFromIndex(33);
            userDefineData.HV5 = quote.GetValueFromIndex(34);
            userDefineData.HV6 = quote.GetValueFromIndex(35);
            userDefineData.HV7 = quote.GetValueFromIndex(36);
            userDefineData.HV8 = quote.GetValueFromIndex(37);
            userDefineData.HV9 = quote.GetValueFromIndex(38);
            userDefineData.HV10 = quote.GetValueFromIndex(39);
            userDefineData.HV1String = userDefineData.HV1 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV1 / 10000000000m, frac_IV));
            userDefineData.HV2String = userDefineData.HV2 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV2 / 10000000000m, frac_IV));
            userDefineData.HV3String = userDefineData.HV3 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV3 / 10000000000m, frac_IV));
            userDefineData.HV4String = userDefineData.HV4 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV4 / 10000000000m, frac_IV));
            userDefineData.HV5String = userDefineData.HV5 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV5 / 10000000000m, frac_IV));
            userDefineData.HV6String = userDefineData.HV6 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV6 / 10000000000m, frac_IV));
            userDefineData.HV7String = userDefineData.HV7 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV7 / 10000000000m, frac_IV));
            userDefineData.HV8String = userDefineData.HV8 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV8 / 10000000000m, frac_IV));
            userDefineData.HV9String = userDefineData.HV9 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV9 / 10000000000m, frac_IV));
            userDefineData.HV10String = userDefineData.HV10 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.HV10 / 10000000000m, frac_IV));

            // GVX values at positions 40–49 follow the same scale and formatting as RTHV and HV.
            userDefineData.GVX1 = quote.GetValueFromIndex(40);
            userDefineData.GVX2 = quote.GetValueFromIndex(41);
            userDefineData.GVX3 = quote.GetValueFromIndex(42);
            userDefineData.GVX4 = quote.GetValueFromIndex(43);
            userDefineData.GVX5 = quote.GetValueFromIndex(44);
            userDefineData.GVX6 = quote.GetValueFromIndex(45);
            userDefineData.GVX7 = quote.GetValueFromIndex(46);
            userDefineData.GVX8 = quote.GetValueFromIndex(47);
            userDefineData.GVX9 = quote.GetValueFromIndex(48);
            userDefineData.GVX10 = quote.GetValueFromIndex(49);
            userDefineData.GVX1String = userDefineData.GVX1 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX1 / 10000000000m, frac_IV));
            userDefineData.GVX2String = userDefineData.GVX2 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX2 / 10000000000m, frac_IV));
            userDefineData.GVX3String = userDefineData.GVX3 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX3 / 10000000000m, frac_IV));
            userDefineData.GVX4String = userDefineData.GVX4 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX4 / 10000000000m, frac_IV));
            userDefineData.GVX5String = userDefineData.GVX5 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX5 / 10000000000m, frac_IV));
            userDefineData.GVX6String = userDefineData.GVX6 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX6 / 10000000000m, frac_IV));
            userDefineData.GVX7String = userDefineData.GVX7 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX7 / 10000000000m, frac_IV));
            userDefineData.GVX8String = userDefineData.GVX8 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX8 / 10000000000m, frac_IV));
            userDefineData.GVX9String = userDefineData.GVX9 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX9 / 10000000000m, frac_IV));
            userDefineData.GVX10String = userDefineData.GVX10 == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)userDefineData.GVX10 / 10000000000m, frac_IV));

            // The returned object is always new and never null. The null check at the caller only
            // guards against future changes here.
            return userDefineData;
        }
    }
}
