/*
 * Launches the manager's external apps and handles several server events, next to Win32-shaped
 * structures used for native calls. ExecuteApp builds a ProcessStartInfo whose environment
 * variables carry login, proxy, culture and mode settings, and starts the program. A background
 * task then waits for the new window and either restores its saved placement or brings an existing
 * copy forward, and it posts every UI change back through the dispatcher. The event handlers show
 * dialogs or update stored membership state, and the black-list handler can end the application
 * through CloseSystem. Each method catches and logs its own exceptions instead of throwing to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using System.Diagnostics;
using System.IO;
using I4Framework;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Data;
using System.ComponentModel;
using WebModules;
using System.Windows.Media;
using System.Threading;
using System.Globalization;
using System.Threading.Tasks;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.Windows.Media.Animation;
using System.Security.Principal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using System.Windows.Media.Effects;
using System.Text.RegularExpressions;
using TCoreAPI;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Two unsigned 32-bit fields in Win32 LASTINPUTINFO order, a size field then a tick count,
        /// so the order must not change.
        /// </summary>
        internal struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        /// <summary>
        /// Carries one command message as a numeric type, a numeric code and its text.
        /// </summary>
        private struct MemberAPICommandMsgStruct
        {
            public int MsgType;
            public int MsgCode;
            public string MsgString;
        }

        /// <summary>
        /// Holds one topic notification: the topic name plus an integer and two string parameters,
        /// kept under their existing names.
        /// </summary>
        private struct MemberAPIOnSetTopicStruct
        {
            public string strTopic;
            public int lParam;
            public string strParam;
            public string pvparam;
        }

        /// <summary>
        /// Field order follows Win32 PROCESS_INFORMATION, with the process and thread handles first
        /// and then their ids.
        /// </summary>
        internal struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        /// <summary>
        /// Mirrors Win32 STARTUPINFO field by field, with cb as the size field; the two shorts and
        /// the pointer must stay in this order for the three standard handles to sit at matching
        /// offsets.
        /// </summary>
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// Field order follows the Win32 SYSTEMTIME layout, where wDayOfWeek sits between wMonth
        /// and wDay; reordering would shift every later field.
        /// </summary>
        public struct SYSTEMTIME
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }

        /// <summary>
        /// Passed by reference to SetWindowPlacement in ExecuteApp. System.Drawing.Point and
        /// Rectangle supply two and four ints, so the structure totals eleven ints like the native
        /// one, and length is set to its Marshal size before each call.
        /// </summary>
        [Serializable]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public System.Drawing.Point ptMinPosition;
            public System.Drawing.Point ptMaxPosition;
            public System.Drawing.Rectangle rcNormalPosition;
        }

        /// <summary>
        /// Resets the trading account password for connData.InventorID under one broker id, chosen
        /// from the two broker fields.
        /// </summary>
        private void ConnectionRedirectDo(SystemManager.ConnectionData connData)
        {
            try
            {
                string BrokerID_reset_key = connData.SelectBrokerID;
                // SelectBrokerID wins, and BrokerID is used only when SelectBrokerID is null or
                // empty. If both are null, the IndexOf below throws and the catch logs it, so no
                // reset is attempted.
                if (string.IsNullOrEmpty(connData.SelectBrokerID)) BrokerID_reset_key = connData.BrokerID;
                // A list keeps only its first entry, e.g. "A01,B02" becomes "A01". Because IndexOf
                // must be above zero, a string that starts with a comma is passed on whole.
                if (BrokerID_reset_key.IndexOf(",") > 0) BrokerID_reset_key = BrokerID_reset_key.Split(',')[0];
                TradeAccountAPI.ResetAccountPassword(BrokerID_reset_key, connData.InventorID);
                // The log records both raw broker fields rather than the key actually used for the
                // reset.
                Func.SystemLogger(Define.LogStatus.DETAIL, this, new string[] { "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + connData.InventorID });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Removes a saved login through connWin.DeleteAccount; failures are logged with
        /// Application.Current as the source rather than this control.
        /// </summary>
        private void ConnectionRedirectDelete(string BrokerID, string LoginID)
        {
            try
            {
                connWin.DeleteAccount(BrokerID, LoginID);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Shows the black-list message and can end the application. A value of "2" in
        /// EnableBlackListProcess closes the system whatever the user answers, and any other value
        /// closes it only when the dialog result is true.
        /// </summary>
        private void BlackListDo(string EnableBlackListProcess, string MsgText)
        {
            try
            {
                // An already open black-list window is reused: SetData replaces its content and
                // Topmost raises it, so repeated messages do not stack dialogs. No modal call
                // happens on this path, so the DialogResult check below only sees an answer the
                // user has already given.
                if (BlackListWindow.isShowingWindow == true && BlackListWindow.self.IsLoaded)
                {
                    BlackListWindow.self.SetData(EnableBlackListProcess, MsgText);
                    BlackListWindow.self.Topmost = true;

                    if (EnableBlackListProcess == "2")
                    {
                        Func.SystemLogger(Define.LogStatus.DETAIL, this, new string[] { "MsgCode=-268 --> CloseSystem by force" });
                        bool normal_close = true;
                        CloseSystem(normal_close, false, true);
                        return;
                    }
                    else if(BlackListWindow.self != null)
                    {
                        if(BlackListWindow.self.DialogResult != null && BlackListWindow.self.DialogResult == true)
                        {
                            Func.SystemLogger(Define.LogStatus.DETAIL, this, new string[] { "MsgCode=-268 --> CloseSystem by user" });
                            bool normal_close = true;
                            CloseSystem(normal_close, false, true);
                            return;
                        }
                    }
                }
                else
                {
                    // Otherwise a new window is created and shown modally, and ShowDialog blocks
                    // this call until the user closes it, so the checks after it read the final
                    // answer.
                    BlackListWindow window = new BlackListWindow(EnableBlackListProcess, MsgText);

                    try
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        window.ShowInTaskbar = true;
                    }

                    window.Topmost = true;

                    window.ShowDialog();

                    // Mode "2" closes the system even when the user dismissed the dialog without
                    // confirming.
                    if (EnableBlackListProcess == "2")
                    {
                        Func.SystemLogger(Define.LogStatus.DETAIL, this, new string[] { "MsgCode=-268 --> CloseSystem by force" });
                        bool normal_close = true;
                        CloseSystem(normal_close, false, true);
                        return;
                    }
                    else
                    {
                        if (window.DialogResult != null && window.DialogResult == true)
                        {
                            Func.SystemLogger(Define.LogStatus.DETAIL, this, new string[] { "MsCode=-268 --> CloseSystem by user" });
                            bool normal_close = true;
                            CloseSystem(normal_close, false, true);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Tracks the smallest number of days left on the membership across calls. Only the entry
        /// for TACRegion counts, and a missing key or a non-numeric value leaves member_left_day,
        /// member_expire and is_member_expired unchanged.
        /// </summary>
        private void CheckMemberLeftDayDo(Dictionary<string, string> dict_expire)
        {
            try
            {
                string expire_str = "";

                if (dict_expire.TryGetValue(TACRegion, out expire_str))
                {
                    int expire_int = 0;

                    if (int.TryParse(expire_str, out expire_int))
                    {
                        // memberAPI turns the number into an expiry date string, which is parsed
                        // with the current culture and normalised to yyyy/MM/dd for member_expire.
                        // An unparseable string throws and is logged, and the state is left as it
                        // was.
                        string PermissionExpire = memberAPI.GetPermissionExpire(expire_int);
                        System.Diagnostics.Trace.WriteLine("GetPermissionExpire(" + expire_int + ") = " + PermissionExpire);

                        DateTime exp = Convert.ToDateTime(PermissionExpire);
                        PermissionExpire = exp.ToString("yyyy/MM/dd");
                        // Round-tripping through a date-only string gives today at midnight, so
                        // the difference counts from the start of today. TimeSpan.Days truncates
                        // toward zero: an expiry later today gives 0, and one 36 hours ahead gives
                        // 1.
                        DateTime now = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"), CultureInfo.InvariantCulture);
                        TimeSpan left = exp.Subtract(now);

                        // int.MinValue marks that nothing has been stored yet. A later call
                        // replaces the stored value only with a smaller raw day count: with 5
                        // stored, 30 is ignored and 2 replaces it. The new count is compared
                        // before clamping, so with 0 stored an expired -3 still replaces it and
                        // updates member_expire.
                        if (member_left_day == int.MinValue || left.Days < member_left_day)
                        {
                            member_left_day = left.Days;

                            if (member_left_day < 0) member_left_day = 0;

                            member_expire = PermissionExpire;

                            // Fewer than seven days sets the flag, and nothing in this method
                            // clears it, so it stays true once any call has set it.
                            if (member_left_day < 7)
                            {
                                is_member_expired = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Asks whether to log in again after a TCore login failure and, on a yes, repeats the
        /// login through the login window.
        /// </summary>
        private void TCoreLoginFailedDo(bool onlyLoginDCore)
        {
            try
            {
                // The message is three resource strings, joined one per line.
                string OverridedError = Func.GetResource("ForceLoginWindow.k04", "") + Environment.NewLine
                                      + Func.GetResource("ForceLoginWindow.k05", "") + Environment.NewLine
                                      + Func.GetResource("ForceLoginWindow.k06", "");

                TCoreAPI.DialogWindow ownDialog = new TCoreAPI.DialogWindow(false);

                // The owner is chosen in two steps: first the main window when it is shown and
                // loaded, then the login window when loaded, which wins because it is assigned
                // last. With neither, the dialog has no owner.
                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) ownDialog.Owner = Application.Current.MainWindow;
                if (loginWin.IsLoaded) ownDialog.Owner = loginWin;

                ownDialog.txtBlock1.Text = OverridedError;
                ownDialog.Width = 350;
                ownDialog.ShowDialog();

                // Only an explicit yes retries. The retry needs loginWin to be a
                // TCoreLoginWindow4, and for any other login window the answer has no effect;
                // onlyLoginDCore is passed through unchanged.
                if (ownDialog.DialogResult != null && ownDialog.DialogResult == true)
                {
                    TCoreLoginWindow4 WPFLoginWindow = loginWin as TCoreLoginWindow4;

                    if (WPFLoginWindow != null)
                    {
                        WPFLoginWindow.DoLogin(true, 0, true, onlyLoginDCore);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Shows error_msg_detail in a dialog owned by the same rule as in TCoreLoginFailedDo.
        /// </summary>
        private void AnotherLogoutDo(string error_msg_detail)
        {
            try
            {
                TCoreAPI.DialogWindow ownDialog = new TCoreAPI.DialogWindow(false);

                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) ownDialog.Owner = Application.Current.MainWindow;
                if (loginWin.IsLoaded) ownDialog.Owner = loginWin;

                // Hiding the No button leaves a single acknowledgement button. The result is never
                // read, so the call only blocks until the dialog closes.
                ownDialog.btn_no.Visibility = Visibility.Collapsed;
                ownDialog.txtBlock1.Text = error_msg_detail;
                ownDialog.Width = 350;
                ownDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Starts one app executable and returns right after Process.Start. Everything that waits
        /// on the new window runs on a background task and reaches the UI only through
        /// self.Dispatcher.BeginInvoke. Tags in appName choose the window mode, app supplies the
        /// saved placement and server address, and restoreOpenApp suppresses the early re-enable of
        /// the menu item.
        /// </summary>
        private void ExecuteApp(MainContent self, layout_appid app, string appId, string exeFileName, string appName, bool restoreOpenApp)
        {
            try
            {
                int silent_mode = 0;

                // Scans appName for #n tags, and the first tag whose number is 0, 3, 4 or 9 sets
                // silent_mode. For "Quote#7#4", 7 is skipped and 4 wins. A non-zero mode later
                // skips the foreground, placement and not-found steps. A number too large for int
                // makes Convert.ToInt32 throw, and nothing is launched.
                if (appName.IndexOf("#") != -1)
                {
                    MatchCollection MatchedCollection = Regex.Matches(appName, @"\#(\d+)");

                    foreach (Match match in MatchedCollection)
                    {
                        GroupCollection groupCollection = match.Groups;
                        int group_id = Convert.ToInt32(groupCollection[1].Value);

                        if (group_id == 0 || group_id == 3 || group_id == 4 || group_id == 9)
                        {
                            silent_mode = group_id;
                            break;
                        }
                    }
                }

                DialogWindow loadingWin = null;
                System.Threading.Timer appLoadingTimer = null;
                DialogWindow loadingDialog = null;

                String cmdStr = "";
                // SINGLE_APP_MODE is read with "1" as the second argument; when the result is "1",
                // the app gets the -child argument.
                var SingleAppMode = Func.GetAppGlobalPermanentData(Define.AppGlobalPermanentName.SINGLE_APP_MODE, "1").ToString();

                if (SingleAppMode == "1")
                {
                    cmdStr += "-child ";
                }

                Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "ExecuteApp Cmd=[" + cmdStr + "] Path=[" + exeFileName + " " + cmdStr + "]" });

                // A TreeNode entry is not a program. The app record goes to the header menu as an
                // ApplicationTreeView message, and the method returns before any process, task or
                // cleanup runs.
                if (exeFileName == "TreeNode")
                {
                    Func.SendMessage(self, Define.MessageType.HeaderMenu, app, "ApplicationTreeView");
                    return;
                }

                Process eprocess = new Process();
                ProcessStartInfo psinfo = new ProcessStartInfo();
                var hwnd = new IntPtr();

                try
                {
                    // Shell execute must be off for the EnvironmentVariables changes below to
                    // reach the child. EnvironmentVariables starts as a copy of this process's
                    // environment, so any variable not set here is inherited unchanged.
                    psinfo.UseShellExecute = false;
                    // Path.GetDirectoryName gives an empty string for a bare file name, so such an
                    // app starts in the launcher's current directory.
                    psinfo.WorkingDirectory = Path.GetDirectoryName(exeFileName);
                    psinfo.FileName = exeFileName;
                    psinfo.Arguments = cmdStr;
                    psinfo.EnvironmentVariables["IS_INTERNAL"] = self.reviewMode ? "1" : "0";

                    // Only RunMode 3 sets the flag to "1"; every other mode passes "0" explicitly.
                    if(dpsConnect.RunMode == 3) psinfo.EnvironmentVariables["TCORE_API_REVERSE"] = "1";
                    else psinfo.EnvironmentVariables["TCORE_API_REVERSE"] = "0";

                    // The three app-specific branches are exclusive and tested in order, so a path
                    // naming several products gets only the first matching block. The ucApiDemo
                    // block also needs historyForBackupComm and KernelMode 2; otherwise the later
                    // name checks are tried.
                    if(exeFileName.Contains("ucApiDemo.exe") && historyForBackupComm && dpsConnect.KernelMode == 2)
                    {
                        var BackupCommOverallPeriod = Func.GetAppGlobalPermanentData("BackupCommOverallPeriod", Define.KernelConfigOption.BackupCommOverallPeriod, false).ToString();
                        var BackupCommTotalAssetsByCoin = Func.GetAppGlobalPermanentData("BackupCommTotalAssetsByCoin", Define.KernelConfigOption.BackupCommTotalAssetsByCoin, false).ToString();

                        psinfo.EnvironmentVariables["UCBASE_BACKUPCOMM_OVERALLPERIOD"] = BackupCommOverallPeriod;
                        psinfo.EnvironmentVariables["UCBASE_BACKUPCOMM_TOTALASSETSBYCOIN"] = BackupCommTotalAssetsByCoin;
                    }
                    else if(exeFileName.Contains("EconomicTrend") && economicTrend)
                    {
                        // All fourteen values are read from global data and copied one to one into
                        // the UCBASE_ECONOMICTREND_ variables below.
                        var login_id = Func.GetAppGlobalPermanentData("login_id", "", false).ToString();
                        var login_pwd = Func.GetAppGlobalPermanentData("login_pwd", "", false).ToString();
                        var device_id = Func.GetAppGlobalPermanentData("device_id", "", false).ToString();
                        var customer_id = Func.GetAppGlobalPermanentData("customer_id", "", false).ToString();
                        var login_type = Func.GetAppGlobalPermanentData("login_type", "", false).ToString();
                        var balance_list = Func.GetAppGlobalPermanentData("balance_list", "", false).ToString();
                        var need_dialog = Func.GetAppGlobalPermanentData("need_dialog", "", false).ToString();
                        var root_index = Func.GetAppGlobalPermanentData("root_index", "", false).ToString();
                        var language = Func.GetAppGlobalPermanentData("language", "", false).ToString();
                        var help_login_id = Func.GetAppGlobalPermanentData("help_login_id", "", false).ToString();
                        var help_login_pwd = Func.GetAppGlobalPermanentData("help_login_pwd", "", false).ToString();
                        var help_device_id = Func.GetAppGlobalPermanentData("help_device_id", "", false).ToString();
                        var home_country = Func.GetAppGlobalPermanentData("home_country", "", false).ToString();
                        var home_country_code = Func.GetAppGlobalPermanentData("home_country_code", "", false).ToString();

                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_LOGINID"] = login_id;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_LOGINPWD"] = login_pwd;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_LOGINDEV"] = device_id;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_LOGINCOM"] = customer_id;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_LOGINTPE"] = login_type;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_BALANCELIST"] = balance_list;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_NEEDDIALOG"] = need_dialog;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_ROOTINDEX"] = root_index;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_LANGUAGE"] = language;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_HELPLOGINID"] = help_login_id;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_HELPLOGINPWD"] = help_login_pwd;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_HELPLOGINDEV"] = help_device_id;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_HOMECOUNTRIES"] = home_country;
                        psinfo.EnvironmentVariables["UCBASE_ECONOMICTREND_HOMECOUNTRIESCODE"] = home_country_code;
                    }
                    else if (exeFileName.Contains("FlashOrderM") || exeFileName.Contains("KLineFinder") || exeFileName.Contains("MBarChartM") || exeFileName.Contains("MQuoteM") || exeFileName.Contains("MK_SoundPlayer") || exeFileName.Contains("MTradeM") || exeFileName.Contains("OrderBookM"))
                    {
                        // Starts at "1". A non-zero Default.people_no, or a non-empty KernelParam2
                        // that matches default_pat, switches it to "0", and KernelParam2 is
                        // examined only when people_no is zero.
                        string EnableSuddenlyChangedProtocols = "1";

                        if(Default.people_no != 0)
                        {
                            EnableSuddenlyChangedProtocols = "0";
                        }
                        else
                        {
                            string val = dpsConnect.KernelParam2;

                            if (string.IsNullOrEmpty(val) == false && self.default_pat.IsMatch(val))
                            {
                                EnableSuddenlyChangedProtocols = "0";
                            }
                        }

                        psinfo.EnvironmentVariables[Define.AppCommandLine.ENABLE_SUDDENLY_CHANGED_PROTOCOLS] = EnableSuddenlyChangedProtocols;
                    }

                    // REST-enabled apps get four values under DEFAULT_ names, and only Culture is
                    // read with AppCulture as a second argument.
                    if (app.use_rest_api)
                    {
                        var SystemCategory = Func.GetAppGlobalPermanentData(Define.AppGlobalPermanentName.SYSTEM_CATEGORY).ToString();
                        var DepartmentList = Func.GetAppGlobalPermanentData(Define.AppGlobalPermanentName.DEPARTMENT_LIST).ToString();
                        var Language = Func.GetAppGlobalPermanentData(Define.AppCommandLine.LANGUAGE).ToString();
                        var Culture = Func.GetAppGlobalPermanentData(Define.AppCommandLine.CULTURE, AppCulture).ToString();

                        psinfo.EnvironmentVariables["DEFAULT_SYSTEM_CATEGORY"] = SystemCategory;
                        psinfo.EnvironmentVariables["DEFAULT_DEPARTMENT_LIST"] = DepartmentList;
                        psinfo.EnvironmentVariables["DEFAULT_" + Define.AppCommandLine.LANGUAGE] = Language;
                        psinfo.EnvironmentVariables["DEFAULT_" + Define.AppCommandLine.CULTURE] = Culture;
                    }

                    // Mode 4 minimizes the window and mode 9 hides it. Modes 0 and 3 keep the
                    // default style, and 3 differs from 0 only later, where any non-zero mode
                    // skips the foreground and placement steps.
                    if (silent_mode == 4)
                    {
                        psinfo.WindowStyle = ProcessWindowStyle.Minimized;
                    }
                    else if (silent_mode == 9)
                    {
                        psinfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }

                    // In review mode the host is app.server_ip when it passes IPCheck and
                    // DnnsAgentHost otherwise, and the proxy is always set to DefaultIP, even when
                    // DefaultIP is empty.
                    if (self.reviewMode)
                    {
                        if (Func.IPCheck(app.server_ip))
                        {
                            psinfo.EnvironmentVariables["TCORE_HOST_IP"] = app.server_ip;
                        }
                        else
                        {
                            psinfo.EnvironmentVariables["TCORE_HOST_IP"] = DnnsAgentHost;
                        }

                        psinfo.EnvironmentVariables["TCORE_PROXY_IP"] = DefaultIP;
                    }
                    else
                    {
                        // Outside review mode each variable is set only when a value exists:
                        // PreferredIP for the host, and DefaultIP or else
                        // HttpSetDataObj.GetProxyIP() for the proxy. When both proxy sources are
                        // empty, the child inherits this process's TCORE_PROXY_IP, if it has one.
                        if (string.IsNullOrEmpty(PreferredIP) == false)
                        {
                            psinfo.EnvironmentVariables["TCORE_HOST_IP"] = PreferredIP;
                        }

                        string ProxyIP = DefaultIP;

                        if (string.IsNullOrEmpty(ProxyIP))
                        {
                            ProxyIP = HttpSetDataObj.GetProxyIP();
                        }

                        if (string.IsNullOrEmpty(ProxyIP) == false)
                        {
                            psinfo.EnvironmentVariables["TCORE_PROXY_IP"] = ProxyIP;
                        }
                    }

                    psinfo.CreateNoWindow = false;
                    psinfo.ErrorDialog = false;
                    psinfo.RedirectStandardError = false;
                    psinfo.RedirectStandardInput = false;
                    psinfo.RedirectStandardOutput = false;

                    // If the start fails with a Win32Exception, the catch below handles it and the
                    // task is never created.
                    eprocess = Process.Start(psinfo);

                    // The task is not awaited, so ExecuteApp returns while the task polls for the
                    // window; eprocess and hwnd are captured and reassigned inside it.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // TickDownloader.exe skips the window search, placement and foreground
                            // steps, but the outer finally still runs GrayWindow(false) and
                            // re-enables its menu item.
                            if (psinfo.FileName.Contains("TickDownloader.exe") == false)
                            {
                                MyProcess2 anotherProc = new MyProcess2();
                                hwnd = anotherProc.FindWindowsHandle(eprocess.Id);

                                // Polls every 100 ms with a fresh Process object. There is no time
                                // limit: the loop ends when a handle is found or when a lookup
                                // throws, as GetProcessById does once the process has exited,
                                // which leaves hwnd zero.
                                while (hwnd == IntPtr.Zero)
                                {
                                    try
                                    {
                                        System.Threading.Thread.Sleep(100);
                                        eprocess.Refresh();
                                        eprocess = Process.GetProcessById(eprocess.Id);
                                        hwnd = anotherProc.FindWindowsHandle(eprocess.Id);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { "[ExecuteApp] 2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                        break;
                                    }
                                }

                                // Posted through the dispatcher because this code runs on a pool
                                // thread. It goes out as soon as the search ends, before any
                                // placement.
                                self.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal,
                                new ThreadStart(delegate()
                                {
                                    try
                                    {
                                        if ((loadingWin == null) || (loadingWin.IsLoaded == false))
                                        {
                                            GrayWindow(false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { "[ExecuteApp] 3-1 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                }));

                                try
                                {
                                    // Only a visible launch with a found window is raised. The
                                    // zero keyboard event gives this process recent input, which
                                    // Windows requires before SetForegroundWindow may change the
                                    // foreground window.
                                    if (hwnd != IntPtr.Zero && silent_mode == 0)
                                    {
                                        keybd_event(0, 0, 0, 0);

                                        Win32.ShowWindow(hwnd, (int)Win32.ShowWindowCommands.Show);
                                        Win32.SetForegroundWindow(hwnd);

                                        // Placement runs on its own thread, so the task reaches
                                        // its finally without waiting through the 500 ms pauses.
                                        new Thread(delegate ()
                                        {
                                            try
                                            {
                                                // Four passes, each after a 500 ms wait, apply the
                                                // saved placement again. A pass is skipped at once,
                                                // without waiting, when app is null or the process
                                                // reports no main window, and a pass that ends in
                                                // continue still counts.
                                                for (int i = 0; i <= 3; i++)
                                                {
                                                    if (app != null && eprocess.MainWindowHandle != IntPtr.Zero)
                                                    {
                                                        if (i == 0)
                                                            System.Threading.Thread.Sleep(500);
                                                        else
                                                            System.Threading.Thread.Sleep(500);

                                                        Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { i + "............restore layout size & position " + appId + " ProcessID=" + eprocess.Id});
                                                        Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............X=" + app.x });
                                                        Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............Y=" + app.y });
                                                        Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............Width=" + app.width });
                                                        Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............Height=" + app.height });
                                                        Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............Status=" + app.status });
                                                        Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............MainWindowTitle=" + eprocess.MainWindowTitle });
                                                        Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............ProcessName=" + eprocess.ProcessName});

                                                        // a and b are right minus left and bottom minus top,
                                                        // so app.width and app.height are read as edge
                                                        // coordinates. For example, x=100 with width=130
                                                        // gives a=30, which is under 50, so only the
                                                        // position is restored.
                                                        int a = app.width - app.x;
                                                        int b = app.height - app.y;

                                                        // -1 for both means no size was saved, so the pass
                                                        // is skipped and logged, and each later pass repeats
                                                        // the same skip.
                                                        if (app.width == -1 && app.height == -1)
                                                        {
                                                            Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............size error!! do not restore!!" });
                                                            continue;
                                                        }
                                                        else if (a < 50 || b < 50)
                                                        {
                                                            Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............size error!! just restore position" });

                                                            // Position-only placement: Width, Height and flags
                                                            // stay zero, and showCmd comes from app.status.
                                                            WINDOWPLACEMENT winPlace3 = new WINDOWPLACEMENT();


                                                            // length must hold the structure size before the
                                                            // native call, so it is set on each new instance.
                                                            winPlace3.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                                                            winPlace3.showCmd = app.status;
                                                            winPlace3.rcNormalPosition.X = app.x;
                                                            winPlace3.rcNormalPosition.Y = app.y;

                                                            bool ret = SetWindowPlacement(hwnd, ref winPlace3);
                                                            Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............ret=" + ret.ToString() + " ProcessID=" + eprocess.Id});
                                                            continue;
                                                        }

                                                        WINDOWPLACEMENT winPlace = new WINDOWPLACEMENT();
                                                        
                                                        winPlace.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                                                        winPlace.showCmd = app.status;
                                                        winPlace.rcNormalPosition.X = app.x;
                                                        winPlace.rcNormalPosition.Y = app.y;
                                                        // The saved width and height go unchanged into the
                                                        // Rectangle's Width and Height fields, with no
                                                        // subtraction of x or y.
                                                        winPlace.rcNormalPosition.Width = app.width;
                                                        winPlace.rcNormalPosition.Height = app.height;

                                                        bool ret2 = SetWindowPlacement(hwnd, ref winPlace);
                                                        Func.SystemLogger(Define.LogStatus.DETAIL, self, new string[] { "............ret=" + ret2.ToString() + " ProcessID=" + eprocess.Id});
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { "[ExecuteApp] 3-1-1 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                            }
                                        }).Start();
                                    }
                                    else
                                    {
                                        // No window was found, or the app is silent. For a visible
                                        // launch, the launcher looks for a running process with the
                                        // same executable path to bring forward instead.
                                        bool hwnd_got = false;

                                        using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                        using (ManagementObjectCollection processList = query.Get())
                                        {
                                            // Joins the running processes with the WMI process
                                            // list on process id to get each executable path. The
                                            // match is an exact, case-sensitive string comparison,
                                            // so a relative or differently cased exeFileName never
                                            // matches. Errors on single processes are swallowed so
                                            // the scan goes on, and with a non-zero silent_mode
                                            // the list is read but nothing can match.
                                            foreach (var item in Process.GetProcesses().Join(processList.Cast<ManagementObject>(), p => p.Id, mo => Convert.ToInt32(mo["ProcessId"]), (pp, mo) => new { Process = pp, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] }))
                                            {
                                                try
                                                {
                                                    if (silent_mode == 0 && item.Path != null && item.Path == exeFileName)
                                                    {
                                                        hwnd_got = true;

                                                        keybd_event(0, 0, 0, 0);

                                                        Win32.ShowWindow(anotherProc.FindWindowsHandle(item.Process.Id), (int)Win32.ShowWindowCommands.Show);
                                                        Win32.SetForegroundWindow(anotherProc.FindWindowsHandle(item.Process.Id));

                                                        break;
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                        }

                                        // When nothing was raised for a visible launch, a tip
                                        // dialog naming the app is shown on the UI thread; silent
                                        // launches get no tip.
                                        if (hwnd_got == false && silent_mode == 0)
                                        {
                                            self.Dispatcher.BeginInvoke(
                                            DispatcherPriority.Normal,
                                            new ThreadStart(delegate()
                                            {
                                                try
                                                {
                                                    DialogWindow tip2 = new DialogWindow(60, true, appName, "", true);

                                                    try
                                                    {
                                                        // Uses the same owner rule as the other dialogs, and
                                                        // MainWindowPostfix "4" centers the tip. If either
                                                        // setting throws, the tip is centered, shown in the
                                                        // taskbar and titled from the login window title
                                                        // resource plus the culture postfix.
                                                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) tip2.Owner = Application.Current.MainWindow;
                                                        if (MainWindowPostfix == "4") tip2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        tip2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                        tip2.ShowInTaskbar = true;
                                                        tip2.Title = (Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString())).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                                    }

                                                    tip2.ShowDialog();
                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                }
                                            }));
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { "[ExecuteApp] 3-2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                                finally
                                {
                                    // When not restoring previously open apps, a visible launch
                                    // re-enables its menu item here, right after the raise or the
                                    // tip, instead of waiting for the outer finally. An empty
                                    // appId sends nothing.
                                    if (restoreOpenApp == false && silent_mode == 0)
                                    {
                                        self.Dispatcher.BeginInvoke(
                                        DispatcherPriority.Normal,
                                        new ThreadStart(delegate()
                                        {
                                            try
                                            {
                                                if ((loadingWin == null) || (loadingWin.IsLoaded == false))
                                                {
                                                    if (appLoadingTimer != null)
                                                    {
                                                        appLoadingTimer.Dispose();
                                                        appLoadingTimer = null;
                                                    }

                                                    if (loadingDialog != null)
                                                    {
                                                        loadingDialog.Close();
                                                        loadingDialog = null;
                                                    }

                                                    if (appId != "")
                                                    {
                                                        Func.SendMessage(self, Define.MessageType.HeaderMenu, null, "EnableAppListItem" + appId);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { "[ExecuteApp] 3-3 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                            }
                                        }));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { "[ExecuteApp] 4 " + ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        finally
                        {
                            // Runs on every path through the task, including TickDownloader and
                            // caught errors, so GrayWindow(false) and the EnableAppListItem
                            // message follow any launch that got past Process.Start.
                            if ((loadingWin == null) || (loadingWin.IsLoaded == false))
                            {
                                self.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal,
                                new ThreadStart(delegate()
                                {
                                    try
                                    {
                                        GrayWindow(false);

                                        if (appLoadingTimer != null)
                                        {
                                            appLoadingTimer.Dispose();
                                            appLoadingTimer = null;
                                        }

                                        if (loadingDialog != null)
                                        {
                                            loadingDialog.Close();
                                            loadingDialog = null;
                                        }

                                        if (appId != "")
                                        {
                                            Func.SendMessage(self, Define.MessageType.HeaderMenu, null, "EnableAppListItem" + appId);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                }));
                            }
                        }
                    });
                }
                catch (Win32Exception ex2)
                {
                    // No task exists after a failed start, so the same cleanup runs here.
                    // Exception types other than Win32Exception skip this cleanup and are only
                    // logged by the outer catch.
                    self.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new ThreadStart(delegate()
                    {
                        try
                        {
                            if ((loadingWin == null) || (loadingWin.IsLoaded == false))
                            {
                                GrayWindow(false);

                                if (appLoadingTimer != null)
                                {
                                    appLoadingTimer.Dispose();
                                    appLoadingTimer = null;
                                }

                                if (loadingDialog != null)
                                {
                                    loadingDialog.Close();
                                    loadingDialog = null;
                                }

                                if (appId != "")
                                {
                                    Func.SendMessage(self, Define.MessageType.HeaderMenu, null, "EnableAppListItem" + appId);
                                }
                            }

                            // Only native error 740 shows the exception message to the user; other
                            // start failures, such as a missing file, are cleaned up without a
                            // message.
                            if (ex2.NativeErrorCode == 740)
                            {
                                System.Windows.MessageBox.Show(ex2.Message, appName, MessageBoxButton.OK);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Errors outside the start block, such as a tag number too large for int, end here
                // with no cleanup posted.
                Func.SystemLogger(Define.LogStatus.ERROR, self, new string[] { "[ExecuteApp] 5 " + ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
