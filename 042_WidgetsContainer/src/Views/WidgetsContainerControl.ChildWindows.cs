/*
 * Coordinates one main window process with the child window processes of the same program, and
 * also handles the favorites menu, the opened-widget list, MDI focus and the toolbar buttons. The
 * processes talk through string messages on ProcessMessageTopic: TopicPublish sends them and
 * QuoteAPI_OnSetTopic parses them. Each branch of that handler acts in only one role, main or
 * child, chosen by isChildWindow, and targeted messages carry a PID field so that only the
 * matching process reacts. Shared state ties the paths together: children announce themselves into
 * dict_child_window_name and, in silent mode, into list_silent_window_pid. CreateChildWindow_Click
 * and WakeUpSilentWindow take PIDs from that pool, and SaveLayout2 skips them when writing
 * Layout.ini.
 */
using I4Framework;
using Newtonsoft.Json;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using WidgetsContainer.ViewModels;
using WPF.MDI;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Branches are tested in order and the first match wins, so a message that starts with
        /// more than one of these prefixes goes to the earliest branch. Every exception, including
        /// a bad split index or a missing process, ends in the single catch at the bottom and is
        /// only logged.
        /// </summary>
        void QuoteAPI_OnSetTopic(string strTopic, int lParam, string obj, ref object pvParam)
        {
            try
            {
                // Other topics from the same feed reach this handler too and are ignored.
                if (strTopic != ProcessMessageTopic)
                    return;
                CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] " + obj.ToString());
                if (obj == null)
                    return;

                string objStr = obj.ToString();
                // Exact match only. A child process exits at once with code 0, and the main
                // process ignores the message, so CloseAllChildWindow can broadcast it to all
                // processes.
                if (objStr == CLOSE_WINDOW)
                {
                    if (isChildWindow)
                        Environment.Exit(0);
                }
                else if (objStr.StartsWith(SAVE_LAYOUT_FROM_CHILD)) //讓子視窗請求主視窗存檔
                {
                    if (isChildWindow) //子視窗不處理，在主視窗處理即可
                        return;

                    if (!isChildWindow)
                    {
                        // Invoke runs the block on the UI thread and blocks the caller until it
                        // finishes, so the save is done before the handler returns.
                        Dispatcher.Invoke(() =>
                        {
                            // A minimized main window is restored first, so the layout work below
                            // runs with the window visible.
                            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                                Application.Current.MainWindow.WindowState = WindowState.Normal;

                            ShowTopMainWindow();

                            // The layout is written only when SaveAllPage reports success, so a
                            // failed page save leaves Layout.ini unchanged.
                            if (SaveAllPage())
                            {
                                SaveLayout_Click(null, null);
                            }
                        });
                    }
                }
                else if (objStr.StartsWith(SAVE_LAYOUT) && !objStr.StartsWith(SAVE_LAYOUT_AND_CLOSE))
                {
                    if (!isChildWindow)//主視窗不處理，在子視窗處理即可
                        return;

                    // Message format is "<SAVE_LAYOUT prefix>_<layoutName>". Index 1 is all the
                    // text after the first underscore, so a layout name that contains '_' is kept
                    // whole, and a message with no '_' throws IndexOutOfRange, which the
                    // outer catch logs.
                    string[] SaveLayout = objStr.Split(new char[] { '_' }, 2);
                    string layout_name = SaveLayout[1];

                    // In a child, SaveLayout2 writes only this process's PID-to-page entry under
                    // the named layout.
                    SaveLayout2(layout_name);
                }
                else if (objStr.StartsWith(SAVE_LAYOUT_AND_CLOSE)) //把自己關閉
                {
                    if (!isChildWindow)//主視窗不處理，在子視窗處理即可
                        return;

                    // The parent-exit handler is detached before this process saves and kills
                    // itself.
                    if (parent_process != null)
                        parent_process.Exited -= Parent_process_Exited;


                    // Unlike the SAVE_LAYOUT branch, this split has no count limit, so layout_name
                    // is only the text between the first and second underscore.
                    string[] SaveLayout = objStr.Split(new char[] { '_' });
                    string layout_name = SaveLayout[1];

                    // The page is saved before the layout entry. Kill then ends the process at
                    // once, so nothing after this point runs.
                    SavePage(true);
                    SaveLayout2(layout_name);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                else if (objStr.StartsWith(SAVE_PAGE))
                {
                    if (!isChildWindow)//主視窗不處理，在子視窗處理即可
                        return;

                    // Comma-separated fields: the SAVE_PAGE field carries the page name and the
                    // PID= field names the target process. Replace removes every occurrence of the
                    // prefix, not just the leading one.
                    string[] SaveLayouts = objStr.Split(new char[] { ',' });
                    string page_name = "";
                    string pid_str = "";
                    foreach (string lo in SaveLayouts)
                    {
                        if (lo.StartsWith(SAVE_PAGE))
                        {
                            page_name = lo.Replace(SAVE_PAGE, string.Empty);
                        }
                        else if (lo.StartsWith("PID="))
                        {
                            pid_str = lo.Replace("PID=", string.Empty);
                        }
                    }

                    // Both fields are required. Every child receives the broadcast, but only the
                    // one whose PID matches saves.
                    if (!string.IsNullOrEmpty(page_name) && !string.IsNullOrEmpty(pid_str))
                    {
                        int cur_pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                        if (cur_pid.ToString() == pid_str)
                            DoSavePage(page_name);
                    }
                }
                else if (objStr.StartsWith(CHANGE_NAME))
                {
                    if (isChildWindow)//子視窗不處理，在主視窗處理即可
                        return;

                    //abc,abc,CHANGE_NAME=PPPPP,PID=22248
                    string[] arr_str = objStr.Split(new char[] { ',' });
                    string name = "";
                    string pid_str = "";
                    foreach (string lo in arr_str)
                    {
                        if (lo.StartsWith(CHANGE_NAME))
                        {
                            name = lo.Replace(CHANGE_NAME, string.Empty);
                        }
                        else if (lo.StartsWith("PID="))
                        {
                            pid_str = lo.Replace("PID=", string.Empty);
                        }
                    }

                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(pid_str))
                    {
                        // The main process keeps a display name per child PID, and a later rename
                        // for the same PID overwrites the earlier one.
                        dict_child_window_name[pid_str] = name;
                    }
                }
                else if (objStr == CHANGE_FAVORITE)
                {
                    // Exact match, handled in both roles. The reload is queued at ContextIdle
                    // priority so it runs after pending higher-priority UI work, and the handler
                    // does not wait for it.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        LoadFavoriteList();
                    }));
                }
                else if (objStr.StartsWith(WAKE_UP_SILENT_WINDOW))
                {
                    if (!isChildWindow)//主視窗不處理，在子視窗處理即可
                        return;


                    //100:WakeUpSilentWindow,PID=29848,PAGENAME=pageA
                    string[] SaveLayouts = objStr.Split(new char[] { ',' });
                    string pid_str = "";
                    string page_name = "";
                    foreach (string lo in SaveLayouts)
                    {
                        if (lo.StartsWith("PID="))
                        {
                            pid_str = lo.Replace("PID=", "");
                        }
                        else if (lo.StartsWith(PAGENAME))
                        {
                            page_name = lo.Replace(PAGENAME, "");
                        }
                    }

                    // An empty or missing PID field never matches, so only the addressed silent
                    // child wakes.
                    int cur_pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                    if (cur_pid.ToString() == pid_str)
                    {
                        // Marks this process as no longer silent before it is shown.
                        m_silent_mode = 0;
                        // Queued on the UI thread without waiting. The page and title updates
                        // happen after the handler returns.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Prop.MainWindow.ShowInTaskbar = true;
                            ShowTopMainWindow();


                            if (!string.IsNullOrEmpty(page_name))
                            {
                                // page_name may be a full file path. In that case the displayed
                                // name is the file name with PAGE_FILE removed. Otherwise it is a
                                // bare name used as-is for display and prefixed with PAGE_FILE to
                                // form the file name.
                                if (File.Exists(page_name))
                                {
                                    FileInfo fileInfo = new FileInfo(page_name);
                                    pageName = fileInfo.Name.Replace(PAGE_FILE, "");
                                    windowName = pageName;
                                }
                                else
                                {
                                    pageName = page_name;
                                    windowName = page_name;
                                    if (!page_name.StartsWith(PAGE_FILE))
                                        page_name = PAGE_FILE + page_name;
                                }

                                // The file name is tried relative to the current directory first.
                                // If it is not found there, the WorkSpace folder beside the
                                // executable is checked, and OpenPage then receives the bare
                                // pageName instead.
                                if (File.Exists(page_name))
                                {
                                    OpenPage(page_name, false);
                                }
                                else
                                {
                                    FileInfo programFileinfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                                    if (File.Exists(programFileinfo.Directory.FullName + "\\WorkSpace\\" + page_name))
                                        OpenPage(pageName, false);
                                }

                                Label titleLaebl = Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                                titleLaebl.Content = windowName;
                                Window.GetWindow(this).Title = windowName;
                            }
                        }));



                        // A background thread publishes the wake-up argument. After a one-second
                        // sleep it re-shows the main window on the UI thread and waits for that to
                        // finish. The loop body runs once.
                        new Thread(new ThreadStart(delegate
                        {
                            object wakeUpArg = Tuple.Create(0);
                            SilentModePlatform.Publish(wakeUpArg);

                            for (int i = 0; i < 1; i++)
                            {
                                Thread.Sleep(1000);
                                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                {
                                    Prop.MainWindow.ShowInTaskbar = true;
                                    ShowTopMainWindow();
                                })).Wait();
                            }

                        })).Start();

                        // Reloads the shared application properties after waking.
                        Func.ReloadAppCommonProperty();
                    }



                }
                else if (objStr.Contains("CHILD_WIN_PID="))
                {
                    if (isChildWindow)//子視窗不處理，在主視窗處理即可
                        return;
                    //objStr : CHILD_WIN_PID=9120,WINNAME=,StartRegionType=

                    string childPid = "";
                    string childName = "";

                    // Each field is split on '='. Fields without a value are skipped, and keys are
                    // compared with the constants after their '=' is removed. START_REGIONTYPE is
                    // recognised but its value is not used.
                    string[] comArg = objStr.Split(new char[] { ',' });
                    int Mode = 0;
                    foreach (var lo in comArg)
                    {
                        string[] arr_lo = lo.Split(new char[] { '=' });
                        if (arr_lo.Length > 1)
                        {
                            if (arr_lo[0] == "CHILD_WIN_PID")
                            {
                                childPid = arr_lo[1];
                            }
                            else if (arr_lo[0] == START_REGIONTYPE.Replace("=", ""))
                            {
                            }
                            else if (arr_lo[0] == WINNAME.Replace("=", ""))
                            {
                                childName = arr_lo[1];
                            }
                            else if (arr_lo[0] == SILENT_MODE.Replace("=", ""))
                            {
                                // If the value does not parse, Mode stays 0, which means a normal,
                                // non-silent child.
                                int.TryParse(arr_lo[1], out Mode);
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(childPid))
                    {
                        // An empty name is still recorded, so the child is counted even without a
                        // title.
                        dict_child_window_name[childPid] = childName;

                        // Silent children join the pool that CreateChildWindow_Click and
                        // WakeUpSilentWindow draw from.
                        if (Mode == 1) //無聲模式
                        {
                            list_silent_window_pid.Add(childPid);
                        }

                        int ret_pid = 0;
                        // GetProcessById throws if the process is already gone, and the outer
                        // catch logs that.
                        if (int.TryParse(childPid, out ret_pid))
                        {
                            System.Diagnostics.Process child_process = System.Diagnostics.Process.GetProcessById(ret_pid);
                            if (child_process != null)
                            {
                                // Removing the handler before adding it keeps a child that
                                // announces itself twice from getting two subscriptions.
                                child_process.Exited -= Child_process_Exited;
                                child_process.EnableRaisingEvents = true; //要加這個，否則收不到Exited事件
                                child_process.Exited += Child_process_Exited;
                                CommonLogs.Debug(this, "[ReceiveProcessMessage] add Child_process_Exited");
                            }
                            else
                            {
                                CommonLogs.Debug(this, "[ReceiveProcessMessage] child process is null");
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        //當無聲模式的視窗關閉時
        private void Child_process_Exited(object sender, EventArgs e)
        {
            // Subscribed for every child that announces a PID, not only silent ones. Each exit
            // asks PrepareSilentWindow(1) to replenish.
            PrepareSilentWindow(1);
        }

        /// <summary>
        /// Brings the main window forward in two ways: it queues Func.ShowMainWindow and Focus on
        /// the dispatcher without waiting, and it also calls Win32 directly on the process's main
        /// window handle right away.
        /// </summary>
        void ShowTopMainWindow()
        {
            try
            {
                CommonLogs.Debug(this, "[ShowTopMainWindow] start");
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    Func.ShowMainWindow();
                    CommonLogs.Debug(this, "[ShowTopMainWindow] ShowMainWindow");

                    Prop.MainWindow.Focus();
                }));
                IntPtr MWndHnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                // A zero handle means the process has no main window yet, so the Win32 step is
                // skipped.
                if (MWndHnd != IntPtr.Zero)
                {
                    // A synthetic keyboard event comes first because Windows lets a process take
                    // the foreground more readily once it has received the last input event.
                    keybd_event(0, 0, 0, 0);
                    Win32.ShowWindow(MWndHnd, 5); //SW_SHOW

                    CommonLogs.Debug(this, "[ShowTopMainWindow] ShowWindow");
                    Win32.SetForegroundWindow(MWndHnd);
                    CommonLogs.Debug(this, "[ShowTopMainWindow] SetForegroundWindow");
                }

            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Does nothing when pageName is empty. Otherwise it writes into WorkSpace\Layout.ini
        /// beside the executable, using layout_name as the first argument of each WriteString call.
        /// </summary>
        public void SaveLayout2(string layout_name)
        {
            CommonLogs.Debug(this, "SaveLayout2 layout_name=" + layout_name);
            if (!string.IsNullOrEmpty(pageName))
            {
                FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                string ini_file = fileInfo.Directory.FullName + "\\WorkSpace\\Layout.ini";
                int cur_pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                string cur_pid_str = cur_pid.ToString();
                if (isChildWindow) //儲存子視窗時
                {
                    // A child records only its own PID mapped to its page, then stops.
                    TCoreAPI.Util.WriteString(layout_name, cur_pid_str, pageName, ini_file, "utf-8");
                    return;
                }
                else
                {
                    //清空
                    TCoreAPI.Util.WriteString(layout_name, null, null, ini_file, "utf-8");
                    // After clearing the entry, the main process records its own page under "main"
                    // and the child PIDs under "child".
                    TCoreAPI.Util.WriteString(layout_name, "main", pageName, ini_file, "utf-8");


                    List<int> pidList = new List<int>(); //子程序Pid清單

                    // The WMI rows are joined to Process.GetProcesses by id. WMI reports ProcessId
                    // as an unsigned 32-bit value, hence the double cast. The join supplies the
                    // executable path and command line for each process.
                    using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection moc = searcher.Get())
                    {
                        var matchingProcesses = Process.GetProcesses().
                            Join(moc.Cast<ManagementObject>(),
                                p => p.Id,
                                mo => (int)(uint)mo["ProcessId"],
                                (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] });

                        foreach (var process in matchingProcesses)
                        {
                            try
                            {
                                // A process counts as a child when its executable path starts with
                                // this program's directory. Rows with a null path are skipped.
                                if (process.Path != null && process.Path.StartsWith(fileInfo.Directory.FullName))
                                {
                                    // cur_pid is reused as a loop variable. The comparison uses
                                    // cur_pid_str, which was saved earlier, to exclude this
                                    // process.
                                    cur_pid = process.Process.Id;
                                    if (cur_pid.ToString() != cur_pid_str)
                                    {
                                        // Silent children are left out of the layout, so they are
                                        // not restored as visible windows.
                                        if (!list_silent_window_pid.Contains(process.Process.Id.ToString()))
                                            pidList.Add(process.Process.Id);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        }

                    }

                    // An empty list still writes child="", replacing any earlier list. For
                    // example, children 100 and 200 plus silent child 300 give "100,200".
                    if (pidList.Count > 0)
                    {
                        string pid_str = string.Join(",", pidList);
                        if (!string.IsNullOrEmpty(pid_str))
                        {
                            TCoreAPI.Util.WriteString(layout_name, "child", pid_str, ini_file, "utf-8");
                        }
                    }
                    else
                    {
                        TCoreAPI.Util.WriteString(layout_name, "child", "", ini_file, "utf-8");
                    }
                }
            }
        }



        /// <summary>
        /// The list item's Tag holds a child PID, and that process's window is shown and brought to
        /// the front. A non-numeric Tag does nothing, and a failure here is logged.
        /// </summary>
        private void Win_item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OpenedWindowListItem item = sender as OpenedWindowListItem;
                int pid = 0;
                if (int.TryParse(item.Tag.ToString(), out pid))
                {
                    IntPtr MWndHnd = Process.GetProcessById(pid).MainWindowHandle;
                    Win32.ShowWindow(MWndHnd, 5); //SW_SHOW
                    Win32.SetForegroundWindow(MWndHnd);
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        public void CloseAllChildWindow()
        {
            try
            {
                // A broadcast: only child processes act on CLOSE_WINDOW.
                TopicPublish(CLOSE_WINDOW);
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Menu counterpart of Win_item_MouseLeftButtonUp, using the MenuItem's Tag as the PID.
        /// </summary>
        private void Child_win_item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                int pid = 0;
                if (int.TryParse(item.Tag.ToString(), out pid))
                {
                    IntPtr MWndHnd = Process.GetProcessById(pid).MainWindowHandle;
                    Win32.ShowWindow(MWndHnd, 5); //SW_SHOW
                    Win32.SetForegroundWindow(MWndHnd);
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The dialog is given the current child count plus one. With three named children it
        /// receives 4.
        /// </summary>
        private void CreateChildWindow_Click(object sender, RoutedEventArgs e)
        {
            AddNewWindow addNewWindow = new AddNewWindow(dict_child_window_name.Count + 1);
            addNewWindow.ShowDialog();
            if (addNewWindow.DialogResult == true)
            {
                string txt = addNewWindow.textBox_name.Text;
                if (!string.IsNullOrEmpty(txt))
                {
                    // A pre-started silent process is reused when one is available. Only an empty
                    // pool starts a new process, tagged with a fresh GUID kept in
                    // childGuidHashSet.
                    if (list_silent_window_pid.Count > 0)
                    {
                        WakeUpSilentWindow(txt);
                    }
                    else
                    {
                        string guid = Guid.NewGuid().ToString("N");
                        childGuidHashSet.Add(guid);
                        StartChildProcess(guid, "", txt);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first menu context of the source is cloned into the new MdiChild, which then
        /// takes the source's size and gets the same closing handler.
        /// </summary>
        private void PART_MdiContainer_Splitted(MdiChild arg1, MdiChild arg2)
        {
            // Tag holds the source window's menu contexts, one per tab.
            if (arg1.Tag is List<MenuContext> menuContexts && menuContexts.Count > 0)
            {
                MenuContext menuContext2 = menuContexts[0].GetClone();
                SetMdiChildProperty(arg2, new[] { menuContext2 }.ToList(), null, true);
                arg2.Height = arg1.Height;
                arg2.Width = arg1.Width;
                arg2.Closing += MdiChild_Closing;
            }
        }

        /// <summary>
        /// Builds a comma-joined list with RegionType plus StartUpParam for each favorite item and
        /// stores it as FavoriteList in the Framework section of WorkSpace\UserSetting.ini.
        /// </summary>
        private void SaveFavorite()
        {
            FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
            string ini_file = fileInfo.Directory.FullName + "\\WorkSpace\\UserSetting.ini";
            string str = "";

            // In mini mode with the mini widget enabled, favorites live in the mini menu's context
            // menu instead of widgets.
            if (MiniMode == 1 && MiniModeWidget == 1)
            {
                foreach (var item in MiniModeMenu.self.btn_widget.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        MenuItem mi = item as MenuItem;
                        if (mi.DataContext is MenuContext)
                        {
                            MenuContext m_menucontext = mi.DataContext as MenuContext;
                            string title = mi.Header.ToString();
                            string StartUpParam = "";
                            // StartUpParam is looked up by the menu header. For example, region
                            // QuoteA without a parameter and ChartB with parameter X1 save as
                            // "QuoteA,ChartBX1".
                            if (dict_StartUpParam.ContainsKey(title))
                            {
                                StartUpParam = dict_StartUpParam[title];
                            }

                            string regionType_and_StartUpParam = m_menucontext.RegionType.ToString() + StartUpParam;
                            if (str.Length > 0)
                                str = str + ",";
                            str = str + regionType_and_StartUpParam;
                        }
                    }

                }
            }
            else
            {
                foreach (var item in widgets.Items)
                {
                    if (item is MenuItem)
                    {
                        MenuItem mi = item as MenuItem;
                        if (mi.DataContext is MenuContext)
                        {
                            MenuContext m_menucontext = mi.DataContext as MenuContext;
                            string title = mi.Header.ToString();
                            string StartUpParam = "";
                            if (dict_StartUpParam.ContainsKey(title))
                            {
                                StartUpParam = dict_StartUpParam[title];
                            }

                            string regionType_and_StartUpParam = m_menucontext.RegionType.ToString() + StartUpParam;
                            if (str.Length > 0)
                                str = str + ",";
                            str = str + regionType_and_StartUpParam;
                        }
                    }
                }
            }



            // An empty menu writes an empty string, which clears the stored list.
            TCoreAPI.Util.WriteString("Framework", "FavoriteList", str, ini_file, "utf-8");
        }

        /// <summary>
        /// The key RegionType plus StartUpParam must already exist in dict_regionType_title,
        /// otherwise nothing is added. StartUpParam is found by title, and a null or empty title
        /// means no parameter.
        /// </summary>
        private void AddToFavorites(MenuContext menuContext, string title)
        {
            try
            {
                string StartUpParam = "";
                if (!string.IsNullOrEmpty(title))
                {
                    if (dict_StartUpParam.ContainsKey(title))
                        StartUpParam = dict_StartUpParam[title];
                }


                if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString() + StartUpParam))
                {
                    MenuItem new_mi = new MenuItem();
                    new_mi.Header = dict_regionType_title[menuContext.RegionType.ToString() + StartUpParam];
                    new_mi.Tag = menuContext;
                    new_mi.DataContext = menuContext;
                    new_mi.Click += OnClick;
                    new_mi.IsChecked = true;
                    new_mi.Style = this.Resources["WidgetsMenuItem_Star"] as Style;
                    if (MiniMode == 1 && MiniModeWidget == 1)
                    {
                        // Each new favorite is inserted just above favoritesSeparator, so
                        // favorites collect in order above it. If the separator is absent, IndexOf
                        // returns -1, Insert throws, and the catch logs it.
                        MiniModeMenu.self.btn_widget.ContextMenu.Items.Insert(MiniModeMenu.self.btn_widget.ContextMenu.Items.IndexOf(favoritesSeparator), new_mi);
                    }
                    else
                    {
                        widgets.Items.Insert(widgets.Items.IndexOf(favoritesSeparator), new_mi);
                    }

                    // Keyed like the saved favorites list, and a repeat overwrites the earlier
                    // item.
                    menuItemMap[menuContext.RegionType.ToString() + StartUpParam] = new_mi;
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        private void MenuContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void Test_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The caller must ensure list_silent_window_pid is not empty, since the first entry is
        /// read without a check.
        /// </summary>
        private void WakeUpSilentWindow(string page_name)
        {
            if (isChildWindow)//子視窗不處理，在主視窗處理即可
                return;
            CommonLogs.Debug(this, "[WakeUpSilentWindow] page_name=" + page_name);
            //喚醒背景視窗
            {
                string pid_str = list_silent_window_pid[0];
                // The PID is removed from the pool before the wake message goes out, so the same
                // silent process is never handed out twice.
                list_silent_window_pid.Remove(pid_str);
                if (!string.IsNullOrEmpty(page_name))
                {
                    TopicPublish(WAKE_UP_SILENT_WINDOW + ",PID=" + pid_str + "," + PAGENAME + page_name);
                }
                else
                    TopicPublish(WAKE_UP_SILENT_WINDOW + ",PID=" + pid_str);
            }
            // Asks PrepareSilentWindow(0) after one silent window has been consumed.
            PrepareSilentWindow(0);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_icon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens when the HelpSite1 setting is empty. Otherwise the value is
                // handed to the shell to open.
                string HelpSite1 = Func.GetAppGlobalPermanentData("HelpSite1");

                if (!string.IsNullOrEmpty(HelpSite1))
                {
                    System.Diagnostics.Process.Start(HelpSite1);
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The object parameter matches a System.Threading.TimerCallback, and the state is ignored.
        /// </summary>
        void UpdateMenuTime(object state)
        {
            viewModel.UpdateMenuTime(timeDiff);
        }

        /// <summary>
        /// 更新開啟的視窗名稱清單
        /// </summary>
        /// <param name="MdiChildTitle">人工視窗的名稱(ex:PageA)</param>
        /// <param name="RegionType">Region名稱(ex:MiniWidgetA)</param>
        /// <param name="widget">元件本身，非必要參數，用來判斷元件是否為人工視窗(ex:TempWidget)，是的話就把Region移到Mdi再執行</param>
        public void UpdateOpenedWidgetItem(string MdiChildTitle, string RegionType, FrameworkElement widget = null, string WidgetTitle = "")
        {
            // Looks up the open count and then adds, updates or removes the matching entry in
            // stackPanel_opendWidget. With WidgetTitle, the key
            // RegionType+StartUpParam+WidgetTitle is tried first, then RegionType+StartUpParam. A
            // missing key gives count 0, which removes the entry.
            if (ExcludeRegionTypes.Contains(RegionType))
                return;

            string StartUpParam = "";
            if (dict_StartUpParam.ContainsKey(MdiChildTitle))
            {
                StartUpParam = dict_StartUpParam[MdiChildTitle];
            }

            int count = 0;
            if (string.IsNullOrEmpty(WidgetTitle))
            {
                if (dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam))
                {
                    count = dict_RegionTypeCount[RegionType + StartUpParam];
                }
            }
            else
            {
                if (dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam + WidgetTitle))
                {
                    count = dict_RegionTypeCount[RegionType + StartUpParam + WidgetTitle];
                }
                else
                {
                    if (dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam))
                    {
                        count = dict_RegionTypeCount[RegionType + StartUpParam];
                    }
                }
            }


            // Invoke runs synchronously on the UI thread, so the list is updated when the method
            // returns.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (count == 0) //將此區塊關閉
                    {
                        // Loops over a copy so Children can change inside the loop. Only the first
                        // matching item is removed.
                        var list = stackPanel_opendWidget.Children.Cast<object>().ToList();

                        foreach (object uiElement in list)
                        {
                            if (uiElement is OpenedWidgetItem item)
                            {
                                if (string.IsNullOrEmpty(WidgetTitle)) //沒有Title，以region，再來子視窗判斷
                                {
                                    if (item.RegionType == RegionType && item.StartUpParam == StartUpParam)
                                    {
                                        stackPanel_opendWidget.Children.Remove(item);
                                        break;
                                    }
                                }
                                else //再以Title判斷
                                {
                                    if (item.RegionType == RegionType && item.StartUpParam == StartUpParam && item.widget_title == WidgetTitle)
                                    {
                                        stackPanel_opendWidget.Children.Remove(item);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (count > 0) //將此區塊新增(或更新)至 openWidget
                    {
                        OpenedWidgetItem widgetContainer = null;

                        // No break here, so when several items match, the last one wins.
                        foreach (var uiElement in stackPanel_opendWidget.Children)
                        {
                            if (uiElement is OpenedWidgetItem item)
                            {
                                if (string.IsNullOrEmpty(WidgetTitle)) //沒有Title，以region，再來子視窗判斷
                                {
                                    if (item.RegionType == RegionType && item.StartUpParam == StartUpParam)
                                    {
                                        widgetContainer = item;
                                    }
                                }
                                else //再以Title判斷
                                {
                                    if (item.RegionType == RegionType && item.StartUpParam == StartUpParam && item.widget_title == WidgetTitle)
                                        widgetContainer = item;
                                }
                            }
                        }
                        if (widgetContainer == null)
                        {
                            // A negative count falls through both branches and leaves the list
                            // unchanged.
                            widgetContainer = new OpenedWidgetItem(RegionType, WidgetTitle, MdiChildTitle);
                            stackPanel_opendWidget.Children.Add(widgetContainer);
                        }


                        widgetContainer.UpdateItem(widget, MdiChildTitle);
                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            });
        }

        /// <summary>
        /// 將該視窗拉到最上層
        /// </summary>
        /// <param name="view"></param>
        public void ShowTopMdiChild(FrameworkElement view, OpenedWidgetItem openedWidgetItem)
        {
            try
            {
                // First looks for an MdiChild whose single Content is the view, or the RealContent
                // a TempWidget wraps. Otherwise it looks among the tabs in ItemsSource and selects
                // the matching tab.
                foreach (MdiChild mdiChild in PART_MdiContainer.Children)
                {
                    if (mdiChild.Content is FrameworkElement content)
                    {
                        if (view == content || (view is TempWidget && ((TempWidget)view).RealContent == content))
                        {
                            mdiChild.Focus();
                            if (mdiChild.WindowState == WindowState.Minimized)
                                mdiChild.minimizeButton_Click(null, null);
                            break;
                        }
                    }
                    else
                    {
                        foreach (FrameworkElement uiControl in mdiChild.ItemsSource)
                        {
                            if (view == uiControl || (view is TempWidget && ((TempWidget)view).RealContent == uiControl))
                            {
                                mdiChild.Focus();
                                mdiChild.SelectWidgetTab(uiControl);
                                if (mdiChild.WindowState == WindowState.Minimized)
                                    mdiChild.minimizeButton_Click(null, null);
                                // This break leaves only the tab loop, so the remaining MdiChild
                                // windows are still searched.
                                break;
                            }
                        }
                    }
                }

                // Exactly one entry is highlighted: the one passed in. A null item clears every
                // highlight.
                foreach (OpenedWidgetItem widgetContainer in stackPanel_opendWidget.Children)
                {
                    if (widgetContainer != openedWidgetItem)
                    {
                        widgetContainer.border_highlight.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        widgetContainer.border_highlight.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        //取得所有螢幕的工作區域
        private void GetAllWorkingArea()
        {
            // Widens the four workingArea fields to enclose every screen's working area. They are
            // never reset here, so the result also keeps their earlier values. Starting from
            // zeros, screens at (0,0,1920,1040) and (-1280,0,0,1024) give left -1280, right 1920,
            // top 0 and bottom 1040.
            try
            {
                //取得所有螢幕的工作區域
                foreach (var screen in System.Windows.Forms.Screen.AllScreens)
                {
                    var workingRectangle = screen.WorkingArea;

                    //找出最左邊的螢幕位置
                    if (workingRectangle.Left < workingArea_left)
                    {
                        workingArea_left = workingRectangle.Left;
                    }
                    //找出最右邊的螢幕位置
                    if (workingRectangle.Right > workingArea_right)
                    {
                        workingArea_right = workingRectangle.Right;

                    }
                    //找出最上邊的螢幕位置
                    if (workingRectangle.Top < workingArea_top)
                    {
                        workingArea_top = workingRectangle.Top;

                    }
                    //找出最底下的螢幕位置
                    if (workingRectangle.Bottom > workingArea_bottom)
                    {
                        workingArea_bottom = workingRectangle.Bottom;

                    }
                }

                // The result is logged at Warn level.
                Func.SystemLogger(I4Framework.Define.LogStatus.Warn, this,
                    $"[GetAllWorkingArea] workingArea_left={workingArea_left} workingArea_right={workingArea_right} workingArea_top={workingArea_top} workingArea_bottom={workingArea_bottom}");
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        private void btn_rtd_Click(object sender, RoutedEventArgs e)
        {
            // The flag is flipped, pushed to TCore and then reflected in the UI, in that order.
            rtd_status = !rtd_status;
            SetRTDToTCore(rtd_status);
            SetRTDStatus();
        }

        private void btn_message_Click(object sender, RoutedEventArgs e)
        {
            // Publishes a request on the App_ShowSystemMessageWindow topic with lParam 0 and an
            // empty object, and is skipped when no quote service is set.
            if (_quoteService != null)
                _quoteService.TopicPublish("App_ShowSystemMessageWindow", 0, "");
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // Saves with false, while the save-and-close message path passes true.
            SavePage(false);
        }

        //關閉DialogMdiChild
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing DialogMdiChild dismisses the dialog child.
            this.PART_MdiContainer.DialogMdiChild = null;
        }

        private void btn_help_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as btn_message_Click, on the App_ShowHelpWindow topic.
            if (_quoteService != null)
                _quoteService.TopicPublish("App_ShowHelpWindow", 0, "");
        }
    }
}
