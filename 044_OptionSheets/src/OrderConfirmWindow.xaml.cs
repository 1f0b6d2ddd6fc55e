/*
 * Confirmation dialog for a multi-leg order. The constructor sets the owner, the icon and an
 * optional dark style, stores the quantity, and wires the buttons and keys. When the window loads,
 * it adds one line of text per leg from MainControl's buy list and then from its sell list. OK
 * sets DialogResult true, while Cancel, the template close button and Escape set it false, which
 * closes a window opened with ShowDialog.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
    /// Interaction logic for OrderConfirmWindow.xaml
    /// </summary>
    public partial class OrderConfirmWindow : Window
    {
        int m_qty;
        MainControl mainControl;
        UserControl1 uc1;

        public OrderConfirmWindow(string account, int qty, MainControl _mainControl, UserControl1 _userControl1)
        {
            InitializeComponent();
            this.mainControl = _mainControl;
            this.uc1 = _userControl1;
            // The window that contains uc1 becomes the owner, so the dialog stays above it.
            Window window = Window.GetWindow(uc1) as Window;
            this.Owner = window;
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            // Runs the template hook right away so the close button and the title bar get their
            // handlers.
            OnApplyTemplate();
            // When the extended-resources setting is "Dark", the BlackWindow style is swapped in.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            this.m_qty = qty;
            this.textBlock_account.Text = account;
            btn_ok.Click += Btn_ok_Click;
            btn_cancel.Click += Btn_cancel_Click;
            this.Loaded += OrderConfirmWindow_Loaded;
            this.KeyDown += OrderConfirmWindow_KeyDown;
        }

        private void OrderConfirmWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                DialogResult = false;
            }
        }

        /// <summary>
        /// Each line fills the k07 template's placeholders: buy or sell, quantity, product name,
        /// call or put, and which price is used. PriceType 0 reads as the middle price and any
        /// other value as the hit price.
        /// </summary>
        private void OrderConfirmWindow_Loaded(object sender, RoutedEventArgs e)
        {
            foreach(string symbol in mainControl.list_buy_symbol)
            {
                // buySell is fixed at 1 here and at 2 in the sell loop, so the same expression
                // picks the Buy or Sell label.
                int buySell = 1;
                TextBlock textBlock = new TextBlock();
                // Symbols must have at least six dot-separated fields. A sixth field equal to "c",
                // ignoring case, means call, and anything else means put.
                string[] strfield = symbol.Split('.');
                textBlock.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                textBlock.Text = Func.GetResource("OptionSheets.OrderConfirmWindow.k07", "").ToString().Replace("[buysell]", (buySell == 1 ? Func.GetResource("OptionSheets.OrderConfirmWindow.k10", "Buy").ToString() : Func.GetResource("OptionSheets.OrderConfirmWindow.k11", "Sell").ToString()))
                    .Replace("[qty]", m_qty.ToString())
                    .Replace("[product]", Util.GetProductShowName(symbol))
                    .Replace("[callput]", strfield[5].ToLower() == "c" ? Func.GetResource("OptionSheets.OrderConfirmWindow.k08", "Call").ToString() : Func.GetResource("OptionSheets.OrderConfirmWindow.k09", "Put").ToString())
                    .Replace("[price]", (mainControl.PriceType == 0 ? Func.GetResource("OptionSheets.k121", "Middle Price").ToString() : Func.GetResource("OptionSheets.k122", "HIT Price").ToString()));
                stackPanel.Children.Add(textBlock);
            }

            foreach (string symbol in mainControl.list_sell_symbol)
            {
                int buySell = 2;
                TextBlock textBlock = new TextBlock();
                string[] strfield = symbol.Split('.');
                textBlock.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                textBlock.Text = Func.GetResource("OptionSheets.OrderConfirmWindow.k07", "").ToString().Replace("[buysell]", (buySell == 1 ? Func.GetResource("OptionSheets.OrderConfirmWindow.k10", "Buy").ToString() : Func.GetResource("OptionSheets.OrderConfirmWindow.k11", "Sell").ToString()))
                    .Replace("[qty]", m_qty.ToString())
                    .Replace("[product]", Util.GetProductShowName(symbol))
                    .Replace("[callput]", strfield[5].ToLower() == "c" ? Func.GetResource("OptionSheets.OrderConfirmWindow.k08", "Call").ToString() : Func.GetResource("OptionSheets.OrderConfirmWindow.k09", "Put").ToString())
                    .Replace("[price]", (mainControl.PriceType == 0 ? Func.GetResource("OptionSheets.k121", "Middle Price").ToString() : Func.GetResource("OptionSheets.k122", "HIT Price").ToString()));
                stackPanel.Children.Add(textBlock);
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

        /// <summary>
        /// The template parts PART_Close and PART_TITLEBAR are optional, and each handler is
        /// attached only when its part is found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button close = this.GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += new RoutedEventHandler(btn_close_Click);
            }
            Border title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (title != null)
            {
                title.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed, and that error is logged
                // instead of passed on.
                this.DragMove();
            }
            catch (Exception err)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Copies this dialog's check box state to uc1's quick-order check box. Nothing happens
        /// when uc1 is null.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (uc1 != null)
            {
                CheckBox checkBox = sender as CheckBox;
                uc1.checkBox_quickOrder.IsChecked = checkBox.IsChecked;
            }
        }
    }
}
