/*
 * Hosts the shared `MainContent.page5` control in a reusable window that hides instead of closing.
 * Like the risk settings window, it copies the main window's icon when that window is loaded,
 * switches to the "Dark" style when needed and wires the template's close button and title bar.
 * The close button, Escape and the Closing event all leave the window instance alive.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// 設定視窗
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public SettingWindow()
        {
            InitializeComponent();

            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            // `page5` is one shared element and can have only one parent, so it must not be placed
            // in another container while this window holds it.
            this.border.Child = MainContent.page5;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }


            // Each template part is null-checked because `GetTemplateChild` returns null for a
            // part that is absent or not yet applied.
            this.OnApplyTemplate();
            this.Closing += SettingWindow_Closing;
            
        }

        /// <summary>
        /// 關閉視窗
        /// </summary>
        private void SettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling keeps the window and its hosted page for the next show; without it,
            // closing would destroy the window.
            e.Cancel = true;
        }

        /// <summary>
        /// ApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button cmdClose = this.GetTemplateChild("PART_Close") as Button;
            if (cmdClose != null)
                cmdClose.Click += btn_close_Click;

            Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titlebar != null)
                titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        /// <summary>
        /// 按下關閉按鈕
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// bdr_MouseLeftButtonDown
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // `DragMove` throws when the left button is not pressed, so the error is logged
                // rather than propagated.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 鍵盤按下時
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reuses the close handler with null arguments, so it also only hides the
                // window.
                btn_close_Click(null, null);
            }
        }
    }
}
