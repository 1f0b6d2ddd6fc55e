/*
 * Shows one app's details and lets the user install, update, run or remove it. The caller fills
 * the public fields (appId, appName, versions, status code, time stamp), then LoadAppInfo sets the
 * buttons from the local AppInfo.xml and fetches the remote app info on a worker thread. The
 * AppInfo and DownloadingApp callbacks hand their work to the UI thread through the Dispatcher.
 * There they fill in the text, compare the local and remote versions, persist the updated
 * AppIdList data and set the buttons. Framework messages whose group names carry appId reach
 * OnFrameworkMessageEx only while the page is visible, so appId must be set before the page is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;
using System.Threading;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Net;
using I4Framework;
using I4Framework.Serializable;
using APPManager.Download;

namespace APPManager
{
    public partial class AppInfoPage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed page; each constructor call overwrites
        /// it.
        /// </summary>
        public static AppInfoPage self;
        /// <summary>
        /// Key for everything app-specific: install paths (AppFilesPath + appId), message group
        /// names and list-item matching. The unregister on hide rebuilds group names from the
        /// current value, so changing it while the page is visible leaves the old groups
        /// registered.
        /// </summary>
        public string appId;
        public string appName;
        /// <summary>
        /// Locally installed version; when it is the empty string, LoadAppInfo shows appNewVersion
        /// instead. The completion handler and the "version" message overwrite it.
        /// </summary>
        public string appVersion;
        public string appNewVersion;
        /// <summary>
        /// Passed unchanged, together with timeStamp, to every DownloadingApp created by install or
        /// update.
        /// </summary>
        public string statusCode;
        public string timeStamp = "";
        /// <summary>
        /// Recomputed from MainContent.UpdateBeta before each AppInfo download and passed to it.
        /// </summary>
        public bool isReview;
        public System.Windows.Controls.UserControl BackContent;
        public System.Drawing.Image IconImage;
        public bool isInstalled;
        /// <summary>
        /// Assigned in LoadAppInfo, so install and delete rely on LoadAppInfo having run for the
        /// current appId.
        /// </summary>
        public string appInstallPath;
        /// <summary>
        /// Taken from FULLEXENAME in AppInfo.xml or from the DownloadingApp after an install. The
        /// delete and update buttons pass it to ProcessRunning.
        /// </summary>
        public string exeFileName;
        /// <summary>
        /// Used only when deleting: if it is nonempty and appInstallPath + appDIR + "\" +
        /// appRemoveExe exists, that program is run before the folders are removed.
        /// </summary>
        public string appRemoveExe;
        public string appDIR;
        /// <summary>
        /// Copied from the downloaded AppInfo on a successful info fetch.
        /// </summary>
        public string zipEncodeName;
        public System.Text.Encoding appBinaryEncoding;
        public System.Windows.Controls.Frame BackFrame;
        public string cate;
        /// <summary>
        /// When false, a deletion is recorded through LogMemberAction with action "DEL"; when true,
        /// nothing is logged.
        /// </summary>
        public bool isExternalApp;
        /// <summary>
        /// Copied from appInfo.serviceid when the info download completes with a version.
        /// </summary>
        public string sid; // serviceid
        /// <summary>
        /// The progress window from the latest install or update click; each click replaces it, and
        /// its events drive the page back to an enabled state.
        /// </summary>
        private DownloadingApp downloadingWindow;
        /// <summary>
        /// When true the delete button is hidden. It is refreshed from the TSR key of AppInfo.xml
        /// after an install.
        /// </summary>
        public bool TSR;

        /// <summary>
        /// Wires the buttons and visibility handling, and in window mode "4" rebuilds the layout so
        /// the details grid stands alone with a text link for going back.
        /// </summary>
        public AppInfoPage()
        {
            this.InitializeComponent();

            self = this;

            this.btn_back.Click += new System.Windows.RoutedEventHandler(this.btn_back_Click);
            this.btn_install.Click += new System.Windows.RoutedEventHandler(this.btn_install_Click);
            this.btn_delete.Click += new System.Windows.RoutedEventHandler(this.btn_delete_Click);
            this.btn_execute.Click += new System.Windows.RoutedEventHandler(this.btn_execute_Click);
            this.btn_update.Click += new System.Windows.RoutedEventHandler(this.btn_update_Click);

            // Both indicators use the same animated image from the dictionaries folder and stay
            // visible until an info download completes or fails.
            this.DownloadIndicator1.GifSource = Prop.AppDictionariesAPath + "Images\\loading.gif";
            this.DownloadIndicator2.GifSource = Prop.AppDictionariesAPath + "Images\\loading.gif";

            this.DownloadIndicator1.Visibility = System.Windows.Visibility.Visible;
            this.DownloadIndicator2.Visibility = System.Windows.Visibility.Visible;

            this.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.AppInfoPage_IsVisibleChanged);
            this.ErrorMsg.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ErrorMsg_MouseLeftButtonDown);
            this.ErrorMsg.LostMouseCapture += new System.Windows.Input.MouseEventHandler(this.ErrorMsg_LostMouseCapture);

            // Unlike the per-app groups registered in AppInfoPage_IsVisibleChanged, this group is
            // registered once, when the page is constructed.
            Func.RegisterMessage(this, "WebException"); // 核心、API连接异常 Message

            // Mode "4": the group box is emptied and collapsed, grid2 is inserted as the first
            // child of grid with a fixed width of 600, and a "<< Back" text link takes over from
            // btn_back.
            if (MainContent.MainWindowPostfix == "4")
            {
                groupBox.Content = null;
                groupBox.Visibility = System.Windows.Visibility.Collapsed;
                grid.Children.Insert(0, grid2);

                grid2.Margin = new System.Windows.Thickness(10, 10, 10, 10);
                grid2.Width = 600;

                text_back.Text = "<< " + Func.GetResource("APPM.k206", "Back");
                text_back.Visibility = System.Windows.Visibility.Visible;

                // The link reuses btn_back_Click; that handler ignores its arguments, so passing
                // nulls is harmless.
                text_back.MouseLeftButtonUp += Text_back_MouseLeftButtonUp;

                btn_back.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void Text_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Routes to the same navigation as the back button, which depends only on the window
            // mode.
            btn_back_Click(null, null);
        }

        /// <summary>
        /// Losing mouse capture dismisses the error label in the same way a click on it does.
        /// </summary>
        private void ErrorMsg_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.ErrorMsg.Content = "";
            this.ErrorMsg.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ErrorMsg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ErrorMsg.Content = "";
            this.ErrorMsg.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// The three per-app groups are registered only while the page is shown, so version checks
        /// and progress values for this appId reach OnFrameworkMessageEx only then.
        /// </summary>
        private void AppInfoPage_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the new IsVisible value, boxed as a bool.
            if ((bool)e.NewValue == true)
            {
                Func.RegisterMessage(this, this.appId);
                Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + this.appId);
                Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + this.appId);
            }
            else
            {
                Func.UnRegisterMessage(this, this.appId);
                Func.UnRegisterMessage(this, "UpdateDownloadProgressBarValue" + this.appId);
                Func.UnRegisterMessage(this, "UpdateUnzipProgressBarValue" + this.appId);
            }
        }

        /// <summary>
        /// In mode "4" it returns to MainContent.page1 inside appStoreWin; otherwise it puts the
        /// shared AppList page back into the main window.
        /// </summary>
        private void btn_back_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MainContent.MainWindowPostfix == "4")
            {
                MainContent.appStoreWin.Context.Content = MainContent.page1;
            }
            else
            {
                MainContent.self.Context.Content = AppList.self;
            }
        }

        /// <summary>
        /// Resets the page before each load: all four action buttons are hidden, and install and
        /// update stay disabled until appInfo_OnCompletedEvent enables them.
        /// </summary>
        private void ClearPage()
        {
            this.groupBox.Header = Func.GetResource("APPM.k001", "APP List").ToString();
            this.text_name.Text = "";
            this.text_version.Text = "";
            this.text_description.Text = "";
            this.text_updateinfo.Text = "";
            this.btn_install.Visibility = System.Windows.Visibility.Hidden;
            this.btn_execute.Visibility = System.Windows.Visibility.Hidden;
            this.btn_update.Visibility = System.Windows.Visibility.Hidden;
            this.btn_delete.Visibility = System.Windows.Visibility.Hidden;
            this.btn_install.IsEnabled = false;
            this.btn_update.IsEnabled = false;
            this.ErrorMsg.Content = "";
            this.ErrorMsg.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Failures are logged rather than thrown, so a bad load leaves the cleared page on screen
        /// instead of breaking the control.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.LoadAppInfo();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Runs in two phases. First, on the calling thread, it clears the page, derives the
        /// install path and chooses buttons from the local AppInfo.xml. Then a worker thread
        /// downloads the remote info and reports back through appInfo_OnCompletedEvent or
        /// appInfo_OnFailedEvent.
        /// </summary>
        public void LoadAppInfo()
        {
            try
            {
                this.ClearPage();
                // No separator is added, e.g. AppFilesPath "C:\Apps\" and appId "A1" give
                // "C:\Apps\A1".
                appInstallPath = MainContent.AppFilesPath + appId;
                this.groupBox.Header = Func.GetResource("APPM.k001", "APP List").ToString() + " > " + appName;
                this.text_name.Text = appName;
                // Example: appVersion "" and appNewVersion "2.0" display "Ver 2.0".
                if (this.appVersion != "")
                    this.text_version.Text = "Ver " + appVersion;
                else
                    this.text_version.Text = "Ver " + appNewVersion;

                // A missing file, or one that GetAppInfoMap cannot turn into a map, counts as not
                // installed and shows only Install. A readable map shows Execute and Delete and
                // records FULLEXENAME.
                if (System.IO.File.Exists(MainContent.AppFilesPath + appId + @"\AppInfo.xml"))
                {
                    Property<string, string> propA = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + @"\AppInfo.xml", this, true);
                    if (propA == null)
                    {
                        this.btn_install.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.btn_execute.Visibility = System.Windows.Visibility.Visible;
                        this.btn_delete.Visibility = System.Windows.Visibility.Visible;
                        exeFileName = propA["FULLEXENAME"];
                    }

                    // The TSR flag has the last word on the delete button whenever AppInfo.xml
                    // exists, overriding the visibility chosen just above.
                    if (TSR)
                        btn_delete.Visibility = System.Windows.Visibility.Hidden;
                    else
                        btn_delete.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.btn_install.Visibility = System.Windows.Visibility.Visible;
                }

                // Cases: UpdateBeta "2" gives true; "1" gives true only when OnlyRelease is "0" (a
                // missing OnlyRelease defaults to "1", giving false); any other value gives false.
                if (MainContent.UpdateBeta == "2")
                    isReview = true;
                else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                    isReview = true;
                else
                    isReview = false;

                // Debug trace of the settings that feed the review choice above.
                Func.SystemLogger(Define.LogStatus.DEBUG, null, "12 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

                // The indicators stay visible until one of the AppInfo callbacks or a web-error
                // message hides them.
                this.DownloadIndicator1.Visibility = System.Windows.Visibility.Visible;
                this.DownloadIndicator2.Visibility = System.Windows.Visibility.Visible;
                // The download runs off the UI thread so the page stays responsive. Its handlers
                // therefore go through Dispatcher.BeginInvoke before touching any control.
                Thread appInfoThread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        AppInfo appInfo = new AppInfo();
                        appInfo.OnCompletedEvent += new AppInfo.DownloadCompletedDelegate(appInfo_OnCompletedEvent);
                        appInfo.OnFailedEvent += new AppInfo.DownloadFailedDelegate(appInfo_OnFailedEvent);

                        appInfo.Download(this.appId, isReview);
                    }
                    catch (Exception ex1)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                    }
                }));
                // The apartment state must be set before Start; .NET rejects the change on a
                // thread that has already started.
                appInfoThread.SetApartmentState(ApartmentState.MTA);
                appInfoThread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// On failure it shows the event's data in a message box when the args are I4EventArgs,
        /// hides the indicators, and keeps Install disabled because no remote info is available.
        /// </summary>
        private void appInfo_OnFailedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                I4EventArgs ie = e as I4EventArgs; if (ie != null) System.Windows.MessageBox.Show(ie.Data.ToString());

                DownloadIndicator1.Visibility = System.Windows.Visibility.Hidden;
                DownloadIndicator2.Visibility = System.Windows.Visibility.Hidden;
                ErrorMsg.Visibility = System.Windows.Visibility.Hidden;
                btn_install.IsEnabled = false;
                btn_install.IsEnabled = false;
            }));
        }

        /// <summary>
        /// Applies the downloaded info on the UI thread. When the app is installed and the remote
        /// version differs, it also rewrites the stored app id list, raises a tray notice and
        /// publishes a command on the AppManager_Command topic.
        /// </summary>
        private void appInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    AppInfo appInfo = sender as AppInfo;
                    // An empty remote version counts as no usable result: nothing is filled in and
                    // only the indicators and error label are hidden below.
                    if (appInfo != null && appInfo.appVersion != "")
                    {
                        this.sid = appInfo.serviceid;
                        this.text_description.Text = appInfo.appDescription;
                        this.text_updateinfo.Text = appInfo.appUpdateInfo;
                        this.zipEncodeName = appInfo.zipEncodeName;
                        this.cate = appInfo.appCate;
                        this.btn_install.IsEnabled = true;
                        this.btn_update.IsEnabled = true;

                        // The local file is read again, so the version comparison only happens for
                        // an installed app.
                        Property<string, string> propA = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + @"\AppInfo.xml", this, true);
                        if (propA != null)
                        {
                            appVersion = propA["APPVER"];
                            appNewVersion = appInfo.appVersion;
                            // Plain string comparison: any difference, e.g. local "1.0" against
                            // remote "1.0.0", or a local version newer than the remote one, is
                            // treated as an available update.
                            if (appVersion != appNewVersion)
                            {
                                string mmjson = MainContent.json_appIdList;

                                JObject jsono = JsonConvert.DeserializeObject(mmjson) as JObject;
                                // In both the UPD and ADD arrays, entries whose ID equals appId
                                // get VER set to the new version, and the arrays are rebuilt in
                                // their original order. For example [{"ID":"A1","VER":"1.0"}]
                                // becomes [{"ID":"A1","VER":"2.0"}].
                                if (jsono["UPD"] != null)
                                {
                                    JArray jarray = jsono["UPD"] as JArray; if (jarray != null)
                                    {
                                        JArray jarray2 = new JArray();
                                        foreach (JObject joa in jarray)
                                        {
                                            if (joa["ID"].ToString() == appId)
                                                joa["VER"] = appNewVersion;
                                            jarray2.Add(joa);
                                        }
                                        jsono["UPD"] = jarray2;
                                    }
                                }
                                if (jsono["ADD"] != null)
                                {
                                    JArray jarray = jsono["ADD"] as JArray; if (jarray != null)
                                    {
                                        JArray jarray2 = new JArray();
                                        foreach (JObject joa in jarray)
                                        {
                                            if (joa["ID"].ToString() == appId)
                                                joa["VER"] = appNewVersion;
                                            jarray2.Add(joa);
                                        }
                                        jsono["ADD"] = jarray2;
                                    }
                                }
                                // The rewritten list is stored as compact JSON under the key
                                // AppIdList.
                                Func.SetAppPermanentData("AppIdList", jsono.ToString(Formatting.None));

                                // Raises a tray notification for this app and new version and
                                // switches the tray icon.
                                MainContent.self.ShowSystemTrayMessage(appName, Func.GetResource("APPM.k917", "Update available, please update").ToString(),
                                    "", this.appId, appNewVersion, false, 0, 0, "", "", "", "", true);
                                MainContent.self.ChangeSystemTrayIcon(true);

                                // (0:檢查;1:安裝;2:更新;3:啟動程式;)

                                JObject outputJson = new JObject();
                                outputJson["appid"] = appId;
                                outputJson["ver"] = appNewVersion;

                                object publishResult;
                                // When FORCE is "1", the payload, e.g. {"appid":"A1","ver":"2.0"},
                                // is published with code 2. Otherwise the payload also gets
                                // "type":1 and is published with code 1. publishResult receives
                                // whatever the call returns through the ref.
                                if (propA.ContainsKey("FORCE") && propA["FORCE"] == "1")
                                {
                                    publishResult = "";
                                    MainContent.memberAPI.TopicPublish("AppManager_Command", 2, outputJson.ToString(Formatting.None), ref publishResult);
                                }
                                else
                                {
                                    outputJson["type"] = 1;
                                    publishResult = "";
                                    MainContent.memberAPI.TopicPublish("AppManager_Command", 1, outputJson.ToString(Formatting.None), ref publishResult);
                                }

                                // The update button becomes visible only on this path, once a
                                // version difference has been found and published.
                                this.btn_update.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }

                    // Runs whether or not any data was applied, so the indicators stop once a
                    // result has arrived.
                    this.DownloadIndicator1.Visibility = System.Windows.Visibility.Hidden;
                    this.DownloadIndicator2.Visibility = System.Windows.Visibility.Hidden;
                    this.ErrorMsg.Visibility = System.Windows.Visibility.Hidden;
                }
                catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }));
        }

        /// <summary>
        /// Looks for AppInfo.xml under MainContent.appPath first and then under
        /// MainContent.ExternalPath. It returns silently if neither folder has the file or the file
        /// cannot be parsed.
        /// </summary>
        private void btn_execute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string appRootPath = MainContent.appPath + appId + @"\";
                if (!File.Exists(appRootPath + "AppInfo.xml"))
                {
                    appRootPath = MainContent.ExternalPath + appId + @"\";
                    if (!File.Exists(appRootPath + "AppInfo.xml"))
                    {
                        return;
                    }
                }

                Property<string, string> propC = AppInfo.GetAppInfoMap(appRootPath + "AppInfo.xml", this, true);
                if (propC == null)
                {
                    return;
                }

                // Example: root "C:\Apps\A1\", APPDIR "bin" and APPEXE "run.exe" give
                // "C:\Apps\A1\bin\run.exe".
                string appPath = appRootPath + propC["APPDIR"] + "\\" + propC["APPEXE"];
                string appName = propC["APPNAME"];
                // A name registered in MainContent.dict_appName overrides the APPNAME value from
                // the file.
                if (MainContent.dict_appName.ContainsKey(appId)) appName = MainContent.dict_appName[appId];
                string cate = propC.ContainsKey("CATE") ? propC["CATE"] : "";
                // Optional keys: CATE defaults to "" and FORCE to "0" when the file lacks them.
                string force = propC.ContainsKey("FORCE") ? propC["FORCE"] : "0";

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_execute_Click] ExecuteApp " + appId);

                MainContent.self.ExecuteApp(appPath, appId, cate, "", appName, false, force, true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removal runs in a fixed order. It refuses if the app is running, then runs any
        /// uninstaller and waits, deletes the install folder and the data folder, logs the action,
        /// removes matching desktop shortcuts, and finally resets the buttons and navigates back.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the app is running, nothing has been changed yet, so returning leaves the
                // installation intact.
                if (MainContent.ProcessRunning(exeFileName, appId, appName))
                {
                    return;
                }
                if (!string.IsNullOrEmpty(appRemoveExe))
                {
                    // appInstallPath has no trailing separator, so the path is well-formed only
                    // when appDIR begins with one.
                    string fullRemoveExePath = appInstallPath + appDIR + @"\" + appRemoveExe;
                    if (System.IO.File.Exists(fullRemoveExePath))
                    {
                        Process myImproved = null;
                        try
                        {
                            myImproved = Process.Start(fullRemoveExePath);
                            // Blocks the UI thread until the uninstaller exits, so its files are
                            // not deleted while it is still running.
                            myImproved.WaitForExit();
                        }
                        catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
                        finally
                        {
                            // Releases the process handle whether or not starting or waiting
                            // succeeded.
                            if (myImproved != null) myImproved.Close();
                        }
                    }
                }

                try
                {
                    if (System.IO.Directory.Exists(appInstallPath))
                    {
                        MainContent.DeleteDirectory(appInstallPath, this);
                    }

                    //---刪除 Data 目錄--begin
                    DirectoryInfo dirUsersRoot = new DirectoryInfo(I4Framework.Prop.AppUsersRootPath);
                    // Example: AppUsersRootPath "D:\Docs\Users" gives "D:\Docs" here, so the data
                    // folder is "D:\Docs\A1".
                    DirectoryInfo dirMyDoc = dirUsersRoot.Parent; //會是My Document;
                    string AppDataRootPath = dirMyDoc.FullName + "\\" + appId;
                    DirectoryInfo dir = new DirectoryInfo(AppDataRootPath);
                    if (dir.Exists)
                    {
                        MainContent.DeleteDirectory(dir.FullName, this);
                    }                             //---刪除 Data 目錄--end

                    // External apps skip the deletion record; others log login id, app id, version
                    // and regions with "DEL".
                    if (!isExternalApp)
                    {
                        LogMemberAction lma = new LogMemberAction();
                        lma.LogAction(MainContent.login_id, appId, this.appVersion, MainContent.AppRegions, "DEL");
                    }

                    //刪除Desktop上的捷徑
                    //删除前先比对app id
                    try
                    {
                        // Matching shortcuts are collected first and deleted afterwards, so no
                        // file is removed while the desktop listing is still being scanned.
                        DirectoryInfo diDeskTop = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                        FileInfo[] fiDesktopLnk = diDeskTop.GetFiles("*.lnk");
                        List<string> desktopLnkList = new List<string>();

                        foreach (FileInfo fis in fiDesktopLnk)
                        {
                            try
                            {
                                ShellLink shellLink = new ShellLink(fis.FullName);
                                // Both tests are plain substring checks on the shortcut's argument
                                // string.
                                if (shellLink.Arguments.Contains("run") && shellLink.Arguments.Contains(this.appId))
                                {
                                    desktopLnkList.Add(fis.FullName);
                                }
                            }
                            catch (Exception) { Func.SystemLogger(Define.LogStatus.ERROR, "Detect Desktop Shortcut Error: " + fis.FullName); }
                        }

                        // Each path was collected above; a failing delete is caught by the
                        // surrounding handler, and any shortcuts after it are left in place.
                        foreach (string s in desktopLnkList)
                        {
                            File.Delete(s);
                        }
                    }
                    catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }

                    // DeleteComplete shows Install again and refreshes the app list before
                    // navigating away.
                    DeleteComplete();

                    if (MainContent.MainWindowPostfix == "4")
                    {
                        MainContent.self.ShowPage(1, 1, "", "", true);
                    }
                    else
                    {
                        MainContent.self.Context.Content = AppList.self;
                    }
                }
                catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the same download window as install, but first refuses when the app is running or
        /// when btn3 or btn4 is showing. Unlike install, it leaves the existing install folder in
        /// place.
        /// </summary>
        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The buttons are disabled only once the update goes ahead, so returning here
                // leaves them as they are.
                if (MainContent.ProcessRunning(exeFileName, appId, appName))
                {
                    return;
                }

                // When btn3 or btn4 is visible the update is refused with dialog 8 and no download
                // starts.
                if (MainContent.self.btn3.Visibility == Visibility.Visible || (MenuBar.btn4 != null && MenuBar.btn4.Visibility == Visibility.Visible))
                {
                    // Window owner and placement are set up before the dialog is shown.
                    DialogWindow dw = new DialogWindow(8);
                    try
                    {
                        // The main window becomes the owner only when it is in use and loaded. Any
                        // exception while setting this up falls back to a centred, taskbar-visible
                        // dialog with its own title.
                        if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) dw.Owner = Application.Current.MainWindow;
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            dw.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dw.ShowInTaskbar = true;
                        // Title is the login window title resource followed by the
                        // culture-specific postfix stored in the global data.
                        dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                    }
                    dw.ShowDialog();
                    return;
                }

                // All four buttons stay disabled while the download window is open; the failed and
                // installed handlers enable them again.
                this.btn_install.IsEnabled = false;
                this.btn_execute.IsEnabled = false;
                this.btn_delete.IsEnabled = false;
                this.btn_update.IsEnabled = false;
                this.text_status.Text = "";
                text_status.Visibility = Visibility.Visible;

                // A static flag shared by all DownloadingApp windows; it is cleared before a new
                // one starts.
                DownloadingApp.cancelDownload = false;

                // Built with the same arguments as in btn_install_Click.
                downloadingWindow = new DownloadingApp(appId, appName, timeStamp, null, statusCode, cate, "", false, true);
                try
                {
                    if (Application.Current.MainWindow.IsLoaded) downloadingWindow.Owner = Application.Current.MainWindow;
                }
                catch (Exception)
                {
                    downloadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                // Setting Topmost and then clearing it brings the window to the front once without
                // keeping it above other windows.
                downloadingWindow.Topmost = true;
                downloadingWindow.Show();
                downloadingWindow.Topmost = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears any existing install folder and then opens a DownloadingApp window whose events
        /// report failure, download completion and install completion back to this page.
        /// </summary>
        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btn_install.IsEnabled = false;
                this.btn_execute.IsEnabled = false;
                this.btn_delete.IsEnabled = false;
                this.btn_update.IsEnabled = false;
                this.text_status.Text = "";
                text_status.Visibility = Visibility.Visible;

                // Starting from an empty location means no files from an earlier install remain
                // mixed with the new one.
                if (System.IO.Directory.Exists(appInstallPath))
                {
                    MainContent.DeleteDirectory(appInstallPath, this);
                }

                DownloadingApp.cancelDownload = false;
                downloadingWindow = new DownloadingApp(appId, appName, timeStamp, null, statusCode, cate, "", false, true);
                try
                {
                    if (Application.Current.MainWindow.IsLoaded) downloadingWindow.Owner = Application.Current.MainWindow;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        downloadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    downloadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                downloadingWindow.Topmost = true;
                downloadingWindow.Show();
                downloadingWindow.Topmost = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the page after a failed download. It enables the buttons again and collapses
        /// Delete when no install folder exists. It also broadcasts a zero progress value and
        /// applies it locally, which hides the status text.
        /// </summary>
        private void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    this.btn_install.IsEnabled = true;
                    this.btn_execute.IsEnabled = true;
                    this.btn_delete.IsEnabled = true;
                    this.btn_update.IsEnabled = true;
                    this.text_status.Visibility = Visibility.Hidden;

                    // Example: a first-time install that failed leaves no folder, so Delete is
                    // collapsed.
                    if (!Directory.Exists(appInstallPath)) btn_delete.Visibility = Visibility.Collapsed;

                    MainContent.GrayWindow(false);
                }
                catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }));
            // Any page registered for this group gets the value 0; OnFrameworkMessageEx halves it
            // to 0, which hides the status text.
            Func.SendMessage(this, Define.MessageType.BROADCAST, 0, "UpdateDownloadProgressBarValue" + appId);
            UpdateDownloadProgressBarValue(0);
        }

        /// <summary>
        /// Only when the download finished as an AppBinary is the progress window relabelled to
        /// show that installing is under way.
        /// </summary>
        private void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    if (sender is AppBinary && downloadingWindow != null)
                    {
                        downloadingWindow.txt_name.Text = appName;
                        downloadingWindow.txt_info.Text = Func.GetResource("APPM.k909", "Installing, please wait").ToString();
                    }
                }
                catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }));
        }

        /// <summary>
        /// After installation it switches the page to the installed state. It also marks the
        /// matching entries in both AppList panels, reloads TSR from AppInfo.xml and copies it to
        /// those entries, then refreshes the list and ungreys the window.
        /// </summary>
        private void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    this.btn_install.IsEnabled = true;
                    this.btn_execute.IsEnabled = true;
                    this.btn_delete.IsEnabled = true;
                    this.btn_update.IsEnabled = true;
                    this.text_status.Visibility = Visibility.Hidden;

                    DownloadingApp downloadingApp = sender as DownloadingApp;
                    if (downloadingApp != null)
                    {
                        exeFileName = downloadingApp.exeFileName;
                        isInstalled = true;
                        this.btn_install.Visibility = System.Windows.Visibility.Hidden;
                        this.btn_execute.Visibility = System.Windows.Visibility.Visible;
                        this.btn_update.Visibility = System.Windows.Visibility.Hidden;
                        this.btn_delete.Visibility = System.Windows.Visibility.Visible;
                    }

                    // Every matching entry in each panel gets the plain arrow and loses the beta
                    // badge; the TSR loops further down stop at the first match.
                    foreach (var item in AppList.self.stackPanel1.Children)
                    {
                        AppListItem item1 = item as AppListItem;
                        if (item1 != null && item1.appId == this.appId)
                        {
                            item1.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + @"Images/arrow.png", ImageFormat.Png, true);
                            item1.image_beta.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                    foreach (var item in AppList.self.stackPanel2.Children)
                    {
                        AppListItem item1 = item as AppListItem;
                        if (item1 != null && item1.appId == this.appId)
                        {
                            item1.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + @"Images/arrow.png", ImageFormat.Png, true);
                            item1.image_beta.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }

                    Property<string, string> propA = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + @"\AppInfo.xml", this, true);

                    // TSR becomes true only for the exact value "1"; a missing key or any other
                    // value gives false.
                    if (propA.ContainsKey("TSR"))
                    {
                        if (propA["TSR"] == "1")
                            TSR = true;
                        else
                            TSR = false;
                    }
                    else
                        TSR = false;

                    foreach (var item in AppList.self.stackPanel1.Children)
                    {
                        AppListItem item1 = item as AppListItem;
                        if (item1 != null && item1.appId == this.appId)
                        {
                            item1.TSR = TSR;
                            break;
                        }
                    }
                    foreach (var item in AppList.self.stackPanel2.Children)
                    {
                        AppListItem item1 = item as AppListItem;
                        if (item1 != null && item1.appId == this.appId)
                        {
                            item1.TSR = TSR;
                            break;
                        }
                    }

                    if (TSR)
                        btn_delete.Visibility = Visibility.Hidden;
                    else
                        btn_delete.Visibility = Visibility.Visible;
                }
                catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }));
            // Called directly on the thread that raised the event, so it may run before the queued
            // block above has updated the page.
            MainContent.self.UpdateAppList();
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                MainContent.GrayWindow(false);
            }));
            Func.SendMessage(this, Define.MessageType.BROADCAST, 0, "UpdateDownloadProgressBarValue" + appId);
            UpdateDownloadProgressBarValue(0);
        }

        /// <summary>
        /// Returns the page to the not-installed state and refreshes the app list; errors are
        /// logged and not rethrown.
        /// </summary>
        private void DeleteComplete()
        {
            try
            {
                this.btn_install.Visibility = Visibility.Visible;
                this.btn_delete.Visibility = Visibility.Collapsed;
                MainContent.self.UpdateAppList();
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// The value is only tested against zero: any nonzero value shows the "Downloading" text,
        /// and 0 hides it. The percentage itself is never displayed.
        /// </summary>
        private void UpdateDownloadProgressBarValue(double percent)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    this.text_status.Text = Func.GetResource("APPM.k947", "Downloading").ToString();
                    this.text_status.Visibility = System.Windows.Visibility.Visible;
                    if (percent == 0)
                    {
                        text_status.Visibility = Visibility.Hidden;
                    }
                }
                catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }));
        }

        /// <summary>
        /// Receives framework messages and tells them apart by group name. The progress groups for
        /// this appId update the status text, "WebException" and "WebResponseStatusCode" clear the
        /// loading state, and a group equal to appId carries version-check results.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
                {
                    // Download progress is halved, e.g. 80 becomes 40, before being applied.
                    double value = double.Parse(MsgData.ToString()) / 2;

                    UpdateDownloadProgressBarValue(value);
                }
                else if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
                {
                    this.text_status.Text = Func.GetResource("APPM.k948", "Downloading").ToString();
                    this.text_status.Visibility = System.Windows.Visibility.Visible;
                    // The halved value plus 50 is zero only when the message value is -100; for
                    // example 0 gives 50, which keeps the text visible.
                    if ((double.Parse(MsgData.ToString()) / 2 + 50) == 0)
                    {
                        text_status.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    switch (Group.ToString())
                    {
                        // Hides the indicators and ungreys the window, leaving the buttons as they
                        // were.
                        case "WebException":
                            // Multi Download Error
                            this.DownloadIndicator1.Visibility = System.Windows.Visibility.Hidden;
                            this.DownloadIndicator2.Visibility = System.Windows.Visibility.Hidden;
                            MainContent.GrayWindow(false);
                            break;
                        case "WebResponseStatusCode":
                            // Single Download Error
                            HttpStatusCode c = (System.Net.HttpStatusCode)MsgData;
                            // RequestTimeout hides the indicators, OK also hides the error label,
                            // and any other code only ungreys the window.
                            if (c == System.Net.HttpStatusCode.RequestTimeout)
                            {
                                this.DownloadIndicator1.Visibility = System.Windows.Visibility.Hidden;
                                this.DownloadIndicator2.Visibility = System.Windows.Visibility.Hidden;
                            }
                            if (c == System.Net.HttpStatusCode.OK)
                            {
                                this.DownloadIndicator1.Visibility = System.Windows.Visibility.Hidden;
                                this.DownloadIndicator2.Visibility = System.Windows.Visibility.Hidden;
                                this.ErrorMsg.Visibility = System.Windows.Visibility.Hidden;
                            }
                            MainContent.GrayWindow(false);
                            break;
                        default:
                            // Only groups equal to this appId continue; any other unhandled group
                            // is ignored.
                            if (Group.ToString() != appId) break;
                            // Check version result
                            string[] s = (string[])MsgData;
                            // s must hold at least two strings. ["update","1"] shows Update and
                            // fetches fresh info; ["update", anything else] hides Update;
                            // ["version", v] replaces the displayed version.
                            if (s[0] == "update")
                            {
                                if (s[1] == "1")
                                {
                                    this.btn_update.Visibility = Visibility.Visible;

                                    // Repeats the fetch done by LoadAppInfo, but isReview is
                                    // computed on the worker thread just before the download.
                                    Thread appInfoThread = new Thread(new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            AppInfo appInfo = new AppInfo();
                                            appInfo.OnCompletedEvent += new AppInfo.DownloadCompletedDelegate(appInfo_OnCompletedEvent);
                                            appInfo.OnFailedEvent += new AppInfo.DownloadFailedDelegate(appInfo_OnFailedEvent);

                                            if (MainContent.UpdateBeta == "2")
                                                isReview = true;
                                            else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                                                isReview = true;
                                            else
                                                isReview = false;

                                            Func.SystemLogger(Define.LogStatus.DEBUG, null, "11 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

                                            appInfo.Download(this.appId, isReview);
                                        }
                                        catch (Exception ex1)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                                        }
                                    }));
                                    appInfoThread.SetApartmentState(ApartmentState.MTA);
                                    appInfoThread.Start();
                                }
                                else
                                {
                                    this.btn_update.Visibility = Visibility.Hidden;
                                }
                            }
                            else if (s[0] == "version")
                            {
                                // Example: ["version","3.1"] sets appVersion to "3.1" and shows
                                // "Ver 3.1".
                                appVersion = s[1];
                                this.text_version.Text = "Ver " + appVersion;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
    }
}
