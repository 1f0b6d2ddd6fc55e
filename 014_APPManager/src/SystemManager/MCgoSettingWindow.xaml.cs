/*
 * Edits the MCGO real-time monitor settings through MainContent.TradeAdvAPI. A single settingItem
 * is created on the first Reload and then shared by every handler. Reload, called from the Loaded
 * handler, fetches the stored settings into it and copies them into the check boxes and the
 * webhook text box. Each user change edits the matching field and sends the whole item back with
 * SetMCGORTMonitorSetting. Every fetch and save is written to the trace log, with ExtSetting
 * reduced to *** or an empty string. Closing only hides the window, so the window and settingItem
 * outlive each display.
 */
using APPManager.Monitor;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// MCgoSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MCgoSettingWindow : Window
    {
        /// <summary>
        /// Null until the first Reload. A handler that runs before then throws when it touches this
        /// field, and its catch block logs the error.
        /// </summary>
        TCTradeAdvAPILib.MCGORTMonitorSettingItem settingItem;
        public MCgoSettingWindow()
        {
            InitializeComponent();

            if (Prop.MainWindow.IsLoaded)
                this.Icon = Prop.MainWindow.Icon;


            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
            }
            OnApplyTemplate();
            this.Closing += MCgoSettingWindow_Closing;
            this.Loaded += MCgoSettingWindow_Loaded;
            try {
                // The right panel gets a white background, a #888888 border and a corner radius of
                // 3 only for MainWindowPostfix "4" in a non-Dark theme.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = System.Windows.Media.Brushes.White;
                    border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                    border_right.CornerRadius = new CornerRadius(3.0);
                }
            }
            catch (Exception ex) {
            }
      }
        /// <summary>
        /// Loads the current settings into the controls and can be called again to refresh them
        /// from the API.
        /// </summary>
        public void Reload() {
            try
            {
                if (settingItem == null)
                    settingItem = Common.Get_TCTradeAdvAPILib_MCGORTMonitorSettingItem();
                // The fetch runs on a separate thread, but Join blocks the caller until that
                // thread ends, so the controls below are filled only after the call returns. An
                // exception inside the thread is logged there, and the controls are then filled
                // from whatever the item holds.
                Thread thread1 = new Thread(() =>
                {
                    try
                    {
                        MainContent.TradeAdvAPI.GetMCGORTMonitorSetting(settingItem);
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(LogStatus.Error, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
                    }
                });
                thread1.Start();
                thread1.Join();
                Func.SystemLogger(LogStatus.Trace, this, new[] { "GetMCGORTMonitorSetting FillInfo="+settingItem.FillInfo
                    + " Enable=" + settingItem.Enable
                    + " QuoteInfo=" + settingItem.QuoteInfo
                    + " ReportInfo=" + settingItem.ReportInfo
                    + " SignalInfo=" + settingItem.SignalInfo
                    + " TradeInfo=" + settingItem.TradeInfo
                    + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***")
                });

                // A box is checked only when its field equals 1; 0 or any other value leaves it
                // unchecked.
                checkBox_enable.IsChecked = settingItem.Enable == 1;
                checkBox_quoteInfo.IsChecked = settingItem.QuoteInfo == 1;
                checkBox_tradeInfo.IsChecked = settingItem.TradeInfo == 1;
                checkBox_reportInfo.IsChecked = settingItem.ReportInfo == 1;
                checkBox_fillInfo.IsChecked = settingItem.FillInfo == 1;
                checkBox_signalInfo.IsChecked = settingItem.SignalInfo == 1;


                // The handler is detached while the text is reset and refilled, so loading does
                // not trigger a save through TextBox_dingTalkWebhook_TextChanged.
                textBox_dingTalkWebhook.TextChanged -= TextBox_dingTalkWebhook_TextChanged;
                textBox_dingTalkWebhook.Text = "";
                // ExtSetting is a semicolon-separated list of key=value entries, and only the key
                // DingTalkWebHook is read. For "X=1;DingTalkWebHook=abc" the box gets "abc". If
                // the key appears twice the last entry wins, and if it is absent the box stays
                // empty.
                foreach (var ext in settingItem.ExtSetting.Split(';'))
                {
                    if (ext.Split('=')[0] == "DingTalkWebHook")
                    {
                        textBox_dingTalkWebhook.Text = ext.Replace("DingTalkWebHook=", "");
                    }
                }
                textBox_dingTalkWebhook.TextChanged += TextBox_dingTalkWebhook_TextChanged;


                // The per-category options can be used only while monitoring is enabled.
                border_right.IsEnabled = checkBox_enable.IsChecked.Value;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void MCgoSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Reload();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Cancels the close and hides instead, so the window and its settingItem can be shown
        /// again.
        /// </summary>
        private void MCgoSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btnClose = base.GetTemplateChild("PART_Close") as Button;
            if (null != btnClose)
            {
                btnClose.Click += btn_close_Click;
            }

            Border bdr = base.GetTemplateChild("PART_TITLEBAR") as Border;
            if (null != bdr)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// DragMove throws unless the left mouse button is pressed, so the error is logged.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Escape hides the window the same way the close button does.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
        /// <summary>
        /// Turning monitoring on first requires the culture-specific TeamViewerQS executable under
        /// the app's TeamViewer folder; unchecking skips this test.
        /// </summary>
        private void checkBox_enable_Click(object sender, RoutedEventArgs e)
        {
            try {
                if ((checkBox_enable.IsChecked == true) && !System.IO.File.Exists(Prop.AppRootPath + "TeamViewer\\" + "TeamViewerQS_" + Prop.AppCulture + ".exe"))
                {
                    //TeamViewer
                    DialogWindow LoseDataDialog = new DialogWindow(DialogChoice.TeamViewer);
                    // If the owner cannot be set, the dialog is centered on screen instead, shown
                    // in the taskbar, and given the login window title plus the culture postfix.
                    try
                    {
                        LoseDataDialog.Owner = this;
                    }
                    catch (Exception err)
                    {
                        LoseDataDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        LoseDataDialog.ShowInTaskbar = true;
                        LoseDataDialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }
                    LoseDataDialog.ShowDialog();
                    // Without the executable, the box is reset and
                    // Common.install_teamviewer_enable_mcgo is set. The help window is opened,
                    // reusing it if it is still loaded, and the method returns before anything is
                    // saved.
                    checkBox_enable.IsChecked = false;
                    Common.install_teamviewer_enable_mcgo = true;

                    if (MainContent.helpWin == null || !MainContent.helpWin.IsLoaded)
                    {
                        MainContent.helpWin = new HelpWindow();
                    }
                    MainContent.helpWin.Show();
                    MainContent.helpWin.Activate();
                    Common.ShowWindowInCurrentScreen(MainContent.helpWin);
                    return;
                }
                border_right.IsEnabled = checkBox_enable.IsChecked.Value;
                settingItem.Enable = checkBox_enable.IsChecked == true ? 1 : 0;
                // ExtSetting is rebuilt from the text box alone, so after saving it holds only the
                // DingTalkWebHook entry.
                settingItem.ExtSetting = "DingTalkWebHook=" + textBox_dingTalkWebhook.Text;
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(settingItem);

                Func.SystemLogger(LogStatus.Trace, this, new[] { "SetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo
                + " Enable=" + settingItem.Enable
                + " QuoteInfo=" + settingItem.QuoteInfo
                + " ReportInfo=" + settingItem.ReportInfo
                + " SignalInfo=" + settingItem.SignalInfo
                + " TradeInfo=" + settingItem.TradeInfo
                + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***")
            });





            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                // Tag selects the field: 0 is FillInfo, 1 QuoteInfo, 2 TradeInfo, 3 ReportInfo and
                // 4 SignalInfo. Any other tag changes no field but still sends the item.
                int iChecked = cb.IsChecked == true ? 1 : 0;
                switch (cb.Tag.ToString()) {
                    case "0":
                        settingItem.FillInfo = iChecked;
                        break;
                    case "1":
                        settingItem.QuoteInfo  = iChecked;
                        break;
                    case "2":
                        settingItem.TradeInfo = iChecked;
                        break;
                    case "3":
                        settingItem.ReportInfo = iChecked;
                        break;
                    case "4":
                        settingItem.SignalInfo = iChecked;
                        break;
                }
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(settingItem);
                Func.SystemLogger(LogStatus.Trace, this, new[] { "SetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo
                    + " Enable=" + settingItem.Enable
                    + " QuoteInfo=" + settingItem.QuoteInfo
                    + " ReportInfo=" + settingItem.ReportInfo
                    + " SignalInfo=" + settingItem.SignalInfo
                    + " TradeInfo=" + settingItem.TradeInfo
                    + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***")
                });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Saves on every text change, so typing n characters sends n updates. Like the enable
        /// handler, it replaces ExtSetting with the single DingTalkWebHook entry.
        /// </summary>
        private void TextBox_dingTalkWebhook_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                settingItem.ExtSetting = "DingTalkWebHook="+textBox_dingTalkWebhook.Text;
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(settingItem);
                Func.SystemLogger(LogStatus.Trace, this, new[] { "SetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo
                    + " Enable=" + settingItem.Enable
                    + " QuoteInfo=" + settingItem.QuoteInfo
                    + " ReportInfo=" + settingItem.ReportInfo
                    + " SignalInfo=" + settingItem.SignalInfo
                    + " TradeInfo=" + settingItem.TradeInfo
                    + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***")
                });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
