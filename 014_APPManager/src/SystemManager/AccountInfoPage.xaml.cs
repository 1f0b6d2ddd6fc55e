/*
 * Shows one trade account's details and lets the user log it in or out, choose among its broker
 * connections, and set remember-password, auto-connect and auto-check-settlement options. Other
 * code fills the public fields (brokerID, account, status and the names), then UpdateAccountInfo,
 * which the Loaded handler also calls, rebuilds the view on the dispatcher. Choosing a connection
 * fills select_brokerID, and that value keys the MainContent.TradeAccountAPI calls and the
 * remember-password entries. Option changes go into shared lists on MainContent and are saved
 * through MainContent or a text file. Typed password characters are stored in the box after
 * Common.EncryptChar, and DoLogInOut turns them back with Common.DecryptChar before encoding them
 * for Login.
 */
namespace APPManager.SystemManager
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Text.RegularExpressions;
    using global::System.Globalization;
    using global::System.Threading;
    using global::System.Collections.ObjectModel;
    using global::System.Windows;
    using global::System.Windows.Controls;
    using global::System.Windows.Data;
    using global::System.Windows.Documents;
    using global::System.Windows.Ink;
    using global::System.Windows.Input;
    using global::System.Windows.Media;
    using global::System.Windows.Media.Imaging;
    using global::System.Windows.Navigation;
    using global::System.Windows.Shapes;
    using I4Framework;
    
    public partial class AccountInfoPage : UserControl
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently created page.
        /// </summary>
        public static AccountInfoPage self;

        /// <summary>
        /// Compared with 2 (logged in: logout button and sub-account list), 1 (login in progress:
        /// every control disabled), and any other value (not logged in: password entry enabled).
        /// </summary>
        public int status;
        /// <summary>
        /// Only the value 1 makes UpdateAccountInfo show the settlement controls in the logged-in
        /// view.
        /// </summary>
        public int BrokerType;
        /// <summary>
        /// Filled from the Tag of the selected connection item. It is the broker argument of every
        /// TradeAccountAPI call here and the first half of the "broker-account" remember-password
        /// key.
        /// </summary>
        public string select_brokerID = "";
        /// <summary>
        /// May hold several broker IDs separated by commas, and each one becomes a connection item.
        /// The auto-check-settlement key is built from this whole value, not from select_brokerID.
        /// </summary>
        public string brokerID = "";
        public string brokerName = "";
        public string account = "";
        public string accountName = "";
        /// <summary>
        /// RestorePassword fills this with the trade part of the stored password. DoLogInOut
        /// replaces it with the encoded characters joined by "|" before calling Login.
        /// </summary>
        public string password = "";
        /// <summary>
        /// Set from the third part of a stored password that contains ConnectionWindow.separator,
        /// and cleared when the account is neither remembered nor set to auto-login.
        /// </summary>
        public string password_quote = "";
        public AccountListItem accountListItem = null;

        /// <summary>
        /// Bound to dataGrid_account in the constructor, so the Clear and Add calls in
        /// UpdateAccountInfo update the grid without rebinding. It is filled only when
        /// LoginWindowKey is neither "Algo" nor empty.
        /// </summary>
        public ObservableCollection<MarginAccountItem> marginAccountItems = new ObservableCollection<MarginAccountItem>();
        
        /// <summary>
        /// Read once in the constructor. "Algo" or empty selects the stackPanel sub-account list
        /// and the checkBox_autoCheck2, btn_settlement2 and btn_changePwd controls. Any other value
        /// selects the data grid and the other member of each pair.
        /// </summary>
        private string LoginWindowKey = "";

        /// <summary>
        /// Set to the argument of UpdateAccountInfo, and set to true when the user presses on the
        /// connection combo box.
        /// </summary>
        private Boolean m_updatePassword = true;

        #region 初始 & 離開
        public AccountInfoPage()
        {
            InitializeComponent();

            self = this;

            // The same three-way test appears in GoPreviousPage. Here it switches to the layout
            // without the group box, where the page shows its own title and back image and the
            // first grid row sizes to its content.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                this.groupBox.Visibility = Visibility.Collapsed;
                this.scrollViewer.Margin = new Thickness(0);
                this.text_title.Visibility = Visibility.Visible;
                this.image_back.Visibility = Visibility.Visible;
                this.btn_back.Margin = new Thickness(0, 12, 20, -10);
                this.grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
            }

            // Both settlement buttons share one handler, both change-password buttons share one,
            // and both auto-check boxes share one, so each pair acts on the same state.
            this.image_back.MouseLeftButtonUp += image_back_MouseLeftButtonUp;
            this.btn_back.Click += btn_back_Click;

            this.text_password.KeyDown += new KeyEventHandler(text_password_KeyDown);
            this.text_password.PasswordChanged += Text_password_PasswordChanged;

            this.btn_settlement.Click += this.btn_settlement_Click;
            this.btn_settlement2.Click += this.btn_settlement_Click;
            this.btn_login.Click += btn_login_Click;
            this.btn_logout.Click += btn_logout_Click;
            this.btn_changePwd.Click += btn_changePwd_Click;
            this.btn_changePwd2.Click += btn_changePwd_Click;
            this.checkBox_rememberPwd.Click += this.checkBox_rememberPwd_Click;
            this.checkBox_autoConnect.Click += this.checkBox_autoConnect_Click;
            this.comboBox_conn.SelectionChanged += comboBox_conn_SelectionChanged;
            this.comboBox_conn.MouseLeftButtonDown += comboBox_conn_MouseLeftButtonDown;
            this.comboBox_conn.PreviewMouseLeftButtonDown += comboBox_conn_PreviewMouseLeftButtonDown;
            this.checkBox_autoCheck.Click += this.checkBox_autoCheck_Click;
            this.checkBox_autoCheck2.Click += this.checkBox_autoCheck_Click;

            this.dataGrid_account.ItemsSource = this.marginAccountItems;

            // An empty default value is treated the same as "Algo", so the grid and its caption
            // are hidden in both cases.
            LoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey", "");
            if (LoginWindowKey == "Algo" || LoginWindowKey == "")
            {
                this.textBlock_accountList.Visibility = Visibility.Collapsed;
                this.dataGrid_account.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Passes every character of the current password through Common.EncryptChar and writes the
        /// result back. The handler unhooks itself first, because assigning Password raises
        /// PasswordChanged again and would re-enter this method. It hooks itself back on after the
        /// assignment.
        /// </summary>
        private void Text_password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                this.text_password.PasswordChanged -= Text_password_PasswordChanged;
                var text = this.text_password.Password;
                var newText = "";
                foreach (var c in text)
                    newText += Common.EncryptChar(c);
                this.text_password.Password = newText;
                // Assigning Password moves the caret, so this places it after the last character,
                // letting typing continue at the end.
                SetSelection(this.text_password, newText.Length, 0);
                newText = "";
                this.text_password.PasswordChanged += Text_password_PasswordChanged;

            }
            catch (Exception ex)
            {
                // If this handler throws before re-subscribing, the box stops transforming input
                // until the page is recreated.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// PasswordBox exposes no public Select method, so this invokes its non-public instance
        /// "Select" through reflection with (start, length). A length of 0 only places the caret. A
        /// missing method makes GetMethod return null, so Invoke throws, and the caller's catch
        /// logs it.
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {

            passwordBox.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        /// <summary>
        /// Greys the main window and opens the change-password dialog modally. Its account label is
        /// built as "brokerName:select_brokerID-account", for example "N:B1-123".
        /// </summary>
        private void btn_changePwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.GrayWindow(true);
                
                DialogWindow_ChangePassword item = new DialogWindow_ChangePassword(0, false);
                item.m_broker_account = this.brokerName + ":" + this.select_brokerID + "-" + this.account;
                item.Title = Func.GetResource("SM.k147", "Change Trade Password").ToString();
                item.ShowInTaskbar = false;
                item.ShowDialog();

                // The grey overlay is removed only when the dialog returns with DialogResult set.
                if (item.DialogResult.HasValue)
                {
                    MainContent.GrayWindow(false);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The preview handler runs in the tunnelling phase, before the combo box handles the press
        /// itself. Both handlers set the same flag.
        /// </summary>
        private void comboBox_conn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_updatePassword = true;
        }

        private void comboBox_conn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_updatePassword = true;
        }

        private void image_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }



        /// <summary>
        /// Treats the option as on if whichever of the two boxes is visible is checked. It then
        /// adds or removes the key "brokerID-account" in
        /// MainContent.list_autoCheckSettlement_account without duplicating it. UserControl_Loaded
        /// and UpdateAccountInfo check the same key to restore the boxes.
        /// </summary>
        private void checkBox_autoCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((this.checkBox_autoCheck.Visibility == Visibility.Visible
                    &&
                    this.checkBox_autoCheck.IsChecked == true)
                    ||
                    (this.checkBox_autoCheck2.Visibility == Visibility.Visible
                    &&
                    this.checkBox_autoCheck2.IsChecked == true))
                {
                    if (!MainContent.list_autoCheckSettlement_account.Contains(this.brokerID + "-" + account))
                    {
                        MainContent.list_autoCheckSettlement_account.Add(this.brokerID + "-" + account);
                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "[checkBox_autoCheck_Click] list_autoCheckSettlement_account Add " + this.brokerID + "-" + account });
                    }
                }
                else
                {
                    if (MainContent.list_autoCheckSettlement_account.Contains(this.brokerID + "-" + account))
                    {
                        MainContent.list_autoCheckSettlement_account.Remove(this.brokerID + "-" + account);
                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "[checkBox_autoCheck_Click] list_autoCheckSettlement_account Remove " + this.brokerID + "-" + account });
                    }
                }

                // StreamWriter with a path creates or overwrites the file, so it is rewritten from
                // the whole list with one key per line. An empty list leaves an empty file.
                var sw = new StreamWriter(Prop.AppUsersRootPath + "DontShowSettlementMsg.txt");
                foreach (var item in MainContent.list_autoCheckSettlement_account)
                    sw.WriteLine(item);
                sw.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Enter in the password box does the same as the login and logout buttons, and acts
        /// according to the current status.
        /// </summary>
        private void text_password_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                DoLogInOut();
            }
        }

        /// <summary>
        /// Runs when the user picks a connection, and also when UpdateAccountInfo clears the items
        /// and then sets SelectedIndex.
        /// </summary>
        private void comboBox_conn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the items gives index -1, which is ignored here.
                if (this.comboBox_conn.SelectedIndex >= 0)
                {
                    ComboBoxItem combox = this.comboBox_conn.SelectedItem as ComboBoxItem;
                    this.select_brokerID = combox.Tag.ToString();

                    var isAlgoBroker = false;
                    // A broker counts as algorithmic when its ID starts with "ALGO" in any case,
                    // or when its adapter name starts with "AlgoTradeSIM". For such brokers the
                    // password row and the remember box are hidden.
                    if (TradeAccount.dict_broker_adapter.ContainsKey(select_brokerID) && TradeAccount.dict_broker_adapter[select_brokerID].StartsWith("AlgoTradeSIM"))
                    {
                        isAlgoBroker = true;
                    }
                    if (this.select_brokerID.ToUpper().StartsWith("ALGO") || isAlgoBroker == true)
                    {
                        this.checkBox_rememberPwd.Visibility = Visibility.Collapsed;
                        this.border_password.Visibility = Visibility.Collapsed;
                        this.line_loginout.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.checkBox_rememberPwd.Visibility = Visibility.Visible;
                        this.border_password.Visibility = Visibility.Visible;
                        this.line_loginout.Visibility = Visibility.Visible;
                    }

                    // RestorePassword reads checkBox_rememberPwd.Visibility, so the visibility
                    // must be set above before it runs.
                    this.RestoreIsAutoConnect();

                    this.RestorePassword();

                    // If no password could be restored, the password row is shown again even for
                    // an algorithmic broker, so one can be typed.
                    if (this.text_password.Password == "")
                    {
                        this.border_password.Visibility = Visibility.Visible;
                        this.line_loginout.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

                      
        /// <summary>
        /// Checking auto-connect forces remember-password on. It adds the "broker-account" key and
        /// saves it, then enables auto-login. Unchecking only disables auto-login and leaves
        /// remember-password as it is.
        /// </summary>
        private void checkBox_autoConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.checkBox_autoConnect.IsChecked == true)
                {
                    // The stored password is reset first when the account is not logged in (status
                    // 0) and was not being remembered.
                    if (this.status == 0 && this.checkBox_rememberPwd.IsChecked == false)
                    {
                        MainContent.TradeAccountAPI.ResetAccountPassword(this.select_brokerID, this.account);
                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "ResetAccountPassword BrokerID=" + this.select_brokerID + " InventorID=" + this.account });
                    }
                    // Setting IsChecked in code does not raise Click, so
                    // checkBox_rememberPwd_Click does not run from here.
                    this.checkBox_rememberPwd.IsChecked = true;

                    if (!MainContent.list_broker_acc_remember_pwd.Contains(this.select_brokerID + "-" + this.account))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(this.select_brokerID + "-" + this.account);
                        MainContent.SaveTradeAccountRememberPwd();
                    }

                    MainContent.TradeAccountAPI.SetAutoLogin(this.select_brokerID, this.account, 1);
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "SetAutoLogin BrokerID=" + this.select_brokerID + " InventorID=" + this.account + " AutoLogin=" + 1});

                }
                else
                {
                    MainContent.TradeAccountAPI.SetAutoLogin(this.select_brokerID, this.account, 0);
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "SetAutoLogin BrokerID=" + this.select_brokerID + " InventorID=" + this.account + " AutoLogin=" + 0 });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Only unchecking does work here. It removes and saves the remember key, clears
        /// auto-connect on screen and through SetAutoLogin(0), and resets the stored password.
        /// Checking the box takes effect at the next login, in DoLogInOut.
        /// </summary>
        private void checkBox_rememberPwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "[checkBox_rememberPwd_Click] IsChecked=" + this.checkBox_rememberPwd.IsChecked });
                if (this.checkBox_rememberPwd.IsChecked != true)
                {
                    if (MainContent.list_broker_acc_remember_pwd.Contains(this.select_brokerID + "-" + this.account))
                    {
                        MainContent.list_broker_acc_remember_pwd.Remove(this.select_brokerID + "-" + this.account);
                        MainContent.SaveTradeAccountRememberPwd();
                    }

                    this.checkBox_autoConnect.IsChecked = false;
                    MainContent.TradeAccountAPI.SetAutoLogin(this.select_brokerID, this.account, 0);
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "SetAutoLogin BrokerID=" + this.select_brokerID + " InventorID=" + this.account + " AutoLogin=" + 0 });
                    MainContent.TradeAccountAPI.ResetAccountPassword(this.select_brokerID, this.account);
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "ResetAccountPassword BrokerID=" + this.select_brokerID + " InventorID=" + this.account });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }

        void btn_login_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }

        /// <summary>
        /// Adds the "select_brokerID-account" key to list_do_not_show_margin_center_url once, then
        /// asks the main window to show the settlement window for that same key.
        /// </summary>
        void btn_settlement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sendTokenBrokerAccount = this.select_brokerID + "-" + this.account;
                if (!MainContent.list_do_not_show_margin_center_url.Contains(sendTokenBrokerAccount))
                {
                    MainContent.list_do_not_show_margin_center_url.Add(sendTokenBrokerAccount);
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "list_do_not_show_margin_center_url add " + sendTokenBrokerAccount });
                }

                MainContent.self.ShowSettlementWindow(sendTokenBrokerAccount);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Clears accountListItem and puts MainContent.page3 into the hosting content. In the
        /// layouts chosen in the constructor the host is SystemSettingPage.self, otherwise it is
        /// MainContent.self.
        /// </summary>
        private void GoPreviousPage()
        {
            try
            {
                this.accountListItem = null;

                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = MainContent.page3;
                }
                else
                {
                    MainContent.self.Context.Content = MainContent.page3;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            GoPreviousPage();
        }

        #endregion


        #region 帳號資訊 & 登入登出
        /// <summary>
        /// For NewAppManager "2" or postfix "4", the page hides its own back button and enables the
        /// main window's back button instead.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    this.btn_back.Visibility = Visibility.Collapsed;
                    MainContent.self.EnableBackButton(true);

                }

                // All four settlement controls start hidden, and UpdateAccountInfo shows only the
                // pair that applies to a logged-in account.
                this.checkBox_autoCheck.Visibility = Visibility.Collapsed;
                this.btn_settlement.Visibility = Visibility.Collapsed;
                this.checkBox_autoCheck2.Visibility = Visibility.Collapsed;
                this.btn_settlement2.Visibility = Visibility.Collapsed;
                // The remember-password list is loaded before UpdateAccountInfo, because the
                // queued refresh, through RestorePassword, consults it.
                MainContent.ReadTradeAccountRememberPwd();
                UpdateAccountInfo();
                // UpdateAccountInfo only queues its work, so this runs before the refresh. The
                // refresh sets these boxes again from the same key.
                if (MainContent.list_autoCheckSettlement_account.Contains(this.brokerID + "-" + account))
                {
                    this.checkBox_autoCheck.IsChecked = true;
                    this.checkBox_autoCheck2.IsChecked = true;
                }
                else
                {
                    this.checkBox_autoCheck.IsChecked = false;
                    this.checkBox_autoCheck2.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// Queues the refresh on the page's dispatcher at Normal priority, so it can be called from
        /// other threads. It returns before the UI changes. The refresh rebuilds the header, the
        /// connection list, the sub-account list and every button state from the current fields.
        /// </summary>
        public void UpdateAccountInfo(Boolean updatePassword = false)
        {
            this.m_updatePassword = updatePassword;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {

                    this.btn_changePwd.Visibility = Visibility.Collapsed;
                    this.btn_changePwd2.Visibility = Visibility.Collapsed;
                    // For example "Accounts > Alice（Broker）", where the first part is the text of
                    // the main window's btn5.
                    this.groupBox.Header = MainContent.self.btn5.Content.ToString() + " > " + this.accountName + "（" + this.brokerName + "）";
                    this.text_title.Text = this.groupBox.Header.ToString();
                    this.text_account.Text = this.accountName;
                    if(this.status == 1)
                    {
                        this.btn_login.Content = Func.GetResource("SM.k123", "Loging in");
                    }
                    else
                    {
                        this.btn_login.Content = Func.GetResource("SM.k110", "Log in");
                    }
                    

                    // "B1,B2" gives two items and shows the connection row. A single ID hides the
                    // row but still becomes the only item. An empty brokerID gives one empty item.
                    String[] brokerIDAry = this.brokerID.Split(',');
                    if (brokerIDAry.Length > 1)
                    {
                        this.grid_conn.Visibility = Visibility.Visible;
                        this.border_conn.Visibility = Visibility.Visible;
                        this.line_conn.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.grid_conn.Visibility = Visibility.Collapsed;
                        this.border_conn.Visibility = Visibility.Collapsed;
                        this.line_conn.Visibility = Visibility.Collapsed;
                    }
                    // Clearing drops the selection and raises SelectionChanged with index -1.
                    // Setting SelectedIndex below raises it again, so auto-connect and the
                    // password are restored for the chosen broker.
                    this.comboBox_conn.Items.Clear();
                    int select_index = -1;
                    // An item is marked for selection when it equals select_brokerID, or, failing
                    // that, when it equals the account's last used broker in dict_last_acc_broker.
                    // The index keeps the last position that passed either test. If none did, item
                    // 0 is selected.
                    for (int i = 0; i < brokerIDAry.Length; i++)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        if (TradeAccount.dict_broker_name.ContainsKey(brokerIDAry[i]))
                        {
                            item.Content = TradeAccount.dict_broker_name[brokerIDAry[i]];
                        }
                        else
                        {
                            item.Content = brokerIDAry[i];
                        }
                        item.Tag = brokerIDAry[i];
                        if (this.select_brokerID != "" && this.select_brokerID == brokerIDAry[i])
                        {
                            select_index = i;
                        }
                        else
                        {
                            string lastBrokerAccount;                            
                            if (TradeAccount.dict_last_acc_broker.TryGetValue(this.account, out lastBrokerAccount))
                            {
                                if (lastBrokerAccount != "" && lastBrokerAccount == brokerIDAry[i])
                                {
                                    select_index = i;
                                }
                            }

                        }
                        this.comboBox_conn.Items.Add(item);
                    }
                    if (this.comboBox_conn.Items.Count > 0)
                    {
                        if (select_index >= 0)
                        {
                            this.comboBox_conn.SelectedIndex = select_index;
                        }
                        else
                        {
                            this.comboBox_conn.SelectedIndex = 0;
                        }
                    }

                    // Both sub-account views are emptied on every refresh, so an account that is
                    // not logged in shows no list.
                    this.marginAccountItems.Clear();
                    this.stackPanel.Children.Clear();
                    this.scrollViewer_accountList.Visibility = Visibility.Collapsed;

                    // Logged in. The password box, the login button and the remember box are
                    // disabled, and only logout stays active.
                    if (this.status == 2)
                    {
                        this.btn_login.Visibility = Visibility.Collapsed;
                        this.btn_logout.Visibility = Visibility.Visible;
                        this.text_password.Password = this.password;
                        this.text_password.IsEnabled = false;
                        this.btn_login.IsEnabled = false;
                        this.btn_logout.IsEnabled = true;
                        this.checkBox_rememberPwd.IsEnabled = false;

                        // The sub-account table is keyed by "broker,account" with a comma, unlike
                        // the dash used in the option lists. Each entry is a comma-separated
                        // string, and fields 0 to 3 (account, name, type, status) are read.
                        if (TradeAccount.hash_trade_account.ContainsKey(this.select_brokerID + "," + this.account))
                        {
                            List<String> list = (List<String>)TradeAccount.hash_trade_account[this.select_brokerID + "," + this.account];
                            for (int j = 0; j < list.Count; j++)
                            {
                                String[] subArray = list[j].Split(',');

                                if (LoginWindowKey != "Algo" && LoginWindowKey != "")
                                {
                                    // The "DGG_" prefix is removed from the account ID before it
                                    // is shown in the grid.
                                    this.marginAccountItems.Add(new MarginAccountItem(subArray[0].Replace("DGG_", ""), subArray[1], subArray[2], subArray[3]));
                                }
                                else
                                {
                                    TradeAccountSubAccountItem accountItem = new TradeAccountSubAccountItem();
                                    accountItem.account = subArray[0];
                                    accountItem.accountName = subArray[1];
                                    accountItem.accountType = subArray[2];
                                    accountItem.status = subArray[3];
                                    // Status "2" and "1" get their own localized texts, and any
                                    // other value is shown as not logged in.
                                    if (accountItem.status == "2")
                                    {
                                        accountItem.text_status.Text = Func.GetResource("SM.k143", "Logged in").ToString();
                                    }
                                    else if (accountItem.status == "1")
                                    {
                                        accountItem.text_status.Text = Func.GetResource("SM.k145", "Logging in").ToString();
                                    }
                                    else
                                    {
                                        accountItem.text_status.Text = Func.GetResource("SM.k144", "Not Logged in").ToString();
                                    }
                                    // For a type such as "SF": the regex appends "/" after each
                                    // character ("S/F/"), Substring drops the last "/" ("S/F"),
                                    // and the replacements give "Stock/Future". An empty type
                                    // makes Substring receive length -1 and throw. The outer catch
                                    // logs that, and the rest of the refresh is skipped.
                                    String tmpType = Regex.Replace(accountItem.accountType, ".{1}", "$0/").Trim();
                                    tmpType = tmpType.Substring(0, tmpType.Length - 1);
                                    tmpType = tmpType.Replace("S", Func.GetResource("SM.k118.S", "Stock").ToString());
                                    tmpType = tmpType.Replace("F", Func.GetResource("SM.k118.F", "Future").ToString());
                                    tmpType = tmpType.Replace("O", Func.GetResource("SM.k118.O", "Option").ToString());
                                    accountItem.text_type.Text = tmpType;
                                    this.stackPanel.Children.Add(accountItem);
                                }
                            }
                            // The scroll viewer appears only when sub-account rows were added. In
                            // grid mode the panel stays empty, so the viewer stays collapsed.
                            if (this.stackPanel.Children.Count > 0)
                            {
                                this.scrollViewer_accountList.Visibility = Visibility.Visible;
                            }
                        }

                        // Settlement controls belong to broker type 1 only. In grid mode the
                        // auto-check box also needs the common property ShowAutoCheckSettlement
                        // set to "1", while the settlement button itself is always shown.
                        if (this.BrokerType == 1)
                        {
                            if (LoginWindowKey != "Algo" && LoginWindowKey != "")
                            {
                                if (Func.GetAppCommonProperty("ShowAutoCheckSettlement", "0").ToString() == "1")
                                {
                                    this.checkBox_autoCheck.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    this.checkBox_autoCheck.Visibility = Visibility.Collapsed;
                                }
                                this.btn_settlement.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.checkBox_autoCheck2.Visibility = Visibility.Visible;
                                this.btn_settlement2.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            this.checkBox_autoCheck.Visibility = Visibility.Collapsed;
                            this.btn_settlement.Visibility = Visibility.Collapsed;
                            this.checkBox_autoCheck2.Visibility = Visibility.Collapsed;
                            this.btn_settlement2.Visibility = Visibility.Collapsed;
                        }
                        // Changing the password is offered only when dict_broker_canChangePwd has
                        // 1 for the selected broker. Which of the two buttons appears depends on
                        // LoginWindowKey.
                        if (TradeAccount.dict_broker_canChangePwd.ContainsKey(this.select_brokerID) && TradeAccount.dict_broker_canChangePwd[this.select_brokerID] == 1)
                        {
                            if (LoginWindowKey != "Algo" && LoginWindowKey != "")
                            {
                                this.btn_changePwd2.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.btn_changePwd.Visibility = Visibility.Visible;
                            }
                        }

                    }
                    else if (this.status == 1)
                    {
                        this.btn_login.Visibility = Visibility.Visible;
                        this.btn_logout.Visibility = Visibility.Collapsed;
                        this.btn_settlement.Visibility = Visibility.Collapsed;
                        this.btn_settlement2.Visibility = Visibility.Collapsed;
                        this.text_password.IsEnabled = false;
                        this.btn_login.IsEnabled = false;
                        this.btn_logout.IsEnabled = false;
                        this.checkBox_rememberPwd.IsEnabled = false;
                        this.btn_login.Content = Func.GetResource("SM.k123", "Logining");
                    }
                    else
                    {
                        this.btn_login.Visibility = Visibility.Visible;
                        this.btn_logout.Visibility = Visibility.Collapsed;
                        this.btn_settlement.Visibility = Visibility.Collapsed;
                        this.btn_settlement2.Visibility = Visibility.Collapsed;
                        this.RestorePassword();
                        this.text_password.IsEnabled = true;
                        this.btn_login.IsEnabled = true;
                        this.btn_logout.IsEnabled = false;
                        this.checkBox_rememberPwd.IsEnabled = true;
                    }
                    // Only the not-logged-in branch leaves the login button enabled here.
                    // GetAccountStatus 1 keeps login possible. 0 labels the button "Not reviewed",
                    // 2 labels it "Suspended", and any other value just disables the controls.
                    if (this.btn_login.IsEnabled == true)
                    {
                        int accountStatus = MainContent.TradeAccountAPI.GetAccountStatus(this.select_brokerID, this.account);
                        if (accountStatus == 1)
                        {
                            this.btn_login.IsEnabled = true;
                            this.btn_logout.IsEnabled = true;
                            this.checkBox_rememberPwd.IsEnabled = true;
                            this.btn_login.Content = Func.GetResource("SM.k110", "Login").ToString();
                        }
                        else
                        {
                            this.btn_login.IsEnabled = false;
                            this.btn_logout.IsEnabled = false;
                            this.checkBox_rememberPwd.IsEnabled = false;
                            if (accountStatus == 0)
                            {
                                this.btn_login.Content = Func.GetResource("SM.k152", "Not reviewed").ToString();
                            }
                            else if (accountStatus == 2)
                            {
                                this.btn_login.Content = Func.GetResource("SM.k153", "Suspended").ToString();
                            }
                        }
                    }
                    // Uses the same "brokerID-account" key as checkBox_autoCheck_Click.
                    if (MainContent.list_autoCheckSettlement_account.Contains(this.brokerID + "-" + account))
                    {
                        this.checkBox_autoCheck.IsChecked = true;
                        this.checkBox_autoCheck2.IsChecked = true;
                    }
                    else
                    {
                        this.checkBox_autoCheck.IsChecked = false;
                        this.checkBox_autoCheck2.IsChecked = false;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// The auto-connect box mirrors whether TradeAccountAPI reports auto-login 1 for the
        /// selected broker and account.
        /// </summary>
        private void RestoreIsAutoConnect()
        {
            try
            {
                if (MainContent.TradeAccountAPI.GetAutoLogin(this.select_brokerID, this.account) == 1)
                {
                    this.checkBox_autoConnect.IsChecked = true;
                }
                else
                {
                    this.checkBox_autoConnect.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Reads the stored password for the selected broker and account. If it contains
        /// ConnectionWindow.separator, part 0 (trimmed) becomes password and part 2, when present,
        /// becomes password_quote. For example "t&lt;sep&gt;o&lt;sep&gt;q" gives "t" and "q".
        /// Without the separator the whole string becomes password. An empty result leaves both
        /// fields as they were.
        /// </summary>
        private void RestorePassword()
        {
            try
            {
                String stringTemp = MainContent.TradeAccountAPI.GetAccountPassword(this.select_brokerID, this.account);
                if (stringTemp == "")
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "GetAccountPassword(" + this.select_brokerID + "," + this.account + ") password is empty" });
                }
                else
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new String[] { "GetAccountPassword(" + this.select_brokerID + "," + this.account + ") OK" });
                }
                if (stringTemp != "")
                {
                    if (stringTemp.IndexOf(ConnectionWindow.separator) >= 0)
                    {
                        String[] sArray = stringTemp.Split(new string[] { ConnectionWindow.separator }, StringSplitOptions.None);
                        String trade_pwd = "";
                        String order_pwd = "";
                        String quote_pwd = "";
                        trade_pwd = sArray[0].Trim();
                        if (sArray.Length > 1)
                        {
                            order_pwd = sArray[1];
                        }
                        if (sArray.Length > 2)
                        {
                            quote_pwd = sArray[2];
                        }
                        this.password = trade_pwd;
                        this.password_quote = quote_pwd;
                    }
                    else
                    {
                        this.password = stringTemp;
                    }
                }

                // A hidden remember box (algorithmic broker) means the restored password itself is
                // put into the box. Note that assigning Password passes through
                // Text_password_PasswordChanged.
                if (this.checkBox_rememberPwd.Visibility != Visibility.Visible)
                {
                    if (this.password != "")
                    {
                        text_password.Password = this.password;
                    }
                }
                else
                {
                    // A remembered account gets a fixed ten-character mask instead of the
                    // password. DoLogInOut recognises that mask and keeps the restored password
                    // field.
                    if (MainContent.list_broker_acc_remember_pwd.Contains(this.select_brokerID + "-" + this.account))
                    {
                        this.checkBox_rememberPwd.IsChecked = true;
                        if (this.password != "")
                        {
                            this.text_password.Password = "xxxxxxxxxx";
                        }
                    }
                    else
                    {
                        // An account with auto-login on is treated as remembered even when its key
                        // is missing from the list. The key is then added and saved.
                        if (MainContent.TradeAccountAPI.GetAutoLogin(this.select_brokerID, this.account) == 1)
                        {
                            this.checkBox_rememberPwd.IsChecked = true;
                            if (this.password != "")
                            {
                                this.text_password.Password = "xxxxxxxxxx";
                            }
                            MainContent.list_broker_acc_remember_pwd.Add(this.select_brokerID + "-" + this.account);
                            MainContent.SaveTradeAccountRememberPwd();
                        }
                        else
                        {
                            // An account that is neither remembered nor auto-login has its box and
                            // both password fields cleared, so a new password must be typed.
                            this.checkBox_rememberPwd.IsChecked = false;
                            this.text_password.Password = "";
                            this.password = "";
                            this.password_quote = "";
                        }
                    }
                }
                // A logged-in account always shows the mask, whatever the branch above did.
                if (this.status == 2)
                {
                    text_password.Password = "xxxxxxxxxx";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// When logged in (status 2), this logs out and returns to the previous page. Otherwise it
        /// builds the login password, asks for one if none is available, starts the login, and
        /// syncs the remember-password list with the checkbox.
        /// </summary>
        private void DoLogInOut()
        {
            try
            {
                if (this.status == 2)
                {   //登出   
                    MainContent.TradeAccountAPI.Logout(this.select_brokerID, this.account);
                    // Passing nulls is fine because btn_back_Click only calls GoPreviousPage.
                    btn_back_Click(null, null);
                }
                else
                {   //登入
                    // The box is read only when it holds something other than the two fixed
                    // ten-character strings it checks for. Otherwise password keeps the value
                    // restored by RestorePassword.
                    if (text_password.Password != null && text_password.Password != "" && text_password.Password != "xxxxxxxxxx" && text_password.Password != "øøøøøøøøøø")
                    {
                        var chString = text_password.Password;
                        password = "";
                        // Each character is turned back with Common.DecryptChar, converted to a
                        // signed byte, encoded by memberAPI.IceEncode, and joined with "|". Three
                        // characters give "e1|e2|e3".
                        foreach (var ch in chString)
                        {
                            var t = Common.DecryptChar(ch);
                            if (password.Length > 0)
                                password += "|";

                            password += MainContent.memberAPI.IceEncode(Convert.ToSByte(t));
                        }
                    }

                    // With nothing typed and nothing restored, a message dialog asks for a
                    // password and the login is not attempted. It is centred on the screen instead
                    // of the owner when MainWindowPostfix is "4".
                    if (password == "")
                    {
                        DialogWindow window = new DialogWindow(DialogWindow.WindowType.Three, true, "", "", true);
                        window.text3.Text = Func.GetResource("APPM.k970", "Please enter password").ToString();
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            window.Owner = Application.Current.MainWindow;
                        }
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        window.ShowDialog();
                        MainContent.GrayWindow(false);
                        return;
                    }
                    // Entry is disabled while the login is pending. This method does not re-enable
                    // it.
                    this.btn_login.IsEnabled = false;
                    this.text_password.IsEnabled = false;

                    // The last Login argument is 1 only for the TW version type, and 0 otherwise.
                    int r = 0;
                    if (Common.version_type == Common.VersionType.TW)
                    {
                        r = 1;
                    }

                    MainContent.TradeAccountAPI.Login(this.select_brokerID, this.account, this.password, r);

                    // The remember list follows the checkbox at login time. The key is added or
                    // removed only when that changes the list, and only then saved.
                    if (this.checkBox_rememberPwd.IsChecked == true)
                    {
                        if (!MainContent.list_broker_acc_remember_pwd.Contains(this.select_brokerID + "-" + this.account))
                        {
                            MainContent.list_broker_acc_remember_pwd.Add(this.select_brokerID + "-" + this.account);
                            MainContent.SaveTradeAccountRememberPwd();
                        }
                    }
                    else
                    {
                        if (MainContent.list_broker_acc_remember_pwd.Contains(this.select_brokerID + "-" + this.account))
                        {
                            MainContent.list_broker_acc_remember_pwd.Remove(this.select_brokerID + "-" + this.account);
                            MainContent.SaveTradeAccountRememberPwd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A click on the panel returns to the previous page, like the back button.
        /// </summary>
        private void StackPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }
        #endregion
    }
}
