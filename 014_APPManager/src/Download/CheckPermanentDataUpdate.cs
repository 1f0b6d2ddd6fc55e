/*
 * Runs the AppManager check, download and alert sequence for the PermanentData package, whose id
 * is the update.xml AppManagerKey followed by ".PermanentData". CheckAvailablePermanentData reads
 * the current and new versions on a new MTA thread, with "0.0.0" for any key update.xml lacks, and
 * starts an AppManagerInfo request. Its completion handler then calls DownloadBinary, deletes the
 * zip, shows an alert or starts a direct binary download. Binary downloads also run on their own
 * MTA threads and end in ShowUpdateAlert, which updates the tray, buttons and menus on the UI
 * dispatcher. The four string fields carry the id and versions between these steps.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.Download
{
    class CheckPermanentDataUpdate
    {
        public static CheckPermanentDataUpdate self;

        /// <summary>
        /// These hold the package id, the PermanentDataCurrVer and PermanentDataNewVer values from
        /// update.xml, and the version the server reported, for the later asynchronous steps.
        /// </summary>
        public string permanent_data_id = "";
        public string permanent_data_ver = "";
        public string permanent_data_new_ver = "";
        public string permanent_data_server_ver = "";

        public void CheckAvailablePermanentData()
        {
            // Each check gets its own thread rather than a thread-pool item. The apartment state
            // is set before Start, the only time it can be set.
            Thread thread = new Thread(delegate () 
            {
                try
                {
                    if (!File.Exists(I4Framework.Prop.AppRootPath + "update.xml"))
                    {
                        return;
                    }
                    I4Framework.Serializable.Property<string, string> dic = Common.ReadUpdateXml();
                    // Example: AppManagerKey "X" gives the id "X.PermanentData". A missing
                    // AppManagerKey makes the indexer throw, and the check is only logged.
                    permanent_data_id = dic["AppManagerKey"] + ".PermanentData";
                    // Missing version keys default to "0.0.0", so the later comparisons still have
                    // values when update.xml has never recorded this package.
                    if (!dic.ContainsKey("PermanentDataCurrVer"))
                    {
                        permanent_data_ver = "0.0.0";
                    }
                    else
                    {
                        permanent_data_ver = dic["PermanentDataCurrVer"];
                    }
                    if (!dic.ContainsKey("PermanentDataNewVer"))
                    {
                        permanent_data_new_ver = "0.0.0";
                    }
                    else
                    {
                        permanent_data_new_ver = dic["PermanentDataNewVer"];
                    }

                    Download.AppManagerInfo appManagerInfo = new Download.AppManagerInfo();
                    appManagerInfo.OnCompletedEvent += new Download.AppManagerInfo.DownloadCompletedDelegate(permanentDataInfo_OnCompletedEvent);
                    appManagerInfo.OnFailedEvent += new Download.AppManagerInfo.DownloadFailedDelegate(permanentDataInfo_OnFailedEvent);
                    appManagerInfo.Download(permanent_data_id);
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                // When automatic download is set to "0", only the alert is shown, for
                // permanent_data_server_ver as it stands.
                if (I4Framework.Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1").ToString() == "0")
                {
                    ShowUpdateAlert();
                    return;
                }
                // The fields are set before the thread starts, so the download below reads these
                // values.
                permanent_data_server_ver = version;
                permanent_data_new_ver = curr_version;
                Thread thread = new Thread(delegate ()
                {
                    try
                    {
                        Download.AppManagerBinary appManagerBinary = new Download.AppManagerBinary();
                        appManagerBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(permanentDataBinary_OnCompletedEvent);
                        appManagerBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(permanentDataBinary_OnFailedEvent);
                        // Passes the server version, the "PermanentDataNewVer" key name and the
                        // previously stored new version.
                        appManagerBinary.Download(id, permanent_data_server_ver, "PermanentDataNewVer", permanent_data_new_ver);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                thread.SetApartmentState(ApartmentState.MTA);
                thread.Start();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void permanentDataInfo_OnFailedEvent(object sender, EventArgs e)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "permanentDataInfo_OnFailedEvent");
        }

        void permanentDataInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppManagerInfo appManagerInfo = sender as AppManagerInfo;
                permanent_data_server_ver = appManagerInfo.version;
                // A true CompareVersion(server, new) leads to DownloadBinary. Otherwise an
                // existing Update\{id}.{new}.zip, e.g. Update\X.PermanentData.1.0.3.zip, is
                // deleted when new equals current and announced when it does not. With no zip and
                // differing versions a download starts directly, without DownloadBinary's
                // AutoDownloadSystemUpdate check.
                if (MainContent.CompareVersion(permanent_data_server_ver, permanent_data_new_ver))
                {
                    DownloadBinary(permanent_data_id, permanent_data_server_ver, permanent_data_new_ver);
                }
                else if (File.Exists(I4Framework.Prop.AppRootPath + "Update\\" + permanent_data_id + "." + permanent_data_new_ver+ ".zip"))
                {
                    if(permanent_data_new_ver == permanent_data_ver)
                    {
                        MainContent.self.DeleteZipFile(I4Framework.Prop.AppRootPath + "Update", permanent_data_id); 
                    }
                    else
                    {
                        ShowUpdateAlert();
                    }
                }
                else
                {
                    // This direct download passes the stored new version where DownloadBinary
                    // passes the server version, and the current version where DownloadBinary
                    // passes the new one.
                    if (permanent_data_new_ver != permanent_data_ver)
                    {
                        Thread thread = new Thread(delegate () 
                        {
                            try
                            {
                                Download.AppManagerBinary appManagerBinary = new Download.AppManagerBinary();
                                appManagerBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(permanentDataBinary_OnCompletedEvent);
                                appManagerBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(permanentDataBinary_OnFailedEvent);
                                appManagerBinary.Download(permanent_data_id, permanent_data_new_ver, "PermanentDataNewVer", permanent_data_ver);
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                        thread.SetApartmentState(ApartmentState.MTA);
                        thread.Start();
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void permanentDataBinary_OnFailedEvent(object sender, EventArgs e)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "permanentDataBinary_OnFailedEvent");
        }

        void permanentDataBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            // Every successful binary download ends in the alert.
            ShowUpdateAlert();
        }

        private void ShowUpdateAlert()
        {
            try
            {
                // The alert is skipped when alertAppid already records this server version under
                // PermanentData.
                if (!MainContent.alertAppid.ContainsKey("PermanentData") || MainContent.alertAppid["PermanentData"].ToString() != permanent_data_server_ver)
                {
                    // These steps run on worker threads, so the UI work is posted to the window's
                    // dispatcher.
                    MainContent.self.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // The message is the APPM.k942 text, "Setting File" when that resource
                            // is missing, followed by the APPM.k915 text.
                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, I4Framework.Func.GetResource("APPM.k942", "Setting File").ToString() + " " + I4Framework.Func.GetResource("APPM.k915").ToString(), "", "PermanentData", permanent_data_server_ver);
                            MainContent.self.ChangeSystemTrayIcon(true);
                            // Each control is null-checked before use. btn4 is enabled but
                            // collapsed, while btn3 and the menu-bar buttons become visible.
                            if (MainContent.self.btn4 != null)
                            {
                                if (!MainContent.self.btn4.IsEnabled)
                                {
                                    MainContent.self.btn4.IsEnabled = true;
                                    MainContent.self.btn4.Visibility = Visibility.Collapsed;
                                }
                            }
                            if (MainContent.self.btn3 != null)
                            {
                                MainContent.self.btn3.Visibility = Visibility.Visible;
                            }
                            if (MenuBar.btn4 != null)
                            {
                                MenuBar.btn4.Visibility = Visibility.Visible;
                            }
                            if (MenuBar2.self != null)
                            {
                                if (MenuBar2.self.btn4 != null)
                                {
                                    MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                    MenuBar2.self.btn4.ToolTip = null;
                                }
                            }
                            // Records the announced version under the PermanentData key.
                            MainContent.hash_update_system2["PermanentData"] = permanent_data_server_ver;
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
