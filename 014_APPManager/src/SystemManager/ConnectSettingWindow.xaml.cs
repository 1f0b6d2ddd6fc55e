/*
 * Edits the login settings of one trade account held in a ConnectionData object, which also serves
 * as the window's data context, and can start that account's login. The constructor uses Common
 * flags and global settings to show or hide the communication-password, dynamic-password,
 * auto-login and remember-password controls, then fills the broker combo box. Choosing a broker
 * runs comboBox_connection_SelectionChanged, which resets the quote and password rows and then
 * calls RestoreIsAutoConnect and RestorePassword to load the stored auto-login flag and password
 * from MainContent.TradeAccountAPI. Password boxes write their processed text into data on every
 * change, and the check boxes keep MainContent's shared account lists, the auto-login flag and a
 * settlement file in step. The Escape key, the close image, OK and login all set DialogResult to
 * true; only btn_login_Click also calls MainContent.connWin.DoLogInOut.
 */
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using PopupKeyboard;

namespace APPManager.SystemManager
{
    /// <summary>
    /// ConnectSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ConnectSettingWindow : Window
    {
        //帳戶資料
        public ConnectionData data;
        //keyboard
        private Keyboard keyboard0;
        /// <summary>
        /// keyboard1 drives passwordBox_quote and keyboard0 drives passwordBox; each pop-up is
        /// built on the first click of its keyboard image and reused after that.
        /// </summary>
        private Keyboard keyboard1;

        /// <summary>
        /// connData must be non-null with a non-null BrokerID, which is read outside any try block;
        /// BrokerID may be a comma-separated list of broker IDs. The comma list is turned into
        /// combo box items below, and selecting one already runs
        /// comboBox_connection_SelectionChanged inside this constructor.
        /// </summary>
        public ConnectSettingWindow(ConnectionData connData)
        {
            InitializeComponent();

            // The same value sits in data and in DataContext, so XAML bindings and the handlers
            // here work on one shared object.
            data = connData;
            //base.DataContext is the context of window.
            this.DataContext = data;

            #region 適用版本要求指根據後端通訊安全功能版本(商品說明)
            // Any exception while toggling these rows is swallowed, and whatever had not yet been
            // set keeps its XAML default.
            try
            {
                // Common flags count as on only when they equal the string "1"; any other value,
                // empty included, hides the matching row.
                if (Common.EnableCommunicationPassword == "1")
                {
                    text_password2.Visibility = Visibility.Visible;
                    passwordBox2.Visibility = Visibility.Visible;
                }
                else
                {
                    text_password2.Visibility = Visibility.Collapsed;
                    passwordBox2.Visibility = Visibility.Collapsed;
                }

                // The dynamic-password row follows its own flag, independent of the communication
                // password.
                if (Common.EnableDynamicPassword == "1")
                {
                    text_password3.Visibility = Visibility.Visible;
                    passwordBox3.Visibility = Visibility.Visible;
                }
                else
                {
                    text_password3.Visibility = Visibility.Collapsed;
                    passwordBox3.Visibility = Visibility.Collapsed;
                }

                // Auto-login is hidden whenever either extra password is enabled; nothing in this
                // window shows it again afterwards.
                if (Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
                    checkBox_autoLogin.Visibility = Visibility.Collapsed;

                //改密碼
                if (data.Status == 2)
                {
                    // Status 2 hides both extra password rows even when their flags are on. This
                    // must happen before the combo box is filled, because RestorePassword checks
                    // these rows' visibility at its end.
                    text_password2.Visibility = Visibility.Collapsed;
                    passwordBox2.Visibility = Visibility.Collapsed;
                    text_password3.Visibility = Visibility.Collapsed;
                    passwordBox3.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {

            }
            #endregion

            #region event
            // SelectionChanged is attached before any item is added, so the initial selection
            // below goes through the same handler as a user's choice.
            btn_ok.Click += btn_ok_Click;
            btn_login.Click += btn_login_Click;
            comboBox_connection.SelectionChanged += comboBox_connection_SelectionChanged;
            passwordBox.PasswordChanged += passwordBox_PasswordChanged;
            passwordBox_quote.PasswordChanged += PasswordBox_quote_PasswordChanged;
            textBox_id_quote.TextChanged += TextBox_id_quote_TextChanged;
            image_close.MouseLeftButtonUp += image_close_MouseLeftButtonUp;
            stackPanel_settlement.MouseLeftButtonUp += stackPanel_settlement_MouseLeftButtonUp;
            image_changePwd.MouseLeftButtonUp += image_changePwd_MouseLeftButtonUp;
            Loaded += ConnectSettingWindow_Loaded;
            KeyDown += ConnectSettingWindow_KeyDown;
            #endregion

            #region 是否自動檢查結算檔
            // The settlement auto-check key is the full BrokerID string, which can be the whole
            // comma list, joined by "-" to InventorID. The remember-password key uses
            // SelectBrokerID instead. checkBox_autoSettlement_Click and the Loaded handler use
            // this same full-string key.
            if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                checkBox_autoSettlement.IsChecked = true;
            else
                checkBox_autoSettlement.IsChecked = false;
            #endregion

            #region 是否聯絡後端，顯示最新使用該帳號所連線的經紀商ID為預設選項
            // IndexOf(",") > 0 means a comma after the first character. Without one, or with only
            // a leading comma, the single-broker branch runs and the selector stays hidden.
            if (data.BrokerID.IndexOf(",") > 0)
            {
                text_connection.Visibility = Visibility.Visible;
                comboBox_connection.Visibility = Visibility.Visible;

                // Items are sorted by ID, so "B2,A1" lists A1 and then B2. Split keeps empty
                // entries, so "A1,,B2" also adds an item with an empty Tag.
                List<string> list_brokerID = data.BrokerID.Split(',').ToList();
                list_brokerID.Sort();
                foreach (string brokerID in list_brokerID)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Tag = brokerID;

                    // The display text is the name from TradeAccount.dict_broker_name when one is
                    // known, otherwise the raw ID. The Tag always keeps the ID, and
                    // SelectionChanged reads it back from there.
                    if (TradeAccount.dict_broker_name.ContainsKey(brokerID))
                        item.Content = TradeAccount.dict_broker_name[brokerID].ToString();
                    else
                        item.Content = brokerID;
                    comboBox_connection.Items.Add(item);


                    // A SelectBrokerID that is present in the list wins. Only when it is empty or
                    // absent does the last broker recorded for this InventorID in
                    // TradeAccount.dict_last_acc_broker pick the item. Each matching assignment
                    // raises SelectionChanged at once, before the later items are added.
                    if (!string.IsNullOrEmpty(data.SelectBrokerID) && list_brokerID.Contains(data.SelectBrokerID))
                    {
                        if (data.SelectBrokerID == brokerID)
                            comboBox_connection.SelectedItem = item;
                    }
                    else
                    {
                        // An empty recorded last broker never matches, so it never preselects an
                        // item.
                        string last_broker = "";
                        if (TradeAccount.dict_last_acc_broker.TryGetValue(data.InventorID, out last_broker))
                        {
                            if (last_broker != "" && last_broker == brokerID)
                                comboBox_connection.SelectedItem = item;
                        }
                    }
                }
            }
            else
            {
                text_connection.Visibility = Visibility.Collapsed;
                comboBox_connection.Visibility = Visibility.Collapsed;

                // Even a single broker gets a hidden item, because SelectionChanged reads
                // SelectBrokerID from the selected item's Tag.
                ComboBoxItem item = new ComboBoxItem();
                item.Tag = data.BrokerID;
                if (TradeAccount.dict_broker_name.ContainsKey(data.BrokerID))
                    item.Content = TradeAccount.dict_broker_name[data.BrokerID].ToString();
                else
                    item.Content = data.BrokerID;
                comboBox_connection.Items.Add(item);

                // Preselection mirrors the list case: first SelectBrokerID, then the last-used
                // broker; if neither matches, the fallback below applies.
                if (!string.IsNullOrEmpty(data.SelectBrokerID) && data.SelectBrokerID == data.BrokerID)
                {
                    comboBox_connection.SelectedItem = item;
                }
                else
                {
                    string last_broker = "";
                    if (TradeAccount.dict_last_acc_broker.TryGetValue(data.InventorID, out last_broker))
                    {
                        if (last_broker != "" && last_broker == data.BrokerID)
                            comboBox_connection.SelectedItem = item;
                    }
                }
            }

            // If nothing matched, the first item is selected, so SelectionChanged runs at least
            // once and sets SelectBrokerID. For example, "A1,B2" with no saved choice selects A1.
            if (comboBox_connection.SelectedIndex < 0)
                comboBox_connection.SelectedIndex = 0;
            #endregion

            // Border colouring on activate and deactivate is wired only when MainWindowPostfix is
            // "4".
            if (MainContent.MainWindowPostfix == "4")
            {
                this.Activated += ConnectSettingWindow_Activated;
                this.Deactivated += ConnectSettingWindow_Deactivated;
            }

            // The login button is offered only at Status 0; any other status leaves btn_ok and the
            // close paths.
            if (data.Status != 0)
            {
                btn_login.Visibility = Visibility.Collapsed;
            }

            #region Style
            // Postfix "4" without the Dark theme swaps in the DialogWindowGrid_2 title style and
            // the cancel2 close image.
            if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
            {
                PART_Title.Style = Func.GetResource("DialogWindowGrid_2") as Style;
                image_close.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/cancel2.png", System.Drawing.Imaging.ImageFormat.Png);
            }

            // The Dark theme restyles the quote ID box and both password boxes with the
            // login-window styles.
            if (MainContent.AppExtendedResources == "Dark")
            {
                textBox_id_quote.Style = Func.GetResource("LoginWindowTextBox") as Style;
                passwordBox_quote.Style = Func.GetResource("LoginWindowPasswordBox") as Style;
                passwordBox.Style = Func.GetResource("LoginWindowPasswordBox") as Style;
            }

            #endregion

            #region 是否記憶密碼
            // Both settings default to "1" when absent; only a stored value other than "1" hides a
            // box.
            string showAutoLogin = Func.GetAppGlobalPermanentData("TradeAccountShowAutoLogin", "1");
            string showRememberPwd = Func.GetAppGlobalPermanentData("TradeAccountShowRememberPwd", "1");
            if (showAutoLogin != "1")
                checkBox_autoLogin.Visibility = Visibility.Collapsed;
            // This hiding lasts through later broker changes, because SelectionChanged shows
            // remember-password again only when this same setting is "1".
            if (showRememberPwd != "1")
            {
                checkBox_autoLogin.Visibility = Visibility.Collapsed;//如果不能記憶密碼，就不可能自動登入
                checkBox_rememberPwd.Visibility = Visibility.Collapsed;
            }

            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                checkBox_autoLogin.Visibility = Visibility.Collapsed;
            #endregion

            // If loading the keyboard icons throws, the error is swallowed and the images stay
            // empty. Both icons load the same file, chosen by theme.
            try
            {
                if (MainContent.AppExtendedResources == "Dark")
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png);
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png);
                }
                else
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard.png", System.Drawing.Imaging.ImageFormat.Png);
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard.png", System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Puts the caret at the end of the quote password after each key release; a length of 0
        /// selects nothing.
        /// </summary>
        private void PasswordBox_quote_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string password_str = passwordBox_quote.Password;
            SetSelection(passwordBox_quote, password_str.Length, 0);
        }

        /// <summary>
        /// Same as PasswordBox_quote_KeyUp, for the account password box.
        /// </summary>
        private void PasswordBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string password_str = passwordBox.Password;
            SetSelection(passwordBox, password_str.Length, 0);
        }

