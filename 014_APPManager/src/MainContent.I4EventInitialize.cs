/*
 * Responds to the framework's three start-up events for the main window and keeps the helpers they
 * wire up: saving and restoring window size and position, left and right edge resize thumbs, a
 * broadcast when the system clock changes, restarting the whole program, watching the TCore
 * process, and passing broker settings to the member API. ComponentsReady sets MainWindowPostfix
 * and AppExtendedResources. MainWindowReady branches on them, so those branches only take effect
 * if ComponentsReady has already run. The two events also coordinate through
 * CheckSystemUpdateSync.self and the static flag_CheckUpdate flags. The command-line login fields
 * set at start-up are read again by ReStartAppManager when it relaunches the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using APPManager.Helper;
using I4Framework;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Windows.Threading;



using System.ComponentModel;

using Newtonsoft.Json;

using System.Security.Cryptography;


using APPManager.Download;
using System.Windows.Media.Animation;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>

    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Dispatches on i4e.Status. Statuses other than the three handled below do nothing. The
        /// outer catch logs any exception, so a throw partway through a case skips every later step
        /// of that case.
        /// </summary>
        public static void I4EventInitialize(I4Framework.I4EventArgs i4e)
        {
            try
            {
                switch (i4e.Status)
                {
                    case I4Framework.Define.Status.MainWindowReady: //初始化系統完成，done.
                        Trace.WriteLine("[I4EventInitialize] MainWindowReady");
                        Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, null, "[I4EventInitialize] MainWindowReady");

                        // 是否要顯示主視窗
                        Prop.IsShowMainWindow = false;

                        // The Closing handler and the clock-change handler are added each time
                        // this case runs, so a second MainWindowReady would make both handlers run
                        // twice per event.
                        Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);

                        SystemEvents.TimeChanged += SystemEvents_TimeChanged;

                        // 註冊 LoginWindow CheckSessionType
                        string login_key = Func.GetAppGlobalPermanentData("LoginWindowKey", "");
                        // The session-type check is skipped both when no login window key is
                        // stored and when the key is exactly "Algo".
                        if (login_key != "Algo" && login_key != "")
                        {
                            CheckSessionType();
                        }

                        // This background thread polls flag_CheckUpdate_0 every 200 ms until it is
                        // set. It then queues ShowUpdateDialog to the UI dispatcher.
                        // flag_CheckUpdate_1 is raised only after the dialog call returns, or at
                        // once when no CheckSystemUpdateSync instance exists yet.
                        Thread checkUpdateWaitTcore = new Thread(delegate ()
                        {
                           // CheckSystemUpdateSync.self is created in the ComponentsReady case. If
                           // that case has not run yet, there is nothing to wait for, and the else
                           // branch marks the step done.
                           if (CheckSystemUpdateSync.self != null)
                           {
                               //給TCore CheckUpdate時間，彈窗提醒，否則會被一下子就蓋掉
                               while (!flag_CheckUpdate_0)
                               {
                                   Thread.Sleep(200);
                               }

                               // ShowUpdateDialog runs on the dispatcher thread rather than on
                               // this worker, because the dialog is a UI object.
                               self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                               {
                                   try
                                   {
                                       CheckSystemUpdateSync.self.ShowUpdateDialog();
                                       flag_CheckUpdate_1 = true;
                                   }
                                   catch (Exception exc)
                                   {
                                       // If ShowUpdateDialog throws, flag_CheckUpdate_1 stays
                                       // false, because the assignment after it is skipped.
                                       Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, null, exc.Message + Environment.NewLine + exc.StackTrace);
                                   }
                               }));
                           }
                           else
                           {
                               flag_CheckUpdate_1 = true;
                           }
                        });
                        // The thread is marked STA before Start, because the apartment state can
                        // only be set before the thread begins.
                        checkUpdateWaitTcore.SetApartmentState(ApartmentState.STA);
                        checkUpdateWaitTcore.Start();

                        // The status bar sits in the main window's border_status, from which the
                        // TW layout (UserControl_Loaded) moves it into myGrid2.
                        Border border_status = Prop.MainWindow.FindName("border_status") as Border;
                        if (border_status != null)
                        {
                            // Assigning Child replaces whatever the border held, so a repeated run
                            // leaves only the newest StatusBar.
                            border_status.Child = new StatusBar();
                        }

                        ConnectTCore(true);

                        // The tray icon, hidden until the login window shows it (ConnectTCore's
                        // callback, queued to the dispatcher) or its balloon does.
                        m_notifyIcon = new System.Windows.Forms.NotifyIcon();
                        // The icon path is built by plain concatenation, so AppDictionariesAPath
                        // must already end with a path separator.
                        m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + @"Images\AppLogo.ico");
                        m_notifyIcon.MouseDoubleClick += self.m_notifyIcon_MouseDoubleClick;
                        // The icon's double-click handler is attached before the tray menu is
                        // built.
                        self.CreateSystemTrayMenu2();

                        // Each thumb is looked up and wired separately, so a layout may supply
                        // either one, both or neither. Both share the same handlers, which tell
                        // the left edge from the right edge by the thumb's Tag.
                        Thumb ResizeLeft = Prop.MainWindow.FindName("ResizeLeft") as Thumb;
                        Thumb ResizeRight = Prop.MainWindow.FindName("ResizeRight") as Thumb;

                        if (ResizeLeft != null)
                        {
                            ResizeLeft.Visibility = Visibility.Visible;
                            ResizeLeft.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                            ResizeLeft.DragCompleted += thumb_DragCompleted;
                        }

                        if (ResizeRight != null)
                        {
                            ResizeRight.Visibility = Visibility.Visible;
                            ResizeRight.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                            ResizeRight.DragCompleted += thumb_DragCompleted;
                        }

                        // Only layout "4" restores the saved width and position. Size is restored
                        // first because the centering branch of RestoreWindowPosition reads
                        // Prop.MainWindow.Width. The exception is swallowed so that the restyling
                        // below still runs.
                        try
                        {
                            //右下角豎線縮放
                            if (MainWindowPostfix == "4")
                            {
                                RestoreWindowSize();
                                RestoreWindowPosition();
                                // LocationChanged is attached only after the restore, so the moves
                                // made while restoring do not immediately write the same values
                                // back.
                                Application.Current.MainWindow.LocationChanged += MainWindow_LocationChanged;                                
                            }
                        }
                        catch (Exception)
                        {

                        }

                        try
                        {
                            //主視窗框線	
                            if (MainWindowPostfix == "4" && AppExtendedResources != "Dark")
                            {
                                System.Windows.Controls.Button btnMin = Prop.MainWindow.FindName("I4F_MainWindowMinimize") as System.Windows.Controls.Button;
                                System.Windows.Controls.Button btnMax = Prop.MainWindow.FindName("I4F_MainWindowMaximize") as System.Windows.Controls.Button;
                                System.Windows.Controls.Button btnX = Prop.MainWindow.FindName("btn_closeSystem") as System.Windows.Controls.Button;

                                btnMin.Style = Func.GetResource("CommonMinimizeRadialButton2", null) as Style;
                                btnMax.Style = Func.GetResource("CommonMaximizeRadialButton2", null) as Style;
                                btnX.Style = Func.GetResource("CommonCloseRadialButton2", null) as Style;

                                var bottonBorderEle = Prop.MainWindow.FindName("border_bottom") as Border;
                                if (bottonBorderEle != null)
                                {
                                    bottonBorderEle.Background = new BrushConverter().ConvertFromString("#FFFFFF") as SolidColorBrush;
                                }

                                // With StartPoint (0,0) and EndPoint (0,1), the gradient runs top
                                // to bottom. It goes from #ADADAD at the top edge to #DDDDDD at a
                                // quarter of the height, then stays #DDDDDD for the rest, since
                                // the colour beyond the last stop stays constant.
                                GradientStop stop1 = new GradientStop((Color)ColorConverter.ConvertFromString("#ADADAD"), 0.0);
                                GradientStop stop2 = new GradientStop((Color)ColorConverter.ConvertFromString("#DDDDDD"), 0.25);

                                LinearGradientBrush statusBorderBrush = new LinearGradientBrush();
                                statusBorderBrush.StartPoint = new Point(0, 0);
                                statusBorderBrush.EndPoint = new Point(0, 1);

                                statusBorderBrush.GradientStops.Add(stop1);
                                statusBorderBrush.GradientStops.Add(stop2);

                                var statusBorderEle = Prop.MainWindow.FindName("border_status") as Border;
                                if (statusBorderEle != null)
                                {
                                    statusBorderEle.Background = new BrushConverter().ConvertFromString("#F6F5F3") as SolidColorBrush;
                                }

                                var borderEle = Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
                                if (borderEle != null)
                                {
                                    borderEle.Background = statusBorderBrush;
                                }

                                // main_menu, line1 and line2 are reached through self, so this
                                // assumes the MainContent instance already exists when the event
                                // fires.
                                self.main_menu.Background = new BrushConverter().ConvertFromString("#F6F5F3") as SolidColorBrush;
                                self.line1.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                                self.line2.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                            }
                        }
                        catch (Exception)
                        {

                        }

                        // Topmost is only ever turned on here. A value other than "1" leaves the
                        // window's existing setting alone.
                        if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                        {
                            Application.Current.MainWindow.Topmost = true;
                        }
                        break;

                    // Reads the configuration that later steps and the MainWindowReady case rely
                    // on, then starts the update checks once. It finally parses the command-line
                    // login.
                    case I4Framework.Define.Status.ComponentsReady: //初始化完成，done.
                        Trace.WriteLine("[I4EventInitialize] ComponentsReady");
                        Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, null, "[I4EventInitialize] ComponentsReady");


                        TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");

                        // Both values stay as the stored text. An absent property yields "", which
                        // matches neither "4" nor "Dark".
                        MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                        AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

                        Common.GetSessionType();

                        RegisterTCoreKey();

                        // The startup screen needs the setting to be "1" (the default), no
                        // external login and no local login. extern_login is assigned further down
                        // in this same case, so this test only sees a value set by an earlier
                        // pass.
                        if (Func.GetAppGlobalPermanentData("ShowStartupScreen", "1") == "1" && !extern_login && Common.UseLocalLogin != "1")
                        {
                            try
                            {
                                startWin.Show();
                                startWin.Activate();
                            }
                            catch (Exception exc)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
                            }
                        }

                        // UpdateReview selects the update channel. "1" switches to review builds
                        // only when OnlyRelease is "0". "2" forces review. "0" writes OnlyRelease
                        // back to "1". Any other value leaves isReviewVersion as it was. For
                        // example, UpdateReview "1" with OnlyRelease "1" stays on release.
                        UpdateBeta = Func.GetAppGlobalPermanentData("UpdateReview", "0");
                        
                        if (UpdateBeta == "1")
                        {
                            if (Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                            {
                                isReviewVersion = true;
                            }
                        }
                        else if (UpdateBeta == "2")
                        {
                            isReviewVersion = true; //強制使用 Review
                        }
                        else if (UpdateBeta == "0")
                        {
                            //強制使用Release
                            try
                            {
                                Func.SetAppCommonProperty("OnlyRelease", "1");
                            }
                            catch (Exception)
                            {

                            }
                        }

                        // Both values are read back from storage, so the log shows what was
                        // actually persisted after the branch above.
                        Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, null, "8 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

                        // alreadyCheckUpdate makes this block run once per process, so a repeated
                        // ComponentsReady does not reload the favorites or start the timers a
                        // second time.
                        if (!alreadyCheckUpdate)
                        {
                            alreadyCheckUpdate = true;

                            GetRegion();
                            
                            Common.GetNETVersionFromRegistry();
                            
                            LoadProperties();
                            self.ReadFavoriteApps();
                            self.ReadCustomMenu();
                            
                            // The web request helper is set up before the proxy settings and the
                            // first server requests below, which follow it in this block.
                            WebRequestHelper.InitWebRequestHelper();
                            
                            try
                            {
                                //新增Proxy設定
                                SetProxy();
                            }
                            catch (Exception)
                            {

                            }

                            // The instance is created only when absent. The MainWindowReady thread
                            // checks this same field to decide whether to wait for the update
                            // dialog.
                            if (CheckSystemUpdateSync.self == null)
                            {
                                CheckSystemUpdateSync.self = new CheckSystemUpdateSync();
                            }

                            CheckSystemUpdateSync.self.CheckAvailableUpdate();

                            PreLoadAppsIdFromServer();
                            self.SetGetAppIdListTimer(1000, self.appIdListTimerStartTime);
                            // The same system update interval is passed as both arguments of
                            // SetUpdateTimer.
                            self.SetUpdateTimer(Common.GetSystemUpdateTimerTime(), Common.GetSystemUpdateTimerTime());
                        }

                        //啟用驗證碼強制關閉AutoLogin
                        if (Func.GetAppGlobalPermanentData("EnableCaptcha", "0").ToString() == "1")
                        {
                            Func.SetAppCommonProperty("AutoLogin", "0");
                        }

                        try
                        {
                            // Exactly one command-line argument is parsed; zero or several are
                            // ignored. The marker "[,]" becomes a space before splitting, so
                            // "u1[,]p1[,]B2[,]A3" yields id u1, password p1, broker B2 and account
                            // A3. A literal space inside a value also splits it.
                            if (Prop.CommandLineArguments.Length == 1)
                            {
                                String[] parameters = Prop.CommandLineArguments[0].Replace("[,]", " ").Split(' ');
                                if (parameters.Length >= 2)
                                {
                                    extern_id = parameters[0];
                                    extern_pwd = parameters[1];

                                    if (parameters.Length >= 3)
                                    {
                                        extern_broker = parameters[2];
                                    }

                                    if (parameters.Length >= 4)
                                    {
                                        extern_account = parameters[3];
                                    }

                                    // External login is enabled only when both id and password are
                                    // non-empty. extern_args keeps the raw argument so that
                                    // ReStartAppManager can pass it to the relaunched process.
                                    if (extern_id != "" && extern_pwd != "")
                                    {
                                        extern_login = true;
                                        extern_args = Prop.CommandLineArguments[0];
                                    }
                                }

                                // The argument holds the password, so the log writes only "***"
                                // when it is present.
                                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, null, "extern_args = " + (string.IsNullOrEmpty(extern_args) ? "" : "***"));
                            }
                        }
                        catch
                        {

                        }

                        GetVersionType();

                        Common.RegisterTCoreComponents();

                        break;

                    // Runs on each activation of the main window, not just the first one.
                    case I4Framework.Define.Status.MainWindowActived:
                        Trace.WriteLine("[I4EventInitialize] MainWindowActived");
                        Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, null, "[I4EventInitialize] MainWindowActived");

                        //一開始就隱藏主視窗時第一次會正常顯示，之後再叫出來會變左上角
                        //每次隱藏主視窗時都直接呼叫這兩個
                        if (windowSate == -3)
                        {
                            // When windowSate is -3, the window is hidden again on each activation
                            // and the tray balloon is shown in its place.
                            Application.Current.MainWindow.Hide();
                            isFirstTimeHideWindow = false;
                            ShowNotifyIconBalloon();
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Saves the position after every move of the main window. Exceptions are logged so that a
        /// failed save cannot break window dragging.
        /// </summary>
        private static void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                SaveWindowPosition();
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// WindowWidth defaults to "-1" when nothing is stored, so the positive check skips the
        /// restore. A stored width is used only when it is at least MinWidth. For example, with
        /// MinWidth 400, a stored 350 is ignored and 900 is applied. Text that does not parse is
        /// logged and leaves the width unchanged.
        /// </summary>
        private static void RestoreWindowSize()
        {
            try
            {
                double saved_value = double.Parse(Func.GetAppPermanentData("WindowWidth", "-1").ToString());

                double min_width = Prop.MainWindow.MinWidth;

                if (saved_value > 0 && saved_value >= min_width)
                {
                    Trace.WriteLine("[RestoreWindowSize] width=" + saved_value);
                    Prop.MainWindow.Width = saved_value;
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Stores ActualWidth, the width as laid out, rather than the requested Width. Widths below
        /// MinWidth are not stored, which matches the check that RestoreWindowSize makes.
        /// </summary>
        private static void SaveWindowSize()
        {
            try
            {
                double current_width = Application.Current.MainWindow.ActualWidth;

                double min_width = Prop.MainWindow.MinWidth;

                if (current_width >= min_width)
                {
                    Func.SetAppPermanentData("WindowWidth", current_width.ToString());
                    Trace.WriteLine("[SaveWindowSize] width=" + current_width);
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// When Top is negative, for example -8, nothing is saved at all, and the previously stored
        /// X and Y pair stays. A negative Left is still saved.
        /// </summary>
        private static void SaveWindowPosition()
        {
            try
            {
                double windows_X = Application.Current.MainWindow.Left;
                double windows_Y = Application.Current.MainWindow.Top;

                if (windows_Y < 0)
                {
                    return;
                }

                Func.SetAppPermanentData("WindowPositionX", windows_X.ToString());
                Func.SetAppPermanentData("WindowPositionY", windows_Y.ToString());
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, "MainContent", "[SaveWindowPosition] x=" + windows_X + " y=" + windows_Y);
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
        /// <summary>
        /// Does nothing when FullScreen is stored as anything other than "0". Missing coordinates
        /// default to -1, and only a pair that is both -1 counts as never saved.
        /// </summary>
        private static void RestoreWindowPosition()
        {
            try
            {
                //判斷全螢幕時就不進行
                if (Func.GetAppPermanentData("FullScreen", "0").ToString() == "0")
                {
                    double saved_value_X = double.Parse(Func.GetAppPermanentData("WindowPositionX", "-1").ToString());
                    double saved_value_Y = double.Parse(Func.GetAppPermanentData("WindowPositionY", "-1").ToString());

                    Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, "MainContent", "[RestoreWindowPosition] x=" + saved_value_X + " y=" + saved_value_Y + " workingArea_left=" + Common.workingArea_left + " workingArea_right=" + Common.workingArea_right);

                    // First run: the window is centred horizontally and placed 200 above the
                    // vertical middle, with a 1 px grey border. On a 1920×1080 screen with a Width
                    // of 600, this gives Top 340 and Left 660.
                    if (saved_value_X == -1 && saved_value_Y == -1)
                    {
                        Prop.MainWindow.Top = SystemParameters.PrimaryScreenHeight / 2 - 200;
                        Prop.MainWindow.Left = SystemParameters.PrimaryScreenWidth / 2 - Prop.MainWindow.Width / 2;
                        Prop.MainWindow.BorderThickness = new Thickness(1);
                        Prop.MainWindow.BorderBrush = new BrushConverter().ConvertFromString("#575757") as Brush;
                    }
                    else if (saved_value_X >= Common.workingArea_left && saved_value_X < Common.workingArea_right)
                    {
                        Application.Current.MainWindow.Left = saved_value_X;
                        Application.Current.MainWindow.Top = saved_value_Y;
                        Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, "MainContent", "[RestoreWindowPosition] x=" + saved_value_X + " y=" + saved_value_Y);
                    }
                    else
                    {
                        // An off-screen X is pulled back to the nearest edge. With a working area
                        // of 0 to 1920 and an ActualWidth of 600, a saved X of 2500 becomes 1320,
                        // and a saved X of -1 with a real Y becomes 0.
                        if (saved_value_X < Common.workingArea_left)
                        {
                            Application.Current.MainWindow.Left = Common.workingArea_left;
                        }
                        else if (saved_value_X >= Common.workingArea_right)
                        {
                            Application.Current.MainWindow.Left = Common.workingArea_right - Application.Current.MainWindow.ActualWidth;
                        }

                        Application.Current.MainWindow.Top = saved_value_Y;
                        Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, "MainContent", "[RestoreWindowPosition] x=" + Application.Current.MainWindow.Left + " y=" + saved_value_Y);
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Width is saved once, when a drag ends, rather than on every DragDelta step.
        /// </summary>
        private static void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SaveWindowSize();
        }

        /// <summary>
        /// A Tag containing "L" resizes from the left edge. The new width is ActualWidth minus the
        /// horizontal change, clamped to MinWidth and MaxWidth. Left then shifts by the old Width
        /// minus the new width, which keeps the right edge fixed. For example, a Width of 800
        /// dragged by -50 becomes 850 and Left moves 50 to the left.
        /// </summary>
        private static void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                string tag = (string)((Thumb)sender).Tag;
                if (tag.Contains("L"))
                {
                    double oldWidth = Application.Current.MainWindow.Width;
                    double newWidth = Math.Min(Math.Max(Application.Current.MainWindow.MinWidth, Application.Current.MainWindow.ActualWidth - e.HorizontalChange), Application.Current.MainWindow.MaxWidth);
                    Application.Current.MainWindow.Left += oldWidth - newWidth;
                    Application.Current.MainWindow.Width = newWidth;
                }
                // A Tag containing "R" grows the width by the horizontal change, with the same
                // clamping. A Tag holding both letters applies both adjustments in turn.
                if (tag.Contains("R"))
                {
                    Application.Current.MainWindow.Width = Math.Min(Math.Max(Application.Current.MainWindow.MinWidth, Application.Current.MainWindow.ActualWidth + e.HorizontalChange), Application.Current.MainWindow.MaxWidth);
                }

                // Marking the event handled stops the drag from reaching other handlers along the
                // route.
                e.Handled = true;
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, null, exc.Message + Environment.NewLine + exc.StackTrace);
            }

        }

        /// <summary>
        /// Relays a clock change to subscribers as the "SystemTimeChanged" topic with no data.
        /// </summary>
        private static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            try
            {
                object topicData = null;
                memberAPI.TopicPublish("SystemTimeChanged", 0, "", ref topicData);
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }

        }

        #region:: 啟動重登相關 ::

        #region ReStartAppManager 從新自動登入

        /// <summary>
        /// Restarts the program by killing the helper processes, launching a new instance and
        /// killing the current process. It returns at once while a user is logged in and
        /// CheckMCRunning reports the process running.
        /// </summary>
        public static void ReStartAppManager()
        {
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "[ReStartAppManager]");

                //當處於登入狀態，且 mc_core 仍在運行 時，不進行重啟APPManager，避免 mc_core 斷線後無法註銷
                if (login_id != "" && CheckMCRunning())
                {
                    return;
                }

                //啟動重登時 顯示啟動畫面，看起來較無縫接軌
                if (Common.UseLocalLogin != "1")
                {
                    // The dialog stays on screen until this process is killed, bridging the gap
                    // before the new instance appears.
                    DialogWindow dwin = new DialogWindow(32, false, "", "", true);
                    try
                    {
                        if (DoNotShowMainWindow != "1")
                        {
                            // The owner is set unless DoNotShowMainWindow is "1". Layout "4"
                            // centres the dialog on the screen. If either assignment throws, the
                            // dialog falls back to screen centre.
                            dwin.Owner = Application.Current.MainWindow;
                        }

                        if (MainWindowPostfix == "4")
                        {
                            dwin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        dwin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    dwin.Show();
                    dwin.Activate();
                }

                //先關tray icon
                if (m_notifyIcon != null)
                {
                    // The tray icon is hidden now, because Kill at the end gives it no chance to
                    // remove itself.
                    m_notifyIcon.Visible = false;
                }

                KillProcess("Apps", false, true);
                KillProcess("TCore", false, true);

                List<String> Listcopy = new List<string>();
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "取得DefaultLayout");

                // Each line of the default layout file contributes its first comma-separated
                // field. For example, a line "Quote,10,20" adds "Quote". A missing file or an
                // empty setting leaves the list empty.
                string default_layout = Func.GetAppGlobalPermanentData("DefaultLayout", "").ToString();
                if (default_layout != "")
                {
                    string layout_path = "";

                    layout_path = Prop.AppRootPath + "AppLayout_" + default_layout + ".txt";

                    if (File.Exists(layout_path))
                    {
                        StreamReader sr = new StreamReader(layout_path);
                        String line = null;

                        while ((line = sr.ReadLine()) != null)
                        {
                            string strAppName = line.Split(',')[0];
                            Listcopy.Add(strAppName);
                        }
                        sr.Close();
                    }
                }
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "取得DefaultLayout 完成");

                ProcessStartInfo startInfo = new ProcessStartInfo();

                //指定要啟動的外部程式名稱
                string launcher_exe = Prop.AppRootPath + "Launcher.exe";
                if (File.Exists(launcher_exe))
                {
                    // Launcher.exe in the application root is preferred. Otherwise the program's
                    // own executable is started directly.
                    startInfo.FileName = launcher_exe; //重開動態修正
                }
                else
                {
                    startInfo.FileName = Application.ResourceAssembly.Location; //重開動態修正
                }

                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                
                // The layout app list takes precedence over the command-line login. The relaunch
                // gets "run A,B" when apps were found, or else the raw extern_args, or else no
                // arguments.
                if (Listcopy.Count > 0)
                {
                    string launchApps = String.Join(",", Listcopy);
                    if (launchApps != "")
                    {
                        startInfo.Arguments = "run " + launchApps;
                        Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "args = " + startInfo.Arguments);
                    }
                }
                else if (extern_args != "")
                {
                    startInfo.Arguments = extern_args;
                    Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "args = " + (string.IsNullOrEmpty(extern_args) ? "" : "***"));
                }
                // 啟動 Application.Current.MainWindow，設定剛剛的啟動資訊
                Process.Start(startInfo);

                // 結束前解除 Hook，解決當機問題
                MouseHook.UnSetMouseHook();

                // 結束程式
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        #endregion

        //重登優先改找TCore啟動路徑TCore.exe
        private static void FindTCoreProcess()
        {
            // Finds the running TCore belonging to this installation, then subscribes to its exit.
            // Only the first match is watched.
            try
            {
                if (Common.SessionType == "SIM")
                {
                    // The "_SIM" suffix is appended at most once, so repeated calls do not stack
                    // it.
                    if (!TCSystemName.EndsWith("_SIM"))
                    {
                        TCSystemName = TCSystemName + "_SIM";
                    }
                }

                // The registry value is read under a key named after TCSystemName. Its parent
                // directory becomes the prefix that a process path must start with; for example,
                // C:\Apps\TCore.exe gives C:\Apps. If the key is absent, the application root is
                // used instead.
                object tcoreValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCSystemName, "TCore", "");
                string TCorePath = "";
                if (tcoreValue != null)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(tcoreValue.ToString());
                    TCorePath = dirInfo.Parent.FullName;
                }
                else
                {
                    TCorePath = Prop.AppRootPath;
                }

                Process[] processes = Process.GetProcesses();

                foreach (Process process in processes)
                {
                    try
                    {
                        // Reading MainModule can throw for processes this one cannot inspect. The
                        // inner catch skips just that process and carries on with the scan.
                        if (process.ProcessName.StartsWith("TCore") && process.MainModule.FileName.StartsWith(TCorePath))
                        {
                            // EnableRaisingEvents must be true for Exited to fire. Break stops at
                            // the first process that matches both the name and the path.
                            tcore_process = process;

                            tcore_process.EnableRaisingEvents = true;
                            tcore_process.Exited += tcore_process_Exited;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Reacts when the watched TCore process ends. Whether Apps is killed and whether an alert
        /// is shown depends on the exit code.
        /// </summary>
        private static void tcore_process_Exited(object sender, EventArgs e)
        {
            try
            {
                if (tcore_process != null)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "[tcore_process_Exited] TCore.exe exited ExitCode=" + tcore_process.ExitCode);

                    int exitCode = tcore_process.ExitCode;
                    
                    tcore_process.EnableRaisingEvents = false;
                    tcore_process.Exited -= tcore_process_Exited;
                    // The handler is detached and the field cleared before acting, so a later call
                    // finds null and does nothing.
                    tcore_process = null;


                    bool kill_apps = true;
                    // Exit code 0 kills Apps silently. 259 leaves Apps running. -1 kills Apps
                    // without an alert. Any other code first shows the crash alert on the UI
                    // thread, and Wait blocks this thread until that call finishes, so Apps is
                    // only killed afterwards.
                    switch (exitCode)
                    {
                        case 0:
                            break;
                        case 259:
                            kill_apps = false;
                            break;
                        default:
                            //不是在重啟時被關閉的
                            if (exitCode != -1)
                            {
                                //掛訊息視窗，不能馬上關閉Apps
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        ShowCrashOrderAlertMessage();
                                    }
                                    catch (Exception exc)
                                    {
                                        Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
                                    }
                                })).Wait();
                            }
                            break;
                    }

                    if (kill_apps)
                    {
                        KillProcess("Apps", false, true);
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
        #endregion

        #region SendBrokerListUrlDomain 將網域位置傳到TCORE
        private static void SendBrokerListUrlDomain()
        {
            try
            {
                string BrokerListUrl = Func.GetAppGlobalPermanentData("BrokerListUrl", "");
                string domain = BrokerListUrl.Replace("http://", "").Replace("https://", "").Split('/')[0];

                if (BrokerListUrl.StartsWith("http://"))
                {
                    domain = "http://" + domain;
                }
                else if (BrokerListUrl.StartsWith("https://"))
                {
                    domain = "https://" + domain;
                }


                // The pass code is set before the domain. The log records only that it was set,
                // not its value.
                memberAPI.SetGeneralService("AppManager_PassCode", Common.pass_code);
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "[SetGeneralService] AppManager_PassCode set");

                // JALRELOR builds, and setups with communication or dynamic passwords, always send
                // "local" instead of the broker list domain.
                if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", "local");
                    Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "[SetGeneralService] AppManager_BrokerListDomain = local");
                }
                else if(Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", "local");
                    Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "[SetGeneralService] AppManager_BrokerListDomain = local");
                }
                else
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", domain);
                    Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, Application.Current, "[SetGeneralService] AppManager_BrokerListDomain = " + domain);
                }


                // BrokerMode is forwarded as stored, with "0" used when the property is absent.
                string broker_mode = Func.GetAppCommonProperty("BrokerMode", "0").ToString();
                memberAPI.SetGeneralService("BrokerMode", broker_mode);


            }
            catch (Exception exc)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
        #endregion

    }
}
