/*
 * Handles several jobs for the main content control: it shows pending updates through the tray
 * icon and taskbar overlay, copies and extracts app files, launches installed apps when framework
 * messages arrive, and opens the trade-account flow. OnFrameworkMessageEx routes each message by
 * its Group string. Launch requests go to ExecRunAsApp, which finds the app folder under appPath,
 * reads AppInfo.xml and hands the result to ExecuteApp; a bad or missing app sends it to
 * ReDownloadErrorApp instead. For the tray, ChangeSystemTrayIcon either sets a static update icon
 * or starts the blink timer through SetSystemTrayTimer, and the timer's callback SystemTrayBlink
 * cycles through list_icon. UnZip and its stderr handler communicate through the static
 * error_flag, which UnZip resets at the start of each call.
 */
namespace APPManager
{
    using APPManager.SystemManager;
    using I4Framework;
    using static I4Framework.Define;
    using Microsoft.Win32;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shell;
    using Icon = System.Drawing.Icon;

    public partial class MainContent : UserControl, IComponentConnector
    {
        /// <summary>
        /// Disposes GC_Timer and clears the field before forcing a full collection. Because the
        /// method has the TimerCallback signature, a timer that targets it fires once and then
        /// stops.
        /// </summary>
        public void DoGC(object state)
        {
            this.GC_Timer.Dispose();
            this.GC_Timer = null;
            GC.Collect();
        }

