using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCTradeWrapperAPILib;
using static I4Framework.Define;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Client.Tests")]

namespace NewOrderBox
{
    /// <summary>
    /// The order box: account, symbol, side, quantity and price of one order, sent through the
    /// trade client with its Send button. The callers open it for a position or a quote row with
    /// the box type (Define.OrderBoxType: new, close, exercise; or Define.OrderBoxKind), the
    /// account, the symbol, the quantity and the side: the order manager passes Define.SideEnum
    /// (buy, sell, cover), the option sheets (option true) 1 buy and 2 sell.
    /// </summary>
    public class OrderBox : UserControl
    {
        private readonly ComboBox comboBox_account = new ComboBox { Margin = new Thickness(2), MinWidth = 160 };
        private readonly TextBlock text_symbol = new TextBlock { Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton radio_buy = new RadioButton { Content = "Buy", GroupName = "side", Margin = new Thickness(2) };
        private readonly RadioButton radio_sell = new RadioButton { Content = "Sell", GroupName = "side", Margin = new Thickness(2) };
        private readonly TextBox text_qty = new TextBox { Margin = new Thickness(2), MinWidth = 80 };
        private readonly TextBox text_price = new TextBox { Margin = new Thickness(2), MinWidth = 80 };
        private readonly Button btn_send = new Button { Content = "Send", Margin = new Thickness(2), Padding = new Thickness(12, 2, 12, 2) };
        private readonly TextBlock text_msg = new TextBlock { Margin = new Thickness(2), TextWrapping = TextWrapping.Wrap };

        private int m_type;
        private int m_qty;
        private string m_symbol = "";

        /// <param name="type">Box type; a close box sends a closing order.</param>
        /// <param name="price">Display price; empty sends a market order.</param>
        /// <param name="brokerAccounts">"BrokerID,Account" entries the account box offers; null
        /// offers only the account given.</param>
        /// <param name="flag">The callers' further settings (0, "" or "0"); the plain box uses
        /// none of them.</param>
        /// <param name="option">True when the option sheets open the box, with their side.</param>
        public OrderBox(int type, string account, string brokerID, string symbol, int qty, int side, string price,
            List<string> brokerAccounts = null, int flag = 0, string param = "", bool option = false)
        {
            StackPanel root = new StackPanel { Margin = new Thickness(6) };
            root.Children.Add(Row("Account", comboBox_account));
            root.Children.Add(Row("Symbol", text_symbol));
            StackPanel sides = new StackPanel { Orientation = Orientation.Horizontal };
            sides.Children.Add(radio_buy);
            sides.Children.Add(radio_sell);
            root.Children.Add(Row("Side", sides));
            root.Children.Add(Row("Quantity", text_qty));
            root.Children.Add(Row("Price", text_price));
            root.Children.Add(btn_send);
            root.Children.Add(text_msg);
            Content = root;

            btn_send.Click += btn_send_Click;
            SetData(type, account, brokerID, symbol, qty, side, price, brokerAccounts, flag, param, option);
        }

        private static StackPanel Row(string title, UIElement element)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(new TextBlock { Text = title, Width = 70, VerticalAlignment = VerticalAlignment.Center });
            row.Children.Add(element);
            return row;
        }

        /// <summary>
        /// Puts another order into the box (a reused box window); the parameters are those of the
        /// constructor.
        /// </summary>
        public void SetData(int type, string account, string brokerID, string symbol, int qty, int side, string price,
            List<string> brokerAccounts = null, int flag = 0, string param = "", bool option = false)
        {
            m_type = type;
            m_qty = qty;
            m_symbol = symbol ?? "";
            comboBox_account.Items.Clear();
            string current = brokerID + "," + account;
            if (brokerAccounts != null)
            {
                foreach (string brokerAccount in brokerAccounts)
                {
                    comboBox_account.Items.Add(brokerAccount);
                }
            }
            if (!comboBox_account.Items.Contains(current))
            {
                comboBox_account.Items.Add(current);
            }
            comboBox_account.SelectedItem = current;
            text_symbol.Text = m_symbol;
            radio_sell.IsChecked = OrderBoxSend.IsSell(side, option);
            radio_buy.IsChecked = !radio_sell.IsChecked;
            text_qty.Text = Math.Abs(qty).ToString();
            text_price.Text = price ?? "";
            text_msg.Text = "";
        }

