/*
 * Window that hosts the shared investment-group settings control, MainContent.investGropuSetting,
 * and only ever hides instead of closing, so the same window and the control it hosts stay alive
 * between uses.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// InvestGroupSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class InvestGroupSettingWindow : Window
    {
        public InvestGroupSettingWindow()
        {
            InitializeComponent();
            // The icon is copied from the main window only once that window has loaded; otherwise
            // this window keeps its own icon.
            if (I4Framework.Prop.MainWindow.IsLoaded)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }
            border.Child = MainContent.investGropuSetting;
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = I4Framework.Func.GetResource("BlackWindow") as Style;
            }
            // Template parts are hooked here after the dark style may have replaced the template;
            // if a part is not found, its handler is not attached.
            this.OnApplyTemplate();
            this.Closing += InvestGroupSettingWindow_Closing;
        }

        private void InvestGroupSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close and hiding keeps this window instance available to be shown
            // again.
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
                Hide();
            }
        }
    }
}
