/*
 * Collects an old password and a new password typed twice, then acts by the mode passed to the
 * constructor. Modes 0 and 1 publish a TRADE.CHANGE_PASSWORD topic and wait for a
 * "ChangePwdResult" framework message; mode 2 closes at once and leaves the encoded values on
 * public fields. The caller sets m_broker_account before showing, and the Loaded handler parses
 * it. Every keystroke and popup-keyboard click passes through the PasswordChanged handlers, which
 * store each character via Common.EncryptChar; Btn_ok_Click applies Common.DecryptChar per
 * character before encoding and hashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for DialogWindow_ChangePassword.xaml
    /// </summary>
    public partial class DialogWindow_ChangePassword : Window
    {
        /// <summary>
        /// Set by the caller before the window loads. Mode 0 expects "hint:broker-account", which
        /// Loaded overwrites with the part after the colon. Mode 1 expects "broker:account" and
        /// keeps it unchanged. Mode 2 shows it as is. OnFrameworkMessageEx compares results against
        /// whatever value it holds at that time.
        /// </summary>
        public string m_broker_account = "";
        /// <summary>
        /// Mode chosen in the constructor: 0 and 1 publish and wait for a server result, 2 closes
        /// locally. Other values show no mode-specific UI and send nothing.
        /// </summary>
        int m_type;
        /// <summary>
        /// Popup keyboards for the old, new and confirm boxes, created lazily on first click of
        /// their icon.
        /// </summary>
        PopupKeyboard.Keyboard keyboard0;
        PopupKeyboard.Keyboard keyboard1;
        PopupKeyboard.Keyboard keyboard2;
        /// <summary>
        /// Each of these three holds one IceEncode result per password character, joined with '|'.
        /// Btn_ok_Click rebuilds all three on every press.
        /// </summary>
        public string old_pwd_ice = "";
        public string pwd1_ice = "";
        public string pwd2_ice = "";
        /// <summary>
        /// Lowercase hex MD5 digests (32 characters) of the ASCII bytes of the old and new
        /// passwords, filled by Btn_ok_Click.
        /// </summary>
        public string old_pwd_md5 = "";
        public string pwd_md5 = "";
        /// <summary>
        /// Parsed from m_broker_account in Loaded for modes 0 and 1 only, and joined as
        /// "brokerid-account" in the published payload; mode 2 leaves both empty.
        /// </summary>
        string brokerid = "";
        string account = "";
        public DialogWindow_ChangePassword(int type = 0, bool showIgnoreButton = false)
        {
            InitializeComponent();
            m_type = type;
            // Mode 0 hides the grid, and with showIgnoreButton it swaps the cancel button for the
            // ignore button. Mode 1 shows the grid, whose account_type radio buttons Btn_ok_Click
            // reads.
            if (m_type == 0)
            {
                grid.Visibility = Visibility.Hidden;
                if (showIgnoreButton)
                {
                    btn_ignore.Visibility = Visibility.Visible;
                    btn_no.Visibility = Visibility.Hidden;
                }
            }
            else if (m_type == 1)
                grid.Visibility = Visibility.Visible;
            else if (m_type == 2)
                grid.Visibility = Visibility.Hidden;

            this.Icon = Application.Current.MainWindow.Icon;
            // The owner is connWin when the postfix is "4" and that window is loaded, otherwise
            // the main window unless DoNotShowMainWindow is "1". If either lookup throws, the
            // login window becomes the owner instead.
            try
            {
                if (MainContent.MainWindowPostfix == "4" && MainContent.connWin.IsLoaded) 
                {
                    this.Owner = MainContent.connWin;
                }
                else if (Application.Current.MainWindow.IsLoaded && MainContent.DoNotShowMainWindow != "1")
                {
                    this.Owner = Application.Current.MainWindow;
                }
            }
            catch (Exception)
            {
                this.Owner = MainContent.loginWin;
            }

            this.Loaded += DialogWindow_ChangePassword_Loaded;
            btn_no.Click += Btn_no_Click;
            btn_ok.Click += Btn_ok_Click;
            btn_ignore.Click += Btn_ignore_Click;
            pwdbox_oldpwd.GotFocus += Pwdbox_oldpwd_GotFocus;
            pwdbox_pwd1.GotFocus += Pwdbox_pwd1_GotFocus;
            pwdbox_pwd2.GotFocus += Pwdbox_pwd2_GotFocus;
            pwdbox_oldpwd.PasswordChanged += Pwdbox_oldpwd_PasswordChanged;
            pwdbox_pwd1.PasswordChanged += Pwdbox_pwd1_PasswordChanged;
            pwdbox_pwd2.PasswordChanged += Pwdbox_pwd2_PasswordChanged;
            pwdbox_oldpwd.KeyUp += Pwdbox_oldpwd_KeyUp;
            pwdbox_pwd1.KeyUp += Pwdbox_pwd1_KeyUp;
            pwdbox_pwd2.KeyUp += Pwdbox_pwd2_KeyUp;
            // Only the modes that publish a request listen for the reply; mode 2 never receives
            // OnFrameworkMessageEx calls for this group.
            if (m_type == 0 || m_type == 1)
                Func.RegisterMessage(this, "ChangePwdResult", false);
            if (MainContent.AppExtendedResources == "Dark")
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            // Called by hand after the style may have changed, so the close button and title bar
            // of the current template get their handlers. The null checks there cover a template
            // without these parts.
            this.OnApplyTemplate();
            try
            {
                // The setting defaults to "0", so the keyboard icons stay hidden unless it is
                // explicitly "1". Any failure here, including image loading, is swallowed and
                // leaves the dialog usable.
                if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
                {
                    img_keyboard0.Visibility = Visibility.Visible;
                    img_keyboard1.Visibility = Visibility.Visible;
                    img_keyboard2.Visibility = Visibility.Visible;
                }
                else
                {
                    img_keyboard0.Visibility = Visibility.Hidden;
                    img_keyboard1.Visibility = Visibility.Hidden;
                    img_keyboard2.Visibility = Visibility.Hidden;
                }
                if (MainContent.AppExtendedResources == "Dark")
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    img_keyboard2.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
                else
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    img_keyboard2.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
            }
            catch (Exception)
            {
            }
        }
        public override void OnApplyTemplate()
        {
            // Clicking the template's close button goes through Btn_no_Click, so it sends the same
            // cancel notice and result as the cancel button.
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += Btn_close_Click;
            }
            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += Bdr_MouseLeftButtonDown;
            }
        }
        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            Btn_no_Click(null, null);
        }
        private void Bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // pressed; that case is logged instead of crashing the dialog.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // PasswordBox has no public selection API, so its non-public Select(start, length) is
            // called by reflection. With start equal to the length and length 0, it puts the caret
            // at the end.
            passwordBox.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }
        /// <summary>
        /// After each key the caret is moved to the end, because reassigning Password in the
        /// PasswordChanged handler would otherwise leave it elsewhere.
        /// </summary>
        private void Pwdbox_pwd2_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string tmpPwd = pwdbox_pwd2.Password;
            SetSelection(pwdbox_pwd2, tmpPwd.Length, 0);
        }
        private void Pwdbox_pwd1_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string tmpPwd = pwdbox_pwd1.Password;
            SetSelection(pwdbox_pwd1, tmpPwd.Length, 0);
        }
        private void Pwdbox_oldpwd_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string tmpPwd = pwdbox_oldpwd.Password;
            SetSelection(pwdbox_oldpwd, tmpPwd.Length, 0);
        }

        /// <summary>
        /// Replaces every character of the box with Common.EncryptChar's result, so the control
        /// holds the transformed text rather than what was typed. The handler detaches itself first
        /// because assigning Password raises PasswordChanged again, which would recurse. If an
        /// exception escapes mid-way, the handler stays detached and later edits are no longer
        /// transformed.
        /// </summary>
        private void Pwdbox_pwd2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                pwdbox_pwd2.PasswordChanged -= Pwdbox_pwd2_PasswordChanged;
                string pwd = pwdbox_pwd2.Password;
                string newpwd = "";
                foreach (char c in pwd)
                {
                    newpwd += Common.EncryptChar(c).ToString();
                }
                pwdbox_pwd2.Password = newpwd;
                SetSelection(pwdbox_pwd2, newpwd.Length, 0);
                newpwd = "";
                pwdbox_pwd2.PasswordChanged += Pwdbox_pwd2_PasswordChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same per-character transform as the confirm box, applied to the first new-password box.
        /// </summary>
        private void Pwdbox_pwd1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                pwdbox_pwd1.PasswordChanged -= Pwdbox_pwd1_PasswordChanged;
                string pwd = pwdbox_pwd1.Password;
                string newpwd = "";
                foreach (char c in pwd)
                {
                    newpwd += Common.EncryptChar(c).ToString();
                }
                pwdbox_pwd1.Password = newpwd;
                SetSelection(pwdbox_pwd1, newpwd.Length, 0);
                newpwd = "";
                pwdbox_pwd1.PasswordChanged += Pwdbox_pwd1_PasswordChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same per-character transform, applied to the old-password box; Btn_ok_Click relies on
        /// every stored character having passed through it.
        /// </summary>
        private void Pwdbox_oldpwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                pwdbox_oldpwd.PasswordChanged -= Pwdbox_oldpwd_PasswordChanged;
                string pwd = pwdbox_oldpwd.Password;
                string newpwd = "";
                foreach (char c in pwd)
                {
                    newpwd += Common.EncryptChar(c).ToString();
                }
                pwdbox_oldpwd.Password = newpwd;
                SetSelection(pwdbox_oldpwd, newpwd.Length, 0);
                newpwd = "";
                pwdbox_oldpwd.PasswordChanged += Pwdbox_oldpwd_PasswordChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Focusing a box selects its whole content, so the next keystroke replaces rather than
        /// appends.
        /// </summary>
        private void Pwdbox_pwd2_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdbox_pwd2.SelectAll();
        }

        private void Pwdbox_pwd1_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdbox_pwd1.SelectAll();
        }

        private void Pwdbox_oldpwd_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdbox_oldpwd.SelectAll();
        }

        /// <summary>
        /// Fallback unregistration at garbage collection. The close paths already unregister
        /// explicitly, so normally the message stops reaching this window as soon as it closes.
        /// </summary>
        ~DialogWindow_ChangePassword()
        {
            Func.UnRegisterMessage(this, "ChangePwdResult");
        }
        /// <summary>
        /// Validates the three boxes, builds the encoded and hashed forms, then either publishes
        /// the change (modes 0 and 1) or closes with success (mode 2). Modes 0 and 1 leave the
        /// window disabled until OnFrameworkMessageEx receives the server's result. A character
        /// above 127 makes Convert.ToSByte throw OverflowException; the outer catch logs it and
        /// nothing is sent.
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The public results are reset first, so a failed or rejected attempt never leaves
                // values from an earlier press.
                old_pwd_ice = "";
                pwd1_ice = "";
                pwd2_ice = "";
                old_pwd_md5 = "";
                pwd_md5 = "";
                // The decoded plain characters are kept in a char array rather than a string so
                // they can be zeroed with Array.Clear after use.
                char[] tmpChars0 = new char[pwdbox_oldpwd.Password.Length];
                for (int i = 0; i < pwdbox_oldpwd.Password.Length; i++)
                {
                    char c = Common.DecryptChar(pwdbox_oldpwd.Password[i]);
                    tmpChars0[i] = c;
                    // Separators go only between items. For example, a three-character password
                    // gives "e1|e2|e3", where each e is one IceEncode result.
                    if (old_pwd_ice.Length > 0)
                    {
                        old_pwd_ice += "|";
                    }
                    old_pwd_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));
                }
                char[] tmpChars1 = new char[pwdbox_pwd1.Password.Length];
                for (int i = 0; i < pwdbox_pwd1.Password.Length; i++)
                {
                    char c = Common.DecryptChar(pwdbox_pwd1.Password[i]);
                    tmpChars1[i] = c;
                    if (pwd1_ice.Length > 0)
                    {
                        pwd1_ice += "|";
                    }
                    pwd1_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));
                }
                // The confirm password is only encoded for comparison; it is not hashed and gets
                // no plain-character array.
                for (int i = 0; i < pwdbox_pwd2.Password.Length; i++)
                {
                    char c = Common.DecryptChar(pwdbox_pwd2.Password[i]);
                    if (pwd2_ice.Length > 0)
                    {
                        pwd2_ice += "|";
                    }
                    pwd2_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));
                }

                // The weak-password check must run here, before tmpChars1 is cleared below; its
                // result is only acted on later, after the empty and mismatch checks.
                bool isWeak =  Common.CheckPwdRule2(1, tmpChars1); 
                // 計算舊密碼的原始MD5值
                var md5 = System.Security.Cryptography.MD5.Create();
                // Encoding.ASCII turns any non-ASCII character into '?', so the digest covers that
                // substitution and not the original character.
                var hashDataBytes0 = System.Text.Encoding.ASCII.GetBytes(tmpChars0);
                var result0 = md5.ComputeHash(hashDataBytes0);
                // Zeroed right after hashing. The later Array.Clear calls on the same arrays are
                // then only clearing zeros.
                System.Array.Clear(tmpChars0, 0, tmpChars0.Length);
                System.Array.Clear(hashDataBytes0, 0, hashDataBytes0.Length);
                var strBuilder0 = new System.Text.StringBuilder();
                for (int i = 0; i < result0.Length; i++)
                {
                    // Each of the 16 MD5 bytes becomes two lowercase hex digits, giving 32
                    // characters. For example, byte 0x0A becomes "0a".
                    strBuilder0.Append(result0[i].ToString("x2"));
                }
                old_pwd_md5 = strBuilder0.ToString();

                // 計算新密碼的原始MD5值
                var hashDataBytes = System.Text.Encoding.ASCII.GetBytes(tmpChars1);
                // The same MD5 instance is reused for the second hash.
                var result = md5.ComputeHash(hashDataBytes);
                System.Array.Clear(tmpChars1, 0, tmpChars1.Length);
                System.Array.Clear(hashDataBytes, 0, hashDataBytes.Length);
                var strBuiler = new System.Text.StringBuilder();
                for (int i = 0; i < result.Length; i++)
                {
                    strBuiler.Append(result[i].ToString("x2"));
                }
                pwd_md5 = strBuiler.ToString();

                // An empty box yields an empty encoded string, so this catches any of the three
                // fields being left blank. All boxes are cleared so the user re-enters everything.
                if (old_pwd_ice == "" || pwd1_ice == "" || pwd2_ice == "")
                {
                    text_msg.Text = Func.GetResource("APPM.k1907", "Password could not be empty").ToString();
                    pwdbox_oldpwd.Password = "";
                    pwdbox_pwd1.Password = "";
                    pwdbox_pwd2.Password = "";
                    System.Array.Clear(tmpChars0, 0, tmpChars0.Length);
                    System.Array.Clear(tmpChars1, 0, tmpChars1.Length);
                    return;
                }
                else if (pwd1_ice != pwd2_ice)
                {
                    // Equal decoded input gives equal encoded strings here, so comparing the
                    // encoded forms stands in for comparing the typed text.
                    text_msg.Text = Func.GetResource("APPM.k1906", "Password not match").ToString();
                    pwdbox_oldpwd.Password = "";
                    pwdbox_pwd1.Password = "";
                    pwdbox_pwd2.Password = "";
                    System.Array.Clear(tmpChars0, 0, tmpChars0.Length);
                    System.Array.Clear(tmpChars1, 0, tmpChars1.Length);
                    return;
                }

                try
                {
                    // 檢查弱密碼
                    var act = Func.GetAppGlobalPermanentData("CheckWeakPwd", "0", false);
                    var act2 = Func.GetAppGlobalPermanentData("CheckWeakTradePwd", "1", false);

                    // Rejection needs both settings to be "1". CheckWeakPwd defaults to "0" and
                    // CheckWeakTradePwd to "1", so by default weak passwords are allowed. A
                    // failure reading the settings is logged, and the flow continues to sending.
                    if (act == "1" && act2 == "1")
                    {
                        if (isWeak)
                        {
                            pwdbox_oldpwd.Password = "";
                            pwdbox_pwd1.Password = "";
                            pwdbox_pwd2.Password = "";
                            System.Array.Clear(tmpChars0, 0, tmpChars0.Length);
                            System.Array.Clear(tmpChars1, 0, tmpChars1.Length);
                            DialogWindow diag = new DialogWindow(34, true) { text3 = { Text = Func.GetResource("TCoreLogin.k051", "Your password is too weak.").ToString() }, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this };
                            diag.ShowDialog();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // Mode 0 payload is four fields separated by "[,]": "brokerid-account", encoded
                // old password, encoded new password and flag "0". For example:
                // "B01-12345[,]<old>[,]<new>[,]0".
                if (m_type == 0)
                {
                    pwdbox_oldpwd.Password = "";
                    pwdbox_pwd1.Password = "";
                    pwdbox_pwd2.Password = "";
                    System.Array.Clear(tmpChars0, 0, tmpChars0.Length);
                    System.Array.Clear(tmpChars1, 0, tmpChars1.Length);
                    // The window stays disabled until OnFrameworkMessageEx receives the result and
                    // closes it, which blocks a second submission.
                    this.IsEnabled = false;
                    string flag = "0";
                    // Account_3|old_pwd|new_pwd|flag
                    object TraceNo = "";
                    MainContent.memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, brokerid + "-" + account + "[,]" + old_pwd_ice + "[,]" + pwd1_ice + "[,]" + flag, ref TraceNo);
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, "[btn_ok_Click] send topic TRADE.CHANGE_PASSWORD " + brokerid + "-" + account);
                }
                else if (m_type == 1)
                {
                    pwdbox_oldpwd.Password = "";
                    pwdbox_pwd1.Password = "";
                    pwdbox_pwd2.Password = "";
                    System.Array.Clear(tmpChars0, 0, tmpChars0.Length);
                    System.Array.Clear(tmpChars1, 0, tmpChars1.Length);
                    this.IsEnabled = false;
                    // The fourth field comes from the radio buttons: "0" for account_type1, "1"
                    // for account_type2, and empty when neither is checked.
                    string accountType = "";
                    if (account_type1.IsChecked == true)
                        accountType = "0";
                    else if (account_type2.IsChecked == true)
                        accountType = "1";
                    // Account_3|old_pwd|new_pwd|account_type
                    object TraceNo = "";
                    MainContent.memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, brokerid + "-" + account + "[,]" + old_pwd_ice + "[,]" + pwd1_ice + "[,]" + accountType, ref TraceNo);
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, "[btn_ok_Click] send topic TRADE.CHANGE_PASSWORD " + brokerid + "-" + account);
                }
                else if (m_type == 2)
                {
                    // Mode 2 sends nothing. It closes with true and leaves the encoded and MD5
                    // values on the public fields.
                    pwdbox_oldpwd.Password = "";
                    pwdbox_pwd1.Password = "";
                    pwdbox_pwd2.Password = "";
                    System.Array.Clear(tmpChars0, 0, tmpChars0.Length);
                    System.Array.Clear(tmpChars1, 0, tmpChars1.Length);
                    this.DialogResult = true;
                    MainContent.GrayWindow(false);
                }
                // Shared cleanup for all modes, including values of m_type that matched no branch
                // above.
                pwdbox_oldpwd.Password = "";
                pwdbox_pwd1.Password = "";
                pwdbox_pwd2.Password = "";
                System.Array.Clear(tmpChars0, 0, tmpChars0.Length);
                System.Array.Clear(tmpChars1, 0, tmpChars1.Length);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// In mode 0 the server is told, with empty old, new and flag fields, that no change will
        /// be made. Every mode then unregisters and closes with false. Setting DialogResult also
        /// closes the window when it was opened with ShowDialog.
        /// </summary>
        private void Btn_no_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 0)
                {
                    // 不修改，只通知Server已收到訊息
                    // Account_3|||
                    object TraceNo = "";
                    // Uses m_broker_account, which Loaded has already reduced to "broker-account"
                    // in mode 0.
                    MainContent.memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0,
                   m_broker_account + "[,][,][,]", ref TraceNo);
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, "[btn_no_Click] send topic TRADE.CHANGE_PASSWORD " + m_broker_account);
                }
                Func.UnRegisterMessage(this, "ChangePwdResult");
                DialogResult = false;
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same closing steps as Btn_no_Click, but the mode-0 payload carries the fixed text
        /// "xxxxx" in the old-password field and empty remaining fields.
        /// </summary>
        private void Btn_ignore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 0)
                {
                    // 上一次密碼
                    // Account_3|xxxxx||
                    object TraceNo = "";
                    MainContent.memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0,
                   m_broker_account + "[,]xxxxx[,][,]", ref TraceNo);
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, "[Btn_ignore_Click] send topic TRADE.CHANGE_PASSWORD " + m_broker_account);
                }
                Func.UnRegisterMessage(this, "ChangePwdResult");
                DialogResult = false;
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DialogWindow_ChangePassword_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mode 0 example: "Hint:B01-12345" gives hint "Hint", brokerid "B01", account
                // "12345", and the display "12345（Hint）". Input without ':' or '-' makes the
                // indexing or Substring throw, and the catch below logs it and closes the dialog.
                if (m_type == 0)
                {
                    string[] tmpBuf = m_broker_account.Split(':');
                    string tHint = tmpBuf[0];
                    m_broker_account = tmpBuf[1];
                    int v = m_broker_account.IndexOf("-");
                    brokerid = m_broker_account.Substring(0, v);
                    account = m_broker_account.Substring(v + 1);
                    text_account.Text = account + "（" + tHint + "）";
                }
                else if (m_type == 1)
                {
                    // Mode 1 expects "broker:account"; text after a second colon is ignored.
                    string[] tmpBuf = m_broker_account.Split(':');
                    brokerid = tmpBuf[0];
                    account = tmpBuf[1];
                    text_account.Text = account;
                }
                else if (m_type == 2)
                {
                    text_account.Text = m_broker_account;
                }
                // Focus is queued at ContextIdle priority so it runs after layout and rendering
                // have finished; calling Focus right away during Loaded may not take effect.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        pwdbox_oldpwd.Focus();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                Close();
            }
        }

        /// <summary>
        /// Receives framework messages registered in the constructor and acts only on the
        /// "ChangePwdResult" group. MsgData is comma-separated: field 0 is the broker account,
        /// field 3 the result code and field 4 the message. For example, "B01-12345,a,b,0,OK"
        /// closes with true. A reply whose account differs from m_broker_account is ignored, so the
        /// dialog keeps waiting.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType,
            object MsgData, object Group)
        {
            Func.SystemLogger(Define.LogStatus.SYSTEM, this, "[OnFrameworkMessageEx] MsgData=" + MsgData + " Group=" + Group);
            try
            {
                if (Group.ToString() == "ChangePwdResult")
                {
                    string[] tmpBuf = MsgData.ToString().Split(',');
                    if (tmpBuf.Length >= 5)
                    {
                        string tmpBrokerAccount = tmpBuf[0].Trim();
                        string tmpActResult = tmpBuf[3].Trim();
                        string tmpActMsg = tmpBuf[4].Trim();
                        if (tmpBrokerAccount != m_broker_account)
                            return;
                        // A localized text registered for the code replaces the server's message.
                        // An empty lookup keeps the server text.
                        string msg = Func.GetResource("ChangePwdErrorMsg." + tmpActResult, "").ToString();
                        if (msg != "")
                        {
                            tmpActMsg = msg;
                        }
                        if (tmpActResult == "0")
                        {
                            Func.UnRegisterMessage(this, "ChangePwdResult");
                            this.DialogResult = true;
                            MainContent.GrayWindow(false);
                        }
                        else
                        {
                            // A failure shows the message with its code, such as "Password error
                            // (3)", then closes with false.
                            DialogWindow diag = new DialogWindow(36, true)
                            {
                                Owner = this,
                                text3 = { Text = tmpActMsg + " (" + tmpActResult + ")" }
                            };
                            diag.ShowDialog();
                            Func.UnRegisterMessage(this, "ChangePwdResult");
                            this.DialogResult = false;
                            MainContent.GrayWindow(false);
                        }
                    }
                    else
                    {
                        Func.UnRegisterMessage(this, "ChangePwdResult");
                        // Setting DialogResult on a window not shown with ShowDialog throws
                        // InvalidOperationException. The visibility check skips it when the window
                        // is already closed or hidden.
                        if(this.IsVisible)
                            this.DialogResult = false;
                        MainContent.GrayWindow(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Toggles the old-password keyboard, creating it on first use with the dark skin when the
        /// app theme is "Dark". The other two keyboards are closed, so at most one stays open after
        /// a click.
        /// </summary>
        private void Img_keyboard0_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard0 == null)
                {
                    bool IsBlackSkin = false;
                    if (MainContent.AppExtendedResources == "Dark")
                        IsBlackSkin = true;
                    keyboard0 = new PopupKeyboard.Keyboard(pwdbox_oldpwd, IsBlackSkin);
                    keyboard0.OnKeyClick += Keyboard0_OnKeyClick;
                }
                if (keyboard0.isOpen == true)
                {
                    keyboard0.CloseKeyboard();
                }
                else
                {
                    keyboard0.Reload();
                    keyboard0.OpenKeyboard();
                }
                if (keyboard1 != null)
                {
                    keyboard1.CloseKeyboard();
                }
                if (keyboard2 != null)
                {
                    keyboard2.CloseKeyboard();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Each key updates the Password property, which raises PasswordChanged, so popup input
        /// goes through the same per-character transform as typed input. "return" does nothing,
        /// "clear" empties the box, "back" removes the last stored character, and any other string
        /// is appended.
        /// </summary>
        private void Keyboard0_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {
                
            }
            else if (s == "clear")
            {
                pwdbox_oldpwd.Password = "";
            }
            else if (s == "back")
            {
                if (pwdbox_oldpwd.Password.Length > 0)
                    pwdbox_oldpwd.Password = pwdbox_oldpwd.Password.Remove(pwdbox_oldpwd.Password.Length - 1);
            }
            else
            {
                pwdbox_oldpwd.Password += s;
            }
        }
        /// <summary>
        /// Toggles the first new-password keyboard and closes the other two, as for the
        /// old-password keyboard.
        /// </summary>
        private void Img_keyboard1_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard1 == null)
                {
                    bool IsBlackSkin = false;
                    if (MainContent.AppExtendedResources == "Dark")
                        IsBlackSkin = true;
                    keyboard1 = new PopupKeyboard.Keyboard(pwdbox_pwd1, IsBlackSkin);
                    keyboard1.OnKeyClick += Keyboard1_OnKeyClick;
                }
                if (keyboard1.isOpen == true)
                {
                    keyboard1.CloseKeyboard();
                }
                else
                {
                    keyboard1.Reload();
                    keyboard1.OpenKeyboard();
                }
                if (keyboard0 != null)
                {
                    keyboard0.CloseKeyboard();
                }
                if (keyboard2 != null)
                {
                    keyboard2.CloseKeyboard();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same key handling as Keyboard0_OnKeyClick, applied to the first new-password box.
        /// </summary>
        private void Keyboard1_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {

            }
            else if (s == "clear")
            {
                pwdbox_pwd1.Password = "";
            }
            else if (s == "back")
            {
                if (pwdbox_pwd1.Password.Length > 0)
                    pwdbox_pwd1.Password = pwdbox_pwd1.Password.Remove(pwdbox_pwd1.Password.Length - 1);
            }
            else
            {
                pwdbox_pwd1.Password += s;
            }
        }
        /// <summary>
        /// Toggles the confirm-password keyboard and closes the other two.
        /// </summary>
        private void Img_keyboard2_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard2 == null)
                {
                    bool IsBlackSkin = false;
                    if (MainContent.AppExtendedResources == "Dark")
                        IsBlackSkin = true;
                    keyboard2 = new PopupKeyboard.Keyboard(pwdbox_pwd2, IsBlackSkin);
                    keyboard2.OnKeyClick += Keyboard2_OnKeyClick;
                }
                if (keyboard2.isOpen == true)
                {
                    keyboard2.CloseKeyboard();
                }
                else
                {
                    keyboard2.Reload();
                    keyboard2.OpenKeyboard();
                }
                if (keyboard0 != null)
                {
                    keyboard0.CloseKeyboard();
                }
                if (keyboard1 != null)
                {
                    keyboard1.CloseKeyboard();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same key handling as Keyboard0_OnKeyClick, applied to the confirm box; "back" on an
        /// empty box does nothing.
        /// </summary>
        private void Keyboard2_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {

            }
            else if (s == "clear")
            {
                pwdbox_pwd2.Password = "";
            }
            else if (s == "back")
            {
                if (pwdbox_pwd2.Password.Length > 0)
                    pwdbox_pwd2.Password = pwdbox_pwd2.Password.Remove(pwdbox_pwd2.Password.Length - 1);
            }
            else
            {
                pwdbox_pwd2.Password += s;
            }
        }
    }
}