        private void btn_send_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int qty;
                string[] brokerAccount = (comboBox_account.SelectedItem as string ?? "").Split(',');
                if (brokerAccount.Length < 2 || !int.TryParse(text_qty.Text, out qty) || qty <= 0)
                {
                    text_msg.Text = "Account and a positive quantity are needed.";
                    return;
                }
                int side = radio_sell.IsChecked == true ? (int)ADISide.Sell : (int)ADISide.Buy;
                int ret = OrderBoxSend.Send(TCoreAPI.APIManage.GetTradeAPI(), m_type, brokerAccount[0], brokerAccount[1], m_symbol, side, qty, text_price.Text.Trim(), m_qty);
                if (ret == OrderBoxSend.NoPrice)
                {
                    text_msg.Text = "A price that is a number, or none for a market order, is needed.";
                    return;
                }
                text_msg.Text = ret < 0 ? TCoreAPI.Util.GetNewOrderErrorMsg(ret) : "Sent.";
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// What an order box sends through the trade client, apart from its screen.
    /// </summary>
    internal static class OrderBoxSend
    {
        /// <summary>Send's answer to a price that is no number: nothing is sent.</summary>
        internal const int NoPrice = int.MinValue;

        /// <summary>
        /// Whether the side a caller opens the box with is a sell: from the option sheets (option
        /// true) 2 is a sell (1 buy, 0 none); from the order manager Define.SideEnum.Sell is (buy
        /// and cover, buying back a short, are buys).
        /// </summary>
        internal static bool IsSell(int side, bool option)
        {
            return side == (option ? 2 : (int)SideEnum.Sell);
        }

        /// <summary>
        /// Sends one order: a stock order (symbols "TC.S.") or a future/option order, a market
        /// order when no price is given, a limit order at the display price otherwise; a close
        /// box closes. An exercise box asks for the exercise of qty instead, as the order
        /// manager's exercise window does, its long quantity the one the box was opened with.
        /// Returns what the trade client answers (negative when refused), or NoPrice.
        /// </summary>
        internal static int Send(CTCTradeAPIEx tradeAPI, int type, string brokerID, string account, string symbol, int side, int qty, string price, int longQty)
        {
            if (type == (int)OrderBoxType.Exercise)
            {
                string info = "SYMBOL=" + symbol + "&VOLUME=" + qty + "&ACTIONTYPE=1&LONGQTY=" + longQty + "&CLOSEFLAG=1&CLOSE=1";
                return tradeAPI.GeneralQuery(1, "ExecEtfOptExercise", info, 1, brokerID + "-" + account);
            }
            long trade = price == "" ? 0 : TCoreAPI.Util.ConvertToTrade(symbol, price);
            if (trade == TCoreAPI.Util.NUM_NO_VALUE)
            {
                return NoPrice;
            }
            int orderType = price == "" ? (int)ADIOrderType.Mkt : (int)ADIOrderType.Lmt;
            string tradePrice = trade.ToString();
            if (symbol.StartsWith("TC.S."))
            {
                NOPStock stock = new NOPStock { BrokerID = brokerID, Account = account, Symbol = symbol, Side = side, OrderQty = qty, OrderType = orderType, Price = tradePrice, TimeInForce = (int)ORDER_ATTR.ROD, UserKey1 = TCoreAPI.Member.MemberID, UserKey3 = "OrderBox" };
                return tradeAPI.NewOrder2((int)ADIFuncCode.NewOrder_Stock, stock);
            }
            NOPFutOpt order = new NOPFutOpt { BrokerID = brokerID, Account = account, Symbol = symbol, Side = side, OrderQty = qty, OrderType = orderType, Price = tradePrice, TimeInForce = (int)ORDER_ATTR.ROD, UserKey1 = TCoreAPI.Member.MemberID, UserKey3 = "OrderBox" };
            if (type == (int)OrderBoxType.Close)
            {
                order.PositionEffect = (int)POSITION_EFFECT.CLOSE;
            }
            return tradeAPI.NewOrder2((int)ADIFuncCode.NewOrder_FutOpt, order);
        }
    }

    /// <summary>
    /// The window an order box is shown in; the callers put the box in as its Content. Closing
    /// it hides it, so a caller that keeps one window (the position list) shows it again with
    /// the next order.
    /// </summary>
    public class OrderBoxWindow : Window
    {
        public OrderBoxWindow()
        {
            Title = "Order";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.CanMinimize;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }

    /// <summary>
    /// Opens an order box in its own window.
    /// </summary>
    public static class MutilControl
    {
        public static void ShowOrderBox(int type, string account, string brokerID, string symbol, int qty, int side, string price,
            List<string> brokerAccounts = null, int flag = 0, string param = "", bool option = false)
        {
            OrderBoxWindow window = new OrderBoxWindow();
            window.Content = new OrderBox(type, account, brokerID, symbol, qty, side, price, brokerAccounts, flag, param, option);
            window.Owner = Application.Current == null ? null : Application.Current.MainWindow;
            window.Show();
        }
    }
}
