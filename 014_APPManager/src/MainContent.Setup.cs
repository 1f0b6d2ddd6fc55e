/*
 * Sets up the launcher control and holds its shared state. The constructor creates the trading
 * core's member, quote, trade, advanced and account clients and hooks the launcher's handlers to
 * some of them. It then builds every page and window once, registers seven framework message
 * groups with this control, and loads the brokers' error texts. Most settings are properties that
 * read the stored global data again on each access, so changed values take effect at their next
 * read. The native declarations cover window placement and focus, idle input, workstation locking,
 * and starting a program without stealing the focus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using TCMemberLoginAPILib;
using TCQuoteAccountAPILib;
using TCQuoteAdvAPILib;
using TCQuoteWrapperAPILib;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;
using TCTradeWrapperAPILib;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// The launcher's set-up: it creates the trading core's clients and hooks their events, builds
    /// the pages and the app-store window, registers the framework messages it handles, and
    /// holds the state the other parts of MainContent share.
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>Kinds of the message flag an app's entry shows.</summary>
        public enum eventAppShowMsg
        {
            haveMsgWithEvent = 1,
            haveMsgWithCount = 2,
        }

        /// <summary>The launcher's pages as ShowPage numbers them.</summary>
        public enum PageType
        {
            /// <summary>
            /// Numbering starts at 1, so a default PageType value of 0 names no page.
            /// </summary>
            AppList = 1,
            AppManagement = 2,
            SystemSetting = 3,
        }

        /// <summary>Member-service commands (DoSomething).</summary>
        public enum MemberCtrl
        {
            UnLock = 34,
        }

        #region state
        /// <summary>
        /// These tables are instance fields, so each MainContent has its own. The static tables
        /// below are shared by every instance. Keys and values are untyped objects and need casts
        /// when read.
        /// </summary>
        public Hashtable hash_update_app = new Hashtable();
        public Hashtable hash_update_app_force = new Hashtable();
        public Hashtable hash_update_system = new Hashtable();
        public Hashtable hash_waitToExec_app = new Hashtable();
        public Hashtable hash_controllerVersion = new Hashtable();
        private static Hashtable hash_ranas_app = new Hashtable();

        /// <summary>Apps whose processes count messages: 1 flag only, 2 flag with the count.</summary>
        private static Hashtable dict_appid_event = new Hashtable();
        /// <summary>
        /// Internal, so other types in the assembly can read and change this map, not only
        /// MainContent.
        /// </summary>
        internal static Dictionary<int, string> dict_pid_appid = new Dictionary<int, string>();
        /// <summary>
        /// Each key holds its own list, and that list must exist before ints can be added under the
        /// key.
        /// </summary>
        private static Dictionary<int, List<int>> dict_parent_child_process_id = new Dictionary<int, List<int>>();
        private static Dictionary<string, int> dict_appid_instance_limit = new Dictionary<string, int>();
        private static Dictionary<string, IntPtr> dict_app_uid_hwnd = new Dictionary<string, IntPtr>();
        private static Dictionary<string, string> dict_symbol_tickSize = new Dictionary<string, string>();

        private List<string> list_controller = new List<string>();
        private static List<string> list_applist_error_server = new List<string>();
        private List<Icon> list_icon = new List<Icon>();

        /// <summary>
        /// Public static, so a change here affects every MainContent at once.
        /// </summary>
        public static int AppsPerPage = 12;
        public int UpdateConfirmDialogCount = 0;
        public int LockIdleTime = 600;
        private static int timeDiff = 0;
        private int sysTrayIconIndex = 0;
        private static double notify_message_width = 300;

        /// <summary>
        /// System.Threading.Timer callbacks run on thread-pool threads, not the WPF dispatcher, so
        /// their work must be sent to the UI thread before touching controls. Each field is null
        /// until a timer is created.
        /// </summary>
        public System.Threading.Timer appIdListTimer = null;
        public int appIdListTimerStartTime = 600000;
        public System.Threading.Timer idleTimer = null;
        public System.Threading.Timer sysTrayTimer = null;
        public System.Threading.Timer GC_Timer = null;
        private System.Threading.Timer autoUpdateTimer = null;
        private System.Threading.Timer forceUpdateTimer = null;
        private System.Threading.Timer PopReportCountTimer = null;

        private static string ReportCount_data = "";
        /// <summary>
        /// Last in, first out: the most recently pushed entry is the first one taken off.
        /// </summary>
        private static Stack<string> reportCount_stack = new Stack<string>();

        private static bool runAppFromShortcut = false;
        private static string appid_shortcut = "";
        private static bool SYSTEM_STATUS_LOGINOK = false;
        private static bool isCategoryLoaded = false;
        private static bool isFirstTimeLoadDefaultAppLayout = true;
        private static bool needLoadDefaultLayout = false;
        private static bool m_hasLoadedAppId = false;
        private bool isFirstLoad = true;

        /// <summary>Signalled when the app list read from the cache or the server is applied.</summary>
        private static ManualResetEvent Done = new ManualResetEvent(false);

        private static SoundPlayer soundPlayer_orderok = null;
        private static SoundPlayer soundPlayer_orderfail = null;
        private static SoundPlayer soundPlayer_ordercum = null;

        private static Window systemMessageLogWindow = null;
        private static Window WebWin = null;
        private Button btn_back = null;
        private Button btn_unlock = null;

        /// <summary>The tray menu's sign-in / sign-out entry.</summary>
        private static System.Windows.Forms.ToolStripMenuItem loginMenuItem = new System.Windows.Forms.ToolStripMenuItem();

        private Window parentShell = null;
        private ModuleSystem.PopupMessageProperty TradePopupMessageProperty = null;
        private ModuleSystem.PopupMessage tradePopupMessage = null;

        /// <summary>The file the history downloader shows (TickDownloadFilePath).</summary>
        private static string tick_download_file_path => Func.GetAppGlobalPermanentData("TickDownloadFilePath", "");

        /// <summary>The pipe number of the trade account client (this process's id).</summary>
        public static int port = System.Diagnostics.Process.GetCurrentProcess().Id;
        #endregion

        #region settings of the launched apps' environment
        /// <summary>Whether apps start as internal review builds.</summary>
        public bool reviewMode => isReviewVersion;

        /// <summary>
        /// True only when the stored text is exactly "1"; a missing value reads as "0", and text
        /// such as "true" gives false.
        /// </summary>
        private static bool economicTrend => Func.GetAppGlobalPermanentData("EconomicTrend", "0") == "1";
        private static bool historyForBackupComm => Func.GetAppGlobalPermanentData("HistoryForBackupComm", "0") == "1";
        private static string DnnsAgentHost => Func.GetAppGlobalPermanentData("DnnsAgentHost", "");
        private static string PreferredIP => Func.GetAppGlobalPermanentData("PreferredIP", "");
        private static string DefaultIP => Func.GetAppGlobalPermanentData("DefaultIP", "");

        /// <summary>The trading core's kernel settings the launched apps are told about.</summary>
        private static class dpsConnect
        {
            public static int RunMode => ReadInt("RunMode");
            public static int KernelMode => ReadInt("KernelMode");
            public static string KernelParam2 => Func.GetAppGlobalPermanentData("KernelParam2", "");

            /// <summary>
            /// Shared parser for the kernel settings, so RunMode and KernelMode can never throw on
            /// bad stored text.
            /// </summary>
            private static int ReadInt(string key)
            {
                int value;
                // A failed TryParse leaves value at 0, so "abc" or "99999999999" (beyond int
                // range) both give 0, while "3" gives 3.
                int.TryParse(Func.GetAppGlobalPermanentData(key, "0"), out value);
                return value;
            }
        }

        /// <summary>The account's seat settings (PeopleNo).</summary>
        private static class Default
        {
            /// <summary>
            /// Parsed the same way as the kernel settings: text that is missing or not a valid int
            /// gives 0.
            /// </summary>
            public static int people_no
            {
                get
                {
                    int value;
                    int.TryParse(Func.GetAppGlobalPermanentData("PeopleNo", "0"), out value);
                    return value;
                }
            }
        }

        /// <summary>The kernel parameter pattern that turns the sudden-change protocols off (KernelParam2Pattern; none by default).</summary>
        private Regex default_pat = new Regex(Func.GetAppGlobalPermanentData("KernelParam2Pattern", "(?!)"));

        /// <summary>The HTTP proxy the launcher's web requests use.</summary>
        private static class HttpSetDataObj
        {
            public static string GetProxyIP()
            {
                // The proxy server is returned only when ProxyEnabled's text is "1"; otherwise the
                // result is an empty string.
                return Func.GetAppCommonProperty("ProxyEnabled", "0").ToString() == "1" ? Func.GetAppCommonProperty("ProxyServer", "").ToString() : "";
            }
        }
        #endregion

        #region native
        /// <summary>
        /// SWP_NOSIZE and SWP_NOMOVE make SetWindowPos keep the window's size and position and
        /// change only its z-order.
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        /// <summary>
        /// SW_SHOWNOACTIVATE shows a window at its last size and place without activating it;
        /// SW_RESTORE brings back a minimized or maximized window.
        /// </summary>
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Unicode marshalling passes the strings as UTF-16 and binds the wide-character entry
        /// points.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetWindowText(IntPtr hWnd, string lpString);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);
        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        [DllImport("user32.dll")]
        private static extern bool LockWorkStation();
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read why CreateProcess failed.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcess(string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes,
            bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Starts a program whose first window shows without taking the focus; the result is
        /// its process id, or 0 when it did not start.
        /// </summary>
        private static int StartProcessNoActivate(string fileName, string arguments, string workingDirectory)
        {
            const int STARTF_USESHOWWINDOW = 0x1;
            STARTUPINFO si = new STARTUPINFO();
            // CreateProcess relies on cb holding the structure's size to read it correctly.
            si.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            // Without STARTF_USESHOWWINDOW, the wShowWindow value below is ignored.
            si.dwFlags = STARTF_USESHOWWINDOW;
            si.wShowWindow = SW_SHOWNOACTIVATE;
            PROCESS_INFORMATION pi;
            // The program path is quoted so a path with spaces stays one token. For example, C:\My
            // Apps\a.exe with arguments "-x" becomes "\"C:\My Apps\a.exe\" -x". Because the
            // application name is null, that first token names the program to run.
            if (!CreateProcess(null, "\"" + fileName + "\" " + arguments, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, workingDirectory, ref si, out pi))
            {
                // 0 on failure; the reason can be read with Marshal.GetLastWin32Error.
                return 0;
            }
            // Only the id is returned, so both handles are closed at once. The started process
            // keeps running, and no handle is left open per start.
            CloseHandle(pi.hThread);
            CloseHandle(pi.hProcess);
            return pi.dwProcessId;
        }
        #endregion

        public MainContent()
        {
            InitializeComponent();
            // Set before the clients and pages are built, so the instance is reachable through
            // self from that point on.
            self = this;

            CreateTradingCoreClients();
            CreatePages();

            // Each of the seven group names is registered with this control as its receiver.
            foreach (string group in new[] { "ShowTCoreGreeksSetting", "UpdateAppCountText", "TCWebSocket_SystemTrayMessage", "TCWebSocket_ExecApp", "I4_APP_RUN", "I4_ShowAppStore", "I4_ExecApp" })
            {
                Func.RegisterMessage(this, group);
            }
            notifyWin.Opened += notifyWin_Opened;

            // A failure here is logged with its message and stack trace and is not rethrown, so
            // the control still finishes constructing.
            try
            {
                // The brokers' error texts that the command messages look up.
                new ReadINI.ErrCode();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Creates the trading core's clients and hooks the launcher's handlers to them.</summary>
        private void CreateTradingCoreClients()
        {
            // Each call creates new client objects. The handlers are hooked right after creation,
            // so no client event is raised before its handler is attached.
            memberAPI = new MemberLoginAPI();
            memberAPI.OnCommandMsg += memberAPI_OnCommandMsg;
            memberAPI.OnSetTopic += memberAPI_OnSetTopic;
            memberAPI.OnMemberStatus += memberAPI_OnMemberStatus;
            memberAPI.OnGeneralServiceUpdate += MemberAPI_OnGeneralServiceUpdate;

            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnGeneralQueryReturn += QuoteAPI_OnGeneralQueryReturn;
            // No handlers are attached to the trade client here, nor to the advanced trade or
            // account clients below.
            TradeAPI = new CTCTradeAPIEx();

            QuoteAdvAPI = new QuoteAdvAPI();
            QuoteAdvAPI.OnStatusInfoUpdate += QuoteAdvAPI_OnStatusInfoUpdate;
            TradeAdvAPI = new TradeAdvAPI();

            QuoteAccountAPI = new QuoteAccount();
            TradeAccountAPI = new TradeAccount();
        }

        /// <summary>Builds the launcher's pages, the app-store window and the connections window.</summary>
        private void CreatePages()
        {
            // Every page and window is created up front, once per MainContent, whether or not it
            // is ever shown.
            page1 = new AppList();
            page1_2 = new AppList2();
            page2_2 = new AppManagement();
            page3_2 = new SystemSettingPage();
            page1_3 = new AppList3();
            page3 = new SystemManager.TradeAccount();
            page4 = new SystemManager.QuoteAccountEX();
            page5 = new SystemManager.Setting();
            page6 = new SystemManager.Help();
            page7 = new Language();
            page8 = new AdvanceSetting();
            page9 = new LayoutSetting();
            page10 = new SystemManager.TradeAccountGroup();
            page11 = new SystemManager.WorkSpace();
            appStoreWin = new AppStoreWindow();
            connWin = new SystemManager.ConnectionWindow();

            riskSetting = new SystemManager.RiskSetting();
            slicedSetting = new SlicedSetting(1);
            investGropuSetting = new InvestGroupSetting();
            tradePreference = new TradePreference();
            generalSetting = new SystemManager.GeneralSetting();
            marketConvertSetting = new MarketConvertSetting();
            positionTransfer = new SystemManager.PositionTransfer();
            chasingSetting = new SystemManager.ChasingSetting();
        }

        /// <summary>What the launched app's environment is told about its own server.</summary>
        public partial class layout_appid
        {
            /// <summary>
            /// By default no REST API is used and the server address is empty.
            /// </summary>
            public bool use_rest_api = false;
            public string server_ip = "";
        }
    }
}
