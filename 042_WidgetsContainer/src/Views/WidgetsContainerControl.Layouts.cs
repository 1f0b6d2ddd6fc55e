/*
 * Restores saved screen arrangements and starts child windows for them; it also handles the save
 * and open buttons and launches child processes. For a Layout, LoadLayout reads a section of
 * WorkSpace\Layout.ini. It loads the section's main page by calling itself with
 * LoadLayoutType.Page and starts each listed child page as a separate process through
 * StartChildProcess. For a Page, it resolves the file, reads MdiContainerSettings through
 * ConfigStore and queues the window geometry restore on the Dispatcher. A background thread then
 * queues the creation of each MdiChild, so the method returns before any child exists. Loading
 * resets dict_RegionTypeCount, and rebuilding children adds to it, to dict_RegionTypeView and to
 * dict_mdichild_widgetTitle.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using WidgetsContainer.ViewModels;
using WPF.MDI;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// Interaction logic for WidgetsContainerControl.xaml
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Picks how LoadLayout reads its name: Layout is a section name in WorkSpace\Layout.ini
        /// that lists a main page and child pages, while Page is a single work-area file that is
        /// loaded directly.
        /// </summary>
        public enum LoadLayoutType
        {
            /// <summary>
            /// 佈局
            /// </summary>
            Layout,

            /// <summary>
            /// 工作區
            /// </summary>
            Page
        }


        /// <summary>
        /// 載入佈局
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        bool LoadLayout(string name, LoadLayoutType type = LoadLayoutType.Layout)
        {

            // Returns true on failure and false on success. Failure covers a missing Layout.ini, a
            // missing page file, settings that cannot be read, or an exception in the outer block.
            // ShowLoadLayoutErrorMsg receives this value from LoadLayout_Click.
            CommonLogs.Debug(this, $"[LoadLayout] start name={name} type={type}");

            // Returns false here, the same value as a successful load, so a caller cannot tell a
            // blocked load from a completed one.
            if (MiniMode == 1)
            { //精簡模式下不允許切換佈局或工作區
                return false;
            }
            bool haveError = false;

            try
            {
                // The event carries this control and its guid and is published before any new
                // child is built, so whatever it triggers runs before the restore below.
                EventPlatformArgs eventArgs = new EventPlatformArgs(this, guid);
                closeMdiChildByWidgetContainerEventPlatform.Publish(eventArgs);

                // Counts are rebuilt from zero for each load as children are added on the UI
                // thread. A Layout load clears them twice, once here and again in the recursive
                // Page call.
                dict_RegionTypeCount.Clear();
                // The WorkSpace folder sits next to the entry assembly's executable, and every
                // relative layout or page name is resolved against it.
                FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                string layoutFolder = fi.Directory.FullName + @"\WorkSpace\";
                if (type == LoadLayoutType.Layout)
                {
                    // Without Layout.ini no layout can be resolved, so the method reports an error
                    // and does nothing else.
                    string layout_path = layoutFolder + "Layout.ini";
                    if (!File.Exists(layout_path))
                    { //進入佈局規劃模式
                        haveError = true;
                        return haveError;
                    }
                    
                    // Only a top-level window opens the main page and starts child processes. A
                    // child window loading a Layout does neither and just records the name as
                    // recent.
                    if (!isChildWindow)
                    {
                        //開啟主畫面
                        string main = Util.ReadString(name, "main", "", layout_path);
                        if (!string.IsNullOrEmpty(main))
                        {
                            // The main page's error result becomes the result of the whole Layout
                            // load. Child pages below are still started even when it failed.
                            haveError = LoadLayout(main, LoadLayoutType.Page);
                        }

                        //開啟子畫面
                        string child_page = Util.ReadString(name, "child", "", layout_path);
                        if (!string.IsNullOrEmpty(child_page))
                        {
                            string[] child_pageArr = child_page.Split(',');
                            foreach (var item in child_pageArr)
                            {
                                //開啟子畫面
                                string target_page = Util.ReadString(name, item, "", layout_path);
                                if (!string.IsNullOrEmpty(target_page))
                                {
                                    string page_file = target_page;
                                    // Page names without the PAGE_FILE prefix get it prepended, so
                                    // "X" becomes PAGE_FILE + "X". Names that already carry it are
                                    // used unchanged.
                                    if (!page_file.StartsWith(WidgetsContainerControl.PAGE_FILE))
                                    {  //開啟工作區
                                        page_file = WidgetsContainerControl.PAGE_FILE + page_file;
                                    }

                                    // Each child process gets a fresh Guid in "N" format (32 hex
                                    // digits, no dashes), kept in childGuidHashSet.
                                    string start_process_id = Guid.NewGuid().ToString("N");
                                    childGuidHashSet.Add(start_process_id);
                                    // The delay grows by 3000 when the field is still 0 and by
                                    // 2000 otherwise. Starting from 0, three child pages leave it
                                    // at 3000, then 5000, then 7000.
                                    if (start_silent_window_delay_time == 0)
                                    {
                                        start_silent_window_delay_time += 3000;
                                    }
                                    else
                                    {
                                        start_silent_window_delay_time += 2000;
                                    }
                                    // The prefixed file name goes out as PAGENAME and the raw
                                    // value from the ini as the window name; regionType is empty.
                                    StartChildProcess(start_process_id, page_file, target_page, "");
                                }
                            }
                        }
                    }
                    // Records the layout under recent type 0 only when the main page loaded
                    // without error.
                    if (!haveError)
                        SaveRecent(type: 0, name: name);
                    return haveError;
                }
                else if (type == LoadLayoutType.Page)
                {
                    // A name that is not an existing file path is normalised. pageName keeps the
                    // bare name and name gets the prefix. For example, "Foo" gives pageName "Foo"
                    // and name PAGE_FILE + "Foo", while PAGE_FILE + "Foo" gives the same pair by
                    // removing the prefix.
                    if (!File.Exists(name))
                    {
                        if (!name.StartsWith(WidgetsContainerControl.PAGE_FILE))
                        {  //開啟工作區
                            pageName = name;
                            name = WidgetsContainerControl.PAGE_FILE + name;
                        }
                        else
                        {
                            pageName = name.Replace(WidgetsContainerControl.PAGE_FILE, string.Empty);
                        }
                    }

                }

                //取得工作區還原所需相關資訊
                GetAllWorkingArea();

                // At this point name is either a prefixed file name inside WorkSpace or a full
                // path to an existing file.
                CommonLogs.Debug(this, "[LoadLayout] layoutName=" + name);

                // Only the top-level window remembers the last loaded page in
                // workSpaceSettings.Last. Child windows leave it alone.
                if (!isChildWindow)
                {
                    workSpaceSettings.Last = name;
                }

                // The default path is WorkSpace\name. When name is already an existing file, that
                // full path is used instead and pageName becomes the file's name without the
                // prefix.
                string filePath = fi.Directory.FullName + @"\WorkSpace\" + name;
                if (File.Exists(name))
                {//假如是視窗自帶工作區名稱路徑
                    filePath = name;
                    FileInfo fi2 = new FileInfo(name);
                    pageName = fi2.Name.Replace(WidgetsContainerControl.PAGE_FILE, "");
                }
                MdiContainerSettings settings = null;

                // A missing page file is reported as an error before any settings are read or any
                // UI state is touched.
                if (!File.Exists(filePath))
                { //進入佈局規劃模式
                    haveError = true;
                    return haveError;
                }

                try
                {
                    // Settings are looked up by name rather than by filePath. A thrown exception
                    // is only logged and leaves settings null, and the next check turns that into
                    // an error.
                    settings = ConfigStore.GetPublicConfig<MdiContainerSettings>(name);
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }

                // Returning here leaves the current window and container untouched, because
                // nothing has been queued on the Dispatcher yet.
                if (settings == null)
                { //進入佈局規劃模式
                    haveError = true;
                    return haveError;
                }

                try
                {
                    // needStartRegionType is cleared for every page load, so MdiChild_Loaded skips
                    // its maximize step for children built here unless the flag is set again
                    // elsewhere.
                    needStartRegionType = false;
                    start_regionType = settings.StartRegionType;

                    CommonLogs.Debug(this, "LoadLayout settings.Y=" + settings.Y);
                    CommonLogs.Debug(this, "LoadLayout settings.X=" + settings.X);
                    CommonLogs.Debug(this, "LoadLayout settings.Height=" + settings.Height);
                    CommonLogs.Debug(this, "LoadLayout settings.Width=" + settings.Width);
                    // Geometry is restored asynchronously on the UI thread, after LoadLayout has
                    // returned. This callback is queued before the background thread starts, and
                    // both use Normal priority, so the container is cleared before any child from
                    // that thread is added.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            try
                            {
                                //還原工作區設定值
                                this.stackPanel_opendWidget.Children.Clear();
                                // This branch uses MiniMode as it is when the callback runs, not
                                // when LoadLayout began. It stores the saved geometry in the
                                // MainWindow_* fields instead of applying it to the window.
                                if (MiniMode == 1)
                                {
                                    // Position is clamped only from above and left. For example, a
                                    // saved Y of -20 with workingArea_top 0 becomes 0, and no
                                    // limit is applied on the right or bottom.
                                    MainWindow_Top = settings.Y < workingArea_top ? workingArea_top : settings.Y;
                                    MainWindow_Left = settings.X < workingArea_left ? workingArea_left : settings.X;
                                    MainWindow_MinHeight = thisWindow.MinHeight;
                                    // Saved sizes below the window's minimum are ignored and the
                                    // stored value stays as it was. The minimum is cast to int and
                                    // truncated, so a MinHeight of 300.5 accepts a saved height of
                                    // 300.
                                    if (settings.Height >= (int)thisWindow.MinHeight)
                                    {
                                        MainWindow_Height = settings.Height;
                                    }
                                    if (settings.Width >= (int)thisWindow.MinWidth)
                                    {
                                        MainWindow_Width = settings.Width;
                                    }
                                    // The compact window is pinned to the top and centred on the
                                    // first screen whose working area contains the saved left
                                    // edge. A working area from 1920 to 3840 and a MiniMode_Width
                                    // of 600 give 1920 + 960 - 300 = 2580. If no screen matches,
                                    // Left is unchanged.
                                    thisWindow.Top = 0;
                                    int screenLength = System.Windows.Forms.Screen.AllScreens.Length;
                                    for (int i = 0; i < screenLength; i++)
                                    {
                                        var screen = System.Windows.Forms.Screen.AllScreens[i];
                                        var workingArea = screen.WorkingArea;
                                        if (MainWindow_Left >= workingArea.Left && MainWindow_Left <= workingArea.Right)
                                        {
                                            thisWindow.Left = workingArea.Left + ((workingArea.Right - workingArea.Left) / 2) - MiniMode_Width / 2;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // In normal mode the saved geometry is applied straight to the
                                    // window, with the same top-left clamp and minimum-size rule
                                    // as above.
                                    thisWindow.Top = settings.Y < workingArea_top ? workingArea_top : settings.Y;
                                    thisWindow.Left = settings.X < workingArea_left ? workingArea_left : settings.X;
                                    if (settings.Height >= (int)thisWindow.MinHeight)
                                    {
                                        thisWindow.Height = settings.Height;
                                    }
                                    if (settings.Width >= (int)thisWindow.MinWidth)
                                    {
                                        thisWindow.Width = settings.Width;
                                    }
                                }
                                // A saved Minimized state is not restored, so a loaded page never
                                // opens minimized; the window keeps its current state instead.
                                if (settings.WindowState != WindowState.Minimized)
                                {
                                    thisWindow.WindowState = settings.WindowState;
                                }

                                // Removes every existing MDI child before the background thread's
                                // queued creations start adding new ones.
                                this.PART_MdiContainer.Children.Clear();
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        }));

                    // Children are created one per dispatcher callback from this thread. Sleeping
                    // 200 ms between them staggers creation so the UI can process each child in
                    // turn.
                    new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            // Any exception in this loop, for example a setting with neither
                            // MenuContext nor MenuContextList, which makes the [0] access fail, is
                            // logged once and stops the remaining children from being queued.
                            foreach (MdiChildSetting layoutSetting in settings.LayoutSettingCollection)
                            {
                                // Settings holding only a single MenuContext are turned into a
                                // one-item MenuContextList, so the code below can always index the
                                // list.
                                if(layoutSetting.MenuContextList == null && layoutSetting.MenuContext != null)
                                {
                                    layoutSetting.MenuContextList = new List<MenuContext>();
                                    layoutSetting.MenuContextList.Add(layoutSetting.MenuContext);
                                }
                                // Only the first menu context decides whether a child is rebuilt.
                                // Tool windows and region types listed in ExcludeRegionTypes are
                                // skipped entirely.
                                if (!layoutSetting.MenuContextList[0].IsToolWindow && !ExcludeRegionTypes.Contains(layoutSetting.MenuContextList[0].RegionType.ToString()))
                                {
                                    // IndexOf gives the position in the full collection, so every
                                    // child except the one at index 0 waits 200 ms, even when
                                    // earlier entries were skipped.
                                    if (settings.LayoutSettingCollection.IndexOf(layoutSetting) > 0)
                                    {
                                        Thread.Sleep(200);
                                    }

                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new ThreadStart(() =>
                                        {
                                            var mdiChild = new MdiChild();
                                            // SetMdiChildProperty is given the whole context list
                                            // and the stored StartUpParam before the container is
                                            // attached.
                                            SetMdiChildProperty(mdiChild, layoutSetting.MenuContextList, layoutSetting.StartUpParam, true, true);
                                            mdiChild.CloseMask(false);

                                            mdiChild.Container = PART_MdiContainer;

                                            // A detached child is never added to
                                            // PART_MdiContainer. It is maximized here and later
                                            // handed to AddDetachWindow with the stored size and
                                            // position.
                                            if (layoutSetting.IsDetach == true)
                                            {
                                                mdiChild.WindowState = WindowState.Maximized;
                                            }
                                            else
                                            {
                                                PART_MdiContainer.Children.Add(mdiChild);

                                                mdiChild.Height = layoutSetting.Height;
                                                mdiChild.Width = layoutSetting.Width;
                                                mdiChild.WindowState = layoutSetting.WindowState;
                                            }

                                            // These minimums come from the first context. The
                                            // branches below may replace them, depending on
                                            // whether the child is minimized.
                                            mdiChild.MinWidth = layoutSetting.MenuContextList[0].MinWidth;

                                            mdiChild.MinHeight = layoutSetting.MenuContextList[0].MinHeight;

                                            // The saved pre-minimize or pre-maximize rectangle is
                                            // restored only when all four values are numbers. A
                                            // single NaN makes the fallbacks below build it
                                            // instead.
                                            if (!(double.IsNaN(layoutSetting.OriginalX) || double.IsNaN(layoutSetting.OriginalY) || double.IsNaN(layoutSetting.OriginalWidth) || double.IsNaN(layoutSetting.OriginalHeight)))
                                            {
                                                mdiChild.originalDimension = new Rect(layoutSetting.OriginalX, layoutSetting.OriginalY, layoutSetting.OriginalWidth, layoutSetting.OriginalHeight);
                                            }

                                            // A minimized child gets a fixed 160 by 29 minimum.
                                            // Its title content is moved aside into
                                            // titleContentControl and cleared, and its fallback
                                            // rectangle is placed at 0,0 with the context's
                                            // default size.
                                            if (mdiChild.WindowState == WindowState.Minimized)
                                            {
                                                mdiChild.MinWidth = 160;
                                                mdiChild.MinHeight = 29;

                                                if (mdiChild.TitleContent != null)
                                                {
                                                    mdiChild.titleContentControl = mdiChild.TitleContent as ContentControl;
                                                    mdiChild.TitleContent = null;
                                                }

                                                if (double.IsNaN(layoutSetting.OriginalX) || double.IsNaN(layoutSetting.OriginalY) || double.IsNaN(layoutSetting.OriginalWidth) || double.IsNaN(layoutSetting.OriginalHeight))
                                                {
                                                    mdiChild.originalDimension = new Rect(0, 0, layoutSetting.MenuContextList[0].Width, layoutSetting.MenuContextList[0].Height);
                                                }


                                            }
                                            else
                                            {
                                                // For a visible child the context minimums are
                                                // re-applied only when positive. The fallback
                                                // rectangle keeps the saved X and Y but uses the
                                                // context's default width and height.
                                                if (layoutSetting.MenuContextList[0].MinWidth > 0)
                                                {
                                                    mdiChild.MinWidth = layoutSetting.MenuContextList[0].MinWidth;
                                                }
                                                if (layoutSetting.MenuContextList[0].MinHeight > 0)
                                                {
                                                    mdiChild.MinHeight = layoutSetting.MenuContextList[0].MinHeight;
                                                }

                                                if (double.IsNaN(layoutSetting.OriginalX) || double.IsNaN(layoutSetting.OriginalY) || double.IsNaN(layoutSetting.OriginalWidth) || double.IsNaN(layoutSetting.OriginalHeight))
                                                {
                                                    mdiChild.originalDimension = new Rect(layoutSetting.X, layoutSetting.Y, layoutSetting.MenuContextList[0].Width, layoutSetting.MenuContextList[0].Height);
                                                }
                                            }

                                            // StaticKey is the startup value stored in
                                            // dict_StartUpParam for this title, or empty. It is
                                            // appended to every dictionary key so the same region
                                            // type with different startup values is tracked
                                            // separately: region type A gives key "A" alone and
                                            // "A"+"K1" with a value.
                                            string mdiChild_title = mdiChild.Title;
                                            string StaticKey = "";
                                            if (dict_StartUpParam.ContainsKey(mdiChild_title))
                                            {
                                                StaticKey = dict_StartUpParam[mdiChild_title];
                                            }


                                            // The counter and view list for every context are
                                            // created before the widget loop, so the increments
                                            // and Add calls later never meet a missing key for the
                                            // base key.
                                            foreach (MenuContext menuContext in layoutSetting.MenuContextList)
                                            {
                                                string regionType = menuContext.RegionType.ToString();
                                                if (!dict_RegionTypeCount.ContainsKey(regionType + StaticKey))
                                                {
                                                    dict_RegionTypeCount[regionType + StaticKey] = 0;
                                                }
                                                if (!dict_RegionTypeView.ContainsKey(regionType + StaticKey))
                                                {
                                                    dict_RegionTypeView[regionType + StaticKey] = new List<FrameworkElement>();
                                                }
                                            }

                                            if (layoutSetting.IsDetach == true)
                                            {
                                                mdiChild.Position = new Point(0, 0);
                                            }
                                            else
                                            {
                                                mdiChild.Position = new Point(layoutSetting.X, layoutSetting.Y);
                                                Panel.SetZIndex(mdiChild, layoutSetting.Z);
                                            }

                                            mdiChild.Topmost = layoutSetting.Topmost;
                                            mdiChild.AutoHideTitle = layoutSetting.AutoHideTitle;

                                            // Closing is subscribed for every child rebuilt here,
                                            // including detached ones.
                                            mdiChild.Closing += MdiChild_Closing;
                                            

                                            // Each SettingString entry is one widget in this
                                            // child. Its position selects the matching
                                            // MenuContextList entry, so the list needs at least as
                                            // many contexts as there are setting strings, and
                                            // equal items resolve to the first index.
                                            foreach (var item in layoutSetting.SettingStringCollection)
                                            {
                                                {
                                                    string widget_title = "";
                                                    int sub_num = layoutSetting.SettingStringCollection.IndexOf(item);
                                                    FrameworkElement content = null;
                                                    MenuContext menuContext = null;
                                                    // MenuContextList is preferred. The single
                                                    // MenuContext is only a fallback for an empty list,
                                                    // since the conversion above fills the list whenever
                                                    // MenuContext was set.
                                                    if (layoutSetting.MenuContextList != null && layoutSetting.MenuContextList.Count > 0)
                                                    {
                                                        menuContext = layoutSetting.MenuContextList[sub_num];
                                                    }
                                                    else if (layoutSetting.MenuContext != null)
                                                    {
                                                        menuContext = layoutSetting.MenuContext;
                                                    }
                                                    if (menuContext != null)
                                                    {
                                                        // A new view for the region type is resolved from
                                                        // the module's container. A result that is not a
                                                        // FrameworkElement becomes null and no content is
                                                        // added for this entry.
                                                        content = WidgetsContainerModule.ContainerProvider.Resolve(menuContext.RegionType) as FrameworkElement;
                                                        CommonLogs.Debug(this, $"Resolve {menuContext.RegionType}");
                                                    }

                                                    // An existing Tag is kept. Otherwise the title
                                                    // registered in dict_regionType_title wins over the
                                                    // context's WindowTitle, and with neither available
                                                    // the Tag stays null.
                                                    if (content != null && content.Tag == null)
                                                    {
                                                        if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString()))
                                                        {
                                                            content.Tag = dict_regionType_title[menuContext.RegionType.ToString()];
                                                        }
                                                        else if (!string.IsNullOrEmpty(menuContext.WindowTitle))
                                                        {
                                                            content.Tag = menuContext.WindowTitle;
                                                        }
                                                    }

                                                    TempWidget rawContent = null;
                                                    // Only the first widget of a child that is not
                                                    // minimized gets its real view added now. Every
                                                    // other widget, and every widget of a minimized
                                                    // child, is wrapped in a TempWidget that keeps the
                                                    // view, context and settings together.
                                                    if (mdiChild.WindowState != WindowState.Minimized && layoutSetting.SettingStringCollection.IndexOf(item) == 0)
                                                    {
                                                        if (menuContext != null)
                                                        {
                                                            // A first widget with no saved settings whose
                                                            // context names a mask region opens the search mask
                                                            // so the user can pick something.
                                                            if (string.IsNullOrEmpty(item.SettingString))
                                                            {
                                                                if (!string.IsNullOrEmpty(menuContext.MdiChildMaskRegionType))
                                                                {
                                                                    mdiChild.ShowSearchMask();
                                                                }
                                                            }
                                                        }

                                                        if (content != null)
                                                        {
                                                            // The view and its DataContext are checked
                                                            // separately, and both blocks run when both
                                                            // implement IMasterWidget. WidgetTitle is read from
                                                            // the JSON at once, while SetSettingString and the
                                                            // title change are queued at Background priority, so
                                                            // they run after Normal-priority work already
                                                            // queued.
                                                            if (content is IMasterWidget masterViewModel1 && !string.IsNullOrEmpty(item.SettingString))
                                                            {
                                                                try
                                                                {
                                                                    // A setting string that is not a JSON object gives
                                                                    // null from the as-cast and leaves widget_title
                                                                    // empty. Malformed JSON throws, is logged, and the
                                                                    // settings are still passed on below.
                                                                    JObject SettingObj = JsonConvert.DeserializeObject(item.SettingString) as JObject;
                                                                    if (SettingObj != null && SettingObj["WidgetTitle"] != null)
                                                                    {
                                                                        widget_title = SettingObj["WidgetTitle"].ToString();
                                                                        mdiChild.WidgetTitle = widget_title;
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    CommonLogs.Error(this, ex);
                                                                }
                                                                {
                                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                    new ThreadStart(() =>
                                                                    {
                                                                        masterViewModel1.SetSettingString(item.SettingString);
                                                                        if (!string.IsNullOrEmpty(widget_title))
                                                                        {
                                                                            mdiChild.Title = widget_title;
                                                                            // The widget title is remembered per child using the
                                                                            // child's hash code as the key.
                                                                            dict_mdichild_widgetTitle[mdiChild.GetHashCode()] = widget_title;
                                                                        }
                                                                    }));
                                                                }
                                                            }


                                                            // Same handling as the block above, for a view whose
                                                            // DataContext, not the view itself, implements
                                                            // IMasterWidget.
                                                            if (content.DataContext is IMasterWidget masterViewModel2 && !string.IsNullOrEmpty(item.SettingString))
                                                            {
                                                                try
                                                                {
                                                                    JObject SettingObj = JsonConvert.DeserializeObject(item.SettingString) as JObject;
                                                                    if (SettingObj != null && SettingObj["WidgetTitle"] != null)
                                                                    {
                                                                        widget_title = SettingObj["WidgetTitle"].ToString();
                                                                        mdiChild.WidgetTitle = widget_title;
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    CommonLogs.Error(this, ex);
                                                                }
                                                                {
                                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                    new ThreadStart(() =>
                                                                    {
                                                                        masterViewModel2.SetSettingString(item.SettingString);
                                                                        if (!string.IsNullOrEmpty(widget_title))
                                                                        {
                                                                            mdiChild.Title = widget_title;
                                                                            dict_mdichild_widgetTitle[mdiChild.GetHashCode()] = widget_title;
                                                                        }
                                                                    }));
                                                                }
                                                            }


                                                            // The view is added to the child now, before the
                                                            // queued SetSettingString calls run.
                                                            mdiChild.AddContent(content, menuContext);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (content != null)
                                                        {
                                                            // The wrapper holds the resolved view and its
                                                            // context. SetSettingString runs only if the wrapper
                                                            // implements ITempWidget; otherwise the wrapper
                                                            // carries no settings.
                                                            rawContent = new TempWidget(content, menuContext);
                                                            var tempWidget = rawContent as ITempWidget;
                                                            if (tempWidget != null)
                                                            {
                                                                tempWidget.SetSettingString(item.SettingString);
                                                                try
                                                                {
                                                                    var jsonTemp = JsonConvert.DeserializeObject(item.SettingString) as JObject;
                                                                    if (jsonTemp != null)
                                                                    {
                                                                        // Saved symbol information is turned into
                                                                        // WidgetArgs: one ClassTypeInfo for the single
                                                                        // fields, or a list for the comma-separated fields.
                                                                        if (jsonTemp["_SymbolType"] != null && jsonTemp["_ExchangeInfoCode"] != null && jsonTemp["_ClassTypeInfoCode"] != null)
                                                                        {
                                                                            string _SymbolType = jsonTemp["_SymbolType"].ToString();
                                                                            string _ExchangeInfoCode = jsonTemp["_ExchangeInfoCode"].ToString();
                                                                            string _ClassTypeInfoCode = jsonTemp["_ClassTypeInfoCode"].ToString();
                                                                            ClassTypeInfo clsTypeInfo = _symbolInfoService.GetClassTypeInfo(_ExchangeInfoCode, _ClassTypeInfoCode, _SymbolType);
                                                                            if (clsTypeInfo != null)
                                                                            {
                                                                                rawContent.WidgetArgs = clsTypeInfo;
                                                                            }
                                                                        }
                                                                        else if (jsonTemp["_SymbolTypeList"] != null && jsonTemp["_ExchangeInfoCodeList"] != null && jsonTemp["_ClassTypeInfoCodeList"] != null)
                                                                        {
                                                                            // The three lists are matched by position. For
                                                                            // example, "_SymbolTypeList":"S1,S2" with two
                                                                            // exchange codes and two class codes gives two
                                                                            // lookups. Lookups that return null are dropped, so
                                                                            // WidgetArgs can be shorter than the input. A
                                                                            // shorter exchange or class list makes the indexing
                                                                            // throw, which is logged and leaves WidgetArgs
                                                                            // unset.
                                                                            List<string> SymbolType_List = jsonTemp["_SymbolTypeList"].ToString().Split(',').ToList();
                                                                            List<string> ExchangeInfoCode_List = jsonTemp["_ExchangeInfoCodeList"].ToString().Split(',').ToList();
                                                                            List<string> ClassTypeInfoCode_List = jsonTemp["_ClassTypeInfoCodeList"].ToString().Split(',').ToList();
                                                                            List<ClassTypeInfo> arr_ClsTypeInfo = new List<ClassTypeInfo>();
                                                                            for (int i = 0; i < SymbolType_List.Count; i++)
                                                                            {
                                                                                string _SymbolType = SymbolType_List[i];
                                                                                string _ExchangeInfoCode = ExchangeInfoCode_List[i];
                                                                                string _ClassTypeInfoCode = ClassTypeInfoCode_List[i];
                                                                                ClassTypeInfo clsTypeInfo = _symbolInfoService.GetClassTypeInfo(_ExchangeInfoCode, _ClassTypeInfoCode, _SymbolType);
                                                                                if (clsTypeInfo != null)
                                                                                {
                                                                                    arr_ClsTypeInfo.Add(clsTypeInfo);
                                                                                }
                                                                            }
                                                                            rawContent.WidgetArgs = arr_ClsTypeInfo;
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    CommonLogs.Error(this, ex);
                                                                }
                                                            }

                                                            // The wrapper takes the view's Tag unless the JSON
                                                            // has a non-empty "Tag", which replaces it. A
                                                            // setting string that is not a JSON object makes
                                                            // SettingObj null, and the resulting exception is
                                                            // only logged.
                                                            rawContent.Tag = content.Tag;
                                                            if (!string.IsNullOrEmpty(item.SettingString))
                                                            {
                                                                try
                                                                {
                                                                    JObject SettingObj = JsonConvert.DeserializeObject(item.SettingString) as JObject;
                                                                    if (SettingObj["Tag"] != null && !string.IsNullOrEmpty(SettingObj["Tag"].ToString()))
                                                                    {
                                                                        rawContent.Tag = SettingObj["Tag"].ToString();
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    CommonLogs.Error(this, ex);
                                                                }
                                                            }
                                                            mdiChild.AddContent(rawContent, menuContext);
                                                        }
                                                    }
                                                    // Only attached children are counted. widget_title
                                                    // is filled only on the first-widget path, so
                                                    // TempWidget entries always count under region type
                                                    // plus StaticKey.
                                                    if (!layoutSetting.IsDetach && menuContext != null)
                                                    {
                                                        string regionType = menuContext.RegionType.ToString();

                                                        if (string.IsNullOrEmpty(widget_title))
                                                        {
                                                            // An untitled widget increments the base key created
                                                            // earlier. For example, two untitled widgets of
                                                            // region A give a count of 2 for "A".
                                                            ++dict_RegionTypeCount[regionType + StaticKey];
                                                        }
                                                        else
                                                        {
                                                            // A titled widget counts under its own key made of
                                                            // region type, StaticKey and title, created here on
                                                            // first use because the earlier setup only made base
                                                            // keys.
                                                            if (!dict_RegionTypeCount.ContainsKey(regionType + StaticKey + widget_title))
                                                            {
                                                                dict_RegionTypeCount[regionType + StaticKey + widget_title] = 0;
                                                            }
                                                            ++dict_RegionTypeCount[regionType + StaticKey + widget_title];
                                                        }

                                                        if (content != null)
                                                        {
                                                            // The same view instance is listed once per key even
                                                            // when it appears again.
                                                            if (!dict_RegionTypeView[regionType + StaticKey].Contains(content))
                                                            {
                                                                dict_RegionTypeView[regionType + StaticKey].Add(content);
                                                            }
                                                        }

                                                        // UpdateOpenedWidgetItem gets the TempWidget when
                                                        // one was made, otherwise the real view. The title
                                                        // passed in is read before the queued Background
                                                        // updates can rename the child.
                                                        if (rawContent == null)
                                                        {
                                                            UpdateOpenedWidgetItem(mdiChild.Title, regionType, content, widget_title);
                                                        }
                                                        else
                                                        {
                                                            UpdateOpenedWidgetItem(mdiChild.Title, regionType, rawContent, widget_title);
                                                        }
                                                    }
                                                }
                                            }

                                            if (layoutSetting.IsDetach == true)
                                            {
                                                // The detached window is created last, after all
                                                // contents are added, using the saved size and
                                                // position.
                                                mdiChild.AddDetachWindow(false, layoutSetting.Width, layoutSetting.Height, layoutSetting.X, layoutSetting.Y);
                                            }
                                        }
                                    ));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CommonLogs.Error(this, ex);
                        }
                    })).Start();


                    // These container settings apply synchronously, so they take effect before any
                    // child from the background thread is created.
                    PART_MdiContainer.IsAutoResize = settings.IsAutoResize;
                    IsAutoResize = PART_MdiContainer.IsAutoResize;

                    btn_autoResize.IsChecked = PART_MdiContainer.IsAutoResize;

                    windowName = settings.WindowName;
                    CommonLogs.Debug(this, "LoadLayout windowName=" + windowName);
                    // A Page load records pageName as recent under type 1. Inside a Layout load
                    // this adds the main page, and the layout itself is recorded afterwards under
                    // type 0.
                    if (!haveError)
                        SaveRecent(type: 1, name: pageName);

                }
                catch (Exception ex)
                {
                    // Failures at this stage are only logged and the method still returns false,
                    // even though some restore work may already be queued.
                    CommonLogs.Error(this, ex);
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the inner handlers turns into an error result.
                haveError = true;
                CommonLogs.Error(this, ex);
            }


            return haveError;
        }

        private void MdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes itself, so focus and the optional maximize run only the
            // first time this child loads.
            MdiChild mdiChild = sender as MdiChild;
            mdiChild.Loaded -= MdiChild_Loaded;

            mdiChild.Focus();

            // When needStartRegionType is set, a child is maximized unless its first context is a
            // tool window or its region type name contains "SymbolInfoPickerView". A Tag that is
            // not a List of MenuContext leaves it eligible.
            if (needStartRegionType)
            {
                bool canStartRegionType = true;
                if (mdiChild.Tag != null)
                {
                    {
                        if (mdiChild.Tag is List<MenuContext> _menuContexts)
                        {
                            MenuContext menuContext = _menuContexts[0];

                            if (menuContext.IsToolWindow)
                            { //不是工具視窗 或 不含查價視窗
                                canStartRegionType = false;
                            }
                            else if (menuContext.RegionType.ToString().Contains("SymbolInfoPickerView"))
                            { //不含查價視窗
                                canStartRegionType = false;
                            }
                        }
                    }
                }

                if (canStartRegionType)
                {
                    // Null sender and arguments are passed, so maximizeButton_Click is called
                    // directly rather than through a real button click.
                    mdiChild.maximizeButton_Click(null, null);
                }
            }
        }

        /// <summary>
        /// 按下 儲存 視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveLayout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog is opened with type 1 and shown modally, owned by the window that
                // hosts this control. Only an OK result (DialogResult true) saves anything.
                layoutSettingWin = new LayoutSettingWindow(type: 1);
                layoutSettingWin.Owner = Window.GetWindow(this);
                layoutSettingWin.ShowDialog();
                if (layoutSettingWin.DialogResult != null)
                {
                    if (layoutSettingWin.DialogResult == true)
                    {

                        string chooseWorkSpaceId = "";
                        if (layoutSettingWin.viewModel.SelectLayout != null)
                        {
                            // The chosen entry's Tag is the workspace id. A selected entry whose
                            // Tag is null makes ToString throw, which the catch below logs, and
                            // nothing is saved.
                            chooseWorkSpaceId = layoutSettingWin.viewModel.SelectLayout.Tag.ToString();
                        }

                        if (string.IsNullOrEmpty(chooseWorkSpaceId))
                        {
                            // With no selection or an empty Tag, the save goes to
                            // workSpaceName_last.
                            chooseWorkSpaceId = workSpaceName_last;
                        }

                        // New ids are added to AllWorkSpace once, so saving over an existing
                        // workspace does not duplicate it.
                        if (!workSpaceSettings.AllWorkSpace.Contains(chooseWorkSpaceId))
                        {
                            workSpaceSettings.AllWorkSpace.Add(chooseWorkSpaceId);
                        }

                        SaveLayout2(chooseWorkSpaceId);

                        if (!isChildWindow)
                        {
                            // Only the top-level window publishes "SaveLayout_" plus the id after
                            // saving, so other windows can react to the saved layout.
                            TopicPublish("SaveLayout_" + chooseWorkSpaceId);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 按下 開啟 視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadLayout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Type 2 opens the same dialog for choosing a layout to open.
                layoutSettingWin = new LayoutSettingWindow(type: 2);
                layoutSettingWin.Owner = Window.GetWindow(this);
                layoutSettingWin.ShowDialog();
                if (layoutSettingWin.DialogResult != null)
                {
                    if (layoutSettingWin.DialogResult == true)
                    {
                        // Child windows are closed before the id is checked, so confirming with no
                        // usable selection still closes them and loads nothing.
                        CloseAllChildWindow();
                        string chooseWorkSpaceId = "";
                        if (layoutSettingWin.viewModel.SelectLayout != null)
                        {
                            chooseWorkSpaceId = layoutSettingWin.viewModel.SelectLayout.Tag.ToString();
                        }
                        if (!string.IsNullOrEmpty(chooseWorkSpaceId))
                        {
                            // The id is loaded as a Layout, the default type, and the
                            // true-on-failure result goes to ShowLoadLayoutErrorMsg.
                            ShowLoadLayoutErrorMsg(LoadLayout(chooseWorkSpaceId));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 啟動子視窗
        /// </summary>
        private void StartChildProcessSilent()
        {
            // Starts a child with no page, window name or region type and with silent mode 1.
            StartChildProcess("", "", "", "", 1);
        }

        /// <summary>
        /// 啟動子視窗
        /// </summary>
        /// <param name="layoutSettingFileName"></param>
        /// <param name="pageFileName"></param>
        /// <param name="window_name"></param>
        /// <param name="regionType"></param>
        /// <param name="silentMode"></param>
        private void StartChildProcess(string layoutSettingFileName, string pageFileName, string window_name, string regionType = "", int silentMode = 0)
        {
            try
            {
                CommonLogs.Debug(this, $"[StartChildProcess] pageFileName={pageFileName} window_name={window_name} regionType={regionType} silentMode={silentMode}");

                string startArg = "";
                string AppID = I4Framework.Prop.AppID;

                // A region type given without a window name borrows the title registered in
                // dict_regionType_title. An unknown region type leaves the name empty.
                if (!string.IsNullOrEmpty(regionType) && string.IsNullOrEmpty(window_name))
                {
                    string regionTitle = "";
                    if (dict_regionType_title.TryGetValue(regionType, out regionTitle))
                    {
                        window_name = regionTitle;
                    }
                }

                if (!string.IsNullOrEmpty(window_name))
                {
                    // Removes every "_last" and every space from the window name, so "My
                    // Page_last" becomes "MyPage".
                    window_name = window_name.Replace("_last", "");
                    window_name = window_name.Replace(" ", "");
                }

                // The message is the AppID, then "?", WINTYPE and "CHILD", followed by
                // comma-separated key=value fields. StartArg is always empty here, and the other
                // values are inserted as they are.
                MssageSender.StartChildWindow($"{AppID}?{WINTYPE}CHILD,StartArg={startArg},StartRegionType={regionType},WINNAME={window_name},PAGENAME={pageFileName},SILENTMODE={silentMode}");
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

    }
}
