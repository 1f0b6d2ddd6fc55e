/*
 * Keeps the application attached to the TCore member service through one shared MemberLoginAPI
 * client, and turns the service's events into UI and framework actions. Unless a DebugMode.txt
 * file exists, the constructor creates the client once, hooks its three events and connects while
 * a five-second counter runs; the Connect button repeats the connect. The connected message stops
 * the counter, hides this window, subscribes to service topics and registers for framework
 * messages. Lock and unlock messages cover the main window with a shared overlay and hide, disable
 * and later restore the other windows. OnFrameworkMessageEx republishes framework messages as
 * service topics, and memberAPI_OnSetTopic turns incoming topics into window actions or framework
 * messages, so symbol changes travel both ways as comma-joined text.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using static I4Framework.Define;
using static TCMemberLoginAPILib.MemberLoginAPI;
using static TCQuoteWrapperAPILib.TCQuoteAPIEx;
using LockScreen;
using System.Security.Principal;
using I4Framework.SelfManage;

namespace TCoreService
{
    /// <summary>
    /// MemberListener.xaml 的互動邏輯
    /// </summary>
    public partial class MemberListener : Window
    {
        /// <summary>
        /// Set from memberAPI_OnMemberStatus when the service reports the member as connected; it
        /// stays empty until then.
        /// </summary>
        public static string MemberID = "";
        public static string AE_USER = "";
        public static string User_Request = "";
        public static string User_Approval = "";

        /// <summary>
        /// Static, so every MemberListener instance shares one client, and the event handlers are
        /// attached only by the first instance that connects.
        /// </summary>
        private static TCMemberLoginAPILib.MemberLoginAPI memberAPI = null;

        /// <summary>
        /// Both overlays are created lazily, the first time a message needs them, and are then
        /// reused; lockScreen serves the lock and unlock messages and lockScreen2 serves the
        /// FOCUS_APP command.
        /// </summary>
        private static LockScreen.UserControl1 lockScreen = null;
        private static LockScreen.UserControl2 lockScreen2 = null;
        /// <summary>
        /// Created on the first StartTimer call; it ticks once a second and only drives the Counter
        /// label.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Seconds left on the Counter label; StartTimer resets it to 5 and each tick decrements
        /// it.
        /// </summary>
        private int countdown = 5;
        /// <summary>
        /// Hold the raw per-app CHANGE_SYMBOL_R and CHANGE_SYMBOL_S values read from the app's
        /// stored JSON setting; "1" enables the matching symbol-change route.
        /// </summary>
        string changesymbol_r = "";
        string changesymbol_s = "";
        /// <summary>
        /// Visibility of each non-main window as it was when the lock message arrived, keyed by the
        /// window itself.
        /// </summary>
        Dictionary<Window, Visibility> dict_win_state = new Dictionary<Window, Visibility>();

        public MemberListener()
        {
            InitializeComponent();

            // Each GetResource call supplies an English fallback text, used when the resource key
            // has no value.
            Message.Content = Func.GetResource("TCoreListener_Message", "TCore Disconnected.");
            Button1.Content = Func.GetResource("TCoreListener_Button1", "Connect");
            Button2.Content = Func.GetResource("TCoreListener_Button2", "Exit App");

            // With the debug marker file present the window never connects, and TC_LockScreen is
            // left unset because the return comes before it is written.
            if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
            {
                return;
            }

            ConnectToTCore();

            Application.Current.Properties["TC_LockScreen"] = "0";            
        }
        /// <summary>
        /// Dispatches connection-state and service messages from the member client, and queues
        /// every UI change through the dispatcher with BeginInvoke, so the window work runs on the
        /// thread that owns the windows whichever thread raises the event.
        /// </summary>
        private void memberAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            Func.SystemLogger(LogStatus.Enter, this, "[memberAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString);

            try
            {
                // Connection messages drive the lock, unlock, connect and disconnect handling;
                // service messages take the later branch.
                if ((MsgType == (int)TCMemberLoginAPILib.MemberLoginAPI.MsgTypeDef.MSG_CONNECT_MESSAGE))
                {
                    switch (MsgCode)
                    {
                        case (int)TCMemberLoginAPILib.MemberLoginAPI.ConnectMessage.COMMAND_RPT_TO_APP_STOP:
                            // The application-wide flag is written before the overlay work is
                            // queued, so code that reads TC_LockScreen sees "1" even before the
                            // overlay appears; the unlock branch sets it back to "0" the same way.
                            Application.Current.Properties["TC_LockScreen"] = "1";
                            //Lock 訊息處理
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { 
                                try
                                {
                                    if (lockScreen == null)
                                    {
                                        
                                        // The overlay is attached only when the main window's
                                        // content is a Panel. Otherwise it is created but never
                                        // shown, and because the field is then non-null, later
                                        // messages do not try to attach it again.
                                        lockScreen = new UserControl1();                                        
                                        
                                        
                                        
                                        var panel = Prop.MainWindow.Content as System.Windows.Controls.Panel;
                                        if (panel != null)
                                        {
                                            panel.Children.Add(lockScreen);
                                        }
                                    }
                                    lockScreen.Visibility = Visibility.Visible;
                                    
                                    // The main window itself is not hidden; the overlay covers its
                                    // content instead. This listener window is in
                                    // Application.Current.Windows too, so it is hidden and
                                    // disabled along with the rest.
                                    foreach (System.Windows.Window window in Application.Current.Windows)
                                    {
                                        if (window != Application.Current.MainWindow)
                                        {
                                            try
                                            {
                                                // Each hidden window's current visibility is saved
                                                // before it is hidden, so the unlock branch can put
                                                // it back. A window that was already hidden is
                                                // stored as hidden and stays hidden after unlock. A
                                                // repeated lock message keeps the entry saved by
                                                // the first lock until an unlock restores it.
                                                if (!dict_win_state.ContainsKey(window))
                                                {
                                                    dict_win_state[window] = window.Visibility;
                                                }
                                                window.IsEnabled = false;
                                                window.Visibility = Visibility.Hidden;
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }

                                   
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            
                            break;
                        case (int)TCMemberLoginAPILib.MemberLoginAPI.ConnectMessage.COMMAND_RPT_TO_APP_START:
                            Application.Current.Properties["TC_LockScreen"] = "0";
                            //Unlock 訊息處理
                            
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                
                                try
                                {
                                    // Creating the overlay here too gives the hide below a target
                                    // when an unlock message arrives before any lock message.
                                    if (lockScreen == null)
                                    {
                                        

                                        lockScreen = new UserControl1();
                                        
                                        var panel = Prop.MainWindow.Content as System.Windows.Controls.Panel;
                                        if (panel != null)
                                        {
                                            panel.Children.Add(lockScreen);
                                        }
                                    }
                                    lockScreen.Visibility = Visibility.Hidden;

                                    foreach (System.Windows.Window window in Application.Current.Windows)
                                    {
                                        if (window != Application.Current.MainWindow)
                                        {
                                            try
                                            {
                                                window.IsEnabled = true;
                                                // Only windows recorded at lock time get their
                                                // visibility restored. Windows opened while locked
                                                // are re-enabled but keep whatever visibility they
                                                // have. Entries are removed once restored, but
                                                // windows closed while locked stay referenced
                                                // here.
                                                if (dict_win_state.ContainsKey(window))
                                                {
                                                    window.Visibility = dict_win_state[window];
                                                    dict_win_state.Remove(window);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            })); //end Unlock 訊息處理
                            break;
                        case (int)TCMemberLoginAPILib.MemberLoginAPI.ConnectMessage.CONNECT_STATUS_CONNECTED:
                            // The AppManager_Command subscription feeds memberAPI_OnSetTopic with
                            // the remote commands handled there.
                            memberAPI.TopicSub("AppManager_Command"); //接收 TCore 的遠端操作訊息
                            Func.SystemLogger(LogStatus.Enter, this, "[memberAPI_OnCommandMsg] CONNECT_STATUS_CONNECTED TopicSub");

                            // Connecting ends the countdown started by ConnectToTCore, so the
                            // Counter label stops changing.
                            if (timer != null)
                            {
                                timer.Stop();
                            }

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {                                
                                try
                                {
                                    Hide();
                                    // Clearing the owner undoes the link to the main window that
                                    // the disconnected branch sets, so the hidden listener no
                                    // longer follows that window.
                                    this.Owner = null;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));


                            // The global CHANGE_SYMBOL_R and CHANGE_SYMBOL_S settings win. The
                            // per-app JSON below is read only for a flag whose global value is
                            // "0". For example, global CHANGE_SYMBOL_R "0" with an app setting of
                            // "CHANGE_SYMBOL_R":"1" still subscribes to App_ChangeSymbol.
                            if (Func.GetAppGlobalPermanentData("CHANGE_SYMBOL_R", "0") == "1")
                            {
                                // The R flag subscribes to incoming App_ChangeSymbol topics, which
                                // memberAPI_OnSetTopic turns into I4_ChangeSymbol messages. The S
                                // flag registers for I4_ChangeSymbol, which OnFrameworkMessageEx
                                // publishes outward.
                                memberAPI.TopicSub("App_ChangeSymbol");
                            }

                            if (Func.GetAppGlobalPermanentData("CHANGE_SYMBOL_S", "0") == "1")
                            {
                                Func.RegisterMessage(this, "I4_ChangeSymbol");
                            }

                            // Each registration routes that framework message group to
                            // OnFrameworkMessageEx, which republishes it as an App_ topic.
                            Func.RegisterMessage(this, "I4_UpdateApp");
                            Func.RegisterMessage(this, "I4_CheckAppUpdate");
                            Func.RegisterMessage(this, "I4_AddSymbol");
                            Func.RegisterMessage(this, "I4_DeleteSymbol");
                            Func.RegisterMessage(this, "I4_ShowSettlement");
                            Func.RegisterMessage(this, "I4_ShowMainWindow");
                            Func.RegisterMessage(this, "I4_ShowAppStore");
                            Func.RegisterMessage(this, "I4_ExecApp");
                            Func.RegisterMessage(this, "I4_ExecMCApp");
                            Func.RegisterMessage(this, "I4_AppManagerConsole");



                            //變更商品代號: 輸入第一個Symbol, 再輸入第二個 Symbol, 第一個 Symbol 的資料會變為第二個 Symbol 的商品.
                            if (Func.GetAppGlobalPermanentData(Prop.AppID) != "")
                            {
                                string AppSetting = Func.GetAppGlobalPermanentData(Prop.AppID);

                                // The stored per-app setting holds JSON members without the
                                // enclosing braces, for example "CHANGE_SYMBOL_R":"1", so braces
                                // are added before parsing. Text that is not valid JSON throws and
                                // is logged by the outer catch.
                                JObject joAppSetting = JsonConvert.DeserializeObject("{"+ AppSetting + "}") as JObject;
                                if (joAppSetting == null)
                                {
                                    // Returning ends the whole handler, which has the same effect
                                    // as the break here because nothing else follows in this case.
                                    return;
                                }


                                if ((joAppSetting["CHANGE_SYMBOL_R"] != null) && (Func.GetAppGlobalPermanentData("CHANGE_SYMBOL_R", "0") == "0"))
                                {
                                    changesymbol_r = joAppSetting["CHANGE_SYMBOL_R"].ToString();
                                    if (changesymbol_r == "1")
                                    {
                                        memberAPI.TopicSub("App_ChangeSymbol");
                                    }
                                }

                                if ((joAppSetting["CHANGE_SYMBOL_S"] != null) && (Func.GetAppGlobalPermanentData("CHANGE_SYMBOL_S", "0") == "0"))
                                {
                                    changesymbol_s = joAppSetting["CHANGE_SYMBOL_S"].ToString();
                                    if (changesymbol_s == "1")
                                    {
                                        Func.RegisterMessage(this, "I4_ChangeSymbol");
                                    }
                                }

                            }
                            break;
                        case (int)TCMemberLoginAPILib.MemberLoginAPI.ConnectMessage.CONNECT_STATUS_DISCONNECTED:
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                try
                                {
                                    // Marks the coming close as one that needs no confirmation, so
                                    // a close started from here, including Button_ExitApp below,
                                    // does not prompt.
                                    Prop.IsExitingWithoutConfirmation = true;
                                    if (Prop.MainWindow.IsLoaded)
                                    {
                                        // The listener is centred over the main window only once
                                        // that window is loaded. For example, an owner at Left 100
                                        // and Width 800 with a listener 400 wide gives Left 100 +
                                        // (800 - 400) / 2 = 300.
                                        this.Owner = Prop.MainWindow;

                                        this.Left = this.Owner.Left + (this.Owner.Width - this.ActualWidth) / 2;
                                        this.Top = this.Owner.Top + (this.Owner.Height - this.ActualHeight) / 2;
                                    }

                                    // When both AppManager settings are filled in, a disconnect
                                    // closes the app at once instead of leaving the listener up
                                    // for a manual reconnect.
                                    if ((Prop.AppManagerPath != "") && (Prop.AppManagerRegister != ""))
                                    {
                                        Button_ExitApp(null, null);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            break;
                        case (int)TCMemberLoginAPILib.MemberLoginAPI.ConnectMessage.COMMAND_SERVER_DOWN:
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { }));
                            break;

                        default:
                            break;
                    }
                }
                else if (((MsgType == (int)TCMemberLoginAPILib.MemberLoginAPI.MsgTypeDef.MSG_SERVICE_MESSAGE)))
                {
                    string strAE_USER = memberAPI.GetGeneralService("AE_USER");
                    Func.SystemLogger(LogStatus.Enter, this, "AE_USER = " + strAE_USER);

                    string strRequest = memberAPI.GetGeneralService("Request");
                    Func.SystemLogger(LogStatus.Enter, this, "Request = " + strRequest);

                    string strApproval = memberAPI.GetGeneralService("Approval");
                    Func.SystemLogger(LogStatus.Enter, this, "Approval = " + strApproval);

                    if (strAE_USER.Contains("="))
                    {
                        strAE_USER = strAE_USER.Split('=')[1];
                    }

                    if (strRequest.Contains("="))
                    {
                        strRequest = strRequest.Split('=')[1];
                    }

                    if (strApproval.Contains("="))
                    {
                        strApproval = strApproval.Split('=')[1];
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns registered framework message groups into topics published to the member service,
        /// tagged with this app's ID. A null Group throws at ToString and is logged by the catch.
        /// </summary>
        public void OnFrameworkMessageEx(Object sender, MessageType MsgType, Object MsgData, Object Group)
        {
            Func.SystemLogger(LogStatus.Enter, this, MsgType + " " + MsgData + " " + Group);

            try
            {
                switch (Group.ToString())
                {
                    case "I4_ChangeSymbol":
                        // Only DataObject payloads are forwarded. For a symbol ABC named Name the
                        // topic text is "ABC,Name", the format memberAPI_OnSetTopic splits on
                        // commas.
                        if (MsgData is DataObject)
                        {
                            memberAPI.TopicPublish("App_ChangeSymbol", 0, ((DataObject)MsgData).Symbol + "," + ((DataObject)MsgData).SecurityName, Prop.AppID);
                        }
                        break;
                    case "I4_ExecApp":
                        memberAPI.TopicPublish("App_ExecApp", 0, MsgData.ToString(), Prop.AppID);
                        break;
                    case "I4_ExecMCApp":
                        memberAPI.TopicPublish("App_ExecMCApp", 0, MsgData.ToString(), Prop.AppID);
                        break;
                    case "I4_UpdateApp":
                        memberAPI.TopicPublish("App_UpdateApp", 0, MsgData.ToString(), Prop.AppID);
                        break;
                    case "I4_CheckAppUpdate":
                        {
                            string strData = MsgData.ToString();
                            memberAPI.TopicPublish("App_CheckAppUpdate", 0, MsgData.ToString(), Prop.AppID);
                        }
                        break;
                    case "I4_AddSymbol":
                        if (MsgData is DataObject)
                        {
                            // Add and delete also carry the side as a third field, for example
                            // "ABC,Name,Side".
                            memberAPI.TopicPublish("App_AddSymbol", 0, ((DataObject)MsgData).Symbol + "," + ((DataObject)MsgData).SecurityName + "," + ((DataObject)MsgData).Side, Prop.AppID);
                        }
                        break;
                    case "I4_DeleteSymbol":
                        if (MsgData is DataObject)
                        {
                            memberAPI.TopicPublish("App_DeleteSymbol", 0, ((DataObject)MsgData).Symbol + "," + ((DataObject)MsgData).SecurityName + "," + ((DataObject)MsgData).Side, Prop.AppID);
                        }
                        break;
                    case "I4_ShowSettlement":
                        {
                            string strData = MsgData.ToString();
                            memberAPI.TopicPublish("App_ShowSettlement", 0, strData, Prop.AppID);
                            Func.SystemLogger(LogStatus.Enter, this, "TopicPublish App_ShowSettlement " + strData);
                        }
                        break;
                    case "I4_ShowMainWindow":
                        {
                            string strData = MsgData.ToString();
                            memberAPI.TopicPublish("App_ShowMainWindow", 0, strData, Prop.AppID);
                            Func.SystemLogger(LogStatus.Enter, this, "TopicPublish App_ShowMainWindow " + strData);
                        }
                        break;
                    case "I4_ShowAppStore":
                        // The launcher reads the page from the topic's parameter.
                        memberAPI.TopicPublish("App_ShowAppStore", 0, Prop.AppID, MsgData.ToString());
                        break;
                    case "I4_AppManagerConsole":
                        {
                            string strData = MsgData.ToString();
                            memberAPI.TopicPublish("App_AppManagerConsole", 0, strData, Prop.AppID);
                            Func.SystemLogger(LogStatus.Enter, this, "TopicPublish App_AppManagerConsole " + strData);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Counts down the label only. With countdown at 5 after StartTimer, the ticks show 4, 3, 2
        /// and 1, and the fifth tick blanks the label. Later ticks keep decrementing below zero
        /// while the label stays blank, until the timer is stopped.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                if (--countdown <= 0)
                {
                    Counter.Content = " ";
                }
                else
                {
                    Counter.Content = countdown;
                }
            }));
        }
        /// <summary>
        /// Handles only Status.Start; every other status falls through to default with no action.
        /// </summary>
        public static void I4EventInitialize(I4EventArgs i4e)
        {
            try
            {
                switch (i4e.Status)
                {
                    case Status.Start:
                        {
                            if (Func.GetAppProperty("AppManagerServer", "").ToString().Trim() != "")
                            {
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Reuses the existing client on a second click, and restarts the countdown from 5 before
        /// connecting again.
        /// </summary>
        private void Button_Connect(object sender, RoutedEventArgs e)
        {
            ConnectToTCore();
        }
        /// <summary>
        /// Called by the exit button and by the disconnected branch, with null arguments in that
        /// case. It stops the countdown, marks the exit as unconfirmed and closes the main window.
        /// </summary>
        private void Button_ExitApp(object sender, RoutedEventArgs e)
        {
            Func.SystemLogger(LogStatus.Enter, this, "MemberListener close app");
            if (timer != null)
            {
                timer.Stop();
            }
            Prop.IsExitingWithoutConfirmation = true;

            // Properties.Add requires that TC_ForceToClose is not set yet. A second pass through
            // here throws; from the disconnected branch that exception is caught and logged.
            Application.Current.Properties.Add("TC_ForceToClose", "1");
            Prop.MainWindow.Close();
        }



        #region Calllbacks

        /// <summary>
        /// Handles topics pushed by the member service. AppManager_Command carries an action code
        /// in lParam and data in strParam, and App_ChangeSymbol carries the comma-joined symbol
        /// text.
        /// </summary>
        private void memberAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                Func.SystemLogger(LogStatus.Enter, this, "[memberAPI_OnSetTopic] strTopic=" + strTopic + " lParam=" + lParam + " strParam" + strParam);
                if (strTopic == "AppManager_Command")
                {
                    switch (lParam)
                    {
                        case (int)LocalAppActionType.OPEN_APP:
                            break;

                        // strParam is a JSON object whose appid must equal this app's ID. A
                        // missing appid or ver key makes ToString throw, and the inner catch logs
                        // it.
                        case (int)LocalAppActionType.FOCUS_APP:
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    JObject joAppInfo = JsonConvert.DeserializeObject(strParam) as JObject;
                                    if (joAppInfo != null)
                                    {
                                        string strAppID = joAppInfo["appid"].ToString();
                                        string strAppVersion = joAppInfo["ver"].ToString();                                                                                

                                        if (Prop.AppID == strAppID)
                                        {
                                            // Unlike the lock message, this path only disables the
                                            // other windows; it neither hides them nor records
                                            // their visibility.
                                            if (lockScreen2 == null)
                                            {
                                                
                                                lockScreen2 = new UserControl2();
                                                
                                                var panel = Prop.MainWindow.Content as System.Windows.Controls.Panel;
                                                if (panel != null)
                                                {
                                                    panel.Children.Add(lockScreen2);
                                                }
                                            }
                                            lockScreen2.Visibility = Visibility.Visible;
                                            foreach (System.Windows.Window window in Application.Current.Windows)
                                            {
                                                if (window != Application.Current.MainWindow)
                                                {
                                                    try
                                                    {                                                        
                                                        window.IsEnabled = false;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                    }
                                                }
                                            }                                           

                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            break;

                        case (int)LocalAppActionType.RESTORE:
                            // A maximized window keeps its state, and a minimized or normal one is
                            // set to Normal. Toggling Topmost around Show brings the window to the
                            // front without leaving it always on top.
                            if (Prop.MainWindow.WindowState != WindowState.Maximized)
                            {
                                Prop.MainWindow.WindowState = WindowState.Normal;
                            }

                            Prop.MainWindow.Topmost = true;
                            Prop.MainWindow.Show();
                            Prop.MainWindow.Topmost = false;
                            break;
                        case (int)LocalAppActionType.MINIMIZE:
                            Prop.MainWindow.WindowState = WindowState.Minimized;
                            break;
                        default:
                            // Any other action code is passed unchanged to framework listeners
                            // registered for the AppManager_Command group.
                            Func.SendMessage(this, MessageType.Command, strParam, "AppManager_Command");
                            break;
                    }
                }
                else if (strTopic == "App_ChangeSymbol")
                {
                    DataObject data = new DataObject();
                    // Splitting on commas mirrors the publish side. "ABC,Name" gives Symbol ABC
                    // and SecurityName Name. "ABC" alone leaves SecurityName unset, and any text
                    // after a second comma is dropped.
                    string[] strSymbols = strParam.Split(',');

                    data.Symbol = strSymbols[0];
                    if (strSymbols.Length > 1)
                    {
                        data.SecurityName = strSymbols[1];
                    }
                    Func.SendMessage(this, MessageType.Command, data, "I4_ChangeSymbol");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The parameter MemberID hides the static field of the same name, so the field is written
        /// through the class name.
        /// </summary>
        private void memberAPI_OnMemberStatus(string MemberID, int Status)
        {
            Func.SystemLogger(LogStatus.Enter, this, "[memberAPI_OnMemberStatus]");

            if (Status == (int)TCMemberLoginAPILib.MemberLoginAPI.MemberStatus.MEMBER_CONNECTED)
            {
                MemberListener.MemberID = MemberID;
                TCoreAPI.Member.MemberID = MemberID; // read by the apps' orders (UserKey1)
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// The Tick handler is attached only when the timer is first created, so repeated connects
        /// do not add extra handlers. A running timer is stopped and the count reset to 5 before it
        /// starts again.
        /// </summary>
        private void StartTimer()
        {
            if (timer == null)
            {
                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 1);
                timer.Tick += new EventHandler(timer_Tick);
            }
            else
            {
                if (timer.IsEnabled)
                {
                    timer.Stop();
                }
            }
            countdown = 5;
            Counter.Content = countdown;
            timer.Start();
        }
        /// <summary>
        /// Stops the countdown and blanks the Counter label; the connection itself is left alone.
        /// </summary>
        private void AutoConnect_Click(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                if (timer.IsEnabled)
                {
                    timer.Stop();
                }
            }
            Counter.Content = " ";
        }
        #endregion
        #region TCore Methods
        /// <summary>
        /// Creates the member client once (a plain instance when the COM class cannot be created
        /// through its CLSID), hooks its events, and connects while the counter counts down; the
        /// connected message stops the counter and hides this window.
        /// </summary>
        private void ConnectToTCore()
        {
            // The handlers are attached only when the shared client is first created, which keeps
            // repeated connects from adding duplicate handlers. The return code of Connect is not
            // checked here; success is reported later through the connected message.
            if (memberAPI == null)
            {
                memberAPI = GetMemterAPI() ?? new TCMemberLoginAPILib.MemberLoginAPI();
                memberAPI.OnCommandMsg += memberAPI_OnCommandMsg;
                memberAPI.OnSetTopic += memberAPI_OnSetTopic;
                memberAPI.OnMemberStatus += memberAPI_OnMemberStatus;
            }
            StartTimer();
            Connect(memberAPI);
        }

        /// <summary>
        /// Any failure while creating the COM object or casting it is written to the console and
        /// yields null, so ConnectToTCore falls back to constructing the interop class directly.
        /// </summary>
        public static TCMemberLoginAPILib.MemberLoginAPI GetMemterAPI()
        {
            try
            {
                Type tyMemberAPI = Marshal.GetTypeFromCLSID(new Guid("C83933DE-0770-495C-921F-172E78DDA748"));
                if (tyMemberAPI != null)
                {
                    return (TCMemberLoginAPILib.MemberLoginAPI)Activator.CreateInstance(tyMemberAPI);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }

        public static int Connect(TCMemberLoginAPILib.MemberLoginAPI MemberAPI)//連線TCore
        {

            // The host defaults to "." when no TCHostAddress is stored. In a SIM session the
            // system name gets a "_SIM" suffix, so "TC" becomes "TC_SIM".
            string strHostAddr = Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString();
            string strSysName = Func.GetAppGlobalPermanentData("TCSystemName", "").ToString();
            string strConnType = Func.GetAppGlobalPermanentData("SessionType", "").ToString();

            if (strConnType == "SIM")
            {
                strSysName += "_SIM";
            }

            Trace.WriteLine("TCHostAddress = " + strHostAddr);
            Trace.WriteLine("TCSystemName = " + strSysName);

            // A null client is reported as no error, without any connect attempt.
            if (MemberAPI == null)
                return (int)TCMemberLoginAPILib.MemberLoginAPI.ReturnCodeDef.TCORE_NO_ERROR;

            // Returns the library's code unchanged; the connection state itself arrives later
            // through OnCommandMsg.
            int returnCode = MemberAPI.Connect(strHostAddr, strSysName);

            Trace.WriteLine("MemberAPI connect return = " + returnCode);
            return returnCode;
        }        
        #endregion

    }

}
