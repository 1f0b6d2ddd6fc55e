/*
 * Checks for a newer parameter-files package, downloads it in the background and alerts the user
 * through the tray and main window. CheckAvailableFiles reads update.xml on a worker thread into
 * files_id, files_ver and files_new_ver, then asks AppManagerInfo for the server version.
 * filesInfo_OnCompletedEvent compares the server version with files_new_ver. It then downloads the
 * server build, deletes a leftover zip, raises an alert, or downloads files_new_ver again. A
 * finished binary download leads to ShowUpdateAlert, which marshals the UI changes onto
 * MainContent's dispatcher. The four string fields are shared between these steps and the threads
 * they run on, so CheckAvailableFiles must run first to fill them.
 */
using System.IO;
using I4Framework;
using I4Framework.Serializable;
using System;
using System.Threading;
using static I4Framework.Define;
using System.Windows.Threading;

namespace APPManager.Download
{
    class CheckFilesUpdate
    {
        /// <summary>
        /// files_id is the AppManagerKey from update.xml plus ".Files"; files_ver and files_new_ver
        /// come from FilesCurrVer and FilesNewVer; files_server_ver is the version the server
        /// reports.
        /// </summary>
        public string files_id = "";
        public string files_ver = "";
        public string files_new_ver = "";
        public string files_server_ver = "";

