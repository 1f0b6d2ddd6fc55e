/*
 * Defines a small ratio holder that raises change notifications, and a draggable modal dialog that
 * logs a trade or quote account in or out. The dialog's mode comes from its constructor argument
 * and from public fields the caller fills before showing it. The most important of these fields is
 * login, which turns the main button into a logout. Loading the dialog grays the main content, and
 * both the Cancel and login paths clear that gray and set DialogResult: true after a login
 * request, false after a logout or cancel.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace APPManager.SystemManager
{
    /// <summary>
    /// Holds one Ratio value for data binding, starting at 0.0.
    /// </summary>
    public class MyData : INotifyPropertyChanged
    {
        private double _Ratio;

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached, so a change with no
        /// listeners only stores the value.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        public MyData()
        {
            _Ratio = 0.0;
        }

        public double Ratio
        {
            get { return _Ratio; }
            set
            {
                // Equal values return early, so setting 0.5 and then 0.5 again sends one
                // notification, not two.
                if (_Ratio == value)
                {
                    return;
                }
                _Ratio = value;
                Notify("Ratio");
            }
        }
    }

    /// <summary>
    /// LoginWindow.xaml 的互動邏輯
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// 0 selects trade-account mode, keyed by brokerID and account; any other value selects
        /// quote-account mode, keyed by quoteid.
        /// </summary>
        private int m_type;
        /// <summary>
        /// Set by the caller before showing: true means the account is already logged in, so the
        /// dialog offers logout instead of login.
        /// </summary>
        public bool login;
        public string brokerID;
        public string account;
        public string accountName;
        public string password;
        public string source;
        public string quotename;
        public string quoteid;
        public bool needpassword;
        public LoginWindow(int type)
        {
            InitializeComponent();

            m_type = type;
            border.MouseLeftButtonDown += border_MouseLeftButtonDown;
            btn_login.Click += btn_login_Click;
            btn_cancel.Click += btn_cancel_Click;
            text_password.KeyDown += text_password_KeyDown;
            Loaded += LoginWindow_Loaded;
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Grays the main content while the dialog is up; the cancel and login paths undo this.
            MainContent.GrayWindow(true);
        }

        private void text_password_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box acts the same as clicking the login/logout button.
            if (e.Key == Key.Return)
            {
                DoLogInOut();
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns false to its
            // caller.
            this.DialogResult = false;
            MainContent.GrayWindow(false);
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }

        private void DoLogInOut()
        {
            if (m_type == 0)
            {
                if (login == true)
                {
                    // Trade accounts are identified by broker plus account; the typed password is
                    // read only when logging in.
                    MainContent.TradeAccountAPI.Logout(brokerID, account);
                    this.DialogResult = false;
                }
                else
                {
                    password = text_password.Password;
                    MainContent.TradeAccountAPI.Login(brokerID, account, password, 0);
                    this.DialogResult = true;
                }
            }
            else
            {
                if (login == true)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "QuoteAccountAPI.Logout quoteid=" + quoteid);
                    MainContent.QuoteAccountAPI.Logout(quoteid);
                    this.DialogResult = false;
                }
                else
                {
                    // Quote mode takes the account from the editable box, requests the login, then
                    // records that account as the quote info page's login id.
                    account = text_account.Text;
                    password = text_password.Password;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "QuoteAccountAPI.Login quoteid=" + quoteid + " account=" + account);
                    MainContent.QuoteAccountAPI.Login(quoteid, account, password);
                    QuoteInfoPage.self.loginid = account;
                    this.DialogResult = true;
                }
            }
            // Runs after either branch, so every login or logout request clears the gray overlay.
            MainContent.GrayWindow(false);
        }

        void border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; the exception is
                // logged, so a stray click does not escape the handler.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // if Login
            if (login == true)
            {
                // Shows accountName when it is non-empty, otherwise the raw account; e.g.
                // accountName "" with account "A1" shows "A1".
                text_account.Text = accountName == "" ? account : accountName;
                // When logged in, a fixed row of zeros fills the password box, both fields are
                // locked, and the button becomes a red Logout.
                text_password.Password = "00000000000000000000";
                text_account.IsEnabled = false;
                text_password.IsEnabled = false;
                btn_login.Content = Func.GetResource("SM.k115", "Logout").ToString();
                btn_login.Style = Func.GetResource("RedButton", null) as Style;
            }
            else
            {
                text_account.Text = accountName == "" ? account : accountName;
                text_password.Password = "";
                btn_login.Content = Func.GetResource("SM.k110", "Login").ToString();
                btn_login.Style = Func.GetResource("GreenButton", null) as Style;
            }

            // This mode block runs after the login block, so its IsEnabled value for the account
            // box is the one that holds. Trade mode focuses the password box; quote mode focuses
            // the account box.
            if (m_type == 0)
            {
                text_account.IsEnabled = false;
                label_caption.Content = Func.GetResource("SM.k112", "Account Login").ToString();
                text_password.Focus();
            }
            else
            {
                text_account.IsEnabled = true;
                label_caption.Content = Func.GetResource("SM.k113", "Quote Account Setting").ToString();
                text_account.Focus();
            }
        }
    }
}
