/*
 * Turns account-data callbacks into display records for three report kinds: lock/unlock exercise
 * status, combination orders and closed futures positions. Each handler receives a
 * ThreadPoolObject that carries the data type, the item count and the account key AccMask. It
 * reads each item by index through TradeAPI.GetAccountData and rewrites compact date and time
 * strings, treating times as UTC and showing them in local time. The lock and combination handlers
 * build their list off the UI thread. On the dispatcher they then drop the account's old rows from
 * the shared Common collection and pass each new record on. The closed-position handler replaces
 * the account's rows in Common.closedPositionDatas under a lock, rebuilds the summary and updates
 * the views and the loading list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

using System.Runtime.InteropServices;
using TCTradeWrapperAPILib;

using I4Framework;
using System.Threading;

namespace Order
{
    /// <summary>
    /// Interaction logic for ToggleButtons.xaml
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        #region callback 註冊 非同步庫存/鎖倉/單式委託單回報/組合委託單回報/成交/鎖倉回報  現貨 查詢部位 查詢成交單 查詢委託單 報價 查詢行情

        /// <summary>
        /// Expects a ThreadPoolObject as state; any other object makes the cast throw, the outer
        /// catch logs it and nothing is shown. Items are read by index from 0 to itemCount - 1. A
        /// zero or negative count therefore gives an empty list, and the dispatcher step still
        /// clears the account's old lock rows.
        /// </summary>
        private void HandelLockUnLockData(object state)
        {
            try
            {
                ThreadPoolObject tmp = (ThreadPoolObject)state;
                int dataType = tmp.dataType;
                int count = tmp.itemCount;
                string AccMask = tmp.AccMask;

                // Records are collected here off the UI thread and handed to the dispatcher only
                // after every item has been read.
                List<LockReportData> list_data = new List<LockReportData>();

                for (int i = 0; i < count; i++)
                {
                    // Each item has its own try, so a failing item is logged and skipped while the
                    // remaining items still load.
                    try
                    {
                        ADIExerciseStatus exercise = new ADIExerciseStatus();
                        if (exercise == null)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, "new ADIExerciseStatus failed, exercise is null");
                            continue;
                        }

                        // GetAccountData fills the passed object in place. Only a return of 1
                        // counts as success; any other value is logged with its index and the item
                        // is skipped.
                        int readret = TradeAPI.GetAccountData(dataType, i, AccMask, exercise);
                        if (readret != 1)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, "GetAccountData ret=" + readret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                            continue;
                        }

                        if (exercise == null)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, "GetAccountData ADIExerciseStatus failed, exercise is null AccMask=" + AccMask);
                            continue;
                        }

                        // Fields are read by name as strings, and the code below treats an empty
                        // string as an absent value.
                        string LoginID = exercise.GetItemData("LoginID");
                        string UserName = exercise.GetItemData("UserName");
                        string BrokerID = exercise.GetItemData("BrokerID");
                        string BrokerName = exercise.GetItemData("BrokerName");
                        string Account = exercise.GetItemData("Account");
                        string AccountName = exercise.GetItemData("AccountName");

                        string Symbol = exercise.GetItemData("Symbol");
                        string Volume = exercise.GetItemData("Volume");
                        string OrderID = exercise.GetItemData("OrderID");
                        string ActionType = exercise.GetItemData("ActionType");
                        string ExchangeID = exercise.GetItemData("ExchangeID");
                        string ExchangeInstID = exercise.GetItemData("ExchangeInstID");
                        string InsertDate = exercise.GetItemData("InsertDate");
                        string InsertTime = exercise.GetItemData("InsertTime");
                        string UpdateTime = exercise.GetItemData("UpdateTime");
                        string ExecResult = exercise.GetItemData("ExecResult");
                        string StatusMsg = exercise.GetItemData("StatusMsg");
                        string LockStatus = exercise.GetItemData("LockStatus");

                        // Writes the raw fields of each item to the system log before any of them
                        // are reformatted.
                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, String.Format("LoginID={0} UserName={1} BrokerID={2} BrokerName={3} Account={4} AccountName={5} Symbol={6} Volume={7} OrderID={8} ActionType={9} ExchangeID={10} ExchangeInstID={11} insert_date={12} insert_time={13} update_time={14} ExecResult={15} StatusMsg={16} LockStatus={17}",
                            LoginID, UserName, BrokerID, BrokerName, Account, AccountName,
                            Symbol, Volume, OrderID, ActionType,
                            ExchangeID, ExchangeInstID, InsertDate, InsertTime,
                            UpdateTime, ExecResult, StatusMsg, LockStatus));

                        // Both start empty; the branches below fill them from InsertDate and
                        // InsertTime.
                        string date = "";
                        string time = "";
                        // A colon-free time of at most six characters is read as an HHmmss
                        // integer. For example, 93015 splits into 9, 30 and 15 and becomes
                        // 09:30:15. A value with a colon, or one longer than six characters, is
                        // copied unchanged. A short value that is not an integer leaves time
                        // empty.
                        if (InsertTime != ""
                            && InsertTime.Length <= 6
                            && InsertTime.IndexOf(':') < 0) //新增長度6是因為國外帳號的InsertTime在有些情況下會有00小數點的部份，導致轉換失敗
                        {
                            int itime = 0;
                            if (int.TryParse(InsertTime, out itime))
                            {
                                time = String.Format("{0:00}:{1:00}:{2:00}", itime / 10000 % 100, itime / 100 % 100, itime % 100);
                            }
                        }
                        else
                        {
                            time = InsertTime;
                        }

                        // An eight-or-more-character date without slashes is read as yyyyMMdd and
                        // gets slashes after the year and month; any characters after the eighth
                        // are dropped. An empty date is shown as a dash.
                        if (InsertDate.Length >= 8 && InsertDate.IndexOf('/') < 0)
                        {
                            date = InsertDate.Substring(0, 4) + '/' + InsertDate.Substring(4, 2)
                            + '/' + InsertDate.Substring(6, 2);
                        }
                        else if (InsertDate == "")
                        {
                            date = "-";
                        }
                        else //InsertDate 可能為 04/21/2016 05:32:21 的格式
                        {
                            date = InsertDate;
                        }

                        //軟體端把國外時間由UTC轉換為本機時區
                        if (date != "" && date != "-")
                        {
                            try
                            {
                                // Only a ten-character date, such as the yyyy/MM/dd form built
                                // above, is joined with the time, parsed, marked as UTC and
                                // shifted to local time. The shift can change the date too: a
                                // late-evening UTC time can land on the next local day. Longer
                                // dates that already contain a clock time are left as they are.
                                if (date.Length == 10)
                                {
                                    DateTime utcDateTime_Insert = System.DateTime.SpecifyKind(System.DateTime.Parse(date + " " + time), System.DateTimeKind.Utc);
                                    DateTime localDateTime_Insert = utcDateTime_Insert.ToLocalTime();

                                    date = localDateTime_Insert.ToString("yyyy/MM/dd");
                                    time = localDateTime_Insert.ToString("HH:mm:ss");
                                }

                            }
                            catch (Exception ex)
                            {
                                // A parse failure clears only the time; the date keeps its
                                // unconverted value.
                                time = "";
                            }
                        }
                        else
                        {
                            try
                            {
                                // This branch is reached only when InsertDate was empty, because
                                // every other path leaves a non-empty date. The date stays a dash
                                // and only the time of day is shifted from UTC to local. An empty
                                // or unparseable time ends up as an empty string.
                                date = "-";
                                time = System.DateTime.SpecifyKind(System.DateTime.Parse(time), System.DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                time = "";
                            }
                        }

                        // UpdateTime gets the same HHmmss expansion as InsertTime. Below, it is
                        // parsed without a date, so DateTime.Parse takes today's date and only the
                        // shifted time of day is kept.
                        if (UpdateTime != ""
                            && UpdateTime.Length <= 6
                            && UpdateTime.IndexOf(':') < 0)  //新增長度6是因為國外帳號的UpdateTime在有些情況下會有00小數點的部份，導致轉換失敗
                        {
                            int itime = 0;
                            if (int.TryParse(UpdateTime, out itime))
                            {
                                UpdateTime = String.Format("{0:00}:{1:00}:{2:00}", itime / 10000 % 100, itime / 100 % 100, itime % 100);
                            }
                        }

                        string updatetime = "";
                        if (UpdateTime != "")
                        {
                            try
                            {
                                updatetime = System.DateTime.SpecifyKind(System.DateTime.Parse(UpdateTime), System.DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                // An unparseable update time is shown as empty instead of failing
                                // the whole item.
                                updatetime = "";
                            }
                        }

                        // The converted date, time and update time replace the raw fields; every
                        // other value is passed through as read.
                        LockReportData data = new LockReportData(LoginID, UserName, BrokerID, BrokerName, Account, AccountName,
                            Symbol, Volume, OrderID, ActionType, ExchangeID, ExchangeInstID,
                            date, time, updatetime, ExecResult, StatusMsg, LockStatus);
                        list_data.Add(data);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }


                // The UI-side work is queued at ContextIdle and runs later on the control's
                // dispatcher thread, so Common.lockReportDatas is only changed there. The lambda
                // captures list_data and AccMask.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                         (ThreadStart)(() =>
                         {
                             try
                             {
                                 try
                                 {
                                     // Rows whose BrokerID-Account key equals AccMask are removed,
                                     // so each callback replaces the account's lock rows instead
                                     // of appending to them. Iterating a ToList copy lets Remove
                                     // run without disturbing the enumeration. Because of the
                                     // inner try, a failed removal is logged and the new rows are
                                     // still sent.
                                     foreach (var item in Common.lockReportDatas.Cast<LockReportData>().ToList())
                                     {
                                         if (item.BrokerID + "-" + item.Account == AccMask)
                                         {
                                             Common.lockReportDatas.Remove(item);
                                         }
                                     }

                                 }
                                 catch (Exception err)
                                 {
                                     I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, err.Message + Environment.NewLine + err.StackTrace);
                                 }
                                 foreach (LockReportData data in list_data)
                                 {
                                     // Each new record is passed to SendMessageToLockReport in the
                                     // order it was read.
                                     SendMessageToLockReport(data);
                                 }
                             }
                             catch (Exception err)
                             {
                                 I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, err.Message + Environment.NewLine + err.StackTrace);
                             }
                         }));
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-item loop, such as a bad state cast, and only
                // logs them.
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Follows the same read, convert and replace-on-dispatcher steps as the lock handler, here
        /// for combination-order items and Common.combReportDatas.
        /// </summary>
        private void HandelCombReportData(object state)
        {
            try
            {
                ThreadPoolObject tmp = (ThreadPoolObject)state;
                int dataType = tmp.dataType;
                int count = tmp.itemCount;
                string AccMask = tmp.AccMask;

                List<CombReportData> list_data = new List<CombReportData>();

                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        adiCombinationOrderItem combOrder = new adiCombinationOrderItem();
                        if (combOrder == null)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, "new adiCombinationOrderItem failed, combOrder is null");
                            continue;
                        }

                        // The same success rule applies: only a return of 1 is accepted, and any
                        // other value skips the index.
                        int readret = TradeAPI.GetAccountData(dataType, i, AccMask, combOrder);
                        if (readret != 1)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, "GetAccountData ret=" + readret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                            continue;
                        }

                        if (combOrder == null)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, "GetAccountData adiCombinationOrderItem failed, combOrder is null AccMask=" + AccMask);
                            continue;
                        }

                        string BrokerID = combOrder.GetItemData("BrokerID");
                        string Account = combOrder.GetItemData("Account");
                        string CombSide = combOrder.GetItemData("CombSide");
                        string StatusMsg = combOrder.GetItemData("StatusMsg");
                        string ExecType = combOrder.GetItemData("ExecType");
                        string InsertTime = combOrder.GetItemData("InsertTime");
                        string FilledTime = combOrder.GetItemData("FilledTime");

                        // The group code shown is OptCombCode when present and GroupCode
                        // otherwise. The log line below labels it OptCombCode in both cases.
                        string GroupCode = combOrder.GetItemData("OptCombCode");
                        if (GroupCode == "") //沒有OptCombCode時改用GroupCode
                        {
                            GroupCode = combOrder.GetItemData("GroupCode");
                        }

                        string OrderID = combOrder.GetItemData("OrderID");
                        string FilledID = combOrder.GetItemData("FilledID");
                        string Quantity = combOrder.GetItemData("Quantity");
                        string FilledQuantity = combOrder.GetItemData("FilledQuantity");
                        string Symbol = combOrder.GetItemData("Symbol");
                        string SpreadType = combOrder.GetItemData("SpreadType");
                        string SpreadTypeString = combOrder.GetItemData("SpreadTypeString");

                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, String.Format(
                            "BrokerID={0} Account={1} CombSide={2} StatusMsg={3} ExecType={4} InsertTime={5} FilledTime={6} OptCombCode={7} OrderID={8} FilledID={9} Quantity={10} FilledQuantity={11} Symbol={12} SpreadType={13}",
                            BrokerID, Account, CombSide, StatusMsg, ExecType, InsertTime, FilledTime, GroupCode, OrderID, FilledID, Quantity, FilledQuantity, Symbol, SpreadType));

                        string time;
                        // Unlike the lock handler, there is no length limit here. Any colon-free
                        // integer is split as HHmmss, so 143005 becomes 14:30:05. A value that
                        // does not parse is kept and passed to DateTime.Parse below, which clears
                        // it on failure.
                        if (InsertTime != "" && InsertTime.IndexOf(':') < 0)
                        {
                            int itime = 0;
                            if (int.TryParse(InsertTime, out itime))
                            {
                                InsertTime = String.Format("{0:00}:{1:00}:{2:00}", itime / 10000 % 100, itime / 100 % 100, itime % 100);
                            }
                        }

                        time = "";
                        if (InsertTime != "")
                        {
                            try
                            {
                                // Parsed as a time of day on today's date, marked as UTC and shown
                                // as local HH:mm:ss.
                                time = System.DateTime.SpecifyKind(System.DateTime.Parse(InsertTime), System.DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                time = "";
                            }
                        }

                        // FilledTime gets the same HHmmss expansion and UTC-to-local conversion,
                        // and ends up empty if it cannot be parsed.
                        if (FilledTime != ""
                            && FilledTime.IndexOf(':') < 0)
                        {
                            int ift = 0;
                            if (int.TryParse(FilledTime, out ift))
                            {
                                FilledTime = String.Format("{0:00}:{1:00}:{2:00}", ift / 10000 % 100, ift / 100 % 100, ift % 100);
                            }
                        }

                        string ftime = "";
                        if (FilledTime != "")
                        {
                            try
                            {
                                ftime = System.DateTime.SpecifyKind(System.DateTime.Parse(FilledTime), System.DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                ftime = "";
                            }
                        }

                        // Items without a symbol are dropped only after they have been parsed and
                        // logged. They still appear in the system log but never reach the report.
                        if (Symbol == "")
                        {
                            continue;
                        }

                        CombReportData data = new CombReportData(BrokerID, Account, CombSide, StatusMsg, ExecType,
                            time, ftime, GroupCode, OrderID, FilledID,
                            Quantity, FilledQuantity, Symbol, SpreadType, SpreadTypeString);
                            list_data.Add(data);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    
                }
                

                // As with lock data, the account's old combination rows are cleared on the
                // dispatcher before the new rows are sent. A failed clear still lets the sends
                // run.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                         (ThreadStart)(() =>
                         {
                             try
                             {
                                 try
                                 {
                                     foreach (var item in Common.combReportDatas.Cast<CombReportData>().ToList())
                                     {
                                         if (item.BrokerID + "-" + item.Account == AccMask)
                                         {
                                             Common.combReportDatas.Remove(item);
                                         }
                                     }

                                 }
                                 catch (Exception err)
                                 {
                                     I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, err.Message + Environment.NewLine + err.StackTrace);
                                 }
                                 foreach (var data in list_data)
                                 {
                                     SendMessageToCombReport(data);
                                 }
                             }
                             catch (Exception err)
                             {
                                 I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, err.Message + Environment.NewLine + err.StackTrace);
                             }
                         }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Unlike the other two handlers, this one changes the shared collection directly from the
        /// calling thread, guarding each change with a lock on Common.closedPositionDatas. Each
        /// closed position is split into an open-leg row and a close-leg row. The account's old
        /// rows are cleared before any item is read, so a zero or negative count leaves the account
        /// with no closed-position rows.
        /// </summary>
        private void HandelClosedPositionData(object state)
        {
            try
            {
                ThreadPoolObject tmp = (ThreadPoolObject)state;
                int dataType = tmp.dataType;
                int count = tmp.itemCount;
                string AccMask = tmp.AccMask;

                //先移除該帳號原有的平倉資料
                I4Framework.Func.SendMessage(this, Define.MessageType.Notify, null, DispatcherPriority.Normal, "OrderManager_ClosedPositionData_DeleteView");
                // The DeleteView notice is sent before the account's rows are removed. CreateView
                // is sent only after the new rows and the summary exist.
                lock (Common.closedPositionDatas)
                {
                    foreach (var item in Common.closedPositionDatas.Cast<ClosedPositionData>().ToList())
                    {
                        if (item.BrokerID + "-" + item.Account == AccMask)
                        {
                            Common.closedPositionDatas.Remove(item);
                        }
                    }
                }

                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        // An empty AccMask skips every item, although the removal above has
                        // already run for it.
                        if (AccMask == "") continue;
                        ADIFutureClosedPosition adi = new ADIFutureClosedPosition();
                        int readret = TradeAPI.GetAccountData(dataType, i, AccMask, adi);
                        if (readret != 1)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, "GetAccountData ret=" + readret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                            continue;
                        }

                        string Account = adi.Account;
                        string AccountName = adi.AccountName;
                        string BrokerID = adi.BrokerID;
                        string BrokerName = adi.BrokerName;

                        // Money fields arrive as integers scaled by 10^10, so 25000000000000
                        // becomes 2500. long.MinValue is not scaled and is carried over as that
                        // same number in decimal form; the same rule applies to the fee and tax
                        // lines.
                        decimal closeProfitByDate = adi.CloseProfitByDate == long.MinValue ? long.MinValue : (decimal)adi.CloseProfitByDate / 10000000000;
                        decimal closeProfitByTrade = adi.CloseProfitByTrade == long.MinValue ? long.MinValue : (decimal)adi.CloseProfitByTrade / 10000000000;
                        decimal fee = adi.Fee == long.MinValue ? long.MinValue : (decimal)adi.Fee / 10000000000;
                        string orderID = adi.OrderID;
                        string orgOrderID = adi.OrgOrderID;
                        int side = adi.Side;
                        string symbol = adi.Symbol;
                        decimal tax = adi.Tax == long.MinValue ? long.MinValue : (decimal)adi.Tax / 10000000000;
                        int closeQuantity = adi.CloseQuantity;
                        string tradeDay = adi.TradingDay.ToString();
                        // Instrument info is looked up by symbol to get the SetPRIADJ value copied
                        // to both rows. Any exception here falls into the per-item catch and the
                        // item is skipped.
                        string setpriadj = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                        string exchange = adi.Exchange;

                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this,
                            "ACCOUNT_DATA_TYPE_FUTURE_CLOSED Account=" + Account + " BrokerID=" + BrokerID + " Symbol=" + symbol + " OpenPrice=" + adi.OpenPrice + " ClosePrice=" + adi.ClosePrice + " CloseQuantity=" + adi.CloseQuantity + " Side=" + adi.Side);

                        string openDate = adi.OpenDate.ToString();

                        // OpenDate is formatted as yyyy/MM/dd only when it is positive and has at
                        // least eight digits. Zero or negative gives an empty date, and a shorter
                        // positive value stays unformatted.
                        if (adi.OpenDate > 0)
                        {
                            try
                            {
                                if (openDate.Length >= 8)
                                {
                                    openDate = openDate.Substring(0, 4) + '/' + openDate.Substring(4, 2) + '/' + openDate.Substring(6, 2);
                                }
                            }
                            catch (Exception ex)
                            {
                                openDate = "";
                            }
                        }
                        else
                        {
                            openDate = "";
                        }

                        // TradingDay gets the same yyyyMMdd to yyyy/MM/dd conversion and is left
                        // as it is when shorter than eight characters.
                        if (tradeDay.Length >= 8)
                        {
                            tradeDay = tradeDay.Substring(0, 4) + '/' + tradeDay.Substring(4, 2) + '/' + tradeDay.Substring(6, 2);
                        }

                        // Both rows of a pair share one local timestamp to the millisecond. The
                        // suffix " 0" marks the open leg and " 1" marks the close leg.
                        string index = (DateTime.Now).ToString("yyyy/MM/dd HH:mm:ss.fff");

                        // data1 is the close leg. It carries the close price, both profits, fee
                        // and tax, is dated by the trading day, and has OpenPrice set to
                        // long.MinValue like the unused fields of the open leg.
                        ClosedPositionData data1 = new ClosedPositionData();
                        data1.Account = Account;
                        data1.AccountName = AccountName;
                        data1.BrokerID = BrokerID;
                        data1.BrokerName = BrokerName;
                        data1.ClosePrice = adi.ClosePrice;
                        data1.CloseProfitByDate = closeProfitByDate;
                        data1.CloseProfitByTrade = closeProfitByTrade;
                        data1.CloseVolume = closeQuantity;

                        data1.Fee = fee;
                        data1.OpenPrice = long.MinValue;
                        data1.OrderID = orderID;
                        data1.OrgOrderID = orgOrderID;
                        data1.Side = side;
                        data1.Symbol = symbol;
                        data1.Tax = tax;
                        data1.TransactDate = tradeDay;
                        data1.Index = index + " 1";

                        data1.SetPRIADJ = setpriadj;
                        data1.Exchange = exchange;

                        // The close price goes into the long or short average column according to
                        // Side; a side other than 1 or 2 fills neither column.
                        if (side == 1)
                        {
                            data1.LongAvgPrice = adi.ClosePrice;
                        }
                        else if (side == 2)
                        {
                            data1.ShortAvgPrice = adi.ClosePrice;
                        }

                        // Colour codes are 0 for zero profit, 1 for positive and 2 for negative. A
                        // long.MinValue placeholder is negative, so it also maps to 2.
                        int ret1 = 0;
                        if (closeProfitByDate == 0)
                        {
                            ret1 = 0;
                        }
                        else if (closeProfitByDate > 0)
                        {
                            ret1 = 1;
                        }
                        else if (closeProfitByDate < 0)
                        {
                            ret1 = 2;
                        }

                        data1.ColorCloseProfitByDate = ret1;

                        // Profit by trade uses the same three-way colour code.
                        int ret2 = 0;
                        if (closeProfitByTrade == 0)
                        {
                            ret2 = 0;
                        }
                        else if (closeProfitByTrade > 0)
                        {
                            ret2 = 1;
                        }
                        else if (closeProfitByTrade < 0)
                        {
                            ret2 = 2;
                        }

                        data1.ColorCloseProfitByTrade = ret2;

                        // data2 is the open leg. It carries the open price and the opening date,
                        // and its side is flipped: 1 becomes 2, and any other side becomes 1. The
                        // close price, profit, fee and tax columns are set to long.MinValue.
                        ClosedPositionData data2 = new ClosedPositionData();
                        data2.Account = Account;
                        data2.AccountName = AccountName;
                        data2.BrokerID = BrokerID;
                        data2.BrokerName = BrokerName;
                        data2.ClosePrice = long.MinValue;
                        data2.CloseProfitByDate = long.MinValue;
                        data2.CloseProfitByTrade = long.MinValue;
                        data2.CloseVolume = closeQuantity; 
                        data2.Fee = long.MinValue;
                        data2.OpenPrice = adi.OpenPrice;
                        data2.OrderID = orderID;
                        data2.OrgOrderID = orgOrderID;
                        data2.Side = side == 1 ? 2 : 1;
                        data2.Symbol = symbol;
                        data2.Tax = long.MinValue;
                        data2.TransactDate = openDate;
                        data2.Index = index + " 0";
                        data2.SetPRIADJ = setpriadj;
                        data2.Exchange = exchange;

                        // The open price goes into the average-price column that matches the
                        // flipped side.
                        if (data2.Side == 1)
                        {
                            data2.LongAvgPrice = adi.OpenPrice;
                        }
                        else if (data2.Side == 2)
                        {
                            data2.ShortAvgPrice = adi.OpenPrice;
                        }

                        // Both rows are added inside one lock, with the open leg first and the
                        // close leg second.
                        lock (Common.closedPositionDatas)
                        {
                            Common.closedPositionDatas.Add(data2);
                            Common.closedPositionDatas.Add(data1);
                        }
                    }

                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                // After the loop, the account's summary is rebuilt and the views are told to
                // refresh and recreate. This happens even when the count is zero or negative.
                CreateClosedPositionSummary(AccMask);
                I4Framework.Func.SendMessage(this, Define.MessageType.Notify, null, "OrderManager_RefreshClosedPositionData");
                I4Framework.Func.SendMessage(this, Define.MessageType.Notify, null, DispatcherPriority.ContextIdle, "OrderManager_ClosedPositionData_CreateView");

                // A non-negative count means the query was answered: the account leaves
                // list_showLoading_closedPosition, and ReloadOK is sent once that list is empty.
                // Two specific negative codes instead show a failure or not-supported message, but
                // only if the account was still waiting. Any other negative count changes nothing
                // here.
                if (count >= 0)
                {
                    if (list_showLoading_closedPosition.Contains(AccMask))
                    {
                        list_showLoading_closedPosition.Remove(AccMask);
                    }
                    if (list_showLoading_closedPosition.Count == 0)
                    {
                        I4Framework.Func.SendMessage(this, Define.MessageType.Notify, null, "OrderManager_ClosedPositionReloadOK");
                    }
                }
                else if(count == (int)Define.CallbackCount.NEG_ACCOUNT_STATUS_SERVER_RESPONSE_DATA_ERROR_OR_BROKER_NO_SUPPORT)
                {
                    if (list_showLoading_closedPosition.Contains(AccMask))
                    {
                        list_showLoading_closedPosition.Remove(AccMask);
                        I4Framework.Func.SendMessage(this, Define.MessageType.Notify, (int)Define.ShowMsg.showQryClosedPositionFailWindow, "OrderManager_ShowQueryClosedPositionFailMsgWindow");
                    }
                }
                else if (count == (int)Define.CallbackCount.NEG_ACCOUNT_STATUS_SERVER_NO_SUPPORT)
                {
                    if (list_showLoading_closedPosition.Contains(AccMask))
                    {
                        list_showLoading_closedPosition.Remove(AccMask);
                        // The not-supported message carries its code and the account key, joined
                        // by a comma.
                        I4Framework.Func.SendMessage(this, Define.MessageType.Notify, (int)Define.ShowMsg.showQryClosedPositionNotSupportWindow + "," + AccMask , "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-item loop, such as a bad state cast or a failed
                // removal, and only logs them.
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
