/*
 * Runs a WPF login window that sets the shared login state on static Common, restyles itself when
 * the dark theme is active, and shows optional banners taken from permanent settings. The
 * constructor wires the handlers. Loaded fills the broker group list, and setting its selection
 * fills the connection list through Combobox_group_SelectionChanged. Each time the window becomes
 * visible, the remembered ID and saved password values are reloaded. Every password edit is
 * rewritten character by character through Common.EncryptChar. Logging in and remembering
 * credentials are handed to Common, and closing the window shuts the whole system down through
 * MainContent.self.CloseSystem.
 */
using APPManager.Helper;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using BrokerList = ReadINI.BrokerList;

namespace APPManager
{
    public partial class TCoreLoginWindow5 : Window
    {
        #region var

        /// <summary>
        /// Static, so it is shared by every instance of this window: the first time any instance
        /// turns non-visible, the notify-icon balloon is shown, and later hides do not show it
        /// again.
        /// </summary>
        private static bool isFirstTimeHideWindow = true;
        private BrokerList brokerList = new BrokerList();

        /// <summary>
        /// Remembered choices, read in Loaded. ConnectType1 is compared with broker group keys and
        /// is emptied once it matches. ConnectType2 is compared with session display names, not
        /// session keys, when a group is selected.
        /// </summary>
        string ConnectType1 = "";
        string ConnectType2 = "";

        #endregion var

