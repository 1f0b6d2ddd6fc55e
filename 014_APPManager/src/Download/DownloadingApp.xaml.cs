/*
 * Shows a progress window while one app is fetched and installed in three chained stages: app
 * metadata, then its icon, then the binary package. Each stage is started from the completion
 * handler of the stage before it, and the first and third stages run on new STA threads. The final
 * handlers update list items, tray state and the pending-update table, then raise this window's
 * own download, install or failure events. Progress arrives as framework messages keyed by the app
 * id and is drawn as two halves of one bar. When the binary stage fails or throws, the previous
 * install is rebuilt with a bundled 7z.exe from a .bak.zip archive beside the app folder, and an
 * error dialog is then shown; CloseWindow is the only place the window is closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Drawing;
using System.Windows.Threading;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using I4Framework;
using I4Framework.Serializable;
using static I4Framework.Define;
using System.Xml.Linq;


namespace APPManager.Download
{
    public partial class DownloadingApp : Window
    {
        /// <summary>
        /// Identifier of the app being fetched. It is appended to MainContent.AppFilesPath to form
        /// the install folder and to the progress message keys, and it is matched against each list
        /// item's appId when the UI is refreshed.
        /// </summary>
        public string appId;
        public string appName;
        /// <summary>
        /// oldAppVersion is the installed version given by the caller and downloadAppVersion an
        /// explicit target that may be empty. newAppVersion is the version actually installed,
        /// which appInfo_OnCompletedEvent chooses.
        /// </summary>
        public string oldAppVersion;
        public string downloadAppVersion;
        public string newAppVersion;
        /// <summary>
        /// Starts as the caller's status code and is replaced by the server's value only when no
        /// explicit target version was given. It is then passed to AppBinary and written back to
        /// AppInfo.xml on restore.
        /// </summary>
        public string statusCode;
        public string timeStamp;
        public UserControl BackContent;
        /// <summary>
        /// Icon decoded from the AppImage stream and passed to AppBinary.Download and
        /// AppBinary.UpdateAppInfo. It stays null until the image stage completes.
        /// </summary>
        public System.Drawing.Image IconImage;
        public bool isInstalled = false;
        /// <summary>
        /// Install folder, MainContent.AppFilesPath + appId. The backup archive is looked for
        /// beside it: the same path with any trailing backslash removed, plus .bak.zip. For
        /// example, C:\AppFiles\X\ becomes C:\AppFiles\X.bak.zip.
        /// </summary>
        public string appInstallPath;
        public string exeFileName;
        public string appRemoveExe;
        public string appDIR;
        /// <summary>
        /// Encoding name reported by the server AppInfo. The binary download uses this name, and it
        /// must be non-empty for the binary stage to start.
        /// </summary>
        public string zipEncodeName;
        /// <summary>
        /// Encoding read in StartDownload from the local AppInfo.xml, or from the AppBinaryEncoding
        /// property when the file has none.
        /// </summary>
        public Encoding appBinaryEncoding = null;
        public Frame BackFrame;
        public string cate;
        public bool isExternalApp;
        /// <summary>
        /// Service id taken from the server AppInfo; passed on to AppBinary.Download and to
        /// UpdateAppInfo on restore.
        /// </summary>
        public string sid;
        bool needUnzipFile = true;
        /// <summary>
        /// Whether downloads request review builds. It is fixed in the constructor and passed to
        /// each stage's Download call.
        /// </summary>
        private bool isReview;
        /// <summary>
        /// The three stage objects are kept so that CancelDownloadApp can abort whichever request
        /// is in flight. Each stays null until its stage starts.
        /// </summary>
        private AppInfo appInfo;
        private AppImage appImg;
        private AppBinary appBinary;
        /// <summary>
        /// Static, so it is shared by every DownloadingApp instance: a cancel in one window is seen
        /// by all of them, and constructing a new window clears it. It is checked before the binary
        /// stage starts and before each rollback, so a cancelled update is not restored from
        /// backup.
        /// </summary>
        public static bool cancelDownload;

        /// <summary>
        /// Delegates for the three outward events. This class raises each event with itself as
        /// sender and null EventArgs.
        /// </summary>
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public delegate void InstalledCompletedDelegate(object sender, EventArgs e);

        /// <summary>
        /// These events are invoked without a null check, so a handler must be attached before
        /// StartDownload runs. With no handler attached, Invoke throws NullReferenceException.
        /// </summary>
        public event DownloadFailedDelegate OnFailedEvent;
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;
        public event InstalledCompletedDelegate OnInstalledCompletedEvent;

        /// <summary>
        /// Only stores the parameters and prepares the UI. No network work starts until the
        /// window's Loaded event calls StartDownload. appcate defaults to empty and can be replaced
        /// by the CATE value found in the local AppInfo.xml.
        /// </summary>
        public DownloadingApp(string appid, string appname, string oldVersion, string downloadVersion, string timestamp, string status_code, 
            string appcate = "", bool showCancelButton = false, bool needUnzipFile = true)
        {
            // Must run first, because the steps below use named XAML elements such as txt_name,
            // progress and border, which this call creates.
            InitializeComponent();

            Func.SystemLogger(LogStatus.Driver, this, "[DownloadingApp] appid="+ appid + " appname=" + appname + " oldVersion=" + oldVersion);

            // Resets the shared flag so that a cancel left over from an earlier window does not
            // stop this one.
            cancelDownload = false;

            appId = appid;
            appName = appname;
            oldAppVersion = oldVersion;
            downloadAppVersion = downloadVersion;
            this.cate = appcate;
            this.timeStamp = timestamp;
            this.statusCode = status_code;
            this.needUnzipFile = needUnzipFile;

            // UpdateBeta "2" always enables review mode. "1" enables it only when the OnlyRelease
            // property is "0", and an unset property counts as "1". Any other value disables it.
            // For example, UpdateBeta "1" with OnlyRelease unset gives false.
            if (MainContent.UpdateBeta == "2")
            {
                isReview = true;
            }
            else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
            {
                isReview = true;
            }
            else
            {
                isReview = false;
            }

            Func.SystemLogger(LogStatus.Driver, null, "6 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") +" OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

            // Plain concatenation with no separator added, so AppFilesPath is expected to end with
            // one.
            appInstallPath = MainContent.AppFilesPath + appId;

            txt_name.Text = appname;
            txt_info.Text = Func.GetResource("APPM.k908", "App Downloading...").ToString();

            string appDictionariesRPath = Prop.AppDictionariesRPath;
            // Picks the spinner GIF for the light or the Dark theme. The pack siteoforigin URI is
            // resolved relative to the application's launch location.
            if (MainContent.AppExtendedResources != "Dark")
            {
                DownloadBainaryIndicator.GifSource = "pack://siteoforigin:,,,/" + appDictionariesRPath + "Images/loading.gif";
            }
            else
            {
                DownloadBainaryIndicator.GifSource = "pack://siteoforigin:,,,/" + appDictionariesRPath + "Images/loading2.gif";
            }
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);

            // The progress keys carry the appId, so parallel windows for different apps each
            // receive only their own progress. The same three keys are unregistered in
            // CloseWindow. WebException has no suffix and is not tied to an app id.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId); //註冊訊息
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);
            Func.RegisterMessage(this, "WebException");

            // Dark theme only: the border colour follows window activation through the two
            // handlers below, and the percent text is drawn in white.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Activated += new System.EventHandler(this.DialogWindow_Activated);
                this.Deactivated += new System.EventHandler(this.DialogWindow_Deactivated);
                this.border.BorderThickness = new Thickness(1, 1, 1, 1);
                this.text_precent.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF") as System.Windows.Media.Brush;
            }

            // TW builds enlarge the bar and show the numeric percentage that OnFrameworkMessageEx
            // writes. Other builds still update text_precent, but its visibility is left as the
            // XAML sets it.
            if (Common.version_type == Common.VersionType.TW)
            {
                this.progress.Height = 17;
                this.text_precent.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Swaps the border brush from resources when activation changes. These handlers are
        /// attached only in the Dark theme.
        /// </summary>
        private void DialogWindow_Deactivated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush") as System.Windows.Media.SolidColorBrush;
        }

        private void DialogWindow_Activated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush") as System.Windows.Media.SolidColorBrush;
        }

        /// <summary>
        /// Starts the chain and is called from Window_Loaded. It reads the category and zip
        /// encoding from the local AppInfo.xml when a map comes back, then runs AppInfo.Download on
        /// a new STA thread so the UI thread is not blocked. The result arrives in
        /// appInfo_OnCompletedEvent or appInfo_OnFailedEvent. An exception before the thread
        /// starts, for example from Encoding.GetEncoding with an unknown name, is only logged, and
        /// no download begins.
        /// </summary>
        public void StartDownload()
        {
            try
            {
                Property<string, string> pro = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + this.appId + "\\AppInfo.xml", this, true);

                if (pro != null)
                {
                    // A non-empty local CATE overrides the category given to the constructor.
                    if (pro["CATE"] != "") cate = pro["CATE"];
                    // When ZIPENCODE is missing, the AppBinaryEncoding property is used,
                    // defaulting to UTF-8.
                    string _zipEncodeName = pro.ContainsKey("ZIPENCODE") ? pro["ZIPENCODE"] : Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString();
                    // Turns names such as utf8 into UTF-8: "utf8" is uppercased to "UTF8", then
                    // the hyphen is inserted to give "UTF-8". Names that already contain a hyphen,
                    // or do not start with UTF, are left as given.
                    if (_zipEncodeName.ToUpper().StartsWith("UTF") && _zipEncodeName.IndexOf("-") < 0) _zipEncodeName = _zipEncodeName.ToUpper().Replace("UTF", "UTF-");
                    appBinaryEncoding = Encoding.GetEncoding(_zipEncodeName);
                }

                // The thread body only starts the request. Its catch covers setup and anything
                // Download throws synchronously; later results come back through the handlers
                // attached below.
                Thread t_appInfo = new Thread(() =>
                {
                    try
                    {
                        appInfo = new AppInfo();
                        // Handlers are attached before Download so that a result raised during the
                        // call is not missed.
                        appInfo.OnCompletedEvent += new AppInfo.DownloadCompletedDelegate(appInfo_OnCompletedEvent);
                        appInfo.OnFailedEvent += new AppInfo.DownloadFailedDelegate(appInfo_OnFailedEvent);
                        appInfo.Download(appId, isReview);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    return;
                });
                // The apartment state has to be set before Start; it cannot be changed once the
                // thread is running.
                t_appInfo.SetApartmentState(ApartmentState.STA);
                t_appInfo.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dims the main window while this dialog is up. The cancel path, the WebException message
        /// and the error dialogs of appImg_OnCompletedEvent undo it with GrayWindow(false).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainContent.GrayWindow(true);

            StartDownload();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelDownloadApp();
        }

        /// <summary>
        /// Stops the whole update in this order: it sets the shared flag, tells the framework to
        /// skip apps queued after this one, aborts any stage request that exists, restores the main
        /// window and closes. It returns false only if one of these steps throws. Because the flag
        /// is set first, later stages still see the cancel in that case.
        /// </summary>
        public bool CancelDownloadApp()
        {
            Func.SystemLogger(LogStatus.Driver, this, "[CancelDownloadApp] 取消更新 appid=" + appId);

            try
            {
                cancelDownload = true;

                //不下載之後的App
                Func.SendMessage(this, MessageType.Framework, null, "CancelUpdateAll");

                // A stage object or its webReq is null when that stage has not started, so each is
                // checked before aborting.
                if (appInfo != null && appInfo.webReq != null)
                    appInfo.webReq.AbortDownloading();

                if (appImg != null && appImg.webReq != null)
                    appImg.webReq.AbortDownloading();

                if (appBinary != null && appBinary.webReq != null)
                    appBinary.webReq.AbortDownloading();

                MainContent.GrayWindow(false);
                CloseWindow();

                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Metadata fetch failed: reports failure to the owner and closes. No rollback or error
        /// dialog happens on this path.
        /// </summary>
        private void appInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Driver, this, "[appInfo_OnFailedEvent]");

            try
            {
                // If this Invoke throws, the catch logs it, CloseWindow is skipped and the window
                // stays open.
                OnFailedEvent.Invoke(this, null);
                CloseWindow();
            }
            catch (Exception exp)
            {
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// Metadata stage done. It copies the service id and zip encoding from the server result,
        /// decides newAppVersion, then starts the icon download on the thread that raised this
        /// event. A sender that is not an AppInfo ends the chain without any further event.
        /// </summary>
        private void appInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppInfo _appInfo = sender as AppInfo;
                if (_appInfo != null)
                {
                    Func.SystemLogger(LogStatus.Driver, this, "[appInfo_OnCompletedEvent] appId=" + appId + " appVersion=" + _appInfo.appVersion + " statusCode=" + _appInfo.statusCode);

                    sid = _appInfo.serviceid;
                    zipEncodeName = _appInfo.zipEncodeName;

                    // Worked cases: with downloadAppVersion "2.1", newAppVersion is "2.1" and the
                    // status code is kept. With an empty target, old "2.0", server status "08" and
                    // server version "2.1", it becomes "2.1". With an empty target and any other
                    // status, it stays "2.0".
                    if (string.IsNullOrEmpty(this.downloadAppVersion))
                    {
                        newAppVersion = oldAppVersion;

                        statusCode = _appInfo.statusCode;
                        if (statusCode == "06" || statusCode == "08" || statusCode == "12")
                        {
                            newAppVersion = _appInfo.appVersion;
                        }
                    }
                    else
                    {
                        newAppVersion = downloadAppVersion;
                    }
                    appImg = new AppImage();
                    appImg.OnCompletedEvent += new AppImage.DownloadCompletedDelegate(appImg_OnCompletedEvent);
                    appImg.OnFailedEvent += new AppImage.DownloadFailedDelegate(appImg_OnFailedEvent);

                    appImg.Download(appId, isReview);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Icon fetch failed: handled the same way as a metadata failure, by reporting and closing.
        /// </summary>
        private void appImg_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Driver, this, "[appImg_OnFailedEvent]");

            try
            {
                OnFailedEvent.Invoke(this, null);
                CloseWindow();
            }
            catch (Exception exp)
            {
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// Icon stage done. It decodes the icon and, unless cancelled, starts the binary download
        /// on a new STA thread. The same rollback appears twice: in the catch inside the thread
        /// body, and in the outer catch for failures in creating or starting the thread. Both end
        /// by showing the error dialog, restoring the main window and closing.
        /// </summary>
        private void appImg_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppImage _appImg = sender as AppImage;
                if (_appImg == null) return;

                // Image.FromStream needs its stream to stay open for the life of the Image, so
                // ImageMemStream must not be disposed while IconImage is still in use.
                IconImage = System.Drawing.Image.FromStream(_appImg.ImageMemStream);

                try
                {
                    // A cancel between the icon and binary stages stops here, before AppBinary is
                    // created.
                    if (cancelDownload) return;

                    Thread t_appInfo = new Thread(() =>
                    {
                        try
                        {
                            appBinary = new AppBinary();
                            // Category and status code are set on the AppBinary before Download
                            // starts.
                            appBinary.appCate = cate;
                            appBinary.statusCode = statusCode;

                            appBinary.OnDownloadCompletedEvent += new AppBinary.DownloadCompletedDelegate(appBinary_OnCompletedEvent);
                            appBinary.OnInstalledCompletedEvent += new AppBinary.InstalledCompletedDelegate(appBinary_OnInstalledCompletedEvent);
                            appBinary.OnFailedEvent += new AppBinary.DownloadFailedDelegate(appBinary_OnFailedEvent);

                            // When zipEncodeName is empty, Download is not called and no binary
                            // event follows from here. A null name passes this test, throws on
                            // ToUpper and lands in the rollback catch below.
                            if (zipEncodeName != "")
                            {
                                // Same UTF normalisation as in StartDownload, applied here to the
                                // server-provided name.
                                if (zipEncodeName.ToUpper().StartsWith("UTF") && zipEncodeName.IndexOf("-") < 0) zipEncodeName = zipEncodeName.ToUpper().Replace("UTF", "UTF-");
                                appBinary.Download(appId, appName, newAppVersion, oldAppVersion, timeStamp, IconImage, "UPD", "", sid, isReview, Encoding.GetEncoding(zipEncodeName), needUnzipFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                // The rollback runs only when the update was not cancelled and a
                                // non-empty backup archive exists. It shows the restoring text,
                                // deletes the half-installed folder, extracts the archive back
                                // into it with 7z, then rewrites AppInfo.xml with the old version.
                                if (!cancelDownload)
                                {
                                    FileInfo fi = new FileInfo(appInstallPath.TrimEnd('\\') + ".bak.zip");
                                    if (File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip") && (fi.Length > 0))
                                    {
                                        // UI changes are sent to the dispatcher because this code
                                        // runs on the worker thread. The matching small list item
                                        // gets its cancel button relabelled as restoring.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            txt_info.Text = Func.GetResource("APPM.k913").ToString();
                                            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                            {
                                                foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                                {
                                                    if (item != null)
                                                    {
                                                        if (item.appId == this.appId)
                                                        {
                                                            item.btn_cancel.Content = Func.GetResource("APPM.k961", "Restoring").ToString();
                                                        }
                                                    }
                                                }
                                            }
                                        }));

                                        //修正發生異常時，可能會造成部分檔案被鎖住，導致檔案無法正常刪除，造成Update失敗 2017/6/28
                                        Func.SystemLogger(LogStatus.Driver, this, "[appImg_OnCompletedEvent] 1 App更新失敗回復備份，先移除App " + appId);
                                        // The folder is removed before extraction so that files
                                        // from the failed update do not mix with the restored
                                        // ones.
                                        if (Directory.Exists(appInstallPath))
                                            MainContent.DeleteDirectory(appInstallPath, this);

                                        Func.SystemLogger(LogStatus.Driver, this, "[appImg_OnCompletedEvent] 回復備份目錄 " + appInstallPath.TrimEnd('\\') + ".bak.zip");

                                        string outpath = appInstallPath;
                                        string zipfile = appInstallPath.TrimEnd('\\') + ".bak.zip";
                                        // The restore depends on the bundled 7z.exe under
                                        // Prop.AppRootPath. If that file is absent, the folder
                                        // stays deleted and AppInfo.xml is not rewritten.
                                        string _7zpath = Prop.AppRootPath + "7z\\7z.exe";
                                        if (File.Exists(_7zpath))
                                        {
                                            Process temp = new Process();
                                            temp.StartInfo.FileName = _7zpath;
                                            // x extracts with the folder structure into outpath,
                                            // -y answers yes to every overwrite prompt, and -bsp1
                                            // sends progress to stdout. The paths are quoted so
                                            // that spaces survive.
                                            temp.StartInfo.Arguments = "x \"" + zipfile + "\" -o\"" + outpath + "\" -y -bsp1";
                                            temp.StartInfo.UseShellExecute = false;
                                            temp.StartInfo.RedirectStandardOutput = true;
                                            temp.StartInfo.RedirectStandardError = true;
                                            temp.StartInfo.CreateNoWindow = true;
                                            temp.Start();
                                            // Both redirected streams are read asynchronously so
                                            // the child process cannot block on a full pipe.
                                            // WaitForExit then holds this thread until extraction
                                            // ends.
                                            temp.BeginOutputReadLine();
                                            temp.BeginErrorReadLine();
                                            temp.WaitForExit();

                                            string xml = MainContent.AppFilesPath + appId + "\\AppInfo.xml";
                                            // An empty old version falls back to newAppVersion so
                                            // the rewritten AppInfo.xml still carries a version.
                                            // For example, old "" and new "1.3" give "1.3".
                                            if (oldAppVersion == "")
                                            {
                                                oldAppVersion = newAppVersion;
                                            }
                                            AppBinary.UpdateAppInfo(xml, appId, appName, oldAppVersion, cate, timeStamp, "", statusCode, sid, IconImage);
                                        }
                                    }
                                }
                            }
                            catch (Exception e2)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, e2.Message + Environment.NewLine + e2.StackTrace);
                            }
                            finally
                            {
                                // Runs whether or not the rollback succeeded, and also when the
                                // cancel flag skipped it. It queues the error dialog, then
                                // restores the main window and closes.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    DialogWindow dlg = new DialogWindow(29, true, appName, "", true);
                                    try
                                    {
                                        // The dialog is owned by the main window only when that
                                        // window is meant to be visible and is already loaded.
                                        // Postfix "4" layouts are centred on screen in any case.
                                        if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                        {
                                            dlg.Owner = Application.Current.MainWindow;
                                        }

                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception er)
                                    {
                                        // If reading the main window throws, the dialog becomes a
                                        // free-standing, centred taskbar window with its own
                                        // title, so it can still be found.
                                        dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        dlg.ShowInTaskbar = true;
                                        dlg.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                                    }
                                    dlg.ShowDialog();

                                    MainContent.GrayWindow(false);
                                    CloseWindow();
                                }));
                            }
                        }
                        return;
                    });
                    t_appInfo.SetApartmentState(ApartmentState.STA);
                    t_appInfo.Start();
                }
                catch (Exception exp)
                {
                    // Reached when creating or starting the worker thread fails. It repeats the
                    // same rollback and dialog, this time on the thread that raised the image
                    // event.
                    Func.SystemLogger(LogStatus.Exception, this, exp.Message + Environment.NewLine + exp.StackTrace);

                    try
                    {
                        if (!cancelDownload)
                        {
                            FileInfo fi = new FileInfo(appInstallPath.TrimEnd('\\') + ".bak.zip");
                            if (File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip") && (fi.Length > 0))
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    txt_info.Text = Func.GetResource("APPM.k913").ToString();
                                    if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                    {
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                        {
                                            if (item != null)
                                            {
                                                if (item.appId == this.appId)
                                                {
                                                    item.btn_cancel.Content = Func.GetResource("APPM.k961", "Restoring").ToString();
                                                }
                                            }
                                        }
                                    }
                                }));

                                //修正發生異常時，可能會造成部分檔案被鎖住，導致檔案無法正常刪除，造成Update失敗 2017/6/28
                                Func.SystemLogger(LogStatus.Driver, this, "[appImg_OnCompletedEvent] 2 App更新失敗回復備份，先移除App " + appId);
                                if (Directory.Exists(appInstallPath))
                                    MainContent.DeleteDirectory(appInstallPath, this);

                                Func.SystemLogger(LogStatus.Driver, this, "[appImg_OnCompletedEvent] 回復備份目錄 " + appInstallPath.TrimEnd('\\') + ".bak.zip");

                                string outpath = appInstallPath;
                                string zipfile = appInstallPath.TrimEnd('\\') + ".bak.zip";
                                string _7zpath = Prop.AppRootPath + "7z\\7z.exe";
                                if (File.Exists(_7zpath))
                                {
                                    Process temp = new Process();
                                    temp.StartInfo.FileName = _7zpath;
                                    temp.StartInfo.Arguments = "x \"" + zipfile + "\" -o\"" + outpath + "\" -y -bsp1";
                                    temp.StartInfo.UseShellExecute = false;
                                    temp.StartInfo.RedirectStandardOutput = true;
                                    temp.StartInfo.RedirectStandardError = true;
                                    temp.StartInfo.CreateNoWindow = true;
                                    temp.Start();
                                    temp.BeginOutputReadLine();
                                    temp.BeginErrorReadLine();
                                    temp.WaitForExit();

                                    string xml = MainContent.AppFilesPath + appId + "\\AppInfo.xml";
                                    if (oldAppVersion == "")
                                    {
                                        oldAppVersion = newAppVersion;
                                    }
                                    AppBinary.UpdateAppInfo(xml, appId, appName, oldAppVersion, cate, timeStamp, "", statusCode, sid, IconImage);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    finally
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            DialogWindow dlg = new DialogWindow(29, true, appName, "", true);
                            try
                            {
                                if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                {
                                    dlg.Owner = Application.Current.MainWindow;
                                }

                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception er)
                            {
                                dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                dlg.ShowInTaskbar = true;
                                dlg.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                            }
                            dlg.ShowDialog();

                            MainContent.GrayWindow(false);
                            CloseWindow();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Binary stage failed. When the update was not cancelled and a non-empty backup exists, it
        /// deletes the install folder and takes one of three outcomes. If deletion failed, the app
        /// is shown as not installed. If deletion worked but no AppInfo.xml existed before it, the
        /// app is also shown as not installed. Otherwise the archive is extracted back and
        /// AppInfo.xml is rewritten. Afterwards the error dialog is queued, OnFailedEvent is raised
        /// and the window closes.
        /// </summary>
        private void appBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Driver, this, "[appBinary_OnFailedEvent]");

            try
            {
                if (!cancelDownload)
                {
                    FileInfo fi = new FileInfo(appInstallPath.TrimEnd('\\') + ".bak.zip");
                    if (File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip") && (fi.Length > 0))
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            txt_info.Text = Func.GetResource("APPM.k913").ToString();
                            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                            {
                                foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                {
                                    if (item != null)
                                    {
                                        if (item.appId == this.appId)
                                        {
                                            item.btn_cancel.Content = Func.GetResource("APPM.k961", "Restoring").ToString();
                                        }
                                    }
                                }
                            }
                        }));

                        //修正發生異常時，可能會造成部分檔案被鎖住，導致檔案無法正常刪除，造成Update失敗 2017/6/28
                        Func.SystemLogger(LogStatus.Driver, this, "[appBinary_OnFailedEvent] 3 App更新失敗回復備份，先移除App " + appId);
                        if (Directory.Exists(appInstallPath))
                        {
                            // Checked before deletion, because deleting the folder removes the
                            // very file being checked.
                            bool appInfoXmlExisted = File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml");
                            // A false result means the folder could not be removed. The app is
                            // then dropped from the pending-update table and shown as installable
                            // instead of being restored.
                            if (!MainContent.DeleteDirectory(appInstallPath, this))
                            {
                                Func.SystemLogger(LogStatus.Driver, this, "[appBinary_OnFailedEvent] 移除App失敗，將App顯示為未安裝 " + appId);
                                if (MainContent.self.hash_update_app.ContainsKey(appId))
                                    MainContent.self.hash_update_app.Remove(appId);

                                // With NewAppManager "1", the small item keeps only its install
                                // button and the big item is removed from AppList2. With "2" or
                                // postfix "4", the small item is removed and the matching big card
                                // switches to its install button. ToList snapshots the children so
                                // removal inside a loop is allowed, and return leaves this queued
                                // lambda after the first match.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    if (MainContent.NewAppManager == "1")
                                    {
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                item.btn_install.Visibility = Visibility.Visible;
                                                item.btn_update.Visibility = Visibility.Collapsed;
                                                item.btn_delete.Visibility = Visibility.Collapsed;
                                                item.btn_cancel.Visibility = Visibility.Collapsed;
                                                break;
                                            }
                                        }

                                        foreach (AppListItemBig item2 in AppList2.self.wrapPanel.Children.Cast<AppListItemBig>().ToList())
                                        {
                                            if (item2 != null && item2.appId == appId)
                                            {
                                                AppList2.self.wrapPanel.Children.Remove(item2);
                                                return;
                                            }
                                        }
                                    }
                                    else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                    {
                                        //移除App
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                AppManagement.self.stackPanel.Children.Remove(item);
                                                break;
                                            }
                                        }

                                        //變更Prepare
                                        foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                item.btn_install.Visibility = Visibility.Visible;
                                                item.btn_execute.Visibility = Visibility.Collapsed;
                                                item.btn_comingSoon.Visibility = Visibility.Collapsed;
                                                return;
                                            }
                                        }
                                    }
                                }));
                            }
                            else if (!appInfoXmlExisted)
                            {
                                // Deletion succeeded but no AppInfo.xml existed beforehand, so
                                // there is no version record to restore. The app gets the same
                                // not-installed treatment as in the branch above.
                                Func.SystemLogger(LogStatus.Driver, this, "[appBinary_OnFailedEvent] 刪除失敗且info檔案不存在");
                                if (MainContent.self.hash_update_app.ContainsKey(appId))
                                    MainContent.self.hash_update_app.Remove(appId);

                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    if (MainContent.NewAppManager == "1")
                                    {
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                item.btn_install.Visibility = Visibility.Visible;
                                                item.btn_update.Visibility = Visibility.Collapsed;
                                                item.btn_delete.Visibility = Visibility.Collapsed;
                                                item.btn_cancel.Visibility = Visibility.Collapsed;
                                                break;
                                            }
                                        }

                                        foreach (AppListItemBig item2 in AppList2.self.wrapPanel.Children.Cast<AppListItemBig>().ToList())
                                        {
                                            if (item2 != null && item2.appId == appId)
                                            {
                                                AppList2.self.wrapPanel.Children.Remove(item2);
                                                return;
                                            }
                                        }
                                    }
                                    else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                    {
                                        //移除App
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                AppManagement.self.stackPanel.Children.Remove(item);
                                                break;
                                            }
                                        }

                                        //變更Prepare
                                        foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                                        {
                                            if (item != null && item.appId == appId)
                                            {
                                                item.btn_install.Visibility = Visibility.Visible;
                                                item.btn_execute.Visibility = Visibility.Collapsed;
                                                item.btn_comingSoon.Visibility = Visibility.Collapsed;
                                                return;
                                            }
                                        }
                                    }
                                }));
                            }
                            else
                            {
                                // Deletion succeeded and AppInfo.xml existed, so the backup is
                                // extracted and AppInfo.xml is rewritten, as in
                                // appImg_OnCompletedEvent.
                                Func.SystemLogger(LogStatus.Driver, this, "[appBinary_OnFailedEvent] 回復備份目錄 " + appInstallPath.TrimEnd('\\') + ".bak.zip");

                                string outpath = appInstallPath;
                                string zipfile = appInstallPath.TrimEnd('\\') + ".bak.zip";
                                string _7zpath = Prop.AppRootPath + "7z\\7z.exe";
                                if (File.Exists(_7zpath))
                                {
                                    Process temp = new Process();
                                    temp.StartInfo.FileName = _7zpath;
                                    temp.StartInfo.Arguments = "x \"" + zipfile + "\" -o\"" + outpath + "\" -y -bsp1";
                                    temp.StartInfo.UseShellExecute = false;
                                    temp.StartInfo.RedirectStandardOutput = true;
                                    temp.StartInfo.RedirectStandardError = true;
                                    temp.StartInfo.CreateNoWindow = true;
                                    temp.Start();
                                    temp.BeginOutputReadLine();
                                    temp.BeginErrorReadLine();
                                    temp.WaitForExit();

                                    string xml = MainContent.AppFilesPath + appId + "\\AppInfo.xml";
                                    if (oldAppVersion == "")
                                    {
                                        oldAppVersion = newAppVersion;
                                    }
                                    AppBinary.UpdateAppInfo(xml, appId, appName, oldAppVersion, cate, timeStamp, "", statusCode, sid, IconImage);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // Unlike the dialogs in appImg_OnCompletedEvent, this one does not restore the
                // main window from its grey state.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    DialogWindow dlg = new DialogWindow(29, true, appName, "", true);
                    try
                    {
                        if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            dlg.Owner = Application.Current.MainWindow;
                        }

                        if (MainContent.MainWindowPostfix == "4")
                        {
                            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception er)
                    {
                        dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        dlg.ShowInTaskbar = true;
                        dlg.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                    }
                    dlg.ShowDialog();
                }));
            }

            // This call is outside the try, so an exception from a handler here propagates to
            // whoever raised the AppBinary failure event.
            OnFailedEvent.Invoke(this, null);
            CloseWindow();
        }

        private void appBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            // Binary downloaded. It disables the cancel button and shows the next status text on
            // the UI thread. That change is only queued, so handlers of OnDownloadCompletedEvent,
            // raised next on the calling thread, may run before it appears.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    btn_cancel.IsEnabled = false;
                    txt_name.Text = appName;
                    txt_info.Text = Func.GetResource("APPM.k909").ToString();
                }
                catch (Exception e2)
                {
                    Func.SystemLogger(LogStatus.Exception, this, e2.Message + Environment.NewLine + e2.StackTrace);
                }
            }));

            OnDownloadCompletedEvent.Invoke(this, null);
        }

        /// <summary>
        /// Install finished. In order, it notifies other components of zero pending updates and the
        /// new version, clears the pending entry and tray indicator, records the exe name, and
        /// raises OnInstalledCompletedEvent. It then refreshes version fields on the matching list
        /// items, removes matching tray messages, closes, and may reload the default layout.
        /// </summary>
        private void appBinary_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                //發送訊息，將這個App的視窗更新件數設為0
                string[] message = { "update", "0" };
                // Both notifications use this appId as the group.
                Func.SendMessage(this, MessageType.OPCNotify, message, appId);

                string[] message2 = { "version", newAppVersion };
                Func.SendMessage(this, MessageType.OPCNotify, message2, appId);

                //從等待更新列表中移除此項
                if (MainContent.self.hash_update_app.ContainsKey(appId))
                {
                    MainContent.self.hash_update_app.Remove(appId);
                }
                MainContent.self.ChangeSystemTrayIcon(false); //通知待更新的小紅點

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    // exeFileName is set only through this queued call, so the
                    // OnInstalledCompletedEvent handlers invoked next cannot rely on it yet.
                    AppBinary appBinary = sender as AppBinary;
                    if (appBinary != null)
                    {
                        exeFileName = appBinary.exeFileName;
                    }
                }));

                OnInstalledCompletedEvent.Invoke(this, null);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // Which lists hold the app depends on the layout mode. "1" uses the big
                        // item list and the management stack; "2" or postfix "4" uses the big2
                        // list and the management stack; any other mode uses the AppList stack.
                        // Both appVersion and appNewVersion are set to the installed version, and
                        // each loop stops at its first match.
                        if (MainContent.NewAppManager == "1")
                        {
                            foreach (AppListItemBig item in MainContent.list_appListItemBig)
                            {
                                if (item.appId == appId)
                                {
                                    item.appVersion = newAppVersion;
                                    item.appNewVersion = newAppVersion;
                                    break;
                                }
                            }

                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                            {
                                if (item.appId == appId)
                                {
                                    item.appVersion = newAppVersion;
                                    item.appNewVersion = newAppVersion;
                                    break;
                                }
                            }
                        }
                        else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                        {
                            foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                            {
                                if (item.appId == appId)
                                {
                                    item.appVersion = newAppVersion;
                                    item.appNewVersion = newAppVersion;
                                    break;
                                }
                            }

                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                            {
                                if (item.appId == appId)
                                {
                                    item.appVersion = newAppVersion;
                                    item.appNewVersion = newAppVersion;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (object child in AppList.self.stackPanel1.Children)
                            {
                                AppListItem item = child as AppListItem;
                                if (item != null && item.appId == appId)
                                {
                                    item.appVersion = newAppVersion;
                                    item.appNewVersion = newAppVersion;
                                    break;
                                }
                            }
                        }

                        // Removes tray message boxes with code "0" for app A00124 whose version
                        // equals the one just installed. ToList snapshots the children so removal
                        // inside the loop is allowed.
                        foreach (SystemTrayMessageBox item in MainContent.messageBoxContainer.msg_stackPanel.Children.Cast<SystemTrayMessageBox>().ToList())
                        {
                            if (item.msgCode == "0" && item.appid == "A00124" && item.ver == newAppVersion)
                            {
                                MainContent.messageBoxContainer.msg_stackPanel.Children.Remove(item);
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, e2.Message + Environment.NewLine + e2.StackTrace);
                    }
                }));

                try
                {
                    // Queued before the layout step below, so the window closes first; both run
                    // later on the UI thread.
                    CloseWindow();

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Only TW builds and hidden-main-window mode take this step. When the
                            // first default-layout load is still pending and no further updates
                            // are queued, this install ends that phase once and reloads the layout
                            // if someone is logged in. For example, flag true and
                            // update_queue.Count 0 clear the flag, and LoadDefaultAppLayout runs
                            // when login_id is non-empty.
                            if (Common.version_type == Common.VersionType.TW || MainContent.DoNotShowMainWindow == "1")
                            {
                                //進入初始安排320 Layout
                                if (MainContent.isFirstLoadDefaultAppLayout && MainContent.update_queue.Count <= 0)
                                {
                                    //將這個App從下載清單移除
                                    if (MainContent.self.hash_update_app.ContainsKey(appId))
                                        MainContent.self.hash_update_app.Remove(appId);

                                    MainContent.isFirstLoadDefaultAppLayout = false; //離開初始化

                                    //重新初始化布局
                                    if (MainContent.login_id != "")
                                    {
                                        MainContent.self.LoadDefaultAppLayout();
                                    }

                                    Func.SystemLogger(LogStatus.Driver, this, "LoadDefaultAppLayout...........1");
                                }
                            }
                        }
                        catch (Exception e2)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, e2.Message + Environment.NewLine + e2.StackTrace);
                        }
                    }));
                }
                catch (Exception exp)
                {
                    // Reached only if queuing the close or layout work throws synchronously. The
                    // backup is extracted over the folder without the existence checks or prior
                    // deletion used on the other paths, and failure is then reported.
                    Func.SystemLogger(LogStatus.Exception, this, exp.Message + Environment.NewLine + exp.StackTrace);

                    try
                    {
                        string outpath = appInstallPath;
                        string zipfile = appInstallPath.TrimEnd('\\') + ".bak.zip";
                        string _7zpath = Prop.AppRootPath + "7z\\7z.exe";
                        if (File.Exists(_7zpath))
                        {
                            Process temp = new Process();
                            temp.StartInfo.FileName = _7zpath;
                            temp.StartInfo.Arguments = "x \"" + zipfile + "\" -o\"" + outpath + "\" -y -bsp1";
                            temp.StartInfo.UseShellExecute = false;
                            temp.StartInfo.RedirectStandardOutput = true;
                            temp.StartInfo.RedirectStandardError = true;
                            temp.StartInfo.CreateNoWindow = true;
                            temp.Start();
                            temp.BeginOutputReadLine();
                            temp.BeginErrorReadLine();
                            temp.WaitForExit();
                        }
                    }
                    catch (Exception e2)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, e2.Message + Environment.NewLine + e2.StackTrace);
                    }

                    OnFailedEvent.Invoke(this, null);
                    CloseWindow();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the message keys registered in the constructor. Download progress fills the
        /// first half of the bar and unzip progress the second: a download value of 80 shows 40.00
        /// % and an unzip value of 30 shows 65.00 %, each capped at progress.Maximum. MsgData must
        /// parse as a double, or double.Parse throws back to the sender. A WebException message
        /// shows a tray alert when SystemAlertMessage is "1", then restores the main window and
        /// closes.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
            {
                double val = double.Parse(MsgData.ToString()) / 2;
                if (val > progress.Maximum) val = progress.Maximum;
                progress.Value = val;

                text_precent.Text = val.ToString("f2") + " %";
            }
            else if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
            {
                double val = double.Parse(MsgData.ToString()) / 2 + 50;
                if (val > progress.Maximum) val = progress.Maximum;
                progress.Value = val;
                text_precent.Text = val.ToString("f2") + " %";
            }
            else if (Group.ToString() == "WebException")
            {
                if (Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                {
                    WebException ex = MsgData as WebException;

                    // A non-empty APPM.k944 resource replaces the exception text. ex.Message is
                    // read only when that resource is empty, and in that case MsgData must be a
                    // WebException, or ex is null.
                    string customErr = Func.GetResource("APPM.k944", "").ToString(); //取得客製化Error Message

                    if (customErr == "")
                    {
                        customErr = ex.Message;
                    }

                    MainContent.self.ShowSystemTrayMessage(Common.login_window_title, customErr, "", "", "", false, 0, 0, "", "", "", "", true);
                }

                MainContent.GrayWindow(false);
                CloseWindow();
            }
        }

        /// <summary>
        /// Builds a 96-pixel icon from an image file through MakeIcon, keeping the aspect ratio,
        /// and writes it to iconfile. Any failure, such as a missing or unreadable file, is logged
        /// instead of thrown.
        /// </summary>
        public void PictureToIcon(string picturefile, string iconfile, int iconsize)
        {
            try
            {
                // The second argument applies the colour management data embedded in the image.
                System.Drawing.Image img = System.Drawing.Image.FromFile(picturefile, true);
                Bitmap outputBMP = new Bitmap(iconsize, iconsize, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Icon myIcon = this.MakeIcon(img, 96, true);
                FileStream fs = File.Create(iconfile);
                myIcon.Save(fs);
                fs.Close();
                myIcon.Dispose();
                outputBMP.Dispose();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Draws img centred into a size×size bitmap and turns the result into an Icon. With
        /// keepAspectRatio true and a non-square image, the longer side fills size and the shorter
        /// side is centred. A 200×100 image at 96 gives r 2, w 96, h 48, x 0, y 24; a 100×200 image
        /// gives r 0.5, w 48, h 96, x 24, y 0. Square images, or keepAspectRatio false, fill the
        /// whole square.
        /// </summary>
        private System.Drawing.Icon MakeIcon(System.Drawing.Image img, int size, bool keepAspectRatio)
        {
            Bitmap square = new Bitmap(size, size); // create new bitmap
            Graphics g = Graphics.FromImage(square); // allow drawing to it
            // calculate x,y,width,height of the new image
            int x, y, w, h;
            if (!keepAspectRatio || img.Height == img.Width)
            {
                // just fill the square
                x = y = 0; // start drawing at 0,0
                w = h = size; // use the whole image
            }
            else
            {
                // work out the aspect ratio
                float r = (float)img.Width / (float)img.Height;
                // set lengths and start position as appropriate
                if (r > 1)
                {
                    // landscape
                    w = size;
                    // The integer casts truncate. A 3:1 image at 96 gets h 32 and y 32, and an odd
                    // remainder puts the extra pixel in the bottom or right band.
                    h = (int)(size / r);
                    x = 0;
                    y = (size - h) / 2;
                }
                else
                {
                    // portrait
                    w = (int)(size * r);
                    h = size;
                    y = 0;
                    x = (size - w) / 2;
                }
            }
            // fill in the foreground
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(img, x, y, w, h);
            g.Flush();

            // GetHicon creates a GDI icon handle from the bitmap, and Icon.FromHandle wraps that
            // handle.
            return System.Drawing.Icon.FromHandle(square.GetHicon());
        }

        /// <summary>
        /// The only place this window closes. The work is queued on the dispatcher, so worker
        /// threads can call this method. The three message keys from the constructor are
        /// unregistered before Close so that no progress or WebException message reaches a closed
        /// window.
        /// </summary>
        private void CloseWindow()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Func.UnRegisterMessage(this, "UpdateDownloadProgressBarValue" + appId); //取消註冊訊息
                Func.UnRegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);
                Func.UnRegisterMessage(this, "WebException");
                Close();
            }));
        }
    }
}
