/*
 * Represents one app as a WPF tile in the manager's list and drives its icon, update state,
 * launch, info page and favorite flag. The constructor reads the app's AppInfo.xml under
 * MainContent.AppFilesPath to fill the version, timestamp, TSR flag and executable paths. It then
 * compares the installed version with the offered one and picks an icon from the install folder, a
 * PNG cache or a background download. CheckVersion publishes update notices and records pending
 * updates in MainContent's shared tables. DoUpdate opens a DownloadingApp window whose events
 * reset the tile, and progress arrives as framework messages keyed by appId. Clicking the icon
 * launches the app, clicking elsewhere opens the shared AppInfoPage, and the star toggles
 * membership in MainContent.FavoriteApps and rewrites favorite_apps.txt.
 */
#region System.Reference
using System;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Diagnostics;

using I4Framework;
using static I4Framework.Define;
using I4Framework.Serializable;
using Newtonsoft.Json.Linq;
using APPManager.Download;
#endregion

namespace APPManager
{
    public partial class AppListItem : UserControl
    {
        // ShowByCategory
        public string appId = "";
        public string appName = "";
        public string appVersion = "";
        /// <summary>
        /// Version offered by the server; set by the constructor and again by every CheckVersion
        /// call, then handed to AppInfoPage and the tray message.
        /// </summary>
        public string appNewVersion = "";
        public string cate = "";
        public string appTimeStamp = "";
        /// <summary>
        /// Only "06" and "08" make CheckVersion show the beta mark when an update is pending; any
        /// other value hides it.
        /// </summary>
        public string statusCode;
        /// <summary>
        /// Full path to the app's executable, built from AppInfo.xml; stays empty when the app is
        /// not installed, and is what DoUpdate passes to ProcessRunning.
        /// </summary>
        public string ExeFileName = "";
        public string appWorkingPath = "";
        public string IconFileName = "";
        /// <summary>
        /// When "1", CheckVersion publishes the update with level 2 and records it in
        /// hash_update_app_force; any other value sends a type 1 notice instead.
        /// </summary>
        public string forceUpdate = "";
        /// <summary>
        /// Chosen once in the constructor from MainContent.UpdateBeta and the OnlyRelease property;
        /// later changes to either are not picked up by an existing tile.
        /// </summary>
        public bool isReview;
        public bool needUpdate;
        /// <summary>
        /// Set by each DoUpdate call; 1 means a fresh install, so DownloadingApp gets an empty
        /// current version, while any other value passes appVersion.
        /// </summary>
        private int m_install_or_update = 1;
        /// <summary>
        /// Filled only when a downloaded icon arrives; it is the object saved as the PNG cache
        /// file.
        /// </summary>
        public System.Drawing.Image IconImage;
        /// <summary>
        /// True only when AppInfo.xml has TSR equal to "1"; a missing key or any other value gives
        /// false. It is re-read after each successful install.
        /// </summary>
        public bool TSR;
        /// <summary>
        /// Left at None for tiles without a readable AppInfo.xml; the constructor switches it to
        /// Copy once an installed app's info is read.
        /// </summary>
        [DefaultValue(DragDropEffects.None)]
        public DragDropEffects dragDropEffect { get; set; }
        /// <summary>
        /// Set true only after the download window is shown, and false again when that window
        /// reports failure or a finished install.
        /// </summary>
        public bool isUpdateing = false;
        /// <summary>
        /// Raised by CheckVersion when a newer version exists and cleared after an install
        /// completes.
        /// </summary>
        public bool hasNewVersion = false;

