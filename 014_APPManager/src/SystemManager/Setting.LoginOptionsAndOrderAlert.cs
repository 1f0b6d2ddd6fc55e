/*
 * The settings panel's event handlers turn checkbox, combo box and number-box changes into stored
 * options. Login-remember flags and credentials go through Func.SetAppCommonProperty, lock
 * settings through Func.SetAppPermanentData, and start-up flags through
 * Func.SetAppGlobalPermanentData. The login checkboxes form a chain: ticking auto login ticks
 * save-password, ticking save-password ticks save-id, and unticking a lower box unticks and clears
 * the ones above it. OnFrameworkMessageEx lets other parts of the app ask this panel to reread
 * stored values into its controls, and the static RestoreOrderStatusAlert loads the order alert
 * fields before calling SetOrderStatusAlert. Dialog-based actions change anything only when their
 * dialog returns true, and the handlers log failures through Func.SystemLogger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using System.IO;
using System.Data;
using Newtonsoft.Json;
using System.Threading;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Lets the user pick accounts in ClearUsersDataWindow and deletes the matching user
        /// folders. The folders scanned are the siblings of Prop.AppUsersRootPath, that is, the
        /// subfolders of its parent. For example, with a root of C:\Data\Users\Cur, every folder
        /// under C:\Data\Users is checked by name against the selected accounts.
        /// </summary>
        private void btn_clearUserData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearUsersDataWindow dialog = new ClearUsersDataWindow();
                try
                {
                    // The main window is the default owner. When MainWindowPostfix is "4", the
                    // dialog is centred on screen and owned by the settings window instead, if
                    // that window exists.
                    dialog.Owner = Application.Current.MainWindow;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (MainContent.allSettingWin != null)
                        {
                            dialog.Owner = MainContent.allSettingWin;
                        }
                    }
                }
                catch (Exception)
                {
                    // If assigning an owner throws, the dialog is shown as a standalone window
                    // with its own taskbar entry and a title built from resources plus the
                    // culture-specific postfix.
                    dialog.ShowInTaskbar = true;
                    dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData(("Postfix." + Prop.AppCulture), "").ToString();
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                dialog.ShowDialog();
                // DialogResult is a nullable bool, so cancelling or closing the window leaves
                // every folder in place.
                if (dialog.DialogResult != null && dialog.DialogResult == true)
                {
                    List<string> list_selectedAccount = new List<string>();
                    // Each checked box's Tag holds an account name, which is matched against
                    // folder names. A null Tag would throw here, before any folder is deleted, and
                    // the outer catch would log it.
                    foreach (var item in dialog.list_checkBox)
                    {
                        if (item.IsChecked == true)
                        {
                            list_selectedAccount.Add(item.Tag.ToString());
                        }
                    }

                    string path = Prop.AppUsersRootPath;
                    // If the root path itself is missing, no sibling folder is examined, even one
                    // that exists.
                    if (Directory.Exists(path))
                    {
                        DirectoryInfo tmp1 = new DirectoryInfo(path);
                        string[] dirs = Directory.GetDirectories(tmp1.Parent.FullName);
                        for (int i = 0; i < dirs.Length; i++)
                        {
                            // Each folder has its own try, so one failed delete is logged and the
                            // loop moves on to the next folder.
                            try
                            {
                                DirectoryInfo subFolder = new DirectoryInfo(dirs[i]);
                                // The folder named Prop.AppID is never deleted, even if an account
                                // with that name was ticked.
                                if (subFolder.Name != Prop.AppID)
                                {
                                    if (list_selectedAccount.Contains(subFolder.Name))
                                    {
                                        MainContent.DeleteDirectory(subFolder.FullName, null);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Ticking stores the flag and the current Common.id. Unticking clears every remembered
        /// credential and the auto-login flag, because saved passwords and auto login depend on a
        /// remembered id. Setting IsChecked in code does not raise Click, so the other two handlers
        /// do not run as a result.
        /// </summary>
        private void CheckBox_saveid_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_saveid.IsChecked == true)
                {
                    Func.SetAppCommonProperty("RememberID", "1");
                    Func.SetAppCommonProperty("MemberID", Common.id);
                }
                else
                {
                    Func.SetAppCommonProperty("RememberPwd", "0");
                    Func.SetAppCommonProperty("RememberID", "0");
                    Func.SetAppCommonProperty("MemberPwd", "");
                    Func.SetAppCommonProperty("MemberPwd2", "");
                    Func.SetAppCommonProperty("MemberID", "");
                    Func.SetAppCommonProperty("AutoLogin", "0");
                    checkBox_autologin.IsChecked = false;
                    checkBox_savepwd.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Writes the flag to global permanent data, not to the common property store used by the
        /// login options.
        /// </summary>
        private void CheckBox_autoRunMC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_autoRunMC.IsChecked == true)
                {
                    Func.SetAppGlobalPermanentData("StartAutoRunMC", "1");
                }
                else
                {
                    Func.SetAppGlobalPermanentData("StartAutoRunMC", "0");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Ticking save-password also forces RememberID on and ticks the save-id box, then records
        /// how the user logged in so the stored id matches the login type.
        /// </summary>
        private void checkBox_savepwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_savepwd.IsChecked == true)
                {
                    Func.SetAppCommonProperty("RememberPwd", "1");
                    Func.SetAppCommonProperty("RememberID", "1");

                    #region "Login Type Setting"
                    try
                    {
                        // For loginType 0, the id comes from Common.id and the mobile section is
                        // blank. For loginType 1, the id comes from Common.loginData.Id and the
                        // section is looked up in Common.list_mobile_section. Any other loginType
                        // writes only LoginMCPRO.
                        Func.SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString());
                        if (Common.loginType == 0)
                        {
                            Func.SetAppCommonProperty("LoginType", "0");
                            Func.SetAppCommonProperty("MemberID", Common.id);
                            Func.SetAppCommonProperty("MobileSection", "");
                        }
                        else if(Common.loginType == 1)
                        {
                            Func.SetAppCommonProperty("LoginType", "1");
                            Func.SetAppCommonProperty("MemberID", Common.loginData.Id);
                            Func.SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection]);
                        }
                    }
                    catch (Exception ex) { }
                    #endregion

                    checkBox_saveid.IsChecked = true;
                    // MemberPwd stores Common.pwd_md5 as it is. MemberPwd2 stores Common.pwd_ice
                    // with the "ice:" prefix in front.
                    Func.SetAppCommonProperty("MemberPwd", Common.pwd_md5);
                    Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_ice);
                    Func.SetAppCommonProperty("TACServerName", Common.tac_server_name);
                }
                else
                {
                    // Unticking clears both stored passwords and auto login and unticks the
                    // auto-login box. The save-id checkbox is left as it is.
                    Func.SetAppCommonProperty("RememberPwd", "0");
                    Func.SetAppCommonProperty("RememberID", "0");
                    Func.SetAppCommonProperty("MemberPwd", "");
                    Func.SetAppCommonProperty("MemberPwd2", "");
                    Func.SetAppCommonProperty("AutoLogin", "0");
                    checkBox_autologin.IsChecked = false;
                }

                // This runs after either branch. With LoginMCPRO equal to 2, the id and both
                // passwords end up blank even when remembering was just turned on; for example,
                // ticking the box writes RememberPwd "1" but MemberID "".
                if (Common.LoginMCPRO == 2)
                {
                    Func.SetAppCommonProperty("MemberID", "");
                    Func.SetAppCommonProperty("MemberPwd", "");
                    Func.SetAppCommonProperty("MemberPwd2", "");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Ticking auto login also sets RememberPwd and RememberID and ticks the save-password box.
        /// The save-id box is not ticked here; only its RememberID property is set.
        /// </summary>
        private void checkBox_autologin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_autologin.IsChecked == true)
                {
                    Func.SetAppCommonProperty("AutoLogin", "1");
                    Func.SetAppCommonProperty("RememberPwd", "1");
                    Func.SetAppCommonProperty("RememberID", "1");
                    checkBox_savepwd.IsChecked = true;

                    #region "Login Type Setting"
                    try
                    {
                        // This is the same login-type capture as in checkBox_savepwd_Click: the id
                        // source and mobile section depend on Common.loginType, and errors in this
                        // block are ignored.
                        Func.SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString());
                        if (Common.loginType == 0)
                        {
                            Func.SetAppCommonProperty("LoginType", "0");
                            Func.SetAppCommonProperty("MemberID", Common.id);
                            Func.SetAppCommonProperty("MobileSection", "");
                        }
                        else if (Common.loginType == 1)
                        {
                            Func.SetAppCommonProperty("LoginType", "1");
                            Func.SetAppCommonProperty("MemberID", Common.loginData.Id);
                            Func.SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection]);
                        }
                    }
                    catch (Exception ex) { }
                    #endregion

                    Func.SetAppCommonProperty("MemberPwd", Common.pwd_md5);
                    Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_ice);
                    Func.SetAppCommonProperty("TACServerName", Common.tac_server_name);
                }
                else
                {
                    // Unticking clears only AutoLogin, so the remembered id and password stay
                    // stored.
                    Func.SetAppCommonProperty("AutoLogin", "0");
                }
                // As in the save-password handler, LoginMCPRO 2 blanks the stored id and passwords
                // after either branch.
                if (Common.LoginMCPRO == 2)
                {
                    Func.SetAppCommonProperty("MemberID", "");
                    Func.SetAppCommonProperty("MemberPwd", "");
                    Func.SetAppCommonProperty("MemberPwd2", "");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Asks for confirmation with DialogWindow(28, ...). Only a true result calls
        /// memberAPI.DoSomething with function type 100 and parameter 1, then publishes
        /// REMOVEHISTORYCACHE with "ALL". Each call is logged.
        /// </summary>
        private void btn_clearData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogWindow dialog_rlc = new DialogWindow(28, true, "", "", true);
                try
                {
                    // The owner is assigned only to a loaded window, which keeps the normal path
                    // out of the catch fallback below.
                    if (Application.Current.MainWindow.IsLoaded)
                    {
                        dialog_rlc.Owner = Application.Current.MainWindow;
                    }
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        dialog_rlc.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                        {
                            dialog_rlc.Owner = MainContent.allSettingWin;
                        }
                    }
                }
                catch (Exception)
                {
                    dialog_rlc.ShowInTaskbar = true;
                    dialog_rlc.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData(("Postfix." + Prop.AppCulture), "").ToString();
                    dialog_rlc.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                dialog_rlc.ShowDialog();
                // GrayWindow(false) runs whether or not the user confirmed, so the dimming is
                // removed on both outcomes.
                MainContent.GrayWindow(false);
                if (dialog_rlc.DialogResult != null && dialog_rlc.DialogResult == true)
                {
                    object param = null;
                    MainContent.memberAPI.DoSomething(100, 1, "", ref param);
                    Func.SystemLogger(LogStatus.INFO, this, new string[] { "DoSomething FuncType=100 Param1=1" });

                    // param is reset to an empty string because it is passed by ref and the
                    // previous call may have replaced it.
                    param = "";
                    MainContent.memberAPI.TopicPublish("REMOVEHISTORYCACHE", 0, "ALL", ref param);
                    Func.SystemLogger(LogStatus.INFO, this, new string[] { "TopicPublish strTopic=REMOVEHISTORYCACHE lParam=0 strParam=ALL" });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Index 0 is stored as "1" and index 1 as "2". Any other index, including -1 when nothing
        /// is selected, is stored as "0".
        /// </summary>
        private void comboBox_systemMsgNotify_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_systemMsgNotify.SelectedIndex == 0)
                {
                    Func.SetAppCommonProperty("SystemAlertMessage", "1");
                }
                else if (comboBox_systemMsgNotify.SelectedIndex == 1)
                {
                    Func.SetAppCommonProperty("SystemAlertMessage", "2");
                }
                else
                {
                    Func.SetAppCommonProperty("SystemAlertMessage", "0");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Stores "1" when ticked and "0" otherwise. An indeterminate (null) state also counts as
        /// unticked.
        /// </summary>
        private void checkBox21_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox21.IsChecked == true)
                {
                    Func.SetAppCommonProperty("SystemUpdateAlertMessage", "1");
                }
                else
                {
                    Func.SetAppCommonProperty("SystemUpdateAlertMessage", "0");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Stores "1" or "0" in the same way, but under the app-update alert key.
        /// </summary>
        private void checkBox11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox11.IsChecked == true)
                {
                    Func.SetAppCommonProperty("AppUpdateAlertMessage", "1");
                }
                else
                {
                    Func.SetAppCommonProperty("AppUpdateAlertMessage", "0");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// An empty box is replaced with 10 before being read, so LockMinute always receives an
        /// integer. DoLock is called only after the new minute value is written.
        /// </summary>
        private void intUpDown_min_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (intUpDown_min.Value == null)
                {
                    intUpDown_min.Value = 10;
                }
                int Minute = intUpDown_min.Value.Value;
                string pwd = Func.GetAppPermanentData("LockPassword", "");
                Func.SetAppPermanentData("LockMinute", Minute.ToString());
                MainContent.self.DoLock();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Only a confirmed dialog changes anything. The box then shows a fixed mask instead of the
        /// password, and the typed password itself is never written to storage.
        /// </summary>
        private void btn_setPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPasswordWindow dialog = new SetPasswordWindow();
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
                if (dialog.DialogResult != null && dialog.DialogResult == true)
                {
                    text_password.Foreground = Brushes.Black;
                    text_password.Text = "●●●●●●●●●●";

                    string pwdText = dialog.text_password1.Password;
                    // The password is hashed as UTF-8 bytes through MD5 and then Base64-encoded.
                    // The 16-byte digest becomes a 24-character string ending in "==", and that
                    // string is stored as LockPassword.
                    MD5 md5 = MD5.Create();
                    byte[] GetBytes = System.Text.Encoding.UTF8.GetBytes(pwdText);
                    string hashbase64 = Convert.ToBase64String(md5.ComputeHash(GetBytes));
                    Func.SetAppPermanentData("LockPassword", hashbase64);
                    // The minute value is saved again here, with null replaced by 10, so
                    // LockMinute exists even if the number box was never edited. DoLock is then
                    // called with both values in place.
                    if (intUpDown_min.Value == null) { intUpDown_min.Value = 10; }
                    int Minute = intUpDown_min.Value.Value;
                    Func.SetAppPermanentData("LockMinute", Minute.ToString());
                    MainContent.self.DoLock();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// LockEnable is stored as "1" or "0". The minute and password rows, with their borders and
        /// separator lines, are shown or collapsed to match. DoLock is called in both cases.
        /// </summary>
        private void checkBox_lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_lock.IsChecked == true)
                {
                    Func.SetAppPermanentData("LockEnable", "1");

                    grid_min.Visibility = Visibility.Visible;
                    border_min.Visibility = Visibility.Visible;
                    grid_pwd.Visibility = Visibility.Visible;
                    border_pwd.Visibility = Visibility.Visible;
                    line_min.Visibility = Visibility.Visible;
                    line_pwd.Visibility = Visibility.Visible;
                    MainContent.self.DoLock();
                }
                else
                {
                    Func.SetAppPermanentData("LockEnable", "0");

                    grid_min.Visibility = Visibility.Collapsed;
                    border_min.Visibility = Visibility.Collapsed;
                    grid_pwd.Visibility = Visibility.Collapsed;
                    border_pwd.Visibility = Visibility.Collapsed;
                    line_min.Visibility = Visibility.Collapsed;
                    line_pwd.Visibility = Visibility.Collapsed;
                    MainContent.self.DoLock();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The three boxes are kept as "1"/"0" strings in MainContent and joined in the
                // order id, password, auto login.
                MainContent.RememberID = checkBox4.IsChecked == true ? "1" : "0";
                MainContent.RememberPassword = checkBox5.IsChecked == true ? "1" : "0";
                MainContent.AutoLogin = checkBox6.IsChecked == true ? "1" : "0";
                string data1 = MainContent.RememberID + MainContent.RememberPassword + MainContent.AutoLogin;
                object param = null;
                // The joined digits are parsed as a decimal number, so leading zeros drop out. For
                // example, id and auto login ticked gives "101", which is 101; only password and
                // auto login gives "011", which is 11; none gives 0.
                MainContent.memberAPI.DoSomething(20, int.Parse(data1), "", ref param);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Rebuilds the three login checkboxes from stored properties and loads MemberID into
        /// Common.loginData.Id on the way.
        /// </summary>
        private void UpdateRememberPwdAndAutoLoginCheckStatus()
        {
            try
            {
                Common.loginData.Id = Func.GetAppCommonProperty("MemberID", "").ToString();
                // A box is ticked only when its flag is "1" and a member id is stored. A "1" flag
                // with an empty id leaves the box unchanged rather than unticking it.
                if (Func.GetAppCommonProperty("RememberID", "0").ToString() == "1")
                {
                    if (Common.loginData.Id != "")
                    {
                        checkBox_saveid.IsChecked = true;
                    }
                }
                else { checkBox_saveid.IsChecked = false; }

                if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "1")
                {
                    if (Common.loginData.Id != "")
                    {
                        checkBox_savepwd.IsChecked = true;
                    }
                }
                else { checkBox_savepwd.IsChecked = false; }

                // AutoLogin defaults to "" where the other flags default to "0". Both defaults
                // lead to the unticked branch.
                if (Func.GetAppCommonProperty("AutoLogin", "").ToString() == "1")
                {
                    if (Common.loginData.Id != "")
                    {
                        checkBox_autologin.IsChecked = true;
                    }
                }
                else { checkBox_autologin.IsChecked = false; }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Ticking shows DialogWindow(26, ...) and then switches to review updates whatever the
        /// dialog returns. Unticking goes back to release-only updates.
        /// </summary>
        private void checkBox2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox2.IsChecked == true)
                {
                    DialogWindow dialog = new DialogWindow(26, true, "", "", true);
                    try
                    {
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            dialog.Owner = Application.Current.MainWindow;
                        }
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                            {
                                dialog.Owner = MainContent.allSettingWin;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dialog.ShowInTaskbar = true;
                        dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData(("Postfix." + Prop.AppCulture), "").ToString();
                    }
                    dialog.ShowDialog();
                    // OnlyRelease is stored inverted relative to the box: ticked writes "0",
                    // unticked writes "1". MainContent.isReviewVersion is kept in step.
                    Func.SetAppCommonProperty("OnlyRelease", "0");
                    MainContent.isReviewVersion = true;
                }
                else
                {
                    Func.SetAppCommonProperty("OnlyRelease", "1");
                    MainContent.isReviewVersion = false;
                }
                // Logs the global UpdateReview value together with OnlyRelease as read back after
                // the write.
                Func.SystemLogger(LogStatus.INFO, null, new string[] { "10 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0", false) + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString() });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Nothing happens unless Common.IsInRole_Administrator is true. Without that role the box
        /// still toggles, but neither the AutoRun property nor the registry is changed.
        /// </summary>
        private void checkBox1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox1.IsChecked == true)
                {
                    if (Common.IsInRole_Administrator)
                    {
                        Func.SetAppCommonProperty("AutoRun", "1");
                        // Writes the Run entry under the current user's key, using Prop.AppID as
                        // the value name. The executable path is built by plain concatenation, so
                        // Prop.AppRootPath must already end with a path separator.
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run", Prop.AppID, Prop.AppRootPath + System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe");
                    }
                }
                else
                {
                    if (Common.IsInRole_Administrator)
                    {
                        Func.SetAppCommonProperty("AutoRun", "0");
                        // Unticking writes an empty string under the same value name rather than
                        // removing the value.
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run", Prop.AppID, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Dispatches on the Group string. Only three group names have an effect, and any other
        /// group is ignored. A null Group throws on ToString, and the exception is caught and
        /// logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "AppManager_UpdateRememberPwdAndAutoLoginCheckStatus")
                {
                    UpdateRememberPwdAndAutoLoginCheckStatus();
                }
                else if (Group.ToString() == "AppManager_ChangeCloseOption")
                {
                    // All three close-option boxes are cleared first, so at most one ends up
                    // ticked. CloseOption "1" ticks hide, "2" ticks close, and "" ticks ask. Any
                    // other stored value leaves all three unticked.
                    checkBox_closeOption_hide.IsChecked = false;
                    checkBox_closeOption_close.IsChecked = false;
                    checkBox_closeOption_ask.IsChecked = false;
                    if (Func.GetAppCommonProperty("CloseOption", "").ToString() == "1")
                    {
                        checkBox_closeOption_hide.IsChecked = true;
                    }
                    if (Func.GetAppCommonProperty("CloseOption", "").ToString() == "2")
                    {
                        checkBox_closeOption_close.IsChecked = true;
                    }
                    if (Func.GetAppCommonProperty("CloseOption", "").ToString() == "")
                    {
                        checkBox_closeOption_ask.IsChecked = true;
                    }
                }
                else if (Group.ToString() == "AppManager_SetHistoryDataPath")
                {
                    SetHistoryDataPath();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void SetHistoryDataPath()
        {
            try
            {
                // A non-empty path is shown in parentheses and the cache-path grid is enabled. An
                // empty path only disables the grid and keeps the earlier text. A null path passes
                // the check and shows "()".
                if (MainContent.History_DataPath != "")
                {
                    textBlock_cachePath.Text = "("+MainContent.History_DataPath+")";
                    grid_cachePath.IsEnabled = true;
                }
                else
                {
                    grid_cachePath.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 讀取設定做為狀態
        /// </summary>
        public static void RestoreOrderStatusAlert()
        {
            try
            {
                // Each alert flag is read as a string that defaults to "0". The response times
                // default to "3" when no value is stored.
                AlertAllCum = Func.GetAppCommonProperty("AlertAllCum", "0").ToString();
                AlertPartCum = Func.GetAppCommonProperty("AlertPartCum", "0").ToString();
                AlertAllCumSound = Func.GetAppCommonProperty("AlertAllCumSound", "0").ToString();
                AlertOrderFail = Func.GetAppCommonProperty("AlertOrderFail", "0").ToString();
                AlertOrderFailSound = Func.GetAppCommonProperty("AlertOrderFailSound", "0").ToString();
                AlertOrderSuccess = Func.GetAppCommonProperty("AlertOrderSuccess", "0").ToString();
                AlertOrderSuccessSound = Func.GetAppCommonProperty("AlertOrderSuccessSound", "0").ToString();
                AlertOrderNoResponse = Func.GetAppCommonProperty("AlertOrderNoResponse", "0").ToString();
                AlertOrderNoResponseTime = 3;
                // TryParse sets its out value to 0 when parsing fails, so the 3 assigned above
                // survives only a successful parse. For example, a stored "abc" yields 0, while a
                // missing key reads as "3" and yields 3.
                int.TryParse(Func.GetAppCommonProperty("AlertOrderNoResponseTime", "3").ToString(), out AlertOrderNoResponseTime);
                AlertMarketNoResponse = Func.GetAppCommonProperty("AlertMarketNoResponse", "0").ToString();
                AlertMarketNoResponseTime = 3;
                int.TryParse(Func.GetAppCommonProperty("AlertMarketNoResponseTime", "3").ToString(), out AlertMarketNoResponseTime);

                Func.SystemLogger(LogStatus.INFO, Application.Current, new string[] {
                    "[RestoreOrderStatusAlert] " +
                    "AlertAllCum=" + AlertAllCum + " AlertPartCum=" + AlertPartCum + " AlertOrderFail=" + AlertOrderFail + " AlertOrderSuccess=" + AlertOrderSuccess + " " +
                    "AlertOrderNoResponse=" + AlertOrderNoResponse + " AlertMarketNoResponse=" + AlertMarketNoResponse + " AlertOrderNoResponseTime=" + AlertOrderNoResponseTime + " " +
                    "AlertMarketNoResponseTime=" + AlertMarketNoResponseTime + " AlertAllCumSound=" + AlertAllCumSound + " AlertOrderFailSound=" + AlertOrderFailSound + " " +
                    "AlertOrderSuccessSound="+AlertOrderSuccessSound
                });
                // SetOrderStatusAlert is called only after every field has been loaded and logged,
                // so it always sees the restored values.
                SetOrderStatusAlert();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public static void TradeAdvAPIConnect()
        {
            Func.SystemLogger(LogStatus.INFO, Application.Current, new string[] { "[TradeAdvAPIConnect]" });
            // Starts Common.TrackingTradeAdvAPIConnect on a new thread and returns at once, after
            // only the log line. A thread created this way is a foreground thread by default.
            new Thread(() => Common.TrackingTradeAdvAPIConnect()).Start();
        }

    }
}
