/*
 * Resends the unfilled remainder of strategy orders and answers strategy report queries from a
 * cache of StrategyReport objects. The cache, dict_strategy_report, is keyed first by
 * "<strategyGuid>_<orderGuid>" and then by symbol. QueryStrategyReport feeds a ReportRequest into
 * _reportStore. ReplyStrategyReport takes such a request, rebuilds any uncached reports from
 * OrderStrategyHistoryFile while holding the writer lock, stores them in the cache, and passes
 * them to OnQueryStrategyReport with the last one flagged. ResendStrategyOrder reads the same
 * cache to subtract filled and working quantity before calling NewOrder. The file also declares a
 * COM IDispatch binding and small event-context classes that carry a StrategyReport through the EP
 * event base types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using System.IO;
using TCoreAPI;

using LEPDomain = Puzzle.Interfaces.Infrastructure;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Finds the cached report for the strategy, order and symbol, works out how much of the
        /// order is neither filled nor still working, and sends only that amount through NewOrder.
        /// If the key or symbol is missing, or nothing is left to send, it logs and returns without
        /// placing an order.
        /// </summary>
        public void ResendStrategyOrder(string strStrategyGuid, string strOrderGuid, string strSymbol, OrderData objOrder = null)
        {
            // Builds the same "<strategyGuid>_<orderGuid>" key that ReplyStrategyReport uses when
            // it adds entries to dict_strategy_report.
            string key = string.Format("{0}_{1}", strStrategyGuid, strOrderGuid);
            _logManager.Info(string.Format("[ResendStrategyOrder] strategyGuid={0}, orderGuid={1}, symbol={2}", strStrategyGuid, strOrderGuid, strSymbol));
            if (dict_strategy_report.ContainsKey(key))
            {
                if (dict_strategy_report[key].ContainsKey(strSymbol))
                {
                    StrategyReport report = dict_strategy_report[key][strSymbol];
                    int qty = 0;
                    int cum_qty = 0;
                    int leaves_qty = 0;
                    // Without a caller-supplied order, the new order copies open/close, time in
                    // force, order type and displayed price from the cached report, and the
                    // report's order quantity is the starting amount. With a caller-supplied
                    // order, those fields are kept and only its quantity is used as the starting
                    // amount.
                    if (objOrder == null)
                    {
                        objOrder = new OrderData();
                        qty = report.OrderQty;
                        objOrder.OpenClose = report.OpenClose;
                        // Converts the report's integer time-in-force code by its text form. Codes
                        // 1 to 6 map to ROD, GTC, IOC, FOK, GTX and GTD, and 8 also maps to ROD.
                        // Any other code, including 7 or the -1 used for an unknown value, leaves
                        // the new order's TimeInForce at its default.
                        switch (report.TimeInForce.ToString())
                        {
                            case "1":
                                objOrder.TimeInForce = TimeInForce.ROD;
                                break;
                            case "2":
                                objOrder.TimeInForce = TimeInForce.GTC;
                                break;
                            case "3":
                                objOrder.TimeInForce = TimeInForce.IOC;
                                break;
                            case "4":
                                objOrder.TimeInForce = TimeInForce.FOK;
                                break;
                            case "5":
                                objOrder.TimeInForce = TimeInForce.GTX;
                                break;
                            case "6":
                                objOrder.TimeInForce = TimeInForce.GTD;
                                break;
                            case "8":
                                objOrder.TimeInForce = TimeInForce.ROD;
                                break;
                        }

                        objOrder.OrderType = report.OrderType;
                        objOrder.DisplayPrice = report.PriceString;
                    }
                    else
                    {
                        // A caller-supplied order keeps its own order type, price, open/close and
                        // time in force. Its quantity is taken as the starting amount, and it is
                        // later overwritten with the computed remainder.
                        qty = objOrder.OrderQty;
                    }

                    // AllReports holds every report stored under this symbol's entry; a report
                    // rebuilt from the history file stores itself there, so its own CumQty and
                    // LeavesQty are counted.
                    foreach (var r in report.AllReports.Values)
                    {
                        // Only reports whose ExecType is 10, 8 or 5 add to the totals. Reports
                        // with any other ExecType change neither sum.
                        if (r.ExecType == 10 || r.ExecType == 8 || r.ExecType == 5)
                        {
                            cum_qty += r.CumQty;
                            leaves_qty += r.LeavesQty;
                        }
                    }

                    // Remaining quantity to send is the starting amount minus what is already
                    // filled and what is still working, summed over the counted reports. For
                    // example, qty 10 with one report of CumQty 3 and LeavesQty 2 resends 5.
                    objOrder.OrderQty = qty - cum_qty - leaves_qty;
                    _logManager.Info(string.Format("[ResendStrategyOrder] OrderQty={0}, qty={1}, cum_qty={2}, leaves_qty={3}", objOrder.OrderQty, qty, cum_qty, leaves_qty));
                    // A fully filled or fully working order gives zero, and cumulative amounts
                    // above the starting quantity give a negative number; in both cases nothing is
                    // sent.
                    if (objOrder.OrderQty <= 0)
                    {
                        _logManager.Debug(this, "[ResendStrategyOrder] OrderQty less than 0 ---> do not send order!!");
                        return;
                    }

                    // Broker, account, strategy, symbol and side always come from the cached
                    // report, even when the caller passed an order, so a caller cannot redirect
                    // the resend to another account or side.
                    objOrder.BrokerId = report.BrokerID;
                    objOrder.AccountId = report.Account;
                    objOrder.Strategy = report.Strategy;
                    objOrder.Symbol = report.Symbol;
                    objOrder.BSType = report.BSType;
                    NewOrder(objOrder);
                }
                else
                {
                    _logManager.Debug(this, string.Format("[ResendStrategyOrder] dict_strategy_report no contains key={0}, symbol={1} ---> do not send order!!", key, strSymbol));
                }
            }
            else
            {
                _logManager.Debug(this, string.Format("[ResendStrategyOrder] dict_strategy_report no contains key={0} ---> do not send order!!", key));
            }
        }

        /// <summary>
        /// Queues a strategy report query instead of answering it directly. The txid goes into the
        /// request so that the reports sent later through OnQueryStrategyReport can be matched to
        /// this query.
        /// </summary>
        public void QueryStrategyReport(string strategyGuid, string orderGuid, string txid)
        {
            // Without a report store the query is only logged as a warning and dropped, and no
            // reply of any kind is produced.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryStrategyReport[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, strategyGuid, orderGuid, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryStrategyReport[{1},{2}] txid[{3}]", _shortID, strategyGuid, orderGuid, txid));
            ReportRequest request = new ReportRequest()
            {
                Command = ReportCommand.StrategyReportRequest,
                TxID = txid,
                StrategyGuid = strategyGuid,
                OrderGuid = orderGuid
            };

            // The context key comes from the request itself through ToChannelKey, so the store's
            // routing depends on the request's fields.
            ReportCommandContext ca = new ReportCommandContext()
            {
                Key = request.ToChannelKey(),
                Value = request
            };
            _reportStore.Feed(ca);
        }

        /// <summary>
        /// Collects every report for the request's strategy and order GUIDs, loading from
        /// OrderStrategyHistoryFile those not yet cached, and delivers them one by one to
        /// OnQueryStrategyReport. When no subscriber is attached, nothing is read or cached.
        /// </summary>
        void ReplyStrategyReport(ReportRequest request)
        {
            try
            {
                if (OnQueryStrategyReport != null)
                {
                    List<StrategyReport> allReps = new List<StrategyReport>();
                    // If either GUID is null or empty, allReps stays empty and the subscriber
                    // receives no callback at all, not even a final one.
                    if (!string.IsNullOrEmpty(request.StrategyGuid) && !string.IsNullOrEmpty(request.OrderGuid))
                    {
                        // A writer lock is taken because this block can add entries to
                        // dict_strategy_report. The lock is released after the try/catch, so an
                        // exception inside the try still releases it.
                        _StrategyReportLock.AcquireWriterLock(-1);
                        try
                        {
                            // Without the history file nothing is loaded, and only an empty list
                            // reaches the delivery loop, which then makes no callbacks.
                            if (File.Exists(OrderStrategyHistoryFile))
                            {
                                // The file section is named by the combined
                                // "<strategyGuid>_<orderGuid>" key. Its keys include the
                                // per-symbol entries, the SendTime entry and the OrderSetting_
                                // entries, and all of them are walked below.
                                string[] keys = Util.ReadKeys(request.StrategyGuid + "_" + request.OrderGuid, OrderStrategyHistoryFile);
                                if (keys != null && keys.Length > 0)
                                {
                                    // SendTime is parsed with DateTime.Parse, not TryParse. A
                                    // missing or malformed value throws, and the catch below logs
                                    // it, so no report of this section is loaded or sent.
                                    DateTime SendTime = DateTime.Parse(Util.ReadString(request.StrategyGuid + "_" + request.OrderGuid, "SendTime", "", OrderStrategyHistoryFile, "utf-8", 1024));
                                    // Every key is visited, but only keys starting with "TC." that
                                    // have a non-empty value produce a report. SendTime and the
                                    // OrderSetting_ keys are read and then skipped.
                                    foreach (string key in keys)
                                    {
                                        // The optional OrderSetting_<key> entry overrides the
                                        // per-symbol value. Field 0 is an order type name and
                                        // field 2 a time-in-force code; field 1 is not read.
                                        string setting = Util.ReadString(request.StrategyGuid + "_" + request.OrderGuid, "OrderSetting_" + key, "", OrderStrategyHistoryFile, "utf-8", 1024);
                                        OrderType type = OrderType.Undefined;
                                        int TimeInForce = -1;
                                        if (!string.IsNullOrEmpty(setting))
                                        {
                                            string[] split = setting.Split(',');
                                            if (split.Length > 0)
                                            {
                                                // Only MARKET, LIMIT, HIT and JOIN are recognised
                                                // here. Any other name leaves the type Undefined,
                                                // and the per-symbol value can then supply it from
                                                // its field 4.
                                                switch (split[0])
                                                {
                                                    case "MARKET":
                                                        type = OrderType.MARKET;
                                                        break;
                                                    case "LIMIT":
                                                        type = OrderType.LIMIT;
                                                        break;
                                                    case "HIT":
                                                        type = OrderType.HIT;
                                                        break;
                                                    case "JOIN":
                                                        type = OrderType.JOIN;
                                                        break;
                                                }
                                                // int.TryParse sets its output to 0 when it fails,
                                                // so the value is put back to -1 to mark the time in
                                                // force as unknown rather than code 0.
                                                if (split.Length > 2 && !int.TryParse(split[2], out TimeInForce))
                                                {
                                                    TimeInForce = -1;
                                                }
                                            }
                                        }
                                        string value = Util.ReadString(request.StrategyGuid + "_" + request.OrderGuid, key, "", OrderStrategyHistoryFile, "utf-8", 1024);
                                        // The key is used as the symbol, so a cached entry under
                                        // that symbol must have been stored under the same "TC."
                                        // key.
                                        if (!string.IsNullOrEmpty(value) && key.StartsWith("TC."))
                                        {
                                            StrategyReport report = null;
                                            string strSymbol = key;
                                            if (dict_strategy_report.ContainsKey(request.StrategyGuid + "_" + request.OrderGuid) && dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid].ContainsKey(strSymbol))
                                            {
                                                report = dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid][strSymbol];
                                            }

                                            // An already cached report is reused unchanged and the
                                            // file value is not parsed again, so fills recorded in
                                            // memory after loading are kept.
                                            if (report == null)
                                            {
                                                // The per-symbol value is a comma-separated list
                                                // read by position. Fields 0 to 3 are original
                                                // quantity, cumulative quantity, leaves quantity and
                                                // ExecType. A missing or non-numeric field leaves
                                                // the report's default value.
                                                string[] settings = value.Split(',');
                                                report = new StrategyReport();
                                                report.TransactDateTime = SendTime;
                                                report.Symbol = strSymbol;
                                                report.Strategy = request.StrategyGuid + '_' + request.OrderGuid;
                                                if (settings.Length > 0)
                                                {
                                                    int _tmpResult = 0;
                                                    if (int.TryParse(settings[0], out _tmpResult))
                                                    {
                                                        report.OriginalQty = _tmpResult;
                                                    }
                                                }

                                                if (settings.Length > 1)
                                                {
                                                    int _tmpResult = 0;
                                                    if (int.TryParse(settings[1], out _tmpResult))
                                                    {
                                                        report.CumQty = _tmpResult;
                                                    }
                                                }

                                                if (settings.Length > 2)
                                                {
                                                    int _tmpResult = 0;
                                                    if (int.TryParse(settings[2], out _tmpResult))
                                                    {
                                                        report.LeavesQty = _tmpResult;
                                                    }
                                                }
                                                
                                                if (settings.Length > 3)
                                                {
                                                    int _tmpResult = 0;
                                                    if (int.TryParse(settings[3], out _tmpResult))
                                                    {
                                                        report.ExecType = _tmpResult;
                                                    }
                                                }

                                                report.OrderType = type;
                                                // Field 4 is used only when the OrderSetting_ entry
                                                // gave no recognised type. An unrecognised name
                                                // keeps Undefined.
                                                if (report.OrderType == OrderType.Undefined && settings.Length > 4)
                                                {
                                                    switch (settings[4])
                                                    {
                                                        case "Undefined":
                                                            report.OrderType = OrderType.Undefined;
                                                            break;
                                                        case "MARKET":
                                                            report.OrderType = OrderType.MARKET;
                                                            break;
                                                        case "LIMIT":
                                                            report.OrderType = OrderType.LIMIT;
                                                            break;
                                                        case "STOP":
                                                            report.OrderType = OrderType.STOP;
                                                            break;
                                                        case "STOPLIMIT":
                                                            report.OrderType = OrderType.STOPLIMIT;
                                                            break;
                                                        case "TSTOP":
                                                            report.OrderType = OrderType.TSTOP;
                                                            break;
                                                        case "TSTPLMT":
                                                            report.OrderType = OrderType.TSTPLMT;
                                                            break;
                                                        case "MIT":
                                                            report.OrderType = OrderType.MIT;
                                                            break;
                                                        case "LIT":
                                                            report.OrderType = OrderType.LIT;
                                                            break;
                                                        case "TLMT":
                                                            report.OrderType = OrderType.TLMT;
                                                            break;
                                                        case "HIT":
                                                            report.OrderType = OrderType.HIT;
                                                            break;
                                                        case "JOIN":
                                                            report.OrderType = OrderType.JOIN;
                                                            break;
                                                        case "DTS":
                                                            report.OrderType = OrderType.DTS;
                                                            break;
                                                        case "DTSL":
                                                            report.OrderType = OrderType.DTSL;
                                                            break;
                                                        case "BE":
                                                            report.OrderType = OrderType.BE;
                                                            break;
                                                        case "MID":
                                                            report.OrderType = OrderType.MID;
                                                            break;
                                                        case "BST":
                                                            report.OrderType = OrderType.BST;
                                                            break;
                                                        case "BSTL":
                                                            report.OrderType = OrderType.BSTL;
                                                            break;
                                                        case "LVL5MKT":
                                                            report.OrderType = OrderType.LVL5MKT;
                                                            break;
                                                        case "LVL5MKTL":
                                                            report.OrderType = OrderType.LVL5MKTL;
                                                            break;
                                                        case "MTL":
                                                            report.OrderType = OrderType.MTL;
                                                            break;
                                                        case "MWP":
                                                            report.OrderType = OrderType.MWP;
                                                            break;
                                                    }
                                                }

                                                if (settings.Length > 5)
                                                {
                                                    report.PriceString = settings[5];
                                                }

                                                // The average price is kept only once something is
                                                // filled. For example, with fields "10,3,2,..."
                                                // CumQty is 3, so field 6 is copied; with
                                                // "10,0,10,..." it is ignored.
                                                if (settings.Length > 6 && report.CumQty > 0)
                                                {
                                                    report.AvgPriceString = settings[6];
                                                }

                                                int PositionEffect = 0;
                                                // Field 7 is stored as PositionEffect as read. Codes
                                                // 0 to 5, 10 and 11 also set OpenClose; any other
                                                // code leaves OpenClose at its default.
                                                if (settings.Length > 7 && int.TryParse(settings[7], out PositionEffect))
                                                {
                                                    report.PositionEffect = PositionEffect;
                                                    switch (PositionEffect)
                                                    {
                                                        case 0: //Open
                                                            report.OpenClose = OpenCloseType.Open;
                                                            break;
                                                        case 1: //Close
                                                            report.OpenClose = OpenCloseType.Close;
                                                            break;
                                                        case 2: //Cross
                                                            report.OpenClose = OpenCloseType.Cross;
                                                            break;
                                                        case 3: //CloseYesterday
                                                            report.OpenClose = OpenCloseType.CloseYesterday;
                                                            break;
                                                        case 4: //OpenToday
                                                            report.OpenClose = OpenCloseType.OpenToday;
                                                            break;
                                                        case 5: //CloseToday
                                                            report.OpenClose = OpenCloseType.CloseToday;
                                                            break;
                                                        case 10: //ROLL
                                                            report.OpenClose = OpenCloseType.Rolled;
                                                            break;
                                                        case 11: //ROLLClose
                                                            report.OpenClose = OpenCloseType.ROLLClose;
                                                            break;
                                                    }
                                                }

                                                // The time in force from the OrderSetting_ entry
                                                // wins. Field 8 is used only when that entry left
                                                // -1, that is when it was missing, too short or not
                                                // numeric.
                                                report.TimeInForce = TimeInForce;
                                                int _timeInForce = 0;
                                                if (report.TimeInForce == -1 && settings.Length > 8 && int.TryParse(settings[8], out _timeInForce))
                                                {
                                                    report.TimeInForce = _timeInForce;
                                                }

                                                DateTime time;
                                                // Field 9, when it parses as a date, replaces the
                                                // section's SendTime as the report's transaction
                                                // time.
                                                if (settings.Length > 9 && DateTime.TryParse(settings[9], out time))
                                                {
                                                    report.TransactDateTime = time;
                                                }

                                                if (settings.Length > 10)
                                                {
                                                    report.BrokerID = settings[10];
                                                }

                                                if (settings.Length > 11)
                                                {
                                                    report.Account = settings[11];
                                                }

                                                int side = 0;
                                                // Side 1 gives Buy and side 2 gives Sell. Other
                                                // numbers are stored in Side but leave BSType at its
                                                // default.
                                                if (settings.Length > 12 && int.TryParse(settings[12], out side))
                                                {
                                                    report.Side = side;
                                                    if (side == 1)
                                                    {
                                                        report.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Buy;
                                                    }
                                                    else if (side == 2)
                                                    {
                                                        report.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Sell;
                                                    }
                                                }

                                                int qty = 0;
                                                if (settings.Length > 13 && int.TryParse(settings[13], out qty))
                                                {
                                                    report.OrderQty = qty;
                                                }

                                                if (settings.Length > 14)
                                                {
                                                    report.ReportID = settings[14];
                                                }

                                                // A missing field 14 or an empty value gets a new
                                                // GUID, so every report has a non-empty key for
                                                // AllReports.
                                                if (string.IsNullOrEmpty(report.ReportID))
                                                {
                                                    report.ReportID = Guid.NewGuid().ToString();
                                                }

                                                if (!dict_strategy_report.ContainsKey(request.StrategyGuid + "_" + request.OrderGuid))
                                                {
                                                    dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid] = new Dictionary<string, StrategyReport>();
                                                }

                                                // The report was not found under this symbol, so
                                                // this check always passes here and the new report
                                                // becomes the cached entry for the symbol.
                                                if (!dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid].ContainsKey(key))
                                                {
                                                    dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid][key] = report;
                                                }

                                                // The cached report also lists itself in its own
                                                // AllReports under its ReportID. This entry is what
                                                // ResendStrategyOrder sums over.
                                                dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid][key].AllReports[report.ReportID] = report;
                                            }

                                            if (report != null)
                                            {
                                                allReps.Add(report);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        // The release follows the catch, so the lock is freed whether loading
                        // succeeded or threw inside the try.
                        _StrategyReportLock.ReleaseWriterLock();
                    }

                    // Reports go out in file key order with the request's TxID. Only the last one
                    // is flagged true, for example three reports arrive as false, false, true.
                    for (int j = 0; j < allReps.Count; j++)
                    {
                        var r = allReps[j];
                        if (j == allReps.Count - 1)
                        {
                            if (OnQueryStrategyReport != null)
                                OnQueryStrategyReport(r, request.TxID, true);
                        }
                        else
                        {
                            if (OnQueryStrategyReport != null)
                                OnQueryStrategyReport(r, request.TxID, false);
                        }
                    }
                    allReps.Clear();
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by a subscriber is caught here, so any reports after the one
                // being delivered are not sent for that query.
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Declares the COM IDispatch interface under its well-known IID but as IUnknown-based, so
        /// the runtime calls these methods by vtable position. Their order must stay
        /// GetTypeInfoCount, GetTypeInfo, GetIDsOfNames, because reordering them would call the
        /// wrong slots.
        /// </summary>
        [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IDispatch
        {
            /// <summary>
            /// PreserveSig hands back the method's raw int result, while failure codes from the
            /// other two methods are turned into exceptions by the interop layer.
            /// </summary>
            [PreserveSig]
            int GetTypeInfoCount();
            [return: MarshalAs(UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo(
                [In, MarshalAs(UnmanagedType.U4)] int iTInfo,
                [In, MarshalAs(UnmanagedType.U4)] int lcid);
            void GetIDsOfNames(
                [In] ref Guid riid,
                [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)]
            string[] rgszNames,
                [In, MarshalAs(UnmanagedType.U4)] int cNames,
                [In, MarshalAs(UnmanagedType.U4)] int lcid,
                [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
            int[] rgDispId);
        }
    }

    /// <summary>
    /// Carries one StrategyReport through the EP hierarchy as a child event, along with the key of
    /// its parent, its sub-group name and the task run on it.
    /// </summary>
    public class StrategyReportWorkSetChildDataContext : EPHeirarchySubEventBase
    {
        StrategyReport _value;
        string _parentKey;
        Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
        string _subGroupName;

        public override string ParentKey
        {
            get { return _parentKey; }
            set { _parentKey = value; }
        }

        public override object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The "as" cast turns any value that is not a StrategyReport into null, so Value
                // can only hold a report or null.
                _value = value as StrategyReport;
            }
        }

        /// <summary>
        /// The task receives this event and two dictionaries and returns the child-to-parent events
        /// it produces.
        /// </summary>
        public override Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
        {
            get
            {
                return _heirarchySubTask;
            }
            set
            {
                _heirarchySubTask = value;
            }
        }

        public override string SubGroupName
        {
            get
            {
                return _subGroupName;
            }
            set
            {
                _subGroupName = value;
            }
        }

        /// <summary>
        /// Wraps a value into a child-to-parent event that points back to this event. An empty or
        /// null parentKey falls back to this event's own ParentKey.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new StrategyReportWorkSetDataToParentContext(this)
                {
                    ParentKey = this.ParentKey,
                    Value = value
                };
            }

            return new StrategyReportWorkSetDataToParentContext(this)
            {
                ParentKey = parentKey,
                Value = value
            };
        }
    }

    /// <summary>
    /// Child-to-parent event produced by GenChildToParentEvent. It holds any object as Value and
    /// passes the source sub-event to the base constructor.
    /// </summary>
    public class StrategyReportWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }

        public override object Value { get; set; }

        public StrategyReportWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent)
        {
        }
    }

    /// <summary>
    /// Dedicated event that carries one StrategyReport under a key, together with the task to run
    /// on it.
    /// </summary>
    public class StrategyReportWorkSetDataContext : EPDedicatedEventBase
    {
        StrategyReport _value;
        string _key;

        public override string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        public override object Value
        {
            get
            {
                return _value;
            }

            set
            {
                // As in the other contexts, a value that is not a StrategyReport is stored as
                // null.
                _value = value as StrategyReport;
            }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }

    }

    /// <summary>
    /// Dedicated event that carries one StrategyReport under a key for the report store.
    /// </summary>
    public class StrategyReportStoreDataContext : EPDedicatedEventBase
    {
        StrategyReport _value;
        string _key;
        bool _isLast = true;

        public StrategyReportStoreDataContext()
        {
        }
        public override string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        public override object Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value as StrategyReport;
            }
        }

        /// <summary>
        /// The task takes the key, the value and two dictionaries, and it is set from outside this
        /// class.
        /// </summary>
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }

    }
}
