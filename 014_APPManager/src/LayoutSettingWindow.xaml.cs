/*
 * Window that shows the layout settings page, using MainContent.page9 when it exists and otherwise
 * page11, and that hides rather than closes. The close button, Escape and a close request each
 * hide it and activate the application's main window, so focus returns there.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// LayoutSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class LayoutSettingWindow : Window
    {
        public LayoutSettingWindow()
        {
            InitializeComponent();
            if (I4Framework.Prop.MainWindow.IsLoaded)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }
            // When both pages are null, the border is left empty.
            if (MainContent.page9 != null)
            {
                border.Child = MainContent.page9;
            }
            else if (MainContent.page11 != null)
            {
                border.Child = MainContent.page11;
            }
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = I4Framework.Func.GetResource("BlackWindow") as Style;
            }
            // The close button and title-bar drag are attached only if the template provides
            // PART_Close and PART_TITLEBAR.
            this.OnApplyTemplate();
            this.Closing += LayoutSettingWindow_Closing;
        }

        private void LayoutSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();
            // Cancelling keeps the window instance alive so it can be shown again.
            e.Cancel = true;
        }
        public override void OnApplyTemplate()
        {
            //取得樣板中Name為PART_Close的元件（關閉按鈕）
            System.Windows.Controls.Button btnClose = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (btnClose != null)
            {
                //指定PART_Close按鈕事件處理函式
                btnClose.Click += btn_close_Click;
            }
            //取得樣板中Name為PART_TITLEBAR的元件（標題列）
            System.Windows.Controls.Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (titlebar != null)
            {
                //指定PART_TITLEBAR滑鼠左鍵按下事件處理函式
                titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //拖動視窗
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Reuses the close-button path; that handler ignores its sender and arguments, so
                // passing null works.
                btn_close_Click(null, null);
            }
        }
    }
}
