/*
 * Drives a dialog that binds a trading account to a broker. The constructor applies the theme and
 * registers for the "BindingTradeAccountResult" message, and Loaded fills the broker combo box
 * from two lists the caller supplies. The login button, Return in either text box, or the popup
 * keyboard's return key all check the input, reject duplicate accounts and call AddTradeAccount.
 * The outcome arrives later in OnFrameworkMessageEx as an integer code, which shows a result
 * dialog, re-shows border_login, or closes this window once that dialog closes.
 * TradeAccountLoginData is the DataContext and keeps each watermark's visibility in step with
 * whether its text property is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using I4Framework;
using PopupKeyboard;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountLoginWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountLoginWindow : Window
    {
        /// <summary>
        /// Set as the DataContext in the constructor, so XAML bindings read and write this
        /// instance.
        /// </summary>
        public TradeAccountLoginData loginData = new TradeAccountLoginData();
        /// <summary>
        /// Each login attempt creates a new timer here. Its Tick handler stops the timer and sets
        /// it back to null after the first firing.
        /// </summary>
        System.Windows.Threading.DispatcherTimer showCancelTimer;
        public List<string> list_permission = new List<string>();
        /// <summary>
        /// list_brokerID and list_brokerName are parallel lists. Loaded pairs entry i of each into
        /// one combo item, so the caller must fill both before the window loads, and
        /// list_brokerName must be at least as long as list_brokerID.
        /// </summary>
        public List<string> list_brokerID = new List<string>();
        public List<string> list_brokerName = new List<string>();

        public TradeAccountLoginWindow()
        {
            InitializeComponent();

            // Must follow InitializeComponent so the bindings declared in XAML resolve against
            // loginData.
            this.DataContext = loginData;

            this.Loaded += TradeAccountLoginWindow_Loaded;
            this.Closed += TradeAccountLoginWindow_Closed;
            textBox_account.GotKeyboardFocus += textBox_account_GotKeyboardFocus;
            textBox_pwd.GotKeyboardFocus += textBox_pwd_GotKeyboardFocus;
            textBox_account.KeyDown += textBox_account_KeyDown;
            textBox_pwd.KeyDown += textBox_pwd_KeyDown;
            btn_login.Click += btn_login_Click;
            btn_cancel.Click += btn_cancel_Click;

            // The owner's icon is copied only when the main window has already loaded.
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            // This registration must be undone with UnRegisterMessage. The Closed handler,
            // btn_close_Click and win_Closed each do that.
            Func.RegisterMessage(this, "BindingTradeAccountResult", false);

            // The dark theme swaps the window style and recolours the two watermarks and the
            // separator line with fixed hex colours.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
                watermark_id.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                watermark_pwd.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as Brush;
            }

            // Called after the style may have been replaced, so that the PART_Close hook and the
            // icon hiding act on the template now in use.
            OnApplyTemplate();

            // Any failure while setting up the keyboard icon is swallowed, so the window still
            // opens without it.
            try
            {
                // The keyboard icon shows only when the global setting "EnablePopupKeyboard" is
                // exactly "1". Its default of "0" collapses it.
                if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
                    img_keyboard0.Visibility = Visibility.Visible;
                else
                    img_keyboard0.Visibility = Visibility.Collapsed;

                if (MainContent.AppExtendedResources == "Dark")
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, true) as ImageSource;
                }
                else
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, true) as ImageSource;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs however the window closes. It stops message delivery to this window and, when
        /// MainWindowPostfix is "4", brings win_broker back to the front.
        /// </summary>
        private void TradeAccountLoginWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                if (MainContent.MainWindowPostfix == "4" && MainContent.win_broker != null)
                {
                    MainContent.win_broker.Activate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides border_login and the cancel button but does not withdraw the AddTradeAccount
        /// request. A later BindingTradeAccountResult is still handled while the window stays
        /// registered.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                border_login.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Return in the account box acts like pressing login. Null sender and args are passed
        /// because btn_login_Click reads neither.
        /// </summary>
        private void textBox_account_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Return in the password box also triggers login, the same way as in the account box.
        /// </summary>
        private void textBox_pwd_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs a connection cap check, then requires a non-empty account and password and rejects
        /// duplicates within the same broker group. Only after that does it send the bind request
        /// and start the cancel timer. Every early exit shows a DialogWindow and returns.
        /// </summary>
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This cap check counts only connections whose broker is not mapped to an adapter
                // name starting with "AlgoTradeSIM". Brokers with no entry in dict_broker_adapter
                // are counted too.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    int count = 0;
                    foreach (ConnectionData connd in ConnectionWindow.connDatas_login)
                    {
                        if (!(TradeAccount.dict_broker_adapter.ContainsKey(connd.SelectBrokerID) && TradeAccount.dict_broker_adapter[connd.SelectBrokerID].StartsWith("AlgoTradeSIM")))
                            count++;
                    }

                    // Example: tradecc is 3 and connDatas_login holds four connections, one mapped
                    // to an "AlgoTradeSIM..." adapter. Then count is 3, and 3 <= 3, so this window
                    // closes and DialogWindow 70 is shown instead of logging in.
                    if (MainContent.tradecc <= count)
                    {
                        Close();
                        DialogWindow win = new DialogWindow(70, true, "", "", true);
                        // If assigning Owner or the start location throws, the catch centres the
                        // dialog on screen, shows it in the taskbar and builds its title from
                        // resources plus the culture postfix.
                        try
                        {
                            win.Owner = this;
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception)
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            win.ShowInTaskbar = true;
                            win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                        }
                        win.ShowDialog();
                        return;

                    }
                }

                // The broker ID comes from the Tag set in Loaded. If nothing is selected the cast
                // yields null, and the exception is caught and logged below, so no request is
                // sent.
                string brokerID = (comboBox_connectType.SelectedItem as ComboBoxItem).Tag.ToString();
                string account = textBox_account.Text;
                string password = textBox_pwd.Password;

                // The account is checked before the password. Both dialogs close through
                // win_Closed2, which leaves this window open for another try.
                if (account == "")
                {
                    DialogWindow w = new DialogWindow(34, true, "", "", true);
                    w.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    w.Closed += win_Closed2;
                    w.text3.Text = Func.GetResource("APPM.k969", "Please enter account").ToString();
                    w.Topmost = true;
                    w.ShowDialog();
                    return;
                }
                else if (password == "")
                {
                    DialogWindow w = new DialogWindow(34, true, "", "", true);
                    w.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    w.Closed += win_Closed2;
                    w.text3.Text = Func.GetResource("APPM.k970", "Please enter password").ToString();
                    w.Topmost = true;
                    w.ShowDialog();
                    return;
                }

                // Duplicates are found by broker group, not by broker ID. The same InventorID
                // under any broker whose GetBrokerGroup matches this one is rejected. ToList
                // iterates a snapshot of the collection.
                string brokers = MainContent.TradeAccountAPI.GetBrokerGroup(brokerID);
                foreach (ConnectionData connd in ConnectionWindow.connDatas_login.ToList())
                {

                    if (account == connd.InventorID)
                    {
                        string broker2 = MainContent.TradeAccountAPI.GetBrokerGroup(connd.SelectBrokerID);
                        if (brokers == broker2)
                        {
                            Func.SystemLogger(Define.LogStatus.Info, this, "trade account exist!! " + brokerID + " " + account);
                            DialogWindow w = new DialogWindow(34, true, "", "", true);
                            w.text3.Text = Func.GetResource("APPM.k99066", "Trade account exists").ToString();
                            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            w.Owner = this;
                            w.Topmost = true;
                            // Shown modeless with no Closed handler, so this window stays open and
                            // editable after the warning.
                            w.Show();
                            return;
                        }
                    }
                }

                // Shows border_login and hides the cancel button until the timer reveals it.
                border_login.Visibility = Visibility.Visible;
                btn_cancel.Visibility = Visibility.Hidden;

                // The status key is "brokerID-account", e.g. broker "B1" and account "123" give
                // "B1-123". It is set to -1 before the request goes out. OnFrameworkMessageEx
                // checks list_changePwd_brokerAcc with the same key format.
                TradeAccount.dict_binding_account_status[brokerID + "-" + account] = -1;
                MainContent.memberAPI.AddTradeAccount(brokerID, account, password, 0);
                Func.SystemLogger(Define.LogStatus.Info, this, "AddTradeAccount " + brokerID + " " + account);

                // The delay is in milliseconds. A value that is missing, not numeric or zero falls
                // back to 10000. For example "abc" parses to 0 and becomes 10000, while "5000"
                // stays 5000.
                var str_t = Func.GetAppCommonProperty("TimeToShowCancelLogin", "10000").ToString();
                int toLogin = 0;
                int.TryParse(str_t, out toLogin);
                if (toLogin == 0)
                    toLogin = 10000;

                // Interval is assigned before IsEnabled in the initializer, so the timer starts at
                // once with the configured delay.
                showCancelTimer = new System.Windows.Threading.DispatcherTimer()
                {
                    Interval = TimeSpan.FromMilliseconds(toLogin),
                    IsEnabled = true
                };

                // One-shot: the first Tick reveals the cancel button, then stops and drops the
                // timer.
                showCancelTimer.Tick += (timerSender, timerArgs) =>
                {
                    try
                    {
                        btn_cancel.Visibility = Visibility.Visible;
                        showCancelTimer.Stop();
                        showCancelTimer = null;
                    }
                    catch (Exception ev)
                    {
                        Func.SystemLogger(Define.LogStatus.Critical, this, ev.Message + Environment.NewLine + ev.StackTrace);
                    }
                };

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Focuses the account box, then adds one ComboBoxItem per broker, with the display name as
        /// Content and the ID as Tag.
        /// </summary>
        private void TradeAccountLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                textBox_account.Focus();

                for (int i = 0; i < list_brokerID.Count; i++)
                {
                    string broker = list_brokerID[i];
                    string brokerName = list_brokerName[i];
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = brokerName;
                    item.Tag = broker;
                    comboBox_connectType.Items.Add(item);
                }

                // The first broker is selected whenever any exist. ConnectTypeVisibility is set to
                // Visible only when there is more than one broker; with exactly one it keeps its
                // current value.
                if (comboBox_connectType.Items.Count > 0)
                {
                    if (comboBox_connectType.Items.Count > 1)
                    {
                        loginData.ConnectTypeVisibility = Visibility.Visible;
                    }
                    comboBox_connectType.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Selecting everything on focus makes typing replace the old password instead of appending
        /// to it.
        /// </summary>
        private void textBox_pwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_pwd.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour for the account box.
        /// </summary>
        private void textBox_account_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_account.SelectAll();
        }

        /// <summary>
        /// Looks up PART_Close and image_icon in the current template. A part that is missing or of
        /// another type is skipped. The close button gets btn_close_Click and the icon is
        /// collapsed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btn_close = this.GetTemplateChild("PART_Close") as Button;
                if (btn_close != null)
                {
                    btn_close.Click += new System.Windows.RoutedEventHandler(btn_close_Click);
                }

                Image image_icon = this.GetTemplateChild("image_icon") as Image;

                if (image_icon != null)
                {
                    image_icon.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Closes the window and unregisters the message for the template's own close button.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs every framework message, then acts only on the "BindingTradeAccountResult" group,
        /// whose MsgData must be a boxed int. Code 2 reports success, 1 re-shows border_login, and
        /// 0 or -1 report failure unless a pending password change is consumed.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            Func.SystemLogger(Define.LogStatus.Info, this, Group.ToString() + " MsgData=" + MsgData.ToString());

            try
            {
                if (Group.ToString() == "BindingTradeAccountResult")
                {
                    int result = (int)MsgData;
                    if (result == 2)
                    {
                        // Success dialog. Its closing runs win_Closed, which closes this window.
                        DialogWindow w = new DialogWindow(34, true, "", "", true);
                        w.Owner = this;
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        }
                        w.Closed += win_Closed;
                        w.text3.Text = Func.GetResource("APPM.k971", "Adding trade account success").ToString();
                        w.Topmost = true;
                        w.Show();
                    }
                    else if (result == 1)
                    {
                        // Code 1 only re-shows border_login and opens no dialog.
                        border_login.Visibility = Visibility.Visible;
                    }
                    else if (result == 0 || result == -1)
                    {

                        // The key is rebuilt from the current selection and account text in the
                        // same "brokerID-account" form used when the request was sent.
                        string brokerID = (comboBox_connectType.SelectedItem as ComboBoxItem).Tag.ToString();
                        string account = textBox_account.Text;
                        // A 0 result for an account listed in list_changePwd_brokerAcc removes
                        // that entry and re-shows border_login without a failure dialog. A second
                        // 0 for the same account therefore reports failure.
                        if (result == 0 && MainContent.list_changePwd_brokerAcc.Contains(brokerID + "-" + account))
                        {
                            MainContent.list_changePwd_brokerAcc.Remove(brokerID + "-" + account);
                            border_login.Visibility = Visibility.Visible;
                            return;
                        }
                        // Failure dialog. Like the success dialog, closing it closes this window
                        // through win_Closed.
                        DialogWindow w = new DialogWindow(34, true, "", "", true);
                        w.Owner = this;
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        }
                        w.Closed += win_Closed;
                        w.text3.Text = Func.GetResource("APPM.k972", "Adding trade account fail").ToString();
                        w.Topmost = true;
                        w.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handler for the result dialogs. It resets border_login and the cancel button, closes
        /// this window, unregisters the message and calls MainContent.GrayWindow(false).
        /// </summary>
        private void win_Closed(object sender, EventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Info, this, "[win_Closed] close binding account window");
                border_login.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Hidden;
                Close();
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handler for the validation dialogs. It resets the same controls and calls
        /// GrayWindow(false) but keeps this window open.
        /// </summary>
        private void win_Closed2(object sender, EventArgs e)
        {
            try
            {
                border_login.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Hidden;
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Created lazily on the first icon click and reused afterwards. It targets textBox_pwd
        /// only.
        /// </summary>
        PopupKeyboard.Keyboard keyboard0;

        /// <summary>
        /// 滑鼠左鍵點擊鍵盤（圖示）
        /// </summary>
        private void Img_keyboard0_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The keyboard is built once, with its dark flag taken from the theme at that
                // moment.
                if (keyboard0 == null)
                {
                    bool a = false;
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        a = true;
                    }
                    keyboard0 = new PopupKeyboard.Keyboard(textBox_pwd, a);
                    keyboard0.OnKeyClick += Keyboard0_OnKeyClick;
                }


                // Each click toggles the keyboard, and Reload runs before every reopen.
                if (keyboard0.isOpen)
                {
                    keyboard0.CloseKeyboard();
                }
                else
                {
                    keyboard0.Reload();
                    keyboard0.OpenKeyboard();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The tokens "return", "clear" and "back" are commands; any other string is appended to
        /// the password. For example, "abc" followed by "back" gives "ab", and "back" on an empty
        /// password does nothing.
        /// </summary>
        private void Keyboard0_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {
                btn_login_Click(null, null); return;
            }
            if (s == "clear")
            {
                textBox_pwd.Password = "";
                return;
            }
            if (s == "back")
            {
                if (textBox_pwd.Password.Length > 0)
                    textBox_pwd.Password = textBox_pwd.Password.Remove(textBox_pwd.Password.Length - 1);
                return;
            }
            textBox_pwd.Password += s;
        }
    }

    /// <summary>
    /// View model for the login window. Each setter raises PropertyChanged only when the value
    /// actually changes.
    /// </summary>
    public class TradeAccountLoginData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscriber nothing
        /// happens.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// All text starts empty and every watermark starts Visible, which matches the empty-text
        /// rule the setters enforce. ConnectTypeVisibility also starts Visible.
        /// </summary>
        public TradeAccountLoginData()
        {
            _Broker = "";
            _Id = "";
            _Pwd = "";
            _Pwd2 = "";
            _Pwd3 = "";
            _ErrMsg = "";
            _ShowErrMsg = true;
            _ConnectTypeVisibility = Visibility.Visible;
            _IDWatermarkVisibility = Visibility.Visible;
            _PwdWatermarkVisibility = Visibility.Visible;
            _Pwd2WatermarkVisibility = Visibility.Visible;
            _Pwd3WatermarkVisibility = Visibility.Visible;
        }



        string _Broker;
        public string Broker
        {
            get { return _Broker; }
            set
            {
                // Assigning the same value again raises no notification.
                if (_Broker != value)
                {
                    _Broker = value;
                    Notify("Broker");
                }
            }
        }

        string _Id;
        public string Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    Notify("Id");
                    // After Id changes, "" sets IDWatermarkVisibility to Visible and any other
                    // text collapses it. Reassigning the same value leaves the watermark
                    // untouched.
                    if (_Id == "")
                    {
                        IDWatermarkVisibility = Visibility.Visible;
                    }
                    else
                    {
                        IDWatermarkVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        string _Pwd;
        public string Pwd
        {
            get { return _Pwd; }
            set
            {
                if (_Pwd != value)
                {
                    _Pwd = value;
                    Notify("Pwd");
                    // Same watermark rule for Pwd, driving PwdWatermarkVisibility.
                    if (_Pwd == "")
                    {
                        PwdWatermarkVisibility = Visibility.Visible;
                    }
                    else
                    {
                        PwdWatermarkVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        string _Pwd2;
        public string Pwd2
        {
            get { return _Pwd2; }
            set
            {
                if (_Pwd2 != value)
                {
                    _Pwd2 = value;
                    Notify("Pwd2");
                    // Same watermark rule for Pwd2, driving Pwd2WatermarkVisibility.
                    if (_Pwd2 == "")
                    {
                        Pwd2WatermarkVisibility = Visibility.Visible;
                    }
                    else
                    {
                        Pwd2WatermarkVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        string _Pwd3;
        public string Pwd3
        {
            get { return _Pwd3; }
            set
            {
                if (_Pwd3 != value)
                {
                    _Pwd3 = value;
                    Notify("Pwd3");
                    // Same watermark rule for Pwd3, driving Pwd3WatermarkVisibility.
                    if (_Pwd3 == "")
                    {
                        Pwd3WatermarkVisibility = Visibility.Visible;
                    }
                    else
                    {
                        Pwd3WatermarkVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        string _ErrMsg;
        public string ErrMsg
        {
            get { return _ErrMsg; }
            set
            {
                if (_ErrMsg != value)
                {
                    _ErrMsg = value;
                    Notify("ErrMsg");
                }
            }
        }

        bool _ShowErrMsg;
        public bool ShowErrMsg
        {
            get { return _ShowErrMsg; }
            set
            {
                if (_ShowErrMsg != value)
                {
                    _ShowErrMsg = value;
                    Notify("ShowErrMsg");
                }
            }
        }


        /// <summary>
        /// Loaded sets this to Visible when more than one broker is offered.
        /// </summary>
        Visibility _ConnectTypeVisibility;
        public Visibility ConnectTypeVisibility
        {
            get { return _ConnectTypeVisibility; }
            set
            {
                if (_ConnectTypeVisibility != value)
                {
                    _ConnectTypeVisibility = value;
                    Notify("ConnectTypeVisibility");
                }
            }
        }

        Visibility _IDWatermarkVisibility;
        public Visibility IDWatermarkVisibility
        {
            get { return _IDWatermarkVisibility; }
            set
            {
                if (_IDWatermarkVisibility != value)
                {
                    _IDWatermarkVisibility = value;
                    Notify("IDWatermarkVisibility");
                }
            }
        }

        Visibility _PwdWatermarkVisibility;
        public Visibility PwdWatermarkVisibility
        {
            get { return _PwdWatermarkVisibility; }
            set
            {
                if (_PwdWatermarkVisibility != value)
                {
                    _PwdWatermarkVisibility = value;
                    Notify("PwdWatermarkVisibility");
                }
            }
        }

        Visibility _Pwd2WatermarkVisibility;
        public Visibility Pwd2WatermarkVisibility
        {
            get { return _Pwd2WatermarkVisibility; }
            set
            {
                if (_Pwd2WatermarkVisibility != value)
                {
                    _Pwd2WatermarkVisibility = value;
                    Notify("Pwd2WatermarkVisibility");
                }
            }
        }

        Visibility _Pwd3WatermarkVisibility;
        public Visibility Pwd3WatermarkVisibility
        {
            get { return _Pwd3WatermarkVisibility; }
            set
            {
                if (_Pwd3WatermarkVisibility != value)
                {
                    _Pwd3WatermarkVisibility = value;
                    Notify("Pwd3WatermarkVisibility");
                }
            }
        }
    }
}
