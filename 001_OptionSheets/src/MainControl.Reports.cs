/*
 * Loads the trading API's execution reports into the option sheet's report rows and keeps those
 * rows current as reports change. On reset, TradeAPI_OnReportReset clears the three report caches,
 * has the UI thread show the loading view, re-reads every report and passes each one to
 * SendToReportUC. SendToReportUC formats the time, prices and condition, then either updates the
 * cached ReportData for that ReportID or builds a new one, and adds or removes rows in
 * list_all_report directly or through the Dispatcher. Account updates are queued for a background
 * worker, and a 200 ms timer combines queued greek requests into one recalculation.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// Rebuilds every report row from scratch. The first GetReportData call fills reports with
        /// the current report IDs, which the loop below reads with GetReportID.
        /// </summary>
        private void TradeAPI_OnReportReset()
        {
            try
            {
                TCTradeWrapperAPILib.RPTReports reports = new TCTradeWrapperAPILib.RPTReports();
                TradeAPI.GetReportData(3, "", reports);
                Func.SystemLogger(LogStatus.INFO, this, "[TradeAPI_OnReportReset] reports.Count = " + reports.Count);
                // reportMap, dict_reportData and list_all_report are cleared here, so every report
                // reloaded below creates a new row in the rebuilt list.
                reportMap.Clear();
                dict_reportData.Clear();
                list_all_report.Clear();
                // Wait() blocks this thread until the UI thread has sent both view messages, so
                // the loading and delete views are handled before any row is reloaded.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        Func.SendMessage(this, MessageType.CREATEVIEW, null, "OptionSheets_ShowLoadingReport");
                        Func.SendMessage(this, MessageType.CREATEVIEW, null, "OptionSheets_DeleteView");
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                })).Wait();

                // Runs from the last index down to the first. SendToReportUC is called with
                // useDispatcher false, so each new row is appended. With three reports at indices
                // 0, 1 and 2, list_all_report ends up holding them in the order 2, 1, 0.
                for (int i = reports.Count - 1; i >= 0; i--)
                {
                    string report_id = reports.GetReportID(i);
                    TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                    var rRet = TradeAPI.GetReportData(0, report_id, report);
                    // Only reports whose detail call returns 1 are cached in reportMap and shown.
                    // All other reports are skipped without logging.
                    if (rRet == 1)
                    {
                        reportMap[report_id] = report;
                        SendToReportUC(report, false);
                    }
                    else
                        continue;
                }

                // Sent from this thread, not through the Dispatcher, once every report has been
                // processed.
                Func.SendMessage(this, MessageType.CREATEVIEW, null, "OptionSheets_CreateView");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns one execution report into a ReportData row. When useDispatcher is true, list
        /// changes are posted to the UI thread at the given priority and not awaited. Otherwise
        /// they run on the calling thread. Only reportType 0 creates or updates a row.
        /// </summary>
        private void SendToReportUC(TCTradeWrapperAPILib.RPTExecutionReport report, bool useDispatcher, DispatcherPriority priority = DispatcherPriority.ContextIdle, int reportType = 0)
        {
            try
            {
                string date = "";
                string time = "";
                // When there is no transact date, the date shows "-". The time is still converted
                // from UTC to local time. For example, TransactTime 93005 gives 9, 30 and 5,
                // formatted as "09:30:05".
                if (report.TransactDate == 0)
                {
                    try
                    {
                        date = "-";
                        time = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                        // Parsing a time with no date uses the current date. The result is marked
                        // as UTC and shifted to local time. If parsing fails, the time is cleared.
                        time = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                    }
                    catch (Exception)
                    {
                        time = "";
                    }
                }
                else
                {
                    date = report.TransactDate.ToString();
                    try
                    {
                        // An eight-digit yyyyMMdd value gets slashes after its fourth and sixth
                        // digits. A shorter value is left as raw digits.
                        if (date.Length >= 8)
                            date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);

                        time = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100,
                   report.TransactTime / 100 % 100, report.TransactTime % 100);

                        // Date and time are converted from UTC to local time together, so the
                        // displayed date can move by a day. This happens only when the reformatted
                        // date has 10 characters. Otherwise the time stays in UTC.
                        if (date.Length == 10)
                        {
                            DateTime dt = DateTime.SpecifyKind(DateTime.Parse(date + " " + time), DateTimeKind.Utc);
                            DateTime dt_local = dt.ToLocalTime();
                            date = dt_local.ToString("yyyy/MM/dd");
                            time = dt_local.ToString("HH:mm:ss");
                        }


                    }
                    catch (Exception)
                    {
                        // On a parse failure only the time is cleared. The date keeps whatever
                        // value it had reached.
                        time = "";
                    }
                }

                string COND = "";
                // COND holds the trailing amount for order types 5 and 6. For any other order type
                // it stays empty.
                if (report.OrderType == 5 || report.OrderType == 6)
                {
                    if (COND != "")
                        COND += ",";
                    COND += report.TrailingAmount.ToString();
                }

                ReportData rd = null;
                bool exists = false;
                // The stop price falls back in order: the report's StopPrice, then the
                // "TouchPrice" item parsed as a long, then the last space-separated token of
                // TouchCondition converted by Util.ConvertToTrade. A failed TryParse leaves 0,
                // which passes the check and moves on to the next fallback.
                long StopPrice = report.StopPrice;
                if (StopPrice <= 0)
                {
                    long.TryParse(report.GetItemData("TouchPrice"), out StopPrice);
                    if (StopPrice <= 0)
                    {
                        string[] s1 = report.TouchCondition.Split(' ');
                        if (s1.Length > 0)
                            StopPrice = Util.ConvertToTrade(report.Symbol, s1[s1.Length - 1]);
                    }
                }

                int SlicedType = 0;
                // SlicedType stays 0 when the item is missing or not numeric.
                int.TryParse(report.GetItemData("SlicedType"), out SlicedType);

                if (reportType == 0)
                {
                    // A ReportID seen since the last reset updates its cached row. A rejection
                    // changes only ErrorCode and ExecTypeText, so the row keeps its previous
                    // ExecType, status and prices.
                    if (dict_reportData.ContainsKey(report.ReportID))
                    {
                            exists = true;
                            rd = dict_reportData[report.ReportID];
                            if (report.ExecType == (int)enum_ExecType.Rejected)
                            {
                                rd.ErrorCode = report.ErrorCode;
                                rd.ExecTypeText = report.ExecTypeText;
                            }
                            else
                            {
                                // Builds a signature of the ExecType groups the old ExecType
                                // belongs to. "6," is added when the ExecType is not in
                                // list_canNotCancel. For example, an ExecType found only in
                                // list_execType1 and not in list_canNotCancel gives "6,1,".
                                string oldflag = "";
                                if (list_execType9.Contains(rd.ExecType))
                                {
                                    oldflag += "9,";
                                }
                                if (list_execType8.Contains(rd.ExecType))
                                {
                                    oldflag += "8,";
                                }
                                if (list_execType7.Contains(rd.ExecType))
                                {
                                    oldflag += "7,";
                                }
                                if (!list_canNotCancel.Contains(rd.ExecType))
                                {
                                    oldflag += "6,";
                                }
                                if (list_execType4.Contains(rd.ExecType))
                                {
                                    oldflag += "4,";
                                }
                                if (list_execType3.Contains(rd.ExecType))
                                {
                                        oldflag += "3,";

                                }
                                if (list_execType2.Contains(rd.ExecType))
                                {
                                    oldflag += "2,";
                                }
                                if (list_execType1.Contains(rd.ExecType))
                                {
                                    oldflag += "1,";
                                }

                                // The same signature for the incoming ExecType, built in the same
                                // order so the two strings can be compared directly.
                                string newflag = "";
                                if (list_execType9.Contains(report.ExecType))
                                {
                                    newflag += "9,";
                                }
                                if (list_execType8.Contains(report.ExecType))
                                {
                                    newflag += "8,";
                                }
                                if (list_execType7.Contains(report.ExecType))
                                {
                                    newflag += "7,";
                                }
                                if (!list_canNotCancel.Contains(report.ExecType))
                                {
                                    newflag += "6,";
                                }
                                if (list_execType4.Contains(report.ExecType))
                                {
                                    newflag += "4,";
                                }
                                if (list_execType3.Contains(report.ExecType))
                                {
                                    newflag += "3,";
                                }
                                if (list_execType2.Contains(report.ExecType))
                                {
                                    newflag += "2,";
                                }
                                if (list_execType1.Contains(report.ExecType))
                                {
                                    newflag += "1,";
                                }

                                //判断是否需要重新过滤
                                bool ignorFlag = false;
                                // If the old signature was "6,1," and the new ExecType is in
                                // list_canNotCancel and list_execType2, the new one is "2,". The
                                // strings differ, so the row must be filtered again.
                                if (oldflag != newflag)
                                {
                                    ignorFlag = true;
                                }

                                // These assignments change the same instance that dict_reportData
                                // and list_all_report already hold, so the row is refreshed
                                // without being added again.
                                rd.PositionEffect = report.PositionEffect;
                                rd.ExecType = report.ExecType;
                                rd.Date = date;
                                rd.Time = time;
                                rd.Account = report.Account;
                                rd.ReportID = report.ReportID;
                                rd.Status = report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType);
                                // Negative quantities are shown as 0.
                                rd.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                                rd.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty; ;
                                rd.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                                // A negative stop price shows as empty. A stop price of 0 is still
                                // converted for display.
                                rd.StopPrice = StopPrice < 0 ? "" : Util.ConvertToDisplay2(report.Symbol, StopPrice, true);
                                rd.OrderPrice = Util.ConvertToDisplay(report.Symbol, report.Price);
                                Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(report.Symbol);
                                int NGTPdecimalLength = -1;
                                decimal TickSize;
                                // Average price is shown with one more decimal than the tick size
                                // has. For a TickSize of "0.05", the dot is at index 1 in a
                                // four-character string, giving 2 decimals, so 3 are shown. A tick
                                // of "1" gives 0 decimals, so 1 is shown. If TickSize does not
                                // parse, ConvertToDisplay is used. An AvgPrice of long.MinValue
                                // shows as empty.
                                bool pResult = decimal.TryParse(instrumentInfo.TickSize, out TickSize);
                                string AvgPriceShow = "";
                                if (pResult == true)
                                {
                                    string TickSizeStr = TickSize.ToString();
                                    if (TickSizeStr.IndexOf('.') > 0)
                                    {
                                        NGTPdecimalLength = TickSizeStr.Length - TickSizeStr.IndexOf('.') - 1;
                                    }
                                    else
                                    {
                                        NGTPdecimalLength = 0;
                                    }
                                    AvgPriceShow = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, NGTPdecimalLength + 1);
                                }
                                else
                                {
                                    AvgPriceShow = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                                }
                                rd.AvgPrice = AvgPriceShow;
                                rd.C13 = report.ExecType.ToString();
                                rd.ErrorCode = report.ErrorCode;
                                rd.ExecTypeText = report.ExecTypeText;
                                rd.Trader = report.UserKey1;
                                rd.OrderType = report.OrderType;
                                rd.TimeInForce = report.TimeInForce;
                                rd.OrderID = report.OrderID;
                                rd.COND = COND;
                                rd.ItsOdSeq = report.GetItemData("ItsOdSeq");
                                rd.LeavesQty = report.LeavesQty;
                                // Strike and call/put are filled only for symbols starting with
                                // "TC.O.". A negative strike shows as empty.
                                rd.StrikePrice = report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "";
                                rd.CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";
                                rd.Symbol = report.Symbol;
                                rd.Group = report.Group;
                                rd.TouchCondition = report.TouchCondition;
                                rd.SlicedType = SlicedType;
                                rd.Strategy = report.Strategy;
                                rd.UserKey1 = report.UserKey1;

                                // Re-filtering is posted to the UI thread only when the group
                                // signature changed and UserControl3.self exists. The call is not
                                // awaited.
                                if (ignorFlag && UserControl3.self != null)
                                {
                                    this.Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            UserControl3.self.SetFilter(null, true, rd);
                                        }
                                        catch (Exception ex1)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                                        }
                                    }));
                                }
                            }
                    }
                    else
                    {
                            // An empty SpreadType is passed to the row as "0".
                            string tmpSpreadType = report.GetItemData("SpreadType");
                            if (tmpSpreadType == "")
                                tmpSpreadType = "0";

                            // Same tick-size rule for the average price as in the update branch
                            // above.
                            Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(report.Symbol);
                            int NGTPdecimalLength = -1;
                            decimal TickSize;
                            bool pResult = decimal.TryParse(instrumentInfo.TickSize, out TickSize);
                            string AvgPriceShow = "";
                            if (pResult == true)
                            {
                                string TickSizeStr = TickSize.ToString();
                                if (TickSizeStr.IndexOf('.') > 0)
                                {
                                    NGTPdecimalLength = TickSizeStr.Length - TickSizeStr.IndexOf('.') - 1;
                                }
                                else
                                {
                                    NGTPdecimalLength = 0;
                                }
                                AvgPriceShow = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, NGTPdecimalLength + 1);
                            }
                            else
                            {
                                AvgPriceShow = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                            }

                            // The status text is "ExecType: text". ExecType is also passed as a
                            // string and as an int.
                            rd = new ReportData(date, time, report.BrokerID, report.Account,
                            report.ReportID, Util.GetProductShowName(report.Symbol), report.Side.ToString(),
                            report.PositionEffect,
                            report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType),
                            report.OrderQty < 0 ? 0 : report.OrderQty, report.CumQty < 0 ? 0 : report.CumQty,
                            StopPrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, StopPrice),
                            Util.ConvertToDisplay(report.Symbol, report.Price),
                            AvgPriceShow,
                            report.ExecType.ToString(),
                            report.ExecTypeText,
                            report.UserKey1, report.OrderType, report.TimeInForce, report.OrderID, COND,
                            report.GetItemData("ItsOdSeq"), report.ExecType, report.LeavesQty,
                            report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "",
                            report.Symbol.StartsWith("TC.O.") ? report.CallPut : "",
                            report.Symbol,
                            report.SymbolA,
                            report.SymbolB,
                            report.Group, report.TouchCondition,
                            report.OriginalQty < 0 ? 0 : report.OriginalQty,
                            report.ErrorCode,
                            SlicedType, report.Strategy, report.UserKey1, tmpSpreadType, report.Side);
                            // If GetSymbolName throws or returns an empty string, ProductName
                            // keeps the value set by the constructor.
                            string tmpProdName = "";
                            try
                            {
                                tmpProdName = Util.GetSymbolName(report.Symbol);
                            }
                            catch (Exception ex1)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                            }

                            if (tmpProdName != "")
                                rd.ProductName = tmpProdName;

                            // The dictionary keeps each ReportID's row until the next reset, so a
                            // later report with the same ID updates the existing row in place
                            // instead of adding a new one.
                            dict_reportData[report.ReportID] = rd;

                    }
                }

                // UI-thread path. A negative ExecType only re-filters a row that is not inserted.
                // A new row is inserted at index 0, so the newest report appears first. An
                // existing row needs nothing here, because it was updated in place and any
                // re-filter was already posted.
                if (useDispatcher)
                {
                    if (rd.ExecType < 0)
                    {
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                        {
                            try
                            {
                                if (UserControl3.self != null)
                                {
                                    UserControl3.self.SetFilter(null, true, rd);

                                }
                            }
                            catch (Exception ex1)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                            }
                        }));
                    }
                    else if (!exists)
                    {
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                        {
                            try
                            {
                                if (reportType == 0)
                                {
                                    list_all_report.Insert(0, rd);
                                    if (UserControl3.self != null)
                                        UserControl3.self.SetFilter(null, true, rd);
                                }
                            }
                            catch (Exception ex1)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                            }
                        }));
                    }

                }
                else
                {
                    // Calling-thread path, used during reset. A negative ExecType removes the row
                    // if it is listed. A new row is appended at the end.
                    if (rd.ExecType < 0)
                    {
                        try
                        {
                            if (list_all_report.Contains(rd))
                                list_all_report.Remove(rd);
                        }
                        catch (Exception ex1)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                        }
                    }
                    else if (!exists)
                    {
                        if (reportType == 0)
                            list_all_report.Add(rd);
                    }

                }

                // Runs after every report on both paths. During a reset, the greeks, leaves
                // quantity and five-level quote are recomputed once per report.
                CalcReportGreeks();
                CalcLeavesQty();
                UpdateFiveQuote();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Packs the callback arguments into a struct and queues it. The worker is created and
        /// started on the first update and resumed on later ones. The item is queued before the
        /// worker is woken, so it is already waiting when the worker runs.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int nType, string AcctMask, int nCount)
        {
            try {
                OnAccountUpdateStruct updateAccountStruct;
                updateAccountStruct.nType = nType;
                updateAccountStruct.AcctMask = AcctMask;
                updateAccountStruct.nCount = nCount;
                onAccountUpdateQueue.Enqueue(updateAccountStruct);
                if (worker_OnAccountUpdate == null)
                {
                    worker_OnAccountUpdate = new Worker_OnAccountUpdate();
                    worker_OnAccountUpdate.Start();
                }
                else {
                    worker_OnAccountUpdate.Resume();
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
        }

        /// <summary>
        /// Creates the timer only if none is running. It first fires after 200 ms and then every
        /// 200 ms on a thread-pool thread.
        /// </summary>
        private void StartQueueTimer()
        {
            if (queueTimer == null)
            {
                queueTimer = new Timer(GetQueue, null, 200, 200);
            }
        }

        /// <summary>
        /// Combines greek requests. Any number of queued entries is cleared and answered by one run
        /// of the three calculations. For example, five requests within one 200 ms tick cause one
        /// recalculation.
        /// </summary>
        private void GetQueue(object state)
        {
            try
            {
                if (calc_greeks_queue.Count > 0)
                {
                    calc_greeks_queue.Clear();
                    CalcReportGreeks();
                    CalcOrderGreeks();
                    CalcOrderCost();
                }
                else
                {
                    // A tick that finds the queue empty stops the timer and nulls the field, so
                    // the next StartQueueTimer call creates a new one.
                    queueTimer.Dispose();
                    queueTimer = null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
