using System.Management;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// The fields below are named elements from Setting.xaml. Renaming an x:Name in the markup
        /// without updating it here, or the reverse, breaks the link to that element.
        /// </summary>
        internal GroupBox groupBox;
        internal ScrollViewer scrollViewer;
        internal CheckBox checkBox1;
        internal TextBlock title_lock;
        internal Border border_lock;
        internal StackPanel stackPanel4;
        internal CheckBox checkBox_lock;
        internal Line line_min;
        internal Border border_min;
        internal Grid grid_min;
        /// <summary>
        /// Minutes before the screen lock starts. The screen-lock checkbox decides whether this
        /// value is used at all.
        /// </summary>
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_min;
        internal Line line_pwd;
        internal Border border_pwd;
        internal Grid grid_pwd;
        internal TextBlock text_password;
        internal Button btn_setPassword;
        internal StackPanel stackPanel3;
        internal Border border_highlight7;
        internal CheckBox checkBox4;
        internal Border border_highlight8;
        internal CheckBox checkBox5;
        internal Border border_highlight9;
        internal CheckBox checkBox6;
        internal TextBlock text_notify;
        internal StackPanel stackPanel1;
        internal Grid grid_appUpdateNotify;
        internal Border border_highlight12;
        internal CheckBox checkBox11;
        internal Grid grid_systemUpdateNotify;
        internal Border border_highlight13;
        internal CheckBox checkBox21;
        internal Grid grid_systemMsgNotify;
        internal Border border_highlight15;
        internal ComboBox comboBox_systemMsgNotify;
        /// <summary>
        /// Display time for system message notices, shown beside the style chosen in
        /// comboBox_systemMsgNotify.
        /// </summary>
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_messageDuration;
        internal TextBlock text_hotkey;
        internal Border border_hotkey;
        internal StackPanel stackPanel5;
        internal CheckBox checkbox_enablehotkey;
        internal Line line_hotkey;
        internal Border border_hotkey2;
        internal Grid grid_hotkey;
        internal StackPanel stackpanel_hotkey;
        /// <summary>
        /// The four modifier checkboxes and combobox_hotkey together make up one hotkey. Each
        /// modifier is a separate flag, so any combination, including none, can be expressed.
        /// </summary>
        internal CheckBox checkbox_ctrl;
        internal CheckBox checkbox_alt;
        internal CheckBox checkbox_shift;
        internal CheckBox checkbox_windows;
        internal ComboBox combobox_hotkey;
        internal TextBlock text_loginSetting;
        internal Border border_loginSetting;
        internal Border border_autoLogin;
        internal Grid grid_autoLogin;
        internal Border border_highlight10;
        internal CheckBox checkBox_autologin;
        internal Line line_autoLogin;
        internal Border border_rememberID;
        internal Grid grid_rememberID;
        internal Border border_highlight_rememberID;
        internal CheckBox checkBox_saveid;
        internal Line line_rememberID;
        internal Grid grid_rememberPwd;
        internal Border border_highlight11;
        internal CheckBox checkBox_savepwd;
        internal Line line_tradePwd;
        internal Border border_tradePwd;
        internal Grid grid_tradePwd;
        internal Border border_highlight_tradePwd;
        internal Line line_autoRunMC;
        internal Border border_autoRunMC;
        internal Grid grid_autoRunMC;
        internal Border border_highlight_autoRunMC;
        internal CheckBox checkBox_autoRunMC;
        internal TextBlock title_password;
        internal Border border_password;
        internal Grid grid_changePassword;
        internal Border border_highlight4;
        internal TextBlock textBlock_changePassword;
        internal TextBlock text_report;
        internal Border border_report;
        internal StackPanel stackPanel_report;
        internal Grid grid_allCum;
        internal Border border_highlight_allCum;
        /// <summary>
        /// The sound checkbox sits next to the alert checkbox for the same event, so sound and
        /// display can be switched separately.
        /// </summary>
        internal CheckBox checkBox_allCum_sound;
        internal CheckBox checkBox_allCum;
        internal Grid grid_partCum;
        internal Border border_highlight_partCum;
        internal CheckBox checkBox_partCum;
        internal Grid grid_orderSuccess;
        internal Border border_highlight_orderSuccess;
        internal CheckBox checkBox_orderSuccess_sound;
        internal CheckBox checkBox_orderSuccess;
        internal Grid grid_orderFail;
        internal Border border_highlight_orderFail;
        internal CheckBox checkBox_orderFail_sound;
        internal CheckBox checkBox_orderFail;
        internal Grid grid_orderNoRespose;
        internal Border border_highlight_orderNoRespose;
        /// <summary>
        /// Timeout before an order is flagged as having no response. The checkBox_orderNoResponse
        /// setting decides whether it applies.
        /// </summary>
        internal Xceed.Wpf.Toolkit.IntegerUpDown int_orderNoRespose;
        internal CheckBox checkBox_orderNoResponse;
        internal Grid grid_marketNoRespose;
        internal Border border_highlight_marketNoRespose;
        /// <summary>
        /// Timeout used for the market-data no-response alert, paired with
        /// checkBox_marketNoResponse.
        /// </summary>
        internal Xceed.Wpf.Toolkit.IntegerUpDown int_marketNoRespose;
        internal CheckBox checkBox_marketNoResponse;
        internal TextBlock text_alert;
        internal Border border_alert;
        internal StackPanel stackPanel_alert;
        internal Grid grid_alertTime;
        internal Border border_highlight_alertTime;
        /// <summary>
        /// How long an alert message stays shown, paired with checkBox_alertMessage.
        /// </summary>
        internal Xceed.Wpf.Toolkit.IntegerUpDown int_alertMessage_time;
        internal CheckBox checkBox_alertMessage;
        internal Grid grid_alertSound;
        internal Border border_highlight_alertSound;
        internal CheckBox checkBox_alertMessage_sound;
        internal TextBlock text_alertMessage_select_file;
        /// <summary>
        /// Shows the sound file picked for alert messages, and text_alertMessage_select_file next
        /// to it opens the choice.
        /// </summary>
        internal TextBlock text_alertMessage_sound_file;
        internal TextBlock text_closeOption;
        internal Border border_closeOption;
        internal StackPanel stackPanel_closeOption;
        internal Grid grid_closeOption_hide;
        internal Border border_highlight_closeOption_hide;
        /// <summary>
        /// Hide, close and ask are three checkboxes that stand for one choice. Keeping only one of
        /// them checked depends on the handlers, not on the control type.
        /// </summary>
        internal CheckBox checkBox_closeOption_hide;
        internal Grid grid_closeOption_close;
        internal Border border_highlight_closeOption_close;
        internal CheckBox checkBox_closeOption_close;
        internal Grid grid_closeOption_ask;
        internal Border border_highlight_closeOption_ask;
        internal CheckBox checkBox_closeOption_ask;
        internal TextBlock text_colorTheme;
        internal Border border_colorTheme;
        internal StackPanel stackPanel_colorTheme;
        internal Grid grid_white;
        internal Border border_highlight_white;
        /// <summary>
        /// The light and dark theme checkboxes also stand for a single choice.
        /// </summary>
        internal CheckBox checkBox_white;
        internal Grid grid_black;
        internal Border border_highlight_black;
        internal CheckBox checkBox_black;
        internal TextBlock text_language;
        internal Border border_language;
        internal StackPanel stackPanel_language;
        internal Grid grid_chs;
        internal Border border_highlight_chs;
        internal TextBlock textBlock_chs;
        /// <summary>
        /// The three language checkboxes stand for one choice of language.
        /// </summary>
        internal CheckBox checkBox_chs;
        internal Line line_cht;
        internal Grid grid_cht;
        internal Border border_highlight_cht;
        internal TextBlock textBlock_cht;
        internal CheckBox checkBox_cht;
        internal Line line_us;
        internal Grid grid_us;
        internal Border border_highlight_us;
        internal TextBlock textBlock_us;
        internal CheckBox checkBox_us;
        internal TextBlock text_fontSize;
        internal Border border_fontSize;
        internal StackPanel stackPanel_fontSize;
        internal Grid grid_fontSmall;
        internal Border border_highlight_fontSmall;
        /// <summary>
        /// Small, medium and big font sizes are one choice kept across three checkboxes.
        /// </summary>
        internal CheckBox checkBox_fontSmall;
        internal Grid grid_fontMedium;
        internal Border border_highlight_fontMedium;
        internal CheckBox checkBox_fontMedium;
        internal Grid grid_fontBig;
        internal Border border_highlight_fontBig;
        internal CheckBox checkBox_fontBig;
        internal TextBlock text_other;
        internal Border border_other;
        internal StackPanel stackPanel2;
        internal Grid grid_autoUpdateApp;
        internal Border border_highlight19;
        internal CheckBox checkBox_autoUpdateApp;
        internal Line line_autoUpdateApp;
        internal Border border_beta_check;
        internal Grid grid_updateBeta;
        internal Border border_highlight16;
        internal Grid beta_check;
        internal CheckBox checkBox2;
        internal Line beta_line;
        internal Grid grid_cachePath;
        internal Border border_cachePath;
        /// <summary>
        /// Shows the cache folder that the clear buttons below act on.
        /// </summary>
        internal TextBlock textBlock_cachePath;
        internal Line line_cachePath;
        internal Grid grid_clearData;
        internal Border border_highlight5;
        internal Button btn_clearData;
        internal Grid grid_clearUserData;
        internal Border border_highlight6;
        internal Button btn_clearUserData;
        internal Grid grid_clearMC;
        internal Border border_highlight20;
        internal Button btn_clearMC;
        internal Line line_clearMC;
        internal Grid grid_noSuspend;
        internal Border border_highlight17;
        internal CheckBox checkBox_noSuspend;
        internal Line line_noSuspend;
        internal Grid grid_noScreenSaver;
        internal Border border_highlight18;
        internal CheckBox checkBox_noScreenSaver;
        internal Line line_lockWorkStation;
        internal Grid grid_lockWorkStation;
        internal Border border_lockWorkStation;
        /// <summary>
        /// The idle time for locking the computer is read from this counter. Its range and default
        /// belong to the control itself, so any limits should be checked where the value is read,
        /// not assumed here.
        /// </summary>
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_idleMin;
        internal CheckBox checkBox_lockWorkStation;
        internal Line line_autoTimeRevise;
        internal Grid grid_autoTimeRevise;
        internal Border border_highlight_autoTimeRevise;
        internal CheckBox checkBox_autoTimeRevise;
        internal Line line_tradeReconnect;
        internal Grid grid_tradeReconnect;
        internal Border border_highlight_tradeReconnect;
        internal CheckBox checkBox_tradeReconnect;

        /// <summary>
        /// The Win32 SetThreadExecutionState call affects only the calling thread's request. A flag
        /// set without the continuous bit lasts only until the idle timer next resets, and a
        /// continuous request stays until it is replaced or the thread ends. The suspend and
        /// screen-saver options need that pairing and must be cleared from the same thread.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", CallingConvention = CallingConvention.StdCall)]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);
    }
}
