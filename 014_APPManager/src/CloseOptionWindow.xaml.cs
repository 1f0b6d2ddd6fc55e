/*
 * Dialog that lets the user pick a close option from two radio buttons and a do-not-show-again
 * check box. OK or Enter sets DialogResult to true and Cancel or Escape sets it to false, which
 * closes the window and returns that value from ShowDialog.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager {
    /// <summary>
    /// CloseOptionWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CloseOptionWindow : Window {
        public CloseOptionWindow() {
            InitializeComponent();

            btn_ok.Click += Btn_ok_Click;
            btn_cancel.Click += Btn_cancel_Click;

            // The close option's label comes from a resource text with its [SystemName]
            // placeholder replaced by the login window title.
            radioBtn_close.Content = Func.GetResource("APPM.k4002", "").ToString().Replace("[SystemName]", Common.login_window_title);

            // 테마변경
            if (MainContent.AppExtendedResources != "Dark") {
                this.PART_Title.Style = Func.GetResource("DialogWindowGrid_2", null) as Style;
                this.radioBtn_hide.Foreground = System.Windows.Media.Brushes.Black;
                this.radioBtn_close.Foreground = System.Windows.Media.Brushes.Black;
                this.checkBox_doNotShowAgain.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                this.DialogResult = false;
            } else if (e.Key == Key.Enter) {
                this.DialogResult = true;
            }
        }
    }
}
