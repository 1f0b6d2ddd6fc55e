using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using Microsoft.Win32;
using TCMemberLoginAPILib;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// The handlers HandleMemberAPIOnSetTopic and the command-message worker dispatch to, and the
    /// launcher's small services the other parts call (favourites, remembered trade passwords,
    /// idle lock, trade-account limits, regions and servers).
    /// </summary>
    public partial class MainContent : UserControl
    {
        private static string AppCulture => Prop.AppCulture;

        #region command messages of the member service
        /// <summary>
        /// Drains the member service's command messages (CommandMsgWorker runs it). Connection
        /// messages lock or unlock the screen and, once connected, subscribe the launcher's topics
        /// and connect the other clients; a sign-in's answer closes the "signing in" dialog and
        /// either completes the sign-in or shows why it failed; every other message goes to
        /// DequeueCommandMsg.
        /// </summary>
        public void DequeueCommandMsgQueue()
        {
            MemberAPICommandMsgStruct msg;
            while (CommandMsgQueue.TryDequeue(out msg))
            {
                try
                {
                    if (msg.MsgType == (int)MemberLoginAPI.MsgTypeDef.MSG_CONNECT_MESSAGE)
                    {
                        switch (msg.MsgCode)
                        {
                            case (int)MemberLoginAPI.ConnectMessage.CONNECT_STATUS_CONNECTED:
                                memberAPI_connected = true;
                                SubscribeTopics();
                                ConnectClients();
                                break;
                            case (int)MemberLoginAPI.ConnectMessage.CONNECT_STATUS_DISCONNECTED:
                            case (int)MemberLoginAPI.ConnectMessage.COMMAND_SERVER_DOWN:
                                memberAPI_connected = false;
                                break;
                            case (int)MemberLoginAPI.ConnectMessage.COMMAND_RPT_TO_APP_STOP:
                                Dispatcher.BeginInvoke(new Action(LockScreen));
                                break;
                            case (int)MemberLoginAPI.ConnectMessage.COMMAND_RPT_TO_APP_START:
                                Dispatcher.BeginInvoke(new Action(UnlockScreen));
                                break;
                        }
                    }
                    else if (msg.MsgType == (int)MemberLoginAPI.MsgTypeDef.MSG_SERVICE_MESSAGE && string.IsNullOrEmpty(msg.MsgString))
                    {
                        if (msg.MsgCode == (int)MemberLoginAPI.ServiceMessage.LOGIN_SUCCESSFUL)
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, "[DequeueCommandMsgQueue] .....1");
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Close_LoginDialogWindow_OK();
                                OnLoginCompleted();
                                Page_Loaded();
                                Page_Unloaded();
                            }));
                        }
                        else if (msg.MsgCode == (int)MemberLoginAPI.ServiceMessage.LOGIN_FAILED)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Close_LoginDialogWindow_Fail();
                                Common.autoLogin = false;
                                Common.loginData.ErrMsg = Func.GetResource("ErrorMsg.k00", "Login fail").ToString();
                                Common.loginData.LoginEnable = true;
                                Common.loginData.RegisterEnable = true;
                                LoginFail();
                            }));
                        }
                    }
                    else if (!string.IsNullOrEmpty(msg.MsgString))
                    {
                        DequeueCommandMsg(msg.MsgString);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>The topics HandleMemberAPIOnSetTopic handles, subscribed once the trading core is reached.</summary>
        private static readonly string[] LauncherTopics =
        {
            "FORCE_CLOSE_SYSTEM", "App_GetServerTimeDiff", "TCore_Msg", "TCore.Common.Data", "COVER_SHORTAGE", "GENERAL.QUERY.RETURN",
            "Do_QueryExecEtfOptExercise", "QueryExecEtfOptExercise", "HOLD_PROMPT", "NEED_CHECK_TRADE_PASSWORD", "CHECK_TRADE_PASSWORD_UPDATE",
            "PASSWORD_UPDATE", "TRADE.FIRSTNEEDCHANGE", "TRADE.WEAKEXPIRENEEDCHANGE", "TRADE.EXPIRENEEDCHANGE", "CTP_SETTLEMENT", "TRADE.VERTIFICATE",
            "TRADE.VERTIFICATE_ERROR", "TRADE.RSPVERTIFICATE", "App_SystemTrayMessage", "App_UpdateSystem", "App_UpdateApp", "App_CheckAppUpdate",
            "App_CheckSystemUpdate", "App_CheckConnectionStatus", "App_ShowSettlement", "App_ShowAppStore", "App_ShowMainWindow",
            "App_ShowTradeAccountWindow", "App_ShowQuoteConnectionWindow", "App_ShowHelpWindow", "App_ShowRiskSettingWindow",
            "App_ShowChasingSettingWindow", "App_ShowMarketConvertSettingWindow", "App_ExecApp", "App_ExecMCApp", "App_AppManagerConsole",
            "App_GetTradeAccount", "App_CloseApp", "App_CloseApp_TickDownloader", "App_ShowGroupAccountWindow", "App_ShowGeneralSettingWindow",
            "App_ShowSlicedSettingWindow", "App_ShowInvestGroupSettingWindow", "App_ShowTradePreferenceWindow", "App_ShowGreeksSettingWindow",
            "App_ShowSystemSettingWindow", "App_ShowSystemMessageWindow", "App_ShowRollingPositionWindow", "App_GetGreeksList",
            "App_GetGreekEngineStatus", "App_SetGreekEngineStatus", "App_GetInstalledAppidList", "App_GetInstalledMCAppList",
        };

        private void SubscribeTopics()
        {
            foreach (string topic in LauncherTopics)
            {
                memberAPI.TopicSub(topic);
            }
        }

        /// <summary>Connects the quote and trade clients to the trading core the member service reached.</summary>
        private void ConnectClients()
        {
            string host = Func.GetAppGlobalPermanentData("TCHostAddress", ".");
            try
            {
                QuoteAPI.Connect(host, TCSystemName, "", 0);
                TradeAPI.Connect(host, TCSystemName, "", 0);
                SystemManager.Setting.TradeAdvAPIConnect();
                SystemManager.Setting.HookTradeAdvAPI();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    page3?.HookClients();
                    page10?.HookClients();
                    positionTransfer?.TradeAPIConnect();
                    page3?.TradeAccountAPIConnect();
                    page4?.QuoteAccountAPIConnect();
                    page4?.QuoteAdvAPIConnect();
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region topics
        void TradeEvent_ShowRepassword(string strTopic, string strParam)
        {
            receivedTopic(strTopic, 0, strParam, strParam);
        }

        void TradeEvent_CTP_Settlement(string strTopic, string strParam)
        {
            receivedTopic("CTP_SETTLEMENT", 0, strParam, strParam);
        }

        /// <summary>A verification without a challenge: the code window (TRADE.REQUESTAUTHENTICATION).</summary>
        void TradeEvent_DontPostChallenge(string strTopic, string strParam)
        {
            receivedTopic("TRADE.REQUESTAUTHENTICATION", 0, strParam, strParam);
        }

        /// <summary>A verification with a challenge: the two-step window (TRADE.REQUESTAUTHENTICATION2).</summary>
        void TradeEvent_OpenIsValidPage(string strTopic, string strParam)
        {
            receivedTopic("TRADE.REQUESTAUTHENTICATION2", 0, strParam, strParam);
        }

        /// <summary>Shows a verification error in the account's open two-step window.</summary>
        void TradeEvent_OpenWebPageErrorPage(string broker_acc, string errmsg)
        {
            try
            {
                if (AuthenticationTwoStepWindow.dict_win.ContainsKey(broker_acc))
                {
                    AuthenticationTwoStepWindow.dict_win[broker_acc].textBlock_msg.Text = errmsg;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>Topics run once the splash screen is gone.</summary>
        void SplashWindow()
        {
            Func.CloseSplashScreen();
        }

        /// <summary>An app asks for the system update (App_UpdateSystem).</summary>
        void UpdateSystem_AppUpdate(string strTopic, int lParam, string strParam)
        {
            DoSystemUpdate();
        }

        /// <summary>
        /// An app asks to be updated (App_UpdateApp, "appId,left,top,right,bottom,showCmd,extra"):
        /// a pending core update that is not allowed only shows a notice; otherwise the app's
        /// running window placement is recorded for its restart and its update starts.
        /// </summary>
        void UpdateApp_AppUpdate(string strTopic, int lParam, string strParam)
        {
            try
            {
                bool allowed = UpdateBeta == "2" || (UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0");
                Func.SystemLogger(LogStatus.DEBUG, null, "7 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0"));
                if (alertAppid.ContainsKey("TCore") && !allowed)
                {
                    DialogWindow dialogWindow = new DialogWindow(8, true, "", "");
                    PlaceDialog(dialogWindow);
                    dialogWindow.ShowDialog();
                    return;
                }

                string[] paramParts = strParam.Split(',');
                string appId = paramParts[0];
                string placement = "";
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (var item in from p in Process.GetProcesses()
                                         join ManagementObject mo in results.Cast<ManagementObject>() on p.Id equals (int)(uint)mo["ProcessId"]
                                         select new { Process = p, Path = (string)mo["ExecutablePath"] })
                    {
                        try
                        {
                            if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId))
                            {
                                IntPtr hwnd = new MyProcess2().FindWindowsHandle(item.Process.Id);
                                WINDOWPLACEMENT wp = default(WINDOWPLACEMENT);
                                GetWindowPlacement(hwnd, ref wp);
                                int left = wp.rcNormalPosition.X;
                                int top = wp.rcNormalPosition.Y;
                                // rcNormalPosition holds RECT, so Width and Height carry the right and bottom edges.
                                int right = wp.rcNormalPosition.Width;
                                int bottom = wp.rcNormalPosition.Height;
                                if (right - left < 300 || bottom - top < 300)
                                {
                                    right = -1;
                                    bottom = -1;
                                }
                                string extra = paramParts.Length > 6 ? paramParts[6] : "";
                                placement = appId + "," + left + "," + top + "," + right + "," + bottom + "," + wp.showCmd + "," + extra;
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }
                }

                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    ShowPage(2);
                    foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                    {
                        if (item != null && item.appId == appId)
                        {
                            if (hash_update_app.ContainsKey(item.appId))
                            {
                                hash_waitToExec_app[appId] = placement == "" ? strParam : placement;
                                item.DoUpdate(null, 2, false, true);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    foreach (object child in AppList.self.stackPanel1.Children)
                    {
                        if (child is AppListItem item && item.appId == appId)
                        {
                            if (hash_update_app.ContainsKey(item.appId))
                            {
                                hash_waitToExec_app[appId] = placement == "" ? strParam : placement;
                                item.DoUpdate(2);
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
            }
        }

        /// <summary>
        /// An app asks for the app store (App_ShowAppStore, "page[,subpage] x,y", "page appId x,y"
        /// or "x,y"): in layout "4" the store window opens; otherwise the page (or the app's info
        /// page) is shown and the main window comes up at x,y.
        /// </summary>
        void UpdateApp_ShowAppStore(string strTopic, string strParam)
        {
            try
            {
                if (MainWindowPostfix == "4")
                {
                    if (appStoreWin.Context.Content == null)
                    {
                        appStoreWin.Context.Content = page1_3;
                    }
                    ShowPage(1);
                    return;
                }
                double x, y;
                ShowAppStorePage(strParam, out x, out y);
                ShowMainWindow(true, x, y);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>Shows the page or app an app-store or show-main-window request names and reads its x,y (-1 when none, 0 when unreadable).</summary>
        private void ShowAppStorePage(string strParam, out double x, out double y)
        {
            x = -1.0;
            y = -1.0;
            string[] paramParts = (strParam ?? "").Split(' ');
            string position = null;
            if (paramParts.Length > 2)
            {
                if (NewAppManager != "1")
                {
                    ShowAppInfoPageForStore(paramParts[1]);
                }
                position = paramParts[2];
            }
            else if (paramParts.Length > 1)
            {
                string[] pages = paramParts[0].Split(',');
                int page, subPage;
                if (pages.Length > 1)
                {
                    int.TryParse(pages[0], out page);
                    int.TryParse(pages[1], out subPage);
                    if (page >= 1 && subPage >= 1)
                    {
                        ShowPage(page, subPage);
                    }
                }
                else if (int.TryParse(paramParts[0], out page))
                {
                    ShowPage(page);
                }
                position = paramParts[1];
            }
            else if (paramParts.Length == 1)
            {
                position = paramParts[0];
            }

            string[] xy = position == null ? new string[0] : position.Split(',');
            if (xy.Length == 2)
            {
                double.TryParse(xy[0], out x);
                double.TryParse(xy[1], out y);
            }
        }

        private void ShowAppInfoPageForStore(string appId)
        {
            if (NewAppManager == "2" || MainWindowPostfix == "4")
            {
                AppListItemBig2 big = AppList3.self.wrapPanel.Children.OfType<AppListItemBig2>().FirstOrDefault(i => i.appId == appId);
                big?.GoToInfoPage();
                return;
            }
            AppListItem item = AppList.self.stackPanel1.Children.OfType<AppListItem>().FirstOrDefault(i => i.appId == appId);
            if (item != null)
            {
                // The info page is one shared instance, filled for each app.
                if (AppInfoPage.self == null)
                {
                    AppInfoPage.self = new AppInfoPage();
                }
                AppInfoPage.self.appId = item.appId;
                AppInfoPage.self.appName = item.appName;
                AppInfoPage.self.image.Source = item.image.Source;
                AppInfoPage.self.appVersion = item.appVersion;
                AppInfoPage.self.appNewVersion = item.appNewVersion;
                AppInfoPage.self.exeFileName = item.ExeFileName;
                AppInfoPage.self.statusCode = item.statusCode;
                Context.Content = AppInfoPage.self;
            }
        }

        /// <summary>
        /// An app asks to start another (App_ExecApp, "appId?query"): an installed app starts
        /// with the query; otherwise the user is told to install it and its info page opens.
        /// </summary>
        void App_ExecAppFirstTime(string strTopic, string strParam)
        {
            try
            {
                string[] paramParts = strParam.Split('?');
                string appId = paramParts[0];
                string query = paramParts.Length > 1 ? paramParts[1] : "";
                if (File.Exists(appPath + appId + "\\AppInfo.xml"))
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[ExecRunAsApp] 1");
                    ExecRunAsApp(appId, query, true);
                    return;
                }
                if (DoNotShowMainWindow != "1")
                {
                    Application.Current.MainWindow.Activate();
                }
                string topic = "";
                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    topic = list_appListItemSmall.Where(i => i.appId == appId).Select(i => i.appName).FirstOrDefault() ?? "";
                }
                else
                {
                    topic = AppList.self.stackPanel2.Children.OfType<AppListItem>().Where(i => i.appId == appId).Select(i => i.appName).FirstOrDefault() ?? "";
                }
                DialogWindow dialogWindow = new DialogWindow(30, true, topic == "" ? "APP" : topic, "");
                PlaceDialog(dialogWindow);
                dialogWindow.ShowDialog();
                ShowAppInfoPage(appId);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>An app asks to start a charting-suite program (App_ExecMCApp); a failed start is dropped.</summary>
        void AppContainerExec(string name, string tag)
        {
            try
            {
                Common.ExecMCApp(name, tag);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Owns a dialog by the main window when it is in use, centred on screen otherwise.</summary>
        private void PlaceDialog(DialogWindow dialog)
        {
            try
            {
                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                {
                    dialog.Owner = Application.Current.MainWindow;
                }
                if (MainWindowPostfix == "4")
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            catch (Exception)
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dialog.ShowInTaskbar = true;
                dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
            }
        }

        /// <summary>Opens the margin-centre page of a broker account in the news area (MarginCenterUrl, [ACCOUNT] replaced).</summary>
        private async Task AppNewsWebBrowser_Navigate_ByBrokerAccount(string broker_account)
        {
            string url = Func.GetAppGlobalPermanentData("MarginCenterUrl", "").Replace("[ACCOUNT]", Uri.EscapeDataString(broker_account));
            if (url == "")
            {
                return;
            }
            await Dispatcher.InvokeAsync(() =>
            {
                WebBrowser browser = gridNews.Children.OfType<WebBrowser>().FirstOrDefault();
                if (browser == null)
                {
                    browser = new WebBrowser();
                    gridNews.Children.Add(browser);
                }
                browser.Navigate(url);
            });
        }
        #endregion

        #region app entries and favourites
        /// <summary>Flags an app's entry (its "new" badge) when the app has messages; with a count the badge tells it.</summary>
        private void AddAppListItemSmallShowMsg(string appid, eventAppShowMsg kind, int count = 0)
        {
            foreach (AppListItemSmall item in list_appListItemSmall.Where(i => i.appId == appid))
            {
                item.border_new.Visibility = Visibility.Visible;
                item.border_new.ToolTip = kind == eventAppShowMsg.haveMsgWithCount ? count.ToString() : null;
            }
        }

        /// <summary>Adds an app to the favourites (or removes it) and saves them.</summary>
        public void AddToFavorite(string appId, bool add)
        {
            if (add && !FavoriteApps.Contains(appId))
            {
                FavoriteApps.Add(appId);
                AppManagement2.self?.AddItem(appId);
            }
            else if (!add && FavoriteApps.Contains(appId))
            {
                FavoriteApps.Remove(appId);
                AppManagement2.self?.RemoveItem(appId);
            }
            CheckFavoriteApps();
        }

        /// <summary>Records when an app was last used (and from which layout): XPL_appId in the user data.</summary>
        public void UpdateXPL(string appId, string layoutName)
        {
            Func.SetAppPermanentData("XPL_" + appId, DateTime.Now.ToString("yyyyMMddHHmmss") + (string.IsNullOrEmpty(layoutName) ? "" : "," + layoutName));
        }
        #endregion

        #region trade accounts
        /// <summary>Saves which trade accounts remember their password (TradeAccountRememberPwd).</summary>
        public static void SaveTradeAccountRememberPwd()
        {
            Func.SetAppCommonProperty("TradeAccountRememberPwd", string.Join(",", list_broker_acc_remember_pwd));
        }

        public static void ReadTradeAccountRememberPwd()
        {
            list_broker_acc_remember_pwd.Clear();
            list_broker_acc_remember_pwd.AddRange(Func.GetAppCommonProperty("TradeAccountRememberPwd", "").ToString()
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Whether a trade account of the business types given (S stock, F future, O option)
        /// would pass the member's limit for any of them (a limit below 0 is no limit).
        /// </summary>
        public static bool IsOverTradeccSFO(string bizType)
        {
            bizType = bizType ?? "";
            return (bizType.Contains("F") && tradecc_f >= 0 && trade_count_f >= tradecc_f)
                || (bizType.Contains("O") && tradecc_o >= 0 && trade_count_o >= tradecc_o)
                || (bizType.Contains("S") && tradecc_s >= 0 && trade_count_s >= tradecc_s);
        }
        #endregion

        #region idle lock
        /// <summary>Checks the user's idle time every second and locks the workstation once it reaches LockIdleTime seconds.</summary>
        public void SetIdleTimer()
        {
            if (idleTimer == null)
            {
                idleTimer = new System.Threading.Timer(CheckIdleTime, null, 1000, 1000);
            }
            else
            {
                idleTimer.Change(1000, 1000);
            }
        }

        private void CheckIdleTime(object state)
        {
            LASTINPUTINFO info = new LASTINPUTINFO();
            info.cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));
            if (GetLastInputInfo(ref info) && LockIdleTime > 0 && (uint)Environment.TickCount - info.dwTime >= (uint)LockIdleTime * 1000)
            {
                LockWorkStation();
            }
        }
        #endregion

        #region regions and servers
        /// <summary>The region the launcher serves (Region) and the member server's region (TACRegion).</summary>
        static void GetRegion()
        {
            region = Func.GetAppGlobalPermanentData("Region", "");
            TACRegion = Func.GetAppGlobalPermanentData("TACRegion", "");
        }

        /// <summary>The trading-core server chosen last (TACServerName) and its address in the TACServer list.</summary>
        static void SetTACServer()
        {
            Common.tac_server_name = Func.GetAppCommonProperty("TACServerName", "").ToString();
            string[] names = Func.GetAppGlobalPermanentData("TACServerName", "", false).Split(',');
            string[] ips = Func.GetAppGlobalPermanentData("TACServer", "", false).Split(',');
            int index = Array.IndexOf(names, Common.tac_server_name);
            Common.tac_server = index >= 0 && index < ips.Length ? ips[index] : "";
            TAC_URL = Common.tac_server;
        }

        /// <summary>A login window with its own key signs in to the session type the settings name; Production when none is set.</summary>
        static void CheckSessionType()
        {
            Common.GetSessionType();
            if (Common.SessionType == "")
            {
                Common.SessionType = "Production";
            }
        }
        #endregion

        /// <summary>Drags the main window by the title bar (layout "4").</summary>
        private void borderGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                Application.Current.MainWindow.DragMove();
            }
        }
    }
}
