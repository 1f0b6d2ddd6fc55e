/*
 * Shows a risk-disclosure dialog whose title, message and confirmation label come from I4Framework
 * resources chosen by a type code, and reports the user's choice through DialogResult. For type 0,
 * every checkbox click sets the OK button's enabled state to the tick, so accepting requires
 * ticking it. Type 1 enables OK at once and ignores the checkbox. OK sets DialogResult true, the
 * template's close button sets it false, and the title-bar border lets the user drag the window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// RiskDisclosureWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RiskDisclosureWindow : Window
    {
        private int m_type = 0;
        #region Constructor
        public RiskDisclosureWindow(int type = 0)
        {
            InitializeComponent();

            m_type = type;
            if (m_type == 0)
            {
                this.Title = I4Framework.Func.GetResource("APPM.k3800", "").ToString();
                // The resource text holds line breaks as the two characters backslash and n, and
                // these are replaced with real newlines, so A\nB shows as two lines.
                string message = I4Framework.Func.GetResource("APPM.k3801", "").ToString().Replace(@"\n", Environment.NewLine);
                textBox.Text = message;

                string confirm = I4Framework.Func.GetResource("APPM.k3802", "").ToString();
                // The label is placed in a TextBlock with wrapping turned on, so long confirmation
                // text wraps inside the checkbox.
                TextBlock content = new TextBlock();
                content.TextWrapping = TextWrapping.Wrap;
                content.Text = confirm;
                checkBox.Content = content;
            }
            else if (m_type == 1)
            {
                this.Title = I4Framework.Func.GetResource("APPM.k3804", "").ToString();
                string message = I4Framework.Func.GetResource("APPM.k3805", "").ToString().Replace(@"\n", Environment.NewLine);
                textBox.Text = message;

                string confirm = I4Framework.Func.GetResource("APPM.k3806", "").ToString();
                TextBlock content = new TextBlock();
                content.TextWrapping = TextWrapping.Wrap;
                content.Text = confirm;
                checkBox.Content = content;
                // Type 1 enables OK immediately and sets the width to 400. checkBox_Click leaves
                // OK alone for this type.
                btn_ok.IsEnabled = true;

                this.Width = 400;
            }

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow") as Style;
                // In dark mode the checkbox foreground also gets the DataGridFG brush, along with
                // the BlackWindow style on the window.
                checkBox.Foreground = I4Framework.Func.GetResource("DataGridFG") as System.Windows.Media.SolidColorBrush;
            }

            // Handlers are attached in code after the texts are set, and OnApplyTemplate is then
            // called directly to hook the template parts.
            checkBox.Click += new RoutedEventHandler(checkBox_Click);
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            this.Loaded += new RoutedEventHandler(RiskDisclosureWindow_Loaded);

            this.OnApplyTemplate();
        }
        #endregion Constructor

        #region Public Method
        public override void OnApplyTemplate()
        {
            Button closebtn = this.GetTemplateChild("PART_Close") as Button;
            if (closebtn != null)
            {
                closebtn.Click += new RoutedEventHandler(btn_close_Click);
            }

            // A left-button press on the title-bar border starts DragMove, so the window can be
            // moved by that area.
            Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes the window and makes ShowDialog return false. It
                // throws if the window was not opened with ShowDialog, and that exception is
                // logged.
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RiskDisclosureWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Activation is posted at ApplicationIdle priority, so it runs after pending
            // dispatcher work and brings the loaded dialog to the front.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
            {
                try
                {
                    this.Activate();
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                        ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 0)
                {
                    // IsChecked.Value follows the tick, so unticking after ticking disables OK
                    // again.
                    btn_ok.IsEnabled = checkBox.IsChecked.Value;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, and that exception is logged
                // here.
                this.DragMove();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion Public Method
    }
}
