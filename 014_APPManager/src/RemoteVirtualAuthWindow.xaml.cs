/*
 * Shows a verification prompt whose title and message are chosen by an integer type code and a
 * machine name, both turned into text through I4Framework resource lookups. The user must type a
 * value equal to captcha.code and press OK, and only an exact match closes the window; any other
 * value shows an error line. The template's close button does not just dismiss the window but
 * calls CloseSystem on MainContent.self.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// RemoteVirtualAuthWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteVirtualAuthWindow : Window
    {
        /// <summary>
        /// Type code set by the constructor: 0 selects the machine-specific text, 1 and 2 select
        /// fixed texts, and any other value keeps the title and text from XAML.
        /// </summary>
        private int m_type = 0;
        #region Constructor
        public RemoteVirtualAuthWindow(int type, string machine)
        {
            InitializeComponent();

            m_type = type;

            try
            {
                // The icon comes from the main window when one exists, and the AppLogo.ico
                // fallback is loaded only if that leaves Icon null.
                if (I4Framework.Prop.MainWindow != null)
                {
                    this.Icon = I4Framework.Prop.MainWindow.Icon;
                }
                if (this.Icon == null)
                {
                    Uri iconUri = new Uri(I4Framework.Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                    this.Icon = BitmapFrame.Create(iconUri);
                }

                if (m_type == 0)
                {
                    this.Title = I4Framework.Func.GetResource("RemoteVirtualAuthWindow.k00", "").ToString();

                    string ch_name = "";
                    if (!string.IsNullOrEmpty(machine))
                    {
                        // The machine name is itself a resource key for a display name. For
                        // example, machine PC1 looks up RemoteVirtualAuthWindow.PC1, and if that
                        // is empty the k02 text is used with [NAME] replaced by (PC1).
                        ch_name = I4Framework.Func.GetResource("RemoteVirtualAuthWindow." + machine, "").ToString();
                        if (!string.IsNullOrEmpty(ch_name))
                        {
                            text1.Text = I4Framework.Func.GetResource("RemoteVirtualAuthWindow.k02.1", "").ToString().Replace("[NAME]", "(" + ch_name + ")");
                        }
                        else
                        {
                            text1.Text = I4Framework.Func.GetResource("RemoteVirtualAuthWindow.k02", "").ToString().Replace("[NAME]", "(" + machine + ")");
                        }
                    }
                    else
                    {
                        // With no machine name the placeholder is removed entirely, with no
                        // parentheses.
                        text1.Text = I4Framework.Func.GetResource("RemoteVirtualAuthWindow.k02", "").ToString().Replace("[NAME]", "");
                    }
                }
                else if (m_type == 1)
                {
                    this.Title = I4Framework.Func.GetResource("RemoteVirtualAuthWindow.k01", "").ToString();

                    text1.Text = I4Framework.Func.GetResource("RemoteVirtualAuthWindow.k03", "").ToString();
                }
                else if (m_type == 2)
                {
                    this.Title = I4Framework.Func.GetResource("RemoteVirtualAuthWindow.k07", "").ToString();

                    text1.Text = I4Framework.Func.GetResource("RemoteVirtualAuthWindow.k08", "").ToString();
                }

                // Because of the empty catch below, an exception at any earlier step skips the
                // rest of this block, including this style and the close-button hookup.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    this.Style = I4Framework.Func.GetResource("BlackWindow") as Style;
                }

                this.OnApplyTemplate();
            }
            catch (Exception)
            {
            }
        }
        #endregion Constructor

        #region Public Method
        /// <summary>
        /// Finds the template's PART_Close button and routes its Click to btn_close_Click. The null
        /// check makes this do nothing when the template has no such part.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button closebtn = this.GetTemplateChild("PART_Close") as Button;
            if (closebtn != null)
            {
                closebtn.Click += new RoutedEventHandler(btn_close_Click);
            }
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this,
                    "CloseSystem by user");

                // The click is logged as a user close first, then CloseSystem is called with
                // bForced true and the two further flags false and true.
                bool bForced = true;
                MainContent.self.CloseSystem(bForced, false, true);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion Public Method

        #region Event
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the input box once the window has loaded, so the user can type at
            // once.
            text_captcha.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Text_captcha_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The watermark shows only while the box is empty and is hidden as soon as any
                // character is entered.
                if (string.IsNullOrEmpty(text_captcha.Text))
                {
                    watermark_captcha.Visibility = Visibility.Visible;
                }
                else
                {
                    watermark_captcha.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {

            }
        }

        private void Text_captcha_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The == comparison is ordinal and case-sensitive, so ab12 does not match AB12. On
                // a match, Close is called without setting DialogResult.
                if (text_captcha.Text == captcha.code)
                {
                    this.Close();
                }
                else
                {
                    // The error text is made visible here, and no handler in this class collapses
                    // it again.
                    text_error.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Text_captcha_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Return is marked handled in the preview phase, so the key stops before the text
                // box's own key handling.
                if (e.Key == Key.Return)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Text_captcha_KeyUp(object sender, KeyEventArgs e)
        {
        }
        #endregion Event
    }
}
