/*
 * Builds per-symbol closed-position totals for one account, handles execution reports from the
 * trade API, and manages the account and account-group toggle buttons that decide which accounts
 * the order views show. Closed positions are folded from Common.closedPositionDatas under a lock
 * on the calling thread, while the shared summary collections and all button work are changed on
 * the dispatcher thread, either directly or through BeginInvoke. Report callbacks cache each
 * report in Common.reportMap and pass it to a background worker, and a reset refetches every
 * report and resends the view messages. AddBtn and the select-all handler keep the checked
 * buttons, list_unchecked_account and the group's entry in Common.dict_groupID_showAcc in step,
 * then call each Show* method to redraw.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCTradeWrapperAPILib;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        #region 计算平仓汇总

        /// <summary>
        /// 某个账户变动或者刷新的时候汇总数据
        /// </summary>
        private void CreateClosedPositionSummary(string AccMask)
        {
            // Rebuilds the summary rows of one account, with AccMask in "BrokerID-Account" form.
            // It drops the account's old rows, folds its closed positions into one row per Symbol,
            // and then finishes and publishes the rows on the dispatcher thread. Exceptions thrown
            // on the calling thread are caught and logged at the end; work queued with BeginInvoke
            // runs later, so each queued delegate has its own catch.
            try
            {
                #region 清理特定账户的数据

                // The summary collections are changed only on the dispatcher thread: directly when
                // already on it, otherwise by queuing the same steps below.
                if (this.Dispatcher.CheckAccess())
                {
                    // Iterating a ToList snapshot lets Remove change the real collection without
                    // invalidating the loop.
                    List<ClosedPositionData> closedPositionSummary = Common.closedPositionSummary.ToList();
                    foreach (ClosedPositionData data in closedPositionSummary)
                    {
                        // A row belongs to the account when its BrokerID and Account joined by "-"
                        // equal AccMask exactly.
                        if (data.BrokerID + "-" + data.Account == AccMask)
                        {
                            Common.closedPositionSummary.Remove(data);
                        }
                    }

                    // Keys are snapshotted for the same reason, because removing from a dictionary
                    // while enumerating its live Keys throws.
                    List<string> dic_closedPositionSummarys = Common.dic_closedPositionSummary.Keys.ToList();
                    foreach (string dic_closedPositionSummary in dic_closedPositionSummarys)
                    {
                        // Entries are matched by the stored entry's own "BrokerID-Account", so only
                        // this account's entries are removed.
                        ClosedPositionData entry = Common.dic_closedPositionSummary[dic_closedPositionSummary];
                        if (entry != null && entry.BrokerID + "-" + entry.Account == AccMask)
                        {
                            Common.dic_closedPositionSummary.Remove(dic_closedPositionSummary);
                        }
                    }
                }
                else
                {
                    // Queued at Normal priority. The publish step further down is queued at Normal
                    // from the same call, and the dispatcher runs same-priority operations in the
                    // order they were queued. The old rows are therefore removed before the new
                    // ones are added.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            List<ClosedPositionData> closedPositionSummary = Common.closedPositionSummary.ToList();
                            foreach (ClosedPositionData data in closedPositionSummary)
                            {
                                if (data.BrokerID + "-" + data.Account == AccMask)
                                {
                                    Common.closedPositionSummary.Remove(data);
                                }
                            }

                            List<string> dic_closedPositionSummarys = Common.dic_closedPositionSummary.Keys.ToList();
                            foreach (string dic_closedPositionSummary in dic_closedPositionSummarys)
                            {
                                ClosedPositionData entry = Common.dic_closedPositionSummary[dic_closedPositionSummary];
                                if (entry != null && entry.BrokerID + "-" + entry.Account == AccMask)
                                {
                                    Common.dic_closedPositionSummary.Remove(dic_closedPositionSummary);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged here because the outer catch has already returned by the time
                            // this delegate runs.
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                #endregion

                #region 计算总数

                // list_summary gets one new row per Symbol of this account. qty holds the summed
                // close volume and point holds the decimal places, both keyed by Account +
                // BrokerID + Symbol joined with no separator. The publish step reads all three
                // later, including from the queued delegate that captures them.
                List<ClosedPositionData> list_summary = new List<ClosedPositionData>();
                Dictionary<string, long> qty = new Dictionary<string, long>();
                Dictionary<string, int> point = new Dictionary<string, int>();

                // The lock on Common.closedPositionDatas is held for the whole fold. The loop only
                // reads the list, and no other code that locks the same object can run until the
                // fold is done.
                lock (Common.closedPositionDatas)
                {
                    foreach (ClosedPositionData item in Common.closedPositionDatas)
                    {
                        ClosedPositionData currentSummary = null;
                        // Items of other accounts are skipped, so only rows of AccMask ever enter
                        // list_summary.
                        if (item.BrokerID + "-" + item.Account == AccMask)
                        {
                            // This is a linear search. Every row in list_summary already matches
                            // AccMask, so in effect the Symbol comparison picks the row.
                            foreach (ClosedPositionData summary in list_summary)
                            {
                                if (summary.BrokerID + "-" + summary.Account == AccMask && summary.Symbol == item.Symbol)
                                {
                                    currentSummary = summary;
                                    break;
                                }
                            }

                            // The first item of a symbol creates its row and copies the identity
                            // fields. The sums below then start from whatever the new object holds
                            // by default.
                            if (currentSummary == null)
                            {
                                currentSummary = new ClosedPositionData();
                                currentSummary.Account = item.Account;
                                currentSummary.AccountName = item.AccountName;
                                currentSummary.BrokerID = item.BrokerID;
                                currentSummary.BrokerName = item.BrokerName;
                                currentSummary.Symbol = item.Symbol;

                                //用于ceil多余合约的字典容器
                                qty[currentSummary.Account + currentSummary.BrokerID + currentSummary.Symbol] = 0;
                                list_summary.Add(currentSummary);
                                // point starts at 0, so a symbol with no positive average price is
                                // later rounded to whole numbers.
                                point[currentSummary.Account + currentSummary.BrokerID + currentSummary.Symbol] = 0;
                            }

                            // long.MinValue marks a missing amount and counts as 0 on either side.
                            // For example, a row holding long.MinValue plus an item of 150 gives
                            // 150, so a row never keeps the marker once an item has been added.
                            decimal date1 = currentSummary.CloseProfitByDate == long.MinValue ? 0 : currentSummary.CloseProfitByDate;
                            decimal date2 = item.CloseProfitByDate == long.MinValue ? 0 : item.CloseProfitByDate;
                            decimal trade1 = currentSummary.CloseProfitByTrade == long.MinValue ? 0 : currentSummary.CloseProfitByTrade;
                            decimal trade2 = item.CloseProfitByTrade == long.MinValue ? 0 : item.CloseProfitByTrade;

                            currentSummary.CloseProfitByDate = date1 + date2;
                            currentSummary.CloseProfitByTrade = trade1 + trade2;

                            // Lots are added as they stand, with no long.MinValue check.
                            currentSummary.LongLots = currentSummary.LongLots + item.LongLots;
                            currentSummary.ShortLots = currentSummary.ShortLots + item.ShortLots;

                            // Fee and Tax follow the same rule: a missing side counts as 0 before
                            // adding.
                            decimal Fee1 = currentSummary.Fee == long.MinValue ? 0 : currentSummary.Fee;
                            decimal Fee2 = item.Fee == long.MinValue ? 0 : item.Fee;

                            currentSummary.Fee = Fee1 + Fee2;

                            decimal Tax1 = currentSummary.Tax == long.MinValue ? 0 : currentSummary.Tax;
                            decimal Tax2 = item.Tax == long.MinValue ? 0 : item.Tax;

                            currentSummary.Tax = Tax1 + Tax2;

                            // A missing average price becomes 0, which the checks below treat as
                            // "no price".
                            long longAvgPrice = (item.LongAvgPrice == long.MinValue) ? 0 : item.LongAvgPrice;
                            long shortAvgPrice = (item.ShortAvgPrice == long.MinValue) ? 0 : item.ShortAvgPrice;
                            // CloseVolume is converted to long. It weights the average prices and
                            // is added to the symbol's running qty total.
                            long itemCloseVolume_pow3 = Convert.ToInt64(item.CloseVolume);

                            //用于Ceil多余合约的逻辑
                            qty[currentSummary.Account + currentSummary.BrokerID + currentSummary.Symbol] = itemCloseVolume_pow3 + qty[currentSummary.Account + currentSummary.BrokerID + currentSummary.Symbol];

                            // For a positive long average, point takes the decimal places of the
                            // item's LongAvgPriceString. For example, "123.45" has length 6 and
                            // '.' at index 3, so 6 - 3 - 1 = 2. Without a '.', IndexOf gives -1
                            // and the count equals the whole length. LongAvgPrice then accumulates
                            // price times volume, so during the fold it holds a weighted sum, not
                            // an average: prices 100 and 110 with volumes 2 and 1 give 200 + 110 =
                            // 310.
                            if (longAvgPrice > 0)
                            {
                                int pointTemp = item.LongAvgPriceString.Length - item.LongAvgPriceString.IndexOf('.') - 1;
                                point[currentSummary.Account + currentSummary.BrokerID + currentSummary.Symbol] = pointTemp;
                                long currentAvg = currentSummary.LongAvgPrice;
                                // A current value that is not positive, such as an unset one, is
                                // replaced rather than added to.
                                if (currentAvg > 0)
                                {
                                    currentSummary.LongAvgPrice = longAvgPrice * itemCloseVolume_pow3 + currentAvg;
                                }
                                else
                                {
                                    currentSummary.LongAvgPrice = longAvgPrice * itemCloseVolume_pow3;
                                }
                            }
                            // Same weighted sum for the short side. Its point overwrites the long
                            // side's point when one item has both prices, so the last positive
                            // price read decides the rounding.
                            if (shortAvgPrice > 0)
                            {
                                int pointTemp = item.ShortAvgPriceString.Length - item.ShortAvgPriceString.IndexOf('.') - 1;
                                point[currentSummary.Account + currentSummary.BrokerID + currentSummary.Symbol] = pointTemp;
                                long currentAvg = currentSummary.ShortAvgPrice;
                                if (currentAvg > 0)
                                {
                                    currentSummary.ShortAvgPrice = shortAvgPrice * itemCloseVolume_pow3 + currentAvg;
                                }
                                else
                                {
                                    currentSummary.ShortAvgPrice = shortAvgPrice * itemCloseVolume_pow3;
                                }
                            }

                            // Color index of the running date profit: 0 for zero, 1 for positive,
                            // 2 for negative. It is recomputed for each item, so the value left
                            // after the last item reflects the symbol's total.
                            int colorIndexByDate = 0;
                            if (date1 + date2 == 0)
                            {
                                colorIndexByDate = 0;
                            }
                            else if (date1 + date2 > 0)
                            {
                                colorIndexByDate = 1;
                            }
                            else if (date1 + date2 < 0)
                            {
                                colorIndexByDate = 2;
                            }

                            currentSummary.ColorCloseProfitByDate = colorIndexByDate;
                            // Same color scheme for the running trade profit.
                            int colorIndexByTrade = 0;
                            if (trade1 + trade2 == 0)
                            {
                                colorIndexByTrade = 0;
                            }
                            else if (trade1 + trade2 > 0)
                            {
                                colorIndexByTrade = 1;
                            }
                            else if (trade1 + trade2 < 0)
                            {
                                colorIndexByTrade = 2;
                            }
                            currentSummary.ColorCloseProfitByTrade = colorIndexByTrade;
                        }
                    }
                }

                // The rows are finished and published on the dispatcher thread. Like the removal,
                // this runs directly when already on that thread, or otherwise through a queued
                // delegate.
                if (this.Dispatcher.CheckAccess())
                {
                    foreach (ClosedPositionData item in list_summary)
                    {
                        decimal shortAvg = 0;
                        decimal longAvg = 0;

                        // The row's LongAvgPriceString is parsed. If parsing fails, LongAvgPrice
                        // keeps the weighted sum from the fold.
                        if (decimal.TryParse(item.LongAvgPriceString, out longAvg))
                        {
                            if (longAvg <= 0)
                            {
                                // A non-positive value is stored as long.MinValue, the same
                                // missing marker the fold reads as 0.
                                item.LongAvgPrice = long.MinValue;
                            }
                            else
                            {
                                // The value is divided by qty / 2, an integer division on the long
                                // total done before the decimal division, then rounded to point
                                // places. For example, 310 with qty 6 gives 310 / 3 = 103.333...,
                                // and with point 2 that rounds to 103.33. A qty of 7 also gives a
                                // divisor of 3.
                                longAvg = decimal.Round(longAvg / (qty[item.Account + item.BrokerID + item.Symbol] / 2), point[item.Account + item.BrokerID + item.Symbol]);
                                // The result is multiplied by 10000000000 and cast to long, which
                                // truncates any remaining fraction. For example, 103.33 is stored
                                // as 1033300000000.
                                item.LongAvgPrice = (long)(longAvg * 10000000000);
                            }
                        }

                        // The short side goes through the same parse, marker, divide, round and
                        // scale steps, using the same qty and point as the long side.
                        if (decimal.TryParse(item.ShortAvgPriceString, out shortAvg))
                        {
                            if (shortAvg <= 0)
                            {
                                item.ShortAvgPrice = long.MinValue;
                            }
                            else
                            {
                                shortAvg = decimal.Round(shortAvg / (qty[item.Account + item.BrokerID + item.Symbol] / 2), point[item.Account + item.BrokerID + item.Symbol]);
                                item.ShortAvgPrice = (long)(shortAvg * 10000000000);
                            }
                        }

                        // The dictionary key is "BrokerID-Account-Symbol", so a same key is
                        // overwritten. The list Add has no duplicate check, so it relies on the
                        // removal step having run first.
                        Common.dic_closedPositionSummary[item.BrokerID + "-" + item.Account + "-" + item.Symbol] = item;
                        Common.closedPositionSummary.Add(item);
                    }

                    //汇总今日平仓的时候把持仓的今日平仓刷新一次
                    SendPosition2ClosedPosition();
                }
                else
                {
                    // Same finishing steps, queued. The delegate captures list_summary, qty and
                    // point, which nothing else changes after the fold.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (ClosedPositionData item in list_summary)
                            {
                                decimal shortAvg = 0;
                                decimal longAvg = 0;
                                if (decimal.TryParse(item.LongAvgPriceString, out longAvg))
                                {
                                    if (longAvg <= 0)
                                    {
                                        item.LongAvgPrice = long.MinValue;
                                    }
                                    else
                                    {
                                        longAvg = decimal.Round(longAvg / (qty[item.Account + item.BrokerID + item.Symbol] / 2), point[item.Account + item.BrokerID + item.Symbol]);
                                        item.LongAvgPrice = (long)(longAvg * 10000000000);
                                    }
                                }

                                if (decimal.TryParse(item.ShortAvgPriceString, out shortAvg))
                                {
                                    if (shortAvg <= 0)
                                    {
                                        item.ShortAvgPrice = long.MinValue;
                                    }
                                    else
                                    {
                                        shortAvg = decimal.Round(shortAvg / (qty[item.Account + item.BrokerID + item.Symbol] / 2), point[item.Account + item.BrokerID + item.Symbol]);
                                        item.ShortAvgPrice = (long)(shortAvg * 10000000000);
                                    }
                                }

                                Common.dic_closedPositionSummary[item.BrokerID + "-" + item.Account + "-" + item.Symbol] = item;
                                Common.closedPositionSummary.Add(item);
                            }

                            //汇总今日平仓的时候把持仓的今日平仓刷新一次
                            SendPosition2ClosedPosition();
                        }
                        catch (Exception ex)
                        {
                            // Logged inside the delegate, because exceptions here are raised on
                            // the dispatcher after this method has returned.
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Catches failures of the fold and of any step run directly on the calling thread.
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 把今日平仓的量发送到持仓
        /// </summary>
        private void SendPosition2ClosedPosition()
        {
            // Sets TodayProfit on every summary row, not only those of the account just rebuilt.
            // Each row first takes its own CloseProfitByDate, then takes the TodayProfit of the
            // first position with the same Account, BrokerID and Symbol, if one exists. Both
            // publish paths call it on the dispatcher thread after the new rows are added.
            try
            {
                foreach (ClosedPositionData closedPositionItem in Common.closedPositionSummary)
                {
                    closedPositionItem.TodayProfit = closedPositionItem.CloseProfitByDate;

                    // A fresh snapshot of Common.positionDatas is taken for each summary row, so
                    // the cost grows with rows times positions.
                    foreach (PositionData positionItem in Common.positionDatas.ToList())
                    {
                        if (positionItem.Account == closedPositionItem.Account && positionItem.BrokerID == closedPositionItem.BrokerID && positionItem.Symbol == closedPositionItem.Symbol)
                        {
                            closedPositionItem.TodayProfit = positionItem.TodayProfit;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 委托回报处理

        /// <summary>
        /// 委托回报接收数据
        /// </summary>
        private void TradeAPI_OnExecutionReport(string recReportID)
        {
            string reportID = recReportID;
            try
            {
                RPTExecutionReport executionReport = new RPTExecutionReport();
                // Request 0 fills executionReport for the given ID. Only a return of 1 is treated
                // as success.
                int ret = TradeAPI.GetReportData(0, reportID, executionReport);
                if (ret == 1)
                {
                    string spreadType = executionReport.GetItemData("SpreadType");
                    // An empty SpreadType is logged as "0"; the report itself is not changed.
                    if (spreadType == "")
                        spreadType = "0";

                    Func.SystemLogger(LogStatus.Trade, this, "[TradeAPI_OnExecutionReport] ●ReportID=" + executionReport.ReportID + " ●OrderID=" + executionReport.OrderID + " ●BrokerID=" + executionReport.BrokerID + " ●Account=" + executionReport.Account + " ●Symbol=" + executionReport.Symbol + " ●SymbolA=" + executionReport.SymbolA + " ●SymbolB=" + executionReport.SymbolB
                        + " ●Price=" + executionReport.Price + " ●StopPrice=" + executionReport.StopPrice + " ●AvgPrice=" + executionReport.AvgPrice + " ●Side=" + executionReport.Side + " ●OrderType=" + executionReport.OrderType + " ●OrderQty=" + executionReport.OrderQty + " ●OriginalQty=" + executionReport.OriginalQty + " ●CumQty=" + executionReport.CumQty + " ●LeavesQty=" + executionReport.LeavesQty
                        + " ●TransactDate=" + executionReport.TransactDate + " ●TransactTime=" + executionReport.TransactTime + " ●ExecType=" + executionReport.ExecType + " ●ExecTypeText=" + executionReport.ExecTypeText + " ●ErrorCode=" + executionReport.ErrorCode + " ●TimeInForce=" + executionReport.TimeInForce + " ●PositionEffect=" + executionReport.PositionEffect
                        + " ●TouchPrice=" + executionReport.GetItemData("TouchPrice") + " ●TouchCondition=" + executionReport.TouchCondition + " ●TrailingAmount=" + executionReport.TrailingAmount + " ●TriggeredPrice=" + executionReport.TriggeredPrice
                        + " ●SlicedType=" + executionReport.GetItemData("SlicedType") + " ●UserKey1=" + executionReport.UserKey1 + " ●UserKey2=" + executionReport.UserKey2 + " ●UserKey3=" + executionReport.UserKey3
                        + " ●SpreadType=" + spreadType + " ●SetPRIADJ=" + executionReport.GetItemData("SetPRIADJ"));


                    // The report is cached by ID, overwriting any earlier copy, and then queued.
                    // worker_report is created and started on the first report and resumed on
                    // later ones, so this callback only hands the report over.
                    Common.reportMap[reportID] = executionReport;
                    executionReportQueue.Enqueue(executionReport);
                    if (worker_report == null)
                    {
                        worker_report = new Worker_OnExecutionReport();
                        worker_report.Start();
                    }
                    else
                    {
                        worker_report.Resume();
                    }
                }
                else
                {
                    // When the fetch fails, a cached copy under the same ID is dropped, so
                    // Common.reportMap never keeps a report the API could not return. The return
                    // code is logged.
                    if (Common.reportMap.ContainsKey(reportID))
                    {
                        RPTExecutionReport temp;
                        Common.reportMap.TryRemove(reportID, out temp);
                    }

                    Func.SystemLogger(LogStatus.Trade, this, "[TradeAPI_OnExecutionReport] (" + ret + ") ReportID = " + recReportID);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 重置委托

        public void TradeAPI_OnReportReset()
        {
            try
            {
                // Returns without touching the caches when there is no API object.
                if (TradeAPI == null)
                    return;

                RPTReports reports = new RPTReports();
                TradeAPI.GetReportData(3, "", reports); //3(RPTC_GET_REPORTS)取得委託回報書
                // The four caches are cleared right after the report list is fetched and before
                // any report is reread, so afterwards they hold only what the loop below adds.
                Common.reportMap.Clear();
                Common.list_all_report.Clear();
                Common.list_all_wash_report.Clear();
                Common.dict_reportData.Clear();

                Func.SystemLogger(LogStatus.Trade, this, "[TradeAPI_OnReportReset] reports.Count = " + reports.Count);

                // OrderManager_DeleteView is sent on the dispatcher thread. Wait blocks until it
                // has run, so the views are cleared before any report is resent.
                var task = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        Func.SendMessage(this, MessageType.All, null, "OrderManager_DeleteView");
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                task.Wait();

                // Reports are reread from the highest index down to 0. A report whose fetch does
                // not return 1 is skipped and the loop continues.
                for (int i = reports.Count - 1; i >= 0; i--)
                {
                    string reportID = reports.GetReportID(i);
                    RPTExecutionReport executionReport = new RPTExecutionReport();
                    int ret = TradeAPI.GetReportData(0, reportID, executionReport);
                    if (ret == 1)
                    {
                        string AcctountMask = executionReport.BrokerID + "-" + executionReport.Account;
                        // An ExecType of 13 or 31 for an account missing from Common.accountMap
                        // goes only into list_all_wash_report and is neither cached nor sent.
                        // Every other report is cached and passed to SendMessageToUC2 with false,
                        // ContextIdle priority and 0.
                        if (executionReport.ExecType == 13 || executionReport.ExecType == 31)
                        {
                            if (!Common.accountMap.ContainsKey(AcctountMask))
                            {
                                Common.list_all_wash_report.Add(executionReport);
                                continue;
                            }
                        }
                        Common.reportMap[reportID] = executionReport;
                        SendMessageToUC2(executionReport, false, DispatcherPriority.ContextIdle, 0);
                    }
                    else
                    {
                        //--遇到资料描述不正确时继续取下一笔
                    }
                }

                Func.SystemLogger(LogStatus.Trade, this, "[TradeAPI_OnReportReset] end");

                // The views are recreated and the buy/sell quantities updated only after every
                // report has been sent.
                Func.SendMessage(this, MessageType.All, null, "OrderManager_CreateView");
                Func.SendMessage(this, MessageType.All, null, "OrderManager_UpdateWorkBuySellQty");

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        private void TradeAPI_OnExecTCReport(string ReportID)
        {
        }

        /// <summary>
        /// tb 加载 时 AddBtn
        /// </summary>
        /// <param name="isLast">决定是否刷新订单</param>
        public void AddBtn(ADIAccount acc, bool isGroupAccount, bool isLast)
        {
            // All the work is queued to the dispatcher, so AddBtn returns at once and its
            // exceptions are logged inside the delegate.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    // A hidden control creates and changes no buttons.
                    if (this.Visibility != Visibility.Visible)
                        return;

                    ToggleButton tBtn = null;
                    // The existing button is looked up by its "BrokerID-Account" tag in the group
                    // panel or the account panel. The loop has no break, so the last match wins.
                    if (isGroupAccount)
                    {
                        foreach (ToggleButton tb in wrapPanel_Group.Children)
                        {
                            if (tb.Tag.ToString() == acc.BrokerID + "-" + acc.Account)
                            {
                                tBtn = tb;
                            }
                        }
                    }
                    else
                    {
                        foreach (ToggleButton tb in wrapPanel.Children)
                        {
                            if (tb.Tag.ToString() == acc.BrokerID + "-" + acc.Account)
                            {
                                tBtn = tb;
                            }
                        }
                    }
                    #region 拼接显示账户名文字
                    // A "/" is inserted after each character and the trailing one is dropped. For
                    // example, "SFO" becomes "S/F/O/" and then "S/F/O". An empty AccountType makes
                    // Substring(0, -1) throw, and the catch below logs it.
                    string accountType = Regex.Replace(acc.AccountType, ".{1}", "$0/").Trim();
                    accountType = accountType.Substring(0, accountType.Length - 1);

                    // The letters are replaced in the order S, F, O with their resource texts. The
                    // defaults "Stock", "Future" and "Option" give "Stock/Future/Option" for
                    // "SFO".
                    accountType = accountType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                    accountType = accountType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                    accountType = accountType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());

                    string account = "";
                    // Accounts starting with "1999_" or "1998_" are shown whole. Others are shown
                    // after their first "-", so "X-123" shows "123", and an account without "-" is
                    // shown whole because IndexOf gives -1 and +1 gives 0.
                    if (acc.Account.StartsWith("1999_") || acc.Account.StartsWith("1998_"))
                    {
                        account = acc.Account + " (" + acc.AccountName + ") (" + accountType + ")";
                    }
                    else
                    {
                        account = acc.Account.Substring(acc.Account.IndexOf("-") + 1) + " (" + acc.AccountName + ") (" + accountType + ")";
                    }

                    #endregion

                    // A button is built only when none has this tag, so an existing button keeps
                    // its content, style and handler.
                    if (tBtn == null)
                    {
                        tBtn = new ToggleButton();
                        tBtn.Tag = acc.BrokerID + "-" + acc.Account;
                        tBtn.Click += tBtn_Click;

                        if (isGroupAccount)
                        {
                            // Group buttons show the type text and the raw Account with the red
                            // style.
                            tBtn.Content = string.Format("{0} {1}", accountType, acc.Account); //显示字符
                            tBtn.Style = (Style)Func.GetResource("MyToggleButtonRedStyle");
                        }
                        else
                        {
                            string[] t = acc.Account.Split(new char[] { '-' });//将BrokerID分离出来

                            // An entry in dict_brokerAcc_showName under "BrokerID-Account"
                            // replaces the default text of an account button.
                            if (dict_brokerAcc_showName.ContainsKey(acc.BrokerID + "-" + acc.Account))//如果自定义显示文字集合包含这个BrokerID+账户
                            {
                                //就用自定义的
                                tBtn.Content = dict_brokerAcc_showName[acc.BrokerID + "-" + acc.Account];
                            }
                            else
                            {
                                //否则，按照默认的文字显示
                                tBtn.Content = string.Format("{0} {1} ({2})", accountType, account, acc.AccountName); //显示字符
                            }
                            tBtn.Style = (Style)Func.GetResource("MyToggleButtonStyle");
                        }

                        if (isGroupAccount)
                        {
                            wrapPanel_Group.Children.Add(tBtn);
                        }
                        else
                        {
                            wrapPanel.Children.Add(tBtn);
                        }
                    }

                    // The button is checked when its tag is in either selection list. Neither list
                    // unchecks it here.
                    if (list_select_tag_group.Contains(tBtn.Tag.ToString()))
                    {
                        tBtn.IsChecked = true;
                    }
                    if (list_select_tag.Contains(tBtn.Tag.ToString()))
                    {
                        tBtn.IsChecked = true;
                    }

                    if (!isGroupAccount)
                    {
                        // When a default account is set, it is the only account button left
                        // checked. It is also added to the group's shown accounts, when the group
                        // has a shown list.
                        if (default_BrokerAccount != "")
                        {
                            tBtn.IsChecked = default_BrokerAccount == acc.BrokerID + "-" + acc.Account;
                            if (tBtn.IsChecked == true && Common.dict_groupID_showAcc.ContainsKey(groupID) && !Common.dict_groupID_showAcc[groupID].Contains(default_BrokerAccount))
                            {
                                Common.dict_groupID_showAcc[groupID].Add(default_BrokerAccount);
                                Func.SendMessage(this, MessageType.All, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                        else
                        {
                            // With no default account, the account buttons follow the group
                            // buttons. If no group button is checked, each account is checked
                            // unless its tag is in list_unchecked_account, and a checked account
                            // is added once to the group's shown list. If a group is checked, the
                            // button keeps the state set above.
                            bool someOneChecked = false;
                            foreach (ToggleButton tb in wrapPanel_Group.Children)
                            {
                                if (tb.IsChecked == true)
                                {
                                    someOneChecked = true;
                                    break;
                                }
                            }
                            if (!someOneChecked)
                            {
                                if (list_unchecked_account.Contains(tBtn.Tag.ToString()))
                                {
                                    tBtn.IsChecked = false;
                                }
                                else
                                {
                                    tBtn.IsChecked = true;
                                }

                                if (tBtn.IsChecked == true && Common.dict_groupID_showAcc.ContainsKey(groupID))
                                {
                                    string brokerAccount = acc.BrokerID + "-" + acc.Account;
                                    if (!Common.dict_groupID_showAcc[groupID].Contains(brokerAccount))
                                    {
                                        Common.dict_groupID_showAcc[groupID].Add(brokerAccount);
                                        Func.SendMessage(this, MessageType.All, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                    }
                                }
                            }

                        }
                        // Only the call flagged isLast redraws every view, so adding many buttons
                        // in a row redraws once.
                        if (isLast)
                        {
                            ShowMarginData();
                            ShowReportData();
                            ShowPositionData();
                            ShowExerciseData();
                            ShowClosedPositionData();
                            ShowLockReportData();
                            ShowCombReportData();
                            ShowAutoExerciseData();
                        }
                    }
                    else
                    {
                        // A checked group button makes the group's shown list equal its members.
                        // Entries that are not members are removed and missing members are added.
                        // Common.accountGroupDetail must hold the tag and
                        // Common.dict_groupID_showAcc must hold groupID; a missing key throws and
                        // is logged.
                        if (tBtn.IsChecked == true)
                        {
                            string accountGroup = tBtn.Tag.ToString();
                            List<string> accountDetail = Common.accountGroupDetail[accountGroup];
                            // The list is snapshotted so that Remove can change the real list
                            // during the loop.
                            foreach (string item in Common.dict_groupID_showAcc[groupID].ToList())
                            {
                                bool needDelete = true;
                                foreach (string item2 in accountDetail)
                                {
                                    // Member entries have the form "BrokerID:Account" and are
                                    // compared as "BrokerID-Account". An entry without ':' never
                                    // matches.
                                    string[] items = item2.Split(new char[] { ':' });
                                    if (items.Length > 1)
                                    {
                                        string brokerID = items[0];
                                        string tempAccount = items[1];
                                        string tempAccountMask = brokerID + "-" + tempAccount;
                                        if (item == tempAccountMask)
                                        {
                                            needDelete = false;
                                            break;
                                        }
                                    }
                                }
                                if (needDelete)
                                {
                                    Common.dict_groupID_showAcc[groupID].Remove(item);
                                }
                            }

                            // Each missing member is added and the tooltip message is sent once
                            // per addition.
                            foreach (string accountItem in accountDetail)
                            {
                                string[] items = accountItem.Split(new char[] { ':' });
                                if (items.Length > 1)
                                {
                                    string brokerID = items[0];
                                    string tempAccount = items[1];
                                    string tempAccountMask = brokerID + "-" + tempAccount;

                                    if (!Common.dict_groupID_showAcc[groupID].Contains(tempAccountMask))
                                    {
                                        Common.dict_groupID_showAcc[groupID].Add(tempAccountMask);
                                        Func.SendMessage(this, MessageType.All, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                    }

                                }
                            }
                        }

                        if (isLast)
                        {
                            ShowMarginData();
                            ShowReportData();
                            ShowPositionData();
                            ShowExerciseData();
                            ShowClosedPositionData();
                            ShowLockReportData();
                            ShowCombReportData();
                            ShowAutoExerciseData();
                        }
                    }

                    //check account count
                    if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                    {
                        // The select-all box is hidden when neither panel has a button.
                        checkBox_all.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        checkBox_all.Visibility = Visibility.Visible;
                    }

                    // The select-all box then reflects the account buttons.
                    SetCheckAllStatus();

                    // Sent on every call, whether or not anything changed.
                    Func.SendMessage(this, MessageType.All, null, "OrderManager_MarginDataSumChange");
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// 账户栏的CheckBox_Checked后，checkbox_all的状态
        /// </summary>
        private void SetCheckAllStatus()
        {
            try
            {
                // The box is checked only when no ToggleButton in wrapPanel is unchecked. Group
                // buttons are not looked at, and an empty panel leaves the box checked.
                bool b = true;
                foreach (var itemObj in wrapPanel.Children)
                {
                    ToggleButton tBtn = itemObj as ToggleButton;
                    if (tBtn != null)
                    {
                        // Only IsChecked == false clears the flag, so a null (indeterminate) state
                        // counts as checked.
                        if (tBtn.IsChecked == false)
                        {
                            b = false;
                            break;
                        }
                    }
                }
                checkBox_all.IsChecked = b;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                // Clicking select-all drops the remembered group selection.
                list_select_tag_group.Clear();

                List<ToggleButton> tBtns = new List<ToggleButton>();


                List<string> arr_rlt_remove = new List<string>();//要删除的
                List<string> arr_rlt_add = new List<string>();//要增加的


                // Every account button is set to the box's new state, and each one is collected
                // for the bookkeeping below.
                if (checkBox_all.IsChecked == true)
                {
                    foreach (var itemObj in wrapPanel.Children)
                    {
                        ToggleButton tBtn = itemObj as ToggleButton;
                        if (tBtn != null)
                        {
                            tBtn.IsChecked = true;
                        }
                        tBtns.Add(tBtn);
                    }
                }
                else
                {
                    foreach (var itemObj in wrapPanel.Children)
                    {
                        ToggleButton tBtn = itemObj as ToggleButton;
                        if (tBtn != null)
                        {
                            tBtn.IsChecked = false;
                        }
                        tBtns.Add(tBtn);
                    }
                }

                //在选中或者反选账户的时候计算需要调整的账户
                foreach (ToggleButton tBtn in tBtns)
                {
                    string tag = tBtn.Tag.ToString();//账户ID+账户
                    // Checked tags move into list_select_tag and out of list_unchecked_account;
                    // unchecked tags do the reverse. Each tag stays at most once in each list.
                    if (tBtn.IsChecked == true)
                    {
                        if (!list_select_tag.Contains(tag))
                        {
                            list_select_tag.Add(tag);
                        }
                        if (list_unchecked_account.Contains(tag))
                        {
                            list_unchecked_account.Remove(tag);
                        }
                    }
                    else
                    {
                        if (list_select_tag.Contains(tag))
                        {
                            list_select_tag.Remove(tag);
                        }
                        if (!list_unchecked_account.Contains(tag))
                        {
                            list_unchecked_account.Add(tag);
                        }
                    }
                    List<string> oldList = new List<string>();//反选前之前的账户
                    List<string> newList = new List<string>();//选中后的账户

                    // The dictionary is not changed inside this loop, so every iteration compares
                    // against the shown list from before the click.
                    oldList = Common.dict_groupID_showAcc[groupID].ToList();//input:old

                    #region group unchecked
                    // A tag that names a group unchecks every account button and every other group
                    // button, and records all of them as unchecked.
                    if (Common.accountGroupMap.ContainsKey(tag))//group button unchecked
                    {
                        foreach (ToggleButton item in wrapPanel.Children)//db-account set all padding
                        {
                            item.IsChecked = false;
                            if (!list_unchecked_account.Contains(item.Tag.ToString()))
                            {
                                list_unchecked_account.Add(item.Tag.ToString());
                            }
                        }
                        foreach (ToggleButton item in wrapPanel_Group.Children)//db-account set all padding
                        {
                            if (item != tBtn)
                            {
                                item.IsChecked = false;
                                if (!list_unchecked_account.Contains(item.Tag.ToString()))
                                {
                                    list_unchecked_account.Add(item.Tag.ToString());
                                }
                            }
                        }
                    }
                    #endregion
                    else//db-account set all padding and checked_group set padding
                    {
                        //db-account set all padding
                        foreach (ToggleButton item in wrapPanel_Group.Children)//db-account set all padding
                        {
                            // For an account tag, every group button is unchecked and recorded as
                            // unchecked, so account and group selection never mix.
                            item.IsChecked = false;
                            if (!list_unchecked_account.Contains(item.Tag.ToString()))
                            {
                                list_unchecked_account.Add(item.Tag.ToString());
                            }
                        }
                    }

                    // newList holds the tags of the checked account buttons plus the members of
                    // checked groups, in "BrokerID-Account" form.
                    foreach (ToggleButton item in wrapPanel.Children)
                    {
                        if (item.IsChecked == true)
                        {
                            string accountID = item.Tag.ToString();
                            newList.Add(accountID);
                        }
                    }
                    foreach (ToggleButton item in wrapPanel_Group.Children)
                    {
                        if (item.IsChecked == true)
                        {
                            string accountGroupID = item.Tag.ToString();
                            List<string> accounts = Common.accountGroupDetail[accountGroupID];

                            foreach (string account in accounts)
                            {
                                string[] str = account.Split(new char[] { ':' });
                                if (str.Length > 1)
                                {
                                    string brokerID = str[0];
                                    string acc = str[1];
                                    newList.Add(brokerID + "-" + acc);
                                }
                            }
                        }
                    }

                    // Accounts that are in the old list but not in the new one are collected for
                    // removal, and the reverse for addition, each at most once across all
                    // iterations.
                    foreach (string oldAccount in oldList)
                    {
                        if (!newList.Contains(oldAccount) && !arr_rlt_remove.Contains(oldAccount))
                        {
                            arr_rlt_remove.Add(oldAccount);
                        }
                    }
                    foreach (string newAccount in newList)
                    {
                        if (!oldList.Contains(newAccount) && !arr_rlt_add.Contains(newAccount))
                        {
                            arr_rlt_add.Add(newAccount);
                        }
                    }
                }
                // Removals are applied before additions, once, after every button has been
                // processed.
                foreach (string account in arr_rlt_remove)
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(account))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(account);
                    }
                }
                foreach (string account in arr_rlt_add)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(account))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(account);
                    }
                }

                // All views are redrawn and the header tooltip and margin sum are refreshed once
                // per click.
                ShowMarginData();
                ShowReportData();
                ShowPositionData();
                ShowExerciseData();
                ShowClosedPositionData();
                ShowLockReportData();
                ShowCombReportData();
                ShowAutoExerciseData();
                Func.SendMessage(this, MessageType.All, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                Func.SendMessage(this, MessageType.All, null, "OrderManager_MarginDataSumChange");
            }
            catch (Exception ex)
            {
                // Any failure is logged. Changes already made to the buttons and lists before the
                // failure are kept.
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
