/*
 * Builds a help and support panel and runs the actions behind its entries. The constructor decides
 * which entries are visible. It uses configuration flags read through Func, the version type and
 * permissions, and whether certain files exist, and it also wires every click handler. Most
 * handlers open a configured web page, a dialog or an external process. The remote-desktop entry
 * has a longer path: the click tries StartRemoteDesktop, falls back to an async download whose
 * progress goes into the bound data object, and the completion handler moves the file into place
 * and launches it. UserControl_Loaded fills in version text and tooltips and brings the shared
 * update timers forward.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using I4Framework;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Management;
using System.Windows.Threading;
using System.Threading;

namespace APPManager.SystemManager
{
    public partial class Help : UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed instance; each new Help overwrites it in
        /// its constructor.
        /// </summary>
        public static Help self = null;
        /// <summary>
        /// DataContext of progress_bar; its Ratio is written by the download progress handler and
        /// reset to 0 when the download completes.
        /// </summary>
        public MyData data = new MyData();
        /// <summary>
        /// Stops a second remote-desktop download from starting while one is in progress. It is set
        /// to true only after DownloadFileAsync has been called, cleared in the completion handler,
        /// and also cleared in the catch blocks of several click handlers.
        /// </summary>
        private bool isDownloading = false;
        /// <summary>
        /// Window whose title browser_LoadCompleted sets from the loaded page and which
        /// browser_MessageHook closes.
        /// </summary>
        private Window WebWin = null;

        public Help()
        {
            // Must run first: every element name used below comes from the XAML and is created by
            // this call.
            this.InitializeComponent();

            // Publishes this instance through the static field before any other setup, so it is
            // reachable even if a later step throws.
            self = this;

            // Hidden, unlike Collapsed, keeps the stack panel's layout space while hiding all of
            // its items for local login.
            if (Common.UseLocalLogin == "1")
            {
                stackPanel_items.Visibility = Visibility.Hidden;
            }

            // Flags come back as strings with "0" as the default, so only an exact "1" disables
            // the website entry; a value such as "true" leaves it visible.
            if (Func.GetAppGlobalPermanentData("DisableWebSite", "0", false) == "1")
            {
                border_website.Visibility = Visibility.Collapsed;
                line_website.Visibility = Visibility.Collapsed;
            }

            if (Func.GetAppGlobalPermanentData("DisableManual", "0", false) == "1")
            {
                border_manual.Visibility = Visibility.Collapsed;
                line_manual.Visibility = Visibility.Collapsed;
            }

            //下載進度
            progress_bar.DataContext = data;

            // When NewAppManager is "1" or "2", or the main window postfix is "4", the group box
            // frame is dropped and the scroll viewer loses its margin so the content fills the
            // host.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);
            }

            // An empty OnlineServiceUrl means the entry is not configured, so it and its separator
            // line are collapsed; any non-empty value shows both.
            if (Func.GetAppGlobalPermanentData("OnlineServiceUrl", "", false).ToString() == "")
            {
                border_onlineService.Visibility = Visibility.Collapsed;
                line_online.Visibility = Visibility.Collapsed;
            }
            else
            {
                border_onlineService.Visibility = Visibility.Visible;
                line_online.Visibility = Visibility.Visible;
            }

            // The performance-center entry needs both MC access (the version type or the
            // permission flag) and all three URLs. The click handler uses the page URL, the token
            // URL and the token-login URL together, so one missing URL hides the entry.
            if ((Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission))
            {
                string url = Func.GetAppGlobalPermanentData("SIMPerformanceCenterUrl", "", false).ToString();
                string getTokenUrl = Func.GetAppGlobalPermanentData("GetTokenUrl", "", false).ToString();
                string tokenLoginUrl = Func.GetAppGlobalPermanentData("TokenLoginUrl", "", false).ToString();
                if (url == "" || getTokenUrl == "" || tokenLoginUrl == "")
                {
                    border_SIMPerformanceCenter.Visibility = Visibility.Collapsed;
                    line_history.Visibility = Visibility.Collapsed;
                }
                else
                {
                    border_SIMPerformanceCenter.Visibility = Visibility.Visible;
                    line_history.Visibility = Visibility.Visible;
                }
            }
            else
            {
                border_SIMPerformanceCenter.Visibility = Visibility.Collapsed;
                line_history.Visibility = Visibility.Collapsed;
            }

            //社群

            if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                // The school entry can only appear when NewAppManager is "2" or the postfix is
                // "4", and then only if SchoolUrl is set.
                if (Func.GetAppGlobalPermanentData("SchoolUrl", "", false).ToString() == "")
                {
                    border_school.Visibility = Visibility.Collapsed;
                    line_school.Visibility = Visibility.Collapsed;
                }
                else
                {
                    border_school.Visibility = Visibility.Visible;
                    line_school.Visibility = Visibility.Visible;
                }
            }
            else
            {
                border_school.Visibility = Visibility.Collapsed;
                line_school.Visibility = Visibility.Collapsed;
            }
            // Checked after the mode-based decision, so DisableSchool = "1" hides the entry even
            // when a SchoolUrl is configured.
            if (Func.GetAppGlobalPermanentData("DisableSchool", "0", false) == "1")
            {
                border_school.Visibility = Visibility.Collapsed;
                line_school.Visibility = Visibility.Collapsed;
            }

            // Resource strings keep line breaks as a literal backslash followed by n; the Replace
            // turns each one into a real CRLF for the TextBlock.
            text1.Text = Func.GetResource("SM.k301", "").ToString().Replace("\\n", "\r\n");
            text4.Text = Func.GetResource("SM.k303", "").ToString().Replace("\\n", "\r\n");
            text5.Text = Func.GetResource("SM.k304", "").ToString().Replace("\\n", "\r\n");

            // Click handling for the entries uses MouseLeftButtonUp on their grids because they
            // are panels, not buttons.
            grid1.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(grid1_MouseLeftButtonUp);
            grid2.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(grid2_MouseLeftButtonUp);
            grid3.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(grid3_MouseLeftButtonUp);
            grid4.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(grid4_MouseLeftButtonUp);
            grid_remoteDesktop.MouseLeftButtonUp += new MouseButtonEventHandler(grid_remoteDesktop_MouseLeftButtonUp);
            grid_onlineService.MouseLeftButtonUp += new MouseButtonEventHandler(grid_onlineService_MouseLeftButtonUp);
            grid_SIMPerformanceCenter.MouseLeftButtonUp += new MouseButtonEventHandler(grid_SIMPerformanceCenter_MouseLeftButtonUp);
            grid_school.MouseLeftButtonUp += new MouseButtonEventHandler(grid_school_MouseLeftButtonUp);
            grid_MCDRM.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_MCDRM_MouseLeftButtonUp);
            grid_tradeRiskNotify.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_tradeRiskNotify_MouseLeftButtonUp);

            btn_showTCore.Click += new RoutedEventHandler(btn_showTCore_Click);
            btn_showDebugInfo.Click += new RoutedEventHandler(btn_showDebugInfo_Click);

            text2.MouseLeftButtonUp += new MouseButtonEventHandler(text2_MouseLeftButtonUp);
            text2_1.MouseLeftButtonUp += new MouseButtonEventHandler(text2_1_MouseLeftButtonUp);


            // Sets the remote-desktop label or collapses the entry. For the JALRELOR case, the
            // block further down then overrides the visibility based on whether its own executable
            // exists.
            ShowRemoteDesktopItem();

            string lgin_window_key = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
            // The MCDRM entry is only ever switched to Visible here, and only when at least one of
            // the two MC root paths is non-empty; otherwise its visibility stays as it was.
            if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
            {
                if (Common.mc_root32 != "" || Common.mc_root64 != "")
                {
                    border_MCDRM.Visibility = Visibility.Visible;
                    line_MCDRM.Visibility = Visibility.Visible;
                }
            }

            // The JALRELOR system name or version type gets its own layout. The error report is
            // hidden unless a mailbox is configured, remote desktop depends on the QuickHelp
            // executable, and MCDRM is hidden even if the block above just showed it. This block
            // has to run after those earlier decisions for the overrides to stick.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
            {
                border_errorReport.Visibility = Visibility.Collapsed;
                line_errorReport.Visibility = Visibility.Collapsed;

                if (File.Exists(Prop.AppRootPath + "QuickHelp\\QuickHelp.exe"))
                {
                    border_remoteDesktop.Visibility = Visibility.Visible;
                }
                else
                {
                    border_remoteDesktop.Visibility = Visibility.Collapsed;
                }
                border_MCDRM.Visibility = Visibility.Collapsed;
                line_MCDRM.Visibility = Visibility.Collapsed;
                if (Func.GetAppGlobalPermanentData("ErrorReportMailBox", "", false) != "")
                {
                    border_errorReport.Visibility = Visibility.Visible;
                    line_errorReport.Visibility = Visibility.Visible;
                }
            }

            // Evaluated last, so DisableErrorReport = "1" wins over the mailbox check above.
            if (Func.GetAppGlobalPermanentData("DisableErrorReport", "0", false) == "1")
            {
                border_errorReport.Visibility = Visibility.Collapsed;
                line_errorReport.Visibility = Visibility.Collapsed;
            }

            // Read from the common property store rather than the global permanent data. Only "1"
            // or "2" shows the entry; the default "0" and any other value hide it.
            string showTradeRiskNotify = Func.GetAppCommonProperty("ShowTradeRiskNotify", "0").ToString();
            if (showTradeRiskNotify == "1" || showTradeRiskNotify == "2")
            {
                border_tradeRiskNotify.Visibility = Visibility.Visible;
                line_tradeRiskNotify.Visibility = Visibility.Visible;
            }
            else
            {
                border_tradeRiskNotify.Visibility = Visibility.Collapsed;
                line_tradeRiskNotify.Visibility = Visibility.Collapsed;
            }

            // Dark theme: the descriptive text blocks get one fixed hex colour and every entry
            // title turns white, so they stay readable on a dark background.
            if (MainContent.AppExtendedResources == "Dark")
            {
                text1.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text2.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text2_1.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text2_2.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text3.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text4.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text5.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text_net_ver.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;

                text_item1.Foreground = Brushes.White;
                text_item2.Foreground = Brushes.White;
                text_item3.Foreground = Brushes.White;
                text_item4.Foreground = Brushes.White;
                text_remoteDesktop.Foreground = Brushes.White;
                text_onlineService.Foreground = Brushes.White;
                text_SIMPerformanceCenter.Foreground = Brushes.White;
                text_school.Foreground = Brushes.White;
                text_MCDRM.Foreground = Brushes.White;
                text_tradeRiskNotify.Foreground = Brushes.White;
            }
        }

        /// <summary>
        /// Opens the risk disclosure window modally, centred and listed in the taskbar, passing 1
        /// as its constructor argument. Failures are logged, not shown to the user.
        /// </summary>
        private void Grid_tradeRiskNotify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
				int method = 1;
				
				var window = new RiskDisclosureWindow(method)
				{
					WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
					ShowInTaskbar = true
				};
				window.ShowDialog();
			}
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Resolves and launches the remote-desktop helper, returning true once a launch is
        /// attempted and false when the executable is missing or an exception is logged. The
        /// culture-suffixed file is tried first (culture "zh-TW" gives a name ending in
        /// _zh-TW.exe), then the unsuffixed file in the same folder; for JALRELOR the QuickHelp
        /// executable replaces both.
        /// </summary>
        private bool StartRemoteDesktop()
        {
            try
            {
                string process = Prop.AppRootPath + @"TeamViewer\TeamViewerQS_" + Prop.AppCulture + ".exe";
                if (!File.Exists(process)) process = Prop.AppRootPath + @"TeamViewer\TeamViewerQS.exe";
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    process = Prop.AppRootPath + @"QuickHelp\QuickHelp.exe";
                }
                if (File.Exists(process))
                {
                    ProcessStartInfo pInfo = new ProcessStartInfo(process);
                    FileInfo fileInfo = new FileInfo(process);
                    // The working directory is set to the executable's own folder so the helper
                    // starts with its own directory as the current directory.
                    pInfo.WorkingDirectory = fileInfo.DirectoryName;
                    pInfo.UseShellExecute = false;
                    pInfo.CreateNoWindow = true;
                    if (Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                        pInfo.Verb = "runas";

                    // Loading dialog shown while the helper starts up. The background thread below
                    // closes it once the helper's main window appears or polling stops.
                    DialogWindow loadingDialog = new DialogWindow(Define.DiaLogType.LOADING, false, Func.GetResource("APPM.k012", "Remote Desktop").ToString());
                    try
                    {
                        // The dialog is attached to the main window only when that window is
                        // loaded. If reading MainWindow throws, the catch centres the dialog on
                        // screen instead.
                        if (Application.Current.MainWindow.IsLoaded) loadingDialog.Owner = Application.Current.MainWindow;
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception err)
                    {
                        loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    loadingDialog.Show();
                    loadingDialog.Activate();

                    Process eprocess = System.Diagnostics.Process.Start(pInfo);
                    eprocess.EnableRaisingEvents = true;
                    // When no process object comes back, the grey overlay is lifted and the
                    // loading dialog is closed right away, since there is nothing to wait for.
                    if (eprocess == null)
                    {
                        MainContent.GrayWindow(false);
                        if (loadingDialog != null)
                        {
                            loadingDialog.Close();
                            loadingDialog = null;
                        }
                    }
                    else
                    {
                        IntPtr hwnd = IntPtr.Zero;
                        // Polls every 100 ms until the helper reports a main window handle,
                        // re-fetching the process by id so the handle is current. Any exception,
                        // for example after the process has exited, ends the loop. The dialog is
                        // owned by the UI thread, so closing it is posted back through the
                        // Dispatcher.
                        Thread hwndThread = new Thread(() =>
                        {
                            try
                            {
                                hwnd = eprocess.MainWindowHandle;

                                while (hwnd == IntPtr.Zero)
                                {
                                    try
                                    {
                                        Thread.Sleep(100);
                                        eprocess.Refresh();
                                        eprocess = Process.GetProcessById(eprocess.Id);
                                        hwnd = eprocess.MainWindowHandle;
                                    }
                                    catch (Exception err) { break; }
                                }
                                // Both this post and the one in the finally block run. They share
                                // the captured loadingDialog variable, so whichever runs first
                                // closes the dialog and sets it to null, and the second only lifts
                                // the grey overlay again.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            MainContent.GrayWindow(false);
                                        }
                                        catch (Exception Exp) { }
                                        finally
                                        {
                                            if (loadingDialog != null)
                                            {
                                                loadingDialog.Close();
                                                loadingDialog = null;
                                            }
                                        }
                                    }));
                            }
                            catch (Exception err) { }
                            finally
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                       {
                                           MainContent.GrayWindow(false);
                                           if (loadingDialog != null)
                                           {
                                               loadingDialog.Close();
                                               loadingDialog = null;
                                           }
                                       }));
                            }
                        });
                        // This thread only polls the process and posts work to the Dispatcher, so
                        // it touches no UI objects itself.
                        hwndThread.SetApartmentState(ApartmentState.MTA);
                        hwndThread.Start();
                    }
                    // Returns as soon as the process has been started; it does not wait for the
                    // helper's window to appear.
                    return true;
                }
                return false;
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Opens the MC registration info window without blocking. It is owned by the help window
        /// when one exists, otherwise by the application's main window, so it stays above its
        /// owner.
        /// </summary>
        private void Grid_MCDRM_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MCRegisterInfo MCRegisterWindow = new MCRegisterInfo();

                if (MainContent.helpWin != null)
                {
                    MCRegisterWindow.Owner = MainContent.helpWin;
                }
                else
                {
                    MCRegisterWindow.Owner = Application.Current.MainWindow;
                }
                MCRegisterWindow.Show();
                MCRegisterWindow.Activate();
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// Opens SchoolUrl through the shell's default handler for that address. An empty value
        /// does nothing.
        /// </summary>
        private void grid_school_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string url = Func.GetAppGlobalPermanentData("SchoolUrl", "", false).ToString();
                if (url != "")
                {
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// Opens the performance center. If no QueryAddress has been received yet, it logs and
        /// stops. Every [QUERYADDRESS] placeholder in the configured URLs is replaced with the
        /// current address. With a token URL configured, a token login is performed; otherwise the
        /// plain page URL is opened directly.
        /// </summary>
        private void grid_SIMPerformanceCenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MainContent.QueryAddress == "")
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "尚未取得 QueryAddress");
                    return;
                }

                string url = Func.GetAppGlobalPermanentData("SIMPerformanceCenterUrl", "", false).Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                string url1 = Func.GetAppGlobalPermanentData("GetTokenUrl", "", false).Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                if (url1 != "")
                {
                    string inventorId = "";
                    string accountW = "";

                    // Looks for the first logged-in connection whose broker matches sim_broker.
                    // The broker is SelectBrokerID, or BrokerID when that is empty, cut at the
                    // first comma: "B1,B2" becomes "B1". A comma at position 0 is not cut, because
                    // the test is IndexOf > 0.
                    foreach (ConnectionData connData in ConnectionWindow.connDatas_login)
                    {
                        string xbroker = connData.SelectBrokerID;
                        if (string.IsNullOrEmpty(connData.SelectBrokerID)) xbroker = connData.BrokerID;
                        if (xbroker.IndexOf(",") > 0)
                            xbroker = xbroker.Split(',')[0];

                        if (xbroker == MainContent.sim_broker)
                        {
                            inventorId = connData.InventorID;
                            // The stored password for this broker and investor id is fetched; it
                            // becomes the input to the login key built further down.
                            string pwd = MainContent.TradeAccountAPI.GetAccountPassword(xbroker, connData.InventorID);

                            if (accountW.IndexOf(ConnectionWindow.separator) >= 0)
                            {
                                string[] ss = accountW.Split(new string[] { ConnectionWindow.separator }, StringSplitOptions.None);
                                string myAccount = ss[0].Trim();
                                string userId = ss.Length == 2 ? ss[1] : "";
                                string traderId = ss.Length == 3 ? ss[2] : "";
                                accountW = myAccount;
                            }
                            else
                            {
                                accountW = pwd;
                            }
                            break;
                        }
                    }

                    // Only when no logged-in connection matched does the same search run over all
                    // known connections.
                    if (inventorId == "")
                    {
                        foreach (ConnectionData connData in ConnectionWindow.connDatas)
                        {
                            string xbroker = connData.SelectBrokerID;
                            if (string.IsNullOrEmpty(connData.SelectBrokerID)) xbroker = connData.BrokerID;
                            if (xbroker.IndexOf(",") > 0)
                                xbroker = xbroker.Split(',')[0];

                            if (xbroker == MainContent.sim_broker)
                            {
                                inventorId = connData.InventorID;
                                string pwd = MainContent.TradeAccountAPI.GetAccountPassword(xbroker, connData.InventorID);

                                if (accountW.IndexOf(ConnectionWindow.separator) >= 0)
                                {
                                    string[] ss = accountW.Split(new string[] { ConnectionWindow.separator }, StringSplitOptions.None);
                                    string myAccount = ss[0].Trim();
                                    string userId = ss.Length == 2 ? ss[1] : "";
                                    string traderId = ss.Length == 3 ? ss[2] : "";
                                    accountW = myAccount;
                                }
                                else
                                {
                                    accountW = pwd;
                                }
                                break;
                            }
                        }
                    }

                    // The token request carries l=<investor id> both in the query string and as a
                    // form-encoded body. With investor "A1", url1?l=A1 receives the body "l=A1".
                    // The GET set first is replaced by POST before anything is sent.
                    string req = "l=" + inventorId;
                    var requestGetToken = (HttpWebRequest)WebRequest.Create(url1 + "?" + req);
                    if (MainContent.m_proxy != null)
                        requestGetToken.Proxy = MainContent.m_proxy;
                    requestGetToken.Method = "GET";

                    byte[] POST = UTF8Encoding.UTF8.GetBytes(req);
                    requestGetToken.Method = "POST";
                    // HTTP/1.0, no keep-alive and no automatic redirect, so a redirect response is
                    // read as the body instead of being followed.
                    requestGetToken.ProtocolVersion = HttpVersion.Version10;
                    requestGetToken.ContentType = "application/x-www-form-urlencoded";
                    requestGetToken.KeepAlive = false;
                    requestGetToken.ContentLength = POST.Length;
                    requestGetToken.AllowAutoRedirect = false;

                    // The body has to be fully written and the stream closed before GetResponse is
                    // called; otherwise the request is not complete.
                    Stream newStream = requestGetToken.GetRequestStream();
                    // Send the data.
                    newStream.Write(POST, 0, POST.Length);
                    newStream.Close();

                    string result = "";
                    // The whole response is read as UTF-8 text and used as the token. An empty
                    // body skips the login step without any message.
                    using (Stream stream = ((HttpWebResponse)requestGetToken.GetResponse()).GetResponseStream())
                    {
                        if (stream == null) { stream.Close(); return; }
                        System.Text.Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                        StreamReader sr = new StreamReader(stream, encode);
                        string strHtml = sr.ReadToEnd();
                        sr.Close();
                        stream.Close();
                        if (strHtml != null)
                        {
                            result = strHtml;
                        }
                    }

                    if (result != "")
                    {
                        // The login key k is the MD5 of the MD5 of the account value followed by
                        // the token. The target page URL is escaped with EscapeDataString (":"
                        // becomes %3A, "/" becomes %2F) so it fits as the re_dir query value.
                        string k = Common.CreateMD5Hash(Common.CreateMD5Hash(accountW) + result);
                        string reDir = Uri.EscapeDataString(url);
                        string req1 = "k=" + k + "&re_dir=" + reDir;

                        string url2 = Func.GetAppGlobalPermanentData("TokenLoginUrl", "", false).Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                        // The browser is opened on TokenLoginUrl with k and re_dir only when that
                        // URL is configured; otherwise the computed key is discarded.
                        if (url2 != "")
                        {
                            System.Diagnostics.Process.Start(new ProcessStartInfo(url2 + "?" + req1));
                        }
                    }
                }
                else if (url != "")
                {
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// For system names starting with MCTrader, the page opens inside the application, hosted
        /// by the window that contains this control, even when the URL is empty. Other systems open
        /// a non-empty URL through the shell.
        /// </summary>
        private void grid_onlineService_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string url = Func.GetAppGlobalPermanentData("OnlineServiceUrl", "", false).ToString();
                if (MainContent.TCSystemName.StartsWith("MCTrader"))
                {
                    Window win = Window.GetWindow(this);
                    MainContent.self.ShowWebPage(win, url, true, true);
                }
                else if (url != "")
                {
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// For JALRELOR, the QuickHelp tool is started only if it is already installed; nothing is
        /// downloaded. For the others, a failed launch or a missing helper folder leads to a
        /// download of the culture-specific helper.
        /// </summary>
        private void grid_remoteDesktop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool needDownload = false;

                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    if (Directory.Exists(Prop.AppRootPath + "QuickHelp") && File.Exists(Prop.AppRootPath + "QuickHelp\\QuickHelp.exe"))
                    {
                        StartRemoteDesktop();
                    }
                }
                else
                {
                    string destName = "";
                    if (Directory.Exists(Prop.AppRootPath + "TeamViewer"))
                    {
                        destName = Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + Prop.AppCulture + ".exe";
                        if (!File.Exists(destName)) destName = Prop.AppRootPath + "TeamViewer\\TeamViewerQS.exe";
                        if (!StartRemoteDesktop()) needDownload = true;
                    }
                    else
                    {
                        needDownload = true;
                    }

                    if (needDownload)
                    {
                        // A click during a running download is ignored, so two downloads never
                        // target the same file at once.
                        if (isDownloading) return;

                        using (WebClient Client = new WebClient())
                        {
                            // The download URL is configured per culture under TeamViewerUrl_
                            // followed by the culture name. When none is configured the click does
                            // nothing.
                            string url = Func.GetAppGlobalPermanentData("TeamViewerUrl_" + Prop.AppCulture, "", false);
                            if (url == "")
                                return;

                            // The file is downloaded into the application root, not the helper
                            // folder; the completion handler moves it. Any leftover file at that
                            // path is deleted first so that only a fresh download gets moved.
                            string source = Prop.AppRootPath + "TeamViewerQS_" + Prop.AppCulture + ".exe";
                            if (File.Exists(source)) File.Delete(source);
                            // Both handlers are attached before DownloadFileAsync. The call
                            // returns immediately, so progress and completion arrive later through
                            // these events.
                            Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                            Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                            Client.DownloadFileAsync(new Uri(url), source);
                            isDownloading = true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// Finishes a remote-desktop download. It clears the download guard and the progress value,
        /// moves the downloaded file into the helper folder (creating the folder and overwriting
        /// any existing file), and refreshes the entry's label. It then either offers the MCgo
        /// settings prompt or launches the helper.
        /// </summary>
        void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                isDownloading = false;
                data.Ratio = 0;
                // These paths must match the temporary file name used by the download handler and
                // the culture-specific name that StartRemoteDesktop and ShowRemoteDesktopItem
                // check first.
                string source = Prop.AppRootPath + "TeamViewerQS_" + Prop.AppCulture + ".exe";
                string destName = Prop.AppRootPath + @"TeamViewer\TeamViewerQS_" + Prop.AppCulture + ".exe";
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Client_DownloadFileCompleted] source=" + source);
                if (File.Exists(source))
                {
                    if (!Directory.Exists(Prop.AppRootPath + "TeamViewer"))
                        Directory.CreateDirectory(Prop.AppRootPath + "TeamViewer");
                    File.Copy(source, destName, true);
                    File.Delete(source);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Client_DownloadFileCompleted] source not exist");
                }
                ShowRemoteDesktopItem();
                if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                {
                    // One-shot prompt: the flag is cleared before the dialog is shown, so later
                    // downloads go straight to launching the helper. In this branch the helper
                    // itself is not started here.
                    if (Common.install_teamviewer_enable_mcgo && MainContent.MainWindowPostfix == "4")
                    {
                        Common.install_teamviewer_enable_mcgo = false;
                        var window = new DialogWindow(Define.DiaLogType.SHOW22, true, "", "");
                        try
                        {
                            // If helpWin is null or not loaded in a way that throws, the catch
                            // instead centres the dialog, shows it in the taskbar and builds a
                            // title from the login window title resource plus the culture's
                            // postfix setting.
                            if (MainContent.helpWin.IsLoaded) window.Owner = MainContent.helpWin;
                        }
                        catch (Exception Exp)
                        {
                            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            window.ShowInTaskbar = true;
                            window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                        }
                        window.ShowDialog();
                        // On confirmation the help window is hidden and the MCgo settings window
                        // is shown. A loaded settings window is reloaded and reused; otherwise a
                        // new one is created. Either way it is moved onto the current screen.
                        if (window.DialogResult == true)
                        {
                            MainContent.helpWin.Hide();
                            if (MainContent.mcgoWin == null || !MainContent.mcgoWin.IsLoaded)
                                MainContent.mcgoWin = new MCgoSettingWindow();
                            else
                                MainContent.mcgoWin.Reload();
                            MainContent.mcgoWin.Show();
                            MainContent.mcgoWin.Activate();
                            Common.ShowWindowInCurrentScreen(MainContent.mcgoWin);
                        }
                    }
                    else
                    {
                        StartRemoteDesktop();
                    }
                }
                else
                {
                    StartRemoteDesktop();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Converts bytes received into a percentage rounded to two decimals, with midpoint values
        /// rounded away from zero. For example, 1,234,567 of 5,000,000 bytes gives 24.69134 and
        /// stores 24.69 for the bound progress bar. When the server sends no length,
        /// TotalBytesToReceive is -1 and the ratio comes out negative.
        /// </summary>
        void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double BytesReceived = e.BytesReceived;
            double TotalBytesToReceive = e.TotalBytesToReceive;
            var Ratio = System.Math.Round((BytesReceived / TotalBytesToReceive) * 100, 2, MidpointRounding.AwayFromZero);
            data.Ratio = Ratio;
        }

        /// <summary>
        /// Three outcomes. If the culture-specific helper exists, the label offers help. If it does
        /// not exist and no download URL is configured, the entry is collapsed. Otherwise the label
        /// offers installation. Only the culture-specific file name is checked, not the unsuffixed
        /// fallback that StartRemoteDesktop accepts.
        /// </summary>
        private void ShowRemoteDesktopItem()
        {
            try
            {
                if (File.Exists(Prop.AppRootPath + @"TeamViewer\TeamViewerQS_" + Prop.AppCulture + ".exe"))
                {
                    text_remoteDesktop.Text = Func.GetResource("APPM.k012", "Remote Desktop Help").ToString();
                }
                else if (Func.GetAppGlobalPermanentData("TeamViewerUrl_" + Prop.AppCulture, "", false) == "")
                {
                    border_remoteDesktop.Visibility = Visibility.Collapsed;
                }
                else
                {
                    text_remoteDesktop.Text = Func.GetResource("APPM.k014", "Install Remote Desktop Help").ToString();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private void text2_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void text2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Writes every entry of MainContent.alertAppid, key and value, to the debug log; nothing
        /// is shown on screen.
        /// </summary>
        private void btn_showDebugInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region [.debug appid's state.]
                foreach (string appid_key in MainContent.alertAppid.Keys)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, appid_key + " " + MainContent.alertAppid[appid_key].ToString());
                }
                #endregion
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private void btn_showTCore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region [.show tcore memberapi.]
                // Acts only when Control is the only modifier held: ModifierKeys must equal
                // Keys.Control exactly, so Ctrl+Shift does nothing.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    object param = null;
                    MainContent.memberAPI.DoSomething(32/*不用理會此參數，固定32=ShowTCoreExplorer*/, 1, "", ref param);
                }
                #endregion
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// A non-empty LoginWindowKey other than "Algo" opens the built-in change-password dialog
        /// over a grey overlay. Otherwise the configured ChangePwdUrl opens as a web page.
        /// </summary>
        private void grid4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            #region Change Password
            try
            {
                string lgin_window_key = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
                if (lgin_window_key != "Algo" && lgin_window_key != "")
                {
                    MainContent.GrayWindow(true);
                    var window = new DialogWindow_ChangePassword(1, false);

                    // The account label is the trade broker id, a dash, and the user id. With
                    // broker "B01" and login id "u1" it reads "B01-u1"; loginType 0 takes the id
                    // from MainContent, other types from Common.
                    if (Common.loginType == 0)
                    {
                        window.m_broker_account = Common.TradeBrokerID + "-" + MainContent.login_id;
                    }
                    else
                    {
                        window.m_broker_account = Common.TradeBrokerID + "-" + Common.id;
                    }
                    window.Title = Func.GetResource("APPM.k1910", "Change Password").ToString();
                    window.ShowDialog();
                    // The grey overlay is lifted only when the dialog returns a result value.
                    if (window.DialogResult.HasValue)
                    {
                        MainContent.GrayWindow(false);
                    }
                }
                else
                {
                    MainContent.self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("ChangePwdUrl", "", false), true, false);
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
            #endregion
        }

        /// <summary>
        /// Copies the loaded page's HTML title onto WebWin. Document is accessed through dynamic,
        /// so a page without a title fails at run time and is logged.
        /// </summary>
        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                System.Windows.Controls.WebBrowser browser = sender as System.Windows.Controls.WebBrowser;
                if (browser != null)
                {
                    dynamic document = browser.Document;
                    WebWin.Title = document.Title;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// The message is passed on: the hook returns zero and leaves handled false.
        /// </summary>
        private IntPtr browser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0082) // WM_NCDESTROY
            {
                WebWin.Close();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Opens the error report window without blocking. In postfix "4" mode it is owned by the
        /// help window if loaded (otherwise the main window) and centred on screen. In other modes
        /// it is owned by the main window. If setting the owner throws, it is only centred.
        /// </summary>
        private void grid3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var window = new DialogWindow_ErrorReport(0, "", "");
                try
                {
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        if (MainContent.helpWin != null && MainContent.helpWin.IsLoaded)
                            window.Owner = MainContent.helpWin;
                        else
                            window.Owner = Application.Current.MainWindow;
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        window.Owner = Application.Current.MainWindow;
                    }

                }
                catch (Exception Exp)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                window.Show();
                window.Activate();
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private void grid2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // HelpSite2 from the global data takes precedence; the HelpSite app property is only
            // its default.
            string url = Func.GetAppGlobalPermanentData("HelpSite2", Func.GetAppProperty("HelpSite", "").ToString(), false).ToString();
            try
            {
                // The prefix check ignores case, so "EX:" is not prefixed again. Any other address
                // gets "ex:" added in front before it is passed to ShowWebPage.
                if (!url.ToLower().StartsWith("ex:")) url = "ex:" + url;
                MainContent.self.ShowWebPage(Application.Current.MainWindow, url, false, true);
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                // If showing the page in-app throws, the address is opened in an external browser
                // process instead.
                Process.Start("iexplore", url);
            }
        }

        private void grid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same flow as the second help site, but HelpSite1 falls back to the WebSite app
            // property.
            string url = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString(), false).ToString();
            try
            {
                if (!url.ToLower().StartsWith("ex:")) url = "ex:" + url;
                MainContent.self.ShowWebPage(Application.Current.MainWindow, url, false, true);
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                Process.Start("iexplore", url);
            }
        }

        /// <summary>
        /// Fills in version and account details each time the control loads. updateBeta is "0" when
        /// UpdateBeta is "2", or when UpdateBeta is "1" and OnlyRelease is "0"; otherwise it is
        /// "1". For example, UpdateBeta "1" with OnlyRelease at its default "1" gives "1". With
        /// "0", the tooltip also names the server and the star image is shown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string updateBeta = "1";
                if (MainContent.UpdateBeta == "2")
                {
                    updateBeta = "0";
                }
                else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    updateBeta = "0";
                }
                else
                {
                    updateBeta = "1";
                }

                if (updateBeta == "0")
                {
                    // "(4.6)" is added after the server only when an AppManagerServer4.6 address
                    // is configured and the connected server is marked as the 4.6 variant.
                    if (Func.GetAppGlobalPermanentData("AppManagerServer4.6", "", false).Trim() != "")
                        text2.ToolTip = "Server: " + MainContent.AppStore_URL + (MainContent.isServerNET46 ? " (4.6)" : "") + Environment.NewLine + "Region: " + MainContent.region;
                    else
                        text2.ToolTip = "Server: " + MainContent.AppStore_URL + Environment.NewLine + "Region: " + MainContent.region;
                }
                else
                {
                    text2.ToolTip = "Region: " + MainContent.region;
                }

                string update_xml_path = Prop.AppRootPath + "update.xml";
                string appManagerKey = "";
                string appManagerCurrVer = "";
                string tcoreKey = "";
                string tcoreCurrVer = "";

                // When update.xml exists, its four keys are read by indexer. A missing key throws,
                // the outer catch logs it, and the remaining text and timer steps for this load
                // are skipped.
                if (File.Exists(update_xml_path))
                {
                    var dicUpdateInfo = Common.ReadUpdateXml() as Dictionary<string, string>;
                    appManagerKey = dicUpdateInfo["AppManagerKey"];
                    appManagerCurrVer = dicUpdateInfo["AppManagerCurrVer"];
                    tcoreKey = dicUpdateInfo["TCoreKey"];
                    tcoreCurrVer = dicUpdateInfo["TCoreCurrVer"];

                    try
                    {
                        // Release notes for the manager key are added below a blank line, and only
                        // when the notes are non-empty.
                        if (MainContent.manager_update_info.ContainsKey(appManagerKey) && MainContent.manager_update_info[appManagerKey].Trim() != "")
                        {
                            text2.ToolTip += Environment.NewLine;
                            text2.ToolTip += Environment.NewLine;
                            text2.ToolTip += MainContent.manager_update_info[appManagerKey];
                        }

                        // The core tooltip is cleared first, so notes do not pile up across
                        // repeated loads.
                        text2_1.ToolTip = "";
                        if (MainContent.manager_update_info.ContainsKey(tcoreKey) && MainContent.manager_update_info[tcoreKey].Trim() != "")
                        {
                            if (text2_1.ToolTip.ToString().Trim() != "") text2_1.ToolTip += Environment.NewLine;
                            text2_1.ToolTip += MainContent.manager_update_info[tcoreKey];
                        }
                    }
                    catch (Exception Exp) { }
                }

                // Without update.xml both version strings are empty, so the labels show only their
                // prefixes.
                text_net_ver.Text = ".Net Framework: " + Common.netVersion + " (" + Common.netRelease + ")";
                text2.Text = Common.login_window_title + ": " + appManagerCurrVer;
                text2_1.Text = "Core: " + tcoreCurrVer ?? "";
                if (MainContent.CEFVersion != "")
                {
                    text2_2.Text = "CEF: " + MainContent.CEFVersion ?? "";
                    text2_2.Visibility = Visibility.Visible;
                }
                // The account line uses MainContent.login_id for loginType 0 and Common.id
                // otherwise, the same choice the change-password handler makes.
                if (Common.loginType == 0)
                {
                    text3.Text = Func.GetResource("SM.k302", "").ToString().Replace("\\n", "\r\n") + MainContent.login_id;
                }
                else
                {
                    text3.Text = Func.GetResource("SM.k302", "").ToString().Replace("\\n", "\r\n") + Common.id;
                }


                if (updateBeta == "0")
                    img_star.Visibility = Visibility.Visible;
                else if (updateBeta == "1")
                    img_star.Visibility = Visibility.Hidden;

                //已存在搜尋更新timer
                if (MainContent.updateTimer != null)
                {
                    // Change(1000, period) makes the update check fire one second after the panel
                    // opens and then keep its usual period, so opening help triggers an early
                    // check.
                    MainContent.updateTimer.Change(1000, MainContent.timerStartTime);
                }

                //已存在搜尋appid存在timer
                if (MainContent.self.appIdListTimer != null)
                {
                    // The app-id list timer is rescheduled the same way: first run after one
                    // second, then at its regular interval.
                    MainContent.self.appIdListTimer.Change(1000, MainContent.self.appIdListTimerStartTime);
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
    }
}
