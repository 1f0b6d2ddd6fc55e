/*
 * Shows the user's trade accounts in two sorted grids and starts their login and logout.
 * dataGrid_login lists rows with Status 1 or 2, and dataGrid lists rows with Status 0. Both
 * collections and views are static, so other code reaches them through `self` and RefreshView.
 * UpdateDataStatus moves rows between the collections by Status, and it logs a row in again when
 * DisconnectAndConnect queued it and it has since dropped to Status 0. DoLogInOut logs out a
 * Status 2 row, or builds an encoded password and calls TradeAccountAPI.Login for a Status 0 row.
 * When credentials are missing, it opens ConnectSettingWindow instead. Closing only hides the
 * window, so the one instance stays alive for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ServiceModel;
using I4Framework;
using static I4Framework.Define;
using APPManager.SystemManager;
using System.Xml.Serialization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace APPManager.SystemManager
{
    /// <summary>
    /// ConnectionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        /// <summary>
        /// Set in the constructor. RefreshView reads it without a null check, so a call made before
        /// the window exists throws, and that call only logs the error.
        /// </summary>
        public static ConnectionWindow self = null;
        /// <summary>
        /// Holds rows whose Status is 1 or 2 once UpdateDataStatus has run. It is public and
        /// static, so every window and class shares the same list.
        /// </summary>
        public static ObservableCollection<ConnectionData> connDatas_login = new ObservableCollection<ConnectionData>();
        /// <summary>
        /// Holds rows whose Status is 0 once UpdateDataStatus has run. Rows are moved between this
        /// list and connDatas_login, never copied, so a row sits in only one of them at a time.
        /// </summary>
        public static ObservableCollection<ConnectionData> connDatas = new ObservableCollection<ConnectionData>();
        /// <summary>
        /// Null until the constructor runs. The grids bind to the views rather than to the
        /// collections, so sorting and filtering never reorder the collections themselves.
        /// </summary>
        public static System.Windows.Data.ListCollectionView view = null;
        public static System.Windows.Data.ListCollectionView view_login = null;
        /// <summary>
        /// Joins the trade password, the quote account ID and the quote password into one string,
        /// in that order. DoLogInOut splits stored passwords on it and builds the Login argument
        /// with it.
        /// </summary>
        public static string separator = @"\\|||//";
        /// <summary>
        /// Rows waiting for an automatic re-login. DisconnectAndConnect adds them, and
        /// UpdateDataStatus removes each one and calls DoLogInOut once it reaches Status 0.
        /// </summary>
        List<ConnectionData> list_disconnectAndConnect = new List<ConnectionData>();

        public ConnectionWindow()
        {
            // Must run first, because every later step touches controls that the XAML creates.
            InitializeComponent();

            self = this;
            // The view wraps the shared static collection. Rows added to it later show up in this
            // grid without being bound again.
            view_login = new System.Windows.Data.ListCollectionView(connDatas_login);

            // Sorts by Status descending, so Status 2 rows appear above Status 1 rows. BrokerName,
            // InventorName and InventorID then break ties in ascending order.
            view_login.SortDescriptions.Add(new System.ComponentModel.SortDescription("Status", System.ComponentModel.ListSortDirection.Descending));//首先排序連線狀態
            view_login.SortDescriptions.Add(new System.ComponentModel.SortDescription("BrokerName", System.ComponentModel.ListSortDirection.Ascending));
            view_login.SortDescriptions.Add(new System.ComponentModel.SortDescription("InventorName", System.ComponentModel.ListSortDirection.Ascending));
            view_login.SortDescriptions.Add(new System.ComponentModel.SortDescription("InventorID", System.ComponentModel.ListSortDirection.Ascending));
            dataGrid_login.ItemsSource = view_login;

            // Same four-key sort as the login grid, applied to the Status 0 rows.
            view = new System.Windows.Data.ListCollectionView(connDatas);
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Status", System.ComponentModel.ListSortDirection.Descending));//首先排序連線狀態
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("BrokerName", System.ComponentModel.ListSortDirection.Ascending));
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("InventorName", System.ComponentModel.ListSortDirection.Ascending));
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("InventorID", System.ComponentModel.ListSortDirection.Ascending));
            dataGrid.ItemsSource = view;

            // Closing is cancelled in its handler, and Loaded copies the icon again once the
            // window is shown.
            Closing += ConnectionWindow_Closing;
            this.Loaded += ConnectionWindow_Loaded;

            // The main window's icon is only available here if it has already loaded. Otherwise
            // the Loaded handler makes the same copy later.
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            // Called by hand so the close button and title bar are hooked up. A template part that
            // GetTemplateChild cannot find yet is simply skipped.
            OnApplyTemplate();

            string open_account_url = Func.GetAppGlobalPermanentData("OpenAccountUrl", "");
            string broker_list_url = Func.GetAppGlobalPermanentData("BrokerListUrl", "");

            // The add button is hidden only when both URL settings are empty. The later checks can
            // still change it, and the ShowOpenAccount setting is applied last.
            if (open_account_url == "" && broker_list_url == "")
            {
                btn_add.Visibility = System.Windows.Visibility.Collapsed;
            }
            
            // These two handlers keep at most one grid with a selected row.
            dataGrid_login.SelectionChanged += dataGrid_login_SelectionChanged;
            dataGrid.SelectionChanged += dataGrid_SelectionChanged;

            // OEM builds hide the add button unless the system name starts with AlgoMaster or
            // AlgoM2. A name starting with GALAXY shows it again.
            if ( (Common.version_type == Common.VersionType.EvviViaOEM && 
                !MainContent.TCSystemName.StartsWith("AlgoMaster") && !MainContent.TCSystemName.StartsWith("AlgoM2")))
            {
                btn_add.Visibility = System.Windows.Visibility.Collapsed;

                if (MainContent.TCSystemName.StartsWith("GALAXY"))
                {
                    btn_add.Visibility = System.Windows.Visibility.Visible;
                }
            }

            string ShowOpenAccount = Func.GetAppGlobalPermanentData("ShowOpenAccount", "");
            // This explicit setting overrides every earlier rule. For example, an OEM GALAXY build
            // that has ShowOpenAccount "0" still ends with the button collapsed.
            if (ShowOpenAccount == "1")
            {
                btn_add.Visibility = System.Windows.Visibility.Visible;
            }
            if (ShowOpenAccount == "0")
            {
                btn_add.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Ctrl+F toggles the filter bar; see ConnectionWindow_KeyDown.
            this.KeyDown += ConnectionWindow_KeyDown;

            if (MainContent.TCSystemName.StartsWith("DCN"))
            {
                // Column 5 is hidden in both grids by setting its width to zero and collapsing it.
                dataGrid.Columns[5].Width = new DataGridLength(0);
                dataGrid_login.Columns[5].Width = new DataGridLength(0);

                //修復讀取DAP相關設定報錯
                dataGrid.Columns[5].Visibility = Visibility.Collapsed;
                dataGrid_login.Columns[5].Visibility = Visibility.Collapsed;
            }

            // JALRELOR builds hide columns 4 and 5 in both grids and show text_msg.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
            {
                dataGrid.Columns[4].Width = new DataGridLength(0);
                dataGrid_login.Columns[4].Width = new DataGridLength(0);
                dataGrid.Columns[4].Visibility = Visibility.Collapsed;
                dataGrid_login.Columns[4].Visibility = Visibility.Collapsed;

                dataGrid.Columns[5].Width = new DataGridLength(0);
                dataGrid_login.Columns[5].Width = new DataGridLength(0);
                dataGrid.Columns[5].Visibility = Visibility.Collapsed;
                dataGrid_login.Columns[5].Visibility = Visibility.Collapsed;

                text_msg.Visibility = System.Windows.Visibility.Visible;
            }

            // Column 4 is hidden by three separate conditions: this one, the JALRELOR check and
            // the two TradeAccountShow settings. No code here shows it again.
            if (Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
            {
                dataGrid.Columns[4].Width = new DataGridLength(0);
                dataGrid_login.Columns[4].Width = new DataGridLength(0);
                dataGrid.Columns[4].Visibility = Visibility.Collapsed;
                dataGrid_login.Columns[4].Visibility = Visibility.Collapsed;
            }
            
            // Sets the login grid's margin for the rows that exist when the window is built.
            UpdateDataGridHeight();

            // Both settings default to "1". If either one has any other value, column 4 is hidden.
            string TradeAccountShowAutoLogin = Func.GetAppGlobalPermanentData("TradeAccountShowAutoLogin", "1");
            string TradeAccountShowRememberPwd = Func.GetAppGlobalPermanentData("TradeAccountShowRememberPwd", "1");
            if (TradeAccountShowAutoLogin != "1" || TradeAccountShowRememberPwd != "1")
            {
                dataGrid.Columns[4].Width = new DataGridLength(0);
                dataGrid_login.Columns[4].Width = new DataGridLength(0);
                dataGrid.Columns[4].Visibility = Visibility.Collapsed;
                dataGrid_login.Columns[4].Visibility = Visibility.Collapsed;
            }
        }
        

        /// <summary>
        /// Changes only the login grid's bottom margin: -4 when connDatas_login is empty and 0
        /// otherwise. UpdateDataStatus calls it after moving rows, but DeleteAccount does not.
        /// </summary>
        public void UpdateDataGridHeight()
        {
            try
            {
                if (connDatas_login.Count == 0)
                {
                    dataGrid_login.Margin = new Thickness(0, 0, 0, -4);
                }
                else
                {
                    dataGrid_login.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// e.Key only reports F, so the Ctrl state is read from the static Keyboard. Hiding the bar
        /// also clears the text, and textBox_filter_TextChanged then removes both filters.
        /// </summary>
        private void ConnectionWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (e.Key == Key.F)
                    {
                        if (stackPanel_filter.Visibility == Visibility.Visible)
                        {
                            stackPanel_filter.Visibility = Visibility.Collapsed;
                            textBox_filter.Text = "";
                        }
                        else
                        {
                            stackPanel_filter.Visibility = Visibility.Visible;
                            // Focus goes to the box so that typing filters right away.
                            textBox_filter.Focus();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Selecting a row here clears the login grid's selection. That grid's handler then sees
        /// SelectedItem as null and does nothing, so the two handlers never loop.
        /// </summary>
        void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (dataGrid.SelectedItem != null)
                {
                    dataGrid_login.SelectedIndex = -1;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of dataGrid_SelectionChanged, for selections made in the login grid.
        /// </summary>
        void dataGrid_login_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (dataGrid_login.SelectedItem != null)
                {
                    dataGrid.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks up PART_Close and PART_TITLEBAR in the window's template and attaches the close
        /// and drag handlers to whichever of them exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn_Close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_Close != null)
            {
                btn_Close.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bdr_Titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_Titlebar != null)
            {
                bdr_Titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        /// <summary>
        /// Hides the window instead of closing it, so `self` and both views stay usable. The main
        /// window is then activated.
        /// </summary>
        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();

            //重啟程式用
            System.Windows.Application.Current.MainWindow.Activate();
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left mouse button is no longer down. The catch logs that
                // case instead of letting it escape.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); //丟訊息
            }
        }

        /// <summary>
        /// Runs two passes over snapshots taken with ToList, so the collections can change inside
        /// the loops. The Contains checks skip rows that were already moved.
        /// </summary>
        public void UpdateDataStatus()
        {
            try
            {
                foreach (ConnectionData data in connDatas_login.ToList())
                {
                    // For example, suppose a login row drops to Status 0 and DisconnectAndConnect
                    // had queued it. It moves to connDatas, leaves the queue, and goes to
                    // DoLogInOut with empty passwords. Because its Status is 0, that call takes
                    // the login branch.
                    if(connDatas_login.Contains(data) && data.Status==0) //從介接中移到尚未連線
                    {
                        connDatas_login.Remove(data);
                        connDatas.Add(data);

                        if (list_disconnectAndConnect.Contains(data))
                        {
                            list_disconnectAndConnect.Remove(data);
                            Func.SystemLogger(LogStatus.SYSTEM, this, "[UpdateDataStatus] 斷線重連 DoLogInOut BrokerID=" + data.BrokerID + " SelectBrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID);
                            DoLogInOut(data, "", "");
                        }
                    }
                }

                // This pass runs after the first, so a row moved in the first pass has Status 0
                // and is never moved back. Rows with a Status other than 0, 1 or 2 stay where they
                // are.
                foreach (ConnectionData data in connDatas.ToList())
                {
                    if(connDatas.Contains(data) && (data.Status==1 || data.Status==2)) //從尚未連線移到介接中
                    {
                        connDatas.Remove(data);
                        connDatas_login.Add(data);
                    }
                }

                // Refreshes the margin, because either collection may have gained or lost rows.
                UpdateDataGridHeight();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Static, so other classes can call it. It goes through `self`, which the constructor must
        /// have set.
        /// </summary>
        public static void RefreshView()
        {
            try
            {
                // Each grid gets two CommitEdit calls: the first ends a cell edit and the second
                // ends the row edit. ListCollectionView.Refresh is refused while an edit is still
                // open.
                self.dataGrid_login.CommitEdit();
                self.dataGrid_login.CommitEdit();
                self.dataGrid.CommitEdit();
                self.dataGrid.CommitEdit();

                // Refresh applies the sort and filter again, so rows whose Status or names changed
                // move to their new places.
                if (view_login != null)
                    view_login.Refresh();

                if (view != null)
                    view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs each time the window loads, before the user can press any row button. It also
        /// copies the main window's icon if that window wasn't loaded during construction.
        /// </summary>
        void ConnectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainContent.ReadTradeAccountRememberPwd();
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
        }

        /// <summary>
        /// Also used by Window_KeyDown for Escape, which passes null arguments. That works because
        /// neither argument is read.
        /// </summary>
        private void image_close_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Cancelling the close keeps this instance alive. Any later Show reuses the same grids and
        /// the same static views.
        /// </summary>
        void ConnectionWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();

            //如果不取消關閉的請求，可能主視窗線程先結束時，這邊會報錯
            e.Cancel = true;
        }

        /// <summary>
        /// Connect and disconnect both end in DoLogInOut. That method chooses login or logout from
        /// data.Status alone; the row itself comes from the button's Tag.
        /// </summary>
        private void btn_connect_Click(object sender, RoutedEventArgs e) //只有未連線會有按鈕出現
        {
            try
            {
                ConnectionData data = (sender as Button).Tag as ConnectionData;
                if(data!=null)
                {
                    Func.SystemLogger(LogStatus.SYSTEM, this, "[btn_connect_Click] BrokerID=" + data.BrokerID + " SelectBrokerID = " + data.SelectBrokerID + " InventorID = " + data.InventorID);
                    DoLogInOut(data);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same path as btn_connect_Click; only the log tag differs.
        /// </summary>
        private void btn_disconnect_Click(object sender, RoutedEventArgs e) //只有連線會有按鈕出現
        {
            try
            {
                ConnectionData data = (sender as Button).Tag as ConnectionData;
                if (data != null)
                {
                    Func.SystemLogger(LogStatus.SYSTEM, this, "[btn_disconnect_Click] BrokerID=" + data.BrokerID + " SelectBrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID);
                    DoLogInOut(data);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Finds the first login row whose SelectBrokerID and InventorID match exactly, queues it
        /// once and logs it out. It does not fall back to BrokerID or split on commas. With no
        /// match, only the log line is written. The re-login happens later, in UpdateDataStatus.
        /// </summary>
        public void DisconnectAndConnect(string brokerid, string account)
        {
            Func.SystemLogger(LogStatus.SYSTEM, this, "[DisconnectAndConnect] 斷線重連 brokerid=" + brokerid + " account=" + account);
            try
            {
                foreach (ConnectionData data in connDatas_login.ToList())
                {
                    if (data.SelectBrokerID == brokerid && data.InventorID == account)
                    {
                        if(!list_disconnectAndConnect.Contains(data))
                        {
                            list_disconnectAndConnect.Add(data);
                        }

                        Func.SystemLogger(LogStatus.SYSTEM, this, "[DisconnectAndConnect] 斷線重連 Logout brokerid=" + data.SelectBrokerID + " account=" + data.InventorID);
                        MainContent.TradeAccountAPI.Logout(data.SelectBrokerID, data.InventorID);
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Works out the broker ID the same way the row handlers do, then branches on Status: 2
        /// logs out, 0 logs in and 1 does neither. All three end in the remember-password cleanup,
        /// unless the license limit returns early or an exception is caught.
        /// </summary>
        public void DoLogInOut(ConnectionData data, string CommunicationPassword = "", string DynamicPassword = "")
        {
            Func.SystemLogger(LogStatus.SYSTEM, this, "[DoLogInOut] BrokerID=" + data.BrokerID + " SelectBrokerID=" + data.SelectBrokerID + " InventorID =" + data.InventorID);
            try
            {
                string SelectBrokerID = data.SelectBrokerID;
                // Uses SelectBrokerID when it is set and falls back to BrokerID. For a list, it
                // keeps the first entry: "A,B" becomes "A". A leading comma gives IndexOf 0, so
                // ",B" is kept whole.
                if (string.IsNullOrEmpty(data.SelectBrokerID))
                {
                    SelectBrokerID = data.BrokerID;
                }
                if (SelectBrokerID.IndexOf(",") > 0)
                {
                    SelectBrokerID = SelectBrokerID.Split(',')[0];
                }

                // Status 2 rows are logged out. JALRELOR builds also switch off auto-login
                // afterwards, but only when it is currently on.
                if (data.Status == 2)
                {
                    MainContent.TradeAccountAPI.Logout(SelectBrokerID, data.InventorID);
                    Func.SystemLogger(LogStatus.SYSTEM, this, "TradeAccountAPI.Logout BrokerID=" + SelectBrokerID + " InventorID=" + data.InventorID);

                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        //JALRELOR 模擬單結版登出時，將"自動連線"關閉
                        int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(SelectBrokerID, data.InventorID);
                        Func.SystemLogger(LogStatus.SYSTEM, this, "GetAutoLogin BrokerID=" + SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + autoLogin);
                        if (autoLogin != 0)
                        {
                            MainContent.TradeAccountAPI.SetAutoLogin(SelectBrokerID, data.InventorID, 0);
                            Func.SystemLogger(LogStatus.SYSTEM, this, "SetAutoLogin BrokerID=" + SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 0);
                        }
                    }
                }
                else if (data.Status == 0)
                {
                    // In JALRELOR builds, accounts on an AlgoTradeSIM adapter are not counted
                    // toward the limit, which matches text_msg. An account missing from
                    // dict_broker_adapter counts as a real one. For example, with
                    // MainContent.tradecc = 3 and three non-simulation rows already in
                    // connDatas_login (including Status 1 rows), a fourth login is refused.
                    if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) &&
                        (!TradeAccount.dict_broker_adapter.ContainsKey(SelectBrokerID) || !TradeAccount.dict_broker_adapter[SelectBrokerID].StartsWith("AlgoTradeSIM")))
                    {
                        //JALRELOR 模擬單結版連線帳號數量 限制
                        int tradecc = 0;
                        // Counts every row in the login grid that is not on an AlgoTradeSIM
                        // adapter. The row being connected has Status 0, so it normally sits in
                        // connDatas and is not counted.
                        foreach (ConnectionData data2 in connDatas_login)
                        {
                            if (!TradeAccount.dict_broker_adapter.ContainsKey(data2.SelectBrokerID) || !TradeAccount.dict_broker_adapter[data2.SelectBrokerID].StartsWith("AlgoTradeSIM"))
                            {
                                tradecc++;
                            }
                        }
                        // Refuses the login once the licensed count is at or below the current
                        // count. The dialog is modal, and the return also skips the credential
                        // cleanup at the end.
                        if (MainContent.tradecc <= tradecc)
                        {
                            DialogWindow dialog = new DialogWindow(61, true, "", "", true);//你的授權數量已達上限
                            try
                            {
                                // The main window becomes the owner when it is loaded. If setting
                                // the owner throws, the dialog is centred on screen and shown in
                                // the taskbar with the app's login title.
                                if (Application.Current.MainWindow.IsLoaded)
                                {
                                    dialog.Owner = Application.Current.MainWindow;
                                }
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                dialog.ShowInTaskbar = true;
                                dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                            }
                            dialog.ShowDialog();

                            return;
                        }
                    }

                    // Each character of the row password goes through Common.DecryptChar, then
                    // memberAPI.IceEncode of its sbyte value. The pieces are joined with "|", so a
                    // three-character password gives "e1|e2|e3".
                    string modifiedPassword = "";
                    string modifiedPassword_Quote = "";
                    if (modifiedPassword == "xxxxxxxxxx" || modifiedPassword == "øøøøøøøøøø")
                    {
                        modifiedPassword = "";
                    }
                    if (modifiedPassword_Quote == "xxxxxxxxxx" || modifiedPassword_Quote == "øøøøøøøøøø")
                    {
                        modifiedPassword_Quote = "";
                    }

                    // A null or empty password, or either of the two fixed marker strings, is
                    // skipped. That leaves modifiedPassword empty so the stored-password lookup
                    // below can run. Convert.ToSByte throws for characters above 127, and the
                    // outer catch logs this and ends the call.
                    if (data.Password != null && data.Password != "" && data.Password != "xxxxxxxxxx" && data.Password != "øøøøøøøøøø")
                    {
                        string input = data.Password;
                        foreach (char c in input)
                        {
                            char ec = Common.DecryptChar(c);
                            if (modifiedPassword.Length > 0)
                                modifiedPassword += "|";
                            modifiedPassword += MainContent.memberAPI.IceEncode(Convert.ToSByte(ec));
                        }
                    }
                    // The quote password is encoded the same way, into its own "|"-joined string.
                    if (data.Password_Quote != null && data.Password_Quote != "" && data.Password_Quote != "xxxxxxxxxx" && data.Password_Quote != "øøøøøøøøøø")
                    {
                        string input = data.Password_Quote;
                        foreach (char c in input)
                        {
                            char ec = Common.DecryptChar(c);
                            if (modifiedPassword_Quote.Length > 0)
                                modifiedPassword_Quote += "|";
                            modifiedPassword_Quote += MainContent.memberAPI.IceEncode(Convert.ToSByte(ec));
                        }
                    }

                    // True only when the adapter mapped to this broker starts with AlgoTradeSIM. A
                    // broker missing from the map counts as false.
                    bool IsAlgoTradeSIM = false;
                    if (TradeAccount.dict_broker_adapter.ContainsKey(SelectBrokerID) && TradeAccount.dict_broker_adapter[SelectBrokerID].StartsWith("AlgoTradeSIM"))
                    {
                        IsAlgoTradeSIM = true;
                    }
                    // Falls back to the stored account password only when the row gave none, and
                    // only if the account is remembered, its broker ID starts with ALGO in any
                    // case, or it is on an AlgoTradeSIM adapter.
                    if (modifiedPassword == "")
                    {
                        if ( (MainContent.list_broker_acc_remember_pwd.Contains(SelectBrokerID + "-" + data.InventorID) || SelectBrokerID.ToUpper().StartsWith("ALGO")) || IsAlgoTradeSIM)
                        {
                            string AccountPassword = MainContent.TradeAccountAPI.GetAccountPassword(SelectBrokerID, data.InventorID);

                            // Reads a stored value in the form trade + separator + quote ID +
                            // separator + quote password. Missing parts become empty, and the
                            // trade part is trimmed. For example, "P" + separator + "Q1" gives
                            // trade "P", quote password "", and quote ID "Q1" if the row had none.
                            // The stored quote password always replaces the one encoded from the
                            // row.
                            if (AccountPassword.IndexOf(separator) >= 0)
                            {
                                string[] tmp = (AccountPassword.Split(new string[] { separator }, StringSplitOptions.None));
                                string InventorID_Quote = "";
                                string modifiedPassword_QuoteStored = "";
                                string modifiedPassword_Trade = tmp[0].Trim();
                                if (tmp.Length >= 2)
                                {
                                    InventorID_Quote = tmp[1];
                                }
                                if (tmp.Length >= 3)
                                {
                                    modifiedPassword_QuoteStored = tmp[2];
                                }

                                modifiedPassword = modifiedPassword_Trade;
                                modifiedPassword_Quote = modifiedPassword_QuoteStored;
                                if (data.InventorID_Quote == "")
                                {
                                    data.InventorID_Quote = InventorID_Quote;
                                }
                            }
                            else
                            {
                                // With no separator, the whole stored value is the trade password,
                                // and the quote password encoded from the row is kept.
                                modifiedPassword = AccountPassword;
                            }
                        }
                    }

                    // When a communication password is required and none was passed, the settings
                    // dialog with its login button always opens. This covers the connect button
                    // and the automatic re-login, because both pass "".
                    if (Common.EnableCommunicationPassword == "1" && string.IsNullOrEmpty(CommunicationPassword))
                    {
                        ConnectSettingWindow cw = new ConnectSettingWindow(data);
                        cw.Owner = this;
                        cw.btn_login.Visibility = System.Windows.Visibility.Visible;
                        cw.ShowDialog();

                        MainContent.GrayWindow(false);
                    }
                    else if (modifiedPassword == "" || (data.NeedQuotePwd == "1" && modifiedPassword_Quote == ""))
                    {
                        ConnectSettingWindow cw = new ConnectSettingWindow(data);
                        cw.Owner = this;
                        cw.btn_login.Visibility = System.Windows.Visibility.Visible;
                        cw.ShowDialog();

                        // GrayWindow(false) runs after the modal settings dialog closes.
                        MainContent.GrayWindow(false);
                    }
                    else
                    {
                        // These services are set before Login, so that Login can use the passed
                        // communication and dynamic passwords.
                        if (Common.EnableCommunicationPassword == "1")
                        {
                            MainContent.memberAPI.SetGeneralService("CommunicationPassword", CommunicationPassword);
                        }
                        if (Common.EnableDynamicPassword == "1")
                        {
                            MainContent.memberAPI.SetGeneralService("DynamicPassword", DynamicPassword);
                        }

                        // The value is saved on the row, so the next call's dialog check sees
                        // whether a quote password is needed. Login uses the plain trade password
                        // only when the value is "0" or empty.
                        string NeedQuotePwd = MainContent.TradeAccountAPI.GetPermission(SelectBrokerID, "NeedQuotePwd");
                        data.NeedQuotePwd = NeedQuotePwd;
                        if (data.NeedQuotePwd == "0" || data.NeedQuotePwd == "")
                        {
                            MainContent.TradeAccountAPI.Login(SelectBrokerID, data.InventorID, modifiedPassword, 0);
                            Func.SystemLogger(LogStatus.SYSTEM, this, "TradeAccountAPI.Login BrokerID=" + SelectBrokerID + " InventorID=" + data.InventorID);
                        }
                        else
                        {
                            // Packs the credentials in the same three-part separator form that
                            // stored passwords use.
                            string password = modifiedPassword + separator + data.InventorID_Quote + separator + modifiedPassword_Quote;
                            MainContent.TradeAccountAPI.Login(SelectBrokerID, data.InventorID, password, 0);
                            Func.SystemLogger(LogStatus.SYSTEM, this, "TradeAccountAPI.Login BrokerID=" + SelectBrokerID + " InventorID=" + data.InventorID + " InventorID_Quote=" + data.InventorID_Quote);
                        }

                        this.Activate();
                    }
                }

                // Rows that are not remembered lose their plain passwords and quote ID after every
                // path, including after a settings dialog closes. The key uses the resolved broker
                // ID, the same key checkBox_autoLogin_Click adds.
                if (!MainContent.list_broker_acc_remember_pwd.Contains(SelectBrokerID + "-" + data.InventorID))
                {
                    data.Password = "";
                    data.Password_Quote = "";
                    data.InventorID_Quote = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the account through memberAPI. The row stays in both
        /// collections here. The removal is published as a one-item JSON array, for example
        /// [{"BrokerID":"b","InventorID":"i","InventorName":"n","Status":0}].
        /// </summary>
        private void image_delete_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ConnectionData data = (sender as Image).Tag as ConnectionData;
                if (data != null)
                {
                    // Only an explicit true result deletes the account; a null result or false
                    // leaves it in place.
                    DialogWindow dialog = new DialogWindow(35, true, "", "", true);

                    dialog.Owner = this;
                    dialog.ShowDialog();
                    if (dialog.DialogResult != null && dialog.DialogResult == true)
                    {
                        MainContent.memberAPI.RemoveTradeAccount(data.BrokerID, data.InventorID);
                        Func.SystemLogger(LogStatus.SYSTEM, this, "memberAPI.RemoveTradeAccount BrokerID=" + data.BrokerID + " InvestorID=" + data.InventorID);

                        //publish
                        try
                        {
                            JArray jAry = new JArray();
                            JObject jObj = new JObject();
                            jObj["BrokerID"] = data.BrokerID;
                            jObj["InventorID"] = data.InventorID;
                            jObj["InventorName"] = data.InventorName;
                            jObj["Status"] = 0;
                            jAry.Add(jObj);

                            string send =jAry.ToString(Newtonsoft.Json.Formatting.None);
                            Func.SystemLogger(LogStatus.SYSTEM, this, "send topic App_TradeAccountUpdate " + 2 + " " + send);
                            // Sends the one-line JSON from ToString(Formatting.None) on the
                            // App_TradeAccountUpdate topic, with the value 2 that the log line
                            // also prints.
                            MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", 2, send, "");
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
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
        /// Opens the password-change dialog for the row. The broker ID is resolved the same way
        /// DoLogInOut does it.
        /// </summary>
        private void image_changePwd_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ConnectionData data = (sender as Image).Tag as ConnectionData;
                
                string SelectBrokerID = data.SelectBrokerID;
                if (string.IsNullOrEmpty(data.SelectBrokerID))
                {
                    SelectBrokerID = data.BrokerID;
                }
                if (SelectBrokerID.IndexOf(",") > 0)
                {
                    SelectBrokerID = SelectBrokerID.Split(',')[0];
                }

                if (data != null)
                {
                    DialogWindow_ChangePassword dialog = new DialogWindow_ChangePassword(0, false);
                    // The account label is BrokerName:SelectBrokerID-InventorID; for example,
                    // broker "X", ID "12" and account "7" give "X:12-7".
                    dialog.m_broker_account = data.BrokerName + ":" + SelectBrokerID + "-" + data.InventorID;
                    dialog.Title = Func.GetResource("SM.k147", "Change Trade Password").ToString();
                    dialog.Owner = this;
                    dialog.ShowInTaskbar = false;
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the same ConnectSettingWindow that DoLogInOut uses, but leaves its login button at
        /// the window's default visibility. Only DoLogInOut sets that button to Visible.
        /// </summary>
        private void image_setting_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ConnectionData data = (sender as Image).Tag as ConnectionData;
                if (data != null)
                {
                    ConnectSettingWindow cw = new ConnectSettingWindow(data);
                    cw.Owner = this;
                    cw.ShowDialog();
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The button itself may be hidden by the constructor's settings checks.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.OpenTradeAccount();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// The key uses the raw BrokerID, not the resolved SelectBrokerID. The list is kept free of
        /// duplicates. After each click, the whole list is written again, one key per line, to
        /// DontShowSettlementMsg.txt under AppUsersRootPath.
        /// </summary>
        private void checkBox_autoCheckSettlement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox check = sender as CheckBox;
                if (check.Tag != null)
                {
                    ConnectionData data = check.Tag as ConnectionData;
                    if (check.IsChecked == true)
                    {
                        data.AutoCheckSettlement = 1;
                        if (!MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                        {
                            MainContent.list_autoCheckSettlement_account.Add(data.BrokerID + "-" + data.InventorID);
                            Func.SystemLogger(LogStatus.SYSTEM, this, "[checkBox_autoCheckSettlement_Click] list_autoCheckSettlement_account Add " + data.BrokerID + "-" + data.InventorID);
                        }
                    }
                    else
                    {
                        data.AutoCheckSettlement = 0;
                        if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                        {
                            MainContent.list_autoCheckSettlement_account.Remove(data.BrokerID + "-" + data.InventorID);
                            Func.SystemLogger(LogStatus.SYSTEM, this, "[checkBox_autoCheckSettlement_Click] list_autoCheckSettlement_account Remove " + data.BrokerID + "-" + data.InventorID);
                        }
                    }
                    // This StreamWriter constructor overwrites the file, so it always holds the
                    // current list and nothing older.
                    StreamWriter sw = new StreamWriter(Prop.AppUsersRootPath + "DontShowSettlementMsg.txt"); //不顯示於下次結算時間提醒 (BrokerID-InvestorID)
                    foreach (string acc in MainContent.list_autoCheckSettlement_account)
                    {
                        sw.WriteLine(acc);
                    }
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ticking the box adds the account to the remember-password list, saves that list, and
        /// turns auto-login on. Unticking only turns auto-login off; the account stays remembered,
        /// so DoLogInOut can still use its stored password.
        /// </summary>
        private void checkBox_autoLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox check = sender as CheckBox;
                if (check.Tag != null)
                {
                    ConnectionData data = check.Tag as ConnectionData;
                    if (data != null)
                    {
                        string SelectBrokerID = data.SelectBrokerID;
                        if (string.IsNullOrEmpty(data.SelectBrokerID))
                        {
                            SelectBrokerID = data.BrokerID;
                        }
                        if (SelectBrokerID.IndexOf(",") > 0)
                        {
                            SelectBrokerID = SelectBrokerID.Split(',')[0];
                        }

                        if (check.IsChecked == true)
                        {
                            if (!MainContent.list_broker_acc_remember_pwd.Contains(SelectBrokerID + "-" + data.InventorID))
                            {
                                MainContent.list_broker_acc_remember_pwd.Add(SelectBrokerID + "-" + data.InventorID);
                                MainContent.SaveTradeAccountRememberPwd(); //一打勾，記錄下來
                            }

                            MainContent.TradeAccountAPI.SetAutoLogin(SelectBrokerID, data.InventorID, 1);
                            Func.SystemLogger(LogStatus.SYSTEM, this, "SetAutoLogin BrokerID=" + SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 1);
                        }
                        else
                        {
                            MainContent.TradeAccountAPI.SetAutoLogin(SelectBrokerID, data.InventorID, 0);
                            Func.SystemLogger(LogStatus.SYSTEM, this, "SetAutoLogin BrokerID=" + SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_quoteSource_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Escape hides the window through the same path as the close image.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                image_close_MouseLeftButtonUp(null, null);
            }
        }

        /// <summary>
        /// Empty text removes both filters, and any other text rebuilds them. Setting Filter
        /// refreshes the view, so the grids update at once.
        /// </summary>
        private void textBox_filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (textBox_filter.Text == "")
                {
                    view_login.Filter = null;
                    view.Filter = null;
                }
                else
                {
                    SetFilter();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Captures the lowercased text once, so later typing needs a new call. A row passes when
        /// its InventorID or InventorName contains the text, ignoring case: "ab" matches the name
        /// "LAB". Items that are not ConnectionData always pass.
        /// </summary>
        private void SetFilter()
        {
            // Only view is checked, but the constructor assigns both views together.
            if (view != null)
            {
                try
                {
                    var acc = textBox_filter.Text.ToLower();
                    view_login.Filter = delegate (object item)
                    {
                        if (acc == "")
                        {
                            return true;
                        }
                        ConnectionData connData = item as ConnectionData;
                        if (connData != null)
                        {
                            if (connData.InventorID.ToLower().Contains(acc) ||
                                connData.InventorName.ToLower().Contains(acc))
                            {
                                return true;
                            }
                            return false;
                        }
                        return true;
                    };

                    view.Filter = delegate (object item)
                    {
                        if (acc == "")
                        {
                            return true;
                        }
                        ConnectionData connData = item as ConnectionData;
                        if (connData != null)
                        {
                            if (connData.InventorID.ToLower().Contains(acc) ||
                                connData.InventorName.ToLower().Contains(acc))
                            {
                                return true;
                            }
                            return false;
                        }
                        return true;
                    };
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Clearing the text also runs textBox_filter_TextChanged, which removes both filters.
        /// </summary>
        private void btn_stop_filter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                stackPanel_filter.Visibility = Visibility.Collapsed;
                textBox_filter.Text = "";
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The dialog's owner is MainContent.connWin when set. Otherwise it is the main window, if
        /// that window is loaded and DoNotShowMainWindow is not "1". If neither holds, the dialog
        /// has no owner.
        /// </summary>
        private void image_reserveInfo_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ConnectionData data = (sender as Image).Tag as ConnectionData;
            ReserveInfoWindow w = new ReserveInfoWindow(data);
            if (MainContent.connWin != null)
            {
                w.Owner = MainContent.connWin;
            }
            else if (System.Windows.Application.Current.MainWindow.IsLoaded && MainContent.DoNotShowMainWindow != "1")
            {
                w.Owner = System.Windows.Application.Current.MainWindow;
            }
            w.ShowDialog();
        }

        /// <summary>
        /// Keyed by BrokerID, so each broker keeps only the last InventorID passed to
        /// DeleteAccount. It is public and static, and nothing in this class reads it.
        /// </summary>
        public static Dictionary<string, string> dict_delete_broker_account = new Dictionary<string, string>();
        /// <summary>
        /// Removes the first matching row from each collection. A row matches when its BrokerID
        /// contains the given one and its InventorID is equal. Because of the substring test, "12"
        /// also matches a row whose BrokerID is "123". The login grid's margin is not updated here.
        /// </summary>
        public void DeleteAccount(string BrokerID, string InventorID)
        {
            try
            {
                Func.SystemLogger(LogStatus.SYSTEM, this, "[DeleteAccount] BrokerID=" + BrokerID + " InventorID=" + InventorID);

                dict_delete_broker_account[BrokerID] = InventorID;

                foreach (ConnectionData acc in connDatas_login.Cast<ConnectionData>().ToList())
                {
                    if (acc.BrokerID.Contains(BrokerID) && acc.InventorID == InventorID)
                    {
                        connDatas_login.Remove(acc);
                        Func.SystemLogger(LogStatus.SYSTEM, this, "[DeleteAccount] 移除重複綁定(-11)的帳號 BrokerID=" + acc.BrokerID + " InventorID=" + acc.InventorID);
                        break;
                    }
                }
                
                foreach (ConnectionData acc in connDatas.Cast<ConnectionData>().ToList())
                {
                    if (acc.BrokerID.Contains(BrokerID) && acc.InventorID == InventorID)
                    {
                        connDatas.Remove(acc);
                        Func.SystemLogger(LogStatus.SYSTEM, this, "[DeleteAccount] 移除重複綁定(-11)的帳號 BrokerID=" + acc.BrokerID + " InventorID=" + acc.InventorID);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the row's LightStatus to 1. If QuoteAdvAPI exists, it sends a status command built
        /// from the broker group and the account. The raw SelectBrokerID is used, with no fallback
        /// and no comma split. For example, group "G1" and account "9" give
        /// "Service.StatusInfo,TradeErrorList|G1:9".
        /// </summary>
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null && btn.Tag != null)
            {
                ConnectionData data = btn.Tag as ConnectionData;
                if (data != null)
                {
                    data.LightStatus = 1;

                    #region Update QuoteAdv Top Right
                    if (MainContent.QuoteAdvAPI != null)
                    {
                        string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(data.SelectBrokerID);

                        //交易阻斷提示訊息 & 成交回報訊息 (燈號顯示 & 提示訊息(QuoteAdv Top Right))
                        string cmd_Info = "Service.StatusInfo,TradeErrorList|" + BrokerGroup + ":" + data.InventorID;
                        MainContent.QuoteAdvAPI.SetCustomGreeksSetting(cmd_Info);
                        Func.SystemLogger(LogStatus.SYSTEM, this, "[btn_back_Click] QuoteAdvAPI SetCustomGreeksSetting " + cmd_Info);
                    }
                    #endregion
                }
            }
        }
    }
}
