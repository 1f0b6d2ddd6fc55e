/*
 * Handles the page lifecycle of MainContent, the dialogs shown after a failed login, and the trade
 * and system topics that arrive through receivedTopic. Most handlers wrap their work in try/catch
 * and send any exception to Func.SystemLogger as message plus stack trace, so a failure ends the
 * handler without reaching the caller. receivedTopic only picks a case on the calling thread, and
 * each case queues its UI work with Dispatcher.BeginInvoke. Per-account state carries across calls
 * through dict_changePwd_win, dict_settlementWin and several account lists. The login dialogs
 * share Common.loadingDialog, Common.loginData and the static loginWin.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows.Threading;
using System.Security.Principal;
using Microsoft.Win32;
using System.Security;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Whatever the new enabled state is, this puts the control back to enabled and clears the
        /// gray overlay that GrayWindow(true) lays on, for example while a change-password dialog
        /// is open.
        /// </summary>
        void Page_IsEnabledChanged()
        {
            try
            {
                this.IsEnabled = true;
                GrayWindow(false);
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }        

        /// <summary>
        /// Decides what happens once the page has loaded. When AutoUpdateApp is "1" and
        /// update_queue holds entries, the update timer is started with 0 and the default layout is
        /// not loaded here. In every other case isFirstLoadDefaultAppLayout is cleared, and the
        /// default layout loads only when login_id is non-empty. The force-update timer is armed
        /// with 3000 at the end on both paths.
        /// </summary>
        void Page_Loaded()
        {
            try
            {                
                Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....2");
                // The property is read with a default of "0", so a missing setting behaves as
                // auto-update off, and only the exact string "1" turns it on.
                if ((Func.GetAppCommonProperty("AutoUpdateApp", "0")).ToString() == "1")
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....3");
                    Func.SystemLogger(LogStatus.DEBUG, this, "AutoUpdateApp=1");
                    // Example: AutoUpdateApp "1" with two queued updates goes here and skips
                    // LoadDefaultAppLayout. With zero queued it falls to the else branch and
                    // behaves like auto-update off.
                    if (update_queue.Count > 0)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....4");
                        Func.SystemLogger(LogStatus.DEBUG, this, "update_queue.Count=" + update_queue.Count);
                        SetAutoUpdateTimer(0);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....5");
                        // The flag is cleared before the login check, so it is false after this
                        // call even when no user is logged in yet and no layout is loaded.
                        isFirstLoadDefaultAppLayout = false;
                        if (login_id != "")
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....6");
                            LoadDefaultAppLayout();
                        }
                        Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....7");
                        Func.SystemLogger(LogStatus.DEBUG, this, "LoadDefaultAppLayout...........2");
                    }
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....8");
                    isFirstLoadDefaultAppLayout = false;
                    if (login_id != "")
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....9");
                        LoadDefaultAppLayout();
                    }
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....10");
                    Func.SystemLogger(LogStatus.DEBUG, this, "LoadDefaultAppLayout...........3");
                }

                Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....11");
                // Reached on both paths, including the one that started the auto-update timer.
                SetForceUpdateTimer(3000);
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the weak-password notice when Common.isWeakPwd is set. The notice is opened with
        /// Show, so this method returns without waiting for the user.
        /// </summary>
        void Page_Unloaded()
        {
            try
            {
                if (Common.isWeakPwd == true)
                {
                    // The dialog is created before the owner checks so that the catch below can
                    // still adjust where it appears.
                    DialogWindow _weakPwdWin = new DialogWindow(65, true, "", "", true);

                    try
                    {
                        // An owner is attached only when DoNotShowMainWindow is not "1" and the
                        // main window is loaded. If reading MainWindow throws, the catch still
                        // lets the dialog appear centered on screen with its own taskbar button.
                        if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                        {
                            _weakPwdWin.Owner = System.Windows.Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            _weakPwdWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        _weakPwdWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        _weakPwdWin.ShowInTaskbar = true;
                    }

                    // Setting Topmost before Show and clearing it after Activate brings the dialog
                    // to the front once without keeping it pinned above other windows.
                    _weakPwdWin.Topmost = true;
                    _weakPwdWin.Show();
                    _weakPwdWin.Activate();
                    _weakPwdWin.Topmost = false;
                }

            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        /// <summary>
        /// Calls TCLogInOut with false and -199, and any exception from that call is logged instead
        /// of rethrown.
        /// </summary>
        void InitLoadPwd()
        {
            try
            {                
                TCLogInOut(false, -199);
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        void Page_Loaded_Login()
        {
            try
            {

                // Loads the saved password through Common. The result stays in Common and is not
                // returned here.
                Common.LoadSavedPwd();
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes the shared loading dialog and clears the reference. A second call, or
        /// Close_LoginDialogWindow_Fail, then finds null and does nothing.
        /// </summary>
        void Close_LoginDialogWindow_OK()
        {
            try
            {
                if (Common.loadingDialog != null)
                {
                    Common.loadingDialog.Close();
                    Common.loadingDialog = null;
                }
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows Common.loginData.ErrMsg in a modal box that has only the confirm button. Nothing
        /// follows the user's answer, so no retry is started.
        /// </summary>
        void LoginFail()
        {
            try
            {
                TCoreAPI.DialogWindow _dialog_window = new TCoreAPI.DialogWindow(false);
                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                {
                    _dialog_window.Owner = System.Windows.Application.Current.MainWindow;
                }
                // This check runs after the main-window test, so when both windows are loaded the
                // login window becomes the owner and the message appears over it.
                if (loginWin.IsLoaded)
                {
                    _dialog_window.Owner = MainContent.loginWin;
                }

                _dialog_window.btn_no.Visibility = Visibility.Hidden;
                // The text comes from the shared Common.loginData, so the box shows whatever error
                // message was last stored there.
                _dialog_window.txtBlock1.Text = Common.loginData.ErrMsg;
                _dialog_window.Width = 350;
                _dialog_window.ShowDialog();
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        void Close_LoginDialogWindow_Fail()
        {
            try
            {
                if (Common.loadingDialog != null)
                {
                    Common.loadingDialog.Close();
                    Common.loadingDialog = null;
                }
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the same error box as LoginFail but keeps the No button. When the user confirms,
        /// it starts a new login on the current login window. Only TCoreLoginWindow3 and
        /// TCoreLoginWindow4 are handled. Any other login window type, or a dialog closed without
        /// confirming, ends without a retry.
        /// </summary>
        void LoginFailRetryAlways()
        {
            try
            {
                TCoreAPI.DialogWindow _dialog_window = new TCoreAPI.DialogWindow(false);
                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                {
                    _dialog_window.Owner = System.Windows.Application.Current.MainWindow;
                }
                if (loginWin.IsLoaded)
                {
                    _dialog_window.Owner = MainContent.loginWin;
                }

                _dialog_window.txtBlock1.Text = Common.loginData.ErrMsg;

                _dialog_window.Width = 350;
                _dialog_window.ShowDialog();
                // ShowDialog blocks until the box closes, so DialogResult holds the user's final
                // answer here. A null or false result skips the retry.
                if (_dialog_window.DialogResult == true)
                {
                    // The two window types take different DoLogin argument lists, so each one is
                    // cast and called with its own arguments.
                    if (MainContent.loginWin is TCoreLoginWindow3)
                    {
                        TCoreLoginWindow3 _check_login_win = MainContent.loginWin as TCoreLoginWindow3;
                        if (_check_login_win != null)
                        {
                            _check_login_win.DoLogin(true, 1);
                        }
                    }
                    else if (MainContent.loginWin is TCoreLoginWindow4)
                    {
                        TCoreLoginWindow4 _check_login_win = MainContent.loginWin as TCoreLoginWindow4;
                        if (_check_login_win != null)
                        {
                            _check_login_win.DoLogin(true, 1, false, false);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        /// <summary>
        /// Follows the same steps as LoginFail: a modal error box with only the confirm button,
        /// text from Common.loginData.ErrMsg, width 350 and no follow-up action.
        /// </summary>
        void LoginFail2()
        {
            try
            {
                TCoreAPI.DialogWindow _dialog_window = new TCoreAPI.DialogWindow(false);
                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                {
                    _dialog_window.Owner = System.Windows.Application.Current.MainWindow;
                }
                if (loginWin.IsLoaded)
                {
                    _dialog_window.Owner = MainContent.loginWin;
                }
                
                _dialog_window.btn_no.Visibility = Visibility.Hidden;
                _dialog_window.txtBlock1.Text = Common.loginData.ErrMsg;
                _dialog_window.Width = 350;
                _dialog_window.ShowDialog();
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        /// <summary>
        /// Follows the same flow as LoginFailRetryAlways. After a confirmed answer it calls DoLogin
        /// on a TCoreLoginWindow3 or TCoreLoginWindow4 with that type's own arguments.
        /// </summary>
        void LoginFailRetry()
        {
            try
            {
                TCoreAPI.DialogWindow _dialog_window = new TCoreAPI.DialogWindow(false);
                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                {
                    _dialog_window.Owner = System.Windows.Application.Current.MainWindow;
                }
                if (loginWin.IsLoaded)
                {
                    _dialog_window.Owner = MainContent.loginWin;
                }
                
                _dialog_window.txtBlock1.Text = Common.loginData.ErrMsg;

                _dialog_window.Width = 350;
                _dialog_window.ShowDialog();
                if (_dialog_window.DialogResult == true)
                {
                    if (MainContent.loginWin is TCoreLoginWindow3)
                    {
                        TCoreLoginWindow3 _check_login_win = MainContent.loginWin as TCoreLoginWindow3;
                        if (_check_login_win != null)
                        {
                            _check_login_win.DoLogin(true, 1);
                        }
                    }
                    else if (MainContent.loginWin is TCoreLoginWindow4)
                    {
                        TCoreLoginWindow4 _check_login_win = MainContent.loginWin as TCoreLoginWindow4;
                        if (_check_login_win != null)
                        {
                            _check_login_win.DoLogin(true, 1, false, false);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the address stored under MemberActivateUrl through ShowWebPage, passing loginWin
        /// as the first argument.
        /// </summary>
        void RegisterWatchingCustom()
        {
            try
            {
                ShowWebPage(loginWin, Func.GetAppGlobalPermanentData("MemberActivateUrl"), true);
            }
            catch (Exception _ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
            }
        }

        public partial class layout_appid
        {
            /// <summary>
            /// layout_appid holds one app entry of a layout: its appid, position (x, y), size
            /// (width, height), status, uid and layout_name.
            /// </summary>
            int _x = 0;
            int _y = 0;
            int _width = 0;
            int _height = 0;
            /// <summary>
            /// status starts at 1 rather than 0, both here and in the constructor, and nothing in
            /// this class checks its range.
            /// </summary>
            int _status = 1;
            string _appid = "";
            string _uid = "";
            string _layout_name = "";

            /// <summary>
            /// Resets the fields to the values their initializers already gave. The exception is
            /// _layout_name, which keeps its initializer value of an empty string.
            /// </summary>
            public layout_appid()
            {
                this._appid = "";
                this._x = 0;
                this._y = 0;
                this._width = 0;
                this._height = 0;
                this._status = 1;
                this._uid = "";
            }

            /// <summary>
            /// This property and the ones below pass straight through to their backing fields with
            /// no validation, so negative sizes or null strings are stored as given.
            /// </summary>
            public string appid
            {
                get { return this._appid; }
                set { this._appid = value; }
            }

            public int x
            {
                get { return this._x; }
                set { this._x = value; }
            }

            public int y
            {
                get { return this._y; }
                set { this._y = value; }
            }

            public int width
            {
                get { return this._width; }
                set { this._width = value; }
            }

            public int height
            {
                get { return this._height; }
                set { this._height = value; }
            }

            public int status
            {
                get { return this._status; }
                set { this._status = value; }
            }

            public string uid
            {
                get { return this._uid; }
                set { this._uid = value; }
            }

            public string layout_name
            {
                get { return this._layout_name; }
                set { this._layout_name = value; }
            }
        }    

        /// <summary>
        /// TradingAccount is a plain field holder for one trading login. It has no constructor and
        /// no checks, so every string starts as null and Encode starts as 0 until assigned.
        /// </summary>
        public class TradingAccount
        {
            /// <summary>
            /// 交易主機IP
            /// </summary>
            public string Server;
            /// <summary>
            /// 交易帳號
            /// </summary>
            public string Account;
            /// <summary>
            /// 原始交易密碼
            /// </summary>
            public string Password;
            /// <summary>
            /// 交易密碼加密
            /// 0:does not encode
            /// 1:encoded
            /// </summary>
            public int Encode;
        }

        /// <summary>
        /// Hides the value in a PASSWORD= pair before a parameter string is logged. The pattern
        /// matches PASSWORD= plus every following character up to the next &amp; or the end of the
        /// string. For example, "ACCOUNT_MASK=B1&amp;PASSWORD=1234&amp;EXPIRE=1" becomes
        /// "ACCOUNT_MASK=B1&amp;PASSWORD=***&amp;EXPIRE=1", and a bare "PASSWORD=" also becomes
        /// "PASSWORD=***". A string without PASSWORD= comes back unchanged.
        /// </summary>
        static string MaskPasswordParam(string parameter)
        {
            // Null is returned as null because Regex.Replace throws on a null input.
            if (parameter == null)
            {
                return parameter;
            }
            return Regex.Replace(parameter, "PASSWORD=[^&]*", "PASSWORD=***");
        }
        
        /// <summary>
        /// Dispatches a pushed topic by name. SplashWindow is called first for every topic,
        /// including topics that no case matches. Each matched case captures strParam, plus pvparam
        /// for the two-step case, in a closure and queues it with Dispatcher.BeginInvoke. As a
        /// result, this method returns before any window opens, and the dialogs run on the
        /// control's dispatcher thread. Exceptions inside a queued closure are caught and logged
        /// there.
        /// </summary>
        void receivedTopic(string strTopic, int lParam, string strParam, string pvparam)
        {
            SplashWindow();
            switch (strTopic)
            {
                // The three password-change topics share one handler. strTopic is checked inside
                // it to pick the title, and only TRADE.FIRSTNEEDCHANGE can produce a skippable
                // dialog or be recorded in list_changePwd_brokerAcc.
                case "TRADE.FIRSTNEEDCHANGE":
                case "TRADE.WEAKEXPIRENEEDCHANGE":
                case "TRADE.EXPIRENEEDCHANGE":
                    {
                        Action action = delegate()
                        {
                            try
                            {
                                DialogWindow_ChangePassword _win_change_pwd = null;
                                // The broker id is the second ':'-separated field of strParam, so
                                // "X:B1:Ignore" gives "B1". With no ':' the index throws, the
                                // catch logs the exception and no dialog is shown.
                                string _broker_id = strParam.Split(':')[1];
                                // Only one change-password window is kept per broker id. An open
                                // window for the same id is closed before the new one replaces it
                                // in the dictionary.
                                if (dict_changePwd_win.ContainsKey(_broker_id))
                                {
                                    _win_change_pwd = dict_changePwd_win[_broker_id];
                                }
                                if (_win_change_pwd != null)
                                {
                                    _win_change_pwd.Close();
                                }

                                // The page stays grayed while the dialog is up, because nothing in
                                // this handler calls GrayWindow(false). Page_IsEnabledChanged is
                                // the method that clears it.
                                GrayWindow(true);

                                bool _isSkip = false;
                                // The dialog is built as skippable only for a first-login change
                                // whose parameter contains ":Ignore". Expiry topics are never
                                // skippable, even when that text is present.
                                if (strTopic == "TRADE.FIRSTNEEDCHANGE" && strParam.Contains(":Ignore"))
                                {
                                    _isSkip = true;
                                }
                                _win_change_pwd = new DialogWindow_ChangePassword(0, _isSkip);
                                dict_changePwd_win[_broker_id] = _win_change_pwd;
                                // The dialog receives the whole strParam, not just the broker id.
                                _win_change_pwd.m_broker_account = strParam;
                                if (strTopic == "TRADE.FIRSTNEEDCHANGE")
                                {
                                    _win_change_pwd.Title = (Func.GetResource("APPM.k1901", "First Time Login Change Password")).ToString();
                                }
                                else if (strTopic == "TRADE.WEAKEXPIRENEEDCHANGE")
                                {
                                    _win_change_pwd.Title = (Func.GetResource("APPM.k1921", "Weak Password Expired Change Password")).ToString();
                                }
                                else if (strTopic == "TRADE.EXPIRENEEDCHANGE")
                                {
                                    _win_change_pwd.Title = (Func.GetResource("APPM.k1922", "Password Expired Change Password")).ToString();
                                }

                                _win_change_pwd.ShowInTaskbar = false;
                                _win_change_pwd.Topmost = true;
                                
                                // With MainWindowPostfix "4" the dialog is centered on screen and
                                // the main window is left as it is. Otherwise the main window is
                                // shown first.
                                if (MainWindowPostfix == "4")
                                {
                                    _win_change_pwd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                                else
                                {
                                    ShowMainWindow(true);
                                }

                                if (strTopic == "TRADE.FIRSTNEEDCHANGE")
                                {
                                    // Each broker id is recorded once. A repeated first-login
                                    // topic for the same id adds no duplicate.
                                    if (list_changePwd_brokerAcc.Contains(_broker_id) == false)
                                    {
                                        list_changePwd_brokerAcc.Add(_broker_id);
                                    }
                                }
                                

                                // Blocks this queued closure until the user closes the dialog, and
                                // the code after it reacts to the result.
                                _win_change_pwd.ShowDialog();

                                if (dict_changePwd_win.ContainsKey(strParam))
                                {
                                    dict_changePwd_win.Remove(strParam);
                                }

                                if (_win_change_pwd != null)
                                {
                                    // After a confirmed change, for a logged-in user, the
                                    // connection window is shown, activated and moved to the
                                    // current screen if it exists; otherwise the main window is
                                    // shown. An empty login_id leaves every window as it is.
                                    if (_win_change_pwd.DialogResult == true)
                                    {
                                        _win_change_pwd = null;
                                        if (login_id != "")
                                        {
                                            if (connWin != null)
                                            {
                                                connWin.Show();
                                                connWin.Activate();
                                                Common.ShowWindowInCurrentScreen(connWin);
                                            }
                                            else
                                            {
                                                ShowMainWindow(true);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // If the dialog closed without confirming and
                                        // NewAppManager is "2" or MainWindowPostfix is "4", a
                                        // logged-in user gets the same restore as after a
                                        // confirmed change. Otherwise the TCore process is killed,
                                        // ConnectTCore is called and the main window is shown,
                                        // whether or not anyone is logged in.
                                        if (NewAppManager == "2" || MainWindowPostfix == "4")
                                        {
                                            if (login_id != "")
                                            {
                                                _win_change_pwd = null;
                                                if (connWin != null)
                                                {
                                                    connWin.Show();
                                                    connWin.Activate();
                                                    Common.ShowWindowInCurrentScreen(connWin);
                                                }
                                                else
                                                {
                                                    ShowMainWindow(true);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            _win_change_pwd = null;
                                            KillProcess("TCore", false, true);
                                            ConnectTCore();
                                            ShowMainWindow(true);
                                        }
                                    }
                                }
                            }
                            catch (Exception _ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
                            }
                        };
                        // The work is queued rather than run inline, so the dialog is created on
                        // the dispatcher's thread and this call returns at once.
                        Dispatcher.BeginInvoke(action);
                    }
                    break;
                // Shows or reuses a settlement window for each broker account. It then either
                // leaves the decision to the user or answers automatically by publishing
                // CTP_SETTLEMENT with "<broker_acc>,OK".
                case "CTP_SETTLEMENT":
                    {
                        Action action = delegate()
                        {
                            try
                            {
                                string _broker_account_id = "";
                                ShowSettlementWindow _settlement_win = null;
                                // The two parameter shapes are told apart by their '@' count. Four
                                // or more '@'-separated parts means the account id is the first
                                // part and the window gets mode 1, so "A1@x@y@z" gives id "A1" and
                                // mode 1. Fewer parts means mode 0, and the id is taken from the
                                // ':' form below.
                                String[] strlist = strParam.Split(new string[] { "@" }, StringSplitOptions.None);
                                if (strlist.Count() >= 4)
                                {
                                    _broker_account_id = strlist[0];
                                    // An existing window for the account is updated in place with
                                    // ShowMessage instead of a second window being opened. A new
                                    // window is stored so later topics for the same account reach
                                    // it.
                                    if (dict_settlementWin.ContainsKey(_broker_account_id))
                                    {
                                        _settlement_win = dict_settlementWin[_broker_account_id];
                                        _settlement_win.ShowMessage(strParam, 1);
                                    }
                                    else
                                    {
                                        _settlement_win = new ShowSettlementWindow(strParam, 1);
                                        dict_settlementWin[_broker_account_id] = _settlement_win;
                                    }
                                }
                                else
                                {
                                    // For the shorter form, the id is the text before the first
                                    // ':', cut again at the first '@', so "B1-123@x:msg" gives
                                    // "B1-123". Without any ':' the id stays empty and is used as
                                    // the dictionary key as it is.
                                    string[] strlist2 = strParam.Split(':');
                                    if (strlist2.Length > 1)
                                    {
                                        _broker_account_id = strlist2[0];
                                        string[] strlist3 = _broker_account_id.Split('@');
                                        _broker_account_id = strlist3[0];
                                    }
                                    if (dict_settlementWin.ContainsKey(_broker_account_id))
                                    {
                                        _settlement_win = dict_settlementWin[_broker_account_id];
                                        _settlement_win.ShowMessage(strParam, 0);
                                    }
                                    else
                                    {
                                        _settlement_win = new ShowSettlementWindow(strParam, 0);
                                        dict_settlementWin[_broker_account_id] = _settlement_win;
                                    }
                                }

                                // The ShowAutoCheckSettlement setting is read, with default "0",
                                // only when LoginWindowKey is non-empty and not "Algo". For "Algo"
                                // or an empty key the value is forced to "1".
                                string loginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey");
                                string showAutoCheckSettlement = "";
                                if (loginWindowKey != "Algo" && loginWindowKey != "")
                                {
                                    showAutoCheckSettlement = (Func.GetAppCommonProperty("ShowAutoCheckSettlement", "0")).ToString();
                                }
                                else
                                {
                                    showAutoCheckSettlement = "1";
                                }

                                // The window is shown to the user unless the account is in
                                // list_autoCheckSettlement_account and the setting is not "0". For
                                // example, a listed account with setting "1" takes the automatic
                                // branch, while a listed account with "0", or an unlisted account,
                                // shows the window.
                                if (list_autoCheckSettlement_account.Contains(_broker_account_id) == false || showAutoCheckSettlement == "0")
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, "NO AutoCheckSettlement broker_acc=" + _broker_account_id);
                                    try
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, "show settlement window broker_acc=" + _broker_account_id);
                                        // Show is modeless, so the code below runs right after the
                                        // window appears without waiting for the user.
                                        _settlement_win.Show();
                                        _settlement_win.Activate();
                                    }
                                    catch (Exception _ex)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
                                    }

                                    try
                                    {

                                        foreach (string _url in list_do_not_show_margin_center_url)
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG, this, "list_do_not_show_margin_center_url......" + _url);
                                        }

                                        // list_do_not_show_margin_center_url works as a one-time
                                        // skip. An account found in it is removed and the page is
                                        // not opened this time, so the next settlement for that
                                        // account goes through the normal checks again.
                                        if (list_do_not_show_margin_center_url.Contains(_broker_account_id) == false)
                                        {
                                            bool _isShow = true;
                                            // Searches the logged-in connections for one whose
                                            // BrokerID-InventorID pair equals the account id. The
                                            // page is suppressed for AccountType "S", or for a
                                            // type containing "O" that has a non-empty Level. If
                                            // no connection matches, _isShow stays true.
                                            foreach (SystemManager.ConnectionData _connData in SystemManager.ConnectionWindow.connDatas_login)
                                            {
                                                if (_broker_account_id == _connData.BrokerID + "-" + _connData.InventorID)
                                                {
                                                    if (_connData.AccountType == "S" || (_connData.AccountType.Contains("O") && _connData.Level != ""))
                                                    {
                                                        _isShow = false;
                                                        Func.SystemLogger(LogStatus.DEBUG, this, "AccountType=" + _connData.AccountType + " Level=" + _connData.Level + " --> no need to show Margin Center web page");
                                                        break;
                                                    }
                                                }
                                            }
                                            if (_isShow == true)
                                            {
                                                Func.SystemLogger(LogStatus.DEBUG, this, "list_do_not_show_margin_center_url do not have " + _broker_account_id + " -> show Margin Center web page");

                                                // An empty MarginCenterUrl skips opening the page.
                                                // Otherwise the URL is handed to Process.Start.
                                                string _url = Func.GetAppGlobalPermanentData("MarginCenterUrl");
                                                if (_url != "")
                                                {
                                                    Process.Start(new ProcessStartInfo(_url));
                                                }

                                                
                                            }

                                        }
                                        else
                                        {
                                            list_do_not_show_margin_center_url.Remove(_broker_account_id);
                                            Func.SystemLogger(LogStatus.DEBUG, this, "list_do_not_show_margin_center_url remove " + _broker_account_id);
                                        }

                                    }
                                    catch (Exception)
                                    {

                                    }

                                    // Any exception in the margin-page block above is swallowed
                                    // without logging, so it does not stop this reply step.
                                    try
                                    {
                                        // The approval is published only when the window's
                                        // DialogResult is true. The published text is the window's
                                        // broker_acc followed by ",OK", with an empty string
                                        // passed as the ref argument.
                                        if (_settlement_win.DialogResult == true)
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG, this, "(manual) send topic CTP_SETTLEMENT lParam=0 strParam=" + _settlement_win.broker_acc + ",OK");
                                            object _pvparam = "";
                                            memberAPI.TopicPublish("CTP_SETTLEMENT", 0, _settlement_win.broker_acc + ",OK", ref _pvparam);
                                        }
                                    }
                                    catch (Exception _ex)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace);
                                    }
                                }
                                else
                                {
                                    // In the automatic branch, the window was still created or
                                    // updated above but is never shown, and the approval is
                                    // published at once without any user input.
                                    Func.SystemLogger(LogStatus.DEBUG, this, "AutoCheckSettlement broker_acc=" + _broker_account_id);

                                    //自動按核可後送sendtopic
                                    Func.SystemLogger(LogStatus.DEBUG, this, "(auto) send topic CTP_SETTLEMENT lParam=0 strParam=" + _settlement_win.broker_acc + ",OK");
                                    object _pvparam = "";
                                    memberAPI.TopicPublish("CTP_SETTLEMENT", 0, _settlement_win.broker_acc + ",OK", ref _pvparam);
                                }


                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                        };
                        Dispatcher.BeginInvoke(action);
                    }
                    break;
                // Asks the user for a verification code for the account mask in strParam and
                // always sends a reply. The reply is "PASSWORD=<code>" when the dialog is
                // confirmed and a bare "PASSWORD=" when it is cancelled.
                case "TRADE.REQUESTAUTHENTICATION":
                    {
                        Action action = delegate()
                        {
                            try
                            {
                                AuthenticationWindow _auth_win = new AuthenticationWindow(strParam);
                                // The owner checks run in order, and each later match overwrites
                                // the earlier one. A visible win_broker therefore wins over a
                                // visible connWin, which wins over the main window. If none of
                                // them is visible, the dialog has no owner and relies on Topmost.
                                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.Visibility == Visibility.Visible && System.Windows.Application.Current.MainWindow.IsLoaded)
                                {
                                    _auth_win.Owner = System.Windows.Application.Current.MainWindow;
                                }
                                if (connWin != null && connWin.Visibility == Visibility.Visible)
                                {
                                    _auth_win.Owner = connWin;
                                }
                                if (win_broker != null && win_broker.Visibility == Visibility.Visible)
                                {
                                    _auth_win.Owner = win_broker;
                                }
                                _auth_win.Topmost = true;
                                _auth_win.ShowDialog();

                                // The text box is read even after a cancel, but only a confirmed
                                // result puts its text into the parameter.
                                string strQueryParam = _auth_win.textBox_code.Text;
                                string parameter = "";

                                if (_auth_win.DialogResult == true)
                                {
                                    parameter = "PASSWORD=" + strQueryParam;
                                }
                                else
                                {
                                    parameter = "PASSWORD=";
                                }
                                                            
                                // QuoteAPI is preferred, and memberAPI is used only when QuoteAPI
                                // is null. With both null, nothing is sent. Both routes pass the
                                // parameter through MaskPasswordParam before logging, so these log
                                // lines never contain the typed code.
                                if (QuoteAPI != null)
                                {
                                    QuoteAPI.GeneralQuery(0, "VERTIFICATE", parameter, 1, strParam);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "GeneralQuery strQueryName=VERTIFICATE strQueryParam=" + MaskPasswordParam(parameter) + " strAcctMask=" + strParam);
                                }
                                else if (memberAPI != null)
                                {
                                    object _func_name = "ACCOUNT:VERTIFICATE";
                                    // On the memberAPI route the account mask travels inside the
                                    // parameter as &ACCOUNT_MASK=, while GeneralQuery receives it
                                    // as a separate argument.
                                    memberAPI.DoSomething(10, 0, parameter + "&ACCOUNT_MASK=" + strParam, ref _func_name);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "DoSomething FuncType=10 param2=" + MaskPasswordParam(parameter) + "&ACCOUNT_MASK=" + strParam + " param3=ACCOUNT:VERTIFICATE");
                                }
                            }
                            catch (Exception _ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                        };
                        Dispatcher.BeginInvoke(action);
                    }
                    break;
                // In this two-step variant the dialog also receives pvparam, and the account comes
                // from the dialog's broker_acc instead of directly from strParam.
                case "TRADE.REQUESTAUTHENTICATION2":
                    {
                        Action action = delegate()
                        {
                            try
                            {
                                AuthenticationTwoStepWindow _auth_win = new AuthenticationTwoStepWindow(strParam, pvparam);
                                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.Visibility == Visibility.Visible && System.Windows.Application.Current.MainWindow.IsLoaded)
                                {
                                    _auth_win.Owner = System.Windows.Application.Current.MainWindow;
                                }
                                if (connWin != null && connWin.Visibility == Visibility.Visible)
                                {
                                    _auth_win.Owner = connWin;
                                }
                                if (win_broker != null && win_broker.Visibility == Visibility.Visible)
                                {
                                    _auth_win.Owner = win_broker;
                                }
                                _auth_win.Topmost = true;
                                _auth_win.ShowDialog();

                                string strQueryParam = _auth_win.textBox_code.Text;
                                // ACCOUNT_MASK is placed first. A confirmed code gives, for
                                // example, "ACCOUNT_MASK=B1-123&PASSWORD=654321", and a cancelled
                                // dialog gives "ACCOUNT_MASK=B1-123&PASSWORD=", which is still
                                // sent.
                                string BrokerAcct = "ACCOUNT_MASK=" + _auth_win.broker_acc;
                                string parameter = "";

                                if (_auth_win.DialogResult == true)
                                {
                                    parameter = BrokerAcct + "&PASSWORD=" + strQueryParam;
                                }
                                else
                                {
                                    parameter = BrokerAcct + "&PASSWORD=";
                                }

                                // A non-null list_contact selects the DDA-code query, with
                                // ES9VERTIFICATETYPE set to N when the remember box is ticked and
                                // T otherwise. A null list selects the plain query, with EXPIRE=1
                                // or EXPIRE=0 taken from the same box. Example: no contact list,
                                // code 654321 and the box ticked give
                                // "ACCOUNT_MASK=B1-123&PASSWORD=654321&EXPIRE=1", which is logged
                                // with PASSWORD=***.
                                if (_auth_win.list_contact != null)
                                {
                                    if (_auth_win.checkBox_remember.IsChecked == true)
                                    {
                                        //選中該值，下一次不再提示輸入
                                        parameter = parameter + "&ES9VERTIFICATETYPE=N";
                                    }
                                    else
                                    {
                                        parameter = parameter + "&ES9VERTIFICATETYPE=T";
                                    }

                                    // The same QuoteAPI-first choice applies as in the one-step
                                    // case. Here the memberAPI parameter already holds
                                    // ACCOUNT_MASK, so nothing is appended to it.
                                    if (QuoteAPI != null)
                                    {
                                        QuoteAPI.GeneralQuery(0, "VERTIFICATE_DDA_CODE", parameter, 1, _auth_win.broker_acc);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "GeneralQuery strQueryName=VERTIFICATE_DDA_CODE strQueryParam=" + MaskPasswordParam(parameter) + " strAcctMask=" + _auth_win.broker_acc);
                                    }
                                    else if (memberAPI != null)
                                    {
                                        object _func_name = "ACCOUNT:VERTIFICATE_DDA_CODE";
                                        memberAPI.DoSomething(10, 0, parameter, ref _func_name);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "DoSomething FuncType=10 param2=" + MaskPasswordParam(parameter) + " param3=ACCOUNT:VERTIFICATE_DDA_CODE");
                                    }
                                }
                                else
                                {
                                    if (_auth_win.checkBox_remember.IsChecked == true)
                                    {
                                        parameter = parameter + "&EXPIRE=1";
                                    }
                                    else
                                    {
                                        parameter = parameter + "&EXPIRE=0";
                                    }

                                    if (QuoteAPI != null)
                                    {
                                        QuoteAPI.GeneralQuery(0, "VERTIFICATE", parameter, 1, _auth_win.broker_acc);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "GeneralQuery strQueryName=VERTIFICATE strQueryParam=" + MaskPasswordParam(parameter) + " strAcctMask=" + _auth_win.broker_acc);
                                    }
                                    else if (memberAPI != null)
                                    {
                                        object _func_name = "ACCOUNT:VERTIFICATE";
                                        memberAPI.DoSomething(10, 0, parameter, ref _func_name);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "DoSomething FuncType=10 param2=" + MaskPasswordParam(parameter) + " param3=ACCOUNT:VERTIFICATE");
                                    }
                                }
                            }
                            catch (Exception _ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                        };
                        Dispatcher.BeginInvoke(action);
                    }
                    break;
                // Expects strParam to be a JSON object with Title and Msg and an optional AppID.
                // Text that parses to something other than an object gives null and is ignored.
                // Invalid JSON, or a missing Title or Msg, throws and is logged with the topic and
                // the parameter.
                case "TRADE.NEWPUSB":
                    {
                        Action action = delegate()
                        {
                            try
                            {
                                JObject json = JsonConvert.DeserializeObject(strParam) as JObject;
                                if (json != null)
                                {
                                    string _title = json["Title"].ToString();
                                    string _msg = json["Msg"].ToString();
                                    string _appid = "";
                                    if (json["AppID"] != null)
                                    {
                                        _appid = json["AppID"].ToString();
                                    }

                                    // The third argument is always empty here. AppID is passed
                                    // through as found, or as an empty string when it is absent.
                                    ShowSystemTrayMessage(_title, _msg, "", _appid);
                                }
                            }
                            catch (Exception _ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                        };
                        Dispatcher.BeginInvoke(action);
                    }
                    break;
                // Runs DoSystemUpdate on the dispatcher. strParam is used only in the error log.
                case "SYSTEM.SYSTEMUPDATE":
                    {
                        Action action = delegate()
                        {
                            try
                            {
                                DoSystemUpdate();
                            }
                            catch (Exception _ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, _ex.Message + Environment.NewLine + _ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                        };
                        Dispatcher.BeginInvoke(action);
                    }
                    break;
                // Any other topic is ignored after the SplashWindow call at the top.
                default:
                    {
                    }
                    break;
            }
        }

    }
}
