/*
 * Keeps the shared account-scoped collections in Common in step with the current set of accounts,
 * and turns account-data callbacks from the trade API into report rows. Accounts are identified
 * throughout by a key built as BrokerID, a dash and Account, which is how Common.accountMap is
 * keyed. mCleanAccounts drops data for accounts no longer in that map, and mSendWashReport replays
 * stored wash reports to another view. AccountDataComplete pulls itemCount items one by one by
 * index from TradeAPI.GetAccountData, converts their raw fields, and then replaces the old rows of
 * that same account. Exercise-status and combination-order rows are swapped in on the UI
 * dispatcher, while closed-position rows are rebuilt directly under a lock and followed by view
 * messages; failures are caught and logged or turned into empty fields, never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Removes data for accounts whose key is no longer in Common.accountMap. Each collection
        /// is snapshotted with ToList before the loop, so removing from the live collection does
        /// not break the enumeration. Most lists are pruned at once on the calling thread. Margin
        /// rows are removed later through the dispatcher, and the two dictionaries keyed by
        /// composite strings are pruned by substring match instead of exact lookup. An exception
        /// stops all remaining steps and is only logged.
        /// </summary>
        private void mCleanAccounts()
        {
            try
            {
                // Exact-key rule: a row with BrokerID "B1" and Account "123" is kept only while
                // accountMap contains the key "B1-123".
                foreach (PositionData positionData in Common.positionDatas.ToList())
                {

                    if (!Common.accountMap.ContainsKey(positionData.BrokerID + "-" + positionData.Account))
                    {
                        // Only this list is changed under a lock on itself; the lists pruned below
                        // are changed without locking.
                        lock (Common.positionDatas)
                        {
                            Common.positionDatas.Remove(positionData);
                        }
                    }
                }

                // The second position list, the exercise list and, further down, the comb and lock
                // report lists use the same exact-key rule as the first.
                foreach (PositionData positionData2 in Common.positionDatas2.ToList())
                {

                    if (!Common.accountMap.ContainsKey(positionData2.BrokerID + "-" + positionData2.Account))
                    {
                        Common.positionDatas2.Remove(positionData2);
                    }
                }

                foreach (ExerciseData exerciseData in Common.exerciseDatas.ToList())
                {

                    if (!Common.accountMap.ContainsKey(exerciseData.BrokerID + "-" + exerciseData.Account))
                    {
                        Common.exerciseDatas.Remove(exerciseData);
                    }
                }

                // Margin rows are not removed here. Each removal is queued to the dispatcher at
                // ContextIdle priority, so Common.RemoveMarginData runs later on the UI thread,
                // after this method has already moved on to the steps below. Each queued lambda
                // captures its own marginData from the loop variable.
                foreach (MarginData marginData in Common.marginDatas.Cast<MarginData>().ToList())
                {
                    if (!Common.accountMap.ContainsKey(marginData.BrokerID + "-" + marginData.Account))
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            Common.RemoveMarginData(marginData);
                        }));
                    }
                }

                // With no accounts left, the margin dictionary is emptied outright. The key-by-key
                // loop below would drop every key anyway, since no mask could match.
                if (Common.accountMap.Count <= 0)
                {
                    Common.dict_marginData.Clear();
                }

                // Margin dictionary keys are not looked up exactly. A key survives if it contains
                // any current account key followed by a dash, anywhere in the string. For example,
                // with "B1-123" in accountMap, the key "B1-123-X" is kept.
                foreach (string key in Common.dict_marginData.Keys.ToList())
                {
                    bool bDel = true;
                    foreach (string AccMask in Common.accountMap.Keys.ToList())
                    {
                        if (key.Contains(AccMask + "-"))
                        {
                            bDel = false;
                            break;
                        }

                    }

                    if (bDel == true)
                    {
                        MarginData marginData3;
                        // The removed value is discarded; a key that is already gone leaves the
                        // dictionary unchanged.
                        Common.dict_marginData.TryRemove(key, out marginData3);
                    }

                }

                foreach (ClosedPositionData closedPositionData in Common.closedPositionSummary.ToList())
                {
                    if (!Common.accountMap.ContainsKey(closedPositionData.BrokerID + "-" + closedPositionData.Account))
                    {
                        Common.closedPositionSummary.Remove(closedPositionData);
                    }
                }

                // Summary keys use a looser test than the margin keys: the account key only has to
                // appear somewhere in the summary key, with no trailing dash required, for the
                // entry to be kept.
                foreach (string key in Common.dic_closedPositionSummary.Keys.ToList())
                {
                    bool bDel = true;
                    foreach (string AccMask in Common.accountMap.Keys.ToList())
                    {
                        if (key.Contains(AccMask))
                        {
                            bDel = false;
                            break;
                        }
                    }

                    if (bDel == true)
                    {
                        Common.dic_closedPositionSummary.Remove(key);
                    }
                }

                foreach (CombReportData combReportData in Common.combReportDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(combReportData.BrokerID + "-" + combReportData.Account))
                    {
                        Common.combReportDatas.Remove(combReportData);
                    }
                }

                foreach (LockReportData lockReportData in Common.lockReportDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(lockReportData.BrokerID + "-" + lockReportData.Account))
                    {
                        Common.lockReportDatas.Remove(lockReportData);
                    }
                }

                // Cover-quantity rows already carry the combined account key in BrokerAccount, so
                // it is looked up directly instead of being built from two fields.
                foreach (CoverQtyData coverQtyMata in Common.coverQtyDatas.ToList())
                {
                    if (!Common.accountMap.ContainsKey(coverQtyMata.BrokerAccount))
                    {
                        Common.coverQtyDatas.Remove(coverQtyMata);
                    }
                }

                // LockReport.self is only touched when it is set. Its cached query results are
                // keyed by account key and pruned the same way, and SetCoverQtyData is called
                // after the pruning so it works from the reduced data.
                if (LockReport.self != null)
                {
                    foreach (string acnt in LockReport.self.dict_queryCoverQtyResult.Keys.ToList())
                    {
                        if (!Common.accountMap.ContainsKey(acnt))
                        {
                            LockReport.self.dict_queryCoverQtyResult.Remove(acnt);
                        }
                    }

                    LockReport.self.SetCoverQtyData();
                }


            }
            catch (Exception ex)
            {
                // Logging the message and stack trace is the only handling; anything pruned before
                // the exception stays pruned.
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// Passes every stored wash execution report in Common.list_all_wash_report to
        /// SendMessageToUC2, each with false as the second argument and ContextIdle priority. An
        /// exception from any send is logged and ends the loop, so reports after it are not sent.
        /// </summary>
        private void mSendWashReport()
        {
            try
            {
                foreach (TCTradeWrapperAPILib.RPTExecutionReport rPTExecutionReport in Common.list_all_wash_report)
                {
                    SendMessageToUC2(rPTExecutionReport, false, DispatcherPriority.ContextIdle);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles completion of an account-data download. The event supplies broker, account, data
        /// type and item count, and the handler rebuilds the account key used both for the API
        /// fetch and for the row replacement. Only three data types have a case in the switch; any
        /// other type does nothing. Items are fetched by index from 0 to itemCount-1, so a zero or
        /// negative count fetches nothing. For closed positions, the negative counts -200 and -300
        /// are also checked after the loop.
        /// </summary>
        private void AccountDataComplete(object sender, AccountDataEventArgs e)
        {
            string AccMask = "";
            int dataType = 0;
            int itemCount = 0;
            try
            {
                // This is the same dash-joined form that mCleanAccounts checks against
                // Common.accountMap, so AccMask names one account in both methods.
                AccMask = String.Format("{0}-{1}", e.BrokerID, e.Account);
                dataType = e.DataType;
                itemCount = e.ItemCount;

                switch (e.DataType)
                {
                    // Exercise-status items are collected into a local list on the calling thread.
                    // The list is handed to the UI thread only after the whole batch is built, so
                    // the replacement there always works on a complete batch.
                    case I4Framework.Define.ACCOUNT_DATA_TYPE_EXERCISE_STATUS:
                        {
                            List<LockReportData> list_data = new List<LockReportData>();
                            List<string> del_accMask = new List<string>();
                            for (int i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    // A fresh item object is created for each index and filled in
                                    // by GetAccountData.
                                    var adiClosedItem = new TCTradeWrapperAPILib.ADIExerciseStatus(); ;

                                    if (adiClosedItem == null)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "new ADIExerciseStatus failed, exercise is null" });
                                        continue;
                                    }

                                    // A return of 1 counts as success. Any other value is logged
                                    // with the type, key and index, and only that index is
                                    // skipped.
                                    int ret = TradeAPI.GetAccountData(dataType, i, AccMask, adiClosedItem);
                                    if (ret != 1)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "GetAccountData ret=" + ret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i });
                                        continue;
                                    }
                                    if (adiClosedItem == null)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "GetAccountData ADIExerciseStatus failed, exercise is null AccMask=" + AccMask });
                                        continue;
                                    }

                                    // Every field comes back as a string by name. Times and the
                                    // date are normalized below, and the other fields go into the
                                    // row as read.
                                    string LoginID = adiClosedItem.GetItemData("LoginID");
                                    string UserName = adiClosedItem.GetItemData("UserName");
                                    string BrokerID = adiClosedItem.GetItemData("BrokerID");
                                    string BrokerName = adiClosedItem.GetItemData("BrokerName");
                                    string Account = adiClosedItem.GetItemData("Account");
                                    string AccountName = adiClosedItem.GetItemData("AccountName");
                                    string Symbol = adiClosedItem.GetItemData("Symbol");
                                    string Volume = adiClosedItem.GetItemData("Volume");
                                    string OrderID = adiClosedItem.GetItemData("OrderID");
                                    string ActionType = adiClosedItem.GetItemData("ActionType");
                                    string ExchangeID = adiClosedItem.GetItemData("ExchangeID");
                                    string ExchangeInstID = adiClosedItem.GetItemData("ExchangeInstID");
                                    string insert_date = adiClosedItem.GetItemData("InsertDate");
                                    string insert_time = adiClosedItem.GetItemData("InsertTime");
                                    string update_time = adiClosedItem.GetItemData("UpdateTime");
                                    string ExecResult = adiClosedItem.GetItemData("ExecResult");
                                    string StatusMsg = adiClosedItem.GetItemData("StatusMsg");
                                    string LockStatus = adiClosedItem.GetItemData("LockStatus");

                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { String.Format("LoginID={0} UserName={1} BrokerID={2} BrokerName={3} Account={4} AccountName={5} Symbol={6} Volume={7} OrderID={8} ActionType={9} ExchangeID={10} ExchangeInstID={11} insert_date={12} insert_time={13} update_time={14} ExecResult={15} StatusMsg={16} LockStatus={17}"
                                    , LoginID, UserName, BrokerID, BrokerName, Account, AccountName, Symbol, Volume, OrderID, ActionType, ExchangeID, ExchangeInstID, insert_date, insert_time, update_time, ExecResult, StatusMsg, LockStatus)});

                                    string f_insert_date = "";
                                    string f_insert_time = "";
                                    // Insert times may arrive as bare digits. A non-empty value of
                                    // at most six characters with no colon is parsed as an integer
                                    // HHMMSS and split by division. For 93015, hours are
                                    // 93015/10000 = 9, minutes are (93015/100)%100 = 30 and
                                    // seconds are 15, giving "09:30:15". If the digits do not
                                    // parse, f_insert_time stays empty. Longer values, values with
                                    // colons and the empty string are copied as they are.
                                    if (insert_time != "" && insert_time.Length <= 6 && insert_time.IndexOf(':') < 0)
                                    {
                                        int f_insert_time2 = 0;
                                        if (int.TryParse(insert_time, out f_insert_time2))
                                        {
                                            f_insert_time = String.Format("{0:00}:{1:00}:{2:00}", (f_insert_time2 / 10000) % 100, (f_insert_time2 / 100) % 100, (f_insert_time2) % 100);
                                        }
                                    }
                                    else
                                    {
                                        f_insert_time = insert_time;
                                    }
                                    // A date of eight or more characters is read as yyyyMMdd and
                                    // cut into "yyyy/MM/dd", ignoring anything past the eighth
                                    // character. An empty date becomes the placeholder "-", and
                                    // other short values pass through unchanged.
                                    if (insert_date.Length >= 8)
                                    {
                                        f_insert_date = insert_date.Substring(0, 4) + "/" + insert_date.Substring(4, 2) + "/" + insert_date.Substring(6, 2);
                                    }
                                    else if (insert_date == "")
                                    {
                                        f_insert_date = "-";
                                    }
                                    else
                                    {
                                        f_insert_date = insert_date;
                                    }
                                    // With a real date, the date and time are parsed together,
                                    // marked as UTC and converted to local time. Both parts are
                                    // rewritten from the result, so the local date can differ from
                                    // the received one near midnight. Only a ten-character date,
                                    // the length produced above, is converted; other lengths keep
                                    // the raw date and time.
                                    if (f_insert_date != "" && f_insert_date != "-")
                                    {
                                        try
                                        {
                                            if (f_insert_date.Length == 10)//yyyy/MM/dd
                                            {
                                                //LocalTime(date + " " + time) UTCtime
                                                DateTime dt = DateTime.SpecifyKind(DateTime.Parse(f_insert_date + " " + f_insert_time), DateTimeKind.Utc);
                                                DateTime lt = dt.ToLocalTime();
                                                f_insert_date = lt.ToString("yyyy/MM/dd");
                                                f_insert_time = lt.ToString("HH:mm:ss");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // If parsing fails, only the time is cleared; the
                                            // formatted date is kept.
                                            f_insert_time = "";
                                        }
                                    }
                                    else
                                    {
                                        // Without a date, the time alone is parsed, so
                                        // DateTime.Parse supplies the current date, and only the
                                        // converted local time of day is kept. An empty time makes
                                        // Parse throw and ends up as an empty string.
                                        try
                                        {
                                            // date-"", time-"09:41:42.722" or "" , UTCtime
                                            f_insert_date = "-";
                                            f_insert_time = DateTime.SpecifyKind(DateTime.Parse(f_insert_time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                        }
                                        catch (Exception ex)
                                        {
                                            f_insert_time = "";
                                        }
                                    }
                                    string f_update_time = "";
                                    // The update time gets the same HHMMSS expansion, but the
                                    // result overwrites update_time itself. If the digits do not
                                    // parse, the raw value stays and is handed to DateTime.Parse
                                    // below.
                                    if (update_time != "" && update_time.Length <= 6 && update_time.IndexOf(':') < 0)
                                    {
                                        int f_update_time2 = 0;
                                        if (int.TryParse(update_time, out f_update_time2))
                                        {
                                            update_time = String.Format("{0:00}:{1:00}:{2:00}", (f_update_time2 / 10000) % 100, (f_update_time2 / 100) % 100, (f_update_time2) % 100);
                                        }
                                    }

                                    // The update time has no date, so it is converted as a time of
                                    // day on the current date and kept as local HH:mm:ss. A parse
                                    // failure leaves it empty.
                                    if (update_time != "")
                                    {
                                        try
                                        {
                                            f_update_time = DateTime.SpecifyKind(DateTime.Parse(update_time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                        }
                                        catch (Exception ex)
                                        {
                                            f_update_time = "";
                                        }
                                    }

                                    LockReportData lockReportData = new LockReportData(LoginID, UserName, BrokerID, BrokerName, Account, AccountName, Symbol, Volume, OrderID, ActionType, ExchangeID, ExchangeInstID, f_insert_date, f_insert_time, f_update_time, ExecResult, StatusMsg, LockStatus);

                                    list_data.Add(lockReportData);

                                }
                                catch (Exception ex)
                                {
                                    // An exception from one item is logged and only that item is
                                    // lost; the loop continues with the next index.
                                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }

                            // The replacement is queued on the UI dispatcher at ContextIdle
                            // priority rather than run inline. It first removes every existing
                            // lock-report row of this account, then sends each new row through
                            // SendMessageToLockReport. The account's rows are therefore replaced
                            // as a whole, not merged. The lambda captures AccMask and list_data,
                            // which belong to this call only.
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    // The removal has its own try, so a failure while removing old
                                    // rows is logged and the new rows are still sent.
                                    try
                                    {
                                        foreach (LockReportData lockReportData in Common.lockReportDatas.Cast<LockReportData>().ToList())
                                        {
                                            if ((lockReportData.BrokerID + "-" + lockReportData.Account) == AccMask)
                                            {

                                                Common.lockReportDatas.Remove(lockReportData);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }


                                    foreach (LockReportData lockReportData in list_data)
                                    {
                                        SendMessageToLockReport(lockReportData);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }));
                        }
                        break;

                    // Combination-order items follow the same fetch, convert and replace pattern
                    // as exercise status, with their own field set and time handling.
                    case I4Framework.Define.ACCOUNT_DATA_TYPE_COMBINATIONORDER:
                        {
                            List<CombReportData> list_data = new List<CombReportData>();
                            List<string> del_accMask = new List<string>();
                            for (int i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    var adiClosedItem = new TCTradeWrapperAPILib.adiCombinationOrderItem(); ;
                                    if (adiClosedItem == null)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "new adiCombinationOrderItem failed, combOrder is null" });
                                        continue;
                                    }

                                    int ret = TradeAPI.GetAccountData(dataType, i, AccMask, adiClosedItem);
                                    if (ret != 1)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "GetAccountData ret=" + ret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i });
                                        continue;
                                    }
                                    if (adiClosedItem == null)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "GetAccountData adiCombinationOrderItem failed, combOrder is null AccMask=" + AccMask });
                                        continue;
                                    }

                                    string BrokerID = adiClosedItem.GetItemData("BrokerID");
                                    string Account = adiClosedItem.GetItemData("Account");
                                    string CombSide = adiClosedItem.GetItemData("CombSide");
                                    string StatusMsg = adiClosedItem.GetItemData("StatusMsg");
                                    string ExecType = adiClosedItem.GetItemData("ExecType");
                                    string InsertTime = adiClosedItem.GetItemData("InsertTime");
                                    string FilledTime = adiClosedItem.GetItemData("FilledTime");

                                    // When OptCombCode is empty, GroupCode is used in its place,
                                    // so the code column is filled from whichever of the two the
                                    // item supplies.
                                    string OptCombCode = adiClosedItem.GetItemData("OptCombCode");
                                    if (OptCombCode == "")
                                    {
                                        OptCombCode = adiClosedItem.GetItemData("GroupCode");
                                    }
                                    
                                    string OrderID = adiClosedItem.GetItemData("OrderID");
                                    string FilledID = adiClosedItem.GetItemData("FilledID");
                                    string Quantity = adiClosedItem.GetItemData("Quantity");
                                    string FilledQuantity = adiClosedItem.GetItemData("FilledQuantity");
                                    string Symbol = adiClosedItem.GetItemData("Symbol");
                                    string SpreadType = adiClosedItem.GetItemData("SpreadType");
                                    string SpreadTypeString = adiClosedItem.GetItemData("SpreadTypeString");

                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { String.Format("BrokerID={0} Account={1} CombSide={2} StatusMsg={3} ExecType={4} InsertTime={5} FilledTime={6} OptCombCode={7} OrderID={8} FilledID={9} Quantity={10} FilledQuantity={11} Symbol={12} SpreadType={13}"
                                    , BrokerID, Account, CombSide, StatusMsg, ExecType, InsertTime, FilledTime, OptCombCode, OrderID, FilledID, Quantity, FilledQuantity, Symbol, SpreadType) });

                                    // Unlike the exercise case, there is no length limit: any
                                    // non-empty insert time without a colon that parses as an
                                    // integer is expanded as HHMMSS, so 140501 becomes "14:05:01".
                                    // The %100 keeps each part to two digits, so a seven-digit
                                    // 1234567 gives "23:45:67", which then fails DateTime.Parse
                                    // and yields an empty time.
                                    if (InsertTime != "" && InsertTime.IndexOf(':') < 0)
                                    {
                                        int _insertTime = 0;
                                        if (int.TryParse(InsertTime, out _insertTime))
                                        {
                                            InsertTime = String.Format("{0:00}:{1:00}:{2:00}", (_insertTime / 10000) % 100, (_insertTime / 100) % 100, (_insertTime) % 100);
                                        }
                                    }

                                    string f_insert_time = "";
                                    if (InsertTime != "")
                                    {
                                        try
                                        {
                                            // Parsed as a time of day on the current date, treated
                                            // as UTC and reformatted as local HH:mm:ss.
                                            f_insert_time = DateTime.SpecifyKind(DateTime.Parse(InsertTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                        }
                                        catch (Exception ex)
                                        {
                                            f_insert_time = "";
                                        }
                                    }

                                    // FilledTime goes through the same expansion and conversion as
                                    // InsertTime.
                                    if (FilledTime != "" && FilledTime.IndexOf(':') < 0)
                                    {
                                        int _filledTime = 0;
                                        if (int.TryParse(FilledTime, out _filledTime))
                                        {
                                            FilledTime = String.Format("{0:00}:{1:00}:{2:00}", (_filledTime / 10000) % 100, (_filledTime / 100) % 100, (_filledTime) % 100);
                                        }
                                    }

                                    string f_filled_time = "";
                                    if (FilledTime != "")
                                    {
                                        try
                                        {
                                            f_filled_time = DateTime.SpecifyKind(DateTime.Parse(FilledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                        }
                                        catch (Exception ex)
                                        {
                                            f_filled_time = "";
                                        }
                                    }

                                    // An item without a symbol is dropped after its fields have
                                    // been read and logged. It appears in the debug log but not in
                                    // the report.
                                    if (Symbol == "")
                                    {
                                        continue;
                                    }

                                    CombReportData combReportData = new CombReportData(BrokerID, Account, CombSide, StatusMsg, ExecType, f_insert_time, f_filled_time, OptCombCode, OrderID, FilledID, Quantity, FilledQuantity, Symbol, SpreadType, SpreadTypeString);

                                    list_data.Add(combReportData);

                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }

                            // This is the same queued replacement as for exercise status. Existing
                            // comb-report rows of this account are removed on the UI thread, then
                            // each new row goes to SendMessageToCombReport.
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    try
                                    {
                                        foreach (CombReportData combReportData in Common.combReportDatas.Cast<CombReportData>().ToList())
                                        {
                                            if ((combReportData.BrokerID + "-" + combReportData.Account) == AccMask)
                                            {

                                                Common.combReportDatas.Remove(combReportData);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }


                                    foreach (CombReportData combReportData in list_data)
                                    {
                                        SendMessageToCombReport(combReportData);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }));
                        }
                        break;

                    // Closed positions are rebuilt directly in Common.closedPositionDatas rather
                    // than through the dispatcher. The views are first told to drop their
                    // closed-position view. Then every null row and every row of this account is
                    // removed under the list lock. This happens even when itemCount is zero or
                    // negative, so an empty or failed query still leaves the account with no
                    // closed rows.
                    case ACCOUNT_DATA_TYPE_FUTURE_CLOSED:
                        {
                            Func.SendMessage(this, MessageType.ALLWIN, null, DispatcherPriority.Normal, "OrderManager_ClosedPositionData_DeleteView");
                            lock (Common.closedPositionDatas)
                            {
                                if (Common.closedPositionDatas != null)
                                {
                                    // Null rows are purged during this walk, whichever account
                                    // triggered it.
                                    foreach (ClosedPositionData data in Common.closedPositionDatas.Cast<ClosedPositionData>().ToList())
                                    {
                                        if (data == null)
                                        {
                                            Common.closedPositionDatas.Remove(data);
                                        }
                                        else
                                        {
                                            if ((data.BrokerID + "-" + data.Account) == AccMask)
                                            {
                                                Common.closedPositionDatas.Remove(data);
                                            }
                                        }
                                    }
                                }
                            }
                            for (int i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    // With an empty key, every index is skipped and nothing is
                                    // fetched.
                                    if (AccMask == "")
                                    {
                                        continue;
                                    }

                                    // Unlike the other two types, this item exposes typed
                                    // properties, so no string lookups by field name are needed.
                                    var adiClosedItem = new TCTradeWrapperAPILib.ADIFutureClosedPosition();
                                    int ret = TradeAPI.GetAccountData(dataType, i, AccMask, adiClosedItem);
                                    if (ret != 1)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "GetAccountData ret=" + ret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i });
                                        continue;
                                    }

                                    string Account = adiClosedItem.Account;
                                    string AccountName = adiClosedItem.AccountName;
                                    string BrokerID = adiClosedItem.BrokerID;
                                    string BrokerName = adiClosedItem.BrokerName;

                                    // Money fields arrive as scaled integers. A raw long.MinValue
                                    // is kept unchanged, as the same no-value marker this method
                                    // assigns to unused fields below. Any other value is divided
                                    // by 10^10, so a raw 25000000000 gives 2.5. Fee and Tax are
                                    // handled the same way.
                                    decimal CloseProfitByDate = adiClosedItem.CloseProfitByDate == long.MinValue ? long.MinValue : adiClosedItem.CloseProfitByDate / (decimal)10000000000;
                                    decimal CloseProfitByTrade = adiClosedItem.CloseProfitByTrade == long.MinValue ? long.MinValue : adiClosedItem.CloseProfitByTrade / (decimal)10000000000;
                                    decimal Fee = adiClosedItem.Fee == long.MinValue ? long.MinValue : adiClosedItem.Fee / (decimal)10000000000;

                                    string OrderID = adiClosedItem.OrderID;
                                    string OrgOrderID = adiClosedItem.OrgOrderID;
                                    int Side = adiClosedItem.Side;
                                    string Symbol = adiClosedItem.Symbol;
                                    decimal Tax = adiClosedItem.Tax == long.MinValue ? long.MinValue : adiClosedItem.Tax / (decimal)10000000000;
                                    string TradingDay = adiClosedItem.TradingDay.ToString();
                                    // SetPRIADJ comes from the instrument info looked up by
                                    // symbol, not from the item itself.
                                    string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(Symbol).SetPRIADJ;
                                    string Exchange = adiClosedItem.Exchange;
                                    string CloseVolume = adiClosedItem.CloseQuantity.ToString("N");

                                    int _CloseVolume = adiClosedItem.CloseQuantity;

                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "ACCOUNT_DATA_TYPE_FUTURE_CLOSED" + " Account=" + Account + " BrokerID=" + BrokerID + " Symbol=" + Symbol + " OpenPrice=" + adiClosedItem.OpenPrice + " ClosePrice=" + adiClosedItem.ClosePrice });

                                    string OpenDate = adiClosedItem.OpenDate.ToString();
                                    // OpenDate is an integer. Zero or negative becomes an empty
                                    // string. Values of eight or more digits become yyyy/MM/dd
                                    // from their first eight digits, and shorter positive values
                                    // stay as plain digits.
                                    if (adiClosedItem.OpenDate > 0)
                                    {
                                        try
                                        {
                                            if (OpenDate.Length >= 8)
                                            {
                                                OpenDate = OpenDate.Substring(0, 4) + "/" + OpenDate.Substring(4, 2) + "/" + OpenDate.Substring(6, 2);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            OpenDate = "";
                                        }
                                    }
                                    else
                                    {
                                        OpenDate = "";
                                    }

                                    // TradingDay gets the same yyyyMMdd-to-slashes cut and becomes
                                    // the date of the close row.
                                    if (TradingDay.Length >= 8)
                                    {
                                        TradingDay = TradingDay.Substring(0, 4) + "/" + TradingDay.Substring(4, 2) + "/" + TradingDay.Substring(6, 2);
                                    }
                                    string TransactDate = adiClosedItem.TransactDate.ToString();
                                    string TransactTime = "";
                                    try
                                    {
                                        if (TransactDate.Length >= 8)
                                        {
                                            TransactDate = TransactDate.Substring(0, 4) + "/" + TransactDate.Substring(4, 2) + "/" + TransactDate.Substring(6, 2);
                                        }
                                        TransactTime = String.Format("{0:00}:{1:00}:{2:00}", (adiClosedItem.TransactTime / 10000) % 100, (adiClosedItem.TransactTime / 100) % 100, (adiClosedItem.TransactTime) % 100);
                                    }
                                    catch (Exception ex)
                                    {
                                        TransactTime = "";
                                    }

                                    // Both rows built from one item share a single local timestamp
                                    // prefix in Index. They differ only by a trailing " 0" for the
                                    // open row and " 1" for the close row, so an open row's Index
                                    // compares lower than its own close row's.
                                    String f_Index = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
                                    // The close row carries the close price, profits, fee, tax and
                                    // trading day. OpenPrice is set to the long.MinValue marker
                                    // because the open price belongs to the paired open row.
                                    ClosedPositionData closedPositionData = new ClosedPositionData();
                                    closedPositionData.Account = Account;
                                    closedPositionData.AccountName = AccountName;
                                    closedPositionData.BrokerID = BrokerID;
                                    closedPositionData.BrokerName = BrokerName;
                                    closedPositionData.ClosePrice = adiClosedItem.ClosePrice;
                                    closedPositionData.CloseProfitByDate = CloseProfitByDate;
                                    closedPositionData.CloseProfitByTrade = CloseProfitByTrade;
                                    closedPositionData.CloseVolume = _CloseVolume;
                                    closedPositionData.Fee = Fee;
                                    closedPositionData.OpenPrice = long.MinValue;
                                    closedPositionData.OrderID = OrderID;
                                    closedPositionData.OrgOrderID = OrgOrderID;
                                    closedPositionData.Side = Side;
                                    closedPositionData.Symbol = Symbol;
                                    closedPositionData.Tax = Tax;
                                    closedPositionData.TransactDate = TradingDay;
                                    closedPositionData.Index = f_Index + " " + "1";
                                    closedPositionData.SetPRIADJ = SetPRIADJ;
                                    closedPositionData.Exchange = Exchange;

                                    // Side 1 puts the close price in the long average column and
                                    // side 2 in the short one; any other side fills neither.
                                    if (Side == 1)
                                    {
                                        closedPositionData.LongAvgPrice = adiClosedItem.ClosePrice;
                                    }
                                    else if (Side == 2)
                                    {
                                        closedPositionData.ShortAvgPrice = adiClosedItem.ClosePrice;
                                    }

                                    // Profit colors come from the raw values: 0 for zero, 1 for
                                    // positive, 2 for negative. A raw long.MinValue marker is
                                    // negative, so it is also coded 2.
                                    Int32 ColorCloseProfitByDate = 0;
                                    if (adiClosedItem.CloseProfitByDate == 0)
                                    {
                                        ColorCloseProfitByDate = 0;
                                    }
                                    else if (adiClosedItem.CloseProfitByDate > 0)
                                    {
                                        ColorCloseProfitByDate = 1;
                                    }
                                    else if (adiClosedItem.CloseProfitByDate < 0)
                                    {
                                        ColorCloseProfitByDate = 2;
                                    }
                                    closedPositionData.ColorCloseProfitByDate = ColorCloseProfitByDate;
                                    Int32 ColorCloseProfitByTrade = 0;
                                    if (adiClosedItem.CloseProfitByTrade == 0)
                                    {
                                        ColorCloseProfitByTrade = 0;
                                    }
                                    else if (adiClosedItem.CloseProfitByTrade > 0)
                                    {
                                        ColorCloseProfitByTrade = 1;
                                    }
                                    else if (adiClosedItem.CloseProfitByTrade < 0)
                                    {
                                        ColorCloseProfitByTrade = 2;
                                    }
                                    closedPositionData.ColorCloseProfitByTrade = ColorCloseProfitByTrade;



                                    // The open row mirrors the close row. It carries the open
                                    // price and open date, sets every close-only money field to
                                    // long.MinValue, and keeps the same volume, order IDs, symbol
                                    // and exchange.
                                    ClosedPositionData closedPositionData2 = new ClosedPositionData();
                                    closedPositionData2.Account = Account;
                                    closedPositionData2.AccountName = AccountName;
                                    closedPositionData2.BrokerID = BrokerID;
                                    closedPositionData2.BrokerName = BrokerName;
                                    closedPositionData2.ClosePrice = long.MinValue;
                                    closedPositionData2.CloseProfitByDate = long.MinValue;
                                    closedPositionData2.CloseProfitByTrade = long.MinValue;
                                    closedPositionData2.CloseVolume = _CloseVolume;
                                    closedPositionData2.Fee = long.MinValue;
                                    closedPositionData2.OpenPrice = adiClosedItem.OpenPrice;
                                    closedPositionData2.OrderID = OrderID;
                                    closedPositionData2.OrgOrderID = OrgOrderID;
                                    // 1 becomes 2 and any other value becomes 1, so a side 2 item
                                    // gives an open row of side 1.
                                    closedPositionData2.Side = Side == 1 ? 2 : 1;// 序號1減去Long, 序號2減去Short, 反著顯示
                                    closedPositionData2.Symbol = Symbol;
                                    closedPositionData2.Tax = long.MinValue;
                                    closedPositionData2.TransactDate = OpenDate;
                                    closedPositionData2.Index = f_Index + " " + "0";
                                    closedPositionData2.SetPRIADJ = SetPRIADJ;
                                    closedPositionData2.Exchange = Exchange;

                                    // Because the flipped side is tested, the open price lands in
                                    // the opposite average column from the close price. For a side
                                    // 1 item, the close row fills LongAvgPrice and the open row
                                    // fills ShortAvgPrice.
                                    if (closedPositionData2.Side == 1)
                                    {
                                        closedPositionData2.LongAvgPrice = adiClosedItem.OpenPrice;
                                    }
                                    else if (closedPositionData2.Side == 2)
                                    {
                                        closedPositionData2.ShortAvgPrice = adiClosedItem.OpenPrice;
                                    }

                                    // The open row is added before the close row, under the same
                                    // lock used for the purge above.
                                    lock (Common.closedPositionDatas)
                                    {
                                        Common.closedPositionDatas.Add(closedPositionData2);
                                        Common.closedPositionDatas.Add(closedPositionData);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }

                            // After the list is rebuilt, the account's summary is recreated from
                            // it and the views are told to refresh and rebuild. The view creation
                            // is queued at ContextIdle.
                            CreateClosedPositionSummary(AccMask);
                            Func.SendMessage(this, MessageType.ALLWIN, null, "OrderManager_RefreshClosedPositionData");
                            Func.SendMessage(this, MessageType.ALLWIN, null, DispatcherPriority.ContextIdle, "OrderManager_ClosedPositionData_CreateView");
                            // list_showLoading_closedPosition holds the account keys still
                            // awaiting a result. Any non-negative count, zero included, counts as
                            // done for this account. The reload-OK message goes out whenever the
                            // list is then empty, even if this key was not in it.
                            if (itemCount >= 0)
                            {
                                if (list_showLoading_closedPosition.Contains(AccMask))
                                {
                                    list_showLoading_closedPosition.Remove(AccMask);
                                }

                                if (list_showLoading_closedPosition.Count == 0)
                                {
                                    Func.SendMessage(this, MessageType.ALLWIN, null, "OrderManager_ClosedPositionReloadOK");
                                }
                            }
                            else if (itemCount == -200)
                            {
                                // -200 clears this account's pending state and opens the
                                // request-failed window with EnumFailReason.ReqClosedPositionFail.
                                // This happens only if the account was still pending, so a second
                                // -200 for the same key shows nothing. No reload-OK message is
                                // sent on this path, even if the list becomes empty.
                                if (list_showLoading_closedPosition.Contains(AccMask))
                                {
                                    list_showLoading_closedPosition.Remove(AccMask);
                                    Func.SendMessage(this, MessageType.ALLWIN, ((int)EnumFailReason.ReqClosedPositionFail), "OrderManager_ShowQueryClosedPositionFailMsgWindow");
                                }
                            }
                            else if (itemCount == -300)
                            {
                                // -300 does the same with the not-supported window, whose argument
                                // is the reason number, a comma and AccMask. Any other negative
                                // count leaves the account pending and sends no message.
                                if (list_showLoading_closedPosition.Contains(AccMask))
                                {
                                    list_showLoading_closedPosition.Remove(AccMask);
                                    Func.SendMessage(this, MessageType.ALLWIN, ((int)EnumFailReason.ReqClosedPositionNotSupport) + "," + AccMask, "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow");
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches errors outside the per-item handlers, such as those from the purge or
                // the closing messages. They are logged only, and any steps after the failure are
                // skipped.
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }

}
