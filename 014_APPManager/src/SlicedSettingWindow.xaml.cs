/*
 * A settings window that is hidden rather than destroyed. The Closing event, the template close
 * button and Esc all call Hide, so the same instance can be shown again. The constructor borrows
 * the main window icon, switches to a dark style when asked, and hooks the template parts for
 * closing and dragging.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// SlicedSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SlicedSettingWindow : Window
    {
        #region 視窗
        /// <summary>
        /// 初始化視窗
        /// </summary>
        public SlicedSettingWindow()
        {
            InitializeComponent();
            // The icon is copied only once the main window has loaded.
            if (Prop.MainWindow.IsLoaded)
            {
                Icon = Prop.MainWindow.Icon;
            }

            //深藍模式下使用
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // Called directly after the style change so that the parts of the chosen template are
            // looked up; until a template is applied, GetTemplateChild returns null and nothing is
            // hooked.
            OnApplyTemplate();
            Closing += SlicedSettingWindow_Closing;
        }

        private void SlicedSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            // Cancelling keeps the window object usable, because a closed WPF window cannot be
            // shown again.
            e.Cancel = true;
        }

        /// <summary>
        /// Override OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            // Both parts are optional: a style without them gets no close or drag handling.
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }
            Border bdr_titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_titlebar != null)
            {
                bdr_titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// 右上關閉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down; the error is logged
                // instead of escaping.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)  // 按Esc關閉此頁面
            {
                Hide();
            }
        }
        #endregion

    }
}