        /// <summary>
        /// Escape ends the dialog in the same way as image_close_MouseLeftButtonUp. When
        /// UseLastBrokerID is "0" at Status 0, the chosen broker is cleared and pushed through
        /// TradeAccount.self.UpdateBrokerName. When this data is shown again, the constructor then
        /// falls back to the last-used broker or the first item.
        /// </summary>
        private void ConnectSettingWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    this.DialogResult = true;

                    if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1") == "0" && data.Status == 0)
                    {
                        data.SelectBrokerID = "";
                        TradeAccount.self.UpdateBrokerName(data);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dims the main window and opens the change-password dialog modally over this one,
        /// labelled BrokerName:SelectBrokerID-InventorID. ShowDialog blocks until that dialog
        /// closes, and the dim is lifted only when the dialog ended with a non-null DialogResult.
        /// </summary>
        private void image_changePwd_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                MainContent.GrayWindow(true);

                DialogWindow_ChangePassword dialogWin = new DialogWindow_ChangePassword(0, false);
                dialogWin.m_broker_account = data.BrokerName + ":" + data.SelectBrokerID + "-" + data.InventorID;
                dialogWin.Title = Func.GetResource("SM.k147", "Change Trade Password").ToString();
                dialogWin.Owner = this;
                dialogWin.ShowInTaskbar = false;
                dialogWin.ShowDialog();

                if (dialogWin.DialogResult != null)
                    MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_login_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                #region 適用版本要求指根據後端通訊安全功能版本(商品說明)
                // Both general-service values are blanked first, so a value from an earlier
                // attempt is not reused when a flag is off or a check below returns early.
                MainContent.memberAPI.SetGeneralService("CommunicationPassword", "");
                MainContent.memberAPI.SetGeneralService("DynamicPassword", "");

                // NeedQuotePwd "0" or empty requires only the account password; any other value
                // also requires the quote account and quote password. A failed check returns
                // silently and leaves the window open.
                if (data.NeedQuotePwd == "0" || data.NeedQuotePwd == "")
                {
                    if (data.Password == "")
                        return;
                }
                else
                {
                    if (data.Password == "" || data.Password_Quote == "" || data.InventorID_Quote == "")
                        return;
                }

                // When enabled, the communication password must be non-empty. The dynamic password
                // is forwarded even when it is empty.
                if (Common.EnableCommunicationPassword == "1")
                {
                    if (string.IsNullOrEmpty(passwordBox2.Password))
                        return;

                    MainContent.memberAPI.SetGeneralService("CommunicationPassword", passwordBox2.Password);
                }

                if (Common.EnableDynamicPassword == "1")
                {
                    MainContent.memberAPI.SetGeneralService("DynamicPassword", passwordBox3.Password);
                }
                #endregion

                // DialogResult is set before the login call, so if DoLogInOut throws, the error is
                // only logged and the dialog still ends with true. DoLogInOut gets the raw
                // passwordBox2 and passwordBox3 text, which this window never stores in data.
                DialogResult = true;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_login_Click] SelectBrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID);
                //執行登入動作
                MainContent.connWin.DoLogInOut(data, passwordBox2.Password, passwordBox3.Password);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void stackPanel_settlement_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // This key uses the selected broker, whereas the auto-settlement check box keys on
                // the full BrokerID.
                string url_account = data.SelectBrokerID + "-" + data.InventorID;
                // The key is added only once, then the settlement window opens for that same key.
                if (!MainContent.list_do_not_show_margin_center_url.Contains(url_account))
                {
                    MainContent.list_do_not_show_margin_center_url.Add(url_account);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "list_do_not_show_margin_center_url add " + url_account);
                }

                MainContent.self.ShowSettlementWindow(data.SelectBrokerID + "-" + data.InventorID);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same ending as Escape in ConnectSettingWindow_KeyDown; change both together if the
        /// broker reset on close changes.
        /// </summary>
        private void image_close_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                DialogResult = true;

                if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1") == "0" && data.Status == 0)
                {
                    data.SelectBrokerID = "";
                    TradeAccount.self.UpdateBrokerName(data);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void PasswordBox_quote_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unsubscribing first stops the write-back below from re-entering this handler,
                // since assigning Password raises PasswordChanged again.
                passwordBox_quote.PasswordChanged -= PasswordBox_quote_PasswordChanged;
                string s = passwordBox_quote.Password;

                string rs = "";
                // The whole current text goes through Common.EncryptChar one character at a time
                // on every change, not only the newly typed character.
                foreach (char c in s)
                {
                    rs = rs + Common.EncryptChar(c);
                }
                passwordBox_quote.Password = rs;
                // After the text is replaced, SetSelection moves the caret to the end.
                SetSelection(passwordBox_quote, rs.Length, 0);
                rs = "";

                passwordBox_quote.PasswordChanged += PasswordBox_quote_PasswordChanged;

                //將密碼存於data
                data.Password_Quote = passwordBox_quote.Password;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same steps as PasswordBox_quote_PasswordChanged, for the account password. Any
                // code that assigns passwordBox.Password also lands here and so updates
                // data.Password; this includes RestorePassword's fixed string, the clearing paths
                // and the pop-up keyboard.
                passwordBox.PasswordChanged -= passwordBox_PasswordChanged;
                string s = passwordBox.Password;

                string rs = "";
                foreach (char c in s)
                {
                    rs = rs + Common.EncryptChar(c);
                }
                passwordBox.Password = rs;
                SetSelection(passwordBox, rs.Length, 0);
                rs = "";

                passwordBox.PasswordChanged += passwordBox_PasswordChanged;

                //將密碼存於data
                data.Password = passwordBox.Password;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //改變passwordbox游標位置至text的最末端
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // PasswordBox has no public way to set the caret, so its non-public Select(int, int)
            // instance method is found and invoked through reflection. start is a character index
            // and length is the number of characters selected; both callers pass the text length
            // and 0 to place the caret at the end.
            passwordBox.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        private void TextBox_id_quote_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Keeps data.InventorID_Quote in step with each keystroke, so btn_login_Click's
                // quote-account check sees typed text without btn_ok.
                data.InventorID_Quote = textBox_id_quote.Text;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Focus border colours from resources; attached only when MainWindowPostfix is "4", as is
        /// the Activated handler below.
        /// </summary>
        private void ConnectSettingWindow_Deactivated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush") as SolidColorBrush;
        }

        private void ConnectSettingWindow_Activated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush") as SolidColorBrush;
        }

        private void comboBox_connection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when the selection is cleared, and nothing is done in that
                // case.
                if (comboBox_connection.SelectedIndex >= 0)
                {
                    // The Tag holds the broker ID set in the constructor; the visible content may
                    // be a broker name instead.
                    string broker_id = (comboBox_connection.SelectedItem as ComboBoxItem).Tag.ToString();
                    data.SelectBrokerID = broker_id;
                    TradeAccount.self.UpdateBrokerName(data);

                    // NeedQuotePwd is re-read per broker and stored in data, where btn_login_Click
                    // uses it to decide which fields are required.
                    string need_quote_pwd = MainContent.TradeAccountAPI.GetPermission(data.SelectBrokerID, "NeedQuotePwd");
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[comboBox_connection_SelectionChanged] BrokerID=" + data.SelectBrokerID + " NeedQuotePwd=" + need_quote_pwd);
                    data.NeedQuotePwd = need_quote_pwd;

                    // With no quote password needed, the quote rows are hidden and grid rows 7 and
                    // 9 shrink to zero height. Otherwise they are shown with 10-unit rows, and the
                    // quote keyboard icon appears only when EnablePopupKeyboard is "1" (default
                    // "0").
                    if (data.NeedQuotePwd == "0" || data.NeedQuotePwd == "")
                    {
                        text_id_quote.Visibility = Visibility.Collapsed;
                        textBox_id_quote.Visibility = Visibility.Collapsed;
                        text_password_quote.Visibility = Visibility.Collapsed;
                        passwordBox_quote.Visibility = Visibility.Collapsed;

                        img_keyboard1.Visibility = Visibility.Collapsed;

                        //調整Grid的Row高度，來控制UI上空格的多寡
                        grid.RowDefinitions[7].Height = new GridLength(0);
                        grid.RowDefinitions[9].Height = new GridLength(0);
                    }
                    else
                    {
                        text_id_quote.Visibility = Visibility.Visible;
                        textBox_id_quote.Visibility = Visibility.Visible;
                        text_password_quote.Visibility = Visibility.Visible;
                        passwordBox_quote.Visibility = Visibility.Visible;

                        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0") == "1")
                            img_keyboard1.Visibility = Visibility.Visible;
                        else
                            img_keyboard1.Visibility = Visibility.Collapsed;

                        //調整Grid的Row高度，來控制UI上空格的多寡
                        grid.RowDefinitions[7].Height = new GridLength(10);
                        grid.RowDefinitions[9].Height = new GridLength(10);
                    }

                    //依照script對照表不需輸入密碼
                    bool needPassWord = false;
                    // needPassWord becomes true for brokers whose adapter in
                    // TradeAccount.dict_broker_adapter starts with "AlgoTradeSIM". That flag, a
                    // broker ID starting with ALGO in any letter case, or an InventorID starting
                    // with y000 hides the account password row. For example, "algoX" upper-cases
                    // to "ALGOX" and matches.
                    if (TradeAccount.dict_broker_adapter.ContainsKey(data.SelectBrokerID) && TradeAccount.dict_broker_adapter[data.SelectBrokerID].StartsWith("AlgoTradeSIM"))
                        needPassWord = true;
                    if (broker_id.ToUpper().StartsWith("ALGO") || needPassWord || data.InventorID.StartsWith("y000"))
                    {
                        // Remember-password uses Hidden rather than Collapsed, so its space is
                        // kept, while row 3 shrinks to zero.
                        checkBox_rememberPwd.Visibility = Visibility.Hidden;
                        passwordBox.Visibility = Visibility.Collapsed;
                        text_password.Visibility = Visibility.Collapsed;

                        img_keyboard0.Visibility = Visibility.Collapsed;

                        grid.RowDefinitions[3].Height = new GridLength(0);
                    }
                    else
                    {
                        // Remember-password is shown again only when the global setting allows it;
                        // otherwise it keeps whatever state it already had.
                        if (Func.GetAppGlobalPermanentData("TradeAccountShowRememberPwd", "1") == "1")
                            checkBox_rememberPwd.Visibility = Visibility.Visible;

                        passwordBox.Visibility = Visibility.Visible;
                        text_password.Visibility = Visibility.Visible;

                        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0") == "1")
                            img_keyboard0.Visibility = Visibility.Visible;
                        else
                            img_keyboard0.Visibility = Visibility.Collapsed;

                        //調整Grid的Row高度，來控制UI上空格的多寡
                        grid.RowDefinitions[3].Height = new GridLength(10);
                    }


                    // These calls must follow the visibility changes above, because
                    // RestorePassword picks its branch from the visibility of passwordBox and
                    // checkBox_rememberPwd. RestoreIsAutoConnect runs first so the auto-login box
                    // and data.AutoLogin match the newly selected broker.
                    RestoreIsAutoConnect();
                    string password = RestorePassword();
                    // With nothing stored, the account password row is shown even for the accounts
                    // hidden above, so a value can be typed.
                    if (password == "")
                    {
                        passwordBox.Visibility = Visibility.Visible;
                        text_password.Visibility = Visibility.Visible;

                        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0") == "1")
                            img_keyboard0.Visibility = Visibility.Visible;
                        else
                            img_keyboard0.Visibility = Visibility.Collapsed;

                        //調整Grid的Row高度，來控制UI上空格的多寡
                        grid.RowDefinitions[3].Height = new GridLength(10);
                    }

                    // A still-empty box is made visible again; its label and row height are left
                    // as they were set above.
                    if (passwordBox.Password == "")
                    {
                        passwordBox.Visibility = Visibility.Visible;
                        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0") == "1")
                            img_keyboard0.Visibility = Visibility.Visible;
                        else
                            img_keyboard0.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ConnectSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //是否自動檢查結算檔
                if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                    checkBox_autoSettlement.IsChecked = true;
                else
                    checkBox_autoSettlement.IsChecked = false;

                // Status 0 enables all three controls.
                if (data.Status == 0)
                {
                    checkBox_autoLogin.IsEnabled = true;
                    checkBox_rememberPwd.IsEnabled = true;
                    passwordBox.IsEnabled = true;
                }
                else if (data.Status == 1)
                {
                    // Status 1 disables auto-login, remember-password and the password box, and
                    // hides the password keyboard icon.
                    checkBox_autoLogin.IsEnabled = false;
                    checkBox_rememberPwd.IsEnabled = false;
                    passwordBox.IsEnabled = false;
                    img_keyboard0.Visibility = Visibility.Collapsed;
                }
                else if (data.Status == 2)
                {
                    // Status 2 leaves only auto-login enabled. Any status other than 0, 1 or 2
                    // keeps the XAML state.
                    checkBox_autoLogin.IsEnabled = true;
                    checkBox_rememberPwd.IsEnabled = false;
                    passwordBox.IsEnabled = false;
                    img_keyboard0.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Copies the three fields from the controls as they stand at confirmation.
                // DialogResult is set outside the try, so the window closes even if copying
                // throws.
                data.Password = passwordBox.Password;
                data.InventorID_Quote = textBox_id_quote.Text;
                data.Password_Quote = passwordBox_quote.Password;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            DialogResult = true;
        }

        private void checkBox_autoLogin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Turning auto-login on also checks remember-password and adds the
                // SelectBrokerID-InventorID key, saving the list only when the key is new. It then
                // sets the account's AutoLogin to 1.
                if (checkBox_autoLogin.IsChecked == true)
                {
                    checkBox_rememberPwd.IsChecked = true;

                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }

                    MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 1);
                    //設定AutoLogin
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 1);
                }
                else
                {
                    // Turning auto-login off only sets AutoLogin to 0; the remembered password and
                    // its check box stay as they are.
                    MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 0);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_rememberPwd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[checkBox_rememberPwd_Click] IsChecked=" + checkBox_rememberPwd.IsChecked);
                // Checking adds the account key once and saves the list.
                if (checkBox_rememberPwd.IsChecked == true)
                {
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                }
                else
                {
                    // Unchecking removes the key, turns auto-login off, resets the stored account
                    // password and blanks the password, quote account and quote password in both
                    // data and the boxes. This follows the rule that auto-login cannot exist
                    // without a remembered password.
                    if (MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Remove(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }

                    checkBox_autoLogin.IsChecked = false;
                    MainContent.TradeAccountAPI.SetAutoLogin(data.SelectBrokerID, data.InventorID, 0);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "SetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 0);

                    //清空Token
                    MainContent.TradeAccountAPI.ResetAccountPassword(data.SelectBrokerID, data.InventorID);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "ResetAccountPassword BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 1);

                    data.Password = "";
                    data.Password_Quote = "";
                    data.InventorID_Quote = "";
                    passwordBox.Password = "";
                    passwordBox_quote.Password = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_autoSettlement_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Adds or removes the full BrokerID-InventorID key in
                // MainContent.list_autoCheckSettlement_account, and mirrors the state in
                // data.AutoCheckSettlement as 1 or 0.
                if (checkBox_autoSettlement.IsChecked == true)
                {
                    if (!MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_autoCheckSettlement_account.Add(data.BrokerID + "-" + data.InventorID);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[checkBox_autoSettlement_Click] list_autoCheckSettlement_account Add " + data.BrokerID + "-" + data.InventorID);
                    }
                    data.AutoCheckSettlement = 1;
                }
                else
                {
                    if (MainContent.list_autoCheckSettlement_account.Contains(data.BrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_autoCheckSettlement_account.Remove(data.BrokerID + "-" + data.InventorID);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[checkBox_autoSettlement_Click] list_autoCheckSettlement_account Remove " + data.BrokerID + "-" + data.InventorID);
                    }
                    data.AutoCheckSettlement = 0;
                }

                //紀錄不顯示結算明細帳戶
                StreamWriter writer = new StreamWriter(Prop.AppUsersRootPath + "DontShowSettlementMsg.txt");
                // The file under Prop.AppUsersRootPath is rewritten from scratch on each click,
                // one key per line; an empty list leaves an empty file.
                foreach (string account in MainContent.list_autoCheckSettlement_account)
                    writer.WriteLine(account);

                writer.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //還原自動登入設定
        private void RestoreIsAutoConnect()
        {
            try
            {
                // Reads the AutoLogin flag for SelectBrokerID and InventorID into data.AutoLogin.
                int autoLogin = MainContent.TradeAccountAPI.GetAutoLogin(data.SelectBrokerID, data.InventorID);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "GetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + autoLogin);

                data.AutoLogin = autoLogin;
                // Only 1 checks the box. In that case the account key is also added to the
                // remember-password list if absent, and the list is saved, because auto-login
                // implies a remembered password. Any other value unchecks the box.
                if (autoLogin == 1)
                {
                    checkBox_autoLogin.IsChecked = true;
                    if (!MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                    {
                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                }
                else
                {
                    checkBox_autoLogin.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //還原自動登入密碼
        private string RestorePassword()
        {
            // Returns the raw string from GetAccountPassword, or "" when none is stored or that
            // read throws; the caller only tests it for empty. Everything else happens as side
            // effects on the boxes, on data and on the remember-password list.
            string password = "";

            try
            {
                string password_account = "";
                string password_quote = "";
                string account_quote = "";

                password = MainContent.TradeAccountAPI.GetAccountPassword(data.SelectBrokerID, data.InventorID);
                if (password == "")
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "GetAccountPassword(" + data.SelectBrokerID + "," + data.InventorID + ") password is empty");
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "GetAccountPassword(" + data.SelectBrokerID + "," + data.InventorID + ") OK");
                }


                if (password != "")
                {
                    // The stored value may hold up to three parts joined by
                    // ConnectionWindow.separator: account password, quote account and quote
                    // password. For example, P, separator, Q, separator, R gives the account
                    // password "P" (trimmed), quote account "Q" and quote password "R". With only
                    // P, separator, Q, the quote password stays "". Parts beyond the third are
                    // ignored.
                    if (password.IndexOf(ConnectionWindow.separator) >= 0)
                    {
                        string[] passwords = password.Split(new string[] { ConnectionWindow.separator }, StringSplitOptions.None);
                        string pw_quote = "";
                        string acc_quote = "";

                        string pw_account = passwords[0].Trim();
                        if (passwords.Length >= 2)
                            acc_quote = passwords[1];
                        if (passwords.Length >= 3)
                            pw_quote = passwords[2];

                        password_account = pw_account;
                        password_quote = pw_quote;
                        account_quote = acc_quote;
                    }
                    else
                    {
                        // Without a separator, the whole value is the account password.
                        password_account = password;
                    }
                }

                // The branches are checked in this order. A hidden password box, set for the ALGO,
                // simulator and y000 cases in SelectionChanged, only mirrors state. A hidden
                // remember box clears everything. A key already in the remember list restores the
                // fields. Otherwise the AutoLogin flag decides.
                if (passwordBox.Visibility != Visibility.Visible)   //不是用MS密碼，就不能記住密碼。
                {
                    if (password_account != "")
                    {
                        // A stored password shows as a fixed ten-character string, never the
                        // stored text. That string passes through passwordBox_PasswordChanged into
                        // data.Password like any other input.
                        passwordBox.Password = "xxxxxxxxxx";
                    }
                    else
                    {
                        if (data.Password != "")
                            passwordBox.Password = data.Password;
                    }
                }
                else if (checkBox_rememberPwd.Visibility != Visibility.Visible)
                {
                    // When remember-password is not offered, nothing stored is shown and all typed
                    // credentials are wiped from data and from the boxes.
                    checkBox_rememberPwd.IsChecked = false;

                    checkBox_rememberPwd.IsChecked = false;

                    data.Password = "";
                    data.Password_Quote = "";
                    data.InventorID_Quote = "";
                    passwordBox.Password = "";
                    passwordBox_quote.Password = "";
                }
                else if (MainContent.list_broker_acc_remember_pwd.Contains(data.SelectBrokerID + "-" + data.InventorID))
                {
                    // For a remembered account, each stored part shows as the fixed string;
                    // otherwise any value already in data is put back into its box.
                    checkBox_rememberPwd.IsChecked = true;

                    if (password_account != "")
                    {
                        passwordBox.Password = "xxxxxxxxxx";
                    }
                    else
                    {
                        if (data.Password != "")
                            passwordBox.Password = data.Password;
                    }
                    if (password_quote != "")
                    {
                        passwordBox_quote.Password = "xxxxxxxxxx";
                    }
                    else
                    {
                        if (data.Password_Quote != "")
                            passwordBox_quote.Password = data.Password_Quote;
                    }
                    // A stored quote account replaces data.InventorID_Quote; an empty part leaves
                    // the current value.
                    if (account_quote != "")
                        data.InventorID_Quote = account_quote;
                }
                else
                {
                    // The key is absent from the remember list, so AutoLogin is read again. A
                    // value of 1 counts as remembered: the fixed strings are shown and the key is
                    // added and saved, with no duplicate check needed in this branch. Any other
                    // value resets the stored password and clears all fields.
                    int autoPassword = MainContent.TradeAccountAPI.GetAutoLogin(data.SelectBrokerID, data.InventorID);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "GetAutoLogin BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID + " AutoLogin=" + autoPassword);
                    if (autoPassword == 1)
                    {
                        checkBox_rememberPwd.IsChecked = true;
                        if (password_account != "")
                        {
                            passwordBox.Password = "xxxxxxxxxx";
                        }
                        if (password_quote != "")
                        {
                            passwordBox_quote.Password = "xxxxxxxxxx";
                        }

                        MainContent.list_broker_acc_remember_pwd.Add(data.SelectBrokerID + "-" + data.InventorID);
                        MainContent.SaveTradeAccountRememberPwd();
                    }
                    else
                    {
                        checkBox_rememberPwd.IsChecked = false;

                        //清空Token
                        MainContent.TradeAccountAPI.ResetAccountPassword(data.SelectBrokerID, data.InventorID);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "ResetAccountPassword BrokerID=" + data.SelectBrokerID + " InventorID=" + data.InventorID);

                        data.Password = "";
                        data.Password_Quote = "";
                        data.InventorID_Quote = "";
                        passwordBox.Password = "";
                        passwordBox_quote.Password = "";
                    }
                }

                // At Status 2 both boxes always show the fixed string, whichever branch ran above.
                if (data.Status == 2)
                {
                    passwordBox.Password = "xxxxxxxxxx";
                    passwordBox_quote.Password = "xxxxxxxxxx";
                }

                #region 儲存修改交易密碼的介面影響
                if (data.Status == 2)
                {
                    // The change-password icon is made visible only at Status 2, and only when
                    // TradeAccount.dict_broker_canChangePwd maps the selected broker to 1.
                    if (TradeAccount.dict_broker_canChangePwd.ContainsKey(data.SelectBrokerID))
                    {
                        if (TradeAccount.dict_broker_canChangePwd[data.SelectBrokerID] == 1)
                        {
                            image_changePwd.Visibility = Visibility.Visible;
                        }
                    }
                }
                #endregion
                //切換券商 再次設定為原券商 密碼欄需要能輸入
                if (passwordBox2.Visibility == Visibility.Visible || passwordBox3.Visibility == Visibility.Visible)
                {
                    // Runs last, so it overrides the fixed-string fills of the branches above. The
                    // extra rows are visible only when their Common flag is on and Status is not
                    // 2, so in that case the account password must always be typed again.
                    data.Password = "";
                    passwordBox.Password = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return password;
        }

        private void Img_keyboard0_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The pop-up is built on the first click, themed dark when AppExtendedResources is
                // "Dark"; later clicks toggle it, and Reload runs before each opening.
                if (keyboard0 == null)
                {
                    bool isDarkTheme = false;
                    if (MainContent.AppExtendedResources == "Dark")
                        isDarkTheme = true;

                    keyboard0 = new Keyboard(passwordBox, isDarkTheme);
                    keyboard0.OnKeyClick += Keyboard0_OnKeyClick;
                }

                if (keyboard0.isOpen)
                    keyboard0.CloseKeyboard();
                else
                {
                    keyboard0.Reload();
                    keyboard0.OpenKeyboard();
                }

                // The quote keyboard is closed after either action, so at most one pop-up stays
                // open.
                if (keyboard1 != null)
                    keyboard1.CloseKeyboard();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Keyboard0_OnKeyClick(object sender, string s)
        {
            // Key strings: "return" does nothing, "clear" empties the box, "back" drops the last
            // character if there is one, and any other string is appended. For example, "ab" with
            // "back" becomes "a" before passwordBox_PasswordChanged processes the text and updates
            // data.Password.
            if (s == "return")
                return;

            if (s == "clear")
            {
                passwordBox.Password = "";
                return;
            }

            if (s == "back")
            {
                if (passwordBox.Password.Length > 0)
                    passwordBox.Password = passwordBox.Password.Remove(passwordBox.Password.Length - 1);
            }
            else
            {
                passwordBox.Password += s;
            }
        }

        private void Img_keyboard1_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Same lazy creation and toggling as Img_keyboard0_MouseLeftButtonUp, bound to
                // passwordBox_quote; the account keyboard is closed afterwards.
                if (keyboard1 == null)
                {
                    bool isDarkTheme = false;
                    if (MainContent.AppExtendedResources == "Dark")
                        isDarkTheme = true;

                    keyboard1 = new Keyboard(passwordBox_quote, isDarkTheme);
                    keyboard1.OnKeyClick += Keyboard1_OnKeyClick;
                }

                if (keyboard1.isOpen)
                    keyboard1.CloseKeyboard();
                else
                {
                    keyboard1.Reload();
                    keyboard1.OpenKeyboard();
                }

                if (keyboard0 != null)
                    keyboard0.CloseKeyboard();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Keyboard1_OnKeyClick(object sender, string s)
        {
            // Same key handling as Keyboard0_OnKeyClick, applied to the quote password; each
            // change goes through PasswordBox_quote_PasswordChanged into data.Password_Quote.
            if (s == "return")
                return;

            if (s == "clear")
            {
                passwordBox_quote.Password = "";
                return;
            }

            if (s == "back")
            {
                if (passwordBox_quote.Password.Length > 0)
                    passwordBox_quote.Password = passwordBox_quote.Password.Remove(passwordBox_quote.Password.Length - 1);
            }
            else
            {
                passwordBox_quote.Password += s;
            }
        }
    }
}
