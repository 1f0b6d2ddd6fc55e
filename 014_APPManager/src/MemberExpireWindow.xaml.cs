/*
 * Tells the user that a membership is about to run out, showing the id, expiry text and days left
 * passed to the constructor. A payment button is shown only when a pay URL is configured. The
 * MCMemberPayUrl setting is tried first and MemberPayUrl after it, and the click handler repeats
 * the same lookup to open the link. Once loaded, the window queues its own activation so it comes
 * to the front.
 */
using I4Framework;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// MemberExpireWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MemberExpireWindow : Window
    {
        /// <summary>
        /// All three values are only displayed; leftDay is shown as plain text with no formatting.
        /// </summary>
        public MemberExpireWindow(String id, string expire, int leftDay)
        {
            InitializeComponent();
            OnApplyTemplate();
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = I4Framework.Func.GetResource("BlackWindow") as Style;
            }
            this.Loaded += MemberExpireWindow_Loaded;
            textBox_id.Text = id;
            textBox_expire.Text = expire;
            textBox_lefDay.Text = leftDay.ToString();

            // The button starts in the state set in XAML and is made visible here if either
            // setting is non-empty.
            string url = I4Framework.Func.GetAppGlobalPermanentData("MCMemberPayUrl", "", false);
            if (url != "")
                btn_open.Visibility = Visibility.Visible;
            else
            {
                url = I4Framework.Func.GetAppGlobalPermanentData("MemberPayUrl", "", false);
                if (url != "")
                    btn_open.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Activation is queued on the dispatcher, so it runs after the Loaded handling has
        /// finished; a failure there is logged and the window stays as it is.
        /// </summary>
        private void MemberExpireWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                                        () =>
                                                        {
                                                            try
                                                            {
                                                                this.Activate();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                            }
                                                        }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Attaches the close and drag handlers to the template parts when the current style
        /// provides them.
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

        /// <summary>
        /// Removes any "ShowMCDRM" subscription this window holds, then closes it for good.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            I4Framework.Func.UnRegisterMessage(this, "ShowMCDRM");
            this.Close();
        }

        /// <summary>
        /// Moves the window while the title bar is dragged; DragMove throws unless the left button
        /// is pressed, and that is logged.
        /// </summary>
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
        /// Reads the settings again at click time, so a URL changed after the window opened is
        /// used; errors from starting the link are logged only.
        /// </summary>
        private void btn_open_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string url = I4Framework.Func.GetAppGlobalPermanentData("MCMemberPayUrl", "", false);
                if (url != "")
                {
                    Process.Start(new ProcessStartInfo(url));
                }
                else
                {
                    url = I4Framework.Func.GetAppGlobalPermanentData("MemberPayUrl", "", false);
                    if (url != "")
                        Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
