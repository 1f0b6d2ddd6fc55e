/*
 * Runs a dialog in which a new password is typed twice, dimming the main window while it is open.
 * OK or Enter accepts only a non-empty pair of matching entries; Cancel rejects.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// SetPasswordWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SetPasswordWindow : Window
    {
        public SetPasswordWindow()
        {
            InitializeComponent();
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            text_password1.KeyDown += text_password_KeyDown;
            text_password2.KeyDown += text_password_KeyDown;
            this.Loaded += SetPasswordWindow_Loaded;
            // Closed fires however the window closes, so the main window is undimmed even without
            // Cancel or OK.
            this.Closed += (s, args) => MainContent.GrayWindow(false);
        }

        private void SetPasswordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainContent.GrayWindow(true);
        }

        private void text_password_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Both boxes share this handler, so Enter in either one acts as OK.
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {
                btn_ok_Click(null, null);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            MainContent.GrayWindow(false);
            // Setting DialogResult closes a window shown with ShowDialog and returns false to the
            // caller.
            this.DialogResult = false;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // An empty first entry does nothing and shows no message.
            if (text_password1.Password != "")
            {
                if (text_password1.Password != text_password2.Password)
                {
                    // On a mismatch the message is shown and the dialog stays open for another
                    // try.
                    text_msg.Visibility = Visibility.Visible;
                    return;
                }
                MainContent.GrayWindow(false);
                this.DialogResult = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