        /// <summary>
        /// With update true, shows that an update exists. With update false, shows the normal logo
        /// when both update tables are empty and otherwise keeps an update icon. The work is queued
        /// to the UI thread with BeginInvoke, so the caller returns before the icon changes.
        /// </summary>
        public void ChangeSystemTrayIcon(bool update)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[ChangeSystemTrayIcon] update=" + update.ToString() });
            // Queues the work to the dispatcher asynchronously. Any exception inside is caught and
            // logged by the inner try rather than reaching the caller.
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    if (update)
                    {
                        // Applies only when no AppListURL is stored, the version type matches, and
                        // the system name has neither excluded prefix. In that case the static
                        // update icon is used if its file exists, and blinking is the fallback.
                        if ((string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && (Common.version_type == Common.VersionType.EvviViaOEM)) && (!TCSystemName.StartsWith("AlgoMaster") && !TCSystemName.StartsWith("AlgoM2")))
                        {
                            if (System.IO.File.Exists(Prop.AppDictionariesAPath + @"Images\AppLogoUpdate.ico"))
                            {
                                if (m_notifyIcon != null)
                                {
                                    m_notifyIcon.Icon = new Icon(Prop.AppDictionariesAPath + @"Images\AppLogoUpdate.ico");
                                }
                            }
                            else
                            {
                                // The static update icon file is missing, so the animated frames
                                // drawn by SystemTrayBlink are used instead.
                                this.SetSystemTrayTimer(0, 150);
                            }
                        }
                        else if ((NewAppManager == "2") || (MainWindowPostfix == "4"))
                        {
                            // In the layout chosen by NewAppManager "2" or MainWindowPostfix "4",
                            // an update always starts the 150 ms blink timer rather than setting a
                            // static icon.
                            this.SetSystemTrayTimer(0, 150);
                        }
                        else if (System.IO.File.Exists(Prop.AppDictionariesAPath + @"Images\AppLogoUpdate.ico") && (m_notifyIcon != null))
                        {
                            // The default case sets a static icon only, and only when the file
                            // exists and the notify icon has been created. Otherwise the tray icon
                            // is left unchanged.
                            m_notifyIcon.Icon = new Icon(Prop.AppDictionariesAPath + @"Images\AppLogoUpdate.ico");
                        }
                    }
                    else if ((this.hash_update_app.Count == 0) && (this.hash_update_system.Count == 0))
                    {
                        // No app or system updates are pending. The blink timer is stopped first
                        // so that its later ticks do not swap an update frame back over the normal
                        // logo set below.
                        if (this.sysTrayTimer != null)
                        {
                            this.sysTrayTimer.Dispose();
                            this.sysTrayTimer = null;
                        }
                        if (m_notifyIcon != null)
                        {
                            // The file is not checked here. If AppLogo.ico is missing, the Icon
                            // constructor throws, the catch logs it, and the count refresh below
                            // is skipped.
                            m_notifyIcon.Icon = new Icon(Prop.AppDictionariesAPath + @"Images\AppLogo.ico");
                        }
                    }
                    else if ((Common.version_type == Common.VersionType.EvviViaOEM) && (!TCSystemName.StartsWith("AlgoMaster") && !TCSystemName.StartsWith("AlgoM2")))
                    {
                        // Some updates are still pending. This repeats the update branch's icon
                        // choice, except that AppListURL is not consulted.
                        if (System.IO.File.Exists(Prop.AppDictionariesAPath + @"Images\AppLogoUpdate.ico"))
                        {
                            if (m_notifyIcon != null)
                            {
                                m_notifyIcon.Icon = new Icon(Prop.AppDictionariesAPath + @"Images\AppLogoUpdate.ico");
                            }
                        }
                        else
                        {
                            this.SetSystemTrayTimer(0, 150);
                        }
                    }
                    else if ((NewAppManager == "2") || (MainWindowPostfix == "4"))
                    {
                        this.SetSystemTrayTimer(0, 150);
                    }
                    else if (System.IO.File.Exists(Prop.AppDictionariesAPath + @"Images\AppLogoUpdate.ico") && (m_notifyIcon != null))
                    {
                        m_notifyIcon.Icon = new Icon(Prop.AppDictionariesAPath + @"Images\AppLogoUpdate.ico");
                    }
                    // Runs after every branch that does not throw. It reports only the app-update
                    // count, not system updates, under the "RefreshUpdateCount" key.
                    Func.SendMessage(this, MessageType.SCRIPT_CALLBACK_MESSAGEBOX, this.hash_update_app.Count, "RefreshUpdateCount");
                }
                catch (Exception exception)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                }
            }));
        }

        /// <summary>
        /// Returns 1 only if every file in the tree copied; otherwise it returns 0 but keeps
        /// copying the rest. For example, with three files of which one is locked, two are copied
        /// and the result is 0. The destination is created when absent, and existing files are
        /// overwritten.
        /// </summary>
        public static int CopyTo(DirectoryInfo source, string destDirectory, bool recursive)
        {
            int result = 1;
            try
            {
                DirectoryInfo destFolder = new DirectoryInfo(destDirectory);
                if (!destFolder.Exists)
                {
                    destFolder.Create();
                }
                // Copies only the files directly in source. Subfolders are handled below, and only
                // when recursive is true.
                foreach (FileInfo file in source.GetFiles())
                {
                    try
                    {
                        // The overwrite flag is true, so a file already present at the destination
                        // is replaced rather than causing a failure.
                        file.CopyTo(destFolder.FullName + @"\" + file.Name, true);
                    }
                    catch (Exception exception)
                    {
                        result = 0;
                        Func.SystemLogger(LogStatus.ERROR, null, new string[] { "檔案複製失敗 " + destFolder.FullName + @"\" + file.Name });
                        Func.SystemLogger(LogStatus.ERROR, null, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                    }
                }
                if (recursive)
                {
                    foreach (DirectoryInfo subFolder in source.GetDirectories())
                    {
                        try
                        {
                            // The child folder keeps its name under the destination. A 0 from any
                            // subtree sticks, because result is never set back to 1.
                            int subResult = CopyTo(subFolder, destFolder.FullName + @"\" + subFolder.Name, recursive);
                            if (subResult == 0)
                            {
                                result = subResult;
                            }
                        }
                        catch (Exception)
                        {
                            // The recursive call catches its own errors, so this is reached only
                            // by exceptions raised outside its try. They are recorded as a failure
                            // without being logged.
                            result = 0;
                        }
                    }
                }
            }
            catch (Exception exception2)
            {
                // Reached when the destination cannot be created or the source cannot be listed.
                // Files copied before the error stay in place.
                result = 0;
                Func.SystemLogger(LogStatus.ERROR, null, new string[] { exception2.Message + Environment.NewLine + exception2.StackTrace });
            }
            return result;
        }

        /// <summary>
        /// Extracts the archive by running 7z.exe from the 7z folder under AppRootPath and blocks
        /// until it exits. Returns false for an empty path, a missing 7z.exe, any exception, or any
        /// non-blank line on 7-Zip's stderr; otherwise returns true.
        /// </summary>
        public static bool UnZip(string zipFilePath, string destinationPath, Encoding encoding)
        {
            // Cleared before 7-Zip starts so that an error flag left by an earlier call does not
            // fail this one. process7z_ErrorDataReceived sets it to 1.
            error_flag = 0;
            if (zipFilePath != string.Empty)
            {
                try
                {
                    string outFolder = destinationPath;
                    if (!Directory.Exists(outFolder))
                    {
                        // Creates the output folder, including any missing parent folders, before
                        // extraction.
                        Directory.CreateDirectory(outFolder);
                    }

                    {
                        string outputDir = outFolder;
                        string inputFilePath = zipFilePath;
                        string zipExe = I4Framework.Prop.AppRootPath + @"7z\7z.exe";
                        if (System.IO.File.Exists(zipExe))
                        {
                            System.Diagnostics.Process process7z = new System.Diagnostics.Process();
                            process7z.StartInfo.FileName = zipExe;
                            // Uses 7-Zip command-line switches: x extracts with full paths, -o
                            // gives the output folder (written with no space), -y answers yes to
                            // every prompt including overwrites, and -bsp1 sends progress to
                            // stdout. Both paths are quoted, so spaces in them are allowed.
                            process7z.StartInfo.Arguments = "x \"" + inputFilePath + "\" -o\"" + outputDir + "\" -y -bsp1";
                            process7z.StartInfo.UseShellExecute = false;
                            // Both streams are redirected and read asynchronously. Stdout has no
                            // handler, so its lines are simply drained and discarded, which keeps
                            // 7-Zip from blocking on a full pipe.
                            process7z.StartInfo.RedirectStandardOutput = true;
                            process7z.StartInfo.RedirectStandardError = true;
                            process7z.StartInfo.CreateNoWindow = true;
                            process7z.ErrorDataReceived += new DataReceivedEventHandler(process7z_ErrorDataReceived);

                            process7z.Start();
                            process7z.BeginErrorReadLine();
                            process7z.BeginOutputReadLine();
                            // After asynchronous reads, the parameterless WaitForExit also waits
                            // for the redirected streams to reach end of file. This means every
                            // stderr line has been handled before error_flag is checked.
                            process7z.WaitForExit();
                        }
                        else
                        {
                            // This failure is logged at DEBUG level, not ERROR.
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, Application.Current, new string[] { "解壓縮失敗 7z.exe 不存在" });
                            return false;
                        }
                    }

                    // The 7-Zip exit code is not read. Only text on stderr decides failure.
                    if (error_flag == 1)
                        return false;

                    return true;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Called once per stderr line on a thread-pool thread. A null e.Data marks the end of the
        /// stream, and whitespace-only lines do not count as errors.
        /// </summary>
        private static void process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                Trace.WriteLine("[process7z_ErrorDataReceived] " + e.Data);
                if (e.Data != null && e.Data.Trim().Length > 0)
                    error_flag = 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Deletes every file directly in path (subfolders are not searched) whose name contains
        /// filename, ignoring case. The extension is not checked: "app" matches both "MyApp.zip"
        /// and "APP_old.txt". An empty filename matches every file.
        /// </summary>
        public void DeleteZipFile(string path, string filename)
        {
            string[] files = Directory.GetFiles(path);

            foreach (var file in files)
            {
                if (Path.GetFileName(file).ToUpper().Contains(filename.ToUpper()))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Dispatches on Group.ToString(). A null Group or an MsgData of the wrong type throws, and
        /// the outer catch logs it, so no message ever propagates an exception to the sender.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Checked before the switch. It only reveals the settings menu item and ends
                // handling.
                if (Group.ToString() == "ShowTCoreGreeksSetting")
                {
                    if (this.menuItem_tcore_greeks_setting != null)
                    {
                        this.menuItem_tcore_greeks_setting.Visibility = System.Windows.Visibility.Visible;
                    }
                    return;
                }
                switch (Group.ToString())
                {
                    case "I4_ShowAppStore":
                        // Passes the group name and the message text to the store handler.
                        UpdateApp_ShowAppStore(Group.ToString(), MsgData.ToString());
                        break;
                    case "I4_ExecApp":
                        App_ExecAppFirstTime(Group.ToString(), MsgData.ToString());
                        break;
                    case "UpdateAppCountText":
                        {
                            // The overlay number is app updates plus system updates. A total of 0
                            // makes SetOverLayIcon clear the overlay.
                            this.SetOverLayIcon((this.hash_update_app.Count + this.hash_update_system.Count).ToString());
                            break;
                        }

                    case "TCWebSocket_SystemTrayMessage":
                        {
                            // Expects a List<string> with at least two entries, which are passed
                            // as the two message arguments. Any other type is ignored; a shorter
                            // list throws and is logged.
                            var arg = MsgData as List<string>;
                            if (arg != null)
                                ShowSystemTrayMessage(arg[0], arg[1]);
                            break;
                        }

                    case "TCWebSocket_ExecApp":
                        {
                            string appId;
                            // MsgData's text is used as the app id, with the default exec
                            // parameter and owner setting.
                            appId = MsgData.ToString();
                            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[ExecRunAsApp] 4" });
                            this.ExecRunAsApp(appId);
                            break;
                        }


                    case "I4_APP_RUN":
                        {
                            // MsgData must be a string[] whose first element is the command. Any
                            // other type makes the cast throw, and the catch logs it.
                            string[] args = (string[])MsgData;
                            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "MsgData=" + string.Join(" ", args) });

                            if (args[0] == "ShowMainWindow")
                            {
                                ShowMainWindow();

                                // An optional second argument selects a page. For example,
                                // ["ShowMainWindow","2"] shows page 2, while a non-numeric value
                                // or one below 1 only shows the window.
                                if (args.Count() > 1)
                                {
                                    int act = -1;
                                    if (Int32.TryParse(args[1], out act))
                                    {
                                        if (act >= 1)
                                            ShowPage(act);
                                    }
                                }
                            }
                            else if (args[0] == "run")
                            {
                                // A comma means more than one app id. The whole request is logged
                                // and dropped.
                                if (args[1].Contains(","))
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "run 參數錯誤!! " + args[1] });
                                    return;
                                }

                                string inputAppId = args[1];
                                // Records the id before the branches below. It is cleared again
                                // only on the path that actually launches the app.
                                appid_shortcut = inputAppId;
                                if (inputAppId == "SystemManager")
                                {
                                    // "SystemManager" is not launched as an app. A third argument
                                    // of "Logout" or "CloseSystem" selects the action, and any
                                    // other or missing third argument does nothing.
                                    if (args.Length > 2 && args[2] == "Logout")
                                    {
                                        TCLogInOut(true);
                                    }
                                    else if (args.Length > 2 && args[2] == "CloseSystem")
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "CloseSystem from OnFrameworkMessageEx run SystemManager CloseSystem" });
                                        CloseSystem(false, true, true);
                                    }
                                }
                                else
                                {
                                    // Stays true unless the launch below runs in this call, which
                                    // resets it.
                                    runAppFromShortcut = true;

                                    // Unless the third argument is "First", a connection to TCore
                                    // is attempted when nobody is logged in. login_id is checked
                                    // again below, so the app launches in this call only if it is
                                    // already set by then.
                                    if ((args.Count() > 2 && args[2] == "First") != true)
                                    {
                                        if (login_id == "")
                                            ConnectTCore();
                                    }

                                    // Nothing is launched while login_id is empty or windowSate is
                                    // -3.
                                    if (login_id != "" && windowSate != -3)
                                    {
                                        // 未登入完成
                                        if (!SYSTEM_STATUS_LOGINOK)
                                        {
                                            // Stored in hash_ranas_app keyed by the id itself, so
                                            // repeated requests for the same app collapse to one
                                            // entry.
                                            hash_ranas_app[inputAppId] = inputAppId;
                                        }
                                        else
                                        {
                                            if (args.Count() > 2 && args[2] == "First")
                                            {
                                                // A "First" launch hides the main window before
                                                // starting the app.
                                                Application.Current.MainWindow.Hide();
                                            }

                                            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[ExecRunAsApp] 5" });
                                            this.ExecRunAsApp(inputAppId);
                                            runAppFromShortcut = false;
                                            appid_shortcut = "";
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sets run_as_appid before any check, so it is updated even when the launch is abandoned.
        /// Nothing runs without a login. A missing or unreadable AppInfo.xml, or any exception,
        /// leads to ReDownloadErrorApp instead of a launch.
        /// </summary>
        public void ExecRunAsApp(string appId, string exec_param = "", bool setOwner = true)
        {
            // 這只執行單一 App
            try
            {
                run_as_appid = appId;
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "設定 run_as_appid 變數 " + run_as_appid });

                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[ExecRunAsApp] appId=" + appId + " exec_param=" + exec_param + " setOwner=" + setOwner.ToString() });

                if (login_id == "")
                    return;

                // The app folder is appPath plus the id. An id such as "..\\x" resolves outside
                // appPath, and the check below rejects it before any file access.
                string procDirUpdateApp = MainContent.appPath + appId + "\\";
                if (!IsInsideFolder(MainContent.appPath, procDirUpdateApp))
                {
                    Func.SystemLogger(LogStatus.ERROR, this, new string[] { "[ExecRunAsApp] invalid appId=" + appId });
                    return;
                }
                // AppInfo.xml must exist even for Master2, although its contents are not read for
                // that id.
                if (!System.IO.File.Exists(procDirUpdateApp + "AppInfo.xml"))
                {

                    ReDownloadErrorApp(appId);

                    return;
                }

                string execPath = "";
                string appName = "";
                string cate = "";
                string force = "";

                // Master2 uses a fixed executable path and fixed values: category "8" and force
                // "0".
                if (appId == "Master2")
                {
                    execPath = procDirUpdateApp + @"Debug\I4Framework.exe";
                    appName = "Master2";
                    cate = "8";
                    force = "0";

                }
                else
                {

                    I4Framework.Serializable.Property<string, string> appinfo = Download.AppInfo.GetAppInfoMap(procDirUpdateApp + "AppInfo.xml", this, true);
                    if (appinfo == null)
                    {
                        ReDownloadErrorApp(appId);
                        return;
                    }
                    // Builds the path as app folder + APPDIR + "\" + APPEXE. For example, id "Foo"
                    // with APPDIR "bin" and APPEXE "Foo.exe" gives appPath + "Foo\bin\Foo.exe". A
                    // name in dict_appName overrides APPNAME.
                    execPath = procDirUpdateApp + appinfo["APPDIR"] + "\\" + appinfo["APPEXE"];
                    appName = appinfo["APPNAME"];
                    if (dict_appName.ContainsKey(appId))
                    {
                        appName = dict_appName[appId];
                    }

                    // Optional keys: CATE defaults to empty and FORCE defaults to "0".
                    cate = appinfo.ContainsKey("CATE") ? appinfo["CATE"] : "";
                    force = appinfo.ContainsKey("FORCE") ? appinfo["FORCE"] : "0";
                }




                // DEBUG
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[ExecRunAsApp] ExecuteApp " + appId });
                // exec_param and setOwner are forwarded unchanged; the remaining arguments are
                // fixed for this launch path.
                this.ExecuteApp(execPath, appId, cate, "", appName, false, force, true, null, null, "", exec_param, setOwner);
            }
            catch (Exception ex)
            {

                Func.SystemLogger(LogStatus.ERROR, this, new string[] { "[ExecRunAsApp] " + ex.Message + Environment.NewLine + ex.StackTrace });
                // Any exception, including one thrown by ExecuteApp, is treated as a broken
                // install and triggers a redownload.
                ReDownloadErrorApp(appId);
            }
        }

        /// <summary>
        /// Both paths are made absolute with GetFullPath, which resolves ".." and relative parts
        /// against the current directory. Both then get a trailing separator, so a root of C:\A\
        /// does not match C:\AB\x. The comparison ignores case, the root itself counts as inside,
        /// and a malformed path returns false.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    full += Path.DirectorySeparatorChar;
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds processes whose executable lies under AppRootPath + "AppFiles". Each path is
        /// written to OpenAppList.txt, then the process is killed and waited for, one at a time.
        /// The main window border is collapsed only if at least one process was killed.
        /// </summary>
        public static void KillAndSaveAllRunningApps()
        {
            List<Process> procAppRuning = new List<Process>();
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    // MainModule throws for processes whose modules cannot be read. Those
                    // processes are skipped silently. The prefix test is case-sensitive.
                    if (process.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles"))
                        procAppRuning.Add(process);
                }
                catch (Exception)
                {
                }
            }
            // Overwrites OpenAppList.txt on every call, so the file ends up empty when no app is
            // running.
            StreamWriter sw = new StreamWriter(Prop.AppUsersRootPath + "OpenAppList.txt");
            if (procAppRuning.Count > 0)
            {
                foreach (Process pr in procAppRuning)
                {
                    sw.WriteLine(pr.MainModule.FileName);
                    // Kill is followed by WaitForExit before the next process is handled, so the
                    // processes exit one at a time.
                    pr.Kill();
                    pr.WaitForExit();
                }
                GrayWindow(false);
            }
            sw.Close();
        }

        // Disable main window.
        public static void GrayWindow(bool enable)
        {
            // Shows or collapses the element named DisableWindowBorder on the main window. If no
            // element has that name, nothing changes. Calling this off the UI thread makes the WPF
            // access throw, and the catch logs it.
            try
            {
                Border border = Application.Current.MainWindow.FindName("DisableWindowBorder") as Border;
                if (border == null)
                {
                    return;
                }
                if (enable)
                {
                    border.Visibility = System.Windows.Visibility.Visible;
                    return;
                }
                border.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Fills the ReDirUrl template: [param1] becomes url, [param2] the login id
        /// (Common.loginData.Id when login_id is empty), [param3] pwd_md5, [param4] the verify
        /// hash, and [LOCALE] url_locale. For example, "[param1]&amp;id=[param2]" with url "abc"
        /// and login "u1" gives "abc&amp;id=u1". Values are not escaped, and an empty template
        /// gives "".
        /// </summary>
        public static string GetUrl(string url)
        {
            try
            {
                string redirUrl = Func.GetAppGlobalPermanentData("ReDirUrl", "", false);
                string loginId = (login_id == "") ? Common.loginData.Id : login_id;
                // The verify value is the MD5 of today's local date as yyyyMMdd + loginId +
                // pwd_md5 + url, so it changes each day.
                string verify = Common.CreateMD5Hash(DateTime.Today.ToString("yyyyMMdd") + loginId + Common.pwd_md5 + url);

                return redirUrl.Replace("[param1]", url).Replace("[param2]", loginId).Replace("[param3]", Common.pwd_md5).Replace("[param4]", verify).Replace("[LOCALE]", url_locale);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return "";
        }

        /// <summary>
        /// Applies only when NewAppManager is "1". Joins the appIds of the non-null items in list
        /// order, so items A, null, B store "A,B", and an empty list stores "".
        /// </summary>
        public static void SaveAppItemOrder()
        {
            try
            {
                if (MainContent.NewAppManager == "1")
                {
                    string val = "";
                    foreach (AppListItemBig item in list_appListItemBig)
                    {
                        if (item != null)
                        {
                            if (val.Length > 0)
                                val += ",";

                            val += item.appId;
                        }
                    }

                    Func.SetAppCommonProperty("AppItemOrder", val);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void CreateAPPMShortCut()
        {
            try
            {
                // The shortcut is made only when ShowApps (default "1") is "1" and the user is in
                // the Administrator role. An empty StartMenuName skips it.
                if (Func.GetAppGlobalPermanentData("ShowApps", "1", false) == "1" && Common.IsInRole_Administrator)
                {
                    string AppName = Func.GetAppGlobalPermanentData("StartMenuName", "", false);
                    if (AppName == "")
                        return;

                    string startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
                    // The shortcut goes in the all-users Start Menu Programs folder. For example,
                    // StartMenuName "Trader" with a culture postfix " (TW)" gives "...\Trader
                    // (TW).lnk".
                    string startMenulinkFile = startMenuPath + @"\" + AppName + Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false) + ".lnk";
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[CreateAPPMShortCut] startMenulinkFile=" + startMenulinkFile });
                        ShellLink shortcut = new ShellLink();
                        shortcut.Target = I4Framework.Prop.AppRootPath + AppManagerExeName;
                        // For the two executable names tested here, the shortcut points to
                        // Launcher.exe in the root folder instead, but only when that file exists.
                        if (shortcut.Target.Contains("MCTrader.exe"))
                            if (File.Exists(I4Framework.Prop.AppRootPath + "Launcher.exe"))
                                shortcut.Target = I4Framework.Prop.AppRootPath + "Launcher.exe";
                        if (shortcut.Target.Contains("JALRELOR.exe"))
                            if (File.Exists(I4Framework.Prop.AppRootPath + "Launcher.exe"))
                                shortcut.Target = I4Framework.Prop.AppRootPath + "Launcher.exe";
                        shortcut.WorkingDirectory = I4Framework.Prop.AppRootPath;
                        shortcut.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;

                        string icon = I4Framework.Prop.AppRootPath + @"UpdateAppManager\AppLogo.ico";

                        // The icon comes from the culture's Dictionaries\Images folder.
                        // Backslashes become forward slashes before the path is stored, and a
                        // missing file leaves the shortcut without an IconPath.
                        icon = I4Framework.Prop.AppRootPath + I4Framework.Prop.AppCulture + @"\Dictionaries\Images\AppLogo.ico";
                        if (File.Exists(icon))
                            shortcut.IconPath = icon.Replace('\\', '/');
                        shortcut.Save(startMenulinkFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, without the stack trace.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message });
            }
        }

        /// <summary>
        /// Draws the count text through the "OverlayIcon" template from the main window's resources
        /// onto a 16×16 bitmap and uses it as the taskbar overlay. An empty count or "0" removes
        /// the overlay, and nothing happens if the window has no taskbarItemInfo.
        /// </summary>
        private void SetOverLayIcon(string count)
        {
            try
            {
                TaskbarItemInfo tbi = Application.Current.MainWindow.FindName("taskbarItemInfo") as TaskbarItemInfo;

                if (tbi != null)
                {
                    if (count == "" || count == "0")
                    {
                        tbi.Overlay = null;
                        return;
                    }

                    int width = 16;
                    int height = 16;
                    // At 96 DPI one device-independent unit is one pixel, so the bitmap is exactly
                    // 16×16 pixels.
                    RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);

                    ContentControl cc = new ContentControl();
                    cc.ContentTemplate = (DataTemplate)Application.Current.MainWindow.Resources["OverlayIcon"];
                    cc.Content = count;
                    cc.Arrange(new Rect(0, 0, width, height)); //must call or it will not render
                    rtb.Render(cc);

                    tbi.Overlay = rtb;
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    Func.SystemLogger(LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        public void SetSystemTrayTimer(int dueTime = 0, int periodTime = 150)
        {
            // Only one blink timer is kept in sysTrayTimer. Later calls reschedule it instead of
            // creating another, and its callbacks run on thread-pool threads.
            if (sysTrayTimer == null)
            {
                sysTrayTimer = new System.Threading.Timer(SystemTrayBlink, null, dueTime, periodTime);
            }
            else
            {
                sysTrayTimer.Change(dueTime, periodTime);
            }
        }

        private void SystemTrayBlink(object state)
        {
            try
            {
                // Frames load lazily on the first tick: AppLogoUpdate0 to AppLogoUpdate5.ico, or
                // their debug_ versions when DebugMode.txt exists in the root. Missing files are
                // skipped, so fewer than six frames is possible. If none load, loading is retried
                // on every tick.
                if (list_icon.Count == 0)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        Icon icon = null;
                        string ico_file = Prop.AppDictionariesAPath + @"Images\AppLogoUpdate" + i + ".ico";
                        if (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                            ico_file = Prop.AppDictionariesAPath + @"Images\debug_AppLogoUpdate" + i + ".ico";

                        if (System.IO.File.Exists(ico_file))
                        {
                            icon = new Icon(ico_file);
                            list_icon.Add(icon);
                        }
                    }
                }
                // An index outside the loaded frames, including the case with none loaded, resets
                // to 0 without showing anything.
                if (sysTrayIconIndex >= 0 && sysTrayIconIndex <= this.list_icon.Count - 1)
                {
                    Icon icon2 = this.list_icon[sysTrayIconIndex];
                    if ((m_notifyIcon != null) && (icon2 != null))
                    {
                        m_notifyIcon.Icon = icon2;
                    }
                    if (sysTrayIconIndex < (this.list_icon.Count - 1))
                    {
                        // After frame 0 the next tick is pushed to 300 ms. With six frames, frame
                        // 0 holds about 300 ms, frames 1 to 5 hold 150 ms each, and then the cycle
                        // restarts. With a single frame the index stays 0 and the frame is set
                        // every 150 ms.
                        if ((sysTrayIconIndex == 0) && (this.sysTrayTimer != null))
                        {
                            this.sysTrayTimer.Change(300, 150);
                        }
                        sysTrayIconIndex++;
                    }
                    else
                    {
                        sysTrayIconIndex = 0;
                    }
                }
                else
                {
                    sysTrayIconIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        private void CheckFavoriteApps()
        {
            try
            {
                // Wait blocks the caller until the queued work has run on the UI thread. The first
                // pass removes favorites the current layout does not show; the second writes the
                // rest to favorite_apps.txt.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    // Loops over a copy, because FavoriteApps.Remove is called during the loop.
                    var tmpList = FavoriteApps.Cast<string>().ToList();
                    foreach (string appId in tmpList)
                    {
                        // True means the favorite is removed. It is cleared only when a matching
                        // item is found and visible. When NewAppManager matches no branch, every
                        // favorite is removed.
                        bool bid4 = true;

                        if (MainContent.NewAppManager == "1")
                        {
                            foreach (AppListItemSmall ai in AppManagement.self.stackPanel.Children)
                            {
                                if (ai.appId == appId)
                                {
                                    if (ai.Visibility == Visibility.Visible)
                                        bid4 = false;
                                    break;
                                }
                            }
                        }
                        else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                        {
                            // AppList3 is preferred when it exists. In the AppList fallback,
                            // finding the item is enough and visibility is not checked.
                            if (AppList3.self != null)
                            {
                                foreach (AppListItemBig2 ai in AppList3.self.wrapPanel.Children)
                                {
                                    if (ai.appId == appId)
                                    {
                                        if (ai.Visibility == Visibility.Visible)
                                            bid4 = false;
                                        break;
                                    }
                                }
                            }
                            else if (AppList.self != null)
                            {
                                foreach (var child in AppList.self.stackPanel1.Children)
                                {
                                    var ai = child as AppListItem;
                                    if (ai != null && ai.appId == appId)
                                    {
                                        bid4 = false;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (MainContent.NewAppManager == "0")
                        {
                            foreach (var child in AppList.self.stackPanel1.Children)
                            {
                                var ai = child as AppListItem;
                                if (ai != null && ai.appId == appId)
                                {
                                    if (ai.Visibility == Visibility.Visible)
                                        bid4 = false;
                                    break;
                                }
                            }
                        }
                        if (bid4)
                        {
                            FavoriteApps.Remove(appId);
                        }
                    }

                    // Overwrites the file. Exactly one line is written, even when no favorites
                    // remain.
                    StreamWriter sw = new StreamWriter(I4Framework.Prop.AppGlobalRootPath + "favorite_apps.txt");
                    string val = "";
                    foreach (string appId in FavoriteApps)
                    {
                        string appName = "";

                        if (MainContent.NewAppManager == "1")
                        {
                            foreach (AppListItemSmall ai in AppManagement.self.stackPanel.Children)
                            {
                                if (ai.appId == appId)
                                {
                                    appName = ai.appName;
                                    break;
                                }
                            }
                        }
                        else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                        {
                            // Under the same conditions as ChangeSystemTrayIcon's first branch,
                            // names come from both AppList panels, and a match in stackPanel2
                            // overrides one from stackPanel1. Otherwise names come from AppList3.
                            if ((string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && (Common.version_type == Common.VersionType.EvviViaOEM))
                            && (!TCSystemName.StartsWith("AlgoMaster") && !TCSystemName.StartsWith("AlgoM2")))
                            {
                                //舊版 AppList
                                foreach (var child in AppList.self.stackPanel1.Children)
                                {
                                    var ai = child as AppListItem;
                                    if (ai != null && ai.appId == appId)
                                    {
                                        appName = ai.appName;
                                        break;
                                    }
                                }
                                foreach (var child in AppList.self.stackPanel2.Children)
                                {
                                    var ai = child as AppListItem;
                                    if (ai != null && ai.appId == appId)
                                    {
                                        appName = ai.appName;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (AppListItemBig2 ai in AppList3.self.wrapPanel.Children)
                                {
                                    if (ai.appId == appId)
                                    {
                                        appName = ai.appName;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (MainContent.NewAppManager == "0")
                        {
                            foreach (var child in AppList.self.stackPanel1.Children)
                            {
                                var ai = child as AppListItem;
                                if (ai != null && ai.appId == appId)
                                {
                                    appName = ai.appName;
                                    break;
                                }
                            }
                        }

                        if (val.Length > 0)
                            val += ",";
                        // Each entry is "id;name", joined by commas, for example "A;Alpha,B;Beta".
                        // A favorite whose item is not found gets an empty name.
                        val += appId + ";" + appName;
                    }
                    sw.WriteLine(val);
                    sw.Close();
                })).Wait();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Trading Account Center Function
        /// </summary>
        public static void OpenTradeAccount()
        {
            try
            {
                // For every system except the excluded variant, a tradecc within range shows the
                // re-login dialog and returns. Otherwise BrokerListUrl chooses the path: empty
                // opens OpenAccountUrl in a web page, "local" shows the modal trade-account
                // window, and any other value shows the broker list.
                if (!TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR)
                {
                    // The count is login connections plus other connections. With 2 and 3 it is 5,
                    // so a tradecc from 0 to 5 shows the dialog, while -1 or 6 falls through to
                    // the BrokerListUrl branches.
                    trade_count = (SystemManager.ConnectionWindow.connDatas_login.Count) + (SystemManager.ConnectionWindow.connDatas.Count);
                    // tradecc means LogInQuote.cs or LoginQuote.xaml.cs code
                    if (tradecc >= 0 && tradecc <= trade_count)
                    {
                        DialogWindow dlgWin = new DialogWindow(DialogWindowResourceString.ReLoginAndCheckTradeAccount, true, "", tradecc.ToString(), true);
                        try
                        {
                            // The dialog's owner is the first loaded window among the broker list,
                            // the connection window and the main window. If setting Owner throws,
                            // the catch instead centers the dialog, shows it in the taskbar and
                            // gives it the login title with the culture postfix.
                            if (win_broker != null && win_broker.IsLoaded)
                                dlgWin.Owner = win_broker;
                            else if (connWin != null && connWin.IsLoaded)
                                dlgWin.Owner = connWin;
                            else if (Application.Current.MainWindow.IsLoaded)
                                dlgWin.Owner = Application.Current.MainWindow;

                            if (MainWindowPostfix == "4")
                                dlgWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        }
                        catch (Exception)
                        {
                            dlgWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            dlgWin.ShowInTaskbar = true;
                            dlgWin.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                        }
                        dlgWin.ShowDialog();
                        return;
                    }
                }
                string url = Func.GetAppGlobalPermanentData("BrokerListUrl", "", false);
                if (url == "")
                {
                    // open web page
                    self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("OpenAccountUrl", "", false));
                }
                else if (url == "local")
                {
                    TradeAccountLoginWindow2 tradeAccWindow = new TradeAccountLoginWindow2();
                    try
                    {
                        if (MainContent.DoNotShowMainWindow != "1")
                            tradeAccWindow.Owner = Application.Current.MainWindow;

                        if (MainWindowPostfix == "4")
                            tradeAccWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception)
                    {
                        tradeAccWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        tradeAccWindow.ShowInTaskbar = true;
                    }
                    tradeAccWindow.Topmost = true;

                    // The main window is greyed only while the modal window is open. ShowDialog
                    // blocks until that window closes.
                    MainContent.GrayWindow(true);
                    tradeAccWindow.ShowDialog();
                    MainContent.GrayWindow(false);
                }
                else
                {
                    // params for broker
                    if (win_broker == null)
                    {
                        // The broker window is created once and kept in win_broker. The broker
                        // list is loaded and the search box focused only when it is created; later
                        // calls set the owner again and show the same instance.
                        win_broker = new BrokerListWindow();
                        if (MainWindowPostfix == "4")
                        {
                            if (connWin != null && connWin.IsLoaded)
                            {
                                win_broker.Owner = connWin;
                            }
                            win_broker.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        }
                        else
                        {
                            if (MainContent.DoNotShowMainWindow != "1")
                            {
                                win_broker.Owner = Application.Current.MainWindow;
                            }
                        }
                        win_broker.brokerList.GetBrokerList();
                        win_broker.brokerList.textBox_search.Focus();
                        win_broker.Show();
                        win_broker.Activate();
                    }
                    else
                    {
                        if (MainWindowPostfix == "4")
                        {
                            if (connWin != null && connWin.IsLoaded)
                            {
                                win_broker.Owner = connWin;
                            }
                        }
                        else
                        {
                            if (MainContent.DoNotShowMainWindow != "1")
                            {
                                win_broker.Owner = Application.Current.MainWindow;
                                // Centers the broker window over the main window. With the main
                                // window's Top at 100 and height 600 and a broker height of 200,
                                // Top becomes 100 + 300 - 100 = 300.
                                win_broker.Top = Application.Current.MainWindow.Top + Application.Current.MainWindow.ActualHeight / 2 - win_broker.ActualHeight / 2;
                                win_broker.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth / 2 - win_broker.ActualWidth / 2;
                            }
                        }
                        win_broker.Show();
                        win_broker.Activate();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
