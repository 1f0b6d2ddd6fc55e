/*
 * Shows and edits the accounts of one trade-account group. UpdateAccountInfo fills stackPanel with
 * one TradeAccountSelectItem per account, and btn_ok_Click reads the checked rows back into a
 * pipe-separated string and saves the group again. The static userAdd picks the mode. At 0 the
 * page is a read-only view of a default group from TradeAccount.hash_trade_group_default. Any
 * other value gives an editable list: the group's own accounts come first and are checked, then
 * the other known accounts follow. groupItem and userAdd are read when the queued fill runs, and
 * the fill runs by itself only on the first Loaded event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using System.Timers;
using System.Drawing.Imaging;
using System.Windows.Interop;

using System.Security;

using System.IO.Compression;
using System.Text.RegularExpressions;

using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountGroupModify.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountGroupModify : UserControl
    {
        /// <summary>
        /// Set in the constructor, so each new instance overwrites it and it points at the last one
        /// built.
        /// </summary>
        public static TradeAccountGroupModify self;
        /// <summary>
        /// The group being shown. Its groupName picks which group's accounts are listed and
        /// checked. btn_ok_Click renames it in place after saving.
        /// </summary>
        public TradeAccountGroupItem groupItem = null;
        /// <summary>
        /// Static, so every instance shares it. Besides switching the page between read-only and
        /// editable, a non-zero value makes btn_ok_Click append orderStrategy to each saved account
        /// entry.
        /// </summary>
        public static int userAdd = 0;      //0:一般群組,1:使用者群組

        /// <summary>
        /// Loaded can fire again when the control is put back into a visual tree. This flag limits
        /// the automatic list build to the first load. Later rebuilds come from btn_reset or from
        /// an explicit UpdateAccountInfo call.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Holds the Tag of the selected order-type item, or empty. "10" labels the multiplier
        /// column "Order Qty" and "11" labels it "Order Multiplier". For user groups it is also
        /// saved as the last field of each account entry.
        /// </summary>
        private string orderStrategy = "";
        public TradeAccountGroupModify()
        {
            InitializeComponent();

            self = this;

            // In these host modes the page sits inside another settings container. It drops its
            // group box, shows its own title and back arrow, and lets the first row size to its
            // content.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" ||
                MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                text_title.Visibility = Visibility.Visible;
                image_back.Visibility = Visibility.Visible;
                grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
            }

            // Handlers are attached here in code rather than in markup, once per instance.
            image_back.MouseLeftButtonUp += image_back_MouseLeftButtonUp;
            checkBox_all.Click += checkBox_all_Click;
            btn_ok.Click += btn_ok_Click;
            btn_reset.Click += btn_reset_Click;
            btn_cancel.Click += btn_cancel_Click;
            this.Loaded += TradeAccountGroupModify_Loaded;

            //Dark
            if (MainContent.AppExtendedResources == "Dark")
            {
                // The dark theme swaps the back arrow for a white image so it stays visible.
                image_back.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/previous_page_white.png",
                    System.Drawing.Imaging.ImageFormat.Png, true);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Leaves without saving. Checks and multipliers changed on the page are dropped
                // from view, and no API call is made.
                GoPreviousPage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rebuilds the whole list from the TradeAccount stores, which throws away unsaved
                // checks and multipliers.
                UpdateAccountInfo();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the group by removing it under its old name and then adding it under the name in
        /// the text box, which makes a rename and an edit the same operation. The account list is
        /// built before the remove. If anything throws, the page stays open and the error is shown.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //取得帳號群組名稱
                string groupName = textBox_name.Text;

                //取得帳號
                string accountStr = "";

                // Each checked row becomes "brokerID:account:accountType:multiplier:accountName",
                // plus ":orderStrategy" for user groups. Rows are joined with "|". For example,
                // rows (B1,A1,S,2,N1) and (B2,A2,F,1,N2) with userAdd 1 and orderStrategy "10"
                // give "B1:A1:S:2:N1:10|B2:A2:F:1:N2:10". Rows whose IsChecked is false or null
                // are skipped.
                foreach (TradeAccountSelectItem item in stackPanel.Children)
                {
                    if (item.checkBox.IsChecked == true)
                    {
                        // The separator goes in only before the second and later entries, so the
                        // string has no leading or trailing pipe.
                        if (accountStr.Length > 0)
                        {
                            accountStr += "|";
                        }
                        string multiply = "";
                        // When the setting reads "1", the integer multiplier control is saved.
                        // Otherwise the decimal control is saved, so only one of the two values on
                        // a row counts.
                        if (Func.GetAppGlobalPermanentData("MultiplierOnlyInteger", "1", false) == "1")
                        {
                            multiply = item.intUpDown_multiplier.Value.ToString();
                        }
                        else
                        {
                            multiply = item.intUpDown_multiplier2.Value.ToString();
                        }
                        accountStr += item.brokerID + ":" + item.account + ":" + item.accountType + ":" +
                            multiply + ":" + item.accountName;
                        if (userAdd != 0)
                        {
                            accountStr += ":" + orderStrategy;
                        }
                    }
                }

                //先移除原本群組資料
                MainContent.TradeAccountAPI.RemoveGroupAccount(groupItem.groupName);
                // The remove uses the old name because groupItem is renamed only after this call.
                // If no row is checked, the later add receives an empty account string.
                Func.SystemLogger(Define.LogStatus.INFO, this,
                    "TradeAccountAPI.RemoveGroupAccount GroupName=" + groupItem.groupName);

                // Keeps the in-memory item and its visible label in step with the name that was
                // just saved.
                if (groupItem != null)
                {
                    groupItem.groupName = groupName;
                    groupItem.text1.Text = groupName;
                }

                //更新帳號群組
                MainContent.TradeAccountAPI.AddGroupAccount(groupName, accountStr);
                // If the name is unchanged, this adds the group back under the same name with the
                // new account list.
                Func.SystemLogger(Define.LogStatus.INFO, this,
                    "TradeAccountAPI.AddGroupAccount GroupName=" + groupName + " AccountList=" + accountStr);

                //返回前一個頁面
                GoPreviousPage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                MessageBox.Show(ex.Message);
            }
        }

        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var x in stackPanel.Children)
                {
                    ((TradeAccountSelectItem)x).checkBox.IsChecked = checkBox_all.IsChecked;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //Update all account item
        public void UpdateAccountInfo()
        {
            // Queues the rebuild on the dispatcher and returns at once, so the list is not filled
            // yet when this call returns. The state of groupItem and userAdd is read when the
            // delegate runs, not at call time.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(
                                delegate
                                {
                                    try
                                    {
                                        // Read-only mode hides every control that could change or
                                        // save the group, including the order-type combo.
                                        if (userAdd == 0)
                                        {
                                            checkBox_all.Visibility = Visibility.Collapsed;
                                            textBox_name.IsEnabled = false;

                                            text_multiple.Visibility = Visibility.Collapsed;
                                            btn_ok.Visibility = Visibility.Collapsed;
                                            btn_cancel.Visibility = Visibility.Collapsed;
                                            btn_reset.Visibility = Visibility.Collapsed;
                                            comboBox_GrpAcctOrdType.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            checkBox_all.Visibility = Visibility.Visible;
                                            textBox_name.IsEnabled = true;
                                            text_multiple.Visibility = Visibility.Visible;
                                            btn_ok.Visibility = Visibility.Visible;
                                            btn_cancel.Visibility = Visibility.Visible;
                                            btn_reset.Visibility = Visibility.Visible;
                                            comboBox_GrpAcctOrdType.Visibility = Visibility.Visible;
                                            // Preselects the order type by matching each item's
                                            // Tag string against the stored int. If there is no
                                            // stored value or no matching Tag, the current
                                            // selection is kept. orderStrategy is taken from this
                                            // selection by
                                            // comboBox_GrpAcctOrdType_SelectionChanged.
                                            if (TradeAccount.hash_GrpAcctOrdType.ContainsKey(groupItem.groupName))
                                            {
                                                int GrpAcctOrdType = (int)TradeAccount.hash_GrpAcctOrdType[groupItem.groupName];
                                                foreach (ComboBoxItem item in comboBox_GrpAcctOrdType.Items)
                                                {
                                                    if (item.Tag.ToString() == GrpAcctOrdType.ToString())
                                                    {
                                                        comboBox_GrpAcctOrdType.SelectedItem = item;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        if (groupItem != null)
                                        {
                                            textBox_name.Text = groupItem.groupName;
                                        }

                                        // Cleared first so that repeated calls replace the rows
                                        // instead of appending duplicates.
                                        stackPanel.Children.Clear();

                                        //default group
                                        if (userAdd == 0)
                                        {
                                            // Scans the default groups for the one whose name
                                            // matches and stops after listing it. If no name
                                            // matches, the panel stays empty.
                                            foreach (string groupname in TradeAccount.hash_trade_group_default.Keys)
                                            {
                                                //add selected account
                                                if (groupItem != null && groupItem.groupName == groupname)
                                                {
                                                    foreach (string accInfo in (List<string>)TradeAccount.hash_trade_group_default[groupname])
                                                    {
                                                        // Each entry is comma-separated: account, name,
                                                        // type, broker status, multiplier, broker,
                                                        // inventorID, inventorName. An entry with fewer than
                                                        // eight fields throws and ends up in the catch
                                                        // below, leaving the rows added so far in place.
                                                        string[] accInfos = accInfo.Split(',');
                                                        string account = accInfos[0];
                                                        string accountName = accInfos[1];
                                                        string accountType = accInfos[2];
                                                        string brokerStatus = accInfos[3];

                                                        // TryParse writes 0 when it fails, so the initial 1
                                                        // does not survive a bad value; the check below
                                                        // restores it. For example, "2.5" gives int 0, then
                                                        // 1, and decimal 2.5. "0" gives int 1 but decimal 0,
                                                        // because the decimal value is not clamped.
                                                        int multiplier = 1;
                                                        int.TryParse(accInfos[4], out multiplier);
                                                        if (multiplier < 1)
                                                        {
                                                            multiplier = 1;
                                                        }
                                                        decimal multiplier2 = 1;
                                                        decimal.TryParse(accInfos[4], out multiplier2);
                                                        string broker = accInfos[5];
                                                        string inventorID = accInfos[6];
                                                        string inventorName = accInfos[7];

                                                        // An empty inventorID is filled from
                                                        // dict_account_inventorID by account number when
                                                        // that map has the account.
                                                        if (inventorID == "")
                                                        {
                                                            if (TradeAccount.dict_account_inventorID.ContainsKey(account))
                                                            {
                                                                inventorID = TradeAccount.dict_account_inventorID[account];
                                                            }
                                                        }

                                                        TradeAccountSelectItem item = new TradeAccountSelectItem();
                                                        item.inventorID = inventorID;
                                                        item.inventorName = inventorName;
                                                        item.brokerID = broker;
                                                        item.account = account;
                                                        item.accountName = accountName;
                                                        item.accountType = accountType;
                                                        // A live status stored under
                                                        // "brokerGroup-inventorID" takes precedence over the
                                                        // status saved in the entry. For example, broker
                                                        // group "G" and inventorID "7" look up key "G-7".
                                                        string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(broker);
                                                        if (TradeAccount.dict_subBrokerAcc_status.
                                                            ContainsKey(brokerGroup + "-" + inventorID))
                                                        {
                                                            item.status = TradeAccount.dict_subBrokerAcc_status[
                                                                brokerGroup + "-" + inventorID].ToString();
                                                        }
                                                        else
                                                        {
                                                            item.status = brokerStatus;
                                                        }
                                                        item.intUpDown_multiplier.Value = multiplier;
                                                        item.intUpDown_multiplier2.Value = multiplier2;
                                                        // "2" shows Logged in and "1" shows Logging in. Any
                                                        // other status, including empty, shows Not Logged
                                                        // in.
                                                        if (item.status == "2")
                                                        {
                                                            item.text4.Text = Func.GetResource("SM.k143", "Logged in") + "";
                                                        }
                                                        else if (item.status == "1")
                                                        {
                                                            item.text4.Text = Func.GetResource("SM.k145", "Logging in") + "";
                                                        }
                                                        else
                                                        {
                                                            item.text4.Text = Func.GetResource("SM.k144", "Not Logged in") + "";
                                                        }

                                                        // The regex appends "/" after each character of
                                                        // accountType, and the trailing slash is then cut
                                                        // off. For example, "SF" becomes "S/F/", then "S/F",
                                                        // then localized text such as "Stock/Future". An
                                                        // empty type leaves text5 untouched.
                                                        string strategy = Regex.Replace(item.accountType,
                                                                                    ".{1}", "$0/").Trim();
                                                        if (!string.IsNullOrEmpty(strategy))
                                                        {
                                                            strategy = strategy.Substring(0, strategy.Length - 1);
                                                            strategy = strategy.Replace("S", Func.GetResource("SM.k118.S", "Stock") + "");
                                                            strategy = strategy.Replace("F", Func.GetResource("SM.k118.F", "Future") + "");
                                                            strategy = strategy.Replace("O", Func.GetResource("SM.k118.O", "Option") + "");
                                                            item.text5.Text = strategy;
                                                        }
                                                        // Read-only rows hide the check box and both
                                                        // multiplier controls, so nothing on them can be
                                                        // edited.
                                                        item.checkBox.Visibility = Visibility.Collapsed;
                                                        item.intUpDown_multiplier.Visibility = Visibility.Collapsed;
                                                        item.intUpDown_multiplier2.Visibility = Visibility.Collapsed;
                                                        stackPanel.Children.Add(item);
                                                    }
                                                    break;
                                                }
                                            }
                                            // Returns so that the user-group and other-account
                                            // passes below do not add rows to the read-only view.
                                            UpdateCheckAllStatus();
                                            return;
                                        }

                                        //add selected account
                                        foreach (string groupname in TradeAccount.hash_trade_group.Keys)
                                        {
                                            // User groups are parsed the same way as default
                                            // groups. Here the rows stay editable and start out
                                            // checked.
                                            if (groupItem != null && groupItem.groupName == groupname)
                                            {
                                                foreach (string accInfo in (List<string>)TradeAccount.hash_trade_group[groupname])
                                                {
                                                    string[] accInfos = accInfo.Split(',');
                                                    string account = accInfos[0];
                                                    string accountName = accInfos[1];
                                                    string accountType = accInfos[2];
                                                    string brokerStatus = accInfos[3];

                                                    int multiplier = 1;
                                                    int.TryParse(accInfos[4], out multiplier);
                                                    if (multiplier < 1)
                                                    {
                                                        multiplier = 1;
                                                    }
                                                    decimal multiplier2 = 1;
                                                    decimal.TryParse(accInfos[4], out multiplier2);
                                                    string broker = accInfos[5];
                                                    string inventorID = accInfos[6];
                                                    string inventorName = accInfos[7];
                                                    if (inventorID == "")
                                                    {
                                                        if (TradeAccount.dict_account_inventorID.ContainsKey(account))
                                                        {
                                                            inventorID = TradeAccount.dict_account_inventorID[account];
                                                        }
                                                    }

                                                    TradeAccountSelectItem item = new TradeAccountSelectItem();
                                                    item.inventorID = inventorID;
                                                    item.inventorName = inventorName;
                                                    item.brokerID = broker;
                                                    item.account = account;
                                                    item.accountName = accountName;
                                                    item.accountType = accountType;
                                                    string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(broker);
                                                    if (TradeAccount.dict_subBrokerAcc_status.
                                                        ContainsKey(brokerGroup + "-" + inventorID))
                                                    {
                                                        item.status = TradeAccount.dict_subBrokerAcc_status[
                                                            brokerGroup + "-" + inventorID].ToString();
                                                    }
                                                    else
                                                    {
                                                        item.status = brokerStatus;
                                                    }
                                                    item.intUpDown_multiplier.Value = multiplier;
                                                    item.intUpDown_multiplier2.Value = multiplier2;
                                                    if (item.status == "2")
                                                    {
                                                        item.text4.Text = Func.GetResource("SM.k143", "Logged in") + "";
                                                    }
                                                    else if (item.status == "1")
                                                    {
                                                        item.text4.Text = Func.GetResource("SM.k145", "Logging in") + "";
                                                    }
                                                    else
                                                    {
                                                        item.text4.Text = Func.GetResource("SM.k144", "Not Logged in") + "";
                                                    }

                                                    string strategy = Regex.Replace(item.accountType,
                                                                                ".{1}", "$0/").Trim();
                                                    if (!string.IsNullOrEmpty(strategy))
                                                    {
                                                        strategy = strategy.Substring(0, strategy.Length - 1);
                                                        strategy = strategy.Replace("S", Func.GetResource("SM.k118.S", "Stock") + "");
                                                        strategy = strategy.Replace("F", Func.GetResource("SM.k118.F", "Future") + "");
                                                        strategy = strategy.Replace("O", Func.GetResource("SM.k118.O", "Option") + "");
                                                        item.text5.Text = strategy;
                                                    }
                                                    // Starting checked means that saving without changes
                                                    // writes back the same accounts.
                                                    item.checkBox.IsChecked = true;
                                                    stackPanel.Children.Add(item);
                                                }
                                                break;
                                            }
                                        }

                                        //add other account
                                        foreach (string key in TradeAccount.hash_trade_account2.Keys)
                                        {
                                            // Keys of hash_trade_account2 are
                                            // "broker,inventorID,inventorName". Each value lists
                                            // "account,name,type,status" entries, and only those
                                            // four fields are read. No multiplier is set, so these
                                            // rows keep their controls' initial values.
                                            string[] keys = key.Split(',');
                                            string broker = keys[0];
                                            string inventorID = keys[1];
                                            string inventorName = keys[2];
                                            foreach (string accInfo in (List<string>)TradeAccount.hash_trade_account2[key])
                                            {
                                                string[] accInfos = accInfo.Split(',');
                                                string account = accInfos[0];
                                                string accountName = accInfos[1];
                                                string accountType = accInfos[2];
                                                string brokerStatus = accInfos[3];

                                                if (inventorID == "")
                                                {
                                                    if (TradeAccount.dict_account_inventorID.ContainsKey(account))
                                                    {
                                                        inventorID = TradeAccount.dict_account_inventorID[account];
                                                    }
                                                }

                                                // Rows match by account number alone. An account
                                                // already listed from the group is not added a
                                                // second time, and each lookup is a linear scan of
                                                // the panel.
                                                bool chXist = false;
                                                foreach (var x in stackPanel.Children)
                                                {
                                                    if (((TradeAccountSelectItem)x).account == account)
                                                    {
                                                        chXist = true;
                                                        break;
                                                    }
                                                }
                                                if (!chXist)
                                                {
                                                    // These rows are added without being checked by this
                                                    // code, so they are left out of the saved group
                                                    // unless the user ticks them.
                                                    TradeAccountSelectItem item = new TradeAccountSelectItem();
                                                    item.inventorID = inventorID;
                                                    item.inventorName = inventorName;
                                                    item.brokerID = broker;
                                                    item.account = account;
                                                    item.accountName = accountName;
                                                    item.accountType = accountType;
                                                    string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(broker);
                                                    if (TradeAccount.dict_subBrokerAcc_status.
                                                        ContainsKey(brokerGroup + "-" + inventorID))
                                                    {
                                                        item.status = TradeAccount.dict_subBrokerAcc_status[
                                                            brokerGroup + "-" + inventorID].ToString();
                                                    }
                                                    else
                                                    {
                                                        item.status = brokerStatus;
                                                    }
                                                    if (item.status == "2")
                                                    {
                                                        item.text4.Text = Func.GetResource("SM.k143", "Logged in") + "";
                                                    }
                                                    else if (item.status == "1")
                                                    {
                                                        item.text4.Text = Func.GetResource("SM.k145", "Logging in") + "";
                                                    }
                                                    else
                                                    {
                                                        item.text4.Text = Func.GetResource("SM.k144", "Not Logged in") + "";
                                                    }

                                                    string strategy = Regex.Replace(item.accountType,
                                                                                    ".{1}", "$0/").Trim();
                                                    if (!string.IsNullOrEmpty(strategy))
                                                    {
                                                        strategy = strategy.Substring(0, strategy.Length - 1);
                                                        strategy = strategy.Replace("S", Func.GetResource("SM.k118.S", "Stock") + "");
                                                        strategy = strategy.Replace("F", Func.GetResource("SM.k118.F", "Future") + "");
                                                        strategy = strategy.Replace("O", Func.GetResource("SM.k118.O", "Option") + "");
                                                        item.text5.Text = strategy;
                                                    }

                                                    stackPanel.Children.Add(item);
                                                }
                                            }
                                        }

                                        // Syncs the header check box with the rows once the list
                                        // is complete.
                                        UpdateCheckAllStatus();
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                )
            );
        }

        private void TradeAccountGroupModify_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first load builds the list. Because that build is queued, the label
                // update below still sees the orderStrategy that was set before the rebuild.
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    UpdateAccountInfo();
                }
                // Values other than "10" and "11" leave the label as it was.
                if (text_multiple != null)
                {
                    if (orderStrategy == "10")
                    {
                        text_multiple.Text = Func.GetResource("SM.OrderQty", "Order Qty") + "";
                    }
                    else if (orderStrategy == "11")
                    {
                        text_multiple.Text = Func.GetResource("SM.OrderMultiplier", "Order Multiplier") + "";
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //返回
        private void image_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }

        private void GoPreviousPage()
        {
            try
            {
                // Window-style hosting shows page10 in whichever host exists, with the
                // all-settings window taking precedence. If neither host exists, nothing changes.
                if (MainContent.MainWindowPostfix == "4")
                {
                    //選單項目從裡層打開到外層
                    if (MainContent.allSettingWin != null)
                    {
                        MainContent.allSettingWin.Context.Content = MainContent.page10;
                    }
                    else if (MainContent.tradeAccountGroupWin != null)
                    {
                        MainContent.tradeAccountGroupWin.border.Child = MainContent.page10;
                    }
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" ||
                    MainContent.MainWindowPostfix == "4")
                {
                    //go to SystemSettingPage
                    SystemSettingPage.self.Context.Content = MainContent.page10;
                }
                else
                {
                    // In the classic layout, the main window's content area gets page10 back.
                    MainContent.self.Context.Content = MainContent.page10;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void UpdateCheckAllStatus()
        {
            try
            {
                // The header turns true only when no row reads false. A null (indeterminate) row
                // counts as checked, and an empty panel also gives true.
                bool all = true;
                foreach (var x in stackPanel.Children)
                {
                    TradeAccountSelectItem item = (TradeAccountSelectItem)x;
                    if (item.checkBox.IsChecked == false)
                    {
                        all = false;
                        break;
                    }
                }
                checkBox_all.IsChecked = all;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the left button on this panel navigates back, just like the back arrow.
            GoPreviousPage();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void comboBox_GrpAcctOrdType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset first, so a hidden combo or a cleared selection leaves the value empty. For a
            // user group this saves entries ending in ":" with nothing after it.
            orderStrategy = "";
            if (comboBox_GrpAcctOrdType.Visibility == Visibility.Visible)
            {
                if (comboBox_GrpAcctOrdType.SelectedItem != null)
                {
                    ComboBoxItem item = comboBox_GrpAcctOrdType.SelectedItem as ComboBoxItem;

                    if (item != null && item.Tag != null)
                    {
                        orderStrategy = item.Tag.ToString();
                    }
                }
                // Only the tags "10" and "11" change the column label. Other tags keep the
                // previous text.
                if (text_multiple != null)
                {
                    if (orderStrategy == "10")
                    {
                        text_multiple.Text = Func.GetResource("SM.OrderQty", "Order Qty") + "";
                    }
                    else if (orderStrategy == "11")
                    {
                        text_multiple.Text = Func.GetResource("SM.OrderMultiplier", "Order Multiplier") + "";
                    }
                }                
            }
        }
    }
}
