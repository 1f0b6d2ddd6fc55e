using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// Member sign-in as the login windows run it: the form's state (loginData), the remembered
    /// ID and password, the trading-core servers, and the sign-in itself, which goes to the
    /// member service. The service answers through its command messages (MainContent's
    /// DequeueCommandMsgQueue): nothing here decides that a member is signed in.
    /// </summary>
    public static partial class Common
    {
        /// <summary>The login form's bound state.</summary>
        public static LoginData loginData = new LoginData();

        /// <summary>The "signing in" dialog shown while the member service answers.</summary>
        public static DialogWindow loadingDialog = null;

        /// <summary>0 member ID, 1 mobile number.</summary>
        public static int loginType = 0;

        /// <summary>The member ID of the last sign-in request.</summary>
        public static string id = "";

        /// <summary>Whether the sign-in under way was started by the auto-login, not by the user.</summary>
        public static bool autoLogin = false;

        public static bool isCTP = false;
        public static bool isWeakPwd = false;

        /// <summary>0 none, 1 live, 2 simulation: the charting-suite account kind the login window picked.</summary>
        public static int LoginMCPRO = 0;

        public static string LoginBO3 = "0";
        public static string login_window_title = "";

        /// <summary>The mobile country codes the mobile sign-in offers, and their titles.</summary>
        public static List<string> list_mobile_section = new List<string>();
        public static List<string> list_mobile_section_title = new List<string>();

        /// <summary>The trading-core server the member signs in through, and its name.</summary>
        public static string tac_server = "";
        public static string tac_server_name = "";

        /// <summary>What the password box shows when the remembered password will be used.</summary>
        private const string SavedPasswordMask = "xxxxxxxxxx";

        /// <summary>
        /// Sends a sign-in to the member service with the form's ID and password (or the
        /// remembered password when the box shows it), after checking the form: ID, password and,
        /// when shown, the security code. The server and connection choices are handed to the
        /// member service first.
        /// </summary>
        public static void DoLogin(ComboBox combobox_server, ComboBox combobox_group, ComboBox combobox_connect, TextBox text_id, PasswordBox text_pwd,
            Captcha captcha = null, PasswordBox text_pwd2 = null, PasswordBox text_pwd3 = null, int type = 0, bool isForceLogin = false, bool onlyLoginDCore = false)
        {
            try
            {
                loginData.ErrMsg = "";
                string memberId = (text_id.Text ?? "").Trim();
                if (memberId == "")
                {
                    loginData.ErrMsg = Func.GetResource(loginType == 1 ? "TCoreLogin.k036" : "ErrorMsg.k01", "Please enter ID").ToString();
                    return;
                }

                string md5, ice;
                if (text_pwd.Password == SavedPasswordMask && pwd_save_md5 != "" && pwd_save_ice != "")
                {
                    md5 = pwd_save_md5;
                    ice = pwd_save_ice;
                }
                else
                {
                    if (text_pwd.Password == "")
                    {
                        loginData.ErrMsg = Func.GetResource("TCoreLogin.k038", "Please enter password").ToString();
                        return;
                    }
                    EncodePassword(text_pwd.Password, out md5, out ice);
                }

                if (!autoLogin && captcha != null && captcha.IsVisible && loginData.SecurityCode != captcha.code)
                {
                    loginData.ErrMsg = Func.GetResource("TCoreLogin.k039", "Security code error").ToString();
                    captcha.Reset();
                    return;
                }

                ComboBoxItem server = combobox_server?.SelectedItem as ComboBoxItem;
                if (server != null)
                {
                    tac_server_name = (server.Content ?? "").ToString();
                    tac_server = (server.Tag ?? "").ToString();
                    MainContent.memberAPI.SetGeneralService("TACServer", tac_server);
                }
                SaveConnectChoice("ConnectType1", combobox_group);
                SaveConnectChoice("ConnectType2", combobox_connect);

                id = memberId;
                pwd_md5 = md5;
                pwd_ice = ice;
                SignIn(memberId, md5, ice, isForceLogin, onlyLoginDCore);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Local sign-in (UseLocalLogin): the remembered member ID and password, without the login window.</summary>
        public static void DoLogin2()
        {
            LoadSavedPwd();
            id = Func.GetAppCommonProperty("MemberID", "").ToString();
            if (id == "" || pwd_save_md5 == "" || pwd_save_ice == "")
            {
                Func.SystemLogger(LogStatus.INFO, null, "[DoLogin2] no remembered member");
                return;
            }
            autoLogin = true;
            pwd_md5 = pwd_save_md5;
            pwd_ice = pwd_save_ice;
            SignIn(id, pwd_save_md5, pwd_save_ice, false, false);
        }

        private static void SignIn(string memberId, string md5, string ice, bool isForceLogin, bool onlyLoginDCore)
        {
            loginData.LoginEnable = false;
            loginData.RegisterEnable = false;
            if (loadingDialog == null)
            {
                loadingDialog = new DialogWindow(25, true, "", "", true);
                if (MainContent.loginWin != null && MainContent.loginWin.IsLoaded)
                {
                    loadingDialog.Owner = MainContent.loginWin;
                }
                loadingDialog.Show();
            }
            Func.SystemLogger(LogStatus.STATUS, null, "[SignIn] member=" + memberId + " loginType=" + loginType + " force=" + isForceLogin);
            MainContent.memberAPI.MemberLogin(memberId, md5, ice, loginType, isForceLogin, onlyLoginDCore);
        }

        /// <summary>The password's MD5 and its member-service encoding (each character encoded, joined by '|').</summary>
        private static void EncodePassword(string boxText, out string md5, out string ice)
        {
            char[] chars = boxText.Select(DecryptChar).ToArray();
            md5 = CreateMD5Hash(new string(chars));
            ice = string.Join("|", chars.Select(c => MainContent.memberAPI.IceEncode(Convert.ToSByte(c))));
            Array.Clear(chars, 0, chars.Length);
        }

        private static void SaveConnectChoice(string key, ComboBox comboBox)
        {
            ComboBoxItem item = comboBox?.SelectedItem as ComboBoxItem;
            if (item != null && item.Tag != null)
            {
                Func.SetAppCommonProperty(key, item.Tag.ToString());
                MainContent.memberAPI.SetGeneralService(key, item.Tag.ToString());
            }
        }

        /// <summary>The remembered password, as MemberPwd and MemberPwd2 ("ice:" form only) hold it.</summary>
        public static void LoadSavedPwd()
        {
            pwd_save_md5 = Func.GetAppCommonProperty("MemberPwd", "").ToString();
            string saved = Func.GetAppCommonProperty("MemberPwd2", "").ToString();
            pwd_save_ice = saved.StartsWith("ice:") ? saved.Substring(4) : "";
        }

        /// <summary>
        /// Sets up a login window's common parts: the trading-core servers, the remember and
        /// auto-login boxes, the remembered password, and starts the auto-login when it is on.
        /// </summary>
        public static void LoginWindowLoaded(CheckBox checkbox_rememberPwd, CheckBox checkbox_autoLogin, TextBox text_id, PasswordBox text_pwd, Button btn_proxy,
            ComboBox combobox_server, ComboBox combobox_group = null, ComboBox combobox_connect = null, bool showSavedPwd = false, TextBox text_captcha = null,
            Captcha captcha = null, PasswordBox text_pwd2 = null, PasswordBox text_pwd3 = null)
        {
            try
            {
                LoadServerList(combobox_server);

                bool remember = Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "1";
                bool auto = Func.GetAppCommonProperty("AutoLogin", "0").ToString() == "1";
                if (checkbox_rememberPwd != null)
                {
                    checkbox_rememberPwd.IsChecked = remember;
                }
                if (checkbox_autoLogin != null)
                {
                    checkbox_autoLogin.IsChecked = auto;
                }
                if (btn_proxy != null && Func.GetAppCommonProperty("ProxyEnabled", "0").ToString() == "1")
                {
                    btn_proxy.ToolTip = Func.GetAppCommonProperty("ProxyServer", "") + ":" + Func.GetAppCommonProperty("ProxyPort", "");
                }
                if (text_captcha != null)
                {
                    text_captcha.Text = "";
                }

                LoadSavedPwd();
                bool hasSaved = remember && pwd_save_md5 != "" && pwd_save_ice != "";
                if (showSavedPwd && hasSaved && text_pwd.Password == "")
                {
                    text_pwd.Password = SavedPasswordMask;
                }

                if (auto && hasSaved && text_id.Text.Trim() != "" && (version_type != VersionType.AlgoStarsOEM || oem_enable_auto_login == "1"))
                {
                    autoLogin = true;
                    text_pwd.Password = SavedPasswordMask;
                    DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, captcha, text_pwd2, text_pwd3, loginType);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Closing a login window closes the launcher.</summary>
        public static void LoginWindowClosing()
        {
            Func.SystemLogger(LogStatus.INFO, null, "CloseSystem from LoginWindowClosing");
            MainContent.self.CloseSystem(true, true, false);
        }

        /// <summary>Remember password: on also keeps the ID; off also ends the auto-login.</summary>
        public static void SetRememberPwd(bool remember, CheckBox checkbox_autoLogin, CheckBox checkbox_rememberID = null)
        {
            Func.SetAppCommonProperty("RememberPwd", remember ? "1" : "0");
            if (remember)
            {
                Func.SetAppCommonProperty("RememberID", "1");
                if (checkbox_rememberID != null)
                {
                    checkbox_rememberID.IsChecked = true;
                }
                return;
            }
            Func.SetAppCommonProperty("MemberPwd", "");
            Func.SetAppCommonProperty("MemberPwd2", "");
            pwd_save_md5 = "";
            pwd_save_ice = "";
            Func.SetAppCommonProperty("AutoLogin", "0");
            if (checkbox_autoLogin != null)
            {
                checkbox_autoLogin.IsChecked = false;
            }
        }

        /// <summary>Remember ID: off also forgets the password.</summary>
        public static void SetRememberID(bool remember, CheckBox checkbox_autoLogin, CheckBox checkbox_rememberPwd)
        {
            Func.SetAppCommonProperty("RememberID", remember ? "1" : "0");
            if (!remember)
            {
                if (checkbox_rememberPwd != null)
                {
                    checkbox_rememberPwd.IsChecked = false;
                }
                SetRememberPwd(false, checkbox_autoLogin);
            }
        }

        /// <summary>Auto-login: on needs the remembered password, so it turns that on too.</summary>
        public static void SetAutoLogin(bool auto, CheckBox checkbox_rememberPwd)
        {
            Func.SetAppCommonProperty("AutoLogin", auto ? "1" : "0");
            if (auto)
            {
                if (checkbox_rememberPwd != null)
                {
                    checkbox_rememberPwd.IsChecked = true;
                }
                SetRememberPwd(true, null);
            }
        }

        /// <summary>The member website's password change page (ChangePwdUrl).</summary>
        public static void ChangePwd()
        {
            MainContent.self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("ChangePwdUrl", "", false), false, false);
        }

        public static void ForgetPwd()
        {
            LoginWindowFunc.ForgetPwd(MainContent.loginWin);
        }

        public static void RegisterAccount()
        {
            LoginWindowFunc.Register(MainContent.loginWin);
        }

        /// <summary>
        /// Resets a mobile member's password on the member server (MobileResetPwdUrl) with the
        /// security code the member received, and shows the server's answer.
        /// </summary>
        public static void ResetPwd(string cc, string mobile, string securityCode, string passwordMd5)
        {
            try
            {
                string m = mobile.StartsWith("0") ? mobile.Substring(1) : mobile;
                m = m.Replace("-", "").Replace(" ", "");
                string src = MainContent.TCSystemName;
                string reg = Func.GetAppGlobalPermanentData("TACRegion", "");
                string cs = CreateMD5Hash(DateTime.Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + cc + m + securityCode + passwordMd5 + src + reg + pass_code);
                string cmd = "cc=" + cc + "&m=" + Uri.EscapeDataString(m) + "&a=" + Uri.EscapeDataString(securityCode ?? "") + "&p=" + passwordMd5 + "&src=" + src + "&reg=" + reg + "&cs=" + cs;

                string answer;
                using (WebClient client = new WebClient())
                {
                    if (MainContent.m_proxy != null)
                    {
                        client.Proxy = MainContent.m_proxy;
                    }
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    answer = client.UploadString(Func.GetAppGlobalPermanentData("MobileResetPwdUrl", ""), cmd);
                }
                Func.SystemLogger(LogStatus.INFO, null, "[ResetPwd] section=" + cc + " mobile=" + m + " return=" + answer);

                JObject json = JsonConvert.DeserializeObject(answer) as JObject;
                if (json != null && json["code"] != null)
                {
                    int code = (int)json["code"];
                    string text = code == 0 ? Func.GetResource("TCoreLogin.Msg.k002", "Reset password success").ToString()
                                            : Func.GetResource("TCoreLoginResetResult.k" + code, "").ToString();
                    if (text != "")
                    {
                        DialogWindow dw = new DialogWindow(34, true);
                        dw.text3.Text = text;
                        if (MainContent.loginWin != null && MainContent.loginWin.IsLoaded)
                        {
                            dw.Owner = MainContent.loginWin;
                            dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        dw.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Lets the user edit the trading-core server list, then lists the servers again.</summary>
        public static void ShowServerListWindow(ComboBox combobox_server)
        {
            TCoreServerWindow window = new TCoreServerWindow();
            if (MainContent.loginWin != null && MainContent.loginWin.IsLoaded)
            {
                window.Owner = MainContent.loginWin;
            }
            window.ShowDialog();
            LoadServerList(combobox_server);
        }

        /// <summary>
        /// Lists the trading-core servers (the preset TACServer/TACServerName lists, then the
        /// user's own) and selects the one used last (the TACServerName property).
        /// </summary>
        private static void LoadServerList(ComboBox combobox_server)
        {
            if (combobox_server == null)
            {
                return;
            }
            combobox_server.Items.Clear();
            AddServers(combobox_server, Func.GetAppGlobalPermanentData("TACServer", "", false), Func.GetAppGlobalPermanentData("TACServerName", "", false));
            AddServers(combobox_server, Func.GetAppPermanentData("TACServer", ""), Func.GetAppPermanentData("TACServerName", ""));

            string last = Func.GetAppCommonProperty("TACServerName", "").ToString();
            ComboBoxItem selected = combobox_server.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (i.Content ?? "").ToString() == last);
            combobox_server.SelectedItem = selected ?? (combobox_server.Items.Count > 0 ? combobox_server.Items[0] : null);
        }

        private static void AddServers(ComboBox combobox_server, string ips, string names)
        {
            if (ips == "" || names == "")
            {
                return;
            }
            string[] ipList = ips.Split(',');
            string[] nameList = names.Split(',');
            for (int i = 0; i < nameList.Length && i < ipList.Length; i++)
            {
                if (!combobox_server.Items.Cast<ComboBoxItem>().Any(item => (item.Content ?? "").ToString() == nameList[i] && (item.Tag ?? "").ToString() == ipList[i]))
                {
                    combobox_server.Items.Add(new ComboBoxItem { Content = nameList[i], Tag = ipList[i] });
                }
            }
        }

        /// <summary>The web proxy of the launcher's requests: on or off, server, port, user and password.</summary>
        public static void ShowProxySettingWindow()
        {
            CheckBox enabled = new CheckBox { Content = "Proxy", IsChecked = Func.GetAppCommonProperty("ProxyEnabled", "0").ToString() == "1", Margin = new Thickness(0, 0, 0, 6) };
            TextBox server = new TextBox { Text = Func.GetAppCommonProperty("ProxyServer", "").ToString() };
            TextBox port = new TextBox { Text = Func.GetAppCommonProperty("ProxyPort", "").ToString() };
            TextBox user = new TextBox { Text = Func.GetAppCommonProperty("ProxyUserName", "").ToString() };
            PasswordBox password = new PasswordBox { Password = Func.GetAppCommonProperty("ProxyPassword", "").ToString() };
            Button ok = new Button { Content = Func.GetResource("APPM.k933", "OK").ToString(), IsDefault = true, Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(enabled);
            foreach (KeyValuePair<string, Control> field in new[] {
                new KeyValuePair<string, Control>("Server", server), new KeyValuePair<string, Control>("Port", port),
                new KeyValuePair<string, Control>("User", user), new KeyValuePair<string, Control>("Password", password) })
            {
                panel.Children.Add(new TextBlock { Text = field.Key });
                panel.Children.Add(field.Value);
            }
            panel.Children.Add(ok);

            Window window = new Window { Title = "Proxy", Content = panel, SizeToContent = SizeToContent.WidthAndHeight, MinWidth = 280, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            if (MainContent.loginWin != null && MainContent.loginWin.IsLoaded)
            {
                window.Owner = MainContent.loginWin;
            }
            ok.Click += (sender, e) =>
            {
                Func.SetAppCommonProperty("ProxyEnabled", enabled.IsChecked == true ? "1" : "0");
                Func.SetAppCommonProperty("ProxyServer", server.Text.Trim());
                Func.SetAppCommonProperty("ProxyPort", port.Text.Trim());
                Func.SetAppCommonProperty("ProxyUserName", user.Text.Trim());
                Func.SetAppCommonProperty("ProxyPassword", password.Password);
                MainContent.SetProxy();
                window.DialogResult = true;
            };
            window.ShowDialog();
        }
    }
}
