/*
 * Manages the connection lifecycle between this manager and the TCore service. ConnectTCore
 * connects on a separate STA thread and then hands the result to the UI thread. There, failures
 * are retried up to a limit or end the process, and success goes to AfterTCoreConnected, which
 * builds and shows a login window and starts optional remote-desktop and virtual-machine checks.
 * TCLogInOut toggles the session: when logged in it confirms with the user, stops the Apps and
 * TCore processes and calls AfterTCoreDisconnected to reset session state and UI; otherwise it
 * starts a new connection. Static fields such as TCSystemName, TCore_ReConnect_count, windowSate
 * and loginWin carry state between these steps and across threads.
 */
using APPManager.Helper;
using APPManager.SystemManager;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using System.IO.Compression;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace APPManager
{
    public partial class MainContent
    {
        /// <summary>
        /// Returns at once, because all the work runs on a new thread and the outcome of
        /// memberAPI.Connect is handled later on self's dispatcher. isShowAppManager is stored in
        /// showManager before the result is handled, but every retry after a failed connect passes
        /// true.
        /// </summary>
        public static void ConnectTCore(bool isShowAppManager = true)
        {
            // A dedicated thread keeps the blocking Connect call and the update-check wait below
            // off the UI thread.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // Login and registration stay disabled while connecting; AfterTCoreConnected
                    // turns them back on only after a positive return code.
                    Common.loginData.LoginEnable = false;
                    Common.loginData.RegisterEnable = false;
                    Func.SystemLogger(Define.LogStatus.STATUS, self, new string[] { "[ConnectTCore] TCore Connect Start" });

                    // The host address falls back to "." when no global value is stored.
                    var hostIP = Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString();

                    // The _SIM suffix is added at most once, because TCSystemName is static and
                    // this code runs again on every retry; in a SIM session, a system named X
                    // connects as X_SIM.
                    if (Common.SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                    {
                        TCSystemName += "_SIM";
                    }

                    Func.SystemLogger(Define.LogStatus.STATUS, self, new string[] { "[ConnectTCore] memberAPI.Connect TCSystemName=" + TCSystemName});
                    // ret drives all later branching: -3 ends the process, -2, -4 and -5 stop
                    // TCore, other values up to 0 show a failure, 740 ends the process, and any
                    // other positive value counts as connected.
                    int ret = memberAPI.Connect(hostIP, TCSystemName);

                    Func.SystemLogger(Define.LogStatus.STATUS, self, new string[] { "[ConnectTCore] TCore Connect Return = " + ret });

                    // Blocks this worker, polling every 200 ms, until flag_CheckUpdate_1 is set
                    // elsewhere; while it stays false the connect result is not handled and login
                    // stays disabled.
                    while (!flag_CheckUpdate_1)
                    {
                        Thread.Sleep(200);
                    }

                    FindTCoreProcess();

                    TCoreLoginTime = 0;
                    // A non-numeric property leaves TCoreLoginTime at 0 through TryParse, and the
                    // check below turns a negative value such as -5 into 0, so the field never
                    // stays below zero.
                    Int32.TryParse(Func.GetAppCommonProperty("TCoreLoginTime", "0").ToString(), out TCoreLoginTime);

                    if (TCoreLoginTime < 0)
                    {
                        TCoreLoginTime = 0;
                    }

                    object o;

                    showManager = isShowAppManager;


                    // A fresh object is passed by ref; the call may replace it, and the result is
                    // not read here.
                    o = new object();
                    memberAPI.DoSomething(8, 120421, "", ref o);


                    // Result handling moves to the UI thread because it shows message boxes,
                    // creates windows and may retry. Exceptions there are logged by the inner
                    // catch and never reach the outer one, which handles only failures before this
                    // point.
                    self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                      {
                          try
                          {
                              // Branch order matters: -3 first, then the timeout codes -2, -4 and
                              // -5, then every other non-positive code. 740 is positive, so it
                              // gets its own test and would otherwise fall into the success path.
                              if (ret == -3)
                              {
                                  I4Framework.Func.SystemLogger(Define.LogStatus.STATUS, self, new string[] { "TCore Unavailable (" + ret + ")" });
                                  MessageBox.Show(Func.GetResource("APPM.k960", "Can not connect to TCore").ToString());
                                  // TCore is stopped and the mouse hook removed before the current
                                  // process kills itself, so nothing after this branch runs for
                                  // -3.
                                  KillProcess("TCore", false, true);
                                  MouseHook.UnSetMouseHook();
                                  Process.GetCurrentProcess().Kill();
                              }
                              else if (ret == -4 ||
                                  ret == -5 ||
                                  ret == -2)
                              {
                                  I4Framework.Func.SystemLogger(Define.LogStatus.STATUS, self, new string[] { "TCore API Connect Timeout (" + ret + ")" });
                                  // These codes show no message box; TCore is stopped, and the ret
                                  // <= 0 block below counts the attempt and retries.
                                  KillProcess("TCore", false, true);
                              }
                              else if (ret <= 0)
                              {
                                  // Covers 0, -1 and any negative code not matched above; like the
                                  // timeout case, it falls through to the retry count below.
                                  MessageBox.Show("TCore API Connect Fail (" + ret + ")");
                                  I4Framework.Func.SystemLogger(Define.LogStatus.STATUS, self, new string[] { "TCore API Connect Fail (" + ret + ")" });
                                  KillProcess("TCore", false, true);
                              }
                              else if (ret == 740)
                              {
                                  // 740 is reported under the name shown in the message, and then
                                  // the process ends as it does for -3.
                                  MessageBox.Show("ERROR_ELEVATION_REQUIRED (" + ret + ")");
                                  I4Framework.Func.SystemLogger(Define.LogStatus.STATUS, self, new string[] { "ERROR_ELEVATION_REQUIRED (" + ret + ")" });
                                  KillProcess("TCore", false, true);
                                  MouseHook.UnSetMouseHook();
                                  Process.GetCurrentProcess().Kill();
                              }

                              // Kept in a static field; AfterTCoreDisconnected skips hiding and
                              // re-showing the main window when it equals -3.
                              windowSate = ret;

                              if (ret <= 0)
                              {
                                  // The counter is shared across retries and reset to 0 only in
                                  // AfterTCoreConnected. Trace: the first and second failures set
                                  // it to 1 and 2 and each start a new ConnectTCore thread; the
                                  // third sets it to 3 and goes to the shutdown branch.
                                  TCore_ReConnect_count += 1;
                                  if (TCore_ReConnect_count >= 3)
                                  {
                                      // The process ends only when both KillProcess calls return
                                      // true; the && skips stopping TCore when stopping Apps
                                      // returns false.
                                      if (KillProcess("Apps", false, true) && KillProcess("TCore", false, true))
                                      {
                                          Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "TCore API 重連次數到達 " + TCore_ReConnect_count + " 次，關閉系統" });
                                          KillProcess("TCore", false, true);
                                          MouseHook.UnSetMouseHook();
                                          Process.GetCurrentProcess().Kill();
                                      }
                                  }
                                  else
                                  {
                                      // Each retry starts a new thread through ConnectTCore and
                                      // repeats the whole sequence, including the update-check
                                      // wait and the _SIM check.
                                      ConnectTCore(true);
                                  }
                              }
                              else
                              {
                                  // Any positive code other than 740 counts as a successful
                                  // connection.
                                  AfterTCoreConnected();
                              }
                          }
                          catch (Exception ex)
                          {
                              Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                          }
                      }
                  ));
                }
                catch (Exception ex)
                {
                    // A failure before the dispatch, such as in Connect or FindTCoreProcess, is
                    // logged, and the process ends after the mouse hook is removed; TCore is not
                    // stopped on this path.
                    Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    MouseHook.UnSetMouseHook();
                    Process.GetCurrentProcess().Kill();
                }
            });
            // The apartment state is set before Start, since SetApartmentState must be called on a
            // thread that has not started.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Sets Common.version_type from the stored VersionType value when one exists, and
        /// otherwise infers it from the system name, LoginWindowKey, NewAppManager and
        /// MainWindowPostfix. An exception is logged and leaves the previous value in place.
        /// </summary>
        static void GetVersionType()
        {
            try
            {
                // A non-empty stored value takes precedence over every inference below.
                string TCAlgoManagerVersionType = Func.GetAppGlobalPermanentData("VersionType", "");
                if (TCAlgoManagerVersionType == "")
                {
                    // A JALRELOR system name, or an edition already set to JALRELOR, is mapped to
                    // MCTrader on this inferred path.
                    if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        Common.version_type = Common.VersionType.MCTrader;
                    }
                    else
                    {
                        // Inferred path examples: LoginWindowKey "Algo" gives Other; any other
                        // non-empty key gives MCTrader when NewAppManager is "2" and AlgoStarsOEM
                        // otherwise; an empty key gives AlgoStars when NewAppManager is "2" or
                        // MainWindowPostfix is "4".
                        string LoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey");
                        if (LoginWindowKey == "Algo")
                        {
                            Common.version_type = Common.VersionType.Other;
                        }
                        else if (LoginWindowKey != "")
                        {
                            if (NewAppManager == "2")
                            {
                                Common.version_type = Common.VersionType.MCTrader;
                            }
                            else
                            {
                                Common.version_type = Common.VersionType.AlgoStarsOEM;
                            }
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            Common.version_type = Common.VersionType.AlgoStars;
                        }
                        else
                        {
                            // This reads TCSystemName from global data rather than from the static
                            // field; when it does not start with TOUCAN, version_type keeps the
                            // value it already had.
                            if (Func.GetAppGlobalPermanentData("TCSystemName").StartsWith("TOUCAN"))
                            {
                                Common.version_type = Common.VersionType.Other;
                            }
                        }
                    }
                }
                else
                {
                    // The mapping is exact and case-sensitive; any unlisted string, such as a
                    // misspelled name, becomes Other.
                    switch (TCAlgoManagerVersionType)
                    {
                        case "Algo":
                            Common.version_type = Common.VersionType.AlgoStars;
                            break;
                        case "MCTrader":
                            Common.version_type = Common.VersionType.MCTrader;
                            break;
                        case "AlgoOEM":
                            Common.version_type = Common.VersionType.AlgoStarsOEM;
                            break;
                        case "TW":
                            Common.version_type = Common.VersionType.TW;
                            break;
                        case "JALRELOR":
                            Common.version_type = Common.VersionType.JALRELOR;
                            break;
                        case "":
                            Common.version_type = Common.VersionType.AlgoStarsOEM;
                            break;
                        default:
                            Common.version_type = Common.VersionType.Other;
                            break;
                    }
                }
                Func.SystemLogger(Define.LogStatus.STATUS, null, new string[] { "[GetVersionType] version_type=" + Common.version_type.ToString() });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Runs on the UI thread after a positive connect code. It resets the retry counter,
        /// enables login, builds the login window once and reuses it on later connects, and closes
        /// the start and splash screens. Only when the login window was hidden does it then show
        /// the window or log in locally, and start the remote-desktop and VM checks.
        /// </summary>
        private static void AfterTCoreConnected()
        {
            try
            {
                // The reset gives a later disconnect and reconnect three fresh attempts.
                TCore_ReConnect_count = 0;

                // An existing login window is reused unchanged, so the window-type choice below
                // happens only when no window exists yet.
                if (loginWin != null)
                {
                    Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "login window is not null -> enable login button" });
                    Common.loginData.LoginEnable = true;
                    Common.loginData.RegisterEnable = true;
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "login window is null -> create new login window" });
                    Common.loginData.LoginEnable = true;
                    Common.loginData.RegisterEnable = true;

                    if (Common.version_type == Common.VersionType.TW)
                    {
                        // The TW edition gets window 5 and ignores the LoginWindowType override.
                        loginWin = new TCoreLoginWindow5();
                    }
                    else
                    {
                        bool created = false;
                        // LoginWindowType overrides the edition only for "3" or "4"; any other
                        // non-empty value leaves created false and falls back to the edition
                        // switch.
                        var win_type = Func.GetAppCommonProperty("LoginWindowType", "").ToString();
                        if (win_type != "")
                        {
                            if (win_type == "3")
                            {
                                loginWin = new TCoreLoginWindow3();
                                created = true;
                            }
                            else if (win_type == "4")
                            {
                                loginWin = new TCoreLoginWindow4();
                                created = true;
                            }
                        }

                        if (!created)
                        {
                            // Fallback by edition: AlgoStarsOEM gets window 3 unless
                            // MainWindowPostfix is "4", and the other listed editions get window
                            // 4.
                            switch (Common.version_type)
                            {
                                case Common.VersionType.TW:
                                    break;
                                case Common.VersionType.AlgoStars:
                                    loginWin = new TCoreLoginWindow4();
                                    break; ;
                                case Common.VersionType.AlgoStarsOEM:
                                    if (MainWindowPostfix == "4")
                                    {
                                        loginWin = new TCoreLoginWindow4();
                                    }
                                    else
                                    {
                                        loginWin = new TCoreLoginWindow3();
                                    }
                                    break; ;
                                case Common.VersionType.MCTrader:
                                    loginWin = new TCoreLoginWindow4();
                                    break;
                                case Common.VersionType.Other:
                                    loginWin = new TCoreLoginWindow4();
                                    break;
                                case Common.VersionType.JALRELOR:
                                    loginWin = new TCoreLoginWindow4();
                                    break;
                            }
                        }
                    }
                }

                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "CloseSplashScreen" });
                // The start window is closed and its field cleared, so a later call does not try
                // to close it again.
                if (startWin != null)
                {
                    startWin.Close();
                    startWin = null;
                }

                Func.CloseSplashScreen();

                // Only a hidden login window triggers the show and the checks below; when it is
                // already visible, a reconnect changes nothing except the enabled flags set above.
                if (loginWin.Visibility != Visibility.Visible)
                {
                    // With UseLocalLogin "1" the window stays hidden and Common.DoLogin2 is called
                    // instead.
                    if (Common.UseLocalLogin == "1")
                    {
                        Common.DoLogin2();
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "login window not visible -> show login window" });
                        if (m_notifyIcon != null)
                        {
                            m_notifyIcon.Visible = true;
                        }

                        // The state is set to Normal before Show so a minimized window comes back
                        // into view, and Activate brings it to the front.
                        loginWin.WindowState = WindowState.Normal;
                        loginWin.Show();
                        loginWin.Activate();

                        if (Common.loginData != null)
                        {
                            Common.loginData.LoginEnable = true;
                        }
                    }

                    string EnableCheckRemoteDesktop = I4Framework.Func.GetAppGlobalPermanentData("EnableCheckRemoteDesktop", "0");
                    Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "EnableCheckRemoteDesktop=" + EnableCheckRemoteDesktop });
                    // The timer is created with due time 0 and period 0, so it fires once right
                    // away. DoCheckRemoteDesktop sets the next due time itself, so each run is
                    // scheduled only after the previous check has finished.
                    if (EnableCheckRemoteDesktop == "1")
                    {
                        if (IsRemoteDesktopTimer == null)
                        {
                            IsRemoteDesktopTimer = new Timer(DoCheckRemoteDesktop, null, 0, 0);
                        }
                        else
                        {
                            // An existing timer is reused and set to fire immediately, so
                            // reconnecting starts a new check instead of creating a second timer.
                            IsRemoteDesktopTimer.Change(0, 0);
                        }
                    }

                    string EnableCheckVM = I4Framework.Func.GetAppGlobalPermanentData("EnableCheckVM", "0");
                    Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "EnableCheckVM=" + EnableCheckVM });
                    // "1" and "2" both ask the member API whether this is a VM but react
                    // differently below; any other value skips the query.
                    if (EnableCheckVM == "1" || EnableCheckVM == "2")
                    {
                        string IsVM = memberAPI.GetGeneralService("IsVM");
                        Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "GetGeneralService IsVM=" + IsVM });
                        // The reply is "Y" alone or "Y," followed by a name: for "Y,abc" botName
                        // becomes "abc", and for "Y" it stays empty.
                        if (IsVM == "Y" || IsVM.StartsWith("Y,"))
                        {
                            // Queued at ContextIdle on the login window's dispatcher, so the modal
                            // dialog appears after the login window's pending work has run.
                            loginWin.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    string[] arr = IsVM.Split(new char[] { ',' });
                                    string botName = "";
                                    if (arr.Length > 1)
                                    {
                                        botName = arr[1];
                                    }

                                    if (EnableCheckVM == "1")
                                    {
                                        // A window that is still loaded is not shown a second
                                        // time. ShowDialog blocks until the window closes; the
                                        // field is then cleared, so the next check creates a new
                                        // window, and the screen is unlocked.
                                        if (remoteVirtualAuthWindow0 == null || !remoteVirtualAuthWindow0.IsLoaded)
                                        {
                                            LockScreen();
                                            if (remoteVirtualAuthWindow0 == null)
                                            {
                                                remoteVirtualAuthWindow0 = new RemoteVirtualAuthWindow(0, botName);
                                            }
                                            remoteVirtualAuthWindow0.Owner = loginWin;
                                            remoteVirtualAuthWindow0.Topmost = true;
                                            remoteVirtualAuthWindow0.ShowDialog();
                                            remoteVirtualAuthWindow0 = null;
                                            UnlockScreen();
                                        }
                                    }
                                    else if (EnableCheckVM == "2")
                                    {
                                        // Mode "2" shows a fresh DialogWindow 92 with the name
                                        // each time, without the loaded-window check used for mode
                                        // "1".
                                        LockScreen();
                                        DialogWindow d = new DialogWindow(92, true, "", botName, true);
                                        d.Owner = loginWin;
                                        d.Topmost = true;
                                        d.ShowDialog();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }));
                        }
                    }
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "login window is visible -> do nothing" });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It hands all its work to self's dispatcher
        /// because it shows windows, and it re-arms the timer there after each check.
        /// </summary>
        private static void DoCheckRemoteDesktop(object state)
        {
            try
            {
                self.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        // In a remote session, the screen is locked and App_LockScreen is
                        // published before the modal window opens, and App_UnlockScreen is
                        // published only after it closes, so subscribers see the lock for the
                        // whole dialog.
                        if (CheckRemoteDesktop())
                        {
                            if (remoteVirtualAuthWindow1 == null || !remoteVirtualAuthWindow1.IsLoaded)
                            {
                                LockScreen();

                                object o = null;
                                memberAPI.TopicPublish("App_LockScreen", 0, "", ref o);
                                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "send Topic App_LockScreen" });

                                if (remoteVirtualAuthWindow1 == null)
                                {
                                    remoteVirtualAuthWindow1 = new RemoteVirtualAuthWindow(1, "");
                                }
                                remoteVirtualAuthWindow1.Topmost = true;
                                remoteVirtualAuthWindow1.ShowDialog();
                                // Clearing the field after the dialog closes means the next
                                // detected session creates a new window.
                                remoteVirtualAuthWindow1 = null;
                                UnlockScreen();

                                o = null;
                                memberAPI.TopicPublish("App_UnlockScreen", 0, "", ref o);
                                Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "send Topic App_UnlockScreen" });
                            }
                        }


                        // The next check waits CheckRemoteDesktopTime milliseconds, default
                        // 3600000 (one hour), and a non-numeric setting falls back to that
                        // default. Because the period is 0, the timer stays one-shot, and this
                        // re-arm is what makes the check repeat.
                        int time = 3600000;
                        if (!Int32.TryParse(I4Framework.Func.GetAppGlobalPermanentData("CheckRemoteDesktopTime", "3600000"), out time))
                        {
                            time = 3600000;
                        }
                        IsRemoteDesktopTimer.Change(time, 0);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Reads SystemInformation.TerminalServerSession, which is true inside a Remote Desktop
        /// session. Any exception is swallowed and reported as false, and the result is logged
        /// either way.
        /// </summary>
        private static bool CheckRemoteDesktop()
        {
            bool isRemoteDesktop = false;
            try
            {
                isRemoteDesktop = System.Windows.Forms.SystemInformation.TerminalServerSession;
            }
            catch (Exception) { }
            Func.SystemLogger(Define.LogStatus.STATUS, Application.Current, new string[] { "CheckRemoteDesktop isRemoteDesktop=" + isRemoteDesktop.ToString() });
            return isRemoteDesktop;
        }

        /// <summary>
        /// Toggles the session. When islogined is false it calls ConnectTCore. When true it hides
        /// secondary windows, optionally confirms with the user, stops the Apps and TCore processes
        /// and resets state through AfterTCoreDisconnected. msgCode is forwarded only on the path
        /// without a warning message.
        /// </summary>
        public void TCLogInOut(bool showWarningMessage = true, int msgCode = -1)
        {
            try
            {
                // Without a member API there is nothing to connect or disconnect, so the call
                // returns.
                if (memberAPI == null)
                {
                    return;
                }

                Func.SystemLogger(Define.LogStatus.STATUS, this, new string[] { "[TCLogInOut] islogined=" + islogined });

                if (islogined)
                {
                    try
                    {
                        // Every window except the main one is hidden first, including dialogs; an
                        // error while iterating is ignored so logout continues.
                        foreach (Window w in Application.Current.Windows)
                        {
                            if (w != Application.Current.MainWindow)
                            {
                                w.Hide();
                            }
                        }
                    }
                    catch (Exception) { }


                    // For the TW edition, a separate thread publishes command 7 and saves the
                    // "Default" layout one second later. It runs alongside the process shutdown
                    // below, and its errors are ignored.
                    if (Common.version_type == Common.VersionType.TW && page9 != null)
                    {
                        new Thread(() =>
                        {
                            try
                            {
                                object o = "";
                                memberAPI.TopicPublish("AppManager_Command", 7, "", ref o);
                                Func.SystemLogger(Define.LogStatus.STATUS, this, new string[] { "[CloseSystem] AppManager_Command " + 7 });
                                Thread.Sleep(1000);
                                page9.SaveLayout("Default", false);
                            }
                            catch (Exception) { }
                        }).Start();
                    }


                    // Confirmation DialogWindow 3 is owned by the main window only when that
                    // window is loaded and DoNotShowMainWindow is not "1". If reading the main
                    // window throws, the dialog is centred, shown in the taskbar and given a title
                    // built from resources, so it can still be found.
                    if (showWarningMessage)
                    {
                        DialogWindow d = new DialogWindow(3, true, "", "", true);
                        try
                        {
                            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                            {
                                d.Owner = Application.Current.MainWindow;
                            }

                            if (MainWindowPostfix == "4")
                            {
                                d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception)
                        {
                            d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            d.ShowInTaskbar = true;
                            d.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                        }

                        d.ShowDialog();

                        // Only an explicit true result continues; false, or closing without a
                        // result, leaves the session logged in.
                        if (d.DialogResult.HasValue)
                        {
                            if (d.DialogResult.Value)
                            {
                                // A true CheckMCRunning result cancels the logout.
                                if (CheckMCRunning())
                                {
                                    return;
                                }

                                // CheckAliveOrderFromTCore returns false only when the user
                                // declines the warning.
                                if (CheckAliveOrderFromTCore())
                                {
                                    isFirstLoadDefaultAppLayout = true;

                                    // DialogWindow 32 is shown modeless so it stays on screen
                                    // while the blocking KillProcess calls run, and it is closed
                                    // afterwards; with UseLocalLogin "1" it is never shown or
                                    // closed.
                                    DialogWindow d2 = new DialogWindow(32, false, "", "", true);
                                    try
                                    {
                                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                        {
                                            d2.Owner = Application.Current.MainWindow;
                                        }

                                        if (MainWindowPostfix == "4")
                                        {
                                            d2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        d2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }

                                    if (Common.UseLocalLogin != "1")
                                    {
                                        d2.Show();
                                        d2.Activate();
                                    }

                                    // Apps are stopped before TCore, and TCore is stopped with
                                    // isForce true.
                                    KillProcess("Apps", false, true);

                                    bool isForce = true;

                                    KillProcess("TCore", isForce, true);
                                    if (Common.UseLocalLogin != "1")
                                    {
                                        d2.Close();
                                    }

                                    // Called without msgCode, so the confirmed path uses the
                                    // default -1.
                                    AfterTCoreDisconnected();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same shutdown sequence with no confirmation, used when
                        // showWarningMessage is false; here msgCode is passed on.
                        isFirstLoadDefaultAppLayout = true;

                        DialogWindow d2 = new DialogWindow(32, false, "", "", true);
                        try
                        {
                            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                            {
                                d2.Owner = Application.Current.MainWindow;
                            }

                            if (MainWindowPostfix == "4")
                            {
                                d2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception)
                        {
                            d2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }

                        if (Common.UseLocalLogin != "1")
                        {
                            d2.Show();
                            d2.Activate();
                        }

                        KillProcess("Apps", false, true);

                        bool isForce = true;

                        KillProcess("TCore", isForce, true);
                        if (Common.UseLocalLogin != "1")
                        {
                            d2.Close();
                        }

                        AfterTCoreDisconnected(msgCode);
                    }
                }
                else
                {
                    // Not logged in, so a new connection is started with the manager shown.
                    ConnectTCore(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Blocks the calling thread, polling once per second, until every running process whose
        /// executable path matches the TCore path registered for TCSystemName has exited. A missing
        /// registry key makes it return at once.
        /// </summary>
        public static void WaitTCoreExit()
        {
            try
            {
                List<Process> TCP = new List<Process>();
                Process[] allPro = Process.GetProcesses();

                // Adds the _SIM suffix once for a SIM session, as ConnectTCore does, so the
                // registry lookup uses the same name.
                if (Common.SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName += "_SIM";
                }

                // Registry.GetValue returns null when the key does not exist, which ends the
                // method. If only the TCore value is missing, the "" default matches no process
                // and nothing is waited for.
                object o = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + MainContent.TCSystemName, "TCore", "");
                if (o == null)
                {
                    return;
                }

                string TCorePath = o.ToString();
                foreach (Process p in allPro)
                {
                    try
                    {
                        // Reading MainModule throws for processes this one cannot inspect, and
                        // those are skipped. The path comparison is exact and case-sensitive.
                        if (p.MainModule.FileName == TCorePath)
                        {
                            TCP.Add(p);
                        }
                    }
                    catch (Exception) { }
                }

                foreach (Process p in TCP)
                {
                    // Refresh updates the cached process state. There is no timeout, so a matched
                    // process that never exits keeps this loop running.
                    do
                    {
                        p.Refresh();
                        Thread.Sleep(1000);
                    } while (!p.HasExited);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Warns when m_MarketingCount is positive and returns false only if the user explicitly
        /// declines. A zero count, a dialog closed without a result, or an exception all return
        /// true and let logout proceed.
        /// </summary>
        static bool CheckAliveOrderFromTCore()
        {
            try
            {
                if (m_MarketingCount > 0)
                {
                    DialogWindow d2 = new DialogWindow(16, true, "", "", true);
                    try
                    {
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            d2.Owner = Prop.MainWindow;
                        }

                        if (MainWindowPostfix == "4")
                        {
                            d2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        d2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        d2.ShowInTaskbar = true;
                        d2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                    }
                    // The [count] placeholder in the dialog text is replaced with the number; with
                    // m_MarketingCount 2, the text shows 2 in its place.
                    d2.text3.Text = d2.text3.Text.Replace("[count]", "" + m_MarketingCount);
                    d2.ShowDialog();

                    if (d2.DialogResult.HasValue)
                    {
                        if (d2.DialogResult.Value == false)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return true;
            }
        }

        /// <summary>
        /// Sends a lock timeout to the member API through DoSomething with code 33. It sends the
        /// LockMinute value when LockEnable is "1" and a password is set, and 0 when locking is not
        /// enabled. With locking enabled but no password, nothing is sent.
        /// </summary>
        public void DoLock()
        {
            try
            {
                string lock_min = ";";
                if (Func.GetAppPermanentData("LockEnable", "") == "1")
                {
                    // LockMinute defaults to "10". Int32.Parse throws on a non-numeric value, and
                    // the catch logs it without calling the API.
                    lock_min = Func.GetAppPermanentData("LockMinute", "10");

                    if (Func.GetAppPermanentData("LockPassword", "") != "")
                    {
                        object o = null;
                        memberAPI.DoSomething(33, Int32.Parse(lock_min), "", ref o);
                        Func.SystemLogger(Define.LogStatus.STATUS, this, new string[] { "Do App Lock min=" + lock_min });
                    }
                }
                else
                {
                    object o = null;
                    memberAPI.DoSomething(33, 0, "", ref o);
                    Func.SystemLogger(Define.LogStatus.STATUS, this, new string[] { "Do App Lock min=" + 0 });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Resets session state after TCore is stopped. Field resets run on the calling thread, and
        /// UI work is queued through several BeginInvoke calls at Normal priority, which the
        /// dispatcher runs in the order queued: clear messages, update login-id labels, reset
        /// menus, windows and pages, then re-enable the login menu item.
        /// </summary>
        private void AfterTCoreDisconnected(int msgCode = -1)
        {
            try
            {
                // Login and trade identifiers are cleared first, so the labels updated below show
                // the empty login_id.
                memberAPI_connected = false;
                login_id = "";
                run_as_appid = "";

                if (list_broker_list != null)
                {
                    list_broker_list.Clear();
                }

                IsVisible = "";

                tradecc = -1;
                tradecc_s = -1;
                tradecc_f = -1;
                tradecc_o = -1;

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        messageBoxContainer.msg_stackPanel.Children.Clear();

                        if (announceWin != null)
                        {
                            announceWin.ClearMessage();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));


                if (MainWindowPostfix == "4")
                {
                    // Runs only for MainWindowPostfix "4", and updates each control only when its
                    // static instance exists.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                      {
                          try
                          {
                              if (StatusBar.self != null)
                              {
                                  StatusBar.self.ChangeLoginID(login_id);
                              }
                              if (FloatingModeUserControl.self != null)
                              {
                                  FloatingModeUserControl.self.ChangeLoginID(login_id);
                              }
                          }
                          catch (Exception ex)
                          {
                              Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                          }
                      }
               ));
                }

                // Called directly on the current thread, before any of the queued UI work runs.
                Setting.DisableNoSystemSuspend();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // The login item is disabled here and re-enabled by the last queued block,
                        // so it stays unusable while this block resets the UI.
                        loginMenuItem.Enabled = false;
                        loginMenuItem.Text = Func.GetResource("APPM.k807", null).ToString();

                        foreach (var menuItem in m_notifyIcon.ContextMenuStrip.Items)
                        {
                            System.Windows.Forms.ToolStripMenuItem mi = menuItem as System.Windows.Forms.ToolStripMenuItem;
                            if (mi != null)
                            {
                                if (mi.Tag != null)
                                {
                                    // Tray menu items tagged "1" to "5" are disabled; untagged
                                    // items and items with other tags keep their state.
                                    if (mi.Tag.ToString() == "1" || mi.Tag.ToString() == "2" || mi.Tag.ToString() == "3" || mi.Tag.ToString() == "4" || mi.Tag.ToString() == "5")
                                    {
                                        mi.Enabled = false;
                                    }
                                }
                            }
                        }


                        // With windowSate -3 the main window is left as it is. Otherwise it is
                        // hidden and, when islogined is still true, shown again through
                        // ShowMainWindow with msgCode.
                        if (windowSate != -3)
                        {
                            Prop.MainWindow.Hide();
                            if (islogined)
                            {
                                ShowMainWindow(true, msgCode: msgCode);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }

                    try
                    {
                        // ShowApps "1" switches to page 1 unless MainWindowPostfix is "4", in
                        // which case the page does not change; any other ShowApps value switches
                        // to page 3.
                        if (ShowApps == "1")
                        {
                            if (MainWindowPostfix != "4")
                            {
                                ShowPage(1);
                            }
                        }
                        else
                        {
                            ShowPage(3);
                        }

                        // A live TradeAccount clears its own data. Without an instance, the static
                        // collections are cleared directly, so a later instance starts empty.
                        if (TradeAccount.self != null)
                        {
                            TradeAccount.self.ClearData();
                        }
                        else
                        {
                            TradeAccount.dict_broker_name.Clear();
                            TradeAccount.dict_broker_canChangePwd.Clear();
                            TradeAccount.dict_account.Clear();
                            TradeAccount.hash_trade_account.Clear();
                            TradeAccount.hash_trade_account2.Clear();
                            TradeAccount.hash_trade_group_default.Clear();
                            TradeAccount.hash_trade_group.Clear();
                            TradeAccount.dict_subBrokerAcc_status.Clear();
                            TradeAccount.dict_brokerAcc_subAcc.Clear();
                            TradeAccount.dict_account_inventorID.Clear();
                            TradeAccount.dict_mainBrokerAcc_status.Clear();
                            TradeAccount.dict_brokerGroupAcc_status.Clear();
                        }

                        // Connection data and the page lists are cleared, and each secondary
                        // window that exists is then hidden rather than closed, so the same
                        // instance can be shown again after the next login.
                        ConnectionWindow.connDatas.Clear();
                        ConnectionWindow.connDatas_login.Clear();
                        page3.stackPanel1.Children.Clear();
                        page3.stackPanel2.Children.Clear();
                        page4.stackPanel1.Children.Clear();

                        if (appStoreWin != null)
                        {
                            appStoreWin.Hide();
                        }

                        if (connWin != null)
                        {
                            connWin.Hide();
                        }

                        if (helpWin != null)
                        {
                            helpWin.Hide();
                        }

                        if (announceWin != null)
                        {
                            announceWin.Hide();
                        }

                        if (quoteWin != null)
                        {
                            quoteWin.Hide();
                        }

                        if (priceWin != null)
                        {
                            priceWin.Hide();
                        }

                        // riskWin is hidden only for the TW edition.
                        if (Common.version_type == Common.VersionType.TW && riskWin != null)
                        {
                            riskWin.Hide();
                        }

                        if (mcgoWin != null)
                        {
                            mcgoWin.Hide();
                        }


                        if (allSettingWin != null)
                        {
                            allSettingWin.Hide();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
          ));

                // Queued last at the same priority, so it runs after the reset block above and
                // makes login available again.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        loginMenuItem.Enabled = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
                ));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
