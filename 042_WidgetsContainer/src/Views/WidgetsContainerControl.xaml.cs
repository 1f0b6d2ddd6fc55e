/*
 * Hosts a multi-window (MDI) container of widgets and keeps two shared tables in step with the
 * messages it receives. dict_RegionTypeCount holds how many views are open and dict_RegionTypeView
 * holds the live views, both keyed by a region type's string form joined to the start-up parameter
 * that dict_StartUpParam maps from an MDI child's title. Handlers for adding a widget, closing a
 * widget, closing a whole MDI child, focusing a child and re-syncing a child adjust those tables,
 * mostly on the UI dispatcher, and then pass the affected title and region type to
 * UpdateOpenedWidgetItem. At start-up GetWorkSpaceName reads the command line. A WINTYPE argument
 * makes this process a child window that records its workspace, start region type, name, silent
 * mode, page and parent process, and announces itself to the main program through TopicPublish.
 * When that parent process exits, Parent_process_Exited saves the page and layout unless silent
 * mode is on, then ends the process.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predefine.Interfaces.Infrastructure.Config;
using Prism.Ioc;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Serialization;
using WidgetsContainer.ViewModels;
using WPF.MDI;
using DCoreConnector.TComm;
using System.Security.Policy;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    /// 
    [TemplatePart(Name = "PART_MdiContainer", Type = typeof(MdiContainer))]
    [TemplatePart(Name = "PART_Menu", Type = typeof(Menu))]
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Logger used by every catch block in this class, so a failing handler records the
        /// exception instead of letting it propagate to the caller or the dispatcher.
        /// </summary>
        private readonly Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs;
        /// <summary>
        /// Win32 keybd_event import, declared with the StdCall convention that user32 exports use;
        /// it synthesizes a key press or release from a virtual-key code and flags.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "keybd_event", CallingConvention = CallingConvention.StdCall)]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);
        public WidgetsContainerControlViewModel viewModel;
        /// <summary>
        /// 訊息發送
        /// </summary>
        private Puzzle.Predefine.Interfaces.II4FrameworkService MssageSender
        {
            get
            {
                // Resolved lazily from the module's container on first read and cached in
                // messageSender, so the container must already be built by the time this property
                // is first used.
                if (messageSender == null)
                {
                    //一週看板 W2 用
                    messageSender = WidgetsContainerModule.ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.II4FrameworkService>();
                }
                return messageSender;
            }
        }
        /// <summary>
        /// 本機訂閱管理
        /// </summary>
        private Predefine.Interfaces.Infrastructure.Config.IConfigStore ConfigStore
        {
            get
            {
                // Lazily resolved and cached in configStore like the sender above.
                // GetWorkSpaceName reads it only when the command line gives no WINNAME, to look
                // up the window name stored for the workspace.
                if (configStore == null)
                {
                    //一週看板 W2 用
                    configStore = WidgetsContainerModule.ContainerProvider.Resolve<Predefine.Interfaces.Infrastructure.Config.IConfigStore>();
                }
                return configStore;
            }
        }
        /// <summary>
        /// Prefixes matched inside the comma-separated WINTYPE command-line argument. The second
        /// comma part has START_ARG removed to give workSpaceName, whatever prefix that part
        /// actually carries.
        /// </summary>
        private const string START_ARG = "StartArg=";
        /// <summary>
        /// A part starting with this prefix gives start_regionType, and needStartRegionType is set
        /// only when the remaining value is non-empty.
        /// </summary>
        private const string START_REGIONTYPE = "StartRegionType=";
        /// <summary>
        /// Only an argument that starts with this prefix makes GetWorkSpaceName treat the process
        /// as a child window.
        /// </summary>
        private const string WINTYPE = @"WINTYPE=";
        /// <summary>
        /// The parsed value goes into m_silent_mode. The same key is written back out, spelled
        /// literally, in the CHILD_WIN_PID message sent to the main program.
        /// </summary>
        private const string SILENT_MODE = @"SILENTMODE=";
        private const string SAVE_LAYOUT = @"SaveLayout";
        private const string SAVE_LAYOUT_AND_CLOSE = @"SaveLayoutAndClose";
        private const string SAVE_LAYOUT_FROM_CHILD = @"SaveLayoutFromChildWindow";
        private const string SAVE_PAGE = @"SavePage=";
        private const string CLOSE_WINDOW = @"CloseWindow";
        private const string CLOSE = "Close=";
        /// <summary>
        /// The text after this prefix becomes windowName. When it is absent, the name comes from
        /// the stored MdiContainerSettings for the workspace instead.
        /// </summary>
        private const string WINNAME = "WINNAME=";
        /// <summary>
        /// The text after this prefix is a page file path. It is kept as-is when the file exists,
        /// otherwise PAGE_FILE is stripped from it to form pageName.
        /// </summary>
        private const string PAGENAME = "PAGENAME=";
        private const string CHANGE_NAME = "ChangeName=";
        private const string CHANGE_FAVORITE = "ChangeFavorite";
        /// <summary>
        /// Removed from a PAGENAME value that is not an existing file. For example,
        /// "PAGENAME=page_Daily" with no file of that name gives pageName "Daily".
        /// </summary>
        public const string PAGE_FILE = "page_";
        private const string WAKE_UP_SILENT_WINDOW = "WakeUpSilentWindow";
        /// <summary>
        /// Topic name that TopicPublish passes to the quote API, carrying strings such as the
        /// CHILD_WIN_PID announcement to the main program.
        /// </summary>
        private const string ProcessMessageTopic = "ProcessMessageServiceTopicName";
        /// <summary>
        /// MDI介接的訊息來源
        /// </summary>
        private Puzzle.Interfaces.Infrastructure.IEventPlatform addWidgetToMdiPlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform closeWidgetByMdiPlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform setMdiChildFocusPlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform closeMdiChildByMdiPlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform openPageByMdiContainerPlatform;
        /// <summary>
        /// Receives a Tuple&lt;int&gt; holding 1 when a child window starts with silent mode 1.
        /// </summary>
        private Puzzle.Interfaces.Infrastructure.IEventPlatform SilentModePlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform updateOpenedWidgetItemByMdiPlatform;
        private IQuoteService _quoteService;
        private ISymbolInfoService _symbolInfoService;
        private Puzzle.Predefine.Interfaces.Menu.IMenuManager menuManager;
        private Puzzle.Predefine.Interfaces.Menu.IMenuManagerFactory menuManagerFactory;
        /// <summary>
        /// OnResolveWidget publishes AddWidgetData on this platform when a widget is added to an
        /// existing window (AddType 0), tagging the message with the request's Guid.
        /// </summary>
        private Puzzle.Interfaces.Infrastructure.IEventPlatform addWidgetToMdiEventPlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform closeMdiChildByWidgetContainerEventPlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform openWidgetEventPlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform orderTypeMatrixUpdateEventPlatform;
        private string[] ExcludeRegionTypes;
        private bool isInitialized;
        private int Prepare_Window_Count = 0;
        /// <summary>
        /// Hash code of the MDI child that OnSetMdiChildFocus last handled; 0 until the first one
        /// arrives. A repeat of the same child takes the narrower group-only highlight branch.
        /// </summary>
        private int focus_mdichild_hashcode = 0;
        public string windowName;
        private Separator favoritesSeparator;
        private System.Windows.Controls.MenuItem widgets;

        private List<System.Windows.Controls.MenuItem> menuContextMenuItem;
        private Dictionary<string, object> menuItemMap;
        private Dictionary<System.Type, MenuContext> menuContextMap;

        private HashSet<string> childGuidHashSet = new HashSet<string>();
        /// <summary>
        /// Process whose id came from the PID= command-line part. Its Exited event is wired to
        /// Parent_process_Exited, so this child process follows its parent's lifetime.
        /// </summary>
        private Process parent_process;
        /// <summary>
        /// Workspace name that Parent_process_Exited saves the layout under, instead of the
        /// workSpaceName read from the command line.
        /// </summary>
        private string workSpaceName_last = "last";
        /// <summary>
        /// 一週看板 W2 用
        /// </summary>
        private string workSpaceName;

        /// <summary>
        /// Set from the PAGENAME part: either a full existing file path or a name with PAGE_FILE
        /// stripped.
        /// </summary>
        private string pageName;
        /// <summary>
        /// True only when the command line carried a non-empty StartRegionType value.
        /// </summary>
        private bool needStartRegionType;
        private string start_regionType;
        private Window thisWindow;
        /// <summary>
        /// 一週看板 W2 用
        /// </summary>
        private Puzzle.Predefine.Interfaces.II4FrameworkService messageSender;
        private Predefine.Interfaces.Infrastructure.Config.IConfigStore configStore;
        private int start_silent_window_delay_time = 0;
        /// <summary>
        /// I4FRW整合用 mdichild guid
        /// </summary>
        private Guid guid;
        private LayoutSettingWindow layoutSettingWin;
        private LayoutSettingWindow pageSettingWin;
        /// <summary>
        /// 1 makes GetWorkSpaceName publish on SilentModePlatform; 0 lets Parent_process_Exited
        /// save before exiting; any other value does neither. An unparsable value leaves it at 0.
        /// </summary>
        private int m_silent_mode;
        private Image img_logo;
        private System.Windows.Controls.ContextMenu contextMenu_apps;
        private System.Threading.Timer menuTimeTimer;
        private bool isFirstTimePrepare = true;
        private bool rtd_status = false;
        private int timeDiff;
        private List<System.Windows.Controls.MenuItem> list_menu_apps;
        private List<System.Windows.Controls.MenuItem> list_menu_apps2;
        private List<System.Windows.Controls.MenuItem> list_menu_apps_mc;
        private List<System.Windows.Controls.MenuItem> list_menu_apps_mc2;
        public System.Windows.Controls.MenuItem item_apps;
        private System.Windows.Controls.MenuItem item_appstore2;
        private System.Windows.Controls.MenuItem item_greeksSetting;
        private System.Windows.Controls.MenuItem item_recentFiles;
        private System.Windows.Controls.MenuItem item_recentWorkspaces;
        /// <summary>
        /// Title and start-up parameter that OnResolveWidget uses for the new view's dictionary key
        /// and for UpdateOpenedWidgetItem, so both must be set before an add request arrives.
        /// </summary>
        private string click_menuItem_title = "";
        private string click_menuItem_startUpParam = "";

        public Dictionary<string, string> dict_child_window_name;
        private List<string> list_silent_window_pid;
        /// <summary>
        /// A child window forces this to 0. The main window loads it from permanent data
        /// "Master2_MiniMode", and a value of 1 makes it call ChangeMode at start-up.
        /// </summary>
        public int MiniMode = 0;
        public int MiniModeWidget = 1;
        private double MainWindow_MinHeight;
        private double MainWindow_Height;
        private double MainWindow_Width;
        private double MainWindow_Top;
        private double MainWindow_Left;
        private double MiniMode_Width = 160d;

        internal const int MinimizedWidth = 160;
        internal const int MinimizedHeight = 29;

        private Thumb ResizeLeft;
        private Thumb ResizeTop;
        private Thumb ResizeRight;
        private Thumb ResizeBottom;

        private Thumb ResizeTopLeft;
        private Thumb ResizeTopRight;
        private Thumb ResizeBottomRight;
        private Thumb ResizeBottomLeft;

        private Dictionary<MdiChild, int> dict_MdiChild_SelectedIndex;

        /// <summary>
        /// Re-syncs the tables for one MDI child. A detached child has one count taken off each of
        /// its region types, while an attached child has every view it holds counted and recorded.
        /// Any argument that is not an MdiChild is ignored.
        /// </summary>
        private void OnUpdateOpenedWidgetItem(object obj)
        {
            if (obj is WPF.MDI.MdiChild mdiChild)
            {
                // The start-up parameter defaults to empty, so a title with no entry yields a key
                // that is the region type alone. A region type "Views.Quote" with parameter "P1"
                // gives the key "Views.QuoteP1".
                string mdiChildTitle = mdiChild.Title;
                string StartUpParam = "";
                if(dict_StartUpParam.ContainsKey(mdiChildTitle))
                {
                    StartUpParam = dict_StartUpParam[mdiChildTitle];
                }
                // The detached branch runs synchronously on the calling thread, while the attached
                // branch is queued on the dispatcher.
                if (mdiChild.IsDetach)
                {
                    foreach (System.Type regionType in mdiChild.RegionTypeList)
                    {
                        string RegionType = regionType.ToString();
                        if (dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam))
                        {
                            // Takes one off per region type. A count that drops below zero is
                            // reset to 0 and its view list is emptied; for example 0 becomes -1,
                            // then 0 with no views. The view list is assumed to exist for every
                            // counted key.
                            dict_RegionTypeCount[RegionType + StartUpParam]--;
                            if (dict_RegionTypeCount[RegionType + StartUpParam] < 0)
                            {
                                dict_RegionTypeCount[RegionType + StartUpParam] = 0;
                                dict_RegionTypeView[RegionType + StartUpParam].Clear();
                            }
                        }
                        // Called for every region type of the child, with a null view, even when
                        // no count existed for that key.
                        UpdateOpenedWidgetItem(mdiChildTitle, RegionType, null);
                    }
                }
                else
                {
                    // Queued at ContextIdle priority, so the loop runs only after the dispatcher
                    // has finished higher-priority work such as layout and input, and reads the
                    // child's items at that later moment.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            // RegionTypeList[i] is paired with ItemsSource[i] by index, so both
                            // lists must line up. If ItemsSource is shorter, the exception is
                            // logged and the entries counted before it stay counted.
                            for (int i = 0; i < mdiChild.RegionTypeList.Count; i++)
                            {
                                FrameworkElement view = mdiChild.ItemsSource[i];
                                string RegionType = mdiChild.RegionTypeList[i].ToString();
                                // The first time a key is seen, its count and view list are
                                // created, so the increment and Add below never fail on a missing
                                // key.
                                if (!dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam))
                                    dict_RegionTypeCount[RegionType + StartUpParam] = 0;
                                dict_RegionTypeCount[RegionType + StartUpParam]++;

                                if (!dict_RegionTypeView.ContainsKey(RegionType + StartUpParam))
                                    dict_RegionTypeView[RegionType + StartUpParam] = new List<FrameworkElement>();
                                dict_RegionTypeView[RegionType + StartUpParam].Add(view);
                                UpdateOpenedWidgetItem(mdiChildTitle, RegionType, view);
                            }
                        }
                        catch (Exception ex)
                        {
                            CommonLogs.Error(this, ex);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Ignores its argument. Invoke runs the check on the UI thread and blocks the caller until
        /// it finishes, and a page with an empty name is opened only when the container holds no
        /// MDI child.
        /// </summary>
        private void OnOpenPage(object obj)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (PART_MdiContainer.Children.Count == 0)
                {
                    OpenPage("");
                }
            }));
        }

        /// <summary>
        /// Subscribe 啟動 Window 順取 focus（任何一個有需要"啟動 Window 並 focus"的情境）
        /// </summary>
        /// <param name="obj"></param>
        private void OnSetMdiChildFocus(object obj)
        {
            // Highlights the opened-widget entries that belong to the focused MDI child and
            // collapses the highlight on all others. Arguments that are not EventPlatformArgs
            // wrapping an MdiChild are ignored.
            try
            {
                if (obj is EventPlatformArgs args)
                {
                    if (args.Args is WPF.MDI.MdiChild mdiChild)
                    {
                        // A child not seen last time gets the full match on region type, start-up
                        // parameter and title. The same child arriving again is reprocessed only
                        // when it has a RegionTypeGroup, and that pass ignores the start-up
                        // parameter.
                        if (mdiChild.GetHashCode() != focus_mdichild_hashcode)
                        {
                            focus_mdichild_hashcode = mdiChild.GetHashCode();
                            // Invoke blocks the publishing thread until the highlight pass on the
                            // UI thread has finished.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    string mdiChildTitle = "";
                                    mdiChildTitle = mdiChild.Title;
                                    string StartUpParam = "";
                                    if (dict_StartUpParam.ContainsKey(mdiChildTitle))
                                    {
                                        StartUpParam = dict_StartUpParam[mdiChildTitle];
                                    }
                                    foreach (UIElement element in stackPanel_opendWidget.Children)
                                    {
                                        if (element is OpenedWidgetItem openedWidgetItem)
                                        {
                                            // When no region type is selected yet, the child's
                                            // first region type becomes the selection. This
                                            // happens inside the loop, so it runs only when at
                                            // least one OpenedWidgetItem exists.
                                            if (mdiChild.SelectedRegionType == null && mdiChild.RegionTypeList != null && mdiChild.RegionTypeList.Count > 0)
                                            {
                                                mdiChild.SelectedRegionType = mdiChild.RegionTypeList[0];
                                            }
                                            // An entry without widget_title matches on region type
                                            // and start-up parameter alone. An entry with a title
                                            // must also carry the child's title, so two tabs of
                                            // the same type in different windows are told apart.
                                            if (string.IsNullOrEmpty(openedWidgetItem.widget_title))
                                            {
                                                if ((openedWidgetItem.RegionType == mdiChild.SelectedRegionType.ToString()) && (openedWidgetItem.StartUpParam == StartUpParam))
                                                {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Visible;
                                                }
                                                else
                                                {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Collapsed;
                                                }
                                            }
                                            else
                                            {
                                                if ((openedWidgetItem.RegionType == mdiChild.SelectedRegionType.ToString()) && (openedWidgetItem.StartUpParam == StartUpParam) && (openedWidgetItem.widget_title == mdiChild.Title))
                                                {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Visible;
                                                }
                                                else
                                                {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Collapsed;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CommonLogs.Error(this, ex);
                                }
                            }));
                        }
                        else
                        {
                            // An empty RegionTypeGroup means nothing is redrawn for a repeated
                            // focus on the same child.
                            if (!string.IsNullOrEmpty(mdiChild.RegionTypeGroup))
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        foreach (UIElement element in stackPanel_opendWidget.Children)
                                        {
                                            if (element is OpenedWidgetItem openedWidgetItem)
                                            {
                                                // Same default selection as the first branch: the
                                                // first region type is used when none has been
                                                // chosen.
                                                if (mdiChild.SelectedRegionType == null)
                                                {
                                                    mdiChild.SelectedRegionType = mdiChild.RegionTypeList[0];
                                                }
                                                // Same matching as the first branch, except the
                                                // start-up parameter is not compared.
                                                if (string.IsNullOrEmpty(openedWidgetItem.widget_title))
                                                {
                                                    if (openedWidgetItem.RegionType == mdiChild.SelectedRegionType.ToString())
                                                    {
                                                        openedWidgetItem.border_highlight.Visibility = Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        openedWidgetItem.border_highlight.Visibility = Visibility.Collapsed;
                                                    }
                                                }
                                                else
                                                {
                                                    if (openedWidgetItem.RegionType == mdiChild.SelectedRegionType.ToString() && (openedWidgetItem.widget_title == mdiChild.Title))
                                                    {
                                                        openedWidgetItem.border_highlight.Visibility = Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        openedWidgetItem.border_highlight.Visibility = Visibility.Collapsed;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        CommonLogs.Error(this, ex);
                                    }
                                }));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }
        /// <summary>
        /// 關閉 MDI 中某一視窗 
        /// </summary>
        /// <param name="obj"></param>
        private void OnCloseWidget(object obj)
        {
            // Undoes the bookkeeping for one closed widget. It takes its inputs from an optional
            // dictionary, where a missing key leaves its string empty or its view null.
            try
            {
                if (obj is EventPlatformArgs eventPlatformArgs)
                {
                    if (eventPlatformArgs.Args is Dictionary<string, object> args)
                    {
                        string RegionType = "";
                        FrameworkElement view = null;
                        string WidgetTitle = "";
                        string MdiChildTitle = "";
                        if (args.ContainsKey("RegionType"))
                        {
                            RegionType = args["RegionType"].ToString();
                        }
                        if (args.ContainsKey("FrameworkElement"))
                        {
                            view = args["FrameworkElement"] as FrameworkElement;
                        }
                        if (args.ContainsKey("WidgetTitle"))
                        {
                            WidgetTitle = args["WidgetTitle"].ToString();
                        }
                        if (args.ContainsKey("MdiChildTitle"))
                        {
                            MdiChildTitle = args["MdiChildTitle"].ToString();
                        }
                        string StartUpParam = "";
                        // The start-up parameter is looked up by the MDI child title, so an empty
                        // or unknown title gives an empty parameter.
                        if (dict_StartUpParam.ContainsKey(MdiChildTitle))
                        {
                            StartUpParam = dict_StartUpParam[MdiChildTitle];
                        }
                        // With a widget title, the key that includes the title is decremented
                        // first, falling back to the key without it. For region "R", an empty
                        // parameter and title "T", this tries "RT" and then "R".
                        if (string.IsNullOrEmpty(WidgetTitle))
                        {
                            if (dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam))
                            {
                                dict_RegionTypeCount[RegionType + StartUpParam]--;
                            }
                        }
                        else
                        {
                            if (dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam + WidgetTitle))
                            {
                                dict_RegionTypeCount[RegionType + StartUpParam + WidgetTitle]--;
                            }
                            else if (dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam))
                            {
                                dict_RegionTypeCount[RegionType + StartUpParam]--;
                            }
                        }
                        // The view list and the opened-widget display change only when both a
                        // region type and a view were supplied. The count above was adjusted
                        // regardless.
                        if (!string.IsNullOrEmpty(RegionType) && (view != null))
                        {
                            if (dict_RegionTypeView[RegionType + StartUpParam].Contains(view))
                            {
                                dict_RegionTypeView[RegionType + StartUpParam].Remove(view);
                            }
                            else
                            {
                                // A TempWidget placeholder is never stored itself. OnResolveWidget
                                // stores the real view, so the view is removed through RealContent
                                // instead.
                                if (view is TempWidget tempWidget)
                                {
                                    if (dict_RegionTypeView[RegionType + StartUpParam].Contains(tempWidget.RealContent))
                                    {
                                        dict_RegionTypeView[RegionType + StartUpParam].Remove(tempWidget.RealContent);
                                    }
                                }
                            }
                            // Called with a null view and the widget title, so the matching
                            // opened-widget entry can be refreshed.
                            UpdateOpenedWidgetItem(MdiChildTitle, RegionType, null, WidgetTitle);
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
        /// 關閉 MDI 某一個群組 (ex: 123)
        /// 刪除 mdiChild，並清除相關 Widgets_RegionNames，ex."MdiChild_123"
        /// </summary>
        /// <param name="obj"></param>
        private void OnCloseMdiChild(object obj)
        {
            // Handles closing an entire MDI child. Every view in it is removed from each of its
            // region types' lists, and each region type's count is reduced by the child's total
            // number of views.
            try
            {
                if (obj is EventPlatformArgs eventPlatformArgs)
                {
                    if (eventPlatformArgs.Args is WPF.MDI.MdiChild mdiChild)
                    {
                        // Unhooked before the dispatcher call, so a later Closing raised by this
                        // child no longer reaches MdiChild_Closing.
                        mdiChild.Closing -= MdiChild_Closing;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                string mdiChildTitle = mdiChild.Title;
                                string StartUpParam = "";
                                if (dict_StartUpParam.ContainsKey(mdiChildTitle))
                                {
                                    StartUpParam = dict_StartUpParam[mdiChildTitle];
                                }
                                // cnt is the total number of views in the child, and it is
                                // subtracted from every context's count. A child with 3 views and
                                // 2 contexts lowers both keys by 3, and any that fall below 0 are
                                // reset.
                                int cnt = mdiChild.ItemsSource.Count;
                                // Expects the child's Tag to hold the List<MenuContext> describing
                                // its region types. Any other Tag makes the loop throw, and the
                                // exception is logged.
                                foreach (Puzzle.Predefine.Domains.Menu.MenuContext context in mdiChild.Tag as List<Puzzle.Predefine.Domains.Menu.MenuContext>)
                                {
                                    string RegionType = context.RegionType.ToString();
                                    // Every view of the child is tested against every context's
                                    // list, with the TempWidget case removed through its
                                    // RealContent as in OnCloseWidget.
                                    foreach (FrameworkElement view in mdiChild.ItemsSource)
                                    {
                                        if (dict_RegionTypeView[RegionType + StartUpParam].Contains(view))
                                        {
                                            dict_RegionTypeView[RegionType + StartUpParam].Remove(view);
                                        }
                                        else
                                        {
                                            if (view is TempWidget tempWidget)
                                            {
                                                if (dict_RegionTypeView[RegionType + StartUpParam].Contains(tempWidget.RealContent))
                                                {
                                                    dict_RegionTypeView[RegionType + StartUpParam].Remove(tempWidget.RealContent);
                                                }
                                            }
                                        }
                                    }
                                    if (dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam))
                                    {
                                        dict_RegionTypeCount[RegionType + StartUpParam] -= cnt;
                                    }
                                    // A negative count is reset to 0 and its view list emptied, so
                                    // the two tables stay consistent after over-subtraction.
                                    if (dict_RegionTypeCount[RegionType + StartUpParam] < 0)
                                    {
                                        dict_RegionTypeCount[RegionType + StartUpParam] = 0;
                                        dict_RegionTypeView[RegionType + StartUpParam].Clear();
                                    }
                                    // Called once per context, with a null view.
                                    UpdateOpenedWidgetItem(mdiChildTitle, RegionType, null);
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// MDI 加入新增視窗
        /// 依 Guid 和現有的 Window 做連結
        /// </summary>
        /// <param name="obj"></param>
        private void OnResolveWidget(object obj)
        {
            // Handles an add request on the UI thread. AddType 0 puts a new view into an existing
            // window by publishing it with the request's Guid, and AddType 1 builds a new MDI
            // child in this container. Any other AddType does nothing.
            try
            {
                if (obj is EventPlatformArgs e)
                {
                    if (e.Args is ResolveWidgetData data)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                if (data.AddType == 0)
                                {
                                    #region 新增視窗
                                    // The view is resolved by its region type from the module's
                                    // container. A result that is not a FrameworkElement becomes
                                    // null, and nothing is added.
                                    FrameworkElement newViewInstance = WidgetsContainerModule.ContainerProvider.Resolve(data.MenuContext.RegionType) as FrameworkElement;
                                    CommonLogs.Debug(this, "Resolve " + data.MenuContext.RegionType);
                                    if (newViewInstance != null)
                                    {
                                        // A view with no Tag text gets its title from
                                        // dict_regionType_title, first by region type plus
                                        // start-up parameter, then by region type alone, and last
                                        // from the menu context's WindowTitle.
                                        string StartUpParam = click_menuItem_startUpParam;
                                        if ((newViewInstance.Tag == null) || string.IsNullOrEmpty(newViewInstance.Tag.ToString()))
                                        {
                                            if(dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString()+ StartUpParam))
                                            {
                                                newViewInstance.Tag = dict_regionType_title[data.MenuContext.RegionType.ToString()+ StartUpParam];
                                            }
                                            else
                                            {
                                                if (dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString()))
                                                {
                                                    newViewInstance.Tag = dict_regionType_title[data.MenuContext.RegionType.ToString()];
                                                }
                                                else
                                                {
                                                    newViewInstance.Tag = data.MenuContext.WindowTitle;
                                                }
                                            }
                                        }
                                        AddWidgetData args = new AddWidgetData()
                                        {
                                            Widget = newViewInstance,
                                            Guid = data.Guid,
                                            MenuContext = data.MenuContext
                                        };
                                        args.NeedSelectAfterAdd = data.IsSelect;
                                        TempWidget tempWidget = null;
                                        // When the new tab is not to be selected, it is wrapped in
                                        // a TempWidget placeholder carrying the view, context,
                                        // title, sender window and widget arguments. A non-empty
                                        // TabTitle overrides the view's Tag as the title.
                                        if (!data.IsSelect)
                                        {
                                            tempWidget = new TempWidget(newViewInstance, data.MenuContext);
                                            tempWidget.Tag = newViewInstance.Tag;
                                            if (!string.IsNullOrEmpty(data.TabTitle))
                                                tempWidget.Tag = data.TabTitle;
                                            tempWidget.TabTitle = tempWidget.Tag.ToString();
                                            tempWidget.MdiWindow = e.Sender;
                                            tempWidget.WidgetArgs = data.WidgetArgs;
                                            args.Widget = tempWidget;
                                        }
                                        else if (data.WidgetArgs != null)
                                        {
                                            //for 技術分析 通知WidgetArgs參數使用
                                            if (newViewInstance is IAddNewTabWidget)
                                                ((IAddNewTabWidget)newViewInstance).SetNewTabParameter(e.Sender as IMdiWindow, data.WidgetArgs);
                                        }

                                        // The message carries this control as sender and the
                                        // request's Guid, which is how the receiving window is
                                        // matched.
                                        EventPlatformArgs args2 = new EventPlatformArgs(this, data.Guid)
                                        {
                                            Args = args
                                        };
                                        addWidgetToMdiEventPlatform.Publish(args2);
                                        string regionType = data.MenuContext.RegionType.ToString();
                                        // The key uses the clicked menu item's start-up parameter.
                                        // Both the count and the view list must already exist for
                                        // this key, because the indexer increment and Add do not
                                        // create entries.
                                        dict_RegionTypeCount[regionType + click_menuItem_startUpParam]++;
                                        // The real view is stored even when a placeholder was
                                        // published, which is why the close handlers fall back to
                                        // TempWidget.RealContent.
                                        dict_RegionTypeView[regionType + click_menuItem_startUpParam].Add(newViewInstance);
                                        // The opened-widget display receives the placeholder when
                                        // one was made, otherwise the real view.
                                        if (tempWidget == null)
                                            UpdateOpenedWidgetItem(click_menuItem_title, regionType, newViewInstance);
                                        else
                                            UpdateOpenedWidgetItem(click_menuItem_title, regionType, tempWidget);
                                    }
                                    #endregion 
                                }
                                else if (data.AddType == 1)
                                {
                                    #region 新增子視窗
                                    FrameworkElement newViewInstance = WidgetsContainerModule.ContainerProvider.Resolve(data.MenuContext.RegionType) as FrameworkElement;
                                    string regionType = data.MenuContext.RegionType.ToString();
                                    // The count is raised before the child is built.
                                    dict_RegionTypeCount[regionType + click_menuItem_startUpParam]++;
                                    MdiChild newMdiChild = new MdiChild();
                                    // Closing stays hooked until OnCloseMdiChild unhooks it.
                                    // Loaded is hooked here and never unhooked.
                                    newMdiChild.Closing += MdiChild_Closing;
                                    newMdiChild.Loaded += MdiChild_Loaded;
                                    List<MenuContext> contexts = new List<MenuContext> { data.MenuContext };
                                    string StartUpParam = click_menuItem_startUpParam;
                                    SetMdiChildProperty(newMdiChild, contexts, StartUpParam, true);
                                    // Minimum sizes from the menu context apply only when
                                    // positive, so 0 keeps the child's defaults.
                                    if (data.MenuContext.MinWidth > 0)
                                        newMdiChild.MinWidth = data.MenuContext.MinWidth;
                                    if (data.MenuContext.MinHeight > 0)
                                        newMdiChild.MinHeight = data.MenuContext.MinHeight;
                                    // The child is added to the container before the content is
                                    // placed in it.
                                    PART_MdiContainer.Children.Add(newMdiChild);
                                    // Unlike the AddType 0 path, the title comes only from the
                                    // bare region type, and only when Tag is null rather than
                                    // empty.
                                    if ((newViewInstance.Tag == null) && dict_regionType_title.ContainsKey(regionType))
                                    {
                                        newViewInstance.Tag = dict_regionType_title[data.MenuContext.RegionType.ToString()];
                                    }
                                    newMdiChild.AddContent(newViewInstance, data.MenuContext);
                                    if (data.WidgetArgs != null)
                                    {
                                        if (newViewInstance is IAddNewTabWidget)
                                            ((IAddNewTabWidget)newViewInstance).SetNewTabParameter(e.Sender as IMdiWindow, data.WidgetArgs);
                                    }
                                    // The Contains check keeps the same view from being listed
                                    // twice under one key.
                                    if (!dict_RegionTypeView[regionType + click_menuItem_startUpParam].Contains(newViewInstance))
                                    {
                                        dict_RegionTypeView[regionType + click_menuItem_startUpParam].Add(newViewInstance);
                                    }
                                    UpdateOpenedWidgetItem(click_menuItem_title, regionType, newViewInstance);
                                    #endregion
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 一週看板 W2 用
        /// </summary>
        private void GetWorkSpaceName()
        {
            // Runs the start-up argument parsing for child windows, or the mini-mode setup for the
            // main window. Any exception is logged and the rest of the method is skipped.
            try
            {
                CommonLogs.Debug(this, "[GetWorkSpaceName] start");
                string[] args = Environment.GetCommandLineArgs();
                CommonLogs.Debug(this, "[GetWorkSpaceName] args=" + string.Join(" ", args));
                foreach (string arg in args)
                {
                    // Only a process started with a WINTYPE argument is treated as a child window;
                    // its comma-separated parts carry the start argument, the start region type,
                    // the window name, the silent mode, the page name and the parent process id.
                    if (arg.StartsWith(WINTYPE))
                    {
                        // Being a child window forces MiniMode to 0, so the main-window mini-mode
                        // branch below is skipped.
                        isChildWindow = true;
                        MiniMode = 0;
                        // Without a comma, only the child flag is set and the workspace name stays
                        // unset.
                        if (arg.Contains(","))
                        {
                            // Taken by position alone. In "WINTYPE=x,StartArg=ws01,WINNAME=A" the
                            // second part gives "ws01", with every occurrence of START_ARG
                            // removed.
                            workSpaceName = arg.Split(',')[1].Replace(START_ARG, string.Empty);
                            string[] argParts = arg.Split(',');
                            // Each part is matched by prefix, in else-if order. A repeated key
                            // overwrites the earlier value.
                            foreach (string argPart in argParts)
                            {
                                if (argPart.StartsWith(START_REGIONTYPE))
                                {
                                    start_regionType = argPart.Replace(START_REGIONTYPE, string.Empty);
                                    if (!string.IsNullOrEmpty(start_regionType))
                                        needStartRegionType = true;
                                }
                                else if (argPart.StartsWith(WINNAME))
                                {
                                    windowName = argPart.Replace(WINNAME, string.Empty);
                                    CommonLogs.Debug(this, "[GetWorkSpaceName] windowName=" + windowName);
                                }
                                else if (argPart.StartsWith(SILENT_MODE))
                                {
                                    // TryParse writes 0 on failure, so a malformed value behaves
                                    // like silent mode off.
                                    int.TryParse(argPart.Replace(SILENT_MODE, string.Empty), out m_silent_mode);
                                }
                                else if (argPart.StartsWith(PAGENAME))
                                {
                                    // A path to an existing file is kept whole. Otherwise every
                                    // PAGE_FILE occurrence is removed, so "page_Daily" becomes
                                    // "Daily".
                                    string pageFileName = argPart.Substring(PAGENAME.Length);
                                    if (System.IO.File.Exists(pageFileName))
                                    {
                                        pageName = pageFileName;
                                    }
                                    else
                                    {
                                        pageName = pageFileName.Replace(PAGE_FILE, string.Empty);
                                    }
                                    CommonLogs.Debug(this, "[GetWorkSpaceName] pageFileName=" + pageFileName + " pageName=" + pageName);
                                }
                                else if (argPart.StartsWith("PID="))
                                {
                                    string parent_id = argPart.Replace("PID=", string.Empty);
                                    if (!string.IsNullOrEmpty(parent_id))
                                    {
                                        int parent_window_pid = 0;
                                        // A non-numeric PID is skipped silently, and no parent
                                        // monitoring is set up.
                                        if (Int32.TryParse(parent_id, out parent_window_pid))
                                        {
                                            CommonLogs.Debug(this, "[GetWorkSpaceName] parent window pid=" + parent_window_pid);
                                            try
                                            {
                                                // GetProcessById throws when no process has that id.
                                                // The exception is logged, parent_process stays
                                                // null, and the branch below ends this process.
                                                parent_process = Process.GetProcessById(parent_window_pid);
                                            }
                                            catch (Exception ex)
                                            {
                                                CommonLogs.Error(this, ex);
                                            }
                                            if (parent_process != null)
                                            {
                                                // Removing the handler before adding it keeps a
                                                // repeated PID part from attaching it twice.
                                                // EnableRaisingEvents must be true for Exited to
                                                // fire.
                                                parent_process.Exited -= Parent_process_Exited;
                                                parent_process.EnableRaisingEvents = true;
                                                parent_process.Exited += Parent_process_Exited;
                                                CommonLogs.Debug(this, "[GetWorkSpaceName] parent process add Parent_process_Exited");
                                            }
                                            else
                                            {
                                                CommonLogs.Debug(this, "[GetWorkSpaceName] parent process is null --> kill self process");
                                                Process self_process = Process.GetCurrentProcess();
                                                // The process is ended and the method returns, so no
                                                // announcement is sent.
                                                self_process.Kill();
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The stored MdiContainerSettings for the workspace supply the name when
                        // the command line gave none. A null result leaves windowName empty.
                        if (string.IsNullOrEmpty(windowName) == true)
                        {
                            var mdiContainerSettings = ConfigStore.GetPublicConfig<MdiContainerSettings>(workSpaceName);
                            if (mdiContainerSettings != null)
                            {
                                windowName = mdiContainerSettings.WindowName;
                                CommonLogs.Debug(this, "[GetWorkSpaceName] windowName=" + windowName);
                            }
                        }
                        // Tells the main program this child's process id and settings, in the form
                        // "CHILD_WIN_PID=4321,GUID=ws01,StartRegionType=,WINNAME=A,SILENTMODE=0".
                        var process = Process.GetCurrentProcess();
                        int cpid = process.Id;
                        //子視窗通知主視窗 PID
                        TopicPublish("CHILD_WIN_PID=" + cpid + ",GUID=" + workSpaceName + ",StartRegionType=" + start_regionType + ",WINNAME=" + windowName + ",SILENTMODE=" + m_silent_mode);

                        // Only silent mode 1 notifies SilentModePlatform. The Tuple carries the
                        // value 1.
                        if (m_silent_mode == 1)
                        {
                            var state = new Tuple<int>(1);
                            SilentModePlatform.Publish(state);
                        }
                    }
                }
                if (isChildWindow == false)
                {
                    // The main window reads its mini-mode flag from permanent data with default
                    // "0". Anything that is not an integer leaves MiniMode at 0.
                    Int32.TryParse(I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", false), out MiniMode);
                    if (MiniMode == 1)
                    {
                        ChangeMode();
                    }
                    else
                    {
                        // The main window's mini-mode button is shown and hooked to its click
                        // handler only when "Master2_MiniModeSwitch" reads "1", which is also its
                        // default. Otherwise it is collapsed.
                        System.Windows.Controls.Button btn_MiniMode = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as System.Windows.Controls.Button;
                        if (btn_MiniMode != null)
                        {
                            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1", false) == "1")
                            {
                                btn_MiniMode.Visibility = Visibility.Visible;
                                btn_MiniMode.Click += I4F_MainWindowMiniMode_Click;
                            }
                            else
                            {
                                btn_MiniMode.Visibility = Visibility.Collapsed;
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
        /// Sends a plain string to the main program on ProcessMessageTopic, with 0 and a null
        /// content object passed by reference. Whatever comes back in content is ignored.
        /// </summary>
        private void TopicPublish(string strParam)
        {
            //傳給主程式
            object content = null;
            DCoreConnector.Prop.TCOMM.QuoteAPI.TopicPublish(ProcessMessageTopic, 0, strParam, ref content);
        }

        /// <summary>
        /// 一週看板 W2 用
        /// if the parent process exit then shutdown this process
        /// save the layout
        /// 長者結束，子程序存檔
        /// </summary>
        private void Parent_process_Exited(object sender, EventArgs e)
        {
            // Process.Exited is raised on a thread-pool thread unless a synchronizing object is
            // set. The page and layout are saved only when silent mode is 0, under the "last"
            // workspace name.
            try
            {
                CommonLogs.Debug(this, "[Parent_process_Exited] start");
                if (m_silent_mode == 0)
                {
                    // This local shadows the field, so the layout is saved as "last" rather than
                    // under the command-line workspace.
                    string workSpaceName = workSpaceName_last;
                    SavePage(true);
                    SaveLayout2(workSpaceName);
                }
                CommonLogs.Debug(this, "[Parent_process_Exited] kill self process");
                // Reached only when saving did not throw. An exception jumps to the catch, and the
                // process is not ended here.
                Process self_process = Process.GetCurrentProcess();
                self_process.Kill();
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Overridden with an empty body, so applying the template does nothing here and the base
        /// implementation is not called.
        /// </summary>
        public override void OnApplyTemplate() { }
    }
}
