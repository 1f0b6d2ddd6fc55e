/*
 * A dialog window that wires its template's close button and title bar to closing and dragging,
 * and switches to the dark window style when the app theme is "Dark". OK and cancel set
 * DialogResult to report the choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// ForceLoginWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ForceLoginWindow : Window
    {
        public ForceLoginWindow()
        {
            InitializeComponent();
            OnApplyTemplate();

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }

        public override void OnApplyTemplate()
        {
            var closeBtn = this.GetTemplateChild("PART_Close") as Button;
            // A part absent from the template comes back null and is skipped, leaving the window
            // without that close or drag behavior.
            if (closeBtn != null)
            {
                closeBtn.Click += new RoutedEventHandler(btn_close_Click);
            }
            var titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titlebar != null)
            {
                titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }
             
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left mouse button is not down, so failures are logged rather
            // than allowed to escape the handler.
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns this value to
            // the caller.
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
