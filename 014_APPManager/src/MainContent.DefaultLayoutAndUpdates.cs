/*
 * Loads the saved startup app layout and keeps installed apps and the manager's own components
 * current. LoadDefaultAppLayout picks a layout name from stored settings and checks that each app
 * listed in the layout file still has a readable AppInfo.xml. It deletes and re-downloads a broken
 * app through ReDownloadErrorApp, and otherwise hands the name to a layout loader. Two thread
 * timers drive periodic work: one reloads the app id list, the other runs CheckUpdate, which
 * compares update.xml versions with the server's and downloads changed components.
 * PreLoadAppsIdFromServer and PreDetectAppUpdates compare local app folders against the cached and
 * fetched app list and fill the shared update_queue and dict_force_update collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using I4Framework.Serializable;
using APPManager.Download;
using System.Xml;
using System.Windows.Threading;
using System.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using WebModules;
using System.Diagnostics;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for MainContent.xaml
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Runs in one of two modes chosen by ShowApps. With ShowApps "1" it loads the named layout
        /// if its AppLayout_&lt;name&gt;.txt exists, and otherwise clears the stored name and shows
        /// the main window. In the other mode, a call made while needLoadDefaultLayout is false
        /// only sets that flag, and a later call does the loading after each app listed in the
        /// layout has been checked for a complete install. Exceptions are logged, and
        /// isFirstTimeLoadDefaultAppLayout is cleared at the end except on the early returns.
        /// </summary>
        public void LoadDefaultAppLayout()
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[LoadDefaultAppLayout] start needLoadDefaultLayout=" + needLoadDefaultLayout+" ShowApps="+ShowApps);
            try
            {
                if (ShowApps == "1")
                {
                    // The common property wins, and the global permanent value is read only when
                    // the property is empty, so a name stored in either place is honoured.
                    string layout_name = Func.GetAppCommonProperty("DefaultLayout", "").ToString();
                    if (layout_name == "")
                    {
                        layout_name = Func.GetAppGlobalPermanentData("DefaultLayout");
                    }

                    //讀取上次所儲存的版型
                    if (layout_name != "")
                    {
                        // The layout file sits directly under Prop.AppRootPath: for the name
                        // "Work" the path is Prop.AppRootPath + "AppLayout_Work.txt", so
                        // Prop.AppRootPath must end with a path separator.
                        if (System.IO.File.Exists(Prop.AppRootPath + "AppLayout_" + layout_name + ".txt"))
                        {
                            // Either flag routes loading to the workspace loader, and every other
                            // configuration uses LayoutSetting. Both loaders receive only the
                            // layout name.
                            if (NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                SystemManager.WorkSpace.self.LoadLayout(layout_name);

                            }
                            else
                            {
                                LayoutSetting.self.LoadLayout(layout_name);
                            }
                            if (DoNotShowMainWindow == "1")
                            {
                                Application.Current.MainWindow.Hide();
                            }
                        }
                        else
                        {
                            // A stored name whose file is gone is cleared from both stores, so
                            // later calls fall into the empty-name branch instead of repeating the
                            // same failed lookup. The main window is then shown directly.
                            Func.SetAppCommonProperty("DefaultLayout", "", false, null);
                            Func.SetAppGlobalPermanentData("DefaultLayout", "");
                            ShowMainWindow(false, -1, -1, -1, false, false);
                        }
                    }
                    else
                    {
                        // With no layout name, the main window is shown only on calls after the
                        // first. The first call leaves the window alone and just clears the
                        // first-time flag at the end.
                        if (isFirstTimeLoadDefaultAppLayout == false)
                        {
                            ShowMainWindow(false, -1, -1, -1, false, false);
                        }
                    }

                }
                else
                {
                    if (needLoadDefaultLayout == true)
                    {
                        // A DebugMode.txt file in the root path skips the default layout entirely.
                        // This return also bypasses the first-time flag reset at the end of the
                        // method.
                        if (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                        {
                            return;
                        }
                        else
                        {
                            // This mode reads only the global permanent data, not the common
                            // property that is consulted first when ShowApps is "1".
                            string layout_name = Func.GetAppGlobalPermanentData("DefaultLayout", "", false).ToString();
                            if (layout_name != "")
                            {
                                //先讀取Layout裡指定的APP是否完整存在、有AppInfo.xml
                                string filePath = "";
                                filePath = Prop.AppRootPath + "AppLayout_" + layout_name + ".txt";
                                if (System.IO.File.Exists(filePath))
                                {
                                    StreamReader reader = new StreamReader(filePath);
                                    string line = null;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        // Each layout line is comma separated, and only its first
                                        // field, the app id, is used here. A line starting "A12,"
                                        // points at appPath + "A12\\", so appPath must end with a
                                        // separator. An empty line gives an empty id, and the
                                        // check then falls on appPath itself.
                                        string[] seg = line.Split(',');
                                        string appid = seg[0];
                                        string _path = appPath + appid + "\\";

                                        if (System.IO.File.Exists(_path + "AppInfo.xml"))
                                        {
                                            try
                                            {
                                                //檔案如果被掛起來的時後, 可能會一直讀不到可能會出現"檔案正在使用中, 無法存取"
                                                Property<string, string> map = Download.AppInfo.GetAppInfoMap(_path + "AppInfo.xml", this, true);
                                                // A null map is treated as an incomplete AppInfo.xml
                                                // and the whole app folder is deleted. The existence
                                                // check below then finds no AppInfo.xml and starts a
                                                // re-download.
                                                if (map == null)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "AppInfo.xml檔案不完整，移除App " + appid);
                                                    if (System.IO.Directory.Exists(_path))
                                                    {
                                                        MainContent.DeleteDirectory(_path, null);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A read failure gets the same treatment as a null
                                                // map: the folder is deleted, so the app counts as
                                                // missing in the check that follows.
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, "[LoadDefaultAppLayout] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "讀取AppInfo.xml失敗，移除App " + appid);
                                                if (System.IO.Directory.Exists(_path))
                                                {
                                                    MainContent.DeleteDirectory(_path, null);
                                                }
                                            }
                                        }

                                        //如果沒有AppInfo.xml，此App不完整，刪除，重新從server下載最新版本
                                        if (System.IO.File.Exists(_path + "AppInfo.xml") == false)
                                        {
                                            // Only the first broken app is handled per call. The
                                            // download is started, the reader closed, and the
                                            // method returns without loading the layout and
                                            // without clearing the first-time flag. This check
                                            // also catches apps whose AppInfo.xml never existed,
                                            // not only those just deleted above.
                                            ReDownloadErrorApp(appid);
                                            reader.Close();
                                            return;
                                        }
                                    }

                                    reader.Close();
                                }
                                //Layout裡所有App確定都是完整的，載入Defaut Layout
                                LayoutSetting.self.LoadLayout(layout_name);
                                // The LayoutSetting load just above runs for any non-empty stored
                                // name, even when the layout file was not found, and this mode
                                // never uses the workspace loader.
                                if (DoNotShowMainWindow == "1")
                                {
                                    Application.Current.MainWindow.Hide();
                                }
                            }
                        }
                    }
                    else
                    {
                        // A call that finds the flag false does no loading at all. It only sets
                        // the flag so that the next call in this mode loads the layout.
                        needLoadDefaultLayout = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[LoadDefaultAppLayout] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            isFirstTimeLoadDefaultAppLayout = false;
        }

        /// <summary>
        /// Deletes the app's local folder at once on the calling thread, then queues on the UI
        /// dispatcher the creation of a DownloadingApp window that fetches the app again. The app
        /// id is stored under itself in hash_waitToExec_app before the window is created. Results
        /// arrive through the three event handlers wired below.
        /// </summary>
        public void ReDownloadErrorApp(string appid)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ReDownloadErrorApp] " + appid);
            string path = appPath + appid + "\\";
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "重新下載App，先移除App " + appid);
            if (System.IO.Directory.Exists(path))
            {
                MainContent.DeleteDirectory(path, this);
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                try
                {
                    hash_waitToExec_app[appid] = appid;
                    // DownloadingApp.cancelDownload is static, so it is reset before each new
                    // window in case an earlier download left it set.
                    DownloadingApp.cancelDownload = false;
                    // The flags choose the channel: "12" by default, and "06" when UpdateBeta is
                    // "2", or when UpdateBeta is "1" and the OnlyRelease property is "0". With
                    // UpdateBeta "1" and OnlyRelease absent, the default "1" keeps "12". These
                    // match the status codes the app list filters on, where release entries must
                    // be "12" and review entries may also be "06" or "08".
                    string flags = "12";
                    if (UpdateBeta == "2")
                    {
                        flags = "06";
                    }
                    else if (UpdateBeta == "1")
                    {
                        if (Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                        {
                            flags = "06";
                        }
                    }
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "9 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0", false) + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());
                    // The window gets the app id, the channel flags and fixed remaining arguments.
                    // It is opened with Show, so this dispatcher callback returns right away
                    // instead of waiting for the download.
                    DownloadingApp downloadingWindow = new DownloadingApp(appid.ToString(), "", "", null, flags, "1", "", false, true);

                    try
                    {
                        // When the main window is meant to stay hidden, no owner is set. If
                        // assigning the owner throws, the window is centered on the screen
                        // instead.
                        if (MainContent.DoNotShowMainWindow != "1")
                        {
                            downloadingWindow.Owner = Application.Current.MainWindow;
                        }
                    }
                    catch (Exception)
                    {
                        downloadingWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                    downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                    downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                    // Turning Topmost on and straight off after Show brings the new window to the
                    // front once without keeping it above other windows.
                    downloadingWindow.Topmost = true;
                    downloadingWindow.Show();
                    downloadingWindow.Topmost = false;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Each call builds a new System.Threading.Timer in appIdListTimer. Its callback runs on a
        /// thread-pool thread after dueTime ms and then every periodTime ms; Timeout.Infinite as
        /// the period gives a single run.
        /// </summary>
        public void SetGetAppIdListTimer(int dueTime, int periodTime)
        {
            appIdListTimer = new System.Threading.Timer(this.CheckAppIdList, null, dueTime, periodTime);
        }

        private void CheckAppIdList(object state)
        {
            // This callback runs on a thread-pool thread, not the UI thread, and passes an empty
            // string through to LoadAppsIdFromServer.
            LoadAppsIdFromServer("");
        }

        /// <summary>
        /// Uses the same timer pattern as SetGetAppIdListTimer, stored in updateTimer. Each tick
        /// runs CheckUpdate, which starts a further thread of its own.
        /// </summary>
        public void SetUpdateTimer(int dueTime, int periodTime)
        {

            updateTimer = new System.Threading.Timer(this.CheckUpdate, null, dueTime, periodTime);
        }

        /// <summary>
        /// Each tick starts its own thread and returns, so a slow server check can overlap the next
        /// tick. The thread reads the current versions from update.xml and asks AppManagerInfoSync
        /// for the server versions of five keys. It then calls DownloadBinary on each component
        /// whose server version is non-empty and differs from the current one.
        /// </summary>
        private void CheckUpdate(object state)
        {
            XmlTextReader xmlReader = null;
            Thread t1 = new Thread(new ThreadStart(delegate()
            {
                try
                {
                    // Without update.xml, the first tick only creates the file and returns, so
                    // version comparisons start on the next tick.
                    if (System.IO.File.Exists(Prop.AppRootPath + "update.xml") == false)
                    {
                        Common.CreateUpdateXml();
                        return;
                    }

                    // The entries other than the files pair are read without a presence check.
                    Property<string, string> map = Common.ReadUpdateXml();
                    string updateManagerKey = map["UpdateManagerKey"];
                    string updateManagerCurrVer = map["UpdateManagerCurrVer"];
                    string updateManagerNewVer = map["UpdateManagerNewVer"];

                    string TCoreKey = map["TCoreKey"];
                    string TCoreCurrVer = map["TCoreCurrVer"];
                    string TCoreNewVer = map["TCoreNewVer"];

                    string appManagerKey = map["AppManagerKey"];
                    string appManagerCurrVer = map["AppManagerCurrVer"];
                    string appManagerNewVer = map["AppManagerNewVer"];

                    // The permanent-data and files keys are not stored in update.xml but are
                    // derived from AppManagerKey. For example, "AM" gives "AM.PermanentData" and
                    // "AM.Files".
                    string permanentDataKey = map["AppManagerKey"] + ".PermanentData";
                    string permanentDataCurrVer = map["PermanentDataCurrVer"];
                    string permanentDataNewVer = map["PermanentDataNewVer"];

                    string filesKey = map["AppManagerKey"] + ".Files";
                    string filesCurrVer = "";
                    // When FilesCurrVer is absent, both files entries are added empty and written
                    // back. The files component then starts from an empty current version, which
                    // CompareVersion treats as differing from any non-empty server version.
                    if(map.ContainsKey("FilesCurrVer"))
                    {
                        filesCurrVer = map["FilesCurrVer"];
                        string filesNewVer = map["FilesNewVer"];
                    }
                    else
                    {
                        filesCurrVer = "";
                        map["FilesCurrVer"] = "";
                        map["FilesNewVer"] = "";
                        Common.WriteUpdateXml(map);
                    }
                    

                    // Download Update Manager Binary file if binary has new version
                    string requestData = "";
                    // The request is the five keys joined by commas in a fixed order, for example
                    // "UM,TC,AM,AM.PermanentData,AM.Files".
                    requestData = updateManagerKey + "," + TCoreKey + "," + appManagerKey + "," + permanentDataKey + "," + filesKey;

                    AppManagerInfoSync appManagerInfoSync = new AppManagerInfoSync();
                    Dictionary<string, string> map2 = appManagerInfoSync.CheckAndDownload(requestData);
                    // The first four keys must be in the reply or the whole tick is abandoned. The
                    // files key is optional: its version stays empty when absent, and that skips
                    // the files download.
                    if (!map2.ContainsKey(updateManagerKey) || !map2.ContainsKey(TCoreKey) || !map2.ContainsKey(appManagerKey) || !map2.ContainsKey(permanentDataKey))
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CheckAvailableTC] update key not found");
                        return;
                    }

                    string newUpdateManagerVer = map2[updateManagerKey];
                    string newTCoreNewVer = map2[TCoreKey];
                    string newAppManagerNewVer = map2[appManagerKey];
                    string newPermanentDataVer = map2[permanentDataKey];

                    string newFilesVer = "";
                    if (map2.ContainsKey(filesKey))
                    {
                        newFilesVer = map2[filesKey];
                    }

                    //##### UpdateManager #####
                    if (CheckUpdateManagerUpdate.self == null)
                    {
                        // The five updater singletons are created lazily on first use and then
                        // reused on later ticks.
                        CheckUpdateManagerUpdate.self = new CheckUpdateManagerUpdate();
                    }

                    if (CheckPermanentDataUpdate.self == null)
                    {
                        CheckPermanentDataUpdate.self = new CheckPermanentDataUpdate();
                    }
                    if (CheckFilesUpdate.self == null)
                    {
                        CheckFilesUpdate.self = new CheckFilesUpdate();
                    }
                    if (CheckTCoreUpdate.self == null)
                    {
                        CheckTCoreUpdate.self = new CheckTCoreUpdate();
                    }
                    if (CheckAppManagerUpdate.self == null)
                    {
                        CheckAppManagerUpdate.self = new CheckAppManagerUpdate();
                    }
                    // CompareVersion tests only for a difference, so a server version lower than
                    // the current one also triggers a download. The checks run in a fixed order:
                    // UpdateManager, TCore, AppManager, permanent data, files.
                    if (newUpdateManagerVer != "" && CompareVersion(newUpdateManagerVer, updateManagerCurrVer))
                    {
                        CheckUpdateManagerUpdate.self.DownloadBinary(updateManagerKey, newUpdateManagerVer, updateManagerCurrVer);
                    }



                    //##### TCore #####
                    if (newTCoreNewVer != "" && CompareVersion(newTCoreNewVer, TCoreCurrVer))
                    {
                        CheckTCoreUpdate.self.DownloadBinary(TCoreKey, newTCoreNewVer, TCoreCurrVer);
                    }

                    //##### appManager #####
                    if (newAppManagerNewVer != "" && CompareVersion(newAppManagerNewVer, appManagerCurrVer))
                    {
                        CheckAppManagerUpdate.self.DownloadBinary(appManagerKey, newAppManagerNewVer, appManagerCurrVer);
                    }

                    //##### Permanent Data #####
                    if (newPermanentDataVer != "" && CompareVersion(newPermanentDataVer, permanentDataCurrVer))
                    {
                        CheckPermanentDataUpdate.self.DownloadBinary(permanentDataKey, newPermanentDataVer, permanentDataCurrVer);
                    }

                    //##### Files Data #####
                    if (newFilesVer != "" && CompareVersion(newFilesVer, filesCurrVer))
                    {
                        CheckFilesUpdate.self.DownloadBinary(filesKey, newFilesVer, filesCurrVer);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading or comparing is logged, and Common.CreateUpdateXml
                    // is called, the same call used when the file is absent.
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    if (xmlReader != null)
                    {
                        xmlReader.Close();
                    }
                    Common.CreateUpdateXml();
                }
            }));
            t1.SetApartmentState(ApartmentState.MTA);
            t1.Start();
        }

        /// <summary>
        /// Treats versions as opaque strings: true when they differ, false when they are equal.
        /// Both empty gives false, and exactly one empty gives true, so a component with no
        /// recorded version is always updated. ("1.10","1.9") and ("1.0","1.0.0") give true and
        /// ("2.0","2.0") gives false. Direction is ignored, so ("1.0","2.0") is also true. The
        /// final return of true is reached only after a logged exception.
        /// </summary>
        public static bool CompareVersion(string ver1, string ver2)
        {
            try
            {
                if (ver1 == "" && ver2 == "")
                {
                    return false;
                }
                else if (ver1 == "" || ver2 == "")
                {
                    return true;
                }
                else
                {
                    if (ver1 != ver2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return true;
        }

        /// <summary>
        /// Returns true only when ver1 is numerically newer, comparing dot-separated integer parts
        /// left to right and stopping at the first difference. For ("1.10","1.9"), 1 equals 1 and
        /// then 10 &gt; 9 gives true. ("1.2","1.3") stops at 2 &lt; 3 and gives false. If ver1 runs
        /// out first, as in ("1.2","1.2.1"), the result is false. If ver2 runs out first,
        /// ("1.2.0","1.2") gives true even though the extra part is zero.
        /// </summary>
        public static bool CompareVersion2(string ver1, string ver2)
        {
            // The splits sit outside the try, so a null argument throws to the caller. A
            // non-numeric part makes int.Parse throw inside the try; the error is logged and false
            // is returned, because needUpdate is only set to true directly before a break.
            string[] ver1_seg = ver1.Split('.');
            string[] ver2_seg = ver2.Split('.');
            bool needUpdate = false;
            try
            {
                for (int i = 0; i < ver1_seg.Length; i++)
                {
                    if (i > ver2_seg.Length - 1)
                    {
                        needUpdate = true;
                        break;
                    }

                    if (int.Parse(ver1_seg[i]) > int.Parse(ver2_seg[i]))
                    {
                        needUpdate = true;
                        break;
                    }

                    if (int.Parse(ver1_seg[i]) < int.Parse(ver2_seg[i]))
                    {
                        needUpdate = false;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return needUpdate;
        }

        //load category
        private void LoadCatetory()
        {
            // Does nothing once isCategoryLoaded is true. Otherwise, on a new thread, it downloads
            // a JSON object that maps category keys to names and stores a display name per key in
            // hash_cate_des under key + Prop.AppCulture. It then updates the category text of the
            // listed app tiles on the UI thread.
            Thread t1 = new Thread(new ThreadStart(delegate()
            {
                try
                {
                    if (isCategoryLoaded == false)
                    {
                        string AppCategoryURL = Func.GetAppGlobalPermanentData("AppCategoryURL");
                        if (AppCategoryURL != "")
                        {
                            // The URL's [LANG] placeholder becomes zh_tw for culture zh-CHT and
                            // zh_cn for zh-CHS, in any letter case, and en_us for every other
                            // culture.
                            string lang = "en_us";
                            if (Prop.AppCulture.ToLower() == "zh-cht")
                            {
                                lang = "zh_tw";
                            }
                            else if (Prop.AppCulture.ToLower() == "zh-chs")
                            {
                                lang = "zh_cn";
                            }
                            else
                            {
                                lang = "en_us";
                            }
                            AppCategoryURL = AppCategoryURL.Replace("[LANG]", lang);

                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(AppCategoryURL);
                            // m_proxy is applied only when set; otherwise the request keeps the
                            // default proxy of WebRequest.
                            if (m_proxy != null)
                            {
                                request.Proxy = m_proxy;
                            }

                            request.Method = "GET";
                            request.KeepAlive = false;


                            request.ServicePoint.Expect100Continue = false; //Error code: 417 Expectation fail. server == I.I.S.
                            request.ContentType = "text/plain";


                            string responseStr = "";
                            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                            {
                                using (System.IO.Stream resStream = response.GetResponseStream())
                                {
                                    if (resStream == null)
                                    {
                                        resStream.Close();
                                        return;
                                    }

                                    // The body is read in one piece as UTF-8 text.
                                    Encoding encoding = Encoding.GetEncoding("utf-8");
                                    StreamReader reader = new StreamReader(resStream, encoding);
                                    responseStr = reader.ReadToEnd();
                                    reader.Close();
                                    resStream.Close();
                                }
                            }

                            // isCategoryLoaded is set before the JSON is parsed, so a body that
                            // fails to deserialize still marks the categories as loaded, and later
                            // calls do not fetch again.
                            if (responseStr != null)
                            {
                                isCategoryLoaded = true;
                                Dictionary<string, string> appCategoryMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseStr);

                                foreach (var item in appCategoryMap.Keys)
                                {
                                    // A localized resource "AppCategory.k<key>" takes precedence
                                    // over the server text; for the key "3", the resource
                                    // "AppCategory.k3" is looked up first. Keys include the
                                    // culture, so names for different cultures do not overwrite
                                    // each other.
                                    var langResItem = Func.GetResource("AppCategory.k" + item, "");
                                    if (langResItem.ToString() != "")
                                    {
                                        hash_cate_des[item + Prop.AppCulture] = langResItem.ToString();
                                    }
                                    else
                                    {
                                        hash_cate_des[item + Prop.AppCulture] = appCategoryMap[item];
                                    }
                                }

                                // Tile text is changed on the dispatcher because the work above
                                // runs off the UI thread. The AppList3 tiles are touched only in
                                // the NewAppManager "2" or MainWindowPostfix "4" mode, and tiles
                                // whose category has no entry keep their text.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    try
                                    {
                                        if (NewAppManager == "2" || MainWindowPostfix == "4")
                                        {
                                            foreach (AppListItemBig2 item in AppList3.self.wrapPanel.Children)
                                            {
                                                if (hash_cate_des.ContainsKey(item.cate + Prop.AppCulture))
                                                {
                                                    item.text_category.Text = hash_cate_des[item.cate + Prop.AppCulture].ToString();
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[LoadAppsIdFromServer] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[LoadAppsIdFromServer] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
            t1.SetApartmentState(ApartmentState.MTA);
            t1.Start();
        }

        #region 解決登入後要等load app id list才能連入小遊戲的問題
        /// <summary>
        /// Scans every folder under AppFilesPath and returns a map from folder name to APPVER for
        /// each app with a readable AppInfo.xml. It also loads the cached app list into
        /// json_appIdList. When AutoUpdateApp is "1", it adds each installed app whose listed
        /// version differs from the local one to update_queue and removes those that match. Update
        /// state is thus known from cached data before any server reply.
        /// </summary>
        private static Dictionary<string, string> PreDetectAppUpdates()
        {
            Dictionary<string, string> appID_ver_map = new Dictionary<string, string>();
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[PreDetectAppUpdates] start");
                // AppFilesPath must exist; otherwise GetDirectories throws into the outer catch
                // and an empty map is returned.
                foreach (string directory in Directory.GetDirectories(AppFilesPath))
                {
                    try
                    {
                        string folder_name = new DirectoryInfo(directory).Name;
                        // Folder names with a dot after the first character, such as "app.old",
                        // are skipped, but a name starting with a dot is not. Each folder has its
                        // own try, so one bad AppInfo.xml does not stop the scan.
                        if (folder_name.IndexOf('.') > 0)
                        {
                            continue;
                        }

                        string file_appInfo = directory + "\\AppInfo.xml";
                        if (System.IO.File.Exists(file_appInfo) == false)
                        {
                            continue;
                        }

                        Property<string, string> map = AppInfo.GetAppInfoMap(file_appInfo, Application.Current, true);
                        if (map == null)
                        {
                            continue;
                        }

                        if (map.ContainsKey("APPVER") == false)
                        {
                            continue;
                        }

                        appID_ver_map[folder_name] = map["APPVER"];
                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[PreDetectAppUpdates] " + folder_name + " " + map["APPVER"]);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "[PreDetectAppUpdates] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                // json_appIdList is shared with PreLoadAppsIdFromServer, which compares the server
                // reply against this cached value.
                json_appIdList = Func.GetAppPermanentData("AppIdList").ToString();
                string AutoUpdateApp = Func.GetAppCommonProperty("AutoUpdateApp", "0").ToString();
                if (AutoUpdateApp == "1")
                {
                    // A cached value that is not a JSON array yields null, and the pass is
                    // skipped. An item lacking a required field such as appid throws and ends the
                    // loop at the outer catch, but the versions gathered above are still returned.
                    JArray appIdinfos = JsonConvert.DeserializeObject(json_appIdList) as JArray;
                    if (appIdinfos != null)
                    {
                        foreach (JObject item in appIdinfos)
                        {
                            string appid = item["appid"].ToString();
                            string appname = item["appname"].ToString();
                            string appname2 = "";
                            if (dict_appName.ContainsKey(appid))
                            {
                                appname2 = dict_appName[appid];
                            }
                            string appcat = item["target_audience"].ToString();
                            string force_update = item["force_update"].ToString();
                            string category = item["category"].ToString();

                            // status_code defaults to "0", which passes neither filter below, so
                            // an entry without a status_code is skipped.
                            string status_code = "0";
                            string newVer = "";
                            string needPassword = "";
                            if (item["tags"] != null)
                            {
                                needPassword = item["tags"].ToString();
                            }

                            JObject ver_info = null;
                            bool needPath = false;

                            // Review builds prefer the review entry and fall back to the release
                            // entry. needPath marks that the review entry was used, which widens
                            // the accepted status codes from "12" alone to "06", "08" and "12". An
                            // item with neither entry is ignored.
                            if (isReviewVersion == true && item["review"] != null)
                            {
                                ver_info = item["review"] as JObject;
                                needPath = true;
                            }

                            if (ver_info == null && item["release"] != null)
                            {
                                ver_info = item["release"] as JObject;
                            }

                            if (ver_info != null)
                            {
                                if (ver_info["status_code"] != null)
                                {
                                    status_code = ver_info["status_code"].ToString();
                                }

                                if (ver_info["force_update"] != null)
                                {
                                    string force_update2 = ver_info["force_update"].ToString();
                                }

                                if (needPath == true)
                                {
                                    if (status_code != "06" && status_code != "08" && status_code != "12")
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (status_code != "12")
                                    {
                                        continue;
                                    }
                                }

                                // An entry with no version leaves newVer empty, so an installed
                                // app with a non-empty local version is queued.
                                if (ver_info["version"] != null)
                                {
                                    newVer = ver_info["version"].ToString();
                                }

                                // Only apps already installed locally are queued. Comparison is
                                // exact string equality, so any difference, older or newer, queues
                                // the app: local "1.2" against listed "1.3" adds it, while a match
                                // removes it. The Contains checks keep update_queue free of
                                // duplicates.
                                if (appID_ver_map.ContainsKey(appid) == true)
                                {
                                    if (appID_ver_map[appid] == newVer)
                                    {
                                        if (update_queue.Contains(appid))
                                        {
                                            update_queue.Remove(appid);
                                        }
                                    }
                                    else
                                    {
                                        if (update_queue.Contains(appid) == false)
                                        {
                                            update_queue.Add(appid);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "[PreDetectAppUpdates] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return appID_ver_map;
        }


        /// <summary>
        /// Runs on an STA background thread, refreshes the app list from the server and recomputes
        /// forced and automatic updates for installed apps. It first runs PreDetectAppUpdates for
        /// local versions and the cached list. Then, in NewAppManager "2" mode only, it fetches the
        /// list, stores a changed reply as the new cache and walks the list. On any failure it
        /// switches server and retries itself until the switch returns to the index recorded at the
        /// first failure.
        /// </summary>
        private static void PreLoadAppsIdFromServer()
        {
            Thread t1 = new Thread(new ThreadStart(delegate()
            {
                try
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[PreLoadAppsIdFromServer] start");

                    Dictionary<string, string> appID_ver_map = PreDetectAppUpdates();

                    // Get AppIdList datas from server
                    if (NewAppManager == "2")
                    {
                        string AppManagerServer = ServerURL.Replace("https://", "").Replace("http://", "").Replace("/AppServlet/", "").Replace("/AppServlet", "").Replace("AppServlet/", "").Replace("AppServlet", "");
                        string AppListURL = Func.GetAppGlobalPermanentData("AppListURL", "", false).ToString().Replace("[AppManagerServer]", AppManagerServer);
                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[PreLoadAppsIdFromServer] AppListURL=" + AppListURL);
                        // An empty AppListURL setting skips the fetch, and the result
                        // PreDetectAppUpdates produced from the cached list stands.
                        if (AppListURL != "")
                        {
                            string lang = "en_us";
                            if (Prop.AppCulture.ToLower() == "zh-cht")
                            {
                                lang = "zh_tw";
                            }
                            else if (Prop.AppCulture.ToLower() == "zh-chs")
                            {
                                lang = "zh_cn";
                            }
                            else
                            {
                                lang = "en_us";
                            }
                            string region = "";
                            // Several regions become repeated parameters: "tw,hk" gives "tw&r=hk".
                            // A single region, or an empty AppRegions, is used unchanged.
                            string[] seg = AppRegions.Split(',');
                            if (seg.Length > 1)
                            {
                                foreach (string item in seg)
                                {
                                    if (region == "")
                                    {
                                        region += item;
                                    }
                                    else
                                    {
                                        region += "&r=" + item;
                                    }
                                }
                            }
                            else
                            {
                                region = AppRegions;
                            }
                            AppListURL = AppListURL.Replace("[REGION]", region).Replace("[LANG]", lang);

                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(AppListURL);
                            if (m_proxy != null)
                            {
                                request.Proxy = m_proxy;
                            }

                            request.Method = "GET";
                            request.KeepAlive = false;
                            request.ServicePoint.Expect100Continue = false; //Error code: 417 Expectation fail. server == I.I.S.
                            request.ContentType = "text/plain";

                            // Timeout covers GetResponse only. Reading the body is governed by
                            // ReadWriteTimeout, left at its default here, and a timeout exception
                            // goes to the server-switch retry in the catch.
                            request.Timeout = 30000;

                            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                            {
                                using (System.IO.Stream resStream = response.GetResponseStream())
                                {
                                    if (resStream == null)
                                    {
                                        resStream.Close();
                                        return;
                                    }


                                    // The whole body is collected in 4096-byte chunks before
                                    // decoding, because Common.UnpackData takes the full byte
                                    // array.
                                    byte[] resData = new byte[4096];
                                    int bytesRead;
                                    MemoryStream ms = new MemoryStream();
                                    while ((bytesRead = resStream.Read(resData, 0, resData.Length)) > 0)
                                    {
                                        ms.Write(resData, 0, bytesRead);
                                    }
                                    byte[] rb = ms.ToArray();
                                    // The unpacked text is kept only if it parses as JSON;
                                    // otherwise the raw bytes are decoded as UTF-8. An exception
                                    // from UnpackData itself is not caught here and goes to the
                                    // retry path.
                                    string responseString = Common.UnpackData(rb);
                                    try
                                    {
                                        JsonConvert.DeserializeObject(responseString);
                                    }
                                    catch (Exception)
                                    {
                                        responseString = System.Text.Encoding.UTF8.GetString(rb);
                                    }

                                    if (responseString != null)
                                    {
                                        // A non-blank reply that differs from the cache replaces
                                        // and persists it. The second branch is reached only when
                                        // the reply matches the cache or is blank, and it re-saves
                                        // an unchanged "[]". A blank reply keeps the old cache,
                                        // and the checks below still run against it.
                                        if (json_appIdList != responseString && responseString.Trim() != "")
                                        {
                                            //response recieved is the latest data
                                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[PreLoadAppsIdFromServer] get app list data ok!!");

                                            // Persisting with SetAppPermanentData means the next
                                            // PreDetectAppUpdates run starts from this list.
                                            json_appIdList = responseString;
                                            Func.SetAppPermanentData("AppIdList", json_appIdList);
                                        }
                                        else if (responseString.Trim() != "" && responseString.Trim() == "[]")
                                        {
                                            json_appIdList = responseString;
                                            Func.SetAppPermanentData("AppIdList", json_appIdList);
                                        }

                                        //#########################
                                        // 檢查目前本機端已存在的App有那些需要更新
                                        //#########################
                                        JArray appIdinfos = JsonConvert.DeserializeObject(json_appIdList) as JArray;
                                        if (appIdinfos != null)
                                        {
                                            foreach (JObject item in appIdinfos)
                                            {
                                                string appid = item["appid"].ToString();
                                                string appname = item["appname"].ToString();
                                                string appname2 = "";
                                                if (dict_appName.ContainsKey(appid))
                                                {
                                                    appname2 = dict_appName[appid];
                                                }
                                                string appcat = item["target_audience"].ToString();
                                                string force_update = item["force_update"].ToString();
                                                string category = item["category"].ToString();

                                                string status_code = "0";
                                                string newVer = "";
                                                string needPassword = "";
                                                if (item["tags"] != null)
                                                {
                                                    needPassword = item["tags"].ToString();
                                                }

                                                // forceBetaVersion and forceReleaseVersion are
                                                // optional per item and default to empty.
                                                string forceBetaVersion = "";
                                                string forceReleaseVersion = "";
                                                if(item["forceBetaVersion"] != null)
                                                {
                                                    forceBetaVersion = item["forceBetaVersion"].ToString();
                                                }
                                                if (item["forceReleaseVersion"] != null)
                                                {
                                                    forceReleaseVersion = item["forceReleaseVersion"].ToString();
                                                }
                                                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[PreLoadAppsIdFromServer] appid=" + appid + " forceBetaVersion=" + forceBetaVersion + " forceReleaseVersion=" + forceReleaseVersion);

                                                // The forced version is the release one, except in
                                                // review builds. There the beta one is used when
                                                // there is no release value or when the beta is
                                                // numerically newer: beta "2.1" over release "2.0"
                                                // picks "2.1", while beta "1.9" keeps "2.0".
                                                string forceVer = forceReleaseVersion;
                                                if (isReviewVersion == true)
                                                {
                                                    //搶測版version
                                                    if (string.IsNullOrEmpty(forceBetaVersion) == false)
                                                    {
                                                        if (string.IsNullOrEmpty(forceReleaseVersion) == true)
                                                        {
                                                            forceVer = forceBetaVersion;
                                                        }
                                                        if (string.IsNullOrEmpty(forceReleaseVersion) == false && MainContent.CompareVersion2(forceBetaVersion, forceReleaseVersion) == true)
                                                        {
                                                            forceVer = forceBetaVersion;
                                                        }
                                                    }
                                                }

                                                // Each listed app's old forced entry is dropped
                                                // first, so an app in this list never keeps a stale
                                                // forced version.
                                                if(dict_force_update.ContainsKey(appid))
                                                {
                                                    dict_force_update.Remove(appid);
                                                }

                                                // An entry is set only for an installed app whose
                                                // known local version is older than the forced one
                                                // by CompareVersion2. Local "1.4" with forced "1.5"
                                                // stores "1.5", while local "1.5" stores nothing.
                                                // This runs before the status filter, so forced
                                                // updates are recorded whatever the status code.
                                                if (string.IsNullOrEmpty(forceVer) == false && appID_ver_map.ContainsKey(appid) && string.IsNullOrEmpty(appID_ver_map[appid]) == false && MainContent.CompareVersion2(forceVer, appID_ver_map[appid]) == true)
                                                {
                                                    dict_force_update[appid] = forceVer;
                                                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[PreLoadAppsIdFromServer] appid=" + appid + " version=" + appID_ver_map[appid] + " force_ver=" + forceVer + " --> 需要強制更新");
                                                }

                                                // Applies the same queue logic as
                                                // PreDetectAppUpdates, now over the fetched list,
                                                // and reads AutoUpdateApp again for every item. The
                                                // continue statements skip only the rest of the
                                                // current item.
                                                if (Func.GetAppCommonProperty("AutoUpdateApp", "0").ToString() == "1")
                                                {
                                                    JObject ver_info = null;
                                                    bool needPath = false;
                                                    if (isReviewVersion == true && item["review"] != null)
                                                    {
                                                        ver_info = item["review"] as JObject;
                                                        needPath = true;
                                                    }
                                                    if (ver_info == null && item["release"] != null)
                                                    {
                                                        ver_info = item["release"] as JObject;
                                                    }

                                                    if (ver_info != null)
                                                    {
                                                        if (ver_info["status_code"] != null)
                                                        {
                                                            status_code = ver_info["status_code"].ToString();
                                                        }

                                                        if (ver_info["force_update"] != null)
                                                        {
                                                            string force_update2 = ver_info["force_update"].ToString();
                                                        }

                                                        if (needPath == true)
                                                        {
                                                            if (status_code != "06" && status_code != "08" && status_code != "12")
                                                            {
                                                                continue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (status_code != "12")
                                                            {
                                                                continue;
                                                            }
                                                        }

                                                        if (ver_info["version"] != null)
                                                        {
                                                            newVer = ver_info["version"].ToString();
                                                        }

                                                        if (appID_ver_map.ContainsKey(appid) == true)
                                                        {
                                                            if (appID_ver_map[appid] == newVer)
                                                            {
                                                                if (update_queue.Contains(appid))
                                                                {
                                                                    update_queue.Remove(appid);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (update_queue.Contains(appid) == false)
                                                                {
                                                                    update_queue.Add(appid);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[PreLoadAppsIdFromServer] data is null");
                                    }
                                    resStream.Close();
                                }
                            }

                            // Reached only when no exception occurred during the request and
                            // response handling.
                            if (request != null)
                            {
                                request.Abort();
                                request = null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "[PreLoadAppsIdFromServer] " + ex.Message + Environment.NewLine + ex.StackTrace);

                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "do SwitchAppStoreServerUrl.....2");
                    // The first failure records the server index returned by the switch and
                    // retries. Later failures retry while the switch returns a different index, so
                    // retries end once the index comes back to the recorded one. The recorded
                    // index is not reset here, so it also bounds failures in later calls, and each
                    // retry starts a new thread.
                    int current_server_idx = SwitchAppStoreServerUrl();
                    if (PreLoadAppsIdFromServer_server_idx == -1)
                    {
                        PreLoadAppsIdFromServer_server_idx = current_server_idx;
                        PreLoadAppsIdFromServer();
                    }
                    else if (current_server_idx != PreLoadAppsIdFromServer_server_idx)
                    {
                        PreLoadAppsIdFromServer();
                    }
                }
            }));
            t1.SetApartmentState(ApartmentState.STA);
            t1.Start();
        }
        #endregion
    }
}
