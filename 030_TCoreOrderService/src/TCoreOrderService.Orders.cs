/*
 * Turns order requests into the trading engine's order objects and sends, replaces or cancels them
 * through _tradeApi. It also converts the engine's integer prices, scaled by 10^10, into decimals
 * and display strings. A new order is classified by symbol prefix, built by the stock or
 * futures/options generator, sent with NewOrder2 and logged; any result other than 1 is shown as
 * an error dialog on the UI thread. The price conversions share two caches, instrument info and a
 * per-symbol divisor, each guarded by its own ReaderWriterLock. Simulated-position requests are
 * merged per symbol and sent by a one-shot timer, while updates from the advanced API fill a
 * shared dictionary that queries take a snapshot of.
 */
using System;
using System.Threading;
using System.Linq;
using Puzzle.Interfaces.Infrastructure;
using TCTradeWrapperAPILib;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.IO;
using Puzzle.Predefine.Enum;
using CommonServiceLocator;
using TCTradeAdvAPILib;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using TCoreAPI;

namespace TCoreOrderService
{
    /// <summary>
    /// TCore 的交易服務。
    /// </summary>
    public partial class TCoreOrderService : Puzzle.Predefine.Interfaces.Services.Order.IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, Puzzle.Predefine.Interfaces.Services.Order.IOrderService
    {
        #region Order
        /// <summary>
        /// 新委託書。
        /// </summary>
        /// <param name="ordData">委託書資料。</param>
        /// <returns></returns>
        protected void NewOrder(OrderData ordData)
        {
            // Without both the trade API and the order work set the request is dropped silently:
            // nothing is sent, logged or shown.
            if (_tradeApi != null
                && _orderWorkSet != null)
            {
                // The order-type matrix for this broker, account and symbol is upper-cased so that
                // the Contains test below can match upper-cased enum names.
                string otype = _tradeApi.GetOrderTypeMatrix(ordData.BrokerId, ordData.AccountId, ordData.Symbol, 0).ToUpper();
                // Only these three order types get Synthetic set here; every other type keeps
                // whatever Synthetic value it arrived with.
                if (ordData.OrderType == OrderType.私用OCO || ordData.OrderType == OrderType.OTOCO || ordData.OrderType == OrderType.Condition)
                {
                    // Synthetic is 0 when the matrix text contains the order type's name, and 1
                    // otherwise. For example, an OTOCO order whose matrix text includes "OTOCO"
                    // gets Synthetic 0.
                    if (otype.Contains(ordData.OrderType.ToString().ToUpper()))
                    {
                        ordData.Synthetic = 0;
                    }
                    else
                    {
                        ordData.Synthetic = 1;
                    }
                }
                object nop = null;
                int nopType = 0;
                // SymbolType is overwritten from the symbol prefix alone: "TC.S." is stock,
                // "TC.F." or "TC.F2." is futures, and anything else, including an unrecognised
                // prefix, is treated as options.
                if (ordData.Symbol.StartsWith("TC.S."))
                {
                    ordData.SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock;
                }
                else if (ordData.Symbol.StartsWith("TC.F.") || ordData.Symbol.StartsWith("TC.F2."))
                {
                    ordData.SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures;
                }
                else
                {
                    ordData.SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Options;
                }
                // Stays empty unless this is a group account with at least one sub-account order,
                // so ordinary orders pass an empty detail string to the generators.
                string subOrderDetail = "";
                if (IsGroupAccount(ordData.BrokerId, ordData.AccountId) && ordData.SubAcctOrder != null && ordData.SubAcctOrder.Count > 0)
                {
                    subOrderDetail = "SubAcctOrdData:";
                    List<string> sub = new List<string>();
                    foreach (var item in ordData.SubAcctOrder)
                    {
                        // Each sub-order becomes broker|account|qty|position effect|send flag,
                        // followed by "~". For two sub-orders the result is
                        // "SubAcctOrdData:b1|a1|2|pe1|s1~b2|a2|3|pe2|s2" once the trailing "~" is
                        // trimmed.
                        sub.Add($"{item.SubBrokerId}|{item.SubAccount}|{item.QtyOrMtpl}|{GetTCorePositionEffect(item.OpenClose)}|{item.SendOrder}~");
                    }
                    foreach (var item in sub)
                    {
                        subOrderDetail += item;
                    }
                    subOrderDetail=subOrderDetail.TrimEnd('~');
                }

                // The order object and its numeric kind must agree for NewOrder2: stock orders use
                // 8, futures use 9 and options use 10.
                if (Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock.Equals(ordData.SymbolType))
                {
                    nop = GenTCoreNOPStock(ordData, subOrderDetail);
                    nopType = 8;
                }
                else
                {
                    nop = GenTCoreNOPFutOpt(ordData, subOrderDetail);
                    if (Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures.Equals(ordData.SymbolType))
                    {
                        nopType = 9;
                    }
                    else if (Puzzle.Predefine.Domains.Services.Quote.SymbolType.DW.Equals(ordData.SymbolType))
                    {
                        nopType = 9;
                    }
                    else
                    {
                        nopType = 10;
                    }
                }
                // When a generator returns null, nothing is sent and no error is shown.
                if (nop != null)
                {
                    // NewOrder2 reports success as 1. Any other value is an error code that
                    // Util.GetNewOrderErrorMsg turns into text.
                    int iret = _tradeApi.NewOrder2(nopType, nop);
                    // Logs every field sent, together with the return code, before success or
                    // failure is decided, so failed orders are traced in full.
                    if (nop is NOPStock nopStk)
                    {
                        _logManager.Info("TCoreOrderService _tradeApi.NewOrder2 ret=" + iret +
                            $" ●[Symbol]{nopStk.Symbol}" +
                            $" ●[BrokerID]{nopStk.BrokerID}" +
                            $" ●[Account]{nopStk.Account}" +
                            $" ●[OrderQty]{nopStk.OrderQty}" +
                            $" ●[UserKey1]{nopStk.UserKey1}" +
                            $" ●[UserKey2]{nopStk.UserKey2}" +
                            $" ●[UserKey3]{nopStk.UserKey3}" +
                            $" ●[Side]{nopStk.Side}" +
                            $" ●[OrderType]{nopStk.OrderType}" +
                            $" ●[TimeInForce]{nopStk.TimeInForce}" +
                            $" ●[Price]{nopStk.Price}" +
                            $" ●[StopPrice]{nopStk.StopPrice}" +
                            $" ●[ExtCommands]{nopStk.ExtCommands}" +
                            $" ●[Synthetic]{nopStk.Synthetic}" +
                            $" ●[SliceType]{nopStk.SlicedType}" +
                            $" ●[DiscloseQty]{nopStk.DiscloseQty}" +
                            $" ●[Variance]{nopStk.Variance}"
                        );
                    }
                    else if (nop is NOPFutOpt nopFut)
                    {
                        _logManager.Info("TCoreOrderService _tradeApi.NewOrder2 ret=" + iret +
                            $" ●[Symbol]{nopFut.Symbol}" +
                            $" ●[BrokerID]{nopFut.BrokerID}" +
                            $" ●[Account]{nopFut.Account}" +
                            $" ●[OrderQty]{nopFut.OrderQty}" +
                            $" ●[UserKey1]{nopFut.UserKey1}" +
                            $" ●[UserKey2]{nopFut.UserKey2}" +
                            $" ●[UserKey3]{nopFut.UserKey3}" +
                            $" ●[Side]{nopFut.Side}" +
                            $" ●[OrderType]{nopFut.OrderType}" +
                            $" ●[PositionEffect]{nopFut.PositionEffect}" +
                            $" ●[TimeInForce]{nopFut.TimeInForce}" +
                            $" ●[Price]{nopFut.Price}" +
                            $" ●[StopPrice]{nopFut.StopPrice}" +
                            $" ●[TouchPrice]{nopFut.TouchPrice}" +
                            $" ●[TouchField]{nopFut.TouchField}" +
                            $" ●[TouchCondition]{nopFut.TouchCondition}" +
                            $" ●[GroupType]{nopFut.GroupType}" +
                            $" ●[GroupID]{nopFut.GroupID}" +
                            $" ●[ExtCommands]{nopFut.ExtCommands}" +
                            $" ●[Synthetic]{nopFut.Synthetic}" +
                            $" ●[SlicedType]{nopFut.SlicedType}" +
                            $" ●[DiscloseQty]{nopFut.DiscloseQty}" +
                            $" ●[Variance]{nopFut.Variance}"
                        );
                    }
                    // This log line uses the object's ToString, so its detail depends on how the
                    // engine type formats itself.
                    if (iret == 1)
                    {
                        _logManager.Info($"[{_shortID}] TCoreOrderService _tradeApi.NewOrder2[{nop.ToString()}] success");
                    }
                    else
                    {
                        string errMsg = Util.GetNewOrderErrorMsg(iret);
                        _logManager.Info($"[{_shortID}] TCoreOrderService _tradeApi.NewOrder2[{nop.ToString()}] fail[{iret}] [{errMsg}]");
                        // The dialog is created through the WPF dispatcher because window objects
                        // must live on the UI thread. BeginInvoke queues the work, so NewOrder
                        // returns without waiting for the user to close the dialog.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                // The dialog shows only the error text, hides its "no" button and
                                // is owned by the main window, so it stays on top of the main
                                // window.
                                DialogWindow dialogWindow = new DialogWindow(false)
                                {
                                    txtBlock1 = { Text = errMsg },
                                    btn_no = { Visibility = Visibility.Collapsed },
                                    Owner = System.Windows.Application.Current.MainWindow
                                };
                                dialogWindow.ShowDialog();
                            }));
                    }
                }
            }
        }
        /// <summary>
        /// 更改價格。
        /// </summary>
        /// <param name="ordData"></param>
        protected void ReplacePriceOrder(OrderData ordData)
        {
        }

        /// <summary>
        /// Turns an existing order, identified by its report ID, into a market order whose
        /// time-in-force is taken from what the order-type matrix allows for MARKET.
        /// </summary>
        public void ChangeMarketOrder(OrderData ord)
        {
            // A new replace object is created for each request.
            NOPReplaceOrder order = new NOPReplaceOrder();

            // Replace kind 6 is used only here. ReplaceOrder below handles kinds 0, 1 and 2.
            order.ReplaceExecType = 6;
            order.ReportID = ord.ReportID;

            int timeInForce = 0;

            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
            string OrderMatrix = _tradeApi.GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper();
            // The matrix text is parsed as "TYPE:TIF1,TIF2;TYPE2:..." into a dictionary. Empty
            // segments are skipped, and every other segment must contain a ':' or indexing
            // tmpStr[1] throws, which nothing here catches. A repeated type keeps its last list.
            string[] singMatrix = OrderMatrix.Split(';');
            foreach (var v in singMatrix)
            {
                if (v != "")
                {
                    var tmpStr = v.Split(':');
                    List<string> valueList = tmpStr[1].Split(',').ToList();
                    dic[tmpStr[0]] = valueList;
                }
            }
            if (dic.ContainsKey("MARKET"))
            {
                List<string> marketList = dic["MARKET"];
                // The preference order is ROD (1), then IOC (2), then FOK (3). If MARKET is listed
                // with none of these, timeInForce stays 0.
                if (marketList.Contains("ROD"))
                {
                    timeInForce = 1;         //ROD
                }
                else if (marketList.Contains("IOC"))
                {
                    timeInForce = 2;         //IOC
                }
                else if (marketList.Contains("FOK"))
                {
                    timeInForce = 3;         //FOK
                }
            }
            else
            {
                // When the matrix does not list MARKET at all, IOC is used.
                timeInForce = 2;             //IOC
            }

            // If GetNoMktTransByOrderMatrix returns false for this order, nothing is sent. The
            // time-in-force work above is then discarded.
            if (GetNoMktTransByOrderMatrix(ord) == false)
            {
                return;
            }

            order.TimeInForce = timeInForce;

            int result = _tradeApi.ReplaceOrder(order);
            _logManager.Debug("[ChangeMarketOrder] ReportID=" + ord.ReportID);
        }

        /// <summary>
        /// Passes the order's report ID and the action code to the engine unchanged. An exception
        /// is logged at debug level with the same text as success and is not rethrown.
        /// </summary>
        public void ChangeOrderAction(OrderData ord,int Action)
        {
            try
            {
                _tradeApi.ChangeOrderAction(ord.ReportID, Action);
                _logManager.Debug("[ChangeOrderAction] ReportID=" + ord.ReportID + "Action=" + Action);
            }
            catch (Exception ex)
            {
                _logManager.Debug("[ChangeOrderAction] ReportID=" + ord.ReportID + "Action=" + Action);
            }
        }
        /// <summary>
        /// 更改數量。
        /// </summary>
        /// <param name="ordData"></param>
        protected void ReplaceQtyOrder(OrderData ordData)
        {
            // Kind 1 is the quantity replace: only OrderQty is filled in, matching how
            // ReplaceOrder handles kind 1. Unlike ReplaceOrder, an exception here is not caught.
            NOPReplaceOrder order = new NOPReplaceOrder();
            order.ReplaceExecType = 1;
            order.ReportID = ordData.ReportID;
            order.OrderQty = ordData.OrderQty;
            _tradeApi.ReplaceOrder(order);
            _logManager.Debug("[ReplaceQtyOrder] ReportID=" + ordData.ReportID + " OrderAction=" + ordData.OrderAction + " OrderQty=" + ordData.OrderQty);
        }
        /// <summary>
        /// 更改價格&更改數量。
        /// </summary>
        /// <param name="ordData"></param>
        protected void ReplacePriceAndQtyOrder(OrderData ordData)
        {
            // 035's change-order window sends only the report and the quantity to take off what is
            // left (below 0 it adds): a quantity replace, whose quantity is that reduction as 020's
            // and 031's edit windows send it.
            ReplaceOrder(1, ordData.ReportID, ordData.OrderQty, ordData.Symbol, 0, 0);
        }
        #endregion


        #region TCore轉換

        /// <summary>
        /// Scales a decimal price up by 10^10 to the engine's integer form and reuses the long
        /// overload. Prices above about 922 million overflow the cast to long; the
        /// OverflowException is caught and logged, and an empty string is returned.
        /// </summary>
        public string TCoreConvertToDisplay(string symbolkey, decimal price, int digit)
        {
            try
            {
                return TCoreConvertToDisplay(symbolkey, (long)(price * 10000000000), digit);
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }

            return "";
        }

        /// <summary>
        /// 引擎回傳交易所數值轉換成一般顯示數值(給外部用)。
        /// </summary>
        /// <param name="symbolkey">代碼。</param>
        /// <param name="val">數值。</param>
        /// <param name="digit">小數位數。若為 -1 則取 tick size 小數位數。若為 -2 則取 tick size 小數位數+1。若為 -3 保證金顯示整數或2位小數 </param>
        /// <returns></returns>
        public string TCoreConvertToDisplay(string symbolkey, string val, int digit)
        {
            // Null or empty input gives "". Non-numeric text makes Int64.Parse throw before any
            // try block, so the exception reaches the caller.
            if (string.IsNullOrEmpty(val))
            {
                return "";
            }
            return TCoreConvertToDisplay(symbolkey, Int64.Parse(val), digit);
        }

        /// <summary>
        /// 引擎回傳交易所數值轉換成一般顯示數值。
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <param name="lng"></param>
        /// <param name="digit">小數位數。若為 -1 則取 tick size 小數位數。若為 -2 則取 tick size 小數位數+1。若為 -3 保證金顯示整數或2位小數 </param>
        /// <returns></returns>
        public string TCoreConvertToDisplay(string symbolkey, long lng, int digit)
        {
            try
            {
                // Int64.MinValue is treated as "no value" and shown as "-".
                if (lng == Int64.MinValue)
                {
                    return "-";
                }

                // A default InstrumentInfo has a null Future, and that null is what marks a cache
                // miss below.
                Util.InstrumentInfo instrument = new Util.InstrumentInfo();
                try
                {
                    // A timeout of -1 waits indefinitely. The reader lock is released before the
                    // writer lock is taken further down, because the two are never held together.
                    _instrumentLock_.AcquireReaderLock(-1);
                    if (_instrumentDict_.ContainsKey(symbolkey))
                    {
                        instrument = _instrumentDict_[symbolkey];
                    }
                }
                finally
                {
                    _instrumentLock_.ReleaseReaderLock();
                }
                if (instrument.Future == null)//沒有快取 重新取得
                {
                    // On a miss the instrument is fetched and stored under the writer lock. Two
                    // threads that miss together may both fetch it, and the last write wins.
                    instrument = Util.GetInstrumentInfo(symbolkey);
                    try
                    {
                        _instrumentLock_.AcquireWriterLock(-1);
                        _instrumentDict_[symbolkey] = instrument;
                    }
                    finally
                    {
                        _instrumentLock_.ReleaseWriterLock();
                    }
                }

                // For the tick-size formats, the decimal places are counted from TickSize text:
                // "0.05" gives 2 and "5" gives 0. An empty or null TickSize gives 0.
                if (digit == (int)DigitalFormatIndex.CommonWithSymbolDigit || digit == (int)DigitalFormatIndex.AvgPriceShowDigitLength)
                {
                    int fireDigit = 0;
                    if (instrument.TickSize != null && instrument.TickSize != "")
                    {
                        if (instrument.TickSize.Contains("."))
                        {
                            fireDigit = instrument.TickSize.Split('.')[1].Length;
                        }
                        else
                        {
                            fireDigit = 0;
                        }
                    }
                    if (digit == (int)DigitalFormatIndex.CommonWithSymbolDigit)
                    {
                        digit = fireDigit;
                    }
                    if (digit == (int)DigitalFormatIndex.AvgPriceShowDigitLength)
                    {
                        // The average-price format adds the global extra places to the tick-size
                        // count. For example, a TickSize of "0.05" with a setting of 1 gives 3
                        // places.
                        digit = fireDigit + _gobalSetting.AvgPriceShowDigitLength;
                    }
                }
                else if (digit == (int)DigitalFormatIndex.MarginIsInteger)
                {
                    // The margin format shows 0 decimal places when the global setting is Integer,
                    // and 2 otherwise.
                    if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
                    {
                        digit = 0;
                    }
                    else
                    {
                        digit = 2;
                    }
                }

                //比值有快取
                try
                {
                    _coverterLock_.AcquireReaderLock(-1);
                    if (_convertDict_.ContainsKey(symbolkey))
                    {
                        // Once a symbol has a cached divisor, the value is divided by it and
                        // formatted with group separators. For example, 123456000000 / 10^10 =
                        // 12.3456, which "N2" formats as "12.35".
                        return ((decimal)lng / _convertDict_[symbolkey]).ToString("N" + digit);
                    }
                }
                finally
                {
                    _coverterLock_.ReleaseReaderLock();
                }
                //找短期契約的商品
                try
                {
                    _coverterLock_.AcquireWriterLock(-1);
                    // The flag is set when either the numerator or the denominator parses above 1.
                    // Text that fails to parse counts as 0.
                    bool haveNumerator = false;
                    string numerator = instrument.Numerator;
                    string denominator = instrument.Denominator;
                    if (numerator != null)
                    {
                        decimal result;
                        decimal.TryParse(numerator, out result);
                        if (result > 1)
                        {
                            haveNumerator = true;
                        }
                    }
                    if (denominator != null)
                    {
                        decimal result;
                        decimal.TryParse(denominator, out result);
                        if (result > 1)
                        {
                            haveNumerator = true;
                        }
                    }
                    // Such symbols are formatted by Util.ConvertToDisplay on every call and are
                    // never added to the divisor cache, so this writer-lock path runs again each
                    // time.
                    if (haveNumerator)
                    {
                        return Util.ConvertToDisplay(symbolkey, lng);
                    }

                    // Only symbols without a numerator or denominator above 1 are cached, always
                    // with the divisor 10^10. TCoreConvertToDecimal reads this same cache.
                    _convertDict_.Add(symbolkey, 10000000000);
                    return ((decimal)lng / 10000000000M).ToString("N" + digit);
                }
                finally
                {
                    _coverterLock_.ReleaseWriterLock();
                }
            }
            catch
            {
                // Any failure during lookup or formatting, including a duplicate Add when two
                // threads race past the reader check, is shown as "-".
                return "-";
            }
        }

        /// <summary>
        /// 引擎回傳交易所數值轉換成decimal數值。
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <param name="getitemdata"></param>
        /// <returns></returns>
        public decimal TCoreConvertToDecimal(string symbolkey, string getitemdata)
        {
            // Null or empty input gives 0, and non-numeric text throws from Int64.Parse to the
            // caller.
            if (string.IsNullOrEmpty(getitemdata))
            {
                return 0;
            }
            return TCoreConvertToDecimal(symbolkey, Int64.Parse(getitemdata));
        }

        /// <summary>
        /// 引擎回傳交易所數值轉換成decimal數值。
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        public decimal TCoreConvertToDecimal(string symbolkey, Int64 lng)
        {
            int digit;
            return TCoreConvertToDecimal(symbolkey, lng, out digit);
        }

        /// <summary>
        /// 引擎回傳交易所數值轉換成decimal數值。
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <param name="lng"></param>
        /// <param name="digit"> 回傳TickSize的小數點位數 </param>
        /// <returns></returns>
        public decimal TCoreConvertToDecimal(string symbolkey, Int64 lng, out int digit)
        {
            // digit stays -1 when the instrument has no TickSize. Otherwise it is the number of
            // places after the '.' in TickSize, or 0 when there is no '.'.
            digit = -1;

            try
            {
                // The Int64.MinValue "no value" marker converts to 0, leaving digit at -1.
                if (lng == Int64.MinValue)
                {
                    return 0;
                }

                Util.InstrumentInfo instrument = new Util.InstrumentInfo();
                try
                {
                    _instrumentLock_.AcquireReaderLock(-1);
                    // Uses the same instrument cache and locking as the display conversion, so
                    // either method can fill the cache for the other.
                    if (_instrumentDict_.ContainsKey(symbolkey))
                    {
                        instrument = _instrumentDict_[symbolkey];
                    }
                }
                finally
                {
                    _instrumentLock_.ReleaseReaderLock();
                }
                if (instrument.Future == null)//沒有快取 重新取得
                {
                    instrument = Util.GetInstrumentInfo(symbolkey);
                    try
                    {
                        _instrumentLock_.AcquireWriterLock(-1);
                        _instrumentDict_[symbolkey] = instrument;
                    }
                    finally
                    {
                        _instrumentLock_.ReleaseWriterLock();
                    }
                }

                if (instrument.TickSize != null && instrument.TickSize != "")
                {
                    if (instrument.TickSize.Contains("."))
                    {
                        string[] ticksiez = instrument.TickSize.Split('.');
                        digit = ticksiez[1].Length;
                    }
                    else
                    {
                        digit = 0;
                    }
                }

                //比值有快取
                try
                {
                    _coverterLock_.AcquireReaderLock(-1);
                    if (_convertDict_.ContainsKey(symbolkey))
                    {
                        // Either a cached divisor applies, or the fallback below divides by 10^10.
                        // For example, 123456000000 gives 12.3456.
                        return (decimal)lng / _convertDict_[symbolkey];
                    }
                }
                finally
                {
                    _coverterLock_.ReleaseReaderLock();
                }

                //找短期契約的商品
                try
                {
                    _coverterLock_.AcquireWriterLock(-1);
                    // As in the display conversion, a symbol with a numerator or denominator above
                    // 1 gets no cached ratio, so the display keeps showing it as a fraction; its
                    // value is the engine's integer over 10^10 all the same.
                    decimal numerator, denominator;
                    decimal.TryParse(instrument.Numerator, out numerator);
                    decimal.TryParse(instrument.Denominator, out denominator);
                    if (numerator > 1 || denominator > 1)
                    {
                        return (decimal)lng / 10000000000M;
                    }
                    _convertDict_.Add(symbolkey, 10000000000);
                    return (decimal)lng / 10000000000M;
                }
                finally
                {
                    _coverterLock_.ReleaseWriterLock();
                }
            }
            catch
            {
                // Any failure returns 0, so callers cannot tell a failed conversion from a real
                // zero.
                return 0;
            }
        }

        #endregion

        #region TCore自身的刪單、改單
        /// <summary>
        /// Sends a cancel for one report ID with an empty second argument. The engine's return code
        /// is only logged, and an exception goes to Trace output rather than the log manager.
        /// </summary>
        public void CancelOrder(string reportID)
        {
            try
            {
                int result = 0;
                result = _tradeApi.CancelOrder(reportID, "");
                _logManager.Debug(this, "[CancelReport] reportID=" + reportID + " return=" + result);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// replaceExecType selects the fields sent: 0 sends the price only, 1 sends the quantity
        /// only, and 2 sends both. The stop price is sent whenever it is non-zero, whatever the
        /// kind.
        /// </summary>
        public void ReplaceOrder(int replaceExecType, string report_id, int qty, string symbol, decimal price, decimal stop_price)
        {
            try
            {
                _logManager.Debug(this, $"[ReplaceOrder] replaceExecType={replaceExecType} report_id={report_id} qty={qty} symbol={symbol} price={price} stop_price={stop_price}");
                NOPReplaceOrder nopReplaceOrder = new NOPReplaceOrder();
                nopReplaceOrder.ReplaceExecType = replaceExecType;
                nopReplaceOrder.ReportID = report_id;
                if (replaceExecType == 1 || replaceExecType == 2)
                {
                    nopReplaceOrder.OrderQty = qty;
                }
                if (replaceExecType == 0 || replaceExecType == 2)
                {
                    // Prices are converted to the engine's integer form from their decimal text by
                    // Util.ConvertToTrade, keyed by symbol.
                    nopReplaceOrder.Price = TCoreAPI.Util.ConvertToTrade(symbol, price.ToString());
                }
                if (stop_price != 0)
                {
                    nopReplaceOrder.StopPrice = TCoreAPI.Util.ConvertToTrade(symbol, stop_price.ToString());
                }
                // The return code is logged together with the fields actually set on the replace
                // object. Exceptions are logged as errors and not rethrown.
                int ret = _tradeApi.ReplaceOrder(nopReplaceOrder);
                _logManager.Debug(this, $"[ReplaceOrder] ReportID={nopReplaceOrder.ReportID} ReplaceExecType={nopReplaceOrder.ReplaceExecType} OrderQty={nopReplaceOrder.OrderQty}" +
                    $" Price={nopReplaceOrder.Price} StopPrice={nopReplaceOrder.StopPrice} ret={ret}");
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        #endregion


        #region OnSimPosition

        /// <summary>
        /// Loads the advanced trade API on a new thread, and the caller waits for it with Join. The
        /// call therefore blocks until loading ends, and the Join makes the thread's assignment to
        /// the captured local visible afterwards.
        /// </summary>
        private TradeAdvAPI GetTradeAdvAPI()
        {
            TradeAdvAPI TradeAdvAPI = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // Registry.GetValue returns null when the key is missing and the given default
                    // when only the value is missing, so either case leaves the path empty and
                    // skips the file-based load.
                    object TCorePathReg = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                    string TCorePath = "";
                    if (TCorePathReg != null)
                    {
                        TCorePath = TCorePathReg.ToString();
                    }
                    if (System.IO.File.Exists(TCorePath))
                    {
                        System.IO.FileInfo Information = new System.IO.FileInfo(TCorePath);
                        if (System.IO.File.Exists(Information.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            // SetDllDirectory adds the Components folder to the process's DLL
                            // search path before LoadApi runs. The load goes ahead only if
                            // ApiLoader64.dll is present in that folder.
                            SetDllDirectory(Information.DirectoryName + @"\Components");
                            IDispatch dispatch = LoadApi(Information.DirectoryName, "TCTradeAdvAPI.dll");
                            TradeAdvAPI = (TradeAdvAPI)dispatch;
                            _logManager.Debug($"[{_shortID}] GetTradeAdvAPI use ApiLoader.dll");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A load failure is only logged, so control falls through to the COM fallback
                    // below.
                    _logManager.Error($"[{_shortID}] GetTradeAdvAPI {ex.Message + Environment.NewLine + ex.StackTrace}");
                }
            });
            thread.Start();
            thread.Join();

            if (TradeAdvAPI == null)
            {
                // When the file-based load produced nothing, the API is created as a COM object
                // from the given CLSID. A failure here is not caught and reaches the caller.
                TradeAdvAPI = (TradeAdvAPI)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("663DF8FD-9009-406B-8031-D4F295353053")));
                _logManager.Debug($"[{_shortID}] GetTradeAdvAPI usenew api");
            }
            return TradeAdvAPI;
        }
        private void TradeAdvAPI_OnSimPositionUpdate(string strData)
        {
            //SimPositionUpdated
            int nCount = _tradeAdvAPI.GetSimPositionCount();
            // Every position the API reports is re-read by index. A later entry with the same
            // symbol replaces the earlier one in _simPositions.
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                string sSymbol = "";
                int nQty = _tradeAdvAPI.GetSimPosition(nIndex, ref sSymbol);
                SimPosition position = new SimPosition();
                position.Symbol = sSymbol;
                position.Quantity = nQty;
                // Only the dictionary write is locked. The event below is raised outside the lock,
                // so handlers can call QuerySimPosition without waiting on this loop.
                lock (_simPositions) _simPositions[sSymbol] = position;

                bool isLast = false;
                // isLast is true only for the final index, so subscribers can tell when a full
                // update has been delivered. When the count is 0, no event is raised at all.
                if (nIndex == nCount - 1)
                {
                    isLast = true;
                }

                if (OnSimPosition != null) OnSimPosition(position, isLast);
            }
        }
        /// <summary>
        /// 設定部位試算
        /// </summary>
        public void SetSimPosition(string Symbol, int Qty, string Param)
        {
            // Requests are dropped while the advanced API is not loaded.
            if (_tradeAdvAPI == null)
            {
                return;
            }
            AddSetSimPositionQueue(Symbol, Qty);
        }
        private void AddSetSimPositionQueue(string Symbol, int Qty)
        {
            // Null or empty symbols are ignored.
            if(string.IsNullOrEmpty(Symbol))
            {
                return;
            }
            lock(dict_setSimPosition)
            {
                // Only the latest quantity per symbol is kept. For example, setting "X" to 1 and
                // then to 3 within a second sends only 3.
                dict_setSimPosition[Symbol] = Qty;
            }
            lock (setSimPositionQueue)
            {
                // A symbol is queued at most once while it waits. Queue.Contains scans the whole
                // queue.
                if(!setSimPositionQueue.Contains(Symbol))
                {
                    setSimPositionQueue.Enqueue(Symbol);
                }
            }

            // The timer fires once, 1000 ms after it is set, with period 0 meaning no repeat. Each
            // new request pushes that moment back, so a burst of requests is sent one second after
            // the last one.
            if (setSimPositionTimer == null)
            {
                setSimPositionTimer = new System.Threading.Timer(DoSetSimPosition, null, 1000, 0);
            }
            else
            {
                setSimPositionTimer.Change(1000, 0);
            }
        }

        private void DoSetSimPosition(object state)
        {
            // Runs on a thread-pool thread and drains the queue. Each lock is taken and released
            // separately, never nested, and the API call is made outside both locks.
            while (true)
            {
                string symbol;
                lock (setSimPositionQueue)
                {
                    if (setSimPositionQueue.Count == 0)
                    {
                        break;
                    }
                    symbol = setSimPositionQueue.Dequeue();
                }
                int qty = 0;
                lock (dict_setSimPosition)
                {
                    if (dict_setSimPosition.ContainsKey(symbol))
                    {
                        qty = dict_setSimPosition[symbol];
                        dict_setSimPosition.Remove(symbol);
                    }
                    else
                    {
                        // If a dequeued symbol has no pending quantity, the loop ends. Any symbols
                        // still queued wait for the next timer firing.
                        break;
                    }
                }
                _tradeAdvAPI.SetSimPosition(symbol, qty, null);
                _logManager.Debug(string.Format("[{0}] SetSimPosition {1} {2}", _shortID, symbol, qty));
            }
        }
        /// <summary>
        /// 查部位試算表
        /// </summary>
        public void QuerySimPosition()
        {
            // Without subscribers nothing is copied.
            if (OnQuerySimPosition != null)
            {
                lock (_simPositions)
                {
                    // The list is a snapshot, but the handler runs while the lock is still held,
                    // so position updates wait until the handler returns.
                    List<SimPosition> simPositions = _simPositions.Values.ToList();
                    OnQuerySimPosition(simPositions);
                }
            }
        }

        #endregion

        public void GeneralQuery(int index, string queryName, string queryParam, int lContentEncodeType, string acctMask)
        { 
            // Passes all arguments through to the engine unchanged.
            this._tradeApi.GeneralQuery(index, queryName, queryParam, lContentEncodeType,acctMask);
        }

        /// <summary>
        /// Formats an engine report or order object as key:value text with unquoted values. Types
        /// other than these four give "undefined".
        /// </summary>
        private string GetTCoreLog(object obj)
        {
            if (obj is RPTExecutionReport report)
            {
                return $"\"ReportID\":{report.ReportID}, \"Account\":{report.Account}, " +
                       $"\"BrokerID\":{report.BrokerID}, \"Symbol\":{report.Symbol}, \"Side\":{report.Side}, \"OriginalQty\":{report.OriginalQty}, \"OrderQty\":{report.OrderQty}, \"Price\":{report.Price}, " +
                       $"\"OrderType\":{report.OrderType}, \"PositionEffect\":{report.PositionEffect}, " +
                       $"\"TimeInForce\":{report.TimeInForce}, " +
                       $"\"UserKey2\":{report.UserKey2}, " +
                       $"\"CumQty\":{report.CumQty}, \"LeavesQty\":{report.LeavesQty}, " +
                       $"\"ExecType\":{report.ExecType}, " +
                       $"\"TransactDate\":{report.TransactDate}, " +
                       $"\"TransactTime\":{report.TransactTime}, " +
                       $"\"ExecTypeText\":{report.ExecTypeText}, " +
                       $"\"FilledOrdersCount\":{report.FilledOrdersCount}, " +
                       $"\"OrderResult\":{report.OrderResult}, \"OrderID\":{report.OrderID}, " +
                       $" \"ErrorCode\":{report.ErrorCode},";
            }
            else if (obj is RptFilledOrder filledOrder)
            {                
                return $"\"ReportID\":{filledOrder.ReportID}, \"Account\":{filledOrder.Account}, \"BrokerID\":{filledOrder.BrokerID}, \"Symbol\":{filledOrder.Symbol}, " +
                       $"\"Side\":{filledOrder.Side}, \"OrderID\":{filledOrder.OrderID}, \"MatchedPrice\":{filledOrder.MatchedPrice}, \"MatchedQty\":{filledOrder.MatchedQty}, " +
                       $"\"PositionEffect\":{filledOrder.PositionEffect}, " +
                       $"\"TransactDate\":{filledOrder.TransactDate}, " +
                       $"\"TransactTime\":{filledOrder.TransactTime}, " +
                       $"\"UserKey2\":{filledOrder.UserKey2}, " +
                       $"\"TradeType\":{filledOrder.TradeType}, " +
                       $"\"ExCode\":{filledOrder.ExCode}";
            }
            else if(obj is NOPFutOpt nfut)
            {
                return $"\"BrokerID\":{nfut.BrokerID}, \"Account\":{nfut.Account}, " +
                    $"\"Symbol\":{nfut.Symbol}, \"Price\":{nfut.Price}, " +
                    $"\"Side\":{nfut.Side}, " +
                    $"\"TimeInForce\":{nfut.TimeInForce}, " +
                    $"\"OrderType\":{nfut.OrderType}, " +
                    $"\"OrderQty\":{nfut.OrderQty}, " +
                    $"\"PositionEffect\":{nfut.PositionEffect}, " +
                    $"\"ExtCommands\":{nfut.ExtCommands}, " +
                    $"\"UserKey1\":{nfut.UserKey1}, \"UserKey2\":{nfut.UserKey2}, " +
                    $"\"UserKey3\":{nfut.UserKey3}, \"SlicedType\":{nfut.SlicedType},";
            }
            else if (obj is NOPStock nstock)
            {
                return $"\"BrokerID\":{nstock.BrokerID}, \"Account\":{nstock.Account}, " +
                    $"\"Symbol\":{nstock.Symbol}, \"Price\":{nstock.Price}, " +
                    $"\"Side\":{nstock.Side}, " +
                    $"\"TimeInForce\":{nstock.TimeInForce}, " +
                    $"\"OrderType\":{nstock.OrderType}, " +
                    $"\"OrderQty\":{nstock.OrderQty}, " +
                    $"\"SlicedType\":{nstock.SlicedType}, " +
                    $"\"ExtCommands\":{nstock.ExtCommands}, " +
                    $"\"UserKey1\":{nstock.UserKey1}, \"UserKey2\":{nstock.UserKey2}, " +
                    $"\"UserKey3\":{nstock.UserKey3}, ";
            }

            return "undefined";
        }

        /// <summary>
        /// Asks the engine for reports of kind 4 keyed by "broker@account@symbol" and cancels every
        /// report ID it returns.
        /// </summary>
        public void CancelLastOne(string brokerID, string account, string symbol)
        {
            try
            {
                RPTReports readerReports = new RPTReports();
                string key = string.Format("{0}@{1}@{2}", brokerID, account, symbol);
                _tradeApi.GetReportData(4, key, readerReports);

                for (int i = 0; i < readerReports.Count; i++)
                {
                    string reportID = readerReports.GetReportID(i);
                    // CancelOrder catches its own exceptions, so one failed cancel does not stop
                    // the loop. The outer catch covers failures of GetReportData.
                    CancelOrder(reportID);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Same flow as CancelLastOne; only the report kind passed to GetReportData differs, 5 here
        /// instead of 4.
        /// </summary>
        public void CancelAllOrders(string brokerID, string account, string symbol)
        {
            try
            {
                RPTReports readerReports = new RPTReports();
                string key = string.Format("{0}@{1}@{2}", brokerID, account, symbol);
                _tradeApi.GetReportData((int)5, key, readerReports);

                for (int i = 0; i < readerReports.Count; i++)
                {
                    string reportID = readerReports.GetReportID(i);
                    // Each report is cancelled separately, and the engine's results are only
                    // logged inside CancelOrder.
                    CancelOrder(reportID);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
    }
}
