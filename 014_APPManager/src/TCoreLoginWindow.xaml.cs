/*
 * Implements a WPF login window whose controls are wired to handlers in the constructor, most of
 * which delegate to static methods on Common, with the window's DataContext bound to
 * Common.loginData. Persisted app-global settings, read at construction, choose the login button
 * style, whether the register button appears, and whether the server option is shown. Each time
 * the window becomes visible, it reloads the auto-login and remember-password state from common
 * properties and may show a fixed placeholder in the password box. Enter in either text field runs
 * the same path as the login button. A close request is cancelled and handed to
 * Common.LoginWindowClosing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// TCoreLoginWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TCoreLoginWindow : Window
    {
        /// <summary>
        /// Static, so it is shared by every instance in the process; it flips to false on the first
        /// hide, so the notify-icon balloon appears only once per process.
        /// </summary>
        static bool isFirstTimeHideWindow = true;
        public TCoreLoginWindow()
        {
            try
            {
                InitializeComponent();

                // XAML bindings on this window resolve against the shared Common.loginData object.
                DataContext = Common.loginData;

                image_close.MouseUp += Image_close_MouseUp;

                btn_login.Click += Btn_login_Click;
                btn_register.Click += Btn_register_Click;

                checkbox_autoLogin.Click += Checkbox_autoLogin_Click;
                checkbox_rememberPwd.Click += Checkbox_rememberPwd_Click;

                btn_add.Click += Btn_add_Click;
                btn_proxy.Click += Btn_proxy_Click;

                text_id.KeyDown += Text_id_KeyDown;
                text_pwd.KeyUp += Text_pwd_KeyUp;

                text_forgetPwd.MouseLeftButtonUp += Text_forgetPwd_MouseLeftButtonUp;


                image_title.MouseLeftButtonDown += Image_title_MouseLeftButtonDown;
                image_login1.MouseLeftButtonDown += Image_login_MouseLeftButtonDown;
                image_login2.MouseLeftButtonDown += Image_login_MouseLeftButtonDown;
                image_login3.MouseLeftButtonDown += Image_login_MouseLeftButtonDown;

                Closing += TCoreLoginWindow_Closing;
                Loaded += TCoreLoginWindow_Loaded;
                IsVisibleChanged += TCoreLoginWindow_IsVisibleChanged;

                // The style name defaults to "GreenButton"; if the resource found is not a Style,
                // the as cast yields null and the button gets no explicit style.
                string styleLoginButton = Func.GetAppGlobalPermanentData("LoginButtonStyle", "GreenButton");
                btn_login.Style = Func.GetResource(styleLoginButton) as Style;
                // With the register button shown, the login button is narrowed to 80 and given a
                // right margin of 5 so both buttons fit side by side.
                if(Func.GetAppGlobalPermanentData("ShowRegisterButton", "0") == "1")
                {
                    btn_login.Margin = new Thickness(0,10,5,0);
                    btn_login.Width = 80;
                    btn_register.Visibility = Visibility.Visible;
                    btn_register.Width = 80;
                }
                // Collapsing the server panel would leave empty space, so the window height is
                // fixed at 395 to shrink it.
                if(Func.GetAppGlobalPermanentData("ShowLoginServerOption", "1") == "0")
                {
                    stackPanel_loginServer.Visibility = Visibility.Collapsed;
                    Height = 395;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // Any failure while building the window is logged and then ends the whole process
                // with exit code 0.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Return starts a login. Modifier, Tab, function, lock, navigation and Escape keys are
        /// ignored. Any other key counts as an edit of the password, so the stored second password
        /// value is dropped.
        /// </summary>
        private void Text_pwd_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if(e.Key == Key.Return)
                {
                    // Btn_login_Click ignores its arguments, so passing nulls is enough.
                    Btn_login_Click(null, null);
                }
                else if( e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl ||
                    e.Key == Key.LeftShift || e.Key == Key.RightShift ||
                    e.Key == Key.LeftAlt || e.Key == Key.RightAlt ||
                    e.Key == Key.LWin || e.Key == Key.RWin ||
                    e.Key == Key.Tab)
                {

                }
                else if(e.Key >= Key.F1 && e.Key <= Key.F12)
                {

                }
                else if(e.Key == Key.Capital || e.Key == Key.System || 
                    e.Key == Key.Home || e.Key == Key.PageUp || e.Key == Key.PageDown ||
                    e.Key == Key.Insert || e.Key == Key.NumLock ||
                    e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right ||
                    e.Key == Key.Escape
                    )
                {

                }
                else
                {
                    // Backspace, Delete and End are not in the ignore lists, so they also clear
                    // it. Clearing this value means IsVisibleChanged will not show the placeholder
                    // again until the value is reloaded from properties.
                    Common.pwd_save_ice = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The three images act as tabs. All are dimmed to 0.6 and the clicked one is set to full
        /// opacity. Tag "1" shows grid1, "2" shows grid2, "3" hides both, and any other tag leaves
        /// the grids as they were.
        /// </summary>
        private void Image_login_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var img = sender as Image;

            image_login1.Opacity = 0.6;
            image_login2.Opacity = 0.6;
            image_login3.Opacity = 0.6;
            img.Opacity = 1;

            switch (img.Tag.ToString())
            {
                case "1":
                    grid1.Visibility = Visibility.Visible;
                    grid2.Visibility = Visibility.Collapsed;
                    break;
                case "2":
                    grid1.Visibility = Visibility.Collapsed;
                    grid2.Visibility = Visibility.Visible;
                    break;
                case "3":
                    grid1.Visibility = Visibility.Collapsed;
                    grid2.Visibility = Visibility.Collapsed;
                    break;
            }
        }

 

        private void Image_title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the window be moved by dragging the title image. DragMove throws if the
                // left button is no longer pressed; that exception is caught and logged here.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void Text_forgetPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Common.ForgetPwd();
        }

        private void Btn_register_Click(object sender, RoutedEventArgs e)
        {
            Common.RegisterAccount();
        }

        private void Btn_proxy_Click(object sender, RoutedEventArgs e)
        {
            Common.ShowProxySettingWindow();
        }

        private void TCoreLoginWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The first time the window stops being visible, the balloon is shown and the
                // static flag is cleared so it is not shown again.
                if (isFirstTimeHideWindow && Visibility != Visibility.Visible)
                {
                    isFirstTimeHideWindow = false;
                    MainContent.ShowNotifyIconBalloon();
                }
                if (Visibility == Visibility.Visible)
                {
                    // The default is "", so a missing AutoLogin property leaves the box unchecked.
                    if (Func.GetAppCommonProperty("AutoLogin", "").ToString() == "1")
                    {
                        checkbox_autoLogin.IsChecked = true;
                    }
                    else
                    {
                        checkbox_autoLogin.IsChecked = false;
                    }

                    // The default is "0". When remembering is off, both the password box and
                    // Common.pwd_md5 are cleared, so nothing from an earlier session stays in
                    // them.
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

                        // The placeholder is shown only when both stored values are non-empty. For
                        // example, if MemberPwd is set but MemberPwd2 is empty, the password box
                        // is left as it was. The placeholder is not the real password.
                        if (Common.pwd_save_md5.Length > 0 && Common.pwd_save_ice.Length > 0)
                        {
                            text_pwd.Password = "xxxxxxxxxx";
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void TCoreLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {

            // Hands the relevant controls to Common so it can set up their state once the window
            // has loaded.
            Common.LoginWindowLoaded(
                    checkbox_rememberPwd,
                    checkbox_autoLogin,
                    text_id,
                    text_pwd,
                    btn_proxy,
                    combobox_server
                );
        }

        private void TCoreLoginWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps WPF from closing the window; whatever happens next is decided by
            // Common.LoginWindowClosing.
            e.Cancel = true;
            Common.LoginWindowClosing();
        }

        private void Text_id_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The ID box reacts on KeyDown, while the password box reacts on KeyUp.
                if (e.Key == Key.Return)
                {
                    Btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Btn_add_Click(object sender, RoutedEventArgs e)
        {
            Common.ShowServerListWindow(combobox_server);
        }

        /// <summary>
        /// The remember-password checkbox is passed along with the new auto-login state.
        /// </summary>
        private void Checkbox_autoLogin_Click(object sender, RoutedEventArgs e)
        {
            if (checkbox_autoLogin.IsChecked == true)
            {
                Common.SetAutoLogin(true, checkbox_rememberPwd);
            }
            else
            {
                Common.SetAutoLogin(false, checkbox_rememberPwd);
            }

        }

        private void Checkbox_rememberPwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Logs the new checkbox state at debug level before it is applied.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[checkBox_rememberPwd_Click] IsChecked=" + checkbox_rememberPwd.IsChecked);
                if (checkbox_rememberPwd.IsChecked == true)
                {
                    Common.SetRememberPwd(true, checkbox_autoLogin);
                }
                else
                {
                    Common.SetRememberPwd(false, checkbox_autoLogin);
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        private void Btn_login_Click(object sender, RoutedEventArgs e)
        {
            // Common.autoLogin is set to false before DoLogin, marking this attempt as
            // user-initiated. This covers the button as well as Enter in either field.
            Common.autoLogin = false;
            Common.DoLogin(combobox_server, null, null, 
                text_id, text_pwd, null, null, null, 0, false, false);
        }


        private void Image_close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The custom close image calls the same method as the window's Closing handler, but
            // directly, without raising the Closing event.
            Common.LoginWindowClosing();
        }
    }
}