        // Favorite feature
        bool isFavorite = false;
        #region [Initialize] AppListItem()
        /// <summary>
        /// The arguments are stored first because CheckVersion, the message group names and
        /// StartLoadImage all read appId, appName, statusCode and forceUpdate. Three paths follow:
        /// a readable AppInfo.xml gives an installed tile; a null info map asks MainContent to
        /// re-download the app; a missing file gives a tile with empty version fields.
        /// </summary>
        public AppListItem(string appid, string appname, string appnewversion, string status_code, string cate, string force_update)
        {
            InitializeComponent();
            appId = appid;
            appName = appname;
            appNewVersion = appnewversion;
            statusCode = status_code;
            this.cate = cate;
            forceUpdate = force_update;

            // for UpdateReview
            // 1.公版1/正式1->不check Review       2.公版1/正式0->ok一律讀Release  3.其他->ok套用開關
            if (MainContent.UpdateBeta == "2")
                isReview = true; // 有自主權的KIOSK進Review(與本體)
            else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                isReview = true; // 特殊APP拉手動 //其次是確認 先確認server就好
            else
                isReview = false; // 公版只讀Release
            // Diagnostic log only; nothing here feeds back into isReview.
            Func.SystemLogger(LogStatus.Debug, null, "13 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0", false) + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

            text.Text = appName; // 名稱...不會改

            // The group names built here must match the ones OnFrameworkMessageEx compares
            // against; the appId suffix keeps one tile from reacting to another app's progress.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId); // For self process message
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId); // For self process message
            // The presence of AppInfo.xml in the app folder is what marks the app as installed.
            if (System.IO.File.Exists(MainContent.AppFilesPath + appid + "\\AppInfo.xml"))
            {
                // Separates failures that happen before the paths are built from later ones, such
                // as a failed CheckVersion or icon load. Only the earlier kind leads the catch
                // block to delete the app folder.
                bool infoRead = false;
                try
                {
                    Func.SystemLogger(LogStatus.Debug, this, "[AppListItem] GetAppInfoMap 1 " + appId);
                    Property<string, string> appInfo = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this, true);
                    if (appInfo != null)
                    {
                        // APPVER->asmProductVersion
                        this.appVersion = appInfo["APPVER"];
                        // TIMESTAMP is optional; when the key is missing the timestamp becomes an
                        // empty string, and DownloadingApp receives that value later.
                        if (appInfo.ContainsKey("TIMESTAMP"))
                            this.appTimeStamp = appInfo["TIMESTAMP"];
                        else
                            this.appTimeStamp = "";
                        if (appInfo.ContainsKey("TSR"))
                        {
                            if (appInfo["TSR"] == "1")
                                TSR = true;
                            else
                                TSR = false;
                        }
                        else
                            TSR = false;
                        // Example: with AppFilesPath "C:\Apps\", appid "A1", APPDIR "bin" and
                        // APPEXE "run.exe", the result is "C:\Apps\A1\bin\run.exe", and the
                        // working path is "C:\Apps\A1\bin\".
                        ExeFileName = MainContent.AppFilesPath + appid + "\\" + appInfo["APPDIR"] + "\\" + appInfo["APPEXE"];
                        appWorkingPath = MainContent.AppFilesPath + appid + "\\" + appInfo["APPDIR"] + "\\";
                        // From here on, an exception leaves the installed files in place and is
                        // only logged.
                        infoRead = true;
                        IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                        // Only installed tiles become draggable with a copy effect.
                        this.dragDropEffect = DragDropEffects.Copy;
                        // Runs before the icon is chosen; when an update is pending, CheckVersion
                        // starts its own image download without the loading indicator.
                        CheckVersion(appnewversion);
                        // 放在已安裝的app位置
                        LoadExistImage();
                        favorite.Visibility = System.Windows.Visibility.Visible;
                        // The star's initial state comes from the shared FavoriteApps list, which
                        // AddToFavorite keeps in step with favorite_apps.txt.
                        if (MainContent.FavoriteApps.Contains(appid))
                        {
                            isFavorite = true;
                            favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png", System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                            favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);

                    }
                    else
                    {
                        // AppInfo.xml exists but yields no map, so the app is queued for a new
                        // download and the tile falls back to the remote icon.
                        Func.SystemLogger(LogStatus.Debug, this, "[AppListItem] info is null -> ReDownloadErrorApp " + appId);
                        MainContent.self.ReDownloadErrorApp(appId);
                        StartLoadImage();
                    }
                }
                catch (Exception exp)
                {
                    System.Diagnostics.Debug.WriteLine(exp.Message);
                    Func.SystemLogger(LogStatus.Exception, this, exp.Message + System.Environment.NewLine + exp.StackTrace);
                    // Only a failure before the paths were built removes the app directory, and
                    // the tile then looks like an uninstalled app.
                    if (!infoRead)
                    {
                        MainContent.DeleteDirectory(MainContent.AppFilesPath + appid, this);
                        appVersion = "";
                        appTimeStamp = "";
                        StartLoadImage();
                    }
                }
            }
            else
            {
                // For an app that is not installed, CheckVersion is never called, so no update
                // notice is sent for it.
                appVersion = "";
                appTimeStamp = "";
                StartLoadImage();
            }
        }
        #endregion

