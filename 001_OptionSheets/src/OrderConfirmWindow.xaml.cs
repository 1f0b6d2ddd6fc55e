/*
 * A confirmation dialog that lists every pending option order before it is sent. The constructor
 * applies the owner, icon and dark style, stores the account and quantity, and wires the handlers.
 * When the window loads, it builds one text line for each symbol in MainControl's buy list and
 * then its sell list. The OK button sets DialogResult to true, while Cancel, Escape and the
 * template close button set it to false, which closes a window opened with ShowDialog.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;


namespace OptionSheets
{
    /// <summary>
    /// OrderConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OrderConfirmWindow : Window
    {
        /// <summary>
        /// Quantity written into the [qty] placeholder of every order line. It is set once in the
        /// constructor.
        /// </summary>
        int m_qty;

        public OrderConfirmWindow(String account, int qty)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;
            // Called by hand so the custom title bar and close button get their handlers. The null
            // checks inside cover the case where those template parts are not available yet.
            OnApplyTemplate();

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
            }

            m_qty = qty;
            textBlock_account.Text = account;

            btn_ok.Click += Btn_ok_Click;
            btn_cancel.Click += Btn_cancel_Click;
            this.Loaded += OrderConfirmWindow_Loaded;
            this.KeyDown += OrderConfirmWindow_KeyDown;
        }

        private void OrderConfirmWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }
        }

        private void OrderConfirmWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Buy orders are listed first and sell orders after them, in the order their lists
            // hold them. The two loops differ only in the buysell value.
            foreach (String s in MainControl.list_buy_symbol)
            {
                int buysell = 1;

                TextBlock tb = new TextBlock();
                // The symbol is split on '.' so that its sixth segment can be read below. A symbol
                // with fewer than six segments throws at arr_s[5].
                String[] arr_s = s.Split(new[] { '.' });
                tb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                // The localized template in k07 has its [buysell], [qty], [product], [callput] and
                // [price] placeholders replaced one by one. A segment of "C" or "c" gives Call and
                // any other value gives Put. PriceType 0 gives Middle Price and any other value
                // gives HIT Price.
                tb.Text = Func.GetResource("OrderConfirmWindow.k07", "").ToString()
                    .Replace("[buysell]", buysell == 1 ? Func.GetResource("OrderConfirmWindow.k10", "Buy").ToString() : Func.GetResource("OrderConfirmWindow.k11", "Sell").ToString())
                    .Replace("[qty]", m_qty.ToString())
                    .Replace("[product]", TCoreAPI.Util.GetProductShowName(s))
                    .Replace("[callput]", arr_s[5].ToLower() == "c" ? Func.GetResource("OrderConfirmWindow.k08", "Call").ToString() : Func.GetResource("OrderConfirmWindow.k09", "Put").ToString())
                    .Replace("[price]", UserControl1.self.greeksData.PriceType == 0 ? Func.GetResource("OptionSheets.k121", "Middle Price").ToString() : Func.GetResource("OptionSheets.k122", "HIT Price").ToString());

                this.stackPanel.Children.Add(tb);

            }

            foreach (String s in MainControl.list_sell_symbol)
            {
                int buysell = 2;

                TextBlock tb = new TextBlock();
                String[] arr_s = s.Split(new[] { '.' });
                tb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                tb.Text = Func.GetResource("OrderConfirmWindow.k07", "").ToString()
                    .Replace("[buysell]", buysell == 1 ? Func.GetResource("OrderConfirmWindow.k10", "Buy").ToString() : Func.GetResource("OrderConfirmWindow.k11", "Sell").ToString())
                    .Replace("[qty]", m_qty.ToString())
                    .Replace("[product]", TCoreAPI.Util.GetProductShowName(s))
                    .Replace("[callput]", arr_s[5].ToLower() == "c" ? Func.GetResource("OrderConfirmWindow.k08", "Call").ToString() : Func.GetResource("OrderConfirmWindow.k09", "Put").ToString())
                    .Replace("[price]", UserControl1.self.greeksData.PriceType == 0 ? Func.GetResource("OptionSheets.k121", "Middle Price").ToString() : Func.GetResource("OptionSheets.k122", "HIT Price").ToString());

                this.stackPanel.Children.Add(tb);

            }
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public override void OnApplyTemplate()
        {
            var ButtonClose = this.GetTemplateChild("PART_Close") as Button;
            if (ButtonClose != null)
            {
                ButtonClose.Click += btn_close_Click;
            }

            var title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (title != null)
            {
                title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is no longer down when it runs, so the error is
            // logged instead of being raised.
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {                
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });                
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Copies this check box's state to the quick-order check box on UserControl1. Nothing
            // happens while no UserControl1 instance is registered in self.
            if (UserControl1.self != null)
            {
                CheckBox chk = sender as CheckBox;
                UserControl1.self.checkBox_quickOrder.IsChecked = chk.IsChecked;
            }
        }
    }
}
