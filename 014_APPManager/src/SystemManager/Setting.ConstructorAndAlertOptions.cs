/*
 * Builds the settings panel. The constructor reads each stored option through Func's stores
 * (common properties, permanent data and global permanent data). It sets the matching checkbox,
 * combo box, up-down or row visibility, and attaches the handlers that write changes back only
 * after that. Which rows appear depends on MainContent and Common flags. The handlers persist each
 * change under a key in one of those stores, and the big-font handler then opens a modal dialog
 * owned by whichever host window is loaded.
 */
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using I4Framework;
using ICSharpCode.AvalonEdit;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReadINI;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using TCoreAPI;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        string tick_downloader_exe_path = "";

        /// <summary>
        /// Each control's state is loaded before its change handler is attached, so loading a saved
        /// value never looks like a user edit. Part of the setup sits in a try block and part
        /// outside it. A failure inside the try is logged and skips the remaining subscriptions in
        /// that block, but everything after the catch still runs.
        /// </summary>
        public Setting()
        {
            InitializeComponent();
            self = this;

            // For NewAppManager "1" or "2", or MainWindowPostfix "4", the group box is collapsed
            // and the scroll viewer margin zeroed so the content fills the freed space.
            if(MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);
            }

            // Registers the panel with Func under three message names; a sender must use exactly
            // these names to reach it.
            Func.RegisterMessage(this, "AppManager_UpdateRememberPwdAndAutoLoginCheckStatus");
            Func.RegisterMessage(this, "AppManager_ChangeCloseOption");
            Func.RegisterMessage(this, "AppManager_SetHistoryDataPath");

            // The hotkey row is hidden in every host, and the report row is always shown.
            this.text_hotkey.Visibility = Visibility.Collapsed;
            this.border_hotkey.Visibility = Visibility.Collapsed;

            this.text_report.Visibility = Visibility.Visible;
            this.border_report.Visibility = Visibility.Visible;

            // Same host test as above plus Common.isCTP; it also hides the lock row and moves the
            // notify heading up, with a top margin of 15 under MainWindowPostfix "4" and 12
            // otherwise.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || Common.isCTP || MainContent.MainWindowPostfix=="4")
            {
                this.title_lock.Visibility = Visibility.Collapsed;
                this.border_lock.Visibility = Visibility.Collapsed;

                this.text_hotkey.Visibility = Visibility.Collapsed;
                this.border_hotkey.Visibility = Visibility.Collapsed;

                if (MainContent.MainWindowPostfix == "4")
                {
                    this.text_notify.Margin = new Thickness(20, 15, 20, 0);
                }
                else
                {
                    this.text_notify.Margin = new Thickness(20, 12, 20, 0);
                }
            }

            //如果開啟直接到設定視窗
            if (MainContent.DoNotShowMainWindow == "1")
            {   
                this.text_closeOption.Visibility = Visibility.Collapsed;
                this.border_closeOption.Visibility = Visibility.Collapsed;
            }

            try
            {
                this.Loaded += Setting_Loaded;

                // AutoRun defaults to "", so a missing key leaves checkBox1 unchecked.
                if (Func.GetAppCommonProperty("AutoRun", "").ToString() == "1")
                {
                    checkBox1.IsChecked = true;
                }

                // checkBox2 is checked when OnlyRelease is "0" or MainContent.UpdateBeta is "2"; a
                // missing OnlyRelease reads as "1", so only UpdateBeta can check it then.
                if (Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0" || MainContent.UpdateBeta == "2")
                {
                    checkBox2.IsChecked = true;
                }

                checkBox1.Click += checkBox1_Click;
                checkBox2.Click += checkBox2_Click;

                checkBox4.Click += checkBox_Click;
                checkBox5.Click += checkBox_Click;
                checkBox6.Click += checkBox_Click;

                checkBox_autologin.Click += checkBox_autologin_Click;
                checkBox_saveid.Click += CheckBox_saveid_Click;
                checkBox_savepwd.Click += checkBox_savepwd_Click;
                checkBox_autoRunMC.Click += CheckBox_autoRunMC_Click;                
                checkBox_autoUpdateApp.Click += checkBox_autoUpdateApp_Click;

                checkBox_allCum.Click += checkBox_allCum_Click;
                checkBox_allCum_sound.Click += CheckBox_allCum_sound_Click;

                checkBox_partCum.Click += checkBox_partCum_Click;

                checkBox_orderFail.Click += checkBox_orderFail_Click;
                checkBox_orderFail_sound.Click += CheckBox_orderFail_sound_Click;

                checkBox_orderSuccess.Click += checkBox_orderSuccess_Click;
                checkBox_orderSuccess_sound.Click += CheckBox_orderSuccess_sound_Click;

                checkBox_orderNoResponse.Click += checkBox_orderNoResponse_Click;
                checkBox_marketNoResponse.Click += checkBox_marketNoResponse_Click;

                // All three close options are cleared first and then at most one is checked: "1"
                // hide, "2" close, empty or missing ask; any other stored value leaves none
                // checked.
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

                checkBox_closeOption_hide.Click += checkBox_closeOption_hide_Click;
                checkBox_closeOption_close.Click += checkBox_closeOption_close_Click;
                checkBox_closeOption_ask.Click += checkBox_closeOption_ask_Click;

                checkBox_white.Click += CheckBox_white_Click;
                checkBox_black.Click += CheckBox_black_Click;
                checkBox_fontSmall.Click += CheckBox_fontSmall_Click;
                checkBox_fontMedium.Click += CheckBox_fontMedium_Click;
                checkBox_fontBig.Click += CheckBox_fontBig_Click;
                checkBox_autoTimeRevise.Click += CheckBox_autoTimeRevise_Click;

                int_orderNoRespose.ValueChanged += int_orderNoRespose_ValueChanged;
                int_marketNoRespose.ValueChanged += int_marketNoRespose_ValueChanged;

                //舊版本台灣API由TCoreAPI2處理
                if (Common.version_type == Common.VersionType.TW)
                {
                    // Only the TW version type wires the alert handlers and shows the alert rows;
                    // for other types these rows keep their markup visibility.
                    int_alertMessage_time.ValueChanged += Int_alertTime_ValueChanged;
                    checkBox_alertMessage.Click += CheckBox_alert_Click;
                    checkBox_alertMessage_sound.Click += CheckBox_alertMessage_sound_Click;
                    text_alertMessage_sound_file.MouseLeftButtonUp += Text_alertMessage_sound_file_MouseLeftButtonUp;
                    grid_alertTime.Visibility = Visibility.Visible;
                    text_alert.Visibility = Visibility.Visible;
                    border_alert.Visibility = Visibility.Visible;
                }

                // With NewAppManager "2" the lock controls get no handlers and are not loaded from
                // storage.
                if (MainContent.NewAppManager != "2")
                {
                    checkBox_lock.Click += checkBox_lock_Click;
                    btn_setPassword.Click += btn_setPassword_Click;
                    btn_clearData.Click += btn_clearData_Click;
                    btn_clearUserData.Click += btn_clearUserData_Click;
                    btn_clearMC.Click += btn_clearMC_Click;

                    // LockEnable "1" checks the lock box and reveals the minute and password rows
                    // with their divider lines; otherwise those keep their markup visibility.
                    if (Func.GetAppPermanentData("LockEnable", "") == "1")
                    {
                        checkBox_lock.IsChecked = true;

                        grid_min.Visibility = Visibility.Visible;
                        border_min.Visibility = Visibility.Visible;
                        grid_pwd.Visibility = Visibility.Visible;
                        border_pwd.Visibility = Visibility.Visible;

                        line_min.Visibility = Visibility.Visible;
                        line_pwd.Visibility = Visibility.Visible;

                    }

                    // The stored password is never displayed: any non-empty value shows a fixed
                    // black mask, and an empty one shows the red "not set" resource text.
                    if (Func.GetAppPermanentData("LockPassword", "") != "")
                    {
                        text_password.Foreground = Brushes.Black;
                        text_password.Text = "●●●●●●●●●●";
                    }
                    else
                    {
                        text_password.Foreground = Brushes.Red;
                        text_password.Text = Func.GetResource("SM.k219", "Not set").ToString();
                    }
                   

                    // A missing or non-numeric LockMinute fails TryParse and leaves the up-down at
                    // its markup value. ValueChanged is attached only afterwards, so this
                    // assignment does not reach the handler.
                    int min = 0;
                    if (int.TryParse(Func.GetAppPermanentData("LockMinute",""), out min))
                    {
                        intUpDown_min.Value = min;
                    }
                    
                    intUpDown_min.ValueChanged += intUpDown_min_ValueChanged;
                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace, then execution continues after the try, so the
                // settings below still load.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // Both update-notification options default to "1", so a missing key shows them
            // checked.
            if (Func.GetAppCommonProperty("AppUpdateAlertMessage", "1").ToString() == "1")
            {
                checkBox11.IsChecked = true;
            }

            if (Func.GetAppCommonProperty("SystemUpdateAlertMessage", "1").ToString() == "1")
            {
                checkBox21.IsChecked = true;
            }

            // Maps SystemAlertMessage to the combo index: "1" or missing gives 0, "2" gives 1, and
            // any other value, for example "0", gives 2.
            if (Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
            {
                comboBox_systemMsgNotify.SelectedIndex = 0;
            }
            else if(Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "2")
            {
                comboBox_systemMsgNotify.SelectedIndex = 1;
            }
            else
            {
                comboBox_systemMsgNotify.SelectedIndex = 2;
            }

            // AutoUpdateApp defaults to "0"; its Click handler was already attached inside the try
            // above.
            if (Func.GetAppCommonProperty("AutoUpdateApp", "0").ToString() == "1")
            {
                checkBox_autoUpdateApp.IsChecked = true;
            }


            // Attached after the initial states; SelectionChanged does fire when SelectedIndex is
            // set from code, so this order keeps the loaded index from reaching the handler.
            checkBox11.Click += checkBox11_Click;
            checkBox21.Click += checkBox21_Click;
            comboBox_systemMsgNotify.SelectionChanged += comboBox_systemMsgNotify_SelectionChanged;

            checkBox_noSuspend.Click += checkBox_noSuspend_Click;
            checkBox_noScreenSaver.Click += checkBox_noScreenSaver_Click;
            checkBox_lockWorkStation.Click += checkBox_lockWorkStation_Click;

            checkBox_tradeReconnect.Click += CheckBox_tradeReconnect_Click;

            grid_clearData.MouseLeftButtonUp += grid_clearData_MouseLeftButtonUp;
            grid_clearUserData.MouseLeftButtonUp += grid_clearUserData_MouseLeftButtonUp;
            grid_clearMC.MouseLeftButtonUp += grid_clearMC_MouseLeftButtonUp;
            grid_changePassword.MouseLeftButtonUp += grid_changePassword_MouseLeftButtonUp;
            grid_autoLogin.MouseLeftButtonUp += grid_autoLogin_MouseLeftButtonUp;
            grid_rememberID.MouseLeftButtonUp += Grid_rememberID_MouseLeftButtonUp;
            grid_rememberPwd.MouseLeftButtonUp += grid_rememberPwd_MouseLeftButtonUp;
            grid_autoRunMC.MouseLeftButtonUp += grid_autoRunMC_MouseLeftButtonUp;
            grid_appUpdateNotify.MouseLeftButtonUp += grid_appUpdateNotify_MouseLeftButtonUp;
            grid_systemUpdateNotify.MouseLeftButtonUp += grid_systemUpdateNotify_MouseLeftButtonUp;
            grid_updateBeta.MouseLeftButtonUp += grid_updateBeta_MouseLeftButtonUp;
            grid_noSuspend.MouseLeftButtonUp += grid_noSuspend_MouseLeftButtonUp;
            grid_noScreenSaver.MouseLeftButtonUp += grid_noScreenSaver_MouseLeftButtonUp;
            grid_autoUpdateApp.MouseLeftButtonUp += grid_autoUpdateApp_MouseLeftButtonUp;
            grid_allCum.MouseLeftButtonUp += grid_allCum_MouseLeftButtonUp;
            grid_partCum.MouseLeftButtonUp += grid_partCum_MouseLeftButtonUp;
            grid_orderFail.MouseLeftButtonUp += grid_orderFail_MouseLeftButtonUp;
            grid_orderSuccess.MouseLeftButtonUp += grid_orderSuccess_MouseLeftButtonUp;
            grid_orderNoRespose.MouseLeftButtonUp += grid_orderNoRespose_MouseLeftButtonUp;
            grid_marketNoRespose.MouseLeftButtonUp += grid_marketNoRespose_MouseLeftButtonUp;

            grid_closeOption_hide.MouseLeftButtonUp += grid_closeOption_hide_MouseLeftButtonUp;
            grid_closeOption_close.MouseLeftButtonUp += grid_closeOption_close_MouseLeftButtonUp;
            grid_closeOption_ask.MouseLeftButtonUp += grid_closeOption_ask_MouseLeftButtonUp;
            grid_white.MouseLeftButtonUp += Grid_white_MouseLeftButtonUp;
            grid_black.MouseLeftButtonUp += Grid_black_MouseLeftButtonUp;
            grid_chs.MouseLeftButtonUp += grid_chs_MouseLeftButtonUp;
            grid_cht.MouseLeftButtonUp += grid_cht_MouseLeftButtonUp;
            grid_us.MouseLeftButtonUp += grid_us_MouseLeftButtonUp;
            grid_tradePwd.MouseLeftButtonUp += Grid_tradePwd_MouseLeftButtonUp;
            grid_fontSmall.MouseLeftButtonUp += Grid_fontSmall_MouseLeftButtonUp;
            grid_fontMedium.MouseLeftButtonUp += Grid_fontMedium_MouseLeftButtonUp;
            grid_fontBig.MouseLeftButtonUp += Grid_fontBig_MouseLeftButtonUp;
            grid_lockWorkStation.MouseLeftButtonUp += Grid_lockWorkStation_MouseLeftButtonUp;
            grid_tradeReconnect.MouseLeftButtonUp += Grid_tradeReconnect_MouseLeftButtonUp;
            grid_cachePath.MouseLeftButtonUp += Grid_cachePath_MouseLeftButtonUp;
            grid_autoTimeRevise.MouseLeftButtonUp += Grid_autoTimeRevise_MouseLeftButtonUp;
        

            // Click is not raised when IsChecked is set from code, so attaching these before the
            // language states below is harmless.
            checkBox_chs.Click += checkBox_chs_Click;
            checkBox_cht.Click += checkBox_cht_Click;
            checkBox_us.Click += checkBox_us_Click;

            // The timeout is turned into whole seconds by integer division, so 5500 shows as 5 and
            // anything under 1000 as 0.
            int time = MainContent.SystemTrayMessageTimeout / 1000;

            intUpDown_messageDuration.Value = time;
            intUpDown_messageDuration.ValueChanged += intUpDown_messageDuration_ValueChanged;
         
            //有全域自動登入就隱藏批次下單跳轉密碼
            if (Func.GetAppGlobalPermanentData("LoginWindowKey", "", false) != "")
            {              
                // A non-empty global LoginWindowKey hides the password row; otherwise the row is
                // shown.
                this.title_password.Visibility = Visibility.Collapsed;
                this.border_password.Visibility = Visibility.Collapsed;               
            }
            else
            {                
                this.title_password.Visibility = Visibility.Visible;
                this.border_password.Visibility = Visibility.Visible;               
            }

            // Runs after the LoginWindowKey test, so LoginMCPRO 2 shows the password row again
            // even when that key hid it; swapping the two blocks would change the result.
            if (Common.LoginMCPRO == 2)
            {
                this.title_password.Visibility = Visibility.Visible;
                this.border_password.Visibility = Visibility.Visible;

                if (MainContent.EnableEdu == "1")
                {
                    // With EnableEdu "1" the change-password label comes from resource SM.k2381,
                    // with each "[BROKER]" placeholder replaced by the App.Name resource.
                    textBlock_changePassword.Text = Func.GetResource("SM.k2381", "").ToString().Replace("[BROKER]", Func.GetResource("App.Name", "").ToString());
                }
            }

            //全域由批次下單決定要不要開放換肤
            if (MainContent.MainWindowPostfix == "4")
            {                
                // Under MainWindowPostfix "4" three global flags decide extra rows: the colour
                // theme defaults to shown ("1"), while font size and cache path default to hidden
                // ("0"). Other hosts keep the markup visibility of all three.
                if (Func.GetAppGlobalPermanentData("EnableStyleSetting", "1", false) == "1")
                {
                    this.text_colorTheme.Visibility = Visibility.Visible;
                    this.border_colorTheme.Visibility = Visibility.Visible;
                }
                else
                {
                    this.text_colorTheme.Visibility = Visibility.Collapsed;
                    this.border_colorTheme.Visibility = Visibility.Collapsed;
                }

                if (Func.GetAppGlobalPermanentData("EnableFontSize", "0", false) == "1")
                {
                    this.text_fontSize.Visibility = Visibility.Visible;
                    this.border_fontSize.Visibility = Visibility.Visible;
                }
                else
                {
                    this.text_fontSize.Visibility = Visibility.Collapsed;
                    this.border_fontSize.Visibility = Visibility.Collapsed;
                }


                if (Func.GetAppGlobalPermanentData("EnableTCoreCachePath", "0", false) == "1")
                {
                    this.grid_cachePath.Visibility = Visibility.Visible;
                    this.line_cachePath.Visibility = Visibility.Visible;
                }
                else
                {
                    this.grid_cachePath.Visibility = Visibility.Collapsed;
                    this.line_cachePath.Visibility = Visibility.Collapsed;
                }
            }

            // Any EnableTimeRevise value other than "1", including a missing key, collapses the
            // time-revise row; this constructor never sets that row visible.
            if (Func.GetAppGlobalPermanentData("EnableTimeRevise", "0", false) != "1")
            {
                line_autoTimeRevise.Visibility = Visibility.Collapsed;
                grid_autoTimeRevise.Visibility = Visibility.Collapsed;
            }
           

            //舊版一本通、獨立營業員
            if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
            {
                // The clear-MC row is only ever made visible here, never collapsed, so in other
                // cases it keeps its markup visibility.
                grid_clearMC.Visibility = Visibility.Visible;
                line_clearMC.Visibility = Visibility.Visible;
            }


            // A missing or non-numeric LockIdleTime falls back to 10 minutes.
            string MinuteValue = Func.GetAppCommonProperty("LockIdleTime", "10").ToString();
            int idleTime = 0;
            if (!int.TryParse(MinuteValue, out idleTime))
            {
                idleTime = 10;
            }

            //預設10min
            intUpDown_idleMin.Value = idleTime;
            // MainContent receives the idle time in seconds, so 10 minutes becomes 600. It is
            // assigned before SetIdleTimer is called below.
            MainContent.self.LockIdleTime = idleTime * 60; //傳參數要轉換為second

            if (Func.GetAppCommonProperty("LockWorkStation", "0").ToString() == "1")
            {
                checkBox_lockWorkStation.IsChecked = true;
                MainContent.self.SetIdleTimer();
            }
            else
            {
                checkBox_lockWorkStation.IsChecked = false;
            }
  
            // Attached after the loaded value is assigned, so the initial value is not written
            // back.
            intUpDown_idleMin.ValueChanged += intUpDown_idleMin_ValueChanged;


            //語系相關
            string Culture_List = Func.GetAppGlobalPermanentData("CultureList", "简体中文:zh-CHS,繁體中文:zh-CHT,English:en-US", false).ToString();
            // The list holds comma-separated "label:code" pairs; the default has three entries.
            string[] strCultureList = Culture_List.Split(',');
            string AppCulture = Func.GetAppGlobalPermanentData("AppCulture", "", false).ToString();

            //顯示語系的CheckBox
            if (Culture_List.Contains("zh-CHS"))
            {
                // Presence is a substring test on the whole list string, so a code matches
                // wherever it appears, even inside a label.
                grid_chs.Visibility = Visibility.Visible;
            }
            else
            {
                grid_chs.Visibility = Visibility.Collapsed;
            }

            if (Culture_List.Contains("zh-CHT"))
            {
                grid_cht.Visibility = Visibility.Visible;
                line_cht.Visibility = Visibility.Visible;
            }
            else
            {
                grid_cht.Visibility = Visibility.Collapsed;
                line_cht.Visibility = Visibility.Collapsed;
            }

            if (Culture_List.Contains("en-US"))
            {
                grid_us.Visibility = Visibility.Visible;
                line_us.Visibility = Visibility.Visible;
            }
            else
            {
                grid_us.Visibility = Visibility.Collapsed;
                line_us.Visibility = Visibility.Collapsed;
            }


            // The language section is shown only when the list has at least two entries; a single
            // entry leaves it at its markup visibility.
            if (strCultureList.Length > 1)
            {
                this.text_language.Visibility = Visibility.Visible;
                this.border_language.Visibility = Visibility.Visible;
            }


            if (AppCulture == "")
            {
                //兼容舊資料
                AppCulture = Prop.AppCulture;
            }

            // At most one language box ends up checked; a culture other than the three codes
            // leaves all three unchecked.
            if (AppCulture == "zh-CHS")
            {
                checkBox_chs.IsChecked = true;
            }
            else
            {
                checkBox_chs.IsChecked = false;
            }

            if (AppCulture == "zh-CHT")
            {
                checkBox_cht.IsChecked = true;
            }
            else
            {
                checkBox_cht.IsChecked = false;
            }

            if (AppCulture == "en-US")
            {
                checkBox_us.IsChecked = true;
            }
            else
            {
                checkBox_us.IsChecked = false;
            }



            // Every entry must contain a colon, because str[1] is read without a length check and
            // this loop is outside the try. The text before the colon becomes the label for the
            // matching code, and unknown codes are ignored. For example, "English:en-US" sets
            // textBlock_us to "English".
            for (int i = 0; i < strCultureList.Count(); i++)
            {
                string[] str = strCultureList[i].Split(':');

                if (str[1] == "zh-CHS")
                {
                    textBlock_chs.Text = str[0];
                }
                else if (str[1] == "zh-CHT")
                {
                    textBlock_cht.Text = str[0];
                }
                else if (str[1] == "en-US")
                {
                    textBlock_us.Text = str[0];
                }
            }

            //無人交易生效使用/
            string hadNeedRevisePWD = Func.GetAppGlobalPermanentData("TradeErrorAutoReconnect", "0", false).ToString();
            // TradeErrorAutoReconnect "-1" removes the row, "1" checks the box, and any other
            // value (default "0") leaves the box in its markup state.
            if (hadNeedRevisePWD == "-1")
            {
                line_tradeReconnect.Visibility = Visibility.Collapsed;
                grid_tradeReconnect.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (hadNeedRevisePWD == "1")
                {
                    checkBox_tradeReconnect.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Stores "1" or "0" both in the AlertMessageSound member and in the common property, then
        /// logs the new value with the application as source; this handler is attached only for TW.
        /// </summary>
        private void CheckBox_alertMessage_sound_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_alertMessage_sound.IsChecked == true)
                {
                    AlertMessageSound = "1";
                }
                else
                {
                    AlertMessageSound = "0";
                }

                Func.SetAppCommonProperty("AlertMessageSound", AlertMessageSound);
                Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "set AlertMessageSound=" + AlertMessageSound });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same pattern for AlertMessage, but without the info log.
        /// </summary>
        private void CheckBox_alert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_alertMessage.IsChecked == true)
                {
                    AlertMessage = "1";
                }
                else
                {
                    AlertMessage = "0";
                }

                Func.SetAppCommonProperty("AlertMessage", AlertMessage);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Int_alertTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Value is nullable, so an empty up-down makes .Value throw. That is caught and
                // logged, and AlertMessageTime and the stored property stay unchanged.
                AlertMessageTime = int_alertMessage_time.Value.Value;
                Func.SetAppCommonProperty("AlertMessageTime", AlertMessageTime.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Writes "1" or "0" to the global AutoTimeRevise key; the constructor does not load this
        /// key into the checkbox.
        /// </summary>
        private void CheckBox_autoTimeRevise_Click(object sender, RoutedEventArgs e)
        {
            if(checkBox_autoTimeRevise.IsChecked==true)
            {
                Func.SetAppGlobalPermanentData("AutoTimeRevise", "1");
            }
            else
            {
                Func.SetAppGlobalPermanentData("AutoTimeRevise", "0");
            }          
        }

        /// <summary>
        /// Writes only "1" or "0" to the key the constructor reads, so this handler never produces
        /// the "-1" that hides the row.
        /// </summary>
        private void CheckBox_tradeReconnect_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_tradeReconnect.IsChecked == true)
            {
                Func.SetAppGlobalPermanentData("TradeErrorAutoReconnect", "1");
            }
            else
            {
                Func.SetAppGlobalPermanentData("TradeErrorAutoReconnect", "0");
            }
        }

        private void Grid_tradeReconnect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void Grid_lockWorkStation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The three font checkboxes act as a single choice: clicking Big forces it checked, even
        /// when the click just cleared it, and clears the other two.
        /// </summary>
        private void CheckBox_fontBig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                checkBox_fontSmall.IsChecked = false;
                checkBox_fontMedium.IsChecked = false;
                checkBox_fontBig.IsChecked = true;

                // Size "3" is written to both the global and the common store.
                Func.SetAppGlobalPermanentData("FontSize", "3");
                Func.SetAppCommonProperty("FontSize", "3");

                // The owner is chosen in two steps. The main window is used if loaded, then under
                // MainWindowPostfix "4" a loaded allSettingWin replaces it and the dialog is
                // centred on screen.
                DialogWindow dialog = new DialogWindow(63, true, "", "", true);

                try
                {
                    //MainContent.self 不能使用, 主視窗內
                    if (Application.Current.MainWindow.IsLoaded)
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }

                    //批次視窗，setting視窗
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                        {
                            dialog.Owner = MainContent.allSettingWin;
                        }

                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception e1)
                {
                    // If inspecting the host windows throws, the dialog stands alone: centred,
                    // shown in the taskbar, and titled from the login-title resource plus the
                    // culture-specific postfix.
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dialog.ShowInTaskbar = true;
                    dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name","")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }             

                // ShowDialog blocks until the dialog closes; any exception from it is logged by
                // the outer catch.
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
