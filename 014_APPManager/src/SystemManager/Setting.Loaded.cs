/*
 * Fills the settings panel from stored values when it loads, and writes a few of those settings
 * back when the user changes them. The Loaded handler first sets which rows and sections are
 * visible, using the version type, the system name and stored flags. It then sets the alert,
 * login, theme, font and startup controls from stored string properties, where "1" means on. Once
 * visibility is settled, it records each visible section heading's vertical offset a single time
 * and then sends a command message. The lock-workstation checkbox and the idle-minutes spinner
 * save their values and restart or dispose the shared idle timer on MainContent.self, and the
 * sound-file picker stores a chosen WAV path; every handler logs exceptions instead of throwing.
 */
using I4Framework;
using static I4Framework.Define;
using ReadINI;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// The steps run in order: visibility rules, then control values, then offset measurement.
        /// Offsets depend on which headings the earlier steps left visible, so the visibility rules
        /// must come before the measurement block.
        /// </summary>
        private void Setting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // For the OEM version type with its auto-login flag "0", the auto-login row is
                // hidden, except when the system name starts with either of the two excluded
                // prefixes.
                if ((Common.version_type == Common.VersionType.EvviViaOEM) && (Common.oem_enable_auto_login == "0") && (!MainContent.TCSystemName.StartsWith("AlgoMaster")) && (!MainContent.TCSystemName.StartsWith("AlgoM2")))
                {
                    border_autoLogin.Visibility = Visibility.Collapsed;
                    grid_autoLogin.Visibility = Visibility.Collapsed;
                    line_autoLogin.Visibility = Visibility.Collapsed;
                    // If remember-password is also off, the login-setting heading and its border
                    // are collapsed too. Otherwise only the remember-password row is shown.
                    if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "0").ToString() == "0")
                    {
                        grid_rememberPwd.Visibility = Visibility.Collapsed;
                        text_loginSetting.Visibility = Visibility.Collapsed;
                        border_loginSetting.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        grid_rememberPwd.Visibility = Visibility.Visible;
                    }
                }
                // The TW version type hides auto-login whatever the earlier block decided, and it
                // forces the remember-ID row and its separator visible.
                if (Common.version_type == Common.VersionType.TW)
                {
                    border_autoLogin.Visibility = Visibility.Collapsed;
                    grid_autoLogin.Visibility = Visibility.Collapsed;
                    line_autoLogin.Visibility = Visibility.Collapsed;
                    border_rememberID.Visibility = Visibility.Visible;
                    line_rememberID.Visibility = Visibility.Visible;
                }
                // EnableAutoLogin defaults to "0", so when nothing is stored the auto-login row is
                // hidden for every version type. None of these blocks sets the auto-login row back
                // to Visible, so the XAML default applies only when no block collapses it.
                if (Func.GetAppGlobalPermanentData("EnableAutoLogin", "0") == "0")
                {
                    border_autoLogin.Visibility = Visibility.Collapsed;
                    grid_autoLogin.Visibility = Visibility.Collapsed;
                    line_autoLogin.Visibility = Visibility.Collapsed;
                    if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "0").ToString() == "0")
                    {
                        grid_rememberPwd.Visibility = Visibility.Collapsed;
                        text_loginSetting.Visibility = Visibility.Collapsed;
                        border_loginSetting.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        grid_rememberPwd.Visibility = Visibility.Visible;
                    }
                }
                // The auto-update row is touched only for the OEM type outside the excluded
                // prefixes. For other versions it keeps its XAML visibility.
                if ((Common.version_type == Common.VersionType.EvviViaOEM) && (!MainContent.TCSystemName.StartsWith("AlgoMaster")) && (!MainContent.TCSystemName.StartsWith("AlgoM2")))
                {
                    if (Func.GetAppGlobalPermanentData("EnableAutoUpdateApp", "0") == "0")
                    {
                        grid_autoUpdateApp.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        grid_autoUpdateApp.Visibility = Visibility.Visible;
                    }
                }

                // Each missing alert WAV in the culture folder hides its sound checkbox and
                // relabels the matching alert checkbox with resource SM.k209, which falls back to
                // "Enable". The two no-response checkboxes get that label when any one of the
                // three files is missing.
                if (!File.Exists(Prop.AppCulturePath + @"alert_ordercum.wav"))
                {
                    checkBox_allCum_sound.Visibility = Visibility.Collapsed;
                    checkBox_allCum.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_orderNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_marketNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                }
                if (!File.Exists(Prop.AppCulturePath + @"alert_orderfail.wav"))
                {
                    checkBox_orderFail_sound.Visibility = Visibility.Collapsed;
                    checkBox_orderFail.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_orderNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_marketNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                }

                if (!File.Exists(Prop.AppCulturePath + @"alert_orderok.wav"))
                {
                    checkBox_orderSuccess_sound.Visibility = Visibility.Collapsed;
                    checkBox_orderSuccess.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_orderNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    checkBox_marketNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                }

                // These fields hold the raw stored strings and are compared with "1" when the
                // checkboxes are set below. Missing properties fall back to "0", so those alerts
                // start off.
                AlertAllCum = Func.GetAppCommonProperty("AlertAllCum", "0").ToString();
                AlertPartCum = Func.GetAppCommonProperty("AlertPartCum", "0").ToString();
                AlertAllCumSound = Func.GetAppCommonProperty("AlertAllCumSound", "0").ToString();
                AlertOrderFail = Func.GetAppCommonProperty("AlertOrderFail", "0").ToString();
                AlertOrderFailSound = Func.GetAppCommonProperty("AlertOrderFailSound", "0").ToString();
                AlertOrderSuccess = Func.GetAppCommonProperty("AlertOrderSuccess", "0").ToString();
                AlertOrderSuccessSound = Func.GetAppCommonProperty("AlertOrderSuccessSound", "0").ToString();
                AlertOrderNoResponse = Func.GetAppCommonProperty("AlertOrderNoResponse", "0").ToString();
                // The preset 3 does not survive a failed parse, because int.TryParse sets its out
                // value to 0. For example, stored "abc" gives 0. The default "3" only covers a
                // missing property. A 0 is then skipped by the Minimum check further down.
                AlertOrderNoResponseTime = 3;
                int.TryParse(Func.GetAppCommonProperty("AlertOrderNoResponseTime", "3").ToString(), out AlertOrderNoResponseTime);
                AlertMarketNoResponse = Func.GetAppCommonProperty("AlertMarketNoResponse", "0").ToString();
                AlertMarketNoResponseTime = 3;
                int.TryParse(Func.GetAppCommonProperty("AlertMarketNoResponseTime", "3").ToString(), out AlertMarketNoResponseTime);
                // The message alert defaults to "1", so unlike the other alerts it starts on when
                // nothing is stored.
                AlertMessage = Func.GetAppCommonProperty("AlertMessage", "1").ToString();
                AlertMessageTime = 3;
                int.TryParse(Func.GetAppCommonProperty("AlertMessageTime", "3").ToString(), out AlertMessageTime);
                AlertMessageSound = Func.GetAppCommonProperty("AlertMessageSound", "0").ToString();
                AlertMessageSoundFile = Func.GetAppCommonProperty("AlertMessageSoundFile", "").ToString();
                // An empty or missing custom path falls back to tada.wav in the culture folder,
                // and the label is cleared so no custom file appears selected. The fallback path
                // is only held in the field and logged, not written back to the stored property.
                if (AlertMessageSoundFile == "" || !File.Exists(AlertMessageSoundFile))
                {
                    AlertMessageSoundFile = Prop.AppCulturePath + @"tada.wav";
                    text_alertMessage_select_file.Text = "";
                    if (File.Exists(AlertMessageSoundFile))
                    {
                        Func.SystemLogger(LogStatus.SYS, Application.Current, "set AlertMessageSoundFile=" + AlertMessageSoundFile);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.SYS, Application.Current, "AlertMessageSoundFile (tada.wav) not exist " + AlertMessageSoundFile);
                    }
                }
                else
                {
                    // The label shows only the file name. For example, D:\a\ding.wav is shown as
                    // ding.wav.
                    FileInfo file_info = new System.IO.FileInfo(AlertMessageSoundFile);
                    text_alertMessage_select_file.Text = file_info.Name;
                    Func.SystemLogger(LogStatus.SYS, this, "set AlertMessageSoundFile=" + AlertMessageSoundFile);
                }

                checkBox_allCum.IsChecked = AlertAllCum == "1";
                checkBox_allCum_sound.IsChecked = AlertAllCumSound == "1";
                checkBox_partCum.IsChecked = AlertPartCum == "1";
                checkBox_orderFail.IsChecked = AlertOrderFail == "1";
                checkBox_orderFail_sound.IsChecked = AlertOrderFailSound == "1";
                checkBox_orderSuccess.IsChecked = AlertOrderSuccess == "1";
                checkBox_orderSuccess_sound.IsChecked = AlertOrderSuccessSound == "1";
                checkBox_orderNoResponse.IsChecked = AlertOrderNoResponse == "1";
                checkBox_marketNoResponse.IsChecked = AlertMarketNoResponse == "1";
                // The test is strictly greater than Minimum, so a stored value equal to or below
                // the spinner's Minimum is not applied and the spinner keeps its current value.
                // For example, with Minimum 1 a stored 1 is ignored.
                if (AlertOrderNoResponseTime > int_orderNoRespose.Minimum) { int_orderNoRespose.Value = AlertOrderNoResponseTime; }
                if (AlertMarketNoResponseTime > int_marketNoRespose.Minimum) { int_marketNoRespose.Value = AlertMarketNoResponseTime; }
                checkBox_alertMessage.IsChecked = AlertMessage == "1";
                if (AlertMessageTime > int_alertMessage_time.Minimum) { int_alertMessage_time.Value = AlertMessageTime; }

                // checkBox4, checkBox5 and checkBox6 mirror MainContent's remember-ID,
                // remember-password and auto-login strings. Only "1" checks them.
                checkBox4.IsChecked = MainContent.RememberID == "1";
                checkBox5.IsChecked = MainContent.RememberPassword == "1";
                checkBox6.IsChecked = MainContent.AutoLogin == "1";
                if (Func.GetAppCommonProperty("NoSuspend", "0").ToString() == "1")
                {
                    checkBox_noSuspend.IsChecked = true;
                }
                else
                {
                    checkBox_noSuspend.IsChecked = false;
                }
                if (Func.GetAppCommonProperty("NoScreenSaver", "0").ToString() == "1")
                {
                    checkBox_noScreenSaver.IsChecked = true;
                }
                else
                {
                    checkBox_noScreenSaver.IsChecked = false;
                }
                // These manager modes, CTP, and main window postfix "4" drop the lock and hotkey
                // sections. The notify heading's top margin is then 15 for postfix "4" and 12 for
                // the others.
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || Common.isCTP || MainContent.MainWindowPostfix == "4")
                {
                    title_lock.Visibility = Visibility.Collapsed;
                    border_lock.Visibility = Visibility.Collapsed;
                    text_hotkey.Visibility = Visibility.Collapsed;
                    border_hotkey.Visibility = Visibility.Collapsed;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        text_notify.Margin = new Thickness(20, 15, 20, 0);
                    }
                    else
                    {
                        text_notify.Margin = new Thickness(20, 12, 20, 0);
                    }
                }
                // UpdateBeta "1" or "2" shows the beta option, and any other value hides all four
                // beta elements.
                if (MainContent.UpdateBeta == "1" || MainContent.UpdateBeta == "2")
                {
                    beta_check.Visibility = Visibility.Visible;
                    border_beta_check.Visibility = Visibility.Visible;
                    beta_line.Visibility = Visibility.Visible;
                    grid_updateBeta.Visibility = Visibility.Visible;
                }
                else
                {
                    beta_check.Visibility = Visibility.Collapsed;
                    border_beta_check.Visibility = Visibility.Collapsed;
                    beta_line.Visibility = Visibility.Collapsed;
                    grid_updateBeta.Visibility = Visibility.Collapsed;
                }
                // UpdateBeta "2" keeps the beta option visible but locks it. The checkbox and grid
                // are disabled and the border shows the No cursor.
                if (MainContent.UpdateBeta == "2")
                {
                    checkBox2.IsEnabled = false;
                    grid_updateBeta.IsEnabled = false;
                    border_beta_check.Cursor = Cursors.No;
                }
                // This runs after checkBox4 to checkBox6 have been set from MainContent, so it
                // sees the loaded values.
                UpdateRememberPwdAndAutoLoginCheckStatus();

                // Any theme value other than "Dark", including an empty one, checks the white
                // option.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    checkBox_white.IsChecked = false;
                    checkBox_black.IsChecked = true;
                }
                else
                {
                    checkBox_white.IsChecked = true;
                    checkBox_black.IsChecked = false;
                }
                // FontSize defaults to "1". A stored value outside "1" to "3" leaves all three
                // font checkboxes as they were.
                string font_size = Func.GetAppGlobalPermanentData("FontSize", "1");
                if (font_size == "1")
                {
                    checkBox_fontSmall.IsChecked = true;
                    checkBox_fontMedium.IsChecked = false;
                    checkBox_fontBig.IsChecked = false;
                }
                else if (font_size == "2")
                {
                    checkBox_fontSmall.IsChecked = false;
                    checkBox_fontMedium.IsChecked = true;
                    checkBox_fontBig.IsChecked = false;
                }
                else if (font_size == "3")
                {
                    checkBox_fontSmall.IsChecked = false;
                    checkBox_fontMedium.IsChecked = false;
                    checkBox_fontBig.IsChecked = true;
                }

                if (Func.GetAppGlobalPermanentData("AutoTimeRevise", "0") == "1")
                {
                    checkBox_autoTimeRevise.IsChecked = true;
                }
                else
                {
                    checkBox_autoTimeRevise.IsChecked = false;
                }

                // The auto-run value is loaded for every system, but its row is shown only by the
                // system-name check below.
                if (Func.GetAppGlobalPermanentData("StartAutoRunMC", "0") == "1")
                {
                    checkBox_autoRunMC.IsChecked = true;
                }
                else
                {
                    checkBox_autoRunMC.IsChecked = false;
                }
                // This inner try keeps a failure in the system-name rules from skipping the offset
                // measurement and the final message. Such a failure is logged here instead.
                try
                {
                    // The first two checks use the stored global system name, not
                    // MainContent.TCSystemName. When nothing is stored it is "", which matches
                    // neither prefix, so both of those branches are skipped.
                    string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                    if (TCSystemName.StartsWith("TORTEZO"))
                    {
                        // The trade-password row needs both the "1" flag and a non-empty broker
                        // account. If either is missing the row is collapsed.
                        if (MainContent.NeedTradePassword == "1" && MainContent.NeedTradePassword_BrokerAcc != "")
                        {
                            line_tradePwd.Visibility = Visibility.Visible;
                            border_tradePwd.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            line_tradePwd.Visibility = Visibility.Collapsed;
                            border_tradePwd.Visibility = Visibility.Collapsed;
                        }
                    }
                    if (TCSystemName.StartsWith("MCTraderSYTAVO"))
                    {
                        text_report.Visibility = Visibility.Collapsed;
                        border_report.Visibility = Visibility.Collapsed;
                    }
                    // The auto-run row is shown when either the system name prefix or the version
                    // type matches, and it is collapsed for all other systems.
                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        border_autoRunMC.Visibility = Visibility.Visible;
                        line_autoRunMC.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        border_autoRunMC.Visibility = Visibility.Collapsed;
                        line_autoRunMC.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // Offsets are measured only while the dictionary is empty, so they are recorded on
                // the first load and kept on later Loaded events.
                if (systemSetting_offset.Count == 0)
                {
                    // Each visible heading's top is translated into this control's coordinates and
                    // stored 10 units higher. For example, a heading at Y 250 is stored as 240. A
                    // hidden heading gets no entry.
                    UIElement RelativeTo = this;
                    Point relativePoint = new Point(0, 0);
                    if (text_notify.Visibility == Visibility.Visible)
                    {
                        relativePoint = text_notify.TranslatePoint(new Point(0, 0), RelativeTo);
                        systemSetting_offset["notify"] = relativePoint.Y - 10;
                    }
                    if (text_loginSetting.Visibility == Visibility.Visible)
                    {
                        relativePoint = text_loginSetting.TranslatePoint(new Point(0, 0), RelativeTo);
                        systemSetting_offset["loginSetting"] = relativePoint.Y - 10;
                    }
                    if (title_password.Visibility == Visibility.Visible)
                    {
                        relativePoint = title_password.TranslatePoint(new Point(0, 0), RelativeTo);
                        systemSetting_offset["password"] = relativePoint.Y - 10;
                    }
                    if (text_report.Visibility == Visibility.Visible)
                    {
                        relativePoint = text_report.TranslatePoint(new Point(0, 0), RelativeTo);
                        systemSetting_offset["report"] = relativePoint.Y - 10;
                    }
                    if (text_alert.Visibility == Visibility.Visible)
                    {
                        relativePoint = text_alert.TranslatePoint(new Point(0, 0), RelativeTo);
                        systemSetting_offset["alert"] = relativePoint.Y - 10;
                    }
                    if (text_closeOption.Visibility == Visibility.Visible)
                    {
                        relativePoint = text_closeOption.TranslatePoint(new Point(0, 0), RelativeTo);
                        systemSetting_offset["closeOption"] = relativePoint.Y - 10;
                    }
                    if (text_colorTheme.Visibility == Visibility.Visible)
                    {
                        relativePoint = text_colorTheme.TranslatePoint(new Point(0, 0), RelativeTo);
                        systemSetting_offset["colorTheme"] = relativePoint.Y - 10;
                    }
                    if (text_language.Visibility == Visibility.Visible)
                    {
                        relativePoint = text_language.TranslatePoint(new Point(0, 0), RelativeTo);
                        systemSetting_offset["language"] = relativePoint.Y - 10;
                    }
                    if (text_other.Visibility == Visibility.Visible)
                    {
                        relativePoint = text_other.TranslatePoint(new Point(0, 0), RelativeTo);
                        systemSetting_offset["other"] = relativePoint.Y - 10;
                    }
                }
                // The command is sent last, after the visibility changes and the offsets are in
                // place.
                Func.SendMessage(this, MessageType.Command, null, "ChangeSettingButtonVisibility");
            }
            catch (Exception ex)
            {
                // Any failure outside the inner try is only logged, which can leave the panel
                // partly filled.
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves "1" or "0" and then starts the idle timer or tears it down right away, so the
        /// change takes effect without a restart.
        /// </summary>
        private void checkBox_lockWorkStation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string lockWS = "";
                if (checkBox_lockWorkStation.IsChecked == true)
                {
                    lockWS = "1";
                }
                else
                {
                    lockWS = "0";
                }
                Func.SetAppCommonProperty("LockWorkStation", lockWS);
                if (lockWS == "1")
                {
                    MainContent.self.SetIdleTimer();
                }
                else
                {
                    // The null check covers a timer that was never started. Setting the field to
                    // null lets a later enable create a new timer.
                    if (MainContent.self.idleTimer != null)
                    {
                        MainContent.self.idleTimer.Dispose();
                        MainContent.self.idleTimer = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The spinner's nullable Value is read with .Value. If the spinner is empty that throws,
        /// the catch logs it, and nothing is saved.
        /// </summary>
        private void intUpDown_idleMin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                int minute = intUpDown_idleMin.Value.Value;
                // The setting is stored in minutes but MainContent gets seconds. For example, 5
                // becomes 300.
                Func.SetAppCommonProperty("LockIdleTime", minute.ToString());
                MainContent.self.LockIdleTime = minute * 60;
                // The timer is rebuilt only when locking is on. The old timer is disposed before
                // SetIdleTimer, so the new interval replaces it.
                if (Func.GetAppCommonProperty("LockWorkStation", "0").ToString() == "1")
                {
                    if (MainContent.self.idleTimer != null)
                    {
                        MainContent.self.idleTimer.Dispose();
                        MainContent.self.idleTimer = null;
                    }
                    MainContent.self.SetIdleTimer();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Text_alertMessage_sound_file_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string selectedFileName = "";
                // This is a Windows Forms dialog limited to .wav files that opens in the user's
                // Documents folder. Its title comes from resource SM.k271, with "Select File" as
                // the fallback.
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = "WAV file|*.wav";
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.Title = Func.GetResource("SM.k271", "Select File").ToString();

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    selectedFileName = dialog.FileName;
                }

                // Cancelling keeps the saved file and its label. A chosen file clears them before
                // it is checked.
                if (selectedFileName == "")
                {
                    return;
                }
                // The stored path is cleared before the existence check. If the chosen file does
                // not exist, the property stays empty and the label stays blank, so the next load
                // falls back to tada.wav.
                text_alertMessage_select_file.Text = "";
                Func.SetAppCommonProperty("AlertMessageSoundFile", "");

                // When the file exists, its full path is stored and kept in the field, and the
                // label shows only its name.
                if (File.Exists(selectedFileName))
                {
                    AlertMessageSoundFile = selectedFileName;
                    Func.SetAppCommonProperty("AlertMessageSoundFile", AlertMessageSoundFile);
                    FileInfo file_info = new System.IO.FileInfo(AlertMessageSoundFile);
                    text_alertMessage_select_file.Text = file_info.Name;
                    Func.SystemLogger(LogStatus.SYS, this, "set AlertMessageSoundFile=" + selectedFileName);
                }
                else
                {
                    Func.SystemLogger(LogStatus.SYS, this, "AlertMessageSoundFile not exist " + selectedFileName);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
