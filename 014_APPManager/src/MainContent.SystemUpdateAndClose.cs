/*
 * Handles updating and shutting down the application. DoSystemUpdate sets the NeedUpdate and
 * AppManagerName entries in update.xml, decrypting and re-encrypting the file when it is not plain
 * XML, while holding the shared writer lock on that file. Once CheckAliveOrderFromTCore agrees, it
 * kills the Apps and TCore processes, starts the updater executable and kills its own process. The
 * close button either hides the main window or calls CloseSystem, based on the stored or chosen
 * CloseOption. CloseSystem confirms with the user, asks CheckMCRunning whether to stop, disposes
 * timers and the tray icon, and ends the process only when both KillProcess calls report success.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml;

using Xceed.Wpf.Toolkit;

using APPManager.Helper;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Rewrites update.xml so that NeedUpdate is "1" and AppManagerName is the current login
        /// window title, then launches the updater and terminates this process. Every exception
        /// reaches the outer catch, which logs it and releases the writer lock if this thread still
        /// holds it. When the exe is launched, the method never returns normally, because the
        /// process kills itself.
        /// </summary>
        public static void DoSystemUpdate()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] start");

                // The presence of this marker file in the application root skips the whole update,
                // including the lock, the file rewrite and the process kills.
                if (File.Exists(Prop.AppRootPath + @"DebugMode.txt")) //for debugging (do NOT REMOVE !!!)
                {
                    return;
                }

                string encFilePath = Prop.AppRootPath + @"update.xml";
                string decFilePath = Prop.AppRootPath + @"update_decrypt.xml";

                // Nothing to update without the file. The lock has not been taken yet, so
                // returning here needs no release.
                if (!File.Exists(encFilePath))
                {
                    return;
                }

                // A timeout of -1 waits indefinitely. The lock is released after the save below,
                // or by the outer catch if anything in between throws.
                Common._readerWriterLock_updateXml.AcquireWriterLock(-1);

                XmlDocument xmldoc = new XmlDocument();

                // Plain and encrypted files are told apart only by whether the trimmed,
                // lower-cased first line contains "<root>". An empty file makes index 0 throw,
                // which lands in the outer catch and releases the lock.
                if (File.ReadLines(encFilePath).ToList()[0].Trim().ToLower().Contains("<root>"))
                {
                    //decrypt file
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "[DoSystemUpdate] update.xml is decrypt file");
                    xmldoc.Load(encFilePath);
                }
                else
                {
                    // Common is initialised with the entry executable's folder, with a trailing
                    // backslash, before Common.cryptoKey is used for decryption. The same setup is
                    // repeated before encryption at the save step.
                    FileInfo fi = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                    Common.SetInit(fi.Directory.FullName + "\\");

                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "[DoSystemUpdate] update.xml is encrypt file");

                    // The decrypted copy is written to update_decrypt.xml. Whether that file
                    // exists later decides if the save step re-encrypts.
                    Common.AesDecryptFile(encFilePath, decFilePath, Common.cryptoKey);
                    xmldoc.Load(decFilePath);
                }

                // Each property element is matched by attribute position, not by name: index 0
                // must hold the key and index 1 the value. The elements appended below keep that
                // order (key, then value).
                XmlNodeList nodeList = xmldoc.SelectNodes("//property");
                bool IsFound1 = false;
                bool IsFound2 = false;

                foreach (XmlNode node in nodeList)
                {
                    XmlAttributeCollection attributeCollection = node.Attributes;

                    // An existing NeedUpdate entry is forced to "1" whatever its previous value.
                    // The flag records that it was seen, so no duplicate is appended.
                    if (attributeCollection[0].Value == "NeedUpdate")
                    {
                        IsFound1 = true;
                        attributeCollection[1].Value = "1";
                    }
                    else if (attributeCollection[0].Value == "TCoreCurrVer")
                    {
                        string fileVersion = attributeCollection[1].Value;
                    }
                    else if (attributeCollection[0].Value == "TCoreNewVer")
                    {
                        string fileVersion = attributeCollection[1].Value;
                    }
                    else if (attributeCollection[0].Value == "AppManagerName")
                    {
                        // An existing AppManagerName entry is overwritten with the current login
                        // window title.
                        IsFound2 = true;
                        attributeCollection[1].Value = Common.login_window_title;
                    }
                }

                // If no NeedUpdate property exists, one is appended under the first root element,
                // so every run leaves exactly one such entry when the file started with none.
                if (!IsFound1)
                {
                    // Create Attribute
                    XmlAttribute xa1 = xmldoc.CreateAttribute("key");
                    xa1.Value = "NeedUpdate";

                    XmlAttribute xa2 = xmldoc.CreateAttribute("value");
                    xa2.Value = "1";

                    // Insert in root Node
                    XmlNode root = xmldoc.SelectSingleNode("//root");
                    XmlNode x3 = xmldoc.CreateNode(XmlNodeType.Element, "property", null);
                    x3.Attributes.Append(xa1);
                    x3.Attributes.Append(xa2);
                    root.AppendChild(x3);
                }

                // The AppManagerName entry is added the same way, with the same key-then-value
                // attribute order, so the positional lookup above finds it on the next run.
                if (!IsFound2)
                {
                    // Create Attribute
                    XmlAttribute x11 = xmldoc.CreateAttribute("key");
                    x11.Value = "AppManagerName";

                    XmlAttribute x22 = xmldoc.CreateAttribute("value");
                    x22.Value = Common.login_window_title;

                    // Insert in root Node
                    XmlNode x1 = xmldoc.SelectSingleNode("//root");
                    XmlNode x2 = xmldoc.CreateNode(XmlNodeType.Element, "property", null);
                    x2.Attributes.Append(x11);
                    x2.Attributes.Append(x22);
                    x1.AppendChild(x2);
                }

                // If the decrypted copy exists, the source was encrypted. The document is saved to
                // the copy, encrypted back over update.xml, and the copy is deleted. Otherwise the
                // plain file is overwritten directly. Save or encryption errors are swallowed, so
                // the lock release below still runs.
                try
                {
                    if (File.Exists(decFilePath))
                    {
                        FileInfo fi = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                        Common.SetInit(fi.Directory.FullName + "\\");

                        xmldoc.Save(decFilePath);

                        Common.AesEncryptFile(decFilePath, encFilePath, Common.cryptoKey);

                        File.Delete(decFilePath);
                    }
                    else
                    {
                        xmldoc.Save(encFilePath);
                    }
                }
                catch (Exception)
                {
                }

                // The lock is released before the process kills and launch, so the update file is
                // not held while those run.
                Common._readerWriterLock_updateXml.ReleaseWriterLock();

                // The popup and the process shutdown happen only when CheckAliveOrderFromTCore
                // returns true. Otherwise the method ends here with update.xml already rewritten.
                if (CheckAliveOrderFromTCore())
                {
                    // A non-modal popup is shown while processes are stopped. It is owned by the
                    // main window only when that window is visible in this mode and loaded. A
                    // failure while reading those properties falls back to centring on screen.
                    DialogWindow dp = new DialogWindow(DialogWindow.DialogType.PopupMessageBox, false, "", "", true);

                    try
                    {
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            dp.Owner = Application.Current.MainWindow;
                        }

                        if (MainWindowPostfix == "4")
                        {
                            dp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        dp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    // When UseLocalLogin is "1", the popup is never shown. The same check guards
                    // its Close call at the end, so the two stay paired.
                    if (Common.UseLocalLogin != "1")
                    {
                        dp.Show();
                        dp.Activate();
                    }

                    bool killMCApp = true;

                    // The && short-circuits: TCore is only killed after the Apps kill reports
                    // success, and the updater is only started when both succeed.
                    if (KillProcess("Apps", false, true) && KillProcess("TCore", killMCApp, true))
                    {
                        try
                        {
                            string exeName = Prop.FinalExeName;

                            // An empty or missing FinalExeName falls back to the default updater
                            // name.
                            if (exeName == "" || !File.Exists(Prop.AppRootPath + exeName))
                            {
                                exeName = @"UpdateI4Framework.exe";
                            }

                            string exeName2 = exeName;

                            // The "Upt" variant is preferred when it exists. Replace changes every
                            // "Update" occurrence, so "UpdateI4Framework.exe" becomes
                            // "UptI4Framework.exe". Its .config files are copied from the Update
                            // names only when the Upt copy is missing and the source exists, so
                            // existing files are never overwritten.
                            if (exeName2.StartsWith(@"UpdateI4Framework.exe"))
                            {
                                exeName2 = exeName2.Replace("Update", "Upt");

                                if (File.Exists(Prop.AppRootPath + exeName2))
                                {
                                    exeName = exeName2;

                                    if (!File.Exists(Prop.AppRootPath + @"UptI4Framework.exe.config") && File.Exists(Prop.AppRootPath + @"UpdateI4Framework.exe.config"))
                                    {
                                        File.Copy(Prop.AppRootPath + @"UpdateI4Framework.exe.config", Prop.AppRootPath + @"UptI4Framework.exe.config");
                                    }

                                    if (!File.Exists(Prop.AppRootPath + @"UptI4Framework2.exe.config") && File.Exists(Prop.AppRootPath + @"UpdateI4Framework2.exe.config"))
                                    {
                                        File.Copy(Prop.AppRootPath + @"UpdateI4Framework2.exe.config", Prop.AppRootPath + @"UptI4Framework2.exe.config");
                                    }
                                }
                            }

                            // The tray icon is disposed explicitly because the process is about to
                            // be killed rather than exit normally.
                            if (File.Exists(Prop.AppRootPath + @exeName))
                            {
                                if (m_notifyIcon != null)
                                {
                                    m_notifyIcon.Dispose();
                                }

                                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] start UpdateI4Framework");

                                ProcessStartInfo startInfo = new ProcessStartInfo();
                                startInfo.FileName = Prop.AppRootPath + @exeName;
                                startInfo.WorkingDirectory = Prop.AppRootPath;
                                // The argument is the login window title resource (falling back to
                                // App.Name) followed by the culture-specific postfix, with every
                                // space turned into "[]" so it stays one argument. For example,
                                // "My App" plus " TW" becomes "My[]App[]TW".
                                startInfo.Arguments = (Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString()).Replace(" ", "[]");

                                // Extra arguments are appended after a space. The log line below
                                // writes "***" instead of the arguments whenever these are
                                // present.
                                if (extern_args != "")
                                {
                                    startInfo.Arguments += " " + extern_args;
                                }

                                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                startInfo.UseShellExecute = false;
                                startInfo.CreateNoWindow = true;

                                // The updater runs hidden, with no window and no shell. Right
                                // after it starts, the mouse hook is removed and this process
                                // kills itself, so nothing after the Kill runs on this path.
                                Process.Start(startInfo);
                                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] args = " + (extern_args != "" ? "***" : startInfo.Arguments));
                                MouseHook.UnSetMouseHook();
                                Process.GetCurrentProcess().Kill();
                            }
                            else
                            {
                                // If the chosen exe is missing, only a message is shown. Control
                                // then falls through to closing the popup, and the application
                                // keeps running.
                                System.Windows.MessageBox.Show(Func.GetResource("APPM.k959", "Update Manager not exist").ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }

                    // Reached when a kill failed, the exe was missing or the launch threw. The
                    // popup is closed and the application stays alive.
                    if (Common.UseLocalLogin != "1")
                    {
                        dp.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                // IsWriterLockHeld is per thread, so the lock is released only if this thread took
                // it before the failure. The decrypted copy is deleted first because a leftover
                // one would send the next plain-file run into the re-encrypt branch at the save
                // step.
                if (Common._readerWriterLock_updateXml.IsWriterLockHeld)
                {
                    try
                    {
                        if (File.Exists(Prop.AppRootPath + @"update_decrypt.xml"))
                        {
                            File.Delete(Prop.AppRootPath + @"update_decrypt.xml");
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Common._readerWriterLock_updateXml.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Cancels every close request on the main window and hides it instead. The window is never
        /// closed this way; CloseSystem ends the application by killing the process.
        /// </summary>
        private static void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, null, "[MainWindow_Closing]");

            Application.Current.MainWindow.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// CloseOption "1" means hide and "2" means shut down. An empty value asks the user each
        /// time through CloseOptionWindow.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string closeOptionTmp = Func.GetAppCommonProperty("CloseOption", "").ToString();

                if (closeOptionTmp == "")
                {
                    // The main window is greyed while the modal chooser is open. It is ungreyed
                    // right after the dialog closes and again at the end of the method, which
                    // covers the exception path.
                    GrayWindow(true);

                    CloseOptionWindow closeOption = new CloseOptionWindow();

                    if (DoNotShowMainWindow != "1")
                    {
                        closeOption.Owner = Application.Current.MainWindow;
                    }

                    if (MainWindowPostfix == "4")
                    {
                        closeOption.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    closeOption.ShowDialog();

                    GrayWindow(false);

                    // A true result with neither radio button checked leaves the option empty, so
                    // nothing happens below. A null result also falls through with the option
                    // still empty. Only an explicit false returns early.
                    if (closeOption.DialogResult != null)
                    {
                        if (closeOption.DialogResult == true)
                        {
                            if (closeOption.radioBtn_hide.IsChecked == true)
                            {
                                closeOptionTmp = "1";
                            }
                            else if (closeOption.radioBtn_close.IsChecked == true)
                            {
                                closeOptionTmp = "2";
                            }

                            // The choice is persisted only when the do-not-show-again box is
                            // checked. A control message then announces the change; otherwise the
                            // choice applies to this click only.
                            if (closeOption.checkBox_doNotShowAgain.IsChecked == true)
                            {
                                Func.SetAppCommonProperty("CloseOption", closeOptionTmp);

                                Func.SendMessage(this, Define.MessageType.CONTROL, null, "AppManager_ChangeCloseOption");
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                if (closeOptionTmp == "1")
                {
                    Application.Current.MainWindow.Hide();
                }
                else if (closeOptionTmp == "2")
                {
                    // A shutdown from the close button always asks for confirmation, tells
                    // CloseSystem to use the core quit path, and kills the MC apps.
                    bool useCoreQuit = true;

                    CloseSystem(useCoreQuit, true, true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            GrayWindow(false);
        }

        /// <summary>
        /// Brings back the login window when no user is logged in, or the main window otherwise.
        /// The x and y arguments are an optional centre point, and -1 for either one leaves the
        /// position unchanged.
        /// </summary>
        private void ShowMainWindow(bool waitTCoreKill = true, double x = -1, double y = -1, int msgCode = -1, bool _needLoadDefaultLayout = false, bool clickNotifyIcon = false)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMainWindow] waitTCoreKill=" + waitTCoreKill + " x=" + x + " y=" + y + " login_id=" + login_id + " _needLoadDefaultLayout=" + _needLoadDefaultLayout + " clickNotifyIcon=" + clickNotifyIcon);

            try
            {
                // Any change-password window in the Normal state blocks the whole call. Minimized
                // or maximized ones do not.
                foreach (DialogWindow_ChangePassword win in dict_changePwd_win.Values)
                {
                    if (win != null && win.WindowState == WindowState.Normal)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMainWindow] return... do nothing");
                        return;
                    }
                }

                // Treated as not logged in only when login_id is empty and the login window is not
                // already visible. An empty login_id with a visible login window goes to the
                // logged-in branch.
                if (login_id == "" && loginWin.Visibility != Visibility.Visible) //not login yet
                {
                    // With waitTCoreKill, TCore is killed, the login window is shown with login
                    // disabled, and the core is reconnected. A msgCode of -199 then shows the
                    // modal LoginDuplicate dialog on top, owned by the login window when that
                    // window is loaded.
                    if (waitTCoreKill)
                    {
                        KillProcess("TCore", false, true);

                        if (loginWin != null)
                        {
                            loginWin.WindowState = WindowState.Normal;
                            loginWin.Show();
                            loginWin.Activate();

                            if (Common.loginData != null)
                            {
                                Common.loginData.LoginEnable = false;
                            }
                        }

                        ConnectTCore(true);

                        if (msgCode == -199)
                        {
                            DialogWindow dp = new DialogWindow(DialogWindow.DialogType.LoginDuplicate, true, "", "", true);

                            try
                            {
                                if (loginWin.IsLoaded)
                                {
                                    dp.Owner = loginWin;
                                }

                                if (MainWindowPostfix == "4")
                                {
                                    dp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                dp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            dp.Topmost = true;
                            dp.ShowDialog();
                        }
                    }
                    else
                    {
                        if (login_id == "")
                        {
                            // Without waitTCoreKill, the login form gets a failure message and its
                            // login and register buttons are re-enabled. The loading dialog is
                            // closed later on the dispatcher and the shared reference is cleared.
                            Common.loginData.ErrMsg = Func.GetResource("ErrorMsg.k00", "Login fail").ToString();
                            Common.loginData.LoginEnable = true;
                            Common.loginData.RegisterEnable = true;

                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                            {
                                try
                                {
                                    if (Common.loadingDialog != null)
                                    {
                                        Common.loadingDialog.Close();
                                        Common.loadingDialog = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                    }
                }
                else //has login
                {
                    // Send is the highest dispatcher priority, so this runs ahead of other queued
                    // UI work.
                    Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            // In hidden mode, the window is placed at top -5000 both before and
                            // after Show, so it is off screen while briefly shown. It is then
                            // collapsed and hidden.
                            if (DoNotShowMainWindow == "1")
                            {
                                Application.Current.MainWindow.Left = 0;
                                Application.Current.MainWindow.Top = -5000;
                            }

                            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                            {
                                Application.Current.MainWindow.WindowState = WindowState.Normal;
                            }

                            Application.Current.MainWindow.Show();
                            Application.Current.MainWindow.Activate();
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMainWindow] DoNotShowMainWindow=" + DoNotShowMainWindow);

                            if (DoNotShowMainWindow == "1")
                            {
                                Application.Current.MainWindow.Left = 0;
                                Application.Current.MainWindow.Top = -5000;
                                Application.Current.MainWindow.Visibility = Visibility.Collapsed;

                                if (Application.Current.MainWindow.IsLoaded)
                                {
                                    Application.Current.MainWindow.Hide();
                                }

                                // A tray-icon click in hidden mode loads the default layout for
                                // system names containing the two listed strings, and opens the
                                // app store menu for any other name. Both need a login, and the
                                // method returns either way.
                                if (clickNotifyIcon)
                                {
                                    if (TCSystemName.Contains("AlgoMaster2") || TCSystemName.Contains("AlgoM2"))
                                    {
                                        if (login_id != "")
                                        {
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMainWindow] LoadDefaultAppLayout");

                                            run_as_appid = "";

                                            LoadDefaultAppLayout();
                                        }
                                    }
                                    else
                                    {
                                        if (login_id != "")
                                        {
                                            menu_Click(menu_appstore, null);
                                        }
                                    }

                                    return;
                                }

                                // Otherwise, in hidden mode the default layout is loaded only when
                                // requested and a user is logged in. run_as_appid is cleared
                                // first, as on the tray-icon path.
                                if (_needLoadDefaultLayout && login_id != "")
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMainWindow] LoadDefaultAppLayout");

                                    run_as_appid = "";

                                    LoadDefaultAppLayout();
                                }

                                return;
                            }

                            if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                            {
                                Application.Current.MainWindow.Topmost = true;
                            }

                            // Postfix "4" skips all positioning. Otherwise a given point becomes
                            // the window centre: x=800 with ActualWidth 400 gives Left 600. If the
                            // resulting top-left corner falls outside the working-area bounds, the
                            // window is moved to (0,0).
                            if (MainWindowPostfix != "4")
                            {
                                Common.GetAllWorkingArea();

                                if (x != -1 && y != -1)
                                {
                                    Application.Current.MainWindow.Left = x - Application.Current.MainWindow.ActualWidth / 2;
                                    Application.Current.MainWindow.Top = y - Application.Current.MainWindow.ActualHeight / 2;
                                }

                                // Only the top-left corner is tested. For example, Left 2000
                                // against workingArea_right 1920 resets the window, while a window
                                // that merely overhangs the right edge is left as is.
                                if (Application.Current.MainWindow.Left < Common.workingArea_left || Application.Current.MainWindow.Left >= Common.workingArea_right || Application.Current.MainWindow.Top < Common.workingArea_top || Application.Current.MainWindow.Top >= Common.workingArea_bottom)
                                {
                                    Application.Current.MainWindow.Left = 0;
                                    Application.Current.MainWindow.Top = 0;
                                }
                            }

                            if (Common.isCTP)
                            {
                                btn12.Visibility = Visibility.Collapsed;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shuts the application down by killing its own process. It returns early, leaving
        /// everything running, when the user cancels a confirmation, when CheckAliveOrderFromTCore
        /// refuses, when CheckMCRunning returns true, or when either KillProcess call fails.
        /// </summary>
        public void CloseSystem(bool useCoreQuit = false, bool confirmMsg = true, bool killMCApp = true)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem useCoreQuit=" + useCoreQuit + " confirmMsg=" + confirmMsg + " killMCApp=" + killMCApp + " login_id=" + login_id + " islogined=" + islogined);

            try
            {
                if (islogined) //已登入
                {
                    // When logged in, every window except the main one is hidden first. Errors
                    // from that loop are ignored.
                    try
                    {
                        foreach (Window win in Application.Current.Windows)
                        {
                            if (win != Application.Current.MainWindow)
                            {
                                win.Hide();
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }

                    // For the TW version, a background thread publishes command 7 on the
                    // AppManager_Command topic, waits one second and then saves the "Default"
                    // layout. The thread is not joined, so it runs alongside the confirmation
                    // below.
                    if (Common.version_type == Common.VersionType.TW && page9 != null)
                    {
                        new System.Threading.Thread(() =>
                        {
                            try
                            {
                                object topicParam = "";
                                memberAPI.TopicPublish("AppManager_Command", 7, "", ref topicParam);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseSystem] AppManager_Command " + 7);

                                System.Threading.Thread.Sleep(1000);

                                page9.SaveLayout("Default", false);
                            }
                            catch (Exception)
                            {

                            }
                        }).Start();
                    }

                    // Any result other than true aborts the shutdown after the grey overlay is
                    // cleared, and so does a true result when CheckAliveOrderFromTCore returns
                    // false. An exception here is only logged, and the shutdown continues.
                    if (confirmMsg)
                    {
                        try
                        {
                            DialogWindow dialog = new DialogWindow(DialogWindow.DialogType.ConfirmMessageBox, true, "", "", true);

                            try
                            {
                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                {
                                    dialog.Owner = Application.Current.MainWindow;
                                }

                                if (MainWindowPostfix == "4")
                                {
                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                // If owner setup throws, the dialog is shown in the taskbar with
                                // the application title and centred, since it may have no owner.
                                dialog.ShowInTaskbar = true;
                                dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            dialog.ShowDialog();

                            if (dialog.DialogResult != null)
                            {
                                if (dialog.DialogResult == true)
                                {
                                    if (!CheckAliveOrderFromTCore())
                                    {
                                        GrayWindow(false);

                                        return;
                                    }
                                }
                                else
                                {
                                    GrayWindow(false);

                                    return;
                                }
                            }
                            else
                            {
                                GrayWindow(false);

                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }

                // This second confirmation stage runs whether or not a user is logged in. It
                // applies only to the MCTrader version or when MC permission is present.
                if (confirmMsg)
                {
                    if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                    {
                        // The reminder about the downloader process is skipped for JALRELOR system
                        // names and versions, and when DoNotAlertCloseTickDownloader is "1".
                        if (!TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR && Func.GetAppCommonProperty("DoNotAlertCloseTickDownloader", "0").ToString() != "1")
                        {
                            IntPtr hWnd = IntPtr.Zero;

                            // The WMI process list is joined to Process.GetProcesses by id. WMI
                            // returns ProcessId as a boxed uint, which is why it is unboxed as
                            // uint before the int cast.
                            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                            using (var results = searcher.Get())
                            {
                                foreach (var x in from p in Process.GetProcesses()
                                                  join mo in results.Cast<System.Management.ManagementObject>()
                                                  on p.Id equals (int)(uint)mo["ProcessId"]
                                                  select new
                                                  {
                                                      Process = p,
                                                      Path = (string)mo["ExecutablePath"],
                                                      CommandLine = (string)mo["CommandLine"],
                                                  })
                                {
                                    // For the first process with the listed name, its window is
                                    // shown and brought forward. hWnd is then replaced by a lookup
                                    // of a fixed window title, so the dialog below appears only if
                                    // a window with exactly that title exists.
                                    if (x.Process.ProcessName == "TickDownloader")
                                    {
                                        MyProcess2 myPro = new MyProcess2();
                                        keybd_event(0, 0, 0, 0);
                                        hWnd = myPro.FindWindowsHandle(x.Process.Id);
                                        Win32.ShowWindow(hWnd, 5); // SW_SHOW
                                        Win32.ShowWindow(hWnd, Win32.SW_SHOWNORMAL);
                                        Win32.SetForegroundWindow(hWnd);

                                        hWnd = FindWindow(null, "历史数据下载器 (Ver. 2.0.0.0)");
                                        break;
                                    }
                                }
                            }

                            // The OnOff dialog is enlarged to 480x300 with its checkbox visible.
                            // Accepting it only brings the found window to the foreground, and the
                            // checkbox state is not read here. Either answer lets the shutdown
                            // continue.
                            if (hWnd != IntPtr.Zero)
                            {
                                try
                                {
                                    DialogWindow dialog = new DialogWindow(DialogWindow.DialogType.OnOff, true, "", "", true);

                                    dialog.Width = 480;
                                    dialog.Height = 300;

                                    dialog.stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                                    dialog.stackPanel.Margin = new Thickness(0, 0, 0, 10);

                                    dialog.text2.FontSize = 28;

                                    dialog.checkBox.Visibility = Visibility.Visible;

                                    try
                                    {
                                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                        {
                                            dialog.Owner = Application.Current.MainWindow;
                                        }

                                        if (MainWindowPostfix == "4")
                                        {
                                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        dialog.ShowInTaskbar = true;
                                        dialog.Title = Func.GetResource("APPM.k99018", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }

                                    dialog.ShowDialog();

                                    if (dialog.DialogResult != null)
                                    {
                                        if (dialog.DialogResult == true)
                                        {
                                            if (hWnd != IntPtr.Zero)
                                            {
                                                SetForegroundWindow(hWnd);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                    }

                    // With a logged-in user, CheckMCRunning returning true stops the shutdown
                    // here, before the popup and any process kill.
                    if (login_id != "")
                    {
                        if (CheckMCRunning())
                        {
                            return;
                        }
                    }
                }

                // A progress popup is shown during the kills. It is owned by the main window in
                // normal mode, or by the login window in hidden mode when that window is visible.
                // If setup throws, ownership by the login window is tried again and the popup is
                // centred.
                DialogWindow dp = new DialogWindow(DialogWindow.DialogType.PopupMessageBox, false, "", "", true);

                try
                {
                    try
                    {
                        if (DoNotShowMainWindow != "1")
                        {
                            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                            {
                                dp.Owner = Application.Current.MainWindow;
                            }
                        }
                        else
                        {
                            if (loginWin != null && loginWin.IsVisible)
                            {
                                dp.Owner = loginWin;
                            }
                        }

                        if (MainWindowPostfix == "4")
                        {
                            dp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            if (loginWin != null && loginWin.IsVisible)
                            {
                                dp.Owner = loginWin;
                            }
                        }
                        catch (Exception)
                        {
                        }

                        dp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    if (Common.UseLocalLogin != "1")
                    {
                        dp.Show();
                        dp.Activate();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // Both timers are disposed before the kills. They stay disposed even if a kill
                // fails and the application keeps running.
                if (appIdListTimer != null)
                {
                    appIdListTimer.Dispose();
                }

                if (updateTimer != null)
                {
                    updateTimer.Dispose();
                }

                // Apps is killed with killMCApp and TCore with useCoreQuit. Only when both succeed
                // are the tray icon disposed, the popup closed and the mouse hook removed before
                // the process kills itself. Otherwise the popup is left open.
                if (KillProcess("Apps", false, killMCApp) && KillProcess("TCore", useCoreQuit, true))
                {
                    if (m_notifyIcon != null)
                    {
                        m_notifyIcon.Dispose();
                    }

                    if (Common.UseLocalLogin != "1")
                    {
                        dp.Close();
                    }

                    MouseHook.UnSetMouseHook();
                    Process.GetCurrentProcess().Kill();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true only when one of the listed MC processes runs from mc_root32 or mc_root64
        /// and the user answers the MCRunning dialog with false. A true answer, a dialog closed
        /// without a result, no match, or an error all return false, which lets CloseSystem
        /// continue.
        /// </summary>
        static bool CheckMCRunning()
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[CheckMCRunning] start");

            // Not applicable unless the version is MCTrader or MC permission is present. It is
            // also skipped for JALRELOR system names and versions, matching the checks in
            // CloseSystem.
            if (Common.version_type != Common.VersionType.MCTrader && !Common.hasMCPermission)
            {
                return false;
            }

            if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
            {
                return false;
            }

            bool isTerminate = false;

            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[CheckMCRunning] mc_root32=" + Common.mc_root32 + " mc_root64=" + Common.mc_root64);

                bool isRunningMC = false;

                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    foreach (var x in from p in Process.GetProcesses()
                                      join mo in results.Cast<System.Management.ManagementObject>()
                                      on p.Id equals (int)(uint)mo["ProcessId"]
                                      select new
                                      {
                                          Process = p,
                                          Path = (string)mo["ExecutablePath"],
                                          CommandLine = (string)mo["CommandLine"],
                                      })
                    {
                        try
                        {
                            // A process matches when its executable path starts with a non-empty
                            // root and its name is one of the four listed. Processes without a
                            // readable path are skipped, and any per-process exception is ignored.
                            // The loop stops at the first match.
                            if (Common.mc_root32 != "" && x.Path != null && x.Path.StartsWith(Common.mc_root32))
                            {
                                if (x.Process.ProcessName == "MultiCharts" || x.Process.ProcessName == "MultiCharts64" || x.Process.ProcessName == "MCPortfolio" || x.Process.ProcessName == "QuoteManager")
                                {
                                    isRunningMC = true;
                                    break;
                                }
                            }

                            if (Common.mc_root64 != "" && x.Path != null && x.Path.StartsWith(Common.mc_root64))
                            {
                                if (x.Process.ProcessName == "MultiCharts" || x.Process.ProcessName == "MultiCharts64" || x.Process.ProcessName == "MCPortfolio" || x.Process.ProcessName == "QuoteManager")
                                {
                                    isRunningMC = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (isRunningMC)
                {
                    DialogWindow dp = new DialogWindow(DialogWindow.DialogType.MCRunning, true, "", "", true);

                    try
                    {
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            dp.Owner = Application.Current.MainWindow;
                        }

                        if (MainWindowPostfix == "4")
                        {
                            dp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        // If owner setup throws, the dialog is centred, shown in the taskbar and
                        // titled with the application name plus the culture postfix.
                        dp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dp.ShowInTaskbar = true;
                        dp.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }

                    dp.ShowDialog();

                    if (dp.DialogResult != null)
                    {
                        if (dp.DialogResult == true)
                        {
                            isTerminate = false;
                        }
                        else
                        {
                            isTerminate = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return isTerminate;
        }
    }
}
