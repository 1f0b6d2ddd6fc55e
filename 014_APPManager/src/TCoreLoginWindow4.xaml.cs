/*
 * Runs the login window: the constructor lays out its panels from permanent settings, and the
 * handlers switch it between member or mobile login, the OEM, broker and edu contexts, and the
 * in-window register and reset-password pages. Those pages post form data to configured URLs.
 * Login itself is handed to Common.DoLogin together with this window's controls. State is shared
 * through static members of Common: loginData is the DataContext, and loginType, LoginMCPRO and
 * the saved password forms pwd_save_md5 and pwd_save_ice decide what is shown and restored. Order
 * matters: the constructor wires events, Loaded fills the broker lists and activates the window,
 * and IsVisibleChanged reloads saved options on every show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using I4Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Runtime.InteropServices;
using PopupKeyboard;
using System.Net;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APPManager
{
    /// <summary>
    /// TCoreLoginWindow4.xaml 的互動邏輯
    /// </summary>
    public partial class TCoreLoginWindow4 : Window
    {
        /// <summary>
        /// Pop-up keyboards are created on the first click of their icon and then reused, each
        /// click toggling them open or closed; keyboard0 types into text_pwd and keyboard1 into
        /// text_newPwd.
        /// </summary>
        PopupKeyboard.Keyboard keyboard0 = null;
        PopupKeyboard.Keyboard keyboard1 = null;
        /// <summary>
        /// gdi32 DeleteObject releases the GDI bitmap handle that loadBitmap gets from
        /// Bitmap.GetHbitmap; without it every QR render would leave one handle allocated.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);
        /// <summary>
        /// Saved broker group key and session display name, read in the Loaded handler.
        /// ConnectType1 picks the first combobox_group selection and is blanked once matched.
        /// ConnectType2 is compared with the session names each time the group changes, so the
        /// saved session is selected again whenever its name appears in the new group.
        /// </summary>
        private string ConnectType1 = "";
        private string ConnectType2 = "";
        private ReadINI.BrokerList brokerList = new ReadINI.BrokerList();
        /// <summary>
        /// External forget-password address from permanent data. When it is set, the link row stays
        /// visible in the prefix-based layouts. The forget-password link then starts it as a
        /// process instead of opening the reset page, but only while Common.LoginMCPRO is 0 and the
        /// system name is not in Common.all_mc_system_name.
        /// </summary>
        private string ThirdForgetPwdUrl = "";
        /// <summary>
        /// Static, so every instance in the process shares it: the tray balloon appears on the
        /// first hide only, even if a new login window is created later.
        /// </summary>
        private static bool isFirstTimeHideWindow = true;
        /// <summary>
        /// Copies of permanent settings read once in the constructor. SessionType is compared with
        /// "SIM" and "Production". ShowLoginType must be "0" for the prefix-based layout.
        /// EnableCaptcha equal to "1" shows the captcha row, and every place that would otherwise
        /// show the auto-login box leaves it hidden.
        /// </summary>
        private string TCSystemName = "";
        private string SessionType = "";
        private string ShowLoginType = "0";
        private string EnableCaptcha = "";

        /// <summary>
        /// Decides the whole first layout from permanent settings: the optional password rows, the
        /// captcha, the dialing-code list, the tab and link rows for the LoginBO3 mode, the theme,
        /// and the auto-login and remember-password boxes. It also wires most control events and
        /// registers the four message groups handled by OnFrameworkMessageEx. Later steps overwrite
        /// earlier ones, so the final visibility of text_register and text_forgetPwd is set near
        /// the end, not in the mode branches.
        /// </summary>
        public TCoreLoginWindow4()
        {
            // Any exception during construction is logged and then ends the process with exit code
            // 0. A missing resource, image or grid row therefore quits the application instead of
            // showing a half-built window.
            try
            {
                InitializeComponent();

                // Both optional rows appear only for the exact value "1". btn_login_Click tests
                // the same Common flags, so the communication password is required, and the
                // dynamic password is forwarded, only when its row is visible.
                if (Common.EnableCommunicationPassword == "1")
                    grid_pwd2.Visibility = System.Windows.Visibility.Visible;
                else
                    grid_pwd2.Visibility = System.Windows.Visibility.Collapsed;

                if (Common.EnableDynamicPassword == "1")
                    grid_pwd3.Visibility = System.Windows.Visibility.Visible;
                else
                    grid_pwd3.Visibility = System.Windows.Visibility.Collapsed;

                // With captcha on, the auto-login box is collapsed here. Both the auto-login block
                // below and text_backToLogin_MouseLeftButtonUp test EnableCaptcha before showing
                // it again, so the captcha row and the auto-login box never appear together.
                EnableCaptcha = Func.GetAppGlobalPermanentData("EnableCaptcha", "0");

                if (EnableCaptcha == "1")
                {
                    grid_captcha.Visibility = System.Windows.Visibility.Visible;
                    checkbox_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                    grid_captcha.Visibility = System.Windows.Visibility.Collapsed;

                // Only the main password's keyboard icon is decided here. img_keyboard1, for the
                // new-password box, is set by the register and reset pages from the same
                // EnablePopupKeyboard setting.
                if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0") == "1")
                    img_keyboard0.Visibility = System.Windows.Visibility.Visible;
                else
                    img_keyboard0.Visibility = System.Windows.Visibility.Collapsed;

                // SessionType and ShowLoginType are read once and kept in fields, so a change to
                // the stored setting takes effect only in a newly created window.
                SessionType = Func.GetAppGlobalPermanentData("SessionType", "");
                ShowLoginType = Func.GetAppGlobalPermanentData("ShowLoginType", "0");

                // The icon comes from a siteoforigin pack URI, so its path is resolved against the
                // application's launch location rather than embedded resources. The Loaded handler
                // reuses this.Icon as the title-bar logo.
                string base_path = Prop.AppDictionariesRPath;
                Uri iconUri = new Uri("pack://siteoforigin:,,,/" + base_path + "Images/AppLogo.ico");
                this.Icon = BitmapFrame.Create(iconUri);

                //add mobile section combobox
                if (MainContent.TCSystemName == "")
                    MainContent.TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                // The dialing-code list depends on the system name or version type tested here:
                // that case gets one entry, every other build gets four. Titles and codes are
                // appended to two parallel Common lists, so title i always pairs with code i. The
                // register, reset and security-code handlers later index the code list with
                // Common.loginData.MobileSection.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    Common.list_mobile_section_title.Add(Func.GetResource("TCoreLoginSection.k004", "Taiwan").ToString() + " " + Func.GetResource("TCoreLoginSection.k0041", "+886").ToString());
                    Common.list_mobile_section.Add(Func.GetResource("TCoreLoginSection.k0041", "+886").ToString());
                }
                else
                {
                    Common.list_mobile_section_title.Add(Func.GetResource("TCoreLoginSection.k001", "China").ToString() + " " + Func.GetResource("TCoreLoginSection.k0011", "+86").ToString());
                    Common.list_mobile_section_title.Add(Func.GetResource("TCoreLoginSection.k002", "Hong Kong").ToString() + " " + Func.GetResource("TCoreLoginSection.k0021", "+852").ToString());
                    Common.list_mobile_section_title.Add(Func.GetResource("TCoreLoginSection.k003", "Singapore").ToString() + " " + Func.GetResource("TCoreLoginSection.k0031", "+65").ToString());
                    Common.list_mobile_section_title.Add(Func.GetResource("TCoreLoginSection.k004", "Taiwan").ToString() + " " + Func.GetResource("TCoreLoginSection.k0041", "+886").ToString());

                    Common.list_mobile_section.Add(Func.GetResource("TCoreLoginSection.k0011", "+86").ToString());
                    Common.list_mobile_section.Add(Func.GetResource("TCoreLoginSection.k0021", "+852").ToString());
                    Common.list_mobile_section.Add(Func.GetResource("TCoreLoginSection.k0031", "+65").ToString());
                    Common.list_mobile_section.Add(Func.GetResource("TCoreLoginSection.k0041", "+886").ToString());
                }

                // Each item shows the localized title as Content and keeps the dialing code, such
                // as "+852", in Tag. The loop bound is the count of the code list, so the title
                // list must have at least as many entries.
                for (int i = 0; i < Common.list_mobile_section.Count; i++)
                {
                    System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                    item.Content = Common.list_mobile_section_title[i];
                    item.Tag = Common.list_mobile_section[i];
                    combobox_section.Items.Add(item);
                }
                // Section 0 is selected only when at least one item exists. That gives the
                // handlers that read list_mobile_section[MobileSection] a valid index from the
                // start.
                if (combobox_section.Items.Count > 0)
                    Common.loginData.MobileSection = 0;

                // The bound values (Id, SecurityCode, ErrMsg and the watermark visibilities) live
                // on the shared Common.loginData. Handlers here and in Common update the view by
                // assigning its properties rather than by touching the controls.
                this.DataContext = Common.loginData;

                // Each password box drives its own watermark through these handlers; text_pwd and
                // text_newPwd also have their characters rewritten on every change.
                text_pwd.PasswordChanged += new RoutedEventHandler(Text_pwd_PasswordChanged);
                text_pwd2.PasswordChanged += new RoutedEventHandler(Text_pwd2_PasswordChanged);
                text_pwd3.PasswordChanged += new RoutedEventHandler(Text_pwd3_PasswordChanged);
                text_newPwd.PasswordChanged += new RoutedEventHandler(Text_newPwd_PasswordChanged);

                // Title-bar images, buttons, checkboxes, text links and tab borders are wired
                // here. The broker combobox handlers are attached later in Loaded, once their
                // lists are built.
                image_minimize.MouseUp += new MouseButtonEventHandler(image_minimize_MouseUp);
                image_close.MouseUp += new MouseButtonEventHandler(image_close_MouseUp);
                btn_login.Click += new RoutedEventHandler(btn_login_Click);
                checkbox_autoLogin.Click += new RoutedEventHandler(checkbox_autoLogin_Click);
                checkbox_rememberPwd.Click += new RoutedEventHandler(checkbox_rememberPwd_Click);
                btn_add.Click += new RoutedEventHandler(btn_add_Click);
                btn_proxy.Click += new RoutedEventHandler(btn_proxy_Click);
                text_id.KeyDown += new KeyEventHandler(text_id_KeyDown);
                text_id.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(text_id_GotKeyboardFocus);
                text_id.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(text_id_LostKeyboardFocus);
                text_pwd.KeyUp += new KeyEventHandler(text_pwd_KeyUp);
                text_pwd.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(text_pwd_GotKeyboardFocus);
                text_pwd.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(text_pwd_LostKeyboardFocus);
                text_forgetPwd.MouseLeftButtonUp += new MouseButtonEventHandler(text_forgetPwd_MouseLeftButtonUp);
                text_register.MouseLeftButtonUp += new MouseButtonEventHandler(text_register_MouseLeftButtonUp);
                border_title.MouseLeftButtonDown += new MouseButtonEventHandler(border_title_MouseLeftButtonDown);
                border_mobile.MouseLeftButtonDown += new MouseButtonEventHandler(border_mobile_MouseLeftButtonDown);
                border_member.MouseLeftButtonDown += new MouseButtonEventHandler(border_member_MouseLeftButtonDown);
                border_oem.MouseLeftButtonDown += new MouseButtonEventHandler(border_oem_MouseLeftButtonDown);
                border_edu.MouseLeftButtonDown += new MouseButtonEventHandler(border_edu_MouseLeftButtonDown);
                // The three image buttons share one handler, which tells them apart by the string
                // in each image's Tag.
                image_wechat.MouseLeftButtonDown += new MouseButtonEventHandler(image_login_MouseLeftButtonDown);
                image_qq.MouseLeftButtonDown += new MouseButtonEventHandler(image_login_MouseLeftButtonDown);
                image_mcpro.MouseLeftButtonDown += new MouseButtonEventHandler(image_login_MouseLeftButtonDown);
                btn_back.Click += new RoutedEventHandler(btn_back_Click);
                btn_back2.Click += new RoutedEventHandler(btn_back2_Click);
                text_terms.MouseLeftButtonUp += new MouseButtonEventHandler(text_terms_MouseLeftButtonUp);
                text_backToLogin.MouseLeftButtonUp += new MouseButtonEventHandler(text_backToLogin_MouseLeftButtonUp);
                btn_getSecurityCode.Click += new RoutedEventHandler(btn_getSecurityCode_Click);
                btn_getResetSecurityCode.Click += new RoutedEventHandler(btn_getResetSecurityCode_Click);
                btn_register.Click += new RoutedEventHandler(btn_register_Click);
                btn_resetPassword.Click += new RoutedEventHandler(btn_resetPassword_Click);

                // Its Closing handler always cancels the close and hands the decision to
                // Common.LoginWindowClosing. IsVisibleChanged reloads the stored auto-login and
                // remember-password options every time the window is shown again.
                this.Closing += new System.ComponentModel.CancelEventHandler(TCoreLoginWindow_Closing);
                this.Loaded += new RoutedEventHandler(TCoreLoginWindow_Loaded);
                this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(TCoreLoginWindow_IsVisibleChanged);

                // Messages in these groups arrive at OnFrameworkMessageEx, which dispatches on the
                // group name and parses the message data as an integer for the first three.
                Func.RegisterMessage(this, "ChangeLoginType", false);
                Func.RegisterMessage(this, "ChangeLoginMCPRO", false);
                Func.RegisterMessage(this, "ChangeLoginType2", false);
                Func.RegisterMessage(this, "BackToLoginPage", false);

                ThirdForgetPwdUrl = Func.GetAppGlobalPermanentData("ThirdForgetPwdUrl", "");

                TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                if (TCSystemName.StartsWith("MCTrader"))
                {
                    // The [OEM] token in the terms-title resource is replaced with a fixed name
                    // for prefix-matching systems; ChangeLoginType2 and the edu branch below may
                    // replace the title again.
                    text_terms_title.Text = Func.GetResource("TCoreLogin.k0301", "").ToString().Replace("[OEM]", "BraraVex");
                }

                // LoginBO3 picks one of three layouts. "1" collapses the login-type rows, the
                // broker row and the other-account panel and labels the ID field as a mobile
                // number. "2" keeps the XAML layout and only logs. Any other value runs the OEM
                // logic. Several handlers read the value from permanent data again, so
                // Common.LoginBO3 keeps following the stored setting.
                Common.LoginBO3 = Func.GetAppGlobalPermanentData("LoginBO3", "0");

                if (Common.LoginBO3 == "1")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........1");

                    grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                    grid_loginType2.Visibility = System.Windows.Visibility.Collapsed;
                    grid_group_connect.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanel_otherAccount.Visibility = System.Windows.Visibility.Collapsed;
                    watermark_id.Text = Func.GetResource("TCoreLogin.k050", "Your Mobile Number").ToString();

                    // Under LoginBO3 "1" the OEM/edu tab row is still shown for names with the
                    // longer prefix tested here; text_backToLogin_MouseLeftButtonUp and
                    // ChangeLoginMCPRO make the same exception.
                    if (MainContent.TCSystemName.StartsWith("MCTraderTELBETOR"))
                        grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                }
                else if (Common.LoginBO3 == "2")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........2");
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........3");
                    // This prefix condition recurs throughout the class: the system name starts
                    // with the tested prefix, is not listed in Common.all_mc_system_name, and
                    // ShowLoginType is "0". Here it hides both tab rows and shows only the broker
                    // and session selectors.
                    if (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName) && ShowLoginType == "0")
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........4");

                        grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                        grid_loginType2.Visibility = System.Windows.Visibility.Collapsed;
                        grid_group_connect.Visibility = System.Windows.Visibility.Visible;

                        //有設定第三方忘記密碼時,都要顯示
                        if (ThirdForgetPwdUrl == "")
                        {
                            // Hidden keeps the separator line's space in the layout while the link
                            // grid collapses entirely. When an external forget-password URL
                            // exists, both stay as they are.
                            line_links.Visibility = System.Windows.Visibility.Hidden;
                            grid_links.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        // The ID watermark becomes the trade-account text; ChangeLoginType sets
                        // the same text again for member login under this condition.
                        watermark_id.Text = Func.GetResource("TCoreLogin.k041", "Trade Account").ToString();
                    }
                    else if (Common.version_type == Common.VersionType.EvviViaOEM)
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........5");

                        // EvviViaOEM builds mark the session as CTP here. ChangeLoginMCPRO sets
                        // the same flag on its OEM path and clears it for the edu context. Only
                        // the first broker row is shown, because grid_group_connect2 belongs to
                        // the edu path.
                        Common.isCTP = true;
                        grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                        grid_group_connect.Visibility = System.Windows.Visibility.Visible;
                        grid_group_connect2.Visibility = System.Windows.Visibility.Collapsed;

                        //有設定第三方忘記密碼時.都要顯示
                        if (ThirdForgetPwdUrl == "")
                        {
                            line_links.Visibility = System.Windows.Visibility.Hidden;
                            grid_links.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        watermark_id.Text = Func.GetResource("TCoreLogin.k045", "Trade Account").ToString();

                        // A SIM session with education mode enabled shows the OEM/edu tab row.
                        // EnableEdu "1" shows the second combobox_sim item and rewrites the terms
                        // title; "2" collapses that item. Items[1] needs combobox_sim to hold at
                        // least two items.
                        if (SessionType == "SIM" && MainContent.EnableEdu != "0")
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........6");

                            grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                            Trace.WriteLine(".......1 logintype2 = visible");
                            if (MainContent.EnableEdu == "1")
                            {
                                (combobox_sim.Items[1] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                                // The terms title gets the application name, with a fixed
                                // substring removed and surrounding spaces trimmed, placed at the
                                // [OEM] token.
                                string str = Func.GetResource("App.Name").ToString().Replace("咏春", "").Trim();
                                text_terms_title.Text = Func.GetResource("TCoreLogin.k0301", "").ToString().Replace("[OEM]", str);
                            }
                            else if (MainContent.EnableEdu == "2")
                            {
                                (combobox_sim.Items[1] as System.Windows.Controls.ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                            }

                            //forget password
                            string forgetPwdUrl = Func.GetAppGlobalPermanentData("ForgetPwdUrl", "");
                            // The forget-password link appears when any one of the three URLs is
                            // set, and hides only when all three are empty. The same three-way
                            // test appears again after this branch, in ChangeLoginType and in
                            // text_backToLogin_MouseLeftButtonUp.
                            string securityCodeForResetPassword = Func.GetAppGlobalPermanentData("SecurityCodeForResetPasswordUrl", "");
                            Func.SystemLogger(Define.LogStatus.INFO, this, "ForgetPwdUrl=" + forgetPwdUrl);
                            Func.SystemLogger(Define.LogStatus.INFO, this, "SecurityCodeForResetPasswordUrl=" + securityCodeForResetPassword);
                            Func.SystemLogger(Define.LogStatus.INFO, this, "ThirdForgetPwdUrl=" + ThirdForgetPwdUrl);

                            if ((forgetPwdUrl == "" && securityCodeForResetPassword == "" && ThirdForgetPwdUrl == ""))
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "ForgetPwdUrl SecurityCodeForResetPasswordUrl ThirdForgetPwdUrl is empty --> hide text_forgetPwd");
                                text_forgetPwd.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                                text_forgetPwd.Visibility = System.Windows.Visibility.Visible;

                            // The register link here depends on SecurityCodeUrl, the same setting
                            // that decides whether text_register_MouseLeftButtonUp opens the
                            // register page inside this window.
                            if (Func.GetAppGlobalPermanentData("SecurityCodeUrl", "") == "")
                            {
                                text_register.Visibility = System.Windows.Visibility.Collapsed;
                                Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......1");
                            }
                            else
                                text_register.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (SessionType == "Production")
                        {
                            // Production sessions hide both links in this branch; ChangeLoginType
                            // applies the same Production rule each time the login type changes.
                            Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........7");
                            Func.SystemLogger(Define.LogStatus.INFO, this, "Production --> hide text_forgetPwd");
                            text_forgetPwd.Visibility = System.Windows.Visibility.Collapsed;
                            text_register.Visibility = System.Windows.Visibility.Collapsed;
                            Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......2");
                        }
                    }

                    // The back button's label is a resource with its [BROKER] token replaced by
                    // the TCoreName setting, or by "Back" when that setting is absent.
                    btn_back2.Content = Func.GetResource("TCoreLogin.k040", "Broker").ToString().Replace("[BROKER]", Func.GetAppGlobalPermanentData("TCoreName", "Back"));
                }

                // ShowRegisterButton has the final word in the constructor: it overwrites every
                // text_register visibility that the mode branches above set.
                if (Func.GetAppGlobalPermanentData("ShowRegisterButton", "0") == "1")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........8");
                    text_register.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........9");
                    text_register.Visibility = System.Windows.Visibility.Collapsed;
                    Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......3");
                }

                //forget password
                string forgetPwdUrl2 = Func.GetAppGlobalPermanentData("ForgetPwdUrl", "");
                // Recomputed for every mode, this replaces whatever the branches above put on
                // text_forgetPwd, including the Production hide.
                string securityCodeForResetPassword2 = Func.GetAppGlobalPermanentData("SecurityCodeForResetPasswordUrl", "");
                if ((forgetPwdUrl2 == "" && securityCodeForResetPassword2 == "" && ThirdForgetPwdUrl == ""))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "ForgetPwdUrl SecurityCodeForResetPasswordUrl ThirdForgetPwdUrl is empty --> hide text_forgetPwd");
                    text_forgetPwd.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                    text_forgetPwd.Visibility = System.Windows.Visibility.Visible;

                // When neither link is visible, the link row in grid1 shrinks to zero height;
                // otherwise it is 40 pixels tall. grid1 must define at least seven rows for index
                // 6. ChangeLoginType repeats this rule because switching types changes the links.
                if (text_register.Visibility != Visibility.Visible && text_forgetPwd.Visibility != Visibility.Visible)
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........10");
                    line_links.Visibility = System.Windows.Visibility.Hidden;
                    grid_links.Visibility = System.Windows.Visibility.Collapsed;
                    grid1.RowDefinitions[6].Height = new GridLength(0);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "TCoreLoginWindow4........11");
                    line_links.Visibility = System.Windows.Visibility.Visible;
                    grid_links.Visibility = System.Windows.Visibility.Visible;
                    grid1.RowDefinitions[6].Height = new GridLength(40);
                }

                // Dark theme: white logo, dark brushes and the dark ComboBox style. Activated and
                // Deactivated are hooked only in this theme, so only the dark border changes
                // colour with window focus.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/login_window_logo_white.png", ImageFormat.Png, true);
                    border.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#2D2D30") as System.Windows.Media.Brush;
                    line_links.Stroke = new System.Windows.Media.BrushConverter().ConvertFromString("#3F3F46") as System.Windows.Media.Brush;
                    border.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#575757") as System.Windows.Media.Brush;
                    border.BorderThickness = new Thickness(1);
                    border_title.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#333337") as System.Windows.Media.Brush;
                    checkbox_autoLogin.Foreground = System.Windows.Media.Brushes.LightGray;
                    checkbox_rememberPwd.Foreground = System.Windows.Media.Brushes.LightGray;
                    border_mobile.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#3F3F46") as System.Windows.Media.Brush;
                    border_member.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#3F3F46") as System.Windows.Media.Brush;
                    watermark_id.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#999999") as System.Windows.Media.Brush;
                    watermark_newPwd.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#999999") as System.Windows.Media.Brush;
                    watermark_pwd.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#999999") as System.Windows.Media.Brush;
                    watermark_pwd2.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#999999") as System.Windows.Media.Brush;
                    watermark_pwd3.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#999999") as System.Windows.Media.Brush;
                    watermark_securityCode.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#999999") as System.Windows.Media.Brush;
                    watermark_captcha.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#999999") as System.Windows.Media.Brush;
                    combobox_group.Style = Func.GetResource("ComboBoxStyle_TCoreLoginWindow_Dark", null) as Style;
                    combobox_connect.Style = Func.GetResource("ComboBoxStyle_TCoreLoginWindow_Dark", null) as Style;
                    combobox_sim.Style = Func.GetResource("ComboBoxStyle_TCoreLoginWindow_Dark", null) as Style;
                    this.Activated += new EventHandler(TCoreLoginWindow4_Activated);
                    this.Deactivated += new EventHandler(TCoreLoginWindow4_Deactivated);
                }

                if (MainContent.TCSystemName == "")
                    MainContent.TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");

                // With OEM auto-login off, the auto-login box is disabled and hidden, and its
                // stored flag is forced to "0". If remember-password is also off, the stored
                // RememberPwd flag and both saved password forms (MemberPwd and MemberPwd2) are
                // wiped. IsVisibleChanged and ChangeLoginType then find nothing to restore.
                if (Common.oem_enable_auto_login == "0")
                {
                    checkbox_autoLogin.IsEnabled = false;
                    checkbox_autoLogin.Visibility = System.Windows.Visibility.Collapsed;

                    if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "0") == "0")
                    {
                        checkbox_rememberPwd.IsEnabled = false;
                        checkbox_rememberPwd.Visibility = System.Windows.Visibility.Collapsed;

                        Func.SetAppCommonProperty("RememberPwd", "0");
                        Func.SetAppCommonProperty("MemberPwd", "");
                        Func.SetAppCommonProperty("MemberPwd2", "");
                    }
                    else
                    {
                        // With remember-password allowed, its box stays enabled and visible while
                        // auto-login alone is withdrawn.
                        checkbox_rememberPwd.IsEnabled = true;
                        checkbox_rememberPwd.Visibility = System.Windows.Visibility.Visible;
                    }

                    Func.SetAppCommonProperty("AutoLogin", "0");
                }
                else
                {
                    // With auto-login allowed, its box still stays hidden when captcha is enabled.
                    // Remember-password is always shown in this case.
                    if (EnableCaptcha != "1")
                        checkbox_autoLogin.Visibility = System.Windows.Visibility.Visible;
                    checkbox_rememberPwd.Visibility = System.Windows.Visibility.Visible;
                }

                // Both keyboard icons get the white image in the dark theme and the normal one
                // otherwise. Whether each icon is visible is decided elsewhere.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard_white.png", ImageFormat.Png, true); ;
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard_white.png", ImageFormat.Png, true); ;
                }
                else
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard.png", ImageFormat.Png, true); ;
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + @"Images\keyboard.png", ImageFormat.Png, true); ;
                }

                // The bottom banner is optional: it appears only if the culture-specific file
                // exists. Any failure while loading it is ignored, so the window still opens.
                try
                {
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        string path = Prop.AppCulturePath + @"Dictionaries\Images\login_window_bottom_white.png"; //bottom image
                        if (File.Exists(path))
                        {
                            img_bottom.Source = Func.GetImageFromFile(this, path, ImageFormat.Png, true);
                            img_bottom.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        string path = Prop.AppCulturePath + @"Dictionaries\Images\login_window_bottom.png"; //bottom image
                        if (File.Exists(path))
                        {
                            img_bottom.Source = Func.GetImageFromFile(this, path, ImageFormat.Png, true);
                            img_bottom.Visibility = System.Windows.Visibility.Visible;
                        }
                    }

                }
                catch (Exception)
                {
                }

                try
                {
                    // A DebugMode.txt in the application root swaps the title logo for the debug
                    // logo, provided that image exists; errors here are ignored.
                    if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                    {
                        if (File.Exists(Prop.AppDictionariesAPath + "Images/login_window_logo_debug.png"))
                            image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/login_window_logo_debug.png", ImageFormat.Png, true);
                    }
                }
                catch (Exception)
                {
                }

            }
            catch (Exception ex)
            {
                // The exception is logged before the exit, so the log is the only trace of why the
                // window never appeared.
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Puts the caret at the end of the new-password box, with an empty selection, through the
        /// reflection helper SetSelection.
        /// </summary>
        private void Text_newPwd_KeyUp(object sender, KeyEventArgs e)
        {
            string pwd = text_newPwd.Password;
            SetSelection(text_newPwd, pwd.Length, 0);
        }

        /// <summary>
        /// Rewrites the new-password box so each character passes through Common.EncryptChar.
        /// btn_register_Click and btn_resetPassword_Click read the box back through
        /// Common.DecryptChar, one character at a time.
        /// </summary>
        private void Text_newPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // The handler unhooks itself before assigning Password, because that assignment
                // raises PasswordChanged again; without the unhook it would recurse on its own
                // write. It is hooked again right after the write.
                text_newPwd.PasswordChanged -= new RoutedEventHandler(Text_newPwd_PasswordChanged);
                string p = text_newPwd.Password;
                string str = "";
                foreach (char c in p)
                {
                    str += Common.EncryptChar(c);
                }
                text_newPwd.Password = str;
                // Assigning Password moves the caret, so it is put back at the end with length 0,
                // and further typing appends.
                SetSelection(text_newPwd, str.Length, 0);
                str = "";
                text_newPwd.PasswordChanged += new RoutedEventHandler(Text_newPwd_PasswordChanged);

                // An empty box brings its watermark back only while the box is visible. Clearing
                // the hidden box on the login page therefore does not bring the watermark back.
                if (text_newPwd.Password.Length > 0)
                    Common.loginData.NewPwdWatermarkVisibility = Visibility.Collapsed;
                else if (text_newPwd.Visibility == Visibility.Visible)
                    Common.loginData.NewPwdWatermarkVisibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The same caret-to-end step as for the new-password box, for the main password box.
        /// </summary>
        private void Text_pwd_KeyUp(object sender, KeyEventArgs e)
        {
            string pwd = text_pwd.Password;
            SetSelection(text_pwd, pwd.Length, 0);
        }

        /// <summary>
        /// The same character rewrite as the new-password handler, for the main password box. It
        /// also runs when code assigns Password, for example the ten-character fill text for a
        /// saved password or the copy made after a successful registration.
        /// </summary>
        private void Text_pwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                text_pwd.PasswordChanged -= new RoutedEventHandler(Text_pwd_PasswordChanged);
                string p = text_pwd.Password;
                string str = "";
                foreach (char c in p)
                {
                    str += Common.EncryptChar(c);
                }
                text_pwd.Password = str;
                SetSelection(text_pwd, str.Length, 0);
                str = "";
                text_pwd.PasswordChanged += new RoutedEventHandler(Text_pwd_PasswordChanged);

                // This watermark follows the length alone, with no visibility test, unlike the
                // new-password box.
                if (text_pwd.Password.Length > 0)
                    Common.loginData.PwdWatermarkVisibility = Visibility.Collapsed;
                else
                    Common.loginData.PwdWatermarkVisibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The communication and dynamic password boxes keep their characters as typed and only
        /// toggle their bound watermarks.
        /// </summary>
        private void Text_pwd2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (text_pwd2.Password.Length > 0)
                    Common.loginData.PwdWatermarkVisibility2 = Visibility.Collapsed;
                else
                    Common.loginData.PwdWatermarkVisibility2 = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        private void Text_pwd3_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (text_pwd3.Password.Length > 0)
                    Common.loginData.PwdWatermarkVisibility3 = Visibility.Collapsed;
                else
                    Common.loginData.PwdWatermarkVisibility3 = Visibility.Visible;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The captcha watermark is set on the control directly rather than through
        /// Common.loginData, unlike the password watermarks.
        /// </summary>
        private void Text_captcha_TextChanged(Object sender, TextChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(text_captcha.Text))
                    watermark_captcha.Visibility = System.Windows.Visibility.Visible;
                else
                    watermark_captcha.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// PasswordBox has no public Select method, so this calls its non-public instance
        /// Select(start, length) through reflection. If the method cannot be found, GetMethod
        /// returns null and Invoke throws; the PasswordChanged handlers catch that.
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select",
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        /// <summary>
        /// Goes back from the broker view to the OEM layout by running ChangeLoginMCPRO with type
        /// 0.
        /// </summary>
        private void btn_back2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ChangeLoginMCPRO(0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hooked only in the dark theme. The brush is looked up by resource key and cast with
        /// "as", so a missing or non-solid resource leaves the border brush null.
        /// </summary>
        private void TCoreLoginWindow4_Deactivated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush", null) as SolidColorBrush;
        }

        private void TCoreLoginWindow4_Activated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush", null) as SolidColorBrush;
        }

        /// <summary>
        /// Submits a password reset. It maps the selected dialing code to a two-letter region,
        /// decodes the new password and builds its MD5 hex, and checks the mobile number, security
        /// code and password in that order. Weak passwords can be rejected, and the rest goes to
        /// Common.ResetPwd. Every exit path clears the plain-character buffers first.
        /// </summary>
        private void btn_resetPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string cc = "";
                // "+86" maps to CN, "+852" to HK, "+65" to SG and "+886" to TW; any other code
                // leaves cc empty. A MobileSection of -1, or one past the end of the list, throws
                // and ends in the catch.
                switch (Common.list_mobile_section[Common.loginData.MobileSection])
                {
                    case "+86":
                        cc = "CN";
                        break;
                    case "+852":
                        cc = "HK";
                        break;
                    case "+65":
                        cc = "SG";
                        break;
                    case "+886":
                        cc = "TW";
                        break;
                }
                // m and a come straight from the bound fields and reach Common.ResetPwd as typed,
                // without the leading-zero and separator stripping that registration applies.
                string m = Common.loginData.Id;
                string a = Common.loginData.SecurityCode;
                string pwd = "", p_org = "";

                char[] pwd_char = new char[text_newPwd.Password.Length];

                // Each stored character is decoded with Common.DecryptChar into pwd_char and also
                // encoded as a signed byte with memberAPI.IceEncode, the codes joined with "|"
                // (two characters give "E1|E2"). Convert.ToSByte throws OverflowException for any
                // character code above 127, so such a password ends in the catch before any
                // request. Here pwd only serves the emptiness check.
                for (int i = 0; i < text_newPwd.Password.Length; i++)
                {
                    char c = Common.DecryptChar(text_newPwd.Password[i]);
                    pwd_char[i] = c;
                    if (pwd.Length > 0)
                        pwd += "|";
                    pwd += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));
                }
                // The MD5 is taken over the ASCII bytes of the decoded characters and written as
                // 32 lowercase hex digits; this string, not the plain password, is what
                // Common.ResetPwd receives.
                MD5 md5Hash = MD5.Create();
                // Convert the input string to a byte array and compute the hash. 
                byte[] data = Encoding.ASCII.GetBytes(pwd_char);
                byte[] hash = md5Hash.ComputeHash(data);

                // Create a new Stringbuilder to collect the bytes  
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data   
                // and format each one as a hexadecimal string. 
                for (int i = 0; i < hash.Length; i++)
                {
                    sBuilder.Append(hash[i].ToString("x2"));
                }

                p_org = sBuilder.ToString();

                // The box is emptied right after it is read, so the user must type the new
                // password again after any validation message below.
                text_newPwd.Password = "";
                //帳號
                if (m.Length == 0)
                {
                    // Each early return clears the decoded characters and their ASCII copy before
                    // the modal message, so no plain password bytes stay in memory while the
                    // dialog waits.
                    Array.Clear(pwd_char, 0, pwd_char.Length);
                    Array.Clear(data, 0, data.Length);
                    DialogWindow dw = new DialogWindow(34, true);
                    dw.text3.Text = Func.GetResource("TCoreLogin.k036", "TCoreLogin.k036").ToString();//請輸入手機號碼
                    dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dw.Owner = this;
                    dw.ShowDialog();
                    return;
                }

                //安全碼
                if (a.Length == 0)
                {
                    Array.Clear(pwd_char, 0, pwd_char.Length);
                    Array.Clear(data, 0, data.Length);
                    DialogWindow dw = new DialogWindow(34, true);
                    dw.text3.Text = Func.GetResource("TCoreLogin.k037", "Please enter security code").ToString();//請輸入安全碼
                    dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dw.Owner = this;
                    dw.ShowDialog();
                    return;
                }

                //密碼
                if (pwd == "")
                {
                    Array.Clear(pwd_char, 0, pwd_char.Length);
                    Array.Clear(data, 0, data.Length);
                    DialogWindow dw = new DialogWindow(34, true);
                    dw.text3.Text = Func.GetResource("TCoreLogin.k038", "Please enter password").ToString();//請輸入密碼
                    dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dw.Owner = this;
                    dw.ShowDialog();
                    return;
                }

                // Weak-password checking runs when Common.pass_code equals the fixed value in the
                // condition, when the system name equals the one listed, or when CheckWeakPwd is
                // "1". Common.CheckPwdRule2 returning true rejects the password with the too-weak
                // message.
                string enable_check_weak_pwd = Func.GetAppGlobalPermanentData("CheckWeakPwd", "0");
                if (Common.pass_code == "PASS_CODE_PLACEHOLDER" || TCSystemName == "MCTraderSYTAVO" || enable_check_weak_pwd == "1")
                {
                    bool a1 = Common.CheckPwdRule2(1, pwd_char);
                    Array.Clear(pwd_char, 0, pwd_char.Length);
                    Array.Clear(data, 0, data.Length);
                    text_newPwd.Password = "";
                    if (a1)
                    {
                        DialogWindow dw = new DialogWindow(34, true);
                        dw.text3.Text = Func.GetResource("TCoreLogin.k051", "Your password is too weak.").ToString();
                        dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dw.Owner = this;
                        dw.ShowDialog();
                        return;
                    }
                }

                // On the success path the buffers and the box are cleared before the request, so
                // no decoded characters outlive this handler.
                Array.Clear(pwd_char, 0, pwd_char.Length);
                Array.Clear(data, 0, data.Length);
                text_newPwd.Password = "";
                Common.ResetPwd(cc, m, a, p_org);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Submits a registration. It decodes and hashes the new password as the reset handler
        /// does, checks the mobile number, security code and password, and can reject weak
        /// passwords. It then posts a form with a daily checksum to MobileRegisterUrl. A success
        /// reply that includes a login value logs the user in at once with the new password.
        /// </summary>
        private void btn_register_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string pwd = "";

                char[] pwd_char = new char[text_newPwd.Password.Length];

                // The same decode and IceEncode loop as the reset handler; a character code above
                // 127 makes Convert.ToSByte throw, and the catch shows the exception message in a
                // dialog.
                for (int i = 0; i < text_newPwd.Password.Length; i++)
                {
                    char c = Common.DecryptChar(text_newPwd.Password[i]);
                    pwd_char[i] = c;
                    if (pwd.Length > 0)
                        pwd += "|";
                    pwd += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));   
                }
                MD5 md5Hash = MD5.Create();
                // Convert the input string to a byte array and compute the hash. 
                byte[] data = Encoding.ASCII.GetBytes(pwd_char);
                byte[] hash = md5Hash.ComputeHash(data);

                // Create a new Stringbuilder to collect the bytes  
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data   
                // and format each one as a hexadecimal string. 
                for (int i = 0; i < hash.Length; i++)
                {
                    sBuilder.Append(hash[i].ToString("x2"));
                }

                string p_org = sBuilder.ToString();

                // The mobile number is tested on the bound field before any normalization, so a
                // value of only dashes or spaces passes here.
                if (Common.loginData.Id == "")
                {
                    Array.Clear(pwd_char, 0, pwd_char.Length);
                    Array.Clear(data, 0, data.Length);
                    DialogWindow dw = new DialogWindow(34, true);
                    dw.text3.Text = Func.GetResource("TCoreLogin.k036", "Please enter mobile number").ToString();
                    dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dw.Owner = this;
                    dw.ShowDialog();
                    return;
                }
                if (Common.loginData.SecurityCode == "")
                {
                    Array.Clear(pwd_char, 0, pwd_char.Length);
                    Array.Clear(data, 0, data.Length);
                    DialogWindow dw = new DialogWindow(34, true);
                    dw.text3.Text = Func.GetResource("TCoreLogin.k037", "Please enter security code").ToString();
                    dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dw.Owner = this;
                    dw.ShowDialog();
                    return;
                }
                // This test reads the still-encoded box, which is empty only when nothing was
                // typed. The box is not cleared before the request, so the success path can copy
                // it into text_pwd.
                if (text_newPwd.Password == "")
                {
                    Array.Clear(pwd_char, 0, pwd_char.Length);
                    Array.Clear(data, 0, data.Length);
                    DialogWindow dw = new DialogWindow(34, true);
                    dw.text3.Text = Func.GetResource("TCoreLogin.k038", "Please enter password").ToString();//請輸入密碼
                    dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dw.Owner = this;
                    dw.ShowDialog();
                    return;
                }

                string enable_check_weak_pwd = Func.GetAppGlobalPermanentData("CheckWeakPwd", "0");
                if (Common.pass_code == "PASS_CODE_PLACEHOLDER" || TCSystemName == "MCTraderSYTAVO" || enable_check_weak_pwd == "1")
                {
                    // Common.CheckPwdRule2 returning true marks the password as too weak; only
                    // that case clears the box and stops before any request.
                    bool a = Common.CheckPwdRule2(1, pwd_char);
                    Array.Clear(pwd_char, 0, pwd_char.Length);
                    Array.Clear(data, 0, data.Length);
                    if (a)
                    {
                        text_newPwd.Password = "";
                        DialogWindow dw = new DialogWindow(34, true);
                        dw.text3.Text = Func.GetResource("TCoreLogin.k051", "Your password is too weak.").ToString();
                        dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dw.Owner = this;
                        dw.ShowDialog();
                        return;
                    }
                }

                Array.Clear(pwd_char, 0, pwd_char.Length);
                Array.Clear(data, 0, data.Length);

                // The button stays disabled during the request and is enabled again after the
                // catch, so a failed request restores it.
                btn_register.IsEnabled = false;

                //手機號
                string cc = "";
                // The same mapping as the reset handler: "+86" CN, "+852" HK, "+65" SG, "+886" TW,
                // and an empty cc for anything else.
                switch (Common.list_mobile_section[Common.loginData.MobileSection])
                {
                    case "+86":
                        cc = "CN";
                        break;
                    case "+852":
                        cc = "HK";
                        break;
                    case "+65":
                        cc = "SG";
                        break;
                    case "+886":
                        cc = "TW";
                        break;
                }
                // _m keeps the number as typed, to refill the login field after success. m drops
                // one leading "0", and m2 also removes dashes and spaces, so "0912-345 678"
                // becomes "912345678".
                string _m = Common.loginData.Id;
                string m = Common.loginData.Id;
                if (m.StartsWith("0"))
                    m = m.Substring(1);
                string m2 = m.Replace("-", "").Replace(" ", "");

                string m_src = MainContent.TCSystemName;
                string tac_reg = Func.GetAppGlobalPermanentData("TACRegion", "");
                // The checksum is Common.CreateMD5Hash over the local date as yyyyMMdd (invariant
                // culture) followed by cc, m2, security code, password hash, system name,
                // TACRegion and Common.pass_code, in that order. The receiver must build the same
                // string, so both the order and the local calendar day at sending time matter.
                string m_header = Common.CreateMD5Hash(System.DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + cc + m2 + Common.loginData.SecurityCode + p_org + m_src + tac_reg + Common.pass_code);

                string url = Func.GetAppGlobalPermanentData("MobileRegisterUrl", "");
                // In the form body, m and a are percent-escaped with Uri.EscapeDataString, and a
                // null security code becomes empty. cc, the hex hash, src, reg and the checksum
                // are sent unescaped.
                string cmd = "cc=" + cc + "&m=" + Uri.EscapeDataString(m2) + "&a=" + Uri.EscapeDataString(Common.loginData.SecurityCode ?? "") + "&p=" + p_org + "&src=" + m_src + "&reg=" + tac_reg + "&cs=" + m_header;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cmd);
                // A proxy from MainContent.m_proxy is used when one is set; otherwise the
                // request's default proxy setting stays in place.
                HttpWebRequest httpReq = WebRequest.Create(url) as HttpWebRequest;
                if (MainContent.m_proxy != null)
                {
                    httpReq.Proxy = MainContent.m_proxy;
                }
                // The POST disables keep-alive, and Expect100Continue is off, so the body is sent
                // at once instead of waiting for a 100-Continue reply. ContentLength must equal
                // the UTF-8 byte count written below.
                httpReq.Method = "POST";
                httpReq.KeepAlive = false;
                httpReq.ServicePoint.Expect100Continue = false;
                httpReq.ContentType = "application/x-www-form-urlencoded";

                httpReq.ContentLength = bytes.Length;
                using (Stream reqStream = httpReq.GetRequestStream())
                {
                    reqStream.Write(bytes, 0, bytes.Length);
                }

                HttpWebResponse response = null;
                // GetResponse throws WebException for error status codes and network failures. The
                // catch logs it and shows the exception message in a dialog.
                response = httpReq.GetResponse() as HttpWebResponse;
                using (Stream st = response.GetResponseStream())
                {
                    if (st == null)
                    {
                        st.Close();
                        return;
                    }
                    // The reply is read as UTF-8, logged with the region and normalized number,
                    // and parsed as JSON. Anything that is not a JSON object, or has no "code"
                    // member, is dropped without a message.
                    System.Text.Encoding gb = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader sr = new StreamReader(st, gb);
                    string both = sr.ReadToEnd();
                    sr.Close();
                    st.Close();

                    if (both != null)
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "section=" + cc + " mobile=" + m2 + " return=" + both);
                        JObject jsonObj = JsonConvert.DeserializeObject(both) as JObject;
                        if (jsonObj != null)
                        {
                            if (jsonObj["code"] != null)
                            {
                                // Code 0 uses the register-success text. Any other code looks up
                                // TCoreLoginRegisterResult.k followed by the number (code 3 reads
                                // TCoreLoginRegisterResult.k3), and no dialog appears when that
                                // lookup yields an empty string.
                                int code = (int)jsonObj["code"];
                                string code_desc = "";
                                if (code == 0)
                                    code_desc = Func.GetResource("TCoreLogin.Msg.k001", "Register success").ToString();
                                else
                                    code_desc = Func.GetResource("TCoreLoginRegisterResult.k" + code, "").ToString();
                                if (code_desc != "")
                                {
                                    DialogWindow dw = new DialogWindow(34, true);
                                    dw.text3.Text = code_desc;
                                    dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    dw.Owner = this;
                                    dw.ShowDialog();
                                }

                                string login = "";
                                if (jsonObj["login"] != null)
                                    login = jsonObj["login"].ToString();

                                // Login after registration needs both code 0 and a non-empty
                                // "login" member. The stored member ID and both saved password
                                // forms are cleared first, so an older saved password cannot take
                                // part. Mobile login type is chosen and the login page restored.
                                if (code == 0 && login != "")
                                {
                                    Func.SetAppCommonProperty("MemberID", "");
                                    Func.SetAppCommonProperty("MemberPwd", "");
                                    Func.SetAppCommonProperty("MemberPwd2", "");
                                    Common.pwd_save_ice = "";
                                    Common.pwd_save_md5 = "";

                                    Common.loginType = 1;
                                    // text_backToLogin_MouseLeftButtonUp blanks Id, so the typed
                                    // number is put back afterwards. The new password is copied
                                    // into text_pwd before Common.DoLogin runs, and every password
                                    // field and the captcha are cleared once it returns.
                                    text_backToLogin_MouseLeftButtonUp(null, null);
                                    Common.loginData.Id = _m;
                                    text_pwd.Password = text_newPwd.Password;
                                    Common.DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, captcha, text_pwd2, text_pwd3, 0);
                                    text_pwd.Password = "";
                                    text_newPwd.Password = "";
                                    if (captcha != null)
                                        captcha.Reset();
                                    text_captcha.Text = "";
                                    text_pwd2.Password = "";
                                    text_pwd3.Password = "";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                DialogWindow dw = new DialogWindow(34, true);
                dw.text3.Text = ex.Message;
                dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dw.Owner = this;
                dw.ShowDialog();
            }
            btn_register.IsEnabled = true;
        }

        /// <summary>
        /// Asks for a security code to reset a password. It needs a non-empty mobile number that
        /// still parses as a decimal after one leading zero, dashes and spaces are removed. The
        /// form carries only cc and m, without the checksum that btn_getSecurityCode_Click adds,
        /// and goes to SecurityCodeForResetPasswordUrl. The reply's code is shown through the
        /// register-result resources, with no separate success text.
        /// </summary>
        private void btn_getResetSecurityCode_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before the try and enabled again after the catch, so a request error still
            // restores the button.
            btn_getResetSecurityCode.IsEnabled = false;
            try
            {
                if (Common.loginData.Id != "")
                {
                    string m = Common.loginData.Id;
                    if (m.StartsWith("0"))
                        m = m.Substring(1);
                    string m2 = m.Replace("-", "").Replace(" ", "");
                    decimal m_result;
                    string both = "";
                    // decimal.TryParse is a numeric test under the current culture, not a
                    // digits-only test: "912345678" passes, "91a45" fails.
                    if (decimal.TryParse(m2, out m_result))
                    {
                        string cc = "";
                        switch (Common.list_mobile_section[Common.loginData.MobileSection])
                        {
                            case "+86":
                                cc = "CN";
                                break;
                            case "+852":
                                cc = "HK";
                                break;
                            case "+65":
                                cc = "SG";
                                break;
                            case "+886":
                                cc = "TW";
                                break;
                        }

                        string url = Func.GetAppGlobalPermanentData("SecurityCodeForResetPasswordUrl", "");
                        if (String.IsNullOrEmpty(url))
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_getResetSecurityCode_Click] SecurityCodeForResetPasswordUrl is empty");
                        }

                        // The body holds only the region and the normalized number, both
                        // unescaped.
                        string cmd = "cc=" + cc + "&m=" + m2;
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cmd);
                        HttpWebRequest httpReq = WebRequest.Create(url) as HttpWebRequest;
                        if (MainContent.m_proxy != null)
                        {
                            httpReq.Proxy = MainContent.m_proxy;
                        }
                        httpReq.Method = "POST";
                        httpReq.KeepAlive = false;
                        httpReq.ServicePoint.Expect100Continue = false;
                        httpReq.ContentType = "application/x-www-form-urlencoded";

                        httpReq.ContentLength = bytes.Length;
                        using (Stream reqStream = httpReq.GetRequestStream())
                        {
                            reqStream.Write(bytes, 0, bytes.Length);
                        }

                        HttpWebResponse response = null;
                        response = httpReq.GetResponse() as HttpWebResponse;
                        using (Stream st = response.GetResponseStream())
                        {
                            if (st == null)
                            {
                                st.Close();
                                return;
                            }
                            System.Text.Encoding gb = System.Text.Encoding.GetEncoding("utf-8");
                            StreamReader sr = new StreamReader(st, gb);
                            both = sr.ReadToEnd();
                            sr.Close();
                            st.Close();

                            if (both != null)
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_getResetSecurityCode_Click] section=" + cc + " mobile=" + m2 + " return=" + both);
                                JObject jsonObj = JsonConvert.DeserializeObject(both) as JObject;
                                if (jsonObj != null)
                                {
                                    if (jsonObj["code"] != null)
                                    {
                                        // Every code, 0 included, is looked up as
                                        // TCoreLoginRegisterResult.k plus the number, and a dialog
                                        // appears only when the text is not empty.
                                        int code = (int)jsonObj["code"];
                                        string code_desc = Func.GetResource("TCoreLoginRegisterResult.k" + code, "").ToString();
                                        if (code_desc != "")
                                        {
                                            DialogWindow dw = new DialogWindow(34, true);
                                            dw.text3.Text = code_desc;
                                            dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                            dw.Owner = this;
                                            dw.ShowDialog();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_getResetSecurityCode_Click] login id is empty");
                        DialogWindow dw = new DialogWindow(34, true);
                        dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dw.Owner = this;
                        dw.ShowDialog();
                    }
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_getResetSecurityCode_Click] login id is empty");
                    DialogWindow dw = new DialogWindow(34, true);
                    dw.text3.Text = Func.GetResource("TCoreLogin.k036", "Please enter mobile number").ToString();
                    dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dw.Owner = this;
                    dw.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            btn_getResetSecurityCode.IsEnabled = true;
        }

        /// <summary>
        /// Asks for a security code to register. It uses the same mobile-number checks and region
        /// mapping as the reset variant, but the form adds cs, a checksum, and goes to
        /// SecurityCodeUrl. An empty URL is logged and the handler returns without a request.
        /// </summary>
        private void btn_getSecurityCode_Click(object sender, RoutedEventArgs e)
        {
            btn_getSecurityCode.IsEnabled = false;
            try
            {
                if (Common.loginData.Id != "")
                {
                    string m = Common.loginData.Id;
                    if (m.StartsWith("0"))
                        m = m.Substring(1);
                    string m2 = m.Replace("-", "").Replace(" ", "");
                    decimal m_result;
                    string both = "";
                    if (decimal.TryParse(m2, out m_result))
                    {
                        string cc = "";
                        switch (Common.list_mobile_section[Common.loginData.MobileSection])
                        {
                            case "+86":
                                cc = "CN";
                                break;
                            case "+852":
                                cc = "HK";
                                break;
                            case "+65":
                                cc = "SG";
                                break;
                            case "+886":
                                cc = "TW";
                                break;
                        }
                        // The checksum is Common.CreateMD5Hash over the local yyyyMMdd date, the
                        // region code, the normalized number and Common.pass_code, concatenated in
                        // that order.
                        string m_header = Common.CreateMD5Hash(System.DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + cc + m2 + Common.pass_code);


                        string url = Func.GetAppGlobalPermanentData("SecurityCodeUrl", "");

                        if (string.IsNullOrEmpty(url))
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_getSecurityCode_Click] SecurityCodeUrl is empty");
                            return;
                        }

                        string cmd = "cc=" + cc + "&m=" + m2 + "&cs=" + m_header;
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cmd);
                        HttpWebRequest httpReq = WebRequest.Create(url) as HttpWebRequest;
                        if (MainContent.m_proxy != null)
                        {
                            httpReq.Proxy = MainContent.m_proxy;
                        }
                        httpReq.Method = "POST";
                        httpReq.KeepAlive = false;
                        httpReq.ServicePoint.Expect100Continue = false;
                        httpReq.ContentType = "application/x-www-form-urlencoded";

                        httpReq.ContentLength = bytes.Length;
                        using (Stream reqStream = httpReq.GetRequestStream())
                        {
                            reqStream.Write(bytes, 0, bytes.Length);
                        }

                        HttpWebResponse response = null;
                        response = httpReq.GetResponse() as HttpWebResponse;
                        using (Stream st = response.GetResponseStream())
                        {
                            if (st == null)
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_getSecurityCode_Click] GetResponseStream is null");
                                st.Close();
                                return;
                            }
                            System.Text.Encoding gb = System.Text.Encoding.GetEncoding("utf-8");
                            StreamReader sr = new StreamReader(st, gb);
                            both = sr.ReadToEnd();
                            sr.Close();
                            st.Close();
                            if (both != null)
                            {
                                // Handles the reply like the reset variant: a JSON object with
                                // "code" selects TCoreLoginRegisterResult.k plus the code, and
                                // only non-empty text produces a dialog.
                                Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_getSecurityCode_Click] section=" + cc + " mobile=" + m2 + " return=" + both);
                                JObject jsonObj = JsonConvert.DeserializeObject(both) as JObject;
                                if (jsonObj != null)
                                {
                                    if (jsonObj["code"] != null)
                                    {
                                        int code = (int)jsonObj["code"];
                                        string code_desc = Func.GetResource("TCoreLoginRegisterResult.k" + code, "").ToString();
                                        if (code_desc != "")
                                        {
                                            DialogWindow dw = new DialogWindow(34, true);
                                            dw.text3.Text = code_desc;
                                            dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                            dw.Owner = this;
                                            dw.ShowDialog();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_getSecurityCode_Click] login id is not number format");
                        DialogWindow dw = new DialogWindow(34, true);
                        dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dw.Owner = this;
                        dw.ShowDialog();
                    }
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_getSecurityCode_Click] login id is empty");
                    DialogWindow dw = new DialogWindow(34, true);
                    dw.text3.Text = Func.GetResource("TCoreLogin.k036", "Please enter mobile number").ToString();
                    dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dw.Owner = this;
                    dw.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            btn_getSecurityCode.IsEnabled = true;
        }

        /// <summary>
        /// Leaves the register or reset page and rebuilds the login page. It hides the page-only
        /// controls, clears the mobile number, passwords, captcha and error text, and sets the link
        /// row and the two checkboxes again. ChangeLoginType then runs with the current
        /// Common.loginType, so saved credentials are reloaded. The close button uses it on the
        /// register page, as do the BackToLoginPage message and a successful registration.
        /// </summary>
        private void text_backToLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grid_loginType.Visibility = System.Windows.Visibility.Visible;
                grid_loginType2.Visibility = System.Windows.Visibility.Collapsed;
                text_title_registerMember.Visibility = System.Windows.Visibility.Collapsed;
                text_title_resetPassword.Visibility = System.Windows.Visibility.Collapsed;
                combobox_section.Visibility = System.Windows.Visibility.Collapsed;
                // Id is cleared here so that ChangeLoginType below decides alone whether a saved
                // ID is restored for the current login type.
                Common.loginData.Id = "";
                watermark_id.Text = Func.GetResource("TCoreLogin.k026", "Mobile Number").ToString(); ;
                text_pwd.Visibility = System.Windows.Visibility.Visible;
                text_pwd.Password = "";
                if (captcha != null)
                    captcha.Reset();
                text_captcha.Text = "";
                text_pwd2.Password = "";
                text_pwd3.Password = "";
                grid_pwd.Visibility = System.Windows.Visibility.Visible;
                btn_getSecurityCode.Visibility = System.Windows.Visibility.Collapsed;
                btn_getResetSecurityCode.Visibility = System.Windows.Visibility.Collapsed;
                text_securityCode.Visibility = System.Windows.Visibility.Collapsed;
                Common.loginData.SecurityCodeWatermarkVisibility = Visibility.Collapsed;
                text_newPwd.Visibility = System.Windows.Visibility.Collapsed;
                img_keyboard1.Visibility = System.Windows.Visibility.Collapsed;
                Common.loginData.NewPwdWatermarkVisibility = Visibility.Collapsed;
                stackPanel_terms.Visibility = System.Windows.Visibility.Collapsed;
                btn_register.Visibility = System.Windows.Visibility.Collapsed;
                btn_resetPassword.Visibility = System.Windows.Visibility.Collapsed;
                line_links.Visibility = System.Windows.Visibility.Visible;
                if (Func.GetAppGlobalPermanentData("ShowRegisterButton", "0") == "1")
                    text_register.Visibility = System.Windows.Visibility.Visible;
                else
                {
                    text_register.Visibility = System.Windows.Visibility.Collapsed;
                    Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......4");
                }

                string forgetPwdUrl = Func.GetAppGlobalPermanentData("ForgetPwdUrl", "");
                string securityCodeForResetPassword = Func.GetAppGlobalPermanentData("SecurityCodeForResetPasswordUrl", "");
                Func.SystemLogger(Define.LogStatus.INFO, this, "ForgetPwdUrl=" + forgetPwdUrl);
                Func.SystemLogger(Define.LogStatus.INFO, this, "SecurityCodeForResetPasswordUrl=" + securityCodeForResetPassword);
                Func.SystemLogger(Define.LogStatus.INFO, this, "ThirdForgetPwdUrl=" + ThirdForgetPwdUrl);
                if ((forgetPwdUrl == "" && securityCodeForResetPassword == "" && ThirdForgetPwdUrl == ""))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "ForgetPwdUrl SecurityCodeForResetPasswordUrl ThirdForgetPwdUrl is empty --> hide text_forgetPwd");
                    text_forgetPwd.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                    text_forgetPwd.Visibility = System.Windows.Visibility.Visible;
                text_backToLogin.Visibility = System.Windows.Visibility.Collapsed;
                btn_login.Visibility = System.Windows.Visibility.Visible;
                // The captcha row is restored only when enabled; the register and reset pages
                // always collapse it.
                if (EnableCaptcha == "1")
                    grid_captcha.Visibility = System.Windows.Visibility.Visible;

                if (MainContent.TCSystemName == "")
                    MainContent.TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");

                // The same auto-login and remember-password rules as the constructor, except that
                // the stored flags are not wiped here and both boxes are enabled again when
                // auto-login is allowed.
                if (Common.oem_enable_auto_login == "0")
                {
                    checkbox_autoLogin.IsEnabled = false;
                    checkbox_autoLogin.Visibility = System.Windows.Visibility.Collapsed;

                    if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "0") == "0")
                    {
                        checkbox_rememberPwd.IsEnabled = false;
                        checkbox_rememberPwd.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        checkbox_rememberPwd.IsEnabled = true;
                        checkbox_rememberPwd.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    checkbox_autoLogin.IsEnabled = true;
                    checkbox_rememberPwd.IsEnabled = true;

                    if (EnableCaptcha != "1")
                        checkbox_autoLogin.Visibility = System.Windows.Visibility.Visible;
                    checkbox_rememberPwd.Visibility = System.Windows.Visibility.Visible;
                }

                Common.loginData.ErrMsg = "";

                // ChangeLoginType runs after the links are set, and can change them again and
                // refill the ID and password from stored properties.
                ChangeLoginType(Common.loginType);

                Common.LoginBO3 = Func.GetAppGlobalPermanentData("LoginBO3", "0");
                // Except under LoginBO3 "2", OEM and prefix-matching builds get their own layout
                // back: the login-type row is hidden, the broker row is shown unless LoginBO3 is
                // "1", and the edu selectors are hidden.
                if (Common.LoginBO3 != "2")
                {
                    if (Common.version_type == Common.VersionType.EvviViaOEM || (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName) && ShowLoginType == "0"))
                    {
                        grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                        if (Common.LoginBO3 == "1")
                            grid_group_connect.Visibility = System.Windows.Visibility.Collapsed;
                        else
                            grid_group_connect.Visibility = System.Windows.Visibility.Visible;
                        grid_group_connect2.Visibility = System.Windows.Visibility.Collapsed;

                        if (SessionType == "SIM" && MainContent.EnableEdu != "0")
                        {
                            grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                            Trace.WriteLine(".......2 logintype2 = visible");

                            // A SIM session with education enabled selects the edu tab again.
                            // combobox_sim is then set to -1 and back to 0, which raises
                            // SelectionChanged even when item 0 was already selected, so
                            // combobox_sim_SelectionChanged repeats its sim or replay switch.
                            ChangeLoginType2(1);

                            //reset combobox_sim
                            combobox_sim.SelectedIndex = -1;
                            combobox_sim.SelectedIndex = 0;
                        }
                    }
                }
                // Names with the longer prefix tested here keep the OEM/edu tab row whatever the
                // branches above decided.
                if (MainContent.TCSystemName.StartsWith("MCTraderTELBETOR"))
                    grid_loginType2.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the member terms window modally, owned by this window so it stays in front of it.
        /// </summary>
        private void text_terms_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MemberTermsWindow time = new MemberTermsWindow();
                time.Owner = this;
                time.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Leaves the QR-code panel opened by the image with Tag "1", and restores the settings
        /// grid, login-type row and link row.
        /// </summary>
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                grid_wechat.Visibility = System.Windows.Visibility.Collapsed;
                grid_links_wechat.Visibility = System.Windows.Visibility.Collapsed;

                grid_loginSetting.Visibility = System.Windows.Visibility.Visible;
                grid_loginType.Visibility = System.Windows.Visibility.Visible;
                grid_loginType2.Visibility = System.Windows.Visibility.Collapsed;
                line_links.Visibility = System.Windows.Visibility.Visible;
                grid_links.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the forget-password link. ThirdForgetPwdUrl is started as a process only in the
        /// OEM context (LoginMCPRO 0) and when the stored system name is not in
        /// Common.all_mc_system_name. Otherwise, if SecurityCodeForResetPasswordUrl or
        /// ResetPasswordUrl is empty, Common.ForgetPwd handles it. With both set, this window
        /// switches to its reset page.
        /// </summary>
        private void text_forgetPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool isThird = false;
                if (Common.LoginMCPRO == 0 && ThirdForgetPwdUrl != "")
                    isThird = true;
                string SystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                if (Common.all_mc_system_name.Contains(SystemName))
                    isThird = false;
                if (isThird)
                {
                    Process p = new Process();
                    ProcessStartInfo psi = new ProcessStartInfo(ThirdForgetPwdUrl);
                    p.StartInfo = psi;
                    // The URL is the process start file name, so whatever the system associates
                    // with it opens; no check is made here that it is well formed.
                    p.Start();
                }
                else
                {
                    string securityCodeForResetPassword = Func.GetAppGlobalPermanentData("SecurityCodeForResetPasswordUrl", "");
                    string resetPasswordUrl = Func.GetAppGlobalPermanentData("ResetPasswordUrl", "");

                    if (securityCodeForResetPassword == "" || resetPasswordUrl == "")
                    {
                        Common.ForgetPwd();
                    }
                    else
                    {
                        // The reset page mirrors the register page but shows
                        // btn_getResetSecurityCode and btn_resetPassword, has no terms panel, and
                        // also hides btn_back2 and the other-account panel.
                        grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                        grid_loginType2.Visibility = System.Windows.Visibility.Collapsed;
                        text_title_registerMember.Visibility = System.Windows.Visibility.Collapsed;
                        text_title_resetPassword.Visibility = System.Windows.Visibility.Visible;

                        // The dialing-code selector is shown here, but hidden again below in
                        // education mode or under LoginBO3 "1". In those cases index 0 is forced,
                        // so the handlers still read a valid section.
                        combobox_section.Visibility = System.Windows.Visibility.Visible;

                        Common.loginData.Id = "";
                        watermark_id.Text = Func.GetResource("TCoreLogin.k026", "Mobile Number").ToString(); ;
                        text_pwd.Visibility = System.Windows.Visibility.Collapsed;
                        text_pwd.Password = "";
                        if (captcha != null)
                            captcha.Reset();
                        text_captcha.Text = "";
                        text_pwd2.Password = "";
                        text_pwd3.Password = "";
                        grid_pwd.Visibility = System.Windows.Visibility.Collapsed;
                        btn_getSecurityCode.Visibility = System.Windows.Visibility.Collapsed;
                        btn_getResetSecurityCode.Visibility = System.Windows.Visibility.Visible;
                        text_securityCode.Visibility = System.Windows.Visibility.Visible;
                        Common.loginData.SecurityCodeWatermarkVisibility = Visibility.Visible;
                        text_newPwd.Visibility = System.Windows.Visibility.Visible;
                        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0") == "1")
                            img_keyboard1.Visibility = System.Windows.Visibility.Visible;
                        else
                            img_keyboard1.Visibility = System.Windows.Visibility.Collapsed;
                        Common.loginData.NewPwdWatermarkVisibility = Visibility.Visible;
                        stackPanel_terms.Visibility = System.Windows.Visibility.Collapsed;
                        btn_register.Visibility = System.Windows.Visibility.Collapsed;
                        btn_resetPassword.Visibility = System.Windows.Visibility.Visible;
                        line_links.Visibility = System.Windows.Visibility.Hidden;

                        text_register.Visibility = System.Windows.Visibility.Collapsed;
                        Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......5");
                        text_forgetPwd.Visibility = System.Windows.Visibility.Collapsed;
                        text_backToLogin.Visibility = System.Windows.Visibility.Visible;
                        btn_login.Visibility = System.Windows.Visibility.Collapsed;
                        grid_captcha.Visibility = System.Windows.Visibility.Collapsed;
                        checkbox_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                        checkbox_rememberPwd.Visibility = System.Windows.Visibility.Collapsed;

                        btn_back2.Visibility = System.Windows.Visibility.Collapsed;
                        stackPanel_otherAccount.Visibility = System.Windows.Visibility.Collapsed;

                        // Clearing the new password, security code and error text means the page
                        // always opens empty, even after an earlier attempt.
                        text_newPwd.Password = "";
                        Common.loginData.SecurityCode = "";
                        Common.loginData.ErrMsg = "";

                        if (MainContent.EnableEdu != "0")
                        {
                            combobox_section.Visibility = System.Windows.Visibility.Collapsed;
                            combobox_section.SelectedIndex = 0;
                            grid_group_connect2.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        Common.LoginBO3 = Func.GetAppGlobalPermanentData("LoginBO3", "0");
                        if (Common.LoginBO3 == "1")
                        {
                            combobox_section.Visibility = System.Windows.Visibility.Collapsed;
                            combobox_section.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the register link. Without SecurityCodeUrl, registration is left to
        /// Common.RegisterAccount. Otherwise the window becomes its register page: section
        /// selector, security-code field with btn_getSecurityCode, new-password field, terms panel
        /// and btn_register. The login controls and links are hidden, and text_backToLogin is the
        /// way back.
        /// </summary>
        private void text_register_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("SecurityCodeUrl", "") == "")
                {
                    Common.RegisterAccount();
                }
                else
                {
                    grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                    grid_loginType2.Visibility = System.Windows.Visibility.Collapsed;
                    text_title_registerMember.Visibility = System.Windows.Visibility.Visible;
                    text_title_resetPassword.Visibility = System.Windows.Visibility.Collapsed;

                    combobox_section.Visibility = System.Windows.Visibility.Visible;

                    Common.loginData.Id = "";
                    watermark_id.Text = Func.GetResource("TCoreLogin.k026", "Mobile Number").ToString(); ;
                    text_pwd.Visibility = System.Windows.Visibility.Collapsed;
                    text_pwd.Password = "";
                    if (captcha != null)
                        captcha.Reset();
                    text_captcha.Text = "";
                    text_pwd2.Password = "";
                    text_pwd3.Password = "";
                    grid_pwd.Visibility = System.Windows.Visibility.Collapsed;
                    btn_getSecurityCode.Visibility = System.Windows.Visibility.Visible;
                    btn_getResetSecurityCode.Visibility = System.Windows.Visibility.Collapsed;
                    text_securityCode.Visibility = System.Windows.Visibility.Visible;
                    Common.loginData.SecurityCodeWatermarkVisibility = Visibility.Visible;
                    text_newPwd.Visibility = System.Windows.Visibility.Visible;
                    if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0") == "1")
                        img_keyboard1.Visibility = System.Windows.Visibility.Visible;
                    else
                        img_keyboard1.Visibility = System.Windows.Visibility.Collapsed;
                    Common.loginData.NewPwdWatermarkVisibility = Visibility.Visible;
                    // The terms panel is shown only on the register page; the reset page collapses
                    // it.
                    stackPanel_terms.Visibility = System.Windows.Visibility.Visible;
                    btn_register.Visibility = System.Windows.Visibility.Visible;
                    btn_resetPassword.Visibility = System.Windows.Visibility.Collapsed;
                    line_links.Visibility = System.Windows.Visibility.Hidden;

                    text_register.Visibility = System.Windows.Visibility.Collapsed;
                    Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......6");
                    text_forgetPwd.Visibility = System.Windows.Visibility.Collapsed;
                    text_backToLogin.Visibility = System.Windows.Visibility.Visible;
                    btn_login.Visibility = System.Windows.Visibility.Collapsed;
                    grid_captcha.Visibility = System.Windows.Visibility.Collapsed;
                    checkbox_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    checkbox_rememberPwd.Visibility = System.Windows.Visibility.Collapsed;

                    text_newPwd.Password = "";
                    Common.loginData.SecurityCode = "";
                    Common.loginData.ErrMsg = "";

                    if (MainContent.EnableEdu != "0")
                    {
                        combobox_section.Visibility = System.Windows.Visibility.Collapsed;
                        combobox_section.SelectedIndex = 0;
                        grid_group_connect2.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    Common.LoginBO3 = Func.GetAppGlobalPermanentData("LoginBO3", "0");
                    if (Common.LoginBO3 == "1")
                    {
                        combobox_section.Visibility = System.Windows.Visibility.Collapsed;
                        combobox_section.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The member tab is type 0 for ChangeLoginType; the mobile tab below is type 1.
        /// </summary>
        private void border_member_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChangeLoginType(0);
        }

        private void border_mobile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChangeLoginType(1);
        }

        /// <summary>
        /// The edu tab is type 1 for ChangeLoginType2, and the OEM tab below is type 0; each runs
        /// ChangeLoginMCPRO with the matching context.
        /// </summary>
        private void border_edu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChangeLoginType2(1);
        }

        private void border_oem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChangeLoginType2(0);
        }

        /// <summary>
        /// Switches between member-ID login (type 0) and mobile-number login (any other value) and
        /// stores the choice in Common.loginType. It recomputes the register and forget links and
        /// the height of the link row. It then restores the saved member ID and password when the
        /// stored login type matches the new one. Typed passwords, the captcha and the error text
        /// are cleared first.
        /// </summary>
        private void ChangeLoginType(int type)
        {
            try
            {
                Common.loginData.ErrMsg = "";
                text_pwd.Password = "";
                if (captcha != null)
                    captcha.Reset();
                text_captcha.Text = "";
                text_pwd2.Password = "";
                text_pwd3.Password = "";
                if (type == 0)
                {
                    combobox_section.Visibility = System.Windows.Visibility.Collapsed;
                    watermark_id.Text = Func.GetResource("TCoreLogin.k020", "Member ID").ToString(); ;
                    // In the OEM context, a prefix-matching system labels the ID field as a trade
                    // account instead of a member ID.
                    if (Common.LoginMCPRO == 0)
                    {
                        if (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName) && ShowLoginType == "0")
                        {
                            watermark_id.Text = Func.GetResource("TCoreLogin.k041", "Trade Account").ToString();
                        }
                    }

                    text_mobile.Style = Func.GetResource("LoginTypeTextStyle_normal", null) as Style;
                    text_member.Style = Func.GetResource("LoginTypeTextStyle_selected", null) as Style;
                    border_mobile.Style = Func.GetResource("BorderStyle_normal", null) as Style;
                    border_member.Style = Func.GetResource("BorderStyle_selected", null) as Style;
                    // Common.loginType is set before the restore check below, which compares it
                    // with the stored LoginType.
                    Common.loginType = 0;

                    if (MainContent.EnableEdu != "0")
                    {
                        line_links.Visibility = System.Windows.Visibility.Hidden;
                        grid_links.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    if (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName) && ShowLoginType == "0")
                    {
                        text_register.Visibility = System.Windows.Visibility.Collapsed;
                        Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......7");
                        //有設定第三方忘記密碼時.都要顯示
                        if (ThirdForgetPwdUrl == "")
                        {
                            line_links.Visibility = System.Windows.Visibility.Hidden;
                            grid_links.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            line_links.Visibility = System.Windows.Visibility.Visible;
                            grid_links.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // In education mode, mobile login forces dialing section 0, hides the selector
                    // and decides the register link. SecurityCodeUrl is tested first, but
                    // ShowRegisterButton then overrides that result.
                    if (MainContent.EnableEdu != "0")
                    {
                        combobox_section.SelectedIndex = 0;
                        combobox_section.Visibility = System.Windows.Visibility.Collapsed;
                        line_links.Visibility = System.Windows.Visibility.Visible;
                        grid_links.Visibility = System.Windows.Visibility.Visible;

                        if (Func.GetAppGlobalPermanentData("SecurityCodeUrl", "") == "")
                        {
                            text_register.Visibility = System.Windows.Visibility.Collapsed;
                            Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......8");
                        }
                        else
                            text_register.Visibility = System.Windows.Visibility.Visible;

                        if (Func.GetAppGlobalPermanentData("ShowRegisterButton", "0") == "1")
                            text_register.Visibility = System.Windows.Visibility.Visible;
                        else
                        {
                            text_register.Visibility = System.Windows.Visibility.Collapsed;
                            Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......9");
                        }
                    }
                    else
                    {
                        // Outside education mode the selector is shown, except under LoginBO3 "1",
                        // where it is hidden and fixed to section 0.
                        Common.LoginBO3 = Func.GetAppGlobalPermanentData("LoginBO3", "0");
                        if (Common.LoginBO3 == "1")
                        {
                            combobox_section.Visibility = System.Windows.Visibility.Collapsed;
                            combobox_section.SelectedIndex = 0;
                        }
                        else
                            combobox_section.Visibility = System.Windows.Visibility.Visible;
                    }



                    watermark_id.Text = Func.GetResource("TCoreLogin.k019", "Mobile Number").ToString();
                    text_mobile.Style = Func.GetResource("LoginTypeTextStyle_selected", null) as Style;
                    text_member.Style = Func.GetResource("LoginTypeTextStyle_normal", null) as Style;
                    border_mobile.Style = Func.GetResource("BorderStyle_selected", null) as Style;
                    border_member.Style = Func.GetResource("BorderStyle_normal", null) as Style;
                    Common.loginType = 1;
                }

                string forgetPwdUrl = Func.GetAppGlobalPermanentData("ForgetPwdUrl", "");
                string securityCodeForResetPassword = Func.GetAppGlobalPermanentData("SecurityCodeForResetPasswordUrl", "");
                Func.SystemLogger(Define.LogStatus.INFO, this, "ForgetPwdUrl=" + forgetPwdUrl);
                Func.SystemLogger(Define.LogStatus.INFO, this, "SecurityCodeForResetPasswordUrl=" + securityCodeForResetPassword);
                Func.SystemLogger(Define.LogStatus.INFO, this, "ThirdForgetPwdUrl=" + ThirdForgetPwdUrl);
                if ((forgetPwdUrl == "" && securityCodeForResetPassword == "" && ThirdForgetPwdUrl == ""))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "ForgetPwdUrl SecurityCodeForResetPasswordUrl ThirdForgetPwdUrl is empty --> hide text_forgetPwd");
                    text_forgetPwd.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                    text_forgetPwd.Visibility = System.Windows.Visibility.Visible;

                // Production sessions always hide both links, overriding everything decided above.
                if (SessionType == "Production")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "Product --> hide text_forgetPwd");
                    text_forgetPwd.Visibility = System.Windows.Visibility.Collapsed;
                    text_register.Visibility = System.Windows.Visibility.Collapsed;
                    Func.SystemLogger(Define.LogStatus.INFO, this, "hide text_register.......10");
                }

                // With both links collapsed, the row in grid1 shrinks to zero height; otherwise it
                // is 40 pixels, as in the constructor.
                if (text_register.Visibility == System.Windows.Visibility.Collapsed
                    && text_forgetPwd.Visibility == System.Windows.Visibility.Collapsed)
                {
                    line_links.Visibility = System.Windows.Visibility.Hidden;
                    grid_links.Visibility = System.Windows.Visibility.Collapsed;
                    grid1.RowDefinitions[6].Height = new GridLength(0);
                }
                else
                {
                    line_links.Visibility = System.Windows.Visibility.Visible;
                    grid_links.Visibility = System.Windows.Visibility.Visible;
                    grid1.RowDefinitions[6].Height = new GridLength(40);
                }

                // Saved credentials come back only in the context they were stored in. For
                // prefix-matching systems both the stored LoginMCPRO and the stored LoginType must
                // equal the current values; for the others only LoginType is compared. int.Parse
                // throws on a non-integer stored value, which ends in the catch before focus is
                // set.
                if (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName) && ShowLoginType == "0")
                {
                    if (Func.GetAppCommonProperty("LoginMCPRO", "0").ToString() == Common.LoginMCPRO.ToString())
                    {
                        if (int.Parse(Func.GetAppCommonProperty("LoginType", "0").ToString()) == Common.loginType)
                        {
                            Common.loginData.Id = Func.GetAppCommonProperty("MemberID", "").ToString();

                            // MemberPwd holds the saved MD5 form and MemberPwd2 the saved encoded
                            // form; each goes into its Common field.
                            Common.pwd_save_md5 = Func.GetAppCommonProperty("MemberPwd", "").ToString();
                            Common.pwd_save_ice = Func.GetAppCommonProperty("MemberPwd2", "").ToString();
                            // MemberPwd2 has three cases. An "ice:" prefix is stripped, leaving
                            // the ready encoded list ("ice:12|34" becomes "12|34"). A value longer
                            // than 100 characters is decrypted with Common.RSADecrypt, re-encoded
                            // character by character with IceEncode, and saved back with the
                            // "ice:" prefix, so later loads take the first case. Anything else is
                            // discarded and the stored value cleared.
                            if (Common.pwd_save_ice != "")
                            {
                                if (Common.pwd_save_ice.StartsWith("ice:"))
                                {
                                    Common.pwd_save_ice = Common.pwd_save_ice.Replace("ice:", "");
                                }
                                else if (Common.pwd_save_ice.Length > 100)
                                {
                                    string pp = Common.RSADecrypt(Common.pwd_save_ice);
                                    Common.pwd_save_ice = "";
                                    foreach (char c in pp)
                                    {
                                        if (Common.pwd_save_ice.Length > 0)
                                            Common.pwd_save_ice += "|";
                                        Common.pwd_save_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));
                                    }
                                    Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_save_ice);
                                }
                                else
                                {
                                    Common.pwd_save_ice = "";
                                    Func.SetAppCommonProperty("MemberPwd2", "");
                                }
                            }

                            // Only when both saved forms exist does the password box get ten "x"
                            // characters, so it looks filled. The saved values themselves stay in
                            // Common.pwd_save_md5 and pwd_save_ice, which typing and the pop-up
                            // keyboard clear.
                            if (Common.pwd_save_ice.Length > 0 && Common.pwd_save_md5.Length > 0)
                            {
                                text_pwd.Password = "xxxxxxxxxx";
                            }
                            else
                                Common.pwd_save_ice = "";
                        }
                        else
                        {
                            // On a context mismatch the ID and the saved encoded password are
                            // dropped, so a credential stored for another context is not shown.
                            Common.loginData.Id = "";

                            //remove memberPwd
                            Common.pwd_save_ice = "";

                            text_pwd.Password = "";
                            if (captcha != null)
                                captcha.Reset();
                            text_captcha.Text = "";
                            text_pwd2.Password = "";
                            text_pwd3.Password = "";
                        }
                    }
                    else
                    {
                        Common.loginData.Id = "";

                        //remove memberPwd
                        Common.pwd_save_ice = "";

                        text_pwd.Password = "";
                        if (captcha != null)
                            captcha.Reset();
                        text_captcha.Text = "";
                        text_pwd2.Password = "";
                        text_pwd3.Password = "";
                    }
                }
                else
                {
                    // Outside the prefix condition only the stored LoginType is compared, so a
                    // credential saved in any context is restored whenever the login type matches.
                    if (int.Parse(Func.GetAppCommonProperty("LoginType", "0").ToString()) == Common.loginType)
                    {
                        Common.loginData.Id = Func.GetAppCommonProperty("MemberID", "").ToString();

                        Common.pwd_save_md5 = Func.GetAppCommonProperty("MemberPwd", "").ToString();
                        Common.pwd_save_ice = Func.GetAppCommonProperty("MemberPwd2", "").ToString();
                        if (Common.pwd_save_ice != "")
                        {
                            if (Common.pwd_save_ice.StartsWith("ice:"))
                            {
                                Common.pwd_save_ice = Common.pwd_save_ice.Replace("ice:", "");
                            }
                            else if (Common.pwd_save_ice.Length > 100)
                            {
                                string pp = Common.RSADecrypt(Common.pwd_save_ice);
                                Common.pwd_save_ice = "";
                                foreach (char c in pp)
                                {
                                    if (Common.pwd_save_ice.Length > 0)
                                        Common.pwd_save_ice += "|";
                                    Common.pwd_save_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));
                                }
                                Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_save_ice);
                            }
                            else
                            {
                                Common.pwd_save_ice = "";
                                Func.SetAppCommonProperty("MemberPwd2", "");
                            }
                        }

                        if (Common.pwd_save_ice.Length > 0 && Common.pwd_save_md5.Length > 0)
                        {
                            text_pwd.Password = "xxxxxxxxxx";
                        }
                        else
                            Common.pwd_save_md5 = "";
                    }
                    else
                    {
                        Common.loginData.Id = "";

                        //remove memberPwd
                        Common.pwd_save_md5 = "";
                        Common.pwd_save_ice = "";

                        text_pwd.Password = "";
                        if (captcha != null)
                            captcha.Reset();
                        text_captcha.Text = "";
                        text_pwd2.Password = "";
                        text_pwd3.Password = "";
                    }
                }

                // Focus lands on the first field still to fill: the ID box when no ID was
                // restored, otherwise the password box.
                if (Common.loginData.Id == "")
                    text_id.Focus();
                else
                    text_pwd.Focus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches the OEM/edu tab row. Type 0 selects the OEM tab, hides the edu selectors, runs
        /// ChangeLoginMCPRO(0), picks the ID watermark by LoginBO3 and sets Common.SimType to -1.
        /// Any other value selects the edu tab, shows grid_group_connect2 and runs
        /// ChangeLoginMCPRO(2). Both paths rewrite the [OEM] token in the terms title.
        /// </summary>
        private void ChangeLoginType2(int type)
        {
            try
            {
                Common.loginData.ErrMsg = "";
                text_pwd.Password = "";
                if (captcha != null)
                    captcha.Reset();
                text_captcha.Text = "";
                text_pwd2.Password = "";
                text_pwd3.Password = "";
                if (type == 0)
                {
                    grid_group_connect2.Visibility = System.Windows.Visibility.Collapsed;
                    text_oem.Style = Func.GetResource("LoginTypeTextStyle_selected", null) as Style;
                    text_edu.Style = Func.GetResource("LoginTypeTextStyle_normal", null) as Style;
                    border_oem.Style = Func.GetResource("BorderStyle_selected", null) as Style;
                    border_edu.Style = Func.GetResource("BorderStyle_normal", null) as Style;

                    ChangeLoginMCPRO(0);

                    Common.LoginBO3 = Func.GetAppGlobalPermanentData("LoginBO3", "0");
                    if (Common.LoginBO3 == "1")
                        watermark_id.Text = Func.GetResource("TCoreLogin.k050", "Your Mobile Number").ToString();
                    else
                        watermark_id.Text = Func.GetResource("TCoreLogin.k045", "Trade Account").ToString();
                    // SimType -1 marks that neither sim nor replay is chosen;
                    // combobox_sim_SelectionChanged sets 0 or 1 only while the edu selectors are
                    // visible.
                    Common.SimType = -1;
                    string str = Func.GetResource("App.Name").ToString().Replace("咏春", "").Trim();
                    text_terms_title.Text = Func.GetResource("TCoreLogin.k0301", "").ToString().Replace("[OEM]", str);
                }
                else
                {
                    grid_group_connect2.Visibility = System.Windows.Visibility.Visible;
                    text_oem.Style = Func.GetResource("LoginTypeTextStyle_normal", null) as Style;
                    text_edu.Style = Func.GetResource("LoginTypeTextStyle_selected", null) as Style;
                    border_oem.Style = Func.GetResource("BorderStyle_normal", null) as Style;
                    border_edu.Style = Func.GetResource("BorderStyle_selected", null) as Style;
                    ChangeLoginMCPRO(2);

                    if (TCSystemName.StartsWith("MCTrader"))
                    {
                        text_terms_title.Text = Func.GetResource("TCoreLogin.k0301", "").ToString().Replace("[OEM]", "BraraVex");
                    }
                    else
                    {
                        string str = Func.GetResource("App.Name").ToString().Replace("咏春", "").Trim();
                        text_terms_title.Text = Func.GetResource("TCoreLogin.k0301", "").ToString().Replace("[OEM]", str);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void text_pwd_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void text_id_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void text_id_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            text_id.SelectAll();
        }

        private void text_pwd_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            text_pwd.SelectAll();
        }

        private void border_title_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches among the three contexts stored in Common.LoginMCPRO: 0 for OEM, 1 for the
        /// broker login with its own login-type row, and 2 for the edu sim login. LoginBO3 "1"
        /// ignores the argument and forces mobile login in context 0, and LoginBO3 "2" only clears
        /// the error text. Types 0 and 2 also rebuild the window title, and any value other than 0
        /// and 2 is handled as context 1.
        /// </summary>
        private void ChangeLoginMCPRO(int type)
        {
            try
            {
                Common.loginData.ErrMsg = "";
                Common.LoginBO3 = Func.GetAppGlobalPermanentData("LoginBO3", "0");

                if (Common.LoginBO3 == "1")
                {
                    Common.loginData.ErrMsg = "";
                    ChangeLoginType(1);

                    grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                    grid_loginType2.Visibility = System.Windows.Visibility.Collapsed;
                    grid_group_connect.Visibility = System.Windows.Visibility.Collapsed;
                    btn_back2.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanel_otherAccount.Visibility = System.Windows.Visibility.Collapsed;
                    // Under LoginBO3 "1" the context is always 0 and the standard logo is used,
                    // whatever type was requested.
                    Common.LoginMCPRO = 0;
                    if (MainContent.AppExtendedResources == "Dark")
                        image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/login_window_logo_white.png", ImageFormat.Png, true);
                    else
                        image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/login_window_logo.png", ImageFormat.Png, true);
                }
                else if (Common.LoginBO3 == "2")
                {

                }
                else
                {
                    if (type == 0)
                    {
                        if (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName) && ShowLoginType == "0")
                        {
                            Common.loginData.ErrMsg = "";
                            // ChangeLoginType(0) runs first, so the layout starts from member
                            // login. After LoginMCPRO is set to 0, it runs again with the current
                            // login type if the stored LoginMCPRO is "0", which reloads the
                            // credentials saved in that context.
                            ChangeLoginType(0);
                            grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                            if (SessionType == "SIM" && MainContent.EnableEdu != "0")
                            {
                                grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                                Trace.WriteLine(".......5 logintype2 = visible");
                            }
                            grid_group_connect.Visibility = System.Windows.Visibility.Visible;
                            grid_group_connect2.Visibility = System.Windows.Visibility.Collapsed;
                            btn_back2.Visibility = System.Windows.Visibility.Collapsed;
                            if (ThirdForgetPwdUrl == "") //有設定第三方忘記密碼時.都要顯示
                            {
                                line_links.Visibility = System.Windows.Visibility.Hidden;
                                grid_links.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            Common.LoginMCPRO = 0;

                            if (Func.GetAppCommonProperty("LoginMCPRO", "0").ToString() == "0")
                                ChangeLoginType(Common.loginType);
                            else
                                ChangeLoginType(0);

                            if (MainContent.AppExtendedResources == "Dark")
                                image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/login_window_logo_white.png", ImageFormat.Png, true);
                            else
                                image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/login_window_logo.png", ImageFormat.Png, true);

                            if (MainContent.TCSystemName.StartsWith("MCTraderTELBETOR"))
                                grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (Common.version_type == Common.VersionType.EvviViaOEM)
                        {
                            // EvviViaOEM builds reset to member login once, without the second
                            // ChangeLoginType call of the prefix branch. The SIM test below shows
                            // the edu row for EnableEdu "1" or "2".
                            Common.isCTP = true;
                            Common.loginData.ErrMsg = "";
                            ChangeLoginType(0);
                            grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                            if (SessionType == "SIM" && MainContent.EnableEdu != "0")
                            {
                                grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                                Trace.WriteLine(".......6 logintype2 = visible");
                            }
                            grid_group_connect.Visibility = System.Windows.Visibility.Visible;
                            grid_group_connect2.Visibility = System.Windows.Visibility.Collapsed;
                            btn_back2.Visibility = System.Windows.Visibility.Collapsed;
                            if (ThirdForgetPwdUrl == "") //有設定第三方忘記密碼時.都要顯示
                            {
                                line_links.Visibility = System.Windows.Visibility.Hidden;
                                grid_links.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            if (SessionType == "SIM")
                            {
                                if (MainContent.EnableEdu == "1")//Both
                                {
                                    grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                                    Trace.WriteLine(".......3 logintype2 = visible");
                                }
                                else if (MainContent.EnableEdu == "2")//BO 
                                {
                                    grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                                    Trace.WriteLine(".......3 logintype2 = visible");
                                }
                            }

                            Common.LoginMCPRO = 0;

                            if (MainContent.AppExtendedResources == "Dark")
                                image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/login_window_logo_white.png", ImageFormat.Png, true);
                            else
                                image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/login_window_logo.png", ImageFormat.Png, true);
                        }

                        // The title is App.LoginWindowTitle plus the culture's Postfix setting
                        // when that resource is set, otherwise the application main window's
                        // title. SIM sessions append the k042 suffix. The result also goes to
                        // text_window_title and Common.login_window_title. This runs for every
                        // type-0 call, including builds that match neither branch above.
                        string login_window_title = Func.GetResource("App.LoginWindowTitle", "").ToString();
                        if (login_window_title == "")
                            MainContent.loginWin.Title = Application.Current.MainWindow.Title;
                        else
                            MainContent.loginWin.Title = login_window_title + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                        if (Common.SessionType == "SIM")
                            MainContent.loginWin.Title += Func.GetResource("TCoreLogin.k042", "(SIM)").ToString();
                        text_window_title.Text = MainContent.loginWin.Title;
                        Common.login_window_title = MainContent.loginWin.Title;
                    }
                    else if (type == 2)
                    {
                        // Edu context: not CTP, broker row hidden, edu selectors shown, links
                        // hidden. The edu tab row is shown in SIM sessions and for names with the
                        // longer tested prefix.
                        Common.isCTP = false;
                        grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                        if (SessionType == "SIM")
                        {
                            grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                            Trace.WriteLine(".......4 logintype2 = visible");
                        }
                        if (MainContent.TCSystemName.StartsWith("MCTraderTELBETOR"))
                            grid_loginType2.Visibility = System.Windows.Visibility.Visible;
                        grid_group_connect.Visibility = System.Windows.Visibility.Collapsed;
                        grid_group_connect2.Visibility = System.Windows.Visibility.Visible;
                        line_links.Visibility = System.Windows.Visibility.Hidden;
                        grid_links.Visibility = System.Windows.Visibility.Collapsed;
                        Common.LoginMCPRO = 2;

                        //reset combobox_sim
                        combobox_sim.SelectedIndex = -1;
                        // grid_group_connect2 is already visible here, so moving combobox_sim to
                        // -1 and back to 0 makes combobox_sim_SelectionChanged act: it sets
                        // Common.SimType and switches to mobile login.
                        combobox_sim.SelectedIndex = 0;

                        if (MainContent.EnableEdu == "1")
                        {

                        }
                        else if (MainContent.EnableEdu == "2")
                        {
                            // With EnableEdu "2" the logo depends on the prefix and the
                            // system-name list; with EnableEdu "1" the current logo stays.
                            if (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName))
                            {
                                if (MainContent.AppExtendedResources == "Dark")
                                    image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/mctrader_login_window_logo_white.png", ImageFormat.Png, true);
                                else
                                    image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/mctrader_login_window_logo.png", ImageFormat.Png, true);
                            }
                            else
                            {
                                if (MainContent.AppExtendedResources == "Dark")
                                    image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/algo_login_window_logo_white.png", ImageFormat.Png, true);
                                else
                                    image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/algo_login_window_logo.png", ImageFormat.Png, true);
                            }
                        }
                        string login_window_title = Func.GetResource("App.LoginWindowTitle", "").ToString();
                        if (login_window_title == "")
                            MainContent.loginWin.Title = Application.Current.MainWindow.Title;
                        else
                            MainContent.loginWin.Title = login_window_title + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                        // The edu context appends the k048 suffix unconditionally, without the
                        // SIM-session test used for type 0.
                        MainContent.loginWin.Title += Func.GetResource("TCoreLogin.k048", "(SIM)").ToString();
                        text_window_title.Text = MainContent.loginWin.Title;
                        Common.login_window_title = MainContent.loginWin.Title;
                    }
                    else
                    {
                        // Broker context (1): login-type row and links shown, broker row hidden.
                        // ChangeLoginType restores the current login type only when the stored
                        // LoginMCPRO is "1", and otherwise starts from member login.
                        grid_loginType.Visibility = System.Windows.Visibility.Visible;
                        grid_loginType2.Visibility = System.Windows.Visibility.Collapsed;
                        grid_group_connect.Visibility = System.Windows.Visibility.Collapsed;
                        line_links.Visibility = System.Windows.Visibility.Visible;
                        grid_links.Visibility = System.Windows.Visibility.Visible;
                        Common.LoginMCPRO = 1;

                        if (Func.GetAppCommonProperty("LoginMCPRO", "0").ToString() == "1")
                            ChangeLoginType(Common.loginType);
                        else
                            ChangeLoginType(0);

                        // Prefix-matching names other than the one excluded get a broker logo,
                        // chosen by whether MainContent.AppRegions contains the tested region tag;
                        // every other name keeps the current logo.
                        if (TCSystemName.StartsWith("MCTrader") && TCSystemName != "MCTraderIntl")
                        {
                            if (MainContent.AppExtendedResources == "Dark")
                            {
                                if (MainContent.AppRegions.Contains("MCPRO"))
                                    image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/mcpro_login_window_logo_white.png", ImageFormat.Png, true);
                                else
                                    image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/mc_login_window_logo_white.png", ImageFormat.Png, true);
                            }
                            else
                            {
                                if (MainContent.AppRegions.Contains("MCPRO"))
                                    image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/mcpro_login_window_logo.png", ImageFormat.Png, true);
                                else
                                    image_title.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/mc_login_window_logo.png", ImageFormat.Png, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared click handler for the three image buttons, keyed on the image's Tag. "1" replaces
        /// the settings area with the QR-code panel, which btn_back_Click undoes. The other two
        /// recognised tags open context 1 and context 2 through ChangeLoginMCPRO. Any other tag
        /// does nothing.
        /// </summary>
        private void image_login_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string type = (sender as System.Windows.Controls.Image).Tag.ToString();
            if (type == "1")
            {
                grid_loginType.Visibility = System.Windows.Visibility.Collapsed;
                grid_loginType2.Visibility = System.Windows.Visibility.Collapsed;
                grid_loginSetting.Visibility = System.Windows.Visibility.Collapsed;
                line_links.Visibility = System.Windows.Visibility.Hidden;
                grid_links.Visibility = System.Windows.Visibility.Collapsed;

                grid_wechat.Visibility = System.Windows.Visibility.Visible;
                grid_links_wechat.Visibility = System.Windows.Visibility.Visible;
            }
            else if (type == "MCPRO")
            {
                ChangeLoginMCPRO(1);
            }
            else if (type == "EDU")
            {
                ChangeLoginMCPRO(2);
            }
        }

        private void btn_proxy_Click(object sender, RoutedEventArgs e)
        {
            Common.ShowProxySettingWindow();
        }

        /// <summary>
        /// Runs on every show and hide. The first hide in the process shows the tray balloon once.
        /// Each time the window becomes visible, the auto-login box follows the stored AutoLogin
        /// flag and the remember-password box follows RememberPwd.
        /// </summary>
        private void TCoreLoginWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (isFirstTimeHideWindow && this.Visibility != Visibility.Visible)
                {
                    isFirstTimeHideWindow = false;

                    MainContent.ShowNotifyIconBalloon();
                }


                if (this.Visibility == Visibility.Visible)
                {
                    if (Func.GetAppCommonProperty("AutoLogin", "").ToString() == "1")
                        checkbox_autoLogin.IsChecked = true;
                    else
                        checkbox_autoLogin.IsChecked = false;

                    // RememberPwd "0" clears every password field and Common.pwd_md5. Any other
                    // value reloads both saved forms, with the same three-case MemberPwd2 handling
                    // as ChangeLoginType, and shows the ten-character fill text when both exist.
                    // The ID is not reloaded here.
                    if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "0")
                    {
                        checkbox_rememberPwd.IsChecked = false;
                        text_pwd.Password = "";
                        if (captcha != null)
                            captcha.Reset();
                        text_captcha.Text = "";
                        text_pwd2.Password = "";
                        text_pwd3.Password = "";
                        Common.pwd_md5 = "";
                    }
                    else
                    {
                        checkbox_rememberPwd.IsChecked = true;
                        Common.pwd_save_md5 = Func.GetAppCommonProperty("MemberPwd", "").ToString();
                        Common.pwd_save_ice = Func.GetAppCommonProperty("MemberPwd2", "").ToString();
                        if (Common.pwd_save_ice != "")
                        {
                            if (Common.pwd_save_ice.StartsWith("ice:"))
                            {
                                Common.pwd_save_ice = Common.pwd_save_ice.Replace("ice:", "");
                            }
                            else if (Common.pwd_save_ice.Length > 100)
                            {
                                string pp = Common.RSADecrypt(Common.pwd_save_ice);
                                Common.pwd_save_ice = "";
                                foreach (char c in pp)
                                {
                                    if (Common.pwd_save_ice.Length > 0)
                                        Common.pwd_save_ice += "|";
                                    Common.pwd_save_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(c));
                                }
                                Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_save_ice);
                            }
                            else
                            {
                                Common.pwd_save_ice = "";
                                Func.SetAppCommonProperty("MemberPwd2", "");
                            }
                        }

                        if (Common.pwd_save_ice.Length > 0 && Common.pwd_save_md5.Length > 0)
                        {
                            text_pwd.Password = "xxxxxxxxxx";
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the session list for the selected broker group. The group key in the item's Tag
        /// indexes two parallel lists, session keys and display names, read at the same position;
        /// each pair becomes an item with the key in Tag. A group missing from either dictionary
        /// throws KeyNotFoundException, which is logged.
        /// </summary>
        private void combobox_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_connect.Items.Clear();
                System.Windows.Controls.ComboBoxItem item = combobox_group.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    string group = item.Tag.ToString();
                    int selected_index = -1;
                    var sessionKeys = ReadINI.BrokerList.dict_BrokerSessionKey[group];
                    var sessionNames = ReadINI.BrokerList.dict_BrokerSessionName[group];
                    for (int i = 0; i < sessionKeys.Count; i++)
                    {
                        string key = sessionKeys[i];
                        string val = sessionNames[i];
                        System.Windows.Controls.ComboBoxItem sessionItem = new System.Windows.Controls.ComboBoxItem();
                        sessionItem.Tag = key;
                        sessionItem.Content = val;
                        combobox_connect.Items.Add(sessionItem);
                        // Sessions are matched by display name, not by key, so a renamed session
                        // no longer matches the saved ConnectType2. With no match the first
                        // session is selected.
                        if (ConnectType2 == val)
                            selected_index = combobox_connect.Items.Count - 1;
                    }

                    if (selected_index < 0)
                    {
                        if (combobox_connect.Items.Count > 0)
                            combobox_connect.SelectedIndex = 0;
                    }
                    else
                        combobox_connect.SelectedIndex = selected_index;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the broker group list from ReadINI.BrokerList.dict_BrokerList in the dictionary's
        /// key order, selecting the saved ConnectType1 group or else the first. Setting
        /// SelectedIndex fires combobox_group_SelectionChanged, which fills the session list. The
        /// login controls then go to Common.LoginWindowLoaded, and the window activation is queued.
        /// </summary>
        private void TCoreLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                image_window_title_logo.Source = this.Icon;

                combobox_group.Items.Clear();
                // Removing the handler before adding it keeps one subscription even if Loaded
                // fires more than once.
                combobox_group.SelectionChanged -= new SelectionChangedEventHandler(combobox_group_SelectionChanged);
                combobox_group.SelectionChanged += new SelectionChangedEventHandler(combobox_group_SelectionChanged);
                ConnectType1 = Func.GetAppCommonProperty("ConnectType1", "").ToString();
                ConnectType2 = Func.GetAppCommonProperty("ConnectType2", "").ToString();
                int selected_index1 = -1;
                foreach (string key in ReadINI.BrokerList.dict_BrokerList.Keys)
                {
                    System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                    item.Tag = key;
                    item.Content = ReadINI.BrokerList.dict_BrokerList[key];
                    combobox_group.Items.Add(item);

                    if (key == ConnectType1)
                    {
                        selected_index1 = combobox_group.Items.Count - 1;
                        ConnectType1 = "";
                    }
                }

                if (selected_index1 == -1)
                {
                    if (combobox_group.Items.Count > 0)
                        combobox_group.SelectedIndex = 0;
                }
                else
                    combobox_group.SelectedIndex = selected_index1;

                combobox_sim.SelectionChanged += new SelectionChangedEventHandler(combobox_sim_SelectionChanged);
                // Common.LoginWindowLoaded receives every login control along with the captcha and
                // the optional password boxes, so it runs only after both broker lists are filled.
                Common.LoginWindowLoaded(checkbox_rememberPwd, checkbox_autoLogin, text_id, text_pwd, btn_proxy, combobox_server, combobox_group, combobox_connect, true, text_captcha, captcha, text_pwd2, text_pwd3);

                // Queued at ContextIdle, so it runs after layout and pending input are processed.
                // A minimized window is restored, and Topmost is switched on and off to bring the
                // window to the front without leaving it always on top. Focus goes to the ID box
                // when Id is empty, otherwise to the password.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        if (WindowState == System.Windows.WindowState.Minimized)
                            WindowState = System.Windows.WindowState.Normal;
                        Activate();
                        Topmost = true;
                        Topmost = false;
                        this.Focus();

                        if (Common.loginData.Id == "")
                            text_id.Focus();
                        else
                            text_pwd.Focus();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                // With no link row and no edu row the window may shrink to a minimum height of
                // 100.
                if (grid_links.Visibility != Visibility.Visible && grid_loginType2.Visibility != Visibility.Visible)
                    MinHeight = 100;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Acts only while the edu selectors are visible, so selection changes in other contexts
        /// are ignored. Tag "sim" sets Common.SimType to 0 and "replay" sets it to 1; both switch
        /// to mobile login, and any other tag changes nothing.
        /// </summary>
        private void combobox_sim_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (grid_group_connect2.Visibility != System.Windows.Visibility.Visible)
                    return;

                System.Windows.Controls.ComboBoxItem item = combobox_sim.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (item != null)
                {
                    if (item.Tag.ToString() == "sim")
                    {
                        Common.SimType = 0;
                        ChangeLoginType(1);
                    }
                    else if (item.Tag.ToString() == "replay")
                    {
                        Common.SimType = 1;
                        ChangeLoginType(1);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Every close request is cancelled here, including one made by Close();
        /// Common.LoginWindowClosing decides what happens instead.
        /// </summary>
        private void TCoreLoginWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Common.LoginWindowClosing();
        }

        /// <summary>
        /// Enter submits the login. Modifier keys and Tab are ignored. Any other key outside the
        /// function, navigation and lock keys listed below counts as editing and clears both saved
        /// password forms, so the ten-character fill text no longer stands for a saved password.
        /// Key.F1 to Key.F12 are consecutive enum values, so the range test covers all twelve; Next
        /// and Prior are Page Down and Page Up.
        /// </summary>
        private void text_pwd_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    btn_login_Click(null, null);
                }
                else if (e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl
                    && e.Key != Key.LeftShift && e.Key != Key.RightShift
                    && e.Key != Key.LeftAlt && e.Key != Key.RightAlt
                    && e.Key != Key.LWin && e.Key != Key.RWin
                    && e.Key != Key.Tab)
                {
                    // function, navigation and lock keys leave the saved password in place
                    if ((e.Key < Key.F1 || e.Key > Key.F12)
                        && e.Key != Key.Capital
                        && e.Key != Key.System
                        && e.Key != Key.Home
                        && e.Key != Key.Next
                        && e.Key != Key.Prior
                        && e.Key != Key.Insert
                        && e.Key != Key.NumLock
                        && e.Key != Key.Up
                        && e.Key != Key.Down
                        && e.Key != Key.Left
                        && e.Key != Key.Right
                        && e.Key != Key.Escape)
                    {
                        Common.pwd_save_md5 = "";
                        Common.pwd_save_ice = "";
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Enter in the ID box submits the login, as it does in the password and captcha boxes.
        /// </summary>
        private void text_id_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the server-list window through Common, which is given combobox_server to update.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            Common.ShowServerListWindow(combobox_server);
        }

        /// <summary>
        /// The new checked state and the remember-password box both go to Common.SetAutoLogin,
        /// which receives the two boxes together.
        /// </summary>
        private void checkbox_autoLogin_Click(object sender, RoutedEventArgs e)
        {
            if (checkbox_autoLogin.IsChecked == true)
                Common.SetAutoLogin(true, checkbox_rememberPwd);
            else
                Common.SetAutoLogin(false, checkbox_rememberPwd);
        }

        /// <summary>
        /// The click is logged with the new state, and the auto-login box goes to
        /// Common.SetRememberPwd along with it.
        /// </summary>
        private void checkbox_rememberPwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[checkBox_rememberPwd_Click] IsChecked=" + checkbox_rememberPwd.IsChecked);
                if (checkbox_rememberPwd.IsChecked == true)
                    Common.SetRememberPwd(true, checkbox_autoLogin);
                else
                    Common.SetRememberPwd(false, checkbox_autoLogin);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts a manual login. If the service-status resource has text, dialog type 90 appears
        /// first; a false result cancels the login, while a null result continues. An empty
        /// communication password, when that option is on, sets the bound error text and stops.
        /// </summary>
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            //[APPM.k99060]"Looks like your service has not started. Please restart it and try again."
            string tmp_serviceStatus = Func.GetResource("APPM.k99060", "").ToString();
            if (!string.IsNullOrEmpty(tmp_serviceStatus))
            {
                DialogWindow dw = new DialogWindow(90, true);
                dw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dw.Owner = this;
                dw.ShowDialog();
                if (dw.DialogResult != null && dw.DialogResult == false)
                    return;
            }

            if (Common.EnableCommunicationPassword == "1")
            {
                if (string.IsNullOrEmpty(text_pwd2.Password))
                {
                    Common.loginData.ErrMsg = Func.GetResource("TCoreLogin.k058", "Communication Password Error").ToString();
                    return;
                }
                else
                {
                    // Both optional passwords go to memberAPI.SetGeneralService before
                    // Common.DoLogin; the dynamic password is passed even when empty.
                    MainContent.memberAPI.SetGeneralService("CommunicationPassword", text_pwd2.Password);
                }
            }

            if (Common.EnableDynamicPassword == "1")
            {
                MainContent.memberAPI.SetGeneralService("DynamicPassword", text_pwd3.Password);
            }

            // Common.autoLogin is cleared so that this login counts as user-started before
            // Common.DoLogin runs with type 0.
            Common.autoLogin = false;
            Common.DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, captcha, text_pwd2, text_pwd3, 0);
        }

        /// <summary>
        /// Call by Connect2Canvas
        /// </summary>
        /// <param name="isCTP"></param>
        public void DoLogin(bool isCTP, int type, bool isForceLogin = false, bool onlyLoginDCore = false)
        {
            // Forwards this window's login controls to Common.DoLogin with the caller's type and
            // the force-login and DCore-only flags.
            Common.DoLogin(combobox_server, combobox_group, combobox_connect, text_id, text_pwd, captcha, text_pwd2, text_pwd3, type, isForceLogin, onlyLoginDCore);
        }

        /// <summary>
        /// The minimize image hides the window instead of minimizing it. That raises
        /// IsVisibleChanged and, on the first hide, the tray balloon.
        /// </summary>
        private void image_minimize_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.Hide();

                //change ico
                if (MainContent.m_notifyIcon != null)
                {
                    // When a tray icon exists, its timer is disposed and cleared, and the icon is
                    // replaced with the AppLogo_g icon file.
                    if (MainContent.self.sysTrayTimer != null)
                    {
                        MainContent.self.sysTrayTimer.Dispose();
                        MainContent.self.sysTrayTimer = null;
                    }
                    MainContent.m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogo_g.ico");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// On the register page the close image acts as back to login. The test looks at
        /// btn_register, so on the reset page it shuts the system down. Otherwise
        /// MainContent.self.CloseSystem runs; after an exception it runs again with the last
        /// argument true.
        /// </summary>
        private void image_close_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (btn_register.Visibility == Visibility.Visible)
                {
                    this.text_backToLogin_MouseLeftButtonUp(null, null);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "CloseSystem from image_close_MouseUp");
                    bool isAccpted = true;
                    MainContent.self.CloseSystem(isAccpted, true, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(Define.LogStatus.INFO, this, "CloseSystem from image_close_MouseUp");
                bool isAccpted = true;
                MainContent.self.CloseSystem(isAccpted, true, true);
            }
        }

        /// <summary>
        /// Dispatches framework messages by group name. ChangeLoginType and ChangeLoginMCPRO parse
        /// MsgData as Int32, so non-numeric data throws and is logged. ChangeLoginType2 takes
        /// effect only while the OEM/edu tab row is visible, and BackToLoginPage returns to the
        /// login page.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "ChangeLoginType")
                {
                    int type = Int32.Parse(MsgData.ToString());

                    ChangeLoginType(type);
                }
                else if (Group.ToString() == "ChangeLoginMCPRO")
                {
                    int type = Int32.Parse(MsgData.ToString());

                    ChangeLoginMCPRO(type);
                }
                else if (Group.ToString() == "ChangeLoginType2")
                {
                    if (grid_loginType2.Visibility == System.Windows.Visibility.Visible)
                    {
                        int type = Int32.Parse(MsgData.ToString());
                        ChangeLoginType2(type);
                    }
                }
                else if (Group.ToString() == "BackToLoginPage")
                {
                    text_backToLogin_MouseLeftButtonUp(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Renders url as a QR code with low error correction, 12-pixel modules and a two-module
        /// quiet zone, and shows it in image_qrcode. The bitmap adds 10 pixels left and right and
        /// 16 above and below: for a CodeWidth of 348 it is 368 by 380, with the code drawn at (10,
        /// 16).
        /// </summary>
        private void GetQRCode(string url)
        {
            QrCode code = new QrEncoder(ErrorCorrectionLevel.L).Encode(url);

            GraphicsRenderer gr = new GraphicsRenderer(new FixedModuleSize(12, QuietZoneModules.Two), System.Drawing.Brushes.Black, System.Drawing.Brushes.White);
            System.Drawing.Point point = new System.Drawing.Point(10, 16);

            DrawingSize dSize = gr.SizeCalculator.GetSize(code.Matrix.Width);
            int width = dSize.CodeWidth + 2 * point.X;
            int height = dSize.CodeWidth + 2 * point.Y;

            System.Drawing.Image bmp = new System.Drawing.Bitmap(width, height);

            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
            gr.Draw(g, code.Matrix, point);
            // The System.Drawing bitmap is turned into a WPF BitmapSource through loadBitmap,
            // because an Image control cannot show a GDI+ bitmap directly.
            image_qrcode.Source = loadBitmap((System.Drawing.Bitmap)bmp);
        }

        public static System.Windows.Media.Imaging.BitmapSource loadBitmap(System.Drawing.Bitmap source)
        {
            // GetHbitmap allocates a GDI bitmap handle that the caller owns; the finally block
            // frees it with DeleteObject even when the conversion throws.
            IntPtr ip = source.GetHbitmap();
            System.Windows.Media.Imaging.BitmapSource bs = null;
            try
            {
                bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty,
                   System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ip);
            }

            return bs;
        }

        /// <summary>
        /// Enter in the captcha box submits the login.
        /// </summary>
        private void Text_captcha_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates the pop-up keyboard for text_pwd on the first click, in dark mode when the dark
        /// theme is active, and subscribes Keyboard0_OnKeyClick once. Later clicks toggle it, and
        /// Reload runs before every opening.
        /// </summary>
        private void Img_keyboard0_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard0 == null)
                {
                    bool isDarkMode = false;
                    if (MainContent.AppExtendedResources == "Dark")
                        isDarkMode = true;
                    keyboard0 = new PopupKeyboard.Keyboard(text_pwd, isDarkMode);
                    keyboard0.OnKeyClick += new PopupKeyboard.Keyboard.KeyClickDelegate(Keyboard0_OnKeyClick);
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
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles keys from the main password keyboard: "return" submits the login, "clear"
        /// empties all three login password boxes, "back" removes the last character, and anything
        /// else is appended. Every edit except return clears both saved password forms, as typing
        /// does in text_pwd_KeyUp.
        /// </summary>
        private void Keyboard0_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {
                btn_login_Click(null, null);
            }
            else if (s == "clear")
            {
                text_pwd.Password = "";
                text_pwd2.Password = "";
                text_pwd3.Password = "";
                Common.pwd_save_md5 = "";
                Common.pwd_save_ice = "";
            }
            else if (s == "back")
            {
                if (text_pwd.Password.Length > 0)
                    text_pwd.Password = text_pwd.Password.Remove(text_pwd.Password.Length - 1);
                Common.pwd_save_md5 = "";
                Common.pwd_save_ice = "";
            }
            else
            {
                text_pwd.Password += s;
                Common.pwd_save_md5 = "";
                Common.pwd_save_ice = "";
            }
        }

        /// <summary>
        /// Same creation and toggling as the main keyboard, for the new-password box.
        /// </summary>
        private void Img_keyboard1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard1 == null)
                {
                    bool isDarkMode = false;
                    if (MainContent.AppExtendedResources == "Dark")
                        isDarkMode = true;
                    keyboard1 = new PopupKeyboard.Keyboard(text_newPwd, isDarkMode);
                    keyboard1.OnKeyClick += new PopupKeyboard.Keyboard.KeyClickDelegate(Keyboard1_OnKeyClick);
                }

                if (keyboard1.isOpen)
                {
                    keyboard1.CloseKeyboard();
                }
                else
                {
                    keyboard1.Reload();
                    keyboard1.OpenKeyboard();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The new-password keyboard ignores "return" and leaves the saved password forms
        /// untouched; it only edits text_newPwd.
        /// </summary>
        private void Keyboard1_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {

            }
            else if (s == "clear")
            {
                text_newPwd.Password = "";
            }
            else if (s == "back")
            {
                if (text_newPwd.Password.Length > 0)
                    text_newPwd.Password = text_newPwd.Password.Remove(text_newPwd.Password.Length - 1);
            }
            else
            {
                text_newPwd.Password += s;
            }
        }
    }
}
