/*
 * Handles the end of a launched app process and keeps the app lists, system message log and tray
 * notifications in step with what is installed. When a tracked process exits, eprocess_Exited
 * works out its appid, kills the child processes recorded for it after a delay, and decides from
 * the exit code whether to show an error report, a crash alert or nothing. UpdateAppList moves
 * list items between the installed and not-installed views based on whether each app's AppInfo.xml
 * is present and readable. ShowSystemTrayMessage records pending update versions, queues a line
 * for WriteSystemMessageLog on the thread pool, and posts a pop-up to the UI thread unless a
 * setting or message type suppresses it. All UI work goes through the Dispatcher, so WPF controls
 * are only touched on their own thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace APPManager {
    
    
    /// <summary>
    /// MainContent
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Runs when a watched app process ends. It logs the exit, schedules the process's recorded
        /// children to be killed, picks the UI reaction from the exit code, then drops the process
        /// from hash_pid_uid and unsubscribes itself.
        /// </summary>
        private void eprocess_Exited(object sender, System.EventArgs e) {
            // Only a Process sender can be handled; any other sender makes the whole method do
            // nothing.
            System.Diagnostics.Process process = sender as System.Diagnostics.Process;

            if (process != null) {
                try {
                    System.Diagnostics.ProcessStartInfo info = process.StartInfo;
                    string appid = "";
                    // The appid is taken from the launch arguments: the second space-separated
                    // token, cut at the first comma. For example, arguments "run 1234,abc" give
                    // "1234". With fewer than two tokens it stays "".
                    string[] sl = info.Arguments.Split(' ');
                    if (sl.Length > 1) {
                        string[] args = sl[1].Split(',');
                        appid = args[0];
                    }

                    try {
                        // An appid recorded for this pid in dict_pid_appid replaces the one parsed
                        // from the arguments.
                        if (dict_pid_appid.ContainsKey(process.Id)) {
                            appid = dict_pid_appid[process.Id];
                        }
                    }
                    catch (Exception) { }

                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, 
                        "[eprocess_Exited] ExitCode=" + process.ExitCode + " appid=" + appid + " process id=" + process.Id
                    );

                    // kill all child processes
                    try {
                        // The kill list stays empty unless dict_parent_child_process_id has an
                        // entry for this pid. In that case the thread below still starts, but it
                        // only sleeps.
                        var list_process_wait_for_kill = new List<System.Diagnostics.Process>();

                        if (dict_parent_child_process_id.ContainsKey(process.Id)) {
                            // A WMI query of Win32_Process is joined with Process.GetProcesses on
                            // the process id. WMI returns ProcessId as an unsigned value, so it is
                            // unboxed as uint before being cast to int. This yields live Process
                            // objects that can be killed later.
                            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                            using (var results = searcher.Get()) {
                                var query = from p in System.Diagnostics.Process.GetProcesses()
                                            join mo in results.Cast<System.Management.ManagementObject>()
                                            on p.Id equals (int)(uint)mo["ProcessId"]
                                            select new {
                                                Process = p,
                                                Path = (string)mo["ExecutablePath"],
                                                CommandLine = (string)mo["CommandLine"],
                                            };

                                foreach (var item in query) {
                                    try {
                                        // Only processes whose id appears in this parent's
                                        // recorded child set are queued. Each check has its own
                                        // try so that one bad entry does not stop the scan.
                                        if (dict_parent_child_process_id[process.Id].Contains(item.Process.Id)) {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this,
                                                "[eprocess_Exited] add to wait-to-kill child window process list id=" + item.Process.Id
                                            );
                                            list_process_wait_for_kill.Add(item.Process);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }

                            // The parent's entry is removed once scanning is done, so a later exit
                            // with the same pid does not reuse stale child ids.
                            dict_parent_child_process_id.Remove(process.Id);
                        }
                            
                        // start a thread to kill these child processes
                        new Thread(() => {
                            try {
                                // The children are killed on a separate thread after a five-second
                                // wait, so this handler does not block. Kill errors are swallowed
                                // one process at a time, so a child that has already exited does
                                // not prevent the rest from being killed.
                                Thread.Sleep(5000);

                                foreach (var process_wait_for_kill in list_process_wait_for_kill) {
                                    try {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this,
                                           "[eprocess_Exited] kill child window process id=" + process_wait_for_kill.Id
                                        );

                                        process_wait_for_kill.Kill();
                                    }
                                    catch (Exception) { }
                                }
                            }
                            catch (Exception) { }
                        }).Start();
                    }
                    catch (Exception) { }

                    // The checks below run in order. The exit code marked as a DLL load failure is
                    // below -100, so it is tested first and gets its own message. After that, 0,
                    // -1, 255 and any code below -100 show no error window. Every other code,
                    // including 1, does show one, with errorMsg left empty. For example, exit code
                    // 3 or -50 opens the error report, and -200 does not.
                    bool show_app_error_window = false;
                    string errorMsg = "";

                    //load dll failed
                    if (process.ExitCode == -1073741515) {
                        show_app_error_window = true;
                        // The localized text gets the numeric exit code appended in brackets.
                        errorMsg = I4Framework.Func.GetResource("APPM.k955", "APP launch failed").ToString() + " (" + process.ExitCode.ToString() + ")";
                    }
                    else if (process.ExitCode == 0 || process.ExitCode == -1 || process.ExitCode < -100 || process.ExitCode == 255) {
                        show_app_error_window = false;
                    }
                    else if (process.ExitCode == 1) {
                        show_app_error_window = true;
                    }
                    else {
                        show_app_error_window = true;
                    }

                    if (show_app_error_window) {
                        // A MANAGER_MSG topic is published with code 1 and a "ProcessID=<pid>"
                        // argument before any UI is shown.
                        string argAccount = "ProcessID=" + process.Id.ToString();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, 
                            "send topic MANAGER_MSG " + 1 + " " + argAccount);
                        object messageList = "";
                        memberAPI.TopicPublish("MANAGER_MSG", 
                            1, argAccount, ref messageList);

                        // UI work is posted at Background priority. The crash alert comes first
                        // and is modal (ShowDialog), so the error report window only opens after
                        // it closes.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() => {
                            ShowCrashOrderAlertMessage();

                            try {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[eprocess_Exited] App error " + appid);
                            }
                            catch (Exception err) {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
                            }
                            finally {
                                // The error report needs an appid. If none could be parsed or
                                // looked up, only the crash alert appears.
                                if (appid != "") {
                                    DialogWindow_ErrorReport _response = new DialogWindow_ErrorReport(1, appid, errorMsg);

                                    try {
                                        // The owner is the help window if it is loaded, and
                                        // otherwise the main window. No owner is set when
                                        // DoNotShowMainWindow is "1". Any failure while setting
                                        // the owner falls back to centering on screen.
                                        if (DoNotShowMainWindow != "1") {
                                            if (helpWin != null && helpWin.IsLoaded) {
                                                _response.Owner = helpWin;
                                            }
                                            else {
                                                _response.Owner = System.Windows.Application.Current.MainWindow;
                                            }
                                        }
                                        if (MainWindowPostfix == "4") {
                                            _response.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception) {
                                        _response.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    }

                                    _response.Show();
                                    _response.Activate();
                                }
                            }
                        }));
                    }
                    else if (process.ExitCode == 255) {
                        //show order crash alert message
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() => {
                            // Exit code 255 gets the crash alert alone, with no topic publish and
                            // no error report.
                            ShowCrashOrderAlertMessage();
                        }));
                    }
                }
                catch (Exception err) {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace); 
                }
                
                // This cleanup sits outside the try above, so it runs even if the exit handling
                // threw. Removing the handler lets the Process object stop referring back to this
                // control.
                if (hash_pid_uid.ContainsKey(process.Id)) {
                    hash_pid_uid.Remove(process.Id);
                }

                //unbind event
                process.Exited -= eprocess_Exited;
            }
        }

        /// <summary>
        /// Greys out the UI, shows the modal alert dialog with id 37, and removes the grey once the
        /// dialog closes. GrayWindow(false) is outside the try, so the grey is cleared even if
        /// building or showing the dialog throws.
        /// </summary>
        static void ShowCrashOrderAlertMessage() {
            GrayWindow(true);
            try {
                DialogWindow _response = new DialogWindow(37, true, "", "", true);

                try {
                    // The main window becomes the owner only when it is loaded and
                    // DoNotShowMainWindow is not "1". Otherwise the dialog has no owner.
                    if (DoNotShowMainWindow != "1") {
                        if (System.Windows.Application.Current.MainWindow.IsLoaded) {
                            _response.Owner = System.Windows.Application.Current.MainWindow;
                        }
                    }
                    if (MainWindowPostfix == "4") {
                        _response.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception) {
                    _response.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }

                _response.ShowDialog();
            }
            catch (Exception err) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error,
                    System.Windows.Application.Current, err.Message + Environment.NewLine + err.StackTrace);
            }

            GrayWindow(false);
        }

        /// <summary>
        /// Re-syncs the app lists with the files on disk after an install or uninstall. The work is
        /// posted at Normal priority, so it can be called from any thread. Only one of the two
        /// layouts below is updated on each call.
        /// </summary>
        public void UpdateAppList() {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                try {
                    // The panel-based layout is used only when no AppListURL is set, on EvviViaOEM
                    // builds, and for system names that start with neither "AlgoMaster" nor
                    // "AlgoM2"; every other setup uses the AppList2/AppList3 big-item views in the
                    // else branch.
                    if (string.IsNullOrEmpty(I4Framework.Func.GetAppGlobalPermanentData("AppListURL", "", false))
                        && Common.version_type == Common.VersionType.EvviViaOEM && !MainContent.TCSystemName.StartsWith("AlgoMaster")
                        && !MainContent.TCSystemName.StartsWith("AlgoM2")) {
                        // Items are collected first and moved afterwards, because WPF panel
                        // Children cannot be changed while they are being enumerated.
                        List<AppListItem> delItem = new List<AppListItem>();

                        // handle appstore items
                        foreach (var tmp_item in AppList.self.stackPanel1.Children) {
                            // In this layout stackPanel1 holds installed apps. An app counts as
                            // installed only if AppInfo.xml exists and GetAppInfoMap returns a
                            // non-null map.
                            AppListItem item = tmp_item as AppListItem;

                            if (item != null) {
                                // A missing AppInfo.xml means the app was removed. The item is
                                // queued to move to stackPanel2, its update arrow is reset, its
                                // beta badge is shown only for status "06" or "08", and its
                                // pending alert is cleared.
                                if (!System.IO.File.Exists(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml")) {
                                    delItem.Add(item);

                                    item.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png);
                                    item.image_beta.Visibility = System.Windows.Visibility.Hidden;
                                    if (item.statusCode == "06" || item.statusCode == "08") {
                                        item.image_beta.Visibility = System.Windows.Visibility.Visible;
                                    }

                                    MainContent.alertAppid.Remove(item.appId);
                                    ChangeSystemTrayIcon(false);
                                }
                                else {
                                    I4Framework.Serializable.Property<string, string> property =
                                        APPManager.Download.AppInfo.GetAppInfoMap(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml", this);

                                    if (property != null) {
                                        // With no update pending in hash_update_app, the arrow,
                                        // badge and alert are simply reset, and the item stays
                                        // where it is.
                                        if (!hash_update_app.Contains(item.appId)) {
                                            item.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png);
                                            item.image_beta.Visibility = System.Windows.Visibility.Hidden;

                                            MainContent.alertAppid.Remove(item.appId);
                                            ChangeSystemTrayIcon(false);
                                        }
                                        else if (!CompareVersion(property["APPVER"], hash_update_app[item.appId].ToString())) {
                                            item.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png);
                                            item.image_beta.Visibility = System.Windows.Visibility.Hidden;
                                            if (item.statusCode == "06" || item.statusCode == "08") {
                                                item.image_beta.Visibility = System.Windows.Visibility.Visible;
                                            }

                                            hash_update_app.Remove(item.appId);
                                            MainContent.alertAppid.Remove(item.appId);
                                            ChangeSystemTrayIcon(false);
                                        }
                                    }
                                    else {
                                        // The file exists but could not be read as app info, so it
                                        // is treated the same as a missing file and the item moves
                                        // to the not-installed panel.
                                        delItem.Add(item);

                                        item.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png);
                                        item.image_beta.Visibility = System.Windows.Visibility.Hidden;
                                        if (item.statusCode == "06" || item.statusCode == "08") {
                                            item.image_beta.Visibility = System.Windows.Visibility.Visible;
                                        }

                                        MainContent.alertAppid.Remove(item.appId);
                                        ChangeSystemTrayIcon(false);
                                    }
                                }
                            }
                        }

                        // update appstore items
                        foreach (var item in delItem) {
                            // Items moving to the not-installed side lose the favorite star and
                            // cannot be dragged (DragDropEffects.None).
                            item.favorite.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);
                            item.favorite.Visibility = System.Windows.Visibility.Hidden;

                            item.dragDropEffect = System.Windows.DragDropEffects.None;

                            AppList.self.stackPanel1.Children.Remove(item);

                            foreach (var tmp in AppList.self.stackPanel2.Children) {
                                AppListCategoryItem categoryItem2 = tmp as AppListCategoryItem;

                                if (categoryItem2 != null && categoryItem2.cate == item.cate) {
                                    if (MainContent.AppCategoryOrder != "") {
                                        categoryItem2.Visibility = System.Windows.Visibility.Visible;
                                    }

                                    // The item is inserted directly after its matching category
                                    // header in stackPanel2. If no header has the same cate, the
                                    // item has already been removed from stackPanel1 and is not
                                    // placed anywhere.
                                    AppList.self.stackPanel2.Children.Insert(AppList.self.stackPanel2.Children.IndexOf(categoryItem2) + 1, item);
                                    break;
                                }
                            }

                            //M269
                            if (MainWindowPostfix == "4") {
                                // A snapshot is taken with ToList because RemoveItem changes the
                                // panel's children. Entries whose cancel button is visible are
                                // left in place.
                                foreach (AppListItemSmall tmp in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList()) {
                                    if (tmp.appId == item.appId && tmp.btn_cancel.Visibility != System.Windows.Visibility.Visible) {
                                        AppManagement.self.RemoveItem(tmp);
                                        break;
                                    }
                                }
                                // For the second management list the matching entry is removed by
                                // appId, along with its menu entry. The break means at most one
                                // match is handled per app.
                                foreach (AppListItemSmall2 tmp in AppManagement2.self.stackPanel.Children.Cast<AppListItemSmall2>().ToList()) {
                                    if (tmp.appId == item.appId && tmp.btn_cancel.Visibility != System.Windows.Visibility.Visible) {
                                        AppManagement2.self.RemoveItem(item.appId);
                                        RemoveAppMenuItem(item.appId);
                                        break;
                                    }
                                }
                            }
                        }
                        
                        // appstore delete
                        List<AppListItem> moveItem = new List<AppListItem>();
                        // This is the reverse pass. Items in stackPanel2 whose AppInfo.xml now
                        // exists and parses are queued to move into the installed panel.
                        foreach (var tmp_item in AppList.self.stackPanel2.Children) {
                            AppListItem item = tmp_item as AppListItem;
                            if (item != null) {
                                if (System.IO.File.Exists(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml")) {
                                    if (APPManager.Download.AppInfo.GetAppInfoMap(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml", this) != null) {
                                        moveItem.Add(item);
                                    }
                                }
                            }
                        }

                        // installed items
                        foreach (var item in moveItem) {
                            // Installed items get the visible favorite star, an icon from the
                            // app's own AppImg.ico, and Copy drag-and-drop.
                            item.favorite.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);
                            item.favorite.Visibility = System.Windows.Visibility.Visible;
                            item.IconFileName = MainContent.AppFilesPath + item.appId + "\\AppImg.ico";

                            item.dragDropEffect = System.Windows.DragDropEffects.Copy;

                            AppList.self.stackPanel2.Children.Remove(item);

                            foreach (var tmp in AppList.self.stackPanel1.Children) {
                                AppListCategoryItem categoryItem1 = tmp as AppListCategoryItem;
                                
                                if (categoryItem1 != null && categoryItem1.cate == item.cate) {
                                    if (MainContent.AppCategoryOrder != "") {
                                        categoryItem1.Visibility = System.Windows.Visibility.Visible;
                                    }

                                    // As with the other direction, the item goes right after its
                                    // category header in stackPanel1 and is dropped from both
                                    // panels if there is no matching header.
                                    AppList.self.stackPanel1.Children.Insert(AppList.self.stackPanel1.Children.IndexOf(categoryItem1) + 1, item);
                                    break;
                                }
                            }

                            //M269
                            if (MainWindowPostfix == "4") {
                                // The cached small item is switched to its installed state and
                                // added to the management list if it is not already there.
                                // AddAppMenuItem runs for the second list's match even when that
                                // item was already present.
                                foreach (var tmp3 in list_appListItemSmall) {
                                    if (tmp3.appId == item.appId) {
                                        tmp3.AfterInstalled();
                                        if (AppManagement.self.stackPanel.Children.Contains(tmp3) == false) {
                                            AppManagement.self.AddItem(tmp3);
                                        }
                                        break;
                                    }
                                }
                                foreach (var tmp3 in list_appListItemSmall2) {
                                    if (tmp3.appId == item.appId) {
                                        if (AppManagement2.self.stackPanel.Children.Contains(tmp3) == false) {
                                            AppManagement2.self.AddItem(tmp3.appId);
                                        }
                                        AddAppMenuItem(tmp3.appId, tmp3.appName);
                                        break;
                                    }
                                }
                            }
                        }

                        // A category header is hidden when it is the last child or when the next
                        // child is also a header, which means its category has no items. For
                        // example, children [CatA, CatB, item1] hide CatA and show CatB. This runs
                        // only when AppCategoryOrder is set.
                        if (MainContent.AppCategoryOrder != "") {
                            foreach (var tmp3 in AppList.self.stackPanel1.Children) {
                                AppListCategoryItem item = tmp3 as AppListCategoryItem;

                                if (item != null) {
                                    if (AppList.self.stackPanel1.Children.IndexOf(item) == AppList.self.stackPanel1.Children.Count - 1) {
                                        item.Visibility = System.Windows.Visibility.Hidden;
                                    }
                                    else {
                                        int index = AppList.self.stackPanel1.Children.IndexOf(item);
                                        AppListCategoryItem nextItem = AppList.self.stackPanel1.Children[index + 1] as AppListCategoryItem;

                                        if (nextItem != null) {
                                            item.Visibility = System.Windows.Visibility.Hidden;
                                        }
                                        else {
                                            item.Visibility = System.Windows.Visibility.Visible;
                                        }
                                    }
                                }
                            }

                            foreach (var tmp3 in AppList.self.stackPanel2.Children) {
                                AppListCategoryItem item = tmp3 as AppListCategoryItem;

                                if (item != null) {
                                    if (AppList.self.stackPanel2.Children.IndexOf(item) == AppList.self.stackPanel2.Children.Count - 1) {
                                        item.Visibility = System.Windows.Visibility.Hidden;
                                    }
                                    else {
                                        int index = AppList.self.stackPanel2.Children.IndexOf(item);
                                        AppListCategoryItem nextItem = AppList.self.stackPanel2.Children[index + 1] as AppListCategoryItem;

                                        if (nextItem != null) {
                                            item.Visibility = System.Windows.Visibility.Hidden;
                                        }
                                        else {
                                            item.Visibility = System.Windows.Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else {
                        // In the AppList2 layout, big items without AppInfo.xml are removed
                        // outright. The list is copied first because RemoveAppListItem can change
                        // it.
                        if (MainContent.NewAppManager == "1") {
                            foreach (AppListItemBig tmp in list_appListItemBig.Cast<AppListItemBig>().ToList()) {
                                if (System.IO.File.Exists(MainContent.AppFilesPath + tmp.appId + "\\AppInfo.xml")) {
                                    continue;
                                }

                                AppList2.self.RemoveAppListItem(tmp.appId);
                            }
                        }
                        else if (MainContent.NewAppManager == "2" || MainWindowPostfix == "4") {
                            // In the AppList3 layout, uninstalled big items stay visible but
                            // switch back to the install button with a disabled star.
                            foreach (AppListItemBig2 tmp in list_appListItemBig2.Cast<AppListItemBig2>().ToList()) {
                                if (System.IO.File.Exists(MainContent.AppFilesPath + tmp.appId + "\\AppInfo.xml")) {
                                    continue;
                                }

                                tmp.btn_install.Visibility = System.Windows.Visibility.Visible;
                                tmp.btn_comingSoon.Visibility = System.Windows.Visibility.Hidden;
                                tmp.image_star.IsEnabled = false;
                                tmp.image_star.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png);

                                //M269
                                foreach (AppListItemSmall tmp2 in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList()) {
                                    if (tmp2.appId == tmp.appId && tmp2.btn_cancel.Visibility != System.Windows.Visibility.Visible) {
                                        AppManagement.self.RemoveItem(tmp2);
                                        break;
                                    }
                                }
                                if (MainWindowPostfix == "4") {
                                    foreach (AppListItemSmall2 tmp2 in AppManagement2.self.stackPanel.Children.Cast<AppListItemSmall2>().ToList()) {
                                        if (tmp2.appId == tmp.appId && tmp2.btn_cancel.Visibility != System.Windows.Visibility.Visible) {
                                            AppManagement2.self.RemoveItem(tmp.appId);
                                            RemoveAppMenuItem(tmp.appId);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception err) {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Keeps one backup generation of the message log. Any existing .BAK file is overwritten,
        /// and then the live log is deleted so the next write starts a new file.
        /// </summary>
        void ClearSystemMessageLog() {
            try {
                string logFile = I4Framework.Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt";
                string bakFile = I4Framework.Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.BAK.txt";

                if (System.IO.File.Exists(logFile)) {
                    System.IO.File.Copy(logFile, bakFile, true);
                    System.IO.File.Delete(logFile);
                }
            }
            catch (Exception err) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Sends each line the 7z process writes to standard output to the trace listeners. When
        /// the stream ends, e.Data is null and only the prefix is written.
        /// </summary>
        void process7z_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e) {
            System.Diagnostics.Trace.WriteLine("[process7z_OutputDataReceived] " + e.Data);
        }

        /// <summary>
        /// Cleans up per-layout work folders. WorkSpace is taken as a child of the parent of
        /// AppUsersRootPath. Each subfolder is deleted recursively unless AppRootPath has a
        /// matching AppLayout_&lt;name&gt;.txt. For example, folder "abc" survives only if
        /// AppLayout_abc.txt exists.
        /// </summary>
        void ClearWorkSpace() {
            try {
                System.IO.DirectoryInfo di1 = new System.IO.DirectoryInfo(I4Framework.Prop.AppUsersRootPath);
                string workspacePath = di1.Parent.FullName + "\\WorkSpace";

                if (System.IO.Directory.Exists(workspacePath)) {
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(workspacePath);
                    foreach (var item in di.GetDirectories()) {
                        if (!System.IO.File.Exists(I4Framework.Prop.AppRootPath + "AppLayout_" + item.Name + ".txt")) {
                            System.IO.Directory.Delete(item.FullName, true);
                        }
                    }
                }
            }
            catch (Exception err) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Adapts WriteSystemMessageLog to the WaitCallback signature used by
        /// ThreadPool.QueueUserWorkItem. A state that is not a List&lt;string&gt; is logged as an
        /// error and nothing is written.
        /// </summary>
        void WriteSystemMessageLogCallBack(object msg) {
            try
            {
                List<string> list_msg = (List<string>)msg;
                WriteSystemMessageLog(list_msg);
            }
            catch (Exception err) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Appends one formatted line to SystemMessageLog.txt. The list must hold eight entries in
        /// the order listed inside, otherwise the indexing throws and the error is logged instead.
        /// </summary>
        void WriteSystemMessageLog(List<string> list_msg) {
            try {
                //var appId, var title, var info, var type, var code, var date, var time, var url
                lock (writeLock) {
                    // The lock serializes appends from the thread-pool callbacks, so two messages
                    // cannot write to the file at the same time.
                    string appId = list_msg[0];
                    string title = list_msg[1];
                    string info = list_msg[2];
                    string type = list_msg[3];
                    string code = list_msg[4];
                    string date = list_msg[5];
                    string time = list_msg[6];
                    string url = list_msg[7];

                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(I4Framework.Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt", true)) {
                        // The current time is used unless both date and time were supplied. In
                        // that case they are joined with a space and given a ".000" millisecond
                        // suffix, so both forms share one layout.
                        string tmp_time = DateTime.Now.ToString("MM/dd HH:mm:ss.fff");

                        if (date != "" && time != "") {
                            tmp_time = date + " " + time + ".000";
                        }

                        // The line is laid out as [time][type][code][appId][title][url]info. An
                        // empty appId is written as AppManager. CRLF in info becomes "{,}" so each
                        // message stays on one line of the file.
                        string msg = string.Format("[{0}][{1}][{2}][{3}][{4}][{5}]{6}",
                            tmp_time, type, code, appId == "" ? "AppManager" : appId, title, url, info.Replace("\r\n", "{,}").Trim());
                        sw.WriteLine(msg);
                    }
                }
            }
            catch (Exception err) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Adds a message to the announcement window, creating the window when there is none or the
        /// previous one is no longer loaded. A new window is placed at the bottom-left of the work
        /// area only after Show, and a reused window keeps its current position.
        /// </summary>
        public void ShowAnnouncement(string date, string time, string title, string msg, string url) {
            try {
                bool isNewAnnounceWindow = false;
                if (announceWin == null || !announceWin.IsLoaded) {
                    isNewAnnounceWindow = true;
                    announceWin = new AnnouncementWindow();
                }

                // The title is compared case-insensitively with NOTICE and replaced by the
                // localized resource text. A null title throws here and is logged.
                if (title.ToUpper() == "NOTICE") {
                    title = I4Framework.Func.GetResource("APPM.Notice", "通知").ToString();
                }

                announceWin.AddMessage(date, time, title, msg, url);
                announceWin.Topmost = true;
                announceWin.Show();

                if (isNewAnnounceWindow) {
                    System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                    announceWin.Left = workingArea.Left;
                    announceWin.Top = workingArea.Bottom - announceWin.Height;
                }
            }
            catch (Exception err) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Central entry point for tray notifications. It filters duplicates, records pending
        /// update versions, queues a line for the message log, applies the alert settings, and
        /// posts the pop-up to the UI thread. The log line is queued before the settings checks, so
        /// a message is still logged when its pop-up is suppressed.
        /// </summary>
        public void ShowSystemTrayMessage(string title, string info, string url = "", string appid = "", string appver = "",
            bool newOnSale = false, int type = 0, int code = 0, string brokerName = "", string account = "", string msgDate = "", string msgTime = "", bool showPopMessage = true) {
            try {
                System.Diagnostics.Trace.WriteLine("[ShowSystemTrayMessage] title=" + title + " info=" + info +
                    " appid=" + appid + " appver=" + appver + " newOnSale=" + newOnSale + " type=" + type + " code=" + code +
                    " brokerName=" + brokerName + " account=" + account + " msgDate=" + msgDate + " msgTime=" + msgTime
                    + " showPopMessage=" + showPopMessage);

                // When local login is on, every message type except 1 is dropped before anything
                // is logged or recorded.
                if (Common.UseLocalLogin == "1") {
                    if (type != 1) {
                        return;
                    }
                }

                // A message for an appid and appver pair already in alertAppid is a duplicate and
                // is dropped entirely, including its log line.
                bool showNotifyWindow = true;
                if (appid != "" && appver != "" && alertAppid.ContainsKey(appid) && alertAppid[appid].ToString() == appver) {
                    showNotifyWindow = false;
                }

                if (showNotifyWindow) {
                    // Only real update notices are recorded: newOnSale must be false and appid
                    // must be set. AppManager, SettingFile, PermanentData and TCore go to
                    // hash_update_system, and every other app goes to hash_update_app.
                    // UpdateAppList reads that table later.
                    if (!newOnSale && !string.IsNullOrEmpty(appid)) {
                        alertAppid[appid] = appver;

                        if (appid == "AppManager" || appid == "SettingFile" || appid == "PermanentData" || appid == "TCore") {
                            hash_update_system[appid] = appver;
                        }
                        else {
                            hash_update_app[appid] = appver;
                        }
                    }

                    // appver is always appended after a space, so an empty appver leaves a
                    // trailing space in the text.
                    string msg = info + " " + appver;
                    string time = DateTime.Now.ToString("HH:mm:ss");
                    string date = DateTime.Now.ToString("MM/dd");

                    if (msgDate != "") {
                        date = msgDate;
                    }

                    if (msgTime != "") {
                        time = msgTime;
                    }

                    List<string> list_msg = new List<string>();
                    list_msg.Add(appid);
                    list_msg.Add(title);
                    list_msg.Add(msg);
                    list_msg.Add(type.ToString());
                    list_msg.Add(code.ToString());
                    list_msg.Add(date);
                    list_msg.Add(time);
                    list_msg.Add(url);

                    // The log line is written on a pool thread so that file I/O stays off the
                    // calling thread. WriteSystemMessageLog's lock keeps the order of lines
                    // intact.
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(WriteSystemMessageLogCallBack), list_msg);

                    // Update notices check a setting that defaults to "1".
                    // SystemUpdateAlertMessage covers AppManager and TCore, and
                    // AppUpdateAlertMessage covers everything else, including SettingFile and
                    // PermanentData.
                    if (appver != "") {
                        if (appid == "AppManager" || appid == "TCore") {
                            if (I4Framework.Func.GetAppCommonProperty("SystemUpdateAlertMessage", "1").ToString() != "1") {
                                return;
                            }
                        }
                        else {
                            if (I4Framework.Func.GetAppCommonProperty("AppUpdateAlertMessage", "1").ToString() != "1") {
                                return;
                            }
                        }
                    }

                    // System messages, meaning those with an empty appid and a type other than 3
                    // or 6, except type 0 with code 0, follow SystemAlertMessage. Setting "1"
                    // shows all of them. Setting "2" shows only code 0, 2000 or a negative code.
                    // Any other value hides them. For example, setting "2" with code 1500 is
                    // hidden, and with code -5 it is shown.
                    if (type != 3 && type != 6 && appid == "") {
                        if (type != 0 || code != 0) {
                            string showSystemAlertConfig = I4Framework.Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString();
                            if (showSystemAlertConfig != "1") {
                                if (showSystemAlertConfig != "2" ||
                                        (code != 0 && code != 2000 && code > 0)) {
                                    return;
                                }
                            }
                        }
                    }

                    // UI work is posted at Background priority. Once this point is reached, an
                    // open message log viewer receives the entry whether or not a pop-up follows.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() => {
                        try {
                            if (systemMessageLogWindow != null && systemMessageLogWindow.IsLoaded) {
                                if (systemMessageLogViewer != null) {
                                    systemMessageLogViewer.AddLogItem(title, msg, time, date,
                                        appid == "" ? "AppManager" : appid, type, code, url, true);
                                }
                            }

                            // Type 5, type 1 with code 1, and calls with showPopMessage false stop
                            // here: they reach the log viewer but no pop-up is shown.
                            if (type == 5) {
                                return;
                            }
                            else if (type == 1 && code == 1) {
                                return;
                            }
                            else if (!showPopMessage) {
                                return;
                            }

                            var messageBox = new SystemTrayMessageBox();

                            messageBox.appid = appid;
                            messageBox.ver = appver;
                            messageBox.txt_appname.Text = title;
                            messageBox.txt_info.Text = msg;
                            messageBox.txt_time.Text = time;

                            messageBox.msgType = type.ToString();
                            messageBox.msgCode = code.ToString();
                            messageBox.brokerName = brokerName;
                            messageBox.account = account;

                            bool isSetImageSuccess = false;

                            // The pop-up icon is copied from whichever list item has this appid
                            // and a non-null image. The AppList panels are searched last, so a
                            // match there replaces an icon found earlier. AppManager, TCore and an
                            // empty appid always use the main window icon.
                            if (appid != "" && appid != "AppManager" && appid != "TCore") {
                                try {
                                    //M269
                                    if (MainContent.NewAppManager == "1") {
                                        foreach (AppListItemSmall tmp in AppManagement.self.stackPanel.Children) {
                                            if (tmp.appId == appid && tmp.image.Source != null) {
                                                messageBox.image.Source = tmp.image.Source;
                                                isSetImageSuccess = true;
                                                break;
                                            }
                                        }
                                    }
                                    else if (MainContent.NewAppManager == "2" || MainWindowPostfix == "4") {
                                        if (AppList3.self != null) {
                                            foreach (AppListItemBig2 tmp in AppList3.self.wrapPanel.Children) {
                                                if (tmp.appId == appid && tmp.image.Source != null) {
                                                    messageBox.image.Source = tmp.image.Source;
                                                    isSetImageSuccess = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (AppList.self != null) {
                                        foreach (var tmp_item in AppList.self.stackPanel1.Children) {
                                            AppListItem item = tmp_item as AppListItem;

                                            if (item != null && item.appId == appid && item.image.Source != null) {
                                                messageBox.image.Source = item.image.Source;
                                                isSetImageSuccess = true;
                                                break;
                                            }
                                        }

                                        foreach (var tmp_item in AppList.self.stackPanel2.Children) {
                                            AppListItem item = tmp_item as AppListItem;

                                            if (item != null && item.appId == appid && item.image.Source != null) {
                                                messageBox.image.Source = item.image.Source;
                                                isSetImageSuccess = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception err) {
                                    // Any failure during the lookup falls back to the main window
                                    // icon instead of dropping the pop-up.
                                    isSetImageSuccess = false;
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
                                }
                            }

                            if (!isSetImageSuccess) {
                                messageBox.image.Source = I4Framework.Prop.MainWindow.Icon;
                            }

                            // The tray pop-up is kept open so that message boxes stack in the
                            // container. On TW builds the container is cleared first, so only the
                            // newest box is shown.
                            notifyWin.StaysOpen = true;
                            notifyWin.IsOpen = true;
                            if(Common.version_type == Common.VersionType.TW) {
                                messageBoxContainer.msg_stackPanel.Children.Clear();
                            }
                            messageBoxContainer.msg_stackPanel.Children.Add(messageBox);


                            // Update notices for AppManager or TCore, or for any app in
                            // layout_list_app, stay until closed by hand. Every other message
                            // hides itself after SystemTrayMessageTimeout.
                            bool autoHide = true;
                            if (appver != "") {
                                if (appid == "AppManager" || appid == "TCore") {
                                    autoHide = false;
                                }
                                foreach (layout_appid li in layout_list_app)
                                {
                                    if (li.appid == appid)
                                    {
                                        autoHide = false;
                                        break;
                                    }
                                }
                            }

                            if (autoHide) {
                                messageBox.StartHideTimer(SystemTrayMessageTimeout);
                            }
                        }
                        catch (Exception err) {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, "[ShowSystemTrayMessage] " + err.Message + Environment.NewLine + err.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception err) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
    }
}
