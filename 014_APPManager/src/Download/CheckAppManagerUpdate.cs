/*
 * Checks whether the server has a newer AppManager package, then downloads it or raises an update
 * alert. CheckAvailableAppManager hands the work to the thread pool, which reads the id and
 * versions from update.xml and starts an AppManagerInfo request. Its completion handler compares
 * versions and then calls DownloadBinary, deletes a stale zip, shows an alert or fetches the
 * binary directly. A finished binary download ends in ShowUpdateAlert, which updates the tray,
 * buttons and menus on the UI dispatcher. The four string fields carry the id and versions between
 * these steps, and each step reads what the previous one stored.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.Download
{
    class CheckAppManagerUpdate
    {
        public static CheckAppManagerUpdate self;

        /// <summary>
        /// These hold the AppManagerKey, AppManagerCurrVer and AppManagerNewVer values from
        /// update.xml, plus the version the server reported, for the later asynchronous steps.
        /// </summary>
        public string app_manager_id = "";
        public string app_manager_ver = "";
        public string app_manager_new_ver = "";
        public string app_manager_server_ver = "";

        public void CheckAvailableAppManager()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadAppManagerInfo), null);
        }

        void DownloadAppManagerInfo(object state)
        {
            try
            {
                // Without update.xml there is no id to ask for, so the check ends without any
                // request.
                if (!File.Exists(I4Framework.Prop.AppRootPath + "update.xml"))
                {
                    return;
                }
                I4Framework.Serializable.Property<string, string> dic = Common.ReadUpdateXml();
                app_manager_id = dic["AppManagerKey"];
                app_manager_ver = dic["AppManagerCurrVer"];
                app_manager_new_ver = dic["AppManagerNewVer"];
                // The info request reports back only through these two events; the completion
                // handler continues the flow.
                Download.AppManagerInfo appManagerInfo = new Download.AppManagerInfo();
                appManagerInfo.OnCompletedEvent += new Download.AppManagerInfo.DownloadCompletedDelegate(appManagerInfo_OnCompletedEvent);
                appManagerInfo.OnFailedEvent += new Download.AppManagerInfo.DownloadFailedDelegate(appManagerInfo_OnFailedEvent);
                appManagerInfo.Download(app_manager_id);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                // When automatic download is set to "0", only the alert is shown, for
                // app_manager_server_ver as it stands.
                if (I4Framework.Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1").ToString() == "0")
                {
                    ShowUpdateAlert();
                    return;
                }
                // The fields are set before queuing so the worker reads these values; the id
                // travels as the work-item state.
                app_manager_server_ver = version;
                app_manager_new_ver = curr_version;
                ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadAppManagerBinary), id);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void DownloadAppManagerBinary(object state)
        {
            try
            {
                string id = state.ToString();
                Download.AppManagerBinary appManagerBinary = new Download.AppManagerBinary();
                appManagerBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(appManagerBinary_OnCompletedEvent);
                appManagerBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(appManagerBinary_OnFailedEvent);
                // The worker reads app_manager_server_ver and app_manager_new_ver when it runs, so
                // it uses the values stored last.
                appManagerBinary.Download(id, app_manager_server_ver, "AppManagerNewVer", app_manager_new_ver);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void appManagerInfo_OnFailedEvent(object sender, EventArgs e)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "appManagerInfo_OnFailedEvent");
        }

        void appManagerInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppManagerInfo appManagerInfo = sender as AppManagerInfo;
                app_manager_server_ver = appManagerInfo.version;
                // A true CompareVersion(server, new) leads to DownloadBinary. Otherwise an
                // existing Update\{id}.{new}.zip, e.g. Update\X.1.0.2.zip, is deleted when new
                // equals current and announced when it does not. With no zip and differing
                // versions the binary is queued directly, which skips DownloadBinary's
                // AutoDownloadSystemUpdate check.
                if (MainContent.CompareVersion(app_manager_server_ver, app_manager_new_ver))
                {
                    DownloadBinary(app_manager_id, app_manager_server_ver, app_manager_new_ver);
                }
                else if (File.Exists(I4Framework.Prop.AppRootPath + "Update\\" + app_manager_id + "." + app_manager_new_ver+ ".zip"))
                {
                    if (app_manager_new_ver == app_manager_ver)
                    {
                        MainContent.self.DeleteZipFile(I4Framework.Prop.AppRootPath + "Update", app_manager_id);
                    }
                    else
                    {
                        ShowUpdateAlert();
                    }
                }
                else
                {
                    if (app_manager_new_ver != app_manager_ver)
                    {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadAppManagerBinary), app_manager_id);
                        return;
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void appManagerBinary_OnFailedEvent(object sender, EventArgs e)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "appManagerBinary_OnFailedEvent");
        }

        void appManagerBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            // Every successful binary download ends in the alert.
            ShowUpdateAlert();
        }

        private void ShowUpdateAlert()
        {
            try
            {
                // The alert is skipped when alertAppid already records this server version under
                // AppManager.
                if (!MainContent.alertAppid.ContainsKey("AppManager") || MainContent.alertAppid["AppManager"].ToString() != app_manager_server_ver)
                {
                    // These steps run on worker threads, so the UI work is posted to the window's
                    // dispatcher.
                    MainContent.self.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, I4Framework.Func.GetResource("APPM.k915").ToString(), "", "AppManager", app_manager_server_ver);
                            MainContent.self.ChangeSystemTrayIcon(true);
                            // btn4 is enabled but collapsed, while btn3 and the menu-bar buttons
                            // become visible.
                            if (!MainContent.self.btn4.IsEnabled)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = Visibility.Collapsed;
                            }
                            MainContent.self.btn3.Visibility = Visibility.Visible;
                            if (MenuBar.btn4 != null)
                            {
                                MenuBar.btn4.Visibility = Visibility.Visible;
                            }

                            if(MenuBar2.self != null)
                            {
                                if(MenuBar2.self.btn4 != null)
                                {
                                    MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                    MenuBar2.self.btn4.ToolTip = null;
                                }
                            }

                            // Records the announced version under the AppManager key.
                            MainContent.hash_update_system2["AppManager"] = app_manager_server_ver;
                            // The system-update menu and the AppManager_Command topic with value 6
                            // apply only when MainWindowPostfix is "4"; the topic is sent only
                            // when memberAPI exists.
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                MainContent.self.menu_systemUpdate.Visibility = Visibility.Visible;
                                MainContent.self.menu_systemUpdate.ToolTip = null;
                                if (MainContent.memberAPI != null)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "send topic AppManager_Command lParam=" + 6);
                                    object data = "";
                                    MainContent.memberAPI.TopicPublish("AppManager_Command", 6, "", ref data);
                                }
                            }
                            Common.ShowUpdateButtonToolTip();
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
