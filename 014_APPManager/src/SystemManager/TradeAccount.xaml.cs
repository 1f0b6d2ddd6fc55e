/*
 * Keeps the application's shared trade-account state in step with MainContent.TradeAccountAPI and
 * shows it either in two account panels or in ConnectionWindow's lists, depending on the layout
 * mode. Handler methods read investor, broker, group and account status data from the API into
 * static dictionaries keyed by combined broker and investor IDs, then queue UI changes on the
 * dispatcher. Trade alert and order security rules are read back, deduplicated and sent again as
 * add, update or delete requests, where the Action field picks the operation. Broker names and
 * last-used brokers are saved to text files beside the users folder, and ClearData resets most
 * static state for a new session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using I4Framework;
using LogStatus = I4Framework.Define.LogStatus;
using MessageType = I4Framework.Define.MessageType;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccount.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccount : UserControl
    {
        /// <summary>
        /// Builds the control and loads its startup state. It registers the first instance as the
        /// static self, adapts the layout to the NewAppManager and MainWindowPostfix settings, and
        /// wires the three edit-mode buttons. It shows or hides the add and delete buttons from a
        /// global setting, rebuilds list_tradeAlertAccount from the saved TradeAlertAccount string,
        /// and loads remembered brokers from disk. The account filter is shown only when
        /// NewAppManager is "2". Any exception while parsing the saved accounts is logged, and
        /// construction continues with whatever entries were added before it.
        /// </summary>
        public TradeAccount()
        {
            // InitializeComponent has to run first, because every named element used below
            // (groupBox, grid, the buttons, border_notlogin, grid_filter_account) is created by
            // it, and touching any of them earlier would throw a NullReferenceException.
            InitializeComponent();

            // singleton
            if (self == null)
            {
                // Only the first instance is stored in self. A later instance still runs the rest
                // of this constructor, but static callers and the helpers that route through self
                // (ModifyTradeAlertItemIfNotExist, ModifyOrderSecurityItemIfNotExist,
                // ModifyOrderSecurityItem) keep reaching the first one.
                self = this;
            }

            // NewAppManager "1" or "2", or layout mode "4", collapses the surrounding group box
            // and zeroes the grid margin, so the inner content fills the space the box used to
            // take.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                grid.Margin = new Thickness(0);
            }
            
            // 開戶
            btn_openAccount.Click += btn_openAccount_Click;

            // 刪除
            btn_delete.Click += btn_delete_Click;

            // 編輯完成
            btn_done.Click += btn_done_Click;

            String LoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
            // Only ShowOpenAccount "1" exposes the add button. The delete button also needs
            // border_notlogin to be visible at construction time. Any other value, including the
            // default "0", hides both buttons.
            if (Func.GetAppGlobalPermanentData("ShowOpenAccount", "0") == "1")
            {
                btn_openAccount.Visibility = Visibility.Visible;
                // border_notlogin's visibility is read once here, so a change to it after
                // construction does not show or hide the delete button by itself.
                if (border_notlogin.Visibility == Visibility.Visible)
                {
                    btn_delete.Visibility = Visibility.Visible;
                }
            }
            else
            {
                btn_openAccount.Visibility = Visibility.Collapsed;
                btn_delete.Visibility = Visibility.Collapsed;
            }

            // The saved TradeAlertAccount setting is a comma-separated list of broker-account
            // entries. Each entry's text before the first dash is replaced with that broker's
            // group when the API exists, and the remaining dash-separated parts are appended
            // again. Example: "B1-123" with B1 in group G becomes "G-123", and "B1-123-X" becomes
            // "G-123-X".
            try
            {
                // The same lock object is taken by GetTradeAlertSettingFromTCore and the command
                // message handler when they clear or refill this list, so the three rebuilds never
                // interleave with one another.
                lock (list_tradeAlertAccount)
                {
                    // The list is emptied before parsing, so it holds only what the current saved
                    // setting yields, without leftovers from an earlier load.
                    list_tradeAlertAccount.Clear();
                    String TradeAlertAccount = Func.GetAppPermanentData("TradeAlertAccount", "");
                    Func.SystemLogger(LogStatus.DEBUG, this, "TradeAlertAccount=" + TradeAlertAccount);
                    // Splitting an empty or unset setting gives a single empty string, which the
                    // empty check skips, so the list stays empty in that case.
                    foreach (String account in TradeAlertAccount.Split(','))
                    {
                        if (account != "" && !list_tradeAlertAccount.Contains(account))
                        {
                            // An entry without a dash gives a one-element array. The loop below
                            // then adds nothing, so "B1" becomes just its group name, or "B1"
                            // itself when there is no API.
                            String[] arr = account.Split('-');
                            String group = arr[0];
                            // Without the API the first part is kept unchanged as the prefix, so
                            // the saved broker ID stays in the entry instead of its group.
                            if (MainContent.TradeAccountAPI != null)
                            {
                                group = MainContent.TradeAccountAPI.GetBrokerGroup(arr[0]);
                            }
                            // The rebuilt entry joins the group and every remaining part with
                            // dashes again, keeping the parts in their original order.
                            String acc = group;
                            for (int i = 1; i < arr.Length; i++)
                            {
                                acc += "-" + arr[i];
                            }
                            list_tradeAlertAccount.Add(acc);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is only logged, and the constructor goes on to load the last
                // brokers and set the filter visibility.
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }

            // GetLastBroker fills dict_last_acc_broker from last_broker_id.txt, or deletes that
            // file when UseLastBrokerID is "0".
            GetLastBroker();

            // The account filter row exists only for NewAppManager "2". The other modes collapse
            // it, so its text-changed handler does not get user input there.
            if (MainContent.NewAppManager == "2")
            {
                grid_filter_account.Visibility = Visibility.Visible;
            }
            else
            {
                grid_filter_account.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Leaves delete mode. It restores the add and delete buttons, hides done, and returns
        /// every registered account item to its clickable look with the highlight and arrow shown
        /// and the delete icon hidden. The early return turns a call into a no-op when done is not
        /// visible, which is what makes the unconditional call from UserControl_Loaded harmless.
        /// </summary>
        private void btn_done_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (btn_done.Visibility != Visibility.Visible)
                {
                    return;
                }

                btn_openAccount.Visibility = Visibility.Visible;
                btn_delete.Visibility = Visibility.Visible;
                btn_done.Visibility = Visibility.Collapsed;

                // This loop walks dict_account.Values, not the panels. A joined broker ID stores
                // one item under several keys, so the same item can be visited more than once, and
                // repeating the same property assignments has no further effect.
                foreach (AccountListItem item in dict_account.Values)
                {
                    item.grid.Cursor = Cursors.Hand;
                    item.border_highlight.Visibility = Visibility.Visible;
                    item.image_delete.Visibility = Visibility.Collapsed;
                    item.image_arrow.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Enters delete mode. It hides add and delete, shows done, and makes every item in both
        /// panels look unclickable, with the highlight and arrow hidden. Only items in stackPanel2
        /// whose canDelete is true show a delete icon, so items in stackPanel1, the status-2 panel
        /// filled by AddToAccountList, never offer deletion.
        /// </summary>
        private void btn_delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                btn_openAccount.Visibility = Visibility.Collapsed;
                btn_delete.Visibility = Visibility.Collapsed;
                btn_done.Visibility = Visibility.Visible;

                // The foreach casts each child to AccountListItem. Any other kind of child in the
                // panel makes the cast throw, and the catch then logs it after part of the panel
                // has already switched.
                foreach (AccountListItem item in stackPanel1.Children)
                {
                    item.grid.Cursor = Cursors.Arrow;
                    item.border_highlight.Visibility = Visibility.Collapsed;
                    item.image_arrow.Visibility = Visibility.Collapsed;
                }

                foreach (AccountListItem item in stackPanel2.Children)
                {
                    item.grid.Cursor = Cursors.Arrow;
                    item.border_highlight.Visibility = Visibility.Collapsed;
                    // canDelete is false for brokers whose adapter starts with AlgoTradeSIM (set
                    // in the trade status handler), so those items never show the delete icon.
                    if (item.canDelete)
                    {
                        item.image_delete.Visibility = Visibility.Visible;
                    }
                    item.image_arrow.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        // 交易台連不上會呼叫此方法
        public void TradeAccountAPIConnect()
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAccountAPIConnect]");
            // StartAP runs on a new thread so this method returns at once. Both names are suffixed
            // with MainContent.port; for example, port 5000 gives the pipe name
            // "APPManagerPipe_5000" and the API name "TradeAccountAPI_5000". The command message
            // handler calls this for each of up to three retries.
            new Thread(() =>
            {
                MainContent.TradeAccountAPI.StartAP("APPManagerPipe_" + MainContent.port, "TradeAccountAPI_" + MainContent.port);
            }).Start();
        }

        /// <summary>
        /// Handles an investor update that carries lCount entries. Each index is fetched into a
        /// fresh InvestorItem, and its adapter is stored under its BrokerID, so a later entry for
        /// the same broker overwrites the earlier one. The trade status handler later checks these
        /// adapters for the AlgoTradeSIM prefix to pick the simulation broker and block deletion.
        /// An exception stops the loop, and the entries stored before it remain.
        /// </summary>
        private void TradeAccountAPI_OnAccountUpdate(int lCount)
        {
            try
            {
                for (int i = 0; i < lCount; i++)
                {
                    // A new item is fetched on every pass because only the adapter string is kept
                    // from it, so reusing one object would work as well as a fresh one.
                    TCTradeAccountAPILib.InvestorItem investorItem = Common.Get_TCTradeAccountAPILib_InvestorItem();
                    MainContent.TradeAccountAPI.GetInvestor(i, investorItem);
                    dict_broker_adapter[investorItem.BrokerID] = investorItem.Adapter;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void btn_openAccount_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The add button only delegates to MainContent.OpenTradeAccount. Its visibility, not
            // this handler, controls whether users can reach it.
            MainContent.OpenTradeAccount();
        }

        /// <summary>
        /// Rebuilds group account data from lCount entries. For each group the API returns
        /// successfully, it records the order type, turns the sub-accounts into comma-joined rows,
        /// and files the group as user-added or default. The group panel in TradeAccountGroup is
        /// then reconciled on the UI thread: missing default groups go to the top, missing user
        /// groups go to the end, and panel groups absent from this update are removed.
        /// TradeAccountGroupModify is asked to refresh as well.
        /// </summary>
        private void TradeAccountAPI_OnGroupAccountUpdate(int lCount)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAccountAPI_OnGroupAccountUpdate] lCount=" + lCount);
                // There are three name lists: user-added groups, default groups, and every group
                // seen. The last one decides which panel entries are stale and get removed.
                List<String> list_groupName = new List<String>();
                List<String> list_groupName_default = new List<String>();
                List<String> list_groupName_all = new List<String>();
                for (int i = 0; i < lCount; i++)
                {
                    TCTradeAccountAPILib.GroupAccountItem groupAccount = Common.Get_TCTradeAccountAPILib_GroupAccountItem();
                    // Any return value other than 1 skips the index. That group is then missing
                    // from list_groupName_all, so an existing panel entry for it is removed below.
                    if (MainContent.TradeAccountAPI.GetGroupAccount(i, groupAccount) == 1)
                    {
                        int userAdd = groupAccount.UserAdd;
                        String groupName = groupAccount.GetGroupName();
                        int subAccountCount = groupAccount.GetSubAccountCount();
                        int GrpAcctOrdType = groupAccount.GetGrpAcctOrdType();
                        // hash_GrpAcctOrdType is keyed by group name and overwritten on every
                        // update, so it always holds the most recent order type for each group
                        // seen.
                        hash_GrpAcctOrdType[groupName] = GrpAcctOrdType;

                        list_groupName_all.Add(groupName);

                        Func.SystemLogger(LogStatus.DEBUG, this, groupName + " : " + "UserAdd=" + userAdd + " GetSubAccountCount=" + subAccountCount);
                        List<String> list = new List<String>();
                        for (int j = 0; j < subAccountCount; j++)
                        {
                            TCTradeAccountAPILib.AccountItem accountItem = Common.Get_TCTradeAccountAPILib_AccountItem();
                            // A sub-account fetch that does not return 1 is skipped, so the stored
                            // list can be shorter than subAccountCount.
                            if (groupAccount.GetSubAccountItem(j, accountItem) == 1)
                            {
                                String Mulitple = accountItem.GetItemData("Mulitple");
                                Func.SystemLogger(LogStatus.DEBUG, this, groupName + " : " + "Account=" + accountItem.Account +
                                        " AccountName=" + accountItem.AccountName +
                                        " AccountType=" + accountItem.AccountType +
                                        " Mulitple=" + Mulitple +
                                        " Status=" + accountItem.Status +
                                        " BrokerID=" + accountItem.BrokerID +
                                        " InvestorID=" + accountItem.InvestorID +
                                        " InvestorName=" + accountItem.InvestorName +
                                        " OrderExchange=" + accountItem.OrderExchange);

                                // Each row has eight comma-separated fields in a fixed order:
                                // Account, AccountName, AccountType, Status, the Mulitple item
                                // data, BrokerID, InvestorID and InvestorName. Anything splitting
                                // the row on commas relies on these positions, so a comma inside
                                // any value shifts the fields after it.
                                list.Add(accountItem.Account + "," + accountItem.AccountName + "," + accountItem.AccountType + "," + accountItem.Status + "," + Mulitple + "," + accountItem.BrokerID + "," + accountItem.InvestorID + "," + accountItem.InvestorName);
                            }
                        }
                        
                        // UserAdd 1 marks a user-created group, and any other value counts as
                        // default. A group name that repeats within the same update overwrites its
                        // stored list and is listed twice.
                        if (userAdd == 1)
                        {
                            hash_trade_group[groupName] = list;
                            list_groupName.Add(groupName);
                        }
                        else
                        {
                            hash_trade_group_default[groupName] = list;
                            list_groupName_default.Add(groupName);
                        }

                    }
                }
                // The sorting decides where missing groups land. Each missing default group is
                // inserted at index 0, so sorted A, B, C end up as C, B, A at the top. Missing
                // user groups are appended and so keep their sorted order.
                list_groupName.Sort();
                list_groupName_default.Sort();

                // Panel changes are queued to the dispatcher so they run on the control's UI
                // thread. The lambda captures the three local lists, which this method does not
                // change after queuing.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // Existence is checked by groupName only. A group that moved between
                        // default and user-added keeps its old panel item and the old userAdd
                        // value.
                        foreach (String groupName in list_groupName_default)
                        {
                            bool is_exist = false;
                            // TradeAccountGroup.self must already exist here. If it is null, the
                            // access throws and the inner catch logs it, so the whole panel update
                            // is skipped.
                            foreach (TradeAccountGroupItem item in TradeAccountGroup.self.stackPanel.Children)
                            {
                                if (item.groupName == groupName)
                                {
                                    is_exist = true;
                                    break;
                                }
                            }
                            if (!is_exist)
                            {
                                TradeAccountGroupItem groupItem = new TradeAccountGroupItem();
                                groupItem.groupName = groupName;
                                groupItem.userAdd = 0;
                                // userAdd was just set to 0, so a new default group is always
                                // inserted at the top of the panel.
                                if (groupItem.userAdd == 0)
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Insert(0, groupItem);
                                }
                                else
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Add(groupItem);
                                }

                                // While the group panel is in delete mode (its done button is
                                // visible), a newly added item takes the same look as existing
                                // ones: arrow cursor and no arrow image. Only userAdd 1 items also
                                // get a delete icon.
                                if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
                                {
                                    groupItem.grid.Cursor = Cursors.Arrow;
                                    groupItem.image_arrow.Visibility = Visibility.Collapsed;
                                    if (groupItem.userAdd == 1)
                                    {
                                        groupItem.image_delete.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                        // User-added groups are handled after the defaults, so they are appended
                        // below the default block.
                        foreach (String groupName in list_groupName)
                        {
                            bool is_exist = false;
                            foreach (TradeAccountGroupItem item in TradeAccountGroup.self.stackPanel.Children)
                            {
                                if (item.groupName == groupName)
                                {
                                    is_exist = true;
                                    break;
                                }
                            }
                            if (!is_exist)
                            {
                                TradeAccountGroupItem groupItem = new TradeAccountGroupItem();
                                groupItem.groupName = groupName;
                                groupItem.userAdd = 1;
                                // userAdd is 1 here, so a new user group is always appended at the
                                // end of the panel.
                                if (groupItem.userAdd == 0)
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Insert(0, groupItem);
                                }
                                else
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Add(groupItem);
                                }

                                if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
                                {
                                    groupItem.grid.Cursor = Cursors.Arrow;
                                    groupItem.image_arrow.Visibility = Visibility.Collapsed;
                                    if (groupItem.userAdd == 1)
                                    {
                                        groupItem.image_delete.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }

                        // ToList takes a snapshot of the children, so removing stale items does
                        // not change the collection being enumerated. An item whose name is
                        // missing from list_groupName_all, including one whose fetch failed this
                        // round, is removed.
                        foreach (TradeAccountGroupItem item in TradeAccountGroup.self.stackPanel.Children.Cast<TradeAccountGroupItem>().ToList())
                        {
                            if (!list_groupName_all.Contains(item.groupName))
                            {
                                TradeAccountGroup.self.stackPanel.Children.Remove(item);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }));

                // This refresh runs at once on the calling thread, so it can happen before the
                // queued panel update above has run.
                if (TradeAccountGroupModify.self != null)
                {
                    TradeAccountGroupModify.self.UpdateAccountInfo();
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Calls the done handler once when the control loads so it starts out of delete mode. The
        /// handler returns immediately unless btn_done is visible.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            btn_done_Click(null, null);
        }

        /// <summary>
        /// Writes dict_broker_name to broker_name.txt in the parent folder of
        /// Prop.AppUsersRootPath, one "BrokerID,BrokerName" line per broker, replacing any earlier
        /// file. Example: a users root of X\Users writes X\broker_name.txt. The keys are copied
        /// with ToList before the loop, so the loop walks a snapshot of them. Errors are logged and
        /// not raised.
        /// </summary>
        private void SaveBrokerName()
        {
            try
            {
                // 存券商名稱
                DirectoryInfo info = new DirectoryInfo(Prop.AppUsersRootPath);
                // This StreamWriter constructor overwrites an existing file instead of appending,
                // so the file always mirrors the dictionary as it is now.
                StreamWriter sw = new StreamWriter(info.Parent.FullName + "\\broker_name.txt");
                foreach (String BrokerID in dict_broker_name.Keys.ToList())
                {
                    String row = BrokerID + "," + dict_broker_name[BrokerID];
                    sw.WriteLine(row);
                }
                sw.Close();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Saves dict_last_acc_broker as "InventorID,BrokerID" lines to last_broker_id.txt beside
        /// the users folder, the format GetLastBroker reads back. When UseLastBrokerID is "0" it
        /// deletes the file instead, so no remembered choice is left on disk. The setting defaults
        /// to "1", so saving is on unless it is turned off.
        /// </summary>
        public void SaveLastBroker()
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1") == "0")
                {
                    DirectoryInfo info = new DirectoryInfo(Prop.AppUsersRootPath);
                    // The path is built the same way as in GetLastBroker and SaveBrokerName: the
                    // parent of the users root folder plus a fixed file name.
                    String filepath = info.Parent.FullName + "\\last_broker_id.txt";
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                }
                else
                {
                    DirectoryInfo info = new DirectoryInfo(Prop.AppUsersRootPath);
                    StreamWriter sw = new StreamWriter(info.Parent.FullName + "\\last_broker_id.txt");
                    // A snapshot of the keys is written, one line per investor, with the investor
                    // ID first and the broker ID after the comma.
                    foreach (String inventorID in dict_last_acc_broker.Keys.ToList())
                    {
                        String brokerID = dict_last_acc_broker[inventorID];
                        String row = inventorID + "," + brokerID;
                        sw.WriteLine(row);
                    }
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Loads dict_last_acc_broker from last_broker_id.txt at construction. With UseLastBrokerID
        /// "0" the file is deleted and the dictionary is left untouched. Lines without a comma are
        /// skipped. A line "INV1,B1" maps INV1 to B1, and a later line for the same investor
        /// overwrites the earlier one. Read errors are logged, and the entries loaded before the
        /// error remain.
        /// </summary>
        private void GetLastBroker()
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1") == "0")
                {
                    DirectoryInfo info = new DirectoryInfo(Prop.AppUsersRootPath);
                    String filepath = info.Parent.FullName + "\\last_broker_id.txt";
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                }
                else
                {
                    DirectoryInfo info = new DirectoryInfo(Prop.AppUsersRootPath);
                    String filepath = info.Parent.FullName + "\\last_broker_id.txt";
                    Trace.WriteLine("file = " + filepath);
                    if (File.Exists(filepath))
                    {
                        StreamReader sr = new StreamReader(filepath);
                        string row = null;
                        // ReadLine returns null at the end of the file, which ends the loop. Blank
                        // lines split into a single empty element and fail the length check.
                        while ((row = sr.ReadLine()) != null)
                        {
                            String[] arr = row.Split(',');
                            // Only the first two fields are used, so any text after a second comma
                            // on a line is ignored.
                            if (arr.Length > 1)
                            {
                                dict_last_acc_broker[arr[0]] = arr[1];
                            }
                        }
                        sr.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Reloads trade alert rules from the API and makes the local caches match them. It
        /// rebuilds list_tradeAlertAccount starting with "ALL", clears the alert and symbol caches,
        /// and fetches every alert for each account and symbol. Unrecognised alerts, alerts for
        /// foreign accounts and duplicates are sent back for deletion, and the rest are cached.
        /// Afterwards tradeAlertItemReady is set, default "ALL" alerts are ensured through
        /// SetTradeAlertItem, and a pending order security fetch runs. The trade account API must
        /// be set, or the first call on it throws and the catch logs it.
        /// </summary>
        public void GetTradeAlertSettingFromTCore()
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[GetTradeAlertSettingFromTCore] start");

                lock (list_tradeAlertAccount)
                {
                    list_tradeAlertAccount.Clear();
                    // "ALL" goes in first, so it is also queried as an account below, and alerts
                    // whose Account is "ALL" count as wanted when they are filtered.
                    list_tradeAlertAccount.Add("ALL");
                    String TradeAlertAccount = Func.GetAppPermanentData("TradeAlertAccount", "");
                    Func.SystemLogger(LogStatus.DEBUG, this, "TradeAlertAccount=" + TradeAlertAccount);
                    foreach (String account in TradeAlertAccount.Split(','))
                    {
                        if (account != "" && !list_tradeAlertAccount.Contains(account))
                        {
                            String[] arr = account.Split('-');
                            String group = arr[0];
                            if (MainContent.TradeAccountAPI != null)
                            {
                                group = MainContent.TradeAccountAPI.GetBrokerGroup(arr[0]);
                            }
                            String acc = group;
                            for (int i = 1; i < arr.Length; i++)
                            {
                                acc += "-" + arr[i];
                            }
                            list_tradeAlertAccount.Add(acc);
                        }
                    }
                    // Both caches are emptied inside the lock before refetching, so they end up
                    // holding only what the API returns now plus what the defaults step adds
                    // afterwards.
                    dict_tradeAlertItem.Clear();
                    dict_tradeAlertSymbolList.Clear();
                    // The flag stays false until the whole reload finishes. If anything throws,
                    // the catch is reached and the flag is left false.
                    tradeAlertItemReady = false;
                    String symboList = MainContent.TradeAccountAPI.GetTradeAlertSymbolList();
                    Func.SystemLogger(LogStatus.DEBUG, this, "GetTradeAlertSymbolList=" + symboList);
                    // The symbol list is semicolon-separated, and every symbol is queried for
                    // every account. With accounts ALL and G-1 and symbols "FUTURE;OPTION" there
                    // are four count queries. An empty list still produces one query with an empty
                    // symbol.
                    List<String> list = symboList.Split(';').ToList();
                    foreach (var broker_acc in list_tradeAlertAccount)
                    {
                        foreach (var item in list)
                        {
                            // Each account and symbol pair gets its own count, followed by one
                            // fetch per index.
                            int count = MainContent.TradeAccountAPI.GetTradeAlertItemCount(broker_acc, item);
                            Func.SystemLogger(LogStatus.DEBUG, this, "[GetTradeAlertItemCount] count=" + count + " broker_acc=" + broker_acc + " symbol=" + item);
                            for (int i = 0; i < count; i++)
                            {
                                TCTradeAccountAPILib.TradeAlertItem tradeAlertItem = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                // Every index is fetched into a fresh item, because the item
                                // object itself is stored in the caches below.
                                MainContent.TradeAccountAPI.GetTradeAlert(broker_acc, item, i, tradeAlertItem);

                                 Func.SystemLogger(LogStatus.DEBUG, this, "[GetTradeAlert] Account=" + tradeAlertItem.Account +
                                            " Action=" + tradeAlertItem.Action +
                                            " AlertID=" + tradeAlertItem.AlertID +
                                            " ConditionType=" + tradeAlertItem.ConditionType +
                                            " Exchange=" + tradeAlertItem.Exchange +
                                            " Frequency=" + tradeAlertItem.Frequency +
                                            " Interval=" + tradeAlertItem.Interval +
                                            " Side=" + tradeAlertItem.Side +
                                            " Status=" + tradeAlertItem.Status +
                                            " Symbol=" + tradeAlertItem.Symbol +
                                            " SymbolType=" + tradeAlertItem.SymbolType +
                                            " Trades=" + tradeAlertItem.Trades +
                                            " UserKey=" + tradeAlertItem.UserKey +
                                            " Extend=" + tradeAlertItem.Extend);

                                // Every fetched alert is indexed by AlertID before the filters
                                // run. Even alerts deleted below stay findable when a type-8
                                // command message reports their ID.
                                dict_tradeAlertID[tradeAlertItem.AlertID] = tradeAlertItem;
                                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                                {
                                    if (tradeAlertItem.Symbol == "FUTURE" || tradeAlertItem.Symbol == "OPTION" || tradeAlertItem.Symbol == "STOCK")
                                    {
                                        // 轉成華文用FUTURE.TXF、OPTION.TXO、STOCK.2330
                                        // 所以TCore要刪除
                                        DeleteTradeAlertItem(tradeAlertItem);
                                        // continue skips all the later checks, so these deleted
                                        // items never reach the account cache or the symbol list.
                                        continue;
                                    }
                                }
                                // The checks run in order and the first match wins: a missing
                                // UserKey, then an account that is neither "ALL" nor in
                                // list_tradeAlertAccount, then Action 3. Items whose Action is
                                // already 3 are neither deleted again nor cached.
                                if (tradeAlertItem.UserKey == null || tradeAlertItem.UserKey == "")
                                {
                                    // 不認識的設定
                                    DeleteTradeAlertItem(tradeAlertItem);
                                }
                                else if (tradeAlertItem.Account != "ALL" && !list_tradeAlertAccount.Contains(tradeAlertItem.Account))
                                {
                                    // 不是要我們設定的帳號
                                    // ex. MOCK
                                    DeleteTradeAlertItem(tradeAlertItem);
                                }
                                else if (tradeAlertItem.Action != 3)
                                {
                                    // The account's list is fetched or created and written back,
                                    // so the key exists even when this item turns out to be a
                                    // duplicate.
                                    List<TCTradeAccountAPILib.TradeAlertItem> list2 = null;
                                    if (dict_tradeAlertItem.ContainsKey(tradeAlertItem.Account))
                                    {
                                        list2 = dict_tradeAlertItem[tradeAlertItem.Account];
                                    }
                                    else
                                    {
                                        list2 = new List<TCTradeAccountAPILib.TradeAlertItem>();
                                    }
                                    dict_tradeAlertItem[tradeAlertItem.Account] = list2;

                                    // 記錄在dict_tradeAlertItem
                                    bool canAdd = true;
                                    // A duplicate is a second item with the same Account, Symbol
                                    // and UserKey. The first one fetched is kept and each later
                                    // one is deleted on the API side. Example: two ALL/FUTURE
                                    // items both keyed TradeAlert_Interval keep the first and
                                    // delete the second.
                                    foreach (TCTradeAccountAPILib.TradeAlertItem item2 in dict_tradeAlertItem[tradeAlertItem.Account])
                                    {
                                        if (item2.Account == tradeAlertItem.Account && item2.Symbol == tradeAlertItem.Symbol && item2.UserKey == tradeAlertItem.UserKey)
                                        {
                                            // 重複的設定
                                            Func.SystemLogger(LogStatus.DEBUG, this, "setting duplicated --> delete AlertID=" + tradeAlertItem.AlertID + " Account=" + tradeAlertItem.Account + " Symbol=" + tradeAlertItem.Symbol + " UserKey=" + tradeAlertItem.UserKey);
                                            DeleteTradeAlertItem(tradeAlertItem);
                                            canAdd = false;
                                            break;
                                        }
                                    }
                                    // Only kept items reach dict_tradeAlertSymbolList, which
                                    // records each account's distinct, non-empty symbols without
                                    // repeats.
                                    if (canAdd)
                                    {
                                        list2.Add(tradeAlertItem);

                                        // 記錄在dict_tradeAlertSymbolList
                                        // 用在ProductListWindow只能選取已經設定過的產品
                                        if (tradeAlertItem.Symbol != null && tradeAlertItem.Symbol != "")
                                        {
                                            // Items that pass the account filter are either "ALL"
                                            // or already listed, and "ALL" was added first, so
                                            // this test matches and each symbol is filed under the
                                            // item's own account key.
                                            if (list_tradeAlertAccount.Contains(tradeAlertItem.Account))
                                            {
                                                if (!dict_tradeAlertSymbolList.ContainsKey(tradeAlertItem.Account))
                                                {
                                                    List<String> list_product = new List<String>();
                                                    dict_tradeAlertSymbolList[tradeAlertItem.Account] = list_product;
                                                }
                                                if (!dict_tradeAlertSymbolList[tradeAlertItem.Account].Contains(tradeAlertItem.Symbol))
                                                {
                                                    dict_tradeAlertSymbolList[tradeAlertItem.Account].Add(tradeAlertItem.Symbol);
                                                }
                                            }
                                            else
                                            {
                                                if (!dict_tradeAlertSymbolList.ContainsKey("ALL"))
                                                {
                                                    List<String> list_product = new List<String>();
                                                    dict_tradeAlertSymbolList["ALL"] = list_product;
                                                }
                                                if (!dict_tradeAlertSymbolList["ALL"].Contains(tradeAlertItem.Symbol))
                                                {
                                                    dict_tradeAlertSymbolList["ALL"].Add(tradeAlertItem.Symbol);
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                
                // This line is reached only when the reload ran without throwing. Because the flag
                // is set outside the lock, other readers can see it as soon as the caches are
                // complete.
                tradeAlertItemReady = true;

                // The JALRELOR system name and the JALRELOR or TW version types get one "ALL" item
                // set with an empty product. Other setups get the FUTURE, OPTION and STOCK product
                // sets. With SyncApConfig "1" or "2", those three are ensured only while
                // RiskSetting has not loaded both settings or either loaded data is empty. Any
                // other SyncApConfig value ensures them every time.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                {
                    // SetTradeAlertItem creates only the missing types, so alerts just loaded from
                    // the API are not overwritten here.
                    SetTradeAlertItem("ALL", "");
                }
                else
                {
                    String SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                    Func.SystemLogger(LogStatus.DEBUG, this, "SyncApConfig=" + SyncApConfig);
                    if (SyncApConfig == "1" || SyncApConfig == "2")
                    {
                        if (RiskSetting.getUserSetting == false ||
                            RiskSetting.getDefaultSetting == false ||
                            RiskSetting.userSettingData == "" ||
                            RiskSetting.defaultSettingData == "")
                        {
                            SetTradeAlertItem("ALL", "FUTURE");
                            SetTradeAlertItem("ALL", "OPTION");
                            SetTradeAlertItem("ALL", "STOCK");
                        }
                    }
                    else
                    {
                        SetTradeAlertItem("ALL", "FUTURE");
                        SetTradeAlertItem("ALL", "OPTION");
                        SetTradeAlertItem("ALL", "STOCK");
                    }
                }
                
                // When Setting.waiting_get_orderSecurity is set, Setting.GetOrderSecurity runs
                // now, after the alert caches have been rebuilt.
                if (Setting.waiting_get_orderSecurity)
                {
                    Setting.GetOrderSecurity();
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Recomputes connData.BrokerName through GetDisplayBrokerName. Errors are logged, and the
        /// old name stays in place if the assignment does not happen.
        /// </summary>
        public void UpdateBrokerName(ConnectionData connData)
        {
            try
            {
                connData.BrokerName = GetDisplayBrokerName(connData);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Builds the broker label for a connection. With ShowBrokerGroupName "0" (the default),
        /// each comma-separated broker ID is mapped through dict_broker_name and unknown IDs are
        /// kept as they are, so "B1,B2" with only B1 named Alpha gives "Alpha,B2". Otherwise one
        /// name is chosen: the selected broker's name if known, else the name of the first broker's
        /// group for a joined ID, else the name of a single known ID, else an empty string. On an
        /// exception the raw BrokerID is returned.
        /// </summary>
        private String GetDisplayBrokerName(ConnectionData connData)
        {
            String displayBrokerName = "";
            try
            {
                if (Func.GetAppGlobalPermanentData("ShowBrokerGroupName", "0") == "0")
                {
                    // The parts keep their order, and a comma is added only between parts that
                    // were actually appended. A single ID gives a single name with no comma.
                    String[] arr = connData.BrokerID.Split(',');
                    for (int i = 0; i < arr.Length; i++)
                    {
                        if (dict_broker_name.ContainsKey(arr[i]))
                        {
                            if (displayBrokerName.Length > 0)
                            {
                                displayBrokerName += ",";
                            }
                            displayBrokerName += dict_broker_name[arr[i]];
                        }
                        else
                        {
                            if (displayBrokerName.Length > 0)
                            {
                                displayBrokerName += ",";
                            }
                            displayBrokerName += arr[i];
                        }
                    }
                }
                else
                {
                    // The selected broker wins when it has a known name, so a connection bound to
                    // several brokers shows only the one in use.
                    if (!string.IsNullOrEmpty(connData.SelectBrokerID) && dict_broker_name.ContainsKey(connData.SelectBrokerID))
                    {
                        displayBrokerName = dict_broker_name[connData.SelectBrokerID];
                    }

                    if (displayBrokerName == "")
                    {
                        // For a joined ID only the first broker's group is looked up, and that
                        // group name must itself be a key of dict_broker_name to give a label.
                        if(connData.BrokerID.Contains(','))
                        {
                            String[] arr = connData.BrokerID.Split(',');
                            String BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(arr[0]);
                            if (!string.IsNullOrEmpty(BrokerGroup) && dict_broker_name.ContainsKey(BrokerGroup))
                            {
                                displayBrokerName = dict_broker_name[BrokerGroup];
                            }
                        }
                        else if (dict_broker_name.ContainsKey(connData.BrokerID))
                        {
                            displayBrokerName = dict_broker_name[connData.BrokerID];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                // The fallback keeps a label visible (the raw ID text) even when the lookup
                // throws, for example when the API is missing.
                displayBrokerName = connData.BrokerID;
            }
            return displayBrokerName;
        }

        /// <summary>
        /// Dispatches command messages by MsgType. Type 2 tracks connection state, and type 3
        /// delivers the broker list, with MsgCode as its count, and also runs a one-time alert
        /// setup. Type 8 reports that an alert or order security rule fired, with Msg as the
        /// AlertID. Type 1 while disconnected retries the connection up to three times and then
        /// shows a tray message. Type 2 with MsgCode -1 returns before anything is logged. Errors
        /// are logged, not raised.
        /// </summary>
        public void TradeAccountAPI_OnCommandMsg(int MsgType, int MsgCode, String Msg)
        {
            try
            {
                if (MsgType == 2 && MsgCode == -1)
                {
                    return;
                }

                Func.SystemLogger(LogStatus.DEBUG, this, String.Format("[TradeAccountAPI_OnCommandMsg] MsgType={0}, MsgCode={1}, Msg={2}", MsgType, MsgCode, Msg));

                // Only MsgCode 1 and 0 change the connection flag. Other type-2 codes are logged
                // and otherwise ignored.
                if (MsgType == 2)
                {
                    if (MsgCode == 1)
                    {
                        // A successful connection resets the retry counter, so a later
                        // disconnection gets three fresh attempts.
                        MainContent.tradeAccountAPI_connected = true;
                        MainContent.tradeAccountAPI_connect_count = 0;
                    }
                    else if(MsgCode == 0)
                    {
                        MainContent.tradeAccountAPI_connected = false;
                    }
                }
                else if (MsgType == 3)
                {
                    // Marks that a broker list has arrived. The flag is public and static, and
                    // nothing in this class clears it, ClearData included.
                    is_COMMAND_MSG_BROKER_READY = true;

                    // The one-time block runs only in layout mode "4", and only on the first
                    // type-3 message since construction or since ClearData, which re-arms
                    // is_first_time_GetTradeAlertItemCount.
                    if (MainContent.MainWindowPostfix == "4" && is_first_time_GetTradeAlertItemCount)
                    {
                        is_first_time_GetTradeAlertItemCount = false;

                        // 有闊單權限
                        if(Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
                        {
                            lock (list_tradeAlertAccount)
                            {
                                list_tradeAlertAccount.Clear();
                            }
                            Func.SetAppPermanentData("TradeAlertAccount", "");
                            if (MainContent.TradeAccountAPI != null)
                            {
                                TCTradeAccountAPILib.TradeAlertItem tradeAlertItem = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                tradeAlertItem.Action = -1;
                                MainContent.TradeAccountAPI.SetTradeAlert(tradeAlertItem);
                                Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAccountAPI_OnCommandMsg] delete RiskSetting all item SetTradeAlert Action=" + tradeAlertItem.Action);
                                dict_tradeAlertItem.Clear();
                                dict_tradeAlertSymbolList.Clear();
                            }
                        }
                        else
                        {
                            // Both branches reload the alerts from the API. The branch for the
                            // other setups then checks whether ApConfig settings need syncing.
                            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                            {
                                GetTradeAlertSettingFromTCore();
                            }
                            else
                            {
                                GetTradeAlertSettingFromTCore();

                                // 檢查是否需要把ApConfig的設定上傳到TCore

                                String SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                                Func.SystemLogger(LogStatus.DEBUG, null, "[TradeAccountAPI_OnCommandMsg] SyncApConfig=" + SyncApConfig);
                                // With SyncApConfig "1" or "2" and the user setting loaded: empty
                                // user data copies the API's saved settings into ApConfig, while
                                // non-empty data clears the local alert accounts and the saved
                                // setting and sends an Action -2 request instead.
                                if ((SyncApConfig == "1"|| SyncApConfig == "2") && RiskSetting.getUserSetting)
                                {
                                    if (RiskSetting.userSettingData == "")
                                    {
                                        RiskSetting.self.SetTCoreSavedSettingToApConfig();
                                    }
                                    else
                                    {
                                        lock (list_tradeAlertAccount)
                                        {
                                            list_tradeAlertAccount.Clear();
                                            Func.SetAppPermanentData("TradeAlertAccount", "");
                                        }
                                        if (MainContent.TradeAccountAPI != null)
                                        {
                                            TCTradeAccountAPILib.TradeAlertItem tradeAlertItem = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                            tradeAlertItem.Action = -2;
                                            MainContent.TradeAccountAPI.SetTradeAlert(tradeAlertItem);
                                            Func.SystemLogger(LogStatus.DEBUG, this, "delete RiskSetting all Load item SetTradeAlert Action=" + tradeAlertItem.Action);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // MsgCode is the broker count here, and each index whose GetBroker result is
                    // positive is recorded. Names and password-change flags are added only for new
                    // broker IDs, so the first value seen for an ID stays until ClearData.
                    for (int i = 0; i < MsgCode; i++)
                    {
                        TCTradeAccountAPILib.BrokerItem brokerItem = Common.Get_TCTradeAccountAPILib_BrokerItem();
                        if (MainContent.TradeAccountAPI.GetBroker(i, brokerItem) > 0)
                        {
                            if (!dict_broker_name.ContainsKey(brokerItem.BrokerID))
                            {
                                Func.SystemLogger(LogStatus.DEBUG, this, String.Format("[TradeAccountAPI_OnCommandMsg] BrokerID={0} BrokerName={1} CanChangePassword={2}", brokerItem.BrokerID, brokerItem.BrokerName, brokerItem.CanChangePassword));
                                dict_broker_name[brokerItem.BrokerID] = brokerItem.BrokerName;
                            }

                            if (!dict_broker_canChangePwd.ContainsKey(brokerItem.BrokerID))
                            {
                                dict_broker_canChangePwd[brokerItem.BrokerID] = brokerItem.CanChangePassword;
                            }
                        }
                    }

                    // broker_name.txt is rewritten on every type-3 message, even when no new
                    // broker was added.
                    SaveBrokerName();

                    // Labels are refreshed at background priority on the UI thread. Every account
                    // item and connection is relabelled with the current names, and unknown IDs
                    // keep their raw text, as in GetDisplayBrokerName's default mode.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        try
                        {
                            // Items stored under several keys get the same label each time, so the
                            // extra visits are harmless.
                            foreach (AccountListItem accountListItem in dict_account.Values)
                            {
                                String BrokerName = "";
                                String[] arr = accountListItem.brokerID.Split(',');
                                for (int j = 0; j < arr.Length; j++)
                                {
                                    if (dict_broker_name.ContainsKey(arr[j]))
                                    {
                                        if (BrokerName.Length > 0)
                                        {
                                            BrokerName += ",";
                                        }
                                        BrokerName += dict_broker_name[arr[j]];
                                    }
                                    else
                                    {
                                        if (BrokerName.Length > 0)
                                        {
                                            BrokerName += ",";
                                        }
                                        BrokerName += arr[j];
                                    }
                                }
                                accountListItem.brokerName = BrokerName;
                                accountListItem.text2.Text = BrokerName;
                            }

                            foreach (ConnectionData connData in dict_conn.Values)
                            {
                                connData.BrokerName = GetDisplayBrokerName(connData);
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }));
                }
                else if (MsgType == 8)
                {
                    // For MsgCode -1 or -2 the rule's Status is set to 1 and sent as an update,
                    // with the alert map checked before the order security map. An ID found in
                    // neither map is deleted on both APIs through blank items that carry only the
                    // AlertID.
                    String alertID = Msg;
                    //Msg是AlertID, 用這個AlertID到另一個Event取得參數
                    //MsgCode:
                    //-1(觸發成功)
                    //-2(觸發失敗msg)
                    if (MsgCode == -1 || MsgCode == -2)
                    {
                        if (dict_tradeAlertID.ContainsKey(alertID))
                        {
                            dict_tradeAlertID[alertID].Status = 1;
                            UpdateTradeAlertItem(dict_tradeAlertID[alertID]);
                        }
                        else if (dict_orderSecurityID.ContainsKey(alertID))
                        {
                            dict_orderSecurityID[alertID].Status = 1;
                            UpdateOrderSecurity(dict_orderSecurityID[alertID]);
                        }
                        else
                        {
                            // TradeCapture刪除已發送過的監控設定
                            TCTradeAccountAPILib.TradeAlertItem tradeAlertItem = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                            tradeAlertItem.AlertID = alertID;
                            DeleteTradeAlertItem(tradeAlertItem);
                            TCTradeAdvAPILib.OrderSecurityItem orderSecurityItem = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                            orderSecurityItem.AlertID = alertID;
                            DeleteOrderSecurity(orderSecurityItem);
                        }
                    }

                    // The notification step runs for any MsgCode but shows something only when the
                    // ID is found. The lookups are repeated on the UI thread, so a ClearData that
                    // runs in between means no message is shown.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        try
                        {
                            if (dict_tradeAlertID.ContainsKey(alertID))
                            {
                                String UserKey = dict_tradeAlertID[alertID].UserKey;
                                // Each UserKey has its own message. Replace removes every "ALL"
                                // substring from the account, so a rule whose Account is "ALL"
                                // shows an empty account name.
                                switch (UserKey)
                                {
                                    case "TradeAlert_Interval":
                                        {
                                            // 顯示"XXX 已達 XX 次時間間隔限制"
                                            String acc = dict_tradeAlertID[alertID].Account;
                                            acc = acc.Replace("ALL", "");
                                            String msg = Func.GetResource("APPM.k990", "").ToString().Replace("[ACCOUNT]", acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Interval.ToString());
                                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg);
                                            break;
                                        }
                                    case "TradeAlert_Frequency":
                                        {
                                            // 顯示"XXX 已達 XX 次筆數頻率限制 / X 秒"
                                            String value = dict_tradeAlertID[alertID].Frequency;
                                            // Frequency is stored as count and seconds separated
                                            // by a slash, and only the part before the slash is
                                            // shown: "5/1" shows 5, and an empty Frequency shows
                                            // nothing.
                                            value = value.Split('/')[0];
                                            String acc = dict_tradeAlertID[alertID].Account;
                                            acc = acc.Replace("ALL", "");
                                            String msg = Func.GetResource("APPM.k996", "").ToString().Replace("[ACCOUNT]", acc).Replace("[ACCOUNT]", acc).Replace("[VALUE]", value);
                                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg);
                                            break;
                                        }
                                    case "TradeAlert_TradesAlert":
                                        {
                                            // 顯示"[ACCOUNT] 已達 [VALUE] 次成交單監控限制"
                                            String acc = dict_tradeAlertID[alertID].Account;
                                            acc = acc.Replace("ALL", "");

                                            // An open dialog of type 46 for the same account is
                                            // reused. Its count goes up, and the text is rebuilt
                                            // with [COUNT] shown as count + 1, so after the first
                                            // repeat the count is 1 and the text says 2. Toggling
                                            // Topmost off and on brings it to the front, and
                                            // return leaves the whole callback, so no second
                                            // dialog opens.
                                            foreach (DialogWindow win in DialogWindow.list_all_dialogWindow)
                                            {
                                                if (win.IsLoaded && win.m_type == 46 && win.broker_acc == acc)
                                                {
                                                    win.count++;
                                                    win.text3.Text = Func.GetResource("APPM.k991.1", "").ToString().Replace("[ACCOUNT]", acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString()).Replace("[COUNT]", (win.count + 1).ToString());
                                                    win.Topmost = false;
                                                    win.Topmost = true;
                                                    win.Activate();
                                                    return;
                                                }
                                            }

                                            // A new dialog is owned by the main window when that
                                            // window is loaded. If reading the main window throws,
                                            // the dialog is centred on screen, shown in the
                                            // taskbar and titled from resources plus the culture
                                            // postfix.
                                            DialogWindow window = new DialogWindow(46, true, "", acc);
                                            try
                                            {
                                                if (Application.Current.MainWindow.IsLoaded)
                                                {
                                                    window.Owner = Application.Current.MainWindow;
                                                }
                                                if (MainContent.MainWindowPostfix == "4")
                                                {
                                                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                window.ShowInTaskbar = true;
                                                window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                            }
                                            // The placeholders are filled on the dialog's own
                                            // text3 template, so the account and the Trades
                                            // threshold appear in the first message.
                                            window.text3.Text = window.text3.Text.Replace("[ACCOUNT]", acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());
                                            // Outside layout "4" the main window is shown and
                                            // activated before the dialog opens. In layout "4" the
                                            // dialog is made topmost instead.
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                window.Topmost = true;
                                            }
                                            else
                                            {
                                                Prop.MainWindow.Show();
                                                Prop.MainWindow.Activate();
                                            }
                                            // ShowDialog does not return until the user closes the
                                            // dialog, so this dispatcher callback stays open for
                                            // that long. Later repeats still find the open dialog
                                            // through list_all_dialogWindow.
                                            window.ShowDialog();
                                            break;
                                        }
                                    case "TradeAlert_TradesBlock":
                                        {
                                            // 顯示"[ACCOUNT]已達 [VALUE]筆成交單封鎖限制！"
                                            String acc = dict_tradeAlertID[alertID].Account;
                                            acc = acc.Replace("ALL", "");

                                            // This is the same reuse rule as the alert dialog, but
                                            // for dialog type 47 and the resource for the block
                                            // message.
                                            foreach (DialogWindow win in DialogWindow.list_all_dialogWindow)
                                            {
                                                if (win.IsLoaded && win.m_type == 47 && win.broker_acc == acc)
                                                {
                                                    win.count++;
                                                    win.text3.Text = Func.GetResource("APPM.k992.1", "").ToString().Replace("[ACCOUNT]", acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString()).Replace("[COUNT]", (win.count + 1).ToString());
                                                    win.Topmost = false;
                                                    win.Topmost = true;
                                                    win.Activate();
                                                    return;
                                                }
                                            }

                                            DialogWindow window = new DialogWindow(47, true, "", acc);
                                            try
                                            {
                                                if (Application.Current.MainWindow.IsLoaded)
                                                {
                                                    window.Owner = Application.Current.MainWindow;
                                                }
                                                if (MainContent.MainWindowPostfix == "4")
                                                {
                                                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                window.ShowInTaskbar = true;
                                                window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                            }
                                            window.text3.Text = window.text3.Text.Replace("[ACCOUNT]", acc).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                window.Topmost = true;
                                            }
                                            else
                                            {
                                                Prop.MainWindow.Show();
                                                Prop.MainWindow.Activate();
                                            }
                                            window.ShowDialog();
                                            break;
                                        }
                                    // TradesAlert and TradesBlock show dialogs on every version
                                    // type. This one and the three after it are skipped for the TW
                                    // version type. Dialog 71 is not looked up among open dialogs,
                                    // so each firing opens a new one.
                                    case "TradeAlert_MaxQty":
                                        {
                                            if (Common.version_type == Common.VersionType.TW) break;
                                            // 顯示"【單筆委託量上限】已達[ACCOUNT]帳號設定值"
                                            DialogWindow window = new DialogWindow(71, true, "", "");
                                            try
                                            {
                                                if (Application.Current.MainWindow.IsLoaded)
                                                {
                                                    window.Owner = Application.Current.MainWindow;
                                                }
                                                if (MainContent.MainWindowPostfix == "4")
                                                {
                                                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                window.ShowInTaskbar = true;
                                                window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                            }
                                            // The account is read after the dialog has been built,
                                            // and only [ACCOUNT] is filled in, so the dialog text
                                            // carries no limit value.
                                            String acc = dict_tradeAlertID[alertID].Account;
                                            acc = acc.Replace("ALL", "");
                                            window.text3.Text = window.text3.Text.Replace("[ACCOUNT]", acc);
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                window.Topmost = true;
                                            }
                                            else
                                            {
                                                Prop.MainWindow.Show();
                                                Prop.MainWindow.Activate();
                                            }
                                            window.ShowDialog();
                                            break;
                                        }
                                    // The value shown comes from the OCInterval field of the
                                    // Extend JSON. A missing field, an empty Extend or unreadable
                                    // JSON leaves it empty, and parse errors are ignored.
                                    case "TradeAlert_OCInterval":
                                        {
                                            if (Common.version_type == Common.VersionType.TW) break;
                                            // 顯示"【預約循環間隔】已達[ACCOUNT]的[VALUE]限制的3倍數"
                                            String acc = dict_tradeAlertID[alertID].Account;
                                            acc = acc.Replace("ALL", "");
                                            String OCInterval = "";

                                            if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
                                            {
                                                try
                                                {
                                                    JObject jo = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
                                                    if (jo["OCInterval"] != null)
                                                    {
                                                        OCInterval = jo["OCInterval"].ToString();
                                                    }
                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }

                                            String msg = Func.GetResource("APPM.k99039", "").ToString();
                                            msg = msg.Replace("[ACCOUNT]", acc);
                                            msg = msg.Replace("[VALUE]", OCInterval);
                                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg);
                                            break;
                                        }
                                    // PlaceInterval in Extend is divided by 1000 with integer
                                    // division and raised to at least 1: 2500 gives 2, and 500
                                    // gives 0 and then 1. Without the field the shown interval
                                    // stays "1", and without PlaceCount the count is shown empty.
                                    case "TradeAlert_PlaceCount":
                                        {
                                            if (Common.version_type == Common.VersionType.TW) break;
                                            // 顯示"【應用浮動間隔】已達[ACCOUNT]的[VALUE]筆數[VALUE2]秒限制的3倍數"
                                            String acc = dict_tradeAlertID[alertID].Account;
                                            acc = acc.Replace("ALL", "");
                                            String PlaceCount = "";
                                            String PlaceInterval = "1";

                                            if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
                                            {
                                                try
                                                {
                                                    JObject jo = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
                                                    if (jo["PlaceCount"] != null)
                                                    {
                                                        PlaceCount = jo["PlaceCount"].ToString();
                                                    }
                                                    if (jo["PlaceInterval"] != null)
                                                    {
                                                        PlaceInterval = jo["PlaceInterval"].ToString();
                                                        int PlaceInterval2 = 0;
                                                        // A non-numeric interval makes TryParse give 0,
                                                        // which the floor then turns into 1.
                                                        int.TryParse(PlaceInterval, out PlaceInterval2);
                                                        PlaceInterval2 = PlaceInterval2 / 1000;
                                                        if (PlaceInterval2 <= 0)
                                                        {
                                                            PlaceInterval2 = 1;
                                                        }
                                                        PlaceInterval = PlaceInterval2 + "";
                                                    }
                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }

                                            String msg = Func.GetResource("APPM.k99038", "").ToString();
                                            msg = msg.Replace("[ACCOUNT]", acc);
                                            msg = msg.Replace("[VALUE]", PlaceCount).Replace("[VALUE2]", PlaceInterval);
                                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg);
                                            break;
                                        }
                                    // This is the same conversion as for PlaceCount:
                                    // CancelInterval 3000 shows 3 and 800 shows 1, and a missing
                                    // CancelCount shows as empty.
                                    case "TradeAlert_CancelCount":
                                        {
                                            if (Common.version_type == Common.VersionType.TW) break;
                                            // 顯示"【取消回報次數】限制已達[ACCOUNT]的[VALUE]筆數[VALUE2]秒限制的3倍數"
                                            String acc = dict_tradeAlertID[alertID].Account;
                                            acc = acc.Replace("ALL", "");
                                            String CancelCount = "";
                                            String CancelInterval = "1";

                                            if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
                                            {
                                                try
                                                {
                                                    JObject jo = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
                                                    if (jo["CancelCount"] != null)
                                                    {
                                                        CancelCount = jo["CancelCount"].ToString();
                                                    }
                                                    if (jo["CancelInterval"] != null)
                                                    {
                                                        CancelInterval = jo["CancelInterval"].ToString();
                                                        int CancelInterval2 = 0;
                                                        int.TryParse(CancelInterval, out CancelInterval2);
                                                        CancelInterval2 = CancelInterval2 / 1000;
                                                        if (CancelInterval2 <= 0)
                                                        {
                                                            CancelInterval2 = 1;
                                                        }
                                                        CancelInterval = CancelInterval2 + "";
                                                    }
                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }

                                            String msg = Func.GetResource("APPM.k99062", "").ToString();
                                            msg = msg.Replace("[ACCOUNT]", acc);
                                            msg = msg.Replace("[VALUE]", CancelCount).Replace("[VALUE2]", CancelInterval);
                                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg);
                                            break;
                                        }
                                }
                            }
                            else if (dict_orderSecurityID.ContainsKey(alertID))
                            {
                                // Only TradeAlert_OpenLimit shows a dialog (type 44), with the
                                // account and the OpenLimit value. TradeAlert_OcDelayTime is
                                // matched but nothing is displayed.
                                String UserKey = dict_orderSecurityID[alertID].UserKey;
                                switch (UserKey)
                                {
                                    case "TradeAlert_OpenLimit":
                                        // 顯示"【新開倉口數】已達[ACCOUNT]帳號的[VALUE]設定限制"
                                        DialogWindow window = new DialogWindow(44, true, "");
                                        try
                                        {
                                            if (Application.Current.MainWindow.IsLoaded)
                                            {
                                                window.Owner = Application.Current.MainWindow;
                                            }
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            window.ShowInTaskbar = true;
                                            window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                        }
                                        String acc = dict_orderSecurityID[alertID].Account;
                                        acc = acc.Replace("ALL", "");
                                        window.text3.Text = window.text3.Text.Replace("[ACCOUNT]", acc).Replace("[VALUE]", dict_orderSecurityID[alertID].OpenLimit.ToString());
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            window.Topmost = true;
                                        }
                                        else
                                        {
                                            Prop.MainWindow.Show();
                                            Prop.MainWindow.Activate();
                                        }
                                        window.ShowDialog();
                                        break;
                                    case "TradeAlert_OcDelayTime":
                                        break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }));
                }
                else if (MsgType == 1 && !MainContent.tradeAccountAPI_connected)
                {
                    // For type 1 while disconnected, the first three such messages each start a
                    // new connection thread, counted in tradeAccountAPI_connect_count. From then
                    // on Msg is shown as a tray message. Example: counts 0, 1 and 2 retry, and at
                    // count 3 the message appears. A type-2 connect resets the count.
                    if (MainContent.tradeAccountAPI_connect_count < 3)
                    {
                        MainContent.tradeAccountAPI_connect_count++;
                        TradeAccountAPIConnect();
                    }
                    else
                    {
                        // The tray message is queued to the dispatcher, and the counter is not
                        // changed, so every later failure shows it again until a connection
                        // succeeds.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                MainContent.self.ShowSystemTrayMessage(Func.GetResource("APPM.k918.2", "TradeAccountAPI Error").ToString(), Msg);
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Set by the first constructed instance. The helpers that call other instance methods
        /// through it need it to be non-null before they run.
        /// </summary>
        public static TradeAccount self = null;
        /// <summary>
        /// Maps a BrokerID to its display name. It is filled from type-3 command messages, where
        /// the first value for an ID wins, and saved by SaveBrokerName.
        /// </summary>
        public static Dictionary<String, String> dict_broker_name = new Dictionary<String, String>();
        /// <summary>
        /// Maps an InventorID to the last broker it reached status 2 on. It is loaded from and
        /// saved to last_broker_id.txt unless UseLastBrokerID is "0".
        /// </summary>
        public static Dictionary<String, String> dict_last_acc_broker = new Dictionary<String, String>();
        /// <summary>
        /// The key is "BrokerID,InventorID". A joined broker ID stores the same item under the
        /// joined key and under each part, so several keys can share one item.
        /// </summary>
        public static Dictionary<String, AccountListItem> dict_account = new Dictionary<String, AccountListItem>();
        /// <summary>
        /// Used in layout "4" with the same keys as dict_account. The two are written together, so
        /// a key present in one is read from the other.
        /// </summary>
        public static Dictionary<String, ConnectionData> dict_conn = new Dictionary<String, ConnectionData>();
        /// <summary>
        /// Maps "BrokerID,InventorID" to a list of
        /// "Account,AccountName,AccountType,Status,BrokerID" rows. When the investor drops to
        /// status 0 under a joined ID, the list is replaced with an empty one.
        /// </summary>
        public static Hashtable hash_trade_account = new Hashtable();
        /// <summary>
        /// The same as hash_trade_account but with the investor name appended to the key. Both maps
        /// are given the same list object.
        /// </summary>
        public static Hashtable hash_trade_account2 = new Hashtable();
        /// <summary>
        /// Maps a default group's name to its sub-account rows, which have eight comma-separated
        /// fields.
        /// </summary>
        public static Hashtable hash_trade_group_default = new Hashtable();
        /// <summary>
        /// Maps a user-added group's name to its sub-account rows, with the same row layout as the
        /// default groups.
        /// </summary>
        public static Hashtable hash_trade_group = new Hashtable();
        public static Hashtable hash_GrpAcctOrdType = new Hashtable();
        public static Dictionary<String, int> dict_broker_canChangePwd = new Dictionary<String, int>();
        public static Dictionary<String, String> dict_orderExchange = new Dictionary<String, String>();
        /// <summary>
        /// Keyed by "BrokerID-InventorID". The trade status handler only updates or removes entries
        /// here, and it reports each change with a BindingTradeAccountResult message.
        /// </summary>
        public static Dictionary<String, int> dict_binding_account_status = new Dictionary<String, int>();
        /// <summary>
        /// Maps an account ("ALL" or "group-account") to its cached alert items. Deleted items stay
        /// in the list with Action 3, and the scans skip them.
        /// </summary>
        public static Dictionary<String, List<TCTradeAccountAPILib.TradeAlertItem>> dict_tradeAlertItem = new Dictionary<String, List<TCTradeAccountAPILib.TradeAlertItem>>();
        /// <summary>
        /// Maps an AlertID to its alert item, so type-8 messages can find the rule that fired.
        /// Entries are added on fetch and on add and are not removed when an item is deleted.
        /// </summary>
        public static Dictionary<String, TCTradeAccountAPILib.TradeAlertItem> dict_tradeAlertID = new Dictionary<String, TCTradeAccountAPILib.TradeAlertItem>();
        /// <summary>
        /// Maps an AlertID to its order security item. It is filled by AddOrderSecurity and used by
        /// type-8 messages.
        /// </summary>
        public static Dictionary<String, TCTradeAdvAPILib.OrderSecurityItem> dict_orderSecurityID = new Dictionary<String, TCTradeAdvAPILib.OrderSecurityItem>();
        /// <summary>
        /// The accounts whose alerts are wanted, in "group-account" form, plus "ALL" after an API
        /// reload. Rebuilds of this list lock on the list itself.
        /// </summary>
        public static List<String> list_tradeAlertAccount = new List<String>();
        /// <summary>
        /// Maps an account to its distinct alert symbols. It is filled from fetched items and by
        /// the two add methods.
        /// </summary>
        public static Dictionary<String, List<String>> dict_tradeAlertSymbolList = new Dictionary<String, List<String>>();
        /// <summary>
        /// Maps "group-account" to "Account (AccountName)". Only the first name stored for a key is
        /// kept.
        /// </summary>
        public static Dictionary<String, String> dict_showName = new Dictionary<String, String>();

        // 是否可以向TradeAccountAPI讀取TradeAlert資料
        public static bool tradeAlertItemReady = false;

        // 主帳號 - 群組名稱
        public static Dictionary<String, String> dict_broker_group = new Dictionary<String, String>();

        // 券商代號 - adapter
        public static Dictionary<String, String> dict_broker_adapter = new Dictionary<String, String>();

        /// <summary>
        /// Set when a broker list message arrives. This class never clears it.
        /// </summary>
        public static bool is_COMMAND_MSG_BROKER_READY = false;

        // 子原生帳號 - status
        public static Dictionary<String, int> dict_subBrokerAcc_status = new Dictionary<String, int>();

        // 主帳號-委託帳號 - subAcc
        public static Dictionary<String, List<String>> dict_brokerAcc_subAcc = new Dictionary<String, List<String>>();

        // InvestorID - InventorID
        public static Dictionary<String, String> dict_account_inventorID = new Dictionary<String, String>();

        // 主原生帳號 - status
        public static Dictionary<String, int> dict_mainBrokerAcc_status = new Dictionary<String, int>();

        // BrokerGroup-inventorID - status
        public static Dictionary<String, int> dict_brokerGroupAcc_status = new Dictionary<String, int>();

        // 只有在第一次資料連上時(tradeAccountAPI_connected)做一次
        private bool is_first_time_GetTradeAlertItemCount = true;

        /// <summary>
        /// Resets shared state for a new session. It clears the static collections listed here,
        /// sets tradeAlertItemReady back to false and re-arms the one-time alert setup. It leaves
        /// the panels, self, hash_GrpAcctOrdType, is_COMMAND_MSG_BROKER_READY and MainContent's
        /// connection flags as they are.
        /// </summary>
        public void ClearData()
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[ClearData]");
                is_first_time_GetTradeAlertItemCount = true;
                dict_broker_name.Clear();
                dict_last_acc_broker.Clear();
                dict_account.Clear();
                dict_conn.Clear();
                hash_trade_account.Clear();
                hash_trade_account2.Clear();
                hash_trade_group_default.Clear();
                hash_trade_group.Clear();
                dict_broker_canChangePwd.Clear();
                dict_orderExchange.Clear();
                dict_binding_account_status.Clear();
                dict_tradeAlertItem.Clear();
                dict_tradeAlertID.Clear();
                dict_orderSecurityID.Clear();
                list_tradeAlertAccount.Clear();
                dict_tradeAlertSymbolList.Clear();
                dict_showName.Clear();
                tradeAlertItemReady = false;

                dict_broker_group.Clear();
                dict_broker_adapter.Clear();
                dict_subBrokerAcc_status.Clear();
                dict_brokerAcc_subAcc.Clear();
                dict_account_inventorID.Clear();
                dict_mainBrokerAcc_status.Clear();
                dict_brokerGroupAcc_status.Clear();
            }
            catch(Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Handles a status change for one investor under a broker ID that may be comma-joined.
        /// After filtering special and excluded brokers, it tracks the status per broker group and
        /// per broker, skips repeated status-2 reports, and publishes the change as an
        /// App_TradeAccountUpdate topic. On the UI thread it then reports binding results, closes
        /// windows on status 0, removes items on -1, and creates or updates the account item and,
        /// in layout "4", its ConnectionData, with sub-accounts queried from the API.
        /// </summary>
        private void TradeAccountAPI_OnTradeStatus(String BrokerID, String InventorID, String InventorName, int Status)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAccountAPI_OnTradeStatus] BrokerID=" + BrokerID + " InventorID=" + InventorID + " InventorName=" + InventorName + " Status=" + Status);

            try
            {
                // The pseudo broker "tradecc" carries trade counts. InventorID S, F or O picks the
                // counter, and Status holds its value. Other InventorIDs change nothing, and no
                // further processing runs.
                if (BrokerID == "tradecc")
                {
                    switch(InventorID)
                    {
                        case "S":
                            MainContent.trade_count_s = Status;
                            break;
                        case "F":
                            MainContent.trade_count_f = Status;
                            break;
                        case "O":
                            MainContent.trade_count_o = Status;
                            break;
                    }
                    return;
                }
                else if (BrokerID == "OrderMaster" || BrokerID == "MrAutoTrading")
                {
                    return;
                }
                else
                {
                    // A broker whose ID appears anywhere in the ExculdeTradeAccountBrokerIDs text
                    // is ignored. An empty setting excludes nothing.
                    String exculde = Func.GetAppGlobalPermanentData("ExculdeTradeAccountBrokerIDs", "");
                    if (!String.IsNullOrEmpty(exculde) && exculde.Contains(BrokerID))
                    {
                        return;
                    }
                }

                // An empty broker or investor ID cannot form the keys below, so such reports are
                // dropped.
                if (BrokerID == "" || InventorID == "")
                {
                    return;
                }

                // The flag is set only when last-broker memory is off and a group-investor pair
                // that was at status 1 or 2 now reports 0. The connection's SelectBrokerID is then
                // cleared later on the UI thread.
                bool need_clear_select_brokerid = false;
                String UseLastBrokerID = Func.GetAppGlobalPermanentData("UseLastBrokerID", "1");
                if (UseLastBrokerID == "0")
                {
                    String brokerGroup = "";
                    // IndexOf > 0 means there is a comma after the first character. The group of
                    // the first broker is used, falling back to that broker ID when the API
                    // returns an empty group. Example: "B1,B2" with no group gives "B1", and the
                    // key becomes "B1-INV".
                    if (BrokerID.IndexOf(",") > 0)
                    {
                        brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID.Split(',')[0]);
                        if (brokerGroup == "")
                        {
                            brokerGroup = BrokerID.Split(',')[0];
                        }
                    }
                    else
                    {
                        brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                        if (brokerGroup == "")
                        {
                            brokerGroup = BrokerID;
                        }
                    }
                    if (dict_brokerGroupAcc_status.ContainsKey(brokerGroup + "-" + InventorID))
                    {
                        if (dict_brokerGroupAcc_status[brokerGroup + "-" + InventorID] == 2 || dict_brokerGroupAcc_status[brokerGroup + "-" + InventorID] == 1)
                        {
                            if (Status == 0)
                            {
                                need_clear_select_brokerid = true;
                            }
                        }
                    }
                    // The status is stored after the comparison, so the next report for the pair
                    // compares against this one.
                    dict_brokerGroupAcc_status[brokerGroup + "-" + InventorID] = Status;
                }

                // Only status 2 is remembered per exact "BrokerID-InventorID". Any other status
                // removes the entry for each part and for the joined ID, so the next status-2
                // report is treated as new.
                if (Status != 2)
                {
                    String[] arr = BrokerID.Split(',');
                    foreach (String brokerID in arr)
                    {
                        if (dict_mainBrokerAcc_status.ContainsKey(brokerID + "-" + InventorID))
                        {
                            dict_mainBrokerAcc_status.Remove(brokerID + "-" + InventorID);
                        }
                    }
                    dict_mainBrokerAcc_status.Remove(BrokerID + "-" + InventorID);
                }
                else
                {
                    // A second status-2 report for the same key only refreshes AutoLogin on a
                    // background thread and returns. That skips the topic, the last-broker save
                    // and all list work for repeats.
                    if (dict_mainBrokerAcc_status.ContainsKey(BrokerID + "-" + InventorID) && dict_mainBrokerAcc_status[BrokerID + "-" + InventorID] == Status)
                    {
                        if (dict_conn.ContainsKey(BrokerID + "," + InventorID))
                        {
                            new Thread(() =>
                            {
                                try
                                {
                                    ConnectionData connData = dict_conn[BrokerID + "," + InventorID];
                                    String BrokerID2 = connData.SelectBrokerID;
                                    if (String.IsNullOrEmpty(BrokerID2))
                                    {
                                        // With no selected broker, the first part of a joined ID
                                        // is used for the AutoLogin lookup, the same fallback used
                                        // wherever BrokerID2 is derived below.
                                        BrokerID2 = connData.BrokerID.Split(',')[0];
                                    }
                                    connData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(BrokerID2, connData.InventorID);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "1 GetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData.InventorID + " AutoLogin=" + connData.AutoLogin);
                                }
                                catch (Exception e)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }).Start();
                        }
                        return;
                    }
                    dict_mainBrokerAcc_status[BrokerID + "-" + InventorID] = Status;
                }
                

                if (Status == 2)
                {
                    if(MainContent.list_autoCheckSettlement_account.Contains(BrokerID + "-" + InventorID))
                    {
                        // 如果確認結算是設定好的自動啟動，所以啟動時稍微延遲發出自動確認結算的Topic
                        // TQuoteAP在收到帳號結連結成功的訊息後，收到自動確認結算的Topic才開始向TCore詢問結算狀態
                        // 如果在帳號狀態連結成功的訊息尚未處理前就收到自動確認結算的Topic，會什麼也不做
                        Func.SystemLogger(LogStatus.DEBUG, this, "(auto) send topic CTP_SETTLEMENT lParam=0 strParam=" + BrokerID + "-" + InventorID + ",OK");
                        MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, BrokerID + "-" + InventorID + ",OK", "");
                    }

                    // With last-broker memory off, the whole in-memory map is cleared. Otherwise
                    // this investor's broker is recorded and the file rewritten at once.
                    if (UseLastBrokerID == "0")
                    {
                        dict_last_acc_broker.Clear();
                    }
                    else
                    {
                        dict_last_acc_broker[InventorID] = BrokerID;
                        SaveLastBroker();
                    }
                }

                // 發布帳號狀態訊息
                try
                {
                    // The topic payload is a one-element JSON array, for example
                    // [{"BrokerID":"B1","InventorID":"INV","InventorName":"N","Status":2}],
                    // published with parameter 1. A publish error is logged and does not stop the
                    // UI update.
                    JArray jarray = new JArray();
                    JObject jo = new JObject();
                    jo["BrokerID"] = BrokerID;
                    jo["InventorID"] = InventorID;
                    jo["InventorName"] = InventorName;
                    jo["Status"] = Status;
                    jarray.Add(jo);
                    String Msg = jarray.ToString(Newtonsoft.Json.Formatting.None);
                    Func.SystemLogger(LogStatus.DEBUG, this, "send topic App_TradeAccountUpdate " + 1 + " " + Msg);
                    MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", 1, Msg, "");
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                }

                // Everything below runs later at background priority on the UI thread, using the
                // captured arguments. The return statements inside end only this callback, not the
                // handler, which has already returned.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        String[] arr = BrokerID.Split(',');
                        // On status 0, each broker part's open change-password window is closed
                        // and removed from the map. Errors in this step are ignored.
                        if (Status == 0)
                        {
                            try
                            {
                                foreach(String brokerID in arr)
                                {
                                    String broker_acc = brokerID + "-" + InventorID;
                                    if (MainContent.dict_changePwd_win.ContainsKey(broker_acc))
                                    {
                                        MainContent.dict_changePwd_win[broker_acc].Close();
                                        MainContent.dict_changePwd_win.Remove(broker_acc);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAccountAPI_OnTradeStatus] close first need change password window broker_acc=" + broker_acc);
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }

                        // For a joined ID every part's binding entry is checked. Status 2 removes
                        // the entries and sends one result per matched part. Other statuses send a
                        // result only when it differs from the stored one and remove the entry on
                        // 0. If any part was pending, the callback stops here, so a binding
                        // attempt never touches the account lists.
                        if (arr.Length > 1)
                        {
                            if (Status == 2)
                            {
                                foreach (String brokerID in arr)
                                {
                                    if (dict_binding_account_status.ContainsKey(brokerID + "-" + InventorID))
                                    {
                                        dict_binding_account_status.Remove(brokerID + "-" + InventorID);
                                        Func.SendMessage(this, MessageType.FUNCTION, Status, "BindingTradeAccountResult");
                                    }
                                }
                            }
                            else
                            {
                                bool isExist = false;
                                foreach (String brokerID in arr)
                                {
                                    if (dict_binding_account_status.ContainsKey(brokerID + "-" + InventorID))
                                    {
                                        isExist = true;
                                        if (dict_binding_account_status[brokerID + "-" + InventorID] != Status)
                                        {
                                            dict_binding_account_status[brokerID + "-" + InventorID] = Status;
                                            Func.SendMessage(this, MessageType.FUNCTION, Status, "BindingTradeAccountResult");
                                        }
                                        if (Status == 0)
                                        {
                                            dict_binding_account_status.Remove(brokerID + "-" + InventorID);
                                        }
                                    }
                                }
                                if (isExist)
                                {
                                    return;
                                }
                                // For a joined ID on status 0 with no pending binding, each part's
                                // sub-account lists are replaced with empty lists. Only keys
                                // exactly equal to the part's key are changed, and authentication
                                // windows for each part are closed.
                                if (Status == 0)
                                {
                                    foreach (String brokerID in arr)
                                    {
                                        foreach (String key in hash_trade_account.Keys.Cast<String>().ToList())
                                        {
                                            if (key == brokerID + "," + InventorID)
                                            {
                                                List<String> list = new List<String>();
                                                hash_trade_account[key] = list;
                                            }
                                        }
                                        foreach (String key in hash_trade_account2.Keys.Cast<String>().ToList())
                                        {
                                            if (key == brokerID + "," + InventorID + "," + InventorName)
                                            {
                                                List<String> list = new List<String>();
                                                hash_trade_account2[key] = list;
                                            }
                                        }
                                    }
                                    // 刪除所有驗證OTP/或驗證Yubikey的視窗
                                    foreach (String brokerID in arr)
                                    {
                                        try
                                        {
                                            // The keys are copied before the loop, so closing a
                                            // window can change dict_win without breaking the
                                            // enumeration.
                                            foreach (String key in AuthenticationTwoStepWindow.dict_win.Keys.ToList())
                                            {
                                                if (key == brokerID + "-" + InventorID)
                                                {
                                                    AuthenticationTwoStepWindow.dict_win[key].Close();
                                                }
                                            }
                                            foreach (String key in AuthenticationWindow.dict_win.Keys.ToList())
                                            {
                                                if (key == brokerID + "-" + InventorID)
                                                {
                                                    AuthenticationWindow.dict_win[key].Close();
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For a single broker ID the binding rules are the same as for a
                            // joined ID, applied to the one "BrokerID-InventorID" key.
                            if (Status == 2)
                            {
                                if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID))
                                {
                                    dict_binding_account_status.Remove(BrokerID + "-" + InventorID);
                                    Func.SendMessage(this, MessageType.FUNCTION, Status, "BindingTradeAccountResult");
                                }
                            }
                            else
                            {
                                bool isExist = false;
                                if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID))
                                {
                                    isExist = true;
                                    if (dict_binding_account_status[BrokerID + "-" + InventorID] != Status)
                                    {
                                        dict_binding_account_status[BrokerID + "-" + InventorID] = Status;
                                        Func.SendMessage(this, MessageType.FUNCTION, Status, "BindingTradeAccountResult");
                                    }
                                    if (Status == 0)
                                    {
                                        dict_binding_account_status.Remove(BrokerID + "-" + InventorID);
                                    }
                                }
                                if (isExist)
                                {
                                    return;
                                }
                            }
                            // On status 0 the two-step and plain authentication windows for this
                            // broker and investor are closed. The close errors are logged.
                            if (Status == 0)
                            {
                                // 刪除所有驗證OTP/或驗證Yubikey的視窗
                                try
                                {
                                    foreach (String key in AuthenticationTwoStepWindow.dict_win.Keys.ToList())
                                    {
                                        if (key == BrokerID + "-" + InventorID)
                                        {
                                            AuthenticationTwoStepWindow.dict_win[key].Close();
                                        }
                                    }
                                    foreach(String key in AuthenticationWindow.dict_win.Keys.ToList())
                                    {
                                        if (key == BrokerID + "-" + InventorID)
                                        {
                                            AuthenticationWindow.dict_win[key].Close();
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }
                        }

                        // An account marked for deletion whose broker occurs inside BrokerID and
                        // whose investor matches is deleted and not listed. The return comes right
                        // after DeleteAccount, so the enumeration of the marked accounts does not
                        // continue.
                        foreach (String a in ConnectionWindow.dict_delete_broker_account.Keys)
                        {
                            String b = ConnectionWindow.dict_delete_broker_account[a];
                            if (BrokerID.Contains(a) && InventorID == b)
                            {
                                MainContent.connWin.DeleteAccount(a, b);
                                Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAccountAPI_OnTradeStatus] 重複綁定帳號，不要顯示到列表中 BrokerID=" + a + " InventorID=" + b);
                                return;
                            }
                        }

                        // Status -1 removes the first matching row or item from each list,
                        // matching by broker substring and investor, and ends the callback.
                        // dict_account and dict_conn keep their entries.
                        if (Status == -1)
                        {
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                foreach (ConnectionData accItem in ConnectionWindow.connDatas.Cast<ConnectionData>().ToList())
                                {
                                    if (BrokerID.Contains(accItem.BrokerID) && InventorID == accItem.InventorID)
                                    {
                                        ConnectionWindow.connDatas.Remove(accItem);
                                        break;
                                    }
                                }
                                foreach (ConnectionData accItem in ConnectionWindow.connDatas_login.Cast<ConnectionData>().ToList())
                                {
                                    if (BrokerID.Contains(accItem.BrokerID) && InventorID == accItem.InventorID)
                                    {
                                        ConnectionWindow.connDatas_login.Remove(accItem);
                                        break;
                                    }
                                }
                                // The grid height is recalculated after the removals so it fits
                                // the remaining rows.
                                ConnectionWindow.self.UpdateDataGridHeight();
                            }
                            else
                            {
                                foreach (AccountListItem accItem in stackPanel1.Children.Cast<AccountListItem>().ToList())
                                {
                                    if (BrokerID.Contains(accItem.brokerID) && InventorID == accItem.account)
                                    {
                                        stackPanel1.Children.Remove(accItem);
                                        break;
                                    }
                                }
                                foreach (AccountListItem accItem in stackPanel2.Children.Cast<AccountListItem>().ToList())
                                {
                                    if (BrokerID.Contains(accItem.brokerID) && InventorID == accItem.account)
                                    {
                                        stackPanel2.Children.Remove(accItem);
                                        break;
                                    }
                                }
                            }
                            return;
                        }

                        // Three paths follow. If the exact key exists, that item is updated.
                        // Otherwise, for a joined ID, an item registered under one of its parts is
                        // taken over and aliased, or a new item is created. accItem_3 and
                        // connData_3 carry the chosen objects into the shared aliasing step at the
                        // end.
                        AccountListItem accItem_3 = null;
                        ConnectionData connData_3 = null;

                        if(dict_account.ContainsKey(BrokerID + "," + InventorID))
                        {
                            accItem_3 = dict_account[BrokerID + "," + InventorID];
                            accItem_3.brokerID = BrokerID;
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                // In layout "4" dict_conn is written together with dict_account,
                                // so the same key is read from it here.
                                connData_3 = dict_conn[BrokerID + "," + InventorID];
                                connData_3.BrokerID = BrokerID;
                                if (need_clear_select_brokerid)
                                {
                                    connData_3.SelectBrokerID = "";
                                }
                            }

                            // A broker whose adapter starts with AlgoTradeSIM becomes
                            // MainContent.sim_broker, and its item cannot be deleted. A permission
                            // query goes through memberAPI when querying is allowed and no
                            // QueryAddress has been set.
                            if (dict_broker_adapter.ContainsKey(accItem_3.brokerID) && dict_broker_adapter[accItem_3.brokerID].StartsWith("AlgoTradeSIM") == true)
                            {
                                MainContent.sim_broker = accItem_3.brokerID;
                                if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
                                {
                                    MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, "");
                                    Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff"));
                                }
                                accItem_3.canDelete = false;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connData_3.CanDelete = false;
                                }
                            }
                            else
                            {
                                accItem_3.canDelete = true;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connData_3.CanDelete = true;
                                }
                            }

                            // The label is built from each broker part: known IDs give their names
                            // and unknown IDs give the ID itself. Example: "B1,B2" with only B2
                            // named Beta gives "B1,Beta".
                            String BrokerName = "";
                            for (int j = 0; j < arr.Length; j++)
                            {
                                if (dict_broker_name.ContainsKey(arr[j]))
                                {
                                    if (BrokerName.Length > 0)
                                    {
                                        BrokerName += ",";
                                    }
                                    BrokerName += dict_broker_name[arr[j]];
                                }
                                else
                                {
                                    if (BrokerName.Length > 0)
                                    {
                                        BrokerName += ",";
                                    }
                                    BrokerName += arr[j];
                                }
                            }
                            accItem_3.brokerName = BrokerName;
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                connData_3.BrokerName = GetDisplayBrokerName(connData_3);
                            }

                            // In layout "4" the connection is put into connDatas_login for status
                            // 1 or 2, or into connDatas otherwise, but only if it is in neither
                            // list yet. An existing entry therefore stays in the list it is
                            // already in.
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                connData_3.Status = Status;
                                String BrokerID2 = connData_3.SelectBrokerID;
                                if (String.IsNullOrEmpty(BrokerID2))
                                {
                                    BrokerID2 = connData_3.BrokerID.Split(',')[0];
                                }
                                connData_3.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(BrokerID2, connData_3.InventorID);
                                Func.SystemLogger(LogStatus.DEBUG, this, "2 GetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + connData_3.AutoLogin);
                                if (!ConnectionWindow.connDatas_login.Contains(connData_3) &&
                                    !ConnectionWindow.connDatas.Contains(connData_3))
                                {
                                    if (Status == 1 || Status == 2)
                                    {
                                        if (!ConnectionWindow.connDatas_login.Contains(connData_3))
                                        {
                                            ConnectionWindow.connDatas_login.Add(connData_3);
                                        }
                                    }
                                    else
                                    {
                                        if (!ConnectionWindow.connDatas.Contains(connData_3))
                                        {
                                            ConnectionWindow.connDatas.Add(connData_3);
                                        }
                                    }
                                }
                                ConnectionWindow.self.UpdateDataGridHeight();

                                // AutoCheckSettlement is 1 only when "BrokerID-InventorID" is
                                // listed in MainContent.list_autoCheckSettlement_account, so the
                                // flag follows that list on every report.
                                if (MainContent.list_autoCheckSettlement_account.Contains(connData_3.BrokerID + "-" + connData_3.InventorID))
                                {
                                    connData_3.AutoCheckSettlement = 1;
                                }
                                else
                                {
                                    connData_3.AutoCheckSettlement = 0;
                                }

                                // For the JALRELOR system name or version type, a status-2
                                // connection whose AutoLogin is not 1 has it set to 1. The extra
                                // read avoids a write when it is already on.
                                if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Status == 2)
                                {
                                    int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(BrokerID2, connData_3.InventorID);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "3 GetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + autoLogin);
                                    if (autoLogin != 1)
                                    {
                                        MainContent.TradeAccountAPI.SetAutoLogin(BrokerID2, connData_3.InventorID, 1);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + 1);
                                    }
                                }
                            }
                            else
                            {
                                // In panel mode the status is stored on the item, and the item
                                // moves between panels through AddToAccountList, which keeps each
                                // panel sorted.
                                accItem_3.status = Status;
                                if (Status == 2)
                                {
                                    // 從未連線列表移除，加入到已連線列表
                                    if (stackPanel2.Children.Contains(accItem_3))
                                    {
                                        stackPanel2.Children.Remove(accItem_3);
                                    }
                                    if (!stackPanel1.Children.Contains(accItem_3))
                                    {
                                        // 有順序問題，要排序
                                        AddToAccountList(accItem_3);
                                    }
                                }
                                else if (Status == 0 || Status == 1)
                                {
                                    // 從已連線列表移除，加入到未連線列表
                                    if (stackPanel1.Children.Contains(accItem_3))
                                    {
                                        stackPanel1.Children.Remove(accItem_3);
                                    }
                                    if (!stackPanel2.Children.Contains(accItem_3))
                                    {
                                        // 有順序問題，要排序
                                        AddToAccountList(accItem_3);
                                    }
                                }

                                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                {
                                    if (Status == 2)
                                    {
                                        int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(accItem_3.brokerID, accItem_3.account);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "4 GetAutoLogin BrokerID=" + accItem_3.brokerID + " InventorID=" + accItem_3.account + " AutoLogin=" + autoLogin);
                                        if (autoLogin != 1)
                                        {
                                            MainContent.TradeAccountAPI.SetAutoLogin(accItem_3.brokerID, accItem_3.account, 1);
                                            Func.SystemLogger(LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + accItem_3.brokerID + " InventorID=" + accItem_3.account + " AutoLogin=" + 1);
                                        }
                                    }
                                }
                            }

                            // GetAccount with index -1 and a null item returns the count. Each
                            // index then fills the same reused AccountItem, so every value is
                            // copied out before the next call overwrites it.
                            List<String> list = new List<String>();
                            TCTradeAccountAPILib.AccountItem item = Common.Get_TCTradeAccountAPILib_AccountItem();
                            int count = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
                            List<String> list2 = new List<String>();
                            bool needTradePsw = false;
                            for (int i = 0; i < count; i++)
                            {
                                MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, item);

                                // Maps a sub-account to its investor. When two investors share an
                                // account ID, the later report wins.
                                dict_account_inventorID[item.Account] = InventorID;

                                accItem_3.BrokerType = item.BrokerType;
                                // Level is extra item data. An empty value leaves the connection's
                                // previous Level in place.
                                String Level = item.GetItemData("Level");
                                list.Add(item.Account + "," + item.AccountName + "," + item.AccountType + "," + item.Status + "," + item.BrokerID);

                                dict_orderExchange[item.BrokerID + "-" + item.Account] = item.OrderExchange;

                                Func.SystemLogger(LogStatus.DEBUG, this, "Account=" + item.Account +
                                        " AccountName=" + item.AccountName +
                                        " AccountType=" + item.AccountType +
                                        " Status=" + item.Status +
                                        " BrokerID=" + item.BrokerID +
                                        " BrokerType=" + item.BrokerType +
                                        " Level=" + Level);

                                // The JALRELOR autologin is forced on only when the account is
                                // connected and the setting is not already 1, which avoids a
                                // redundant SetAutoLogin.
                                if (item.Status == 2 && MainContent.QuoteAPI != null)
                                {
                                    // For each sub-account at status 2, when QuoteAPI exists,
                                    // general queries are sent keyed by "BrokerID-Account". This
                                    // path sends four of them, including QueryRiskToday.
                                    String BrokerID_acc2 = item.BrokerID + "-" + item.Account;
                                    int DoAction = 0;
                                    MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryExecEtfOptExercise", "", 1, BrokerID_acc2);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + BrokerID_acc2);
                                    MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryHoldPrompt", "", 1, BrokerID_acc2);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryHoldPrompt " + BrokerID_acc2);
                                    MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryCoverShortage", "", 1, BrokerID_acc2);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryCoverShortage " + BrokerID_acc2);
                                    MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryRiskToday", "", 1, BrokerID_acc2);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryRiskToday " + BrokerID_acc2);
                                }

                                // With a TCSystemName setting that starts with TORTEZO and status
                                // 2, only the first sub-account decides whether a trade password
                                // is needed. If it is needed and none is stored, the password
                                // window opens for that account.
                                if (Func.GetAppGlobalPermanentData("TCSystemName", "").StartsWith("TORTEZO") && Status == 2 && !needTradePsw) 
                                {
                                    needTradePsw = true;
                                    MainContent.NeedTradePassword = item.GetItemData("NeedTradePassword");
                                    if (MainContent.NeedTradePassword == "1")
                                    {
                                        MainContent.GetTradePassword();
                                        if (MainContent.TradePassword == "")
                                        {
                                            MainContent.NeedTradePassword_BrokerAcc = item.BrokerID + "-" + item.Account;
                                            MainContent.ShowTradePasswordWindow(item.BrokerID + "-" + item.Account, false, false);
                                        }
                                    }
                                }

                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connData_3.BrokerType = item.BrokerType;

                                    // AccountType gathers each distinct type string by substring
                                    // test. Types "F", then "S", then "F" again give "FS".
                                    if (!connData_3.AccountType.Contains(item.AccountType))
                                    {
                                        connData_3.AccountType += item.AccountType;
                                    }

                                    if (Level != "")
                                    {
                                        connData_3.Level = Level;
                                    }
                                }

                                list2.Add(item.BrokerID + "-" + item.Account);
                                // dict_subBrokerAcc_status is keyed by group and investor, so with
                                // several sub-accounts the last one's status remains. A first
                                // display name for an account in list_tradeAlertAccount triggers
                                // RiskSetting.self.Reload.
                                String brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(item.BrokerID);
                                dict_broker_group[item.BrokerID] = brokerGroup;
                                dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = item.Status;
                                if (!dict_showName.ContainsKey(brokerGroup + "-" + item.Account))
                                {
                                    dict_showName[brokerGroup + "-" + item.Account] = item.Account + " (" + item.AccountName +")";
                                    if (list_tradeAlertAccount.Contains(brokerGroup + "-" + item.Account))
                                    {
                                        RiskSetting.self.Reload();
                                    }
                                }
                            }

                            // Both maps receive the same list. UpdateBrokerName is broadcast only
                            // when at least one sub-account was found.
                            hash_trade_account[BrokerID + "," + InventorID] = list;
                            hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list;
                            if (list.Count > 0)
                            {
                                Func.SendMessage(this, MessageType.FUNCTION, null, "UpdateBrokerName");
                            }

                            // With no sub-accounts and status 0, the group-investor status of each
                            // broker part is set to 0, so nothing stays marked from an earlier
                            // connection.
                            if (list2.Count > 0)
                            {
                                dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list2;
                            }
                            else if (Status == 0)
                            {
                                if (arr.Length > 1)
                                {
                                    foreach (String b in arr)
                                    {
                                        String brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(b);
                                        dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = 0;
                                    }
                                }
                                else
                                {
                                    String brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                                    dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = 0;
                                }
                            }

                            // The info page is refreshed only when it currently shows this exact
                            // item. BrokerType comes from the last sub-account read.
                            if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accItem_3)
                            {
                                AccountInfoPage.self.status = Status;
                                AccountInfoPage.self.brokerID = BrokerID;
                                AccountInfoPage.self.brokerName = BrokerName;
                                AccountInfoPage.self.BrokerType = item.BrokerType;
                                AccountInfoPage.self.UpdateAccountInfo(false);
                            }
                            if(TradeAccountGroupModify.self != null)
                            {
                                TradeAccountGroupModify.self.UpdateAccountInfo();
                            }
                        }
                        else
                        {
                            // For a joined ID, the first part that is already registered lends its
                            // item and connection. They are stored under the joined key and under
                            // every part not yet registered. Example: for "B1,B2" with only
                            // "B1,INV" known, the item is also stored under "B1,B2,INV" and
                            // "B2,INV".
                            if(arr.Length > 1)
                            {
                                for(int i=0;i<arr.Length;i++)
                                {
                                    if (dict_account.ContainsKey(arr[i] + "," + InventorID))
                                    {
                                        accItem_3 = dict_account[arr[i] + "," + InventorID];
                                        dict_account[BrokerID + "," + InventorID] = accItem_3;
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            connData_3 = dict_conn[arr[i] + "," + InventorID];
                                            dict_conn[BrokerID + "," + InventorID] = connData_3;
                                            if (need_clear_select_brokerid)
                                            {
                                                connData_3.SelectBrokerID = "";
                                            }
                                        }
                                        for (int j = 0; j < arr.Length; j++)
                                        {
                                            if (!dict_account.ContainsKey(arr[j] + "," + InventorID))
                                            {
                                                dict_account[arr[j] + "," + InventorID] = accItem_3;
                                                if (MainContent.MainWindowPostfix == "4")
                                                {
                                                    dict_conn[arr[j] + "," + InventorID] = connData_3;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }

                            // The label is rebuilt from the current names the same way as in the
                            // existing-key path. The taken-over item gets it further down.
                            String BrokerName = "";
                            for (int j = 0; j < arr.Length; j++)
                            {
                                if (dict_broker_name.ContainsKey(arr[j]))
                                {
                                    if (BrokerName.Length > 0)
                                    {
                                        BrokerName += ",";
                                    }
                                    BrokerName += dict_broker_name[arr[j]];
                                }
                                else
                                {
                                    if (BrokerName.Length > 0)
                                    {
                                        BrokerName += ",";
                                    }
                                    BrokerName += arr[j];
                                }
                            }

                            // With no existing item, a new one is built. In layout "4" it also
                            // gets a ConnectionData with AutoLogin, the settlement flag, the
                            // display label and the account status.
                            if (accItem_3 == null)
                            {
                                accItem_3 = new AccountListItem();
                                accItem_3.brokerID = BrokerID;
                                accItem_3.brokerName = BrokerName;
                                accItem_3.account = InventorID;
                                accItem_3.accountName = InventorName;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connData_3 = new ConnectionData(BrokerID, InventorID, InventorName, Status);
                                    String BrokerID2 = connData_3.SelectBrokerID;
                                    if (String.IsNullOrEmpty(BrokerID2))
                                    {
                                        BrokerID2 = connData_3.BrokerID.Split(',')[0];
                                    }

                                    // With communication or dynamic passwords enabled, AutoLogin
                                    // is first forced to 0 for the new connection before it is
                                    // read back.
                                    if (Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
                                    {
                                        MainContent.TradeAccountAPI.SetAutoLogin(BrokerID2, connData_3.InventorID, 0);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + 0 + " (because of EnableCommunicationPassword=" + Common.EnableCommunicationPassword + " EnableDynamicPassword=" + Common.EnableDynamicPassword);
                                        connData_3.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(BrokerID2, connData_3.InventorID);
                                    }

                                    connData_3.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(BrokerID2, connData_3.InventorID);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "5 GetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + connData_3.AutoLogin);

                                    if (MainContent.list_autoCheckSettlement_account.Contains(connData_3.BrokerID + "-" + connData_3.InventorID))
                                    {
                                        connData_3.AutoCheckSettlement = 1;
                                    }
                                    else
                                    {
                                        connData_3.AutoCheckSettlement = 0;
                                    }
                                    connData_3.BrokerName = GetDisplayBrokerName(connData_3);
                                    connData_3.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(BrokerID2, connData_3.InventorID);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "AccountStatus=" + connData_3.AccountStatus + " BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID);
                                }
                                if (dict_broker_adapter.ContainsKey(accItem_3.brokerID) && dict_broker_adapter[accItem_3.brokerID].StartsWith("AlgoTradeSIM") == true)
                                {
                                    MainContent.sim_broker = accItem_3.brokerID;
                                    if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
                                    {
                                        MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, "");
                                        Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff"));
                                    }
                                    accItem_3.canDelete = false;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connData_3.CanDelete = false;
                                    }
                                }
                                else
                                {
                                    accItem_3.canDelete = true;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connData_3.CanDelete = true;
                                    }
                                }
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connData_3.Status = Status;
                                    String BrokerID2 = connData_3.SelectBrokerID;
                                    if (String.IsNullOrEmpty(BrokerID2))
                                    {
                                        BrokerID2 = connData_3.BrokerID.Split(',')[0];
                                    }
                                    connData_3.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(BrokerID2, connData_3.InventorID);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "6 GetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + connData_3.AutoLogin);
                                    if (!ConnectionWindow.connDatas_login.Contains(connData_3) &&
                                        !ConnectionWindow.connDatas.Contains(connData_3))
                                    {
                                        if (Status == 1 || Status == 2)
                                        {
                                            if (!ConnectionWindow.connDatas_login.Contains(connData_3))
                                            {
                                                ConnectionWindow.connDatas_login.Add(connData_3);
                                            }
                                            ConnectionWindow.self.UpdateDataGridHeight();
                                        }
                                        else
                                        {
                                            if (!ConnectionWindow.connDatas.Contains(connData_3))
                                            {
                                                ConnectionWindow.connDatas.Add(connData_3);
                                            }
                                        }
                                    }
                                    if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Status == 2)
                                    {
                                        int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(BrokerID2, connData_3.InventorID);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "7 GetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + autoLogin);
                                        if (autoLogin != 1)
                                        {
                                            MainContent.TradeAccountAPI.SetAutoLogin(BrokerID2, connData_3.InventorID, 1);
                                            Func.SystemLogger(LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + 1);
                                        }
                                    }
                                }
                                else
                                {
                                    // Both status branches store the status and insert the item in
                                    // sorted order. Any other status leaves the item out of both
                                    // panels, though it is still registered in dict_account below.
                                    if (Status == 2)
                                    {
                                        accItem_3.status = Status;
                                        AddToAccountList(accItem_3);
                                    }
                                    else if (Status == 0 || Status == 1)
                                    {
                                        accItem_3.status = Status;
                                        AddToAccountList(accItem_3);
                                    }
                                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                    {
                                        if (Status == 2)
                                        {
                                            int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(accItem_3.brokerID, accItem_3.account);
                                            Func.SystemLogger(LogStatus.DEBUG, this, "8 GetAutoLogin BrokerID=" + accItem_3.brokerID + " InventorID=" + accItem_3.account + " AutoLogin=" + autoLogin);
                                            if (autoLogin != 1)
                                            {
                                                MainContent.TradeAccountAPI.SetAutoLogin(accItem_3.brokerID, accItem_3.account, 1);
                                                Func.SystemLogger(LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + accItem_3.brokerID + " InventorID=" + accItem_3.account + " AutoLogin=" + 1);
                                            }
                                        }
                                    }
                                }

                                List<String> list = new List<String>();
                                TCTradeAccountAPILib.AccountItem item = Common.Get_TCTradeAccountAPILib_AccountItem();
                                int count = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
                                List<String> list2 = new List<String>();
                                bool needTradePsw = false;

                                for (int i = 0; i < count; i++)
                                {
                                    MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, item);

                                    dict_account_inventorID[item.Account] = InventorID;

                                    accItem_3.BrokerType = item.BrokerType;
                                    String Level = item.GetItemData("Level");
                                    list.Add(item.Account + "," + item.AccountName + "," + item.AccountType + "," + item.Status + "," + item.BrokerID);

                                    dict_orderExchange[item.BrokerID + "-" + item.Account] = item.OrderExchange;

                                    Func.SystemLogger(LogStatus.DEBUG, this, "Account=" + item.Account +
                                            " AccountName=" + item.AccountName +
                                            " AccountType=" + item.AccountType +
                                            " Status=" + item.Status +
                                            " BrokerID=" + item.BrokerID +
                                            " BrokerType=" + item.BrokerType +
                                            " Level=" + Level);

                                    if (item.Status == 2 && MainContent.QuoteAPI != null)
                                    {
                                        String BrokerID_acc2 = item.BrokerID + "-" + item.Account;
                                        int DoAction = 0;
                                        MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryExecEtfOptExercise", "", 1, BrokerID_acc2);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + BrokerID_acc2);
                                        MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryHoldPrompt", "", 1, BrokerID_acc2);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryHoldPrompt " + BrokerID_acc2);
                                        MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryCoverShortage", "", 1, BrokerID_acc2);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryCoverShortage " + BrokerID_acc2);
                                    }

                                    // The same single-check trade password rule applies. Here
                                    // NeedTradePassword_BrokerAcc is recorded whenever a password
                                    // is needed, not only when none is stored.
                                    if (Func.GetAppGlobalPermanentData("TCSystemName", "").StartsWith("TORTEZO") && Status == 2 && !needTradePsw)
                                    {
                                        needTradePsw = true;
                                        MainContent.NeedTradePassword = item.GetItemData("NeedTradePassword");
                                        if (MainContent.NeedTradePassword == "1")
                                        {
                                            MainContent.GetTradePassword();
                                            MainContent.NeedTradePassword_BrokerAcc = item.BrokerID + "-" + item.Account;
                                            if (MainContent.TradePassword == "")
                                            {
                                                MainContent.ShowTradePasswordWindow(item.BrokerID + "-" + item.Account, false, false);
                                            }
                                        }
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connData_3.BrokerType = item.BrokerType;
                                        if (!connData_3.AccountType.Contains(item.AccountType))
                                        {
                                            connData_3.AccountType += item.AccountType;
                                        }
                                        if (Level != "")
                                        {
                                            connData_3.Level = Level;
                                        }
                                    }
                                    list2.Add(item.BrokerID + "-" + item.Account);
                                    String brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(item.BrokerID);
                                    dict_broker_group[item.BrokerID] = brokerGroup;
                                    dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = item.Status;
                                    if (!dict_showName.ContainsKey(brokerGroup + "-" + item.Account))
                                    {
                                        dict_showName[brokerGroup + "-" + item.Account] = item.Account + " (" + item.AccountName + ")";
                                        if (list_tradeAlertAccount.Contains(brokerGroup + "-" + item.Account))
                                        {
                                            RiskSetting.self.Reload();
                                        }
                                    }
                                }

                                hash_trade_account[BrokerID + "," + InventorID] = list;
                                hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list;
                                if (list.Count > 0)
                                {
                                    Func.SendMessage(this, MessageType.FUNCTION, null, "UpdateBrokerName");
                                }

                                if (list2.Count > 0)
                                {
                                    dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list2;
                                }
                                else if (Status == 0)
                                {
                                    if (arr.Length > 1)
                                    {
                                        foreach (String a in arr)
                                        {
                                            String brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(a);
                                            dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = 0;
                                        }
                                    }
                                    else
                                    {
                                        String brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                                        dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = 0;
                                    }
                                }
                                // The new item is registered under the exact key only here, after
                                // its sub-accounts have been read. The aliases for joined IDs are
                                // added after the branches.
                                dict_account[BrokerID + "," + InventorID] = accItem_3;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    dict_conn[BrokerID + "," + InventorID] = connData_3;
                                }
                            }
                            else
                            {
                                // 先前TCore選的是ALL
                                // 後來TCore改選某一個帳號
                                accItem_3.brokerID = BrokerID;
                                // The taken-over item gets the joined broker ID and label. In
                                // layout "4" the connection is relabelled through
                                // GetDisplayBrokerName.
                                accItem_3.brokerName = BrokerName;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connData_3.BrokerID = BrokerID;
                                    connData_3.BrokerName = GetDisplayBrokerName(connData_3);
                                }
                                if (dict_broker_adapter.ContainsKey(accItem_3.brokerID) && dict_broker_adapter[accItem_3.brokerID].StartsWith("AlgoTradeSIM") == true)
                                {
                                    MainContent.sim_broker = accItem_3.brokerID;
                                    if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
                                    {
                                        MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, "");
                                        Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff"));
                                    }
                                    accItem_3.canDelete = false;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connData_3.CanDelete = false;
                                    }
                                }
                                else
                                {
                                    accItem_3.canDelete = true;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connData_3.CanDelete = true;
                                    }
                                }

                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connData_3.Status = Status;
                                    String BrokerID2 = connData_3.SelectBrokerID;
                                    if (String.IsNullOrEmpty(BrokerID2))
                                    {
                                        BrokerID2 = connData_3.BrokerID.Split(',')[0];
                                    }
                                    connData_3.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(BrokerID2, connData_3.InventorID);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "9 GetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + connData_3.AutoLogin);
                                    if (!ConnectionWindow.connDatas_login.Contains(connData_3) &&
                                        !ConnectionWindow.connDatas.Contains(connData_3))
                                    {
                                        if (Status == 1 || Status == 2)
                                        {
                                            if (!ConnectionWindow.connDatas_login.Contains(connData_3))
                                            {
                                                ConnectionWindow.connDatas_login.Add(connData_3);
                                            }
                                            ConnectionWindow.self.UpdateDataGridHeight();
                                        }
                                        else
                                        {
                                            if (!ConnectionWindow.connDatas.Contains(connData_3))
                                            {
                                                ConnectionWindow.connDatas.Add(connData_3);
                                            }
                                        }
                                    }
                                    if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Status == 2)
                                    {
                                        int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(BrokerID2, connData_3.InventorID);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "10 GetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + autoLogin);
                                        if (autoLogin != 1)
                                        {
                                            MainContent.TradeAccountAPI.SetAutoLogin(BrokerID2, connData_3.InventorID, 1);
                                            Func.SystemLogger(LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + BrokerID2 + " InventorID=" + connData_3.InventorID + " AutoLogin=" + 1);
                                        }
                                    }
                                }
                                else
                                {
                                    // Here an item moves only when it sits in the opposite panel.
                                    // A taken-over item that is in neither panel stays out of
                                    // both.
                                    if (Status == 2)
                                    {
                                        accItem_3.status = Status;
                                        if (stackPanel2.Children.Contains(accItem_3))
                                        {
                                            stackPanel2.Children.Remove(accItem_3);
                                            AddToAccountList(accItem_3);
                                        }
                                    }
                                    else if (Status == 0 || Status == 1)
                                    {
                                        accItem_3.status = Status;
                                        if (stackPanel1.Children.Contains(accItem_3))
                                        {
                                            stackPanel1.Children.Remove(accItem_3);
                                            AddToAccountList(accItem_3);
                                        }
                                    }

                                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                    {
                                        if (Status == 2)
                                        {
                                            int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(accItem_3.brokerID, accItem_3.account);
                                            Func.SystemLogger(LogStatus.DEBUG, this, "11 GetAutoLogin BrokerID=" + accItem_3.brokerID + " InventorID=" + accItem_3.account + " AutoLogin=" + autoLogin);
                                            if (autoLogin != 1)
                                            {
                                                MainContent.TradeAccountAPI.SetAutoLogin(accItem_3.brokerID, accItem_3.account, 1);
                                                Func.SystemLogger(LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + accItem_3.brokerID + " InventorID=" + accItem_3.account + " AutoLogin=" + 1);
                                            }
                                        }
                                    }
                                }

                                // This path reads sub-accounts like the others but has no
                                // trade-password step.
                                List<String> list = new List<String>();
                                TCTradeAccountAPILib.AccountItem item = Common.Get_TCTradeAccountAPILib_AccountItem();
                                int count = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
                                List<String> list2 = new List<String>();
                                for (int i = 0; i < count; i++)
                                {
                                    MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, item);

                                    dict_account_inventorID[item.Account] = InventorID;

                                    accItem_3.BrokerType = item.BrokerType;
                                    String Level = item.GetItemData("Level");
                                    list.Add(item.Account + "," + item.AccountName + "," + item.AccountType + "," + item.Status + "," + item.BrokerID);

                                    dict_orderExchange[item.BrokerID + "-" + item.Account] = item.OrderExchange;

                                    Func.SystemLogger(LogStatus.DEBUG, this, "Account=" + item.Account +
                                            " AccountName=" + item.AccountName +
                                            " AccountType=" + item.AccountType +
                                            " Status=" + item.Status +
                                            " BrokerID=" + item.BrokerID +
                                            " BrokerType=" + item.BrokerType +
                                            " Level=" + Level);

                                    if (item.Status == 2 && MainContent.QuoteAPI != null)
                                    {
                                        String BrokerID_acc2 = item.BrokerID + "-" + item.Account;
                                        int DoAction = 0;
                                        MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryExecEtfOptExercise", "", 1, BrokerID_acc2);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + BrokerID_acc2);
                                        MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryHoldPrompt", "", 1, BrokerID_acc2);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryHoldPrompt " + BrokerID_acc2);
                                        MainContent.QuoteAPI.GeneralQuery(DoAction, "QueryCoverShortage", "", 1, BrokerID_acc2);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryCoverShortage " + BrokerID_acc2);
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connData_3.BrokerType = item.BrokerType;
                                        if (!connData_3.AccountType.Contains(item.AccountType))
                                        {
                                            connData_3.AccountType += item.AccountType;
                                        }
                                        if (Level != "")
                                        {
                                            connData_3.Level = Level;
                                        }
                                    }
                                    list2.Add(item.BrokerID + "-" + item.Account);
                                    String brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(item.BrokerID);
                                    dict_broker_group[item.BrokerID] = brokerGroup;
                                    dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = item.Status;
                                    if (!dict_showName.ContainsKey(brokerGroup + "-" + item.Account))
                                    {
                                        dict_showName[brokerGroup + "-" + item.Account] = item.Account + " (" + item.AccountName + ")";
                                        if (list_tradeAlertAccount.Contains(brokerGroup + "-" + item.Account))
                                        {
                                            RiskSetting.self.Reload();
                                        }
                                    }
                                }

                                hash_trade_account[BrokerID + "," + InventorID] = list;
                                hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list;

                                if (list.Count > 0)
                                {
                                    Func.SendMessage(this, MessageType.FUNCTION, null, "UpdateBrokerName");
                                }

                                if (list2.Count > 0)
                                {
                                    dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list2;
                                }
                                else if (Status == 0)
                                {
                                    if (arr.Length > 1)
                                    {
                                        foreach (String a in arr)
                                        {
                                            String brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(a);
                                            dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = 0;
                                        }
                                    }
                                    else
                                    {
                                        String brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                                        dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = 0;
                                    }
                                }

                                if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accItem_3)
                                {
                                    AccountInfoPage.self.status = Status;
                                    AccountInfoPage.self.brokerID = BrokerID;
                                    AccountInfoPage.self.brokerName = BrokerName;
                                    AccountInfoPage.self.BrokerType = item.BrokerType;
                                    AccountInfoPage.self.UpdateAccountInfo(false);
                                }
                                if (TradeAccountGroupModify.self != null)
                                {
                                    TradeAccountGroupModify.self.UpdateAccountInfo();
                                }
                            }
                        }
                        // For a joined ID, every part without its own entry is pointed at the
                        // chosen item and, in layout "4", at the chosen connection. After a -1
                        // removal or an early return this step is never reached.
                        if (arr.Length > 1)
                        {
                            for (int j = 0; j < arr.Length; j++)
                            {
                                if (!dict_account.ContainsKey(arr[j] + "," + InventorID))
                                {
                                    dict_account[arr[j] + "," + InventorID] = accItem_3;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        dict_conn[arr[j] + "," + InventorID] = connData_3;
                                    }
                                }
                            }
                        }

                        // In layout "4" the quote connection status is refreshed after each
                        // processed report.
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            QuoteAccountEX.UpdateConnectQuoteStatus();
                        }
                    }
                    catch(Exception e)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }));
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Creates a blank alert for an account and symbol. The dot-separated parts after the first
        /// fill SymbolType and Exchange: "FUTURE.TXF" gives SymbolType "TXF" and no exchange,
        /// "A.B.C" gives "B" and "C", and an empty symbol leaves both empty. It returns null only
        /// when creating the item throws. A failure after that returns the partly filled item.
        /// </summary>
        public TCTradeAccountAPILib.TradeAlertItem NewTradeAlertItem(String broker_acc, String symbol)
        {
            TCTradeAccountAPILib.TradeAlertItem item = null;
            try
            {
                item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                String SymbolType = "";
                String Exchange = "";
                if (symbol != "")
                {
                    String[] arr = symbol.Split('.');
                    if (arr.Length >= 2)
                    {
                        SymbolType = arr[1];
                    }
                    if (arr.Length >= 3)
                    {
                        Exchange = arr[2];
                    }
                }
                item.Account = broker_acc;
                item.Action = 0; // 填0
                item.ConditionType = 0; // 設定
                item.Exchange = Exchange;
                item.Frequency = ""; // 0:筆數頻率0xtimes/sec
                item.Interval = 0; // 時間間隔
                item.Side = 0;
                item.Status = 0; // 關閉
                item.Symbol = symbol;
                item.SymbolType = SymbolType; // FUTURE
                item.Trades = 0; // 成交單
                item.UserKey = ""; // 自定義
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
            return item;
        }

        /// <summary>
        /// Ensures each alert type exists for an account and product, using the defaults stored
        /// under RiskSetting's "ALL" entry for that product. Values start at 0 (the intervals at
        /// 1000) and disabled, and matching JSON keys override them. Non-TW versions also read the
        /// MaxQty, OCInterval, PlaceCount and CancelCount keys, and EnableRiskSetting "0" forces
        /// every type off. A type is created only if no item with the same symbol and UserKey
        /// exists, so existing API values are not overwritten.
        /// </summary>
        public void SetTradeAlertItem(String broker_acc, String product)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[SetTradeAlertItem] broker_acc=" + broker_acc + " product=" + product);
            try
            {
                String TradeAlert_Interval = "0";
                String TradeAlert_Frequency = "0";
                String TradeAlert_TradesAlert = "0";
                String TradeAlert_TradesBlock = "0";
                String TradeAlert_MaxQty = "0";
                String TradeAlert_OCInterval = "0";
                String TradeAlert_PlaceCount = "0";
                String TradeAlert_PlaceInterval = "1000";
                String TradeAlert_CancelCount = "0";
                String TradeAlert_CancelInterval = "1000";
                String TradeAlert_Interval_Enable = "0";
                String TradeAlert_Frequency_Enable = "0";
                String TradeAlert_TradesAlert_Enable = "0";
                String TradeAlert_TradesBlock_Enable = "0";
                String TradeAlert_MaxQty_Enable = "0";
                String TradeAlert_OCInterval_Enable = "0";
                String TradeAlert_PlaceCount_Enable = "0";
                String TradeAlert_CancelCount_Enable = "0";
                // With no "ALL" entry or no entry for the product, the built-in zero and disabled
                // defaults are used. Unreadable JSON is ignored and also leaves the defaults.
                if (RiskSetting.dict_account_setting_default.ContainsKey("ALL") && RiskSetting.dict_account_setting_default["ALL"].ContainsKey(product))
                {
                    String data = RiskSetting.dict_account_setting_default["ALL"][product];
                    try
                    {
                        JObject jo = JsonConvert.DeserializeObject(data) as JObject;
                        if (jo["TradeAlert_Interval_Enable"] != null)
                        {
                            TradeAlert_Interval_Enable = jo["TradeAlert_Interval_Enable"].ToString();
                        }
                        if (jo["TradeAlert_Interval"] != null)
                        {
                            TradeAlert_Interval = jo["TradeAlert_Interval"].ToString();
                        }
                        if (jo["TradeAlert_Frequency_Enable"] != null)
                        {
                            TradeAlert_Frequency_Enable = jo["TradeAlert_Frequency_Enable"].ToString();
                        }
                        if (jo["TradeAlert_Frequency"] != null)
                        {
                            TradeAlert_Frequency = jo["TradeAlert_Frequency"].ToString();
                        }
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            if (jo["TradeAlert_MaxQty_Enable"] != null)
                            {
                                TradeAlert_MaxQty_Enable = jo["TradeAlert_MaxQty_Enable"].ToString();
                            }
                            if (jo["TradeAlert_MaxQty"] != null)
                            {
                                TradeAlert_MaxQty = jo["TradeAlert_MaxQty"].ToString();
                            }
                            if (jo["TradeAlert_OCInterval_Enable"] != null)
                            {
                                TradeAlert_OCInterval_Enable = jo["TradeAlert_OCInterval_Enable"].ToString();
                            }
                            if (jo["TradeAlert_OCInterval"] != null)
                            {
                                TradeAlert_OCInterval = jo["TradeAlert_OCInterval"].ToString();
                            }
                            if (jo["TradeAlert_PlaceCount_Enable"] != null)
                            {
                                TradeAlert_PlaceCount_Enable = jo["TradeAlert_PlaceCount_Enable"].ToString();
                            }
                            if (jo["TradeAlert_PlaceCount"] != null)
                            {
                                TradeAlert_PlaceCount = jo["TradeAlert_PlaceCount"].ToString();
                            }
                            if (jo["TradeAlert_PlaceInterval"] != null)
                            {
                                TradeAlert_PlaceInterval = jo["TradeAlert_PlaceInterval"].ToString();
                            }
                            if (jo["TradeAlert_CancelCount_Enable"] != null)
                            {
                                TradeAlert_CancelCount_Enable = jo["TradeAlert_CancelCount_Enable"].ToString();
                            }
                            if (jo["TradeAlert_CancelCount"] != null)
                            {
                                TradeAlert_CancelCount = jo["TradeAlert_CancelCount"].ToString();
                            }
                            if (jo["TradeAlert_CancelInterval"] != null)
                            {
                                TradeAlert_CancelInterval = jo["TradeAlert_CancelInterval"].ToString();
                            }
                        }
                        if (jo["TradeAlert_TradesAlert_Enable"] != null)
                        {
                            TradeAlert_TradesAlert_Enable = jo["TradeAlert_TradesAlert_Enable"].ToString();
                        }
                        if (jo["TradeAlert_TradesAlert"] != null)
                        {
                            TradeAlert_TradesAlert = jo["TradeAlert_TradesAlert"].ToString();
                        }
                        if (jo["TradeAlert_TradesBlock_Enable"] != null)
                        {
                            TradeAlert_TradesBlock_Enable = jo["TradeAlert_TradesBlock_Enable"].ToString();
                        }
                        if (jo["TradeAlert_TradesBlock"] != null)
                        {
                            TradeAlert_TradesBlock = jo["TradeAlert_TradesBlock"].ToString();
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // This runs after the JSON is read, so the risk switch wins over any stored enable
                // flags.
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
                {
                    TradeAlert_Interval_Enable = "0";
                    TradeAlert_Frequency_Enable = "0";
                    TradeAlert_TradesAlert_Enable = "0";
                    TradeAlert_TradesBlock_Enable = "0";
                    TradeAlert_MaxQty_Enable = "0";
                    TradeAlert_OCInterval_Enable = "0";
                    TradeAlert_PlaceCount_Enable = "0";
                    TradeAlert_CancelCount_Enable = "0";
                }

                if (!dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    List<TCTradeAccountAPILib.TradeAlertItem> list = new List<TCTradeAccountAPILib.TradeAlertItem>();
                    dict_tradeAlertItem[broker_acc] = list;
                }

                // Int32.Parse throws on non-numeric text. The outer catch then skips the remaining
                // types, while the types already handled stay sent. The inner ModifyTradeAlertItem
                // takes this lock again, which a Monitor allows on the same thread.
                lock(dict_tradeAlertItem)
                {
                    ModifyTradeAlertItemIfNotExist(broker_acc, Int32.Parse(TradeAlert_Interval), "", (TradeAlert_Interval_Enable == "1") ? 1 : 0, "TradeAlert_Interval", product);
                    ModifyTradeAlertItemIfNotExist(broker_acc, 0, TradeAlert_Frequency, (TradeAlert_Frequency_Enable == "1") ? 1 : 0, "TradeAlert_Frequency", product);
                    ModifyTradeAlertItemIfNotExist(broker_acc, Int32.Parse(TradeAlert_TradesAlert), "", (TradeAlert_TradesAlert_Enable == "1") ? 1 : 0, "TradeAlert_TradesAlert", product);
                    ModifyTradeAlertItemIfNotExist(broker_acc, Int32.Parse(TradeAlert_TradesBlock), "", (TradeAlert_TradesBlock_Enable == "1") ? 1 : 0, "TradeAlert_TradesBlock", product);
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        ModifyTradeAlertItemIfNotExist(broker_acc, Int32.Parse(TradeAlert_MaxQty), "", (TradeAlert_MaxQty_Enable == "1") ? 1 : 0, "TradeAlert_MaxQty", product);
                    }
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        ModifyTradeAlertItemIfNotExist(broker_acc, Int32.Parse(TradeAlert_OCInterval), "", (TradeAlert_OCInterval_Enable == "1") ? 1 : 0, "TradeAlert_OCInterval", product);
                    }
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        ModifyTradeAlertItemIfNotExist(broker_acc, Int32.Parse(TradeAlert_PlaceCount), TradeAlert_PlaceInterval, (TradeAlert_PlaceCount_Enable == "1") ? 1 : 0, "TradeAlert_PlaceCount", product);
                    }
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        ModifyTradeAlertItemIfNotExist(broker_acc, Int32.Parse(TradeAlert_CancelCount), TradeAlert_CancelInterval, (TradeAlert_CancelCount_Enable == "1") ? 1 : 0, "TradeAlert_CancelCount", product);
                    }
                }
            }
            catch(Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Ensures the order security types exist for an account and product, using the "ALL"
        /// defaults from RiskSetting. OpenLimit is always handled, and OcDelayTime only on non-TW
        /// versions. Existing items with the same symbol and UserKey are left as they are.
        /// </summary>
        public void SetOrderSecurityItem(String broker_acc, String product)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[SetOrderSecurityItem] broker_acc=" + broker_acc + " product=" + product);
            try
            {
                String TradeAlert_OpenLimit = "0";
                String TradeAlert_OcDelayTime = "0";
                String TradeAlert_OpenLimit_Enable = "0";
                String TradeAlert_OcDelayTime_Enable = "0";
                if (RiskSetting.dict_account_setting_default.ContainsKey("ALL") && RiskSetting.dict_account_setting_default["ALL"].ContainsKey(product))
                {
                    String data = RiskSetting.dict_account_setting_default["ALL"][product];
                    try
                    {
                        JObject jo = JsonConvert.DeserializeObject(data) as JObject;
                        if (jo["TradeAlert_OpenLimit_Enable"] != null)
                        {
                            TradeAlert_OpenLimit_Enable = jo["TradeAlert_OpenLimit_Enable"].ToString();
                        }
                        if (jo["TradeAlert_OpenLimit"] != null)
                        {
                            TradeAlert_OpenLimit = jo["TradeAlert_OpenLimit"].ToString();
                        }
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            if (jo["TradeAlert_OcDelayTime_Enable"] != null)
                            {
                                TradeAlert_OcDelayTime_Enable = jo["TradeAlert_OcDelayTime_Enable"].ToString();
                            }
                            if (jo["TradeAlert_OcDelayTime"] != null)
                            {
                                TradeAlert_OcDelayTime = jo["TradeAlert_OcDelayTime"].ToString();
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                // The account's list is created first, so ModifyOrderSecurityItemIfNotExist can
                // enumerate it without a key check.
                if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<TCTradeAdvAPILib.OrderSecurityItem> list = new List<TCTradeAdvAPILib.OrderSecurityItem>();
                    Setting.dict_orderSecurityItem[broker_acc] = list;
                }

                lock(Setting.dict_orderSecurityItem)
                {
                    ModifyOrderSecurityItemIfNotExist(broker_acc, Int32.Parse(TradeAlert_OpenLimit), "", (TradeAlert_OpenLimit_Enable == "1") ? 1 : 0, "TradeAlert_OpenLimit", product);
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        ModifyOrderSecurityItemIfNotExist(broker_acc, Int32.Parse(TradeAlert_OcDelayTime), "", (TradeAlert_OcDelayTime_Enable == "1") ? 1 : 0, "TradeAlert_OcDelayTime", product);
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        // 如果TCore已經有相同條件的監控設定就不重新做一次
        private void ModifyTradeAlertItemIfNotExist(String broker_acc, int value1, String value2, int enable, String valueType, String symbol)
        {
            // An account with no cached list goes straight to ModifyTradeAlertItem. Otherwise any
            // item not marked Action 3 with the same symbol and UserKey stops the call, whatever
            // its values or enabled state.
            if (dict_tradeAlertItem.ContainsKey(broker_acc))
            {
                foreach (TCTradeAccountAPILib.TradeAlertItem oldItem in dict_tradeAlertItem[broker_acc])
                {
                    if (oldItem.Action != 3 && oldItem.Symbol == symbol && oldItem.UserKey == valueType)
                    {
                        return;
                    }
                }
            }
            self.ModifyTradeAlertItem(broker_acc, value1, value2, enable, valueType, symbol);
        }

        // 如果TCore已經有相同條件的設定就不重新做一次
        private void ModifyOrderSecurityItemIfNotExist(String broker_acc, int value1, String value2, int enable, String valueType, String symbol)
        {
            // Unlike the alert version, this needs the account's list to exist.
            // SetOrderSecurityItem creates it just before calling.
            foreach (TCTradeAdvAPILib.OrderSecurityItem oldItem in Setting.dict_orderSecurityItem[broker_acc])
            {
                if (oldItem.Action != 3 && oldItem.Symbol == symbol && oldItem.UserKey == valueType)
                {
                    return;
                }
            }
            self.ModifyOrderSecurityItem(broker_acc, value1, value2, enable, valueType, symbol);
        }

        /// <summary>
        /// Makes the API hold one live item per account, symbol and UserKey, carrying the given
        /// value and enabled state. It scans the cached items, deleting those that use fields
        /// foreign to the type as well as extra copies, and keeps the first valid one. It then
        /// either creates a new item or updates the kept one, but only when its value or Status
        /// differs. value1 carries counts and limits, and value2 the frequency text or the interval
        /// text.
        /// </summary>
        public void ModifyTradeAlertItem(String broker_acc, int value1, String value2, int enable, String valueType, String symbol)
        {
            try
            {
                if (!dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    List<TCTradeAccountAPILib.TradeAlertItem> list = new List<TCTradeAccountAPILib.TradeAlertItem>();
                    dict_tradeAlertItem[broker_acc] = list;
                }

                // 1. 同一個帳號的相同UserKey, 只要有一個可以用, 其餘的就刪除
                // 2. 不要有重複的TradeAlertItem

                TCTradeAccountAPILib.TradeAlertItem tradeAlertItem = null;

                // Deleting marks Action 3 on the same object without removing it from the list, so
                // the foreach is not disturbed, and later scans skip those items through the
                // Action check.
                lock (dict_tradeAlertItem)
                {
                    foreach (TCTradeAccountAPILib.TradeAlertItem oldItem in dict_tradeAlertItem[broker_acc])
                    {
                        // Validity per type: Interval needs an empty or "/" Frequency, zero Trades
                        // and an empty Extend. Frequency needs zero Interval and Trades and an
                        // empty Extend. The two Trades types need zero Interval, an empty or "/"
                        // Frequency and an empty Extend. The Extend-based types need those fields
                        // zero or empty and their key name inside Extend.
                        if (oldItem.Action != 3 && oldItem.Symbol == symbol && oldItem.UserKey == valueType)
                        {
                            switch (valueType)
                            {
                                case "TradeAlert_Interval":
                                    // && binds tighter than ||, so this reads: Frequency set to
                                    // something other than "/", or Trades non-zero, or Extend
                                    // non-empty.
                                    if (oldItem.Frequency != "" && oldItem.Frequency != "/" || oldItem.Trades != 0 || oldItem.Extend != "")
                                    {
                                        // 沒用到的設定
                                        DeleteTradeAlertItem(oldItem);
                                    }
                                    else
                                    {
                                        // A second valid item with the same symbol and SymbolType
                                        // is deleted, so only the first valid one is kept.
                                        if (tradeAlertItem != null && tradeAlertItem.Symbol == oldItem.Symbol && tradeAlertItem.SymbolType == oldItem.SymbolType)
                                        {
                                            DeleteTradeAlertItem(oldItem);
                                        }
                                        else
                                        {
                                            tradeAlertItem = oldItem;
                                        }
                                    }
                                    break;
                                case "TradeAlert_Frequency":
                                    if (oldItem.Interval != 0 || oldItem.Trades != 0 || oldItem.Extend != "")
                                    {
                                        // 沒用到的設定
                                        DeleteTradeAlertItem(oldItem);
                                    }
                                    else
                                    {
                                        if (tradeAlertItem != null && tradeAlertItem.Symbol == oldItem.Symbol && tradeAlertItem.SymbolType == oldItem.SymbolType)
                                        {
                                            DeleteTradeAlertItem(oldItem);
                                        }
                                        else
                                        {
                                            tradeAlertItem = oldItem;
                                        }
                                    }
                                    break;
                                case "TradeAlert_TradesAlert":
                                    if (oldItem.Interval != 0 || (oldItem.Frequency != "" && oldItem.Frequency != "/") || oldItem.Extend != "")
                                    {
                                        // 沒用到的設定
                                        DeleteTradeAlertItem(oldItem);
                                    }
                                    else
                                    {
                                        if (tradeAlertItem != null && tradeAlertItem.Symbol == oldItem.Symbol && tradeAlertItem.SymbolType == oldItem.SymbolType)
                                        {
                                            DeleteTradeAlertItem(oldItem);
                                        }
                                        else
                                        {
                                            tradeAlertItem = oldItem;
                                        }
                                    }
                                    break;
                                case "TradeAlert_TradesBlock":
                                    if (oldItem.Interval != 0 || (oldItem.Frequency != "" && oldItem.Frequency != "/") || oldItem.Extend != "")
                                    {
                                        // 沒用到的設定
                                        DeleteTradeAlertItem(oldItem);
                                    }
                                    else
                                    {
                                        if (tradeAlertItem != null && tradeAlertItem.Symbol == oldItem.Symbol && tradeAlertItem.SymbolType == oldItem.SymbolType)
                                        {
                                            DeleteTradeAlertItem(oldItem);
                                        }
                                        else
                                        {
                                            tradeAlertItem = oldItem;
                                        }
                                    }
                                    break;
                                case "TradeAlert_MaxQty":
                                    if (Common.version_type == Common.VersionType.TW) break;
                                    if (oldItem.Frequency != "" && oldItem.Frequency != "/" || oldItem.Trades != 0 || oldItem.Interval != 0 ||
                                        !oldItem.Extend.Contains("MaxQty"))
                                    {
                                        // 沒用到的設定
                                        DeleteTradeAlertItem(oldItem);
                                    }
                                    else
                                    {
                                        if (tradeAlertItem != null && tradeAlertItem.Symbol == oldItem.Symbol && tradeAlertItem.SymbolType == oldItem.SymbolType)
                                        {
                                            DeleteTradeAlertItem(oldItem);
                                        }
                                        else
                                        {
                                            tradeAlertItem = oldItem;
                                        }
                                    }
                                    break;
                                case "TradeAlert_OCInterval":
                                    if (Common.version_type == Common.VersionType.TW) break;
                                    if (oldItem.Frequency != "" && oldItem.Frequency != "/" || oldItem.Trades != 0 || oldItem.Interval != 0 || 
                                        !oldItem.Extend.Contains("OCInterval"))
                                    {
                                        // 沒用到的設定
                                        DeleteTradeAlertItem(oldItem);
                                    }
                                    else
                                    {
                                        if (tradeAlertItem != null && tradeAlertItem.Symbol == oldItem.Symbol && tradeAlertItem.SymbolType == oldItem.SymbolType)
                                        {
                                            DeleteTradeAlertItem(oldItem);
                                        }
                                        else
                                        {
                                            tradeAlertItem = oldItem;
                                        }
                                    }
                                    break;
                                case "TradeAlert_PlaceCount":
                                    if (Common.version_type == Common.VersionType.TW) break;
                                    if (oldItem.Frequency != "" && oldItem.Frequency != "/" || oldItem.Trades != 0 || oldItem.Interval != 0 || 
                                        !oldItem.Extend.Contains("PlaceCount"))
                                    {
                                        // 沒用到的設定
                                        DeleteTradeAlertItem(oldItem);
                                    }
                                    else
                                    {
                                        if (tradeAlertItem != null && tradeAlertItem.Symbol == oldItem.Symbol && tradeAlertItem.SymbolType == oldItem.SymbolType)
                                        {
                                            DeleteTradeAlertItem(oldItem);
                                        }
                                        else
                                        {
                                            tradeAlertItem = oldItem;
                                        }
                                    }
                                    break;
                                case "TradeAlert_CancelCount":
                                    if (Common.version_type == Common.VersionType.TW) break;
                                    if (oldItem.Frequency != "" && oldItem.Frequency != "/" || oldItem.Trades != 0 || oldItem.Interval != 0 || 
                                        !oldItem.Extend.Contains("CancelCount"))
                                    {
                                        // 沒用到的設定
                                        DeleteTradeAlertItem(oldItem);
                                    }
                                    else
                                    {
                                        if (tradeAlertItem != null && tradeAlertItem.Symbol == oldItem.Symbol && tradeAlertItem.SymbolType == oldItem.SymbolType)
                                        {
                                            DeleteTradeAlertItem(oldItem);
                                        }
                                        else
                                        {
                                            tradeAlertItem = oldItem;
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    if (tradeAlertItem == null)
                    {
                        // A new item starts from NewTradeAlertItem, and ConditionType is set per
                        // type: 0 only for TradesAlert, 1 for every other type.
                        tradeAlertItem = NewTradeAlertItem(broker_acc, symbol);
                        switch (valueType)
                        {
                            case "TradeAlert_Interval":
                                tradeAlertItem.Interval = value1;
                                tradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_Frequency":
                                tradeAlertItem.Frequency = value2;
                                tradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_TradesAlert":
                                tradeAlertItem.Trades = value1;
                                tradeAlertItem.ConditionType = 0;
                                break;
                            case "TradeAlert_TradesBlock":
                                tradeAlertItem.Trades = value1;
                                tradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_MaxQty":
                                if (Common.version_type == Common.VersionType.TW) break;
                                // Extend carries the limit as compact JSON: value1 50 gives
                                // {"MaxQty":50}.
                                JObject jo = new JObject();
                                jo["MaxQty"] = value1;
                                tradeAlertItem.Extend = jo.ToString(Newtonsoft.Json.Formatting.None);
                                tradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_OCInterval":
                                if (Common.version_type == Common.VersionType.TW) break;
                                JObject jo2 = new JObject();
                                jo2["OCInterval"] = value1;
                                tradeAlertItem.Extend = jo2.ToString(Newtonsoft.Json.Formatting.None);
                                tradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_PlaceCount":
                                if (Common.version_type == Common.VersionType.TW) break;
                                JObject jo3 = new JObject();
                                jo3["PlaceCount"] = value1;
                                // The interval is parsed from value2 and raised to at least 1000.
                                // Non-numeric text makes TryParse give 0, which then becomes 1000.
                                // Example: value1 10 with value2 "500" gives
                                // {"PlaceCount":10,"PlaceInterval":1000}.
                                int PlaceInterval = 1;
                                Int32.TryParse(value2, out PlaceInterval);
                                if(PlaceInterval < 1000)
                                {
                                    PlaceInterval = 1000;
                                }
                                jo3["PlaceInterval"] = PlaceInterval;
                                tradeAlertItem.Extend = jo3.ToString(Newtonsoft.Json.Formatting.None);
                                tradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_CancelCount":
                                if (Common.version_type == Common.VersionType.TW) break;
                                JObject jo4 = new JObject();
                                jo4["CancelCount"] = value1;
                                int CancelInterval = 1;
                                Int32.TryParse(value2, out CancelInterval);
                                if(CancelInterval < 1000)
                                {
                                    CancelInterval = 1000;
                                }
                                jo4["CancelInterval"] = CancelInterval;
                                tradeAlertItem.Extend = jo4.ToString(Newtonsoft.Json.Formatting.None);
                                tradeAlertItem.ConditionType = 1;
                                break;
                        }
                        // Status carries the enable flag. The item is cached before
                        // AddTradeAlertItem sets Action 1 and sends it.
                        tradeAlertItem.Status = enable;
                        tradeAlertItem.UserKey = valueType;
                        dict_tradeAlertItem[broker_acc].Add(tradeAlertItem);
                        AddTradeAlertItem(tradeAlertItem);
                    }
                    else
                    {
                        // needUpdate collects every difference, and a single update call sends all
                        // of them together.
                        bool needUpdate = false;
                        switch (valueType)
                        {
                            case "TradeAlert_Interval":
                                if (tradeAlertItem.Interval != value1)
                                {
                                    tradeAlertItem.Interval = value1;
                                    needUpdate = true;
                                }
                                break;
                            case "TradeAlert_Frequency":
                                if (tradeAlertItem.Frequency != value2)
                                {
                                    tradeAlertItem.Frequency = value2;
                                    needUpdate = true;
                                }
                                break;
                            case "TradeAlert_TradesAlert":
                                if (tradeAlertItem.Trades != value1)
                                {
                                    tradeAlertItem.Trades = value1;
                                    needUpdate = true;
                                }
                                break;
                            case "TradeAlert_TradesBlock":
                                if (tradeAlertItem.Trades != value1)
                                {
                                    tradeAlertItem.Trades = value1;
                                    needUpdate = true;
                                }
                                break;
                            case "TradeAlert_MaxQty":
                                if (Common.version_type == Common.VersionType.TW) break;
                                // needUpdate is set when the stored JSON lacks the key, holds a
                                // non-integer, differs from value1, or cannot be parsed. A null
                                // Extend skips the check entirely.
                                if (tradeAlertItem.Extend != null)
                                {
                                    try
                                    {
                                        JObject jo = JsonConvert.DeserializeObject(tradeAlertItem.Extend) as JObject;
                                        if (jo["MaxQty"] != null)
                                        {
                                            String MaxQty = jo["MaxQty"].ToString();
                                            int MaxQty2 = 0;
                                            if (Int32.TryParse(MaxQty, out MaxQty2))
                                            {
                                                if (MaxQty2 != value1)
                                                {
                                                    needUpdate = true;
                                                }
                                            }
                                            else
                                            {
                                                needUpdate = true;
                                            }
                                        }
                                        else
                                        {
                                            needUpdate = true;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        needUpdate = true;
                                    }
                                }
                                if (needUpdate)
                                {
                                    // A changed value rewrites the whole Extend object, so keys
                                    // other than MaxQty are dropped.
                                    JObject jo = new JObject();
                                    jo["MaxQty"] = value1;
                                    tradeAlertItem.Extend = jo.ToString(Newtonsoft.Json.Formatting.None);
                                }
                                break;
                            case "TradeAlert_OCInterval":
                                if (Common.version_type == Common.VersionType.TW) break;
                                if (tradeAlertItem.Extend != null)
                                {
                                    try
                                    {
                                        JObject jo = JsonConvert.DeserializeObject(tradeAlertItem.Extend) as JObject;
                                        if (jo["OCInterval"] != null)
                                        {
                                            String OCInterval = jo["OCInterval"].ToString();
                                            int OCInterval2 = 0;
                                            if (Int32.TryParse(OCInterval, out OCInterval2))
                                            {
                                                if (OCInterval2 != value1)
                                                {
                                                    needUpdate = true;
                                                }
                                            }
                                            else
                                            {
                                                needUpdate = true;
                                            }
                                        }
                                        else
                                        {
                                            needUpdate = true;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        needUpdate = true;
                                    }
                                }
                                if (needUpdate)
                                {
                                    JObject jo = new JObject();
                                    jo["OCInterval"] = value1;
                                    tradeAlertItem.Extend = jo.ToString(Newtonsoft.Json.Formatting.None);
                                }
                                break;
                            case "TradeAlert_PlaceCount":
                                if (Common.version_type == Common.VersionType.TW) break;
                                if (tradeAlertItem.Extend != null)
                                {
                                    try
                                    {
                                        JObject jo = JsonConvert.DeserializeObject(tradeAlertItem.Extend) as JObject;
                                        if (jo["PlaceCount"] != null)
                                        {
                                            String PlaceCount = jo["PlaceCount"].ToString();
                                            int PlaceCount2 = 0;
                                            if (Int32.TryParse(PlaceCount, out PlaceCount2))
                                            {
                                                if (PlaceCount2 != value1)
                                                {
                                                    needUpdate = true;
                                                }
                                            }
                                            else
                                            {
                                                needUpdate = true;
                                            }
                                        }
                                        else
                                        {
                                            needUpdate = true;
                                        }
                                        if (jo["PlaceInterval"] != null)
                                        {
                                            String PlaceInterval = jo["PlaceInterval"].ToString();
                                            int PlaceInterval2 = 0;
                                            if (Int32.TryParse(PlaceInterval, out PlaceInterval2))
                                            {
                                                // The stored interval is compared as text with
                                                // value2 exactly as it was passed, before the 1000
                                                // floor is applied.
                                                if (PlaceInterval2 + "" != value2)
                                                {
                                                    needUpdate = true;
                                                }
                                            }
                                            else
                                            {
                                                needUpdate = true;
                                            }
                                        }
                                        else
                                        {
                                            needUpdate = true;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        needUpdate = true;
                                    }
                                }
                                if (needUpdate)
                                {
                                    JObject jo = new JObject();
                                    jo["PlaceCount"] = value1;
                                    // This is the same floor as at creation: a rewritten interval
                                    // is never below 1000.
                                    int PlaceInterval = 1000;
                                    Int32.TryParse(value2, out PlaceInterval);
                                    if(PlaceInterval < 1000)
                                    {
                                        PlaceInterval = 1000;
                                    }
                                    jo["PlaceInterval"] = PlaceInterval;
                                    tradeAlertItem.Extend = jo.ToString(Newtonsoft.Json.Formatting.None);
                                }
                                break;
                            case "TradeAlert_CancelCount":
                                if (Common.version_type == Common.VersionType.TW) break;
                                if (tradeAlertItem.Extend != null)
                                {
                                    try
                                    {
                                        JObject jo = JsonConvert.DeserializeObject(tradeAlertItem.Extend) as JObject;
                                        if (jo["CancelCount"] != null)
                                        {
                                            String CancelCount = jo["CancelCount"].ToString();
                                            int CancelCount2 = 0;
                                            if (Int32.TryParse(CancelCount, out CancelCount2))
                                            {
                                                if (CancelCount2 != value1)
                                                {
                                                    needUpdate = true;
                                                }
                                            }
                                            else
                                            {
                                                needUpdate = true;
                                            }
                                        }
                                        else
                                        {
                                            needUpdate = true;
                                        }
                                        if (jo["CancelInterval"] != null)
                                        {
                                            String CancelInterval = jo["CancelInterval"].ToString();
                                            int CancelInterval2 = 0;
                                            if (Int32.TryParse(CancelInterval, out CancelInterval2))
                                            {
                                                if (CancelInterval2 + "" != value2)
                                                {
                                                    needUpdate = true;
                                                }
                                            }
                                            else
                                            {
                                                needUpdate = true;
                                            }
                                        }
                                        else
                                        {
                                            needUpdate = true;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        needUpdate = true;
                                    }
                                }
                                if (needUpdate)
                                {
                                    JObject jo = new JObject();
                                    jo["CancelCount"] = value1;
                                    int CancelInterval = 1000;
                                    Int32.TryParse(value2, out CancelInterval);
                                    if(CancelInterval < 1000)
                                    {
                                        CancelInterval = 1000;
                                    }
                                    jo["CancelInterval"] = CancelInterval;
                                    tradeAlertItem.Extend = jo.ToString(Newtonsoft.Json.Formatting.None);
                                }
                                break;
                        }
                        // A change of the enable flag alone is also enough to send an update.
                        if (tradeAlertItem.Status != enable)
                        {
                            tradeAlertItem.Status = enable;
                            needUpdate = true;
                        }
                        if (needUpdate)
                        {
                            UpdateTradeAlertItem(tradeAlertItem);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Applies the one-live-item rule to order security items in
        /// Setting.dict_orderSecurityItem. OpenLimit items need a zero OcDelayTime and OcDelayTime
        /// items a zero OpenLimit, and extra copies with the same symbol are deleted. New items
        /// come from Setting.NewOrderSecurityItem and are added, while existing ones are updated
        /// only when the value or Status changed. The TW version never sets OcDelayTime.
        /// </summary>
        public void ModifyOrderSecurityItem(String broker_acc, int value1, String value2, int enable, String valueType, String symbol)
        {
            try
            {
                if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<TCTradeAdvAPILib.OrderSecurityItem> list = new List<TCTradeAdvAPILib.OrderSecurityItem>();
                    Setting.dict_orderSecurityItem[broker_acc] = list;
                }

                // 1. 同一個帳號的相同UserKey, 只要有一個可以用, 其餘的就刪除
                // 2. 不要有重複的OrderSecurityItem

                TCTradeAdvAPILib.OrderSecurityItem orderSecurityItem = null;

                // The delete calls only mark Action 3 on each item, so the enumeration of the list
                // is not disturbed.
                lock (Setting.dict_orderSecurityItem)
                {
                    foreach (TCTradeAdvAPILib.OrderSecurityItem oldItem in Setting.dict_orderSecurityItem[broker_acc])
                    {
                        if (oldItem.Action != 3 && oldItem.Symbol == symbol && oldItem.UserKey == valueType)
                        {
                            switch (valueType)
                            {
                                case "TradeAlert_OpenLimit":
                                    if (oldItem.OcDelayTime != 0)
                                    {
                                        // 沒用到的設定
                                        DeleteOrderSecurity(oldItem);
                                    }
                                    else
                                    {
                                        if (orderSecurityItem != null && orderSecurityItem.Symbol == oldItem.Symbol)
                                        {
                                            DeleteOrderSecurity(oldItem);
                                        }
                                        else
                                        {
                                            orderSecurityItem = oldItem;
                                        }
                                    }
                                    break;
                                case "TradeAlert_OcDelayTime":
                                    if (Common.version_type == Common.VersionType.TW) break;
                                    if (oldItem.OpenLimit != 0)
                                    {
                                        // 沒用到的設定
                                        DeleteOrderSecurity(oldItem);
                                    }
                                    else
                                    {
                                        if (orderSecurityItem != null && orderSecurityItem.Symbol == oldItem.Symbol)
                                        {
                                            DeleteOrderSecurity(oldItem);
                                        }
                                        else
                                        {
                                            orderSecurityItem = oldItem;
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    if (orderSecurityItem == null)
                    {
                        orderSecurityItem = Setting.NewOrderSecurityItem(broker_acc, symbol);
                        switch (valueType)
                        {
                            case "TradeAlert_OpenLimit":
                                orderSecurityItem.OpenLimit = value1;
                                break;
                            case "TradeAlert_OcDelayTime":
                                if (Common.version_type != Common.VersionType.TW)
                                {
                                    orderSecurityItem.OcDelayTime = value1;
                                }
                                break;
                        }
                        orderSecurityItem.Status = enable;
                        orderSecurityItem.UserKey = valueType;
                        Setting.dict_orderSecurityItem[broker_acc].Add(orderSecurityItem);
                        self.AddOrderSecurity(orderSecurityItem);
                    }
                    else
                    {
                        bool needUpdate = false;
                        switch (valueType)
                        {
                            case "TradeAlert_OpenLimit":
                                if (orderSecurityItem.OpenLimit != value1)
                                {
                                    orderSecurityItem.OpenLimit = value1;
                                    needUpdate = true;
                                }
                                break;
                            case "TradeAlert_OcDelayTime":
                                if (Common.version_type == Common.VersionType.TW) break;
                                if (orderSecurityItem.OcDelayTime != value1)
                                {
                                    orderSecurityItem.OcDelayTime = value1;
                                    needUpdate = true;
                                }
                                break;
                        }
                        if (orderSecurityItem.Status != enable)
                        {
                            orderSecurityItem.Status = enable;
                            needUpdate = true;
                        }
                        if (needUpdate)
                        {
                            self.UpdateOrderSecurity(orderSecurityItem);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Records the item's symbol under its account in dict_tradeAlertSymbolList, even when
        /// TradeAdvAPI is missing, then sets Action 1 and sends the item. The AlertID is read after
        /// SetOrderSecurity to index the item in dict_orderSecurityID.
        /// </summary>
        public void AddOrderSecurity(TCTradeAdvAPILib.OrderSecurityItem item)
        {
            try
            {
                if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
                {
                    List<String> list_product = new List<String>();
                    dict_tradeAlertSymbolList[item.Account] = list_product;
                }
                if (!dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol))
                {
                    dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
                }

                item.Action = 1;
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    dict_orderSecurityID[item.AlertID] = item;
                    Func.SystemLogger(LogStatus.DEBUG, this, "[AddOrderSecurity] Account=" + item.Account +
                                    " Action=" + item.Action +
                                    " AlertID=" + item.AlertID +
                                    " OcDelayTime=" + item.OcDelayTime +
                                    " OpenLimit=" + item.OpenLimit +
                                    " Status=" + item.Status +
                                    " Symbol=" + item.Symbol +
                                    " UserKey=" + item.UserKey);
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[AddOrderSecurity] TradeAdvAPI is null");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Sends the item with Action 2. No local cache changes, so the caller must already have
        /// changed the item's fields.
        /// </summary>
        public void UpdateOrderSecurity(TCTradeAdvAPILib.OrderSecurityItem item)
        {
            try
            {
                item.Action = 2;
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[UpdateOrderSecurity] Account=" + item.Account +
                                    " Action=" + item.Action +
                                    " AlertID=" + item.AlertID +
                                    " OcDelayTime=" + item.OcDelayTime +
                                    " OpenLimit=" + item.OpenLimit +
                                    " Status=" + item.Status +
                                    " Symbol=" + item.Symbol +
                                    " UserKey=" + item.UserKey);
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[UpdateOrderSecurity] TradeAdvAPI is null");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Sends the item with Action 3. The item keeps that Action, which the scans in
        /// ModifyOrderSecurityItem use to skip it, and it stays in every cache.
        /// </summary>
        public void DeleteOrderSecurity(TCTradeAdvAPILib.OrderSecurityItem item)
        {
            try
            {
                item.Action = 3;
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DeleteOrderSecurity] Account=" + item.Account +
                                    " Action=" + item.Action +
                                    " AlertID=" + item.AlertID +
                                    " OcDelayTime=" + item.OcDelayTime +
                                    " OpenLimit=" + item.OpenLimit +
                                    " Status=" + item.Status +
                                    " Symbol=" + item.Symbol +
                                    " UserKey=" + item.UserKey);
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DeleteOrderSecurity] TradeAdvAPI is null");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Sets Action 1 and, only when TradeAccountAPI exists, records the symbol under the
        /// account and sends the item. The AlertID is read after SetTradeAlert to index the item in
        /// dict_tradeAlertID.
        /// </summary>
        public void AddTradeAlertItem(TCTradeAccountAPILib.TradeAlertItem item)
        {
            try
            {
                item.Action = 1;
                if (MainContent.TradeAccountAPI != null)
                {
                    if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
                    {
                        List<String> list_product = new List<String>();
                        dict_tradeAlertSymbolList[item.Account] = list_product;
                    }
                    if (!dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol))
                    {
                        dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
                    }

                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    dict_tradeAlertID[item.AlertID] = item;
                    Func.SystemLogger(LogStatus.DEBUG, this, "[AddTradeAlertItem] Account=" + item.Account +
                                    " Action=" + item.Action +
                                    " AlertID=" + item.AlertID +
                                    " ConditionType=" + item.ConditionType +
                                    " Exchange=" + item.Exchange +
                                    " Frequency=" + item.Frequency +
                                    " Interval=" + item.Interval +
                                    " Side=" + item.Side +
                                    " Status=" + item.Status +
                                    " Symbol=" + item.Symbol +
                                    " SymbolType=" + item.SymbolType +
                                    " Trades=" + item.Trades +
                                    " UserKey=" + item.UserKey +
                                    " Extend=" + item.Extend);
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[AddTradeAlertItem] TradeAccountAPI is null");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Sends the item with Action 2, for both value changes and the Status 1 set by type-8
        /// messages.
        /// </summary>
        public void UpdateTradeAlertItem(TCTradeAccountAPILib.TradeAlertItem item)
        {
            try
            {
                item.Action = 2;
                if (MainContent.TradeAccountAPI != null)
                {
                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[UpdateTradeAlertItem] Account=" + item.Account +
                                    " Action=" + item.Action +
                                    " AlertID=" + item.AlertID +
                                    " ConditionType=" + item.ConditionType +
                                    " Exchange=" + item.Exchange +
                                    " Frequency=" + item.Frequency +
                                    " Interval=" + item.Interval +
                                    " Side=" + item.Side +
                                    " Status=" + item.Status +
                                    " Symbol=" + item.Symbol +
                                    " SymbolType=" + item.SymbolType +
                                    " Trades=" + item.Trades +
                                    " UserKey=" + item.UserKey +
                                    " Extend=" + item.Extend);
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[UpdateTradeAlertItem] TradeAccountAPI is null");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Marks Action 3 on the same object and sends it. Other loops rely on that mark to treat
        /// the item as deleted, since it stays in dict_tradeAlertItem and dict_tradeAlertID.
        /// </summary>
        public void DeleteTradeAlertItem(TCTradeAccountAPILib.TradeAlertItem item)
        {
            try
            {
                item.Action = 3;
                if (MainContent.TradeAccountAPI != null)
                {
                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DeleteTradeAlertItem] Account=" + item.Account +
                                    " Action=" + item.Action +
                                    " AlertID=" + item.AlertID +
                                    " ConditionType=" + item.ConditionType +
                                    " Exchange=" + item.Exchange +
                                    " Frequency=" + item.Frequency +
                                    " Interval=" + item.Interval +
                                    " Side=" + item.Side +
                                    " Status=" + item.Status +
                                    " Symbol=" + item.Symbol +
                                    " SymbolType=" + item.SymbolType +
                                    " Trades=" + item.Trades +
                                    " UserKey=" + item.UserKey +
                                    " Extend=" + item.Extend);
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DeleteTradeAlertItem] TradeAccountAPI is null");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Inserts an item in order of brokerName and then account, using the culture-sensitive
        /// String.Compare. The scan keeps the position after the last smaller or equal item and
        /// stops at the first larger one. Example: panel names A and C with a new item B give index
        /// 1 after A, then C is larger, so B goes between them. Status 2 goes to stackPanel1, 0 or
        /// 1 to stackPanel2, and any other status is not added.
        /// </summary>
        private void AddToAccountList(AccountListItem accItem)
        {
            try
            {
                if (accItem.status == 2)
                {
                    int index = -1;
                    // A snapshot of the children is walked. Items with equal broker names are
                    // ordered by account, and an exact tie goes after the existing item.
                    foreach (AccountListItem a in stackPanel1.Children.Cast<AccountListItem>().ToList())
                    {
                        int c = String.Compare(a.brokerName, accItem.brokerName);
                        if (c > 0)
                        {
                            index = stackPanel1.Children.IndexOf(a);
                            break;
                        }
                        else if (c < 0)
                        {
                            index = stackPanel1.Children.IndexOf(a) + 1;
                        }
                        else
                        {
                            int c2 = String.Compare(a.account, accItem.account);
                            if (c2 > 0)
                            {
                                index = stackPanel1.Children.IndexOf(a);
                                break;
                            }
                            else if (c2 < 0)
                            {
                                index = stackPanel1.Children.IndexOf(a) + 1;
                            }
                            else
                            {
                                index = stackPanel1.Children.IndexOf(a) + 1;
                            }
                        }
                    }
                    // If the panel is empty, the index stays -1 and the item is appended.
                    if (index >= 0)
                    {
                        // An index past the end is appended. If Insert throws, the item is
                        // appended as well, so it always lands in the panel.
                        if (index > stackPanel1.Children.Count - 1)
                        {
                            stackPanel1.Children.Add(accItem);
                        }
                        else
                        {
                            try
                            {
                                stackPanel1.Children.Insert(index, accItem);
                            }
                            catch (Exception)
                            {
                                stackPanel1.Children.Add(accItem);
                            }
                        }
                    }
                    else
                    {
                        stackPanel1.Children.Add(accItem);
                    }
                }
                else if (accItem.status == 1 || accItem.status == 0)
                {
                    int index = -1;
                    foreach (AccountListItem a in stackPanel2.Children.Cast<AccountListItem>().ToList())
                    {
                        int c = String.Compare(a.brokerName, accItem.brokerName);
                        if (c > 0)
                        {
                            index = stackPanel2.Children.IndexOf(a);
                            break;
                        }
                        else if (c < 0)
                        {
                            index = stackPanel2.Children.IndexOf(a) + 1;
                        }
                        else
                        {
                            int c2 = String.Compare(a.account, accItem.account);
                            if (c2 > 0)
                            {
                                index = stackPanel2.Children.IndexOf(a);
                                break;
                            }
                            else if (c2 < 0)
                            {
                                index = stackPanel2.Children.IndexOf(a) + 1;
                            }
                            else
                            {
                                index = stackPanel2.Children.IndexOf(a) + 1;
                            }
                        }
                    }
                    if (index >= 0)
                    {
                        if (index > stackPanel2.Children.Count - 1)
                        {
                            stackPanel2.Children.Add(accItem);
                        }
                        else
                        {
                            try
                            {
                                stackPanel2.Children.Insert(index, accItem);
                            }
                            catch (Exception)
                            {
                                stackPanel2.Children.Add(accItem);
                            }
                        }
                    }
                    else
                    {
                        stackPanel2.Children.Add(accItem);
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Toggles the filter box. Hiding it also clears the text, which fires the text-changed
        /// handler and shows every item again.
        /// </summary>
        private void image_filter_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_filter_account.Visibility == Visibility.Visible)
                {
                    textBox_filter_account.Visibility = Visibility.Collapsed;
                    textBox_filter_account.Text = "";
                }
                else
                {
                    textBox_filter_account.Visibility = Visibility.Visible;
                    textBox_filter_account.Focus();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Filters both panels with a case-insensitive substring match on account or account name,
        /// using ToLower. An empty filter shows every item. Example: "ab" matches an account "XAB1"
        /// or a name "Cabin".
        /// </summary>
        private void textBox_filter_account_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                String filter = textBox_filter_account.Text.ToLower();
                if (filter == "")
                {
                    foreach (AccountListItem accItem in stackPanel1.Children)
                    {
                        accItem.Visibility = Visibility.Visible;
                    }
                    foreach (AccountListItem accItem in stackPanel2.Children)
                    {
                        accItem.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (AccountListItem accItem in stackPanel1.Children)
                    {
                        if (accItem.account.ToLower().Contains(filter) || accItem.accountName.ToLower().Contains(filter))
                        {
                            accItem.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            accItem.Visibility = Visibility.Collapsed;
                        }
                    }
                    foreach (AccountListItem accItem in stackPanel2.Children)
                    {
                        if (accItem.account.ToLower().Contains(filter) || accItem.accountName.ToLower().Contains(filter))
                        {
                            accItem.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            accItem.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape hides the filter and clears its text, with the same effect as clicking the filter
        /// icon while the box is open.
        /// </summary>
        private void textBox_filter_account_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                textBox_filter_account.Visibility = Visibility.Collapsed;
                textBox_filter_account.Text = "";
            }
        }

        /// <summary>
        /// Sets LightStatus to 1 for every connection row, then to 0 for rows named in any status
        /// key that starts with TradeErrorList. The key is split on '|', and each part with a colon
        /// gives BrokerID:InventorID, so "TradeErrorList|B1:INV" marks B1 and INV. A row matches
        /// when its selected broker, or that broker's group, equals the BrokerID and its investor
        /// matches. Only the first matching row per grid changes.
        /// </summary>
        public void UpdateTradeAccountLightColor()
        {
            foreach (ConnectionData connData in ConnectionWindow.self.dataGrid_login.Items)
            {
                connData.LightStatus = 1;
            }
            foreach (ConnectionData connData in ConnectionWindow.self.dataGrid.Items)
            {
                connData.LightStatus = 1;
            }

            // TradeAccountAPI 比較會吐券商連線錯誤的訊息
            foreach (String key in MainContent.dict_statusInfo.Keys)
            {
                if (key.StartsWith("TradeErrorList"))
                {
                    foreach (String t in key.Split('|'))
                    {
                        if (t.Contains(":"))
                        {
                            // Only the first two colon-separated fields are used, so any extra
                            // colon-separated text in a part is ignored.
                            String[] arr = t.Split(':');
                            String BrokerID = arr[0];
                            String InventorID = arr[1];
                            foreach (ConnectionData con in ConnectionWindow.self.dataGrid_login.Items)
                            {
                                String BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(con.SelectBrokerID);

                                if (con.SelectBrokerID == BrokerID || BrokerGroup == BrokerID)
                                {
                                    if (con.InventorID == InventorID)
                                    {
                                        con.LightStatus = 0;
                                        break;
                                    }
                                }
                            }
                            foreach (ConnectionData con in ConnectionWindow.self.dataGrid.Items)
                            {
                                String BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(con.SelectBrokerID);

                                if (con.SelectBrokerID == BrokerID || BrokerGroup == BrokerID)
                                {
                                    if (con.InventorID == InventorID)
                                    {
                                        con.LightStatus = 0;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the broker group of a broker ID, using the first part of a joined ID. When the
        /// group is null or empty, it falls back to the whole ID text. Example: "B1,B2" with no
        /// group returns "B1,B2", while the trade status handler's own lookup falls back to "B1".
        /// MainContent.TradeAccountAPI must be set, or the call throws.
        /// </summary>
        public static String GetBrokerGroup(String BrokerID)
        {
            String brokerGroup = "";
            if (BrokerID.IndexOf(",") > 0)
            {
                brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID.Split(',')[0]);
            }
            else
            {
                brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
            }
            if (String.IsNullOrEmpty(brokerGroup))
            {
                brokerGroup = BrokerID;
            }
            return brokerGroup;
        }
    }
}
