/*
 * Loads the app-store server addresses and local settings into static fields, and also reads the
 * custom menu and favourite-app files, places the notification window, sets up the web proxy and
 * totals order and fill counts. LoadProperties builds list_ServerURL, ServerURL and AppStore_URL.
 * SwitchAppStoreServerUrl later rotates through that same list, so it is only useful after
 * LoadProperties has filled it. ReadFavoriteApps checks each app against AppFilesPath, which is
 * set only in LoadProperties, so that call must come first. PopReportCount reads the newest entry
 * from reportCount_stack and writes per-account counts into dict_orderCount and dict_fillCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Xml.Linq;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;

using I4Framework;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for MainContent.xaml
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region SetProp
        /// <summary>
        /// Fills the static settings in this order: server address selection, URL normalisation,
        /// working folders, paging and ordering, locale, and the app-name table. Everything runs
        /// inside one try block. If any step throws, the error is logged and every later step is
        /// skipped, so the fields after that point keep their earlier values.
        /// </summary>
        static void LoadProperties()
        {
            try
            {
                SetTACServer();
                Common.SetIEVersion();
                Common.SetTLS();
                Common.SetFIPS();
                NewAppManager = Func.GetAppGlobalPermanentData("NewAppManager", "0").Trim();
                MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                DoNotShowMainWindow = Func.GetAppGlobalPermanentData("DoNotShowMainWindow", "");
                Func.SystemLogger(Define.LogStatus.DEBUG, System.Windows.Application.Current, "[LoadProperties] NewAppManager=" + NewAppManager);
                var windowkey = Func.GetAppGlobalPermanentData("LoginWindowKey", "");
                string server = "";
                // useNET46 is turned on only when netRelease parses as an integer of 393295 or
                // more. An empty or non-numeric value leaves useNET46 unchanged.
                if (Common.netRelease != "")
                {
                    int ver = 0;

                    if (Int32.TryParse(Common.netRelease, out ver))
                    {
                        if (ver >= 393295)
                        {
                            useNET46 = true;
                        }
                    }

                }
                Func.SystemLogger(Define.LogStatus.DEBUG, System.Windows.Application.Current, "netRelease=" + Common.netRelease + " useNET46=" + useNET46.ToString());

                // When useNET46 is on, the 4.6 region key is read first, and isServerNET46 records
                // that it held something. If the key chosen here is empty, the step after this
                // falls back to the plain RegionAppManagerServer key.
                if (useNET46)
                {
                    server = Func.GetAppGlobalPermanentData("RegionAppManagerServer4.6", "").Trim();

                    if (server != "")
                    {
                        isServerNET46 = true;
                    }

                }
                else
                {
                    server = Func.GetAppGlobalPermanentData("RegionAppManagerServer", "").Trim();
                }

                if (server == "")
                {
                    server = Func.GetAppGlobalPermanentData("RegionAppManagerServer", "").Trim();
                }

                // The region setting is a comma-separated list of "REGION:address|address"
                // entries, and only the first entry whose text begins with region is used.
                // Example: region "TW" and server "TW:4.0=a;4.6=b|c,HK:d" select
                // "TW:4.0=a;4.6=b|c". That entry yields the address groups "4.0=a;4.6=b" and "c".
                if (region != "" && server != "")
                {
                    string[] splits = server.Split(',');

                    foreach (string split in splits)
                    {
                        if (split.StartsWith(region))
                        {
                            string[] split2 = split.Split(new char[] { ':' }, 2);
                            if (split2.Length > 1)
                            {
                                string[] strss = split2[1].Trim().Split('|');
                                foreach (string strs in strss)
                                {
                                    if (strs != "")
                                    {
                                        string[] strs2 = strs.Split(';');
                                        // A group containing ';' is read as version pairs. With a
                                        // release at or above 393295 only the "4.6=" piece is
                                        // kept; otherwise only the "4.0=" piece is kept. Pieces
                                        // with neither prefix are dropped, and when netRelease is
                                        // empty or not numeric the group adds nothing.
                                        if (strs2.Length > 1)
                                        {
                                            foreach (string str in strs2)
                                            {
                                                string ServerURL40 = "";
                                                string ServerURL46 = "";

                                                // Replace strips every occurrence of the prefix, not
                                                // only the leading one.
                                                if (str.StartsWith("4.0="))
                                                {
                                                    ServerURL40 = str.Replace("4.0=", "");
                                                }
                                                else if (str.StartsWith("4.6="))
                                                {
                                                    ServerURL46 = str.Replace("4.6=", "");
                                                }

                                                if (Common.netRelease != "")
                                                {
                                                    int ver = 0;

                                                    if (Int32.TryParse(Common.netRelease, out ver))
                                                    {
                                                        if (ver >= 393295)
                                                        {
                                                            if (ServerURL46 != "")
                                                            {
                                                                list_ServerURL.Add(ServerURL46);
                                                                isServerNET46 = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (ServerURL40 != "")
                                                            {
                                                                list_ServerURL.Add(ServerURL40);
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        else
                                        {//沒有版本分別，一個ServerURL內容中一網打盡
                                            // A group without ';' is taken whole, whatever the
                                            // runtime release.
                                            list_ServerURL.Add(strs);
                                        }
                                    }
                                }


                                // Both this break and the one below end the search after the first
                                // matching region entry. If that entry produced no address,
                                // ServerURL stays as it was and the non-region fallback further
                                // down gets its turn.
                                if (list_ServerURL.Count <= 0)
                                {
                                    //沒有找到就跳出去
                                    break;
                                }
                                // The first address collected becomes the active one, and the rest
                                // stay in list_ServerURL for rotation. Continuing the example with
                                // a release at or above 393295, the list is [b, c] and ServerURL
                                // is b.
                                ServerURL = list_ServerURL[0];
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // With no region, or no region setting, the plain server keys are parsed in
                    // the same "|" and ";" format, without a region prefix. Here an empty 4.6 key
                    // does not fall back to the plain key; the block after this does that.
                    string servers = "";
                    if (useNET46)
                    {
                        servers = Func.GetAppGlobalPermanentData("AppManagerServer4.6", "").Trim();

                        if (servers != "")
                        {
                            isServerNET46 = true;
                        }
                    }
                    else
                    {
                        servers = Func.GetAppGlobalPermanentData("AppManagerServer", "").Trim();
                    }

                    string[] splits = servers.Trim().Split('|');
                    foreach (string split in splits)
                    {
                        if (split != "")
                        {
                            string[] split2 = split.Split(';');

                            if (split2.Length > 1)
                            {
                                foreach (string str in split2)
                                {
                                    string ServerURL40 = "";
                                    string ServerURL46 = "";

                                    if (str.StartsWith("4.0="))
                                    {
                                        ServerURL40 = str.Replace("4.0=", "");
                                    }
                                    else if (str.StartsWith("4.6="))
                                    {
                                        ServerURL46 = str.Replace("4.6=", "");
                                    }

                                    if (Common.netRelease != "")
                                    {
                                        int ver = 0;

                                        if (Int32.TryParse(Common.netRelease, out ver))
                                        {
                                            if (ver >= 393295)
                                            {
                                                if (ServerURL46 != "")
                                                {
                                                    list_ServerURL.Add(ServerURL46);
                                                    isServerNET46 = true;
                                                }
                                            }
                                            else
                                            {
                                                if (ServerURL40 != "")
                                                {
                                                    list_ServerURL.Add(ServerURL40);
                                                }
                                            }
                                        }

                                    }

                                }


                            }
                            else
                            {//沒有版本分別，一個ServerURL內容中一網打盡
                                list_ServerURL.Add(split);
                            }

                        }
                    }

                    if (list_ServerURL.Count > 0)
                    {
                        ServerURL = list_ServerURL[0];
                    }
                }
                
                // This is the last attempt when no address was chosen above. Unlike the previous
                // branch, an empty AppManagerServer4.6 value falls back to AppManagerServer here.
                // Addresses are appended to the same list_ServerURL.
                if (ServerURL =="")
                {
                    string servers = "";
                    if (useNET46)
                    {
                        servers = Func.GetAppGlobalPermanentData("AppManagerServer4.6", "").Trim();

                        if (servers != "")
                        {
                            isServerNET46 = true;
                        }
                    }
                    else
                    {
                        servers = Func.GetAppGlobalPermanentData("AppManagerServer", "").Trim();
                    }

                    if (servers == "")
                    {
                        servers = Func.GetAppGlobalPermanentData("AppManagerServer", "").Trim();
                    }

                    string[] splits = servers.Trim().Split('|');
                    foreach (string split in splits)
                    {
                        if (split != "")
                        {
                            string[] split2 = split.Split(';');

                            if (split2.Length > 1)
                            {
                                foreach (string str in split2)
                                {
                                    string ServerURL40 = "";
                                    string ServerURL46 = "";

                                    if (str.StartsWith("4.0="))
                                    {
                                        ServerURL40 = str.Replace("4.0=", "");
                                    }
                                    else if (str.StartsWith("4.6="))
                                    {
                                        ServerURL46 = str.Replace("4.6=", "");
                                    }

                                    if (Common.netRelease != "")
                                    {
                                        int ver = 0;

                                        if (Int32.TryParse(Common.netRelease, out ver))
                                        {
                                            if (ver >= 393295)
                                            {
                                                if (ServerURL46 != "")
                                                {
                                                    list_ServerURL.Add(ServerURL46);
                                                    isServerNET46 = true;
                                                }
                                            }
                                            else
                                            {
                                                if (ServerURL40 != "")
                                                {
                                                    list_ServerURL.Add(ServerURL40);
                                                }
                                            }
                                        }

                                    }

                                }


                            }
                            else
                            {//沒有版本分別，一個ServerURL內容中一網打盡
                                list_ServerURL.Add(split);
                            }

                        }
                    }

                    if (list_ServerURL.Count > 0)
                    {
                        ServerURL = list_ServerURL[0];
                    }
                }

                // Addresses without a scheme get https here, as they do in SwitchAppStoreServerUrl.
                if (!String.IsNullOrEmpty(ServerURL))
                {
                    if (!ServerURL.StartsWith("http"))
                    {
                        ServerURL = "https://" + ServerURL;
                    }
                }
                AppStore_URL = ServerURL;

                if (isServerNET46)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, System.Windows.Application.Current, "AppStore Server: (4.6) " + AppStore_URL);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, System.Windows.Application.Current, "AppStore Server: " + AppStore_URL);
                }

                if (!String.IsNullOrEmpty(ServerURL))
                {
                    if (!ServerURL.EndsWith("/"))
                    {
                        ServerURL += "/";
                    }
                    if (!ServerURL.EndsWith("/AppServlet/"))
                    {
                        ServerURL += "AppServlet/";
                    }
                }


                // All working folders sit under Prop.AppRootPath, and any that are missing are
                // created. AppFilesPath equals appPath, and ReadFavoriteApps looks for each app's
                // AppInfo.xml there.
                appPath = Prop.AppRootPath + "AppFiles\\";
                controllerPath = Prop.AppRootPath + "ControllersFiles\\";
                AppFilesPath = appPath;
                ExternalPath = Prop.AppRootPath + "ExternalFiles\\";

                AppTagsPath = Prop.AppRootPath + "AppTags\\";
                AppImagesPath = Prop.AppRootPath + "AppImages\\";
                CEFLogPath = Prop.AppRootPath + "Logs\\cef.log";

                if (!System.IO.Directory.Exists(AppTagsPath))
                {
                    System.IO.Directory.CreateDirectory(AppTagsPath);
                }
                if (!System.IO.Directory.Exists(AppImagesPath))
                {
                    System.IO.Directory.CreateDirectory(AppImagesPath);
                }

                if (!System.IO.Directory.Exists(appPath))
                {
                    System.IO.Directory.CreateDirectory(appPath);
                }
                if (!System.IO.Directory.Exists(controllerPath))
                {
                    System.IO.Directory.CreateDirectory(controllerPath);
                }

                if (!System.IO.Directory.Exists(ExternalPath))
                {
                    System.IO.Directory.CreateDirectory(ExternalPath);
                }

                // A failed parse leaves AppsPerPage at 0, so both a non-numeric value and "0" end
                // up as 12. Negative values are kept as they are.
                int.TryParse(Func.GetAppGlobalPermanentData("AppsPerPage", "12").ToString(), out AppsPerPage);
                if (AppsPerPage ==0)
                {
                    AppsPerPage = 12;
                }
                // The global value takes priority over the common property. The list is split on
                // commas without trimming, so any spaces stay in the names.
                var AppsOrder = Func.GetAppGlobalPermanentData("AppItemOrder", "");
                if (AppsOrder=="")
                {
                    AppsOrder = Func.GetAppCommonProperty("AppItemOrder", "").ToString();
                }
                if (AppsOrder!="")
                {
                    AppItemOrder = AppsOrder.Split(',').ToList<string>();
                }
                ShowApps = Func.GetAppGlobalPermanentData("ShowApps", "1");
                UseRunKey = Func.GetAppCommonProperty("UseRunKey", "1").ToString();
                AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "").ToString();

                // TryParse writes 0 into its out argument when it fails, which is why the 10000
                // default is set again inside the if.
                SystemTrayMessageTimeout = 10000;
                if (!Int32.TryParse(Func.GetAppCommonProperty("SystemTrayMessageTimeout", "10000").ToString(), out SystemTrayMessageTimeout))
                {
                    SystemTrayMessageTimeout = 10000;
                }

                AppCategoryOrder = Func.GetAppGlobalPermanentData("AppCategoryOrder", "");

                // Only these three culture names are converted to underscore form; any other
                // culture is used unchanged.
                url_locale = Prop.AppCulture;
                switch (url_locale)
                {
                    case "zh-CHT":
                        url_locale = "zh_TW";
                        break;
                    case "zh-CHS":
                        url_locale = "zh_CN";
                        break;
                    case "en-US":
                        url_locale = "en_US";
                        break;
                }

                // Reads a per-culture file of "id,name" lines. Lines without a comma are skipped,
                // fields after the second are ignored, and a later line overwrites an earlier one
                // with the same id.
                string file_appname = Prop.AppRootPath + "AppName_" + Prop.AppCulture + ".txt";
                if (File.Exists(file_appname))
                {
                    System.IO.StreamReader sr = new StreamReader(file_appname);
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] vals = line.Split(',');
                        if (vals.Length > 1)
                        {
                            dict_appName[vals[0]] = vals[1];
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 切换服务站地址
        /// </summary>
        /// <returns>
        /// 返回当前服务站地址的索引（list_ServerURL的索引）
        /// </returns>
        public static int SwitchAppStoreServerUrl()
        {
            int serverIndex = -1;
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SwitchAppStoreServerUrl] start");

                // With zero or one address nothing changes and 0 is returned, even when the list
                // is empty.
                if (list_ServerURL.Count <= 1)
                {
                    return 0;
                }



                // Contains is used because ServerURL carries a scheme and the "/AppServlet/"
                // suffix that the raw list entries lack. The first entry found inside it is taken
                // as the current one.
                for (int i = 0; i < list_ServerURL.Count; i++)
                {
                    if (ServerURL.Contains(list_ServerURL[i]))
                    {
                        serverIndex = i;
                        break;
                    }
                }

                // If no entry matches, the current address is treated as index 0, so the switch
                // moves to index 1.
                if (serverIndex<0)
                {
                    serverIndex = 0;
                }

                // Wraps round at the end: with three addresses and the current index 2, the next
                // index is 0.
                if (serverIndex == list_ServerURL.Count-1)
                {
                    serverIndex = 0;
                }
                else
                {
                    serverIndex++;
                }

                ServerURL = list_ServerURL[serverIndex];

                var windowkey = Func.GetAppGlobalPermanentData("LoginWindowKey", "");
                // In the newer or CTP modes, or with postfix "4", a missing scheme gets https.
                // Otherwise it also gets https, matching the default used at load.
                if (NewAppManager == "2" || NewAppManager == "1" || windowkey== "CTP" || MainWindowPostfix == "4")
                {
                    if (!ServerURL.StartsWith("http"))
                    {
                        ServerURL = "https://" + ServerURL;
                    }
                }
                else
                {
                    if (!ServerURL.StartsWith("http"))
                    {
                        ServerURL = "https://" + ServerURL;
                    }
                }
                // As in LoadProperties, AppStore_URL is stored before the servlet suffix is added.
                AppStore_URL = ServerURL;


                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SwitchAppStoreServerUrl] AppStore Server: " + AppStore_URL);

                if (!ServerURL.EndsWith("/"))
                {
                    ServerURL += "/";
                }
                if (!ServerURL.EndsWith("/AppServlet/"))
                {
                    ServerURL += "AppServlet/";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            // On an exception, the index reached so far is returned, which is -1 if the failure
            // came before the search finished.
            return serverIndex;
        }

        /// <summary>
        /// Runs only when MainWindowPostfix is "4". It reads custom_menu.txt, where a "[Name]" line
        /// starts a top-level menu, a plain line adds a second-level item to it, and a line
        /// starting with an ideographic space (U+3000) adds a third-level item under the latest
        /// second-level item.
        /// </summary>
        void ReadCustomMenu()
        {
            try
            {
                if (MainWindowPostfix != "4")
                {
                    return;
                }

                string file_custom_menu = Prop.AppGlobalRootPath + "custom_menu.txt";
                if (File.Exists(file_custom_menu))
                {
                    System.IO.StreamReader sr = new StreamReader(file_custom_menu);
                    string line = null ;
                    MenuItem customItem = null;
                    MenuItem subItem = null;
                    string key = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.Trim()=="")
                        {
                            continue;
                        }
                        // All '[' and ']' characters are removed to form the header. The new item
                        // is inserted just before the menu item whose header equals the APPM.k3204
                        // resource text; if none matches, the item is built but never added to
                        // main_menu. A repeated header replaces its list in dict_custom_menu but
                        // still adds a second menu item.
                        if (line.StartsWith("["))
                        {
                            key = line.Replace("[", "").Replace("]", "");
                            List<MenuItem> list = new List<MenuItem>();
                            dict_custom_menu[key] = list;
                            customItem = new MenuItem();
                            customItem.Header = key;

                            foreach (MenuItem Item in main_menu.Items)
                            {
                                if (Item.Header.ToString() == Func.GetResource("APPM.k3204", "").ToString())
                                {//快速連結
                                    int index = main_menu.Items.IndexOf(Item);
                                    main_menu.Items.Insert(index, customItem);
                                    break;
                                }
                            }

                            continue;
                        }

                        // Every ideographic space in the line is removed, not only the leading
                        // one. Such lines are ignored until a second-level item exists.
                        if (line.StartsWith("　"))
                        {
                            if (subItem!=null)
                            {
                                string val = line.Replace("　", "").Trim();
                                MenuItem menuItem3 = new MenuItem();
                                menuItem3.Header = val;
                                menuItem3.Tag = val;
                                menuItem3.Click += item_Click;
                                subItem.Items.Add(menuItem3);
                            }
                        }
                        else
                        {
                            // Plain lines that come before any "[Name]" header are skipped.
                            if (key == "" || customItem==null)
                            {
                                continue;
                            }
                            // Header and Tag both hold the trimmed text, and clicks go to
                            // item_Click. Only second-level items are recorded in
                            // dict_custom_menu; third-level items are not.
                            string val = line.Trim();
                            subItem = new MenuItem();
                            subItem.Header = val;
                            subItem.Tag = val;
                            subItem.Click += item_Click;
                            customItem.Items.Add(subItem);

                            if (dict_custom_menu.ContainsKey(key))
                            {
                                dict_custom_menu[key].Add(subItem);
                            }
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds to FavoriteApps without clearing it first, using the first non-empty source in this
        /// order: favorite_apps.txt, the FavoriteAppsDefault setting, then DefaultFavoriteApps.
        /// Afterwards, any app without an AppInfo.xml under AppFilesPath is removed.
        /// </summary>
        void ReadFavoriteApps()
        {
            try
            {
                string file_favorite_apps = Prop.AppGlobalRootPath + "favorite_apps.txt";
                if (File.Exists(file_favorite_apps))
                {
                    System.IO.StreamReader sr = new StreamReader(file_favorite_apps);
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line=="")
                        {
                            continue;
                        }
                        // A line may hold several comma-separated entries, and only the part of
                        // each entry before ';' is kept. Example: "app1;x,app2" adds app1 and
                        // app2.
                        string[] lines = line.Split(',');
                        foreach (string str in lines)
                        {
                            string[] vals = str.Split(';');
                            FavoriteApps.Add(vals[0]);
                        }
                    }

                    sr.Close();

                    // FavoriteAppsDefault is used only when the file existed but yielded no
                    // entries.
                    if (FavoriteApps.Count == 0)
                    {
                        var favapps_default = Func.GetAppGlobalPermanentData("FavoriteAppsDefault", "").ToString();
                        if (favapps_default!="")
                        {
                            string[] lines = favapps_default.Split(',');
                            foreach (string str in lines)
                            {
                                string[] vals = str.Split(';');
                                FavoriteApps.Add(vals[0]);
                            }
                        }
                    }

                }
                else
                {
                    var favapps_default = Func.GetAppGlobalPermanentData("FavoriteAppsDefault", "").ToString();
                    if (favapps_default != "")
                    {
                        string[] lines = favapps_default.Split(',');
                        foreach (string str in lines)
                        {
                            string[] vals = str.Split(';');
                            FavoriteApps.Add(vals[0]);
                        }
                    }

                }

                // This last fallback is a plain comma list, and unlike the sources above it skips
                // blank names.
                if (FavoriteApps.Count == 0)
                {
                    string[] apps = Func.GetAppGlobalPermanentData("DefaultFavoriteApps", "").Split(',');
                    foreach (string app in apps)
                    {
                        if (app.Trim()!="")
                        {
                            FavoriteApps.Add(app);
                        }
                    }
                }

                // The loop runs over a copy made by ToList, so removing items from FavoriteApps
                // does not disturb the enumeration. Example: if AppFiles\app2\AppInfo.xml is
                // missing, app2 is dropped.
                foreach (string app in FavoriteApps.Select(p=>p).ToList())
                {
                    if (!File.Exists(AppFilesPath+app+"\\AppInfo.xml"))
                    {
                        FavoriteApps.Remove(app);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Makes the notification window as tall as the work area and notify_message_width wide.
        /// The placement side depends on whether GetMenuDropAlignment returns "0". The horizontal
        /// offset of the full primary-screen width minus one pushes the window to the right edge.
        /// Height uses the work area, which excludes the taskbar, while the offset uses the full
        /// screen width.
        /// </summary>
        private void notifyWin_Opened(object sender, EventArgs e)
        {
            try
            {
                double screen_width = SystemParameters.PrimaryScreenWidth;
                double screen_height = SystemParameters.WorkArea.Height;

                notifyWin.Height = screen_height;
                notifyWin.Width = notify_message_width ;

                if (GetMenuDropAlignment() == "0")
                {
                    //通知直接在任務列上方跳出來
                    notifyWin.Placement = PlacementMode.Left;
                }
                else
                {
                    //通知直接在任務列上方跳出來
                    notifyWin.Placement = PlacementMode.Right;
                }
                notifyWin.HorizontalOffset = screen_width - 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
         /// <summary>
         /// Keeps two proxy settings in step: the static fields on WebModules.WebProxy, and
         /// System.Net's WebRequest.DefaultWebProxy, which later WebRequest calls in the process
         /// use unless they set their own proxy.
         /// </summary>
         public static void SetProxy()
        {
            try
            {
                //代理設置
                if (Func.GetAppCommonProperty("ProxyEnabled", "0").ToString() == "1")
                {
                    WebModules.WebProxy.m_proxyServer = Func.GetAppCommonProperty("ProxyServer", "").ToString();
                    WebModules.WebProxy.m_proxyPort = Func.GetAppCommonProperty("ProxyPort", "").ToString();
                    WebModules.WebProxy.m_proxyUserName = Func.GetAppCommonProperty("ProxyUserName", "").ToString();
                    WebModules.WebProxy.m_proxyPassword = Func.GetAppCommonProperty("ProxyPassword", "").ToString();
                    WebModules.WebProxy.m_proxyEnabled = true;
                    // A non-numeric port becomes 0. If building the WebProxy throws, the exception
                    // is logged, but the WebModules fields, including m_proxyEnabled = true, have
                    // already been set.
                    var address = Func.GetAppCommonProperty("ProxyServer", "").ToString();
                    int port = 0;
                    Int32.TryParse(Func.GetAppCommonProperty("ProxyPort", "").ToString(), out port);

                    var wp = new WebProxy(address, port);
                    ICredentials credential = new NetworkCredential(Func.GetAppCommonProperty("ProxyUserName", "").ToString(), Func.GetAppCommonProperty("ProxyPassword", "").ToString());
                    wp.Credentials = credential;
                    WebRequest.DefaultWebProxy = wp;

                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SetProxy] ProxyEnabled=1 address=" + Func.GetAppCommonProperty("ProxyServer", "").ToString() + " port=" + Func.GetAppCommonProperty("ProxyPort", "").ToString());


                }
                else
                {
                    // When the proxy is off, only the WebModules flag is cleared;
                    // WebRequest.DefaultWebProxy keeps whatever value it had.
                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SetProxy] ProxyEnabled = 0");
                    WebModules.WebProxy.m_proxyEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// The signature matches a timer callback. The callback disposes PopReportCountTimer, so
        /// each scheduling runs it once. Only the newest report on reportCount_stack is used; older
        /// ones are discarded, and both per-account dictionaries are rebuilt from scratch.
        /// </summary>
        private void PopReportCount(object state)
        {
            try
            {
                if (PopReportCountTimer != null)
                {
                    PopReportCountTimer.Dispose();
                    PopReportCountTimer = null;
                }

                if (reportCount_stack.Count > 0)
                {
                    string reportCount = reportCount_stack.Pop();
                    reportCount_stack.Clear();
                    dict_orderCount.Clear();
                    dict_fillCount.Clear();
                    int sumOrderCount = 0;
                    int sumFillCount = 0;
                    // The report is a ';'-separated list of "broker-...-trader:orders,fills"
                    // entries. Example: "B1-X-T9:5,3;B2-T1:2,x" gives key "<name of B1> T9" with 5
                    // orders and 3 fills. It also gives key "<name of B2> T1" with 2 orders and 0
                    // fills, so the totals are 7 orders and 3 fills.
                    foreach (string str in reportCount.Trim().Split(';'))
                    {
                        if (str.Trim().Length > 0)
                        {
                            string[] vals = str.Split(':');
                            if (vals.Length > 1)
                            {
                                string _broker_trader = vals[0];
                                string _ordercount_fillcount = vals[1];

                                string broker = "";
                                string trader = "";
                                string broker_name = "";
                                // The broker is the first dash-separated part and the trader is
                                // the last; any middle parts are ignored. A broker with no entry
                                // in dict_broker_name shows as its code. Without a dash, the raw
                                // text before ':' is kept as the key.
                                string[] strs = _broker_trader.Split('-');
                                if (strs.Length > 1)
                                {
                                    broker = strs[0];
                                    if (APPManager.SystemManager.TradeAccount.dict_broker_name.ContainsKey(broker))
                                    {
                                        broker_name = APPManager.SystemManager.TradeAccount.dict_broker_name[broker];
                                    }
                                    else
                                    {
                                        broker_name = broker;
                                    }
                                    trader = strs[strs.Length - 1];
                                }
                                if (broker_name != "" && trader != "")
                                {
                                    _broker_trader = broker_name + " " + trader;
                                }
                                // Entries with fewer than two comma-separated counts are skipped
                                // entirely. A count that fails to parse is stored as 0 and not
                                // added to the sum. When two entries map to the same key, the
                                // dictionary keeps the later count, but the sums include both.
                                string[] _vals = _ordercount_fillcount.Split(',');
                                if (_vals.Length > 1)
                                {
                                    int _orderCount = 0;
                                    int _fillCount = 0;
                                    if (Int32.TryParse(_vals[0], out _orderCount))
                                    {
                                        sumOrderCount += _orderCount;
                                        dict_orderCount[_broker_trader] = _orderCount;
                                    }
                                    else
                                    {
                                        dict_orderCount[_broker_trader] = 0;
                                    }
                                    if (Int32.TryParse(_vals[1], out _fillCount))
                                    {
                                        sumFillCount += _fillCount;
                                        dict_fillCount[_broker_trader] = _fillCount;
                                    }
                                    else
                                    {
                                        dict_fillCount[_broker_trader] = 0;
                                    }
                                }
                            }
                        }
                    }

                    // The totals are pushed only when floatingModeData exists; the per-account
                    // dictionaries are filled either way.
                    if (FloatingModeUserControl.floatingModeData != null)
                    {
                        FloatingModeUserControl.floatingModeData.OrderCount = sumOrderCount;
                        FloatingModeUserControl.floatingModeData.FillCount = sumFillCount;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
