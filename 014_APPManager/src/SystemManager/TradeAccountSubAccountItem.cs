using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;
#pragma warning disable 1591

namespace APPManager.SystemManager
{
    /// <summary>TradeAccountSubAccountItem.xaml 的互動邏輯</summary>
    public partial class TradeAccountSubAccountItem : UserControl
    {
        /// <summary>Any further need for a Procedure will be in the Implementation Code</summary>
        #region Declaration

        #region Outside Parameter
        public string account = "";           // 歸戶帳號
        public string accountName = "";       // 歸戶帳號名稱
        /// <summary>
        /// accountType and status are not written to text_type or text_status here.
        /// </summary>
        public string accountType = "";       // 帳號類型
        public string status = "";            // 帳戶狀態
        #endregion Outside Parameter
        #endregion Declaration

        /// <summary>UserControl的初始化</summary>
        #region Contructor
        public TradeAccountSubAccountItem()
        {
            InitializeComponent();
            /// 元件事件
            this.Loaded += new RoutedEventHandler(TradeAccountSubAccountItem_Loaded);
        }
        #endregion Contructor

        /// <summary>Any further need for a Procedure will be in the Implementation Code</summary>
        #region Subroutine

        private void TradeAccountSubAccountItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Values are read only when Loaded fires, so fields must be set before the row
                // enters the visual tree; later changes are not shown until the next Loaded, which
                // WPF can raise again when the control is re-parented.
                text_account.Text = this.account;
                // An empty accountName still shows as "()".
                text_accountName.Text = "(" + this.accountName + ")";
            }
            catch (System.Exception err)
            {
                // Errors are logged and swallowed, so the row stays partly filled.
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
            }
        }
        #endregion Subroutine
    }
}
#pragma warning restore 1591