        public void CheckAvailableFiles()
        {
            // The check runs on its own thread so the caller is not blocked; its outcome arrives
            // later through the AppManagerInfo events.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // Without update.xml the check ends silently: no request, no event and no log
                    // entry.
                    if (!File.Exists(Prop.AppRootPath + @"update.xml"))
                        return;
                    Property<string, string> xml = Common.ReadUpdateXml();
                    files_id = xml["AppManagerKey"] + ".Files";
                    // A missing version key defaults to "0.0.0", so later comparisons and file
                    // names always have a value.
                    if (!xml.ContainsKey("FilesCurrVer"))
                        files_ver = "0.0.0";
                    else
                        files_ver = xml["FilesCurrVer"];
                    if (!xml.ContainsKey("FilesNewVer"))
                        files_new_ver = "0.0.0";
                    else
                        files_new_ver = xml["FilesNewVer"];

                    AppManagerInfo info = new AppManagerInfo();
                    info.OnCompletedEvent += filesInfo_OnCompletedEvent;
                    info.OnFailedEvent += filesInfo_OnFailedEvent;
                    info.Download(files_id);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            });
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        /// <summary>
        /// version is the server version and curr_version the local new version. Both are stored in
        /// fields before any thread starts, so a later ShowUpdateAlert reports the server version.
        /// </summary>
        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                // AutoDownloadSystemUpdate defaults to "1"; only the value "0" skips the download
                // and alerts right away.
                if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1", false).ToString() == "0")
                {
                    ShowUpdateAlert();
                }
                else
                {
                    files_server_ver = version;
                    files_new_ver = curr_version;
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            AppManagerBinary info = new AppManagerBinary();
                            info.OnDownloadCompletedEvent += filesBinary_OnCompletedEvent;
                            info.OnFailedEvent += filesBinary_OnFailedEvent;
                            info.Download(id, files_server_ver, "FilesNewVer", files_new_ver);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    });
                    thread.SetApartmentState(ApartmentState.MTA);
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void filesInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.WARN, this, new string[] { "filesInfo_OnFailedEvent" });
        }

        void filesInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                // The sender is the AppManagerInfo started in CheckAvailableFiles, and its version
                // field holds the server's answer.
                AppManagerInfo info = (sender as AppManagerInfo);
                files_server_ver = info.version;
                // When CompareVersion returns true for the server version against files_new_ver,
                // the server build is fetched; otherwise the local zip and version fields decide
                // what happens.
                if (MainContent.CompareVersion(files_server_ver, files_new_ver))
                {
                    DownloadBinary(files_id,files_server_ver,files_new_ver);
                }
                else
                {
                    // With AppManagerKey "AM" and files_new_ver "1.2.0", this checks
                    // Prop.AppRootPath + "Update\AM.Files.1.2.0.zip".
                    if (File.Exists(Prop.AppRootPath + @"Update\" + files_id + "." + files_new_ver + ".zip"))
                    {
                        // Equal new and current versions leave nothing to install, so the zip
                        // files for files_id are removed; different versions mean a downloaded
                        // package is waiting, so the user is alerted.
                        if (files_new_ver == files_ver)
                        {
                            MainContent.self.DeleteZipFile(Prop.AppRootPath + @"Update", files_id);
                        }
                        else
                        {
                            ShowUpdateAlert();
                        }
                    }
                    else
                    {
                        // With no zip and differing versions, files_new_ver is downloaded again,
                        // with files_ver as the current version. With equal versions nothing
                        // happens.
                        if (files_new_ver != files_ver)
                        {
                            Thread thread = new Thread(() =>
                            {
                                try
                                {
                                    AppManagerBinary filesBinary = new AppManagerBinary();
                                    filesBinary.OnDownloadCompletedEvent += filesBinary_OnCompletedEvent;
                                    filesBinary.OnFailedEvent += filesBinary_OnFailedEvent;
                                    filesBinary.Download(files_id, files_new_ver, "FilesNewVer", files_ver);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            });
                            thread.SetApartmentState(ApartmentState.MTA);
                            thread.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void filesBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.WARN, this, new string[] { "filesBinary_OnFailedEvent" });
        }

        void filesBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            // Every successful binary download, whether started from DownloadBinary or from
            // filesInfo_OnCompletedEvent, ends in an alert.
            ShowUpdateAlert();
        }

        private void ShowUpdateAlert()
        {
            try
            {
                // No alert is raised if alertAppid already holds "SettingFile" with the same
                // server version; a different server version alerts again.
                if (!(MainContent.alertAppid.ContainsKey("SettingFile") && MainContent.alertAppid["SettingFile"].ToString() == files_server_ver))
                {
                    // Callers run on worker threads, so all control access goes through the main
                    // window dispatcher. BeginInvoke returns at once, and the inner try catches
                    // errors raised inside the queued work.
                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, Func.GetResource("APPM.k946", "Parameter Files") + " " + Func.GetResource("APPM.k915"),"", "SettingFile", files_server_ver, false, 0, 0, "", "", "", "", true);
                            MainContent.self.ChangeSystemTrayIcon(true);

                            // A disabled btn4 is re-enabled but collapsed, while btn3 is made
                            // visible.
                            if (MainContent.self.btn4 != null && !MainContent.self.btn4.IsEnabled)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            if (MainContent.self.btn3 != null)
                            {
                                MainContent.self.btn3.Visibility = System.Windows.Visibility.Visible;
                            }

                            if (MenuBar.btn4 != null)
                            {
                                MenuBar.btn4.Visibility = System.Windows.Visibility.Visible;
                            }

                            if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
                            {
                                MenuBar2.self.btn4.Visibility = System.Windows.Visibility.Visible;
                                MenuBar2.self.btn4.ToolTip = null;
                            }

                            // Records the server version under "SettingFile" in
                            // hash_update_system2.
                            MainContent.hash_update_system2["SettingFile"] = files_server_ver;

                            // Only window variant "4" shows the system-update menu entry and
                            // publishes AppManager_Command with lParam 6, and it publishes only
                            // when memberAPI is set.
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                MainContent.self.menu_systemUpdate.Visibility = System.Windows.Visibility.Visible;
                                MainContent.self.menu_systemUpdate.ToolTip = null;
                                
                                if (MainContent.memberAPI != null)
                                {
                                    Func.SystemLogger(LogStatus.WARN, this, new string[] { "send topic AppManager_Command lParam=" + 6 });
                                    string topic = "AppManager_Command";
                                    int lParam = 6;
                                    string sParam = "";
                                    object topicResult = "";
                                    MainContent.memberAPI.TopicPublish(topic, lParam, sParam, ref topicResult);
                                }
                            }
                            Common.ShowUpdateButtonToolTip();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public static CheckFilesUpdate self;
    }
}
