/*
 * Hosts the shared MainContent.generalSetting control in a window that is hidden instead of
 * closed, so the same window and control state are reused each time it opens. The close button,
 * the window's Closing event and the Escape key all hide it. The template's title bar lets the
 * user drag it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// GeneralSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class GeneralSettingWindow : Window
    {


        public GeneralSettingWindow()
        {
            InitializeComponent();

            //Init
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
            // A WPF element can have only one logical parent, so this window becomes the host of
            // the shared settings control.
            border.Child = MainContent.generalSetting;

            if (MainContent.AppExtendedResources == "Dark")
                this.Style = Func.GetResource("BlackWindow") as Style;

            // Called here to wire the template's close button and title bar. If either template
            // part is missing, its handler is simply not attached.
            OnApplyTemplate();

            this.Closing += RiskSettingWindow_Closing;
        }

        private void RiskSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //對話框不Close, 只Hide
            this.Hide();
            // Cancelling the close keeps this window and its hosted control alive for the next
            // time it is shown.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btn_close;

            btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }

        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove can throw when the left button is no longer pressed. The exception is
                // only logged.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
    }
}
