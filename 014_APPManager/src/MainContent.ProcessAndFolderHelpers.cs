/*
 * Finds and stops processes whose executable lives under an app's folder, removes folder trees,
 * points two registry keys under HKEY_CURRENT_USER at the folder above a core executable's
 * directory, runs a registration batch file, and reveals a dialog's button panel. ProcessRunning
 * joins the live process list with WMI Win32_Process rows by id to get each executable path. It
 * then either kills the matches outright, asks the user and closes them after publishing a close
 * topic, or only reports whether any are running. DeleteAllContentInDirectory empties a folder and
 * hands each subfolder to DeleteDirectory, which recurses the same way and then removes the folder
 * itself. Failures are logged through Func.SystemLogger and turned into return values instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Linq;
using System.Threading;
using TCMemberLoginAPILib;
using Microsoft.Win32;
using System.Windows.Threading;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Returns true when matching processes are still running or when something failed, and
        /// false when none matched or all were closed. isForce takes precedence over isAlert, and
        /// with both false the method only reports. In the forced path, a Kill that throws returns
        /// true at once, so any later processes in the list are not attempted.
        /// </summary>
        public static bool ProcessRunning(string exeFullName, string appId, string appName, bool isAlert = true, bool isForce = false, int actionType = 1) // 1: start ; 2: stop
        {
            try
            {
                //找出指定路徑目錄中在執行的所有exe process
                List<Process> resultProcessList = new List<Process>();
                // Win32_Process supplies ExecutablePath for every process id. WMI delivers
                // ProcessId as a boxed uint, so it must be unboxed as uint before converting to
                // int, because a direct int cast of the box would throw.
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    // This is an inner join, so a process that appears in only one of the two
                    // snapshots (for example, one that started or exited in between) is dropped.
                    var query = from p in Process.GetProcesses()
                                join mo in results.Cast<ManagementObject>()
                                on p.Id equals (int)(uint)mo["ProcessId"]
                                select new
                                {
                                    Process = p,
                                    Path = (string)mo["ExecutablePath"],
                                    CommandLine = (string)mo["CommandLine"],
                                };
                    foreach (var item in query)
                    {
                        try
                        {
                            // Rows whose ExecutablePath came back null are skipped, and a failure
                            // on a single row is swallowed so the remaining rows are still
                            // checked.
                            if (item.Path != null)
                            {
                                // With AppRootPath "C:\Root\" and appId "A1", the prefix is
                                // "C:\Root\AppFiles\A1\", and the trailing backslash keeps an app
                                // "A10" from matching. An empty appId gives "C:\Root\AppFiles\",
                                // which matches the processes of every app.
                                if (item.Path.StartsWith(Prop.AppRootPath + @"AppFiles\" + appId + (appId != "" ? @"\" : "")))
                                {
                                    resultProcessList.Add(item.Process);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "[ProcessRunning] appId=" + appId + " count=" + resultProcessList.Count });
                // The forced path shows no prompt and does not publish the close topic.
                if (isForce && resultProcessList.Count > 0)
                {
                    foreach (Process item in resultProcessList)
                    {
                        try
                        {
                            item.Kill();
                            // Waiting here means every matched process has ended before the method
                            // returns false.
                            item.WaitForExit();
                            Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { (appId + " process is killed") });
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                            return true;
                        }
                    }
                    GrayWindow(false);
                    return false;
                }
                else if (isAlert && resultProcessList.Count > 0)
                {
                    //避免於登入視窗或是重要操作狀態後點選其他項目，而於此時跳出訊息框導致兩個訊息框堆疊的情況
                    DialogWindow loading = new DialogWindow(75, true, appName, "", true);
                    // The dialog is owned by the main window only when that window is loaded and
                    // meant to be shown. If reading the main window throws, the dialog instead
                    // opens centered, shows in the taskbar and gets its own title, so it can still
                    // be found without an owner.
                    try
                    {
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            loading.Owner = Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            loading.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        loading.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        loading.ShowInTaskbar = true;
                        loading.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                    }
                    loading.ShowDialog();
                    // Only a true result proceeds to closing the processes. A false or null result
                    // falls through to return true, which leaves the processes running.
                    if (loading.DialogResult != null) // 0: close -> false ; 1: close all -> true
                    {
                        if ((bool)loading.DialogResult)
                        {
                            // For a start action, the app id is recorded in hash_waitToExec_app,
                            // keyed by itself, so repeating the call for the same app overwrites
                            // the entry instead of adding a new one.
                            if (actionType == 1)
                            {
                                self.hash_waitToExec_app[appId] = appId;
                            }

                            // This second dialog is shown without blocking, so the closing loop
                            // below runs while it is visible. Both the success path and the
                            // failure path close it.
                            DialogWindow loading2 = new DialogWindow(6, false, "", "", true);
                            try
                            {
                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                {
                                    loading2.Owner = Application.Current.MainWindow;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    loading2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                loading2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            loading2.Show();
                            loading2.Activate();

                            try
                            {
                                foreach (Process item in resultProcessList)
                                {
                                    // For a named app, the close topic is published once per
                                    // matched process and followed by a 2-second sleep, giving the
                                    // app a chance to exit by itself. Three matched processes
                                    // therefore block the calling thread for about 6 seconds and
                                    // send the topic three times. With an empty appId, no topic is
                                    // sent and the processes are killed directly.
                                    if (appId != "")
                                    {
                                        Func.SystemLogger(Define.LogStatus.INFO, null, new string[] { "send topic App_CloseApp_" + appId });
                                        object topicResult = "";
                                        memberAPI.TopicPublish("App_CloseApp_" + appId, 0, "", ref topicResult);
                                        System.Threading.Thread.Sleep(2000);
                                    }
                                    try
                                    {
                                        // A process that has already exited is not killed, and the
                                        // log records that it left in response to the topic.
                                        if (item.HasExited == false)
                                        {
                                            item.Kill();
                                            Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { (appId + " process " + item.Id + " is killed") });
                                        }
                                        else
                                        {
                                            Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { (appId + " process " + item.Id + " is exited by topic App_CloseApp_" + appId) });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                                    }
                                    // WaitForExit sits outside the inner try, so a failure here
                                    // reaches the outer catch, and the method returns true.
                                    item.WaitForExit();
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                                loading2.Close();
                                GrayWindow(false);
                                return true;
                            }

                            loading2.Close();
                            GrayWindow(false);
                            return false;
                        }
                    }
                    GrayWindow(false);
                    return true;
                }
                else
                {
                    // Neither forced nor alerting: this is a pure check whose result depends on
                    // the match count.
                    if (resultProcessList.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the WMI query itself, is reported as true, so callers
                // treat the app as still running.
                Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                return true;
            }
        }

        /// <summary>
        /// Returns true when the folder is gone, including when it never existed. The sender
        /// parameter only affects logging, and the recursive calls pass null, so only the top-level
        /// call writes an entry.
        /// </summary>
        public static bool DeleteDirectory(string target_dir, object sender = null)
        {
            if (sender != null)
            {
                Func.SystemLogger(Define.LogStatus.INFO, null, new string[] { "[DeleteDirectory] " + ((sender != null) ? "(" + sender + ") " : "") + target_dir });
            }

            if (!Directory.Exists(target_dir))
            {
                return true;
            }

            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                // Attributes are reset to Normal first because File.Delete refuses read-only
                // files.
                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    // The recursive result is not checked. If a subfolder cannot be removed, the
                    // non-recursive Directory.Delete below throws on the non-empty parent, and
                    // this call returns false as well.
                    DeleteDirectory(dir, null);
                }

                // The false argument means the folder must already be empty, which the two loops
                // above arrange.
                Directory.Delete(target_dir, false);
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { ("[DeleteDirectory] Directory = " + target_dir) });
                Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                return false;
            }
        }

        /// <summary>
        /// Works like DeleteDirectory, but the target folder itself is kept and only its files and
        /// subfolders are removed.
        /// </summary>
        public static bool DeleteAllContentInDirectory(string target_dir, object sender = null)
        {
            if (sender != null)
            {
                Func.SystemLogger(Define.LogStatus.INFO, null, new string[] { "[DeleteAllContentInDirectory] " + ((sender != null) ? "(" + sender + ") " : "") + target_dir });
            }

            if (!Directory.Exists(target_dir))
            {
                return true;
            }

            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                // The results of DeleteDirectory are ignored here, so this method returns true
                // even when a subfolder could not be removed; it returns false only when listing
                // the folder or deleting one of its direct files throws.
                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir, null);
                }

                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { ("[DeleteDirectory] Directory = " + target_dir) });
                Func.SystemLogger(Define.LogStatus.FAIL, Application.Current, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                return false;
            }
        }

        /// <summary>
        /// Writes nothing when the core executable is missing or the plugin key name resolves to
        /// empty. Any error is logged and not rethrown.
        /// </summary>
        public static void SetMCPluginValue()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "[SetMCPluginValue] start" });
                string tcPluginKey = "";
                // For system names containing either marker, the stored plugin key defaults to
                // empty, so nothing is written unless a key has been saved. Other systems fall
                // back to "MCTCORE".
                if (TCSystemName.Contains("AlgoMaster2") || TCSystemName.Contains("AlgoM2"))
                {
                    tcPluginKey = Func.GetAppGlobalPermanentData("MCTradePluginKey", "", false);
                }
                else 
                {
                    tcPluginKey = Func.GetAppGlobalPermanentData("MCTradePluginKey", "MCTCORE", false);
                }

                if (string.IsNullOrEmpty(tcPluginKey))
                {
                    return;
                }

                if (File.Exists(Common.GetTCoreExeFilepath()))
                {
                    FileInfo file = new FileInfo(Common.GetTCoreExeFilepath());
                    // This is the parent of the executable's folder: an executable at
                    // C:\X\Bin\core.exe gives C:\X. If the executable sits in a drive root, Parent
                    // is null and the exception is logged by the catch below.
                    string dir_parent = file.Directory.Parent.FullName;

                    // The key is opened with write access and created if it is missing. The null
                    // check below guards against creation still yielding nothing.
                    RegistryKey root_MCQuotePlugin = Registry.CurrentUser.OpenSubKey(@"Software\ICETech\MCTCore\MCQuotePlugin", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (root_MCQuotePlugin == null)
                    {
                        root_MCQuotePlugin = Registry.CurrentUser.CreateSubKey(@"Software\ICETech\MCTCore\MCQuotePlugin", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }

                    if (root_MCQuotePlugin != null)
                    {
                        // The quote plugin always receives the path under the fixed value name
                        // "Last".
                        root_MCQuotePlugin.SetValue("Last", dir_parent, RegistryValueKind.String);
                        Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { ("[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\ICETech\\MCTCore\\MCQuotePlugin key=Last value=" + dir_parent) });
                    }

                    RegistryKey root_MCTradePlugin = Registry.CurrentUser.OpenSubKey(@"Software\ICETech\MCTCore\MCTradePlugin", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (root_MCTradePlugin == null)
                    {
                        root_MCTradePlugin = Registry.CurrentUser.CreateSubKey(@"Software\ICETech\MCTCore\MCTradePlugin", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }

                    if (root_MCTradePlugin != null)
                    {
                        // The trade plugin's value name is the configured key, so switching the
                        // key adds a new value and leaves any earlier one in place.
                        root_MCTradePlugin.SetValue(tcPluginKey, dir_parent, RegistryValueKind.String);
                        Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { ("[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\ICETech\\MCTCore\\MCTradePlugin key=" + tcPluginKey + " value=" + dir_parent) });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, null, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }

        public static void xxxExecTCoreBatch()
        {
            try
            {
                // The EndsWith check keeps repeated calls in a SIM session from appending "_SIM"
                // twice. This changes the shared TCSystemName for all later readers.
                if (Common.SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName = TCSystemName + "_SIM";
                }

                if (File.Exists(Common.GetTCoreExeFilepath()))
                {
                    FileInfo file = new FileInfo(Common.GetTCoreExeFilepath());
                    // The batch file is looked for in a Components folder beside the core
                    // executable, and it is run only if it exists there.
                    string filePath = file.DirectoryName + "\\Components\\RegAPI.bat";
                    if (File.Exists(filePath))
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, null, new string[] { "start register " + filePath });
                        ProcessStartInfo processInfo = new ProcessStartInfo();
                        processInfo.FileName = filePath;
                        FileInfo fileInfo = new FileInfo(filePath);
                        processInfo.WorkingDirectory = fileInfo.DirectoryName;
                        processInfo.UseShellExecute = false;
                        processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        processInfo.CreateNoWindow = true;
                        // The runas verb is set only for callers in the administrator role on
                        // Windows major version 6 or later.
                        if (Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                        {
                            //requires Vista SP2 or above
                            processInfo.Verb = "runas";
                        }
                        Process theProcess = Process.Start(processInfo);
                        // The caller blocks until the batch file finishes, after which the process
                        // handle is released.
                        theProcess.WaitForExit();
                        theProcess.Close();
                        Func.SystemLogger(Define.LogStatus.INFO, null, new string[] { "end register " + filePath });

                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, null, new string[] { filePath + " 不存在" });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, null, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }

        /// <summary>
        /// Takes the dialog as a plain object, so anything that is not a DialogWindow is ignored
        /// silently.
        /// </summary>
        private void ShowStopAppLoadingButton(object state)
        {
            try
            {
                //visible close window button when app running over 60 sec.
                DialogWindow loadingDialog = state as DialogWindow;
                if (loadingDialog != null)
                {
                    // The change is queued on this control's dispatcher because the method may be
                    // called from a thread that cannot touch the dialog directly.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Visibility is checked when the queued work runs, not when it was
                            // queued, so a dialog hidden in the meantime keeps its buttons hidden.
                            if ((loadingDialog != null) && (loadingDialog.Visibility == Visibility.Visible))
                            {
                                loadingDialog.grid_buttons.Visibility = Visibility.Visible;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, null, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }
    }
}
