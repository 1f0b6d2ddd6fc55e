/*
 * Gathers several duties of the main content control. Topic callbacks are packed into structs and
 * queued for a background worker. Settlement windows are kept one per broker account, and each one
 * asks for its data by publishing a topic. Controller zip packages are unpacked over existing
 * controller folders. The tray icon's balloon and context menu are built from login and
 * configuration flags. ShowPage and ShowAppInfoPage route navigation to one of three layouts
 * chosen by NewAppManager and MainWindowPostfix. Session ending disconnects the trading and quote
 * APIs before quitting the core.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Resources;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Management;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using I4Framework;
using static I4Framework.Define;
using I4Framework.Serializable;
using ReadINI;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for MainContent.xaml
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Does no UI work itself: it logs, copies the arguments into a queue entry and wakes the
        /// topic worker. The ref pvParam is never reassigned, so the caller sees it unchanged.
        /// </summary>
        private void memberAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[memberAPI_OnSetTopic] strTopic=" + strTopic + " lParam=" + lParam + " strParam=" + strParam);

            // pvParam is reduced to its ToString text. A null pvParam leaves pvparam null in the
            // queued entry rather than empty.
            string strpvParam = null;
            if (pvParam != null)
            {
                strpvParam = pvParam.ToString();
                Func.SystemLogger(LogStatus.DEBUG, this, "[memberAPI_OnSetTopic] pvParam=" + strpvParam);
            }

            MemberAPIOnSetTopicStruct s = new MemberAPIOnSetTopicStruct();
            s.strTopic = strTopic;
            s.lParam = lParam;
            s.strParam = strParam;
            s.pvparam = strpvParam;
            // The entry is enqueued before the worker is started or resumed, so the worker has an
            // item to take as soon as it runs. The first callback creates and starts the worker,
            // and later callbacks only call Resume on that same instance.
            TopicQueue.Enqueue(s);
            if (worker_topic == null)
            {
                worker_topic = new TopicWorker();
                worker_topic.Start();
            }
            else
                worker_topic.Resume();


        }

        /// <summary>
        /// Opens or re-shows the settlement window for one broker account, then requests its
        /// settlement data. Windows are cached in dict_settlementWin by the account string, so a
        /// repeat call for the same account reuses the instance instead of opening another. Any
        /// exception is logged and swallowed, so callers get no failure signal.
        /// </summary>
        public void ShowSettlementWindow(string broker_account)
        {
            try
            {                
                Func.SystemLogger(LogStatus.DEBUG, this, "[ShowSettlementWindow] broker_account=" + broker_account);
                ShowSettlementWindow win = null;
                // A reused window gets the same message a new window starts with. Both date fields
                // are cleared, so the reopened window does not keep a previously selected
                // settlement date.
                if (dict_settlementWin.ContainsKey(broker_account))
                {
                    win = dict_settlementWin[broker_account];
                    win.ShowMessage(broker_account + "@:", 0);
                    win.select_date = "";
                    win.settlementData.DateString = "";
                }
                else
                {
                    // For broker_account "A01" the window is created with "A01@:" and 0, the same
                    // pair passed to ShowMessage in the reuse branch.
                    win = new ShowSettlementWindow(broker_account + "@:", 0);
                    dict_settlementWin[broker_account] = win;
                    // The icon copy is queued on this control's dispatcher and guarded by
                    // IsLoaded, so it only happens once the main window has loaded. An error while
                    // reading the main window is logged instead of aborting the call.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            if (Application.Current.MainWindow.IsLoaded)
                                win.Icon = Application.Current.MainWindow.Icon;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                // Show and Activate must run on the window's own dispatcher thread. From another
                // thread they are posted there asynchronously, so the window may appear after
                // StartTimer and the publish below have already run.
                if (win.Dispatcher.CheckAccess() == true)
                {
                    win.Show();
                    win.Activate();
                }
                else
                {
                    win.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            win.Show();
                            win.Activate();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                win.StartTimer();

                // The payload is the account and the word Request joined by a comma, for example
                // "A01,Request", sent with lParam 0 and an empty last argument. It is published on
                // every call, whether the window was new or reused.
                var topic_strParam = broker_account + ",Request";
                Func.SystemLogger(LogStatus.DEBUG, this, "(manual) send topic CTP_SETTLEMENT lParam=0" + " strParam=" + topic_strParam);
                memberAPI.TopicPublish("CTP_SETTLEMENT", 0, topic_strParam, "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unpacks controller packages named Name_Version.zip that lie in controllerPath. A package
        /// is applied only when a folder for that controller already exists, so zips for unknown
        /// controllers are left untouched. After unpacking, the VERSION key of the controller's
        /// SettingInfo.xml is set from the file name.
        /// </summary>
        private void UnzipControllerFiles()
        {
            try
            {
                // With no controller folder there is nothing to unpack, so the method returns
                // quietly.
                if (!Directory.Exists(controllerPath))
                    return;

                DirectoryInfo dir = new DirectoryInfo(controllerPath);
                foreach (FileInfo fileinfo in dir.GetFiles())
                {
                    // GetFiles lists only files directly inside controllerPath. Any file whose
                    // extension, compared case-insensitively, is not .zip is skipped.
                    if (fileinfo.Extension.ToLower() != ".zip")
                        continue;

                    // The name before .zip is split on underscores: "Quote_1.2.zip" gives
                    // controllerName "Quote" and version "1.2", while "My_Ctrl_3.zip" gives "My"
                    // and "Ctrl". A name with no underscore makes tmps[1] throw. The outer catch
                    // then ends the loop, so later zips are not handled in this call.
                    string[] tmps = fileinfo.Name
                        .Substring(0, fileinfo.Name.IndexOf(".zip"))
                        .Split('_');

                    string controllerName = tmps[0];
                    string version = tmps[1];
                    
                    // Paths are built by plain string concatenation, so controllerPath must end
                    // with a directory separator for controllerName to name a subfolder.
                    if (Directory.Exists(controllerPath + controllerName))
                    {
                        // Entry names are decoded with the encoding named by the AppBinaryEncoding
                        // property, or UTF-8 when it is unset. An unknown encoding name makes
                        // GetEncoding throw, which stops the loop through the outer catch.
                        var encoding = System.Text.Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
                        // The old folder is removed before unpacking, so files missing from the
                        // new package do not linger beside the new ones.
                        DeleteDirectory(controllerPath + controllerName, this);

                        // The zip is deleted only after UnZip succeeds. If unpacking fails, the
                        // package stays in the folder UnZip made and is retried on the next run.
                        if (!UnZip(fileinfo.FullName, controllerPath + controllerName, encoding))
                            continue;
                        File.Delete(fileinfo.FullName);

                        // A package without SettingInfo.xml is still unpacked but gets no version
                        // stamp.
                        string settingInfoXmlPath = controllerPath + controllerName + "\\SettingInfo.xml";
                        if (File.Exists(settingInfoXmlPath))
                        {
                            // The whole file is read into a Property map and the reader closed
                            // before the writer opens the same path. It is then rewritten as
                            // indented UTF-8, so the other keys are kept and only VERSION changes.
                            Property<string, string> property = new Property<string, string>();
                            XmlTextReader xmlReader = new XmlTextReader(settingInfoXmlPath);
                            property.ReadXml(xmlReader);
                            xmlReader.Close();

                            property["VERSION"] = version;

                            XmlTextWriter xmlWriter = new XmlTextWriter(settingInfoXmlPath, Encoding.UTF8);
                            xmlWriter.Formatting = System.Xml.Formatting.Indented;

                            property.WriteXml(xmlWriter);
                            xmlWriter.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checks two conditions on each visibility change of this control, both based on the main
        /// window's Visibility rather than this control's.
        /// </summary>
        private void MainContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // isFirstTimeHideWindow makes the tray balloon appear only the first time the main
            // window is found not visible. Later hides stay silent.
            if (isFirstTimeHideWindow == true && Application.Current.MainWindow.Visibility != Visibility.Visible)
            {
                isFirstTimeHideWindow = false;
                ShowNotifyIconBalloon();
            }

            // With no one logged in (login_id empty) the main window may not stay visible. The
            // hide is posted at ContextIdle, so it runs after the current visibility change has
            // been processed rather than inside it.
            if (Application.Current.MainWindow.Visibility == Visibility.Visible && login_id == "")
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        Prop.MainWindow.Hide();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        /// <summary>
        /// Static, so it can be called without a MainContent instance, and errors are logged
        /// against Application.Current. It does nothing until the tray icon exists.
        /// </summary>
        public static void ShowNotifyIconBalloon()
        {
            try
            {
                if (m_notifyIcon == null)
                    return;

                // The balloon text is the resource string followed, on a new line, by the login
                // window title. The title is a single space.
                m_notifyIcon.BalloonTipText = Func.GetResource("APPM.k927", "") + System.Environment.NewLine + Common.login_window_title;
                m_notifyIcon.BalloonTipTitle = " ";
                m_notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                m_notifyIcon.Visible = true;

                // With local login the icon is still made visible and its text prepared, but no
                // balloon pops up.
                if (Common.UseLocalLogin == "1")
                    return;

                // The balloon is requested with a 5000 ms timeout.
                m_notifyIcon.ShowBalloonTip(5000);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on OS logoff or shutdown and disconnects the APIs, then quits the core. When
        /// memberAPI is null, none of the APIs is touched even if some of them exist; only the log
        /// lines are written.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[SystemEvents_SessionEnding] start");

            switch (e.Reason)
            {
                // Order: the account APIs, then the Adv pair, then the base pair, each quote API
                // before its trade API. Quote APIs are disconnected only when their connected flag
                // is set, while trade APIs are disconnected whenever they exist.
                case SessionEndReasons.Logoff:
                    if (memberAPI != null)
                    {
                        if (QuoteAccountAPI != null)
                            QuoteAccountAPI.Disconnect();
                        if (TradeAccountAPI != null)
                            TradeAccountAPI.Disconnect();

                        if (QuoteAdvAPI != null && quoteAdvAPI_connected == true)
                            QuoteAdvAPI.Disconnect();
                        if (TradeAdvAPI != null)
                            TradeAdvAPI.Disconnect();

                        if (QuoteAPI != null && quoteAPI_connected == true)
                            QuoteAPI.Disconnect();
                        if (TradeAPI != null)
                            TradeAPI.Disconnect();

                        // The handler blocks for 500 ms after the disconnects before CoreQuit is
                        // called.
                        System.Threading.Thread.Sleep(500);
                        memberAPI.CoreQuit();
                    }
                    Func.SystemLogger(LogStatus.DEBUG, this, "[SystemEvents_SessionEnding] OS Logoff");
                    break;
                // Same sequence as the Logoff branch, so a change to one branch has to be repeated
                // in the other.
                case SessionEndReasons.SystemShutdown:
                    if (memberAPI != null)
                    {
                        if (QuoteAccountAPI != null)
                            QuoteAccountAPI.Disconnect();
                        if (TradeAccountAPI != null)
                            TradeAccountAPI.Disconnect();
                        if (QuoteAdvAPI != null && quoteAdvAPI_connected == true)
                            QuoteAdvAPI.Disconnect();
                        if (TradeAdvAPI != null)
                            TradeAdvAPI.Disconnect();
                        if (QuoteAPI != null && quoteAPI_connected == true)
                            QuoteAPI.Disconnect();
                        if (TradeAPI != null)
                            TradeAPI.Disconnect();

                        System.Threading.Thread.Sleep(500);
                        memberAPI.CoreQuit();
                    }
                    Func.SystemLogger(LogStatus.DEBUG, this, "[SystemEvents_SessionEnding] OS Shutdown");
                    break;
            }
            Func.SystemLogger(LogStatus.DEBUG, this, "[SystemEvents_SessionEnding] end");
        }

        /// <summary>
        /// Builds a new tray context menu and attaches it to m_notifyIcon. Every item shares the
        /// mi_Click handler, and the Tags set here are what the loops at the end of this method
        /// test. Entries depend on Common.UseLocalLogin, ShowApps and two permanent settings. With
        /// UseLocalLogin "1", only Quote service, Help, Message Log, the separator and Close system
        /// are added. Image.FromFile is not inside a try, so a missing icon file throws to the
        /// caller.
        /// </summary>
        private void CreateSystemTrayMenu2()
        {
            //SystemTray
            System.Windows.Forms.ContextMenuStrip cms = new System.Windows.Forms.ContextMenuStrip();
            // The strip is attached before it is filled, so the icon shows whatever items are
            // added below.
            if (m_notifyIcon != null)
                m_notifyIcon.ContextMenuStrip = cms;

            if (cms != null)
            {
                System.Windows.Forms.ToolStripMenuItem mi;

                if(Common.UseLocalLogin != "1")
                {
                    // 帳號管理
                    mi = new System.Windows.Forms.ToolStripMenuItem();
                    mi.Text = Func.GetResource("APPM.k806", "Account management").ToString();
                    mi.Tag = "4";
                    mi.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_account.png");
                    mi.Click += mi_Click;
                    cms.Items.Add(mi);
                }                

                // 行情服務
                mi = new System.Windows.Forms.ToolStripMenuItem();
                mi.Text = Func.GetResource("APPM.k805", "Quote service").ToString();
                mi.Tag = "3";
                mi.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_quote.png");
                mi.Click += mi_Click;
                cms.Items.Add(mi);

                // Apps management needs both a non-local login and ShowApps equal to "1".
                if (Common.UseLocalLogin != "1" && ShowApps == "1")
                {
                    // 應用程式管理
                    mi = new System.Windows.Forms.ToolStripMenuItem();
                    mi.Text = Func.GetResource("APPM.k804", "Apps management").ToString();
                    mi.Tag = "2";
                    mi.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_apps.png");
                    mi.Click += mi_Click;
                    cms.Items.Add(mi);
                }                

                if (Common.UseLocalLogin != "1")
                {
                    // 系統設定
                    mi = new System.Windows.Forms.ToolStripMenuItem();
                    mi.Text = Func.GetResource("APPM.k803", "Settings").ToString();
                    mi.Tag = "1";
                    mi.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_setting.png");
                    mi.Click += mi_Click;
                    cms.Items.Add(mi);

                    // The Website entry is dropped whenever the DisableWebSite permanent setting
                    // is anything other than "0".
                    if (Func.GetAppGlobalPermanentData("DisableWebSite", "0", false) == "0")
                    {
                        // 網站
                        mi = new System.Windows.Forms.ToolStripMenuItem();
                        mi.Text = Func.GetResource("APPM.k802", "Website").ToString();
                        mi.Tag = "0";
                        mi.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_web.png");
                        mi.Click += mi_Click;
                        cms.Items.Add(mi);
                    }
                }

                // 使用說明
                mi = new System.Windows.Forms.ToolStripMenuItem();
                mi.Text = Func.GetResource("APPM.k3204", "Help").ToString();
                mi.Tag = "help";
                mi.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_help.png");
                mi.Click += mi_Click;
                cms.Items.Add(mi);

                if (Common.UseLocalLogin != "1")
                {
                    // 解鎖
                    mi = new System.Windows.Forms.ToolStripMenuItem();
                    mi.Text = Func.GetResource("APPM.k808", "Unlock").ToString();
                    mi.Tag = "unlock";
                    mi.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_unlock.png");
                    mi.Click += mi_Click;
                    cms.Items.Add(mi);
                    // Unlock is added but hidden. Only the lock-border loop at the end of this
                    // method makes it visible.
                    mi.Visible = false;
                }
                
                // Message Log
                mi = new System.Windows.Forms.ToolStripMenuItem();
                mi.Text = Func.GetResource("APPM.k811", "Message Log").ToString();
                mi.Tag = "log";
                mi.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_log.png");
                mi.Click += mi_Click;
                cms.Items.Add(mi);

                // 分離線
                System.Windows.Forms.ToolStripSeparator separator = new System.Windows.Forms.ToolStripSeparator();
                // The separator gets an empty Tag. Because it is not a ToolStripMenuItem, the
                // loops below skip it, so it keeps its visibility in lock mode.
                separator.Tag = "";
                cms.Items.Add(separator);

                // 登入 / 登出
                if (Common.UseLocalLogin != "1")
                {
                    // loginMenuItem is a field, not created here, so its text, image and Tag are
                    // set again on every rebuild. No login gives "Log in". login_id "u1" with
                    // loginType 0 gives "Log out (u1)". Any other loginType shows Common.id
                    // instead.
                    if (login_id == "")
                        loginMenuItem.Text = Func.GetResource("APPM.k807", "Log in").ToString();
                    else if (Common.loginType == 0)
                        loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out").ToString() + " (" + login_id + ")";
                    else
                        loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out").ToString() + " (" + Common.id + ")";

                    loginMenuItem.Tag = "loginout";
                    loginMenuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_account.png");
                    loginMenuItem.Click += mi_Click;

                    // The login/logout entry is placed in the menu only when ShowLogout is "1";
                    // otherwise it is configured but never added.
                    if (Func.GetAppGlobalPermanentData("ShowLogout", "0", false) == "1")
                    {
                        cms.Items.Add(loginMenuItem);
                    }
                }

                // 關閉系統
                mi = new System.Windows.Forms.ToolStripMenuItem();
                mi.Text = Func.GetResource("APPM.k809", "Close system").ToString();
                mi.Tag = "close";
                mi.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_exit.png");
                mi.Click += mi_Click;
                cms.Items.Add(mi);
            }

            // Page entries (Tags "1"-"5") start disabled and are expected to be enabled elsewhere
            // once a login completes.
            foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
            {
                // The cast fails for the separator, leaving tsmi null. Tags "1" to "4" are the
                // Settings, Apps, Quote and Account entries built above. Website ("0"), Help, Log,
                // Unlock, the login entry and Close keep their enabled state.
                System.Windows.Forms.ToolStripMenuItem tsmi = item as System.Windows.Forms.ToolStripMenuItem;
                if (tsmi != null && tsmi.Tag != null)
                {
                    if (tsmi.Tag.ToString() == "1" || tsmi.Tag.ToString() == "2" || tsmi.Tag.ToString() == "3" || tsmi.Tag.ToString() == "4" || tsmi.Tag.ToString() == "5")
                        tsmi.Enabled = false;
                }
            }

            // LockWindowBorder is looked up by name on the main window. If it is missing or not
            // visible, the menu stays in its normal state.
            Border UnlockBorder = Prop.MainWindow.FindName("LockWindowBorder") as Border;
            // While the lock border is visible, only Unlock and Close stay visible.
            if (UnlockBorder != null && UnlockBorder.Visibility == Visibility.Visible && m_notifyIcon.ContextMenuStrip != null)
            {
                foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                {
                    System.Windows.Forms.ToolStripMenuItem tsmi = item as System.Windows.Forms.ToolStripMenuItem;
                    if (tsmi != null && tsmi.Tag != null)
                    {
                        // In lock mode only Unlock and Close system remain visible, and the login
                        // entry is hidden too when it was added.
                        if (tsmi.Tag.ToString() == "unlock" || tsmi.Tag.ToString() == "close")
                            tsmi.Visible = true;
                        else
                            tsmi.Visible = false;
                    }
                }
            }
        }

        // 關閉系統
        private void btn10_Click(object sender, RoutedEventArgs e)
        {
            // Closes the system with the fixed arguments (false, true, true), after logging which
            // button triggered it.
            Func.SystemLogger(LogStatus.DEBUG, this, "CloseSystem from btn10_Click");
            CloseSystem(false, true, true);
        }

        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            // The button only disables itself; nothing else happens.
            btn4.IsEnabled = false;
        }

        private void btn3_Click(object sender, RoutedEventArgs e)
        {
            // UpdateConfirmDialogCount is raised before the dialog opens and is not lowered here.
            self.UpdateConfirmDialogCount++;
            DialogWindow dw = new DialogWindow(1,true, "","",true);
            // The main window becomes the dialog's owner, and is activated, only when it is meant
            // to be shown and has finished loading. Otherwise the dialog has no owner.
            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
            {
                dw.Owner = Application.Current.MainWindow;
                Application.Current.MainWindow.Activate();
            }

            // In the MainWindowPostfix "4" layout the dialog is centred on the screen. ShowDialog
            // blocks until the dialog closes.
            if (MainWindowPostfix == "4")
                dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            dw.ShowDialog();
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that is not a Button leaves btn null, and the resulting exception is
                // caught and logged.
                Button btn = sender as Button;

                if (btn.Tag != null)
                {
                    int number = -1;
                    // The button's Tag picks the page: Tag "3" calls ShowPage(3, 1, "", "", true).
                    // A Tag that is not numeric does nothing.
                    if (int.TryParse(btn.Tag.ToString(), out number))
                        ShowPage(number, 1, "", "", true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches the visible page in one of three layouts. NewAppManager "1" swaps
        /// Context.Content and highlights MenuBar buttons. NewAppManager "2" or MainWindowPostfix
        /// "4" uses MenuBar2, and postfix "4" opens separate windows instead of swapping content.
        /// Anything else uses the legacy page fields. p1 picks the page and p2 the sub-page of page
        /// 3. brokerName and account can name a trade account to open. centerWindow applies only to
        /// the app store window. Errors are logged and swallowed.
        /// </summary>
        public void ShowPage(int p1 = 1, int p2 = 1, string brokerName = "", string account = "", bool centerWindow = true)
        {
            try
            {
                if (NewAppManager == "1")
                {
                    // All three buttons are reset to their normal style first, so only the page
                    // chosen below ends up selected. A p1 outside 1 to 3 leaves no button selected
                    // and the content unchanged.
                    MenuBar.btn1.Style = Func.GetResource("APPM.MenuItem1", null) as Style;
                    MenuBar.btn2.Style = Func.GetResource("APPM.MenuItem2", null) as Style;
                    MenuBar.btn3.Style = Func.GetResource("APPM.MenuItem3", null) as Style;

                    switch (p1)
                    {
                        case 1:
                            Context.Content = page1_2;
                            MenuBar.btn1.Style = Func.GetResource("APPM.MenuItem1_Selected", null) as Style;
                            break;
                        case 2:
                            Context.Content = page2_2;
                            MenuBar.btn2.Style = Func.GetResource("APPM.MenuItem2_Selected", null) as Style;
                            break;
                        case 3:
                            page3_2.ShowPage(p2);                            
                            Context.Content = page3_2;

                            // The account search is posted at ContextIdle, so it runs after the
                            // content switch has been processed. brokerName is matched as a
                            // substring and account exactly, so "ABC" matches an item whose
                            // brokerName is "ABC Futures". Both stack panels are searched, and the
                            // first match in each opens its info page, so a match in both panels
                            // opens two in turn.
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    if (brokerName != "" && account != "")
                                    {
                                        foreach (APPManager.SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel1.Children)
                                        {
                                            if (item.brokerName.Contains(brokerName) && item.account == account)
                                            {
                                                item.JumpIntoAccountInfoPage();
                                                break;
                                            }
                                        }

                                        foreach (APPManager.SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel2.Children)
                                        {
                                            if (item.brokerName.Contains(brokerName) && item.account == account)
                                            {
                                                item.JumpIntoAccountInfoPage();
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            MenuBar.btn3.Style = Func.GetResource("APPM.MenuItem3_Selected", null) as Style;
                            break;
                    }
                }
                else if(NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    // If MenuBar2 does not exist yet, no page is switched and only the back button
                    // is disabled.
                    if (MenuBar2.self != null)
                    {
                        // The default is btn1_2 and btn2_2 shown and btn1 and btn2 hidden. Cases 1
                        // and 2 swap their own pair, while page 3 keeps this default.
                        MenuBar2.self.btn1_2.Visibility = Visibility.Visible;
                        MenuBar2.self.btn2_2.Visibility = Visibility.Visible;
                        MenuBar2.self.btn1.Visibility = Visibility.Hidden;
                        MenuBar2.self.btn2.Visibility = Visibility.Hidden;

                        switch (p1)
                        {
                            case 1:
                                if(MainWindowPostfix == "4")
                                {
                                    // The plain page1 is used only when no AppListURL is set, the
                                    // version type is EvviViaOEM and TCSystemName starts with
                                    // neither AlgoMaster nor AlgoM2. Every other combination gets
                                    // page1_3.
                                    if(string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.EvviViaOEM && !TCSystemName.StartsWith("AlgoMaster") && !TCSystemName.StartsWith("AlgoM2"))
                                        appStoreWin.Context.Content = page1;
                                    else
                                        appStoreWin.Context.Content = page1_3;
                                    // Setting Topmost to true and back to false around Show and
                                    // Activate brings the window to the front without leaving it
                                    // always on top.
                                    appStoreWin.Topmost = true;
                                    appStoreWin.Show();
                                    appStoreWin.Activate();
                                    appStoreWin.Topmost = false;
                                    if(centerWindow)
                                        Common.ShowWindowInCurrentScreen(appStoreWin);
                                }
                                else
                                Context.Content = page1_3;
                                MenuBar2.self.btn1.Visibility = Visibility.Visible;
                                MenuBar2.self.btn1_2.Visibility = Visibility.Hidden;
                                break;
                            case 2:
                                if (MainWindowPostfix == "4")
                                {
                                    appStoreWin.Context.Content = page2_2;
                                    appStoreWin.Topmost = true;
                                    appStoreWin.Show();
                                    appStoreWin.Activate();
                                    appStoreWin.Topmost = false;
                                    if (centerWindow)
                                        Common.ShowWindowInCurrentScreen(appStoreWin);
                                }
                                else
                                Context.Content = page2_2;
                                MenuBar2.self.btn2.Visibility = Visibility.Visible;
                                MenuBar2.self.btn2_2.Visibility = Visibility.Hidden;
                                break;
                            case 3:
                                // With postfix "4", page 3 opens a separate window. p2 1 gives the
                                // connection window, p2 2 the quote account window, and any other
                                // p2 a settings window. Each window is recreated when it is null
                                // or no longer loaded, for example after it was closed. These
                                // windows are always centred on the current screen, regardless of
                                // centerWindow.
                                if (MainWindowPostfix == "4")
                                {
                                    if (p2 == 1)
                                    {
                                        if (connWin == null || !connWin.IsLoaded)
                                            connWin = new SystemManager.ConnectionWindow();
                                        connWin.Topmost = true;
                                        connWin.Show();
                                        connWin.Activate();
                                        connWin.Topmost = false;
                                        Common.ShowWindowInCurrentScreen(connWin);
                                    }
                                    else if (p2 == 2)
                                    {
                                        if (quoteWin == null || !quoteWin.IsLoaded)
                                            quoteWin = new SystemManager.QuoteAccountWindow();
                                        quoteWin.Topmost = true;
                                        quoteWin.Show();
                                        quoteWin.Activate();
                                        quoteWin.Topmost = false;
                                        Common.ShowWindowInCurrentScreen(quoteWin);
                                    }
                                    else if(Common.version_type == Common.VersionType.TW)
                                    {
                                        // The TW version, DoNotShowMainWindow "1" and the JALRELOR
                                        // name or version all open the same SettingWindow. The
                                        // checks run in that order and the first that holds wins.
                                        if (settingWin == null || !settingWin.IsLoaded)
                                            settingWin = new SystemManager.SettingWindow();
                                        settingWin.Show();
                                        settingWin.Activate();
                                        Common.ShowWindowInCurrentScreen(settingWin);
                                    }
                                    else if (DoNotShowMainWindow == "1")
                                    {
                                        if (settingWin == null || !settingWin.IsLoaded)
                                            settingWin = new SystemManager.SettingWindow();
                                        settingWin.Show();
                                        settingWin.Activate();
                                        Common.ShowWindowInCurrentScreen(settingWin);
                                    }
                                    else if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                    {
                                        if (settingWin == null || !settingWin.IsLoaded)
                                            settingWin = new SystemManager.SettingWindow();
                                        settingWin.Show();
                                        settingWin.Activate();
                                        Common.ShowWindowInCurrentScreen(settingWin);
                                    }
                                    else
                                    {
                                        // Any other configuration opens AllSettingWindow, with
                                        // ChangeSettingSection(2, -1) called each time before it
                                        // is shown.
                                        if (allSettingWin == null || !allSettingWin.IsLoaded)
                                            allSettingWin = new SystemManager.AllSettingWindow();
                                        allSettingWin.ChangeSettingSection(2, -1);
                                        allSettingWin.Show();
                                        allSettingWin.Activate();
                                        Common.ShowWindowInCurrentScreen(allSettingWin);
                                    }
                                }
                                else
                                {
                                    // Without postfix "4", page 3 is shown inside this control,
                                    // with the same deferred account search as in the
                                    // NewAppManager "1" layout.
                                    page3_2.ShowPage(p2);
                                    Context.Content = page3_2;

                                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            if (brokerName != "" && account != "")
                                            {
                                                foreach (APPManager.SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel1.Children)
                                                {
                                                    if (item.brokerName.Contains(brokerName) && item.account == account)
                                                    {
                                                        item.JumpIntoAccountInfoPage();
                                                        break;
                                                    }
                                                }

                                                foreach (APPManager.SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel2.Children)
                                                {
                                                    if (item.brokerName.Contains(brokerName) && item.account == account)
                                                    {
                                                        item.JumpIntoAccountInfoPage();
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                                break;
                        }
                    }

                    // The back button is disabled after every call in this layout, including when
                    // MenuBar2 is missing.
                    EnableBackButton(false);
                }
                else
                {
                    switch (p1)
                    {
                        case 1:
                            // In the legacy layout, page 1 falls back to page3 when ShowApps is
                            // "0". There is no case 2, so p1 2, or any value outside 1 to 9,
                            // leaves the content as it is.
                            if (ShowApps == "0")
                                Context.Content = page3;
                            else
                                Context.Content = page1;
                            break;
                        case 3:
                            Context.Content = page3;
                            break;
                        case 4:
                            Context.Content = page4;
                            break;
                        case 5:
                            Context.Content = page5;
                            break;
                        case 6:
                            Context.Content = page6;
                            break;
                        case 7:
                            Context.Content = page7;
                            break;
                        case 8:
                            Context.Content = page8;
                            break;
                        case 9:
                            Context.Content = page9;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the info page of the app whose appId equals appid, searching the list of the
        /// active layout. NewAppManager "1" has no branch, so nothing happens there. An unknown
        /// appid also does nothing.
        /// </summary>
        public void ShowAppInfoPage(string appid)
        {
            if (NewAppManager == "2" || MainWindowPostfix == "4")
            {
                // list_appListItemBig2 is scanned in order, and only the first matching item is
                // opened.
                foreach (var item in list_appListItemBig2)
                {
                    if (item.appId == appid)
                    {
                        item.GoToInfoPage();
                        break;
                    }
                }
            }
            else if(NewAppManager != "1")
            {
                // stackPanel1 is searched first and the method returns on a match, so stackPanel2
                // is searched only when the app is not found there. Children that are not
                // AppListItem are skipped.
                foreach (var item in AppList.self.stackPanel1.Children)
                {
                    var appListItem = item as AppListItem;
                    if (appListItem != null && appListItem.appId == appid)
                    {
                        appListItem.GoInfoPage();
                        return;
                    }
                }

                foreach (var item in AppList.self.stackPanel2.Children)
                {
                    var appListItem = item as AppListItem;
                    if (appListItem != null && appListItem.appId == appid)
                    {
                        appListItem.GoInfoPage();
                        break;
                    }
                }
            }
        }
    }
}
