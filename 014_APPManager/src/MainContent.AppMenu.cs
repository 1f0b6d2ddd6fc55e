/*
 * Keeps the app menus in step with the installed app list and routes menu clicks to their actions.
 * RemoveAppMenuItem and AddAppMenuItem edit menu_apps, or menu_apps2 when the version type is TW.
 * Both match entries on the app id held in each MenuItem's Tag, and AddAppMenuItem places new
 * entries by their rank in AppItemOrder. Items built here are wired to item_Click, which opens the
 * chosen app either through its small list tile or through the app page. menu_Click handles the
 * fixed menu commands by Tag, mostly by creating or reusing windows held in static MainContent
 * fields and bringing them forward on the current screen.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent
    {
        /// <summary>
        /// Removes the entry whose Tag equals appid. It looks first in menu_apps and then, for the
        /// TW version type only, in menu_apps2. A match in menu_apps returns at once, so menu_apps2
        /// is not searched in that case. At most the first match in each menu is removed. Any
        /// exception is logged together with the current json_appIdList and is not rethrown.
        /// </summary>
        public void RemoveAppMenuItem(string appid)
        {
            try
            {
                // The loop walks a snapshot array rather than the live Items collection, so
                // removing an entry inside the loop does not disturb the enumeration.
                foreach (var o in menu_apps.Items.Cast<object>().ToArray())
                {
                    // Entries that are not MenuItems, such as separators, cast to null and are
                    // skipped.
                    MenuItem item = o as MenuItem;
                    if (item != null)
                    {
                        // Tags are compared as strings. A MenuItem whose Tag is null throws here,
                        // which ends the whole method in the catch block.
                        if (item.Tag.ToString() == appid)
                        {
                            menu_apps.Items.Remove(item);
                            return;
                        }
                    }
                }
                // AddAppMenuItem puts new entries into menu_apps2 only for TW, which matches this
                // branch.
                if (Common.version_type == Common.VersionType.TW)
                {
                    foreach (var o in menu_apps2.Items.Cast<object>().ToArray())
                    {
                        MenuItem item2 = o as MenuItem;
                        if (item2 != null)
                        {
                            if (item2.Tag.ToString() == appid)
                            {
                                menu_apps2.Items.Remove(item2);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log line appends json_appIdList, so the app list in force at the time of the
                // failure is recorded next to the stack trace.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace + " app list data = " + MainContent.json_appIdList);
            }
        }
        /// <summary>
        /// Adds a menu entry with appname as its header and appid as its Tag, unless either menu
        /// already holds that Tag. The new item goes to menu_apps2 for TW and to menu_apps
        /// otherwise, positioned by AppItemOrder. Errors are logged and swallowed, leaving the
        /// menus as they were at the point of failure.
        /// </summary>
        public void AddAppMenuItem(string appid, string appname)
        {
            try
            {
                // A tagged MenuItem already carrying appid ends the method with no change. As in
                // RemoveAppMenuItem, a null Tag on a MenuItem throws at the comparison.
                foreach (var o in menu_apps.Items.Cast<object>().ToArray())
                {
                    MenuItem item = o as MenuItem;
                    if (item != null)
                    {
                        //已存在則離開
                        if (item.Tag.ToString() == appid)
                        {
                            return;
                        }
                    }
                }
                // menu_apps2 is checked whatever the version type, so an app already present in
                // either menu is never added a second time.
                foreach (var o in menu_apps2.Items.Cast<object>().ToArray())
                {
                    MenuItem item2 = o as MenuItem;
                    if (item2 != null)
                    {
                        //已存在則離開
                        if (item2.Tag.ToString() == appid)
                        {
                            return;
                        }
                    }
                }
                // The Tag holds the app id that item_Click, RemoveAppMenuItem and the duplicate
                // checks above match on, so it is set before the item is placed.
                MenuItem submi = new MenuItem();
                submi.Header = appname;
                submi.Tag = appid;
                submi.Click += item_Click;

                // The icon comes from the first entry in list_appListItemSmall2 with the same
                // appId. Its image source is reused in a new 16 by 16 Image, and with no matching
                // entry the item simply has no icon.
                foreach (var item in list_appListItemSmall2)
                {
                    if (item.appId == appid)
                    {
                        Image first = new Image();
                        first.Source = item.image.Source;
                        first.Height = 16;
                        first.Width = 16;
                        submi.Icon = first;
                        break;
                    }
                }

                // Both branches below apply the same placement rule. The TW branch targets
                // menu_apps2 and differs only in how an insertion position of 0 is handled.
                if (Common.version_type == Common.VersionType.TW)
                {
                    // An empty AppItemOrder gives no ranking, so the item is appended.
                    if (AppItemOrder.Count > 0)
                    {
                        if (menu_apps2.Items.Count == 0)
                        {
                            menu_apps2.Items.Add(submi);
                        }
                        else
                        {
                            bool blnAdded = false;
                            // Scans the existing items in menu order and inserts before the first
                            // one that matches any of three rules. The first is an untagged or
                            // non-MenuItem entry. The second is a tagged item missing from
                            // AppItemOrder while the new app is in it. The third is a tagged item
                            // ranked later than the new app. Example: with AppItemOrder [A, B, C]
                            // and menu [A, C], adding B gives ranks 1 and 0 at A, so the scan goes
                            // on. At C the ranks are 1 and 2, so B is inserted at C's index 1,
                            // giving [A, B, C].
                            foreach (var o in menu_apps2.Items.Cast<object>().ToArray())
                            {
                                MenuItem item = o as MenuItem;
                                // An untagged or non-MenuItem entry ends the block of app items,
                                // so the new item goes in front of it.
                                if (item == null || item.Tag == null)
                                {
                                    int index = menu_apps2.Items.IndexOf(o);
                                    // In this branch a position of 0 appends the item at the end
                                    // instead of inserting it at the front. The menu_apps branch
                                    // below inserts at 0 instead.
                                    if (index > 0)
                                    {
                                        menu_apps2.Items.Insert(index, submi);
                                    }
                                    else
                                    {
                                        menu_apps2.Items.Add(submi);
                                    }
                                    blnAdded = true;
                                    break;
                                }
                                else
                                {
                                    // index is the new app's rank and index2 the existing item's
                                    // rank. IndexOf gives -1 for an id that is not in
                                    // AppItemOrder.
                                    int index = AppItemOrder.IndexOf(submi.Tag.ToString());
                                    int index2 = AppItemOrder.IndexOf(item.Tag.ToString());
                                    // Apps listed in AppItemOrder go ahead of tagged apps that are
                                    // not listed, whatever their menu position.
                                    if (index2 < 0 && index >= 0)
                                    {
                                        int index3 = menu_apps2.Items.IndexOf(item);
                                        if (index3 > 0)
                                        {
                                            menu_apps2.Items.Insert(index3, submi);
                                        }
                                        else
                                        {
                                            menu_apps2.Items.Add(submi);
                                        }
                                        blnAdded = true;
                                        break;
                                    }
                                    else if (index >= 0 && index2 >= 0 && index < index2)
                                    {
                                        int index4 = menu_apps2.Items.IndexOf(item);
                                        if (index4 > 0)
                                        {
                                            menu_apps2.Items.Insert(index4, submi);
                                        }
                                        else
                                        {
                                            menu_apps2.Items.Add(submi);
                                        }
                                        blnAdded = true;
                                        break;
                                    }
                                }
                            }
                            // Nothing matched, so the item is appended. That happens when the new
                            // app ranks after every ranked item and no untagged entry exists. It
                            // also happens when the new app is unranked and no untagged entry
                            // exists. Example: D, absent from [A, B, C], fails both rank tests at
                            // every tagged item and lands at the end.
                            if (!blnAdded)
                            {
                                menu_apps2.Items.Add(submi);
                            }
                        }
                    }
                    else
                    {
                        // Without any ranking the item is appended to menu_apps2.
                        menu_apps2.Items.Add(submi);
                    }
                }
                else
                {
                    // Same placement rule as the TW branch, applied to menu_apps.
                    if (AppItemOrder.Count > 0)
                    {
                        if (menu_apps.Items.Count == 0)
                        {
                            menu_apps.Items.Add(submi);
                        }
                        else
                        {
                            bool blnAdded = false;
                            // The scan runs over a snapshot array, so the Insert calls below do
                            // not touch the collection being enumerated.
                            foreach (var o in menu_apps.Items.Cast<object>().ToArray())
                            {
                                MenuItem item = o as MenuItem;
                                if (item == null || item.Tag == null)
                                {
                                    int index = menu_apps.Items.IndexOf(o);
                                    // Here the computed index is used as it stands, so an
                                    // insertion point of 0 puts the new item first.
                                    menu_apps.Items.Insert(index, submi);
                                    blnAdded = true;
                                    break;
                                }
                                else
                                {
                                    int index = AppItemOrder.IndexOf(submi.Tag.ToString());
                                    int index2 = AppItemOrder.IndexOf(item.Tag.ToString());
                                    // The new app is ranked and the existing item is not, so the
                                    // new app goes before it.
                                    if (index2 < 0 && index >= 0)
                                    {
                                        int index3 = menu_apps.Items.IndexOf(item);
                                        menu_apps.Items.Insert(index3, submi);
                                        blnAdded = true;
                                        break;
                                    }
                                    else if (index >= 0 && index2 >= 0 && index < index2)
                                    {
                                        // Both apps are ranked and the new one comes earlier, so
                                        // it is inserted at the existing item's current index.
                                        int index4 = menu_apps.Items.IndexOf(item);
                                        menu_apps.Items.Insert(index4, submi);
                                        blnAdded = true;
                                        break;
                                    }
                                }
                            }
                            // Nothing matched, so the new item goes to the end of menu_apps.
                            if (!blnAdded)
                            {
                                menu_apps.Items.Add(submi);
                            } 
                        }
                    }
                    else
                    {
                        menu_apps.Items.Add(submi);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged without the app list. Any insert already made before the
                // failure stays in the menu.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Opens the app whose id is in the clicked item's Tag. If the app's folder holds
        /// AppInfo.xml, the app is opened through its tile in list_appListItemSmall2. Otherwise the
        /// app page is shown and, for AlgoStarsOEM under the conditions below, the app's info page
        /// is opened. Errors are logged.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                // A sender that is not a MenuItem casts to null, so reading Tag here throws into
                // the catch block. An item with a null Tag returns without doing anything.
                if (item.Tag == null)
                    return;
                string appId = item.Tag.ToString();
                // AppFilesPath and the app id are joined by plain string concatenation.
                // AppFilesPath therefore needs a trailing directory separator for the path to
                // point inside the app's folder.
                if (File.Exists(AppFilesPath + appId + @"\AppInfo.xml"))
                {
                    //舊版 APP
                    foreach (AppListItemSmall2 item2 in list_appListItemSmall2)
                    {
                        if (item2.appId == appId)
                        {
                            // Calls the tile's mouse-up handler directly, with its image as sender
                            // and null event arguments, to reuse the tile's open logic. Only the
                            // first tile with a matching appId is used.
                            item2.image_MouseLeftButtonUp(item2.image, null);
                            break;
                        }
                    }
                }
                else
                {
                    //新版 APP
                    ShowPage(1, 1, "", "", true);
                    // ShowPage runs for every version type before this switch. The listed cases
                    // and default share the first break, so only AlgoStars and AlgoStarsOEM can do
                    // more.
                    switch (Common.version_type)
                    {
                        case Common.VersionType.AlgoTrader:
                        case Common.VersionType.AlgoTrader_dev:
                        case Common.VersionType.AlgoTraderPlus:
                        case Common.VersionType.AlgoTraderPlus_dev:
                        case Common.VersionType.MKT:
                        case Common.VersionType.JALRELOR:
                        case Common.VersionType.BravoDex:
                        case Common.VersionType.AlgoCompass:
                        default:
                            break;
                        case Common.VersionType.AlgoStars:
                        case Common.VersionType.AlgoStarsOEM:
                            // The condition requires AlgoStarsOEM, so plain AlgoStars stops after
                            // ShowPage. AlgoStarsOEM goes on only when the AppListURL global
                            // setting is empty and TCSystemName starts with neither "AlgoMaster"
                            // nor "AlgoM2". The same test picks page1 in the app_store case of
                            // menu_Click.
                            if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.AlgoStarsOEM && TCSystemName.StartsWith("AlgoMaster") == false && TCSystemName.StartsWith("AlgoM2") == false)
                            {
                                // Opens the info page of the first AppListItem child of
                                // AppList.self.stackPanel2 that has this id. Other child types are
                                // skipped, and no match does nothing.
                                foreach (object o in AppList.self.stackPanel2.Children)
                                {
                                    AppListItem item2 = o as AppListItem;
                                    if (item2 != null)
                                    {
                                        if (item2.appId == appId)
                                        {
                                            item2.GoInfoPage();
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Handles the fixed menu commands named by the clicked MenuItem's Tag, and clicks on an
        /// Image tagged "system_message". Most cases create the window into its static MainContent
        /// field when the field is null or not loaded, and otherwise reuse it. They then call Show
        /// and Activate and move the window to the current screen. Unknown tags do nothing, and a
        /// MenuItem with a null Tag throws at the switch, where the catch logs it.
        /// </summary>
        public void menu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                if (item != null)
                {
                    // Logs before the switch, so every MenuItem click is recorded, including tags
                    // that match no case.
                    Func.SystemLogger(LogStatus.Debug, this, "[menu_Click] item=" + item.Tag);
                    switch (item.Tag.ToString())
                    {
                        // Calls memberAPI_OnSetTopic on a new thread with a fixed topic, type 2
                        // and a fixed argument string, so the UI thread does not wait on it. The
                        // result object is discarded.
                        case "test":
                            new Thread(() => {
                                object reObj = null;
                                memberAPI_OnSetTopic("CTP_SETTLEMENT", 2,
                                "CTP_GTJAQQ_SIM-0000012345@20201116@C:\\AlgoStars\\APPs\\TCoreRelease\\Components\\CTP_Settlement\\0000012345_20201116.txt@GBK", ref reObj);
                        }).Start();
                            break;
                        // A TCSystemName starting with "JALRELOR" selects the JALRELOR call, and
                        // so does the JALRELOR version type. The first two arguments are the same
                        // in both calls.
                        case "kill_apps":
                            // JALRELOR systems call KillProcess with its third argument set to
                            // false; all other systems pass true.
                            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                KillProcess("Apps", false, false);
                            else
                                KillProcess("Apps", false, true);
                            break;
                        // Logout reuses the exit button's handler with null sender and arguments.
                        case "logout":
                            btn_exit_Click(null, null);
                            break;
                        case "exit":
                            CloseSystem(true, true, true);
                            break;
                        case "connections":
                            // Unlike most cases, connWin is shown without a null or IsLoaded check
                            // and is never recreated here.
                            MainContent.connWin.Show();
                            MainContent.connWin.Activate();
                            Common.ShowWindowInCurrentScreen(MainContent.connWin);
                            break;
                        case "app_store":
                            // The app store's page is chosen only while Context.Content is still
                            // null, on the first open. Later opens keep the page that is already
                            // set.
                            if (appStoreWin.Context.Content == null)
                            {
                                //app store
                                switch (Common.version_type)
                                {
                                    case Common.VersionType.AlgoStarsOEM:
                                        // page1 is used only for AlgoStarsOEM with an empty
                                        // AppListURL and a TCSystemName starting with neither
                                        // "AlgoMaster" nor "AlgoM2". Every other case, including
                                        // all other version types, gets page1_3.
                                        if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && MainContent.TCSystemName.StartsWith("AlgoMaster") == false && MainContent.TCSystemName.StartsWith("AlgoM2") == false)
                                        {
                                            appStoreWin.Context.Content = MainContent.page1;
                                        }
                                        else
                                        {
                                            appStoreWin.Context.Content = MainContent.page1_3;
                                        }
                                        break;
                                    default:
                                        appStoreWin.Context.Content = MainContent.page1_3;
                                        break;
                                }
                            }
                            // The window is shown whether or not its content was set on this
                            // click.
                            MainContent.appStoreWin.Show();
                            MainContent.appStoreWin.Activate();
                            Common.ShowWindowInCurrentScreen(MainContent.appStoreWin);
                            break;
                        case "help":
                            // A closed WPF window cannot be shown again, so the field gets a fresh
                            // instance when it is null or not loaded. A loaded window is just
                            // brought forward. The same pattern repeats in most cases below.
                            if (MainContent.helpWin == null || MainContent.helpWin.IsLoaded == false)
                                MainContent.helpWin = new SystemManager.HelpWindow();
                            MainContent.helpWin.Show();
                            MainContent.helpWin.Activate();
                            Common.ShowWindowInCurrentScreen(MainContent.helpWin);
                            break;
                        case "system_setting":
                            // With DoNotShowMainWindow "1" a standalone window opens. Otherwise
                            // AllSettingWindow opens at section 2. Most settings cases below make
                            // the same choice with their own ChangeSettingSection arguments.
                            if (MainContent.DoNotShowMainWindow == "1")
                            {
                                if (MainContent.settingWin == null || MainContent.settingWin.IsLoaded == false)
                                    MainContent.settingWin = new SystemManager.SettingWindow();
                                MainContent.settingWin.Show();
                                MainContent.settingWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.settingWin);
                            }
                            else
                            {
                                if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                    MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                // The section is chosen before Show, so a reused window switches
                                // to this page even if it was showing another one.
                                MainContent.allSettingWin.ChangeSettingSection(2);
                                MainContent.allSettingWin.Show();
                                MainContent.allSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                            }
                            break;
                        case "system_update":
                            // The counter is raised before the modal dialog opens and is not
                            // lowered in this handler.
                            MainContent.self.UpdateConfirmDialogCount++;
                            DialogWindow dw = new DialogWindow(1, true);
                            // The dialog gets the main window as owner only when the main window
                            // is in use and loaded. In every case the dialog is centred on the
                            // screen.
                            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded == true)
                            {
                                dw.Owner = Application.Current.MainWindow;
                                Application.Current.MainWindow.Activate();
                            }
                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            // ShowDialog blocks until the dialog closes, so this handler does not
                            // return before then.
                            dw.ShowDialog();
                            break;
                        case "trace_account_group":
                            // TW always uses the standalone window, whatever DoNotShowMainWindow
                            // holds.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                //TS專屬設定
                                if (MainContent.tradeAccountGroupWin == null || MainContent.tradeAccountGroupWin.IsLoaded == false)
                                    MainContent.tradeAccountGroupWin = new SystemManager.TradeAccountGroupWindow();
                                MainContent.tradeAccountGroupWin.Show();
                                MainContent.tradeAccountGroupWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.tradeAccountGroupWin);
                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (MainContent.tradeAccountGroupWin == null || MainContent.tradeAccountGroupWin.IsLoaded == false)
                                        MainContent.tradeAccountGroupWin = new SystemManager.TradeAccountGroupWindow();
                                    MainContent.tradeAccountGroupWin.Show();
                                    MainContent.tradeAccountGroupWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.tradeAccountGroupWin);
                                }
                                else
                                {
                                    if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                        MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                    // The all-settings window opens at section 1, sub-page 0, for
                                    // this command.
                                    MainContent.allSettingWin.ChangeSettingSection(1, 0);
                                    MainContent.allSettingWin.Show();
                                    MainContent.allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                                }
                            }
                            break;
                        case "quote":
                            if (MainContent.quoteWin == null || MainContent.quoteWin.IsLoaded == false)
                                MainContent.quoteWin = new SystemManager.QuoteAccountWindow();
                            MainContent.quoteWin.Show();
                            MainContent.quoteWin.Activate();
                            Common.ShowWindowInCurrentScreen(MainContent.quoteWin);
                            break;
                        case "price_display":
                            if (MainContent.priceWin == null || MainContent.priceWin.IsLoaded == false)
                                MainContent.priceWin = new SystemManager.PriceDisplayWindow();
                            MainContent.priceWin.Show();
                            MainContent.priceWin.Activate();
                            Common.ShowWindowInCurrentScreen(MainContent.priceWin);
                            break;
                        case "mc_alertTopic":
                            object alertResult = null;
                            // Publishes ALERT_TOPIC with value 0 and "MCTraderTrade". The result
                            // object is not read.
                            MainContent.memberAPI.TopicPublish("ALERT_TOPIC", 0, "MCTraderTrade", ref alertResult);
                            Func.SystemLogger(LogStatus.Debug, this, "TopicPublish ALERT_TOPIC 0");
                            break;
                        case "mc_changeHot":
                            // The owner is set up inside a try block. If reading the main window
                            // throws, the dialog is set up as a standalone window: centred, shown
                            // in the taskbar, and titled with the login-window title resource plus
                            // the culture-specific Postfix setting.
                            DialogWindow dw2 = new DialogWindow(49, true);
                            try
                            {
                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded == true)
                                {
                                    dw2.Owner = Application.Current.MainWindow;
                                }
                                // Only MainWindowPostfix "4" centres the dialog on this path.
                                // Otherwise it keeps its own default startup location.
                                if (MainWindowPostfix == "4")
                                    dw2.WindowStartupLocation = WindowStartupLocation.CenterScreen;                            
                            }
                            catch (Exception)
                            {
                                dw2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                dw2.ShowInTaskbar = true;
                                dw2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                            }
                            dw2.ShowDialog();
                            // MCCHANGEHOT is published only when the dialog was confirmed. A
                            // cancelled or closed dialog leaves DialogResult null or false.
                            if (dw2.DialogResult != null && dw2.DialogResult == true)
                            {
                                object hotResult = null;
                                MainContent.memberAPI.TopicPublish("MCCHANGEHOT", 1, "", ref hotResult);
                                Func.SystemLogger(LogStatus.Debug, this, "TopicPublish MCCHANGEHOT 1");
                            }
                            break;
                        case "general_setting":
                            {
                                // The break inside the braces leaves the whole switch, so with
                                // DoNotShowMainWindow "1" this command does nothing.
                                if (MainContent.DoNotShowMainWindow == "1")
                                    break;
                                if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                    MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                MainContent.allSettingWin.ChangeSettingSection(1, 8);
                                MainContent.allSettingWin.Show();
                                MainContent.allSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                            }
                            break;
                        case "risk_setting":
                            // Under TW a reused riskWin reloads riskSetting first, so it shows
                            // current values. A newly created window skips Reload.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                //TS專屬設定
                                if (MainContent.riskWin == null || MainContent.riskWin.IsLoaded == false)
                                {
                                    MainContent.riskWin = new SystemManager.RiskSettingWindow();
                                }
                                else
                                {
                                    MainContent.riskSetting.Reload();
                                }
                                MainContent.riskWin.Show();
                                MainContent.riskWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.riskWin);
                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (MainContent.riskWin == null || MainContent.riskWin.IsLoaded == false)
                                    {
                                        MainContent.riskWin = new SystemManager.RiskSettingWindow();
                                    }
                                    else
                                    {
                                        MainContent.riskSetting.Reload();
                                    }
                                    MainContent.riskWin.Show();
                                    MainContent.riskWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.riskWin);
                                }
                                else
                                {
                                    // Reload runs whenever allSettingWin is reused, even if that
                                    // window was last showing a different section.
                                    if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                    {
                                        MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                    }
                                    else
                                    {
                                        MainContent.riskSetting.Reload();
                                    }
                                    MainContent.allSettingWin.ChangeSettingSection(1, 1);
                                    MainContent.allSettingWin.Show();
                                    MainContent.allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                                }                                
                            }
                            break;
                        case "mcgo_setting":
                            // This case works the same for every version type, and a reused window
                            // refreshes through mcgoWin.Reload.
                            if (MainContent.mcgoWin == null || MainContent.mcgoWin.IsLoaded == false)
                                MainContent.mcgoWin = new SystemManager.MCgoSettingWindow();
                            else
                                MainContent.mcgoWin.Reload();
                            MainContent.mcgoWin.Show();
                            MainContent.mcgoWin.Activate();
                            Common.ShowWindowInCurrentScreen(MainContent.mcgoWin);
                            break;
                        case "layout_setting":
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (MainContent.layoutSettingWin == null || MainContent.layoutSettingWin.IsLoaded == false)
                                    MainContent.layoutSettingWin = new LayoutSettingWindow();
                                MainContent.layoutSettingWin.Show();
                                MainContent.layoutSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.layoutSettingWin);
                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (MainContent.layoutSettingWin == null || MainContent.layoutSettingWin.IsLoaded == false)
                                        MainContent.layoutSettingWin = new LayoutSettingWindow();
                                    MainContent.layoutSettingWin.Show();
                                    MainContent.layoutSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.layoutSettingWin);
                                }
                                else
                                {
                                    if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                        MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                    MainContent.allSettingWin.ChangeSettingSection(3);
                                    MainContent.allSettingWin.Show();
                                    MainContent.allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                                }
                            }
                            break;
                        case "layout":
                            // The header text is the layout name, so an item without a header does
                            // nothing.
                            if (item.Header == null)
                                break;
                            // run_as_appid is cleared before the EnableLayout check, so it is
                            // emptied even when layouts are disabled.
                            MainContent.run_as_appid = "";
                            Func.SystemLogger(LogStatus.Debug, this, "清空 run_as_appid 變數");
                            string layoutName = item.Header.ToString();
                            // EnableLayout defaults to "0", so loading is skipped unless the
                            // setting is exactly "1".
                            if (Func.GetAppGlobalPermanentData("EnableLayout", "0", false) != "1")
                                break;
                            //先全關畫面
                            KillProcess("Apps", false, true);
                            //清空清單
                            MainContent.hash_layout_appid.Clear();
                            MainContent.layout_list_app.Clear();
                            // LayoutSetting.self loads the layout when it exists. Otherwise
                            // WorkSpace.self loads it, and both get the same name.
                            if (LayoutSetting.self == null)
                            {
                                SystemManager.WorkSpace.self.LoadLayout(layoutName);
                            }
                            else
                            {
                                LayoutSetting.self.LoadLayout(layoutName);
                            }
                            break;

                        case "sliced_setting":
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                //TS專屬設定
                                if (MainContent.slicedWin == null || MainContent.slicedWin.IsLoaded == false)
                                {
                                    MainContent.slicedWin = new SlicedSettingWindow();
                                    // The shared slicedSetting control becomes the child of the
                                    // new window's border. A reused window only reloads that
                                    // control.
                                    MainContent.slicedWin.border.Child = MainContent.slicedSetting;
                                }
                                else
                                {
                                    MainContent.slicedSetting.Reload();
                                }
                                MainContent.slicedWin.Show();
                                MainContent.slicedWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.slicedWin);
                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (MainContent.slicedWin == null || MainContent.slicedWin.IsLoaded == false)
                                    {
                                        MainContent.slicedWin = new SlicedSettingWindow();
                                        MainContent.slicedWin.border.Child = MainContent.slicedSetting;
                                    }
                                    else
                                    {
                                        MainContent.slicedSetting.Reload();
                                    }
                                    MainContent.slicedWin.Show();
                                    MainContent.slicedWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.slicedWin);
                                }
                                else
                                {
                                    if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                    {
                                        MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                    }
                                    else
                                    {
                                        // Reload runs on slicedSetting whenever allSettingWin is
                                        // reused.
                                        MainContent.slicedSetting.Reload();
                                    }
                                    MainContent.allSettingWin.ChangeSettingSection(1, 2);
                                    MainContent.allSettingWin.Show();
                                    MainContent.allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                                }                                
                            }
                            break;
                        case "invest_setting":
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                //TS專屬設定
                                if (MainContent.investWin == null || MainContent.investWin.IsLoaded == false)
                                {
                                    MainContent.investWin = new InvestGroupSettingWindow();
                                }
                                else
                                {
                                    // Under TW a reused investWin reloads investGropuSetting
                                    // before it is shown.
                                    MainContent.investGropuSetting.Reload();
                                }
                                MainContent.investWin.Show();
                                MainContent.investWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.investWin);
                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (MainContent.investWin == null || MainContent.investWin.IsLoaded == false)
                                    {
                                        MainContent.investWin = new InvestGroupSettingWindow();
                                    }
                                    else
                                    {
                                        MainContent.investGropuSetting.Reload();
                                    }
                                    MainContent.investWin.Show();
                                    MainContent.investWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.investWin);
                                }
                                else
                                {
                                    if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                    {
                                        MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                    }
                                    else
                                    {
                                        MainContent.investGropuSetting.Reload();
                                    }
                                    MainContent.allSettingWin.ChangeSettingSection(1, 3);
                                    MainContent.allSettingWin.Show();
                                    MainContent.allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                                }                                
                            }
                            break;
                        case "trade_preference":
                            {
                                // This command and the next three do nothing under TW or with
                                // DoNotShowMainWindow "1". Each break leaves the whole switch.
                                if (Common.version_type == Common.VersionType.TW)
                                    break;
                                if (MainContent.DoNotShowMainWindow == "1")
                                    break;
                                if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                {
                                    MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                }
                                else
                                {
                                    // A reused window reloads tradePreference. The adjusted price,
                                    // market convert and position transfer cases do the same,
                                    // differing only in sub-page (7, 9 and 10).
                                    MainContent.tradePreference.Reload();
                                }
                                MainContent.allSettingWin.ChangeSettingSection(1, 4);
                                MainContent.allSettingWin.Show();
                                MainContent.allSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                            }
                            break;
                        case "adjusted_price_setting":
                            {
                                if (Common.version_type == Common.VersionType.TW)
                                    break;
                                if (MainContent.DoNotShowMainWindow == "1")
                                    break;
                                if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                {
                                    MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                }
                                else
                                {
                                    MainContent.tradePreference.Reload();
                                }
                                MainContent.allSettingWin.ChangeSettingSection(1, 7);
                                MainContent.allSettingWin.Show();
                                MainContent.allSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                            }
                            break;
                        case "market_convert_setting":
                            {
                                if (Common.version_type == Common.VersionType.TW)
                                    break;
                                if (MainContent.DoNotShowMainWindow == "1")
                                    break;
                                if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                {
                                    MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                }
                                else
                                {
                                    MainContent.tradePreference.Reload();
                                }
                                MainContent.allSettingWin.ChangeSettingSection(1, 9);
                                MainContent.allSettingWin.Show();
                                MainContent.allSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                            }
                            break;
                        case "position_transfer_setting":
                            {
                                if (Common.version_type == Common.VersionType.TW)
                                    break;
                                if (MainContent.DoNotShowMainWindow == "1")
                                    break;
                                if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                {
                                    MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                }
                                else
                                {
                                    MainContent.tradePreference.Reload();
                                }
                                MainContent.allSettingWin.ChangeSettingSection(1, 10);
                                MainContent.allSettingWin.Show();
                                MainContent.allSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                            }
                            break;
                        case "tcore_greeks_setting":
                            // The greeks window works the same for every version type, with no
                            // reload on reuse.
                            if (MainContent.greeksSettingWin == null || MainContent.greeksSettingWin.IsLoaded == false)
                                MainContent.greeksSettingWin = new SystemManager.GreeksSettingWindow2();
                            MainContent.greeksSettingWin.Show();
                            MainContent.greeksSettingWin.Activate();
                            Common.ShowWindowInCurrentScreen(MainContent.greeksSettingWin);
                            break;
                        case "chasing_setting":
                            // Same structure as risk_setting, using chasingSetting.Reload on reuse
                            // and sub-page 11 in the all-settings path.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                //TS專屬設定
                                if (MainContent.chasingSettingWin == null || MainContent.chasingSettingWin.IsLoaded == false)
                                    MainContent.chasingSettingWin = new SystemManager.ChasingSettingWindow();
                                else
                                    MainContent.chasingSetting.Reload();
                                MainContent.chasingSettingWin.Show();
                                MainContent.chasingSettingWin.Activate();
                                Common.ShowWindowInCurrentScreen(MainContent.chasingSettingWin);
                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (MainContent.chasingSettingWin == null || MainContent.chasingSettingWin.IsLoaded == false)
                                        MainContent.chasingSettingWin = new SystemManager.ChasingSettingWindow();
                                    else
                                        MainContent.chasingSetting.Reload();
                                    MainContent.chasingSettingWin.Show();
                                    MainContent.chasingSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.chasingSettingWin);
                                }
                                else
                                {
                                    if (MainContent.allSettingWin == null || MainContent.allSettingWin.IsLoaded == false)
                                        MainContent.allSettingWin = new SystemManager.AllSettingWindow();
                                    else
                                        MainContent.chasingSetting.Reload();
                                    MainContent.allSettingWin.ChangeSettingSection(1, 11);
                                    MainContent.allSettingWin.Show();
                                    MainContent.allSettingWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.allSettingWin);
                                }
                            }
                            break;
                        case "announcement":
                            // Unlike the other windows, the announcement window is only shown: it
                            // is not activated or moved to the current screen.
                            if (MainContent.announceWin == null || MainContent.announceWin.IsLoaded == false)
                                MainContent.announceWin = new AnnouncementWindow();
                            MainContent.announceWin.Show();
                            break;
                        case "import_layout":
                            // Import, export and restore all work on the layout named "Default".
                            ImportLayout("Default");
                            break;
                        case "export_layout":   
                            
                            if(Common.version_type == Common.VersionType.TW)
                            {
                                // Under TW with page9 present, a background thread publishes
                                // AppManager_Command 7, waits one second, then saves the "Default"
                                // layout through page9. Exceptions on that thread are dropped.
                                if (MainContent.page9 != null)
                                    new Thread(() => {
                                        try
                                        {
                                            object cmdResult = "";
                                            MainContent.memberAPI.TopicPublish("AppManager_Command", 7, "", ref cmdResult);
                                            Func.SystemLogger(LogStatus.Debug, this, "[CloseSystem] AppManager_Command " + 7);
                                            Thread.Sleep(1000);
                                            MainContent.page9.SaveLayout("Default",false);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }).Start();
                            }
                            // ExportLayout runs at once on the calling thread and does not wait
                            // for the background save above.
                            ExportLayout("Default");
                            break;
                        case "restore_default_setting":
                            RestoreDefaultSetting("Default");
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    //系統訊息
                    Image o = sender as Image;
                    // A sender that is not a MenuItem opens the system message log only if it is
                    // an Image tagged "system_message". Other senders are ignored, and an Image
                    // with a null Tag throws into the catch block.
                    if (o != null && o.Tag.ToString() == "system_message")
                    {
                        ShowSystemMessageLog();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in a command is logged and swallowed, so one bad menu action does
                // not stop later clicks from being handled.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
