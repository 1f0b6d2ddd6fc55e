/*
 * Shows the shared `MainContent.riskSetting` control inside a window that is only ever hidden,
 * never closed, so the same window and hosted control can be shown again. The constructor copies
 * the main window's icon when that window is loaded and applies the dark style when the app uses
 * the "Dark" resources. It then hooks the template's close button and title bar. The close button,
 * the Escape key and the window's own Closing event all end in `Hide`.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// 風控設定視窗
    /// </summary>
    public partial class RiskSettingWindow : Window
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public RiskSettingWindow()
        {
            InitializeComponent();

            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            // The hosted control is a single shared instance, so it must not sit in another
            // container while this window holds it, because a WPF element can have only one
            // parent.
            this.border.Child = MainContent.riskSetting;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // `GetTemplateChild` returns null when a part is missing or the template has not been
            // applied yet, which is why each part is null-checked.
            this.OnApplyTemplate();
            this.Closing += RiskSettingWindow_Closing;
        }

        /// <summary>
        /// 關閉視窗
        /// </summary>
        private void RiskSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // `Hide` alone would not stop the close, and setting `Cancel` alone would leave the
            // window on screen; together they keep the window object reusable.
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
                // `DragMove` throws `InvalidOperationException` when the left button is no longer
                // down, so that case is logged instead of crashing.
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
            // Escape behaves like the close button: the window is hidden and stays alive.
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
    }
}
