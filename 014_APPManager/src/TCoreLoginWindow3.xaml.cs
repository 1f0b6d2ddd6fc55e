/*
 * Drives a WPF login window. The constructor reads stored global settings to decide which controls
 * show, loads an optional banner page and wires the control events. Loaded fills the broker and
 * session combo boxes from BrokerList and restores the last choice. Each time the window becomes
 * visible, it restores the remember-password and auto-login checkboxes and rewrites stored
 * password values into the "ice:" form. Enter in either field and the login button all end in
 * Common.DoLogin, and a close request is cancelled and handed to Common. PasswordHelper is a
 * separate attached-property helper that lets a PasswordBox's password take part in data binding.
 */
using I4Framework;
using ReadINI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace APPManager
{
    /// <summary>
    /// TCoreLoginWindow3.xaml 的互動邏輯
    /// </summary>
    public partial class TCoreLoginWindow3 : Window
    {
        #region Overrides
        /// <summary>
        /// Static, so it is shared by every instance for the life of the process: the tray balloon
        /// is shown only on the first hide, not once per window.
        /// </summary>
        private static bool isFirstTimeHideWindow = true;
        #endregion

        #region Variables
        /// <summary>
        /// Created with each window; the combo boxes below read the static dictionaries on
        /// BrokerList rather than this instance.
        /// </summary>
        private BrokerList brokerList = new BrokerList();
        /// <summary>
        /// Saved broker key from the "ConnectType1" property, read in Loaded and matched against
        /// the group combo box keys.
        /// </summary>
        private string ConnectType1 = "";
        /// <summary>
        /// Saved session display name from the "ConnectType2" property, matched against session
        /// names when the group selection changes.
        /// </summary>
        private string ConnectType2 = "";


        /// <summary>
        /// Static and false until the first navigation; once set, every later navigation in any
        /// instance is intercepted by webBrowser_Navigating.
        /// </summary>
        private static bool willNavigate;


        #endregion
        #region Constructor
        public TCoreLoginWindow3()
        {
            // Any failure while building the window is logged and the whole process exits with
            // code 0, so a broken login window never stays half-initialised.
            try
            {

                this.InitializeComponent();

                // Auto-login is hidden only when the global value is exactly "1"; the default "0"
                // leaves the checkbox visible.
                if (Func.GetAppGlobalPermanentData("DisableAutoLogin", "0") == "1")
                {
                    this.checkbox_autoLogin.Visibility = Visibility.Collapsed;
                }

                Common.isCTP = true;

                // The XAML bindings resolve against the shared Common.loginData object, so values
                // entered here are visible to the Common login routines.
                this.DataContext = Common.loginData;
                Common.loginData.ShowErrMsg = false;

                // An empty setting collapses the browser. A value starting with "http" is used as
                // is. Anything else is treated as a path under the application root and loaded
                // only if that file exists; a missing file leaves the browser visible but with no
                // source.
                string bannerUrl = Func.GetAppGlobalPermanentData("BannerUrl", "");
                if (bannerUrl != "")
                {
                    if (bannerUrl.StartsWith("http"))
                    {
                        webBrowser.Source = new Uri(bannerUrl);
                    }
                    else
                    {
                        // Plain string concatenation, so the stored value must carry any separator
                        // that Prop.AppRootPath lacks.
                        bannerUrl = Prop.AppRootPath + bannerUrl;
                        if (System.IO.File.Exists(bannerUrl))
                        {
                            webBrowser.Source = new Uri(bannerUrl);
                        }
                    }
                }
                else
                {
                    webBrowser.Visibility = Visibility.Collapsed;
                }

                this.image_forget.MouseLeftButtonDown += new MouseButtonEventHandler(image_forget_MouseLeftButtonDown);

                this.btn_login.Click += new RoutedEventHandler(btn_login_Click);

                this.btn_register.Click += new RoutedEventHandler(btn_register_Click);
                this.checkbox_autoLogin.Click += new RoutedEventHandler(checkbox_autoLogin_Click);
                this.checkbox_rememberPwd.Click += new RoutedEventHandler(checkbox_rememberPwd_Click);

                this.btn_add.Click += new RoutedEventHandler(btn_add_Click);
                this.btn_proxy.Click += new RoutedEventHandler(btn_proxy_Click);


                this.text_id.KeyDown += new System.Windows.Input.KeyEventHandler(text_id_KeyDown);
                this.text_id.TextChanged += new TextChangedEventHandler(Text_id_TextChanged);

                this.text_pwd.KeyUp += new KeyEventHandler(text_pwd_KeyUp);

                this.text_id.GotFocus += new RoutedEventHandler(text_id_GotFocus);
                this.text_pwd.GotFocus += new RoutedEventHandler(text_pwd_GotFocus);
                this.text_forgetPwd.MouseLeftButtonUp += new MouseButtonEventHandler(text_forgetPwd_MouseLeftButtonUp);

                // Closing and IsVisibleChanged are hooked here rather than in XAML; the close
                // handler always cancels, so this window is hidden and shown rather than
                // destroyed.
                this.Closing += new System.ComponentModel.CancelEventHandler(TCoreLoginWindow_Closing);
                this.Loaded += new RoutedEventHandler(TCoreLoginWindow_Loaded);

                this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(TCoreLoginWindow_IsVisibleChanged);

                if (Func.GetAppGlobalPermanentData("LoginWindowKey", "") == "Algo")
                {
                    this.btn_register.Visibility = Visibility.Visible;
                    this.text_forgetPwd.Visibility = Visibility.Visible;
                }

                // Any non-empty LoginWindowKey hides register, the text link and the image link
                // for forgotten passwords.
                if (Func.GetAppGlobalPermanentData("LoginWindowKey", "") != "")
                {
                    this.btn_register.Visibility = Visibility.Collapsed;
                    this.text_forgetPwd.Visibility = Visibility.Collapsed;
                    this.image_forget.Visibility = Visibility.Collapsed;
                }

                // For the OEM build with auto-login turned off, both checkboxes are greyed out and
                // the stored auto-login flag, remember flag and both saved password values are
                // wiped. System names starting with either of the two prefixes tested below are
                // exempt.
                if (Common.version_type == Common.VersionType.AlgoStarsOEM)
                    if (Common.oem_enable_auto_login == "0")
                    {
                        if ((!MainContent.TCSystemName.StartsWith("AlgoMaster")) && (!MainContent.TCSystemName.StartsWith("AlgoM2")))//special case for AlgoMaster
                        {
                            this.checkbox_autoLogin.IsEnabled = false;
                            this.checkbox_rememberPwd.IsEnabled = false;
                            this.checkbox_autoLogin.Opacity = 0.5;
                            this.checkbox_rememberPwd.Opacity = 0.5;

                            Func.SetAppCommonProperty("AutoLogin", "0");
                            Func.SetAppCommonProperty("RememberPwd", "0");
                            Func.SetAppCommonProperty("MemberPwd", "");
                            Func.SetAppCommonProperty("MemberPwd2", "");
                        }
                    }


                // The real ID box keeps its text but draws it transparent, while text_id_show is
                // made visible in its place.
                if (Func.GetAppGlobalPermanentData("MaskLoginID", "0") == "1")
                {
                    text_id.Foreground = System.Windows.Media.Brushes.Transparent;
                    this.text_id_show.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                Environment.Exit(0);
            }
        }

        #endregion

        #region Functions
        #region Event Handlers
        #region Init
        #endregion
        #region KeyEvent

        /// <summary>
        /// Enter in the ID box logs in straight away; null sender and args are passed because
        /// btn_login_Click does not use them.
        /// </summary>
        private void text_id_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    btn_login_Click(null, null);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Text_id_TextChanged(object sender, TextChangedEventArgs e)
        {
        }



        /// <summary>
        /// Selecting all on focus means the next keystroke replaces the whole value, including a
        /// remembered password shown in the box.
        /// </summary>
        private void text_pwd_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.text_pwd.SelectAll();


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void text_id_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.text_id.SelectAll();


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Handled on KeyUp, unlike the ID box's KeyDown. Enter logs in; otherwise the next two
        /// conditions filter out keys that cannot edit the password.
        /// </summary>
        private void text_pwd_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    btn_login_Click(null, null);
                }
                else if ((e.Key != System.Windows.Input.Key.LeftCtrl) &&
                    (e.Key != System.Windows.Input.Key.RightCtrl) &&
                    (e.Key != System.Windows.Input.Key.LeftShift) &&
                    (e.Key != System.Windows.Input.Key.RightShift) &&
                    (e.Key != System.Windows.Input.Key.LeftAlt) &&
                    (e.Key != System.Windows.Input.Key.RightAlt) &&
                    (e.Key != System.Windows.Input.Key.LWin) &&
                    (e.Key != System.Windows.Input.Key.RWin) &&
                     (e.Key != System.Windows.Input.Key.Tab))
                {
                    // F1..F12 is checked as a range because those Key values are consecutive;
                    // Capital is Caps Lock, Next and Prior are Page Down and Page Up, and System
                    // covers Alt-chords.
                    if (
                        ((e.Key < System.Windows.Input.Key.F1) || (e.Key > System.Windows.Input.Key.F12))
                          &&
                        (e.Key != System.Windows.Input.Key.Capital)
                          &&
                        (e.Key != System.Windows.Input.Key.System)
                          &&
                        (e.Key != System.Windows.Input.Key.Home)
                          &&
                        (e.Key != System.Windows.Input.Key.Next)
                          &&
                        (e.Key != System.Windows.Input.Key.Prior)
                          &&
                        (e.Key != System.Windows.Input.Key.Insert)
                          &&
                        (e.Key != System.Windows.Input.Key.NumLock)
                          &&

                        (e.Key != System.Windows.Input.Key.Up)
                          &&
                        (e.Key != System.Windows.Input.Key.Down)
                          &&
                        (e.Key != System.Windows.Input.Key.Left)
                          &&
                        (e.Key != System.Windows.Input.Key.Right)
                          &&
                        (e.Key != System.Windows.Input.Key.Escape)

                        )
                    {

                        // A key that can change the typed text drops the remembered password
                        // values, so DoLogin uses what the user now types instead of the saved
                        // credentials.
                        Common.pwd_save_md5 = "";
                        Common.pwd_save_ice = "";

                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region ComboBox
        /// <summary>
        /// Rebuilds the session list for the chosen broker. The previously saved session name is
        /// reselected if present; otherwise the first session is chosen.
        /// </summary>
        private void combobox_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Cleared first so sessions of the previously selected broker never remain, even
                // when the new selection is null.
                this.combobox_connect.Items.Clear();

                ComboBoxItem item = this.combobox_group.SelectedItem as ComboBoxItem;
                if (item != null)
                {

                    string BrokerID = item.Tag.ToString();
                    int selectIndex = -1;

                    // The key and name lists are read as parallel lists at the same index; a
                    // broker missing from either dictionary throws and is only logged, leaving the
                    // session list empty.
                    List<string> key = BrokerList.dict_BrokerSessionKey[BrokerID];
                    List<string> value = BrokerList.dict_BrokerSessionName[BrokerID];
                    for (int i = 0; i < key.Count; i++)
                    {
                        string k = key[i];
                        string v = value[i];

                        ComboBoxItem item2 = new ComboBoxItem();
                        item2.Tag = k;
                        item2.Content = v;
                        this.combobox_connect.Items.Add(item2);

                        // If several sessions share the saved name, the last one wins because the
                        // index is overwritten on each match.
                        if (this.ConnectType2 == v)
                        {
                            selectIndex = this.combobox_connect.Items.Count - 1;
                        }

                    }

                    if (selectIndex < 0)
                    {
                        if (this.combobox_connect.Items.Count > 0)
                        {
                            this.combobox_connect.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        this.combobox_connect.SelectedIndex = selectIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion

        #region Button
        void image_forget_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Common.ForgetPwd();
        }

        void text_forgetPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Common.ForgetPwd();
        }


        void btn_register_Click(object sender, RoutedEventArgs e)
        {
            Common.RegisterAccount();
        }

        void btn_proxy_Click(object sender, RoutedEventArgs e)
        {
            Common.ShowProxySettingWindow();
        }
        #endregion

        #region Window

        /// <summary>
        /// Runs on both show and hide. A hide may raise the one-time tray balloon, and a show
        /// reloads the checkbox and password state from stored properties.
        /// </summary>
        private void TCoreLoginWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only the first transition to a non-visible state counts; later hides skip the
                // balloon because the static flag stays false.
                if (isFirstTimeHideWindow && this.Visibility != Visibility.Visible)
                {
                    isFirstTimeHideWindow = false;

                    MainContent.ShowNotifyIconBalloon();
                }

                // The restore below is skipped for the OEM build when auto-login is disabled,
                // matching the constructor that already forced these options off.
                if ((Common.version_type != Common.VersionType.AlgoStarsOEM) || (Common.oem_enable_auto_login == "1"))
                    if (this.Visibility == Visibility.Visible)
                    {

                        // Only an exact "1" checks auto-login; a missing property reads as "" and
                        // leaves it unchecked.
                        if (Func.GetAppCommonProperty("AutoLogin", "").ToString() == "1")
                        {
                            this.checkbox_autoLogin.IsChecked = true;
                        }
                        else
                        {
                            this.checkbox_autoLogin.IsChecked = false;
                        }

                        // Without remember-password, the box is emptied and Common.pwd_md5
                        // cleared, but the pwd_save_* values are left as they are.
                        if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "0")
                        {
                            this.checkbox_rememberPwd.IsChecked = false;
                            this.text_pwd.Password = "";
                            Common.pwd_md5 = "";
                        }
                        else
                        {
                            this.checkbox_rememberPwd.IsChecked = true;
                            // MemberPwd holds one saved form and MemberPwd2 the other; the second
                            // is normalised by the branches below.
                            Common.pwd_save_md5 = Func.GetAppCommonProperty("MemberPwd", "").ToString();
                            Common.pwd_save_ice = Func.GetAppCommonProperty("MemberPwd2", "").ToString();

                            if (Common.pwd_save_ice != "")
                            {
                                // Three cases for MemberPwd2. An "ice:" prefix is stripped for use
                                // in memory. A value longer than 100 characters is handled by the
                                // conversion branch. Any other non-empty value is discarded both
                                // in memory and in storage.
                                if (Common.pwd_save_ice.StartsWith("ice:"))
                                {
                                    Common.pwd_save_ice = Common.pwd_save_ice.Replace("ice:", "");
                                }
                                else if (Common.pwd_save_ice.Length > 100)
                                {
                                    //migrate from RSA to ice encryption
                                    string pwd = Common.RSADecrypt(Common.pwd_save_ice);
                                    // The decrypted text is re-encoded one character at a time and
                                    // joined with "|". For example, "ab" becomes IceEncode('a') +
                                    // "|" + IceEncode('b').
                                    Common.pwd_save_ice = "";
                                    for (int i = 0; i < pwd.Length; i++)
                                    {
                                        char c = pwd[i];
                                        if (Common.pwd_save_ice.Length > 0)
                                        {
                                            Common.pwd_save_ice += "|";
                                        }
                                        // Convert.ToSByte throws for a character above 127; the
                                        // catch below then logs it and MemberPwd2 keeps its old
                                        // value.
                                        Common.pwd_save_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));
                                    }

                                    // Written back with the "ice:" prefix, so the next show takes
                                    // the first branch and this conversion runs only once per
                                    // stored value.
                                    Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_save_ice);
                                }
                                else
                                {
                                    // Storage is cleared as well, so an unrecognised value is not
                                    // re-read on every show.
                                    Common.pwd_save_ice = "";
                                    Func.SetAppCommonProperty("MemberPwd2", "");
                                }
                            }



                            // The password box is filled only when both saved forms exist; the
                            // text is fixed and carries no part of the real password. Editing it
                            // triggers the clearing in text_pwd_KeyUp.
                            if ((Common.pwd_save_ice.Length > 0) && (Common.pwd_save_md5.Length > 0))
                            {
                                this.text_pwd.Password = "xxxxxxxxxx";
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Repopulates the broker list on every Loaded event. Setting SelectedIndex here fires
        /// combobox_group_SelectionChanged, which fills the session list, so ConnectType2 must be
        /// read before any selection is made.
        /// </summary>
        void TCoreLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With the handler already attached from an earlier load, clearing raises a
                // selection change with no item, which only empties the session list.
                this.combobox_group.Items.Clear();

                // Removing before adding keeps exactly one subscription however many times Loaded
                // fires.
                this.combobox_group.SelectionChanged -= combobox_group_SelectionChanged;
                this.combobox_group.SelectionChanged += combobox_group_SelectionChanged;

                ConnectType1 = Func.GetAppCommonProperty("ConnectType1", "").ToString();
                ConnectType2 = Func.GetAppCommonProperty("ConnectType2", "").ToString();

                int selectIndex = -1;
                foreach (string key in BrokerList.dict_BrokerList.Keys)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Tag = key;
                    item.Content = BrokerList.dict_BrokerList[key];
                    this.combobox_group.Items.Add(item);

                    // On a match, the saved key is consumed (set to ""), so it is used at most
                    // once per load.
                    if (key == ConnectType1)
                    {
                        selectIndex = this.combobox_group.Items.Count - 1;
                        ConnectType1 = "";
                    }
                }

                // Falls back to the first broker when none matches the saved key; an empty
                // dictionary leaves nothing selected.
                if (selectIndex == -1)
                {
                    if (this.combobox_group.Items.Count > 0)
                    {
                        this.combobox_group.SelectedIndex = 0;
                    }
                }
                else
                {
                    this.combobox_group.SelectedIndex = selectIndex;
                }

                // Handed the controls after the combo boxes are filled, so Common sees the
                // restored broker and session selection.
                Common.LoginWindowLoaded(this.checkbox_rememberPwd, this.checkbox_autoLogin, this.text_id, this.text_pwd, this.btn_proxy, this.combobox_server, this.combobox_group, this.combobox_connect);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The close is always cancelled here; what happens to the window is decided by
        /// Common.LoginWindowClosing.
        /// </summary>
        void TCoreLoginWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Common.LoginWindowClosing();
        }
        #endregion

        #region CheckBox
        void btn_add_Click(object sender, RoutedEventArgs e)
        {
            Common.ShowServerListWindow(this.combobox_server);
        }

        /// <summary>
        /// Passes the new checked state and the remember-password checkbox, so Common can keep the
        /// two options consistent.
        /// </summary>
        void checkbox_autoLogin_Click(object sender, RoutedEventArgs e)
        {
            if (this.checkbox_autoLogin.IsChecked == true)
            {
                Common.SetAutoLogin(true, checkbox_rememberPwd);
            }
            else
            {
                Common.SetAutoLogin(false, checkbox_rememberPwd);
            }

        }
        /// <summary>
        /// Logs the new state before delegating. IsChecked is nullable, so anything other than
        /// true, including null, is treated as unchecked.
        /// </summary>
        void checkbox_rememberPwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus._INFO, this, new string[] { "[checkBox_rememberPwd_Click] IsChecked=" + checkbox_rememberPwd.IsChecked });
                if (checkbox_rememberPwd.IsChecked == true)
                {
                    Common.SetRememberPwd(true, this.checkbox_autoLogin, null);
                }
                else
                {
                    Common.SetRememberPwd(false, this.checkbox_autoLogin, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Marks this as a user-started login by clearing Common.autoLogin, then calls the shared
        /// login with login type 0.
        /// </summary>
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            Common.autoLogin = false;
            Common.DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, null, null, null, 0, false, false);

        }

        /// <summary>
        /// Entry point for logins started from outside this window; it uses the same controls as
        /// the button but forwards the caller's type.
        /// </summary>
        public void DoLogin(bool isCTP, int type)
        {
            Common.DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, null, null, null, type, false, false);

        }

        #endregion

        #endregion

        /// <summary>
        /// The first navigation lets the banner load inside the control. Every later one is
        /// cancelled, and only absolute http or https links are handed to the operating system
        /// through Process.Start.
        /// </summary>
        private void webBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                // Because the flag is static and never reset, only the first navigation in the
                // whole process is allowed, not the first per window.
                if (willNavigate == false)
                {
                    willNavigate = true;
                    return;
                }
                // Cancelled before the scheme check, so links with other schemes are simply
                // dropped.
                e.Cancel = true;

                Uri uri = e.Uri;
                if (uri != null && uri.IsAbsoluteUri &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = uri.ToString() });
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }

    /// <summary>
    /// PasswordBox.Password is not a dependency property, so it cannot be bound directly. Setting
    /// Attach to true on a box mirrors its text into the bindable attached Password property, and a
    /// value bound into Password is pushed back into the box.
    /// </summary>
    public static class PasswordHelper
    {
        /// <summary>
        /// Default is string.Empty. Every change, including one from a binding, runs
        /// OnPasswordPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
                typeof(string), typeof(PasswordHelper),
                new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        /// <summary>
        /// Changing this flag adds or removes the PasswordChanged subscription through the Attach
        /// callback.
        /// </summary>
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach",
                typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

        /// <summary>
        /// Private guard that is true only while PasswordChanged is copying the box's text outward,
        /// so the change callback does not write the same text back.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
           DependencyProperty.RegisterAttached("IsUpdating", typeof(bool),
           typeof(PasswordHelper));


        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }
        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        /// <summary>
        /// The handler is removed before Password is written and re-added afterwards, so setting
        /// the box from a binding does not bounce back through PasswordChanged.
        /// </summary>
        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // When the change came from the box itself, IsUpdating is true and the box is left
            // untouched, so the caret is not reset mid-typing.
            passwordBox.PasswordChanged -= PasswordChanged;

            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }
            passwordBox.PasswordChanged += PasswordChanged;
        }

        /// <summary>
        /// Ignores elements that are not PasswordBox. The old value is unsubscribed before the new
        /// one subscribes, so toggling the flag never leaves two handlers attached.
        /// </summary>
        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            if (passwordBox == null)
                return;

            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        /// <summary>
        /// Runs on each edit of the box: it raises the guard, copies the text into the attached
        /// property (and so into any binding), then lowers the guard.
        /// </summary>
        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }

    }

}
