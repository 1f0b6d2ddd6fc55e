/*
 * Restores, imports and exports the "AppLayout_<name>.txt" file under Prop.AppRootPath, and
 * maintains the system-setting tabs shown on page8. Restore and import first ask for confirmation
 * in a DialogWindow, then copy a file over the layout, stop running apps with KillProcess and call
 * LoadDefaultAppLayout when login_id is set; restore also resets common properties, alert and
 * order-security data and per-app user folders. Setting tabs are built by AddSystemSetting from
 * subfolders of controllerPath and pruned by UpdateControllerList against list_controller, both on
 * the dispatcher. The installer events clear the gray overlay through GrayWindow(false), and a
 * successful install ends with a fresh AddSystemSetting scan.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using APPManager.Download;
using APPManager.SystemManager;
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Resources;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Windows.Interop;
using System.Security.Policy;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
	{
        /// <summary>
        /// After the user confirms, this replaces the named layout with its "_Default" copy. It
        /// then resets a fixed list of common properties, removes alert and order-security entries,
        /// broadcasts the removals, stops the apps, deletes the matching per-app user folders and
        /// reloads the layout. Every exception ends up in the outer catch and is only logged, so a
        /// failure partway through leaves the earlier steps applied.
        /// </summary>
        private void RestoreDefaultSetting(string layoutName)
        {
            try
            {
                DialogWindow f = new DialogWindow(69, true);
                // Reading Application.Current.MainWindow can throw when no main window is
                // available. The catch then makes the dialog a standalone, centered window that
                // shows in the taskbar, titled with the login window title plus the culture
                // postfix.
                try
                {
                    // The main window becomes the owner only when DoNotShowMainWindow is not "1"
                    // and that window has finished loading.
                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                    {
                        f.Owner = Application.Current.MainWindow;
                    }
                    if (MainWindowPostfix == "4")
                    {
                        f.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    f.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    f.ShowInTaskbar = true;
                    f.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                }
                f.ShowDialog();
                // DialogResult is a nullable bool, so a dialog closed without a result (null)
                // cancels just as false does.
                if (f.DialogResult != null && (bool)f.DialogResult == true)
                {
                    // For layoutName "Trade", the source is Prop.AppRootPath +
                    // "AppLayout_Trade_Default.txt" and the target is "AppLayout_Trade.txt",
                    // overwritten in place. A missing default file ends the method right after
                    // confirmation, with nothing else changed.
                    string srcPath = Prop.AppRootPath + "AppLayout_" + layoutName + "_Default.txt";
                    if (!File.Exists(srcPath))
                    {
                        return;
                    }

                    string destPath = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                    File.Copy(srcPath, destPath, true);
                    Func.SystemLogger(Define.LogStatus.SYSTEM_INFO, this, "[RestoreDefaultLayout] copy " + srcPath + " -> " + destPath);

                    // 0.1.0.694 送出告警設定由APPM移除
                    foreach (string key in new string[] { "FontSize", "CloseOption", "AlertMarketNoResponseTime", "AlertOrderNoResponseTime", "AlertMarketNoResponse", "AlertOrderSuccess", "AlertOrderSuccessSound", "AlertOrderFail", "AlertOrderFailSound", "AlertPartCum", "AlertAllCum", "AlertAllCumSound", "AutoUpdateApp", "NoScreenSaver", "NoSuspend", "SystemTrayMessageTimeout", "SystemAlertMessage", "NewAppAlertMessage", "SystemUpdateAlertMessage", "AppUpdateAlertMessage", "LayoutHotKey", "LayoutHotKeyEnable", "AutoRun", "BrokerMode", "LockWorkStation", "LockIdleTime" })
                    {
                        // A null default leaves the stored value unchanged. Otherwise the
                        // default's string form is written back as the current common property.
                        object defaultValue = Func.GetAppCommonDefaultProperty(key, "");
                        if (defaultValue != null)
                        {
                            string value = defaultValue.ToString();
                            Func.SetAppCommonProperty(key, value);
                        }
                    }

                    // 0.1.0.770 移除送出告警LIST
                    foreach (string key in TradeAccount.dict_tradeAlertItem.Keys.ToList())
                    {
                        // First pass: for each account key, every item whose Symbol is not "ALL"
                        // is deleted, and that symbol is dropped from the same key's entry in
                        // dict_tradeAlertSymbolList. Items with Symbol "ALL" stay for the next
                        // pass to handle.
                        foreach (var tradeAlertItem in TradeAccount.dict_tradeAlertItem[key])
                        {
                            if (tradeAlertItem.Symbol != "ALL")
                            {
                                TradeAccount.self.DeleteTradeAlertItem(tradeAlertItem);
                                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key) && TradeAccount.dict_tradeAlertSymbolList[key].Contains(tradeAlertItem.Symbol))
                                {
                                    TradeAccount.dict_tradeAlertSymbolList[key].Remove(tradeAlertItem.Symbol);
                                }
                            }
                        }
                    }

                    // This repeats the symbol pass for order-security items kept in
                    // Setting.dict_orderSecurityItem, pruning the same dict_tradeAlertSymbolList
                    // entries.
                    foreach (string key in Setting.dict_orderSecurityItem.Keys.ToList())
                    {
                        foreach (var orderSecurityItem in Setting.dict_orderSecurityItem[key])
                        {
                            if (orderSecurityItem.Symbol != "ALL")
                            {
                                TradeAccount.self.DeleteOrderSecurity(orderSecurityItem);
                                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key) && TradeAccount.dict_tradeAlertSymbolList[key].Contains(orderSecurityItem.Symbol))
                                {
                                    TradeAccount.dict_tradeAlertSymbolList[key].Remove(orderSecurityItem.Symbol);
                                }
                            }
                        }
                    }

                    // 0.1.0.763 INPUT清除全部告警或下單保護帳號
                    foreach (string key in TradeAccount.dict_tradeAlertItem.Keys.ToList())
                    {
                        // Second pass: every account key other than "ALL" is removed outright.
                        // Keys.ToList() takes a snapshot of the keys, because removing from the
                        // dictionary while enumerating its live Keys collection would throw.
                        if (key != "ALL")
                        {
                            // The lock covers the membership check, the removal and the persisted
                            // write, so these three steps on the shared account list run as one
                            // unit.
                            lock (TradeAccount.list_tradeAlertAccount)
                            {
                                if (TradeAccount.list_tradeAlertAccount.Contains(key))
                                {
                                    TradeAccount.list_tradeAlertAccount.Remove(key);
                                    // The remaining accounts are saved as a comma-joined string.
                                    // For example, removing "B" from [A, B, C] stores "A,C".
                                    Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                                }
                            }

                            // Each remaining item is deleted through TradeAccount.self before the
                            // list is cleared and the key is removed from the dictionary.
                            foreach (var item in TradeAccount.dict_tradeAlertItem[key])
                            {
                                TradeAccount.self.DeleteTradeAlertItem(item);
                            }
                            TradeAccount.dict_tradeAlertItem[key].Clear();
                            TradeAccount.dict_tradeAlertItem.Remove(key);

                            if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key))
                            {
                                TradeAccount.dict_tradeAlertSymbolList.Remove(key);
                            }
                        }
                    }

                    foreach (string key in Setting.dict_orderSecurityItem.Keys.ToList())
                    {
                        // The same account removal is applied to the order-security dictionary,
                        // with the same persisted TradeAlertAccount update.
                        if (key != "ALL")
                        {
                            lock (TradeAccount.list_tradeAlertAccount)
                            {
                                if (TradeAccount.list_tradeAlertAccount.Contains(key))
                                {
                                    TradeAccount.list_tradeAlertAccount.Remove(key);
                                    Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                                }
                            }

                            foreach (var item in Setting.dict_orderSecurityItem[key])
                            {
                                TradeAccount.self.DeleteOrderSecurity(item);
                            }
                            Setting.dict_orderSecurityItem[key].Clear();
                            Setting.dict_orderSecurityItem.Remove(key);

                            if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key))
                            {
                                TradeAccount.dict_tradeAlertSymbolList.Remove(key);
                            }
                        }
                    }

                    // A null target with BROADCAST sends these notices to every listener after the
                    // local data has been cleared.
                    Func.SendMessage(this, Define.MessageType.BROADCAST, null, "APPM_RemoveAllSymbolItem");
                    Func.SendMessage(this, Define.MessageType.BROADCAST, null, "APPM_RemoveAllAccountItem");

                    // The apps are stopped before their user folders are deleted below.
                    KillProcess("Apps", false);

                    // These are the app IDs whose user folders get wiped. "WorkSpace" is always
                    // included, whatever the list mode.
                    List<string> list_appId = new List<string>();
                    list_appId.Add("WorkSpace");

                    

                    // The ID source depends on the mode. With NewAppManager "1" or "2", or
                    // MainWindowPostfix "4", the IDs come from list_appListItemSmall. In any other
                    // mode they come from the AppListItem children of AppList.self.stackPanel1,
                    // and other child types are skipped.
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        foreach (var controller in list_appListItemSmall)
                        {
                            list_appId.Add(controller.appId);
                        }
                    }
                    else
                    {
                        foreach (var item in AppList.self.stackPanel1.Children)
                        {
                            AppListItem appListItem = item as AppListItem;
                            if (appListItem != null)
                            {
                                list_appId.Add(appListItem.appId);
                            }
                        }
                    }
                    

                    // The folders scanned are the siblings of Prop.AppUsersRootPath, meaning the
                    // subfolders of its parent. If that path is R\P, every folder in R is checked,
                    // including P itself.
                    string dirPath = Prop.AppUsersRootPath;
                    if (Directory.Exists(dirPath))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                        string[] subDirectoryEntries = Directory.GetDirectories(dirInfo.Parent.FullName);
                        for (int i = 0; i < subDirectoryEntries.Length; i++)
                        {
                            // Each folder has its own try, so one locked or failing folder is
                            // logged and the loop continues with the rest.
                            try
                            {
                                DirectoryInfo childDir = new DirectoryInfo(subDirectoryEntries[i]);

                                // A folder is deleted only if its name is in list_appId and is not
                                // Prop.AppID, so the running program's own folder is kept even if
                                // listed.
                                if (childDir.Name != Prop.AppID && list_appId.Contains(childDir.Name))
                                {
                                    DeleteDirectory(childDir.FullName);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }

                    // With no logged-in user the files are reset but no layout is reloaded.
                    if (login_id != "")
                    {
                        LoadDefaultAppLayout();
                    }
                    Func.SystemLogger(Define.LogStatus.SYSTEM_INFO, this, "LoadDefaultAppLayout...........6");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user pick a .txt file and, after confirmation, copies it over the named layout,
        /// stops the apps and reloads. Unlike a restore, it leaves properties, alert data and user
        /// folders untouched.
        /// </summary>
        private void ImportLayout(string layoutName)
        {
            try
            {
                string filePath = "";
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = "Text file|*.txt";
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                openFileDialog.Title = Func.GetResource("APPM.TW.k3201.03", "Import").ToString();
                
                // Cancelling the picker returns immediately. The empty-path check below is a
                // second guard for an OK result with no file name.
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filePath = openFileDialog.FileName;
                }
                else
                {
                    return;
                }

                if (filePath == "")
                {
                    return;
                }

                // If the chosen file no longer exists, the method exits silently without showing
                // any dialog.
                if (File.Exists(filePath))
                {
                    DialogWindow f = new DialogWindow(67, true);
                    // The confirmation text carries a "[LAYOUT]" placeholder, which is replaced
                    // with the chosen file's full path.
                    f.text3.Text = f.text3.Text.Replace("[LAYOUT]", filePath);
                    try
                    {
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            f.Owner = Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            f.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        f.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        f.ShowInTaskbar = true;
                        f.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                    }
                    f.ShowDialog();
                    if (f.DialogResult != null && (bool)f.DialogResult == true)
                    {
                        // The imported file always lands under the internal name for layoutName,
                        // whatever the source file was called.
                        string destPath = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt"; 
                        File.Copy(filePath, destPath, true);
                        Func.SystemLogger(Define.LogStatus.SYSTEM_INFO, this, "[ImportLayout] copy " + filePath + " -> " + destPath);

                        KillProcess("Apps", false);
                       
                        if (login_id != "")
                        {
                            LoadDefaultAppLayout();
                        }
                        Func.SystemLogger(Define.LogStatus.SYSTEM_INFO, this, "LoadDefaultAppLayout...........7");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Copies the current layout file to a location the user chooses and then shows a notice
        /// dialog. No layout file means an immediate return before any dialog, so the user sees
        /// nothing.
        /// </summary>
        private void ExportLayout(string layoutName)
        {
            try
            {
                string configFilename = "AppLayout_" + layoutName + ".txt";
                string srcPath = Prop.AppRootPath + configFilename;
                if (!File.Exists(srcPath))
                {
                    return;
                }

                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = "Text File|*.txt";
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // The suggested file name matches the internal layout file name, for example
                // "AppLayout_Trade.txt".
                saveFileDialog.FileName = "AppLayout_" + layoutName + ".txt";
                saveFileDialog.Title = Func.GetResource("APPM.TW.k3201.04", "Export").ToString();
               
                
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                string filePath = "";
                if (saveFileDialog.FileName != "")
                {
                    filePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }

                if (filePath == "")
                {
                    return;
                }

                // Overwrite is true. SaveFileDialog asks before overwriting an existing file by
                // default, so the user has already agreed by this point.
                File.Copy(srcPath, filePath, true);
                Func.SystemLogger(Define.LogStatus.SYSTEM_INFO, this, "[ExportLayout] copy " + srcPath + " -> " + filePath);

                // The notice appears only after a successful copy. A failed copy jumps to the
                // catch and is only logged, with no dialog shown.
                DialogWindow f = new DialogWindow(68, true);
                try
                {
                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                    {
                        f.Owner = Application.Current.MainWindow;
                    }
                    if (MainWindowPostfix == "4")
                    {
                        f.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    f.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    f.ShowInTaskbar = true;
                    f.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                }
                // This dialog's result is never read; it only informs the user.
                f.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes setting tabs whose controller is no longer listed in list_controller. When no
        /// tabs remain, it hides btn11 and leaves page8 if that page is on screen.
        /// </summary>
        private void UpdateControllerList()
        {
            // The null check runs on the calling thread before anything is queued. With no page8
            // there are no tabs to prune.
            if (page8 == null)
            {
                return;
            }

            // The work is queued with BeginInvoke because tabControl and btn11 are UI elements.
            // The method returns before the pruning has run.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                try
                {
                    // 0.1.0.9 從系統設定移除已取消的功能
                    List<TabItem> list_remove = new List<TabItem>();
                    // Tabs to remove are collected first and removed in a second loop, because
                    // changing Items during the foreach would throw.
                    foreach (TabItem item in page8.tabControl.Items)
                    {
                        if (item.Tag != null)
                        {
                            Hashtable table = item.Tag as Hashtable;
                            // Tabs without a Hashtable tag are never removed. With list_controller
                            // = ["A"] and tabs tagged A and B, only B is removed.
                            if (table!=null && !list_controller.Contains(table["APPID"] as string))
                            {
                                list_remove.Add(item);
                            }
                        }
                    }

                    foreach (TabItem item in list_remove)
                    {
                        page8.tabControl.Items.Remove(item);
                    }


                    // The button is hidden only if it is currently visible. Hidden keeps its
                    // layout space, unlike Collapsed.
                    if (page8.tabControl.Items.Count == 0 && btn11.Visibility == Visibility.Visible)
                    {
                        btn11.Visibility = Visibility.Hidden;

                        // If the emptied page8 is the page currently shown, ShowPage switches the
                        // view to another page.
                        if (Context.Content == page8)
                        {
                            ShowPage(1, 1, "", "", true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }));
        }

        /// <summary>
        /// A failed download clears the gray overlay on the UI thread, since this event can arrive
        /// from another thread.
        /// </summary>
        private void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                try
                {
                    GrayWindow(false);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When an app finishes installing, an appId found in hash_waitToExec_app gets a LoadApp
        /// broadcast and the overlay is left as it is. Any other appId, or a sender that is not a
        /// DownloadingApp, clears the gray overlay. In every case AddSystemSetting runs afterwards
        /// to pick up setting tabs the install may have added.
        /// </summary>
        private void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            DownloadingApp app = sender as DownloadingApp;
            if (app != null)
            {
                if (hash_waitToExec_app.ContainsKey(app.appId))
                {
                    Func.SendMessage(this, Define.MessageType.BROADCAST, app.appId, "LoadApp");
                }
                else
                {

                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        try
                        {
                            GrayWindow(false);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    }));
                }
            }
            else
            {

                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    try
                    {
                        GrayWindow(false);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }));
            }

            AddSystemSetting();
        }


        // 0.1.0.1 讀取最新檔案
        private void AddSystemSetting()
        {
            // Scans each subfolder of controllerPath and, where a folder named for the current
            // culture exists, reads its info.xml. NAME and COMPONENT are parallel comma lists
            // paired by index, and each pair becomes a tab unless a tab with the same APPID and
            // COMPONENT already exists, so repeated calls add only new pairs. The whole scan runs
            // later on the dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                try
                {
                    // An empty AppCulture makes the check below fail for every folder, so no tabs
                    // are added.
                    string lang = Func.GetAppGlobalPermanentData("AppCulture", "");
                    DirectoryInfo controllerDir = new DirectoryInfo(controllerPath);

                    // 0.1.0.2 系統設定
                    foreach (DirectoryInfo controller in controllerDir.GetDirectories())
                    {
                        try
                        {
                            // 系統設定讀取語系版本
                            if (lang != "" && Directory.Exists(controller.FullName + @"\" + lang))
                            {
                                I4Framework.Serializable.Property<string, string> dict = AppInfo.GetAppInfoMap(controller.FullName + @"\" + lang + @"\info.xml", this, false);

                                if (dict != null && dict.ContainsKey("NAME") && dict.ContainsKey("COMPONENT"))
                                {
                                    // NAME "General,Sound" with COMPONENT "Ns.General,Ns.Sound"
                                    // gives two tabs: "General" loading Ns.General and "Sound"
                                    // loading Ns.Sound.
                                    string[] arrayName = dict["NAME"].Split(',');
                                    string[] arrayComponent = dict["COMPONENT"].Split(',');
                                    for (int i = 0; i < arrayName.Length; i++)
                                    {
                                        string name = arrayName[i];
                                        string controllerComponent = arrayComponent[i];

                                        string controllerDLL = "";
                                        // controllerDLL ends up as the last .dll file returned by
                                        // GetFiles, compared case-insensitively, or stays "" when
                                        // the folder has none.
                                        foreach (FileInfo controllerFile in controller.GetFiles())
                                        {
                                            if (controllerFile.Extension.ToLower() == ".dll")
                                            {
                                                controllerDLL = controllerFile.FullName;
                                            }
                                        }

                                        int exist = 0;
                                        // The tag carries the tab's identity and paths.
                                        // UpdateControllerList reads APPID from it, and
                                        // tabItem_Loaded reads APPID and NAME.
                                        Hashtable table = new Hashtable();
                                        table["APPID"] = controller.Name;
                                        table["NAME"] = name;
                                        table["COMPONENT"] = controllerComponent;
                                        table["DLL"] = controllerDLL;
                                        table["RESOURCE"] = controller.FullName + @"\" + lang;
                                        table["PATH"] = controller.FullName;

                                        foreach (object existing in page8.tabControl.Items)
                                        {
                                            TabItem existItem = existing as TabItem;
                                            Hashtable existTable = existItem != null ? existItem.Tag as Hashtable : null;
                                            // A tab counts as existing only when both APPID and
                                            // COMPONENT match; the same APPID with a different
                                            // component is still added.
                                            if (existTable != null && controller.Name.Equals(existTable["APPID"]) && controllerComponent.Equals(existTable["COMPONENT"]))
                                            {
                                                exist = 1;
                                                break;
                                            }
                                        }

                                        if (exist == 0)
                                        {
                                            // 0.1.0.2 Add column
                                            TabItem item = new TabItem();
                                            item.Header = name;
                                            item.Tag = table;

                                            // The Loaded handler rechecks for update zips every
                                            // time the tab loads, so zips that arrive after the
                                            // tab was created still change its header.
                                            item.Loaded += tabItem_Loaded;

                                            string controllerResource = table["RESOURCE"].ToString();

                                            // 0.1.0.2 載入Setting resource
                                            Func.LoadResourceDictionary(controllerResource + @"\Setting.Strings.xaml");
                                            Func.LoadResourceDictionary(controllerResource + @"\Setting.Styles.xaml");

                                            // If the class cannot be created or is not a
                                            // UserControl, the tab is still added with its header
                                            // but without content.
                                            object controllerObj = Func.LoadAssemblyClass(controllerDLL, controllerComponent);
                                            if (controllerObj != null)
                                            {
                                                UserControl control = controllerObj as UserControl;
                                                if (control != null)
                                                {
                                                    Hashtable controllerTag = new Hashtable();
                                                    // The control's own tag gets PATH set to the culture
                                                    // resource folder, whereas the tab's table keeps the
                                                    // controller folder under PATH.
                                                    controllerTag["PATH"] = table["RESOURCE"].ToString();
                                                    control.Tag = controllerTag;
                                                    item.Content = control;

                                                    DirectoryInfo tempDir = new DirectoryInfo(controllerPath);
                                                    foreach (FileInfo temp in tempDir.GetFiles())
                                                    {
                                                        // Any zip in controllerPath whose name starts with
                                                        // the APPID marks the tab as needing an update, and
                                                        // the first match stops the search.
                                                        if (temp.Extension.ToLower() == ".zip" && temp.Name.StartsWith(table["APPID"].ToString()))
                                                        {
                                                            // 2019.12.25 需要更新系統設定
                                                            item.Header = table["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            // The btn11 entry is shown as soon as at least one
                                            // setting tab has been added.
                                            page8.tabControl.Items.Add(item);
                                            btn11.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This per-controller catch logs a broken folder or assembly and lets
                            // the scan continue with the remaining folders.
                            Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, "[AddSystemSetting] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, "[AddSystemSetting] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }));
        }

        /// <summary>
        /// Runs on each tab load and appends the "need update" suffix to the tab NAME when a
        /// matching zip is present in controllerPath. When no zip matches, the header is left as it
        /// was, so an earlier suffix stays.
        /// </summary>
        private void tabItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TabItem item = sender as TabItem;
                if (item != null && item.Tag != null)
                {
                    Hashtable table = item.Tag as Hashtable;
                    if (table!=null)
                    {
                        DirectoryInfo tempDir = new DirectoryInfo(controllerPath);
                        foreach (FileInfo temp in tempDir.GetFiles())
                        {
                            if (temp.Extension.ToLower() == ".zip" && temp.Name.StartsWith(table["APPID"].ToString()))
                            {
                                // 2019.12.25 需要更新系統設定
                                item.Header = table["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
