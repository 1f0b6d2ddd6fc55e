/*
 * Shows the shared chasing-settings content from MainContent inside a window that is hidden rather
 * than destroyed, so the same window and content can be shown again. Its custom template supplies
 * the close button and title bar, which get wired to Hide and to dragging the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    public partial class ChasingSettingWindow : Window
    {
        public ChasingSettingWindow()
        {
            InitializeComponent();

            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            // The content control is a single shared instance, so it stays attached to this window
            // for the window's whole life.
            border.Child = MainContent.chasingSetting;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // Called by hand so that the close button and the title bar drag from the current
            // template are hooked up as soon as the window is built.
            this.OnApplyTemplate();

            this.Closing += ChasingSettingWindow_Closing;
        }

        private void ChasingSettingWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();

            // Cancelling keeps the window object alive after Hide, so later Show calls reuse it
            // instead of failing on a closed window.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
                btn_close.Click += new RoutedEventHandler(btn_close_Click);

            Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titlebar != null)
                titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// DragMove throws if the left button is no longer pressed, so the error is logged and the
        /// drag is skipped.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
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
