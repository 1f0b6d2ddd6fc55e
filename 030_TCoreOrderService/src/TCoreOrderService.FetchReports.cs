/*
 * Converts report objects from the TCore trade API into this service's own report types.
 * FetchExecutionReport and FetchStrategyReport turn an RPTExecutionReport into an ExecutionReport
 * or a StrategyReport, and FetchFilledReport turns an RptFilledOrder into a FilledReport. All
 * three read display account names under a reader lock on _AccountLock. They turn the report's
 * numeric UTC date and time into local yyyy/MM/dd and HH:mm:ss strings, format prices through
 * TCore display helpers and map PositionEffect to an OpenCloseType. Each method catches its own
 * exceptions, logs them and returns null, so callers must handle a null result.
 */
using System;
using TCoreAPI;
using TCTradeWrapperAPILib;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Threading;

using Microsoft.Win32;
using Puzzle.Predefine.Interfaces.Services.Quote;
using I4Framework;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Interfaces.Infrastructure;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Builds an ExecutionReport field by field from the TCore report. If any step throws, the
        /// outer catch logs the exception with _shortID, drops the partly filled object and the
        /// method returns null.
        /// </summary>
        protected ExecutionReport FetchExecutionReport(RPTExecutionReport tcoreReport)
        {
            ExecutionReport ret = null;
            try
            {
                ret = new ExecutionReport();
                ret.Account = tcoreReport.Account;
                ret.BrokerID = tcoreReport.BrokerID;
                // The account maps are keyed by broker and account joined with a dash; for
                // example, BrokerID B1 and Account A7 give the key "B1-A7".
                string acIndext = string.Format("{0}-{1}", ret.BrokerID, ret.Account);
                // The reader lock lets several conversions read the account name maps at the same
                // time while shutting out a writer. Timeout.Infinite makes the call wait for as
                // long as a writer holds the lock.
                _AccountLock.AcquireReaderLock(System.Threading.Timeout.Infinite);
                // An unknown account gets an empty AccountName, while ShowAccount on the next line
                // falls back to the raw account number.
                ret.AccountName = _accountsName.ContainsKey(acIndext) ? _accountsName[acIndext] : string.Empty;
                ret.ShowAccount = _accountsShowName.ContainsKey(acIndext) ? _accountsShowName[acIndext] : ret.Account;
                // The lock is released right after the two lookups, so the rest of the conversion
                // runs without holding it.
                _AccountLock.ReleaseReaderLock();
                ret.Exchange = tcoreReport.Exchange;
                ret.ReportID = tcoreReport.ReportID;
                ret.Key = tcoreReport.ReportID;
                ret.OrderID = tcoreReport.OrderID;

                string transactDate = "";
                string transactTime = "";

                // A zero TransactDate means the report carries only a time of day. The date shown
                // is then derived from the time conversion, and "-" stays only if that conversion
                // throws before the date is written.
                if (tcoreReport.TransactDate == 0)
                {
                    try
                    {
                        transactDate = "-";
                        // TransactTime packs hours, minutes and seconds as the decimal digits
                        // HHMMSS. For 93015 the parts are 93015/10000%100 = 9, 93015/100%100 = 30
                        // and 93015%100 = 15, which gives "09:30:15".
                        transactTime = string.Format("{0:00}:{1:00}:{2:00}", tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);
                        // DateTime.Parse fills in the current date for a string that holds only a
                        // time. The local date written below is therefore today's date shifted by
                        // the UTC offset, which can move it one day forward or back.
                        DateTime time = DateTime.Parse(transactTime);
                        // SpecifyKind marks the parsed value as UTC without changing its ticks, so
                        // ToLocalTime then applies the machine's time zone offset.
                        time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
                        DateTime localTime = time.ToLocalTime();
                        transactTime = localTime.ToString("HH:mm:ss");

                        transactDate = localTime.ToString("yyyy/MM/dd");
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                        // Only the time is cleared on failure; the date string keeps whatever
                        // value it had reached when the exception was thrown.
                        transactTime = "";
                    }
                }
                else
                {
                    // A non-zero TransactDate is expected to hold yyyyMMdd digits, and ToString
                    // gives them in that order for the slicing below.
                    transactDate = tcoreReport.TransactDate.ToString();

                    try
                    {
                        // A date shorter than eight digits stays as raw digits. The length check
                        // below then skips the UTC conversion, so the time keeps its unconverted
                        // HH:mm:ss form.
                        if (transactDate.Length >= 8)
                        {
                            transactDate = transactDate.Substring(0, 4) + "/" + transactDate.Substring(4, 2) + "/" + transactDate.Substring(6, 2);
                        }

                        transactTime = string.Format("{0:00}:{1:00}:{2:00}", tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);

                        // Only a sliced yyyy/MM/dd string is ten characters long. A TransactDate
                        // with more than eight digits loses its extra digits in the Substring
                        // calls and still reaches this branch.
                        if (transactDate.Length == 10)
                        {
                            // Date and time are converted together, so a UTC time near midnight
                            // can move the local date to the next or previous day. Both strings
                            // are then rewritten from the local value.
                            DateTime time = DateTime.Parse(transactDate + " " + transactTime);
                            time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
                            DateTime localTime = time.ToLocalTime();
                            transactDate = localTime.ToString("yyyy/MM/dd");
                            transactTime = localTime.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                        transactTime = "";
                    }

                }
                ret.TransactDate = transactDate;
                ret.TransactTime = transactTime;
                DateTime dateTime;
                // TryParse is used so that a "-" date or an empty time leaves TransactDateTime at
                // its default instead of throwing. FetchFilledReport does the same.
                if (DateTime.TryParse(transactDate + " " + transactTime, out dateTime))
                {
                    ret.TransactDateTime = dateTime;
                }

                ret.Price = tcoreReport.Price;
                // Price and strike price go through TCoreAPI.Util.ConvertToDisplay with the
                // symbol. The average, stop and touch prices below go through
                // TCoreConvertToDisplay with a DigitalFormatIndex choice.
                ret.PriceString = TCoreAPI.Util.ConvertToDisplay(tcoreReport.Symbol, ret.Price);
                ret.StrikePrice = tcoreReport.StrikePrice;
                ret.StrikePriceString = TCoreAPI.Util.ConvertToDisplay(tcoreReport.Symbol, ret.StrikePrice);
                ret.Symbol = tcoreReport.Symbol;
                // The symbol type and the multi-leg flag both come from the report's SecurityType
                // through helpers of this class.
                ret.SymbolType = GetSymbolType(tcoreReport.SecurityType);
                ret.IsMultiLegs = IsMultiLegs(tcoreReport.SecurityType);
                // SendQty is read from the report's item data as text. If it is empty or not an
                // integer, int.Parse throws and the whole method returns null through the outer
                // catch.
                ret.SendQty = int.Parse(tcoreReport.GetItemData("SendQty"));
                ret.OrderQty = tcoreReport.OrderQty;
                // When ExecType is 3 and OrderQty is zero or negative, the cumulative quantity is
                // used as OrderQty; a report with OrderQty 0 and CumQty 5 shows 5.
                if(ret.OrderQty <= 0 && tcoreReport.ExecType == 3)
                {
                    ret.OrderQty = tcoreReport.CumQty;
                }
                ret.LeavesQty = tcoreReport.LeavesQty;
                ret.CumQty = tcoreReport.CumQty;
                ret.LeavesQty = tcoreReport.LeavesQty;
                ret.OriginalQty = tcoreReport.OriginalQty;
                int displayDigit = -1;

                ret.AvgPrice = tcoreReport.AvgPrice;
                // AvgPriceShowDigitLength and CommonWithSymbolDigit select different formatting
                // rules in TCoreConvertToDisplay, one for the average price and one for the stop
                // price.
                ret.AvgPriceString = TCoreConvertToDisplay(ret.Symbol, tcoreReport.AvgPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                ret.StopPrice = tcoreReport.StopPrice;
                ret.StopPriceString = TCoreConvertToDisplay(ret.Symbol, tcoreReport.StopPrice, (int)DigitalFormatIndex.CommonWithSymbolDigit);

                // displayDigit is set to -1 above and is never changed, so DisplayDigit is always
                // 2 here.
                ret.DisplayDigit = displayDigit > 0 ? displayDigit : 2;
                ret.OrderType = (OrderType)tcoreReport.OrderType;
                ret.OrderTypeString = TCoreAPI.Util.GetOrderTypeText(tcoreReport.OrderType);
                ret.BSType = GetBSType(tcoreReport.Side);
                ret.OrderState = GetOrderState(tcoreReport.ExecType);
                ret.ExecType = tcoreReport.ExecType;
                // Status joins the numeric ExecType with its text from TCoreAPI.Trade; ExecType 2,
                // for example, gives "2: " followed by that text.
                ret.Status = ret.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(ret.ExecType);
                // IsBondType is set only when ExecType is 6; for any other ExecType it keeps its
                // default value.
                if (ret.ExecType == 6)
                    ret.IsBondType = TCoreAPI.Util.GetBondsType(ret.Symbol) != string.Empty;
                ret.TimeInForce = tcoreReport.TimeInForce;
                ret.TimeInForceString = TCoreAPI.Util.GetTimeInForceText(tcoreReport.TimeInForce);
                ret.ErrorCode = tcoreReport.ErrorCode;

                ret.ExecTypeText = tcoreReport.ExecTypeText;
                // ExecTypeTextString is the error message that the TCore utility builds from the
                // report text together with ErrorCode.
                ret.ExecTypeTextString = TCoreAPI.Util.ExecTypeTextToErrorMessage(tcoreReport.ExecTypeText, tcoreReport.ErrorCode);
                // PositionEffect is checked in this order: 0 and 10 give Open, and 1, 2, 3 and 11
                // give Close. Futures then take Open on Buy and Close on Sell, and only after that
                // does 4 give DayTradeOpen and 5 give Auto. A futures report with code 4 or 5
                // therefore gets Open or Close from its side.
                if (tcoreReport.PositionEffect == 0 || tcoreReport.PositionEffect == 10)
                {
                    ret.OpenClose = OpenCloseType.Open;
                }
                else if (tcoreReport.PositionEffect == 1 || tcoreReport.PositionEffect == 2 ||
                        tcoreReport.PositionEffect == 3 || tcoreReport.PositionEffect == 11)
                {
                    ret.OpenClose = OpenCloseType.Close;
                }
                else if (ret.SymbolType == SymbolType.Futures && ret.BSType.Equals(BSType.Buy))
                {
                    ret.OpenClose = OpenCloseType.Open;
                }
                else if (ret.SymbolType == SymbolType.Futures && ret.BSType.Equals(BSType.Sell))
                {
                    ret.OpenClose = OpenCloseType.Close;
                }
                else if (tcoreReport.PositionEffect == 4)
                {
                    ret.OpenClose = OpenCloseType.DayTradeOpen;
                }
                else if (tcoreReport.PositionEffect == 5)
                {
                    ret.OpenClose = OpenCloseType.Auto;
                }
                else
                {
                    // Any other code leaves OpenClose at its default value and is logged, and the
                    // report is still returned.
                    _logManager.Error(string.Format("[{0}] TCoreOrderService Received Undeined PositionEffect: {1}", _shortID, tcoreReport.PositionEffect));
                }
                ret.Side = tcoreReport.Side;
                ret.PositionEffect = tcoreReport.PositionEffect;
                // Synthetic, SlicedType and DiscloseQty are copied from the report's item data as
                // raw strings, without parsing.
                ret.Synthetic = tcoreReport.GetItemData("Synthetic");
                ret.SlicedType = tcoreReport.GetItemData("SlicedType");
                ret.DiscloseQty = tcoreReport.GetItemData("DiscloseQty");
                // An empty TouchPrice keeps touchPrice at 0. A non-numeric one also ends as 0,
                // because long.TryParse sets its out value to zero when it fails.
                string touchPriceXLS = tcoreReport.GetItemData("TouchPrice");
                long touchPrice = 0;
                if (touchPriceXLS != "")
                {
                    long.TryParse(touchPriceXLS, out touchPrice);
                }
                ret.TouchPrice = touchPrice;
                ret.TouchPriceString = TCoreConvertToDisplay(ret.Symbol, touchPrice, (int)DigitalFormatIndex.CommonWithSymbolDigit);
                ret.Group = tcoreReport.Group;
                ret.ProductName = TCoreAPI.Util.GetSymbolName(tcoreReport.Symbol);
                // When GetSymbolName gives no name for the symbol, the product show name is used
                // instead.
                if (Utility.IsNullOrEmpty(ret.ProductName))
                {
                    ret.ProductName = TCoreAPI.Util.GetProductShowName(tcoreReport.Symbol);
                }

                ret.GrpAccOrdType = tcoreReport.GetItemData("GrpAcctOrdType");
                ret.GrpOrdType = tcoreReport.GetItemData("GrpOrdType");
                // The display text of the group order type is read through _gobalSetting under the
                // key "GrpAccOrdType." followed by the GrpOrdType value, with the raw value passed
                // as the second argument.
                ret.GrpOrdTypeString = _gobalSetting.GetResource("GrpAccOrdType." + ret.GrpOrdType, ret.GrpOrdType).ToString();
                ret.GroupBrokerId = tcoreReport.GetItemData("GroupBrokerId");
                ret.GroupAccount = tcoreReport.GetItemData("GroupAccount");
            }
            catch (Exception e)
            {
                // The full exception text is logged, and setting ret to null drops the partly
                // filled report.
                _logManager.Error(string.Format("[{0}] TCoreOrderService FetchExecutionReport exception {1}", _shortID, e.ToString()));
                ret = null;
            }

            return ret;
        }
        /// <summary>
        /// Builds a StrategyReport from a TCore execution report, using the same field mapping as
        /// FetchExecutionReport except that SendQty is not read and Strategy is copied at the end.
        /// It returns null for a report without a strategy and for any exception.
        /// </summary>
        protected StrategyReport FetchStrategyReport(RPTExecutionReport tcoreReport)
        {
            StrategyReport ret = null;
            try
            {
                // A null or empty Strategy returns null before any object is created or the
                // account lock is taken, so reports without a strategy produce no StrategyReport.
                if(string.IsNullOrEmpty(tcoreReport.Strategy))
                {
                    return ret;
                }


                ret = new StrategyReport();
                ret.Account = tcoreReport.Account;
                ret.BrokerID = tcoreReport.BrokerID;
                string acIndext = string.Format("{0}-{1}", ret.BrokerID, ret.Account);
                // This uses the same "BrokerID-Account" key and the same reader lock as
                // FetchExecutionReport, and releases the lock right after the two lookups.
                _AccountLock.AcquireReaderLock(System.Threading.Timeout.Infinite);
                ret.AccountName = _accountsName.ContainsKey(acIndext) ? _accountsName[acIndext] : string.Empty;
                ret.ShowAccount = _accountsShowName.ContainsKey(acIndext) ? _accountsShowName[acIndext] : ret.Account;
                _AccountLock.ReleaseReaderLock();
                ret.Exchange = tcoreReport.Exchange;
                ret.ReportID = tcoreReport.ReportID;
                ret.Key = tcoreReport.ReportID;
                ret.OrderID = tcoreReport.OrderID;

                string transactDate = "";
                string transactTime = "";

                // The zero-date case is handled as above: the local date is derived from the time
                // alone, with DateTime.Parse supplying the current date.
                if (tcoreReport.TransactDate == 0)
                {
                    try
                    {
                        transactDate = "-";
                        transactTime = string.Format("{0:00}:{1:00}:{2:00}", tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);
                        DateTime time = DateTime.Parse(transactTime);
                        time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
                        DateTime localTime = time.ToLocalTime();
                        transactTime = localTime.ToString("HH:mm:ss");

                        transactDate = localTime.ToString("yyyy/MM/dd");
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                        transactTime = "";
                    }
                }
                else
                {
                    transactDate = tcoreReport.TransactDate.ToString();

                    try
                    {
                        if (transactDate.Length >= 8)
                        {
                            transactDate = transactDate.Substring(0, 4) + "/" + transactDate.Substring(4, 2) + "/" + transactDate.Substring(6, 2);
                        }

                        // The HHMMSS value is split the same way; 235959, for example, gives
                        // "23:59:59" before the conversion to local time.
                        transactTime = string.Format("{0:00}:{1:00}:{2:00}", tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);

                        if (transactDate.Length == 10)
                        {
                            DateTime time = DateTime.Parse(transactDate + " " + transactTime);
                            time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
                            DateTime localTime = time.ToLocalTime();
                            transactDate = localTime.ToString("yyyy/MM/dd");
                            transactTime = localTime.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                        transactTime = "";
                    }

                }
                ret.TransactDate = transactDate;
                ret.TransactTime = transactTime;
                DateTime dateTime;
                if (DateTime.TryParse(transactDate + " " + transactTime, out dateTime))
                {
                    ret.TransactDateTime = dateTime;
                }

                ret.Price = tcoreReport.Price;
                ret.PriceString = TCoreAPI.Util.ConvertToDisplay(tcoreReport.Symbol, ret.Price);
                ret.StrikePrice = tcoreReport.StrikePrice;
                ret.StrikePriceString = TCoreAPI.Util.ConvertToDisplay(tcoreReport.Symbol, ret.StrikePrice);
                ret.Symbol = tcoreReport.Symbol;
                ret.SymbolType = GetSymbolType(tcoreReport.SecurityType);
                ret.IsMultiLegs = IsMultiLegs(tcoreReport.SecurityType);
                ret.OrderQty = tcoreReport.OrderQty;
                // As in FetchExecutionReport, CumQty replaces a zero or negative OrderQty when
                // ExecType is 3.
                if (ret.OrderQty <= 0 && tcoreReport.ExecType == 3)
                {
                    ret.OrderQty = tcoreReport.CumQty;
                }
                ret.LeavesQty = tcoreReport.LeavesQty;
                ret.CumQty = tcoreReport.CumQty;
                ret.LeavesQty = tcoreReport.LeavesQty;
                ret.OriginalQty = tcoreReport.OriginalQty;
                int displayDigit = -1;

                ret.AvgPrice = tcoreReport.AvgPrice;
                ret.AvgPriceString = TCoreConvertToDisplay(ret.Symbol, tcoreReport.AvgPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                ret.StopPrice = tcoreReport.StopPrice;
                ret.StopPriceString = TCoreConvertToDisplay(ret.Symbol, tcoreReport.StopPrice, (int)DigitalFormatIndex.CommonWithSymbolDigit);

                ret.DisplayDigit = displayDigit > 0 ? displayDigit : 2;
                ret.OrderType = (OrderType)tcoreReport.OrderType;
                ret.OrderTypeString = TCoreAPI.Util.GetOrderTypeText(tcoreReport.OrderType);
                ret.BSType = GetBSType(tcoreReport.Side);
                ret.OrderState = GetOrderState(tcoreReport.ExecType);
                ret.ExecType = tcoreReport.ExecType;
                ret.Status = ret.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(ret.ExecType);
                if (ret.ExecType == 6)
                    ret.IsBondType = TCoreAPI.Util.GetBondsType(ret.Symbol) != string.Empty;
                ret.TimeInForce = tcoreReport.TimeInForce;
                ret.TimeInForceString = TCoreAPI.Util.GetTimeInForceText(tcoreReport.TimeInForce);
                ret.ErrorCode = tcoreReport.ErrorCode;

                ret.ExecTypeText = tcoreReport.ExecTypeText;
                ret.ExecTypeTextString = TCoreAPI.Util.ExecTypeTextToErrorMessage(tcoreReport.ExecTypeText, tcoreReport.ErrorCode);
                // The PositionEffect checks run in the same order as above, so for futures the
                // side decides before codes 4 and 5 are reached.
                if (tcoreReport.PositionEffect == 0 || tcoreReport.PositionEffect == 10)
                {
                    ret.OpenClose = OpenCloseType.Open;
                }
                else if (tcoreReport.PositionEffect == 1 || tcoreReport.PositionEffect == 2 ||
                        tcoreReport.PositionEffect == 3 || tcoreReport.PositionEffect == 11)
                {
                    ret.OpenClose = OpenCloseType.Close;
                }
                else if (ret.SymbolType == SymbolType.Futures && ret.BSType.Equals(BSType.Buy))
                {
                    ret.OpenClose = OpenCloseType.Open;
                }
                else if (ret.SymbolType == SymbolType.Futures && ret.BSType.Equals(BSType.Sell))
                {
                    ret.OpenClose = OpenCloseType.Close;
                }
                else if (tcoreReport.PositionEffect == 4)
                {
                    ret.OpenClose = OpenCloseType.DayTradeOpen;
                }
                else if (tcoreReport.PositionEffect == 5)
                {
                    ret.OpenClose = OpenCloseType.Auto;
                }
                else
                {
                    _logManager.Error(string.Format("[{0}] TCoreOrderService Received Undeined PositionEffect: {1}", _shortID, tcoreReport.PositionEffect));
                }
                ret.Side = tcoreReport.Side;
                ret.PositionEffect = tcoreReport.PositionEffect;
                ret.Synthetic = tcoreReport.GetItemData("Synthetic");
                ret.SlicedType = tcoreReport.GetItemData("SlicedType");
                ret.DiscloseQty = tcoreReport.GetItemData("DiscloseQty");
                string touchPriceXLS = tcoreReport.GetItemData("TouchPrice");
                long touchPrice = 0;
                if (touchPriceXLS != "")
                {
                    long.TryParse(touchPriceXLS, out touchPrice);
                }
                ret.TouchPrice = touchPrice;
                ret.TouchPriceString = TCoreConvertToDisplay(ret.Symbol, touchPrice, (int)DigitalFormatIndex.CommonWithSymbolDigit);
                ret.Group = tcoreReport.Group;
                ret.ProductName = TCoreAPI.Util.GetSymbolName(tcoreReport.Symbol);
                if (Utility.IsNullOrEmpty(ret.ProductName))
                {
                    ret.ProductName = TCoreAPI.Util.GetProductShowName(tcoreReport.Symbol);
                }

                ret.GrpAccOrdType = tcoreReport.GetItemData("GrpAcctOrdType");
                ret.GrpOrdType = tcoreReport.GetItemData("GrpOrdType");
                ret.GrpOrdTypeString = _gobalSetting.GetResource("GrpAccOrdType." + ret.GrpOrdType, ret.GrpOrdType).ToString();
                ret.GroupBrokerId = tcoreReport.GetItemData("GroupBrokerId");
                ret.GroupAccount = tcoreReport.GetItemData("GroupAccount");
                // Strategy is copied last. Any earlier exception makes the method return null, so
                // every non-null result has Strategy set.
                ret.Strategy = tcoreReport.Strategy;
            }
            catch (Exception e)
            {
                // The exception is logged and the partly built report is dropped by setting ret to
                // null.
                _logManager.Error(string.Format("[{0}] TCoreOrderService FetchExecutionReport exception {1}", _shortID, e.ToString()));
                ret = null;
            }

            return ret;
        }
        /// <summary>
        /// Builds a FilledReport from a TCore fill record. Unlike the execution report, it reads
        /// only ShowAccount from the account maps, formats the matched price, rejects a negative
        /// matched quantity and maps PositionEffect with a fallback by side for every symbol type.
        /// It returns null for a negative quantity or any exception.
        /// </summary>
        protected FilledReport FetchFilledReport(RptFilledOrder tcoreReport)
        {
            FilledReport ret = null;
            try
            {
                ret = new FilledReport();
                ret.Account = tcoreReport.Account;
                ret.BrokerID = tcoreReport.BrokerID;
                string acIndext = string.Format("{0}-{1}", ret.BrokerID, ret.Account);
                _AccountLock.AcquireReaderLock(System.Threading.Timeout.Infinite);
                // Only the display name map is read here, so an unknown account shows its raw
                // account number and no AccountName is set.
                ret.ShowAccount = _accountsShowName.ContainsKey(acIndext) ? _accountsShowName[acIndext] : ret.Account;
                _AccountLock.ReleaseReaderLock();
                ret.Exchange = tcoreReport.Exchange;
                ret.ReportID = tcoreReport.ReportID;
                ret.OrderID = tcoreReport.OrderID;
                ret.Key = tcoreReport.ReportID;

                string transactDate = "";
                string transactTime = "";

                // The time conversion below matches the one in the execution report methods: the
                // HHMMSS digits are split into HH:mm:ss and shifted from UTC to local time.
                if (tcoreReport.TransactDate == 0)
                {
                    try
                    {
                        transactDate = "-";
                        transactTime = string.Format("{0:00}:{1:00}:{2:00}", tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);
                        DateTime time = DateTime.Parse(transactTime);
                        time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
                        DateTime localTime = time.ToLocalTime();
                        transactTime = localTime.ToString("HH:mm:ss");

                        transactDate = localTime.ToString("yyyy/MM/dd");
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                        transactTime = "";
                    }
                }
                else
                {
                    transactDate = tcoreReport.TransactDate.ToString();

                    try
                    {
                        if (transactDate.Length >= 8)
                        {
                            // For yyyyMMdd digits this inserts slashes to give yyyy/MM/dd, a
                            // string of ten characters, which turns on the combined conversion
                            // below.
                            transactDate = transactDate.Substring(0, 4) + "/" + transactDate.Substring(4, 2) + "/" + transactDate.Substring(6, 2);
                        }

                        transactTime = string.Format("{0:00}:{1:00}:{2:00}", tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);

                        if (transactDate.Length == 10)
                        {
                            DateTime time = DateTime.Parse(transactDate + " " + transactTime);
                            time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
                            DateTime localTime = time.ToLocalTime();
                            transactDate = localTime.ToString("yyyy/MM/dd");
                            transactTime = localTime.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                        transactTime = "";
                    }

                }
                ret.TransactDate = transactDate;
                ret.TransactTime = transactTime;
                // TryParse is used here. A failed time conversion, which leaves a "-" date or an
                // empty time, leaves TransactDateTime at its default and the fill report is kept.
                DateTime dateTime;
                if (DateTime.TryParse(transactDate + " " + transactTime, out dateTime))
                {
                    ret.TransactDateTime = dateTime;
                }

                int displayDigit = -1;
                ret.MatchPrice = tcoreReport.MatchedPrice;
                // The matched price uses the CommonWithSymbolDigit rule. DisplayDigit ends up as 2
                // because displayDigit stays at -1.
                ret.MatchPriceString = TCoreConvertToDisplay(tcoreReport.Symbol, tcoreReport.MatchedPrice, (int)DigitalFormatIndex.CommonWithSymbolDigit);
                ret.DisplayDigit = displayDigit > 0 ? displayDigit : 2;

                ret.Security = tcoreReport.Security;
                ret.Symbol = tcoreReport.Symbol;
                ret.ProductName = TCoreAPI.Util.GetSymbolName(tcoreReport.Symbol);
                if (Utility.IsNullOrEmpty(ret.ProductName))
                {
                    ret.ProductName = TCoreAPI.Util.GetProductShowName(tcoreReport.Symbol);
                }
                ret.SymbolType = GetSymbolType(tcoreReport.SecurityType);
                ret.IsMultiLegs = IsMultiLegs(tcoreReport.SecurityType);
                ret.MatchQty = tcoreReport.MatchedQty;
                // A negative matched quantity is logged with the report ID and returns null from
                // inside the try, so that fill is dropped; a quantity of zero passes.
                if(ret.MatchQty < 0)
                {
                    _logManager.Error(string.Format("[{0}] TCoreOrderService FetchFilledReport MatchQty < 0, ReportId[{1}]", _shortID, ret.ReportID));
                    return null;
                }
                ret.BSType = GetBSType(tcoreReport.Side);
                ret.Side = tcoreReport.Side;
                // Codes 0 and 10 give Open, and 1, 2, 3 and 11 give Close. Every other code,
                // including 4 and 5, is decided by side alone: Buy gives Open and any other side
                // gives Close, with nothing logged.
                if (tcoreReport.PositionEffect == 0 || tcoreReport.PositionEffect == 10)
                {
                    ret.OpenClose = OpenCloseType.Open;
                }
                else if (tcoreReport.PositionEffect == 1 || tcoreReport.PositionEffect == 2 ||
                        tcoreReport.PositionEffect == 3 || tcoreReport.PositionEffect == 11)
                {
                    ret.OpenClose = OpenCloseType.Close;
                }
                else if (ret.BSType.Equals(BSType.Buy))
                {
                    ret.OpenClose = OpenCloseType.Open;
                }
                else
                {
                    ret.OpenClose = OpenCloseType.Close;
                }
                ret.PositionEffect = tcoreReport.PositionEffect;
                // The position effect text is a resource keyed "PositionEffect.k" plus the code;
                // code 3, for example, uses "PositionEffect.k3", with an empty string passed as
                // the second argument.
                ret.PositionEffectString = Func.GetResource("PositionEffect.k" + tcoreReport.PositionEffect, "").ToString();

            }
            catch (Exception e)
            {
                // Any exception, including one thrown by the helpers above, is logged and the
                // method returns null.
                _logManager.Error(string.Format("[{0}] TCoreOrderService FetchFilledReport exception {1}", _shortID, e.ToString()));
                ret = null;
            }

            return ret;
        }
    }
}
