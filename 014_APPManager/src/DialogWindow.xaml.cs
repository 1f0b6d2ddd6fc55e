/*
 * Builds a message dialog and reports the user's choice through DialogResult and a few public
 * flags. An integer kind passed to the constructor chooses the dialog's text, buttons, size and
 * timers. The constructor wires handlers, applies theme styles and places the window against the
 * main window, then fills localized text and hides unused controls for that kind. Loaded greys the
 * main window, re-lays the button grid and starts the login-progress timers. The button, Escape
 * and close handlers read the same kind to set DialogResult, close, kill a process or start system
 * actions, and a static list of live instances lets each inherit Topmost.
 */
using APPManager.SystemManager;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// DialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// Registry of dialogs of this class: the constructor adds each instance, and Closing and
        /// the finalizer remove it. Loaded scans the list so a new dialog becomes Topmost when any
        /// loaded, visible dialog in it already is.
        /// </summary>
        public static List<DialogWindow> list_all_dialogWindow = new List<DialogWindow>();
        /// <summary>
        /// Becomes the window's DataContext in the constructor. Kinds 31, 32, 33 and 35 write their
        /// message into its Text3 instead of assigning text3 directly.
        /// </summary>
        public DialogData dialogData = new DialogData();
        /// <summary>
        /// Set only by the ignore button, which kind 85 shows. Ignore and cancel both leave
        /// DialogResult false, so this flag is what tells the two apart after the dialog returns.
        /// </summary>
        public bool is_ignore = false;

        /// <summary>
        /// Dialog kind. It selects a branch in the constructor and in both button handlers. Values
        /// with no constructor branch keep only the common setup and reach the generic else
        /// branches of the handlers.
        /// </summary>
        public int m_type = 0;

        public string ExeFileName = "";
        public string appId = "";
        public string appName = "";
        public string appCate = "";
        public string statusCode = "";
        public string timeStamp = "";
        /// <summary>
        /// Copy of param1 for kind 2, where "1" is the only value treated as forced: the
        /// constructor then hides the cancel button.
        /// </summary>
        public string force_update = "0";
        public int count = 0;
        /// <summary>
        /// Filled from param1 only for kind 46. Every other kind leaves it empty.
        /// </summary>
        public string broker_acc = "";
        /// <summary>
        /// Simulated login progress for kind 25, created in Loaded. It stops itself once the bar
        /// reaches 80, and OnFrameworkMessageEx stops it as soon as a real progress message
        /// arrives.
        /// </summary>
        DispatcherTimer loginTimer = null;
        /// <summary>
        /// Kind 25 only: fires once after the configured delay to reveal the cancel-login button,
        /// then stops and clears itself.
        /// </summary>
        DispatcherTimer showCancelTimer = null;
        /// <summary>
        /// Created by the kind 25 cancel-login path. It polls every 5 seconds and retries the
        /// reconnect until the process check reports the process running.
        /// </summary>
        DispatcherTimer connectTCoreTimer = null;
        /// <summary>
        /// Kind 57 countdown that presses cancel by itself when the seconds run out; it exists only
        /// while the cancel button is visible.
        /// </summary>
        DispatcherTimer cancelUpdateTimer = null;
        /// <summary>
        /// Kind 78 countdown of 15 seconds that presses cancel by itself.
        /// </summary>
        DispatcherTimer cancelDisconnectAndConnectTImer = null;
        /// <summary>
        /// Set only when the close image, or Escape routed to it, dismisses the dialog. It lets
        /// callers tell that exit apart from the button paths, which leave it false.
        /// </summary>
        public bool cancel_exec = false;
        /// <summary>
        /// Static, so all dialogs share it: every Loaded sets it and every Closing clears it,
        /// whatever other dialogs are still open.
        /// </summary>
        public static bool isShowingWindow=false;

        /// <summary>
        /// showButton false hides the whole button grid. appName and param1 carry per-kind values
        /// such as an app title, a forced-update flag, an account, a limit or a resource-key
        /// suffix. setOwner false always centres the window on screen.
        /// </summary>
        public DialogWindow(int type, bool showButton = true, string appName = "", string param1 = "", bool setOwner = true)
        {
            InitializeComponent();
            m_type = type;
            // The instance is listed from the start of construction; it leaves the list only in
            // Closing or the finalizer.
            list_all_dialogWindow.Add(this);

            // The kind is logged here and again in the close-image handler, so a dialog's creation
            // can be matched to its dismissal in the log.
            Func.SystemLogger(Define.LogStatus.debug, this, "[DialogWindow] new dialog window m_type=" + m_type);

            // Assigned before the kind branches, so the values they store in dialogData are on the
            // window's data context from the first layout.
            DataContext = dialogData;

            // KeyDown and the kind 57 and kind 78 countdowns call these handlers directly with
            // null event args, so the handlers must not read their second parameter.
            image_close.MouseLeftButtonUp += image_close_MouseLeftButtonUp;
            btn_ok.Click += btn_ok_Click;
            btn_cancel.Click += btn_cancel_Click;
            btn_ignore.Click += Btn_ignore_Click;

            this.Loaded += DialogWindow_Loaded;
            this.Closing += DialogWindow_Closing;
            this.KeyDown += DialogWindow_KeyDown;

            if (!showButton)
            {
                // Hidden rather than collapsed, so the grid keeps its layout space. Only the kind
                // 25 reveal timer and kind 83 with param1 "1" make it visible again.
                grid_buttons.Visibility = Visibility.Hidden;
            }

            // Hidden by default. Kinds 4, 15, 21 and 25 show it and pick the light or the dark
            // GIF.
            image_loading.Visibility = Visibility.Hidden;

            // In the dark theme the outer border gets a 1-pixel edge, and the two handlers
            // attached here swap its brush as the window gains or loses activation.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Activated += DialogWindow_Activated;
                this.Deactivated += DialogWindow_Deactivated;
                border.BorderThickness = new Thickness(1d, 1d, 1d, 1d);
            }

            // The alternate title, text styles and close icon apply only when the theme is not
            // dark and the system name lacks the prefix tested here. A null name would make
            // StartsWith throw out of the constructor.
            string tc_sys_name = Func.GetAppGlobalPermanentData("TCSystemName");
            if (MainContent.AppExtendedResources != "Dark" && !tc_sys_name.StartsWith("TORTEZO"))
            {
                PART_Title.Style = Func.GetResource("DialogWindowGrid_2") as Style;
                text2.Style = Func.GetResource("DialogWindowText4_2") as Style;
                text3.Style = Func.GetResource("DialogWindowText1_2") as Style;
                text4.Style = Func.GetResource("DialogWindowText1_2") as Style;
                // The close icon is read as a PNG from the Images folder under the dictionaries A
                // path.
                image_close.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/cancel2.png", ImageFormat.Png);
            }

            // Centre on screen when no owner is wanted or the main window is minimized or hidden.
            // Otherwise centre on the main window. Any exception, such as a missing main window,
            // falls back to centring on screen.
            try
            {
                if (setOwner)
                {
                    if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                    {
                        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else if (Application.Current.MainWindow.Visibility == Visibility.Hidden) {
                        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        // The owner is taken only when the main window is loaded and the flag does
                        // not say it is never shown. When this test fails, the startup location is
                        // still set to CenterOwner, just without an owner.
                        if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            this.Owner = Application.Current.MainWindow;
                        }
                        this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                }
                else
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            catch (Exception)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Each branch below fills text from localized resources and hides the controls its
            // kind does not use. Anything a branch leaves alone keeps the visibility and content
            // it already had. Hidden controls still reserve their layout space.
            if (m_type == 1)
            {
                // Kind 1 puts its message in texts 3 to 5 and hides the title lines and
                // stackPanel. OK starts the system update, while cancel lowers the open-prompt
                // counter checked in btn_cancel_Click.
                text3.Text = Func.GetResource("APPM.k403", "").ToString();
                text4.Text = Func.GetResource("APPM.k404", "").ToString();
                text5.Text = Func.GetResource("APPM.k405", "").ToString();

                btn_ok.Content = Func.GetResource("APPM.k401", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k402", "").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text1_2.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 2)
            {
                // Kind 2 shows the app name in text1 and one of two messages in text2; param1
                // chooses the message.
                text1.Text = appName;

                force_update = param1;
                if (param1 == "1")
                {
                    text2.Text = Func.GetResource("APPM.k504", "").ToString();
                    // With cancel hidden, Loaded widens the OK column to fill the grid. Escape
                    // also stops cancelling, because it needs a visible cancel button and
                    // otherwise falls through to the close image.
                    btn_cancel.Visibility = Visibility.Hidden;
                }
                else
                {
                    text2.Text = Func.GetResource("APPM.k503", "").ToString();
                }
                btn_ok.Content = Func.GetResource("APPM.k501", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k502", "").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Style = (Style)Func.GetResource("BlueButtonSquare");

                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 3)
            {
                // Setting Width and Height here overrides the markup size before the window is
                // shown. Later kinds use the same pattern with their own sizes.
                this.Width = 330;
                this.Height = 190;

                // Resource texts mark line breaks with the two characters backslash and n. The
                // verbatim @"\n" pattern matches those two characters and swaps in a real newline.
                // Later branches repeat this replacement.
                text3.Text = Func.GetResource("APPM.k604", "").ToString().Replace(@"\n", Environment.NewLine);

                btn_ok.Content = Func.GetResource("APPM.k602", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k603", "").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text1_2.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Visible;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 4)
            {
                // Kind 4 shows the app name with a download-progress message and the loading
                // animation.
                text1.Text = appName;
                text2.Text = Func.GetResource("APPM.k914", "").ToString();

                image_loading.Visibility = Visibility.Visible;

                string AppDictionariesRPath = Prop.AppDictionariesRPath;
                if (MainContent.AppExtendedResources != "Dark")
                {
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + "Images/loading" + ".gif";
                }
                else
                {
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + "Images/loading2" + ".gif";
                }

                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                // The single visible button cancels the download. For kind 4, btn_ok_Click kills
                // the process named by this.Tag, closes the window and ungreys the main window.
                btn_ok.Content = Func.GetResource("APPM.k975", "Cancel").ToString();//取消下載
                btn_ok.Style = Func.GetResource("RedButtonSquare") as Style;
                btn_ok.Visibility = Visibility.Visible;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 5) // UI update
            {
                // Kind 5 is listed in both handlers: OK and cancel each set DialogResult and then
                // ungrey the main window.
                text3.Text = Func.GetResource("APPM.k904", "").ToString();
                text4.Text = Func.GetResource("APPM.k905", "").ToString();

                btn_ok.Content = Func.GetResource("APPM.k906", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k907", "").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 6) // system update
            {
                // Kind 6 shows text3 alone with no buttons. Escape can end it only through a
                // visible close image.
                text3.Text = Func.GetResource("APPM.k903", "").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;

                grid_buttons.Visibility = Visibility.Hidden;
            }
            else if (m_type == 8)
            {
                // Kinds 8 and 9 share OK behaviour with kind 1, which starts the system update.
                // Their cancel only sets DialogResult false and ungreys, without touching the
                // prompt counter.
                text3.Text = Func.GetResource("APPM.k406", "").ToString();
                text4.Text = Func.GetResource("APPM.k407", "").ToString();
                text5.Text = Func.GetResource("APPM.k408", "").ToString();

                btn_ok.Content = Func.GetResource("APPM.k401", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k952", "Cancel").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 9)
            {
                text3.Text = Func.GetResource("APPM.k409", "").ToString();
                text4.Text = Func.GetResource("APPM.k407", "").ToString();
                text5.Text = Func.GetResource("APPM.k408", "").ToString();

                btn_ok.Content = Func.GetResource("APPM.k401", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k402", "").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 10) //其他APP更新完成
            {
                // Kinds 10 and 11 show the app name and a result line with a single OK, which sets
                // DialogResult true and ungreys the main window.
                text1.Text = appName;
                text2.Text = Func.GetResource("APPM.k921", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k922", "").ToString();

                btn_cancel.Visibility = Visibility.Hidden;

                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 11) //其他APP更新失敗
            {
                text1.Text = appName;
                text2.Text = Func.GetResource("APPM.k911", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k922", "").ToString();

                btn_cancel.Visibility = Visibility.Hidden;

                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 12)//收到 signalR 推播,有新更新
            {
                // This overrides the placement chosen above, so kind 12 always opens centred on
                // screen even when it has an owner.
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                text1.Text = appName;
                text2.Text = Func.GetResource("APPM.k924", "update released.").ToString();
                btn_ok.Content = Func.GetResource("APPM.k925", "Update").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k926", "Cancel").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 13)//更新失敗，離線更新
            {
                // The wider side margins keep the longer message of kinds 13 and 56 away from the
                // window edges.
                text3.Margin = new Thickness(40, 0, 40, 0);
                text3.Text = Func.GetResource("APPM.k1003", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k1004", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k1005", "").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 14)//初始版密碼
            {
                // Kind 14 leaves text3's content as it is, so its message comes from outside this
                // constructor. OK sets DialogResult true through its explicit branch.
                btn_ok.Content = Func.GetResource("APPM.k965", "Resend").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k952", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
            }
            else if (m_type == 15)
            {
                // Kind 15 is a wait notice. With the button grid hidden, the button handlers
                // cannot end it, and Escape does so only through a visible close image.
                text3.Text = Func.GetResource("APPM.k710", "Sending data. Please wait.").ToString();

                image_loading.Visibility = Visibility.Visible;

                string AppDictionariesRPath = Prop.AppDictionariesRPath;
                if (MainContent.AppExtendedResources != "Dark")
                {
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + "Images/loading" + ".gif";
                }
                else
                {
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + "Images/loading2" + ".gif";
                }

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                grid_buttons.Visibility = Visibility.Hidden;
            }
            else if (m_type == 16)//關閉系統 - 有啟動單
            {
                // Kind 16 gets a larger fixed size for its longer message, and the narrow margins
                // below let the text use most of that width.
                this.Width = 400;
                this.Height = 220;

                text3.Text = Func.GetResource("APPM.k9311",
                    "There are [count] activated orders. Confirm to cancel all orders and close system?").
                    ToString().Replace(@"\n", Environment.NewLine);
                text3.Margin = new Thickness(10, 0, 10, 0);

                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k930", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
            }

            else if (m_type == 17)//關閉系統 
            {
                // This branch replaces the escaped newline with "\r\n" instead of
                // Environment.NewLine, which gives the same text on Windows.
                text3.Text = Func.GetResource("APPM.k932", "You are closing system. All APPs will be closed!! Press \"OK\" to close system, or \"Cancel\" to abort.").ToString().Replace(@"\n", "\r\n");
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k934", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text1_2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
            }
            else if (m_type == 18)//發現新版本
            {
                text3.Text = Func.GetResource("APPM.k935", "App update available. Update now?").ToString();
                btn_ok.Content = Func.GetResource("APPM.k937", "Update").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k938", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
            }
            else if (m_type == 19)//發現新版本
            {
                text3.Text = Func.GetResource("APPM.k936", "Pleast update to execute. Update or cancel?").ToString();
                btn_ok.Content = Func.GetResource("APPM.k937", "Update").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k938", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
            }
            else if (m_type == 20)//發現新版本
            {
                text3.Text = Func.GetResource("APPM.k939", "Pleast update to execute. Update or cancel?").ToString();
                // Kind 20 hides OK and relabels cancel as the acknowledgement. Loaded then gives
                // the cancel column the full width, and clicking it sets DialogResult false.
                btn_cancel.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                btn_ok.Visibility = Visibility.Hidden;
            }
            else if (m_type == 21)
            {
                // Kind 21 shows a launching message with the animation but keeps the button grid,
                // so its buttons keep whatever content they already had.
                text3.Text = Func.GetResource("APPM.k941", "Launching App...").ToString();

                image_loading.Visibility = Visibility.Visible;

                string AppDictionariesRPath = Prop.AppDictionariesRPath;
                if (MainContent.AppExtendedResources != "Dark")
                {
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + "Images/loading" + ".gif";
                }
                else
                {
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + "Images/loading2" + ".gif";
                }

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 22) //Layout 儲存
            {
                // Kinds 22, 24 and 26 follow the same single-cancel layout as kind 20. Kind 24
                // sets no message text of its own.
                text3.Text = Func.GetResource("APPM.k943", "Layout saved").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_ok.Visibility = Visibility.Hidden;
            }

            else if (m_type == 24)//強制終止APP
            {
                btn_cancel.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_ok.Visibility = Visibility.Hidden;
            }

            else if (m_type == 25) //顯示登入轉圈
            {
                // Subscribes this instance to the login-progress message group handled in
                // OnFrameworkMessageEx. The simulated timer started in Loaded runs only until the
                // first real message arrives.
                Func.RegisterMessage(this, "UpdateLoginProgress");

                text2.Text = Func.GetResource("APPM.k945", "Loging in, please wait...").ToString();


                // The progress bar appears only for kinds 25 and 83, both styled as the login
                // progress bar.
                progress.Visibility = Visibility.Visible;
                progress.Style = Func.GetResource("DialogWindow_LoginProgressBarStyle") as Style;

                image_loading.Visibility = Visibility.Visible;
                string AppDictionariesRPath = Prop.AppDictionariesRPath;
                if (MainContent.AppExtendedResources != "Dark")
                {
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + "Images/loading" + ".gif";
                }
                else
                {
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + "Images/loading2" + ".gif";
                }

                // The cancel-login button is prepared here but kept hidden. showCancelTimer in
                // Loaded reveals it after the configured delay, and its click path is the kind 25
                // branch of btn_ok_Click.
                btn_ok.Content = Func.GetResource("APPM.k974", "Cancel Login").ToString();
                btn_ok.Style = Func.GetResource("RedButtonSquare") as Style;
                btn_ok.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
                text1.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                // The banner appears only for the MC version type or MC permission, and only when
                // a URL is configured. An invalid URL makes new Uri throw after the browser is
                // already visible. That exception is logged and the height stays unchanged.
                if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                {
                    try
                    {
                        string url = Func.GetAppGlobalPermanentData("LogingBannerUrl");
                        if (url != "")
                        {
                            webBrowser.Visibility = Visibility.Visible;
                            webBrowser.Source = new Uri(url);
                            this.Height = 330;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace); ;
                    }
                }
            }
            else if (m_type == 26)//Beta版
            {
                text3.Text = Func.GetResource("SM.k231", "Beta version is for testing. Do not use to trade.").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_ok.Visibility = Visibility.Hidden;
            }
            else if (m_type == 27)//清除個人化資料確認視窗
            {
                text3.Text = Func.GetResource("APPM.k950", "Clear user data will clear apps storage datas. Clear of cancel?").ToString();
                text5.Text = Func.GetResource("APPM.k953", "( New settings will activate after next login. )").ToString();
                btn_ok.Content = Func.GetResource("APPM.k951", "Clear").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k952", "Cancel").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
            }
            else if (m_type == 28)//清除暫存資料確認視窗
            {
                text3.Text = Func.GetResource("APPM.k954", "Confirm to clear temporary data?").ToString();
                text5.Text = Func.GetResource("APPM.k953", "( Please open chart to recover history data )").ToString();
                btn_ok.Content = Func.GetResource("APPM.k951", "Clear").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k952", "Cancel").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
            }
            else if (m_type == 29)
            {
                text1.Text = appName;
                text2.Text = Func.GetResource("APPM.k957", "Install failed.").ToString();
                text3.Text = Func.GetResource("APPM.k958", "Please try again.").ToString();
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                btn_cancel.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

            }

            else if (m_type == 30)
            {
                text2.Text = Func.GetResource("APPM.k962", "Please install").ToString();
                text1_2.Text = appName;
                text1_2.Visibility = Visibility.Visible;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                btn_cancel.Visibility = Visibility.Hidden;
                text1.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

            }

            else if (m_type == 31)//正在關閉系統
            {
                // Kinds 31 and 32 write through dialogData rather than the control and hide all
                // buttons, so they are status notices ended by code outside these handlers.
                dialogData.Text3 = Func.GetResource("APPM.k963", "Closing system...").ToString();
                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                grid_buttons.Visibility = Visibility.Hidden;
            }

            else if (m_type == 32)//正在登出
            {
                dialogData.Text3 = Func.GetResource("APPM.k964", "Logout system...").ToString();

                // With an empty login id, the closing-system text replaces the logout text set
                // just above.
                if (MainContent.login_id == "")
                {
                    dialogData.Text3 = Func.GetResource("APPM.k963", "Closing system...").ToString();
                }

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                grid_buttons.Visibility = Visibility.Hidden;
            }
            else if (m_type == 33)//刪除交易群組確認
            {
                // The doubled ToString is harmless. Kinds 33 and 35 then force text3 visible,
                // since they show only that line with Delete and Cancel buttons, which end through
                // the generic handler branches.
                dialogData.Text3 = Func.GetResource("APPM.k966", "Confirm to delete the trade account group?").ToString().ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k967", "Delete").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k968", "Cancel").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text1_2.Visibility = Visibility.Hidden;

                text3.Visibility = Visibility.Visible;

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }


            else if (m_type == 34)//手機號碼不正確
            {
                // Kinds 34 and 36 are small notices with no buttons and a visible close image.
                // Escape therefore routes to the close handler, which sets cancel_exec.
                image_close.Visibility = Visibility.Visible;
                Height = 140;
                Width = 270;

                text3.Text = Func.GetResource("TCoreLogin.k035", "Mobile number format invalid").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                grid_buttons.Visibility = Visibility.Hidden;
            }

            else if (m_type == 35)//刪除交易帳號確認
            {
                dialogData.Text3 = Func.GetResource("APPM.k973", "Confirm to delete the trade account?").ToString().ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k967", "Delete").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k968", "Cancel").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text1_2.Visibility = Visibility.Hidden;

                text3.Visibility = Visibility.Visible;

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }

            else if (m_type == 36)
            {
                // Kind 36 sets no text, leaving text3 as it was before this constructor ran.
                image_close.Visibility = Visibility.Visible;
                Height = 140;
                Width = 270;

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                grid_buttons.Visibility = Visibility.Hidden;
            }

            else if (m_type == 37)
            {
                // Kind 37 shows a single OK button, which reaches the generic branch and sets
                // DialogResult true.
                text3.Text = Func.GetResource("APPM.k976", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 38) //選擇執行程式架構
            {
                text1.Text = appName;
                text2.Text = Func.GetResource("APPM.k977", "Please select version").ToString();
                // Kind 38 reuses the two buttons as the two choices: OK gives DialogResult true
                // and cancel gives false. Escape presses cancel, so it also picks the second
                // option.
                btn_ok.Content = Func.GetResource("APPM.k978", "32 bit").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k979", "64 bit").ToString();

                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 39) //INI檔讀取失敗
            {
                text3.Text = Func.GetResource("SM.k154", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 40) //外部連線訊息
            {
                // Kinds 40, 42, 43 and 49 are two-button confirmations. Neither handler names
                // them, so OK yields true and cancel false through the generic branches.
                text3.Text = Func.GetResource("APPM.k980", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k981", "Execute").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k968", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 41) //Scan完成
            {


                text3.Text = Func.GetResource("APPM.k982", "Scan complete").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 42) //Kill Process確認
            {
                text3.Text = Func.GetResource("APPM.k983", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k984", "Kill Process").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k985", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 43) //歷史委託畫面關閉確認
            {
                text3.Text = Func.GetResource("APPM.k986", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k987", "Close Now").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k988", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 44)
            {
                // A fixed 350 by 200 size is shared by several single-OK notices (44, 45, 46, 47,
                // 71, 73, 74, 76 and 82).
                Width = 350;
                Height = 200;

                text3.Text = Func.GetResource("APPM.k989", "").ToString();//Host連線回應格式有誤無法解讀
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 45) //該產品無外部顯示權限
            {
                Width = 350;
                Height = 200;

                text3.Text = Func.GetResource("APPM.k990", "").ToString();//該產品無外部顯示權限
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 46) //DataCenter天數不足
            {
                Width = 350;
                Height = 200;
                // Kind 46 keeps param1 in broker_acc so the caller can read it back after the
                // dialog returns.
                broker_acc = param1;

                text3.Text = Func.GetResource("APPM.k991", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 47) //DataCenter儲存空間不足
            {
                Width = 350;
                Height = 200;

                text3.Text = Func.GetResource("APPM.k992", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 48) //DataCenter連線異常
            {
                text3.Text = Func.GetResource("APPM.k996", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 49) //DataCenter查歷史成交價...
            {
                text3.Text = Func.GetResource("APPM.k994", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k995", "OK").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k988", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 50) //DataCenter產品月份範圍錯誤
            {
                text3.Text = Func.GetResource("APPM.k993", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 51) //DataCenter產品名稱不合法
            {
                text3.Text = Func.GetResource("APPM.k997", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 52) //DataCenter產品無可用次限月份
            {
                text3.Text = Func.GetResource("APPM.k998", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 53) //有新的執行程式版本...
            {
                // Kinds 53, 54 and 91 are single-OK notices ending through the generic OK branch,
                // which sets DialogResult true or closes the window.
                text1.Text = appName;
                text2.Text = Func.GetResource("APPM.k999", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k922", "").ToString();

                btn_cancel.Visibility = Visibility.Hidden;

                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 54) //正在進行更新程式程式...
            {
                text3.Text = Func.GetResource("APPM.k99002", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k922", "").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 55) //詢問是否要關閉SIM, 模擬，實單程式
            {
                // The message depends on SessionType: "Production" and "SIM" each get their own
                // text. Any other value leaves text3 unchanged while the buttons are still
                // relabelled.
                if (Common.SessionType == "Production")
                {
                    text3.Text = Func.GetResource("APPM.k99003", "SIM is running. Confirm to close SIM?").ToString()
                        .Replace(@"\n", Environment.NewLine);
                }
                else if (Common.SessionType == "SIM")
                {
                    text3.Text = Func.GetResource("APPM.k99004", "Production is running. Confirm to close Production?").ToString()
                        .Replace(@"\n", Environment.NewLine);
                }
                btn_ok.Content = Func.GetResource("APPM.k99005", "Close").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k99006", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 56) //強制使用者更新密碼
            {
                text3.Margin = new Thickness(40, 0, 40, 0);

                text3.Text = Func.GetResource("APPM.k99007", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k1004", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k1005", "").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 57) // 啟動前的系統更新現示
            {
                Trace.WriteLine("[DialogWindow] TCSystemName=" + MainContent.TCSystemName + " version_type=" + Common.version_type);

                // For the TW version the cancel button is hidden. This also suppresses the
                // countdown below, because that timer is created only while cancel is visible.
                if (Common.version_type == Common.VersionType.TW)
                {
                    btn_cancel.Visibility = Visibility.Hidden;
                }

                // Wait time in seconds: the configured value, 60 when it does not parse, and 3
                // when DebugMode.txt exists in the app root. TryParse leaves 0 on failure, so the
                // explicit reset to 60 matters.
                int sec = 60;
                if (!int.TryParse(Func.GetAppGlobalPermanentData("LoginUpdateWaitTime", "60"), out sec))
                {
                    sec = 60;
                }

                if (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                {
                    sec = 3;
                }

                text3.Margin = new Thickness(40, 0, 40, 0);
                // The countdown text substitutes [SECOND]. Without a cancel button, the plain text
                // with no seconds is used instead.
                if (btn_cancel.Visibility == Visibility.Visible)
                {
                    text3.Text = Func.GetResource("APPM.k99008.1", "").ToString()
                        .Replace("[SECOND]",sec.ToString());
                }
                else
                {
                    text3.Text = Func.GetResource("APPM.k99008", "").ToString();
                }
                btn_ok.Content = Func.GetResource("APPM.k99009", "").ToString(); /*現在更新*/
                btn_cancel.Content = Func.GetResource("APPM.k99010", "").ToString(); /*等等更新*/

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                if (btn_cancel.Visibility == Visibility.Visible)
                {
                    // Setting IsEnabled in the initializer starts the timer at once, inside the
                    // constructor, before the window is shown.
                    cancelUpdateTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(1),
                        IsEnabled = true,
                    };

                    // Each tick shows the remaining seconds and then decrements; once sec reaches
                    // 0 or below, the timer stops and presses cancel. With sec = 3 the ticks show
                    // 3, 2 and 1, and the fourth tick, about 4 s in, cancels. A configured value
                    // of 0 or less cancels on the first tick.
                    cancelUpdateTimer.Tick += (timerSender, timerArgs) =>
                    {
                        if (sec <= 0)
                        {
                            cancelUpdateTimer.Stop();
                            cancelUpdateTimer = null;
                            // The automatic cancel goes through the generic branch of
                            // btn_cancel_Click, which sets DialogResult false. On a dialog not
                            // shown modally that assignment throws and is swallowed there.
                            btn_cancel_Click(btn_cancel, null);
                        }
                        else
                        {
                            text3.Text = Func.GetResource("APPM.k99008.1", "").ToString()
                            .Replace("[SECOND]", (sec).ToString());
                            sec--;
                        }
                    };
                }                

                // Update notes are appended in the fixed order appm, tcore, pdata, files, each as
                // a bold title followed by its info. The title dictionary must hold every key
                // present here, or its indexer throws out of the constructor.
                if (MainContent.dict_system_update_info.Count > 0)
                {
                    line.Visibility = Visibility.Visible;
                    // val only marks whether a section has been written; it gains one character
                    // per section. Two line breaks therefore precede every section but the first.
                    // Example: with tcore and files present, tcore is written without breaks, val
                    // becomes "s", and files gets the two breaks.
                    string val = "";

                    if (MainContent.dict_system_update_info.ContainsKey("appm"))
                    {
                        paragraph_info.Inlines.Add(new Bold(new Run(MainContent.dict_system_update_title["appm"])));
                        paragraph_info.Inlines.Add(MainContent.dict_system_update_info["appm"]);
                        val += "s";
                    }
                    if (MainContent.dict_system_update_info.ContainsKey("tcore"))
                    {
                        if (val.Length > 0)
                        {
                            paragraph_info.Inlines.Add(new LineBreak());
                            paragraph_info.Inlines.Add(new LineBreak());
                        }
                        paragraph_info.Inlines.Add(new Bold(new Run(MainContent.dict_system_update_title["tcore"])));
                        paragraph_info.Inlines.Add(MainContent.dict_system_update_info["tcore"]);
                        val += "s";
                    }
                    if (MainContent.dict_system_update_info.ContainsKey("pdata"))
                    {
                        if (val.Length > 0)
                        {
                            paragraph_info.Inlines.Add(new LineBreak());
                            paragraph_info.Inlines.Add(new LineBreak());
                        }
                        paragraph_info.Inlines.Add(new Bold(new Run(MainContent.dict_system_update_title["pdata"])));
                        paragraph_info.Inlines.Add(MainContent.dict_system_update_info["pdata"]);
                        val += "s";
                    }
                    if (MainContent.dict_system_update_info.ContainsKey("files"))
                    {
                        if (val.Length > 0)
                        {
                            paragraph_info.Inlines.Add(new LineBreak());
                            paragraph_info.Inlines.Add(new LineBreak());
                        }
                        paragraph_info.Inlines.Add(new Bold(new Run(MainContent.dict_system_update_title["files"])));
                        paragraph_info.Inlines.Add(MainContent.dict_system_update_info["files"]);
                        val += "s";
                    }

                    // The rich text box is shown only when at least one of the four known keys
                    // matched. Other keys still make the divider line visible but add no text.
                    if (val.Length > 0)
                    {
                        richTextBox.Visibility = Visibility.Visible;
                    }
                    text3.Margin = new Thickness(40, 40, 40, 40);

                    // Height now follows the content so the notes are not clipped, while the width
                    // stays as set.
                    this.SizeToContent = SizeToContent.Height;
                    string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName");
                    // The dark theme and the prefixed system name get the grey divider and light
                    // text brushes parsed from hex here.
                    if (MainContent.AppExtendedResources == "Dark" ||
                        TCSystemName.StartsWith("TORTEZO"))
                    {
                        line.Stroke = new BrushConverter().ConvertFromString("#878787") as Brush;
                        paragraph_info.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                    }
                }

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;

                // In debug mode the update-now button cannot be pressed. The dialog then ends
                // through cancel or the shortened countdown, when those are shown.
                if (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                {
                    this.btn_ok.IsEnabled = false;
                }
            }
            else if (m_type == 58) // 無法啟動系統請聯絡開發人員
            {
                // Kinds 58 and 59 have no buttons and a visible close image. Escape or the icon
                // closes them and sets cancel_exec.
                text3.Text = Func.GetResource("APPM.k99011", "").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                grid_buttons.Visibility = Visibility.Hidden;
                image_close.Visibility = Visibility.Visible;
            }
            else if (m_type == 59) // 系統忙碌
            {
                text3.Text = Func.GetResource("APPM.k99012", "").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                grid_buttons.Visibility = Visibility.Hidden;
                image_close.Visibility = Visibility.Visible;
            }
            else if (m_type == 60) //啟動失敗, 通知開發人員
            {
                text1.Text = appName;
                text2.Text = Func.GetResource("APPM.k99013", "Launch failed.").ToString();
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                btn_cancel.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 61) //DataCenter 訂閱數量超過上限
            {
                // Kind 61 puts its message in text2 rather than text3 and hides text3.
                text2.Text = Func.GetResource("APPM.k99014", "To much trade account. Please contact us.").ToString().Replace(@"\n", "\r\n");
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                btn_cancel.Visibility = Visibility.Hidden;
                text1.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 62) //提示執行檔已永久停用
            {
                text2.Text = Func.GetResource("APPM.k99015", "").ToString().Replace(@"\n", "\r\n");
                text3.Text = Func.GetResource("APPM.k99016", "").ToString().Replace(@"\n", "\r\n");
                // Kind 62 labels the check box. checkBox_Click persists the do-not-alert property
                // only for this kind, on every click.
                checkBox.Content = Func.GetResource("APPM.k99019", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k99017", "To TickDownloader").ToString();
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                btn_cancel.Visibility = Visibility.Hidden;

                text1.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

                image_close.Visibility = Visibility.Visible;
            }
            else if (m_type == 63) //模擬交易的連結
            {
                text2.Text = Func.GetResource("APPM.k99020", "").ToString().Replace(@"\n", "\r\n");
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                btn_cancel.Visibility = Visibility.Hidden;

                text1.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 64) //提示要更改OS時間為Server時間
            {
                text3.Text = Func.GetResource("APPM.k99021", "Change system time to server time?").ToString().Replace(@"\n", Environment.NewLine);
                // Kind 64 shows the same check box, but checkBox_Click stores nothing for this
                // kind, so only IsChecked holds the choice.
                checkBox.Visibility = Visibility.Visible;
                checkBox.Content = Func.GetResource("APPM.k99019", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k99022", "Close").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k99023", "Cancel").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 65) //提示要更改密碼
            {
                // Both handlers name kind 65 explicitly. OK opens the password change through
                // page5 and cancel closes; both close directly rather than through DialogResult.
                text3.Text = Func.GetResource("APPM.k99024", "Please change your password.").ToString().Replace(@"\n", Environment.NewLine);
                checkBox.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k99025", "Reset Pwd").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k99026", "Cancel").ToString();
                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

            }
            else if (m_type == 66) //子帳號輸入密碼
            {
                Height = 200;
                text3.Text = Func.GetResource("APPM.k99027", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k99028", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k99029", "").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 67) //修改遠端密碼
            {
                // Kinds 67 and 69 keep both buttons. Neither handler names them, so OK yields true
                // and cancel false through the generic branches.
                text3.Text = Func.GetResource("APPM.k99030", "").ToString().Replace(@"\n", Environment.NewLine);

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k934", "Cancel").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 68) //子帳號密碼錯誤
            {
                // Kinds 68 and 70 show a single red OK button, which reaches the generic branch.
                text3.Text = Func.GetResource("APPM.k99031", "").ToString().Replace(@"\n", Environment.NewLine);

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 69) //遠端修改密碼失敗
            {
                text3.Text = Func.GetResource("APPM.k99032", "").ToString().Replace(@"\n", Environment.NewLine);

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k934", "Cancel").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 70) //子帳號密碼長度不足
            {
                text3.Text = Func.GetResource("APPM.k99033", "").ToString().Replace(@"\n", Environment.NewLine);

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 71) //報價系統確認3
            {
                Width = 350;
                Height = 200;

                text3.Text = Func.GetResource("APPM.k99034", "").ToString();//报价服务器连线中，请稍后。
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 72) //遠端詢問是否刪除先前下的單
            {
                text3.Text = Func.GetResource("APPM.k99035", "").ToString().Replace(@"\n", Environment.NewLine);
                // Kind 72 maps Continue to OK (true) and Delete to cancel (false), so the caller
                // reads delete from a false result, and Escape also gives false.
                btn_ok.Content = Func.GetResource("APPM.k99036", "Continue").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k99037", "Delete").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
            else if (m_type == 73) //出現落單確認窗
            {
                Width = 350;
                Height = 200;

                text3.Text = Func.GetResource("APPM.k99038", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 74) //遠端 該單已在執行
            {
                Width = 350;
                Height = 200;

                text3.Text = Func.GetResource("APPM.k99039", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 75) //意外關閉app提示分析師可以先不要更新
            {
                // [APP] is replaced with appName before the newline replacement.
                text3.Text = Func.GetResource("APPM.k99040", "").ToString().Replace("[APP]", appName).Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k906", "").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k907", "").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 76) //遠端 確認密碼成功
            {
                Width = 350;
                Height = 200;

                text3.Text = Func.GetResource("APPM.k99041", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 77) //密碼檢查失敗
            {
                text3.Text = Func.GetResource("APPM.k99042", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 78) //prompt重新連線 APPManager.k99043
            {
                // [ACCOUNT] is filled from param1. The countdown resource used by the timer below
                // repeats that substitution each second.
                text3.Text = Func.GetResource("APPM.k99043", "").ToString().Replace("[ACCOUNT]", param1).Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k99044", "Yes").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k99045", "No").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;

                // Kind 78 declines on its own after 15 seconds. Ticks show 15 down to 1 using the
                // countdown text, and the sixteenth tick stops the timer and presses cancel. Until
                // the first tick, one second in, the non-countdown text set above is shown.
                int sec = 15;
                cancelDisconnectAndConnectTImer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(1),
                    IsEnabled = true,
                };

                cancelDisconnectAndConnectTImer.Tick += (timerSender, timerArgs) =>
                {
                    if (sec <= 0)
                    {
                        cancelDisconnectAndConnectTImer.Stop();
                        cancelDisconnectAndConnectTImer = null;
                        btn_cancel_Click(btn_cancel, null);
                    }
                    else
                    {
                        text3.Text = Func.GetResource("APPM.k99043.1", "")
                            .ToString().Replace("[ACCOUNT]", param1)
                            .Replace("[SECOND]", sec.ToString());
                        sec--;
                    }
                };
            }
            else if (m_type == 79) //啟動失敗 TCore啟動未完成
            {
                // Kinds 79 and 82 keep OK and cancel, ending through the generic branches with
                // true and false.
                text3.Text = Func.GetResource("APPM.k99046", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k907", "Cancel").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 80) //啟動失敗 帳號驗證失敗
            {
                text3.Text = Func.GetResource("APPM.k99047", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 81) //啟動失敗 報價重新初始化完成
            {
                text3.Text = Func.GetResource("APPM.k99048", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();

                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 82) //啟動失敗 報價TCore停止
            {
                Width = 350;
                Height = 200;

                text3.Text = Func.GetResource("APPM.k99049", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Content = Func.GetResource("APPM.k940", "OK").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k907", "Cancel").ToString();

                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 83) //DB移轉轉圈圈
            {
                text2.Text = Func.GetResource("APPM.k99050", "").ToString().Replace(@"\n", Environment.NewLine);

                progress.Visibility = Visibility.Visible;
                progress.Style = Func.GetResource("DialogWindow_LoginProgressBarStyle") as Style;

                text1.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                grid_buttons.Visibility = Visibility.Hidden;
                btn_ok.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;

                // Kind 83 normally has no buttons. With param1 "1", OK relabelled as cancel is the
                // only button shown; clicking it sets the abort flag in Setting and closes the
                // window.
                if (param1 == "1")
                {
                    btn_ok.Content = Func.GetResource("APPM.k907", "Cancel").ToString();
                    btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                    grid_buttons.Visibility = Visibility.Visible;
                    btn_ok.Visibility = Visibility.Visible;
                }
            }
            else if (m_type == 84) //DataCenter訂閱數量超過限制
            {
                // [LIMIT] is filled from param1. Kinds 841, 842 and 843 do the same with variant
                // resource keys.
                text3.Text = Func.GetResource("APPM.k99051", "").ToString().Replace(@"\n", Environment.NewLine).Replace(@"[LIMIT]", param1);
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }

            else if (m_type == 841) //DataCenter訂閱數量超過限制
            {
                text3.Text = Func.GetResource("APPM.k99051.S", "").ToString().Replace(@"\n", Environment.NewLine).Replace(@"[LIMIT]", param1);
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 842) //DataCenter訂閱數量超過限制
            {
                text3.Text = Func.GetResource("APPM.k99051.F", "").ToString().Replace(@"\n", Environment.NewLine).Replace(@"[LIMIT]", param1);
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 843) //DataCenter訂閱數量超過限制
            {
                text3.Text = Func.GetResource("APPM.k99051.O", "").ToString().Replace(@"\n", Environment.NewLine).Replace(@"[LIMIT]", param1);
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 85) //交易所庫存歸零
            {
                Width = 380;
                text3.Text = Func.GetResource("APPM.k99052", "").ToString().Replace(@"\n", Environment.NewLine);
                // Kind 85 opens the third grid column so the ignore button sits beside OK and
                // cancel. OK yields true, cancel false, and ignore false with is_ignore set.
                grid_buttons.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                btn_ignore.Visibility = Visibility.Visible;
                btn_ignore.Content = Func.GetResource("APPM.k99055", "Cancel");
                btn_ok.Content = Func.GetResource("APPM.k99053", "Server -> Local");
                btn_cancel.Content = Func.GetResource("APPM.k99054", "Local -> Server");

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 86) //成功送出移倉
            {
                text3.Text = Func.GetResource("APPM.k99056", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 87) //快掃機制
            {
                text3.Text = Func.GetResource("APPM.k99057", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 88) //是MC使用者，沒有MC權限，點某兩個選單會詢問是否打開下次登入檢查
            {
                text3.Text = Func.GetResource("APPM.k99058", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 89) //是MC使用者，沒有MC權限，點某兩個選單會提示去找營業員
            {
                text3.Text = Func.GetResource("APPM.k99059", "").ToString().Replace(@"\n", Environment.NewLine);
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare");
                btn_cancel.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("APPM.k933", "OK").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 90) //DisposeServer...yes/no選項視窗
            {
                text3.Text = Func.GetResource("APPM.k99060", "").ToString().Replace(@"\n", Environment.NewLine);
                // Kind 90 is a yes/no prompt at a fixed size, where Yes is OK (true) and No is
                // cancel (false).
                Height = 200; Width = 350;
                btn_ok.Content = Func.GetResource("APPM.k99022", "Yes").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k99023", "No").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 91) //交易通知
            {
                text1.Text = appName;
                text2.Text = Func.GetResource("APPM.k99061", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k922", "").ToString();

                btn_cancel.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

            }
            else if (m_type == 92) //遠端系統關閉提示
            {
                // param1 is a resource-key suffix: it is looked up under this prefix and replaced
                // by the result. An empty result drops the name from [NAME]; otherwise the name is
                // inserted in parentheses. Example: a suffix whose resource text is "Desk" yields
                // "(Desk)".
                if (!string.IsNullOrEmpty(param1))
                {
                    param1 = Func.GetResource("RemoteVirtualAuthWindow." + param1, "").ToString();
                }
                if (!string.IsNullOrEmpty(param1))
                {
                    text3.Text = Func.GetResource("APPM.k99068", "")
                    .ToString().Replace("[NAME]", "(" + param1 + ")");
                }
                else
                {
                    text3.Text = Func.GetResource("APPM.k99068", "")
                    .ToString().Replace("[NAME]", "");
                }
                // OK for kind 92 calls CloseSystem in btn_ok_Click rather than closing the dialog,
                // and there is no cancel button.
                btn_ok.Content = Func.GetResource("APPM.k009", "Close system").ToString();
                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 93) //遠端驗證密碼
            {
                text3.Text = Func.GetResource("APPM.k99069", "")
                    .ToString().Replace(@"\n", Environment.NewLine).ToString()
                    .Replace("[ACCOUNT]", param1);
                // Kind 93 asks for the account named by param1 with Check and Cancel buttons,
                // ending through the generic branches.
                Height = 200; Width = 350;
                btn_ok.Content = Func.GetResource("APPM.k99070", "Check").ToString();
                btn_cancel.Content = Func.GetResource("APPM.k99010", "Cancel").ToString();

                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
                stackPanel.Visibility = Visibility.Hidden;
            }
            else if (m_type == -300)
            {
                // Kinds -300, -400 and 0 are plain notices with a single OK. Kind 0 is also the
                // field's initial value.
                text3.Text = Func.GetResource("APPM.k99063", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k922", "").ToString();
                btn_cancel.Visibility = Visibility.Hidden;
                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

            }
            else if (m_type == -400)
            {
                text3.Text = Func.GetResource("APPM.k99064", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k922", "").ToString();
                btn_cancel.Visibility = Visibility.Hidden;
                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;

            }
            else if (m_type == 0)
            {
                text3.Text = Func.GetResource("APPM.k99065", "").ToString();
                btn_ok.Content = Func.GetResource("APPM.k922", "").ToString();
                btn_cancel.Visibility = Visibility.Hidden;
                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Hidden;
                text4.Visibility = Visibility.Hidden;
                text5.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Ignore path for kind 85. is_ignore is set before DialogResult, so the flag is already
        /// true when ShowDialog returns. On a window not shown modally the DialogResult assignment
        /// throws, and the empty catch then also skips ungreying the main window.
        /// </summary>
        private void Btn_ignore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                is_ignore = true;
                this.DialogResult = false;
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Finalizer that drops the instance from the static list if Closing did not; any exception
        /// is ignored.
        /// </summary>
        ~DialogWindow()
        {
            try
            {
                if (list_all_dialogWindow.Contains(this))
                {
                    list_all_dialogWindow.Remove(this);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Escape acts as cancel only when both the button grid and the cancel button are visible.
        /// Otherwise it acts as the close image when that is visible, and else does nothing, so
        /// no-button notices without the icon ignore it.
        /// </summary>
        private void DialogWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    if (grid_buttons.Visibility == Visibility.Visible && btn_cancel.Visibility == Visibility.Visible)
                    {
                        btn_cancel_Click(btn_cancel, null);
                    }
                    else if (image_close.Visibility == Visibility.Visible)
                    {
                        image_close_MouseLeftButtonUp(image_close, null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Attached only in the dark theme; shows the inactive border brush while another window
        /// has focus.
        /// </summary>
        private void DialogWindow_Deactivated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush") as SolidColorBrush;
        }

        /// <summary>
        /// Attached only in the dark theme; restores the active border brush when the dialog
        /// regains focus.
        /// </summary>
        private void DialogWindow_Activated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush") as SolidColorBrush;
        }

        /// <summary>
        /// The icon sets no DialogResult; cancel_exec is the marker callers check. Close raises
        /// Closing, which unregisters the instance.
        /// </summary>
        private void image_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.debug, this, "[image_close_MouseLeftButtonUp] close dialog window m_type=" + m_type);

            cancel_exec = true;
            this.Close();
        }

        /// <summary>
        /// Runs once the window is shown. It greys the main window, forces normal state and lays
        /// out the buttons by their final visibility. Any exception is swallowed, so a failure
        /// part-way skips the remaining steps.
        /// </summary>
        private void DialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button and ignore handlers undo this greying; Closing does not.
                MainContent.GrayWindow(true);
                isShowingWindow = true;
                this.WindowState = WindowState.Normal;
                if (m_type == 25)
                {
                    // The tick interval is one twentieth of TCoreLoginTime in ms, which defaults
                    // to 1000. Example: 20000 gives 1000 ms ticks, reaching 80 after 16 ticks (16
                    // s) and stopping on the 17th.
                    int second = 1000;
                    if (MainContent.TCoreLoginTime > 0)
                    {
                        second = MainContent.TCoreLoginTime;
                    }
                    double per = second / 20.00d;

                    loginTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(per),
                        IsEnabled = true,
                    };
                    // This local hides the public count field; the tick lambda captures and
                    // increments the local only.
                    int count = 1;
                    loginTimer.Tick += (timerSender, timerArgs) =>
                    {
                        if (progress.Value >= 80)
                        {
                            loginTimer.Stop();
                            loginTimer = null;
                        }
                        else
                        {
                            // Ticks 1 to 16 set 5, 10 and so on up to 80. The next tick then sees
                            // 80 and stops, leaving the last stretch to real progress messages.
                            progress.Value = count * 5;
                            count++;
                        }
                    };
                    // Delay in ms before cancel-login appears, read from the app property. An
                    // unparsable value or zero gives 10000, since TryParse leaves 0 on failure.
                    string TimeToShowCancelLogin = Func.GetAppCommonProperty("TimeToShowCancelLogin", "10000").ToString();
                    int _TimeToShowCancelLogin = 0;
                    int.TryParse(TimeToShowCancelLogin, out _TimeToShowCancelLogin);
                    if (_TimeToShowCancelLogin == 0)
                    {
                        _TimeToShowCancelLogin = 10000;
                    }
                    showCancelTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(_TimeToShowCancelLogin),
                        IsEnabled = true,
                    };

                    showCancelTimer.Tick += (timerSender, timerArgs) =>
                    {
                        try
                        {
                            // The reveal makes OK the only button: column 0 takes the full width,
                            // column 1 collapses and margins are cleared. The timer then stops
                            // itself, so it fires once.
                            grid_buttons.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                            grid_buttons.ColumnDefinitions[1].Width = new GridLength(0);

                            this.btn_ok.Margin = new Thickness(0);
                            this.btn_cancel.Margin = new Thickness(0);

                            grid_buttons.Visibility = Visibility.Visible;
                            btn_ok.Visibility = Visibility.Visible;
                            showCancelTimer.Stop();
                            showCancelTimer = null;

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace); ;
                        }
                    };
                }

                // Whichever of OK or cancel is the only visible button gets the star column and
                // zero margins. With both or neither visible, the grid keeps its markup widths.
                // This runs in Loaded because callers may change visibility after construction.
                if (btn_ok.Visibility != Visibility.Visible && btn_cancel.Visibility == Visibility.Visible)
                {
                    grid_buttons.ColumnDefinitions[0].Width = new GridLength(0);
                    grid_buttons.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

                    this.btn_ok.Margin = new Thickness(0);
                    this.btn_cancel.Margin = new Thickness(0);
                }
                else if (btn_ok.Visibility == Visibility.Visible && btn_cancel.Visibility != Visibility.Visible)
                {
                    grid_buttons.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    grid_buttons.ColumnDefinitions[1].Width = new GridLength(0);

                    this.btn_ok.Margin = new Thickness(0);
                    this.btn_cancel.Margin = new Thickness(0);
                }

                // Inherits Topmost when any loaded, visible dialog in the list is topmost, so the
                // new dialog stays on top with them.
                foreach (DialogWindow dw in list_all_dialogWindow)
                {
                    if (dw.IsLoaded && dw.Visibility == Visibility.Visible && dw.Topmost == true)
                    {
                        this.Topmost = true;
                    }
                }
                // A taskbar entry is shown when OK or the button grid is visible, or when the
                // close image's visibility equals the window's own.
                if (this.btn_ok.Visibility == Visibility.Visible || this.grid_buttons.Visibility == Visibility.Visible||
                    this.image_close.Visibility == this.Visibility)
                {
                    this.ShowInTaskbar = true;
                }


            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Clears the shared showing flag and unregisters the instance. Ungreying the main window
        /// is left to the handlers.
        /// </summary>
        private void DialogWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            isShowingWindow = false;

            try
            {
                if (list_all_dialogWindow.Contains(this))
                {
                    list_all_dialogWindow.Remove(this);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Cancel path per kind. Most branches set DialogResult false, which closes a modal dialog.
        /// The final ungrey call runs after every branch that does not throw, and failures are
        /// logged with the kind.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 1)
                {
                    // Kind 1 counts open update prompts on the main content. The disabling border
                    // over the main window is hidden only when the last one is cancelled. Example:
                    // with two prompts open the count is 2; the first cancel leaves 1 and the
                    // border stays.
                    MainContent.self.UpdateConfirmDialogCount--;
                    if (MainContent.self.UpdateConfirmDialogCount == 0)
                    {
                        Border b = Prop.MainWindow.FindName("DisableWindowBorder") as Border;
                        if (b != null)
                        {
                            b.Visibility = Visibility.Hidden;
                        }
                    }
                    this.DialogResult = false;
                }
                else if (m_type == 2)  //其他APP更新中
                {

                    this.DialogResult = false;
                }
                else if (m_type == 3
                || m_type == 5
                || m_type == 8
                || m_type == 9
                || m_type == 13) //ui
                {
                    this.DialogResult = false;
                    MainContent.GrayWindow(false);
                }
                else if (m_type == 12
                || m_type == 16
                || m_type == 17
                || m_type == 18
                || m_type == 19
                || m_type == 20
                || m_type == 22
                || m_type == 24
                || m_type == 26 
                 || m_type == 27 
                  || m_type == 28) //system update
                {
                    this.DialogResult = false;
                }
                else if (m_type == 65)
                {
                    // Kind 65 closes directly instead of through DialogResult, so this path works
                    // whether or not the dialog was shown modally.
                    this.Close();
                    MainContent.GrayWindow(false);
                }
                else
                {
                    try
                    {
                        // The assignment throws when the window was not shown as a dialog. The
                        // empty catch then leaves it open, and the ungrey call below still runs.
                        this.DialogResult = false;
                    }
                    catch (Exception ex)
                    {
                    }
                }

                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, "m_type=" + m_type + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// OK path per kind. Unlike cancel there is no common final step: each branch decides
        /// whether to set DialogResult, close, ungrey or start a system action.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 1 ||
                    m_type == 8 ||
                    m_type == 9)
                {
                    try 
                    {
                        // Kinds 1, 8 and 9 start the system update directly. This branch neither
                        // sets DialogResult nor closes the window; update errors are logged.
                        MainContent.DoSystemUpdate();
                    }
                    catch(Exception ex) 
                    {
                        Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace); ;
                    }
                }
                else if (m_type == 2)  //其他APP更新中
                {
                    this.DialogResult = true;
                }
                else if (m_type == 3||m_type == 5||m_type==10||m_type == 11
                    || m_type == 13
                    ||m_type == 27
                    ||m_type == 28
                    ||m_type == 29
                    || m_type == 30) //ui
                {
                    this.DialogResult = true;
                    MainContent.GrayWindow(false);
                }
                else if (m_type == 12
                || m_type == 14
                || m_type == 16
                || m_type == 17 
                || m_type == 18 
                || m_type == 19) //system update
                {
                    this.DialogResult = true;
                }
                else if (m_type == 25)
                {
                    // Cancel login: disable the button so it runs once, kill the process, close,
                    // clear the shared loading-dialog reference and the login flag, and reload the
                    // saved password. It then polls every 5 seconds to reconnect.
                    btn_ok.IsEnabled = false;
                    Func.SystemLogger(Define.LogStatus.debug, this, "取消登入 Kill TCore.exe... start");
                    MainContent.KillProcess("TCore", false, true);
                    Func.SystemLogger(Define.LogStatus.debug, this, "取消登入 Kill TCore.exe... ok");
                    this.Close();
                    Common.loadingDialog = null;
                    Common.loginData.LoginEnable = false;
                    Common.LoadSavedPwd();

                    int sec = 5000;
                    connectTCoreTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(sec),
                        IsEnabled = true,
                    };
                    // Each tick calls the reconnect while the process check returns false, and
                    // stops once it returns true. The reconnect is therefore retried every 5
                    // seconds until the process is seen running.
                    connectTCoreTimer.Tick += (timerSender, timerArgs) =>
                    {
                        if (!MainContent.CheckProcess("TCore"))
                        {
                            MainContent.ConnectTCore(true);
                        }
                        else
                        {
                            connectTCoreTimer.Stop();
                            connectTCoreTimer = null;
                        }
                    };
                }
                else if (m_type == 4) //其他APP更新中斷
                {
                    // Tag holds an executable path set by the caller. If the file exists, the
                    // process named by its file name without the extension is killed. Example: Tag
                    // "D:\apps\Viewer.exe" gives the name "Viewer.exe" and the extension ".exe",
                    // so "Viewer" is killed.
                    if (this.Tag != null)
                    {
                        string file = this.Tag.ToString();
                        if (System.IO.File.Exists(file))
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(file);
                            MainContent.KillProcess(fi.Name.Replace(fi.Extension, ""), false, true);
                        }
                    }
                    this.Close();
                    MainContent.GrayWindow(false);
                }
                else if (m_type == 65)
                {
                    // The password change opens only when page5 exists; the dialog closes either
                    // way.
                    if (MainContent.page5 != null)
                    {
                        MainContent.page5.ChangeUserPassword();
                    }
                    this.Close();
                    MainContent.GrayWindow(false);
                }
                else if (m_type == 83)
                {
                    // Sets the shared abort flag in Setting and closes the window without setting
                    // DialogResult.
                    Setting.flag_abort_db_move = true;
                    Close();
                }
                else if (m_type == 92)
                {
                    // Kind 92 leaves the dialog open and asks the main content to close the whole
                    // system.
                    MainContent.self.CloseSystem(false,false,true);
                }
                else
                {
                    try
                    {
                        // On a modal dialog, setting DialogResult true closes it. On a modeless
                        // one the assignment throws and the catch closes the window instead; this
                        // branch does not ungrey the main window.
                        this.DialogResult = true;
                    }
                    catch (Exception ex)
                    {
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Framework message callback, registered only by kind 25. For the login-progress group it
        /// parses MsgData as an integer, sets the bar and stops the simulated timer, so real values
        /// alone drive the bar afterwards. A non-numeric value or a null group throws and is
        /// logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateLoginProgress")
                {
                    int value = int.Parse(MsgData.ToString());

                    progress.Value = value;

                    if (loginTimer != null)
                    {
                        loginTimer.Stop();
                        loginTimer = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Persists the do-not-alert property on each click, but only for kind 62: "1" when
        /// checked, "0" otherwise, with a null IsChecked counting as unchecked.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 62)
                {
                    if (checkBox.IsChecked == true)
                    {
                        Func.SetAppCommonProperty("DoNotAlertCloseTickDownloader", "1");
                    }
                    else
                    {
                        Func.SetAppCommonProperty("DoNotAlertCloseTickDownloader", "0");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace); ;
            }
        }

        /// <summary>
        /// Opens the URL held in the clicked image's Tag through Process.Start. A non-image sender,
        /// a null Tag or an empty string does nothing, and start failures are logged.
        /// </summary>
        private void Img_banner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var img = sender as Image;
                if (img != null && img.Tag != null)
                {
                    string url = img.Tag.ToString();
                    if (url != "")
                    {
                        Process.Start(new ProcessStartInfo(url));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace); ;
            }
        }
    }
}
