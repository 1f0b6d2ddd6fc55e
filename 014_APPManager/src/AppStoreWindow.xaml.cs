/*
 * Hosts one of two shared pages from MainContent in a window whose template supplies the close
 * button and title bar. Closing never destroys the window: the close button, the Escape key and a
 * system close all end in Hide, so the same instance and its page can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// AppStoreWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AppStoreWindow : Window
    {
        public AppStoreWindow()
        {
            InitializeComponent();

            Loaded += AppStoreWindow_Loaded;

            // Only the OEM version type, with a system name starting with neither listed prefix,
            // gets page1 at a width of 700. Every other combination gets page1_3.
            if (Common.version_type == Common.VersionType.AlgoStarsOEM &&
                !MainContent.TCSystemName.StartsWith("AlgoMaster") && !MainContent.TCSystemName.StartsWith("AlgoM2"))
            {
                Context.Content = MainContent.page1;
                Width = 700;
            }
            else
            {
                Context.Content = MainContent.page1_3;
            }

            Closing += AppStoreWindow_Closing;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
            }

            // Called by hand so the close button and title bar get their handlers. Each lookup is
            // null-checked because a template part may not exist yet.
            this.OnApplyTemplate();
        }

        private void AppStoreWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The icon is copied only once the main window has loaded; otherwise this window keeps
            // its own icon.
            if (I4Framework.Prop.MainWindow.IsLoaded)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }
        }

        public override void OnApplyTemplate()
        {
            Button close = GetTemplateChild("PART_Close") as Button;
            if (close != null)
                close.Click += btn_close_Click;
            Border bdr = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                // DragMove throws if the left button is no longer pressed, so the error is logged
                // instead of leaving the handler.
                DragMove();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void AppStoreWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling turns every close request into a hide, which keeps this instance
            // reusable.
            e.Cancel = true;
        }
        /// <summary>
        /// 鍵盤事件(Esc鍵關閉功能)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Nulls are enough because btn_close_Click never reads its arguments.
                btn_close_Click(null, null);
            }
        }
    }
}
