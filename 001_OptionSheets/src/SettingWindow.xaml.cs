/*
 * A settings window with three pages that appear one at a time in the Context host, chosen by the
 * buttons on its left side. Each page control is created on first use and cached on
 * MainControl.self, so later visits reuse the same instance and its state. Closing the window
 * hides it instead of destroying it, so the instance kept by its creator can be shown again.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace OptionSheets
{
    /// <summary>
    /// SettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;
            OnApplyTemplate();

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
                // In dark mode the left panel gets a fixed grey colour, while the right panel
                // takes the theme's MainPageBG brush.
                grid_left.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#454545"));
                grid_right.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }
            this.Closing += SettingWindow_Closing;
        }

        /// <summary>
        /// Cancelling the close and hiding the window keeps it alive for reuse. Without this, a
        /// later Show on the cached instance would fail on a closed window.
        /// </summary>
        private void SettingWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            var ButtonClose = this.GetTemplateChild("PART_Close") as Button;
            if (ButtonClose != null)
            {
                ButtonClose.Click += btn_close_Click;
            }

            var title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (title != null)
            {
                title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hides the window rather than closing it, which matches the Closing handler.
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_setting1_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(1);
        }

        private void btn_setting2_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(2);
        }

        private void btn_setting3_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(3);
        }

        /// <summary>
        /// All three buttons are first reset to the normal style, and then only the chosen one is
        /// highlighted. A page number other than 1, 2 or 3 leaves Context unchanged and no button
        /// highlighted.
        /// </summary>
        public void ShowPage(int page)
        {
            try
            {
                btn_setting1.Style = Func.GetResource("APPM.SystemSettingItem", null) as System.Windows.Style;
                btn_setting2.Style = Func.GetResource("APPM.SystemSettingItem", null) as System.Windows.Style;
                btn_setting3.Style = Func.GetResource("APPM.SystemSettingItem", null) as System.Windows.Style;
                switch (page)
                {
                    case 1:
                        if (MainControl.self.generalSetting == null) MainControl.self.generalSetting = new GeneralSetting();
                        Context.Content = MainControl.self.generalSetting;
                        btn_setting1.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as System.Windows.Style;
                        break;
                    case 2:
                        // AlertSetting receives the main control, while the other two pages are
                        // built with no arguments.
                        if (MainControl.self.alertSetting == null) MainControl.self.alertSetting = new AlertSetting(MainControl.self);
                        Context.Content = MainControl.self.alertSetting;
                        btn_setting2.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as System.Windows.Style;
                        break;
                    case 3:
                        if (MainControl.self.hotKeySetting == null) MainControl.self.hotKeySetting = new HotKeySetting();
                        Context.Content = MainControl.self.hotKeySetting;
                        btn_setting3.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as System.Windows.Style;
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