        #region [Method] CheckVersion()
        /// <summary>
        /// MainContent.CompareVersion returning true is taken to mean that appnewversion is newer
        /// than appVersion. Both branches send a ValueChanged message grouped by appId, with
        /// ["update","1"] or ["update","0"], so listeners learn the state either way.
        /// </summary>
        public void CheckVersion(string appnewversion)
        {
            appNewVersion = appnewversion;
            if (MainContent.CompareVersion(appVersion, appnewversion))
            {
                MainContent.self.ShowSystemTrayMessage(appName, Func.GetResource("APPM.k917", "Update available, please update").ToString(), "", appId, appNewVersion);
                MainContent.self.ChangeSystemTrayIcon(true);
                // 如果有強制通過App Update Server執行，另外存一個flag
                JObject data = new JObject();
                data["appid"] = appId;
                data["ver"] = appNewVersion;
                if (forceUpdate == "1")
                {
                    Func.SystemLogger(LogStatus.Debug, this, "send topic AppManager_Command " + data.ToString(Newtonsoft.Json.Formatting.None));
                    MainContent.memberAPI.TopicPublish("AppManager_Command", 2, data.ToString(Newtonsoft.Json.Formatting.None), "");
                    // Forced updates are also kept in a separate table keyed by appId, holding the
                    // target version.
                    MainContent.self.hash_update_app_force[appId] = appNewVersion;
                }
                else
                {
                    // type=1提示更新不下載
                    data["type"] = 1;
                    MainContent.memberAPI.TopicPublish("AppManager_Command", 1, data.ToString(Newtonsoft.Json.Formatting.None), "");
                }
                // Every pending update lands in hash_update_app; its Count is what the installed
                // handler later sends as the update count.
                MainContent.self.hash_update_app[appId] = appNewVersion;
                hasNewVersion = true;
                // for upgrade/arrow task
                image_arrow.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/arrow2.png", System.Drawing.Imaging.ImageFormat.Png);
                // for AppStatusCode -> show beta mark
                if (statusCode == "06" || statusCode == "08")
                    image_beta.Visibility = System.Windows.Visibility.Visible;
                else
                    image_beta.Visibility = System.Windows.Visibility.Collapsed;
                string[] data2 = new string[]{ "update","1"};
                Func.SendMessage(this, MessageType.ValueChanged, data2, appId);
                // Refreshes the icon without the loading indicator, since the tile already shows
                // an image or has one coming.
                StartLoadImage(false);
            }
            else
            {
                // No newer version: the installed version is stored in alertAppid and any stale
                // pending entry for this app is removed.
                MainContent.alertAppid[appId] = appVersion;
                MainContent.self.ChangeSystemTrayIcon(false);
                if (MainContent.self.hash_update_app.ContainsKey(appId))
                    MainContent.self.hash_update_app.Remove(appId);
                string[] data2 = new string[] { "update", "0" };
                Func.SendMessage(this, MessageType.ValueChanged, data2, appId);
            }
        }
        #endregion

