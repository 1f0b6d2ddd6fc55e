/*
 * Checks for a TCore update in the background and then flags it in the UI. CheckAvailableTC reads
 * the TCore key and the current and pending versions from update.xml, then asks AppManagerInfo for
 * the server version on a worker thread. TCInfo_OnCompletedEvent compares the versions. It then
 * downloads a binary (through DownloadBinary or its own thread), deletes a zip for a version
 * already installed, or goes straight to ShowUpdateAlert. The four tcore_ string fields carry
 * state between these callbacks, which run off the UI thread, and ShowUpdateAlert queues all UI
 * work on MainContent's dispatcher.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using I4Framework;
using static I4Framework.Define;

namespace APPManager.Download
{
    class CheckTCoreUpdate
    {
        public static CheckTCoreUpdate self = null;

        /// <summary>
        /// The first three are filled from update.xml in CheckAvailableTC: the TCore key, the
        /// recorded current version and the recorded pending version. tcore_server_ver comes from
        /// the server info response or from DownloadBinary's argument.
        /// </summary>
        public string tcore_id = "";
        public string tcore_ver = "";
        public string tcore_new_ver = "";
        public string tcore_server_ver = "";

        public CheckTCoreUpdate()
        {

        }

        public void CheckAvailableTC()
        {
            // Runs on its own MTA thread so the file read and the info request do not block the
            // caller; exceptions are logged, not rethrown.
            Thread thread = new Thread(delegate ()
            {
                try
                {
                    // Without update.xml there is nothing to compare against, so the check ends
                    // silently and no request is sent.
                    if (!File.Exists(Prop.AppRootPath + "update.xml"))
                    {
                        return;
                    }


                    I4Framework.Serializable.Property<string, string> property = Common.ReadUpdateXml();
                    tcore_id = property["TCoreKey"];
                    tcore_ver = property["TCoreCurrVer"];
                    tcore_new_ver = property["TCoreNewVer"];

                    AppManagerInfo info4 = new AppManagerInfo();
                    // Handlers are attached before Download is called; the completed handler
                    // carries the flow on with the server version.
                    info4.OnCompletedEvent += TCInfo_OnCompletedEvent;
                    info4.OnFailedEvent += TCInfo_OnFailedEvent;
                    info4.Download(tcore_id);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        private void TCInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.FAIL, this, "TCInfo_OnFailedEvent");
        }

        private void TCInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppManagerInfo info = sender as AppManagerInfo;
                // This server version replaces any earlier value and is the key ShowUpdateAlert
                // uses to avoid repeating an alert.
                tcore_server_ver = info.version;

                // Case order matters: a true CompareVersion result comes first, then an existing
                // zip for the pending version, then a pending version that differs from the
                // current one.
                if (MainContent.CompareVersion(tcore_server_ver, tcore_new_ver) == true)
                {
                    DownloadBinary(tcore_id, tcore_server_ver, tcore_new_ver);
                }
                else if (File.Exists(Prop.AppRootPath + "Update\\" + tcore_id + "." + tcore_new_ver + ".zip") == true)
                {
                    // A zip named key.pending.zip exists here; for example, key X and pending 1.1
                    // match Update\X.1.1.zip. If pending equals current, that version is already
                    // in place, so the zips for this key are deleted; otherwise the user is
                    // alerted.
                    if (tcore_new_ver == tcore_ver)
                    {
                        MainContent.self.DeleteZipFile(Prop.AppRootPath + "Update", tcore_id);
                    }
                    else
                    {
                        ShowUpdateAlert();
                    }
                }
                else if (tcore_new_ver != tcore_ver)
                {
                    // Pending differs from current but no zip exists, so the pending version is
                    // downloaded on a new thread, passing the setting name TCoreNewVer and the
                    // current version.
                    Thread thread = new Thread(delegate ()
                    {
                        try
                        {
                            AppManagerBinary binary4 = new AppManagerBinary();
                            binary4.OnDownloadCompletedEvent += TCBinary_OnCompletedEvent;
                            binary4.OnFailedEvent += TCBinary_OnFailedEvent;
                            binary4.Download(tcore_id, tcore_new_ver, "TCoreNewVer", tcore_ver);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                    thread.SetApartmentState(ApartmentState.MTA);
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only alerts when the AutoDownloadSystemUpdate setting is "0" (default "1"). Otherwise it
        /// stores the versions in the shared fields and downloads the binary on a worker thread,
        /// and a successful download also ends in ShowUpdateAlert.
        /// </summary>
        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1", false).ToString() == "0")
                {
                    ShowUpdateAlert();
                }
                else
                {
                    tcore_server_ver = version;
                    // curr_version is stored as the pending version; the call from
                    // TCInfo_OnCompletedEvent passes tcore_new_ver itself, so on that path the
                    // value is unchanged.
                    tcore_new_ver = curr_version;

                    Thread thread = new Thread(delegate ()
                    {
                        try
                        {
                            AppManagerBinary binary4 = new AppManagerBinary();
                            binary4.OnDownloadCompletedEvent += TCBinary_OnCompletedEvent;
                            binary4.OnFailedEvent += TCBinary_OnFailedEvent;
                            binary4.Download(id, tcore_server_ver, "TCoreNewVer", tcore_new_ver);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                    thread.SetApartmentState(ApartmentState.MTA);
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TCBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.FAIL, this, "TCBinary_OnFailedEvent");
        }

        /// <summary>
        /// Every finished download leads to the alert; failures are only logged.
        /// </summary>
        private void TCBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            ShowUpdateAlert();
        }

        private void ShowUpdateAlert()
        {
            try
            {
                // Skips the whole UI update when alertAppid already holds this server version
                // under TCore; for example, stored "2.0" and server "2.0" means no second alert.
                if (!MainContent.alertAppid.ContainsKey("TCore") || MainContent.alertAppid["TCore"].ToString() != tcore_server_ver)
                {
                    // This method is reached from worker threads, so all control changes are
                    // queued on MainContent's dispatcher.
                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            string tcoreName = Func.GetAppGlobalPermanentData("TCoreName", "TCore", false);
                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, tcoreName + " " + Func.GetResource("APPM.k915", null).ToString(), "", "TCore", tcore_server_ver, false, 0, 0, "", "", "", "", true);
                            MainContent.self.ChangeSystemTrayIcon(true);

                            // btn4 is re-enabled but kept hidden, while btn3 is made visible.
                            if (!MainContent.self.btn4.IsEnabled)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = Visibility.Hidden;
                            }
                            MainContent.self.btn3.Visibility = System.Windows.Visibility.Visible;

                            // NewAppManager "1" with an existing MenuBar.btn4 wins first.
                            // Otherwise NewAppManager "2" or MainWindowPostfix "4" selects the
                            // MenuBar2 branch.
                            if (MainContent.NewAppManager == "1" && MenuBar.btn4 != null)
                            {
                                MenuBar.btn4.Visibility = Visibility.Visible;
                            }
                            else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                            {
                                if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
                                {
                                    MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                    MenuBar2.self.btn4.ToolTip = null;
                                }

                                // The server version is recorded in hash_update_system2 under
                                // TCore on this branch only.
                                MainContent.hash_update_system2["TCore"] = tcore_server_ver;

                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    MainContent.self.menu_systemUpdate.Visibility = Visibility.Visible;
                                    MainContent.self.menu_systemUpdate.ToolTip = null;

                                    // With postfix "4" and a memberAPI present, the
                                    // AppManager_Command topic is published with 6 and an empty
                                    // string; topicParam is passed by ref.
                                    if (MainContent.memberAPI != null)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, "send topic AppManager_Command lParam=" + 6);
                                        object topicParam = "";
                                        MainContent.memberAPI.TopicPublish("AppManager_Command", 6, "", ref topicParam);
                                    }
                                }

                                // Called only on this branch, after the tooltips of the menu
                                // buttons shown above were cleared.
                                Common.ShowUpdateButtonToolTip();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
