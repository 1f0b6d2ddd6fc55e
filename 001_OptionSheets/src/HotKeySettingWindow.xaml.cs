/*
 * Hosts the hotkey reference in a window owned by the main window, applying the Dark style when
 * that theme is active. Closing is turned into hiding, so one instance can be shown repeatedly.
 * The template's close button and title bar are wired for hiding and dragging.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace OptionSheets
{
    /// <summary>
    /// HotKeySettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class HotKeySettingWindow : Window
    {
        public HotKeySettingWindow()
        {
            InitializeComponent();

            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;
            // Called explicitly to hook the template parts now; if PART_Close or PART_TITLEBAR is
            // not found, that hook is skipped.
            this.OnApplyTemplate();

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            this.Closing += HotKeySettingWindow_Closing;
        }

        private void HotKeySettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling keeps the window object alive for the next Show.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }
            Border bdr_titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_titlebar != null)
            {
                bdr_titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // down; that is logged instead of propagating.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