        #region [Method] LoadExistImage()
        /// <summary>
        /// Prefers AppImg.png inside the install folder; when it is absent, StartLoadImage uses the
        /// PNG cache and a download instead.
        /// </summary>
        public void LoadExistImage()
        {
            // 讀現成目錄的圖檔
            string tmpPath = MainContent.AppFilesPath + appId + "\\";
            if (System.IO.File.Exists(tmpPath + "AppImg.png"))
            {
                image.Source = Func.GetImageFromFile(this, tmpPath + "AppImg.png", System.Drawing.Imaging.ImageFormat.Png);
            }
            else
                StartLoadImage();
        }
        #endregion

        #region [Method] StartLoadImage()
        /// <summary>
        /// A cached PNG is shown at once if present, but the download thread starts in every case,
        /// so a fresh icon later replaces the cached one and rewrites the cache.
        /// </summary>
        public void StartLoadImage(bool showLoading = true)
        {
            // cache
            string tmpPath = MainContent.AppImagesPath + appId + ".png";
            if (System.IO.File.Exists(tmpPath))
            {
                image.Source = Func.GetImageFromFile(this, tmpPath, System.Drawing.Imaging.ImageFormat.Png);
            }
            // The spinner appears only when the caller wants it and no image is shown yet; only
            // the completion handler hides it again, so a failed download leaves it visible.
            if (showLoading && image.Source == null)
            {
                DownloadInfoIndicator.GifSource = Prop.AppDictionariesAPath + "Images\\loading.gif";
                DownloadInfoIndicator.Visibility = System.Windows.Visibility.Visible;
            }

            // Each call starts a new thread, and the AppImage events may be raised off the UI
            // thread; that is why the completion handler goes through the Dispatcher before
            // touching controls.
            System.Threading.Thread loadImgThread = new System.Threading.Thread(
                new ThreadStart(() =>
                {
                    try
                    {
                        AppImage appImg = new AppImage();
                        appImg.OnCompletedEvent += new AppImage.DownloadCompletedDelegate(appImg_OnCompletedEvent);
                        appImg.OnFailedEvent += new AppImage.DownloadFailedDelegate(appImg_OnFailedEvent);
                        // 偵測到正式測試區不同
                        appImg.Download(appId, MainContent.isReviewVersion);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                })
            );
            // Set to MTA before Start, as a thread's apartment state cannot be changed once it
            // runs.
            loadImgThread.SetApartmentState(System.Threading.ApartmentState.MTA);
            loadImgThread.Start();
        }
        #endregion

        #region appImg_OnFailed(), appImg_OnCompletedEvent()
        /// <summary>
        /// Logs the failure data only; no control is changed, so any cached image or spinner stays
        /// as it was.
        /// </summary>
        private void appImg_OnFailedEvent(object sender, EventArgs e)
        {
            try
            {
                I4EventArgs args = e as I4EventArgs;
                if (args == null)
                {
                    return;
                }
                Func.SystemLogger(LogStatus.Exception, this, args.Data.ToString());
            }
            catch (Exception exp)
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + System.Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// The sender must be the AppImage whose ImageMemStream holds the downloaded bytes; any
        /// other sender is ignored.
        /// </summary>
        private void appImg_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppImage appImg = sender as AppImage;
                if (appImg == null)
                {
                    return;
                }
                // The controls and the cache file are updated on the UI thread.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        try
                        {
                            // The same stream feeds both the System.Drawing image used to write
                            // the cache and the WPF image source shown on the tile.
                            this.IconImage = System.Drawing.Image.FromStream(appImg.ImageMemStream);
                            image.Source = Func.ImageFromBuffer(appImg.ImageMemStream.GetBuffer());
                            // Cache build
                            IconImage.Save(MainContent.AppImagesPath + appId + ".png", System.Drawing.Imaging.ImageFormat.Png);
                            // Hidden rather than collapsed, so the tile layout keeps its space.
                            DownloadInfoIndicator.Visibility = System.Windows.Visibility.Hidden;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }
                ));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region grid_MouseLeftButtonUp()
        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoInfoPage();
        }
        #endregion

        /// <summary>
        /// Called from grid clicks, and also public for callers that open an app's page directly.
        /// </summary>
        public void GoInfoPage()
        {
            try
            {
                // broken arrow image issue happened when shortcut to individual app, because cached partial app image slowly
                if (text_status.Visibility == System.Windows.Visibility.Visible)
                    return;
                // A single AppInfoPage instance is created on first use and reused by every tile.
                if (AppInfoPage.self == null)
                {
                    AppInfoPage.self = new AppInfoPage();
                }

                // Data is copied and LoadAppInfo called only when switching to a different app;
                // opening the same app again shows the page as already loaded.
                if (AppInfoPage.self.appId != appId)
                {
                    AppInfoPage.self.appId = appId;
                    AppInfoPage.self.appName = appName;
                    // Tiles whose icon has not arrived yet show a placeholder image on the info
                    // page.
                    if (image.Source == null)
                        AppInfoPage.self.image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/no_image.png", System.Drawing.Imaging.ImageFormat.Png);
                    else
                        AppInfoPage.self.image.Source = image.Source;
                    AppInfoPage.self.appVersion = appVersion;
                    AppInfoPage.self.appNewVersion = appNewVersion;
                    AppInfoPage.self.exeFileName = ExeFileName;
                    AppInfoPage.self.statusCode = statusCode;
                    AppInfoPage.self.TSR = TSR;
                    AppInfoPage.self.LoadAppInfo();
                }
                // With window postfix "4" the page is hosted in the app store window; otherwise it
                // goes into MainContent's own content area.
                if (MainContent.MainWindowPostfix == "4")
                    MainContent.appStoreWin.Context.Content = AppInfoPage.self;
                else
                    MainContent.self.Context.Content = AppInfoPage.self;
            }
            catch (Exception exp)
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + System.Environment.NewLine + exp.StackTrace);
            }
        }
        #region DoUpdate()
        /// <summary>
        /// install_or_update of 1 means a first install; showCancelButton is passed to the download
        /// window, and force_to_close to ProcessRunning.
        /// </summary>
        public void DoUpdate(int install_or_update, bool showCancelButton = false, bool force_to_close = false)
        {
            try
            {
                m_install_or_update = install_or_update;
                // If ProcessRunning reports the app as running, nothing is started and the tile
                // keeps its normal state.
                if (MainContent.ProcessRunning(ExeFileName, appId, appName, true, force_to_close, 1))
                    return;
                // Showing the status text locks the tile: GoInfoPage ignores clicks while it is
                // visible, and the highlight and hand cursor are removed.
                text_status.Text = Func.GetResource("APPM.k949", "Waiting").ToString(); // 等待
                text_status.Visibility = System.Windows.Visibility.Visible;
                border_highlight.Visibility = System.Windows.Visibility.Collapsed;
                grid.Cursor = Cursors.Arrow;
                // 考慮DownloadingWindow開啟的組件不能超過父視窗所能提供或阻擋的資源
                // 加上showCancelButton
                DownloadingApp downloadingWindow = new DownloadingApp(appId, appName, m_install_or_update == 1 ? "" : appVersion, null, appTimeStamp, statusCode, cate, showCancelButton);
                try
                {
                    // The window gets the main window as owner only when the main window is to be
                    // shown and has loaded; if reading MainWindow throws, the window is centred on
                    // screen instead.
                    if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                    {
                        // 如果有要求不需要顯示主視窗，則不做owner-child處理，讓main windows模式的視窗可以正常當startup或parent process
                        downloadingWindow.Owner = Application.Current.MainWindow;

                    }
                }
                catch (Exception exp2)
                {
                    System.Diagnostics.Debug.WriteLine(exp2.Message);
                    downloadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }

                // All three handlers are attached before Show; the download-completed handler is
                // empty, so the tile is reset only by a failure or a finished install.
                downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                // 因為強制置頂後，設定Topmost = false時會出現不必要的閃動
                downloadingWindow.Topmost = true;
                downloadingWindow.Show();
                downloadingWindow.Topmost = false;
                // Set only after Show succeeds; an exception earlier leaves the flag false.
                isUpdateing = true;
            }
            catch (Exception exp)
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + System.Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// Undoes the locked state set by DoUpdate and lets queued updates continue.
        /// </summary>
        void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            try
            {
                isUpdateing = false;
                // Tile controls are restored on the UI thread because the event may come from the
                // download window's worker.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        text_status.Visibility = System.Windows.Visibility.Collapsed;
                        border_highlight.Visibility = System.Windows.Visibility.Visible;
                        grid.Cursor = Cursors.Hand;
                        progress.Value = 0;
                        // 做灰幕時如果failed解除灰幕 因為只能從App Update Failed進來的 所以不用顧慮做灰幕的對象視窗
                        try
                        {
                            // Lifts any gray cover; a failure here is logged so the remaining
                            // reset still completes.
                            MainContent.GrayWindow(false);
                        }
                        catch (Exception exp3)
                        {
                            System.Diagnostics.Debug.WriteLine(exp3.Message);
                            Func.SystemLogger(LogStatus.Exception, this, exp3.Message + System.Environment.NewLine + exp3.StackTrace);
                        }
                    }
                ));
                // For self process message
                Func.SendMessage(this, MessageType.ValueChanged, 0, "UpdateDownloadProgressBarValue" + appId);
                // A value of 0 takes the reset branch: the progress bar is collapsed, the status
                // text hidden and the hand cursor restored.
                UpdateDownloadProgressBarValue(0);
                // Sent even after a failure, so a queue of updates does not stall on this app.
                Func.SendMessage(this, MessageType.ValueChanged, null, "PleaseDoNextAppUpdate");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Nothing happens at download completion; the tile waits for the installed event.
        /// </summary>
        void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Resets the tile and clears the pending-update marks after an install, then reads the new
        /// AppInfo.xml.
        /// </summary>
        void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[downloadingWindow_OnInstalledCompletedEvent] start");
                isUpdateing = false;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        try
                        {
                            text_status.Visibility = System.Windows.Visibility.Collapsed;
                            border_highlight.Visibility = System.Windows.Visibility.Visible;
                            grid.Cursor = Cursors.Hand;
                            progress.Value = 0;
                            // Clears the update flag and puts back the normal arrow icon and
                            // hidden beta mark.
                            hasNewVersion = false;
                            // for upgrade/arrow task
                            image_arrow.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/arrow.png", System.Drawing.Imaging.ImageFormat.Png);
                            // for AppStatusCode -> show beta mark
                            image_beta.Visibility = System.Windows.Visibility.Collapsed;
                            Func.SystemLogger(LogStatus.Debug, this, "[AppListItem] GetAppInfoMap 2 " + appId);
                            // Of the re-read info, only TSR is applied to this tile below; the
                            // favorite star is made visible as well.
                            Property<string, string> appInfo = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this, true);
                            if (appInfo != null)
                            {
                                // wait to run app
                                if (MainContent.self.hash_waitToExec_app.ContainsKey(appId))
                                    Func.SendMessage(this, MessageType.ValueChanged, appId, "LoadApp");
                                else
                                    MainContent.GrayWindow(false);
                                // Tells the update queue to move on to the next app.
                                Func.SendMessage(this, MessageType.ValueChanged, null, "PleaseDoNextAppUpdate");
                                // for count show -> "X"
                                Func.SendMessage(this, MessageType.ValueChanged, MainContent.self.hash_update_app.Count, "RefreshUpdateCount");
                                // 不管app type都要移除0608/0508 app status code show/hidden對照表
                                if (MainContent.hash_layout_appid.ContainsKey(appId))
                                    MainContent.hash_layout_appid.Remove(appId);
                                if (appInfo.ContainsKey("TSR"))
                                {
                                    if (appInfo["TSR"] == "1")
                                        TSR = true;
                                    else
                                        TSR = false;
                                }
                                else
                                    TSR = false;
                                favorite.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "[downloadingWindow_OnInstalledCompletedEvent] info is null -> ReDownloadErrorApp " + appId);
                                // An unreadable info file after install queues the app for another
                                // download.
                                MainContent.self.ReDownloadErrorApp(appId);
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }
                ));
                // For self process message
                Func.SendMessage(this, MessageType.ValueChanged, 0, "UpdateDownloadProgressBarValue" + appId);
                // Runs outside the dispatched block, resetting the progress display right away.
                UpdateDownloadProgressBarValue(0);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        #region mouse_click_event()
        /// <summary>
        /// Launches the installed app; e.Handled is set only on a successful launch request.
        /// </summary>
        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // 只有在安裝完success後才會有AppInfo.xml
                string appDir = MainContent.appPath + appId + "\\";
                // Searches MainContent.appPath first, then ExternalPath; if neither holds
                // AppInfo.xml, the event is not handled and bubbles to the grid, so the info page
                // opens instead.
                if (!System.IO.File.Exists(appDir + "AppInfo.xml"))
                {
                    appDir = MainContent.ExternalPath + appId + "\\";
                    if (!System.IO.File.Exists(appDir + "AppInfo.xml"))
                    {
                        return;
                    }
                }
                Property<string, string> appInfo = AppInfo.GetAppInfoMap(appDir + "AppInfo.xml", this, true);
                // A null info map also returns without handling the event, so the grid click opens
                // the info page.
                if (appInfo == null)
                {
                    return;
                }
                string sAppExe = appDir + appInfo["APPDIR"] + "\\" + appInfo["APPEXE"];
                // This local shadows the field; a name from MainContent.dict_appName takes
                // priority over APPNAME from the file.
                string appName = appInfo["APPNAME"]; // for api wrap name
                if (MainContent.dict_appName.ContainsKey(appId))
                    appName = MainContent.dict_appName[appId];
                string cate = appInfo.ContainsKey("CATE") ? appInfo["CATE"] : "";
                // CATE defaults to an empty string and FORCE to "0" when the file lacks them.
                string forceUpdate = appInfo.ContainsKey("FORCE") ? appInfo["FORCE"] : "0";
                Func.SystemLogger(LogStatus.Debug, this, "[image_MouseLeftButtonUp] ExecuteApp " + appId);
                // path, appid, cate, args, realname, force update(close others)
                MainContent.self.ExecuteApp(sAppExe, appId, cate, "", appName, false, forceUpdate, true, null, null, "", "", true);
                e.Handled = true; // 防止冒泡讓grid觸發showpage
                return;
            }
            catch (Exception exp)
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + System.Environment.NewLine + exp.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Any percent above 0 shows the status and bar and locks the tile; exactly 0 collapses the
        /// bar and restores the tile. Example: 30 shows "Downloading" with the bar at 30, while 0
        /// returns the tile to normal.
        /// </summary>
        private void UpdateDownloadProgressBarValue(double percent)
        {
            try
            {
                text_status.Text = Func.GetResource("APPM.k947", "Downloading").ToString(); // 下載
                text_status.Visibility = System.Windows.Visibility.Visible;
                border_highlight.Visibility = System.Windows.Visibility.Collapsed;
                grid.Cursor = Cursors.Arrow;
                progress.Visibility = System.Windows.Visibility.Visible;
                progress.Value = percent;
                if (percent == 0)
                {
                    progress.Visibility = System.Windows.Visibility.Collapsed;
                    // for upgrade/arrow task
                    text_status.Visibility = System.Windows.Visibility.Collapsed;
                    border_highlight.Visibility = System.Windows.Visibility.Visible;
                    grid.Cursor = Cursors.Hand;
                }
            }
            catch (Exception exp)
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + System.Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// Download progress fills the first half of the bar and unzip progress the second.
        /// Example: a download value of 80 shows 40, and an unzip value of 40 shows 70. A
        /// non-numeric value or a null group raises an exception that is logged without changing
        /// the tile.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
                {
                    // Halving maps a 0-100 download percentage onto 0-50; a download value of 0
                    // resets the tile.
                    double percent = double.Parse(MsgData.ToString()) / 2;
                    UpdateDownloadProgressBarValue(percent);
                }
                else if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
                {
                    // Uses a separate resource key with the same default text as the download
                    // phase.
                    text_status.Text = Func.GetResource("APPM.k948", "Downloading").ToString(); // 下載
                    text_status.Visibility = System.Windows.Visibility.Visible;
                    border_highlight.Visibility = System.Windows.Visibility.Collapsed;
                    grid.Cursor = Cursors.Arrow;
                    progress.Visibility = System.Windows.Visibility.Visible;
                    // Unzip values 0-100 become 50-100, so the bar keeps moving forward after the
                    // download half.
                    double percent = double.Parse(MsgData.ToString()) / 2 + 50;
                    progress.Value = percent;
                    if (percent == 0)
                    {
                        progress.Visibility = System.Windows.Visibility.Collapsed;
                        // for upgrade/arrow task
                        text_status.Visibility = System.Windows.Visibility.Collapsed;
                        border_highlight.Visibility = System.Windows.Visibility.Visible;
                        grid.Cursor = Cursors.Hand;
                    }
                }
            }
            catch (Exception exp)
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + System.Environment.NewLine + exp.StackTrace);
            }
        }

        #region Favorite
        /// <summary>
        /// Flips the flag and swaps the star image; AddToFavorite runs even if loading the image
        /// failed.
        /// </summary>
        void favorite_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                isFavorite = !isFavorite;
                if (isFavorite)
                    favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png", System.Drawing.Imaging.ImageFormat.Png);
                else
                    favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception exp)
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + System.Environment.NewLine + exp.StackTrace);
            }
            AddToFavorite();
            // Stops the click from reaching the grid, which would otherwise open the info page.
            e.Handled = true; // 防止冒泡讓grid觸發showpage
        }

        /// <summary>
        /// Keeps FavoriteApps and the AppManagement2 view in step with isFavorite, then rewrites
        /// the whole favorites file.
        /// </summary>
        void AddToFavorite()
        {
            try
            {
                if (isFavorite)
                {
                    // The Contains checks keep the list free of duplicates and make removal a
                    // no-op when the id is absent.
                    if (!MainContent.FavoriteApps.Contains(appId))
                        MainContent.FavoriteApps.Add(appId);
                    if (AppManagement2.self != null)
                        AppManagement2.self.AddItem(appId);
                }
                else
                {
                    if (MainContent.FavoriteApps.Contains(appId))
                        MainContent.FavoriteApps.Remove(appId);
                    if (AppManagement2.self != null)
                        AppManagement2.self.RemoveItem(appId);
                }

                // The file is overwritten on each call with a single line built from the whole
                // favorites list.
                StreamWriter sw = new StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");
                // Format is "id;name" pairs joined by commas, in FavoriteApps order; only apps
                // with a tile in AppList's panel are written. Example: favorites A1 and B2 named
                // "Alpha" and "Beta" give "A1;Alpha,B2;Beta".
                string data = "";
                foreach (string favoriteApp in MainContent.FavoriteApps)
                {
                    foreach (object child in AppList.self.stackPanel1.Children)
                    {
                        AppListItem app = child as AppListItem;
                        if (app != null && favoriteApp == app.appId)
                        {
                            if (data.Length > 0)
                                data += ",";
                            data += favoriteApp + ";" + app.appName;
                            break;
                        }
                    }
                }
                sw.WriteLine(data);
                sw.Close();
            }
            catch (Exception exp)
            {
                System.Diagnostics.Debug.WriteLine(exp.Message);
                Func.SystemLogger(LogStatus.Exception, this, exp.Message + System.Environment.NewLine + exp.StackTrace);
            }
        }
        #endregion
    }
}
