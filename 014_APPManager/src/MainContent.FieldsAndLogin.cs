/*
 * Shared static state for the main content control: handles and connection flags for the member,
 * quote and trade APIs, references to setting pages and windows, configuration strings, member
 * details, queues and lookup tables. The methods here run the steps around login. They raise the
 * administrator flag, show the regulation terms dialog, finish the login sequence and warn about
 * an expired membership. OnLoginCompleted is the busiest path. It closes the loading dialog and
 * login window, opens the main window unless login came from outside, runs the risk disclosure and
 * trade risk dialogs, may schedule the MC auto-start, and pushes Common.hash_cgi_data to
 * memberAPI, so memberAPI must be assigned before it runs.
 */
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Microsoft.Win32;
using ReadINI;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;
using WebModules;
using PopupKeyboard;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Forms;
using APPManager.SystemManager;
using System.Drawing;
using TCMemberLoginAPILib;
using TCTradeAccountAPILib;
using TCQuoteAccountAPILib;
using TCQuoteAdvAPILib;
using TCTradeAdvAPILib;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;
using System.Timers;
using System.Windows.Interop;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static slot for a MainContent instance. It stays null until something assigns it.
        /// </summary>
        public static MainContent self = null;
        /// <summary>
        /// OnLoginCompleted calls SetGeneralService on this handle for each non-empty key in
        /// Common.hash_cgi_data. If it is still null at that point, the outer catch logs the error
        /// and the rest of the keys are skipped.
        /// </summary>
        public static MemberLoginAPI memberAPI = null;
        /// <summary>
        /// The API handles are static, so every MainContent instance shares one set of connections.
        /// All start as null.
        /// </summary>
        public static TCTradeAccountAPILib.TradeAccount TradeAccountAPI = null;
        public static TCQuoteAccountAPILib.QuoteAccount QuoteAccountAPI = null;
        public static QuoteAdvAPI QuoteAdvAPI = null;
        public static TradeAdvAPI TradeAdvAPI = null;
        public static TCQuoteAPIEx QuoteAPI = null;
        public static CTCTradeAPIEx TradeAPI = null;

        /// <summary>
        /// Connection flags for each API. All start as false.
        /// </summary>
        public static bool memberAPI_connected = false;
        public static bool quoteAPI_connected = false;
        public static bool quoteAccountAPI_connected = false;
        public static bool quoteAdvAPI_connected = false;
        public static bool tradeAccountAPI_connected = false;
        public static bool tradeAdvAPI_connected = false;

        /// <summary>
        /// Per-API connection counters. All start at zero.
        /// </summary>
        public static int quoteAccountAPI_connect_count = 0;
        public static int quoteAdvAPI_connect_count = 0;
        public static int tradeAccountAPI_connect_count = 0;
        public static int tradeAdvAPI_connect_count = 0;

        /// <summary>
        /// 1: maximize
        /// 0: normal state
        /// -1: minimize
        /// </summary>
        static int windowSate = 0;
        /// <summary>
        /// Defaults to true.
        /// </summary>
        static bool showManager = true;
        /// <summary>
        /// Page references start as null and are filled once the matching page object is created.
        /// </summary>
        public static AppList page1 = null;
        public static AdvanceSetting page8 = null;
        public static LayoutSetting page9 = null;

        public static AppList2 page1_2 = null;
        public static AppManagement page2_2 = null;
        public static SystemSettingPage page3_2 = null;

        public static AppList3 page1_3 = null;

        public static SystemManager.TradeAccount page3 = null;
        public static SystemManager.QuoteAccountEX page4 = null;
        public static SystemManager.Setting page5 = null;
        public static SystemManager.Help page6 = null;
        public static APPManager.Language page7 = null;
        public static SystemManager.TradeAccountGroup page10 = null;
        public static SystemManager.WorkSpace page11 = null;
        public static SystemManager.RiskSetting riskSetting = null;
        public static SlicedSetting slicedSetting = null;
        public static InvestGroupSetting investGropuSetting = null;
        public static TradePreference tradePreference = null;
        public static AdjustedPriceSetting adjustedPriceSetting = null;
        public static SystemManager.GeneralSetting generalSetting = null;
        public static MarketConvertSetting marketConvertSetting = null;
        public static SystemManager.PositionTransfer positionTransfer = null;
        public static SystemManager.ChasingSetting chasingSetting = null;

        /// <summary>
        /// Two separate slots for the remote virtual authentication window. Both start as null.
        /// </summary>
        public static RemoteVirtualAuthWindow remoteVirtualAuthWindow0 = null;
        public static RemoteVirtualAuthWindow remoteVirtualAuthWindow1 = null;

        public static string AppManagerExeName = "AppManager.exe";
        /// <summary>
        /// Paths and names start as empty strings. Code that combines them into file paths must run
        /// after they are filled.
        /// </summary>
        public static string TCSystemName = "";
        public static string TACRegion = "";
        public static string AppFilesPath = "";
        public static string AppTagsPath = "";
        public static string AppImagesPath = "";
        public static string appPath = "";
        public static string controllerPath = "";
        public static string ExternalPath = "";
        public static string CEFLogPath = "";

        /// <summary>
        /// Runtime switches and server addresses. The URL lists are created empty so entries can be
        /// added without a null check.
        /// </summary>
        public static bool isReviewVersion = false;
        public static string AppStore_URL = "";
        public static bool isServerNET46 = false;
        public static bool useNET46 = false;
        public static List<string> list_AppStore_URL = new List<string>();
        public static string ServerURL = "";
        public static List<string> list_ServerURL = new List<string>();
        public static string TAC_URL = "";
        public static string AppRegions = "";
        /// <summary>
        /// Starts at zero.
        /// </summary>
        public static int SystemTrayMessageTimeout = 0;

        /// <summary>
        /// Private login flag. It can only be read or changed inside MainContent.
        /// </summary>
        private static bool islogined = false;
        public static string AppCategoryOrder = "";
        public static bool CEFInitResult = false;
        public static string CEFVersion = "";
        /// <summary>
        /// This is a string flag, not a bool, and it defaults to "0".
        /// </summary>
        public static string UpdateBeta = "0";

        //會員資訊
        public static string login_id = "";
        /// <summary>
        /// ShowMemberExpireNotice reads these three fields together with login_id. The notice
        /// appears only when login_id and member_expire are non-empty and is_member_expired is
        /// true.
        /// </summary>
        public static string member_expire = "";
        /// <summary>
        /// Starts at int.MinValue. If it is never updated, that value goes straight to
        /// MemberExpireWindow.
        /// </summary>
        public static int member_left_day = int.MinValue;
        public static bool is_member_expired = false;

        //官網URL locale
        public static string url_locale = "";

        //檢查更新timer
        public static System.Threading.Timer updateTimer = null;
        //開檢查更新的時間，因為update 的請求會比member_login_api 來的晚，所以要等一下
        public static int timerStartTime = 0;

        //遠端主機時關閉Touch Keyboard 和EMO Color Picker
        public static System.Threading.Timer IsRemoteDesktopTimer = null;

        //INDEX: pid,value: appid
        public static Hashtable alertAppid = new Hashtable();

        //SystemTray message
        public static SystemTrayMessageBoxContainer messageBoxContainer = new SystemTrayMessageBoxContainer();

        //SystemTray win
        public static Popup notifyWin = new Popup();

        /// <summary>
        /// When this is non-null, OnLoginCompleted resets its Icon to Images\AppLogo.ico under
        /// Prop.AppDictionariesAPath.
        /// </summary>
        public static NotifyIcon m_notifyIcon;

        /// <summary>
        /// Untyped table; keys and values are stored as object.
        /// </summary>
        public static Hashtable hash_update_system2 = new Hashtable();

        /////////////////////for tradeAccount login/////////////////////
        private static PasswordBox passwordBox_unlock = null;

        public static string json_appIdList = "";
        /// <summary>
        /// The remember and auto-login options are strings, "0" or other values, not bools.
        /// </summary>
        public static string RememberID = "0";
        public static string RememberPassword = "0";
        public static string AutoLogin = "0";

        /// <summary>
        /// Starts as true.
        /// </summary>
        private static bool isFirstTimeHideWindow = true;

        /// <summary>
        /// OnLoginCompleted does nothing beyond the loading progress when this is null. It hides
        /// the window and closes the loading dialog only when the window is visible.
        /// </summary>
        public static Window loginWin = null;

        /// <summary>
        /// These two windows are built during static field initialization. The first use of
        /// MainContent must therefore happen on a thread that can create WPF windows.
        /// </summary>
        public static TeachWindow teachWin = new TeachWindow();
        public static StartupWindow startWin = new StartupWindow();

        /// <summary>
        /// Untyped lookup tables. Callers must cast the values they read back.
        /// </summary>
        public static Hashtable hash_pid_uid = new Hashtable();
        public static Hashtable hash_layout_appid = new Hashtable();

        //自動CheckSettlement帳號list
        public static List<string> list_autoCheckSettlement_account = new List<string>();

        //自動跳出CheckSettlement的時候，如果帳號是內部帳號時須列在這個清單
        public static List<string> list_do_not_show_margin_center_url = new List<string>();

        public static List<string> list_autoStartGreeks = new List<string>();

        /// <summary>
        /// Private handle to a process. Starts as null.
        /// </summary>
        private static System.Diagnostics.Process tcore_process = null;

        public static int TCoreLoginTime = 0;

        /// <summary>
        /// Password-change dialogs keyed by string. Each key maps to at most one dialog.
        /// </summary>
        public static Dictionary<string, DialogWindow_ChangePassword> dict_changePwd_win = new Dictionary<string, DialogWindow_ChangePassword>();
        public static List<string> list_changePwd_brokerAcc = new List<string>();

        public static List<string> list_keepAliveAppID = new List<string>();

        public static Dictionary<string, string> dict_autoRunAppID = new Dictionary<string, string>();
        /// <summary>
        /// ShowMemberExpireNotice compares this with "1". At that value the expiry window gets no
        /// owner.
        /// </summary>
        public static string DoNotShowMainWindow = "";

        public static Dictionary<string, string> dict_appName = new Dictionary<string, string>();

        /// <summary>
        /// Unlike most lists here, this one starts as null rather than empty. Check for null before
        /// reading it.
        /// </summary>
        public static List<string> list_broker_list = null;

        public static string IsVisible = ""; //TCore 的登入視窗是否可見

        public static int tradecc = -1; //是否可顯示交易帳號功能
        /// <summary>
        /// Per-market counterparts of tradecc. All start at -1.
        /// </summary>
        public static int tradecc_s = -1;
        public static int tradecc_f = -1;
        public static int tradecc_o = -1;

        /// <summary>
        /// Counters matching the tradecc fields. All start at zero.
        /// </summary>
        public static int trade_count = 0;
        public static int trade_count_s = 0;
        public static int trade_count_f = 0;
        public static int trade_count_o = 0;

        /// <summary>
        /// String mode flag that defaults to "0".
        /// </summary>
        public static string QuoteConnectionMode = "0";

        public static Dictionary<string, string> dict_force_update = new Dictionary<string, string>(); //強制更新

        /// <summary>
        /// Counts connection errors, starting from zero.
        /// </summary>
        public static int appstore_connect_error_count = 0;

        public static List<TradingAccount> list_trading_account = new List<TradingAccount>();

        //AppList.xaml.cs
        //是否可顯示APP
        public static string ShowApps = "1";
        /// <summary>
        /// The default browser window size is 735 by 675.
        /// </summary>
        public static double WebBrowserWindowWidth = 735;
        public static double WebBrowserWindowHeight = 675;
        public static string AppServiceKeyList = "";
        public static string NewAppManager = "";
        public static string MainWindowPostfix = "";
        public static string AppExtendedResources = "";
        public static string EnableEdu = "";
        /// <summary>
        /// The item lists start empty. They are filled as the app list is built.
        /// </summary>
        public static List<string> AppItemOrder = new List<string>();
        public static List<AppListItemBig> list_appListItemBig = new List<AppListItemBig>();
        public static List<AppListItemBig2> list_appListItemBig2 = new List<AppListItemBig2>();
        public static List<AppListItemSmall> list_appListItemSmall = new List<AppListItemSmall>();
        public static List<AppListItemSmall2> list_appListItemSmall2 = new List<AppListItemSmall2>();
        public static List<string> FavoriteApps = new List<string>();
        public static Dictionary<string, List<System.Windows.Controls.MenuItem>> dict_custom_menu = new Dictionary<string, List<System.Windows.Controls.MenuItem>>();
        public static string region = "";
        /// <summary>
        /// String flag that defaults to "1".
        /// </summary>
        public static string UseRunKey = "1";

        //有內容的視窗才需保留reference
        public static AppStoreWindow appStoreWin = null;
        /// <summary>
        /// Setting windows start as null. A null slot means no window of that kind is currently
        /// held.
        /// </summary>
        public static SystemManager.AllSettingWindow allSettingWin = null;
        public static SystemManager.ConnectionWindow connWin = null;
        public static SystemManager.HelpWindow helpWin = null;
        public static SystemManager.TradeAccountGroupWindow tradeAccountGroupWin = null;
        public static AnnouncementWindow announceWin = null;
        public static SystemManager.QuoteAccountWindow quoteWin = null;
        public static SystemManager.PriceDisplayWindow priceWin = null;
        public static SystemManager.SettingWindow settingWin = null;
        public static SystemManager.RiskSettingWindow riskWin = null;
        public static MarketConvertSettingWin marketConvertWin = null;
        public static SlicedSettingWindow slicedWin = null;
        public static InvestGroupSettingWindow investWin = null;
        public static SystemManager.MCgoSettingWindow mcgoWin = null;
        public static LayoutSettingWindow layoutSettingWin = null;
        public static SystemManager.GeneralSettingWindow generalSettingWin = null;
        public static TradePreferenceWindow tradePreferenceWin = null;
        public static SystemManager.GreeksSettingWindow2 greeksSettingWin = null;
        public static SystemManager.PositionTransferWindow positionTransferWin = null;
        public static SystemManager.ChasingSettingWindow chasingSettingWin = null;

        /// <summary>
        /// Created during static initialization, so it is never null unless replaced.
        /// </summary>
        public static ServerTimeData serverTimeData = new ServerTimeData();

        public static List<string> list_mc_exe_path = new List<string>();

        //外部帳密登入
        public static bool extern_login = false;
        /// <summary>
        /// When extern_login is true, OnLoginCompleted skips ShowMainWindow. The remaining extern_
        /// strings start empty.
        /// </summary>
        public static string extern_id = "";
        public static string extern_pwd = "";
        public static string extern_broker = "";
        public static string extern_account = "";
        public static string extern_args = "";

        /// <summary>
        /// Starts as false, with the broker and address strings empty.
        /// </summary>
        public static bool canQueryPermission = false;
        public static string sim_broker = "";
        public static string QueryAddress = "";

        //system_update 用
        public static Dictionary<string, string> dict_system_update_title = new Dictionary<string, string>();
        /// <summary>
        /// Keyed string tables. They start empty.
        /// </summary>
        public static Dictionary<string, string> dict_system_update_info = new Dictionary<string, string>();

        //調整價格有效期限判斷是否為五檔報價
        public static List<string> list_mcdrm = new List<string>();

        /// <summary>
        /// String options for trade password handling. All start empty.
        /// </summary>
        public static string NeedTradePassword = "";
        public static string NeedTradePassword_BrokerAcc = ""; //不用再輸密碼的帳號被記錄於此
        public static string TradePassword = ""; //交易密碼,提供TCore API使用, TradeSimpleRpt.ReqNew新下單用
        public static string SVER = "";

        /// <summary>
        /// Both binary switches start as false.
        /// </summary>
        public static bool useAppManagerBinaryEx = false;
        public static bool useAppBinaryEx = false;

        /// <summary>
        /// Stored window size. Both values start at 0.0 until set.
        /// </summary>
        public static double normalWidth = 0.0;
        public static double normalHeight = 0.0;

        /// <summary>
        /// Starts as null.
        /// </summary>
        public static System.Net.WebProxy m_proxy = null;

        public static Dictionary<string, ShowSettlementWindow> dict_settlementWin = new Dictionary<string, ShowSettlementWindow>();

        /// <summary>
        /// ConcurrentQueue lets other threads enqueue topic messages while a worker drains them.
        /// The worker reference starts as null.
        /// </summary>
        private static ConcurrentQueue<MemberAPIOnSetTopicStruct> TopicQueue = new ConcurrentQueue<MemberAPIOnSetTopicStruct>();
        private static TopicWorker worker_topic = null;

        /// <summary>
        /// Both flags start as false. They are private, so only MainContent code can change them.
        /// </summary>
        private static bool isLoaded = false; //判斷是否已經登入過了
        private static bool alreadyCheckUpdate = false;
        public static bool flag_CheckUpdate_0 = false;
        public static bool flag_CheckUpdate_1 = false;

        /// <summary>
        /// Private counter that starts at zero.
        /// </summary>
        private static int TCore_ReConnect_count = 0;

        //交易密碼視窗
        public static List<TradePasswordWindow> list_TradePasswordWindow = new List<TradePasswordWindow>();

        /// <summary>
        /// Counts keyed by string. They start empty, with the marketing count at zero.
        /// </summary>
        public static Dictionary<string, int> dict_orderCount = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_fillCount = new Dictionary<string, int>();
        public static int m_MarketingCount = 0;

        public static string History_DataPath = "";

        /// <summary>
        /// Same thread-safe queue and worker pairing as the topic queue, used for command messages.
        /// </summary>
        private static ConcurrentQueue<MemberAPICommandMsgStruct> CommandMsgQueue = new ConcurrentQueue<MemberAPICommandMsgStruct>();
        private static CommandMsgWorker worker_commandMsg = null;

        public static Dictionary<string, int> dict_statusInfo = new Dictionary<string, int>(); //ky 1: new | 20: queued | 40:accepted | 60:fill | 70:cancel | 80:denied | t0: 0 | t1: 1 | t2: 2 | t3: 3 | t4: 4 | t5: 5 | t6: 6 |

        public static Dictionary<string, string> manager_update_info = new Dictionary<string, string>(); //AppManagerUpdateInfo
        public static Dictionary<string, string> manager_update_ver = new Dictionary<string, string>(); //update_version
        public static Dictionary<string, string> manager_update_fver = new Dictionary<string, string>(); //full_version
        public static Dictionary<string, string> manager_update_finfo = new Dictionary<string, string>(); //full_info

        /// <summary>
        /// Starts at -1, which is not a valid list index.
        /// </summary>
        private static int PreLoadAppsIdFromServer_server_idx = -1;

        public static List<string> update_queue = new List<string>();

        /// <summary>
        /// Starts as true.
        /// </summary>
        public static bool isFirstLoadDefaultAppLayout = true;

        public static Hashtable hash_cate_des = new Hashtable();

        public static List<layout_appid> layout_list_app = new List<layout_appid>();

        // 等待關閉的AppID
        private static string[] wait_for_kill_appids = new string[] {
            "A00102",
            "A00124"
        };

        /// <summary>
        /// Private list of processes. It starts empty.
        /// </summary>
        private static List<Process> list_wait_app_close = new List<Process>();

        public static SystemMessageLogViewer systemMessageLogViewer = null;

        /// <summary>
        /// Maps a process id to a layout name.
        /// </summary>
        public static Dictionary<int, string> dict_processId_layoutName = new Dictionary<int, string>();
        /// <summary>
        /// IntPtr(-1) is the Win32 HWND_TOPMOST value used with window z-order calls.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        // onLogin impacted properties
        private static object writeLock = new object();
        /// <summary>
        /// Private flag that starts at zero. It sits next to writeLock.
        /// </summary>
        private static int error_flag = 0;

        public static string run_as_appid = "";

        //BrokerListWindow
        public static BrokerListWindow win_broker = null;
        //系統記錄不用輸入密碼的帳號
        public static List<string> list_broker_acc_remember_pwd = new List<string>();

        /// <summary>
        /// Only ever raises Common.IsInRole_Administrator from false to true. If the check returns
        /// false, an existing true value is kept. Any exception is logged with the application as
        /// source, and the flag is left untouched.
        /// </summary>
        private void CheckAdministratorRole()
        {
            try
            {
                bool isInRole_Administrator = Common.IsCurrentUserAdmin(false);
                Func.SystemLogger(Define.LogStatus.SUCCESS, this, "isCurrentUserAdmin = " + isInRole_Administrator);
                // This only triggers on an upgrade. With the check true and the flag already true,
                // nothing changes and no second log line is written.
                if (isInRole_Administrator && Common.IsInRole_Administrator == false)
                {
                    Common.IsInRole_Administrator = isInRole_Administrator;
                    Func.SystemLogger(Define.LogStatus.SUCCESS, this, "change IsInRole_Administrator to true");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the dialog modelessly with Show, so the method returns at once while the dialog
        /// stays open. The constructor arguments go to DialogWindow unchanged.
        /// </summary>
        private void ShowRegulationTerms() //顯示法規條款
        {
            try
            {
                DialogWindow window = new DialogWindow(89, true, "", "", true);
                // If either assignment throws, the error is logged and the same two assignments
                // are tried again. A second throw falls through to the outer catch.
                try
                {
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    window.ShowInTaskbar = true;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    window.ShowInTaskbar = true;
                }
                // Setting Topmost, then showing and activating, then clearing Topmost brings the
                // dialog to the front once. Afterwards other windows can cover it.
                window.Topmost = true;
                window.Show();
                window.Activate();
                window.Topmost = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void OnLoginCompleted()
        {
            try
            {
                // The loading dialog's progress bar is set to full before anything else. This
                // happens even when loginWin is null.
                if (Common.loadingDialog != null)
                    Common.loadingDialog.progress.Value = 100;//完成進度

                //關掉主視窗再顯示
                if (loginWin != null)
                {
                    // These steps run only when the login window is visible. If it is already
                    // hidden, the loading dialog is left open here.
                    if (loginWin.Visibility == System.Windows.Visibility.Visible)
                    {
                        loginWin.Hide();
                        try
                        {
                            // The tray timer is disposed and nulled before the icon reset. Errors
                            // from either step are swallowed, so a failing icon load never stops
                            // the loading dialog from closing.
                            if (sysTrayTimer != null)
                            {
                                sysTrayTimer.Dispose();
                                sysTrayTimer = null;
                            }
                            if (m_notifyIcon != null)
                                m_notifyIcon.Icon = new System.Drawing.Icon(@Prop.AppDictionariesAPath + @"Images\AppLogo.ico");
                        }
                        catch (Exception)
                        {
                        }
                        if (Common.loadingDialog != null)
                        {
                            Common.loadingDialog.Close();
                            Common.loadingDialog = null;
                        }
                    }

                    // Login from external credentials skips opening the main window. The
                    // disclosure, trade risk and service steps below still run.
                    if (extern_login == false)
                    {
                        ShowMainWindow(false, -1, -1, -1, false, false);
                    }

                    // This setting is read as a string with "0" as the default.
                    string ShowRiskDisclosure = Func.GetAppCommonProperty("ShowRiskDisclosure", "0").ToString();
                    try
                    {
                        Func.SystemLogger(Define.LogStatus.SUCCESS, this, "ShowRiskDisclosure = " + ShowRiskDisclosure + " Common.autoLogin = " + Common.autoLogin);
                        // The disclosure is skipped on auto-login. In that case MC auto-start is
                        // scheduled by the else-if when StartAutoRunMC is "1".
                        if (ShowRiskDisclosure == "1" && Common.autoLogin == false)
                        {
                            // The main window is disabled while the modal disclosure is open, then
                            // enabled again after it returns.
                            System.Windows.Application.Current.MainWindow.IsEnabled = false;
                            RiskDisclosureWindow window = new RiskDisclosureWindow(0);
                            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            window.ShowInTaskbar = true;
                            window.ShowDialog();
                            // Only an explicit true result counts as acceptance. A false or null
                            // result, for example closing the window, goes to CloseSystem.
                            if (window.DialogResult != null && window.DialogResult == true)
                            {
                                // StartAutoRunMC is read with "0" as the default. Only "1"
                                // schedules the start.
                                if (Func.GetAppGlobalPermanentData("StartAutoRunMC", "0", false) == "1")
                                {
                                    // BeginInvoke at ContextIdle runs the MC start after the
                                    // dispatcher finishes higher-priority work such as layout and
                                    // rendering. Its exceptions are logged inside the delegate.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                        new ThreadStart(delegate
                                        {
                                            //自動啟動MC
                                            try
                                            {
                                                Common.AutoRunMC();
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                }
                            }
                            else
                            {
                                CloseSystem(false, false, true);
                            }
                            System.Windows.Application.Current.MainWindow.IsEnabled = true;
                        }
                        else if (ShowRiskDisclosure == "0" || (ShowRiskDisclosure == "1" && Common.autoLogin))
                        {
                            if (Func.GetAppGlobalPermanentData("StartAutoRunMC", "0", false) == "1")
                            {
                                // Same deferred MC start as the accepted-disclosure path, used
                                // when the disclosure is switched off or skipped on auto-login.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                        new ThreadStart(delegate
                                        {
                                            //自動啟動MC
                                            try
                                            {
                                                Common.AutoRunMC();
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    //使用者第一次被看到時可以看到交易風險預告

                    string ShowTradeRiskNotify = Func.GetAppCommonProperty("ShowTradeRiskNotify", "0").ToString();
                    // Only "1" shows the notice. Ticking the checkbox stores "2", so later logins
                    // read "2" and skip the window.
                    if (ShowTradeRiskNotify == "1")
                    {
                        // The argument is 1 here, while the disclosure above uses 0.
                        RiskDisclosureWindow window = new RiskDisclosureWindow(1);
                        window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        window.ShowInTaskbar = true;
                        window.ShowDialog();
                        if (window.checkBox.IsChecked != null && window.checkBox.IsChecked == true)
                        {
                            Func.SetAppCommonProperty("ShowTradeRiskNotify", "2", false, null);
                        }
                    }

                    // Each non-empty key is sent with its value converted to a string. This loop
                    // runs only when loginWin is non-null.
                    foreach (string key in Common.hash_cgi_data.Keys)
                    {
                        if (key != "")
                        {
                            memberAPI.SetGeneralService(key, Common.hash_cgi_data[key].ToString());
                            Func.SystemLogger(Define.LogStatus.SUCCESS, this, "[SetGeneralService] " + key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;

        }
        /// <summary>
        /// Shows the expiry window only when login_id and member_expire are non-empty and
        /// is_member_expired is true. ShowDialog blocks until the user closes it.
        /// </summary>
        private void ShowMemberExpireNotice()//提示會員方案到期
        {
            try
            {
                if (login_id != "" && member_expire != "" && is_member_expired == true)
                {
                    MemberExpireWindow win = new MemberExpireWindow(login_id, member_expire, member_left_day);

                    // The main window becomes the owner only when DoNotShowMainWindow is not "1"
                    // and the main window is both visible and loaded. Otherwise the window opens
                    // unowned.
                    if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.Visibility == System.Windows.Visibility.Visible
                        && System.Windows.Application.Current.MainWindow.IsLoaded)
                    {
                        win.Owner = System.Windows.Application.Current.MainWindow;
                    }

                    // Topmost keeps the notice above other windows even when it has no owner.
                    win.Topmost = true;
                    win.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
