/*
 * Handles callbacks from the member and quote APIs and turns them into UI work on the dispatcher
 * thread. Member command messages go into a queue that a lazily created worker drains. Login and
 * logout status updates rebuild the window title, store login properties and reset the tray menu.
 * Query results and status-light updates are sent to singleton popup windows or the status bar. A
 * helper opens web pages in the shell or in a modal browser window, and another rebuilds the
 * layout menu from layout files in the application root. Most handlers log and swallow their own
 * exceptions, so a failing step never propagates back to the API that raised the event.
 */
using I4Framework;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Threading;
using Define = I4Framework.Define;
using Prop = I4Framework.Prop;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Producer side of the command-message pipeline. Each callback becomes a
        /// MemberAPICommandMsgStruct in CommandMsgQueue, and the CommandMsgWorker is created on the
        /// first message and resumed on later ones. This method is also called internally after
        /// login, with type 9 and code 2, when KillTCore is "0".
        /// </summary>
        private void memberAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            Func.SystemLogger(Define.LogStatus.STATUS, this, $"[memberAPI_OnCommandMsg] MsgType={MsgType}, MsgCode={MsgCode}, MsgString={MsgString}");

            MemberAPICommandMsgStruct MsgBag = new MemberAPICommandMsgStruct();
            MsgBag.MsgType = MsgType;
            MsgBag.MsgCode = MsgCode;
            MsgBag.MsgString = MsgString;

            // The message is queued before the worker is started or resumed, so the worker finds
            // it waiting when it runs.
            CommandMsgQueue.Enqueue(MsgBag);

            // The worker is created lazily and kept in a field. Later messages reuse the same
            // instance through Resume instead of starting a new one.
            if (worker_commandMsg == null)
            {
                worker_commandMsg = new CommandMsgWorker();
                worker_commandMsg.Start();
            }
            else
            {
                worker_commandMsg.Resume();
            }
        }

        /// <param name="msg_type">!= 0為 Server 回傳錯誤訊息</param>
        /// <param name="query_name">cmd</param>
        private void ShowQueryFaileMessageWindow(string msg_type, string query_name)
        {
            // Everything runs through BeginInvoke because the dialog must be created on the UI
            // thread, while callers such as HandleGeneralQueryMessage may run on an API callback
            // thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    string msg_header = "";
                    // The header names the feature the failed query belongs to. A name not listed
                    // here, such as "RiskNotification", leaves the header empty, so the text only
                    // gains the "：" prefix.
                    switch (query_name)
                    {
                        case "QueryCoverShortage":
                        case "COVER_SHORTAGE":
                            msg_header = I4Framework.Func.GetResource("CoverShortageWindow.k01", "备兑证券不足提醒").ToString();
                            break;
                        case "QueryExecEtfOptExercise":
                            msg_header = I4Framework.Func.GetResource("OptionExerciseWindow.k01", "行权指派").ToString();
                            break;
                        case "QueryHoldPrompt":
                        case "HOLD_PROMPT":
                            msg_header = I4Framework.Func.GetResource("ContractInfoWindow.k01", "持仓快到期与合约调整").ToString();
                            break;
                        case "QueryRiskToday":
                            msg_header = I4Framework.Func.GetResource("RiskQueryWindow.k01", "風險通知").ToString();
                            break;
                    }
                    // Only the exact codes "-300", "-400" and "0" produce a dialog. Any other code
                    // leaves -1 and nothing is shown. For example, a result of "error:-300"
                    // arrives here as "-300" and becomes dialog type -300.
                    int DialogType = -1;
                    if (msg_type == "-300")
                    {
                        DialogType = -300;
                    }
                    else if (msg_type == "-400")
                    {
                        DialogType = -400;
                    }
                    else if (msg_type == "0")
                    {
                        DialogType = 0;
                    }

                    if (DialogType != -1)
                    {
                        DialogWindow dlg = new DialogWindow(DialogType, true, "", "", true);
                        // The dialog is owned by the main window only when the main window is
                        // meant to be shown and has already loaded. Otherwise it has no owner.
                        if (DoNotShowMainWindow != "1")
                        {
                            if (Application.Current.MainWindow.IsLoaded)
                            {
                                dlg.Owner = Application.Current.MainWindow;
                            }
                        }
                        // Postfix "4" centers the dialog on the screen rather than using its
                        // default startup location.
                        if (MainWindowPostfix == "4")
                        {
                            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        // The feature header is prepended to whatever text the DialogWindow put in
                        // text3 for this dialog type.
                        dlg.text3.Text = msg_header + "：" + dlg.text3.Text;
                        dlg.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            })); 
        }

        /// <summary>
        /// Routes the result of a general query to the popup for that query name. queryType carries
        /// the lIndex from QuoteAPI_OnGeneralQueryReturn: 0 drops empty or error results silently,
        /// and 1 turns an "ERROR" result into a failure dialog.
        /// </summary>
        private void HandleGeneralQueryMessage(int queryType, string queryName, string resultString)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.STATUS, this, "[HandleGeneralQueryMessage] queryType=" + queryType + " queryName = " + queryName + " resultString = " + resultString);
                // With type 0, a null, empty or error result ends the method here, so no popup is
                // created and no message is sent.
                if (queryType == 0)
                {
                    if (string.IsNullOrEmpty(resultString))
                    {
                        return;
                    }
                    if (resultString.ToUpper().StartsWith("ERROR"))
                    {
                        return;
                    }
                }
                // Each popup branch below follows the same pattern. An error result with type 1
                // shows a failure dialog. Otherwise, on the UI thread, the window's static self is
                // reused or recreated, and it is shown only if SetData accepts the result.
                if (queryName == "QueryRiskToday" || queryName == "RiskNotification")
                {
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        // The result is upper-cased and then "ERROR:" is removed, so "Error:-400"
                        // becomes "-400", which ShowQueryFaileMessageWindow maps to a dialog type.
                        string err_type = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(err_type, queryName);
                        return;
                    }
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        try 
                        {
                            // A window that has been closed reports IsLoaded as false and cannot
                            // be shown again, so a new instance replaces the stale one in self.
                            if(RiskQueryWindow.self==null || RiskQueryWindow.self.IsLoaded == false)
                            {
                                RiskQueryWindow.self = new RiskQueryWindow();
                            }
                            // SetData decides whether the result contains anything to show. When
                            // it returns false, the window is left hidden and untouched.
                            if(RiskQueryWindow.self.SetData(resultString))
                            {
                                RiskQueryWindow.self.Topmost = true;
                                RiskQueryWindow.self.Show();
                                RiskQueryWindow.self.Activate();
                                // Positioning happens after Show so the window's Height is the
                                // value it has once shown. The window is pinned to the bottom-left
                                // corner of the desktop work area, above the taskbar.
                                System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                                RiskQueryWindow.self.Left = workingArea.Left;
                                RiskQueryWindow.self.Top = workingArea.Bottom - RiskQueryWindow.self.Height;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (queryName == "QueryCoverShortage" || queryName == "COVER_SHORTAGE")
                {
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        string err_type = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(err_type, queryName);
                        return;
                    }
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            // Reuses the cover-shortage singleton unless it was never created or
                            // has been closed, just like the risk window above.
                            if (CoverShortageWindow.self == null || CoverShortageWindow.self.IsLoaded == false)
                            {
                                CoverShortageWindow.self = new CoverShortageWindow();
                            }
                            if (CoverShortageWindow.self.SetData(resultString))
                            {
                                CoverShortageWindow.self.Topmost = true;
                                CoverShortageWindow.self.Show();
                                CoverShortageWindow.self.Activate();
                                System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                                CoverShortageWindow.self.Left = workingArea.Left;
                                // Aligns the popup's bottom edge with the bottom of the work area,
                                // so its Top is the work-area Bottom minus its own Height.
                                CoverShortageWindow.self.Top = workingArea.Bottom - CoverShortageWindow.self.Height;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (queryName == "QueryExecEtfOptExercise")
                {
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        string err_type = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(err_type, queryName);
                        return;
                    }
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            // Reuses the exercise-assignment singleton unless it was never created
                            // or has been closed.
                            if (OptionExerciseWindow.self == null || OptionExerciseWindow.self.IsLoaded == false)
                            {
                                OptionExerciseWindow.self = new OptionExerciseWindow();
                            }
                            if (OptionExerciseWindow.self.SetData(resultString))
                            {
                                OptionExerciseWindow.self.Topmost = true;
                                OptionExerciseWindow.self.Show();
                                OptionExerciseWindow.self.Activate();
                                System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                                OptionExerciseWindow.self.Left = workingArea.Left;
                                OptionExerciseWindow.self.Top = workingArea.Bottom - OptionExerciseWindow.self.Height;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (queryName == "QueryHoldPrompt" || queryName == "HOLD_PROMPT")
                {
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        string err_type = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(err_type, queryName);
                        return;
                    }
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            // Reuses the contract-info singleton unless it was never created or
                            // has been closed.
                            if (ContractInfoWindow.self == null || ContractInfoWindow.self.IsLoaded == false)
                            {
                                ContractInfoWindow.self = new ContractInfoWindow();
                            }
                            if (ContractInfoWindow.self.SetData(resultString))
                            {
                                ContractInfoWindow.self.Topmost = true;
                                ContractInfoWindow.self.Show();
                                ContractInfoWindow.self.Activate();
                                System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                                ContractInfoWindow.self.Left = workingArea.Left;
                                ContractInfoWindow.self.Top = workingArea.Bottom - ContractInfoWindow.self.Height;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })); 
                }
                else if (queryName == "QueryReserveInfo")
                {
                    // The result is parsed but not kept. Text that is not valid JSON makes
                    // Newtonsoft throw, and the outer catch then logs it, so malformed data is
                    // never forwarded.
                    JsonConvert.DeserializeObject(resultString);

                    // Reserve info has no popup. The raw JSON string is broadcast as a COMMAND
                    // message tagged "QueryReserveInfo" for other components to handle.
                    Func.SendMessage(this, Define.MessageType.COMMAND, resultString, "QueryReserveInfo");
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Entry point for QuoteAPI general-query results. Only the eight query names in the list
        /// are handled; every other name is ignored after the first log line.
        /// </summary>
        private void QuoteAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.STATUS, this, "[QuoteAPI_OnGeneralQueryReturn] lIndex=" + lIndex + " strQueryName=" + strQueryName);
                if (strQueryName == "QueryCoverShortage" || strQueryName == "COVER_SHORTAGE" || strQueryName == "QueryExecEtfOptExercise" || strQueryName == "QueryHoldPrompt" || strQueryName == "HOLD_PROMPT" || strQueryName == "QueryReserveInfo" || strQueryName == "QueryRiskToday" || strQueryName == "RiskNotification")
                {
                    string resultString = null;
                    // A null result stays null, and HandleGeneralQueryMessage with type 0 drops
                    // it. A non-null result is converted with ToString and logged in full.
                    if (varQueryResult != null)
                    {
                        resultString = varQueryResult.ToString();
                        Func.SystemLogger(Define.LogStatus.STATUS, this, "[QuoteAPI_OnGeneralQueryReturn] lIndex=" + lIndex + " strQueryName=" + strQueryName + " pvparam=" + resultString);
                    }
                    // lIndex is passed on as the query type, so index 0 and index 1 select the
                    // silent and the dialog-reporting error handling.
                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Tracks whether the quote API is logged in, based on its system messages. Type 2 with
        /// code 0 marks it disconnected, code 1 marks it connected, and other codes are only
        /// logged.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2 && MsgCode == 11)  //報價 UI 可以根據這個來判斷 舊的broker將跳出的是否有訂閱遠期及COMEX行情
                {
                    // This returns before the log call, so these messages are not written to the
                    // system log at all.
                    return;
                }
                Func.SystemLogger(Define.LogStatus.STATUS, this, "[QuoteAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString);
                if (MsgType == 2)//SystemMessage
                {
                    if (MsgCode == 0)//LoginFailed
                    {
                        quoteAPI_connected = false;
                    }
                    else if (MsgCode == 1)//LoginSuccessful
                    {
                        quoteAPI_connected = true;
                        // After a successful quote login, an open risk settings window is asked to
                        // re-query the user configuration. If no such window exists, nothing is
                        // queried.
                        if (APPManager.SystemManager.RiskSetting.self != null)
                        {
                            APPManager.SystemManager.RiskSetting.self.QueryUserConfig();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Keeps the latest status for each connection type and republishes all of them each time
        /// one changes. The log line runs on the caller's thread, while the dictionary is changed
        /// only inside the dispatched block on the UI thread.
        /// </summary>
        private void QuoteAdvAPI_OnStatusInfoUpdate(string bstrType, int Status)
        {
            Func.SystemLogger(Define.LogStatus.STATUS, this, "[QuoteAdvAPI_OnStatusInfoUpdate] bstrType=" + bstrType + " Status=" + Status);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    // Only one TradeErrorList-prefixed entry is kept. Before storing a new one,
                    // every existing key with that prefix is removed, so an entry under an older
                    // suffix disappears.
                    if (bstrType.StartsWith("TradeErrorList"))
                    {
                        // Keys are copied with ToList because removing entries while enumerating
                        // the live key collection would throw an InvalidOperationException.
                        foreach (string key in dict_statusInfo.Keys.ToList())
                        {
                            if (key.StartsWith("TradeErrorList"))
                            {
                                dict_statusInfo.Remove(key);
                            }
                        }
                    }
                    dict_statusInfo[bstrType] = Status;                    
                    // The full snapshot of non-TradeErrorList statuses is published on
                    // "App_ConnectionStatus", one topic message per key, each time any status
                    // changes. TradeErrorList entries are never published here.
                    foreach (string key in dict_statusInfo.Keys.ToList())
                    {
                        if (!key.StartsWith("TradeErrorList"))
                        {
                            int value = dict_statusInfo[key];
                            Func.SystemLogger(Define.LogStatus.STATUS, this, "send topic App_ConnectionStatus " + value + " " + key);
                            memberAPI.TopicPublish("App_ConnectionStatus", value, key, "");
                        }
                    }

                    // TradeErrorList changes refresh the account lights on page3. Every other type
                    // updates the matching light in the status bar, and only when that control
                    // exists.
                    if (bstrType.StartsWith("TradeErrorList"))
                    {
                        if (page3 != null)
                        {
                            page3.UpdateTradeAccountLightColor();
                        }
                    }
                    else
                    {
                        if (StatusBar.self != null)
                        {
                            StatusBar.self.SetLightColor(bstrType, Status);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Copies the loaded page's title onto the shared WebWin host window. The document is
        /// accessed as dynamic, so a document without a Title member throws at run time and is
        /// logged by the catch.
        /// </summary>
        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                WebBrowser wb = sender as WebBrowser;
                if (wb != null)
                {
                    dynamic doc = wb.Document;
                    WebWin.Title = doc.Title;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens a URL in one of three ways: an "ex:"-prefixed URL goes to the shell, openInBrowser
        /// sends it to the default browser, and otherwise a modal window with an embedded
        /// WebBrowser is shown. An empty URL does nothing.
        /// </summary>
        public void ShowWebPage(Window owner, string url, bool needRedirect = false, bool openInBrowser = false)
        {
            try
            {
                if (url == "") return;
                if (url.StartsWith("ex:"))
                {
                    // The "ex:" marker is stripped and the rest goes to the shell. If the shell
                    // launch throws, the same URL is handed to iexplore instead.
                    url = url.Replace("ex:", "");
                    try
                    {
                        Process.Start(new ProcessStartInfo(url));
                    }
                    catch (Exception)
                    {
                        Process.Start("iexplore", url);
                    }
                }
                else
                {
                    string redir_url = Func.GetAppGlobalPermanentData("ReDirUrl", "");
                    // Redirection happens only when the caller asks for it and the global ReDirUrl
                    // setting is not empty. GetUrl then rewrites the URL before the locale token
                    // is replaced.
                    if (needRedirect && redir_url != "")
                    {
                        url = GetUrl(url);
                    }

                    // Each "[LOCALE]" token is replaced by url_locale, so one configured URL can
                    // serve every UI language.
                    url = url.Replace("[LOCALE]", url_locale);

                    if (openInBrowser)
                    {
                        // The URL is checked again because GetUrl may have returned an empty
                        // string.
                        if (url != "")
                        {
                            Process.Start(new ProcessStartInfo(url));
                        }
                    }
                    else
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.STATUS, this, "[ShowWebPage] use WebBroswer");
                        // WebWin is a field shared with browser_LoadCompleted and
                        // browser_MessageHook, so those handlers always act on the most recently
                        // opened web window.
                        WebWin = new Window();
                        WebWin.Owner = owner;
                        WebWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        WebWin.Width = MainContent.WebBrowserWindowWidth;
                        WebWin.Height = MainContent.WebBrowserWindowHeight;
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            WebWin.Icon = Application.Current.MainWindow.Icon;
                        }

                        WebBrowser browser = new WebBrowser();
                        browser.Navigate(url);
                        // The hook watches the browser's own window messages, letting the host
                        // window close when the embedded browser window is destroyed.
                        browser.MessageHook += new HwndSourceHook(browser_MessageHook);
                        browser.LoadCompleted += browser_LoadCompleted;

                        WebWin.Content = browser;
                        // ShowDialog blocks the caller until the web window closes.
                        WebWin.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes the host window when the embedded browser's window receives the message checked
        /// below, so an empty host window is not left open.
        /// </summary>
        private IntPtr browser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0082)
            {//WM_NCDESTROY
                WebWin.Close();
            }

            // Returning zero without setting handled lets every message, including the one checked
            // above, go on to normal processing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reacts to member-API login status. Status 1 runs the login path on the UI thread: the
        /// window title, stored login properties, tray menu, pending shortcut app and RTD state.
        /// Any other value clears the login fields and runs the logout cleanup.
        /// </summary>
        private void memberAPI_OnMemberStatus(string MemberID, int Status)
        {
            Trace.WriteLine(string.Format("[memberAPI_OnMemberStatus] MemberID={0}, Status={1}", MemberID, Status));
            Func.SystemLogger(Define.LogStatus.STATUS, this, string.Format("[memberAPI_OnMemberStatus] MemberID={0}, Status={1}", MemberID, Status));

            if (Status == 1)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
               {
                   try
                   {
                       // islogined is set inside the dispatched block, so on login it becomes true
                       // only once the UI thread runs this work.
                       islogined = true;

                       Object mainWindowTitleController = Prop.MainWindow.FindName("I4F_MainWindowTitle");
                       if (mainWindowTitleController != null)
                       {
                           Label windowTitle = mainWindowTitleController as Label;
                           if (windowTitle != null)
                           {
                               windowTitle.Content = Prop.MainWindowTitle;

                               string session_type = Func.GetAppGlobalPermanentData("SessionType", "");
                               // LoginMCPRO 2 adds the SIM suffix from its own resource key and is
                               // checked first. Otherwise the suffix is added only when the stored
                               // SessionType is exactly "SIM".
                               if (Common.LoginMCPRO == 2)
                               {
                                   windowTitle.Content = windowTitle.Content + ((String)Func.GetResource("TCoreLogin.k048", "(SIM)")).ToString();
                               }
                               else if (session_type == "SIM")
                               {
                                   windowTitle.Content = windowTitle.Content + ((String)Func.GetResource("CommonControl.k01", "(SIM)")).ToString();
                               }
                           }
                       }

                       // Only a tac_server value that begins exactly with "http:" takes the else
                       // branch, which uses Common.id as the login ID. Any other value, including
                       // one beginning "https:", uses the MemberID from the callback and stores
                       // login properties.
                       if (Common.tac_server.StartsWith("http:") == false)
                       {
                           I4Framework.Func.SystemLogger(Define.LogStatus.STATUS, this, Common.tac_server);
                           login_id = MemberID;

                           // Postfix "4" shows the login ID in both the status bar and the
                           // floating control, when they exist.
                           if (MainWindowPostfix == "4")
                           {
                               if (StatusBar.self != null)
                               {
                                   StatusBar.self.ChangeLoginID(login_id);
                               }
                               if (FloatingModeUserControl.self != null)
                               {
                                   FloatingModeUserControl.self.ChangeLoginID(login_id);
                               }
                           }

                           I4Framework.Func.SetAppCommonProperty("TACServerName", Common.tac_server_name);
                           //TCP 版本會判斷 LoginMCPRO + LoginType 的情形存成相異參數
                           try
                           {
                               I4Framework.Func.SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString());
                               if (Common.loginType == 0)
                               {
                                   I4Framework.Func.SetAppCommonProperty("LoginType", "0");

                                   //使用ThirdParty機制登入有可能是回傳 Quote_Only
                                   string third_party = Func.GetAppGlobalPermanentData("ThirdParty", "");
                                   // Without ThirdParty, the ID from the callback is stored unless
                                   // it is the "Quote_Only" placeholder. With ThirdParty, the ID
                                   // typed into the login data is stored instead.
                                   if (third_party == "")
                                   {
                                       if (MemberID != "Quote_Only")
                                       {
                                           I4Framework.Func.SetAppCommonProperty("MemberID", MemberID);
                                       }
                                   }
                                   else
                                   {
                                       I4Framework.Func.SetAppCommonProperty("MemberID", Common.loginData.Id);
                                   }
                                   I4Framework.Func.SetAppCommonProperty("MobileSection", "");
                               }
                               else if (Common.loginType == 1)
                               {
                                   I4Framework.Func.SetAppCommonProperty("LoginType", "1");
                                   I4Framework.Func.SetAppCommonProperty("MemberID", Common.loginData.Id);
                                   // For login type 1, the stored MobileSection is the value that
                                   // list_mobile_section holds for the login data's section.
                                   I4Framework.Func.SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection]);
                               }
                           }
                           catch (Exception) { }

                           // Passwords are saved only when RememberPwd is "1", an MD5 password
                           // exists and the login is not "Quote_Only".
                           if (((String)I4Framework.Func.GetAppCommonProperty("RememberPwd", "0")).ToString() == "1" && Common.pwd_md5 != "" && MemberID != "Quote_Only")
                           {
                               I4Framework.Func.SetAppCommonProperty("MemberPwd", Common.pwd_md5);
                               I4Framework.Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_ice);
                           }
                           // This runs after the writes above, so a LoginMCPRO 2 login always ends
                           // with an empty MemberID and empty saved passwords, whatever was stored
                           // just before.
                           if (Common.LoginMCPRO == 2)
                           {
                               I4Framework.Func.SetAppCommonProperty("MemberID", "");
                               I4Framework.Func.SetAppCommonProperty("MemberPwd", "");
                               I4Framework.Func.SetAppCommonProperty("MemberPwd2", "");
                           }
                       }
                       else
                       {
                           login_id = Common.id;

                           if (MainWindowPostfix == "4")
                           {
                               if (StatusBar.self != null)
                               {
                                   StatusBar.self.ChangeLoginID(login_id);
                               }
                               if (FloatingModeUserControl.self != null)
                               {
                                   FloatingModeUserControl.self.ChangeLoginID(login_id);
                               }
                           }
                       }

                       // Stops the system from suspending while logged in. The logout path undoes
                       // this with DisableNoSystemSuspend.
                       APPManager.SystemManager.Setting.SetNoSystemSuspend();

                       if (UserInfo.self != null)
                       {
                           if (Common.loginType == 0)
                           {
                               UserInfo.self.ChangeLoginID(login_id);
                           }
                           else
                           {
                               UserInfo.self.ChangeLoginID(Common.id);
                           }
                       }

                       // KillTCore defaults to "1". Only an explicit "0" sends the internal type
                       // 9, code 2 command through the command-message queue.
                       string R_KILLTCORE = Func.GetAppGlobalPermanentData("KillTCore", "1");
                       if (R_KILLTCORE == "0")
                       {
                           memberAPI_OnCommandMsg(9, 2, "");
                       }
                       DoLock();

                       // Login type 0 labels the logout menu item with login_id. Other login types
                       // use Common.id.
                       if (Common.loginType == 0)
                       {
                           loginMenuItem.Text = ((String)I4Framework.Func.GetResource("APPM.k801", "Log out")).ToString() + " (" + login_id + ")";
                       }
                       else
                       {
                           loginMenuItem.Text = ((String)I4Framework.Func.GetResource("APPM.k801", "Log out")).ToString() + " (" + Common.id + ")";
                       }

                       // Tray items are only affected when their Tag is set. The "unlock" item is
                       // hidden while logged in and every other tagged item is made visible.
                       if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                       {
                           foreach (System.Windows.Forms.ToolStripMenuItem menu in m_notifyIcon.ContextMenuStrip.Items.OfType<System.Windows.Forms.ToolStripMenuItem>())
                           {
                               if (menu.Tag != null)
                               {
                                   if (menu.Tag.ToString() == "unlock")
                                   {
                                       menu.Visible = false;
                                   }
                                   else
                                   {
                                       menu.Visible = true;
                                   }
                               }
                           }
                       }

                       // The tray menu's page entries (Tags "1"-"5"), disabled while logged out,
                       // are enabled.
                       foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                       {
                           var menu = item as System.Windows.Forms.ToolStripMenuItem;
                           if (menu != null)
                           {
                               if (menu.Tag != null)
                               {
                                   if (menu.Tag.ToString() == "1" || menu.Tag.ToString() == "2" || menu.Tag.ToString() == "3" || menu.Tag.ToString() == "4" || menu.Tag.ToString() == "5")
                                   {
                                       menu.Enabled = true;
                                   }
                               }
                           }
                       }

                       // The pending shortcut app runs once. The flag is cleared before
                       // ExecRunAsApp and the app ID afterwards, so a later login does not launch
                       // it again.
                       if (runAppFromShortcut && appid_shortcut != "")
                       {
                           runAppFromShortcut = false;
                           I4Framework.Func.SystemLogger(Define.LogStatus.STATUS, this, "[ExecRunAsApp] 3");
                           ExecRunAsApp(appid_shortcut, "", true);
                           appid_shortcut = "";
                       }

                       // RTDStatus "1" or "0" updates the status bar's RTD flag, pushes it to
                       // TCore and refreshes the indicator. Any other value leaves the RTD state
                       // as it was.
                       string rtd_status = Func.GetAppGlobalPermanentData("RTDStatus", "0");
                       if (rtd_status == "1")
                       {
                           StatusBar.self.rtd_status = true;
                           StatusBar.self.SetRTDToTCore(true);
                           StatusBar.self.SetRTDStatus();
                       }
                       else if (rtd_status == "0")
                       {
                           StatusBar.self.rtd_status = false;
                           StatusBar.self.SetRTDToTCore(false);
                           StatusBar.self.SetRTDStatus();
                       }
                   }
                   catch (Exception ex)
                   {
                       Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                   }
               }));
            }
            else
            {
                // On logout these fields are cleared at once on the calling thread, before any of
                // the dispatched UI work below runs.
                islogined = false;
                login_id = "";
                run_as_appid = "";

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        // Clears the message list in the container and the announcement window's
                        // messages.
                        messageBoxContainer.msg_stackPanel.Children.Clear();

                        if (announceWin != null)
                        {
                            announceWin.ClearMessage();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

                // With postfix "4", the status bar and floating control receive login_id, which is
                // empty by the time this runs, so both show no ID.
                if (MainWindowPostfix == "4")
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            if (StatusBar.self != null)
                            {
                                StatusBar.self.ChangeLoginID(login_id);
                            }

                            if (FloatingModeUserControl.self != null)
                            {
                                FloatingModeUserControl.self.ChangeLoginID(login_id);
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                // Restores normal system suspend, undoing SetNoSystemSuspend from the login path.
                APPManager.SystemManager.Setting.DisableNoSystemSuspend();

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        loginMenuItem.Text = ((String)I4Framework.Func.GetResource("APPM.k807")).ToString();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                // The ClearQuoteList command is broadcast without a payload, so listeners clear
                // their quote lists when the user logs out.
                Func.SendMessage(this, Define.MessageType.COMMAND, null, "ClearQuoteList");
            }
        }

        /// <summary>
        /// Rebuilds the layout menu from the AppLayout_* files in the application root, on the UI
        /// thread and only for MainWindowPostfix "4". Each new entry is tagged "layout" and handled
        /// by menu_Click.
        /// </summary>
        public void ImportLayouts()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    if (MainWindowPostfix == "4")
                    {
                        // A copy of the items is enumerated so entries can be removed while
                        // looping. Every MenuItem except menu_layout_setting is removed, and
                        // separators are collapsed until the files are counted.
                        foreach (var menuitemO in menu_layout.Items.Cast<object>().ToList())
                        {
                            var menuitem = menuitemO as MenuItem;
                            if (menuitem != null && menuitem != this.menu_layout_setting)
                            {
                                this.menu_layout.Items.Remove(menuitem);
                            }

                            var separator = menuitemO as Separator;
                            if (separator != null)
                            {
                                separator.Visibility = Visibility.Collapsed;
                            }
                        }

                        DirectoryInfo dir = new DirectoryInfo(Prop.AppRootPath);
                        foreach (var file in dir.GetFiles("AppLayout_*"))
                        {
                            // The first 10 characters, the length of "AppLayout_", and the last
                            // four characters are removed. For example, "AppLayout_Desk1.abc"
                            // becomes the header "Desk1".
                            string filename = file.Name.Substring(10);
                            filename = filename.Substring(0, filename.Length - 4);
                            var newMenu = new System.Windows.Controls.MenuItem();
                            newMenu.Header = filename;
                            newMenu.Tag = "layout";
                            newMenu.Click += menu_Click;
                            // Inserting at Count minus 2 keeps the menu's last two entries at the
                            // bottom, below all layout entries.
                            this.menu_layout.Items.Insert(this.menu_layout.Items.Count - 2, newMenu);
                        }

                        // More than two entries means layout items now sit above the two trailing
                        // entries, so the layout separator collapsed earlier is shown again.
                        if (this.menu_layout.Items.Count > 2)
                        {
                            this.separator_layout.Visibility = Visibility.Visible;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            })); 
        }
    }
}
