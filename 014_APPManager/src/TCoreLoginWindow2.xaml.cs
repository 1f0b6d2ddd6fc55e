/*
 * Code-behind for a login window bound to the shared Common.loginData. The constructor sets up the
 * banner browser, wires every control event, and shows or hides the register and forgot-password
 * controls from a stored key. Most handlers pass straight to Common helpers (login, register,
 * proxy, server list, remember/auto-login toggles). The visibility handler reloads the
 * remembered-password state from stored properties each time the window is shown, and the password
 * KeyUp handler discards it once the user edits the field. The saved password state lives in
 * Common's static fields (pwd_save_md5, pwd_save_ice), which both handlers and the login path
 * share.
 */
using System;
using System.Xml.XPath;
using System.IO;
using System.Timers;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using I4Framework;
using System.Drawing;
using Control = System.Windows.Controls.Control;
using Size = System.Windows.Size;

namespace APPManager
{
    public partial class TCoreLoginWindow2 : System.Windows.Window
    {
        
        /// <summary>
        /// Static, so it is shared by every instance: the notify-icon balloon is shown only the
        /// first time any instance of this window is hidden in the process.
        /// </summary>
        private static bool isFirstTimeHideWindow = true;
        public TCoreLoginWindow2()
        {
            // Any failure while building the window is logged, and the process then exits with
            // code 0.
            try
            {
                InitializeComponent();
                this.DataContext = Common.loginData;
                Common.loginData.ShowErrMsg = false;
                // An empty BannerUrl hides the browser. A value starting with "http" (https
                // included) is used as a URI as-is. Any other value is taken as a path under
                // Prop.AppRootPath and loaded only if that file exists; otherwise Source stays
                // unset.
                string bUri = Func.GetAppGlobalPermanentData("BannerUrl", "");
                if(bUri != "")
                {
                    if(bUri.StartsWith("http"))
                    {
                        this.webBrowser.Source = new Uri(bUri);
                    }
                    else
                    {
                        bUri = Prop.AppRootPath + bUri;
                        if (System.IO.File.Exists(bUri))
                        {
                            this.webBrowser.Source = new Uri(bUri);
                        }
                    }
                }
                else
                {
                    this.webBrowser.Visibility = System.Windows.Visibility.Hidden;
                }
                this.image_forget.MouseLeftButtonDown += image_forget_MouseLeftButtonDown;
                this.btn_login.Click += btn_login_Click;
                this.btn_register.Click += btn_register_Click;
                this.checkbox_autoLogin.Click += checkbox_autoLogin_Click;
                this.checkbox_rememberPwd.Click += checkbox_rememberPwd_Click;
                this.btn_add.Click += btn_add_Click;
                this.btn_proxy.Click += btn_proxy_Click;
                this.text_id.KeyDown += text_id_KeyDown;
                this.text_pwd.KeyUp += text_pwd_KeyUp;
                this.text_forgetPwd.MouseLeftButtonUp += text_forgetPwd_MouseLeftButtonUp;
                this.Closing += TCoreLoginWindow_Closing;
                this.Loaded += TCoreLoginWindow_Loaded;
                this.IsVisibleChanged += TCoreLoginWindow_IsVisibleChanged;
                
                // "Algo" shows the register button and forgot-password text. Any other non-empty
                // key hides them along with the forgot-password image. An empty key keeps the
                // visibility set in the XAML.
                if (Func.GetAppGlobalPermanentData("LoginWindowKey", "") == "Algo")
                {
                    btn_register.Visibility = Visibility.Visible;
                    text_forgetPwd.Visibility = Visibility.Visible;
                }
                else if (Func.GetAppGlobalPermanentData("LoginWindowKey", "") != "")
                {
                    btn_register.Visibility = Visibility.Hidden;
                    text_forgetPwd.Visibility = Visibility.Hidden;
                    image_forget.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// A real edit to the password box clears both remembered password values, so a login after
        /// typing does not reuse the stored ones. Return starts a login instead. Modifier keys,
        /// Tab, F1–F12, CapsLock, System, Home, PageUp/PageDown, Insert, NumLock, arrows and Escape
        /// leave the stored values alone. Backspace, Delete and End are not in that list, so they
        /// do clear them.
        /// </summary>
        private void text_pwd_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    btn_login_Click(null, null);
                }
                else if (e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl &&
                    e.Key != Key.LeftShift && e.Key != Key.RightShift &&
                    e.Key != Key.LeftAlt && e.Key != Key.RightAlt &&
                    e.Key != Key.LWin && e.Key != Key.RWin &&
                    e.Key != Key.Tab)
                {
                    // Relies on F1..F12 being consecutive values of the Key enum.
                    if (e.Key < Key.F1 || e.Key > Key.F12)
                    {
                        if (e.Key != Key.CapsLock && e.Key != Key.System &&
                            e.Key != Key.Home && e.Key != Key.PageDown && e.Key != Key.PageUp && e.Key != Key.Insert &&
                            e.Key != Key.NumLock &&
                            e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Left && e.Key != Key.Right &&
                            e.Key != Key.Escape)
                        {
                            Common.pwd_save_md5 = "";
                            Common.pwd_save_ice = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void image_forget_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Common.ForgetPwd();
        }
        private void text_forgetPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Common.ForgetPwd();
        }
        private void btn_register_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Common.RegisterAccount();
        }
        private void btn_proxy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Common.ShowProxySettingWindow();
        }
        
        /// <summary>
        /// Runs on every show and hide. The balloon logic reacts to the first hide. The credential
        /// reload runs only while the window is visible, and only for non-AlgoStarsOEM builds or
        /// when OEM auto-login is enabled ("1").
        /// </summary>
        private void TCoreLoginWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if(isFirstTimeHideWindow)
                {
                    if (this.Visibility != System.Windows.Visibility.Visible)
                    {
                        isFirstTimeHideWindow = false;
                        MainContent.ShowNotifyIconBalloon();
                    }
                }
                if (Common.version_type != Common.VersionType.AlgoStarsOEM || Common.oem_enable_auto_login == "1")
                {
                    if (this.Visibility == System.Windows.Visibility.Visible)
                    {
                        if (Func.GetAppCommonProperty("AutoLogin", "").ToString() == "1")
                        {
                            this.checkbox_autoLogin.IsChecked = true;
                        }
                        else
                        {
                            this.checkbox_autoLogin.IsChecked = false;
                        }
                        // A missing RememberPwd defaults to "0", which means not remembered: the
                        // checkbox is cleared, the password box is emptied and Common.pwd_md5 is
                        // reset.
                        if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "0")
                        {
                            checkbox_rememberPwd.IsChecked = false;
                            this.text_pwd.Password = "";
                            Common.pwd_md5 = "";
                        }
                        else
                        {
                            checkbox_rememberPwd.IsChecked = true;
                            Common.pwd_save_md5 = Func.GetAppCommonProperty("MemberPwd", "").ToString();
                            Common.pwd_save_ice = Func.GetAppCommonProperty("MemberPwd2", "").ToString();
                            // MemberPwd2 comes in three forms. An "ice:"-prefixed value is used
                            // after removing the prefix. A value longer than 100 characters is
                            // RSA-decrypted and converted. Anything else is discarded, and the
                            // stored property is cleared too.
                            if (Common.pwd_save_ice != "")
                            {
                                if (Common.pwd_save_ice.StartsWith("ice:"))
                                {
                                    Common.pwd_save_ice = Common.pwd_save_ice.Replace("ice:", "");
                                }
                                else if (Common.pwd_save_ice.Length > 100)
                                {
                                    // Each decrypted element is converted to sbyte and
                                    // ice-encoded, and the results are joined with "|". For
                                    // example, two elements give "a|b", which is saved as
                                    // "ice:a|b", so the next show takes the prefix branch. An
                                    // element outside -128..127 makes Convert.ToSByte throw, and
                                    // that is caught and logged below.
                                    var iceStr = Common.RSADecrypt(Common.pwd_save_ice);
                                    Common.pwd_save_ice = "";
                                    foreach (var i in iceStr)
                                    {
                                        if (Common.pwd_save_ice.Length > 0)
                                        {
                                            Common.pwd_save_ice += "|";
                                        }
                                        Common.pwd_save_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(i));
                                    }
                                    Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_save_ice);
                                }
                                else
                                {
                                    Common.pwd_save_ice = "";
                                    Func.SetAppCommonProperty("MemberPwd2", "");
                                }
                            }
                            // The password box gets a fixed non-empty string only when both saved
                            // values are present, so the user sees a filled field. Typing into it
                            // then clears the saved values through text_pwd_KeyUp.
                            if (Common.pwd_save_ice.Length > 0 && Common.pwd_save_md5.Length > 0)
                            {
                                this.text_pwd.Password = "xxxxxxxxxx";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TCoreLoginWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hands the controls to Common, which sets up the remembered login fields and the
            // server list when the window first loads.
            Common.LoginWindowLoaded(checkbox_rememberPwd, checkbox_autoLogin, text_id, text_pwd, btn_proxy, combobox_server);
        }
        private void TCoreLoginWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling means this window is never closed by the user; Common.LoginWindowClosing
            // decides what happens instead.
            e.Cancel = true;
            Common.LoginWindowClosing();
        }
        private void text_id_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Return in the ID box logs in directly, the same as Return in the password
                    // box. The sender and args are passed as null, and btn_login_Click never reads
                    // them.
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_add_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Common.ShowServerListWindow(combobox_server);
        }

        private void checkbox_autoLogin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The opposite checkbox is passed along so Common can keep the two options consistent.
            if (this.checkbox_autoLogin.IsChecked == true)
            {
                Common.SetAutoLogin(true, this.checkbox_rememberPwd);
            }
            else
            {
                Common.SetAutoLogin(false, this.checkbox_rememberPwd);
            }
        }

        private void checkbox_rememberPwd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Logs the new checked state before handing off to Common.
                Func.SystemLogger(Define.LogStatus.Info, this, "[checkBox_rememberPwd_Click] IsChecked=" + this.checkbox_rememberPwd.IsChecked);
                if (this.checkbox_rememberPwd.IsChecked == true)
                {
                    Common.SetRememberPwd(true, this.checkbox_autoLogin);
                }
                else
                {
                    Common.SetRememberPwd(false, this.checkbox_autoLogin);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_login_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Every manual trigger (the button, or Return in either field) passes through here, so
            // Common.autoLogin is always false when DoLogin is started from this window.
            Common.autoLogin = false;
            Common.DoLogin(combobox_server, null, null, text_id, text_pwd);
        }
    }
}
