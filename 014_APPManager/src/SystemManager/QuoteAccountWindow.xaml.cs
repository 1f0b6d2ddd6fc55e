/*
 * Hosts the shared MainContent.page4 inside its border and takes the dark window style when that
 * theme is active. Closing by any route (the window's own close, the template close button,
 * Escape) only hides the window and puts page4 back in the border. The same instance can therefore
 * be shown again and always reopens on page4.
 */
using System;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteAccountWindow.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteAccountWindow : Window
    {
        public QuoteAccountWindow()
        {
            InitializeComponent();
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
            // Whatever page was swapped into the border later is replaced by page4 again on each
            // hide.
            this.border.Child = MainContent.page4;
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as System.Windows.Style;
            }
            // Called directly so that the close button and title bar of the template are wired up
            // after the style above has been set.
            this.OnApplyTemplate();
            this.Closing += new System.ComponentModel.CancelEventHandler(this.QuoteAccountWindow_Closing);
        }

        private void QuoteAccountWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            this.border.Child = MainContent.page4;
            // Cancelling the close keeps this instance alive, so a later Show works; a closed WPF
            // window cannot be reopened.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            
            // GetTemplateChild returns null when the current template has no part of that name, so
            // each hook is skipped rather than failing.
            Button closeBtn = this.GetTemplateChild("PART_Close") as Button;
            if (closeBtn != null)
            {
                closeBtn.Click += btn_close_Click;
            }
            Border bdr_title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_title != null)
            {
                bdr_title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            this.border.Child = MainContent.page4;
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is down; any
                // exception here is logged instead of propagated.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                // The null arguments are acceptable because btn_close_Click does not read them.
                btn_close_Click(null, null);
            }
        }
    }
}
