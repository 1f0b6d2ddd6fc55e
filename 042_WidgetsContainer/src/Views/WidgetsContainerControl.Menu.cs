/*
 * Builds the container's menu bar and handles its commands. InitializeMenu adds FILE and EDIT for
 * the main window only, then WIDGETS from the menu manager, and APPS unless a start region or the
 * mini mode flag is set. While building, it fills the start-up parameter, child window, title and
 * menu context lookups and subscribes to each menu context. The recent file and workspace submenus
 * are rebuilt from WorkSpace\UserSetting.ini by GetRecent each time FILE opens or takes a drop;
 * SaveRecent keeps those lists. The settings items publish window topics through the quote
 * service.
 */
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainer.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Needs PART_Menu, isChildWindow, menuManagerFactory, favoritesSeparator and the
        /// WidgetsMenuItem style to be ready. Top-level menus are appended in the order FILE, EDIT,
        /// WIDGETS, APPS, so that order is the left-to-right order on the bar.
        /// </summary>
        private void InitializeMenu()
        {
            #region FILE
            // Child windows get no FILE menu, so item_recentFiles stays null there and GetRecent
            // leaves the recent-file list alone.
            if (!isChildWindow)
            {
                MenuItem item_file = new MenuItem();
                item_file.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File", "FILE").ToString();
                this.PART_Menu.Items.Add(item_file);
                MenuItem item_newPage = new MenuItem();
                item_newPage.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.NewPage", "New Page").ToString();
                // Every FILE command shares MenuItem_Click, which picks the action from the Tag
                // string. A new command needs a matching case there, or its click does nothing.
                item_newPage.Click += MenuItem_Click;
                item_newPage.Tag = "NewPage";
                item_file.Items.Add(item_newPage);
                MenuItem item_openFile = new MenuItem();
                item_openFile.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.OpenFile", "Open File...").ToString();
                item_openFile.Click += MenuItem_Click;
                item_openFile.Tag = "OpenFile";
                item_file.Items.Add(item_openFile);
                MenuItem item_reloadPage = new MenuItem();
                item_reloadPage.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.ReloadPage", "Reload Page").ToString();
                item_reloadPage.Click += MenuItem_Click;
                item_reloadPage.Tag = "ReloadPage";
                item_file.Items.Add(item_reloadPage);
                MenuItem item_restoreDefaultPage = new MenuItem();
                item_restoreDefaultPage.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.RestoreDefaultPage", "Restore Default Page").ToString();
                item_restoreDefaultPage.Click += MenuItem_Click;
                item_restoreDefaultPage.Tag = "RestoreDefaultPage";
                item_file.Items.Add(item_restoreDefaultPage);
                item_file.Items.Add(new Separator());
                MenuItem item_savePage = new MenuItem();
                item_savePage.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.SavePage", "Save Page").ToString();
                item_savePage.Click += MenuItem_Click;
                item_savePage.Tag = "SavePage";
                item_file.Items.Add(item_savePage);
                MenuItem item_saveAllPages = new MenuItem();
                item_saveAllPages.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.SaveAllPages", "Save All Pages").ToString();
                item_saveAllPages.Click += MenuItem_Click;
                item_saveAllPages.Tag = "SaveAllPages";
                item_file.Items.Add(item_saveAllPages);
                item_file.Items.Add(new Separator());
                // Recent Files has no Click handler and no children yet. GetRecent fills it each
                // time FILE opens.
                MenuItem item_recentFile = new MenuItem();
                item_recentFile.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.RecentFiles", "Recent Files").ToString();
                item_file.Items.Add(item_recentFile);
                // The field keeps the submenu so GetRecent can clear and refill it later.
                // GetRecent skips the recent-file list while this is null.
                item_recentFiles = item_recentFile;
                item_file.Items.Add(new Separator());

                MenuItem item_exit = new MenuItem();
                item_exit.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.Exit", "Exit").ToString();
                item_exit.Click += MenuItem_Click;
                item_exit.Tag = "Exit";
                item_file.Items.Add(item_exit);

                // Both drop events and opening the submenu call GetRecent, so the list reflects
                // UserSetting.ini at that moment.
                item_file.PreviewDrop += File_PreviewDrop;
                item_file.Drop += File_Drop;
                item_file.SubmenuOpened += File_SubmenuOpened;
            }
            #endregion

            #region EDIT
            if (!isChildWindow)
            {
                MenuItem item_edit = new MenuItem();
                item_edit.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.Edit", "EDIT").ToString();
                this.PART_Menu.Items.Add(item_edit);

                MenuItem item_tradeConn = new MenuItem();
                item_tradeConn.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.TradeConn", "Trade Connect").ToString();
                item_tradeConn.Click += TradeConn_Click;
                item_edit.Items.Add(item_tradeConn);

                // Each optional item uses a default of "1" for its flag. The item is shown unless
                // the stored value is something other than "1".
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableTradeAccountGroup", "1", false) == "1")
                {
                    MenuItem item_groupAcc = new MenuItem();
                    item_groupAcc.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.GroupAccount", "Group Account").ToString();
                    item_groupAcc.Click += GroupAcc_Click;
                    item_edit.Items.Add(item_groupAcc);
                }

                MenuItem item_quoteConn = new MenuItem();
                item_quoteConn.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.QuoteConn", "Quote Connect").ToString();
                item_quoteConn.Click += QuoteConn_Click;
                item_edit.Items.Add(item_quoteConn);

                item_edit.Items.Add(new Separator());

                MenuItem item_generalSetting = new MenuItem();
                item_generalSetting.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.GeneralSetting", "General Setting").ToString();
                item_generalSetting.Click += GeneralSetting_Click;
                item_edit.Items.Add(item_generalSetting);

                if (I4Framework.Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "1")
                {
                    MenuItem item_riskSetting = new MenuItem();
                    item_riskSetting.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.RiskSetting", "Risk Setting").ToString();
                    item_riskSetting.Click += RiskSetting_Click;
                    item_edit.Items.Add(item_riskSetting);
                }

                MenuItem item_sliceSetting = new MenuItem();
                item_sliceSetting.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.SliceSetting", "Slice Setting").ToString();
                item_sliceSetting.Click += SliceSetting_Click;
                item_edit.Items.Add(item_sliceSetting);

                if (I4Framework.Func.GetAppGlobalPermanentData("InvestGroupSetting", "1", false) == "1")
                {
                    MenuItem item_investGroup = new MenuItem();
                    item_investGroup.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.InvestGroupSetting", "Invest Group Setting").ToString();
                    item_investGroup.Click += InvestGroup_Click;
                    item_edit.Items.Add(item_investGroup);
                }

                MenuItem item_tradePref = new MenuItem();
                item_tradePref.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.TradePreferenceSetting", "Trade Preference").ToString();
                item_tradePref.Click += TradePreference_Click;
                item_edit.Items.Add(item_tradePref);

                MenuItem item_marketConvert = new MenuItem();
                item_marketConvert.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.MarketConvertSetting", "Market Convert Setting").ToString();
                item_marketConvert.Click += MarketConvert_Click;
                item_edit.Items.Add(item_marketConvert);

                MenuItem item_greeksSetting = new MenuItem();
                item_greeksSetting.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.GreeksSetting", "Greeks Setting").ToString();
                item_greeksSetting.Click += GreeksSetting_Click;
                // The Greeks item starts collapsed. The field below keeps it so its Visibility can
                // be changed after the menu is built.
                item_greeksSetting.Visibility = Visibility.Collapsed;
                item_edit.Items.Add(item_greeksSetting);
                // this.item_greeksSetting is the field; the plain item_greeksSetting on the right
                // is the local just built.
                this.item_greeksSetting = item_greeksSetting;

                if (I4Framework.Func.GetAppGlobalPermanentData("EnableChasingSetting", "1", false) == "1")
                {
                    MenuItem item_chasingSetting = new MenuItem();
                    item_chasingSetting.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.ChasingSetting", "Chasing Setting").ToString();
                    item_chasingSetting.Click += ChasingSetting_Click;
                    item_edit.Items.Add(item_chasingSetting);
                }

                {
                    item_edit.Items.Add(new Separator());
                    MenuItem item_systemSetting = new MenuItem();
                    item_systemSetting.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.SystemSetting", "System Setting").ToString();
                    item_systemSetting.Click += SystemSetting_Click;
                    item_edit.Items.Add(item_systemSetting);
                }
            }
            #endregion

            #region WIDGETS
            // The result is cast with "as". If MakeMenu returns anything other than a
            // List<MenuItem>, items is null and the foreach below throws.
            var items = this.menuManagerFactory.FetchMenuManager().MakeMenu(this.OnClick, WidgetsContainerModule.LanguageSupport) as List<MenuItem>;
            widgets = new MenuItem();
            // favoritesSeparator is the first child of WIDGETS and starts collapsed, so it takes
            // no space until its Visibility is changed.
            widgets.Items.Add(this.favoritesSeparator);
            this.favoritesSeparator.Visibility = Visibility.Collapsed;
            widgets.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.Widgets", "WIDGETS").ToString();
            List<MenuItem> menu_list = new List<MenuItem>();
            // The entries are copied into a separate list first, and then each is added under
            // WIDGETS.
            foreach (var item in items)
                menu_list.Add(item);
            foreach (MenuItem menu_item in menu_list)
            {
                // Each widget group gets the control's WidgetsMenuItem style for its own children,
                // not for the group header.
                menu_item.ItemContainerStyle = this.Resources["WidgetsMenuItem"] as Style;

                widgets.Items.Add(menu_item);

                //load menu template.
                string menuPath = I4Framework.Prop.AppCulturePath + "widget_menu.txt";
                if (!File.Exists(menuPath))
                    menuPath = I4Framework.Prop.AppRootPath + "widget_menu.txt";
                if (File.Exists(menuPath))
                {
                    using (StreamReader reader1 = new StreamReader(menuPath))
                    {
                        string line1 = null;
                        while ((line1 = reader1.ReadLine()) != null)
                        {
                            // Blank lines and lines starting with "[" are skipped. Every other
                            // line needs at least two comma-separated fields; the third and fourth
                            // are optional and default to "".
                            if (line1.Trim() != "" && !line1.StartsWith("["))
                            {
                                var items2 = line1.Trim().Split(',');
                                string dll = items2[0];
                                string opt = items2[1];
                                string newChildWindow = "";
                                string startUpParam = "";
                                if (items2.Length > 2)
                                    newChildWindow = items2[2];
                                if (items2.Length > 3)
                                    startUpParam = items2[3];
                                // Keyed by the second field, which is later matched against a
                                // sub-item's header text. A repeated key keeps the last line's
                                // values, so re-reading the file for each group gives the same
                                // result.
                                dict_StartUpParam[opt] = startUpParam;
                                dict_NewChildWindow[opt] = newChildWindow;
                            }
                        }
                        reader1.Dispose();
                    }
                }
                // Only sub-items whose Tag is a MenuContext are indexed. Separators or other items
                // with no such Tag pass through unchanged.
                foreach (MenuItem sub_item in menu_item.Items)
                {
                    MenuContext menuContext;
                    if ((menuContext = sub_item.Tag as MenuContext) != null)
                    {
                        string title1 = sub_item.Header.ToString();
                        string startUpParam = "";
                        if (dict_StartUpParam.ContainsKey(title1))
                            startUpParam = dict_StartUpParam[title1];
                        // The title key is the region type alone, or the region type with the
                        // start-up parameter appended. For example, region R with parameter P is
                        // stored under "RP", and with no parameter under "R". This lets two
                        // entries of one region type keep separate titles.
                        if (string.IsNullOrEmpty(startUpParam))
                            dict_regionType_title[menuContext.RegionType.ToString()] = sub_item.Header.ToString();
                        else
                            dict_regionType_title[menuContext.RegionType.ToString() + startUpParam] = sub_item.Header.ToString();
                        // The context lookup is keyed by region type only, so a later sub-item
                        // with the same region type replaces the earlier context.
                        dict_regionType_menuContext[menuContext.RegionType.ToString()] = menuContext;
                    }
                }
            }
            // In mini mode with widget mode on, every WIDGETS child moves to the mini-mode
            // button's context menu. WIDGETS is still added to the bar, but empty.
            if (this.MiniMode == 1 && this.MiniModeWidget == 1)
            {
                // A snapshot is needed because Items is changed inside the loop. Each entry is
                // removed before it is re-added, since a WPF element can have only one logical
                // parent.
                foreach (var it in widgets.Items.Cast<object>().ToList())
                {
                    widgets.Items.Remove(it);
                    MiniModeMenu.self.btn_widget.ContextMenu.Items.Add(it);
                }
            }
            this.PART_Menu.Items.Add(widgets);
            #endregion
            #region apps
            // APPS appears only when no start region type was given and the Master2_MiniMode flag
            // is not "1". Otherwise item_apps is not set here.
            if (string.IsNullOrEmpty(start_regionType) && I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "", false) != "1")
            {
                MenuItem item_apps = new MenuItem();
                item_apps.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.Apps", "Apps").ToString();
                this.PART_Menu.Items.Add(item_apps);
                this.item_apps = item_apps;
                // This starting separator and any other separators are removed and rebuilt by
                // Item_apps_SubmenuOpened on each opening.
                item_apps.Items.Add(new Separator());
                // If the border_appstore resource or the item setup fails, the error is logged and
                // APPS is still added, just without the AppStore entry.
                try
                {
                    MenuItem appstore = new MenuItem();
                    // The "AppStore" tag is what Item_apps_SubmenuOpened uses to keep this entry
                    // while it clears the rest.
                    appstore.Tag = "AppStore";
                    appstore.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.AppStore", "AppStore").ToString();
                    appstore.Click += Item_appstore_Click;
                    appstore.Icon = this.Resources["border_appstore"] as Border;
                    item_apps.Items.Add(appstore);
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }

                item_apps.SubmenuOpened += Item_apps_SubmenuOpened;
            }
            #endregion

            // Every context from the menu manager is recorded by region type and watched, so
            // property changes reach MenuContext_PropertyChanged. Calling InitializeMenu again
            // would add the same contexts and handlers a second time.
            foreach (var context in this.menuManagerFactory.FetchMenuManager().GetAllMenuContext())
            {
                this.menuContextMap.Add(context.RegionType, context);
                context.PropertyChanged += MenuContext_PropertyChanged;
            }
        }

        /// <summary>
        /// The sender's Tag holds a full page file path, and nothing happens unless that file
        /// exists. In mini mode, a page whose file name also exists under WorkSpace opens in a
        /// child process. Otherwise the page opens in place through OpenDefinedPage.
        /// </summary>
        public void MenuItem_page_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item.Tag != null)
            {
                string filePath = item.Tag.ToString();
                if (File.Exists(filePath))
                {
                    // 如果是精简界面，则打开open在目录下读取的界面
                    if (1 == this.MiniMode)
                    {
                        // 得到文件名
                        var fileName = new FileInfo(filePath).Name;
                        // WorkSpace is taken as a folder beside the entry assembly, the same base
                        // that GetRecent, SaveRecent and the restore methods use.
                        FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                        // 判断工作目录下有没有这个文件
                        if (File.Exists(fileInfo.Directory.FullName + "\\WorkSpace\\" + fileName))
                        {
                            // If any silent window process is listed, that window is woken with
                            // the file name instead of starting a new process.
                            if (list_silent_window_pid.Count > 0)
                            {
                                this.WakeUpSilentWindow(fileName);
                                return;
                            }
                            // A fresh 32-character hex GUID is recorded in childGuidHashSet before
                            // the child process starts, so the new child can be matched by it. The
                            // file name is passed twice to StartChildProcess.
                            string guid = Guid.NewGuid().ToString("N");
                            this.childGuidHashSet.Add(guid);
                            this.StartChildProcess(guid, fileName, fileName);
                        }
                        else
                        {
                            this.OpenDefinedPage(item.Tag.ToString());
                        }
                    }
                    else
                    {
                        this.OpenDefinedPage(item.Tag.ToString());
                    }

                }
            }

        }
        #region File
        /// <summary>
        /// 展开菜单 点击后，获取最近的和已打开的投组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void File_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            //刷新最近列表
            GetRecent();
        }
        /// <summary>
        /// 投组文件拖动时，获取显示最近使用的投组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void File_Drop(object sender, DragEventArgs e)
        {
            // Dropping onto FILE only refreshes the recent lists; the dropped data itself is not
            // read here.
            GetRecent();
        }
        /// <summary>
        /// 投组文件拖动时，获取显示最近使用的投组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void File_PreviewDrop(object sender, DragEventArgs e)
        {
            GetRecent();
        }

        /// <summary>
        /// Rebuilds Recent Files and Recent Workspaces from the Framework section of
        /// WorkSpace\UserSetting.ini. A missing submenu field skips its part, and any exception is
        /// logged rather than thrown to the menu event.
        /// </summary>
        private void GetRecent()
        {
            try
            {
                FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                string workSpaceDir = fileInfo.Directory.FullName + "\\WorkSpace\\";
                string filePath = workSpaceDir + "UserSetting.ini";
                if (null != this.item_recentFiles)
                {
                    // The mini-mode copy is cleared together with the main list, so both are
                    // rebuilt from the same comma-separated RecentFiles value.
                    this.item_recentFiles.Items.Clear();
                    if (null != MiniModeMenu.self)
                        MiniModeMenu.self.menuItem_recentFiles.Items.Clear();
                    int menuCount = 0;
                    var recentFiles = TCoreAPI.Util.ReadString("Framework", "RecentFiles", "", filePath, "utf-8");
                    if (!string.IsNullOrEmpty(recentFiles))
                    {
                        foreach (var f in recentFiles.Split(','))
                        {
                            // menuCount is increased only when a mini-mode copy is added. Without
                            // a mini-mode menu, the 20-entry stop is never reached, and the list
                            // length is bounded only by what SaveRecent keeps.
                            if (menuCount >= 20)
                                break;
                            string paghName = f;
                            // Each stored name becomes a file name by prefixing PAGE_FILE. Names
                            // whose file ends in "_last" are skipped, so the automatic last-page
                            // file is not offered.
                            string paghFile = PAGE_FILE + paghName;
                            if (paghFile == "page_last" || paghFile.EndsWith("_last"))
                                continue;
                            // Entries whose file is gone from WorkSpace are left out of the menu
                            // but stay in UserSetting.ini.
                            if (File.Exists(workSpaceDir + paghFile))
                            {
                                MenuItem menu_item = new MenuItem();
                                menu_item.Click += Item_recentPage_Click;
                                menu_item.Header = paghName;
                                // The main list's items call Item_recentPage_Click and load the
                                // page in this window. The mini-mode copies call
                                // Item_recentPage_Click_from_MiniMode and may open a child process
                                // instead.
                                menu_item.Tag = paghFile;
                                this.item_recentFiles.Items.Add(menu_item);
                                if (null != MiniModeMenu.self)
                                {
                                    menu_item = new MenuItem();
                                    menu_item.FontSize = 13;
                                    menu_item.Click += Item_recentPage_Click_from_MiniMode;
                                    menu_item.Header = paghName;
                                    menu_item.Tag = paghFile;
                                    MiniModeMenu.self.menuItem_recentFiles.Items.Add(menu_item);
                                    menuCount++;
                                }
                            }
                        }
                    }
                    // An empty list gets a single disabled "None" entry, so the submenu never
                    // opens blank.
                    if (item_recentFiles.Items.Count == 0)
                    {
                        MenuItem menu_item = new MenuItem();
                        menu_item.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.None", "None").ToString();
                        menu_item.IsEnabled = false;
                        this.item_recentFiles.Items.Add(menu_item);
                    }
                }
                if (null != this.item_recentWorkspaces)
                {
                    this.item_recentWorkspaces.Items.Clear();
                    var recentWorkspaces = TCoreAPI.Util.ReadString("Framework", "RecentWorkspaces", "", filePath, "utf-8");
                    // filePath is reused for Layout.ini here. A workspace name is listed only if
                    // Layout.ini has a section with that exact name, and "last" is always skipped.
                    filePath = workSpaceDir + "Layout.ini";
                    var sections = TCoreAPI.Util.ReadSections(filePath);
                    if (!string.IsNullOrEmpty(recentWorkspaces))
                    {
                        foreach (var f in recentWorkspaces.Split(','))
                        {
                            if (f == "last")
                                continue;
                            if (sections.Contains(f))
                            {
                                string name = f;
                                MenuItem menu_item = new MenuItem();
                                menu_item.Click += Item_recentLayout_Click;
                                menu_item.Header = name;
                                menu_item.Tag = name;
                                this.item_recentWorkspaces.Items.Add(menu_item);
                            }
                        }
                    }
                    if (item_recentWorkspaces.Items.Count == 0)
                    {
                        MenuItem menu_item = new MenuItem();
                        menu_item.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.None", "None").ToString();
                        menu_item.IsEnabled = false;
                        this.item_recentWorkspaces.Items.Add(menu_item);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Type 0 updates RecentWorkspaces and type 1 updates RecentFiles; any other type writes
        /// nothing. In both, the name "last" is ignored, and other names move to the front of a
        /// comma list kept to 10 entries.
        /// </summary>
        private void SaveRecent(int type, string name)
        {
            FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
            string filePath = fileInfo.Directory.FullName + "\\WorkSpace\\" + "UserSetting.ini";
            if (type == 0)
            {
                if (name != "last")
                {
                    var recentWorkspaces = TCoreAPI.Util.ReadString("Framework", "RecentWorkspaces", "", filePath, "utf-8");
                    if (!string.IsNullOrEmpty(recentWorkspaces))
                    {
                        var list = recentWorkspaces.Split(',').ToList();
                        // Removing an existing copy first keeps each name once. For example,
                        // "a,b,c" saved with "b" becomes "b,a,c", and saved with "d" becomes
                        // "d,a,b,c".
                        if (list.Contains(name))
                            list.Remove(name);
                        list.Insert(0, name);
                        // Entries are dropped from the end until 10 remain, so the oldest names go
                        // first.
                        while (list.Count > 10)
                            list.Remove(list.Last());
                        recentWorkspaces = string.Join(",", list);
                    }
                    else
                    {
                        // With no stored value, the list starts as just this name.
                        recentWorkspaces = name;
                    }
                    TCoreAPI.Util.WriteString("Framework", "RecentWorkspaces", recentWorkspaces, filePath, "utf-8");
                }
            }
            else if (type == 1)
            {
                if (name != "last")
                {
                    var recentFiles = TCoreAPI.Util.ReadString("Framework", "RecentFiles", "", filePath, "utf-8");
                    if (!string.IsNullOrEmpty(recentFiles))
                    {
                        var list = recentFiles.Split(',').ToList();
                        if (list.Contains(name))
                            list.Remove(name);
                        list.Insert(0, name);
                        while (list.Count > 10)
                            list.Remove(list.Last());
                        recentFiles = string.Join(",", list);
                    }
                    else
                    {
                        recentFiles = name;
                    }
                    TCoreAPI.Util.WriteString("Framework", "RecentFiles", recentFiles, filePath, "utf-8");
                }
            }
        }
        /// <summary>
        /// The Tag holds the page file name under WorkSpace. Like the mini-mode branch of
        /// MenuItem_page_Click, it wakes a silent window if one is listed, or else starts a child
        /// process under a newly recorded GUID.
        /// </summary>
        private void Item_recentPage_Click_from_MiniMode(object sender, RoutedEventArgs e)
        {
            string name = (sender as MenuItem).Tag.ToString();
            if (list_silent_window_pid.Count > 0)
            {
                this.WakeUpSilentWindow(name);
                return;
            }
            string guid = Guid.NewGuid().ToString("N");
            this.childGuidHashSet.Add(guid);
            this.StartChildProcess(guid, name, name);
        }
        private void Item_recentPage_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is the page file name built in GetRecent, and it is loaded as a page layout
            // in this window.
            string pageName = (sender as MenuItem).Tag.ToString();
            LoadLayout(pageName, LoadLayoutType.Page);
        }
        private void Item_recentLayout_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is a Layout.ini section name, and it is loaded as a full layout.
            string name = (sender as MenuItem).Tag.ToString();
            LoadLayout(name, LoadLayoutType.Layout);
        }

        /// <summary>
        /// Dispatches on the Tag string. A sender that is not a MenuItem, a null Tag, or an unknown
        /// tag does nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (null == item)
                return;
            if (null != item.Tag)
            {
                switch (item.Tag as string)
                {
                    case "NewPage":
                        this.CreateChildWindow_Click(null, null);
                        return;
                    case "OpenFile":
                        this.OpenPage("");
                        return;
                    case "ReloadPage":
                        // Reload needs a current page name; with none loaded, the click is
                        // ignored.
                        if (!String.IsNullOrEmpty(this.pageName))
                            this.OpenPage(this.pageName, isReloadPage: true);
                        return;
                    case "RestoreDefaultPage":
                        this.RestoreDefaultPage();
                        return;
                    case "SavePage":
                        this.SavePage(false, "");
                        return;
                    case "SaveAllPages":
                        this.SaveAllPage();
                        return;
                    case "Workspaces":
                        this.LoadLayout_Click(null, null);
                        return;
                    case "SaveWorkspace":
                        // The layout is saved only when SaveAllPage returns true, so a failed or
                        // cancelled page save also skips the layout save.
                        if (this.SaveAllPage())
                            this.SaveLayout_Click(null, null);
                        return;
                    case "Restore":
                        this.RestoreLayout();
                        return;
                    case "Exit":
                        // Closes the application's main window, which may not be the window
                        // hosting this control.
                        Application.Current.MainWindow.Close();
                        return;
                }
            }
        }

        /// <summary>
        /// Copies page_default from the program folder over WorkSpace\page_last, replacing it, and
        /// then reloads page "last". With no default file, the existing last page is simply
        /// reloaded. Errors are logged, not thrown.
        /// </summary>
        private void RestoreDefaultPage()
        {
            CommonLogs.Debug(this, "[RestoreDefaultPage]");
            try
            {
                FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                string filePath = fileInfo.Directory.FullName + "\\WorkSpace\\page_last";
                string defaultPath = fileInfo.Directory.FullName + "\\page_default";
                if (File.Exists(defaultPath))
                    File.Copy(defaultPath, filePath, true);
                this.OpenPage("last", isReloadPage: true);
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Child windows are closed first, before the default Layout.ini and page_last copies
        /// replace the workspace files. Then the layout named by workSpaceName_last is loaded from
        /// them. A missing default file leaves the current file in place.
        /// </summary>
        private void RestoreLayout()
        {
            CommonLogs.Debug(this, "[RestoreLayout]");
            try
            {
                FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                CloseAllChildWindow();
                // Layout_default.ini replaces WorkSpace\Layout.ini, overwriting it if present.
                string filePath = fileInfo.Directory.FullName + "\\WorkSpace\\Layout.ini"; ;
                string defaultPath = fileInfo.Directory.FullName + "\\Layout_default.ini";
                if (File.Exists(defaultPath))
                    File.Copy(defaultPath, filePath, true);
                filePath = fileInfo.Directory.FullName + "\\WorkSpace\\page_last";
                defaultPath = fileInfo.Directory.FullName + "\\page_default";
                if (File.Exists(defaultPath))
                    File.Copy(defaultPath, filePath, true);
                this.LoadLayout(this.workSpaceName_last, LoadLayoutType.Layout);
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
        #endregion
        #region WIDGETS
        //每次展开apps菜单进行处理，添加删除菜单
        private void Item_apps_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mitem = sender as MenuItem;

                // A snapshot is taken because entries are removed inside the loop. Every MenuItem
                // must have a non-null Tag, or ToString throws and the rebuild stops with a logged
                // error.
                foreach (var m in mitem.Items.Cast<object>().ToList())
                {
                    if (m is MenuItem)
                    {
                        MenuItem mi = m as MenuItem;
                        if (mi.Tag.ToString() != "AppStore")
                        {
                            // OnClick is detached before removal and attached again on insert, so
                            // an item reused across openings keeps a single OnClick subscription.
                            mi.Click -= OnClick;
                            mitem.Items.Remove(m);
                        }
                    }
                    else if (m is Separator)
                    {
                        mitem.Items.Remove(m as Separator);
                    }

                }

                // Each list is reversed and inserted at index 0, which restores its original order
                // at the top. For example, mc = [C] gives [C, sep, AppStore], and then apps = [A,
                // B] gives [A, B, sep, C, sep, AppStore].
                List<MenuItem> tmplist_mc = list_menu_apps_mc.ToList();
                tmplist_mc.Reverse();
                // An empty list adds neither items nor a separator, so AppStore alone remains when
                // both lists are empty.
                if (tmplist_mc.Count > 0)
                {
                    mitem.Items.Insert(0, new Separator());
                    foreach (var mi in tmplist_mc)
                    {
                        mi.Click += OnClick;
                        mitem.Items.Insert(0, mi);
                    }
                }
                List<MenuItem> tmplist = list_menu_apps.ToList();
                tmplist.Reverse();
                if (tmplist.Count > 0)
                {
                    mitem.Items.Insert(0, new Separator());
                    foreach (var mi in tmplist)
                    {
                        mi.Click += OnClick;
                        mitem.Items.Insert(0, mi);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The settings handlers below all follow one pattern: publish an App_Show topic with 0 and
        /// an empty string through the quote service, or do nothing when the service is null.
        /// </summary>
        private void ChasingSetting_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowChasingSettingWindow", 0, "");
        }

        /// <summary>
        /// System Setting is the one EDIT item outside any flag check, so this topic is always
        /// reachable from a main window.
        /// </summary>
        private void SystemSetting_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowSystemSettingWindow", 0, "");
        }

        /// <summary>
        /// Reachable only after the collapsed Greeks item is made visible through the
        /// item_greeksSetting field.
        /// </summary>
        private void GreeksSetting_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowGreeksSettingWindow", 0, "");
        }

        private void MarketConvert_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowMarketConvertSettingWindow", 0, "");
        }

        private void TradePreference_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowTradePreferenceWindow", 0, "");
        }

        /// <summary>
        /// Reached only when the InvestGroupSetting flag was "1" at menu build time.
        /// </summary>
        private void InvestGroup_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowInvestGroupSettingWindow", 0, "");
        }

        private void SliceSetting_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowSlicedSettingWindow", 0, "");
        }

        /// <summary>
        /// Reached only when the EnableRiskSetting flag was "1" at menu build time.
        /// </summary>
        private void RiskSetting_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowRiskSettingWindow", 0, "");
        }

        private void GeneralSetting_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowGeneralSettingWindow", 0, "");
        }

        /// <summary>
        /// Quote Connect goes through the same quote service that it opens settings for, so with a
        /// null service even this window cannot be requested.
        /// </summary>
        private void QuoteConn_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowQuoteConnectionWindow", 0, "");
        }
        /// <summary>
        /// Reached only when the EnableTradeAccountGroup flag was "1" at menu build time.
        /// </summary>
        private void GroupAcc_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowGroupAccountWindow", 0, "");
        }
        /// <summary>
        /// Trade Connect is also published through the quote service, not through a separate trade
        /// service.
        /// </summary>
        private void TradeConn_Click(object sender, RoutedEventArgs e)
        {
            if (null != this._quoteService)
                this._quoteService.TopicPublish("App_ShowTradeAccountWindow", 0, "");
        }
        #endregion
    }
}
