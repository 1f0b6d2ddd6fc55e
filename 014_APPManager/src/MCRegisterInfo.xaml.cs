/*
 * Shows one registration record from the list in MainContent.list_mcdrm, chosen by the
 * TCSystemName global setting. On load the window calls MainContent.GetMCDRM, but it reads no
 * result there: the text boxes are only filled when a "ShowMCDRM" framework message reaches
 * OnFrameworkMessageEx. The window subscribes to that group in its constructor. It unsubscribes
 * both in the close handler and in the finalizer. Each record is a '|'-separated string of key,
 * name, code, expiry and number. When no record fits, the info grid is swapped for a message
 * border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// MCRegisterInfo.xaml 的互動邏輯
    /// </summary>
    public partial class MCRegisterInfo : Window
    {
        /// <summary>
        /// Builds the window, applies the dark style when the app theme is "Dark", and subscribes
        /// to the "ShowMCDRM" message group that carries the data to display.
        /// </summary>
        public MCRegisterInfo()
        {
            InitializeComponent();
            // Called by hand so the custom close button and title-bar drag handlers are hooked up
            // right after InitializeComponent.
            OnApplyTemplate();
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = I4Framework.Func.GetResource("BlackWindow") as Style;
            }
            this.Loaded += MCRegisterInfo_Loaded;

            I4Framework.Func.RegisterMessage(this, "ShowMCDRM", false);
        }
        /// <summary>
        /// Drops the "ShowMCDRM" subscription if the window is collected without going through the
        /// close button.
        /// </summary>
        ~MCRegisterInfo()
        {
            I4Framework.Func.UnRegisterMessage(this, "ShowMCDRM");
        }

        /// <summary>
        /// Asks MainContent to fetch the registration list once the window is shown; a failure is
        /// only logged, so the window stays open with empty fields.
        /// </summary>
        private void MCRegisterInfo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.GetMCDRM();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Looks up the PART_Close button and PART_TITLEBAR border in the window template; either
        /// handler is skipped if its part is missing from the current style.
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
        /// Unsubscribes before closing so no further "ShowMCDRM" messages reach the closed window.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            I4Framework.Func.UnRegisterMessage(this, "ShowMCDRM");
            this.Close();
        }

        /// <summary>
        /// Lets the user move the borderless window by dragging its title bar; DragMove throws
        /// unless the left button is down, which is logged here.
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
        /// Handles framework messages; only the "ShowMCDRM" group is acted on, and MsgData is
        /// ignored because the data comes from MainContent.list_mcdrm.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "ShowMCDRM")
                {
                    // The system name decides which record key is shown; a name that matches no
                    // case below fills nothing.
                    string tcname = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    string key = "";
                    string name = "";
                    string code = "";
                    string expire = "";
                    string number = "";
                    foreach (string str in MainContent.list_mcdrm)
                    {
                        // Entries with fewer than five '|' fields are skipped; extra fields beyond
                        // the fifth are ignored.
                        string[] list = str.ToString().Split('|');
                        if (list.Length >= 5)
                        {
                            key = list[0];
                            name = list[1];
                            code = list[2];
                            expire = list[3];
                            number = list[4];
                            // For "mccn" records a numeric count above 1 is shown one lower, e.g.
                            // "3" becomes "2"; "1", "0" and non-numeric text are shown as they
                            // are.
                            if (key == "mccn")
                            {
                                int n = 0;
                                if (Int32.TryParse(number, out n))
                                {
                                    if (n > 1)
                                        number = (n - 1).ToString();
                                }
                            }
                            switch (tcname)
                            {
                                // This case has no key filter and no return, so every record
                                // overwrites the boxes and the last well-formed record in the list
                                // is what stays on screen.
                                case "MCTraderUAT":
                                    textBox_name.Text = name;
                                    textBox_code.Text = code;
                                    textBox_expire.Text = expire;
                                    textBox_number.Text = number;
                                    break;
                                case "MCTrader8s":
                                    if (key == "mc8")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        // Returning on the first match skips the empty-field check
                                        // below, so the info grid stays visible.
                                        return;
                                    }
                                    break;
                                case "MCTrader":
                                case "MCTrader12":
                                    if (key == "mccn")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;
                                case "MCTraderJY":
                                    if (key == "mcjy")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;

                                case "MCTraderDYCY8s":
                                    if (key == "mc8")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;
                                case "MCTraderDYCY":
                                    if (key == "mc9")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;
                            }
                        }
                    }
                    // Reached only when no case returned; the locals hold the last well-formed
                    // record parsed, or stay empty if there was none, and any empty field hides
                    // the grid and shows the message instead.
                    if (name == "" || code == "" || expire == "" || number == "")
                    {
                        this.grid_info.Visibility = Visibility.Collapsed;
                        this.border_msg.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
