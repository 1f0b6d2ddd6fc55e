/*
 * Asks for a trading password for one broker account, sends it through the member API to be
 * checked, and waits for the reply as a framework message. The caller sets m_broker_account before
 * showing the window. The constructor registers for the "ChangeTradePwdResult" group, and OK
 * publishes the request and disables the window until OnFrameworkMessageEx handles a reply for the
 * same account. Closing removes the window from MainContent's list of password windows and
 * unregisters the group. An optional popup keyboard, created on first use, writes into the same
 * password box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using Newtonsoft.Json;
using I4Framework;
using System.Windows.Input;
using System.Drawing.Imaging;
using System.Diagnostics;

namespace APPManager
{
    /// <summary>
    /// TradePasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TradePasswordWindow : Window
    {
        /// <summary>
        /// The account the password is checked for; it is sent in the request and compared with
        /// field 0 of each reply, and replies for any other account are ignored.
        /// </summary>
        public string m_broker_account = "";

        public TradePasswordWindow()
        {
            InitializeComponent();

            this.Loaded += TradePasswordWindow_Loaded;
            this.Closing += TradePasswordWindow_Closing;


            btn_ok.Click += Btn_ok_Click;
            btn_cancel.Click += Btn_cancel_Click;
            // Subscribes this window to the group that OnFrameworkMessageEx filters on; the
            // Closing handler undoes this.
            Func.RegisterMessage(this, "ChangeTradePwdResult");

            try
            {
                // DialogWindowGrid_2 is applied in every case except postfix "4" with the Dark
                // theme. So postfix "4" with any other theme, or any other postfix, gets it.
                // Failures here are ignored and the default style stays.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    PART_Title.Style = Func.GetResource("DialogWindowGrid_2") as Style;
                }
                else if (MainContent.MainWindowPostfix != "4")
                {
                    PART_Title.Style = Func.GetResource("DialogWindowGrid_2") as Style;
                }
            }
            catch (Exception) { }

            try
            {
                // The keyboard icon appears only when the global EnablePopupKeyboard setting is
                // "1", and the default "0" hides it. The white icon is chosen for the Dark theme.
                if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
                {
                    img_keyboard0.Visibility = Visibility.Visible;
                }
                else

                {
                    img_keyboard0.Visibility = Visibility.Collapsed;
                }

                if (MainContent.AppExtendedResources == "Dark")
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard_white.png", ImageFormat.Png) as ImageSource;
                }
                else
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard.png", ImageFormat.Png) as ImageSource;
                }
            }
            catch (Exception) { }


        }

        /// <summary>
        /// Runs whenever the window closes, so the list removal and unregistering happen on Cancel,
        /// after a successful check and on the window's own close button alike.
        /// </summary>
        private void TradePasswordWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (MainContent.list_TradePasswordWindow.Contains(this))
                {
                    MainContent.list_TradePasswordWindow.Remove(this);
                }

                Func.UnRegisterMessage(this, "ChangeTradePwdResult");
            }
            catch (Exception excp)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { excp.Message + Environment.NewLine + excp.StackTrace });
            }
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[Btn_cancel_Click]" });
                Close();
            }
            catch (Exception excp)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { excp.Message + Environment.NewLine + excp.StackTrace });
            }
        }

        /// <summary>
        /// Sends the account, the password, a fixed 0 flag and the remember flag joined by "[,]",
        /// for example "A1[,]secret[,]0[,]1" when the box is checked. The window is then disabled
        /// so the request cannot be sent again while the reply is pending; a failure reply
        /// re-enables it.
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string isRemember = "0";
                if (checkbox_rememberPwd.IsChecked == true)
                {
                    isRemember = "1";
                }


                Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[Btn_ok_Click]" });
                string newPassword = passwordBox.Password;
                int changeTradePwd = 0;
                object result = "";
                MainContent.memberAPI.TopicPublish("TRADE.CHECK_TRADE_PASSWORD", 0, m_broker_account + "[,]" + newPassword + "[,]" + changeTradePwd + "[,]" + isRemember, ref result);
                Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "TopicPublish TRADE.CHECK_TRADE_PASSWORD " + m_broker_account});
                this.IsEnabled = false;
            }
            catch (Exception excp)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { excp.Message + Environment.NewLine + excp.StackTrace });
            }
        }

        private void TradePasswordWindow_Loaded(object sender, RoutedEventArgs e)
        {//异步操作
            // Focus is deferred to ContextIdle so it runs after loading and layout finish, when
            // the password box can take keyboard focus.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
            {
                try
                {
                    passwordBox.Focus();
                }
                catch (Exception excp)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, new string[] { excp.Message + Environment.NewLine + excp.StackTrace });
                }
            });//在调度器上执行异步操作，取某线程的UI线程编组
        }

        /// <summary>
        /// Expects MsgData as a comma list of at least five fields: the account, two fields not
        /// read here, an error number and an error message. For example, "A1,x,y,0,done" is a
        /// success: a success dialog is shown, then the window closes and
        /// MainContent.GrayWindow(false) is called. Any other error number shows the message and
        /// number and re-enables the window for another try.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[OnFrameworkMessageEx] MsgData=" + MsgData + " Group=" + Group });
            try
            {
                if (Group.ToString() == "ChangeTradePwdResult")
                {
                    string[] strArry = MsgData.ToString().Split(',');
                    if (strArry.Length >= 5)
                    {
                        string broker_account = strArry[0].Trim();
                        string err_no = strArry[3].Trim();
                        string err_msg = strArry[4].Trim();

                        if (broker_account != this.m_broker_account)
                        {
                            return;
                        }

                        // A resource keyed by the error number, such as ChangePwdErrorMsg.3,
                        // replaces the server's message when it exists and is non-empty.
                        string errMsg = Func.GetResource("ChangePwdErrorMsg." + err_no, "").ToString();
                        if (errMsg != "")
                        {
                            err_msg = errMsg;
                        }

                        if (err_no == "0")
                        {
                            DialogWindow dialog1 = new DialogWindow(36, true);
                            dialog1.Owner = this;
                            dialog1.text3.Text = Func.GetResource("APPM.k1923", "Trade password success").ToString();
                            dialog1.ShowDialog();

                            Func.UnRegisterMessage(this, "ChangePwdResult");
                            this.Close();

                            MainContent.GrayWindow(false);
                        }
                        else
                        {
                            DialogWindow dialog1 = new DialogWindow(36, true);
                            dialog1.Owner = this;
                            dialog1.text3.Text = err_msg + " (" + err_no + ")";
                            dialog1.ShowDialog();
                            Func.UnRegisterMessage(this, "ChangePwdResult");
                            MainContent.GrayWindow(false);
                            this.IsEnabled = true;
                        }
                    }
                    else
                    {
                        // A reply for this group with fewer than five fields closes the window
                        // without a dialog, since the account cannot be checked.
                        Func.UnRegisterMessage(this, "ChangePwdResult");
                        this.Close();
                        MainContent.GrayWindow(false);
                    }
                }
            }
            catch (Exception excp)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { excp.Message + Environment.NewLine + excp.StackTrace });
            }
        }

        /// <summary>
        /// Created on the first click of the keyboard icon and reused afterwards; the same click
        /// toggles it open or closed.
        /// </summary>
        private PopupKeyboard.Keyboard keyboard0;

        private void Img_keyboard0_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard0 == null)
                {
                    bool isWhite = false;
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        isWhite = true;
                    }

                    // isWhite follows the Dark theme, matching the icon choice in the constructor.
                    keyboard0 = new PopupKeyboard.Keyboard(passwordBox, isWhite);
                    keyboard0.OnKeyClick += Keyboard0_OnKeyClick;
                }
                if (keyboard0.isOpen)
                {
                    keyboard0.CloseKeyboard();
                }
                else
                {
                    keyboard0.Reload();
                    keyboard0.OpenKeyboard();
                }

            }
            catch (Exception excp)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { excp.Message + Environment.NewLine + excp.StackTrace });

            }
        }

        /// <summary>
        /// Key names map to edits of the password box. "clear" empties it, "back" drops the last
        /// character and does nothing when the box is empty, "return" is ignored, and any other
        /// string is appended as typed text.
        /// </summary>
        private void Keyboard0_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {
            }
            else if (s == "clear")
            {
                passwordBox.Password = "";
            }
            else if (s == "back")
            {
                if (passwordBox.Password.Length > 0)
                {
                    passwordBox.Password = passwordBox.Password.Remove(passwordBox.Password.Length - 1);
                }
            }
            else
            {
                passwordBox.Password += s;
            }
        }
    }
}
