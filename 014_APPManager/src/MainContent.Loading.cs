/*
 * Applies an app-list JSON string to the app manager's state. It stores and persists the string,
 * works out which apps need a forced update, keeps the FORCE value in each installed app's
 * AppInfo.xml in step with the list, and creates, updates or removes items in the AppList,
 * AppList2, AppList3, AppManagement and AppManagement2 panels. Two JSON shapes are handled. When
 * NewAppManager is "2" the data is an array of app objects. Otherwise it is an object of CATE,
 * DEL, HIDE and ADD arrays, which also drives remote removal of app folders, removal of desktop
 * shortcuts and controller downloads. Parsing and file work run on the calling thread, and most
 * panel changes are posted to the Dispatcher; per-app delegates are awaited through the shared
 * Done event, while the final reorder and pruning delegates are queued without waiting.
 * IsPathInsideFolder keeps folder and shortcut paths built from remote ids inside their base
 * folder.
 */
using I4Framework;
using I4Framework.Serializable;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using APPManager.Download;
using PopupKeyboard;
using WebModules;
using System.Windows.Controls.Primitives;
using System.Security.Policy;
using System.Diagnostics;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public 



partial class MainContent : UserControl
    {

        #region UpdateAppListFromJsonString

        /// <summary>
        /// Parses json_appIdList, not data itself. An unchanged or empty response therefore
        /// reprocesses the list stored by an earlier call. isCache only matters on the array path,
        /// where it skips reloading tags for apps already shown. appListUrl is only used to count
        /// empty responses per server. Every Done.WaitOne below blocks until the Dispatcher has run
        /// the posted delegate. The caller must therefore be a thread other than the one owning
        /// this control's Dispatcher, or the first wait never returns.
        /// </summary>
        private void UpdateAppListFromJsonString(string data, bool isCache, string appListUrl = "")
        {
            // Failures not caught by an inner try land in the catch at the end. That catch logs
            // them with the stored list and skips the finishing flags, the
            // LoadAppsIdFromServerFinished message and the UpdateAppList and UpdateControllerList
            // calls. A null data also ends up there, because data.Trim() throws.
            try
            {
                // New, non-blank text replaces the stored list. Identical text falls through to
                // the later checks, so nothing is stored again and the per-server error record is
                // kept.
                if (json_appIdList != data && data.Trim() != "")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, System.Windows.Application.Current,
                        new string[] { "[UpdateAppListFromJsonString] get app list data ok!!" });
                    // Stored before anything is parsed, so a list that later fails to parse stays
                    // stored and is parsed again on the next call.
                    json_appIdList = data;
                    Func.SetAppPermanentData("AppIdList", json_appIdList);
                    // list_applist_error_server holds the URLs that answered with blank data since
                    // the last good answer. Clearing it here means each server again gets one
                    // blank answer without a tray message.
                    list_applist_error_server.Clear();
                }
                else if (data.Trim() == "")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this,
                        new string[] { "[UpdateAppListFromJsonString] app list data is empty" });
                    // The first blank answer from a URL is only recorded. Any further blank answer
                    // from the same URL shows the tray message, because the URL stays in the list
                    // until a good answer clears it. For example, blank, blank, blank from the
                    // same server gives no message, then a message, then another message.
                    if (appListUrl != "")
                    {
                        if (list_applist_error_server.Contains(appListUrl))
                        {
                            ShowSystemTrayMessage(Common.login_window_title, Func.GetResource("APPM.k106", "App list error").ToString(), "", "", "");
                        }
                        else
                        {
                            list_applist_error_server.Add(appListUrl);
                        }
                    }
                }
                else if (data.Trim() == "[]")
                {
                    // 針對遠端設定格式空白，留下 log
                    Func.SystemLogger(Define.LogStatus.INFO, this,
                        new string[] { "[UpdateAppListFromJsonString] app list data = " + data });
                    json_appIdList = data;
                    Func.SetAppPermanentData("AppIdList", json_appIdList);
                    list_applist_error_server.Clear();
                }
                // Collects the ids that survive this pass. The pruning delegates at the end
                // capture this list and remove every item whose id is not in it. An app skipped or
                // missing from the data therefore disappears from the panels.
                List<string> add_appid = new List<string>();
                // Array format: each element is one app object carrying a nested release object
                // and, optionally, one under the "review" key.
                if (NewAppManager == "2")
                {
                    // DeserializeObject yields a JToken; the cast leaves null when the stored text
                    // is not a JSON array, for example an object, or nothing at all when no list
                    // has been stored yet.
                    JArray rootdict = JsonConvert.DeserializeObject(json_appIdList) as JArray;
                    if (rootdict == null)
                    {
                        // With no usable array, a substitute list is built from the installed app
                        // folders. The search is recursive, so every nested subfolder name is
                        // tried as an app id. A folder only becomes an entry when its AppInfo.xml
                        // yields a map with APPVER.
                        rootdict = new JArray();
                        foreach (string f in Directory.GetDirectories(Prop.AppRootPath + "AppFiles", "*", SearchOption.AllDirectories))
                        {
                            string appid = new DirectoryInfo(f).Name;
                            // Log folders sit among the app folders and are skipped by their
                            // "_Logs" suffix.
                            if (appid.EndsWith("_Logs"))
                                continue;
                            JObject jo_obj = new JObject();
                            jo_obj["appid"] = appid;
                            // Only APPVER is checked before APPNAME is read, so the map is
                            // expected to hold APPNAME whenever it holds APPVER.
                            Property<string, string> prop = AppInfo.GetAppInfoMap(f + "\\AppInfo.xml", this);
                            if (prop != null && prop.ContainsKey("APPVER"))
                            {
                                jo_obj["appname"] = prop["APPNAME"];
                                // Empty target_audience, force_update and category keep the entry
                                // in the same shape as server entries, whose fields the loop below
                                // reads without null checks.
                                jo_obj["target_audience"] = "";
                                jo_obj["force_update"] = "";
                                jo_obj["category"] = "";

                                JObject json_release = new JObject();
                                // "12" is the one status the non-"review" branch below accepts.
                                // Every entry built from a local folder therefore passes the
                                // filter and stays listed.
                                json_release["status_code"] = "12";
                                json_release["force_update"] = "";
                                json_release["version"] = prop["APPVER"];
                                json_release["description"] = prop["APPNAME"];
                                json_release["update_info"] = prop["APPNAME"];

                                jo_obj["release"] = json_release;

                                rootdict.Add(jo_obj);
                            }
                        }
                        // The rebuilt text always parses back as an array and differs from the
                        // stored text, which did not parse as one. The nested call stores and
                        // persists it and then takes the array branch, so the recursion is one
                        // level deep. An install with no qualifying folders produces "[]" and an
                        // empty list.
                        UpdateAppListFromJsonString(rootdict.ToString(Newtonsoft.Json.Formatting.None), false, appListUrl);
                        // The nested call has already run the finishing steps, so running them
                        // again here is avoided.
                        return;
                    }
                    else
                    {
                        // appid, appname, target_audience, force_update and category are read with
                        // ToString() and no null check. An element lacking one of them throws out
                        // of this loop into the outer catch, which ends processing of the whole
                        // list, not just that element.
                        foreach (JObject item in rootdict)
                        {
                            string appid = item["appid"].ToString();
                            string appname = item["appname"].ToString();
                            // A name held in dict_appName overrides the server's appname for
                            // display. The rest of the entry still comes from the server.
                            if (dict_appName.ContainsKey(appid))
                            {
                                appname = dict_appName[appid];
                            }
                            string target_audience = item["target_audience"].ToString();
                            string force_update = item["force_update"].ToString();
                            string category = item["category"].ToString();
                            string status_code = "0";
                            string version = "";
                            string description = "";
                            string updatedAt = "";
                            string update_info = "";

                            // Tags are optional. jarray_tag stays null when the key is missing or
                            // is not an array, and that null is passed on to StartLoadTag.
                            JArray jarray_tag = null;
                            if (item["tags"] != null)
                            {
                                jarray_tag = item["tags"] as JArray;
                            }

                            // 增加測試版指定
                            string forceBetaVersion = "";
                            string forceReleaseVersion = "";
                            if (item["forceBetaVersion"] != null)
                            {
                                forceBetaVersion = item["forceBetaVersion"].ToString();
                            }
                            if (item["forceReleaseVersion"] != null)
                            {
                                forceReleaseVersion = item["forceReleaseVersion"].ToString();
                            }


                            Func.SystemLogger(Define.LogStatus.INFO, System.Windows.Application.Current, new string[] { "[PreLoadAppsIdFromServer] appid=" + appid + " forceBetaVersion="+ forceBetaVersion+ " forceReleaseVersion="+ forceReleaseVersion });

                            // Picks the version that forces an update. Normally it is
                            // forceReleaseVersion. With isReviewVersion set and a beta pin
                            // present, the beta pin wins when there is no release pin or when
                            // CompareVersion2(beta, release) returns true. For example, beta "2.1"
                            // with release "" gives "2.1". Without isReviewVersion the beta pin is
                            // ignored entirely.
                            string forceupdateVersion = forceReleaseVersion;
                            if ((isReviewVersion)&&(!string.IsNullOrEmpty(forceBetaVersion)))
                            {
                                if (string.IsNullOrEmpty(forceReleaseVersion)) forceupdateVersion = forceBetaVersion;
                                if ((!string.IsNullOrEmpty(forceReleaseVersion)) && (CompareVersion2(forceBetaVersion, forceReleaseVersion)))
                                {
                                    forceupdateVersion = forceBetaVersion;
                                }
                            }


                            // Uses AppFilesPath, while the local scan above uses Prop.AppRootPath
                            // + "AppFiles". Both are expected to name the same folder.
                            string appInfoPath = AppFilesPath + appid + "\\AppInfo.xml";
                            // Removing first means an app stays in dict_force_update only when
                            // this pass flags it again. An app dropped from the list, or one that
                            // is no longer behind, loses its flag.
                            if (dict_force_update.ContainsKey(appid))
                            {
                                dict_force_update.Remove(appid);
                            }
                            // Only installed apps can be flagged, because a missing AppInfo.xml
                            // skips this block. With a readable APPVER, both versions must be
                            // non-empty and CompareVersion2(pin, installed) must return true. For
                            // example, pin "3.0" against installed "2.5" is flagged only if
                            // CompareVersion2("3.0", "2.5") is true.
                            if (File.Exists(appInfoPath))
                            {
                                Property<string, string> appInfoMap = AppInfo.GetAppInfoMap(appInfoPath, System.Windows.Application.Current);
                                if ((appInfoMap != null)&& appInfoMap.ContainsKey("APPVER"))
                                {
                                    if ((!string.IsNullOrEmpty(forceupdateVersion)) && (!string.IsNullOrEmpty(appInfoMap["APPVER"])))
                                    {
                                        if (CompareVersion2(forceupdateVersion, appInfoMap["APPVER"]))
                                        {
                                            dict_force_update[appid] = forceupdateVersion;
                                            Func.SystemLogger(Define.LogStatus.INFO, System.Windows.Application.Current, new string[] { "[UpdateAppListFromJsonString] appid=" + appid + " version=" + appInfoMap["APPVER"] + " force_ver=" + forceupdateVersion + " --> 需要強制更新" });
                                        }
                                    }
                                }
                                else
                                {
                                    dict_force_update[appid] = forceupdateVersion;
                                    Func.SystemLogger(Define.LogStatus.INFO, System.Windows.Application.Current, new string[] { "[UpdateAppListFromJsonString] appid=" + appid + " force_ver=" + forceupdateVersion + " --> 需要強制更新" });
                                }
                            }

                            // With isReviewVersion set and a "review" key present, reviewKey
                            // becomes true. If that value is not an object, the release object is
                            // used instead, but reviewKey stays true. The release object is then
                            // filtered with the wider set of status codes.
                            JObject jo_release = null;
                            bool reviewKey = false;
                            if ((isReviewVersion) && (item["review"] != null))
                            {
                                jo_release = item["review"] as JObject;
                                reviewKey = true;
                            }

                            if (jo_release == null)
                            {
                                if (item["release"] != null)
                                {
                                    jo_release = item["release"] as JObject;
                                }
                            }

                            // An element with neither object usable is not added to add_appid and
                            // gets no UI work, so the final pass removes its items.
                            if (jo_release != null)
                            {

                                // status_code keeps its default "0" when the object has none, and
                                // "0" passes neither filter below. A force_update inside the
                                // object replaces the element-level value.
                                if (jo_release["status_code"] != null)
                                {
                                    status_code = jo_release["status_code"].ToString();
                                }
                                if (jo_release["force_update"] != null)
                                {
                                    force_update = jo_release["force_update"].ToString();
                                }

                                // Under the "review" key the statuses "06", "08" and "12" are
                                // kept; otherwise only "12" is. Skipped apps never reach add_appid
                                // and are pruned later, although dict_force_update was already
                                // updated for them above.
                                if (reviewKey)
                                {
                                    if (!(status_code == "06" || status_code == "08" || status_code == "12"))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        add_appid.Add(appid);
                                    }
                                }
                                else
                                {
                                    if (status_code != "12")
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        add_appid.Add(appid);
                                    }
                                }


                                if (jo_release["version"] != null)
                                {
                                    version = jo_release["version"].ToString();
                                }
                                if (jo_release["description"] != null)
                                {
                                    description = jo_release["description"].ToString();
                                }
                                if (jo_release["updatedAt"] != null)
                                {
                                    updatedAt = jo_release["updatedAt"].ToString();
                                }
                                if (jo_release["update_info"] != null)
                                {
                                    update_info = jo_release["update_info"].ToString();
                                }

                                // appIsInstalled becomes true only when AppInfo.xml reads, and if
                                // needed rewrites, without an exception. A file that cannot be
                                // parsed is logged and the app is then treated as not installed
                                // when its items are built.
                                bool appIsInstalled = false;
                                if (File.Exists(appInfoPath))
                                {
                                    try
                                    {
                                        Property<string, string> appInfoMap = new Property<string, string>();

                                        XmlTextReader reader = new XmlTextReader(appInfoPath);
                                        // A null XmlResolver stops the reader from resolving DTDs
                                        // or other external references named in the file.
                                        reader.XmlResolver = null;
                                        appInfoMap.ReadXml(reader);
                                        reader.Close();

                                        // The file is rewritten only when FORCE is missing or
                                        // differs from the server's value, so unchanged apps are
                                        // not rewritten on every refresh. The write uses UTF-8
                                        // with indentation.
                                        if ((!appInfoMap.ContainsKey("FORCE")) || (appInfoMap["FORCE"] != force_update))
                                        {
                                            appInfoMap["FORCE"] = force_update;
                                            using (XmlTextWriter writer = new XmlTextWriter(appInfoPath, System.Text.UnicodeEncoding.UTF8))
                                            {
                                                writer.Formatting = System.Xml.Formatting.Indented;
                                                appInfoMap.WriteXml(writer);
                                                writer.Close();
                                            }
                                        }
                                        appIsInstalled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                }

                                // Done is reset before the delegate is posted and set in its
                                // finally block, and the loop waits on it below. Each app's UI
                                // update thus finishes before the next element is parsed, and the
                                // captured locals are never overwritten while a delegate still
                                // needs them.
                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        // have is set by a match in either the big list or the
                                        // AppManagement panel. is_check_version is set only by a
                                        // match in the big list, so CheckVersion runs only for
                                        // apps found there.
                                        bool have = false;
                                        bool is_check_version = false;
                                        AppListItemBig2 appListItemBig = null;
                                        foreach (AppListItemBig2 appListBig in list_appListItemBig2)
                                        {
                                            if ((appListBig != null) && (appListBig.appId == appid))
                                            {
                                                have = true;
                                                is_check_version = true;
                                                appListItemBig = appListBig;
                                                break;
                                            }
                                        }
                                        if (appListItemBig != null)
                                        {
                                            appListItemBig.forceUpdate = force_update;
                                        }

                                        AppListItemSmall appListItemSmall = null;
                                        // The foreach casts every child of
                                        // AppManagement.self.stackPanel to AppListItemSmall. Any
                                        // other child type throws InvalidCastException, which this
                                        // delegate's catch logs, ending this app's update.
                                        foreach (AppListItemSmall appListSmall in AppManagement.self.stackPanel.Children)
                                        {
                                            if (appListSmall.appId == appid)
                                            {
                                                have = true;
                                                appListItemSmall = appListSmall;
                                                break;
                                            }
                                        }
                                        if (appListItemSmall != null)
                                        {
                                            appListItemSmall.forceUpdate = force_update;
                                        }

                                        // An app not shown anywhere gets new items. add_appid
                                        // always holds appid at this point, because the filter
                                        // added it before this delegate was posted.
                                        if (!have)
                                        {
                                            if (add_appid.Contains(appid))
                                            {
                                                appListItemBig = new AppListItemBig2(appid, appname, version, status_code, category, force_update, target_audience);
                                                list_appListItemBig2.Add(appListItemBig);
                                                appListItemBig.appTag.appid = appid;
                                                appListItemBig.appTag.StartLoadTag(jarray_tag);
                                                // With no saved order, the item goes into AppList3
                                                // at once. With a saved order, the reorder delegate
                                                // at the end adds all big items in order instead.
                                                if (AppItemOrder.Count == 0)
                                                {
                                                    AppList3.self.AddAppListItem(appListItemBig);
                                                }
                                                // The small item is always kept in
                                                // list_appListItemSmall, but it is placed in the
                                                // AppManagement panel only when the app is
                                                // installed.
                                                appListItemSmall = new AppListItemSmall(appid, appname, version, status_code, category, force_update, description, updatedAt, update_info);

                                                list_appListItemSmall.Add(appListItemSmall);

                                                AppListItemSmall2 appListItemSmall2 = null;
                                                // MainWindowPostfix "4" also keeps AppListItemSmall2
                                                // items, and for installed apps adds the
                                                // AppManagement2 entry and a menu item.
                                                if (MainWindowPostfix == "4")
                                                {
                                                    appListItemSmall2 = new AppListItemSmall2(appid, appname, version, status_code, category, force_update, description, updatedAt, update_info);
                                                    list_appListItemSmall2.Add(appListItemSmall2);
                                                }

                                                if (appIsInstalled)
                                                {
                                                    AppManagement.self.AddItem(appListItemSmall);
                                                    if (MainWindowPostfix == "4")
                                                    {
                                                        AppManagement2.self.AddItem(appid);
                                                        AddAppMenuItem(appid, appname);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Updates an app already shown. On a cache load
                                            // (isCache true) its tags are left as they are, and
                                            // only a fresh server list reloads them.
                                            if (appListItemBig != null)
                                            {
                                                if (!isCache)
                                                {
                                                    appListItemBig.appTag.appid = appid;
                                                    appListItemBig.appTag.StartLoadTag(jarray_tag);
                                                }
                                                appListItemBig.appName = appname;
                                                appListItemBig.text.Text = appname;
                                                // This path never rebuilds hash_cate_des. The
                                                // category label is refreshed only when an earlier
                                                // object-format list left an entry for category plus
                                                // Prop.AppCulture; otherwise the old label stays.
                                                if (hash_cate_des.ContainsKey(category + Prop.AppCulture))
                                                {
                                                    appListItemBig.text_category.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                }
                                                appListItemBig.statusCode = status_code;
                                                appListItemBig.appNewVersion = version;
                                                appListItemBig.text_targetAudience.Text = target_audience;
                                            }

                                            if (appListItemSmall != null)
                                            {
                                                appListItemSmall.appName = appname;
                                                appListItemSmall.statusCode = status_code;
                                                appListItemSmall.appNewVersion = version;
                                                appListItemSmall.description = description;
                                                appListItemSmall.text.Text = appListItemSmall.appName;
                                                appListItemSmall.text_newVersion.Text = appListItemSmall.appNewVersion;
                                                // Keeps the text before the first space and turns
                                                // dashes into slashes, so a value shaped like
                                                // yyyy-MM-dd hh:mm shows as yyyy/MM/dd. Blank text
                                                // stays blank.
                                                appListItemSmall.text_updatedAt.Text = updatedAt.Split(' ')[0].Replace("-", "/");
                                                appListItemSmall.SetUpdateInfo(update_info, appListItemSmall.description);
                                                // CheckVersion gets the server version only when the
                                                // big list already held the app, as set above.
                                                if (is_check_version)
                                                {
                                                    appListItemSmall.CheckVersion(version);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, this,
                                            new string[] { "[UpdateAppListFromJsonString] 2 " +
                                            ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    finally
                                    {
                                        Done.Set();
                                    }
                                }));
                                // Blocks this thread until the delegate's finally has set Done, so
                                // elements are handled strictly one after another.
                                Done.WaitOne();
                            }
                        }
                    }
                }
                else
                {
                    // Object format: section names map to arrays. DEL and ADD are read with the
                    // indexer, so a list without either throws into the outer catch. CATE and HIDE
                    // are optional. Text that does not deserialize to such an object also ends in
                    // the outer catch.
                    Dictionary<string, JArray> rootdict = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(json_appIdList);

                    // Category labels are rebuilt from scratch on every object-format list, so
                    // categories dropped from CATE lose their labels.
                    if (hash_cate_des != null) hash_cate_des.Clear();
                    if (rootdict.ContainsKey("CATE"))
                    {
                        foreach (JToken item in rootdict["CATE"])
                        {
                            // Each CATE entry must be an object whose values convert to strings.
                            // CATE and DES are required keys, and DES must split into at least
                            // three parts on '|'. Anything less throws into the outer catch and
                            // ends the whole update.
                            Dictionary<string, string> dict = ((JObject)(object)item).Properties().ToDictionary(p => p.Name, p => ((string)p.Value));
                            string cate = dict["CATE"];
                            string[] desArray = dict["DES"].Split('|');
                            // 依據 Resource 檔案內指定之系統屬性取代顯示字串
                            string tmpret = Func.GetResource("AppCategory.k" + cate, "").ToString();
                            if (tmpret != "")
                            {
                                hash_cate_des[cate + "en-US"] = tmpret;
                                hash_cate_des[cate + "zh-CHT"] = tmpret;
                                hash_cate_des[cate + "zh-CHS"] = tmpret;
                            }
                            else
                            {
                                // DES holds the en-US, zh-CHT and zh-CHS texts in that order, and
                                // a blank Chinese part falls back to the English one. For example,
                                // "Tools|Tools-T|" gives "Tools" for en-US, "Tools-T" for zh-CHT
                                // and "Tools" for zh-CHS.
                                hash_cate_des[cate + "en-US"] = desArray[0];
                                hash_cate_des[cate + "zh-CHT"] = (desArray[1] == "") ? desArray[0] : desArray[1];
                                hash_cate_des[cate + "zh-CHS"] = (desArray[2] == "") ? desArray[0] : desArray[2];
                            }
                        }
                        // Only the NewAppManager "0" layout shows category headers that need
                        // relabelling, in both panels. The post is not awaited. A header whose
                        // cate plus culture has no entry throws KeyNotFoundException, which stops
                        // the rest of the relabelling.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {

                                if ((NewAppManager == "0") && (AppList.self != null))
                                {
                                    foreach (Object child in AppList.self.stackPanel1.Children)
                                    {
                                        AppListCategoryItem item = child as AppListCategoryItem;
                                        if (item != null)
                                        {
                                            item.text.Text = hash_cate_des[item.cate + Prop.AppCulture].ToString();
                                        }
                                    }
                                    foreach (Object child in AppList.self.stackPanel2.Children)
                                    {
                                        AppListCategoryItem item = child as AppListCategoryItem;
                                        if (item != null)
                                        {
                                            item.text.Text = hash_cate_des[item.cate + Prop.AppCulture].ToString();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));
                    }
                    // Each DEL entry has its own try, so a bad entry is logged and the next one is
                    // tried. The return inside is the exception, because it leaves the whole
                    // method.
                    foreach (JObject item in rootdict["DEL"])
                    {
                        try
                        {
                            Dictionary<string, string> dict = item.Properties().ToDictionary(p => p.Name, p => ((string)p.Value));
                            string appId = dict["ID"];
                            string appVer = dict["VER"];
                            // Only DELC "1" removes anything. Entries with another value are read
                            // but otherwise ignored.
                            if (dict["DELC"] == "1")
                            {
                                string folderPath = AppFilesPath + appId + "\\";
                                // appId comes from the server and is joined into a path. An id
                                // such as "..\\Other" resolves outside AppFilesPath, so it is
                                // logged and skipped before anything is read or deleted.
                                if (!IsPathInsideFolder(AppFilesPath, folderPath))
                                {
                                    Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "[UpdateAppListFromJsonString] invalid app id " + appId });
                                    continue;
                                }
                                Property<string, string> appInfoMap = AppInfo.GetAppInfoMap(folderPath + "AppInfo.xml", this);
                                if (appInfoMap != null)
                                {
                                    // exeName is built from APPDIR and APPEXE and passed to
                                    // ProcessRunning below.
                                    string exeName = folderPath + appInfoMap["APPDIR"] + "\\" + appInfoMap["APPEXE"];

                                    // A ZIPENCODE value in AppInfo.xml takes precedence over the
                                    // AppBinaryEncoding property, whose default is "UTF-8".
                                    string encoding = appInfoMap.ContainsKey("ZIPENCODE") ? appInfoMap["ZIPENCODE"] : Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString();
                                    // Inserts the missing dash into UTF names, so "utf8" becomes
                                    // "UTF-8", while "UTF-16" is left as it is.
                                    if (encoding.ToUpper().StartsWith("UTF") && encoding.IndexOf("-") < 0)
                                    {
                                        encoding = encoding.ToUpper().Replace("UTF", "UTF-");
                                    }
                                    // A name GetEncoding does not know throws here, and the
                                    // entry's catch logs it. That app's folder is then left in
                                    // place.
                                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding(encoding);

                                    string appname = appInfoMap["APPNAME"];
                                    if (dict_appName.ContainsKey(appId))
                                    {
                                        appname = dict_appName[appId];
                                    }

                                    // When ProcessRunning returns true the method returns
                                    // immediately. The remaining DEL entries, HIDE, ADD, the
                                    // pruning passes and the finishing message are all skipped for
                                    // this call.
                                    if (ProcessRunning(exeName, appId, appname, true, true, 1))
                                    {
                                        return;
                                    }
                                    // A failure while writing the registry value is only logged,
                                    // and the folder is still removed.
                                    try
                                    {
                                        Func.WriteRegistry(appInfoMap["UID"], "temp");
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "[UpdateAppListFromJsonString] 2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "App下架，並且設定強制移除App " + appId });
                                    // The folder is deleted only after ProcessRunning returned
                                    // false and the registry step has run.
                                    if (Directory.Exists(folderPath))
                                    {
                                        DeleteDirectory(folderPath, this);
                                    }

                                    // Matching items are collected first and removed in a second
                                    // loop. Removing from Children while enumerating it would
                                    // throw InvalidOperationException.
                                    if ((NewAppManager == "2") || (MainWindowPostfix == "4"))
                                    {
                                        List<AppListItemSmall> appList = new List<AppListItemSmall>();
                                        foreach (Object child in AppManagement.self.stackPanel.Children)
                                        {
                                            AppListItemSmall appItem = child as AppListItemSmall;
                                            if ((appItem != null) && (appItem.appId == appId))
                                            {
                                                appList.Add(appItem);
                                            }
                                        }
                                        foreach (AppListItemSmall appItem in appList)
                                        {
                                            AppManagement.self.stackPanel.Children.Remove(appItem);
                                        }
                                        // MainWindowPostfix "4" keeps a second management panel,
                                        // which needs the same removal.
                                        if (MainWindowPostfix == "4")
                                        {
                                            List<AppListItemSmall2> appList2 = new List<AppListItemSmall2>();
                                            foreach (Object child in AppManagement2.self.stackPanel.Children)
                                            {
                                                AppListItemSmall2 appItem = child as AppListItemSmall2;
                                                if ((appItem != null) && (appItem.appId == appId))
                                                {
                                                    appList2.Add(appItem);
                                                }
                                            }
                                            foreach (AppListItemSmall2 appItem in appList2)
                                            {
                                                AppManagement2.self.stackPanel.Children.Remove(appItem);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The NewAppManager "0" layout only removes the item from
                                        // stackPanel1.
                                        List<AppListItem> appList = new List<AppListItem>();
                                        foreach (Object child in AppList.self.stackPanel1.Children)
                                        {
                                            AppListItem appItem = child as AppListItem;
                                            if ((appItem != null) && (appItem.appId == appId))
                                            {
                                                appList.Add(appItem);
                                            }
                                        }
                                        foreach (AppListItem appItem in appList)
                                        {
                                            AppList.self.stackPanel1.Children.Remove(appItem);
                                        }
                                    }

                                    // Each completed removal is logged with the user, app id,
                                    // version, regions and the action "REMOTE DEL".
                                    LogMemberAction log = new LogMemberAction();
                                    log.LogAction(login_id, appId, appVer, AppRegions, "REMOTE DEL");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "[UpdateAppListFromJsonString] 3 " + ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }

                    // 處理桌面捷徑隱藏
                    if (rootdict.ContainsKey("HIDE"))
                    {
                        // Each HIDE entry names a desktop shortcut to delete, for example NAME
                        // "Tool" becomes Desktop\Tool.lnk. Entries without NAME are ignored. A bad
                        // entry is logged and the next one is tried.
                        foreach (JObject item in rootdict["HIDE"])
                        {
                            try
                            {
                                Dictionary<string, string> dict = item.Properties().ToDictionary(p => p.Name, p => ((string)p.Value));
                                if (dict.ContainsKey("NAME"))
                                {
                                    string desktopPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop).ToString();
                                    string lnkPath = desktopPath + "\\" + dict["NAME"] + ".lnk";
                                    // Names containing ".." that would leave the desktop folder
                                    // are rejected by the path check. A shortcut that does not
                                    // exist is simply skipped.
                                    if (IsPathInsideFolder(desktopPath, lnkPath) && File.Exists(lnkPath))
                                    {
                                        File.Delete(lnkPath);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }
                    }

                    // 最後處理 顯示及強制更新
                    list_controller.Clear();

                    // ID, NAME, VER, CATE, TIME and STATUS are read with the indexer. A missing
                    // key throws into this entry's catch and the entry is skipped. FORCE is
                    // optional and defaults to "0".
                    foreach (JObject item in rootdict["ADD"])
                    {
                        try
                        {
                            Dictionary<string, string> dict = item.Properties().ToDictionary(p => p.Name, p => ((string)p.Value));
                            // The id is added before the other keys are read. An entry that fails
                            // later still counts as listed, so its existing items survive the
                            // pruning pass.
                            add_appid.Add(dict["ID"]);
                            string appid = dict["ID"];
                            string appname = dict["NAME"];
                            if (dict_appName.ContainsKey(appid))
                            {
                                appname = dict_appName[appid];
                            }
                            string appversion = dict["VER"];
                            string category = dict["CATE"];
                            string time = dict["TIME"];
                            string status = dict["STATUS"];
                            string force_update = dict.ContainsKey("FORCE") ? dict["FORCE"] : "0";

                            // Controller 附件判斷 cate = -1 -> 附件
                            if (int.Parse(category) < 0)
                            {
                                // Same handshake as the app path. The wait for both branches
                                // follows them, after the if/else.
                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        this.list_controller.Add(appid);
                                        // The hash entry is written and read back at once, so
                                        // controllerVersion always equals this entry's VER.
                                        this.hash_controllerVersion[appid] = appversion;

                                        bool needUpdate = false;
                                        bool CheckVersion = true;

                                        string controllerVersion = this.hash_controllerVersion[appid].ToString();
                                        string localVersion = "";
                                        string controllerFolderPath = controllerPath + appid + "\\";

                                        // A controller with no local folder is downloaded with
                                        // CheckVersion true.
                                        if (!Directory.Exists(controllerFolderPath))
                                        {
                                            needUpdate = true;
                                            CheckVersion = true;
                                        }
                                        else
                                        {
                                            // localVersion stays blank when SettingInfo.xml does
                                            // not yield a map. It is then compared against the
                                            // server version as an empty string.
                                            Property<string, string> appInfoMap2 = AppInfo.GetAppInfoMap(controllerFolderPath + "SettingInfo.xml", this, false);
                                            if (appInfoMap2 != null)
                                            {
                                                localVersion = appInfoMap2["VERSION"];
                                            }

                                            // An existing controller is downloaded again only when
                                            // CompareVersion(server, local) returns true, and that
                                            // download runs with CheckVersion false.
                                            if (CompareVersion(controllerVersion, localVersion))
                                            {
                                                needUpdate = true;
                                                CheckVersion = false;
                                            }
                                        }

                                        if (needUpdate)
                                        {
                                            APPManager.Download.DownloadingApp downloadWindow = new APPManager.Download.DownloadingApp(appid, appname, localVersion, null, time, status, category, false, CheckVersion);
                                            // The window gets the main window as owner unless
                                            // DoNotShowMainWindow is "1".
                                            if (DoNotShowMainWindow != "1")
                                            {
                                                downloadWindow.Owner = System.Windows.Application.Current.MainWindow;
                                            }
                                            // The failure, download-completed and installed
                                            // handlers are attached before StartDownload, so no
                                            // event can fire before a handler is attached.
                                            downloadWindow.OnFailedEvent += new APPManager.Download.DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                                            downloadWindow.OnDownloadCompletedEvent += new APPManager.Download.DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                                            downloadWindow.OnInstalledCompletedEvent += new APPManager.Download.DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                                            downloadWindow.StartDownload();
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "[UpdateAppListFromJsonString] 4 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    finally
                                    {
                                        Done.Set();
                                    }
                                }));
                            }
                            else // 一般 App 處理 桌面捷徑及AppManacher 列表
                            {
                                // Same FORCE sync as on the array path: AppInfo.xml is rewritten
                                // only when its FORCE differs, and appIsInstalled depends on
                                // reading the file without an exception.
                                string appInfoPath = AppFilesPath + appid + "\\AppInfo.xml";
                                bool appIsInstalled = false;
                                if (File.Exists(appInfoPath))
                                {
                                    try
                                    {
                                        Property<string, string> appInfoMap = new Property<string, string>();

                                        XmlTextReader reader = new XmlTextReader(appInfoPath);
                                        reader.XmlResolver = null;
                                        appInfoMap.ReadXml(reader);
                                        reader.Close();

                                        if ((!appInfoMap.ContainsKey("FORCE")) || (appInfoMap["FORCE"] != force_update))
                                        {
                                            appInfoMap["FORCE"] = force_update;
                                            using (XmlTextWriter writer = new XmlTextWriter(appInfoPath, System.Text.UnicodeEncoding.UTF8))
                                            {
                                                writer.Formatting = System.Xml.Formatting.Indented;
                                                appInfoMap.WriteXml(writer);
                                                writer.Close();
                                            }
                                        }
                                        appIsInstalled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                }


                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        // Ensures both AppList panels have a header for this
                                        // category: stackPanel1 receives installed apps and
                                        // stackPanel2 the rest. New headers stay collapsed when
                                        // AppCategoryOrder is blank. A category missing from
                                        // hash_cate_des throws here and skips this app's update.
                                        if (AppList.self != null)
                                        {
                                            bool have = false;
                                            bool haveDown = false;
                                            foreach (Object child in AppList.self.stackPanel1.Children)
                                            {
                                                AppListCategoryItem item2 = child as AppListCategoryItem;
                                                if ((item2 != null) && (item2.cate == category))
                                                {
                                                    have = true;
                                                    break;
                                                }
                                            }

                                            foreach (Object child in AppList.self.stackPanel2.Children)
                                            {
                                                AppListCategoryItem item2 = child as AppListCategoryItem;
                                                if ((item2 != null) && (item2.cate == category))
                                                {
                                                    haveDown = true;
                                                    break;
                                                }
                                            }

                                            if (!have)
                                            {
                                                AppListCategoryItem item2 = new AppListCategoryItem();
                                                item2.cate = category;
                                                item2.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                if (AppCategoryOrder == "")
                                                {
                                                    item2.Visibility = Visibility.Collapsed;
                                                }
                                                AppList.self.stackPanel1.Children.Add(item2);
                                            }

                                            if (!haveDown)
                                            {
                                                AppListCategoryItem item2 = new AppListCategoryItem();
                                                item2.cate = category;
                                                item2.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                if (AppCategoryOrder == "")
                                                {
                                                    item2.Visibility = Visibility.Collapsed;
                                                }
                                                AppList.self.stackPanel2.Children.Add(item2);
                                            }
                                        }

                                        // The following searches decide between creating items
                                        // (have2 false) and updating them. Only matches in the big
                                        // lists and in stackPanel1 set is_check_version.
                                        bool have2 = false;
                                        bool is_check_version = false;
                                        AppListItem appListItem = null;
                                        AppListItemBig appListItemBig = null;
                                        AppListItemBig2 appListItemBig2 = null;
                                        AppListItemSmall appListItemSmall = null;
                                        AppListItemSmall2 appListItemSmall2 = null;


                                        // NewAppManager "1" looks in list_appListItemBig and
                                        // list_appListItemSmall rather than in the panels.
                                        if (NewAppManager == "1")
                                        {
                                            foreach (AppListItemBig appListBig in list_appListItemBig)
                                            {
                                                if ((appListBig != null) && (appListBig.appId == dict["ID"]))
                                                {
                                                    have2 = true;
                                                    is_check_version = true;
                                                    appListItemBig = appListBig;
                                                    break;
                                                }
                                            }
                                            if (appListItemBig != null)
                                            {
                                                appListItemBig.forceUpdate = force_update;
                                            }

                                            foreach (AppListItemSmall appListSmall in list_appListItemSmall)
                                            {
                                                AppListItemSmall appList = appListSmall;
                                                if (appList.appId == dict["ID"])
                                                {
                                                    have2 = true;
                                                    appListItemSmall = appList;
                                                    break;
                                                }
                                            }
                                            // 與大型 App 清單比較 採用 appId 比較方式
                                            if (appListItemSmall != null)
                                            {
                                                appListItemSmall.forceUpdate = force_update;
                                            }

                                        }
                                        else if ((NewAppManager == "2") || (MainWindowPostfix == "4"))
                                        {
                                            foreach (AppListItemBig2 appListBig in list_appListItemBig2)
                                            {
                                                if ((appListBig != null) && (appListBig.appId == dict["ID"]))
                                                {
                                                    have2 = true;
                                                    is_check_version = true;
                                                    appListItemBig2 = appListBig;
                                                    break;
                                                }
                                            }
                                            if (appListItemBig2 != null)
                                            {
                                                appListItemBig2.forceUpdate = force_update;
                                            }

                                            // As on the array path, every child of this panel must
                                            // be an AppListItemSmall, or the cast throws into this
                                            // delegate's catch.
                                            foreach (AppListItemSmall appListSmall in AppManagement.self.stackPanel.Children)
                                            {
                                                if (appListSmall.appId == dict["ID"])
                                                {
                                                    have2 = true;
                                                    appListItemSmall = appListSmall;
                                                    break;
                                                }
                                            }
                                            // 與大型 App 清單比較 採用 appId 比較方式
                                            if (appListItemSmall != null)
                                            {
                                                appListItemSmall.forceUpdate = force_update;
                                            }
                                            if (MainWindowPostfix == "4")
                                            {
                                                foreach (AppListItemSmall2 appListSmall in AppManagement2.self.stackPanel.Children)
                                                {
                                                    if (appListSmall.appId == dict["ID"])
                                                    {
                                                        have2 = true;
                                                        appListItemSmall2 = appListSmall;
                                                        break;
                                                    }
                                                }
                                                if (appListItemSmall2 != null)
                                                {
                                                    appListItemSmall2.forceUpdate = force_update;
                                                }
                                            }
                                        }

                                        // The AppList panels are searched in every mode whenever
                                        // AppList.self exists, so a match there also counts as
                                        // already shown.
                                        if (AppList.self != null)
                                        {
                                            foreach (Object child in AppList.self.stackPanel1.Children)
                                            {
                                                AppListItem appList = child as AppListItem;
                                                if ((appList != null) && (appList.appId == dict["ID"]))
                                                {
                                                    have2 = true;
                                                    is_check_version = true;
                                                    appListItem = appList;
                                                    break;
                                                }
                                            }

                                            foreach (Object child in AppList.self.stackPanel2.Children)
                                            {
                                                AppListItem appList = child as AppListItem;
                                                if ((appList != null) && (appList.appId == dict["ID"]))
                                                {
                                                    have2 = true;
                                                    appListItem = appList;
                                                    break;
                                                }
                                            }

                                            if (appListItem != null)
                                            {
                                                appListItem.forceUpdate = force_update;
                                            }

                                            if (MainWindowPostfix == "4")
                                            {
                                                foreach (AppListItemSmall2 appListSmall in AppManagement2.self.stackPanel.Children)
                                                {
                                                    if (appListSmall.appId == dict["ID"])
                                                    {
                                                        have2 = true;
                                                        appListItemSmall2 = appListSmall;
                                                        break;
                                                    }
                                                }
                                                // 與大型 App 清單比較 採用 appId 比較方式
                                                if (appListItemSmall2 != null)
                                                {
                                                    appListItemSmall2.forceUpdate = force_update;
                                                }
                                            }
                                        }

                                        // STATUS is always present here, since reading it above
                                        // would otherwise have thrown, so the "12" default is not
                                        // used on this path.
                                        if (!have2)
                                        {
                                            string status_code = "12";
                                            if (dict.ContainsKey("STATUS"))
                                            {
                                                status_code = dict["STATUS"];
                                            }
                                            // In NewAppManager "1" the big item is made only for
                                            // installed apps, while the small item always goes
                                            // into the AppManagement panel.
                                            if (NewAppManager == "1")
                                            {
                                                if (appIsInstalled)
                                                {
                                                    // Items are built from the raw NAME. Only the menu
                                                    // item uses the name as overridden from
                                                    // dict_appName.
                                                    appListItemBig = new AppListItemBig(dict["ID"], dict["NAME"], dict["VER"], status_code, dict["CATE"], force_update);
                                                    list_appListItemBig.Add(appListItemBig);
                                                    if (AppItemOrder.Count == 0)
                                                    {
                                                        AppList2.self.AddAppListItem(appListItemBig);
                                                    }
                                                }


                                                appListItemSmall = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], status_code, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", time, "");

                                                list_appListItemSmall.Add(appListItemSmall);
                                                AppManagement.self.AddItem(appListItemSmall);
                                                if (MainWindowPostfix == "4")
                                                {
                                                    appListItemSmall2 = new AppListItemSmall2(dict["ID"], dict["NAME"], dict["VER"], status_code, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", time, "");
                                                    list_appListItemSmall2.Add(appListItemSmall2);
                                                    AppManagement2.self.AddItem(appid);
                                                    AddAppMenuItem(appid, appname);
                                                }
                                            }
                                            else if ((NewAppManager == "2") || (MainWindowPostfix == "4"))
                                            {

                                                // Here every listed app gets a big item, but only
                                                // installed apps go into the AppManagement panel and
                                                // the AppManagement2 menu.
                                                appListItemBig2 = new AppListItemBig2(dict["ID"], dict["NAME"], dict["VER"], status_code, dict["CATE"], force_update, "");
                                                list_appListItemBig2.Add(appListItemBig2);

                                                // As on the array path, a saved order defers adding
                                                // to AppList3 until the reorder pass, and AppList3
                                                // is checked for null first.
                                                if ((AppItemOrder.Count == 0) && (AppList3.self != null))
                                                {
                                                    AppList3.self.AddAppListItem(appListItemBig2);
                                                }

                                                appListItemSmall = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], status_code, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", "", "");
                                                list_appListItemSmall.Add(appListItemSmall);
                                                if (MainWindowPostfix == "4")
                                                {
                                                    appListItemSmall2 = new AppListItemSmall2(dict["ID"], dict["NAME"], dict["VER"], status_code, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", "", "");
                                                    list_appListItemSmall2.Add(appListItemSmall2);
                                                }
                                                if (appIsInstalled)
                                                {
                                                    AppManagement.self.AddItem(appListItemSmall);
                                                    if (MainWindowPostfix == "4")
                                                    {
                                                        AppManagement2.self.AddItem(appid);
                                                        AddAppMenuItem(appid, appname);
                                                    }
                                                }
                                            }

                                            // For AppList, statuses "06" and "08" get
                                            // ItemHighLightBorderStyle2 and all others
                                            // ItemHighLightBorderStyle1.
                                            if (AppList.self != null)
                                            {
                                                appListItem = new AppListItem(dict["ID"], dict["NAME"], dict["VER"], status_code, dict["CATE"], force_update);
                                                if (AppCategoryOrder == "")
                                                {
                                                    appListItem.rect.Visibility = Visibility.Collapsed;
                                                }
                                                if ((status_code == "06") || (status_code == "08"))
                                                {
                                                    appListItem.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle2") as Style;
                                                }
                                                else
                                                {
                                                    appListItem.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle1") as Style;
                                                }

                                                // The item is inserted just after its category
                                                // header, and the header is shown only when
                                                // AppCategoryOrder is set. If no header with this
                                                // cate exists, the item is never inserted.
                                                if (appIsInstalled)
                                                {
                                                    foreach (Object child in AppList.self.stackPanel1.Children)
                                                    {
                                                        AppListCategoryItem categoryItem = child as AppListCategoryItem;
                                                        if ((categoryItem != null) && (categoryItem.cate == category))
                                                        {
                                                            if (AppCategoryOrder != "")
                                                            {
                                                                categoryItem.Visibility = Visibility.Visible;
                                                            }
                                                            AppList.self.stackPanel1.Children.Insert(AppList.self.stackPanel1.Children.IndexOf(categoryItem) + 1, appListItem);
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (Object child in AppList.self.stackPanel2.Children)
                                                    {
                                                        AppListCategoryItem categoryItem = child as AppListCategoryItem;
                                                        if ((categoryItem != null) && (categoryItem.cate == category))
                                                        {
                                                            if (AppCategoryOrder != "")
                                                            {
                                                                categoryItem.Visibility = Visibility.Visible;
                                                            }
                                                            AppList.self.stackPanel2.Children.Insert(AppList.self.stackPanel2.Children.IndexOf(categoryItem) + 1, appListItem);
                                                            break;
                                                        }
                                                    }

                                                    // image_beta is set only for apps that are not
                                                    // installed. Installed items keep the visibility
                                                    // they were created with.
                                                    if ((status_code == "06") || (status_code == "08"))
                                                    {
                                                        appListItem.image_beta.Visibility = Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        appListItem.image_beta.Visibility = Visibility.Collapsed;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Updates the items found above. In NewAppManager "1"
                                            // the small item is updated together with the big one
                                            // and is expected to exist whenever the big one does.
                                            if (NewAppManager == "1")
                                            {
                                                if (appListItemBig != null)
                                                {
                                                    appListItemBig.appName = dict["NAME"];
                                                    appListItemBig.text.Text = dict["NAME"];
                                                    string status_code = "12";
                                                    if (dict.ContainsKey("STATUS"))
                                                    {
                                                        status_code = dict["STATUS"];
                                                    }
                                                    appListItemBig.statusCode = status_code;
                                                    appListItemBig.appNewVersion = dict["VER"];

                                                    appListItemSmall.appName = dict["NAME"];
                                                    appListItemSmall.statusCode = status_code;
                                                    appListItemSmall.appNewVersion = dict["VER"];
                                                    appListItemSmall.description = dict.ContainsKey("DES") ? dict["DES"] : "";
                                                    appListItemSmall.text.Text = appListItemSmall.appName;
                                                    appListItemSmall.text_newVersion.Text = appListItemSmall.appNewVersion;
                                                    // Same date trimming as on the array path: the text
                                                    // before the first space, with dashes turned into
                                                    // slashes.
                                                    appListItemSmall.text_updatedAt.Text = time.Split(' ')[0].Replace("-", "/");
                                                    appListItemSmall.SetUpdateInfo("", appListItemSmall.description);
                                                    if (is_check_version)
                                                    {
                                                        appListItemSmall.CheckVersion(dict["VER"]);
                                                    }
                                                }
                                            }
                                            else if ((NewAppManager == "2") || (MainWindowPostfix == "4"))
                                            {
                                                if (appListItemBig2 != null)
                                                {
                                                    appListItemBig2.appName = dict["NAME"];
                                                    appListItemBig2.text.Text = dict["NAME"];
                                                    // Unlike the array path, the category label is read
                                                    // with the indexer, so a category without an entry
                                                    // throws into this delegate's catch.
                                                    appListItemBig2.text_category.Text = hash_cate_des[dict["CATE"] + Prop.AppCulture].ToString();
                                                    string status_code = "12";
                                                    if (dict.ContainsKey("STATUS"))
                                                    {
                                                        status_code = dict["STATUS"];
                                                    }
                                                    appListItemBig2.statusCode = status_code;
                                                    appListItemBig2.appNewVersion = dict["VER"];

                                                    if (appListItemSmall != null)
                                                    {
                                                        appListItemSmall.appName = dict["NAME"];
                                                        appListItemSmall.statusCode = status_code;
                                                        appListItemSmall.appNewVersion = dict["VER"];
                                                        appListItemSmall.description = dict.ContainsKey("DES") ? dict["DES"] : "";
                                                        appListItemSmall.text.Text = appListItemSmall.appName;
                                                        appListItemSmall.text_newVersion.Text = appListItemSmall.appNewVersion;
                                                        appListItemSmall.text_updatedAt.Text = time.Split(' ')[0].Replace("-", "/");
                                                        appListItemSmall.SetUpdateInfo("", appListItemSmall.description);
                                                        if (is_check_version)
                                                        {
                                                            appListItemSmall.CheckVersion(dict["VER"]);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // The NewAppManager "0" layout only updates the
                                                // AppList item, restyling its border and beta image
                                                // from the current status.
                                                string status_code = "12";
                                                if (dict.ContainsKey("STATUS"))
                                                {
                                                    status_code = dict["STATUS"];
                                                }
                                                if (appListItem != null)
                                                {
                                                    appListItem.appName = dict["NAME"];
                                                    appListItem.text.Text = dict["NAME"];
                                                    appListItem.statusCode = status_code;
                                                    appListItem.appNewVersion = dict["VER"];
                                                    if ((status_code == "06") || (status_code == "08"))
                                                    {
                                                        appListItem.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle2") as Style;
                                                        appListItem.image_beta.Visibility = Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        appListItem.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle1") as Style;
                                                        appListItem.image_beta.Visibility = Visibility.Collapsed;
                                                    }
                                                    if (is_check_version)
                                                    {
                                                        appListItem.CheckVersion(dict["VER"]);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    finally
                                    {
                                        Done.Set();
                                    }
                                }));
                            }
                            // Waits for whichever delegate this entry posted. An entry that threw
                            // before posting skips the wait through its catch.
                            Done.WaitOne();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }

                // Posted without waiting. Normal-priority Dispatcher items run in posting order,
                // so this reorder follows every per-app delegate posted above.
                if (NewAppManager == "1")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // Builds the saved order: ids in AppItemOrder are placed by insertion
                            // in that order, and the rest follow in their existing order. For
                            // example, with order ["B","A"] and items A, C, B: A starts the list,
                            // C goes to the tail, B is inserted before A, giving B, A, C.
                            if (AppItemOrder.Count > 0)
                            {
                                List<AppListItemBig> list_appListItemBig_tmp = new List<AppListItemBig>();
                                List<AppListItemBig> list_appListItemBig_tmp2 = new List<AppListItemBig>();
                                // 先放置設定檔內指定的App 依照指定先後次序置入
                                foreach (AppListItemBig appItem in list_appListItemBig)
                                {
                                    if (AppItemOrder.IndexOf(appItem.appId) >= 0)
                                    {
                                        if (list_appListItemBig_tmp.Count > 0)
                                        {
                                            // 先判斷 目前清單內所有 AppListItemBig 的 appId 索引
                                            // 然後找到下一個比 appListItemBig.appId 索引大數字的那個 AppListItemBig
                                            // 插入在前面 這樣就會依照設定的指定先後次序置入
                                            // 若是找到最後結束迴圈都沒有適合的則是放置在 List 的最後位置
                                            bool insertAppItem = false;
                                            // Inserts before the first placed item whose
                                            // configured index is larger. If none is larger the
                                            // item is appended, so items placed earlier keep their
                                            // relative order.
                                            foreach (AppListItemBig appItem2 in list_appListItemBig_tmp)
                                            {
                                                int appIdIndex = AppItemOrder.IndexOf(appItem.appId);
                                                int appIdIndex2 = AppItemOrder.IndexOf(appItem2.appId);
                                                if (appIdIndex < appIdIndex2)
                                                {
                                                    list_appListItemBig_tmp.Insert(list_appListItemBig_tmp.IndexOf(appItem2), appItem);
                                                    insertAppItem = true;
                                                    break;
                                                }
                                            }
                                            if (!insertAppItem)
                                            {
                                                list_appListItemBig_tmp.Add(appItem);
                                            }
                                        }
                                        else
                                        {
                                            list_appListItemBig_tmp.Add(appItem);
                                        }
                                    }
                                    else
                                    {
                                        list_appListItemBig_tmp2.Add(appItem);
                                    }
                                }
                                list_appListItemBig_tmp.AddRange(list_appListItemBig_tmp2);
                                // The field now refers to the ordered list, which AppList2 then
                                // receives in that order. With no saved order nothing is re-added,
                                // but SaveAppItemOrder still runs.
                                list_appListItemBig = list_appListItemBig_tmp;
                                foreach (AppListItemBig appItem in list_appListItemBig)
                                {
                                    AppList2.self.AddAppListItem(appItem);
                                }
                            }

                            SaveAppItemOrder();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                else if ((NewAppManager == "2") || (MainWindowPostfix == "4"))
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            if (AppItemOrder.Count > 0)
                            {
                                List<AppListItemBig2> list_appListItemBig_tmp = new List<AppListItemBig2>();
                                List<AppListItemBig2> list_appListItemBig_tmp2 = new List<AppListItemBig2>();
                                // 先放置設定檔內指定的App 依照指定先後次序置入
                                foreach (AppListItemBig2 appItem in list_appListItemBig2)
                                {
                                    if (AppItemOrder.IndexOf(appItem.appId) >= 0)
                                    {
                                        if (list_appListItemBig_tmp.Count > 0)
                                        {
                                            // 先判斷 目前清單內所有 AppListItemBig 的 appId 索引
                                            // 然後找到下一個比 appListItemBig.appId 索引大數字的那個 AppListItemBig
                                            // 插入在前面 這樣就會依照設定的指定先後次序置入
                                            // 若是找到最後結束迴圈都沒有適合的則是放置在 List 的最後位置
                                            bool insertAppItem = false;
                                            foreach (AppListItemBig2 appItem2 in list_appListItemBig_tmp)
                                            {
                                                int appIdIndex = AppItemOrder.IndexOf(appItem.appId);
                                                int appIdIndex2 = AppItemOrder.IndexOf(appItem2.appId);
                                                if (appIdIndex < appIdIndex2)
                                                {
                                                    list_appListItemBig_tmp.Insert(list_appListItemBig_tmp.IndexOf(appItem2), appItem);
                                                    insertAppItem = true;
                                                    break;
                                                }
                                            }
                                            if (!insertAppItem)
                                            {
                                                list_appListItemBig_tmp.Add(appItem);
                                            }
                                        }
                                        else
                                        {
                                            list_appListItemBig_tmp.Add(appItem);
                                        }
                                    }
                                    else
                                    {
                                        list_appListItemBig_tmp2.Add(appItem);
                                    }
                                }
                                list_appListItemBig_tmp.AddRange(list_appListItemBig_tmp2);
                                // Same ordering as above, applied to list_appListItemBig2.
                                // AppList3 gets the items only when it exists.
                                list_appListItemBig2 = list_appListItemBig_tmp;
                                if (AppList3.self != null)
                                    foreach (AppListItemBig2 appItem in list_appListItemBig2)
                                    {
                                        AppList3.self.AddAppListItem(appItem);
                                    }
                            }

                            SaveAppItemOrder();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }

                // Pruning runs after the reorder in posting order. Items whose id is not in
                // add_appid are removed, which drops every app the new list no longer accepts.
                if (NewAppManager == "1")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // Iterates a copy of the list, so the loop is unaffected if
                            // RemoveAppListItem changes list_appListItemBig or the panel.
                            foreach (AppListItemBig appItem in list_appListItemBig.Cast<AppListItemBig>().ToList())
                            {
                                if (!add_appid.Contains(appItem.appId))
                                {
                                    AppList2.self.RemoveAppListItem(appItem.appId);
                                }
                            }
                            // A management item whose btn_cancel is visible is kept even when its
                            // app is no longer listed. The copied child list lets RemoveItem
                            // change the panel during the loop.
                            foreach (AppListItemSmall appItem in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                            {
                                if ((!add_appid.Contains(appItem.appId)) && (appItem.btn_cancel.Visibility != Visibility.Visible))
                                {
                                    AppManagement.self.RemoveItem(appItem);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                else if ((NewAppManager == "2") || (MainWindowPostfix == "4"))
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (AppListItemBig2 appItem in list_appListItemBig2.Cast<AppListItemBig2>().ToList())
                            {
                                if (!add_appid.Contains(appItem.appId))
                                {
                                    AppList3.self.RemoveAppListItem(appItem.appId);
                                }
                            }
                            foreach (AppListItemSmall appItem in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                            {
                                if ((!add_appid.Contains(appItem.appId)) && (appItem.btn_cancel.Visibility != Visibility.Visible))
                                {
                                    AppManagement.self.RemoveItem(appItem);
                                }
                            }
                            // The AppManagement2 panel and its menu entries are pruned by the same
                            // rules.
                            if (MainWindowPostfix == "4")
                            {
                                foreach (AppListItemSmall2 appItem in AppManagement2.self.stackPanel.Children.Cast<AppListItemSmall2>().ToList())
                                {
                                    if ((!add_appid.Contains(appItem.appId)) && (appItem.btn_cancel.Visibility != Visibility.Visible))
                                    {
                                        AppManagement2.self.RemoveItem(appItem.appId);
                                        RemoveAppMenuItem(appItem.appId);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                else
                {
                    // The NewAppManager "0" layout prunes AppListItem children from both panels in
                    // two separate posts. Category headers are not AppListItem, so they are left
                    // in place.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            List<AppListItem> appList = new List<AppListItem>();
                            foreach (Object child in AppList.self.stackPanel1.Children)
                            {
                                AppListItem appItem = child as AppListItem;
                                if ((appItem != null) && (!add_appid.Contains(appItem.appId)))
                                {
                                    appList.Add(appItem);
                                }
                            }
                            foreach (AppListItem appItem in appList)
                            {
                                AppList.self.stackPanel1.Children.Remove(appItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            List<AppListItem> appList = new List<AppListItem>();
                            foreach (Object child in AppList.self.stackPanel2.Children)
                            {
                                AppListItem appItem = child as AppListItem;
                                if ((appItem != null) && (!add_appid.Contains(appItem.appId)))
                                {
                                    appList.Add(appItem);
                                }
                            }
                            foreach (AppListItem appItem in appList)
                            {
                                AppList.self.stackPanel2.Children.Remove(appItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                // These run on this thread right after the final delegates are posted. Listeners
                // may see isFirstLoad false, m_hasLoadedAppId true and the message while
                // reordering and pruning are still queued.
                this.isFirstLoad = false;
                m_hasLoadedAppId = true;

                Func.SendMessage(this, Define.MessageType.Portal, "", "LoadAppsIdFromServerFinished");

                // UpdateAppList and then UpdateControllerList run after every list above has been
                // rebuilt, list_controller included.
                UpdateAppList();

                UpdateControllerList();
            }
            catch (Exception ex)
            {
                // Logs the stored list with the error, since json_appIdList rather than data is
                // what was being parsed.
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + " app list data = " + json_appIdList });
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when path resolves to something strictly inside baseFolder. Relative
        /// parts such as ".." are resolved first, so "C:\\Apps\\..\\Other" is outside "C:\\Apps".
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string path)
        {
            // A null or empty base falls back to ".", which GetFullPath resolves against the
            // current directory.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator keeps a sibling with the same prefix out. Without it,
            // "C:\\Apps" would match "C:\\AppsOld\\x".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            // The strict length test rejects the base folder itself, so "C:\\Apps\\" is not inside
            // "C:\\Apps". The ignore-case comparison treats "c:\\apps\\x" as inside "C:\\Apps".
            return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

    }
}
