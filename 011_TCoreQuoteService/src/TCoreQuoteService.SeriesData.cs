/*
 * Queues subscribe and unsubscribe requests for quote data series, and reads single items back out
 * of cached series as display objects. Each Sub/UnSub method packs a data type code and 1
 * (subscribe) or 2 (unsubscribe) into a QueueObject, pushes it onto the shared SubUnsubQueue and
 * starts or resumes the Worker while connected. DequeueSubUnsub drains that queue, rewrites the
 * shared static dataParam for each request and calls SubQuote or UnsubQuote. The series readers
 * find a TimeAndSales or TechanicalAnalysis series in a dictionary keyed
 * "Symbol,StartTime,EndTime", copy one item through a pooled item object, and format prices with
 * TCoreConvertToDisplay; they return null when the key is absent or an exception is caught.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Text.RegularExpressions;
using CommonServiceLocator;
using I4Framework;
using Prism.Ioc;
using TCoreAPI;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCQuoteWrapperAPILib;
using System.Xml.Linq;
using Puzzle.Predefine;
using TimeAndSales = TCQuoteWrapperAPILib.TimeAndSales;
using TimeAndSalesItem = TCQuoteWrapperAPILib.TimeAndSalesItem;
using TechanicalAnalysis = TCQuoteWrapperAPILib.TechanicalAnalysis;
using TechanicalAnalysisItem = TCQuoteWrapperAPILib.TechanicalAnalysisItem;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Queues an unsubscribe for the PriceList series (DataType 3) and removes the matching
        /// cached series, so later lookups under that key find nothing. The body runs inside a try,
        /// so a failure is only logged and the caller is never told.
        /// </summary>
        public void UnSubPriceList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 3;
                    queueObject.SubUnsubType = 2;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;

                    // The request is queued before the connection check, so a call made while
                    // disconnected is not lost; it stays in SubUnsubQueue until a later
                    // DequeueSubUnsub pass drains it.
                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected)
                    {
                        // The worker is created and started only on first use; after that each
                        // request just calls Resume on the same instance.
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
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubPriceList[{1}]", this._shortID, Symbol));

                    // The key must match the one used when subscribing: Symbol "ABC", StartTime
                    // 900 and EndTime 1330 give "ABC,900,1330", and any difference in the three
                    // values leaves the cached entry in place.
                    lock (dict_priceListData)
                    {
                        if (dict_priceListData.ContainsKey(Symbol + "," + StartTime + "," + EndTime))
                            dict_priceListData.Remove(Symbol + "," + StartTime + "," + EndTime);
                    }
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubPriceList[{1}] fail, QuoteAPI is null", this._shortID, Symbol));
                }

            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubPriceList[{1}] Exception[{2}]", this._shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Queues a subscribe for the minute-bar series (DataType 4, SubUnsubType 1). GetMinKData
        /// later reads dict_minKData with a key built from the same Symbol, StartTime and EndTime,
        /// so callers must pass identical values to both.
        /// </summary>
        public void SubMinK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 4;
                    queueObject.SubUnsubType = 1;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;

                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected)
                    {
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
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinK[{1}]", this._shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService SubMinK[{1}] fail, QuoteAPI is null", this._shortID, Symbol));
                }

            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService SubMinK[{1}] Exception[{2}]", this._shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Queues an unsubscribe for the minute-bar series (DataType 4); unlike UnSubPriceList and
        /// UnSubDayK it removes nothing from a local dictionary.
        /// </summary>
        public void UnSubMinK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 4;
                    queueObject.SubUnsubType = 2;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;

                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected)
                    {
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
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinK[{1}]", this._shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubMinK[{1}] fail, QupteAPI is null", this._shortID, Symbol));
                }

            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubMinK[{1}] Exception[{2}]", this._shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Queues a subscribe for the daily-bar series (DataType 5); GetDayKData reads
        /// dict_dayKData under the key made from these three arguments.
        /// </summary>
        public void SubDayK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 5;
                    queueObject.SubUnsubType = 1;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;

                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected)
                    {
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
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayK[{1}]", this._shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService SubDayK[{1}] fail, QuoteAPI is null", this._shortID, Symbol));
                }

            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService SubDayK[{1}] Exception[{2}]", this._shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Queues an unsubscribe for the daily-bar series and then drops the cached daily series
        /// for the same key.
        /// </summary>
        public void UnSubDayK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject queueObject = new QueueObject();
                    queueObject.DataType = 5;
                    queueObject.SubUnsubType = 2;
                    queueObject.Symbol = Symbol;
                    queueObject.StartTime = StartTime;
                    queueObject.EndTime = EndTime;

                    SubUnsubQueue.Enqueue(queueObject);
                    if (_isConnected)
                    {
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
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayK[{1}]", this._shortID, Symbol));

                    // Locks the same dictionary object that GetDayKData locks, so the entry cannot
                    // be removed while a reader is copying an item out of it.
                    lock (dict_dayKData)
                    {
                        if (dict_dayKData.ContainsKey(Symbol + "," + StartTime + "," + EndTime))
                            dict_dayKData.Remove(Symbol + "," + StartTime + "," + EndTime);
                    }
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] TCoreQuoteService UnSubDayK[{1}] fail, QuoteAPI is null", this._shortID, Symbol));
                }

            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreQuoteService UnSubDayK[{1}] Exception[{2}]", this._shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// Returns true only when the API reports exactly 1; any other value gives false. There is
        /// no try block here, so an exception from the API call reaches the caller, unlike in the
        /// Sub/UnSub methods.
        /// </summary>
        public bool IsHoliday(string strDate, string strSymbol)
        {
            if (1 == _quoteApi.isHoliday(strDate, strSymbol))
            {
                return true;
            }
            else { return false; }
        }

        //取得成交量的顯示倍率
        protected int GetRoundLots(string exchange, SymbolType symbolType, string symbol)
        {
            // Only a stock listed on "SSE" gets a factor of 100; for example a stock on any other
            // exchange, or a non-stock symbol on "SSE", gets 1.
            if (SymbolType.Stock.Equals(symbolType) && "SSE".Equals(exchange))
            {
                return 100;
            }
            else
            {
                return 1;
            }
        }

        #region 取回成交明細
        /// <summary>
        /// Reads one trade from the cached match series and returns it as a SecData, or null when
        /// the key is not cached. Reads the same dictionary as GetMatchListData and differs only in
        /// the returned type; neither sets IsLast.
        /// </summary>
        public SecData Get1SecData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                lock (dict_matchListData)
                {
                    if (dict_matchListData.ContainsKey(Symbol + "," + StartTime + "," + EndTime))
                    {
                        TimeAndSales localTimeAndSales = dict_matchListData[Symbol + "," + StartTime + "," + EndTime];
                        // Rents a pooled item that GetItem fills for Index; it goes back to the
                        // pool only after every field has been copied into the new object, since
                        // once released another caller may take and refill it.
                        TimeAndSalesItem tsi = GetTimeAndSalesItem();
                        localTimeAndSales.GetItem(Index, tsi);

                        var matchListData = new SecData(localTimeAndSales.Symbol, tsi.Ask, tsi.Bid, tsi.TradingPrice,
                            tsi.Date, tsi.FilledTime, tsi.ItemIndex, tsi.TradeQuantity,tsi.TradeVolume);

                        // The numeric price is kept alongside a display string produced for the
                        // series' own symbol.
                        matchListData.TradingPriceString = this.TCoreConvertToDisplay(localTimeAndSales.Symbol, tsi.TradingPrice);

                        ReleaseTimeAndSalesItem(tsi);

                        return matchListData;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Reached when the key is missing or an exception was logged; callers must treat null
            // as "no data".
            return null;
        }

        /// <summary>
        /// Same lookup as Get1SecData against dict_matchListData, but returns a MatchListData built
        /// from the same fields.
        /// </summary>
        public MatchListData GetMatchListData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                lock (dict_matchListData)
                {
                    if (dict_matchListData.ContainsKey(Symbol + "," + StartTime + "," + EndTime))
                    {
                        TimeAndSales localTimeAndSales = dict_matchListData[Symbol + "," + StartTime + "," + EndTime];
                        TimeAndSalesItem tsi = GetTimeAndSalesItem();
                        localTimeAndSales.GetItem(Index, tsi);

                        var matchListData = new MatchListData(localTimeAndSales.Symbol, tsi.Ask, tsi.Bid, tsi.TradingPrice,
                            tsi.Date, tsi.FilledTime, tsi.ItemIndex, tsi.TradeQuantity,tsi.TradeVolume);

                        matchListData.TradingPriceString = this.TCoreConvertToDisplay(localTimeAndSales.Symbol, tsi.TradingPrice);

                        ReleaseTimeAndSalesItem(tsi);

                        return matchListData;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Hands out a reusable item from the pool, or a new one when the pool has none, so
        /// repeated reads avoid allocating a fresh wrapper object each time.
        /// </summary>
        public TCQuoteWrapperAPILib.TimeAndSalesItem GetTimeAndSalesItem()
        {
            TimeAndSalesItem tsi = null;
            lock (queueTimeAndSalesItem)
            {
                // The IsEmpty test and TryDequeue run under one lock, yet TryDequeue can still
                // fail in principle, so both paths fall back to a new item and the method never
                // returns null.
                if (queueTimeAndSalesItem.IsEmpty)
                    tsi = new TCQuoteWrapperAPILib.TimeAndSalesItem();
                else
                {
                    TCQuoteWrapperAPILib.TimeAndSalesItem item;
                    if (queueTimeAndSalesItem.TryDequeue(out item))
                        tsi = item;
                    else
                        tsi = new TCQuoteWrapperAPILib.TimeAndSalesItem();
                }
            }
            return tsi;
        }

        /// <summary>
        /// Puts an item back for reuse; the pool has no cap, so it holds as many items as have been
        /// released.
        /// </summary>
        public void ReleaseTimeAndSalesItem(TimeAndSalesItem item)
        {
            lock (queueTimeAndSalesItem)
            {
                queueTimeAndSalesItem.Enqueue(item);
            }
        }
        #endregion

        #region 取回掛價明細
        public PriceListData GetPriceListData(string Symbol, int StartTime, int EndTime, int Index1, int Index2)
        {
            return null;
        }
        #endregion

        #region 取回分時圖數據
        /// <summary>
        /// Reads one minute bar from dict_minKData and returns it with open, high, low and close
        /// also formatted for display; null when the key is not cached.
        /// </summary>
        public MinKData GetMinKData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                lock (dict_minKData)
                {
                    if (dict_minKData.ContainsKey(Symbol + "," + StartTime + "," + EndTime))
                    {
                        TechanicalAnalysis ta = dict_minKData[Symbol + "," + StartTime + "," + EndTime];
                        TechanicalAnalysisItem item = GetTechanicalAnalysisItem();
                        ta.GetItem(Index, item);

                        var minKData = new MinKData(ta.Symbol, item.Close, item.Date, item.DownTick,
                            item.DownVolume, item.High, item.ItemIndex, item.Low,
                            item.Open, item.Time, item.UnchVolume, item.UpTick,
                            item.UpVolume, item.Volume);

                        minKData.CloseString = this.TCoreConvertToDisplay(ta.Symbol, item.Close);
                        minKData.HighString = this.TCoreConvertToDisplay(ta.Symbol, item.High);
                        minKData.LowString = this.TCoreConvertToDisplay(ta.Symbol, item.Low);
                        minKData.OpenString = this.TCoreConvertToDisplay(ta.Symbol, item.Open);

                        // Flags the final bar so a caller walking indexes from 0 knows when to
                        // stop: with ItemCount 240, only Index 239 sets IsLast.
                        if (Index == ta.ItemCount - 1)
                            minKData.IsLast = true;

                        ReleaseTechanicalAnalysisItem(item);

                        return minKData;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Same pooling scheme as GetTimeAndSalesItem, shared by the minute, daily and volume
        /// readers.
        /// </summary>
        public TCQuoteWrapperAPILib.TechanicalAnalysisItem GetTechanicalAnalysisItem()
        {
            TechanicalAnalysisItem taItem = null;
            lock (queueTechanicalAnalysisItem)
            {
                if (queueTechanicalAnalysisItem.IsEmpty)
                    taItem = new TCQuoteWrapperAPILib.TechanicalAnalysisItem();
                else
                {
                    TCQuoteWrapperAPILib.TechanicalAnalysisItem item;
                    if (queueTechanicalAnalysisItem.TryDequeue(out item))
                        taItem = item;
                    else
                        taItem = new TCQuoteWrapperAPILib.TechanicalAnalysisItem();
                }
            }
            return taItem;
        }

        /// <summary>
        /// Returns an analysis item to the shared pool; the pool has no upper size.
        /// </summary>
        public void ReleaseTechanicalAnalysisItem(TechanicalAnalysisItem item)
        {
            lock (queueTechanicalAnalysisItem)
            {
                queueTechanicalAnalysisItem.Enqueue(item);
            }
        }
        #endregion

        #region 取回日線圖數據
        /// <summary>
        /// Reads one daily bar from dict_dayKData in the same way GetMinKData reads a minute bar,
        /// including the IsLast flag on the final index.
        /// </summary>
        public DayKData GetDayKData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                lock (dict_dayKData)
                {
                    if (dict_dayKData.ContainsKey(Symbol + "," + StartTime + "," + EndTime))
                    {
                        TechanicalAnalysis ta = dict_dayKData[Symbol + "," + StartTime + "," + EndTime];
                        TechanicalAnalysisItem item = GetTechanicalAnalysisItem();
                        ta.GetItem(Index, item);

                        var dayKData = new DayKData(ta.Symbol, item.Close, item.Date, item.DownTick,
                            item.DownVolume, item.High, item.ItemIndex, item.Low,
                            item.Open, item.Time, item.UnchVolume, item.UpTick,
                            item.UpVolume, item.Volume);

                        dayKData.CloseString = this.TCoreConvertToDisplay(ta.Symbol, item.Close);
                        dayKData.HighString = this.TCoreConvertToDisplay(ta.Symbol, item.High);
                        dayKData.LowString = this.TCoreConvertToDisplay(ta.Symbol, item.Low);
                        dayKData.OpenString = this.TCoreConvertToDisplay(ta.Symbol, item.Open);

                        if (Index == ta.ItemCount - 1)
                            dayKData.IsLast = true;

                        ReleaseTechanicalAnalysisItem(item);

                        return dayKData;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }
        #endregion

        #region 取回成交量圖數據
        /// <summary>
        /// Reads one bar from dict_volKData and returns its close, date and time together with
        /// three option values derived from the item's "Calld", "Putd" and "IV" fields.
        /// </summary>
        public VolData GetVolData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                lock (dict_volKData)
                {
                    if (dict_volKData.ContainsKey(Symbol + "," + StartTime + "," + EndTime))
                    {
                        TechanicalAnalysis ta = dict_volKData[Symbol + "," + StartTime + "," + EndTime];
                        TechanicalAnalysisItem item = GetTechanicalAnalysisItem();
                        ta.GetItem(Index, item);

                        // Call, Put and IV has been multiplied by 1e8, so to be used, need to divide it by 1e8 
                        long opt_Call = item.GetOptValue("Calld");
                        // A value of long.MinValue from GetOptValue is treated as absent
                        // throughout the following steps.
                        long opt_IV = item.GetOptValue("IV");
                        long opt_Put = item.GetOptValue("Putd");

                        Decimal optValue_dC = 0, optValue_dP = 0, optValue_IV = 0;

                        // getting IV and commcheck for zero as demoninator, otherwise exception is thrown.
                        optValue_IV = (opt_IV == long.MinValue) ? Decimal.Zero : ((Decimal)opt_IV / 100000000);
                        // With IV absent or zero, dC and dP stay 0 and no division is attempted.
                        if (optValue_IV != Decimal.Zero)
                        {
                            // Divides the raw scaled values, so the 1e8 factor cancels: Calld
                            // 50,000,000 over IV 200,000,000 gives 0.25, while IV itself becomes
                            // 2. An absent Calld or Putd gives decimal.MinValue instead.
                            optValue_dC = (opt_Call == long.MinValue) ? decimal.MinValue : decimal.Divide(opt_Call, opt_IV);
                            optValue_dP = (opt_Put == long.MinValue) ? decimal.MinValue : decimal.Divide(opt_Put, opt_IV);
                        }

                        // VolData carries only the close price; open, high and low are not copied.
                        var volData = new VolData(ta.Symbol, item.Close, item.Date, item.ItemIndex, item.Time,
                            optValue_dC, optValue_dP, optValue_IV);

                        volData.CloseString = this.TCoreConvertToDisplay(ta.Symbol, item.Close);
                        if (Index == ta.ItemCount - 1)
                            volData.IsLast = true;

                        ReleaseTechanicalAnalysisItem(item);

                        return volData;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }
        #endregion

        #region 取回history tick數據
        /// <summary>
        /// Reads one historical tick from dict_HistoryTickData and returns both raw option and
        /// volume values and their display strings; null when the key is not cached.
        /// </summary>
        public HistoryTickData GetHistoryTickData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                lock (dict_HistoryTickData)
                {
                    if (dict_HistoryTickData.ContainsKey(Symbol + "," + StartTime + "," + EndTime))
                    {
                        TimeAndSales localTimeAndSales = dict_HistoryTickData[Symbol + "," + StartTime + "," + EndTime];
                        TimeAndSalesItem tsi = GetTimeAndSalesItem();
                        localTimeAndSales.GetItem(Index, tsi);

                        // option value get and check
                        long opt_Volatility = tsi.GetItemValue("Volatility"),
                            opt_PreImpVol = tsi.GetItemValue("PreImpVol"),
                            opt_CPIV = tsi.GetItemValue("CPIV"),
                            opt_Call = tsi.GetItemValue("Calld"),
                            opt_Put = tsi.GetItemValue("Putd");
                        // Date and FilledTime on the pooled item are overwritten from the
                        // "TradeDay" and "TradingHours" fields before being copied into the
                        // result.
                        tsi.Date = (int)tsi.GetItemValue("TradeDay");
                        tsi.FilledTime = (int)tsi.GetItemValue("TradingHours");

						// Volume value get and check
						long tv;
						long tvy;
						long atv;
						long atvy;
						// Each of these four values is checked for Int64.MinValue below before it
						// is turned into a string.
						tv = tsi.GetItemValue("TV");
                        tvy = tsi.GetItemValue("YTV");
                        atv = tsi.GetItemValue("ATV");
                        atvy = tsi.GetItemValue("YATV");

						// make string represented values
						string tradingPriceString = this.TCoreConvertToDisplay(Symbol, tsi.TradingPrice);
                        // Volatility, PreImpVol, Calld and Putd are scaled by 1e10 and shown as
                        // percentages: 2,500,000,000 / 1e10 * 100 = 25, which prints as "25.00"
                        // when frac_IV is 2. Int64.MinValue prints as "-".
                        string volatilityString = (opt_Volatility == Int64.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((Decimal)opt_Volatility / 10000000000 * 100, frac_IV));
                        string preImpVolString = (opt_PreImpVol == Int64.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((Decimal)opt_PreImpVol / 10000000000 * 100, frac_IV));
                        string callDString = (opt_Call == Int64.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((Decimal)opt_Call / 10000000000 * 100, frac_IV));
                        string putDString = (opt_Put == Int64.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((Decimal)opt_Put / 10000000000 * 100, frac_IV));
                        // CPIV and the four volume values are divided by 1e10 without the *100, so
                        // 2,500,000,000 prints as "0.25" when frac_IV is 2.
                        string cpivString = (opt_CPIV == Int64.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((Decimal)opt_CPIV / 10000000000, frac_IV));
                        string tvString = tv == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((Decimal)tv / 10000000000, frac_IV));
                        string tvyString = tvy == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((Decimal)tvy / 10000000000, frac_IV));
                        string atvString = atv == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((Decimal)atv / 10000000000, frac_IV));
                        string atvyString = atvy == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((Decimal)atvy / 10000000000, frac_IV));

                        //new object instance
                        var historyTickData = new HistoryTickData();

                        // The result's Symbol comes from the series, not from the argument.
                        historyTickData.Symbol = localTimeAndSales.Symbol;
                        historyTickData.Date = tsi.Date;
                        historyTickData.ItemIndex = tsi.ItemIndex;
                        historyTickData.Time = tsi.FilledTime;

                        // The raw longs are kept next to the strings, so consumers can still tell
                        // an absent value (Int64.MinValue) from a real zero.
                        historyTickData.Volatility = opt_Volatility;
                        historyTickData.VolatilityString = volatilityString;

                        historyTickData.PreImpVol = opt_PreImpVol;
                        historyTickData.PreImpVolString = preImpVolString;

                        historyTickData.CallD = opt_Call;
                        historyTickData.PutD = opt_Put;

                        historyTickData.CallDString = callDString;
                        historyTickData.PutDString = putDString;

                        historyTickData.TradingPrice = tsi.TradingPrice;
                        historyTickData.TradingPriceString = tradingPriceString;

                        historyTickData.CPIV = opt_CPIV;
                        historyTickData.CPIVString = cpivString;

                        historyTickData.ATV = atv;
                        historyTickData.TV = tv;
                        historyTickData.YTV = tvy;
                        historyTickData.YATV = atvy;

                        historyTickData.ATVString = atvString;
                        historyTickData.TVString = tvString;
                        historyTickData.YTVString = tvyString;
                        historyTickData.YATVString = atvyString;

                        // As in the bar readers, only the last index (ItemCount - 1) sets IsLast.
                        if (Index == localTimeAndSales.ItemCount - 1)
                            historyTickData.IsLast = true;

                        ReleaseTimeAndSalesItem(tsi);

                        return historyTickData;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }
        #endregion


        #region 執行Sub/UnSub的呼叫 (Worker call)
        /// <summary>
        /// Numeric fields go to 0 and strings to "", never null, so any field a request does not
        /// set is sent to the API as an empty value.
        /// </summary>
        public static void ClearDataParam(DataParameters dataParam) //避免前後設定有差異而出現的值
        {
            dataParam.SecurityType = 0;
            dataParam.StrikePrice = 0;
            dataParam.StrikePrice2 = 0;
            dataParam.StartTime = 0;
            dataParam.EndTime = 0;
            dataParam.OnlyCache = 0;
            dataParam.Symbol = "";
            dataParam.GreeksType = "";
            dataParam.Security = "";
            dataParam.Exchange = "";
            dataParam.Month = "";
            dataParam.Month2 = "";
            dataParam.CallPut = "";
            dataParam.CallPut2 = "";
            dataParam.ExtParam = "";
        }

        /// <summary>
        /// Drains SubUnsubQueue in FIFO order on the calling thread and issues one API call per
        /// request. It is static and reuses the single static dataParam, so the object is rebuilt
        /// for every request before the API call.
        /// </summary>
        public static void DequeueSubUnsub()
        {
            QueueObject obj;
            while (SubUnsubQueue.TryDequeue(out obj))
            {
                // Must run before the switch, since each case sets only the fields its data type
                // needs.
                ClearDataParam(dataParam);

                switch (obj.DataType)
                {
                    // The price request sends only the symbol; SecurityType is 9 for every handled
                    // case.
                    case 1: // QuoteDataType 1 (價格)
                        dataParam.SecurityType = 9;
                        dataParam.Symbol = obj.Symbol;
                        break;

                    // These series types all need the time window as well as the symbol, which
                    // matches the three values used as the reader cache key.
                    case 2: // QuoteDataType 2 (Match)
                    case 3: // QuoteDataType 3 (PriceList)
                    case 4: // QuoteDataType 4 (Min K)
                    case 5: // QuoteDataType 5 (Day K)
                    case 700: // QuoteDataType 700
                        dataParam.SecurityType = 9;
                        dataParam.Symbol = obj.Symbol;
                        dataParam.StartTime = obj.StartTime;
                        dataParam.EndTime = obj.EndTime;
                        break;

                    // When the request carries no GreeksType, the app common property "GreeksType"
                    // is used, then the permanent global value with default "REAL"; a non-empty
                    // request value is passed through unchanged.
                    case 6: // QuoteDataType 6
                        dataParam.SecurityType = 9;
                        dataParam.Symbol = obj.Symbol;
                        string strGreeksType = "";
                        if (obj.GreeksType == "")
                        {
                            if (strGreeksType == "")
                            {
                                strGreeksType = Func.GetAppCommonProperty("GreeksType", "").ToString();

                                if (strGreeksType == "")
                                    strGreeksType = Func.GetAppGlobalPermanentData("GreeksType", "REAL", false).ToString();
                            }

                            dataParam.GreeksType = strGreeksType;
                        }
                        else
                        {
                            dataParam.GreeksType = obj.GreeksType;
                        }
                        break;

                    // Forwards the request's ExtParam string unchanged with the symbol.
                    case 7: // QuoteDataType 7
                        dataParam.SecurityType = 9;
                        dataParam.Symbol = obj.Symbol;
                        dataParam.ExtParam = obj.ExtParam;
                        break;

                    // Like the time-window cases, but GreeksType is fixed to "Volatility" whatever
                    // the request held.
                    case 9: // QuoteDataType 9
                        dataParam.SecurityType = 9;
                        dataParam.Symbol = obj.Symbol;
                        dataParam.StartTime = obj.StartTime;
                        dataParam.EndTime = obj.EndTime;
                        dataParam.GreeksType = "Volatility";
                        break;

                    // Sends the time window with the request's own GreeksType, which may be ""
                    // after clearing.
                    case 10: // QuoteDataType 10
                        dataParam.SecurityType = 9;
                        dataParam.Symbol = obj.Symbol;
                        dataParam.StartTime = obj.StartTime;
                        dataParam.EndTime = obj.EndTime;
                        dataParam.GreeksType = obj.GreeksType;
                        break;

                    // Type 8 and unknown types leave dataParam cleared, yet the API call below
                    // still runs with the original DataType.
                    case 8:
                    default:
                        break;
                }

                // Only 1 subscribes and 2 unsubscribes; any other SubUnsubType is dequeued and
                // dropped without an API call.
                if (obj.SubUnsubType == 1)
                    _quoteApi.SubQuote(obj.DataType, dataParam);
                else if (obj.SubUnsubType == 2)
                    _quoteApi.UnsubQuote(obj.DataType, dataParam);
            }
        }
        #endregion
    }
}
