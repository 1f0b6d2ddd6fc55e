/*
 * Shows the login page for one quote account and drives its login and logout. One shared instance,
 * reachable through the static self, gets its account fields from the caller and is then placed
 * into a host's Context. When it loads, UpdateAccountInfo redraws the controls from status. Both
 * the login and logout buttons route to DoLogInOut, which calls MainContent.QuoteAccountAPI. The
 * back button and back image use GoPreviousPage to put MainContent.page4 back into the host, which
 * is chosen by the same NewAppManager and MainWindowPostfix test used throughout.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json.Linq;

namespace APPManager.SystemManager
{
	/// <summary>
	/// QuoteInfoPage.xaml 的互動邏輯
	/// </summary>
	public partial class QuoteInfoPage : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// Shared instance that the constructor overwrites, so the most recently constructed page
        /// is the one list items fill and show.
        /// </summary>
        public static QuoteInfoPage self;

        /// <summary>
        /// Drives UpdateAccountInfo: 1 shows an enabled logout button, 0 locks every control while
        /// a login runs, and any other value leaves the form editable.
        /// </summary>
        public int status;
        public string source;
        public string quotename;
        public string quoteid;
        public string loginid;
        public string password;
        public int needpassword = 1;
        public QuoteInfoPage()
        {
            InitializeComponent();
            self = this;

            // For NewAppManager "1" or "2", or window postfix "4", the page is hosted inside
            // SystemSettingPage, so the group box frame is collapsed and a title with a back image
            // is shown instead.
            if(MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0d);
                text_title.Visibility = Visibility.Visible;
                image_back.Visibility = Visibility.Visible;
                btn_back.Margin = new Thickness(0, 12, 20, -10);

                // Auto height lets the first row shrink to fit the title instead of keeping its
                // designed size.
                grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
            }
            image_back.MouseLeftButtonUp += image_back_MouseLeftButtonUp;
            btn_back.Click += btn_back_Click;
            btn_login.Click += btn_login_Click;
            btn_logout.Click += btn_logout_Click;
        }
        private void image_back_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }
        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }
        /// <summary>
        /// Picks the host with the same test as the constructor, so page4 replaces this page in the
        /// host that shows it; any failure is logged, not thrown.
        /// </summary>
        private void GoPreviousPage()
        {
            try
            {
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = MainContent.page4;
                }
                else
                {
                    MainContent.self.Context.Content = MainContent.page4;
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            GoPreviousPage();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // In these modes the main window's back button takes over, so the page's own button is
            // hidden; for NewAppManager "1" it stays visible.
            if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                btn_back.Visibility = Visibility.Collapsed;
                MainContent.self.EnableBackButton(true);
            }

            // Runs on each load, so showing the shared page again after its fields change
            // refreshes it.
            UpdateAccountInfo();
        }
        #region public void UpdateAccountInfo() -- 更新螢幕顯示的資訊（組態）
        public void UpdateAccountInfo()
        {
            try
            {
                // For example, a resource text "Quotes" and quotename "A" give "Quotes > A"; the
                // title text copies the header.
                groupBox.Header = Func.GetResource("SM.k002", "") + " > " + quotename;
                text_title.Text = groupBox.Header.ToString();

                text_account.Text = loginid;
                // Reset on every call because the status 0 branch replaces the caption.
                btn_login.Content = Func.GetResource("SM.k110", "Login");

                if (status == 1)
                {
                    btn_login.Visibility = Visibility.Collapsed;
                    btn_logout.Visibility = Visibility.Visible;
                    text_account.IsEnabled = false;
                    // Fills the box with a fixed placeholder rather than the stored password, so
                    // the locked field looks filled.
                    text_password.Password = "00000000000000000000";
                    text_password.IsEnabled = false;
                    btn_login.IsEnabled = false;
                    btn_logout.IsEnabled = true;
                }
                else if (status == 0)
                {
                    btn_login.Visibility = Visibility.Visible;
                    btn_logout.Visibility = Visibility.Collapsed;
                    text_account.IsEnabled = false;
                    text_password.IsEnabled = false;
                    btn_login.IsEnabled = false;
                    btn_logout.IsEnabled = false;
                    btn_login.Content = Func.GetResource("SM.k123", "Logining");
                }
                else
                {
                    btn_login.Visibility = Visibility.Visible;
                    btn_logout.Visibility = Visibility.Collapsed;
                    text_account.IsEnabled = true;
                    text_password.Password = "";
                    text_password.IsEnabled = true;
                    btn_login.IsEnabled = true;
                    btn_logout.IsEnabled = false;
                }
            }
            catch (Exception e) { Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace); }
        }
        #endregion UpdateAccountInfo()
        private void DoLogInOut()
        {
            try
            {
                // Status 1 means logged in, so the same handler logs out and leaves the page; any
                // other status attempts a login.
                if(status == 1)
                {
                    Func.SystemLogger(Define.LogStatus.UserAction, this, "QuoteAccountAPI.Logout quoteid=" + quoteid);
                    MainContent.QuoteAccountAPI.Logout(quoteid);
                    // Passing nulls works because the handler ignores its arguments.
                    btn_back_Click(null, null);
                }
                else
                {
                    // These inputs stay disabled here and come back only when UpdateAccountInfo
                    // runs again with a new status.
                    btn_login.IsEnabled = false;
                    text_account.IsEnabled = false;
                    text_password.IsEnabled = false;
                    // The typed credentials are stored in the fields before the call, so a later
                    // UpdateAccountInfo shows the same account.
                    loginid = text_account.Text;
                    password = text_password.Password;
                    Func.SystemLogger(Define.LogStatus.UserAction, this, "QuoteAccountAPI.Login quoteid=" + quoteid + " loginid=" + loginid);
                    MainContent.QuoteAccountAPI.Login(quoteid, loginid, password);
                }
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        private void StackPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }
    }
}
