/*
 * Hosts the shared MainContent.marketConvertSetting control inside a window that is hidden instead
 * of closed. Because the window never really closes, the same instance and its child can be shown
 * again. The close button, Escape and the system close request all just hide it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for MarketConvertSettingWin.xaml
    /// </summary>
    public partial class MarketConvertSettingWin : System.Windows.Window
    {
        public MarketConvertSettingWin()
        {
            InitializeComponent();
            // The main window's icon is copied only if that window has already loaded.
            if (I4Framework.Prop.MainWindow.IsLoaded)
                this.Icon = I4Framework.Prop.MainWindow.Icon;//#### 設定程式圖示
            // Places the shared settings control in this window's border, so edits made here act
            // on the same instance MainContent holds.
            this.border.Child = MainContent.marketConvertSetting;
            if(MainContent.AppExtendedResources == "Dark")
            {
                Style = I4Framework.Func.GetResource("BlackWindow") as Style;
            }            
            OnApplyTemplate();
            Closing += MarketConvertSettingWin_Closing;
        }
        /// <summary>
        /// Cancels the close and hides instead; a WPF window that has been closed cannot be shown
        /// again.
        /// </summary>
        private void MarketConvertSettingWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }
        /// <summary>
        /// Wires the template's close button and title bar; either part may be absent, in which
        /// case its handler is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            System.Windows.Controls.Button closeButton = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (closeButton != null)
                closeButton.Click += new RoutedEventHandler(this.btn_close_Click);


            Border grid = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (grid != null)
                grid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Escape hides the window in the same way as the close button.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
    }
}
