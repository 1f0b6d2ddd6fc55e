/*
 * Runs the one-time startup of a WPF control that hosts widgets in either the main window or a
 * child window. The Loaded handler builds the menu and loads the saved layout or page. It then
 * subscribes to the open-widget event channel, starts a one-second menu-clock timer, and on a
 * background thread schedules the pre-launch of hidden child processes. QuoteService_OnInitialized
 * subscribes to server topics before requesting them, and restores the RTD switch. OnSetTopic
 * handles those replies: installed-app lists become MenuItems on the UI thread, and
 * AddAppItemToMiniMode then rebuilds the logo's context menu from them. Closing either saves the
 * layout (main window) or announces the close and unsubscribes (child window).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WidgetsContainer.ViewModels;
using I4Framework;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Xml.Linq;
using WPF.MDI;
using System.Windows.Input;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using TCoreAPI;
using System.Windows.Threading;
using static I4Framework.Define;
using CommonControl;
using Microsoft.Win32;
using System.Drawing.Imaging;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using System.ComponentModel;
using System.Windows.Interop;
using Predefine.Interfaces.Infrastructure.Config;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        #region Event
        /// <summary>
        /// Widgets Container Control 初始化
        /// </summary>
        private void WidgetsContainerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception is only logged, and isInitialized is already true by then, so later
            // Loaded events never retry the steps that did not run.
            try
            {
                CommonLogs.Debug(this, $"[WidgetsContainerControl_Loaded] isInitialized={isInitialized}");

                // WPF can raise Loaded more than once, for example when the control is re-added to
                // the visual tree, so this guard keeps the setup below to a single run.
                if (isInitialized == false)
                {
                    isInitialized = true;

                    // The window is kept so its Closing event can be hooked here and unhooked
                    // later in ThisWindow_Closing.
                    thisWindow = Window.GetWindow(this);

                    GetWorkSpaceName();
                    SetStyle();
                    // InitializeMenu must run before the loop below and before
                    // StartNewChildWidget, because both walk widgets.Items.
                    InitializeMenu();

                    foreach (Object menuItem in widgets.Items)
                    {
                        if (menuItem is MenuItem)
                        {
                            foreach (MenuItem subItem in ((MenuItem)menuItem).Items)
                            {
                                CheckBox chk_isFavorite = subItem.Template.FindName("checkBox_isFavorite", subItem) as CheckBox;
                            }
                        }
                    }

                    _symbolInfoService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISymbolInfoService>();

                    // The Closing handler saves the layout for the main window, or publishes the
                    // close for a child window.
                    thisWindow.Closing += ThisWindow_Closing;

                    // The folder holding the entry assembly is the base for the WorkSpace paths
                    // and the default files used in the main-window branch.
                    var currentDir = new FileInfo(Assembly.GetEntryAssembly().Location);

                    LoadFavoriteList();

                    // A child window hides the local time, message and RTD buttons, and loads the
                    // layout it was started with instead of the last workspace.
                    if (isChildWindow)
                    {
                        this.text_localTime.Visibility = Visibility.Collapsed;
                        this.btn_message.Visibility = Visibility.Collapsed;
                        this.btn_rtd.Visibility = Visibility.Collapsed;

                        // A page name takes precedence over the workspace name. LoadLayout
                        // returning true means failure, and only then does ShowLoadLayoutErrorMsg
                        // show a dialog.
                        if (!string.IsNullOrEmpty(pageName))
                        {
                            ShowLoadLayoutErrorMsg(LoadLayout(pageName, LoadLayoutType.Page));
                        }
                        else
                        {
                            ShowLoadLayoutErrorMsg(LoadLayout(workSpaceName, LoadLayoutType.Layout));
                        }

                        // "_last" is stripped from every place it occurs before the name is used
                        // as both the main window's title label and this window's Title, e.g.
                        // "Trade_last" becomes "Trade".
                        if (!string.IsNullOrEmpty(windowName))
                        {
                            (I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as System.Windows.Controls.Label).Content = windowName.Replace("_last", "");
                            Window.GetWindow(this).Title = windowName.Replace("_last", "");
                        }
                    }
                    else
                    {
                        // This may replace workSpaceName with the stored Last value and prune
                        // workspace names that have no file.
                        InitializeWorkSpaceSettings();

                        #region 加入判斷檢查預設的Layout.ini和page_last是否存在
                        // Layout.ini is seeded from Layout_default.ini beside the executable only
                        // when it is missing. CreateDirectory does nothing if the folder exists
                        // and must run first so the copy has a target folder. Because existing
                        // files are skipped, File.Copy without overwrite never meets an existing
                        // destination here.
                        string iniPath = currentDir.Directory.FullName + $"\\WorkSpace\\Layout.ini";
                        Directory.CreateDirectory(currentDir.Directory.FullName + "\\WorkSpace");
                        if (!File.Exists(iniPath))
                        {
                            string defaultIniPath = currentDir.Directory.FullName + $"\\Layout_default.ini";
                            if (File.Exists(defaultIniPath))
                            {
                                File.Copy(defaultIniPath, iniPath);
                            }
                        }

                        // page_last is seeded from page_default in the same way. If either default
                        // file is absent, nothing is copied.
                        string lastPath = currentDir.Directory.FullName + $"\\WorkSpace\\page_last";
                        if (!File.Exists(lastPath))
                        {
                            string defaultLastPath = currentDir.Directory.FullName + $"\\page_default";
                            if (File.Exists(defaultLastPath))
                            {
                                File.Copy(defaultLastPath, lastPath);
                            }
                        }
                        #endregion

                        // The main window always reopens the workspace named by
                        // workSpaceName_last.
                        ShowLoadLayoutErrorMsg(LoadLayout(workSpaceName_last, LoadLayoutType.Layout));
                    }

                    // OnOpenWidget opens an MDI child whenever a widget-open event is published.
                    // Only a child window unsubscribes it, in ThisWindow_Closing.
                    openWidgetEventPlatform = WidgetsContainerModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.OpenWidget);
                    openWidgetEventPlatform.Subscribe(OnOpenWidget);

                    // This channel is only fetched here. OnSetTopic publishes to it when
                    // App_MarketConvertUpdate arrives.
                    orderTypeMatrixUpdateEventPlatform = WidgetsContainerModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.OrderTypeMatrixUpdate);

                    // With a due time of 0 and a period of 1000, UpdateMenuTime fires immediately
                    // and then every second on a thread-pool thread. Storing the timer in a field
                    // keeps it referenced so it is not collected.
                    menuTimeTimer = new System.Threading.Timer(UpdateMenuTime, null, 0, 1000);

                    // This runs after the menu exists, because it looks up and trims menu items.
                    // It only acts for child windows.
                    StartNewChildWidget();

                    // The optional delay is slept on a separate thread so the UI thread is not
                    // blocked. The work is then posted back to the dispatcher, because
                    // PrepareSilentWindow reads UI-owned state.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        if (start_silent_window_delay_time > 0)
                        {
                            Thread.Sleep((int)start_silent_window_delay_time);
                        }

                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            if (isChildWindow == false)
                            {
                                PrepareSilentWindow();
                            }
                        }));
                    }
                    ));
                    thread.Start();

                    #region 以下程序碼為實作在MainWindow左上角加入應用程式選單
                    // The logo in the framework's main window gets a hand cursor and the apps
                    // context menu, and a left click opens that menu. If the logo is not found,
                    // none of this is wired.
                    img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
                    if (img_logo != null)
                    {
                        img_logo.Cursor = Cursors.Hand;
                        img_logo.ContextMenu = contextMenu_apps;
                        img_logo.PreviewMouseLeftButtonDown += Img_logo_PreviewMouseLeftButtonDown;
                        img_logo.Style = this.Resources["AppLogoImageStyle"] as Style;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
        #endregion

        #region 產生選單
        #region Private
        /// <summary>
        /// Opening the menu on the tunneling preview event and marking it handled also stops the
        /// matching bubbling MouseLeftButtonDown from reaching other handlers.
        /// </summary>
        private void Img_logo_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            img_logo.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        private void Img_logo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            img_logo.ContextMenu.IsOpen = true;
        }
        #endregion

        #region Public
        #endregion
        #endregion

        #region 事件處理
        #region Private
        /// <summary>
        /// Each topic is subscribed before its request is published, so the server's reply can be
        /// received. Replies with these topic names are handled in OnSetTopic.
        /// </summary>
        private void QuoteService_OnInitialized()
        {
            CommonLogs.Debug(this, $"[QuoteService_OnInitialized] start");
            try
            {
                _quoteService.TopicSub("App_GreeksList");
                _quoteService.TopicPublish("App_GetGreeksList", 0, "");

                _quoteService.TopicSub("App_OnServerTimeDiff");
                CommonLogs.Debug(this, $"[QuoteService_OnInitialized] TopicSub App_OnServerTimeDiff");

                _quoteService.TopicSub("App_ConnectionStatus");
                CommonLogs.Debug(this, $"[QuoteService_OnInitialized] TopicSub App_ConnectionStatus");

                _quoteService.TopicSub("App_InstalledAppidList");
                CommonLogs.Debug(this, $"[QuoteService_OnInitialized] TopicSub App_InstalledAppidList");

                _quoteService.TopicSub("App_InstalledMCAppList");
                CommonLogs.Debug(this, $"[QuoteService_OnInitialized] TopicSub App_InstalledMCAppList");

                _quoteService.TopicSub("App_MarketConvertUpdate");
                CommonLogs.Debug(this, $"[QuoteService_OnInitialized] TopicSub App_MarketConvertUpdate");

                _quoteService.TopicPublish("App_GetServerTimeDiff", 0, "");
                CommonLogs.Debug(this, $"[QuoteService_OnInitialized] TopicPublish App_GetServerTimeDiff");

                _quoteService.TopicPublish("App_CheckConnectionStatus", 0, "");
                CommonLogs.Debug(this, $"[QuoteService_OnInitialized] TopicPublish App_CheckConnectionStatus");

                _quoteService.TopicPublish("App_GetInstalledAppidList", 0, "");
                CommonLogs.Debug(this, $"[QuoteService_OnInitialized] TopicPublish App_GetInstalledAppidList");

                _quoteService.TopicPublish("App_GetInstalledMCAppList", 0, "");
                CommonLogs.Debug(this, $"[QuoteService_OnInitialized] TopicPublish App_GetInstalledMCAppList");

                // Only a stored "1" turns RTD on. Any other value, including the default "0" used
                // when nothing is saved, turns it off. rtd_status is assigned first because
                // SetRTDToTCore decides from that field. SetRTDStatus then updates the button
                // images.
                if (I4Framework.Func.GetAppGlobalPermanentData("RTDStatus", "0") == "1")
                {
                    rtd_status = true;
                    SetRTDToTCore(true);
                    SetRTDStatus();
                }
                else
                {
                    rtd_status = false;
                    SetRTDToTCore(false);
                    SetRTDStatus();
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 產生靜默視窗
        /// </summary>
        void PrepareSilentWindow(int _count = 0)
        {
            // Only the main window pre-launches hidden child processes, and a Prepare_Window_Count
            // of 0 turns the feature off.
            if (isChildWindow)
                return;

            if (Prepare_Window_Count == 0)
                return;

            // With _count 0 the pool is topped up. The first call launches Prepare_Window_Count
            // processes. Later calls launch Prepare_Window_Count - 1 -
            // list_silent_window_pid.Count, e.g. 3 - 1 - 1 = 1. A result of zero or less launches
            // nothing.
            if (_count == 0)
            {
                int loop_count = 0;

                if (isFirstTimePrepare)
                {
                    isFirstTimePrepare = false;
                    loop_count = Prepare_Window_Count;
                }
                else
                {
                    loop_count = Prepare_Window_Count - 1 - list_silent_window_pid.Count;
                }

                CommonLogs.Debug(this, $"[PrepareSilentWindow] count={loop_count}");
                for (int i = 0; i < loop_count; i++)
                {
                    // Each launch runs on its own thread, so the launches proceed in parallel and
                    // off the UI thread.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        StartChildProcessSilent();
                    }));
                    thread.Start();
                }
            }
            else
            {
                // An explicit _count launches exactly that many processes, unless the tracked pid
                // list already holds Prepare_Window_Count or more.
                if (list_silent_window_pid.Count >= Prepare_Window_Count)
                    return;

                CommonLogs.Debug(this, $"[PrepareSilentWindow] count={_count}");
                for (int i = 0; i < _count; i++)
                {
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        StartChildProcessSilent();
                    }));
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// Passing true shows a modal error owned by the application's main window, with the No
        /// button hidden. The text comes from a resource key, with built-in fallback text.
        /// ShowDialog blocks until the user closes it.
        /// </summary>
        void ShowLoadLayoutErrorMsg(bool err_flag)
        {
            try
            {
                if (err_flag == true)
                {
                    DialogWindow c_dialog = new DialogWindow(false)
                    {
                        btn_no = { Visibility = Visibility.Collapsed },
                        Owner = Application.Current.MainWindow,
                        txtBlock1 = { Text = I4Framework.Func.GetResource("WidgetsContainer.Menu.File.Msg1", "版面开启發生非预期错误，请重新设置并储存版面。").ToString() }
                    };
                    c_dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        void StartNewChildWidget()
        {
            try
            {
                // Only a child window started with a region type trims its menu and opens that
                // widget.
                if (isChildWindow)
                {
                    if (!string.IsNullOrEmpty(start_regionType))
                    {
                        MenuItem item = null;

                        if (widgets != null)
                        {
                            // The search looks for a second-level item whose
                            // MenuContext.RegionType text equals start_regionType. The break only
                            // leaves the inner loop, so a match in a later group replaces item.
                            foreach (Object x in widgets.Items)
                            {
                                if (x is MenuItem)
                                {
                                    MenuItem prevItem = (MenuItem)x;

                                    foreach (Object loopItem in prevItem.Items)
                                    {
                                        if (loopItem is MenuItem)
                                        {
                                            MenuItem nextItem = (MenuItem)loopItem;
                                            MenuContext mctx = nextItem.Tag as MenuContext;
                                            if (mctx != null)
                                            {
                                                if (mctx.RegionType.ToString() == start_regionType)
                                                {
                                                    item = nextItem;

                                                    // The item is detached from its group because a WPF
                                                    // element can have only one logical parent. Breaking
                                                    // right after Remove stops enumerating the
                                                    // collection that was just changed.
                                                    prevItem.Items.Remove(nextItem);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // When a match exists, the widgets menu is reduced to that single
                            // item. Otherwise it is left unchanged.
                            if (item != null)
                            {
                                widgets.Items.Clear();
                                widgets.Items.Add(item);
                            }
                        }

                        if (item_apps != null)
                            item_apps.Visibility = Visibility.Collapsed;

                        // The widget opens maximized only when needStartRegionType is set and the
                        // region type has a MenuContext in dict_regionType_menuContext. Otherwise
                        // nothing opens.
                        if (needStartRegionType)
                        {
                            CommonLogs.Debug(this, $"start_regionType={start_regionType}");
                            CommonLogs.Debug(this, $"dict_regionType_menuContext.count={dict_regionType_menuContext.Count}");
                            if (dict_regionType_menuContext.ContainsKey(start_regionType))
                            {
                                MenuContext mctx = dict_regionType_menuContext[start_regionType];
                                AddMdiChildToMdiContainer(mctx, start_regionType, null, WindowState.Maximized);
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

        /// <summary>
        /// 設定RTD在TCore下單端
        /// </summary>
        bool SetRTDToTCore(bool status)
        {
            // The result becomes true only when at least one numeric-named subkey exists under
            // HKCU\Software\Microsoft\Office. Otherwise, or on an exception, it stays false.
            bool result = false;

            try
            {
                // RTDEnable is published with lParam 1 and strParam "1" or "0". RTDStatus is
                // stored so QuoteService_OnInitialized restores it on the next start. Both steps
                // are skipped when _quoteService is null.
                if (rtd_status)
                {
                    if (_quoteService != null)
                    {
                        _quoteService.TopicPublish("RTDEnable", 1, "1");
                        Func.SystemLogger(LogStatus.INF, this, "[SetRTDToTCore] send topic RTDEnable strParam=1");

                        I4Framework.Func.SetAppGlobalPermanentData("RTDStatus", "1");
                    }
                }
                else
                {
                    if (_quoteService != null)
                    {
                        _quoteService.TopicPublish("RTDEnable", 1, "0");
                        Func.SystemLogger(LogStatus.INF, this, "[SetRTDToTCore] send topic RTDEnable strParam=0");

                        I4Framework.Func.SetAppGlobalPermanentData("RTDStatus", "0");
                    }
                }

                RegistryKey key1 = Registry.CurrentUser;

                // The key is opened writable. OpenSubKey returns null when it does not exist, and
                // then the registry step is skipped.
                key1 = key1.OpenSubKey("Software\\Microsoft\\Office", true);

                if (key1 != null)
                {
                    var subKeyNames = key1.GetSubKeyNames();
                    foreach (var subKeyName in subKeyNames)
                    {
                        double version = 0;
                        // Only subkey names that parse as numbers, such as "16.0", count as Office
                        // version keys. Other names are skipped.
                        if (double.TryParse(subKeyName, out version))
                        {
                            // Name is the full path beginning with HKEY_CURRENT_USER, which
                            // Registry.SetValue requires. SetValue creates the Excel\Options key
                            // if it is absent.
                            string officeVersionPath = key1.OpenSubKey(subKeyName).Name + "\\Excel\\Options";

                            if (rtd_status)
                            {
                                // When RTD is on, RTDThrottleInterval is written as the int 0.
                                // When RTD is off, no registry value is changed, but the result is
                                // still true.
                                Microsoft.Win32.Registry.SetValue(officeVersionPath, "RTDThrottleInterval", 0);
                                I4Framework.Func.SystemLogger(LogStatus.INF, this, "[SetRTDToTCore] " + officeVersionPath + " RTDThrottleInterval=0");

                                result = true;
                            }
                            else
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }

            return (result);
        }


        /// <summary>
        /// 設定RTD開關的影像按鈕
        /// </summary>
        void SetRTDStatus()
        {
            // The style change is posted to the dispatcher at ContextIdle, so this can be called
            // from any thread. It applies the on or off style to this control's button and, when
            // MiniModeMenu.self exists, to its button too.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (rtd_status)
                    {
                        btn_rtd.Style = this.Resources["ImageRTDStyle_on2"] as Style;
                        if (MiniModeMenu.self != null)
                        {
                            MiniModeMenu.self.btn_rtd.Style = MiniModeMenu.self.Resources["ImageRTDStyle_on2"] as Style;
                        }
                    }
                    else
                    {
                        btn_rtd.Style = this.Resources["ImageRTDStyle_off2"] as Style;
                        if (MiniModeMenu.self != null)
                        {
                            MiniModeMenu.self.btn_rtd.Style = MiniModeMenu.self.Resources["ImageRTDStyle_off2"] as Style;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }
            ));
        }

        /// <summary>
        /// 加入應用程式項目到左上角功能列
        /// </summary>
        private void AddAppItemToMiniMode()
        {
            // Work is posted at ContextIdle, behind the same-priority callbacks OnSetTopic queues
            // to fill the lists. The menu is therefore rebuilt after those items exist. Click is
            // detached before Clear because the same MenuItem instances are re-added and
            // re-subscribed each time.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    foreach (var item in contextMenu_apps.Items.Cast<object>().ToList())
                    {
                        if (item is MenuItem)
                        {
                            ((MenuItem)item).Click -= OnClick;
                        }
                    }
                    contextMenu_apps.Items.Clear();

                    var list = list_menu_apps2.ToList();
                    // The list is reversed and each item is inserted at index 0, which keeps the
                    // original order: [A,B,C] becomes [C,B,A], and inserting each at 0 yields
                    // A,B,C.
                    list.Reverse();

                    if (list.Count > 0)
                    {
                        foreach (var item in list)
                        {
                            item.Click += OnClick;
                            contextMenu_apps.Items.Insert(0, item);
                        }
                    }

                    // The final layout is: app items, a separator, MC items followed by a
                    // separator only when there are any, then the AppStore item.
                    contextMenu_apps.Items.Add(new Separator());

                    var list2 = list_menu_apps_mc2.ToList();

                    if (list2.Count > 0)
                    {
                        foreach (var item in list2)
                        {
                            item.Click += OnClick;
                            contextMenu_apps.Items.Add(item);
                        }

                        contextMenu_apps.Items.Add(new Separator());
                    }

                    // The AppStore item is created once and reused, so its Click handler is
                    // attached only once across rebuilds.
                    if (item_appstore2 == null)
                    {
                        item_appstore2 = new MenuItem();
                        item_appstore2.Tag = "AppStore";
                        item_appstore2.FontSize = 13;
                        item_appstore2.Header = I4Framework.Func.GetResource("WidgetsContainer.Menu.AppStore", "AppStore").ToString();
                        item_appstore2.Click += Item_appstore_Click;
                        item_appstore2.Icon = this.Resources["border_appstore2"] as Border;
                    }
                    contextMenu_apps.Items.Add(item_appstore2);
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }
            ));
        }

        /// <summary>
        /// Server 回應
        /// </summary>
        void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            // Replies are dispatched by topic name, and unknown topics are ignored. Any exception,
            // including one from malformed input, is logged and ends the current reply.
            try
            {
                if (strTopic == "App_MarketConvertUpdate")
                {
                    if (orderTypeMatrixUpdateEventPlatform != null)
                    {
                        // Subscribers to the order-type matrix channel get this control and its
                        // guid as the sender.
                        EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, this.guid);
                        orderTypeMatrixUpdateEventPlatform.Publish(eventPlatformArgs);
                    }
                }
                else if (strTopic == "App_InstalledMCAppList")
                {
                    // strParam is a comma-separated list of "exe|name|tag" entries. An entry with
                    // fewer than three fields throws, and the outer catch then skips all remaining
                    // entries.
                    var mcs = strParam.Split(',').ToList();

                    #region 防止重複呼叫
                    // Once both MC lists are filled, later replies are ignored and the lists are
                    // not rebuilt.
                    if (list_menu_apps_mc.Count > 0)
                    {
                        if (list_menu_apps_mc2.Count > 0)
                        {
                            return;
                        }
                    }
                    #endregion

                    list_menu_apps_mc.Clear();
                    list_menu_apps_mc2.Clear();
                    foreach (var mc in mcs)
                    {
                        var items = mc.Split('|');
                        var exe = items[0];
                        var name = items[1];
                        var tag = items[2];

                        // Only executables that exist on disk get an item, with a 16x16 icon
                        // extracted from the executable.
                        if (File.Exists(exe))
                        {
                            // MenuItems are WPF elements, so they are created on the UI thread. A
                            // separate instance is built for each list, because one element cannot
                            // have two parents.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                bool isFind = false;
                                foreach (MenuItem item in list_menu_apps_mc)
                                {
                                    // Items are deduplicated by the Tag "MC:" + tag, so repeated
                                    // entries add nothing.
                                    if (item.Tag.ToString() == "MC:" + tag)
                                    {
                                        isFind = true;
                                        break;
                                    }
                                }
                                if (isFind == false)
                                {
                                    MenuItem menuItem = new MenuItem();
                                    menuItem.Header = name;
                                    menuItem.Tag = "MC:" + tag;
                                    ImageSource source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.Icon.ExtractAssociatedIcon(exe).Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                    var menuItemImage = new Image();
                                    menuItemImage.Source = source;
                                    menuItemImage.Height = 16;
                                    menuItemImage.Width = 16;
                                    menuItem.Icon = menuItemImage;
                                    list_menu_apps_mc.Add(menuItem);
                                }

                                isFind = false;
                                foreach (MenuItem item in list_menu_apps_mc2)
                                {
                                    if (item.Tag.ToString() == "MC:" + tag)
                                    {
                                        isFind = true;
                                        break;
                                    }
                                }
                                if (isFind == false)
                                {
                                    MenuItem menuItem = new MenuItem();
                                    menuItem.FontSize = 13;
                                    menuItem.Header = name;
                                    menuItem.Tag = "MC:" + tag;
                                    ImageSource source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.Icon.ExtractAssociatedIcon(exe).Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                    var menuItemImage = new Image();
                                    menuItemImage.Source = source;
                                    menuItemImage.Height = 16;
                                    menuItemImage.Width = 16;
                                    menuItem.Icon = menuItemImage;
                                    list_menu_apps_mc2.Add(menuItem);
                                }
                            }));
                        }
                    }

                    // This is called right away, but its rebuild is queued behind the item
                    // callbacks posted above.
                    AddAppItemToMiniMode();
                }
                else if (strTopic == "App_InstalledAppidList")
                {
                    // strParam is a comma-separated list of app ids. Both lists are cleared on
                    // every reply, and this app's own id is skipped.
                    var appids = strParam.Split(',').ToList();

                    list_menu_apps.Clear();
                    list_menu_apps2.Clear();

                    foreach (var appid in appids)
                    {
                        if (appid != I4Framework.Prop.AppID)
                        {
                            // An app's folder is AppGlobalRootPath + "AppFiles\" + appid.
                            string dir = I4Framework.Prop.AppGlobalRootPath + "AppFiles\\" + appid;

                            string appname = "";
                            string infoFile = dir + "\\AppInfo.xml";
                            if (File.Exists(infoFile))
                            {
                                // The name is the value of the last attribute of the first
                                // property element whose key is APPNAME, e.g. <property
                                // key="APPNAME" value="Quotes"/> gives "Quotes".
                                XElement appNameNode = XDocument.Load(infoFile).Descendants("property").Where(e => (string)e.Attribute("key") == "APPNAME").FirstOrDefault();
                                if (appNameNode != null)
                                {
                                    appname = appNameNode.LastAttribute.Value.ToString();
                                }
                            }

                            // Ids that are empty, or apps with no readable name, get no menu item.
                            if (!string.IsNullOrEmpty(appid) && !string.IsNullOrEmpty(appname))
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    bool isFind = false;
                                    foreach (MenuItem item in list_menu_apps)
                                    {
                                        // Items are deduplicated by the Tag "APPID:" + appid.
                                        // AppImg.png in the app folder supplies an optional 16x16
                                        // icon.
                                        if (item.Tag.ToString() == "APPID:" + appid)
                                        {
                                            isFind = true;
                                            break;
                                        }
                                    }
                                    if (isFind == false)
                                    {
                                        MenuItem menuItem = new MenuItem();
                                        menuItem.Header = appname;
                                        menuItem.Tag = "APPID:" + appid;
                                        string iconFile = dir + "\\AppImg.png";
                                        if (File.Exists(iconFile))
                                        {
                                            var menuItemImage = new Image();
                                            menuItemImage.Source = Func.GetImageFromFile(this, iconFile, ImageFormat.Png);
                                            menuItemImage.Height = 16;
                                            menuItemImage.Width = 16;
                                            menuItem.Icon = menuItemImage;
                                        }

                                        list_menu_apps.Add(menuItem);
                                    }

                                    isFind = false;
                                    foreach (MenuItem item in list_menu_apps2)
                                    {
                                        if (item.Tag.ToString() == "APPID:" + appid)
                                        {
                                            isFind = true;
                                            break;
                                        }
                                    }
                                    if (isFind == false)
                                    {
                                        MenuItem menuItem2 = new MenuItem();
                                        menuItem2.FontSize = 13;
                                        menuItem2.Header = appname;
                                        menuItem2.Tag = "APPID:" + appid;
                                        string iconFile2 = dir + "\\AppImg.png";
                                        if (File.Exists(iconFile2))
                                        {
                                            var menuItemImage2 = new Image();
                                            menuItemImage2.Source = Func.GetImageFromFile(this, iconFile2, ImageFormat.Png);
                                            menuItemImage2.Height = 16;
                                            menuItemImage2.Width = 16;
                                            menuItem2.Icon = menuItemImage2;
                                        }

                                        list_menu_apps2.Add(menuItem2);
                                    }
                                }));
                            }
                        }
                    }

                    AddAppItemToMiniMode();
                }
                else if (strTopic == "App_OnServerTimeDiff")
                {
                    // The server's time difference arrives in lParam and is stored as is.
                    timeDiff = lParam;
                }
                else if (strTopic == "App_ConnectionStatus")
                {
                    // The connection state text and its code are passed to the view model for the
                    // status light.
                    viewModel.SetLightColor(strParam, lParam);
                }
                else if (strTopic == "App_GreeksList")
                {
                    // A reply on this topic, whatever its content, shows the Greeks setting item
                    // and the mini-mode menu.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            if (item_greeksSetting != null)
                                item_greeksSetting.Visibility = Visibility.Visible;

                            if (MiniModeMenu.self != null)
                                MiniModeMenu.self.Visibility = Visibility.Visible;
                        }
                        catch (Exception ex)
                        {
                            CommonLogs.Error(this, ex);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 開啟子視窗通知
        /// </summary>
        private void OnOpenWidget(object obj)
        {
            // Arguments of any other type are ignored. The menu group is resolved to a MenuContext
            // through menuManager, and a Normal-state MDI child opens only when that context has a
            // region type. Otherwise the failure is logged.
            CommonLogs.Debug(this, "[OnOpenWidget] start");
            if (obj is OpenWidgetEventPlatformArgs)
            {
                var x = (OpenWidgetEventPlatformArgs)obj;
                var menuGroupItem = x.Args;
                MenuContext menuContext = menuManager.GetMenuContext(menuGroupItem);
                if (menuContext != null && menuContext.RegionType != null)
                {
                    var regionType = menuContext.RegionType;
                    CommonLogs.Debug(this, "[OnOpenWidget] RegionType=" + regionType.ToString());
                    AddMdiChildToMdiContainer(menuContext, regionType.ToString(), x, WindowState.Normal);
                    return;
                }

                this.CommonLogs.RunAt("can't find menuContext " + menuGroupItem.ToString());
            }
        }

        /// <summary>
        /// The main window announces SaveLayoutAndClose for its last workspace, then saves the
        /// layout only when SavePage(true) succeeds. A child window unhooks this handler, publishes
        /// CLOSE plus its workspace name, and stops listening for open-widget events.
        /// </summary>
        private void ThisWindow_Closing(object sender, CancelEventArgs e)
        {
            CommonLogs.Debug(this, "ThisWindow_Closing workSpaceName=" + workSpaceName + " workSpaceName_last=" + workSpaceName_last);

            if (isChildWindow == false)
            {
                TopicPublish("SaveLayoutAndClose_" + workSpaceName_last);

                if (SavePage(true))
                {
                    SaveLayout2(workSpaceName_last);
                }
            }
            else
            {
                thisWindow.Closing -= ThisWindow_Closing;

                TopicPublish(CLOSE + workSpaceName);

                if (openWidgetEventPlatform != null)
                {
                    openWidgetEventPlatform.Unsubscribe(OnOpenWidget);
                }
            }
        }
        #endregion

        #region Public
        #endregion
        #endregion
    }

        partial class WidgetsContainerControl
    {
        /// <summary>
        /// With no stored settings, new settings are created and workSpaceName is recorded as a
        /// workspace and as Last. Otherwise workSpaceName is taken from Last.
        /// </summary>
        private void InitializeWorkSpaceSettings()
        {
            workSpaceSettings = ConfigStore.GetPublicConfig<WorkSpaceSettings>();
            if (workSpaceSettings is null)
            {
                workSpaceSettings = new WorkSpaceSettings();
                workSpaceSettings.AllWorkSpace.Add(workSpaceName);
                workSpaceSettings.Last = workSpaceName;
            }
            else
            {
                workSpaceName = workSpaceSettings.Last;

                // Workspace names with no file under the WorkSpace folder are removed. Iterating a
                // copy keeps Remove from changing the collection being enumerated.
                foreach (var item in workSpaceSettings.AllWorkSpace.ToList())
                {
                    FileInfo currentDir = new FileInfo(Assembly.GetEntryAssembly().Location);
                    if (File.Exists(currentDir.Directory.FullName + $"\\WorkSpace\\{item}") == false)
                    {
                        workSpaceSettings.AllWorkSpace.Remove(item);
                    }
                }
            }
        }
    }
}
