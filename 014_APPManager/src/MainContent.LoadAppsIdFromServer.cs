using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Shows the cached app list, resolves the regions, and then fetches the current list on a
        /// background thread. Mode "2" builds a GET URL from the AppListURL template. Other modes
        /// post the locally installed ids and versions to the servlet. All errors are logged and
        /// never rethrown to the caller.
        /// </summary>
        public void LoadAppsIdFromServer(string key = "")
        {
            try
            {
                if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    LoadCatetory();
                }

                // The cache is read only while nothing is loaded, so repeated calls do not redraw
                // from stale data. A failed read resets the field to "", so the next call tries
                // again.
                if (json_appIdList == "")
                {
                    try { json_appIdList = Func.GetAppPermanentData("AppIdList", "").ToString(); }
                    catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace); json_appIdList = ""; }
                    if (!string.IsNullOrEmpty(json_appIdList))
                        UpdateAppListFromJsonString(json_appIdList, true);
                }

                // MCTrader systems that are not in all_mc_system_name use the MCPRO region list
                // after an MCPRO login. All other systems use REGIONS. The default is "0".
                if (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName))
                {
                    if (Common.LoginMCPRO == 1)
                        AppRegions = Func.GetAppGlobalPermanentData("MCPROREGIONS", "0", false).ToString();
                    else
                        AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "0", false).ToString();
                }
                else
                {
                    AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "0", false).ToString();
                }

                // New Thread - Load apps from Server
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        if (NewAppManager == "2")
                        {
                            string server = ServerURL.Replace("https://", "").Replace("http://", "").Replace("/AppServlet/", "").Replace("/AppServlet", "").Replace("AppServlet/", "").Replace("AppServlet", "");
                            string sURL = Func.GetAppGlobalPermanentData("AppListURL", "", false).Replace("[AppManagerServer]", server);
                            Func.SystemLogger(LogStatus.INFO, Application.Current, "[LoadAppsIdFromServer] AppListURL=" + sURL);
                            if (sURL != "")
                            {
                                string lg = "en_us";
                                // Only Traditional and Simplified Chinese are mapped. Every other
                                // culture requests "en_us".
                                if (Prop.AppCulture.ToLower() == "zh-cht") { lg = "zh_tw"; }
                                else if (Prop.AppCulture.ToLower() == "zh-chs") { lg = "zh_cn"; }

                                string r = "";
                                // Turns the comma list into repeated query values for a template
                                // like "...r=[REGION]". For example, "1,2,3" becomes "1&r=2&r=3".
                                // A single region, including the default "0", is used unchanged.
                                string[] s = AppRegions.Split(',');
                                if (s.Length > 1)
                                {
                                    foreach (string ss in s)
                                    {
                                        if (r == "") r += ss;
                                        else r = r + "&r=" + ss;
                                    }
                                }
                                else
                                    r = AppRegions;

                                sURL = sURL.Replace("[REGION]", r).Replace("[LANG]", lg);

                                var webReq = (HttpWebRequest)WebRequest.Create(sURL);
                                if (m_proxy != null)
                                    webReq.Proxy = m_proxy;
                                webReq.Method = "GET";
                                webReq.KeepAlive = false;
                                webReq.ServicePoint.Expect100Continue = false;
                                webReq.ContentType = "text/plain";
                                webReq.Timeout = 30000;
                                try
                                {
                                    using (HttpWebResponse response = (HttpWebResponse)webReq.GetResponse())
                                    {
                                        using (Stream stream = response.GetResponseStream())
                                        {
                                            if (stream != null)
                                            {
                                                byte[] buffer = new byte[4096];
                                                int read;
                                                MemoryStream ms = new MemoryStream();
                                                // The whole body is buffered because UnpackData
                                                // works on a byte array rather than a stream.
                                                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                                                {
                                                    ms.Write(buffer, 0, read);
                                                }

                                                byte[] result_byte = ms.ToArray();
                                                // The body may come back packed or as plain text.
                                                // The unpacked string is kept only if it parses as
                                                // JSON. Otherwise the raw bytes are read as UTF-8.
                                                // If UnpackData itself throws, the outer catch below
                                                // clears the list and switches the server.
                                                string result = Common.UnpackData(result_byte);
                                                try
                                                {
                                                    JsonConvert.DeserializeObject(result);
                                                }
                                                catch (Exception)
                                                {
                                                    result = Encoding.UTF8.GetString(result_byte);
                                                }
                                                UpdateAppListFromJsonString(result, false, sURL);
                                                CheckFavoriteApps();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // On any request or read failure, the list is cleared by
                                    // passing an empty string, and the store server URL is
                                    // switched, so the next load goes to the other server.
                                    Func.SystemLogger(LogStatus.ERROR, this, "[LoadAppsIdFromServer] 0 " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                                    UpdateAppListFromJsonString("", false, sURL);
                                    Func.SystemLogger(LogStatus.INFO, null, "do SwitchAppStoreServerUrl.....3");
                                    SwitchAppStoreServerUrl();
                                }

                                // This runs after the response is disposed, on both the success
                                // and the failure path, so no connection is left open.
                                if (webReq != null) { webReq.Abort(); webReq = null; }
                            }
                        }
                        else
                        {
                            //===從本機現有的appId，取得版號===

                            string[] appId = Directory.GetDirectories(AppFilesPath);
                            List<Dictionary<string, string>> local_ids = new List<Dictionary<string, string>>();
                            foreach (string appPath in appId)
                            {
                                try
                                {
                                    string id = new DirectoryInfo(appPath).Name;
                                    // Skips directory names that have a dot after the first
                                    // character. A name that starts with a dot is still read.
                                    if (id.IndexOf('.') > 0) { continue; }
                                    string AppInfo_path = appPath + "\\AppInfo.xml";
                                    if (File.Exists(AppInfo_path))
                                    {
                                        I4Framework.Serializable.Property<string, string> appInfo_map = Download.AppInfo.GetAppInfoMap(AppInfo_path, this, true);
                                        if (appInfo_map == null) { continue; }
                                        // Apps whose AppInfo.xml cannot be read or has no APPVER
                                        // are left out of IDS entirely.
                                        if (!appInfo_map.ContainsKey("APPVER")) { continue; }
                                        Dictionary<string, string> col = new Dictionary<string, string>();
                                        col["ID"] = id;
                                        col["VER"] = appInfo_map["APPVER"];
                                        local_ids.Add(col);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, "[LoadAppsIdFromServer] 1 " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                                }
                            }//end foreach

                            WebRequestHelper webReq = new WebRequestHelper(ServerURL, "servlet", "00servlet");
                            Dictionary<string, object> dic_json = new Dictionary<string, object>();
                            dic_json["IDS"] = local_ids;
                            dic_json["IDX"] = 0;
                            dic_json["CNT"] = 150;
                            dic_json["RV"] = MainContent.isReviewVersion;
                            dic_json["ALL"] = true;
                            dic_json["REG"] = AppRegions;
                            dic_json["KEY"] = key;
                            dic_json["CATETYPE"] = "1";
                            dic_json["CATE"] = "";
                            // The culture is sent with dashes turned into underscores, for example
                            // "zh-CHT" becomes "zh_cht". It is omitted for en-us. This differs
                            // from the mapping used by the GET path.
                            string lg = Prop.AppCulture.ToLower().Replace('-', '_');
                            if (lg != "en_us") { dic_json["LANG"] = lg; }
                            if (TCSystemName.StartsWith("TOUCAN"))
                            {
                                // The service key list is sent only by TOUCAN systems.
                                dic_json["SIDLIST"] = AppServiceKeyList;
                            }

                            string ids_json = JsonConvert.SerializeObject(dic_json);
                            // The failure event handler only logs. The list stays as it was, and
                            // the server is not switched on this path.
                            webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                            webReq.Servlet(ids_json, "AppIdList", FinishWebRequest, true);
                        }

                        // The timers are armed even when the fetch failed, because request errors
                        // are caught above. Only an exception that reaches the outer catch skips
                        // them.
                        SetForceUpdateTimer(3000);
                        SetAutoUpdateTimer(1000);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, "[LoadAppsIdFromServer] 2 " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                        Func.SystemLogger(LogStatus.INFO, null, "do SwitchAppStoreServerUrl.....4");
                        SwitchAppStoreServerUrl();
                    }
                });
                // The worker runs in a single-threaded apartment and is started without being
                // joined, so this method returns before the list arrives.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, "[LoadAppsIdFromServer] 3 " + this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.INFO, this, "webReq_OnRequestFailedEvent");
        }

        /// <summary>
        /// EnableForceUpdate "0" disables forced updates; they are on by default. The first run
        /// comes after dueTime ms, then every 1800000 ms (30 minutes). A repeat call reschedules
        /// the existing timer instead of adding a second one.
        /// </summary>
        private void SetForceUpdateTimer(int dueTime = 3000)
        {
            try
            {
                Func.SystemLogger(LogStatus.INFO, this, "[SetForceUpdateTimer] dueTime=" + dueTime);
                if (Func.GetAppGlobalPermanentData("EnableForceUpdate", "1", false) == "0")
                {
                    return;
                }

                if (forceUpdateTimer == null)
                {
                    forceUpdateTimer = new Timer(ForceUpdateApp, null, dueTime, 1800000);
                }
                else
                    forceUpdateTimer.Change(dueTime, 1800000);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a timer thread. The download cancel flag is reset there, and the queue check is
        /// marshalled to the UI thread because it touches list items. Invoke blocks the timer
        /// thread until that check ends.
        /// </summary>
        private void ForceUpdateApp(object state)
        {
            try
            {
                Download.DownloadingApp.cancelDownload = false;
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        CheckForceUpdateQueue();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// AlgoStarsOEM builds other than AlgoMaster/AlgoM2 also need EnableAutoUpdateApp "1",
        /// which is off by default. Every build needs AutoUpdateApp "1". A period of 0 makes the
        /// timer fire once.
        /// </summary>
        private void SetAutoUpdateTimer(int dueTime = 1000)
        {
            try
            {
                Func.SystemLogger(LogStatus.INFO, this, "[SetAutoUpdateTimer] dueTime=" + dueTime);
                if (Common.version_type == Common.VersionType.AlgoStarsOEM && !TCSystemName.StartsWith("AlgoMaster") && !TCSystemName.StartsWith("AlgoM2"))
                {
                    if (Func.GetAppGlobalPermanentData("EnableAutoUpdateApp", "0", false) == "0")
                    {
                        return;
                    }
                }

                if (Func.GetAppCommonProperty("AutoUpdateApp", "0").ToString() == "1")
                {
                    if (autoUpdateTimer == null)
                    {
                        autoUpdateTimer = new Timer(AutoUpdateApp, null, dueTime, 0);
                    }
                    else
                        autoUpdateTimer.Change(1000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A one-shot pass. On the UI thread it collects apps that need an update. Off the UI
        /// thread it drops apps that are running. Back on the UI thread it marks the rest as
        /// waiting and starts the first update.
        /// </summary>
        private void AutoUpdateApp(object state)
        {
            try
            {
                Func.SystemLogger(LogStatus.INFO, this, "[AutoUpdateApp] start");
                Download.DownloadingApp.cancelDownload = false;
                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                            {
                                if (item.btn_update.Visibility == Visibility.Visible)
                                {
                                    if (!update_queue.Contains(item.appId))
                                        update_queue.Add(item.appId);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }));

                    // The process scan runs between the two Invoke calls, on the timer thread, so
                    // the slow enumeration does not block the UI.
                    RemoveFromUpdateQueue();

                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                            {
                                if (update_queue.Contains(item.appId))
                                {
                                    item.btn_update.IsEnabled = false;
                                    item.btn_delete.IsEnabled = false;
                                    // The label is changed only while it reads "Update", so any
                                    // other state shown on the button is not overwritten.
                                    if (item.btn_update.Content.ToString() == Func.GetResource("APPM.k1804", "Update").ToString())
                                    {
                                        item.btn_update.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                                    }
                                }
                            }

                            if (NewAppManager == "2" || MainWindowPostfix=="4")
                            {
                                foreach (AppListItemBig2 item in list_appListItemBig2)
                                {
                                    if (update_queue.Contains(item.appId))
                                    {
                                        item.btn_execute.Visibility = Visibility.Collapsed;
                                        item.btn_install.Visibility = Visibility.Visible;
                                        item.btn_install.IsEnabled = false;
                                        // The install button reads "Waiting" only when the execute
                                        // button showed Go or Execute.
                                        if (item.btn_execute.Content.ToString() == Func.GetResource("APPM.k2005", "Go").ToString() || item.btn_execute.Content.ToString() == Func.GetResource("APPM.k2001", "Execute").ToString())
                                        {
                                            item.btn_install.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                                        }
                                    }
                                }
                            }

                            // The same OEM condition as in SetAutoUpdateTimer, limited to builds
                            // with no AppListURL, where the old list view is also shown.
                            if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.AlgoStarsOEM && !TCSystemName.StartsWith("AlgoMaster") && !TCSystemName.StartsWith("AlgoM2"))
                            {
                                foreach (var item in AppList.self.stackPanel1.Children)
                                {
                                    AppListItem subitem = item as AppListItem;
                                    if (subitem != null && update_queue.Contains(subitem.appId))
                                    {
                                        subitem.text_status.Text = Func.GetResource("APPM.k949", "Waiting").ToString();
                                        subitem.text_status.Visibility = Visibility.Visible;
                                        subitem.border_highlight.Visibility = Visibility.Collapsed;
                                        subitem.grid.Cursor = Cursors.Arrow;
                                    }
                                }
                            }

                            CheckUpdateQueue();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (NewAppManager == "0")
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (var item in AppList.self.stackPanel1.Children)
                            {
                                AppListItem subitem = item as AppListItem;
                                if (subitem != null && subitem.hasNewVersion)
                                {
                                    if (!update_queue.Contains(subitem.appId))
                                        update_queue.Add(subitem.appId);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }));

                    RemoveFromUpdateQueue();

                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (var item in AppList.self.stackPanel1.Children)
                            {
                                AppListItem subitem = item as AppListItem;
                                if (subitem != null && update_queue.Contains(subitem.appId))
                                {
                                    subitem.text_status.Text = Func.GetResource("APPM.k949", "Waiting").ToString();
                                    subitem.text_status.Visibility = Visibility.Visible;
                                    subitem.border_highlight.Visibility = Visibility.Collapsed;
                                    subitem.grid.Cursor = Cursors.Arrow;
                                }
                            }
                            CheckUpdateQueue();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                // The timer is disposed after each run, so the next SetAutoUpdateTimer call
                // creates a fresh one-shot timer.
                if (autoUpdateTimer != null)
                {
                    autoUpdateTimer.Dispose();
                    autoUpdateTimer = null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void RemoveFromUpdateQueue()
        {
            // Removes apps that are currently running from update_queue, so files in use are not
            // replaced. MainModule throws for processes this one cannot inspect; such a process is
            // skipped silently. The ToList copies let entries be removed while looping.
            foreach (Process p in Process.GetProcesses().ToList())
            {
                try
                {
                    if (update_queue != null)
                    {
                        foreach (var appId in update_queue.ToList())
                        {
                            // This is a prefix match on the executable path. An app counts as
                            // running when any process image lies under AppRootPath + "AppFiles\"
                            // + appId, so "AB" also matches files under "AppFiles\ABC".
                            // AppRootPath must end with a separator.
                            if (p.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId))
                            {
                                update_queue.Remove(appId);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Starts at most one forced update per call, and only when the old AppList view is absent.
        /// If any small item is already updating, it returns. Otherwise it takes the first
        /// dict_force_update entry whose app is not running and has a matching list item, updates
        /// it to the stored version, and removes the entry. Entries with no matching item stay
        /// queued.
        /// </summary>
        public void CheckForceUpdateQueue()
        {
            try
            {
                Func.SystemLogger(LogStatus.INFO, this, "[CheckForceUpdateQueue] dict_force_update.count=" + dict_force_update.Count);

                if (AppList.self == null)
                {
                    foreach (AppListItemSmall item in list_appListItemSmall)
                    {
                        if (item.isUpdateing)
                        {
                            return;
                        }
                    }
                    string appId = "";
                    foreach (var d in dict_force_update.Keys.ToList())
                    {
                        bool isRunning = false;
                        foreach (Process p in Process.GetProcesses().ToList())
                        {
                            try
                            {
                                if (dict_force_update != null && p.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + d))
                                {
                                    isRunning = true;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        if (!isRunning)
                        {
                            foreach (AppListItemSmall item in list_appListItemSmall)
                            {
                                if (item.appId == d)
                                {
                                    item.btn_update.IsEnabled = false;
                                    item.btn_delete.IsEnabled = false;
                                    if (item.btn_update.Content.ToString() == Func.GetResource("APPM.k1804", "Update").ToString())
                                    {
                                        item.btn_update.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                                    }

                                    appId = d;
                                    bool isCheckUpdateQueue = false;
                                    bool isDoNotShowDialog = false;
                                    // TW builds and hidden-main-window mode run the update without
                                    // dialogs.
                                    if (Common.version_type == Common.VersionType.TW || MainContent.DoNotShowMainWindow == "1")
                                    {
                                        isDoNotShowDialog = true;
                                    }
                                    Func.SystemLogger(LogStatus.INFO, this, "[CheckForceUpdateQueue] 強制更新 " + d + " ver=" + dict_force_update[d]);
                                    item.DoUpdate(dict_force_update[d], 2, false, false, isDoNotShowDialog, isCheckUpdateQueue);
                                    // The entry is removed only after DoUpdate returns. If
                                    // DoUpdate throws, the entry stays and is retried on the next
                                    // timer tick.
                                    dict_force_update.Remove(appId);
                                    Func.SystemLogger(LogStatus.INFO, this, "[CheckForceUpdateQueue] " + d + " 已執行 DoUpdate --> 移除 dict_force_update");

                                    // TC 不支援同時執行複數的 App Update --> 避免不同 App 之間的相依性
                                    return;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts at most one queued update per call. Each finished update has to call this again
        /// to move on to the next app.
        /// </summary>
        public void CheckUpdateQueue()
        {
            try
            {
                Func.SystemLogger(LogStatus.INFO, this, "[CheckUpdateQueue] update_queue.count=" + update_queue.Count);
                // On TW builds, the first call that finds an empty queue loads the default layout
                // once and returns. The flag is cleared even when login_id is empty, so the layout
                // is never loaded later.
                if (Common.version_type == Common.VersionType.TW && isFirstLoadDefaultAppLayout && update_queue.Count <= 0)
                {
                    isFirstLoadDefaultAppLayout = false;
                    if (login_id != "")
                    {
                        LoadDefaultAppLayout();
                    }
                    Func.SystemLogger(LogStatus.INFO, this, "LoadDefaultAppLayout...........5");
                    return;
                }

                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    foreach (AppListItemSmall item in list_appListItemSmall)
                    {
                        if (item.isUpdateing)
                        {
                            return;
                        }
                    }
                    string appId = "";
                    foreach (var id in update_queue.ToList())
                    {
                        foreach (AppListItemSmall item in list_appListItemSmall)
                        {
                            if (item.appId == id)
                            {
                                appId = id;
                                bool isCheckUpdateQueue = true;
                                if (update_queue.Contains(id))
                                {
                                    isCheckUpdateQueue = false;
                                }

                                bool isDoNotShowDialog = false;
                                // Dialogs are suppressed here under the same condition as for
                                // forced updates.
                                if (Common.version_type == Common.VersionType.TW || MainContent.DoNotShowMainWindow == "1")
                                {
                                    isDoNotShowDialog = true;
                                }
                                item.DoUpdate(null, 2, false, false, isDoNotShowDialog, isCheckUpdateQueue);
                                update_queue.Remove(appId);

                                // TC 不支援同時執行複數的 App Update --> 避免不同 App 之間的相依性
                                return;
                            }
                        }
                    }
                }
                else if (NewAppManager == "0")
                {
                    foreach (var item in AppList.self.stackPanel1.Children)
                    {
                        AppListItem subitem = item as AppListItem;
                        if (subitem != null && subitem.isUpdateing)
                        {
                            return;
                        }
                    }
                    string appId = "";
                    foreach (var id in update_queue.ToList())
                    {
                        foreach (var item in AppList.self.stackPanel1.Children)
                        {
                            AppListItem subitem = item as AppListItem;
                            if (subitem != null && subitem.appId == id)
                            {
                                appId = id;
                                subitem.DoUpdate(2, false, false);
                                update_queue.Remove(appId);

                                // TC 不支援同時執行複數的 App Update --> 避免不同 App 之間的相依性
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Callback for the servlet request. Only a 200 response updates the list; any other
        /// outcome leaves the current list unchanged. The body is gunzipped when ContentEncoding
        /// says gzip and is decoded with the response charset. An empty or unknown charset makes
        /// GetEncoding throw, which is logged.
        /// </summary>
        private void FinishWebRequest(IAsyncResult result)
        {
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)((Download.WebRequestState)result.AsyncState).request.EndGetResponse(result))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            string responseData = null;
                            if (response.ContentEncoding == "gzip")
                            {
                                StreamReader clearStream = new StreamReader(new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress), Encoding.GetEncoding(response.CharacterSet));
                                responseData = clearStream.ReadToEnd();
                                clearStream.Close();
                            }
                            else
                            {
                                StreamReader clearStream = new StreamReader(stream, Encoding.GetEncoding(response.CharacterSet));
                                responseData = clearStream.ReadToEnd();
                                clearStream.Close();
                            }
                            stream.Close();
                            response.Close();

                            if (responseData != null)
                            {
                                UpdateAppListFromJsonString(responseData, false, "");
                                CheckFavoriteApps();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
