/*
 * A standalone window that shows MainContent.page10 inside its border.
 * TradeAccountGroupModify.GoPreviousPage returns to it through MainContent.tradeAccountGroupWin.
 * Closing, the close button and Escape all hide the window instead of destroying it, and each
 * resets border to page10, so a later Show starts from that page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using System.Timers;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Interop;

using System.Security;

using System.IO.Compression;

using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountGroupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountGroupWindow : Window
    {
        public TradeAccountGroupWindow()
        {
            InitializeComponent();

            // The main window's icon is copied only after that window has loaded.
            if (Prop.MainWindow.IsLoaded)
            {
                //設定系統視窗圖示
                Icon = Prop.MainWindow.Icon;
            }

            border.Child = MainContent.page10;

            //Dark
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            // Called by hand so the close button and title-bar drag get their handlers. A part
            // missing from the template is simply skipped.
            OnApplyTemplate();
            Closing += TradeAccountGroupWindow_Closing;
        }

        /// <summary>
        /// Cancelling the close keeps this instance alive so it can be shown again.
        /// </summary>
        private void TradeAccountGroupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            border.Child = MainContent.page10;
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
            {
                btnClose.Click += btn_close_Click;
            }
            Border borderTitle = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (borderTitle != null)
            {
                borderTitle.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            border.Child = MainContent.page10;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove can throw, for example when the left button is no longer down. The
                // error is logged instead of propagated.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape takes the same path as the close button.
                btn_close_Click(null, null);
            }
        }
    }
}
