/*
 * Hosts a WPF user control whose five named text blocks all bind to one QuoteTableVerticalData
 * instance that is created with the control. The constructor must call InitializeComponent before
 * assigning DataContexts, because the named text blocks exist only after it runs. The mouse
 * handler and the framework message receiver have empty bodies.
 */
namespace OptionSheets
{ 
    using System.Net.Mail;
    using System.Net.Mime;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using I4Framework;
    using Xceed.Wpf.Toolkit;
    using static I4Framework.Define;
    public partial class DataGridForVertical : UserControl
    {
        /// <summary>
        /// Whoever fills this public instance updates all five text blocks. Putting a new object in
        /// the field after construction would leave them bound to the old one.
        /// </summary>
        public QuoteTableVerticalData VerticalQuoteTable = new QuoteTableVerticalData();
        public DataGridForVertical()
        {
            this.InitializeComponent();  //<============這行很重要用來產生控制項關聯
            Leftdate_TextBlock.DataContext = VerticalQuoteTable;
            Month_TextBlock.DataContext = VerticalQuoteTable;
            IV_TextBlock.DataContext = VerticalQuoteTable;
            EnddateTextBlock.DataContext = VerticalQuoteTable;
            IVDetail_TextBlock.DataContext = VerticalQuoteTable;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 接收功能端傳來的訊息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
         
        }
    }
}
