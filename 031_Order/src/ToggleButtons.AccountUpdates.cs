/*
 * Drains queued account notifications from the trading API and applies each one to shared state in
 * Common and to this control's buttons. The data type of each item picks a switch case, which
 * reads the item's records by index through TradeAPI.GetAccountData. An account snapshot rebuilds
 * accountMap, and the later steps drop rows, buttons, subscribed symbols and pending loads whose
 * account key is not in it. Other types refresh one account's margin, positions, exercises, closed
 * trades, locks or combination orders. The work is split between the draining thread, Dispatcher
 * delegates (two of them awaited) and worker threads, and results go out as named messages through
 * Func.SendMessage.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCTradeWrapperAPILib;
using Newtonsoft.Json;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {

        /// <summary>
        /// This drains onAccountUpdateQueue and dispatches on the data type of each item. It blocks
        /// on the dispatcher in the account and group cases, so it must run on a thread other than
        /// this control's dispatcher thread; otherwise operation.Wait() cannot complete. An
        /// exception outside the inner try blocks ends the drain, and the remaining items stay
        /// queued.
        /// </summary>
        public void DequeueOnAccountUpdate()
        {
            try
            {
                OnAccountUpdateStruct readData;
                // Each pass takes one item off onAccountUpdateQueue and either finishes it on this
                // thread or hands it to the dispatcher or a worker thread before taking the next
                // item. Handed-off work can therefore still be pending when later items are read.
                // For example, a queued position update may run after a newer account snapshot has
                // already rebuilt accountMap. The loop ends when TryDequeue finds no item, or
                // earlier when a case returns.
                while (onAccountUpdateQueue.TryDequeue(out readData))
                {
                    // These three fields steer the whole switch. dataType picks the case, AccMask
                    // names the account the records belong to, and itemCount is usually the record
                    // count. The account and group snapshots ignore AccMask when reading and pass
                    // an empty mask instead. Some other types use negative itemCount values as
                    // status codes, and the account-state type packs decimal flags into itemCount.
                    int dataType = readData.dataType;
                    string AccMask = readData.AccMask;
                    int itemCount = readData.itemCount;

                    // Only the listed data types are handled. The switch has no default branch, so
                    // an item of any other type is dequeued and dropped with nothing logged.
                    switch (dataType)
                    {
                        // An account snapshot lists every account the API knows. The case runs in
                        // a fixed order: rebuild accountMap and the name and status maps, prune
                        // every dependent collection to the new map, update the buttons, then send
                        // the refresh messages. The pruning must come after the rebuild, because
                        // each of its tests is membership in the new accountMap.
                        case 1: // ACCOUNT_DATA_TYPE_ACCOUNT
                            {
                                Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_ACCOUNT " + itemCount + " " + AccMask
                              );
                            }

                            // accountMap is rebuilt from scratch on every account snapshot. It
                            // holds only accounts whose Status is 2, keyed "BrokerID-Account".
                            // Every later pruning step removes data whose key is not in this map.
                            Common.accountMap.Clear();
                            // The position log caches are reset so the first position snapshot
                            // after an account change is always logged again.
                            dict_q_position_log_string.Clear();
                            dict_rt_position_log_string.Clear();
                            // Records are read by index from 0 to itemCount - 1. A zero or
                            // negative count leaves accountMap empty, so every later step treats
                            // all accounts as logged out: selections, reports, positions and
                            // margins are dropped and every account button is removed.
                            for (int i = 0; i < itemCount; i++)
                            {
                                // A new account object is filled by GetAccountData with the
                                // record at index i.
                                ADIAccount account = new ADIAccount();

                                if (account == null)
                                {
                                    Func.SystemLogger(Define.LogStatus.TIP, this, "new ADIAccount failed, account is null");
                                    continue;
                                }

                                // GetAccountData fills the object passed to it, and that same
                                // object is then stored in accountMap. This is why a new
                                // ADIAccount is created for each index: reusing one object for all
                                // indexes would leave every map entry pointing at the last record
                                // read.
                                TradeAPI.GetAccountData(dataType, i, "", account);
                                if (account == null)
                                {
                                    Func.SystemLogger(Define.LogStatus.TIP, this, "GetAccountData ADIAccount failed, account is null AccMask=" + AccMask);
                                    continue;
                                }

                                // Broker names are recorded for every account in the snapshot,
                                // including accounts that are not logged in.
                                Common.dict_broker_id_name[account.BrokerID] = account.BrokerName;

                                // BrokerType is read only for the log line that follows and is not
                                // stored anywhere.
                                string brokerType = account.GetStringItem("BrokerType");

                                Func.SystemLogger(Define.LogStatus.TIP, this, "Account=" + account.Account + " AccountName=" + account.AccountName + " AccountType=" + account.AccountType + " BrokerType=" + brokerType + " Status=" + account.Status + " BrokerID=" + account.BrokerID + " BrokerName=" + account.BrokerName);

                                // The regex inserts "/" after each character of AccountType. For
                                // example, "SFO" becomes "S/F/O/", the next line drops the
                                // trailing "/", and the letters are then replaced by localized
                                // names, giving "Stock/Future/Option".
                                string accountType = System.Text.RegularExpressions.Regex.Replace(account.AccountType, ".{1}", "$0/").Trim();
                                // A one-letter type such as "F" becomes "F/" and then "F". With an
                                // empty AccountType the regex yields an empty string and
                                // Substring(0, -1) throws ArgumentOutOfRangeException. Nothing
                                // inside the loop catches it, so the outer catch logs it and the
                                // drain ends.
                                accountType = accountType.Substring(0, accountType.Length - 1);
                                // Replacements run in sequence on the same string. A localized
                                // name that contains an upper-case F or O would itself be
                                // rewritten by a later step, so the order S, F, O matters.
                                accountType = accountType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                                // With the default texts, "S/F/O" becomes "Stock/F/O", then
                                // "Stock/Future/O", then "Stock/Future/Option". "Stock" has no
                                // upper-case F or O and "Future" has no upper-case O, so with
                                // these texts nothing is rewritten twice.
                                accountType = accountType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                                accountType = accountType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());
                                string temp = "";
                                // Accounts with these two prefixes are shown with their full
                                // account number. The others have everything up to and including
                                // the first "-" removed, so "X-12345" is shown as "12345". Without
                                // a "-", IndexOf returns -1 and the whole string is kept.
                                if (account.Account.StartsWith("1999_") || account.Account.StartsWith("1998_"))
                                {
                                    // Example: account "1999_001" named "A" with type "SF" is
                                    // shown as "1999_001 (A) (Stock/Future)" when the resources
                                    // return their default texts.
                                    temp = account.Account + " (" + account.AccountName + ") (" + accountType + ")";
                                }
                                else
                                {
                                    //委託台 + 分公司號 + 帳號
                                    temp = account.Account.Substring(account.Account.IndexOf("-") + 1) + " (" + account.AccountName + ") (" + accountType + ")";
                                }
                                // The display name is stored for every account, whether or not it
                                // is logged in.
                                dict_brokerAcc_showName[account.BrokerID + "-" + account.Account] = temp;
                                // Only logged-in accounts (Status 2) enter accountMap and the name
                                // map. The status dictionary below is written for all accounts.
                                if (account.Status == 2) //登入完成
                                {
                                    // The filled account object itself is stored, so readers see
                                    // its fields exactly as this snapshot delivered them. The next
                                    // snapshot clears the map and stores new objects. Code that
                                    // kept a reference to an old object keeps the old values.
                                    Common.accountMap[account.BrokerID + "-" + account.Account] = account;
                                    // The group case writes to the same dictionary, so account and
                                    // group names share one key space. Entries are only added or
                                    // overwritten here, so the name of an account that has logged
                                    // out stays in the dictionary.
                                    Common.dict_accountName[account.BrokerID + "-" + account.Account] = account.AccountName;

                                    // A key seen for the first time, or a stored status that
                                    // differs from the current one, marks AccountStatusChange.
                                    // Later this triggers one OrderManager_RefreshData.
                                    if (!Common.m_dict_Status.ContainsKey(account.BrokerID + "-" + account.Account))
                                    {
                                        Common.m_dict_Status[account.BrokerID + "-" + account.Account] = account.Status;
                                        AccountStatusChange = true;
                                    }
                                    else
                                    {
                                        // The status is stored for every account after this block,
                                        // so an account that goes from 2 to another status and
                                        // back to 2 is seen as changed when it returns. Example:
                                        // the first snapshot stores 2, the second stores 1, and
                                        // the third finds 2 != 1 and sets AccountStatusChange.
                                        if (Common.m_dict_Status[account.BrokerID + "-" + account.Account] != account.Status)
                                        {
                                            AccountStatusChange = true;
                                        }
                                    }
                                }
                                // The status is stored for every account so the next snapshot can
                                // detect a change, including a change away from 2.
                                Common.m_dict_Status[account.BrokerID + "-" + account.Account] = account.Status;
                            }

                            // ToList makes a copy, so removing from list_select_tag inside the
                            // loop does not break the enumeration.
                            foreach (string key in list_select_tag.ToList())
                            {
                                // Only keys of logged-in accounts stay selected.
                                if (!Common.accountMap.Keys.ToList().Contains(key))
                                {
                                    list_select_tag.Remove(key);
                                }
                            }
                            // Report data is pruned in two passes, each in its own try block. An
                            // exception in one pass is logged, and the other pass and the rest of
                            // the case still run.
                            try
                            {
                                // Report data is removed by account key here. Entries keyed by
                                // ReportID are handled in the next block.
                                foreach (var myData in Common.m_dict_Status)
                                {
                                    // m_dict_Status holds a status for every account seen in any
                                    // snapshot, logged in or not. Walking it and testing
                                    // accountMap therefore yields exactly the known accounts that
                                    // are not logged in now.
                                    if (!Common.accountMap.ContainsKey(myData.Key))
                                    {
                                        // TryRemove returns false when no report is stored under
                                        // the account key, so keys that never had report data are
                                        // passed over without error.
                                        Common.dict_reportData.TryRemove(myData.Key, out ReportData outValue);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            // Only accounts still logged in stay in this group's shown list. A
                            // group with no shown list yet has nothing to prune.
                            if (Common.dict_groupID_showAcc.ContainsKey(groupID))
                            {
                                // Only the list under this control's groupID is pruned, and shown
                                // lists under other keys are left as they are. ToList copies the
                                // keys first, because removing from the list while enumerating it
                                // directly would throw.
                                foreach (string key in Common.dict_groupID_showAcc[groupID].ToList())
                                {
                                    if (!Common.accountMap.ContainsKey(key))
                                    {
                                        Common.dict_groupID_showAcc[groupID].Remove(key);
                                    }
                                }
                            }
                            try
                            {
                                foreach (ReportData item in Common.dict_reportData.Values.ToList())
                                {
                                    // Values.ToList takes a copy of the reports, so TryRemove can
                                    // remove entries while the loop runs. Each report is matched
                                    // by its own BrokerID and Account fields.
                                    if (!Common.accountMap.ContainsKey(item.BrokerID + "-" + item.Account))
                                    {
                                        Common.dict_reportData.TryRemove(item.ReportID, out ReportData outValue);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            // Removing a report from list_all_report counts as a status change, so
                            // the views are refreshed even if no login status changed.
                            foreach (ReportData item in Common.list_all_report.ToList())
                            {
                                if (!Common.accountMap.ContainsKey(item.BrokerID + "-" + item.Account))
                                {
                                    Common.list_all_report.Remove(item);
                                    AccountStatusChange = true;
                                }
                            }
                            // Symbols are unsubscribed in three ordered steps. First, collect
                            // subscribed symbols and futures from positions of accounts that are
                            // gone. Second, drop any symbol that a remaining position still uses.
                            // Third, unsubscribe what is left. Skipping the second step would cut
                            // the quotes of positions that are still shown.
                            List<string> symbol_del_LE_Q = new List<string>();
                            // Rows of accounts that are gone are removed from list_all_position.
                            // Each such row's Symbol and Future are collected only when
                            // UserControl4.m_subSymbolList holds them, so symbols that were not
                            // subscribed there are not unsubscribed here.
                            foreach (var item in Common.list_all_position.ToList())
                            {
                                if (!Common.accountMap.ContainsKey(item.BrokerID + "-" + item.Account))
                                {
                                    Common.list_all_position.Remove(item);
                                    // The second Contains keeps symbol_del_LE_Q free of
                                    // duplicates, so a symbol held by several removed rows is
                                    // unsubscribed once. Example: two logged-out accounts that
                                    // both hold the same future add that symbol a single time.
                                    if (UserControl4.m_subSymbolList.Contains(item.Symbol) && !symbol_del_LE_Q.Contains(item.Symbol))
                                    {
                                        symbol_del_LE_Q.Add(item.Symbol);
                                    }
                                    if (UserControl4.m_subSymbolList.Contains(item.Future) && !symbol_del_LE_Q.Contains(item.Future))
                                    {
                                        symbol_del_LE_Q.Add(item.Future);
                                    }
                                }
                            }
                            // This runs after the removals above, so list_all_position holds only
                            // positions of accounts that are still logged in.
                            foreach (var item in Common.list_all_position.ToList())
                            {
                                // Example: accounts A and B both hold symbol S. A logs out, so S
                                // is collected above. B's row is still in list_all_position, so S
                                // is taken out of the list here and stays subscribed for B.
                                if (symbol_del_LE_Q.Contains(item.Symbol))
                                {
                                    symbol_del_LE_Q.Remove(item.Symbol);
                                }
                                if (symbol_del_LE_Q.Contains(item.Future))
                                {
                                    symbol_del_LE_Q.Remove(item.Future);
                                }
                            }
                            // A symbol is also removed from m_subSymbolList so a later
                            // subscription request is not taken as already done.
                            foreach (var item in symbol_del_LE_Q)
                            {
                                // Unsubscribing happens here on the draining thread, one call per
                                // remaining symbol, in the order the symbols were collected.
                                TCoreAPI.Quote.UnSubSymbol(UserControl4.QuoteAPI, 1, item);
                                UserControl4.m_subSymbolList.Remove(item);
                                Func.SystemLogger(Define.LogStatus.TIP, this, "取消訂閱(持倉) " + item);
                            }
                            // list_all_position2 holds the combination rows that the position case
                            // hides and removes. Here the rows of accounts that are gone are
                            // dropped without any symbol being unsubscribed.
                            foreach (var item in Common.list_all_position2.ToList())
                            {
                                if (!Common.accountMap.ContainsKey(item.BrokerID + "-" + item.Account))
                                {
                                    Common.list_all_position2.Remove(item);
                                }
                            }
                            // The margin case searches list_all_margin when a five-part key is
                            // missing from dict_marginData. Pruning the list here means an account
                            // that logs in again gets new rows instead of old ones found by that
                            // search.
                            foreach (var item in Common.list_all_margin.ToList())
                            {
                                if (!Common.accountMap.ContainsKey(item.BrokerID + "-" + item.Account))
                                {
                                    Common.list_all_margin.Remove(item);
                                }
                            }
                            try
                            {
                                foreach (string item in list_showLoading_margin.ToList())
                                {
                                    if (!Common.accountMap.ContainsKey(item))
                                    {
                                        list_showLoading_margin.Remove(item);
                                    }
                                }
                                // An account that logged out while loading counts as finished.
                                // When nothing is left pending, the matching reload-done message
                                // is sent so the loading indicator does not stay on.
                                if (list_showLoading_margin.Count == 0)
                                {
                                    // This message is sent on every account snapshot in which the
                                    // list ends up empty, including snapshots where no margin load
                                    // was pending beforehand.
                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_MarginReloadOK");
                                }
                                // Position and report loads follow the same rule as margin.
                                // Pending accounts that are no longer logged in are dropped, and
                                // an empty list sends the matching done message.
                                foreach (string item in list_showLoading_position.ToList())
                                {
                                    if (!Common.accountMap.ContainsKey(item))
                                    {
                                        list_showLoading_position.Remove(item);
                                    }
                                }
                                if (list_showLoading_position.Count == 0)
                                {
                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_PositionReloadOK");
                                }
                                foreach (string item in list_showLoading_report.ToList())
                                {
                                    if (!Common.accountMap.ContainsKey(item))
                                    {
                                        list_showLoading_report.Remove(item);
                                    }
                                }
                                if (list_showLoading_report.Count == 0)
                                {
                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_ReportLoadOK");
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            // The position, exercise, margin, closed-trade, lock and combination
                            // collections are pruned on the dispatcher thread, so the views that
                            // show them are changed from that thread. This is queued and is not
                            // awaited, so the code after it runs before the pruning happens.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                // One try block covers the whole pruning pass. An exception in any
                                // collection stops the collections after it for this snapshot, and
                                // the error is only logged.
                                try
                                {
                                    // accountMap is read when the dispatcher runs this delegate,
                                    // not when the delegate was queued. If a newer snapshot has
                                    // rebuilt the map in the meantime, the pruning uses that newer
                                    // map.
                                    foreach (PositionData myData in Common.positionDatas.ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(myData.BrokerID + "-" + myData.Account))
                                        {
                                            // positionDatas is also locked elsewhere when it is
                                            // changed. The removal takes the same lock so the list
                                            // is never changed by two threads at once.
                                            lock (Common.positionDatas)
                                            {
                                                Common.positionDatas.Remove(myData);
                                            }
                                        }
                                    }
                                    foreach (PositionData myData in Common.positionDatas2.ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(myData.BrokerID + "-" + myData.Account))
                                        {
                                            Common.positionDatas2.Remove(myData);
                                        }
                                    }
                                    // The exercise case replaces the exercise rows of one account
                                    // at a time. Here the rows of every logged-out account are
                                    // dropped in a single pass.
                                    foreach (ExerciseData myData in Common.exerciseDatas.ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(myData.BrokerID + "-" + myData.Account))
                                        {
                                            Common.exerciseDatas.Remove(myData);
                                        }
                                    }
                                    // marginDatas is enumerated through Cast<MarginData>, so an
                                    // element of another type throws InvalidCastException and ends
                                    // this pass in the catch below. Each matching row is only
                                    // scheduled for removal here.
                                    foreach (MarginData myData in Common.marginDatas.Cast<MarginData>().ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(myData.BrokerID + "-" + myData.Account))
                                        {
                                            // Margin rows are removed one more step later, at
                                            // ContextIdle. They disappear after the rest of this
                                            // pass has run.
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                            {
                                                // Each foreach iteration has its own myData
                                                // variable, so every queued delegate removes the row
                                                // it was created for, not the last row of the loop.
                                                Common.RemoveMarginData(myData);
                                            }));
                                        }
                                    }
                                    // With no logged-in account, every margin entry is dropped at
                                    // once. The loop below would remove them one by one anyway.
                                    if (Common.accountMap.Count <= 0)
                                    {
                                        Common.dict_marginData.Clear();
                                    }
                                    // Margin keys have the form
                                    // BrokerID-Account-CurrencyToClient-CurrencyToSystem-OB. A key
                                    // is kept when it contains some account key followed by "-".
                                    foreach (string key in Common.dict_marginData.Keys.ToList())
                                    {
                                        // Example: with logged-in key "B-1", the margin key
                                        // "B-1-USD-USD-0" contains "B-1-" and is kept.
                                        // "B-10-USD-USD-0" does not contain "B-1-", so it is
                                        // removed unless "B-10" is logged in too.
                                        bool del = true;
                                        foreach (string key2 in Common.accountMap.Keys.ToList())
                                        {
                                            // Contains matches anywhere in the margin key, not
                                            // only at its start. The trailing "-" keeps one
                                            // account key from matching a longer account key that
                                            // begins with it.
                                            if (key.Contains(key2 + "-"))
                                            {
                                                del = false;
                                                break;
                                            }
                                        }
                                        if (del)
                                        {
                                            Common.dict_marginData.TryRemove(key, out MarginData outValue);
                                        }
                                    }
                                    // closedPositionSummary holds ClosedPositionData rows. Rows
                                    // for accounts that are gone are dropped.
                                    foreach (ClosedPositionData myData in Common.closedPositionSummary.Cast<ClosedPositionData>().ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(myData.BrokerID + "-" + myData.Account))
                                        {
                                            Common.closedPositionSummary.Remove(myData);
                                        }
                                    }
                                    // A summary key is kept when any logged-in account key occurs
                                    // anywhere in it. Unlike the margin test, no separator is
                                    // required after the account key.
                                    foreach (var key in Common.dic_closedPositionSummary.Keys.ToList())
                                    {
                                        // The account key list is rebuilt for every summary key,
                                        // so the cost grows with the number of summaries times the
                                        // number of accounts.
                                        if (!Common.accountMap.Keys.ToList().Any(account => key.Contains(account)))
                                        {
                                            Common.dic_closedPositionSummary.Remove(key);
                                        }
                                    }
                                    // Combination and lock rows carry separate BrokerID and
                                    // Account fields and use the same key test as the position
                                    // rows above.
                                    foreach (CombReportData item in Common.combReportDatas.Cast<CombReportData>().ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(item.BrokerID + "-" + item.Account))
                                        {
                                            Common.combReportDatas.Remove(item);
                                        }
                                    }
                                    foreach (LockReportData item in Common.lockReportDatas.Cast<LockReportData>().ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(item.BrokerID + "-" + item.Account))
                                        {
                                            Common.lockReportDatas.Remove(item);
                                        }
                                    }
                                    // CoverQtyData carries the combined broker-account key in
                                    // BrokerAccount, so it is matched directly.
                                    foreach (CoverQtyData item in Common.coverQtyDatas.Cast<CoverQtyData>().ToList())
                                    {
                                        if (!Common.accountMap.ContainsKey(item.BrokerAccount))
                                        {
                                            Common.coverQtyDatas.Remove(item);
                                        }
                                    }
                                    // LockReport.self is null when that view does not exist, and
                                    // its cover quantities are then skipped.
                                    if (LockReport.self != null)
                                    {
                                        // dict_queryCoverQtyResult is keyed by the combined
                                        // account key and is matched directly against accountMap.
                                        // ToList copies the keys so that entries can be removed
                                        // during the loop.
                                        foreach (var key in LockReport.self.dict_queryCoverQtyResult.Keys.ToList())
                                        {
                                            if (!Common.accountMap.ContainsKey(key))
                                            {
                                                LockReport.self.dict_queryCoverQtyResult.Remove(key);
                                            }
                                        }
                                        // The remaining cover quantities are pushed to LockReport
                                        // after the pruning.
                                        LockReport.self.SetCoverQtyData();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            {
                                // This list belongs to this snapshot only. The UI pass fills it
                                // and the button thread reads it, so two snapshots in flight do
                                // not share a key list.
                                List<string> list_logined_acc = new List<string>();
                                // The UI pass removes buttons for accounts that are no longer
                                // logged in and collects the logged-in keys. Buttons are then
                                // added from a separate thread so this thread is only held for the
                                // removal pass.
                                DispatcherOperation operation = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        // Only the account buttons in wrapPanel are tested here,
                                        // because group buttons sit in wrapPanel_Group and the
                                        // group case handles them. Each Tag is compared as text
                                        // with the accountMap keys. Cast<ToggleButton> throws if
                                        // any child is not a ToggleButton, and a null Tag throws
                                        // on ToString. Either exception ends this UI pass in the
                                        // catch, leaving the remaining buttons and the
                                        // trade-button state as they were.
                                        foreach (ToggleButton btn in wrapPanel.Children.Cast<ToggleButton>().ToList())
                                        {
                                            if (!Common.accountMap.ContainsKey(btn.Tag.ToString()))
                                            {
                                                wrapPanel.Children.Remove(btn);
                                            }
                                        }

                                        // The select-all box is shown only while at least one
                                        // account or group button exists.
                                        if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                                        {
                                            checkBox_all.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            checkBox_all.Visibility = Visibility.Visible;
                                        }

                                        foreach (string accKey in Common.accountMap.Keys.ToList())
                                        {
                                            // This drain does not change accountMap while this
                                            // pass runs: the draining thread is between queuing
                                            // this delegate and waiting on it.
                                            ADIAccount adiAccount = Common.accountMap[accKey];

                                            // Every entry in accountMap already has Status 2. This
                                            // check compares the status text with "2" again before
                                            // listing the key.
                                            if (adiAccount.Status.ToString() == "2")  // 登入完成
                                            {
                                                list_logined_acc.Add(accKey);
                                            }
                                        }

                                        // Trade buttons are enabled or disabled only while this
                                        // panel is visible. A hidden panel leaves them as they
                                        // are.
                                        if (this.Visibility == Visibility.Visible)
                                        {
                                            // Trading stays enabled while at least one group or
                                            // one logged-in account exists. Example: with no
                                            // account logged in but one group loaded,
                                            // EnableTradeButtons is still sent.
                                            if (Common.accountGroupMap.Count > 0 || Common.accountMap.Count > 0)
                                            {
                                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_EnableTradeButtons");
                                            }
                                            else
                                            {
                                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_DisableTradeButtons");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                // Wait blocks until the UI pass above has filled list_logined_acc.
                                // The button thread below reads that list, so starting it before
                                // the wait would let it see an empty or partly filled list.
                                operation.Wait();

                                // The thread is created without setting IsBackground, so it is a
                                // foreground thread and can keep the process running until it
                                // finishes. AddBtn is therefore called from this thread, not from
                                // the dispatcher thread.
                                new System.Threading.Thread(new ThreadStart(delegate
                                {
                                    // This thread reads accountMap by key. An account removed by a
                                    // newer snapshot throws inside the try block, which skips only
                                    // that account.
                                    foreach (string list_logined_acc_i in list_logined_acc)
                                    {
                                        try
                                        {
                                            string accKey = list_logined_acc_i;
                                            ADIAccount adiAccount = Common.accountMap[accKey];

                                            // The status was already checked on the dispatcher.
                                            // This check reads the object now stored under the
                                            // key, which a newer snapshot may have replaced.
                                            if (adiAccount.Status.ToString() == "2")  // 登入完成
                                            {
                                                try
                                                {
                                                    // The keys come from a dictionary, so they are
                                                    // unique and only one of them can match Last(). If
                                                    // the lookup of that final key throws, no call in
                                                    // this batch gets last set to true.
                                                    bool last = false;
                                                    // last is true only for the final logged-in key, so
                                                    // AddBtn can tell when the batch of buttons is
                                                    // complete.
                                                    if (accKey == list_logined_acc.Last()) { last = true; }

                                                    // Account buttons pass false as the second argument,
                                                    // and the group case passes true.
                                                    AddBtn(adiAccount, false, last);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                }

                                                Func.SystemLogger(Define.LogStatus.TIP, this, "[TradeAPI_OnAccountUpdate] Account=" + adiAccount.Account + " AccountName=" + adiAccount.AccountName + " LoginID=" + adiAccount.LoginID + " Status=" + adiAccount.Status);

                                                // When a default account is set, only it is kept in
                                                // this group's shown list. Any other account is
                                                // removed, and the margin column tooltip is
                                                // refreshed after each change.
                                                if (default_BrokerAccount != "" && Common.dict_groupID_showAcc.ContainsKey(groupID))
                                                {
                                                    // Example: with default_BrokerAccount "B-1", account
                                                    // B-1 is added to the shown list if it is missing.
                                                    // Any other logged-in account, such as B-2, is
                                                    // removed from the list if present.
                                                    string temp = adiAccount.BrokerID + "-" + adiAccount.Account;
                                                    if (temp == default_BrokerAccount)
                                                    {
                                                        if (!Common.dict_groupID_showAcc[groupID].Contains(temp))
                                                        {
                                                            Common.dict_groupID_showAcc[groupID].Add(temp);

                                                            // The tooltip message is sent once per change, so
                                                            // adding one account and removing two sends three
                                                            // messages.
                                                            Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (Common.dict_groupID_showAcc[groupID].Contains(temp))
                                                        {
                                                            Common.dict_groupID_showAcc[groupID].Remove(temp);
                                                            Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                })).Start();
                            }

                            // The refresh is sent only when a status changed or a report was
                            // dropped.
                            if (AccountStatusChange)
                            {
                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_RefreshData");
                            }

                            // Unlike the refresh above, the margin-sum message is sent on every
                            // account snapshot, whether or not anything changed.
                            Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_MarginDataSumChange");

                            // The flag is cleared after the message so the next snapshot starts
                            // without a pending change.
                            AccountStatusChange = false;

                            // This message goes out after the flag is reset, while the pruning
                            // delegate, the button thread and the wash replay may still be
                            // pending.
                            Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_OnAccountUpdate");

                            // Wash reports are replayed to UC2 on a worker thread at ContextIdle.
                            // Zero is passed as the last argument.
                            new System.Threading.Thread(new ThreadStart(delegate
                            {
                                try
                                {
                                    // The replay runs on its own thread so the drain does not wait
                                    // for it. Reports are sent one by one in list order.
                                    foreach (RPTExecutionReport rpt in Common.list_all_wash_report)
                                    {
                                        SendMessageToUC2(rpt, false, DispatcherPriority.ContextIdle, 0);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            })).Start();

                            // This break ends only this item, and the while loop then takes the
                            // next item from the queue.
                            break;
                        // A group snapshot removes the old group keys from the shown list and
                        // rebuilds the group maps from every record. The group buttons are then
                        // cleared on the dispatcher, and a worker thread adds them back.
                        case 31: // ACCOUNT_DATA_TYPE_GROUP_ACCOUNT
                            {
                                Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_GROUP_ACCOUNT " + itemCount + " " + AccMask);

                                // Group keys are removed from the shown list before the group maps
                                // are cleared. After the clear, this test could no longer find
                                // them.
                                foreach (string key in Common.dict_groupID_showAcc[groupID].ToList())
                                {
                                    if (Common.accountGroupDetail.ContainsKey(key))
                                    {
                                        Common.dict_groupID_showAcc[groupID].Remove(key);
                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                    }
                                }

                                Common.accountGroupMap.Clear();
                                Common.accountGroupDetail.Clear();
                                // Unlike the account case, no status is checked, so every group
                                // record is stored. A zero or negative count leaves both group
                                // maps empty, and no group buttons come back.
                                for (int i = 0; i < itemCount; i++)
                                {
                                    // Unlike the account case, group records are not checked for
                                    // null. A failed create or fetch throws and ends the drain.
                                    ADIAccount groupAccount = new ADIAccount();
                                    TradeAPI.GetAccountData(dataType, i, "", groupAccount);
                                    // accountGroupMap uses the same "BrokerID-Account" key form as
                                    // accountMap, and the trade-button test counts both maps.
                                    Common.accountGroupMap[groupAccount.BrokerID + "-" + groupAccount.Account] = groupAccount;
                                    Common.dict_accountName[groupAccount.BrokerID + "-" + groupAccount.Account] = groupAccount.AccountName;

                                    Func.SystemLogger(Define.LogStatus.TIP, this, "(Group) Account=" + groupAccount.Account + " AccountName=" + groupAccount.AccountName + " AccountType=" + groupAccount.AccountType);

                                    // The sub-account keys of each group are stored in
                                    // accountGroupDetail under the group key "BrokerID-Account".
                                    int subAccountCount = groupAccount.GetSubAccountCount();
                                    // Each group gets a new list. A group with no sub-accounts
                                    // stores an empty list, which still marks its key as a group
                                    // for the removal step at the start of the next group
                                    // snapshot.
                                    List<string> subAccounts = new List<string>();
                                    for (int j = 0; j < subAccountCount; j++)
                                    {
                                        // Each sub-account is stored as the text returned, without
                                        // being split or checked against accountMap.
                                        string subAccount = groupAccount.GetSubAccountData(j);
                                        Func.SystemLogger(Define.LogStatus.TIP, this, "(Group) Sub Account=" + subAccount);
                                        subAccounts.Add(subAccount);
                                    }
                                    Common.accountGroupDetail[groupAccount.BrokerID + "-" + groupAccount.Account] = subAccounts;
                                }

                                // BeginInvoke returns a DispatcherOperation so this thread can
                                // wait for the clear to finish before the button thread starts.
                                DispatcherOperation groupOperation = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        // All group buttons are rebuilt from accountGroupMap, and
                                        // the thread below adds them back.
                                        wrapPanel_Group.Children.Clear();

                                        // This runs right after the group panel is cleared, so the
                                        // select-all box stays visible only if account buttons
                                        // remain. The group buttons added later by the worker
                                        // thread do not run this test again.
                                        if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                                        {
                                            checkBox_all.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            checkBox_all.Visibility = Visibility.Visible;
                                        }

                                        // This is the same enable rule as in the account case. It
                                        // runs after the group maps were rebuilt above, so it sees
                                        // the new group count.
                                        if (this.Visibility == Visibility.Visible)
                                        {
                                            if (Common.accountGroupMap.Count > 0 || Common.accountMap.Count > 0)
                                            {
                                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_EnableTradeButtons");
                                            }
                                            else
                                            {
                                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_DisableTradeButtons");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                // This waits until wrapPanel_Group has been cleared. Otherwise the
                                // button thread could add group buttons that this clear would then
                                // remove.
                                groupOperation.Wait();

                                // The group keys are copied before the loop, but each pass reads
                                // accountGroupMap by key. If a newer group snapshot has cleared
                                // the map by then, the lookup throws, and only that key is logged
                                // and skipped.
                                new System.Threading.Thread(new ThreadStart(delegate
                                {
                                    foreach (string groupKey in Common.accountGroupMap.Keys.ToList())
                                    {
                                        try
                                        {
                                            ADIAccount adiAccount = Common.accountGroupMap[groupKey];

                                            bool last = false;
                                            // Keys.ToList() is rebuilt on every pass. The last
                                            // flag is set only for the final group key.
                                            if (groupKey == Common.accountGroupMap.Keys.ToList().Last()) { last = true; }

                                            // true marks a group button. last is true only for the
                                            // key that was last in the map when the check ran.
                                            AddBtn(adiAccount, true, last);

                                            Func.SystemLogger(Define.LogStatus.TIP, this, "[TradeAPI_OnAccountUpdate] (Group) Account=" + adiAccount.Account + " AccountName=" + adiAccount.AccountName + " LoginID=" + adiAccount.LoginID + " Status=" + adiAccount.Status);

                                            if (default_BrokerAccount != "")
                                            {
                                                string temp = adiAccount.BrokerID + "-" + adiAccount.Account;
                                                // The default key is compared with group keys as
                                                // well. A default that names a group is added to the
                                                // shown list, and other groups are removed from it.
                                                if (temp == default_BrokerAccount)
                                                {
                                                    if (!Common.dict_groupID_showAcc[groupID].Contains(temp))
                                                    {
                                                        Common.dict_groupID_showAcc[groupID].Add(temp);
                                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                    }
                                                }
                                                else
                                                {
                                                    if (Common.dict_groupID_showAcc[groupID].Contains(temp))
                                                    {
                                                        Common.dict_groupID_showAcc[groupID].Remove(temp);
                                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                })).Start();
                            }
                            // The group maps and the shown list are updated before this break, and
                            // only the button thread may still be running.
                            break;
                        // A margin update covers one account, AccMask. Each record is one currency
                        // row, which is merged into an existing MarginData row or used to create
                        // one. Change flags then decide whether timers restart and sum messages go
                        // out.
                        case 9: // ACCOUNT_DATA_TYPE_MARGIN

                            // The header is logged only while this account is loading or when the
                            // result is empty or an error code, which limits log volume.
                            if (list_showLoading_margin.Contains(AccMask) || itemCount <= 0)
                            {
                                Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_MARGIN " + itemCount + " " + AccMask);
                            }
                            // This return leaves the whole method, not just this case. Any items
                            // still in onAccountUpdateQueue stay there until the next call, and
                            // list_showLoading_margin is not changed for this item.
                            if (AccMask == "")  // 不在訂閱名單的維持舊值
                            {
                                return;
                            }
                            // strLog_3 collects ExcessEquity and DynamicEquity per currency row,
                            // for example "B-1|5000000,7000000". Only a changed string replaces
                            // the stored one.
                            string strLog_3 = AccMask;
                            // Records are read in a first loop and applied in a second, so
                            // hasBaseCurrency is known for the whole account before any new row is
                            // added to the view.
                            List<ADIMargin> margins = new List<ADIMargin>();
                            bool hasBaseCurrency = false;
                            // A negative itemCount, such as the -200 failure code handled at the
                            // end, skips this loop. margins then stays empty, and only the flag
                            // and the load bookkeeping run.
                            for (int i = 0; i < itemCount; i++)
                            {
                                // A new ADIMargin is created for each index, because each one is
                                // kept in margins for the second loop.
                                ADIMargin margin = new ADIMargin();

                                TradeAPI.GetAccountData(dataType, i, AccMask, margin);
                                strLog_3 += "|" + margin.ExcessEquity + "," + margin.GetItemData("DynamicEquity");

                                string currToClient = margin.CurrencyToClient;
                                string currToSystem = margin.CurrencyToSystem;

                                // hasBaseCurrency is true when any row of this account is in the
                                // base currency. In that case only the base-currency row is added
                                // to the margin view. Otherwise, every new row is added.
                                if (currToClient == Common.BaseCurrencyString) { hasBaseCurrency = true; }

                                // Rows with an empty account are fetched and logged but are not
                                // kept.
                                if (margin.Account == "") continue;
                                // A row dropped here has still added its segment to strLog_3, and
                                // it may already have set hasBaseCurrency above.
                                margins.Add(margin);
                            }

                            // The flag is stored per account so other code can tell whether this
                            // account has a base-currency row.
                            Common.dict_broker_acc_hasBaseCurrency[AccMask] = hasBaseCurrency;

                            // Nothing is logged in this step. The dictionary only keeps the latest
                            // summary string per account.
                            if (!dict_rt_margin_log_string.ContainsKey(AccMask) || dict_rt_margin_log_string[AccMask] != strLog_3)
                            {
                                dict_rt_margin_log_string[AccMask] = strLog_3;
                            }

                            try
                            {
                                // Both flags gather over all rows of this account, so several
                                // changed rows still give one sum message and one timer restart
                                // after the loop.
                                bool sumChange = false;
                                bool mketValueChanged = false;
                                // margins holds one ADIMargin per currency. Each becomes or
                                // updates one MarginData, found by its five-part key.
                                foreach (ADIMargin margin in margins.ToList()) // ADIMargin每個幣別，每個幣別有一個AccountAndSymbol(ADIMargin)，Common.marginDatas是ADIMargin的集合
                                {
                                    // Each row has its own try block, so a failing row is logged
                                    // and the other rows are still applied.
                                    try
                                    {
                                        MarginData myData = null;
                                        // The dictionary lookup comes first. If that misses, a
                                        // linear search of list_all_margin on the same five fields
                                        // finds a row created without a dictionary entry.
                                        if (Common.dict_marginData.ContainsKey(margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToClient + "-" + margin.CurrencyToSystem + "-" + margin.GetItemData("OB")))
                                        {
                                            // The key is rebuilt from the record's fields. OB
                                            // comes from GetItemData, so a record with an empty OB
                                            // item gets a key that ends in "-". Example: broker B,
                                            // account 1, both currencies USD and OB "0" give
                                            // "B-1-USD-USD-0".
                                            myData = Common.dict_marginData[margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToClient + "-" + margin.CurrencyToSystem + "-" + margin.GetItemData("OB")];
                                        }
                                        if (myData == null)
                                        {
                                            foreach (var data in Common.list_all_margin)
                                            {
                                                // All five fields must match, and the first matching
                                                // row is used.
                                                if (data.BrokerID == margin.BrokerID && data.Account == margin.Account && data.CurrencyToClient == margin.CurrencyToClient && data.CurrencyToSystem == margin.CurrencyToSystem && data.OB == margin.GetItemData("OB"))
                                                {
                                                    myData = data;
                                                    break;
                                                }
                                            }
                                        }

                                        long _BeginningBalance, _PreCredit, _PreMortgage, _Mortgage, _Deposit, _Withdraw, _EndingBalance, _GrossPL, _Commissions, _CurrMargin, _FrozenMargin, _FrozenCommission, _OptionPremium, _FrozenCash, _Credit, _ExcessEquity, _ReserveBalance, _WithdrawQuota, _PreMargin, _CashIn, _DeliveryMargin;
                                        long _AvailableAmount, _RiskRate, _UsedMargin, _GrossOptionPL;

                                        // A new row starts with every amount set to long.MinValue,
                                        // the no-value sentinel. Because the sums below skip
                                        // sentinel values, the first fill never counts as a
                                        // change.
                                        if (myData == null)
                                        {
                                            myData = new MarginData(margin.AccountName, margin.LoginID, margin.BrokerID, margin.Account, long.MinValue, long.MinValue, long.MinValue, long.MinValue,
                                                long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue,
                                                long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, "-", long.MinValue,
                                                long.MinValue);
                                            // The row joins list_all_margin here at once, while
                                            // the view add is queued on the dispatcher. Other code
                                            // can therefore find the row in the list before it
                                            // appears in the view.
                                            Common.list_all_margin.Add(myData);
                                            // CurrencyToClient is set right away because the
                                            // base-currency test just below reads it from the new
                                            // row.
                                            myData.CurrencyToClient = margin.CurrencyToClient;

                                            try
                                            {
                                                // Example: an account with a base-currency row and a
                                                // foreign row shows only the base row, while an
                                                // account with only foreign rows shows all of them.
                                                // The rule applies only when a row is created, so
                                                // rows already in the view are not tested again.
                                                if (!hasBaseCurrency || myData.CurrencyToClient == Common.BaseCurrencyString)
                                                {
                                                    // When this group has no shown-account list, every
                                                    // account's row is shown. Otherwise only rows of
                                                    // listed accounts are shown.
                                                    if (!Common.dict_groupID_showAcc.ContainsKey(groupID) || Common.dict_groupID_showAcc[groupID].Contains(myData.BrokerID + "-" + myData.Account))
                                                    {
                                                        // The row is added to the shared view on the
                                                        // dispatcher. The fields below are filled on this
                                                        // thread and may be set before the add runs.
                                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                        {
                                                            Common.AddMarginData(myData);
                                                        }));
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                            // The dictionary entry is written after the list add,
                                            // so later updates find the row by key.
                                            Common.dict_marginData[margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToClient + "-" + margin.CurrencyToSystem + "-" + margin.GetItemData("OB")] = myData;
                                        }

                                        // The fields below are copied raw from the record.
                                        // long.MinValue in a field marks it as having no value and
                                        // is carried through to the row unscaled.
                                        _BeginningBalance = margin.BeginningBalance;
                                        _PreCredit = margin.PreCredit;
                                        _PreMortgage = margin.PreMortgage;
                                        _Mortgage = margin.Mortgage;
                                        _Deposit = margin.Deposit;
                                        _Withdraw = margin.Withdraw;
                                        _EndingBalance = margin.EndingBalance;
                                        _GrossPL = margin.GrossPL;
                                        // Extra items arrive as text. A missing or unparsable
                                        // value leaves 0 because TryParse writes 0 on failure.
                                        _GrossOptionPL = 0; Int64.TryParse(margin.GetItemData("GrossOptionPL"), out _GrossOptionPL);
                                        _Commissions = margin.Commissions;
                                        _CurrMargin = margin.CurrMargin;
                                        _FrozenMargin = margin.FrozenMargin;
                                        _FrozenCommission = margin.FrozenCommission;
                                        _OptionPremium = margin.OptionPremium;
                                        _FrozenCash = margin.FrozenCash;
                                        _Credit = margin.Credit;
                                        _ExcessEquity = margin.ExcessEquity;
                                        _ReserveBalance = margin.ReserveBalance;
                                        _WithdrawQuota = margin.WithdrawQuota;
                                        _PreMargin = margin.PreMargin;
                                        _CashIn = margin.CashIn;
                                        _DeliveryMargin = margin.DeliveryMargin;
                                        // AvailableAmount and RiskRate come from text items, so a
                                        // missing item gives 0, not the sentinel, and is shown as
                                        // 0.
                                        _AvailableAmount = 0; Int64.TryParse(margin.GetItemData("AvailableAmount"), out _AvailableAmount);
                                        _RiskRate = 0; Int64.TryParse(margin.GetItemData("RiskRate"), out _RiskRate);
                                        // Margin amounts are fixed-point integers scaled by
                                        // 1,000,000. long.MinValue marks a missing value and is
                                        // kept as the sentinel, not divided. Example: 12345678900
                                        // becomes 12345.6789.
                                        myData.AvailableAmount = _AvailableAmount == long.MinValue ? long.MinValue : (decimal)_AvailableAmount / 1000000;
                                        myData.RiskRate = _RiskRate == long.MinValue ? long.MinValue : (decimal)_RiskRate / 1000000;

                                        decimal temp_decimal = margin.MarginDeficit;
                                        // MarginDeficit is converted to decimal first. The
                                        // sentinel test still works because long.MinValue converts
                                        // to the same decimal.
                                        myData.MarginDeficit = temp_decimal == long.MinValue ? long.MinValue : temp_decimal / 1000000;

                                        // UsedMargin also comes from text. A missing item is shown
                                        // as 0, while the text "-9223372036854775808", which is
                                        // long.MinValue, parses to the sentinel and is kept.
                                        _UsedMargin = 0; Int64.TryParse(margin.GetItemData("UsedMargin"), out _UsedMargin);
                                        myData.UsedMargin = _UsedMargin == long.MinValue ? long.MinValue : (decimal)_UsedMargin / 1000000;

                                        // 動態權益總額＝當前權益+場外權益調整
                                        long TotalEquity = margin.TotalEquity;
                                        // These fund and special-product items default to 0, not
                                        // to the sentinel, so a missing item shows as 0.
                                        long tmp_PreFundMortgageIn = 0, tmp_PreFundMortgageOut = 0, tmp_FundMortgageIn = 0,
                                            tmp_FundMortgageOut = 0, tmp_FundMortgageAvailable = 0, tmp_MortgageableFund = 0,
                                            tmp_SpecProductMargin = 0, tmp_SpecProductFrozenMargin = 0, tmp_SpecProductCommission = 0,
                                            tmp_SpecProductFrozenCommission = 0, tmp_SpecProductPositionProfit = 0,
                                            tmp_SpecProductCloseProfit = 0, tmp_SpecProductPositionProfitByAlg = 0,
                                            tmp_SpecProductExchangeMargin = 0;

                                        Int64.TryParse(margin.GetItemData("PreFundMortgageIn"), out tmp_PreFundMortgageIn);
                                        Int64.TryParse(margin.GetItemData("PreFundMortgageOut"), out tmp_PreFundMortgageOut);
                                        Int64.TryParse(margin.GetItemData("FundMortgageIn"), out tmp_FundMortgageIn);
                                        Int64.TryParse(margin.GetItemData("FundMortgageOut"), out tmp_FundMortgageOut);
                                        Int64.TryParse(margin.GetItemData("FundMortgageAvailable"), out tmp_FundMortgageAvailable);
                                        Int64.TryParse(margin.GetItemData("MortgageableFund"), out tmp_MortgageableFund);
                                        Int64.TryParse(margin.GetItemData("SpecProductMargin"), out tmp_SpecProductMargin);
                                        Int64.TryParse(margin.GetItemData("SpecProductFrozenMargin"), out tmp_SpecProductFrozenMargin);
                                        Int64.TryParse(margin.GetItemData("SpecProductCommission"), out tmp_SpecProductCommission);
                                        Int64.TryParse(margin.GetItemData("SpecProductFrozenCommission"), out tmp_SpecProductFrozenCommission);
                                        Int64.TryParse(margin.GetItemData("SpecProductPositionProfit"), out tmp_SpecProductPositionProfit);
                                        Int64.TryParse(margin.GetItemData("SpecProductCloseProfit"), out tmp_SpecProductCloseProfit);
                                        Int64.TryParse(margin.GetItemData("SpecProductPositionProfitByAlg"), out tmp_SpecProductPositionProfitByAlg);
                                        Int64.TryParse(margin.GetItemData("SpecProductExchangeMargin"), out tmp_SpecProductExchangeMargin);

                                        // These text items keep long.MinValue unless a non-empty,
                                        // non-sentinel value parses. The matching field below is
                                        // written only when one did, so older values stay
                                        // otherwise.
                                        decimal tmp_FloatProfitByTrade = long.MinValue, tmp_FloatProfitByDate = long.MinValue, tmp_OpenTradeEquity = long.MinValue;
                                        string _str = "";

                                        // Each item is read into _str, tested, then parsed. If
                                        // parsing fails after the tests pass, decimal.TryParse
                                        // leaves 0, so a malformed item is written as 0 and the
                                        // older value is lost.
                                        _str = margin.GetItemData("FloatProfitByTrade");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_FloatProfitByTrade);
                                        }

                                        _str = margin.GetItemData("FloatProfitByDate");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_FloatProfitByDate);
                                        }

                                        _str = margin.GetItemData("FloatProfitByTrade");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_OpenTradeEquity);
                                        }

                                        decimal decRR = long.MinValue;
                                        _str = margin.GetItemData("ReferenceRiskRate");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out decRR);
                                        }

                                        // The TryExcessEquity item feeds ExcessEquity, while the
                                        // record's ExcessEquity field feeds ExcessEquity_Query, so
                                        // the two columns can show different values.
                                        decimal tmp_ExcessEquity = long.MinValue;
                                        _str = margin.GetItemData("TryExcessEquity");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_ExcessEquity);
                                        }

                                        decimal tmp_Dynamic = long.MinValue;
                                        // The DynamicEquity item feeds Dynamic, while the record's
                                        // TotalEquity feeds Dynamic_Query.
                                        _str = margin.GetItemData("DynamicEquity");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(margin.GetItemData("DynamicEquity"), out tmp_Dynamic);
                                        }

                                        decimal tmp_NetLiquidityValue = long.MinValue;
                                        // The MarketPremium item is stored as NetLiquidityValue.
                                        _str = margin.GetItemData("MarketPremium");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(margin.GetItemData("MarketPremium"), out tmp_NetLiquidityValue);
                                        }

                                        decimal tmp_OTEnPL = long.MinValue;
                                        // The FutureProfitByDay item is stored as OTEnPL.
                                        _str = margin.GetItemData("FutureProfitByDay");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_OTEnPL);
                                        }

                                        decimal tmp_MVO = long.MinValue;
                                        // The OptionPremiumCoin item is stored as MVO, and the
                                        // StockReferenceMarket item below is stored as MVS.
                                        _str = margin.GetItemData("OptionPremiumCoin");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_MVO);
                                        }

                                        decimal tmp_MVS = long.MinValue;
                                        _str = margin.GetItemData("StockReferenceMarket");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_MVS);
                                        }

                                        decimal tmp_GrossAssetValue = long.MinValue;
                                        _str = margin.GetItemData("GrossAssetValue");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_GrossAssetValue);
                                        }

                                        decimal tmp_BondNetMarketValue = long.MinValue;
                                        _str = margin.GetItemData("BondNetMarketValue");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_BondNetMarketValue);
                                        }

                                        decimal tmp_SHPurchaseLimitAmt = long.MinValue;
                                        _str = margin.GetItemData("SHPurchaseLimitAmt");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_SHPurchaseLimitAmt);
                                        }

                                        decimal tmp_SHPurchaseLimitAmtRest = long.MinValue;
                                        _str = margin.GetItemData("SHPurchaseLimitAmtRest");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_SHPurchaseLimitAmtRest);
                                        }

                                        decimal tmp_SZPurchaseLimitAmt = long.MinValue;
                                        _str = margin.GetItemData("SZPurchaseLimitAmt");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_SZPurchaseLimitAmt);
                                        }

                                        decimal tmp_SZPurchaseLimitAmtRest = long.MinValue;
                                        _str = margin.GetItemData("SZPurchaseLimitAmtRest");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_SZPurchaseLimitAmtRest);
                                        }

                                        decimal tmp_StockMarketValue = long.MinValue;
                                        _str = margin.GetItemData("StockMarketValue");
                                        if (_str != "" && _str != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(_str, out tmp_StockMarketValue);
                                        }

                                        // sumChange is set when a previously filled total differs
                                        // from the new scaled value. Rows still at the sentinel
                                        // are ignored, so the first fill never triggers a sum
                                        // refresh.
                                        if (myData.Commission != long.MinValue && myData.Commission != _Commissions / 1000000)
                                            sumChange = true;
                                        // Example: a stored GrossPL of 100 and a raw _GrossPL of
                                        // 150000000 give 150, which differs, so sumChange is set.
                                        // A stored sentinel skips the test.
                                        if (myData.GrossPL != long.MinValue && myData.GrossPL != _GrossPL / 1000000)
                                            sumChange = true;
                                        if (myData.FloatProfitByTrade != long.MinValue && myData.FloatProfitByTrade != tmp_FloatProfitByTrade / 1000000)
                                            sumChange = true;
                                        if (myData.FloatProfitByDate != long.MinValue && myData.FloatProfitByDate != tmp_FloatProfitByDate / 1000000)
                                            sumChange = true;
                                        if (myData.OTEnPL != long.MinValue && myData.OTEnPL != tmp_OTEnPL / 1000000)
                                            sumChange = true;

                                        if (myData.NetLiquidityValue != long.MinValue && myData.NetLiquidityValue != tmp_NetLiquidityValue / 1000000)
                                            sumChange = true;
                                        if (myData.Dynamic != long.MinValue && myData.Dynamic != tmp_Dynamic / 1000000)
                                            sumChange = true;

                                        // A change in the queried total equity restarts the market
                                        // value, net value and leverage timers. The old value is
                                        // compared before Dynamic_Query is overwritten a few lines
                                        // below.
                                        if ((decimal)TotalEquity / 1000000 != myData.Dynamic_Query && myData.Dynamic_Query != long.MinValue)
                                            mketValueChanged = true;

                                        string curCurrencyToClient = margin.CurrencyToClient;
                                        string curCurrencyToSystem = margin.CurrencyToSystem;

                                        // The currencies are rewritten on every update, so a row
                                        // found by the linear search also takes the latest
                                        // record's values.
                                        myData.CurrencyToClient = curCurrencyToClient;
                                        myData.CurrencyToSystem = curCurrencyToSystem;
                                        // The same rule applies to every field: the sentinel stays
                                        // the sentinel, and any other value is divided by
                                        // 1,000,000.
                                        myData.BeginningBalance = _BeginningBalance == long.MinValue ? long.MinValue : (decimal)_BeginningBalance / 1000000;
                                        myData.PreCredit = _PreCredit == long.MinValue ? long.MinValue : (decimal)_PreCredit / 1000000;
                                        myData.PreMortgage = _PreMortgage == long.MinValue ? long.MinValue : (decimal)_PreMortgage / 1000000;
                                        myData.Mortgage = _Mortgage == long.MinValue ? long.MinValue : (decimal)_Mortgage / 1000000;
                                        myData.Deposit = _Deposit == long.MinValue ? long.MinValue : (decimal)_Deposit / 1000000;
                                        myData.Withdraw = _Withdraw == long.MinValue ? long.MinValue : (decimal)_Withdraw / 1000000;
                                        myData.EndingBalance = _EndingBalance == long.MinValue ? long.MinValue : (decimal)_EndingBalance / 1000000;
                                        myData.GrossPL = _GrossPL == long.MinValue ? long.MinValue : (decimal)_GrossPL / 1000000;
                                        myData.GrossOptionPL = _GrossOptionPL == long.MinValue ? long.MinValue : (decimal)_GrossOptionPL / 1000000; //期权盈亏
                                        myData.Commission = _Commissions == long.MinValue ? long.MinValue : (decimal)_Commissions / 1000000; // 交易手续费
                                        myData.CurrMargin = _CurrMargin == long.MinValue ? long.MinValue : (decimal)_CurrMargin / 1000000;
                                        myData.FrozenMargin = _FrozenMargin == long.MinValue ? long.MinValue : (decimal)_FrozenMargin / 1000000;
                                        myData.FrozenCommission = _FrozenCommission == long.MinValue ? long.MinValue : (decimal)_FrozenCommission / 1000000;
                                        myData.OptionPremium = _OptionPremium == long.MinValue ? long.MinValue : (decimal)_OptionPremium / 1000000;
                                        myData.FrozenCash = _FrozenCash == long.MinValue ? long.MinValue : (decimal)_FrozenCash / 1000000;
                                        myData.Credit = _Credit == long.MinValue ? long.MinValue : (decimal)_Credit / 1000000;
                                        myData.ReserveBalance = _ReserveBalance == long.MinValue ? long.MinValue : (decimal)_ReserveBalance / 1000000;
                                        myData.WithdrawQuota = _WithdrawQuota == long.MinValue ? long.MinValue : (decimal)_WithdrawQuota / 1000000;
                                        myData.PreMargin = _PreMargin == long.MinValue ? long.MinValue : (decimal)_PreMargin / 1000000;
                                        myData.CashIn = _CashIn == long.MinValue ? long.MinValue : (decimal)_CashIn / 1000000;
                                        myData.DeliveryMargin = _DeliveryMargin == long.MinValue ? long.MinValue : (decimal)_DeliveryMargin / 1000000;
                                        myData.ExcessEquity_Query = _ExcessEquity == long.MinValue ? long.MinValue : (decimal)_ExcessEquity / 1000000;
                                        myData.Dynamic_Query = TotalEquity == long.MinValue ? long.MinValue : (decimal)TotalEquity / 1000000;
                                        // These fields have no sentinel branch. A missing item
                                        // stays 0 and is shown as 0, while the long.MinValue text
                                        // would be scaled like any other value, giving
                                        // -9223372036854.775808.
                                        myData.PreFundMortgageIn = (decimal)tmp_PreFundMortgageIn / 1000000;
                                        myData.PreFundMortgageOut = (decimal)tmp_PreFundMortgageOut / 1000000;
                                        myData.FundMortgageIn = (decimal)tmp_FundMortgageIn / 1000000;
                                        myData.FundMortgageOut = (decimal)tmp_FundMortgageOut / 1000000;
                                        myData.FundMortgageAvailable = (decimal)tmp_FundMortgageAvailable / 1000000;
                                        myData.MortgageableFund = (decimal)tmp_MortgageableFund / 1000000;
                                        myData.SpecProductMargin = (decimal)tmp_SpecProductMargin / 1000000;
                                        myData.SpecProductFrozenMargin = (decimal)tmp_SpecProductFrozenMargin / 1000000;
                                        myData.SpecProductCommission = (decimal)tmp_SpecProductCommission / 1000000;
                                        myData.SpecProductFrozenCommission = (decimal)tmp_SpecProductFrozenCommission / 1000000;
                                        myData.SpecProductPositionProfit = (decimal)tmp_SpecProductPositionProfit / 1000000;
                                        myData.SpecProductCloseProfit = (decimal)tmp_SpecProductCloseProfit / 1000000;
                                        myData.SpecProductPositionProfitByAlg = (decimal)tmp_SpecProductPositionProfitByAlg / 1000000;
                                        myData.SpecProductExchangeMargin = (decimal)tmp_SpecProductExchangeMargin / 1000000;

                                        // Fields parsed from text are written only when a value
                                        // arrived. A missing item keeps the last value shown.
                                        if (tmp_FloatProfitByTrade != long.MinValue)
                                            myData.FloatProfitByTrade = tmp_FloatProfitByTrade / 1000000;
                                        if (tmp_FloatProfitByDate != long.MinValue)
                                            myData.FloatProfitByDate = tmp_FloatProfitByDate / 1000000;
                                        if (tmp_OpenTradeEquity != long.MinValue)
                                            myData.OpenTradeEquity = tmp_OpenTradeEquity / 1000000;
                                        if (decRR != long.MinValue)
                                            myData.RefRisk = decRR / 1000000;
                                        if (tmp_OTEnPL != long.MinValue)
                                            myData.OTEnPL = tmp_OTEnPL / 1000000;
                                        if (tmp_ExcessEquity != long.MinValue)
                                            myData.ExcessEquity = tmp_ExcessEquity / 1000000;
                                        // Dynamic is written here, after sumChange was computed
                                        // from its old value above, so that test compares the
                                        // previous update with this one.
                                        if (tmp_Dynamic != long.MinValue)
                                            myData.Dynamic = tmp_Dynamic / 1000000;
                                        if (tmp_NetLiquidityValue != long.MinValue)
                                            myData.NetLiquidityValue = tmp_NetLiquidityValue / 1000000;
                                        if (tmp_MVO != long.MinValue)
                                            myData.MVO = tmp_MVO / 1000000;
                                        if (tmp_MVS != long.MinValue)
                                            myData.MVS = tmp_MVS / 1000000;
                                        if (tmp_BondNetMarketValue != long.MinValue)
                                            myData.BondNetMarketValue = tmp_BondNetMarketValue / 1000000;
                                        if (tmp_GrossAssetValue != long.MinValue)
                                            myData.GrossAssetValue = tmp_GrossAssetValue / 1000000;
                                        if (tmp_SHPurchaseLimitAmt != long.MinValue)
                                            myData.SHPurchaseLimitAmt = tmp_SHPurchaseLimitAmt / 1000000;
                                        if (tmp_SHPurchaseLimitAmtRest != long.MinValue)
                                            myData.SHPurchaseLimitAmtRest = tmp_SHPurchaseLimitAmtRest / 1000000;
                                        if (tmp_SZPurchaseLimitAmt != long.MinValue)
                                            myData.SZPurchaseLimitAmt = tmp_SZPurchaseLimitAmt / 1000000;
                                        if (tmp_SZPurchaseLimitAmtRest != long.MinValue)
                                            myData.SZPurchaseLimitAmtRest = tmp_SZPurchaseLimitAmtRest / 1000000;
                                        if (tmp_StockMarketValue != long.MinValue)
                                            myData.StockMarketValue = tmp_StockMarketValue / 1000000;

                                        // When OrderManager_Jalrelor is "1", the extra fields
                                        // below are filled and some values set above are
                                        // overwritten.
                                        if (OrderManager_Jalrelor == "1")//境管
                                        {
                                            // In this mode the values come from decimal properties
                                            // and are tested against the sentinel after
                                            // conversion, the same way as MarginDeficit.
                                            decimal _NetPL = margin.NetPL;
                                            myData.NetPL = _NetPL == long.MinValue ? long.MinValue : _NetPL / 1000000;

                                            decimal _ExchangeClearinigFee = margin.ExchangeClearinigFee;
                                            myData.ExchangeClearinigFee = _ExchangeClearinigFee == long.MinValue ? long.MinValue : _ExchangeClearinigFee / 1000000;

                                            string TransactTime;
                                            // Example: a TransactTime of 0 gives "00:00:00", not
                                            // an empty string, because the arithmetic and
                                            // formatting still succeed.
                                            try
                                            {
                                                // TransactTime is an HHmmss integer. Example: 93015
                                                // gives hours 9, minutes 30 and seconds 15, shown as
                                                // 09:30:15.
                                                TransactTime = String.Format("{0:00}:{1:00}:{2:00}", (margin.TransactTime / 10000) % 100, (margin.TransactTime / 100) % 100, margin.TransactTime % 100);
                                            }
                                            catch (Exception)
                                            {
                                                TransactTime = "";
                                            }
                                            myData.TransactTime = TransactTime; //交易时间

                                            myData.LoginID = margin.LoginID; // 员工代码
                                            myData.UserName = margin.UserName; // 员工名称


                                            long _TransactDate;    // 交易日期
                                            _TransactDate = margin.TransactDate;
                                            // TransactDate is shown as its raw digits, or "-" when
                                            // missing.
                                            myData.TransactDate = _TransactDate == long.MinValue ? "-" : _TransactDate.ToString();

                                            decimal _CashActivity = margin.CashActivity;
                                            myData.CashActivity = _CashActivity == long.MinValue ? long.MinValue : _CashActivity / 1000000;

                                            decimal _OptionNetMarketValue = margin.OptionNetMarketValue;
                                            myData.OptionNetMarketValue = _OptionNetMarketValue == long.MinValue ? long.MinValue : _OptionNetMarketValue / 1000000;

                                            decimal _InitialMarginRequirement = margin.InitialMarginRequirement;
                                            myData.InitialMarginRequirement = _InitialMarginRequirement == long.MinValue ? long.MinValue : _InitialMarginRequirement / 1000000;

                                            decimal _PreDeposit = margin.PreDeposit;
                                            myData.PreDeposit = _PreDeposit == long.MinValue ? long.MinValue : _PreDeposit / 1000000;

                                            decimal _ExchangeMargin = margin.ExchangeMargin;
                                            myData.ExchangeMargin = _ExchangeMargin == long.MinValue ? long.MinValue : _ExchangeMargin / 1000000;

                                            decimal _ExerciseIncome = margin.ExerciseIncome;
                                            myData.ExerciseIncome = _ExerciseIncome == long.MinValue ? long.MinValue : _ExerciseIncome / 1000000;

                                            decimal _BrokerageFee = margin.BrokerageFee;
                                            myData.BrokerageFee = _BrokerageFee == long.MinValue ? long.MinValue : _BrokerageFee / 1000000;

                                            decimal _AccountValueAtMarket = margin.AccountValueAtMarket;
                                            myData.AccountValueAtMarket = _AccountValueAtMarket == long.MinValue ? long.MinValue : _AccountValueAtMarket / 1000000;

                                            decimal _ExchangeDeliveryMargin = margin.ExchangeDeliveryMargin;
                                            myData.ExchangeDeliveryMargin = _ExchangeDeliveryMargin == long.MinValue ? long.MinValue : _ExchangeDeliveryMargin / 1000000;

                                            decimal _CurrencyConversionRate = margin.CurrencyConversionRate;
                                            // The conversion rate is shown unscaled as text, with
                                            // "-" for the sentinel.
                                            myData.CurrencyConversionRate = _CurrencyConversionRate == long.MinValue ? "-" : _CurrencyConversionRate.ToString();

                                            decimal _IncomeBalance = margin.IncomeBalance;
                                            myData.IncomeBalance = _IncomeBalance == long.MinValue ? long.MinValue : _IncomeBalance / 1000000;

                                            decimal _Interest = margin.Interest;
                                            myData.Interest = _Interest == long.MinValue ? long.MinValue : _Interest / 1000000;

                                            decimal _InterestBase = margin.InterestBase;
                                            myData.InterestBase = _InterestBase == long.MinValue ? long.MinValue : _InterestBase / 1000000;

                                            decimal _ConvertedAccountValueAtMkt = margin.ConvertedAccountValueAtMkt;
                                            myData.ConvertedAccountValueAtMkt = _ConvertedAccountValueAtMkt == long.MinValue ? long.MinValue : _ConvertedAccountValueAtMkt / 1000000;

                                            decimal temp_decimal_2;
                                            temp_decimal_2 = 0;
                                            // These items use decimal.TryParse on text. A missing
                                            // or malformed item leaves 0 and is shown as 0, while
                                            // the long.MinValue text parses to the sentinel and is
                                            // kept.
                                            decimal.TryParse(margin.GetItemData("UPLForOptions"), out temp_decimal_2);
                                            myData.UPLForOptions = temp_decimal_2 == long.MinValue ? long.MinValue : temp_decimal_2 / 1000000;

                                            // 所有期权多头权益总额（market）
                                            decimal omni_long_mvo;
                                            omni_long_mvo = 0;
                                            decimal.TryParse(margin.GetItemData("LongOptionNetMarketValue"), out omni_long_mvo);
                                            myData.LongOptionNetMarketValue = omni_long_mvo == long.MinValue ? long.MinValue : omni_long_mvo / 1000000;

                                            // 所有期权空头权益总额（market）
                                            decimal omni_short_mvo;
                                            omni_short_mvo = 0;
                                            decimal.TryParse(margin.GetItemData("ShortOptionNetMarketValue"), out omni_short_mvo);
                                            myData.ShortOptionNetMarketValue = omni_short_mvo == long.MinValue ? long.MinValue : omni_short_mvo / 1000000;

                                            decimal temp_decimal_1;
                                            temp_decimal_1 = 0;
                                            // MarginExcess is set here from its own item. It may
                                            // be replaced below by the
                                            // MaintenanceMarginRequirement item when that item
                                            // holds a value.
                                            decimal.TryParse(margin.GetItemData("MarginExcess"), out temp_decimal_1);
                                            myData.MarginExcess = temp_decimal_1 == long.MinValue ? long.MinValue : temp_decimal_1 / 1000000;

                                            decimal temp_decimal_3;
                                            temp_decimal_3 = 0;
                                            decimal.TryParse(margin.GetItemData("AdjustedEquity"), out temp_decimal_3);
                                            myData.AdjustedEquity = temp_decimal_3 == long.MinValue ? long.MinValue : temp_decimal_3 / 1000000;

                                            decimal temp_21;
                                            temp_21 = 0;
                                            decimal.TryParse(margin.GetItemData("ExchangeRate"), out temp_21);
                                            // The exchange rate and OB (at 1091) are shown as
                                            // unscaled text. An unparsable value gives "0",
                                            // because TryParse leaves 0.
                                            myData.ExchangeRate = temp_21 == long.MinValue ? "-" : temp_21.ToString();

                                            decimal temp_22;
                                            temp_22 = 0;
                                            decimal.TryParse(margin.GetItemData("_DayTradeMargin"), out temp_22);
                                            myData.DayTradeMargin = temp_22 == long.MinValue ? long.MinValue : temp_22 / 1000000;

                                            decimal temp_23;
                                            temp_23 = 0;
                                            decimal.TryParse(margin.GetItemData("EFTXMargin"), out temp_23);
                                            myData.EFTXMargin = temp_23 == long.MinValue ? long.MinValue : temp_23 / 1000000;

                                            decimal temp_24;
                                            temp_24 = 0;
                                            decimal.TryParse(margin.GetItemData("WithholdPremiun"), out temp_24);
                                            myData.WithholdPremiun = temp_24 == long.MinValue ? long.MinValue : temp_24 / 1000000;

                                            decimal temp_25;
                                            temp_25 = 0;
                                            // The row key was built from the raw OB text, but the
                                            // shown OB is the parsed decimal, so the two can
                                            // differ in form. Example: raw "01" appears in the
                                            // key, while "1" is shown.
                                            decimal.TryParse(margin.GetItemData("OB"), out temp_25);
                                            myData.OB = temp_25 == long.MinValue ? "-" : temp_25.ToString();

                                            decimal temp_27;
                                            temp_27 = 0;
                                            decimal.TryParse(margin.GetItemData("PreTotalEquity"), out temp_27);
                                            myData.PreTotalEquity = temp_27 == long.MinValue ? long.MinValue : temp_27 / 1000000;

                                            decimal temp_28;
                                            temp_28 = 0;
                                            decimal.TryParse(margin.GetItemData("ToatlRiskInterests_Night"), out temp_28);
                                            myData.ToatlRiskInterests_Night = temp_28 == long.MinValue ? long.MinValue : temp_28 / 1000000;

                                            decimal temp_29;
                                            temp_29 = 0;
                                            decimal.TryParse(margin.GetItemData("OpenFutureEquity_Night"), out temp_29);
                                            myData.OpenFutureEquity_Night = temp_29 == long.MinValue ? long.MinValue : temp_29 / 1000000;


                                            decimal temp_30;
                                            temp_30 = 0;
                                            decimal.TryParse(margin.GetItemData("RiskInterests_Night"), out temp_30);
                                            myData.RiskInterests_Night = temp_30 == long.MinValue ? long.MinValue : temp_30 / 1000000;

                                            myData.GrossPL = _GrossPL == long.MinValue ? long.MinValue : (decimal)_GrossPL / 1000000;
                                            decimal toko_Equity;
                                            toko_Equity = 0;
                                            // The Msg items replace the values set above only when
                                            // present and not the sentinel. For example,
                                            // MsgExcessEquity overrides ExcessEquity.
                                            if (margin.GetItemData("MsgEquity") != "")
                                            {
                                                if (margin.GetItemData("MsgEquity") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(margin.GetItemData("MsgEquity"), out toko_Equity);
                                                    // Here Equity is set only from MsgEquity. When that
                                                    // item is missing or holds the long.MinValue text,
                                                    // the row keeps its earlier Equity.
                                                    myData.Equity = toko_Equity / 1000000;
                                                }
                                            }
                                            decimal toko_Excess;
                                            toko_Excess = 0;
                                            if (margin.GetItemData("MsgExcessEquity") != "")
                                            {
                                                if (margin.GetItemData("MsgExcessEquity") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(margin.GetItemData("MsgExcessEquity"), out toko_Excess);
                                                    // MsgExcessEquity runs after the TryExcessEquity
                                                    // assignment above, so in this mode it wins when
                                                    // both items hold values.
                                                    myData.ExcessEquity = toko_Excess / 1000000;
                                                }
                                            }
                                            decimal toko_MarginExcess;
                                            toko_MarginExcess = 0;
                                            if (margin.GetItemData("MaintenanceMarginRequirement") != "")
                                            {
                                                if (margin.GetItemData("MaintenanceMarginRequirement") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(margin.GetItemData("MaintenanceMarginRequirement"), out toko_MarginExcess);
                                                    myData.MarginExcess = toko_MarginExcess / 1000000;
                                                }
                                            }
                                            decimal toko_SumEquity;
                                            toko_SumEquity = 0;
                                            if (margin.GetItemData("MsgTotalEquity") != "")
                                            {
                                                if (margin.GetItemData("MsgTotalEquity") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(margin.GetItemData("MsgTotalEquity"), out toko_SumEquity);
                                                    myData.SumEquity = toko_SumEquity / 1000000;
                                                }
                                            }
                                            decimal toko_Risk;
                                            toko_Risk = 0;
                                            if (margin.GetItemData("MsgMarginLevel") != "")
                                            {
                                                if (margin.GetItemData("MsgMarginLevel") != long.MinValue.ToString())
                                                {
                                                    decimal.TryParse(margin.GetItemData("MsgMarginLevel"), out toko_Risk);
                                                    // Risk is stored as text after scaling. Example:
                                                    // 1500000 gives "1.5".
                                                    myData.Risk = (toko_Risk / 1000000).ToString();
                                                }
                                            }
                                            decimal toko_FloatProfitByTrade;
                                            toko_FloatProfitByTrade = 0;
                                            if (margin.GetItemData("MsgOpenTradeEquity") != "")
                                            {
                                                if (margin.GetItemData("MsgOpenTradeEquity") != long.MinValue.ToString())
                                                {
                                                    string xx = margin.GetItemData("MsgOpenTradeEquity");
                                                    decimal.TryParse(xx, out toko_FloatProfitByTrade);
                                                    // MsgOpenTradeEquity runs after the
                                                    // FloatProfitByTrade update above, so in this mode
                                                    // it overrides that item when present.
                                                    myData.FloatProfitByTrade = toko_FloatProfitByTrade / 1000000;
                                                }
                                            }
                                        }


                                        // MVO and MVS are looked up by
                                        // "BrokerID-Account-CurrencyToSystem", with 0 when absent.
                                        decimal MVO = 0;
                                        if (Common.m_dict_AccMVO.ContainsKey(myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem))
                                            MVO = Common.m_dict_AccMVO[myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem];
                                        decimal MVS = 0;
                                        if (Common.m_dict_AccMVS.ContainsKey(myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem))
                                            MVS = Common.m_dict_AccMVS[myData.BrokerID + "-" + myData.Account + "-" + myData.CurrencyToSystem];

                                        // Every row of a successful query sends its own update,
                                        // keyed "BrokerID-Account-CurrencyToClient".
                                        if (itemCount >= 0)
                                        {
                                            // Example: broker B, account 1 and currency USD send
                                            // "B-1-USD". A row that threw earlier in this try
                                            // block sends nothing.
                                            Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToClient, "OrderManager_AccountMarginUpdate");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }



                                // The three timers restart once per update, after all rows are
                                // applied, however many rows changed their total equity.
                                if (mketValueChanged)
                                {
                                    this.StartTimer_CalcSumMarketValue();
                                    this.StartTimer_CalcNetMarketValue();
                                    this.StartTimer_CalcPositionLeverageRatio();
                                }

                                if (sumChange)
                                {
                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_MarginDataSumChange");
                                }

                                // itemCount 0 or more ends this account's margin load. When no
                                // account is left pending, the reload-done message is sent.
                                if (itemCount >= 0)
                                {
                                    // A successful update clears this account's pending margin
                                    // load. The done message then goes out whenever the list is
                                    // empty, even if this account was not pending.
                                    if (list_showLoading_margin.Contains(AccMask))
                                    {
                                        list_showLoading_margin.Remove(AccMask);

                                        Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_margin remove acc=" + AccMask);
                                    }
                                    if (list_showLoading_margin.Count == 0)
                                    {
                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_MarginReloadOK");
                                    }
                                }
                                else if (itemCount == -200)
                                {
                                    // A -200 failure drops the account and shows the failure
                                    // window only if the account was pending. Unlike the success
                                    // path, no done message is sent, even when the list becomes
                                    // empty.
                                    if (list_showLoading_margin.Contains(AccMask))
                                    {
                                        list_showLoading_margin.Remove(AccMask);
                                        Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_margin remove acc=" + AccMask);

                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, 4, "OrderManager_ShowQueryMarginFailMsgWindow");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            break;
                        // Both position data types share one path. dataType only changes the
                        // header log line and is passed on to GetAccountData.
                        case 6: // ACCOUNT_DATA_TYPE_POSITION
                        case 8: // ACCOUNT_DATA_TYPE_DETAIL_POSITION

                            // The temp list is cleared before the checks below, so it is emptied
                            // even when the update is then ignored.
                            Common.list_all_position_temp.Clear();
                            if (dataType == 6)
                            {
                                Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_POSITION itemCount=" + itemCount + " AccMash=" + AccMask);
                            }
                            else if (dataType == 8)
                            {
                                Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_DETAIL_POSITION itemCount=" + itemCount + " AccMash=" + AccMask);
                            }

                            // These returns also leave the dequeue loop, so later queued updates
                            // wait for the next call. list_all_position_temp has already been
                            // cleared at this point.
                            if (AccMask == "") return;
                            // A negative itemCount returns before the dispatcher pass. A -200
                            // failure first ends this account's load and shows the failure window.
                            if (itemCount < 0)
                            {
                                if (itemCount == -200 && list_showLoading_position.Contains(AccMask))
                                {
                                    list_showLoading_position.Remove(AccMask);
                                    Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_position remove acc=" + AccMask);

                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, 5, "OrderManager_ShowQueryPositionFailMsgWindow");
                                }
                                return;
                            }
                            // Positions are read and applied on the dispatcher at ContextIdle, so
                            // the queue loop moves on without waiting.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                try
                                {
                                    string last_brokerID = "";
                                    string last_account = "";
                                    // symbols gathers the combination keys seen in this snapshot.
                                    // It is local to this delegate, so each update builds its own
                                    // set.
                                    List<string> symbols = new List<string>();
                                    // strLog starts with the account key and gains one segment per
                                    // combination record. Example: "B-1|X,2,0,2,1" for a record
                                    // shown as X with long total 2, short total 0, quantity 2 and
                                    // side 1.
                                    string strLog = AccMask;
                                    // These reads run on the dispatcher thread, so the whole loop,
                                    // including every GetAccountData call, keeps the UI thread
                                    // busy until it ends. itemCount and AccMask are the values
                                    // captured from this queue item.
                                    for (int i = 0; i < itemCount; i++)
                                    {
                                        try
                                        {
                                            ADIPosition pos = new ADIPosition();

                                            // A return value other than 1 means the record at i
                                            // was not filled, so it is skipped.
                                            int rr = TradeAPI.GetAccountData(dataType, i, AccMask, pos);
                                            if (rr != 1)
                                            {
                                                Func.SystemLogger(Define.LogStatus.TIP, this, "GetAccountData ret=" + rr + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                                                continue;
                                            }

                                            // These totals stay 0 unless a combination item
                                            // parses, and they are replaced only for combination
                                            // records.
                                            int sumLongQty = 0, sumShortQty = 0;
                                            int todayLongQty = 0, todayShortQty = 0;

                                            // The last broker and account are recorded before the
                                            // empty-symbol check, so even a record with no symbol
                                            // updates them.
                                            last_brokerID = pos.BrokerID;
                                            last_account = pos.Account;
                                            if (pos.Symbol == "") continue;

                                            // Only combination symbols (TC.F2, TC.O2, TC.FO) are
                                            // handled here. Every other position is skipped by the
                                            // else branch.
                                            if (pos.Symbol.Contains("TC.F2") || pos.Symbol.Contains("TC.O2") || pos.Symbol.Contains("TC.FO")) // 組合
                                            {
                                                // A combination with no long, short or net quantity
                                                // hides and zeroes the matching row in
                                                // list_all_position2. The match is on account,
                                                // symbol, OptCombID and SpreadTypeString. The row
                                                // stays in the list.
                                                if (pos.SumLongQty <= 0 && pos.SumShortQty <= 0 && pos.Quantity <= 0) // 沒部位
                                                {
                                                    // The loop stops at the first match, so only one row
                                                    // is hidden even if several rows match the same four
                                                    // fields.
                                                    foreach (PositionData heldData in Common.list_all_position2.ToList())
                                                    {
                                                        if (heldData.Account == pos.Account && heldData.Symbol == pos.Symbol && heldData.OptCombID == pos.GetItemData("OptCombID") && heldData.SpreadTypeString == pos.GetItemData("SpreadTypeString"))
                                                        {
                                                            heldData.IsShow = false;
                                                            heldData.Qty = 0;
                                                            heldData.SumLongQty = 0;
                                                            heldData.SumShortQty = 0;
                                                            // CalcMarketValue runs after Qty and the long and
                                                            // short totals are zeroed, but before TQty and YQty
                                                            // are.
                                                            heldData.CalcMarketValue();
                                                            heldData.TQty = 0;
                                                            heldData.YQty = 0;

                                                            break;
                                                        }
                                                    }
                                                    // The continue skips the rest of the record, so an
                                                    // empty combination adds nothing to symbols. The
                                                    // sweep after the loop then removes its hidden row
                                                    // from list_all_position2.
                                                    continue;
                                                }

                                                // The key "Symbol,OptCombID,SpreadTypeString"
                                                // records that this combination is still held. After
                                                // the loop, rows of this account missing from the
                                                // set are dropped.
                                                symbols.Add(pos.Symbol + "," + pos.GetItemData("OptCombID") + "," + pos.GetItemData("SpreadTypeString"));

                                                string srt_CombLongPosition = pos.GetItemData("CombLongPosition");
                                                string srt_CombShortPosition = pos.GetItemData("CombShortPosition");
                                                // For combinations, the long and short totals come
                                                // from the combination position items, not from
                                                // SumLongQty/SumShortQty. An unparsable value gives
                                                // 0.
                                                int.TryParse(srt_CombLongPosition, out sumLongQty);
                                                int.TryParse(srt_CombShortPosition, out sumShortQty);

                                                string str_LongSelfCloseVolume = pos.GetItemData("LongSelfCloseVolume");
                                                string str_ShortSelfCloseVolume = pos.GetItemData("ShortSelfCloseVolume");
                                                // For combinations, today's long and short
                                                // quantities come from the self-close volume items.
                                                // A missing item gives 0.
                                                int.TryParse(str_LongSelfCloseVolume, out todayLongQty);
                                                int.TryParse(str_ShortSelfCloseVolume, out todayShortQty);
                                                Func.SystemLogger(Define.LogStatus.TIP, this,
                                     string.Format("Query Account={0},Symbol={1},Quantity={2},SumLongQty={3},SumShortQty={4},TodayLongQty={5},TodayShortQty={6},YdLongQty={7},YdShortQty={8},LongFrozen={9},ShortFrozen={10},Side={11},AvgPrice={12},UsedMargin={13},OpenPrice={14},OpenCost={15},CombPosition={16},LongAvailable={17},ShortAvailable={18},CombLongPosiiton={19},CombShortPosition={20},LongAvgPrice={21},ShortAvgPrice={22},Lock_ExecFrozen={23},LongSelfCloseVolume={24},ShortSelfCloseVolume={25},SpreadType={26},OptCombCode={27},OptCombID={28},SpreadTypeString={29}",
                                     pos.Account, pos.Symbol, pos.Quantity, pos.SumLongQty, pos.SumShortQty, pos.TodayLongQty, pos.TodayShortQty, pos.YdLongQty, pos.YdShortQty, pos.LongFrozen, pos.ShortFrozen, pos.Side, pos.AvgPrice, pos.UsedMargin,
                                     pos.OpenPrice, pos.OpenCost, pos.CombPosition, pos.LongAvailable, pos.ShortAvailable, srt_CombLongPosition, srt_CombShortPosition, pos.LongAvgPrice, pos.ShortAvgPrice, pos.Lock_ExecFrozen, str_LongSelfCloseVolume, str_ShortSelfCloseVolume,
                                     pos.GetItemData("SpreadType"), pos.GetItemData("OptCombCode"), pos.GetItemData("OptCombID"), pos.GetItemData("SpreadTypeString"))
                                 );

                                                // The log segment uses the record's SumLongQty and
                                                // SumShortQty, not the combination totals parsed
                                                // above.
                                                strLog += "|" + TCoreAPI.Util.GetProductShowName2(pos.Symbol) + "," + pos.SumLongQty + "," + pos.SumShortQty + "," + pos.Quantity + "," + pos.Side;
                                            }
                                            else
                                            {
                                                continue;
                                            }

                                            string SetPRIADJ, ShowName, UpdateTime, ExpirationDate, SpreadType, SpreadTypeString;
                                            decimal Profit, SettlementProfit;
                                            Profit = 0;
                                            SettlementProfit = 0;
                                            // Profit and SettlementProfit are passed as the
                                            // long.MinValue sentinel, meaning no value yet.
                                            Profit = long.MinValue;
                                            SettlementProfit = long.MinValue;
                                            string OptCombID, OptCombCode, HedgeFlag, HedgeFlag2;
                                            int EnableAmt;
                                            SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(pos.Symbol).SetPRIADJ;
                                            ShowName = "";
                                            ShowName = TCoreAPI.Util.GetProductShowName(pos.Symbol);
                                            try
                                            {
                                                // Example: a TransactTime of 143005 gives
                                                // "14:30:05".
                                                UpdateTime = String.Format("{0:00}:{1:00}:{2:00}", (pos.TransactTime / 10000) % 100, (pos.TransactTime / 100) % 100, pos.TransactTime % 100);
                                            }
                                            catch (Exception)
                                            {
                                                UpdateTime = "";
                                            }
                                            ExpirationDate = TCoreAPI.Util.GetExpirationDate(pos.Symbol);

                                            SpreadType = pos.GetItemData("SpreadType");
                                            // An empty spread type is treated as "0".
                                            if (SpreadType == "") SpreadType = "0";
                                            SpreadTypeString = pos.GetItemData("SpreadTypeString");

                                            OptCombID = pos.GetItemData("OptCombID");
                                            OptCombCode = pos.GetItemData("OptCombCode");
                                            // When OptCombCode is empty, GroupCode is used in its
                                            // place.
                                            if (OptCombCode == "") OptCombCode = pos.GetItemData("GroupCode");

                                            EnableAmt = 0;
                                            string str_EnableAmt = pos.GetItemData("OptCombEnableAmount");
                                            // A missing or malformed OptCombEnableAmount leaves
                                            // EnableAmt at 0.
                                            int.TryParse(str_EnableAmt, out EnableAmt);


                                            HedgeFlag = pos.GetItemData("HedgeFlag");
                                            HedgeFlag2 = pos.GetItemData("HedgeFlag2");

                                            // Position amounts are scaled by 10,000,000,000, not
                                            // by the 1,000,000 used for margin. Example: a
                                            // UsedMargin of 25000000000000 becomes 2500.
                                            // Quantities at or below int.MinValue are shown as 0.
                                            PositionData myData = new PositionData(pos.Account, ShowName, pos.Side.ToString(),
                                                pos.Quantity, pos.TodayLongQty - pos.TodayShortQty, pos.YdLongQty - pos.YdShortQty,
                                                pos.Side == 1 ? pos.Quantity : 0, pos.Side == 2 ? pos.Quantity : 0,
                                                pos.AvgPrice, pos.LongAvgPrice, pos.ShortAvgPrice, Profit, SettlementProfit, pos.BrokerID, pos.Symbol, pos.SymbolA, pos.SymbolB,
                                                pos.CurrencyToSystem, pos.AccountName,
                                                pos.UsedMargin == long.MinValue ? long.MinValue : (decimal)pos.UsedMargin / 10000000000, pos.FrozenMargin == long.MinValue ? long.MinValue : (decimal)pos.FrozenMargin / 10000000000,
                                                pos.Commission == long.MinValue ? long.MinValue : (decimal)pos.Commission / 10000000000,
                                                pos.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(pos.Symbol, pos.StrikePrice),
                                                pos.CallPut,
                                                pos.SettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(pos.Symbol, pos.SettlementPrice),
                                                pos.PrevSettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(pos.Symbol, pos.PrevSettlementPrice), "", "", "",
                                                0, true, 0,
                                                pos.LongFrozen <= int.MinValue ? 0 : pos.LongFrozen,
                                                pos.ShortFrozen <= int.MinValue ? 0 : pos.ShortFrozen,
                                                pos.LongFrozenAmount <= long.MinValue ? 0 : pos.LongFrozenAmount,
                                                pos.ShortFrozenAmount <= long.MinValue ? 0 : pos.ShortFrozenAmount,
                                                pos.OpenVolume <= int.MinValue ? 0 : pos.OpenVolume, pos.CloseVolume <= int.MinValue ? 0 : pos.CloseVolume,
                                                pos.PositionCost == long.MinValue ? long.MinValue : (decimal)pos.PositionCost / 10000000000,
                                                pos.OpenCost == long.MinValue ? long.MinValue : (decimal)pos.OpenCost / 10000000000,
                                                pos.OpenAmount == long.MinValue ? long.MinValue : (decimal)pos.OpenAmount / 10000000000,
                                                pos.CloseAmount == long.MinValue ? long.MinValue : (decimal)pos.CloseAmount / 10000000000,
                                                pos.CloseProfitByDate == long.MinValue ? long.MinValue : (decimal)pos.CloseProfitByDate / 10000000000,
                                                pos.CloseProfitByTrade == long.MinValue ? long.MinValue : (decimal)pos.CloseProfitByTrade / 10000000000,
                                                pos.PreMargin == long.MinValue ? long.MinValue : (decimal)pos.PreMargin / 10000000000,
                                                pos.FrozenCash == long.MinValue ? long.MinValue : (decimal)pos.FrozenCash / 10000000000,
                                                pos.CashIn == long.MinValue ? long.MinValue : (decimal)pos.CashIn / 10000000000,
                                                pos.StrikeFrozen <= int.MinValue ? 0 : pos.StrikeFrozen,
                                                pos.StrikeFrozenAmount == long.MinValue ? long.MinValue : (decimal)pos.StrikeFrozenAmount / 10000000000,
                                                pos.AbandonFrozen <= int.MinValue ? 0 : pos.AbandonFrozen,
                                                sumLongQty <= int.MinValue ? 0 : sumLongQty,
                                                sumShortQty <= int.MinValue ? 0 : sumShortQty,
                                                pos.CombLongFrozen <= int.MinValue ? 0 : pos.CombLongFrozen,
                                                pos.CombShortFrozen <= int.MinValue ? 0 : pos.CombShortFrozen,
                                                pos.Covered <= int.MinValue ? 0 : pos.Covered,
                                                pos.TodayLongQty <= int.MinValue ? 0 : pos.TodayLongQty,
                                                pos.TodayShortQty <= int.MinValue ? 0 : pos.TodayShortQty,
                                                pos.YdLongQty <= int.MinValue ? 0 : pos.YdLongQty,
                                                pos.YdShortQty <= int.MinValue ? 0 : pos.YdShortQty,
                                                pos.WorkingLong <= int.MinValue ? 0 : pos.WorkingLong,
                                                pos.WorkingShort <= int.MinValue ? 0 : pos.WorkingShort,
                                                UpdateTime,
                                                pos.Lock_ExecFrozen <= int.MinValue ? 0 : pos.Lock_ExecFrozen,
                                                pos.LongAvailable <= int.MinValue ? 0 : pos.LongAvailable,
                                                pos.ShortAvailable <= int.MinValue ? 0 : pos.ShortAvailable,
                                                pos.TdBuyQty <= int.MinValue ? 0 : pos.TdBuyQty,
                                                pos.TdSellQty <= int.MinValue ? 0 : pos.TdSellQty,
                                                pos.TdTotalQty <= int.MinValue ? 0 : pos.TdTotalQty,
                                                pos.OpenPrice == long.MinValue ? 0 : pos.OpenPrice,
                                                pos.Exchange,
                                                ExpirationDate,
                                                SpreadType, SpreadTypeString,
                                                todayLongQty <= int.MinValue ? 0 : todayLongQty, todayShortQty <= int.MinValue ? 0 : todayShortQty,
                                                SetPRIADJ, OptCombID, OptCombCode,
                                                EnableAmt <= int.MinValue ? 0 : EnableAmt, HedgeFlag, HedgeFlag2);

                                            if (pos.Side == 2)
                                            {
                                                decimal temp_PositionCost = myData.PositionCost == long.MinValue ? 0 : myData.PositionCost;
                                            }
                                            myData.dataobj = myData;
                                            // Futures and stock symbols get a fixed delta of 1,
                                            // formatted with Common.frac_Delta decimals. For
                                            // example, with 2 decimals it shows "1.00".
                                            if (myData.Symbol.StartsWith("TC.F.") || myData.Symbol.StartsWith("TC.S."))
                                            {
                                                myData.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                            }

                                            // The per-symbol dictionaries are keyed Account +
                                            // Symbol with no separator. A dictionary is written
                                            // only when its field is not the sentinel.
                                            decimal usedMargin = myData.UsedMargin == long.MinValue ? 0 : myData.UsedMargin;
                                            if (myData.UsedMargin != long.MinValue)
                                                Common.m_dict_UsedMargin[myData.Account + myData.Symbol] = usedMargin;
                                            if (myData.FrozenMargin != long.MinValue)
                                                Common.m_dict_FrozenMargin[myData.Account + myData.Symbol] = myData.FrozenMargin;
                                            if (myData.Commission != long.MinValue)
                                                Common.m_dict_Commission[myData.Account + myData.Symbol] = myData.Commission;
                                            if (myData.OpenAmount != long.MinValue)
                                                Common.m_dict_OpenAmount[myData.Account + myData.Symbol] = myData.OpenAmount;
                                            if (myData.CloseAmount != long.MinValue)
                                                Common.m_dict_CloseAmount[myData.Account + myData.Symbol] = myData.CloseAmount;
                                            if (myData.CloseProfitByDate != long.MinValue)
                                                Common.m_dict_CloseProfitByDate[myData.Account + myData.Symbol] = myData.CloseProfitByDate;
                                            if (myData.CloseProfitByTrade != long.MinValue)
                                                Common.m_dict_CloseProfitByTrade[myData.Account + myData.Symbol] = myData.CloseProfitByTrade;
                                            if (myData.PreMargin != long.MinValue)
                                                Common.m_dict_PreMargin[myData.Account + myData.Symbol] = myData.PreMargin;
                                            if (myData.FrozenCash != long.MinValue)
                                                Common.m_dict_FrozenCash[myData.Account + myData.Symbol] = myData.FrozenCash;
                                            if (myData.CashIn != long.MinValue)
                                                Common.m_dict_CashIn[myData.Account + myData.Symbol] = myData.CashIn;
                                            // StrikeFrozen, AbandonFrozen and the combination
                                            // counts are written for every record with no sentinel
                                            // test, unlike the amounts above.
                                            Common.m_dict_StrikeFrozen[myData.Account + myData.Symbol] = myData.StrikeFrozen;
                                            if (myData.StrikeFrozenAmount != long.MinValue)
                                                Common.m_dict_StrikeFrozenAmount[myData.Account + myData.Symbol] = myData.StrikeFrozenAmount;
                                            Common.m_dict_AbandonFrozen[myData.Account + myData.Symbol] = myData.AbandonFrozen;
                                            Common.m_dict_CombLongPosition[myData.Account + myData.Symbol] = myData.CombLongPosition;
                                            Common.m_dict_CombShortPosition[myData.Account + myData.Symbol] = myData.CombShortPosition;
                                            Common.m_dict_CombLongFrozen[myData.Account + myData.Symbol] = myData.CombLongFrozen;
                                            Common.m_dict_CombShortFrozen[myData.Account + myData.Symbol] = myData.CombShortFrozen;

                                            // This call is made inside the dispatcher delegate, so
                                            // each row is handed on from the UI thread, one record
                                            // at a time.
                                            SendMessageToUC4(myData, false);

                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }

                                    // The position summary is logged only when it differs from the
                                    // last one logged for this account.
                                    if (!dict_q_position_log_string.ContainsKey(AccMask) || dict_q_position_log_string[AccMask] != strLog)
                                    {
                                        // The 8 is joined as text, so the logged line begins with
                                        // "8strLog=".
                                        Func.SystemLogger(Define.LogStatus.TIP, this, 8 + "strLog=" + strLog);
                                        dict_q_position_log_string[AccMask] = strLog;
                                    }
                                    // Any row of this account that is not in the current snapshot
                                    // is zeroed, hidden and removed, so closed combinations
                                    // disappear.
                                    foreach (PositionData myData in Common.list_all_position2.ToList())
                                    {
                                        // Only rows of this account are swept, so a position
                                        // update for one account leaves the combination rows of
                                        // other accounts as they are.
                                        if (myData.BrokerID + "-" + myData.Account == AccMask)
                                        {
                                            if (!symbols.Contains(myData.Symbol + "," + myData.OptCombID + "," + myData.SpreadTypeString))
                                            {
                                                myData.IsShow = false;
                                                myData.Qty = 0;
                                                myData.SumLongQty = 0;
                                                myData.SumShortQty = 0;
                                                myData.CalcMarketValue();
                                                myData.TQty = 0;
                                                myData.YQty = 0;
                                                Common.list_all_position2.Remove(myData);
                                            }
                                        }
                                    }

                                    // UpdatePosition carries an empty string as its payload, while
                                    // the general refresh that follows carries null.
                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, "", "OrderManager_UpdatePosition");
                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_RefreshPositionData2");

                                    // Each non-empty group key gets its own refresh message after
                                    // the general one.
                                    foreach (string key in Common.dict_groupID_showAcc.Keys)
                                    {
                                        if (key != "")
                                        {
                                            Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, key, "OrderManager_RefreshPositionData2");
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                                // itemCount is never negative here because of the earlier return,
                                // so the -200 branch below is not reached from this path.
                                if (itemCount >= 0)
                                {
                                    if (list_showLoading_position.Contains(AccMask))
                                    {
                                        list_showLoading_position.Remove(AccMask);
                                        Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_position remove acc=" + AccMask);
                                    }
                                    if (list_showLoading_position.Count == 0)
                                    {
                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_PositionReloadOK");
                                    }
                                }
                                else if (itemCount == -200)
                                {
                                    if (list_showLoading_position.Contains(AccMask))
                                    {
                                        list_showLoading_position.Remove(AccMask);
                                        Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_position remove acc=" + AccMask);

                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, 5, "OrderManager_ShowQueryPositionFailMsgWindow");
                                    }
                                }
                            }));
                            // The break is reached as soon as the delegate is queued. This
                            // account's position bookkeeping runs later on the dispatcher.
                            break;
                        // For exercise status of one account, records are read and their times
                        // converted on the draining thread. The account's rows are then replaced
                        // on the dispatcher.
                        case 21: // ACCOUNT_DATA_TYPE_EXERCISE_STATUS
                            {
                                Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_EXERCISE_STATUS" + " itemCount=" + itemCount + " AccMash=" + AccMask
                              );
                                // As in the other cases, an empty AccMask stops processing of the
                                // rest of the queue for this call.
                                if (AccMask == "") return;

                                List<ExerciseData> list_edata = new List<ExerciseData>();

                                // Exercise records are read on this thread. The shared list is
                                // replaced later on the dispatcher.
                                for (int i = 0; i < itemCount; i++)
                                {
                                    try
                                    {
                                        if (AccMask == "") continue;
                                        ADIExerciseStatus exercise = new ADIExerciseStatus();

                                        int ret1 = TradeAPI.GetAccountData(dataType, i, AccMask, exercise);

                                        string LoginID = exercise.GetItemData("LoginID");                        // 员工编号
                                        string UserName = exercise.GetItemData("UserName");                      // 员工名称
                                        string BrokerID = exercise.GetItemData("BrokerID");
                                        string BrokerName = exercise.GetItemData("BrokerName");
                                        string Account = exercise.GetItemData("Account");                        // 账户编号
                                        string AccountName = exercise.GetItemData("AccountName");                // 账户名称
                                        string Symbol = exercise.GetItemData("Symbol");
                                        string Volume = exercise.GetItemData("Volume");                          // 执行数量
                                        string OffsetFlag = exercise.GetItemData("OffsetFlag");                  // 开平标志
                                        string HedgeFlag = exercise.GetItemData("HedgeFlag");                    // 投机套保标志
                                        string ActionType = exercise.GetItemData("ActionType");
                                        string PosiDirection = exercise.GetItemData("PosiDirection");
                                        string ReservePositionFlag = exercise.GetItemData("ReservePositionFlag");
                                        string CloseFlag = exercise.GetItemData("CloseFlag");
                                        string RequestID = exercise.GetItemData("RequestID");
                                        string ExchangeID = exercise.GetItemData("ExchangeID");                  // 交易所 ID
                                        string ExchangeInstID = exercise.GetItemData("ExchangeInstID");          // 交易所合约代码
                                        string TradingDay = exercise.GetItemData("TradingDay");                  // 交易日
                                        string SettlementID = exercise.GetItemData("SettlementID");              // 结算集合编号
                                        string InsertDate = exercise.GetItemData("InsertDate");
                                        string InsertTime = exercise.GetItemData("InsertTime");                  // 委托时间(HHmmss)
                                        string CancelTime = exercise.GetItemData("CancelTime");                  //取消时间(HHmmss)
                                        string ExecResult = exercise.GetItemData("ExecResult");
                                        string StatusMsg = exercise.GetItemData("StatusMsg");                    // 备注
                                        string ExecOrderSysID = exercise.GetItemData("ExecOrderSysID");
                                        string ExecStatus = exercise.GetItemData("ExecStatus");
                                        string UpdateTime = exercise.GetItemData("UpdateTime");                  //最后確認行權的時間(HHmmss)
                                        string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(Symbol).SetPRIADJ;    //商品特性
                                        string SelfCloseFlag = exercise.GetItemData("SelfCloseFlag");            //Self cover flag
                                        string SymbolA = exercise.GetItemData("SymbolA");
                                        string SymbolB = exercise.GetItemData("SymbolB");
                                        string SpreadType = exercise.GetItemData("SpreadType");
                                        string SpreadTypeString = exercise.GetItemData("SpreadTypeString");
                                        // These lines go to System.Diagnostics trace listeners,
                                        // separately from Func.SystemLogger.
                                        System.Diagnostics.Trace.WriteLine("行權=================================");
                                        System.Diagnostics.Trace.WriteLine("insert_date = " + InsertDate);
                                        System.Diagnostics.Trace.WriteLine("insert_time = " + InsertTime);
                                        System.Diagnostics.Trace.WriteLine("cancel_time = " + CancelTime);
                                        System.Diagnostics.Trace.WriteLine("Symbol = " + Symbol);

                                        string timeOnly = "";
                                        string InsertDateConv = "";
                                        // A numeric time of at most six digits with no colon is
                                        // read as HHmmss. Example: "93015" becomes "09:30:15". A
                                        // time that already has colons is used as is.
                                        if (InsertTime != "" && InsertTime.Length <= 6 && InsertTime.IndexOf(':') < 0)
                                        {
                                            int InsertTimeInt32 = 0;
                                            // A colon-free time of up to six characters that is
                                            // not a number leaves timeOnly empty.
                                            if (int.TryParse(InsertTime, out InsertTimeInt32))
                                            {
                                                timeOnly = String.Format("{0:00}:{1:00}:{2:00}", (InsertTimeInt32 / 10000) % 100, (InsertTimeInt32 / 100) % 100, InsertTimeInt32 % 100);
                                            }
                                        }
                                        else
                                        {
                                            // A time longer than six characters also takes this
                                            // branch and is used as given.
                                            timeOnly = InsertTime;
                                        }
                                        // An eight-digit date is split as YYYY/MM/DD. An empty
                                        // date shows as "-", and anything else is kept unchanged.
                                        if (InsertDate.Length >= 8)
                                        {
                                            // Example: "12345678" becomes "1234/56/78". Only the
                                            // first eight characters are used, so longer input is
                                            // cut.
                                            InsertDateConv = InsertDate.Substring(0, 4) + "/" + InsertDate.Substring(4, 2) + "/" + InsertDate.Substring(6, 2);
                                        }
                                        else if (InsertDate == "")
                                        {
                                            InsertDateConv = "-";
                                        }
                                        else
                                        {
                                            // A date of one to seven characters, other than a lone
                                            // "-", is kept as given. Its length is not 10, so the
                                            // time is then left unconverted.
                                            InsertDateConv = InsertDate;
                                        }
                                        // Insert date and time are taken as UTC and converted to
                                        // local time, which can move the date by a day. Only a
                                        // converted date of length 10 is converted. A parse
                                        // failure clears only the time.
                                        if (InsertDateConv != "" && InsertDateConv != "-")
                                        {
                                            try
                                            {
                                                if (InsertDateConv.Length == 10)
                                                {
                                                    // Example: with a local offset of +8 hours, 23:30:00
                                                    // UTC becomes 07:30:00 local time, and the date
                                                    // moves to the next day. A malformed date or time
                                                    // makes DateTime.Parse throw, and the catch then
                                                    // clears the time.
                                                    DateTime dt2 = DateTime.SpecifyKind(DateTime.Parse(InsertDateConv + " " + timeOnly), DateTimeKind.Utc);
                                                    DateTime dt = dt2.ToLocalTime();
                                                    InsertDateConv = dt.ToString("yyyy/MM/dd");
                                                    timeOnly = dt.ToString("HH:mm:ss");
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                timeOnly = "";
                                            }
                                        }
                                        else
                                        {
                                            // Without a date, only the time is converted from UTC
                                            // to local time. DateTime.Parse uses today's date for
                                            // this.
                                            try
                                            {
                                                InsertDateConv = "-";
                                                // An empty time reaches DateTime.Parse as an empty
                                                // string, which throws, so the time stays empty.
                                                timeOnly = DateTime.SpecifyKind(DateTime.Parse(timeOnly), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                            }
                                            catch (Exception)
                                            {
                                                timeOnly = "";
                                            }
                                        }

                                        // Update and cancel times follow the same HHmmss rule and
                                        // are converted from UTC to local time. A failed parse
                                        // gives an empty string.
                                        if (UpdateTime != "" && UpdateTime.Length <= 6 && UpdateTime.IndexOf(':') < 0)
                                        {
                                            int UpdateTimeInt32 = 0;
                                            if (int.TryParse(UpdateTime, out UpdateTimeInt32))
                                            {
                                                UpdateTime = String.Format("{0:00}:{1:00}:{2:00}", (UpdateTimeInt32 / 10000) % 100, (UpdateTimeInt32 / 100) % 100, UpdateTimeInt32 % 100);
                                            }
                                        }
                                        string UpdateTimeConv = "";
                                        if (UpdateTime != "")
                                        {
                                            try
                                            {
                                                // The time is parsed on its own, so DateTime.Parse
                                                // takes today's date, and only the converted time of
                                                // day is kept. Example: with a +8 hour offset,
                                                // 20:00:00 UTC is shown as 04:00:00.
                                                UpdateTimeConv = DateTime.SpecifyKind(DateTime.Parse(UpdateTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                            }
                                            catch (Exception)
                                            {
                                                UpdateTimeConv = "";
                                            }
                                        }

                                        if (CancelTime != "" && CancelTime.Length <= 6 && CancelTime.IndexOf(':') < 0)
                                        {
                                            int CancelTimeInt32 = 0;
                                            if (int.TryParse(CancelTime, out CancelTimeInt32))
                                            {
                                                CancelTime = String.Format("{0:00}:{1:00}:{2:00}", (CancelTimeInt32 / 10000) % 100, (CancelTimeInt32 / 100) % 100, CancelTimeInt32 % 100);
                                            }
                                        }
                                        string CancelTimeConv = "";
                                        if (CancelTime != "")
                                        {
                                            try
                                            {
                                                CancelTimeConv = DateTime.SpecifyKind(DateTime.Parse(CancelTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                            }
                                            catch (Exception)
                                            {
                                                CancelTimeConv = "";
                                            }
                                        }
                                        Func.SystemLogger(Define.LogStatus.TIP, this,
                                      string.Format("exercise Account={0},Symbol={1},Volume={2},ExecResult={3},RequestID={4},ExecOrderSysID={5},InsertTime={6}",
                                      Account, Symbol, Volume, ExecResult, RequestID, ExecOrderSysID, timeOnly));
                                        // A record with an empty symbol is logged but not added.
                                        if (Symbol == "") continue;

                                        ExerciseData myData = new ExerciseData(LoginID, UserName, BrokerID, BrokerName, Account, AccountName, Symbol,
                                            Volume, OffsetFlag, HedgeFlag, ActionType, PosiDirection, ReservePositionFlag, CloseFlag, RequestID, ExchangeID, ExchangeInstID,
                                            TradingDay, SettlementID, InsertDateConv, timeOnly, CancelTimeConv, ExecResult, StatusMsg, ExecOrderSysID,
                                            ExecStatus, UpdateTimeConv, SetPRIADJ, SelfCloseFlag, SymbolA, SymbolB, SpreadType, SpreadTypeString);
                                        list_edata.Add(myData);

                                    }
                                    catch (Exception ex)
                                    {
                                        // A record that throws is logged and skipped, and the
                                        // remaining records are still collected.
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                                // list_edata is complete before this delegate is queued and is
                                // only read inside it, so the draining thread and the dispatcher
                                // do not use it at the same time.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        try
                                        {
                                            // This account's old exercise rows are removed before
                                            // the new ones are sent. The update therefore replaces
                                            // this account's rows entirely and leaves other
                                            // accounts alone.
                                            foreach (ExerciseData data in Common.exerciseDatas.Cast<ExerciseData>().ToList())
                                            {
                                                if (data.BrokerID + "-" + data.Account == AccMask)
                                                {
                                                    Common.exerciseDatas.Remove(data);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }

                                        // New rows are sent after the account's old rows are gone.
                                        // With zero records, the account's exercise rows are
                                        // simply cleared.
                                        foreach (ExerciseData myData in list_edata)
                                        {
                                            SendMessageToExerciseStatus(myData);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                            break;
                        // Closed trades for one account are rebuilt on a worker thread. The view
                        // is torn down and the old rows are removed, each record adds an opening
                        // and a closing row, and then the summary is rebuilt and the view
                        // recreated.
                        case 12: // ACCOUNT_DATA_TYPE_FUTURE_CLOSED
                            {
                                Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_FUTURE_CLOSED" + " itemCount=" + itemCount + " AccMash=" + AccMask
                              );
                                // An empty AccMask returns before the worker thread starts, so the
                                // closed-trade lists and views are left untouched.
                                if (AccMask == "") return;
                                // The drain does not wait for this thread, so two closed-trade
                                // updates for the same account can run at the same time on
                                // separate threads.
                                new Thread(new ThreadStart(delegate
                                {
                                    try
                                    {
                                        // The closed-trade view is torn down first and rebuilt at
                                        // the end, so it never shows a half-replaced list.
                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, DispatcherPriority.Normal, "OrderManager_ClosedPositionData_DeleteView");
                                        // This lock guards closedPositionDatas against changes
                                        // from other threads. The same lock is taken below when
                                        // rows are added.
                                        lock (Common.closedPositionDatas)
                                        {
                                            if (Common.closedPositionDatas != null)
                                            {
                                                foreach (ClosedPositionData myData in Common.closedPositionDatas.Cast<ClosedPositionData>().ToList())
                                                {
                                                    // Null entries are removed together with this
                                                    // account's old rows.
                                                    if (myData == null)
                                                    {
                                                        Common.closedPositionDatas.Remove(myData);
                                                    }
                                                    else if (myData.BrokerID + "-" + myData.Account == AccMask)
                                                    {
                                                        Common.closedPositionDatas.Remove(myData);
                                                    }
                                                }
                                            }
                                        }

                                        // A negative itemCount, such as the -200 and -300 codes
                                        // handled below, skips this loop, so the account's old
                                        // rows are removed and none are added.
                                        for (int i = 0; i < itemCount; i++)
                                        {
                                            try
                                            {
                                                if (AccMask == "") continue;
                                                ADIFutureClosedPosition closedPos = new ADIFutureClosedPosition();
                                                int ret1 = TradeAPI.GetAccountData(dataType, i, AccMask, closedPos);
                                                // Only a return value of 1 counts as a filled
                                                // record. Other values are logged and the record is
                                                // skipped.
                                                if (ret1 != 1)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.TIP, this, "GetAccountData ret=" + ret1 + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                                                    continue;
                                                }

                                                string Account = closedPos.Account;
                                                string AccountName = closedPos.AccountName;
                                                string BrokerID = closedPos.BrokerID;
                                                string BrokerName = closedPos.BrokerName;
                                                // Closed-trade amounts use the 10,000,000,000 scale.
                                                // The sentinel stays long.MinValue.
                                                decimal CloseProfitByDate = closedPos.CloseProfitByDate == long.MinValue ? long.MinValue : (decimal)closedPos.CloseProfitByDate / 10000000000;
                                                decimal CloseProfitByTrade = closedPos.CloseProfitByTrade == long.MinValue ? long.MinValue : (decimal)closedPos.CloseProfitByTrade / 10000000000;
                                                decimal Fee = closedPos.Fee == long.MinValue ? long.MinValue : (decimal)closedPos.Fee / 10000000000;
                                                decimal Tax = closedPos.Tax == long.MinValue ? long.MinValue : (decimal)closedPos.Tax / 10000000000;
                                                string OrderID = closedPos.OrderID;
                                                string OrgOrderID = closedPos.OrgOrderID;
                                                int Side = closedPos.Side;
                                                string Symbol = closedPos.Symbol;
                                                // The closing row is dated with TradingDay, split as
                                                // yyyy/MM/dd when it has at least eight characters.
                                                string TransactDate = closedPos.TradingDay.ToString();
                                                string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(Symbol).SetPRIADJ;//商品特性
                                                string Exchange = closedPos.Exchange;
                                                // The "N" format adds group separators and two
                                                // decimals. Example: 1234 gives "1,234.00".
                                                string CloseVolumeString = closedPos.CloseQuantity.ToString("N"); // 處理千分位
                                                int CloseQuantity = closedPos.CloseQuantity;
                                                Func.SystemLogger(Define.LogStatus.TIP, this,
                                                         "ACCOUNT_DATA_TYPE_FUTURE_CLOSED Account=" + Account + " BrokerID=" + BrokerID + " Symbol=" + Symbol + " OpenPrice=" + closedPos.OpenPrice + " ClosePrice=" + closedPos.ClosePrice
                                                         );


                                                string OpenDate = closedPos.OpenDate.ToString();
                                                // A zero or negative OpenDate is shown as empty. A
                                                // positive value of at least eight digits is split
                                                // as yyyy/MM/dd, and a shorter one is kept as
                                                // digits.
                                                if (closedPos.OpenDate > 0)
                                                {
                                                    try
                                                    {
                                                        if (OpenDate.Length >= 8)
                                                        {
                                                            OpenDate = OpenDate.Substring(0, 4) + "/" + OpenDate.Substring(4, 2) + "/" + OpenDate.Substring(6, 2);
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                        OpenDate = "";
                                                    }
                                                }
                                                else
                                                {
                                                    OpenDate = "";
                                                }
                                                if (TransactDate.Length >= 8)
                                                {
                                                    TransactDate = TransactDate.Substring(0, 4) + "/" + TransactDate.Substring(4, 2) + "/" + TransactDate.Substring(6, 2);
                                                }
                                                string temp;
                                                int temp_Int32;
                                                temp = closedPos.TransactDate.ToString(); // 實際成交日期
                                                string TransactTime = "";
                                                try
                                                {
                                                    if (temp.Length >= 8)
                                                    {
                                                        temp = temp.Substring(0, 4) + "/" + temp.Substring(4, 2) + "/" + temp.Substring(6, 2);
                                                    }
                                                    temp_Int32 = closedPos.TransactTime;
                                                    TransactTime = String.Format("{0:00}:{1:00}:{2:00}", (temp_Int32 / 10000) % 100, (temp_Int32 / 100) % 100, temp_Int32 % 100);
                                                }
                                                catch (Exception)
                                                {
                                                    TransactTime = "";
                                                }
                                                // Both legs of a trade share one timestamp Index.
                                                // The suffix " 0" marks the opening leg and " 1" the
                                                // closing leg, so the two can be ordered as a pair.
                                                string Index = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
                                                // myData is the closing leg: close price, realized
                                                // profit, fees and tax, dated with the trading day.
                                                ClosedPositionData myData = new ClosedPositionData();
                                                myData.Account = Account;
                                                myData.AccountName = AccountName;
                                                myData.BrokerID = BrokerID;
                                                myData.BrokerName = BrokerName;
                                                myData.ClosePrice = closedPos.ClosePrice;
                                                myData.CloseProfitByDate = CloseProfitByDate;
                                                myData.CloseProfitByTrade = CloseProfitByTrade;
                                                myData.CloseVolume = CloseQuantity;
                                                myData.Fee = Fee;
                                                // The closing row has no open price, so the sentinel
                                                // marks it as empty.
                                                myData.OpenPrice = long.MinValue;
                                                myData.OrderID = OrderID;
                                                myData.OrgOrderID = OrgOrderID;
                                                myData.Side = Side;
                                                myData.Symbol = Symbol;
                                                myData.Tax = Tax;
                                                myData.TransactDate = TransactDate;
                                                myData.Index = Index + " 1";
                                                myData.SetPRIADJ = SetPRIADJ;
                                                myData.Exchange = Exchange;
                                                // The close price also fills the average price on
                                                // the closing row's side: LongAvgPrice for side 1,
                                                // ShortAvgPrice for side 2, and neither for any
                                                // other side.
                                                if (Side == 1) { myData.LongAvgPrice = closedPos.ClosePrice; }
                                                else if (Side == 2) { myData.ShortAvgPrice = closedPos.ClosePrice; }
                                                // Colors: 0 for zero profit, 1 (red) for a gain, 2
                                                // (green) for a loss.
                                                int color = 0;
                                                // The color uses the raw fixed-point profit. Only
                                                // the sign matters, so no scaling is needed. A
                                                // sentinel profit is negative and gets color 2.
                                                if (closedPos.CloseProfitByDate == 0)
                                                {
                                                    color = 0;// normal
                                                }
                                                else if (closedPos.CloseProfitByDate > 0)
                                                {
                                                    color = 1;// red
                                                }
                                                else if (closedPos.CloseProfitByDate < 0)
                                                {
                                                    color = 2;// green
                                                }
                                                myData.ColorCloseProfitByDate = color;
                                                int color2 = 0;
                                                if (closedPos.CloseProfitByTrade == 0)
                                                {
                                                    color2 = 0;
                                                }
                                                else if (closedPos.CloseProfitByTrade > 0)
                                                {
                                                    color2 = 1;
                                                }
                                                else if (closedPos.CloseProfitByTrade < 0)
                                                {
                                                    color2 = 2;
                                                }
                                                myData.ColorCloseProfitByTrade = color2;
                                                // myData2 is the opening leg: open price on the
                                                // opposite side, dated with the open date. Its money
                                                // fields are the sentinel so they are not counted
                                                // twice.
                                                ClosedPositionData myData2 = new ClosedPositionData();
                                                myData2.Account = Account;
                                                myData2.AccountName = AccountName;
                                                myData2.BrokerID = BrokerID;
                                                myData2.BrokerName = BrokerName;
                                                myData2.ClosePrice = long.MinValue;
                                                myData2.CloseProfitByDate = long.MinValue;
                                                myData2.CloseProfitByTrade = long.MinValue;
                                                // Both legs carry the full close quantity.
                                                myData2.CloseVolume = CloseQuantity;
                                                myData2.Fee = long.MinValue;
                                                myData2.OpenPrice = closedPos.OpenPrice;
                                                myData2.OrderID = OrderID;
                                                myData2.OrgOrderID = OrgOrderID;
                                                // The opening row takes the opposite side: 1 becomes
                                                // 2, and any other value, including 2, becomes 1.
                                                myData2.Side = Side == 1 ? 2 : 1;
                                                myData2.Symbol = Symbol;
                                                myData2.Tax = long.MinValue;
                                                myData2.TransactDate = OpenDate;
                                                myData2.Index = Index + " 0";
                                                myData2.SetPRIADJ = SetPRIADJ;
                                                myData2.Exchange = Exchange;
                                                if (myData2.Side == 1) { myData2.LongAvgPrice = closedPos.OpenPrice; }
                                                else if (myData2.Side == 2) { myData2.ShortAvgPrice = closedPos.OpenPrice; }
                                                // Both legs are added under the same lock, so a
                                                // reader never sees only one of them.
                                                lock (Common.closedPositionDatas)
                                                {
                                                    Common.closedPositionDatas.Add(myData2);
                                                    Common.closedPositionDatas.Add(myData);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                        // The summary for this account is built after all rows are
                                        // added, then the refresh and rebuilt view follow.
                                        this.CreateClosedPositionSummary(AccMask);
                                        // Both messages are sent from the worker thread, and the
                                        // create-view request carries ContextIdle priority.
                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_RefreshClosedPositionData");
                                        Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, DispatcherPriority.ContextIdle, "OrderManager_ClosedPositionData_CreateView");
                                        // The pending list is updated only after the rows and the
                                        // view requests, so the done message follows the data.
                                        if (itemCount >= 0)
                                        {
                                            if (list_showLoading_closedPosition.Contains(AccMask))
                                                list_showLoading_closedPosition.Remove(AccMask);

                                            if (list_showLoading_closedPosition.Count == 0)
                                            {
                                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_ClosedPositionReloadOK");
                                            }
                                        }
                                        else if (itemCount == -200)
                                        {
                                            if (list_showLoading_closedPosition.Contains(AccMask))
                                            {
                                                list_showLoading_closedPosition.Remove(AccMask);
                                                // A -200 code shows the query failure window with
                                                // 12, and the -300 branch below shows the
                                                // not-supported window with "13," plus the account
                                                // key, for example "13,B-1". Each window appears
                                                // only when the account was pending.
                                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, 12, "OrderManager_ShowQueryClosedPositionFailMsgWindow");
                                            }
                                        }
                                        else if (itemCount == -300)
                                        {
                                            if (list_showLoading_closedPosition.Contains(AccMask))
                                            {
                                                list_showLoading_closedPosition.Remove(AccMask);
                                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, 13.ToString() + "," + AccMask, "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                })).Start();
                            }
                            break;
                        case 2: // ACCOUNT_DATA_TYPE_ACCOUNT_STATE
                            Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_ACCOUNT_STATE " + itemCount + " " + AccMask
                          );

                            // For this data type itemCount is a set of packed decimal flags, not a
                            // count. The ones digit set to 1 starts loading for margin, report and
                            // position. The tens digit ends the margin load, the hundreds digit
                            // ends the position load, and the thousands place ends the report
                            // load. Example: 1101 starts loading (ones = 1), skips margin (tens =
                            // 0), ends position ((1101 / 100) % 10 = 1) and ends report (1101 /
                            // 1000 = 1).
                            if (itemCount % 10 == 1)
                            {
                                // Each pending list holds an account key at most once, so a
                                // repeated start flag does not make an account wait twice.
                                if (!list_showLoading_margin.Contains(AccMask))
                                {
                                    list_showLoading_margin.Add(AccMask);
                                    Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_margin add acc=" + AccMask);
                                }
                                if (!list_showLoading_report.Contains(AccMask))
                                {
                                    list_showLoading_report.Add(AccMask);
                                    Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_report add acc=" + AccMask);
                                }
                                if (!list_showLoading_position.Contains(AccMask))
                                {
                                    list_showLoading_position.Add(AccMask);
                                    Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_position add acc=" + AccMask);
                                }
                                // The three loading messages are sent for every start flag, even
                                // when the account was already pending in all three lists.
                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_ShowLoadingMargin");
                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_ShowLoadingReport");
                                Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_ShowLoadingPosition");
                            }
                            // (itemCount / 10) % 10 isolates the tens digit. Example: 1010 gives
                            // 101 % 10 = 1, so the margin load for AccMask ends.
                            if ((itemCount / 10) % 10 == 1)
                            {
                                if (list_showLoading_margin.Contains(AccMask))
                                {
                                    list_showLoading_margin.Remove(AccMask);
                                    Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_margin remove acc=" + AccMask);
                                }
                                // Example: flags 11 add the account to all three lists and then
                                // remove it from the margin list at once, so margin shows loading
                                // and finishes within the same item.
                                if (list_showLoading_margin.Count == 0)
                                {
                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_MarginReloadOK");
                                }
                            }
                            // (itemCount / 100) % 10 isolates the hundreds digit. Example: 110
                            // gives 1, so the position load ends while margin stays pending.
                            if ((itemCount / 100) % 10 == 1)
                            {
                                if (list_showLoading_position.Contains(AccMask))
                                {
                                    list_showLoading_position.Remove(AccMask);
                                    Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_position remove acc=" + AccMask);
                                }
                                if (list_showLoading_position.Count == 0)
                                {
                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_PositionReloadOK");
                                }
                            }
                            // This compares the whole quotient with 1, not a single digit. A value
                            // of 2000 or more therefore never ends the report load here.
                            if (itemCount / 1000 == 1)
                            {
                                if (list_showLoading_report.Contains(AccMask))
                                {
                                    list_showLoading_report.Remove(AccMask);
                                    Func.SystemLogger(Define.LogStatus.TIP, this, "list_showLoading_report remove acc=" + AccMask);
                                }
                                if (list_showLoading_report.Count == 0)
                                {
                                    Func.SendMessage(this, Define.MessageType.REGULAR_DELEGATE, null, "OrderManager_ReportLoadOK");
                                }
                            }

                            break;
                        // Lock records for one account are read on a worker thread into
                        // LockReportData rows, and the account's old rows are then replaced on the
                        // dispatcher.
                        case 15: // ACCOUNT_DATA_TYPE_LOCK
                            {
                                Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_LOCK " + itemCount + " " + AccMask
                              );
                                // An empty AccMask leaves the whole method, and any queued items
                                // wait for the next call.
                                if (AccMask == "") return;

                                new Thread(new ThreadStart(delegate
                                {
                                    try
                                    {
                                        List<LockReportData> list_data = new List<LockReportData>();

                                        // A zero or negative itemCount reads nothing, and the
                                        // dispatcher pass then only removes the account's old lock
                                        // rows.
                                        for (int i = 0; i < itemCount; i++)
                                        {
                                            try
                                            {
                                                // Lock records are read into an ADIExerciseStatus
                                                // object and then use their own fields, such as
                                                // LockStatus.
                                                ADIExerciseStatus exercise = new ADIExerciseStatus();
                                                if (exercise == null)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.TIP, this, "new ADIExerciseStatus failed, exercise is null");
                                                    continue;
                                                }

                                                // A return value other than 1 skips the record, so a
                                                // failed fetch never adds an empty row.
                                                int ret1 = TradeAPI.GetAccountData(dataType, i, AccMask, exercise);
                                                if (ret1 != 1)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.TIP, this, "GetAccountData ret=" + ret1 + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                                                    continue;
                                                }

                                                if (exercise == null)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.TIP, this, "GetAccountData ADIExerciseStatus failed, exercise is null AccMask=" + AccMask);
                                                    continue;
                                                }

                                                string LoginID = exercise.GetItemData("LoginID");                       // 员工编号
                                                string UserName = exercise.GetItemData("UserName");                     // 员工名称
                                                string BrokerID = exercise.GetItemData("BrokerID");
                                                string BrokerName = exercise.GetItemData("BrokerName");
                                                string Account = exercise.GetItemData("Account");                       // 账户编号
                                                string AccountName = exercise.GetItemData("AccountName");               // 账户名称
                                                string Symbol = exercise.GetItemData("Symbol");
                                                string Volume = exercise.GetItemData("Volume");
                                                string OrderID = exercise.GetItemData("OrderID");
                                                string ActionType = exercise.GetItemData("ActionType");
                                                string ExchangeID = exercise.GetItemData("ExchangeID");                 // 交易所 ID
                                                string ExchangeInstID = exercise.GetItemData("ExchangeInstID");         // 交易所合约代码
                                                string InsertDate = exercise.GetItemData("InsertDate");
                                                string InsertTime = exercise.GetItemData("InsertTime");                 // 委托时间(HHmmss)
                                                string UpdateTime = exercise.GetItemData("UpdateTime");
                                                string ExecResult = exercise.GetItemData("ExecResult");                // 锁仓结果
                                                string StatusMsg = exercise.GetItemData("StatusMsg");                   // 备注
                                                string LockStatus = exercise.GetItemData("LockStatus");

                                                Func.SystemLogger(Define.LogStatus.TIP, this,
                                                    string.Format("LoginID={0} UserName={1} BrokerID={2} BrokerName={3} "
                                                    + "Account={4} AccountName={5} Symbol={6} Volume={7} OrderID={8} ActionType={9} ExchangeID={10} ExchangeInstID={11} insert_date={12} insert_time={13} "
                                                    + "update_time={14} ExecResult={15} StatusMsg={16} LockStatus={17}",
                                                    LoginID, UserName, BrokerID, BrokerName,
                                                    Account, AccountName, Symbol, Volume, OrderID, ActionType, ExchangeID, ExchangeInstID, InsertDate, InsertTime,
                                                    UpdateTime, ExecResult, StatusMsg, LockStatus
                                                    )
                                                    );


                                                string InsertDateConv = "";
                                                string timeOnly = "";

                                                // The time rules match the exercise case. Up to six
                                                // colon-free digits are split as HHmmss, and the
                                                // date and time are then moved from UTC to local
                                                // time.
                                                if (InsertTime != "" && InsertTime.Length <= 6 && InsertTime.IndexOf(':') < 0)
                                                {
                                                    int InsertTimeInt32 = 0;
                                                    if (int.TryParse(InsertTime, out InsertTimeInt32))
                                                    {
                                                        timeOnly = String.Format("{0:00}:{1:00}:{2:00}", (InsertTimeInt32 / 10000) % 100, (InsertTimeInt32 / 100) % 100, InsertTimeInt32 % 100);
                                                    }
                                                }
                                                else
                                                {
                                                    timeOnly = InsertTime;
                                                }

                                                // Unlike the exercise case, a date that already
                                                // contains "/" is kept as it is instead of being
                                                // cut. A date already in yyyy/MM/dd form has length
                                                // 10, so it goes on to the UTC conversion.
                                                if (InsertDate.Length >= 8 && InsertDate.IndexOf('/') < 0)
                                                {
                                                    InsertDateConv = InsertDate.Substring(0, 4) + "/" + InsertDate.Substring(4, 2) + "/" + InsertDate.Substring(6, 2);
                                                }
                                                else if (InsertDate == "")
                                                {
                                                    InsertDateConv = "-";
                                                }
                                                else
                                                {
                                                    InsertDateConv = InsertDate;
                                                }
                                                if (InsertDateConv != "" && InsertDateConv != "-")
                                                {
                                                    try
                                                    {
                                                        if (InsertDateConv.Length == 10)
                                                        {
                                                            DateTime dt2 = DateTime.SpecifyKind(DateTime.Parse(InsertDateConv + " " + timeOnly), DateTimeKind.Utc);
                                                            DateTime dt = dt2.ToLocalTime();
                                                            InsertDateConv = dt.ToString("yyyy/MM/dd");
                                                            timeOnly = dt.ToString("HH:mm:ss");
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                        timeOnly = "";
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        InsertDateConv = "-";
                                                        timeOnly = DateTime.SpecifyKind(DateTime.Parse(timeOnly), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        timeOnly = "";
                                                    }
                                                }
                                                if (UpdateTime != "" && UpdateTime.Length <= 6 && UpdateTime.IndexOf(':') < 0)
                                                {
                                                    int UpdateTimeInt32 = 0;
                                                    if (int.TryParse(UpdateTime, out UpdateTimeInt32))
                                                    {
                                                        UpdateTime = String.Format("{0:00}:{1:00}:{2:00}", (UpdateTimeInt32 / 10000) % 100, (UpdateTimeInt32 / 100) % 100, UpdateTimeInt32 % 100);
                                                    }
                                                }
                                                string UpdateTimeConv = "";
                                                if (UpdateTime != "")
                                                {
                                                    try
                                                    {
                                                        UpdateTimeConv = DateTime.SpecifyKind(DateTime.Parse(UpdateTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        UpdateTimeConv = "";
                                                    }
                                                }

                                                // The row gets the converted date and times. The raw
                                                // InsertDate, InsertTime and UpdateTime values are
                                                // only logged.
                                                LockReportData myData = new LockReportData(LoginID, UserName, BrokerID, BrokerName, Account,
                                                    AccountName, Symbol, Volume, OrderID, ActionType, ExchangeID, ExchangeInstID,
                                                    InsertDateConv, timeOnly, UpdateTimeConv, ExecResult, StatusMsg, LockStatus);
                                                list_data.Add(myData);
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                        // This is queued from the worker thread after every record
                                        // is read, so the account's rows are replaced in one pass
                                        // on the UI thread.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                try
                                                {
                                                    // This account's old lock rows are removed before
                                                    // the new ones are sent, so the update replaces only
                                                    // this account.
                                                    foreach (LockReportData data in Common.lockReportDatas.Cast<LockReportData>().ToList())
                                                    {
                                                        if (data.BrokerID + "-" + data.Account == AccMask)
                                                        {
                                                            Common.lockReportDatas.Remove(data);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                }

                                                foreach (LockReportData myData in list_data)
                                                {
                                                    SendMessageToLockReport(myData);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                })).Start();
                            }

                            break;
                        // Combination orders for one account follow the lock pattern: records are
                        // read on a worker thread, and the account's rows are then replaced on the
                        // dispatcher.
                        case 32: // ACCOUNT_DATA_TYPE_COMBINATION_ORDER
                            {
                                Func.SystemLogger(Define.LogStatus.TIP, this, ".............ACCOUNT_DATA_TYPE_COMBINATION_ORDER " + itemCount + " " + AccMask);
                                // An empty AccMask leaves the whole method, and any queued items
                                // wait for the next call.
                                if (AccMask == "") return;

                                new Thread(new ThreadStart(delegate
                                {
                                    try
                                    {
                                        List<CombReportData> list_data = new List<CombReportData>();

                                        // A zero or negative itemCount reads nothing, so the list
                                        // sent to the dispatcher is empty.
                                        for (int i = 0; i < itemCount; i++)
                                        {
                                            try
                                            {
                                                adiCombinationOrderItem combOrder = new adiCombinationOrderItem();
                                                if (combOrder == null)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.TIP, this, "new adiCombinationOrderItem failed, combOrder is null");
                                                    continue;
                                                }

                                                int ret1 = TradeAPI.GetAccountData(dataType, i, AccMask, combOrder);
                                                if (ret1 != 1)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.TIP, this, "GetAccountData ret=" + ret1 + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                                                    continue;
                                                }

                                                if (combOrder == null)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.TIP, this, "GetAccountData adiCombinationOrderItem failed, combOrder is null AccMask=" + AccMask);
                                                    continue;
                                                }

                                                string BrokerID = combOrder.GetItemData("BrokerID");
                                                string Account = combOrder.GetItemData("Account");
                                                string CombSide = combOrder.GetItemData("CombSide");
                                                string StatusMsg = combOrder.GetItemData("StatusMsg");
                                                string ExecType = combOrder.GetItemData("ExecType");
                                                string InsertTime = combOrder.GetItemData("InsertTime");
                                                string FilledTime = combOrder.GetItemData("FilledTime");
                                                string OptCombCode = combOrder.GetItemData("OptCombCode");
                                                // A missing OptCombCode falls back to GroupCode, as
                                                // in the position case.
                                                if (OptCombCode == "") OptCombCode = combOrder.GetItemData("GroupCode");
                                                string OrderID = combOrder.GetItemData("OrderID");
                                                string FilledID = combOrder.GetItemData("FilledID");
                                                string Quantity = combOrder.GetItemData("Quantity");
                                                string FilledQuantity = combOrder.GetItemData("FilledQuantity");
                                                string Symbol = combOrder.GetItemData("Symbol");
                                                string SpreadType = combOrder.GetItemData("SpreadType");
                                                string SpreadTypeString = combOrder.GetItemData("SpreadTypeString");

                                                Func.SystemLogger(Define.LogStatus.TIP, this,
                                                    string.Format("BrokerID={0} Account={1} CombSide={2} StatusMsg={3} ExecType={4} InsertTime={5} FilledTime={6} OptCombCode={7} OrderID={8} FilledID={9} Quantity={10} FilledQuantity={11} Symbol={12} SpreadType={13}",
                                                    BrokerID, Account, CombSide, StatusMsg, ExecType, InsertTime, FilledTime, OptCombCode, OrderID, FilledID, Quantity, FilledQuantity, Symbol, SpreadType));

                                                // Unlike the exercise and lock cases, there is no
                                                // six-digit limit here. Any colon-free number is
                                                // split as HHmmss and then converted from UTC to
                                                // local time.
                                                if (InsertTime != "" && InsertTime.IndexOf(':') < 0)
                                                {
                                                    // Example: "93015" becomes "09:30:15". A seven-digit
                                                    // value such as "1234567" gives "23:45:67", which
                                                    // DateTime.Parse rejects, so the converted time ends
                                                    // up empty.
                                                    int InsertTimeInt32 = 0;
                                                    if (int.TryParse(InsertTime, out InsertTimeInt32))
                                                    {
                                                        InsertTime = String.Format("{0:00}:{1:00}:{2:00}", (InsertTimeInt32 / 10000) % 100, (InsertTimeInt32 / 100) % 100, InsertTimeInt32 % 100);
                                                    }
                                                }
                                                string InsertTimeConv = "";
                                                if (InsertTime != "")
                                                {
                                                    try
                                                    {
                                                        // The time is parsed alone, so DateTime.Parse uses
                                                        // today's date for the UTC-to-local shift, and only
                                                        // the time of day is kept.
                                                        InsertTimeConv = DateTime.SpecifyKind(DateTime.Parse(InsertTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        InsertTimeConv = "";
                                                    }
                                                }

                                                // Filled times follow the same rule as insert times,
                                                // with no length limit.
                                                if (FilledTime != "" && FilledTime.IndexOf(':') < 0)
                                                {
                                                    int FilledTimeInt32 = 0;
                                                    if (int.TryParse(FilledTime, out FilledTimeInt32))
                                                    {
                                                        FilledTime = String.Format("{0:00}:{1:00}:{2:00}", (FilledTimeInt32 / 10000) % 100, (FilledTimeInt32 / 100) % 100, FilledTimeInt32 % 100);
                                                    }
                                                }
                                                string FilledTimeConv = "";
                                                if (FilledTime != "")
                                                {
                                                    try
                                                    {
                                                        FilledTimeConv = DateTime.SpecifyKind(DateTime.Parse(FilledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        FilledTimeConv = "";
                                                    }
                                                }

                                                // Combination orders with an empty symbol are
                                                // dropped after their times are converted.
                                                if (Symbol == "") continue;

                                                CombReportData myData = new CombReportData(BrokerID, Account, CombSide, StatusMsg, ExecType, InsertTimeConv, FilledTimeConv,
                                                    OptCombCode, OrderID, FilledID, Quantity, FilledQuantity, Symbol, SpreadType, SpreadTypeString);
                                                list_data.Add(myData);
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                try
                                                {
                                                    // This account's old combination order rows are
                                                    // replaced. Rows of other accounts are kept.
                                                    foreach (CombReportData data in Common.combReportDatas.Cast<CombReportData>().ToList())
                                                    {
                                                        if (data.BrokerID + "-" + data.Account == AccMask)
                                                        {
                                                            Common.combReportDatas.Remove(data);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                }

                                                foreach (CombReportData myData in list_data)
                                                {
                                                    // New rows are sent after the account's old rows are
                                                    // removed. Zero records simply clear the account's
                                                    // combination orders.
                                                    SendMessageToCombReport(myData);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                })).Start();
                            }

                            break;
                    }   //switch
                }   //while
            }
            catch (Exception ex)
            {
                // An exception that escapes the inner blocks stops the loop here. The item being
                // handled was already taken off the queue, so it is not processed again, while the
                // items behind it stay queued for the next call.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
