/*
 * Shows one quote account in a list and opens or logs into it on click. The creator sets the
 * fields before the item loads. A click either copies them into the shared QuoteInfoPage and shows
 * that page in the host, or logs in at once with empty credentials.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Windows.Media.Effects;
using System.Diagnostics.Eventing;
using System.Windows.Input;

namespace APPManager.SystemManager
{
	/// <summary>
	/// QuoteListItem.xaml 的互動邏輯
	/// </summary>
	public partial class QuoteListItem : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// These values are copied unchanged to QuoteInfoPage on click; status decides how that
		/// page sets up its controls.
		/// </summary>
		public int status;
		public string source;
		public string quotename;
		public string quoteid;
		public string loginid;
		public string password;
		public string group;
		public int needpassword = 1;
		public QuoteListItem()
        {
			this.InitializeComponent();
            grid.MouseLeftButtonUp += grid_MouseLeftButtonUp;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Read only at load, so quotename must be set before the item is shown.
            text1.Text = quotename;
        }

        private void grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The arrow's visibility picks the mode: visible opens the credential page, hidden
            // logs in directly.
            if (image_arrow.Visibility == Visibility.Visible)
            {
                //--進入帳號與密碼頁面
                if (QuoteInfoPage.self == null)
                {
                    QuoteInfoPage.self = new QuoteInfoPage();
                }
                QuoteInfoPage.self.status = status;
                QuoteInfoPage.self.source = source;
                QuoteInfoPage.self.quotename = quotename;
                QuoteInfoPage.self.quoteid = quoteid;
                QuoteInfoPage.self.loginid = loginid;
                QuoteInfoPage.self.password = password;
                QuoteInfoPage.self.needpassword = needpassword;
                // Uses the same host test as QuoteInfoPage, so the page lands in the host its back
                // button later returns to page4.
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = QuoteInfoPage.self;
                }
                else
                {
                    MainContent.self.Context.Content = QuoteInfoPage.self;
                }
            }
            else
            {
                //--自動登入
                Func.SystemLogger(Define.LogStatus.UserAction, this, "QuoteAccountAPI.Login quoteid=" + quoteid);
                MainContent.QuoteAccountAPI.Login(quoteid, "", "");
            }
        }
    }
}
