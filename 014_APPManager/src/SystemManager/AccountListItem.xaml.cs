/*
 * Backs one row of a trade-account list: the caller fills the public fields, and Loaded shows the
 * account name and broker name. Clicking the row copies every field into the shared
 * AccountInfoPage instance and shows that page in one of two content hosts. Clicking the delete
 * image opens a modal confirmation first. On confirmation it removes the account through
 * MainContent.memberAPI and then publishes an App_TradeAccountUpdate message with Status 0.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCMemberLoginAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// 帳戶項目
    /// </summary>
    public partial class AccountListItem : UserControl
    {
        /// <summary>
        /// Plain public fields with no change notification, so the caller must set them before
        /// Loaded; later changes are not shown in the text blocks but are still copied when the row
        /// is clicked.
        /// </summary>
        public int status;
        public string brokerID;
        public string brokerName;
        public string account;
        public string accountName;
        public string password;
        public int autoLogin;
        public int BrokerType;

        public bool canDelete = true;

        public AccountListItem()
        {
            InitializeComponent();
            // Two separate handlers: a click on the row navigates, and a click on the delete image
            // deletes.
            grid.MouseLeftButtonUp += new MouseButtonEventHandler(grid_MouseLeftButtonUp);
            image_delete.MouseLeftButtonUp += new MouseButtonEventHandler(image_delete_MouseLeftButtonUp);
        }

        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DialogWindow win = new DialogWindow(35, true,  "", "", true);
                // Owner is set only once the main window has loaded; otherwise the dialog opens
                // with no owner.
                if (Application.Current.MainWindow.IsLoaded)
                {
                    win.Owner = Application.Current.MainWindow;
                }
                win.ShowDialog();
                // DialogResult is a nullable bool, so only an explicit true removes the account;
                // closing the dialog or cancelling it does nothing.
                if (win.DialogResult != null && win.DialogResult == true)
                {
                    MainContent.memberAPI.RemoveTradeAccount(brokerID, account);
                    Func.SystemLogger(Define.LogStatus.INFO, this, "memberAPI.RemoveTradeAccount BrokerID=" + brokerID + " InvestorID=" + account);
                    #region TradeAccountUpdate Status:0-->刪除 2-->新增或更新或修改
                    // The inner try means a failed publish is only logged, and GrayWindow(false)
                    // below still runs.
                    try
                    {
                        JArray jArray = new JArray();
                        JObject json = new JObject();
                        json["BrokerID"] = brokerID;
                        json["InventorID"] = account;
                        json["InventorName"] = accountName;
                        json["Status"] = 0;
                        jArray.Add(json);
                        // Compact single-element array, e.g.
                        // [{"BrokerID":"…","InventorID":"…","InventorName":"…","Status":0}].
                        string write = jArray.ToString(Newtonsoft.Json.Formatting.None);
                        Func.SystemLogger(Define.LogStatus.INFO, this, "send topic App_TradeAccountUpdate " + 2 + " " + write);
                        MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", 2, write, "");
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    #endregion
                }
                // Runs whether or not the deletion was confirmed.
                MainContent.GrayWindow(false);
                // Stops the event routing to ancestor elements, so a containing handler such as
                // the grid's does not also open the info page.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            text1.Text = accountName;
            text2.Text = brokerName;
            // The broker line is drawn one point smaller than the account name.
            text2.FontSize = text1.FontSize - 1;
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            JumpIntoAccountInfoPage();
        }

        /// <summary>
        /// 跳至帳戶編輯頁面
        /// </summary>
        public void JumpIntoAccountInfoPage()
        {
            try
            {
                // Clicks do nothing while TradeAccount.self.btn_done is visible.
                if (TradeAccount.self.btn_done.Visibility == Visibility.Visible)
                    return;

                // One page instance is created lazily and shared by all rows; each call overwrites
                // its fields, so it reflects the last row clicked, and accountListItem points back
                // to that row.
                if (AccountInfoPage.self == null)
                    AccountInfoPage.self = new AccountInfoPage();
                AccountInfoPage.self.status = status;
                AccountInfoPage.self.brokerID = brokerID;
                AccountInfoPage.self.brokerID = brokerID;
                AccountInfoPage.self.brokerName = brokerName;
                AccountInfoPage.self.account = account;
                AccountInfoPage.self.accountName = accountName;
                AccountInfoPage.self.password = password;
                AccountInfoPage.self.accountListItem = this;
                AccountInfoPage.self.BrokerType = BrokerType;
                // Chooses the host by configuration: SystemSettingPage's content area or
                // MainContent's.
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                    SystemSettingPage.self.Context.Content = AccountInfoPage.self;
                else
                    MainContent.self.Context.Content = AccountInfoPage.self;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
