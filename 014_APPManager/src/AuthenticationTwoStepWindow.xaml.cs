/*
 * Runs a two-step verification prompt for one broker account. The prompt is built from a parameter
 * string that carries the account, phone, trust period and remember flag. At most one window per
 * account key is kept in dict_win: a new window closes the old one, and Closing removes both the
 * key and the message registration. Once loaded, the window auto-sends a code, waits for the user
 * to pick a contact and press send, or shows a plain caption above the code box. btn_reSend_Click
 * sends the request through QuoteAPI or memberAPI and starts a countdown that hides the resend
 * button. OnFrameworkMessageEx adds a serial ID to the prompt when the framework reports one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using TCMemberLoginAPILib;

namespace APPManager
{
    /// <summary>
    /// AuthenticationTwoStepWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AuthenticationTwoStepWindow : Window
    {
        /// <summary>
        /// Keyed by broker_acc and shared by every instance, so a second prompt for the same
        /// account replaces the first.
        /// </summary>
        public static Dictionary<string, AuthenticationTwoStepWindow> dict_win = new Dictionary<string, AuthenticationTwoStepWindow>();
        /// <summary>
        /// 經紀商與帳號
        /// </summary>
        public string broker_acc = "";
        /// <summary>
        /// 經紀商
        /// </summary>
        public string broker = "";
        /// <summary>
        /// 帳號
        /// </summary>
        public string acc = "";
        /// <summary>
        /// SMS Reload Time.
        /// </summary>
        private DispatcherTimer sendTimer;
        /// <summary>
        /// Length of the countdown, in seconds, after each send before resending is offered again.
        /// </summary>
        private const int default_timer_time = 120;
        private int timer_time = default_timer_time;
        /// <summary>
        /// 電話號碼
        /// </summary>
        string tel = "";
        /// <summary>
        /// 短信內容
        /// </summary>
        public string sms_msg = "";
        /// <summary>
        /// 联系信息
        /// </summary>
        string m_contact_info = "";
        /// <summary>
        /// Non-null only when contact_info is a semicolon list. Its presence switches
        /// btn_reSend_Click to the contact verification request.
        /// </summary>
        public List<string> list_contact;

        public AuthenticationTwoStepWindow(string param, string contact_info = null)
        {
            InitializeComponent();
            m_contact_info = contact_info;
            // A param with semicolons reads as account;phone;trust period;remember flag. For
            // example "B-1;1234567890;30D;1;" splits into five parts, which is the count needed
            // for the flag to be read. Without a semicolon, the text after the first colon becomes
            // the account, and the later count checks then read the colon-split parts.
            var param_list = param.Split(';').ToList();
            if (param_list.Count > 1)
            {
                broker_acc = param_list[0];
            }
            else
            {
                param_list = param.Split(':').ToList();
                if (param_list.Count > 1)
                {
                    broker_acc = param_list[1];
                }
            }

            try
            {
                // Closing the older window runs its Closing handler first, which removes its key.
                // The assignment below then stores this window. Any failure while closing is
                // ignored.
                if (dict_win.ContainsKey(broker_acc))
                    dict_win[broker_acc].Close();
            }
            catch (Exception) { }
            dict_win[broker_acc] = this;

            //註冊訊息來源
            Func.RegisterMessage(this, "AuthenticationTwoStepWindow_ShowSerialID_" + broker_acc, false);

            if (param_list.Count > 2)
            {
                tel = param_list[1].Trim();
            }
            var phone = tel;
            // A number longer than eight characters keeps all but the last eight, masks the next
            // four and keeps the last four, so 1234567890 becomes 12XXXX7890. Shorter numbers
            // leave textBox_id unchanged.
            if (phone.Length > 8)
            {
                phone = phone.Substring(0, phone.Length - 8) + "XXXX" + phone.Substring(phone.Length - 4, 4);
                this.textBox_id.Text = phone;
            }

            if (param_list.Count > 3)
            {
                var time = param_list[2].ToUpper();
                // A trailing D or H selects the day or hour wording, and the number replaces
                // [TIME], so 30D puts 30 into the day text. Replace strips every D or H, not just
                // the last. Any other suffix leaves the label as it was.
                if (time.EndsWith("D"))
                {
                    time = time.Replace("D", "");
                    this.checkBox_remember.Content = Func.GetResource("AuthenticationTwoStepWindow.k03", "").ToString().Replace("[TIME]", time);
                }
                else if (time.EndsWith("H"))
                {
                    time = time.Replace("H", "");
                    this.checkBox_remember.Content = Func.GetResource("AuthenticationTwoStepWindow.k03.1", "").ToString().Replace("[TIME]", time);
                }
            }
            if (param_list.Count > 4)
            {
                // Only the exact text 1 ticks the box; any other value clears it.
                if (param_list[3] == "1")
                    this.checkBox_remember.IsChecked = true;
                else
                    this.checkBox_remember.IsChecked = false;
            }

            // The account key is split on dashes: B-1 gives broker B and acc 1, and any parts
            // after the second are dropped.
            string[] acc_list = broker_acc.Split('-');
            if (acc_list.Length > 0)
                broker = acc_list[0];
            if (acc_list.Length > 1)
                acc = acc_list[1];

            // The title gets the account suffix only when an account part was found.
            if (acc != "")
            {
                Title = Func.GetResource("AuthenticationTwoStepWindow.k01", "Two Step Auth") + " - " + acc;
            }
            // The placeholders in the SMS template are filled here so btn_reSend_Click can send
            // the text as SMSCONTENT.
            sms_msg = Func.GetResource("AuthenticationTwoStepWindow.k09", "").ToString()
                .Replace("[BROKER]", broker)
                .Replace("[ACCOUNT]", acc);
            Loaded += AuthenticationTwoStepWindow_Loaded;
            Closing += AuthenticationTwoStepWindow_Closing;
            IsVisibleChanged += AuthenticationTwoStepWindow_IsVisibleChanged;

            // Hooks the template's close button and title bar; missing parts are skipped.
            this.OnApplyTemplate();

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            try
            {
                if (!string.IsNullOrEmpty(contact_info))
                {
                    // Caption mode shows only a caption and an enabled code box, with no contact
                    // field, send button or timer. Only the text between the first and second
                    // colons becomes the caption.
                    if (contact_info.StartsWith("TITLE:"))
                    {
                        textBox_id.Visibility = Visibility.Collapsed;
                        comboBox_id.Visibility = Visibility.Collapsed;
                        btn_reSend.Visibility = Visibility.Collapsed;
                        border_timer.Visibility = Visibility.Collapsed;
                        text_title.Visibility = Visibility.Visible;
                        textBlock_watermark.Text = "";
                        textBox_code.IsEnabled = true;
                        string[] info = contact_info.Split(':');
                        if (info.Length > 1)
                        {
                            text_title.Text = info[1];
                        }
                    }
                    else
                    {
                        // Any other contact text is a semicolon list. Blank entries are skipped,
                        // and the first remaining one is preselected, which makes Loaded wait for
                        // a manual send.
                        list_contact = contact_info.Split(';').ToList();
                        textBox_id.Visibility = Visibility.Collapsed;
                        comboBox_id.Visibility = Visibility.Visible;
                        foreach (string id in list_contact)
                        {
                            if (id.Trim() == "")
                                continue;

                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = id.Trim();
                            item.Tag = id.Trim();
                            comboBox_id.Items.Add(item);
                        }

                        if (comboBox_id.Items.Count > 0)
                        {
                            comboBox_id.SelectedIndex = 0;
                        }

                    }

                    // Both contact modes replace the trust-period label set earlier with a fixed
                    // trust-this-device text.
                    checkBox_remember.Content = Func.GetResource("AuthenticationTwoStepWindow.k11", "Trust this device").ToString();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void AuthenticationTwoStepWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void AuthenticationTwoStepWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Func.UnRegisterMessage(this, "AuthenticationTwoStepWindow_ShowSerialID_" + broker_acc);
                // The key is also removed when a newer window for the same account closes this one
                // from its constructor, before the newer window stores itself.
                if (dict_win.ContainsKey(broker_acc))
                    dict_win.Remove(broker_acc);
            }
            catch (Exception) { }
        }

        private void AuthenticationTwoStepWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Activation is posted instead of called directly, so it runs after the Loaded
                // handler has finished.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        Activate();
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));

                // A preselected contact means the user has to pick one and press send. The button
                // shows its first-send text, and no request goes out yet.
                if (comboBox_id.SelectedItem != null)
                {
                    btn_reSend.Content = Func.GetResource("AuthenticationTwoStepWindow.k10", "Send Message").ToString();
                    border_timer.Visibility = Visibility.Collapsed;
                    btn_reSend.Visibility = Visibility.Visible;
                }
                else
                {
                    if (!string.IsNullOrEmpty(m_contact_info) && m_contact_info.StartsWith("TITLE:"))
                    {

                    }
                    else
                    {
                        //判斷有無欄位
                        if (tel == "" || tel.ToUpper() == "NULL")
                        {
                            // With no usable phone, either empty or the text NULL, a message is
                            // shown and the code box, timer and remember box are disabled. Nothing
                            // is sent.
                            string txt1 = Func.GetResource("AuthenticationTwoStepWindow.k08", "").ToString();
                            textBlock_msg.Text = txt1;
                            textBox_code.IsEnabled = false;
                            border_timer.Visibility = Visibility.Collapsed;
                            checkBox_remember.IsEnabled = false;
                        }
                        else
                        {
                            // Otherwise the first code is requested automatically, which also
                            // starts the countdown.
                            btn_reSend_Click(btn_reSend, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 改寫樣版佇列
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button close = GetTemplateChild("PART_Close") as Button;
            if (close != null)
                close.Click += btn_close_Click;
            Border bdr = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }
        /// <summary>
        /// 按下關閉按鈕
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 按下標題列，繼續按著移動
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 按下開啟按鈕
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogNotify, this, new[] { "btn_ok_Click" });
            // Setting DialogResult closes a window opened with ShowDialog and hands the value back
            // to the caller.
            DialogResult = true;
        }
        /// <summary>
        /// 按下取消按鈕
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogNotify, this, new[] { "btn_cancel_Click" });
            DialogResult = false;
        }

        private void textBox_code_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The watermark shows only over an empty code box.
                if (textBox_code.Text == "")
                {
                    textBlock_watermark.Visibility = Visibility.Visible;
                }
                else
                {
                    textBlock_watermark.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 發送簡訊功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_reSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Contact mode sends VERTIFICATE_DDA with the selected item's Tag, which is the
                // trimmed contact text. QuoteAPI is used when present and memberAPI only when
                // QuoteAPI is null. If neither exists nothing is sent, but the countdown still
                // starts.
                if (list_contact != null)
                {
                    string detail = "";
                    if (comboBox_id.SelectedItem != null)
                    {
                        detail = (comboBox_id.SelectedItem as ComboBoxItem).Tag.ToString();
                    }

                    if (MainContent.QuoteAPI != null)
                    {
                        string strQueryName = "VERTIFICATE_DDA";
                        string strQueryParam = detail;
                        MainContent.QuoteAPI.GeneralQuery(0, strQueryName, strQueryParam, 1, broker_acc);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogNotify, this, new[]
                        {
                            $"[btn_reSend_Click] GeneralQuery strQueryName={strQueryName} strQueryParam={strQueryParam} strAcctMask={broker_acc}"
                        });
                    }
                    else if (MainContent.memberAPI != null)
                    {
                        //FuncType = 10 進行 一般性查詢 (ex.查詢OTP相關...)
                        int FuncType = 10;
                        int FuncLevel = 0;
                        //param2的參數格式與之前的GeneralQuery一致
                        string param2 = $"{detail}&ACCOUNT_MASK={broker_acc}";
                        //param3 = strQueryName只有FuncType = 20 會用到
                        object param3 = "ACCOUNT:VERTIFICATE_DDA";
                        MainContent.memberAPI.DoSomething(FuncType, FuncLevel, param2, ref param3);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogNotify, this, new[]
                        {
                            $"[btn_reSend_Click] DoSomething FuncType={FuncType} param2={detail}&ACCOUNT_MASK={broker_acc} param3=ACCOUNT:VERTIFICATE_DDA"
                        });
                    }
                }
                else
                {
                    // Phone mode sends RESENDVERIFYCODE with the account mask and, when filled,
                    // the SMS text, e.g. ACCOUNT_MASK=B-1&SMSCONTENT= followed by that text.
                    // Either API is used only while quoteAPI_connected is true.
                    string detail = "ACCOUNT_MASK=" + broker_acc;
                    if (sms_msg != "")
                    {
                        detail = detail + "&SMSCONTENT=" + sms_msg;
                    }

                    if (MainContent.quoteAPI_connected)
                    {
                        if (MainContent.QuoteAPI != null)
                        {
                            string strQueryName = "RESENDVERIFYCODE";
                            string strQueryParam = detail;
                            MainContent.QuoteAPI.GeneralQuery(0, strQueryName, strQueryParam, 1, broker_acc);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogNotify, this, new[]
                            {
                            $"[btn_reSend_Click] GeneralQuery strQueryName={strQueryName} strQueryParam={strQueryParam} strAcctMask={broker_acc}"
                            });
                        }
                        else if (MainContent.memberAPI != null)
                        {
                            //FuncType = 10 進行 一般性查詢 (ex.查詢OTP相關...)
                            int FuncType = 10;
                            int FuncLevel = 0;
                            //param2的參數格式與之前的GeneralQuery一致
                            string param2 = $"{detail}";
                            //param3 = strQueryName只有FuncType = 20 會用到
                            object param3 = $"RESENDVERIFYCODE";
                            MainContent.memberAPI.DoSomething(FuncType, FuncLevel, param2, ref param3);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogNotify, this, new[]
                            {
                            $"[btn_reSend_Click] DoSomething FuncType={FuncType} param2={detail} param3=RESENDVERIFYCODE"
                            });
                        }
                    }
                    else
                    {
                        // When not connected, only a note is logged; the countdown below still
                        // runs.
                        Func.SystemLogger(Define.LogStatus.LogNotify, this, new[] { $"[btn_reSend_Click] quoteAPI_connected={MainContent.quoteAPI_connected.ToString()}" });
                    }
                }

                //啟動計時器
                btn_reSend.Visibility = Visibility.Collapsed;
                // Every send restarts the countdown at 120, whether or not a request actually went
                // out. The send button stays hidden until the countdown ends.
                timer_time = default_timer_time;
                textBlock_time.Text = timer_time.ToString();
                border_timer.Visibility = Visibility.Visible;
                // Setting IsEnabled starts the timer at once. Ticks arrive on the UI thread, one
                // each second.
                sendTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(1000),
                    IsEnabled = true
                };
                sendTimer.Tick += (sender_timer, e_timer) =>
                {
                    try
                    {
                        // Each tick shows the current value before decrementing, so the display
                        // runs 120, 119 and on down to 0. The tick that shows 0, about 121 seconds
                        // after the send, stops the timer and brings back the button with the
                        // resend text.
                        textBlock_time.Text = timer_time.ToString();
                        if (timer_time <= 0)
                        {
                            sendTimer.Stop();
                            sendTimer = null;
                            btn_reSend.Content = Func.GetResource("AuthenticationTwoStepWindow.k06", "Resend Message").ToString();
                            border_timer.Visibility = Visibility.Collapsed;
                            btn_reSend.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            timer_time--;
                        }
                    }
                    catch (Exception) { }
                };
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 綁定該事件後，供mainwindow觸發後指定動作
        /// </summary>
        /// <param name="sender">傳送端的Object，※若在button Click時綁定則為Button</param>
        /// <param name="MsgType">訊息來源類別</param>
        /// <param name="MsgData">傳送的文件，一般為JSON格式，轉換成JObject(Newtonsoft.Json.Linq)時須轉為JObject.Parse(MsgData.ToString())</param>
        /// <param name="Group">來源來自哪一個Function(i.e. FormOrder)，字串指定</param>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Only messages sent under this account's registered name are handled; other
                // groups are ignored. A null Group throws, and the catch below logs it.
                if (Group.ToString() == "AuthenticationTwoStepWindow_ShowSerialID_" + broker_acc)
                {
                    if (MsgData != null)
                    {
                        string id = MsgData.ToString();
                        // A non-empty ID is appended to the prompt through the serial-ID text,
                        // with [ID] replaced by the value.
                        if (!string.IsNullOrEmpty(id))
                        {
                            textBlock_watermark.Text = Func.GetResource("AuthenticationTwoStepWindow.k07", "Enter code:").ToString()
                                + Func.GetResource("AuthenticationTwoStepWindow.k12", "Serial ID:[ID]").ToString().Replace("[ID]", id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