        /// <summary>
        /// Any exception here is logged and the process ends with exit code 0, so a failed setup
        /// never leaves a half-built login window on screen.
        /// </summary>
        public TCoreLoginWindow5()
        {
            try
            {
                InitializeComponent();

                // These are static Common members, so every other reader sees them. loginType 0
                // matches the "LoginType" property persisted next and the type 0 that
                // btn_login_Click passes to Common.DoLogin.
                Common.isCTP = true;
                Common.loginData.ShowErrMsg = false;
                Common.loginType = 0;

                Func.SetAppCommonProperty("LoginType", "0");

                // The main window's title is copied only when the login title resource is empty.
                // Otherwise the title set for this window is kept.
                if (Func.GetResource("App.LoginWindowTitle", "").ToString() == "")
                {
                    this.Title = System.Windows.Application.Current.MainWindow.Title;
                }

                string strAppDictionariesRPath = Prop.AppDictionariesRPath;
                // The siteoforigin pack URI resolves against the application's launch location,
                // with the relative dictionaries path placed in front of Images/AppLogo.ico.
                Uri uri = new Uri("pack://siteoforigin:,,,/" + strAppDictionariesRPath + "Images/AppLogo.ico");
                this.Icon = BitmapFrame.Create(uri);

                // The permanent setting is used only when TCSystemName is still empty, so a value
                // already set elsewhere takes precedence.
                if (MainContent.TCSystemName == "")
                {
                    MainContent.TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                }

                // XAML bindings resolve against the shared Common.loginData, so changes such as
                // PwdWatermarkVisibility in Text_pwd_PasswordChanged reach the UI without touching
                // the controls directly.
                this.DataContext = Common.loginData;
                Closing += TCoreLoginWindow5_Closing;
                Loaded += TCoreLoginWindow5_Loaded;
                IsVisibleChanged += TCoreLoginWindow5_IsVisibleChanged;
                // This subscription is removed and added again in Loaded, which keeps exactly one
                // handler attached.
                combobox_group.SelectionChanged += Combobox_group_SelectionChanged;
                combobox_connect.SelectionChanged += Combobox_connect_SelectionChanged;
                text_pwd.PasswordChanged += Text_pwd_PasswordChanged;
                btn_login.Click += btn_login_Click;
                checkbox_rememberID.Click += Checkbox_rememberID_Click;
                checkbox_rememberPwd.Click += Checkbox_rememberPwd_Click;
                text_id.KeyDown += text_id_KeyDown;

                text_id.GotKeyboardFocus += text_id_GotKeyboardFocus;
                text_id.LostKeyboardFocus += text_id_LostKeyboardFocus;
                text_pwd.KeyUp += text_pwd_KeyUp;
                text_pwd.GotKeyboardFocus += text_pwd_GotKeyboardFocus;
                text_pwd.LostKeyboardFocus += text_pwd_LostKeyboardFocus;

                // Dark mode uses hard-coded colours. The white logo replaces the title image only
                // when its file exists.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    border.Background = new BrushConverter().ConvertFromString("#2D2D30") as System.Windows.Media.Brush;
                    line1.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as System.Windows.Media.Brush;
                    line2.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as System.Windows.Media.Brush;
                    checkbox_rememberID.Foreground = System.Windows.Media.Brushes.LightGray;
                    checkbox_rememberPwd.Foreground = System.Windows.Media.Brushes.LightGray;
                    text_id_show.Foreground = System.Windows.Media.Brushes.White;
                    watermark_id.Foreground = new BrushConverter().ConvertFromString("#999999") as System.Windows.Media.Brush;
                    watermark_pwd.Foreground = new BrushConverter().ConvertFromString("#999999") as System.Windows.Media.Brush;
                    combobox_group.Style = Func.GetResource("ComboBoxStyle_TCoreLoginWindow_Dark", null) as Style;
                    combobox_connect.Style = Func.GetResource("ComboBoxStyle_TCoreLoginWindow_Dark", null) as Style;
                    if (File.Exists(Prop.AppDictionariesAPath + @"Images/login_window_logo_white.png") == true)
                    {
                        image_title.Source = (BitmapSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/login_window_logo_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    }
                    // The Activated and Deactivated border-brush handlers are subscribed only in
                    // dark mode, so in other themes this code never changes the border brush.
                    Activated += TCoreLoginWindow4_Activated;
                    this.Deactivated += TCoreLoginWindow4_Deactivated;
                }

                // Banner rules. An empty value collapses the browser. A value starting with "http"
                // (case-sensitive, so "https" also matches) is loaded in the browser. A value
                // ending in ".png" is looked up under Images in the dictionaries folder and shown
                // in img_left in place of the browser. Any other value is taken as a path under
                // the application root. For example, "ad.png" becomes Prop.AppDictionariesAPath +
                // "Images/ad.png".
                string loginWindowBannerUrl1 = Func.GetAppGlobalPermanentData("LoginWindowBannerUrl1", "");
                if (loginWindowBannerUrl1 != "")
                {
                    if (loginWindowBannerUrl1.StartsWith("http"))
                    {
                        webBrowser_left.Source = new Uri(loginWindowBannerUrl1);
                    }
                    else
                    {
                        if (loginWindowBannerUrl1.EndsWith(".png"))
                        {
                            if (File.Exists(Prop.AppDictionariesAPath + @"Images/" + loginWindowBannerUrl1))
                            {
                                webBrowser_left.Visibility = Visibility.Collapsed;
                                img_left.Visibility = Visibility.Visible;
                                img_left.Source = (BitmapSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/" + loginWindowBannerUrl1, System.Drawing.Imaging.ImageFormat.Png, true);
                            }
                            else
                            {
                                // A missing PNG is only logged. The browser stays visible with no
                                // Source.
                                Func.SystemLogger(LogStatus.Debug, this, "File not exist!! " + Prop.AppDictionariesAPath + @"Images/" + loginWindowBannerUrl1);
                            }
                        }
                        else
                        {
                            // A non-PNG file is navigated to only when it exists. Otherwise the
                            // browser also stays visible with no Source.
                            loginWindowBannerUrl1 = Prop.AppRootPath + loginWindowBannerUrl1;
                            if (File.Exists(loginWindowBannerUrl1))
                            {
                                webBrowser_left.Source = new Uri(loginWindowBannerUrl1);
                            }
                        }
                    }
                }
                else
                {
                    webBrowser_left.Visibility = Visibility.Collapsed;
                }

                // Same four rules as the left banner, applied to webBrowser_bottom and img_bottom.
                string loginWindowBannerUrl2 = Func.GetAppGlobalPermanentData("LoginWindowBannerUrl2", "");
                if (loginWindowBannerUrl2 != "")
                {
                    if (loginWindowBannerUrl2.StartsWith("http"))
                    {
                        webBrowser_bottom.Source = new Uri(loginWindowBannerUrl2);
                    }
                    else
                    {
                        if (loginWindowBannerUrl2.EndsWith(".png"))
                        {
                            if (File.Exists(Prop.AppDictionariesAPath + @"Images/" + loginWindowBannerUrl2))
                            {
                                webBrowser_bottom.Visibility = Visibility.Collapsed;
                                img_bottom.Visibility = Visibility.Visible;
                                img_bottom.Source = (BitmapSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/" + loginWindowBannerUrl2, System.Drawing.Imaging.ImageFormat.Png, true);
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "File not exist!! " + Prop.AppDictionariesAPath + @"Images/" + loginWindowBannerUrl2);
                            }
                        }
                        else
                        {
                            loginWindowBannerUrl2 = Prop.AppRootPath + loginWindowBannerUrl2;
                            if (File.Exists(loginWindowBannerUrl2))
                            {
                                webBrowser_bottom.Source = new Uri(loginWindowBannerUrl2);
                            }
                        }
                    }
                }
                else
                {
                    webBrowser_bottom.Visibility = Visibility.Collapsed;
                }

                // With MaskLoginID set to "1", the typed ID is drawn transparent and text_id_show
                // is made visible in its place.
                if (Func.GetAppGlobalPermanentData("MaskLoginID", "0") == "1")
                {
                    text_id.Foreground = System.Windows.Media.Brushes.Transparent;
                    text_id_show.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                System.Environment.Exit(0);
            }
        }

        #region event

        /// <summary>
        /// Handles both hiding and showing, and decides which one happened from this.Visibility
        /// rather than from the event arguments.
        /// </summary>
        private void TCoreLoginWindow5_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (isFirstTimeHideWindow == true)
                {
                    if (this.Visibility != Visibility.Visible)
                    {
                        isFirstTimeHideWindow = false;
                        MainContent.ShowNotifyIconBalloon();
                    }
                }
                // Remembered settings are reread every time the window is shown, so it reflects
                // the latest stored choices rather than the state from the last time it was open.
                if (this.Visibility == Visibility.Visible)
                {
                    // A missing RememberID defaults to "0", which clears the ID. Any other value
                    // loads MemberID.
                    if (Func.GetAppCommonProperty("RememberID", "0").ToString() == "0")
                    {
                        checkbox_rememberID.IsChecked = false;
                        Common.loginData.Id = "";
                    }
                    else
                    {
                        checkbox_rememberID.IsChecked = true;
                        Common.loginData.Id = Func.GetAppCommonProperty("MemberID", "").ToString();
                    }

                    // A missing RememberPwd also defaults to "0", which empties the box and
                    // Common.pwd_md5.
                    if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "0")
                    {
                        checkbox_rememberPwd.IsChecked = false;
                        text_pwd.Password = "";
                        Common.pwd_md5 = "";
                    }
                    else
                    {
                        checkbox_rememberPwd.IsChecked = true;
                        Common.pwd_save_md5 = Func.GetAppCommonProperty("MemberPwd", "").ToString();
                        Common.pwd_save_ice = Func.GetAppCommonProperty("MemberPwd2", "").ToString();
                        // MemberPwd2 has three accepted forms. With the "ice:" prefix it has
                        // already been converted, so the prefix is removed (Replace removes every
                        // "ice:", not only the leading one). Without the prefix and longer than
                        // 100 characters, it is RSA-decrypted, each character is IceEncoded, the
                        // results are joined with "|", and it is stored back with "ice:" so the
                        // next load takes the first branch. Anything else is discarded, both here
                        // and in storage.
                        if (Common.pwd_save_ice != "")
                        {
                            if (Common.pwd_save_ice.StartsWith("ice:"))
                            {
                                Common.pwd_save_ice = Common.pwd_save_ice.Replace("ice:", "");
                            }
                            else if (Common.pwd_save_ice.Length > 100)
                            {
                                string rsa = Common.RSADecrypt(Common.pwd_save_ice);
                                Common.pwd_save_ice = "";
                                foreach (char c in rsa)
                                {
                                    if (Common.pwd_save_ice.Length > 0)
                                    {
                                        Common.pwd_save_ice += "|";
                                    }
                                    // Convert.ToSByte(char) throws OverflowException for
                                    // characters above 127. The outer catch then logs it, and
                                    // MemberPwd2 is not written back.
                                    Common.pwd_save_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));
                                }
                                Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_save_ice);
                            }
                            else
                            {
                                Common.pwd_save_ice = "";
                                Func.SetAppCommonProperty("MemberPwd2", "");
                            }
                        }
                        // The placeholder is set only when both saved values exist. Assigning it
                        // fires Text_pwd_PasswordChanged, which passes it through EncryptChar.
                        // Typing an editing key later clears both saved values in text_pwd_KeyUp.
                        if (Common.pwd_save_ice.Length > 0 && Common.pwd_save_md5.Length > 0)
                        { //固定密碼長度
                            text_pwd.Password = "xxxxxxxxxx";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Combobox_connect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the connection list for the selected group. Session keys and names are parallel
        /// lists in BrokerList's static dictionaries, keyed by the group item's Tag, so index i
        /// must exist in both. A group missing from either dictionary throws KeyNotFoundException,
        /// which is logged and leaves the list empty.
        /// </summary>
        private void Combobox_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing first keeps sessions from a previously selected group from piling up.
                combobox_connect.Items.Clear();
                ComboBoxItem cbi = combobox_group.SelectedItem as ComboBoxItem;
                // The selected item is null when the group list has just been cleared, and then
                // the connection list stays empty.
                if (cbi != null)
                {
                    string selectBrokerID = cbi.Tag.ToString();
                    int selectBrokerSessionIndex = -1;
                    List<string> arrSesssionKey = BrokerList.dict_BrokerSessionKey[selectBrokerID];
                    List<string> arrSesssionName = BrokerList.dict_BrokerSessionName[selectBrokerID];
                    for (int i = 0; i < arrSesssionKey.Count; i++)
                    {
                        string SesssionKey = arrSesssionKey[i];
                        string SesssionName = arrSesssionName[i];
                        ComboBoxItem cbi2 = new ComboBoxItem();
                        cbi2.Tag = SesssionKey;
                        cbi2.Content = SesssionName;
                        combobox_connect.Items.Add(cbi2);
                        // Matching is by display name. If names repeat, the last match wins. For
                        // example, names ["A", "B"] with ConnectType2 "B" selects index 1. With no
                        // match, the first entry is selected.
                        if (ConnectType2 == SesssionName)
                        {
                            selectBrokerSessionIndex = combobox_connect.Items.Count - 1;
                        }
                    }

                    if (selectBrokerSessionIndex < 0)
                    {
                        if (combobox_connect.Items.Count > 0)
                        {
                            combobox_connect.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        combobox_connect.SelectedIndex = selectBrokerSessionIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Order matters here. ConnectType2 must be read before the group's SelectedIndex is set,
        /// because that assignment raises the group handler, which uses ConnectType2 to choose the
        /// connection.
        /// </summary>
        private void TCoreLoginWindow5_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string movePath = Prop.AppRootPath + "update.xml";
                string updaterAppManagerVersion = "";
                string updaterTCoreVersion = "";
                // update.xml supplies the version texts. A missing key in the dictionary throws
                // into the outer catch, which skips everything below, including filling the group
                // list.
                if (File.Exists(movePath) == true)
                {
                    Dictionary<string, string> dict = (Dictionary<string, string>)Common.ReadUpdateXml();
                    string AppManagerKey = dict["AppManagerKey"];
                    updaterAppManagerVersion = dict["AppManagerCurrVer"];
                    string TCoreKey = dict["TCoreKey"];
                    updaterTCoreVersion = dict["TCoreCurrVer"];
                    text_version_appmanager.Text = updaterAppManagerVersion;
                    text_version_tcore.Text = updaterTCoreVersion;
                }

                combobox_group.Items.Clear();
                // Removing before adding leaves exactly one subscription even if Loaded runs more
                // than once.
                combobox_group.SelectionChanged -= Combobox_group_SelectionChanged;
                combobox_group.SelectionChanged += Combobox_group_SelectionChanged;

                ConnectType1 = Func.GetAppCommonProperty("ConnectType1", "").ToString();
                ConnectType2 = Func.GetAppCommonProperty("ConnectType2", "").ToString();

                int selectBrokerGroupIndex = -1;
                // Groups are listed in the dictionary's enumeration order, and the remembered key
                // picks the index to select.
                foreach (string key in BrokerList.dict_BrokerList.Keys)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Tag = key;
                    cbi.Content = BrokerList.dict_BrokerList[key];
                    combobox_group.Items.Add(cbi);
                    if (key == ConnectType1)
                    {
                        selectBrokerGroupIndex = combobox_group.Items.Count - 1;
                        ConnectType1 = "";
                    }
                }

                // With no remembered group, the first group is selected if any exist. Either
                // assignment fills the connection list.
                if (selectBrokerGroupIndex == -1)
                {
                    if (combobox_group.Items.Count > 0)
                    {
                        combobox_group.SelectedIndex = 0;
                    }
                }
                else
                {
                    combobox_group.SelectedIndex = selectBrokerGroupIndex;
                }

                // Controls this window does not have are passed as null to the shared setup
                // routine.
                Common.LoginWindowLoaded(checkbox_rememberPwd, null, text_id, text_pwd, null, combobox_server, combobox_group, combobox_connect, true);

                // Deferred to ContextIdle so it runs after the pending higher-priority layout and
                // render work. Setting Topmost to true and then false brings the window to the
                // front without leaving it always on top. Focus then goes to the ID box when no ID
                // is remembered, and to the password box otherwise.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    try
                    {
                        if (this.WindowState == WindowState.Minimized)
                        {
                            this.WindowState = WindowState.Normal;
                        }
                        this.Activate();
                        this.Topmost = true;
                        this.Topmost = false;
                        this.Focus();
                        if (Common.loginData.Id == "")
                        {
                            text_id.Focus();
                        }
                        else
                        {
                            text_pwd.Focus();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closing this window closes the whole system, and the close itself is not cancelled. If
        /// the first CloseSystem call throws, the error is logged and CloseSystem is called again
        /// with its third argument set to true.
        /// </summary>
        private void TCoreLoginWindow5_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "CloseSystem from image_close_MouseUp");
                bool isAppClose = true;
                MainContent.self.CloseSystem(isAppClose, true, false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.Debug, this, "CloseSystem from image_close_MouseUp");
                MainContent.self.CloseSystem(true, true, true);
            }
        }

        /// <summary>
        /// The first Navigating event of the left browser, its initial Source load, is let through.
        /// Every later one is treated as a click on the banner.
        /// </summary>
        private static Boolean willNavigate1 = false;

        private void webBrowser_left_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                if (willNavigate1 == false)
                {
                    willNavigate1 = true;
                }
                else
                {
                    // Later navigations never happen inside the banner. http and https links open
                    // through Process.Start with the URL as FileName, and every other URI is only
                    // logged.
                    e.Cancel = true;
                    if (IsWebLink(e.Uri))
                    {
                        var psi = new ProcessStartInfo();
                        psi.FileName = e.Uri.AbsoluteUri;
                        Process.Start(psi);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.Debug, this, "Banner link not opened: " + e.Uri);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same first-load rule as willNavigate1, tracked separately for the bottom banner.
        /// </summary>
        private static Boolean willNavigate2 = false;

        private void webBrowser_bottom_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                if (willNavigate2 == false)
                {
                    willNavigate2 = true;
                }
                else
                {
                    e.Cancel = true;
                    if (IsWebLink(e.Uri))
                    {
                        var psi = new ProcessStartInfo();
                        psi.FileName = e.Uri.AbsoluteUri;
                        Process.Start(psi);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.Debug, this, "Banner link not opened: " + e.Uri);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rewrites the whole current password through Common.EncryptChar, one character at a time.
        /// The handler is detached first because assigning Password inside it would raise
        /// PasswordChanged again and recurse, and it is reattached after the assignment.
        /// </summary>
        private void Text_pwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                text_pwd.PasswordChanged -= Text_pwd_PasswordChanged;
                var pwd = text_pwd.Password;
                var result = "";
                foreach (var one in pwd)
                {
                    result = result + Common.EncryptChar(one);
                }
                text_pwd.Password = result;
                // Assigning Password does not leave the caret at the end by itself. This puts it
                // after the last character with an empty selection, so typing continues at the
                // end.
                SetSelection(text_pwd, result.Length, 0);
                result = "";

                text_pwd.PasswordChanged += Text_pwd_PasswordChanged;
                // The watermark state lives on the shared loginData, which the window's bindings
                // read.
                if (text_pwd.Password.Length > 0)
                {
                    Common.loginData.PwdWatermarkVisibility = Visibility.Collapsed;
                }
                else
                {
                    Common.loginData.PwdWatermarkVisibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clearing autoLogin marks this as a user-started login. Enter in either text box also
        /// comes here, with null arguments.
        /// </summary>
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            Common.autoLogin = false;
            Common.DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, null, null, null, 0);
        }

        /// <summary>
        /// Forwards type and isForceLogin to the same shared login routine as the button, but
        /// leaves Common.autoLogin as it is.
        /// </summary>
        public void DoLogin(bool isCTP, int type, bool isForceLogin = false)
        {
            Common.DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, null, null, null, type, isForceLogin);
        }

        private void Checkbox_rememberID_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[Checkbox_rememberID_Click] IsChecked=" + checkbox_rememberID.IsChecked);
                // IsChecked is a nullable bool, so an indeterminate state (null) takes the false
                // branch. The password checkbox is passed along to Common.SetRememberID.
                if (checkbox_rememberID.IsChecked == true)
                {
                    Common.SetRememberID(true, null, checkbox_rememberPwd);
                }
                else
                {
                    Common.SetRememberID(false, null, checkbox_rememberPwd);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Checkbox_rememberPwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[checkBox_rememberPwd_Click] IsChecked=" + checkbox_rememberPwd.IsChecked);
                // Same nullable handling as the ID checkbox. The ID checkbox is passed along to
                // Common.SetRememberPwd.
                if (checkbox_rememberPwd.IsChecked == true)
                {
                    Common.SetRememberPwd(true, null, checkbox_rememberID);
                }
                else
                {
                    Common.SetRememberPwd(false, null, checkbox_rememberID);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void text_id_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // The ID box reacts on KeyDown, while the password box reacts on KeyUp.
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void text_pwd_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void text_id_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void text_id_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Selecting everything on focus makes typing replace the whole ID.
            text_id.SelectAll();
        }

        private void text_pwd_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Selecting everything on focus makes typing replace the whole password, including a
            // remembered placeholder.
            text_pwd.SelectAll();
        }

        /// <summary>
        /// Any key other than Enter, the modifier keys, Tab and the navigation or lock keys listed
        /// below counts as an edit and clears the saved hash values, so the box's own content is
        /// used from then on. For example, "a" or Backspace clears them, while Left or F5 does not.
        /// </summary>
        private void text_pwd_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    btn_login_Click(null, null);
                }
                else if (e.Key != System.Windows.Input.Key.LeftCtrl &&
                    e.Key != System.Windows.Input.Key.RightCtrl &&
                    e.Key != System.Windows.Input.Key.LeftShift &&
                    e.Key != System.Windows.Input.Key.RightShift &&
                    e.Key != System.Windows.Input.Key.LeftAlt &&
                    e.Key != System.Windows.Input.Key.RightAlt &&
                    e.Key != System.Windows.Input.Key.LWin &&
                    e.Key != System.Windows.Input.Key.RWin &&
                    e.Key != System.Windows.Input.Key.Tab)
                {
                    // The F1–F12 test is a range check, which works because those Key values are
                    // contiguous. Next and Prior are PageDown and PageUp.
                    if ((e.Key < System.Windows.Input.Key.F1 || e.Key > System.Windows.Input.Key.F12) &&
                        e.Key != System.Windows.Input.Key.Capital &&
                        e.Key != System.Windows.Input.Key.System &&
                        e.Key != System.Windows.Input.Key.Home &&
                        e.Key != System.Windows.Input.Key.Next &&
                        e.Key != System.Windows.Input.Key.Prior &&
                        e.Key != System.Windows.Input.Key.Insert &&
                        e.Key != System.Windows.Input.Key.NumLock &&
                        e.Key != System.Windows.Input.Key.Up &&
                        e.Key != System.Windows.Input.Key.Down &&
                        e.Key != System.Windows.Input.Key.Left &&
                        e.Key != System.Windows.Input.Key.Right &&
                        e.Key != System.Windows.Input.Key.Escape)
                    {
                        Common.pwd_save_md5 = "";
                        Common.pwd_save_ice = "";
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static bool IsWebLink(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// PasswordBox has no public Select, so this calls the non-public instance method of that
        /// name through reflection. GetMethod looks it up by name alone, which requires exactly one
        /// such method to exist.
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        private void TCoreLoginWindow4_Deactivated(object sender, EventArgs e)
        {
            // Both border handlers are subscribed only in dark mode. They swap between the two
            // named brush resources as the window loses and gains activation.
            border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush", null) as SolidColorBrush;
        }

        private void TCoreLoginWindow4_Activated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush", null) as SolidColorBrush;
        }

        #endregion event
    }
}
