/*
 * Drives an order-entry panel with a ten-row price ladder and a quote summary for one symbol,
 * which is either the main control's current symbol or its hot underlying, depending on the
 * selected tab. Picking a ladder row copies its price into the price box, and the spinner steps
 * that price by the instrument's tick size. The buy, sell, market and cancel buttons read the
 * symbol, price and quantity, then pass them to NewOrder or to CancelReport. NewOrder refreshes a
 * shared table of allowed time-in-force values per order type from the trade API before it builds
 * each stock or futures/options order. A tab switch or the hot-underlying framework message resets
 * the displayed data, the quantity step and the column layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace OptionSheets
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance; ClearData reaches the ladder rows through
        /// it, and the constructor is the only place in this class that assigns it.
        /// </summary>
        public static UserControl4 self = null;

        /// <summary>
        /// Wires the grid to fiveDatas and the bindings to quoteData2 before filling the
        /// collection, so the ten rows added below appear through the ObservableCollection's change
        /// notifications.
        /// </summary>
        public UserControl4()
        {
            // InitializeComponent must run first because the following lines use dataGrid, which
            // it creates.
            this.InitializeComponent();
            self = this;
            dataGrid.ItemsSource = fiveDatas;
            this.DataContext = quoteData2;
            this.Loaded += UserControl4_Loaded;
            dataGrid.SelectionChanged += new SelectionChangedEventHandler(DataGrid_SelectionChanged);
            // Adds exactly ten empty rows; ClearData loops over indices 0 to 9 and relies on them
            // existing. The row at index 5 gets a one-unit top border, which draws a line between
            // the first five rows and the last five.
            for (int i = 0; i < 10; i++)
            {
                fiveDatas.Add(new FiveData());
                if (i == 5)
                {
                    fiveDatas[i].RowBorderThickness = new Thickness(0.0, 1, 0, 0);
                }
            }
            // SizeChanged keeps the ten rows filling the grid's height; OnFrameworkMessageEx below
            // acts on messages of the group registered here.
            this.SizeChanged += UserControl4_SizeChanged;
            I4Framework.Func.RegisterMessage(this, "OptionSheets_ChangeUnderlyingHot");
        }

        /// <summary>
        /// Copies the Price of the newly selected ladder row into the price box, where the limit
        /// buttons read it. When code clears the selection by setting SelectedIndex to -1
        /// (ChangeSymbol, ClearData), SelectedItem is null, and emptying the box is left to those
        /// callers.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(dataGrid.SelectedItem == null)
            {
                return;
            }

            string price = ((FiveData)dataGrid.SelectedItem).Price;
            textBox_price.Text = price;
        }
        /// <summary>
        /// Repeats the copy on mouse down because clicking a row that is already selected raises no
        /// SelectionChanged. Without it, a user who edited the price could not restore it from the
        /// same row.
        /// </summary>
        private void DataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (dataGrid.SelectedItem == null)
                {
                    return;
                }

                string price = ((FiveData)dataGrid.SelectedItem).Price;
                textBox_price.Text = price;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Maps an upper-cased order type name to its allowed time-in-force names, e.g. MARKET to
        /// [IOC, ROD]. It is static, so every instance shares one table, and GetOrderTypeMatrix
        /// clears and refills it.
        /// </summary>
        private static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        /// <summary>
        /// Order type used by both market buttons; GetOrderTypeMatrix resets it to 1, and NewOrder
        /// treats type 1 as a market order that reads the MARKET entry of the table.
        /// </summary>
        int order_type_market = 1;
        /// <summary>
        /// Rebuilds dict_orderTypeMatrix for the active symbol. When no trade account is set or the
        /// chosen symbol is empty, nothing changes, so the table keeps the previous symbol's
        /// entries. It is called on tab switch, on the hot-underlying message, from ChangeSymbol
        /// and before every order.
        /// </summary>
        public void GetOrderTypeMatrix()
        {
            try
            {
                if (MainControl.m_trade_account != null)
                {
                    order_type_market = 1;
                    // Button captions are reloaded from resources, with English text as the
                    // fallback when a key is missing.
                    btn_market_buy.Content = I4Framework.Func.GetResource("OptionSheets.k422", "Market Buy").ToString();
                    btn_market_sell.Content = I4Framework.Func.GetResource("OptionSheets.k423", "Market Sell").ToString();
                    string symbol = "";
                    // The same link flag the order buttons read picks the symbol: linked uses
                    // m_symbol and unlinked uses underlying_hot.
                    if (MainControl.self.uc4_symbol_link)
                    {
                        symbol = MainControl.self.m_symbol;
                    }
                    else
                    {
                        symbol = MainControl.self.underlying_hot;
                    }
                    if (symbol != "")
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, this, new string[] {
                            "[GetOrderTypeMatrix] brokerid=" + MainControl.m_trade_account.BrokerID +
                            " account=" + MainControl.m_trade_account.Account +
                            " symbol=" + symbol +
                            " GetOrderTypeMatrix start..." });
                        // Upper-casing the reply lets the later lookups for MARKET, 5LVLMKT, IOC,
                        // ROD and FOK match whatever casing the API returns.
                        string ret = MainControl.TradeAPI.GetOrderTypeMatrix(MainControl.m_trade_account.BrokerID, MainControl.m_trade_account.Account, symbol, 0).ToUpper();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, this, new string[] {
                            "[GetOrderTypeMatrix] brokerid=" + MainControl.m_trade_account.BrokerID + 
                            " account=" + MainControl.m_trade_account.Account + 
                            " symbol=" + symbol +
                            " GetOrderTypeMatrix=" + ret });
                        // Entries are separated by semicolons, each shaped NAME:TIF,TIF. For
                        // example, MARKET:IOC,ROD;5LVLMKT:ROD; gives MARKET -> [IOC, ROD] and
                        // 5LVLMKT -> [ROD], and the empty piece after the trailing semicolon is
                        // skipped. A repeated name keeps its last list. An entry with no colon
                        // throws on chunks[1]; the catch logs it, and because the table was
                        // cleared first it keeps only the entries read before that one.
                        dict_orderTypeMatrix.Clear();
                        List<string> list_matrix = ret.Split(';').ToList();
                        foreach (var matrix in list_matrix)
                        {
                            if (matrix != "")
                            {
                                var chunks = matrix.Split(':');
                                List<string> chunk = chunks[1].Split(',').ToList();
                                dict_orderTypeMatrix[chunks[0]] = chunk;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Last symbol ChangeSymbol acted on, compared to skip repeat calls; ClearData resets it to
        /// empty.
        /// </summary>
        public string old_symbol = "";
        /// <summary>
        /// In linked mode, wipes the ladder, the quote and MainControl's buy and sell
        /// leaves-quantity tables, clears the selection and price box, then reloads the order type
        /// table. In unlinked mode it returns right after reading underlying_hot and changes
        /// nothing.
        /// </summary>
        public void ChangeSymbol()
        {
            try
            {
                string symbol = "";
                if (MainControl.self.uc4_symbol_link)
                {
                    symbol = MainControl.self.m_symbol;
                }
                else
                {
                    symbol = MainControl.self.underlying_hot;
                    return;
                }
                if (symbol == old_symbol)
                {
                    return;
                }
                old_symbol = symbol;
                // ClearData empties the rows and quote fields first; the two MainControl
                // dictionaries are then emptied so no leaves quantities kept for the old symbol
                // remain.
                ClearData();
                if (MainControl.self != null)
                {
                    MainControl.self.dict_five_leaves_qty_buy.Clear();
                    MainControl.self.dict_five_leaves_qty_sell.Clear();
                }

                // Selection and text changes are queued to the dispatcher so they run on the UI
                // thread whichever thread called this. When it is called on the UI thread, they
                // run only after GetOrderTypeMatrix below and this method have returned.
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    (ThreadStart)(() =>
                    {
                        try
                        {
                            dataGrid.SelectedIndex = -1;
                            textBox_price.Text = "";
                        }
                        catch (Exception e)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                        }
                    }));

                GetOrderTypeMatrix();
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// 清除五檔資料與訂閱
        /// </summary>
        public void ClearData(bool clearHeader = false)
        {
            try
            {
                // Resetting old_symbol makes the next ChangeSymbol call treat any symbol as new.
                old_symbol = "";
                if (self != null)
                {
                    // Blanks all ten ladder rows through the static self instance and sets their
                    // LeavesQty to 0; indices 0 to 9 are the rows the constructor added.
                    for (int i = 0; i < 10; i++)
                    {
                        self.fiveDatas[i].Price = "";
                        self.fiveDatas[i].Volume = "";
                        self.fiveDatas[i].IV = "";
                        self.fiveDatas[i].LeavesQty = 0;
                    }
                }
                // Empties every quote text field and sets each listed colour code back to 0. The
                // object is changed in place rather than replaced, so it stays the DataContext.
                if (quoteData2 != null)
                {
                    quoteData2.Change = "";
                    quoteData2.TradingPrice = "";
                    quoteData2.TradingPriceChange = "";
                    quoteData2.HighPrice = "";
                    quoteData2.LowPrice = "";
                    quoteData2.TradeVolume = "";
                    quoteData2.Delta = "";
                    quoteData2.Gamma = "";
                    quoteData2.Theta = "";
                    quoteData2.Vega = "";
                    quoteData2.IV30 = "";
                    quoteData2.IV60 = "";
                    quoteData2.IV90 = "";
                    quoteData2.HV10 = "";
                    quoteData2.HV20 = "";
                    quoteData2.HV30 = "";
                    quoteData2.HV60 = "";
                    quoteData2.HV_W4 = "";
                    quoteData2.HV_W8 = "";
                    quoteData2.HV_W13 = "";

                    quoteData2.TradingPrice_Color = 0;
                    quoteData2.TradingPriceChange_Color = 0;
                    quoteData2.HighPrice_Color = 0;
                    quoteData2.LowPrice_Color = 0;
                    quoteData2.Delta_Color = 0;
                    quoteData2.Gamma_Color = 0;
                    quoteData2.Theta_Color = 0;
                    quoteData2.Vega_Color = 0;
                }

                // UI-only updates are posted to the dispatcher so ClearData can be called off the
                // UI thread. Setting SelectedIndex to -1 fires DataGrid_SelectionChanged with a
                // null item, which returns without touching the box.
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    (ThreadStart)(() =>
                    {
                        textBox_price.Text = "";
                        dataGrid.SelectedIndex = -1;
                    }));

                // The tab header is reset only when clearHeader is true; it falls back to a run of
                // spaces if the k402 resource is missing.
                if (clearHeader)
                {
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        (ThreadStart)(() =>
                        {
                            tabItem_header.Header = I4Framework.Func.GetResource("OptionSheets.k402", "      ");
                        }));
                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// The ten ladder rows bound to dataGrid; this class only changes fields of existing rows
        /// and never replaces the collection or its rows.
        /// </summary>
        public ObservableCollection<FiveData> fiveDatas = new ObservableCollection<FiveData>();
        /// <summary>
        /// Quote summary used as the DataContext; ClearData blanks its fields in place instead of
        /// assigning a new object, since a new object here would not reach the existing bindings.
        /// </summary>
        public QuoteData2 quoteData2 = new QuoteData2();

        /// <summary>
        /// Loaded can fire again each time the control is placed back into a visual tree, and every
        /// time it reapplies the link flag, the symbol, the quote and the field visibility.
        /// </summary>
        private void UserControl4_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedIndex 1 is the linked tab. The flag lives on MainControl, so
                // GetOrderTypeMatrix, the order buttons and the cancel methods all read the same
                // value.
                MainControl.self.uc4_symbol_link = (tabControl.SelectedIndex == 1) ? true : false;
                ChangeSymbol();
                MainControl.self.UpdateFiveQuote();

                // Linked mode shows the delta, vega, gamma and theta fields, and unlinked mode
                // shows the IV and HV fields instead; each pair of lines sets opposite visibility
                // from the one flag.
                textBlock_delta.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;
                textBlock_vega.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;
                textBlock_gamma.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;
                textBlock_theta.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;
                textBlock_iv30.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                textBlock_iv60.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                textBlock_iv90.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                textBlock_hv10.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                textBlock_hv20.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                textBlock_hv30.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                textBlock_hv60.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                // Columns[2] is shown only in linked mode; the grid needs at least three columns,
                // otherwise this throws and the catch logs it.
                dataGrid.Columns[2].Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Splits the grid height, less 25 units, evenly among the ten rows; e.g. an ActualHeight
        /// of 325 gives rows 30 units high. When the grid is 25 units tall or less, the result is
        /// not positive and the current RowHeight is kept.
        /// </summary>
        private void UserControl4_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double height = (dataGrid.ActualHeight - 25) / 10;
                if (height > 0.0)
                {
                    dataGrid.RowHeight = height;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Swallows copy, cut and paste on the text box, so text only enters by typing. Typed text
        /// passes through the PreviewTextInput filters below, and pasted text would not.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if ((e.Command == ApplicationCommands.Copy) || (e.Command == ApplicationCommands.Cut) || (e.Command == ApplicationCommands.Paste))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Marking the event handled discards the typed text, so only characters accepted by
        /// Common.IsTextAllowed_PosNum reach the price box.
        /// </summary>
        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }
        /// <summary>
        /// Same filter for the quantity box, using Common.IsTextAllowed_PosInt.
        /// </summary>
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Tick size of the active symbol, read again on every spin; 0 means it was missing or did
        /// not parse.
        /// </summary>
        decimal m_priceInterval;
        /// <summary>
        /// Steps the price box by one tick up or down. The text is converted to a long with
        /// ConvertToTrade, the tick size times 10,000,000,000 (truncated to long) is added or
        /// subtracted, and the sum is converted back with ConvertToDisplay. For example, a tick
        /// size of 0.05 moves the value by 500,000,000 per click. An empty box, a zero tick size or
        /// a negative tick size leaves the box unchanged.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int move = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    move = 1;
                }
                else
                {
                    move = -1;
                }
                string symbol = MainControl.self.m_symbol;
                if (!MainControl.self.uc4_symbol_link)
                {
                    symbol = MainControl.self.underlying_hot;
                }
                // TryParse leaves m_priceInterval at 0 on failure, and the check below turns that
                // into an early return.
                Decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbol).TickSize, out m_priceInterval);
                if (m_priceInterval == 0)
                {
                    return;
                }
                if (m_priceInterval > 0)
                {
                    try
                    {
                        // An empty box stays empty; the spinner has no starting price of its own.
                        if (textBox_price.Text != "")
                        {
                            // A conversion failure here is caught by the inner catch and logged,
                            // and the box keeps its old text.
                            long curPrice = TCoreAPI.Util.ConvertToTrade(symbol, textBox_price.Text);
                            long interval = (long)(m_priceInterval * 10000000000);
                            curPrice += move * interval;
                            string dispPrice = TCoreAPI.Util.ConvertToDisplay(symbol, curPrice);
                            textBox_price.Text = dispPrice;
                        }
                    }
                    catch (Exception error)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { error.Message + Environment.NewLine + error.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sends a limit buy (side 1, order type 2) for the quantity box value at the price box
        /// text. The price is parsed only to reject non-numeric text with the k430 dialog; NewOrder
        /// receives the original string, not the decimal. Reading intUpDown_qty.Value.Value throws
        /// when the quantity box is empty, and the catch logs it without sending an order.
        /// </summary>
        public void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int qty = intUpDown_qty.Value.Value;
                string priceStr = textBox_price.Text;
                Decimal price = 0;
                if (!Decimal.TryParse(priceStr, out price))
                {
                    MainControl.self.ShowDialogWindow("OptionSheets.k430");
                    return;
                }
                int side = 1;
                int orderType = 2;//LO
                string symbol = "";
                // Linked mode orders m_symbol and unlinked mode orders underlying_hot; an empty
                // symbol is dropped silently inside NewOrder.
                if (MainControl.self.uc4_symbol_link)
                {
                    symbol = MainControl.self.m_symbol;

                }
                else {
                    symbol = MainControl.self.underlying_hot;
                }
                
                NewOrder(MainControl.m_trade_account, symbol, priceStr, side, qty, orderType);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Sell counterpart of btn_buy_Click: the same validation and symbol choice, with side 2.
        /// </summary>
        public void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int qty = intUpDown_qty.Value.Value;
                string priceStr = textBox_price.Text;
                Decimal price = 0;
                if (!Decimal.TryParse(priceStr, out price))
                {
                    MainControl.self.ShowDialogWindow("OptionSheets.k430");
                    return;
                }
                int side = 2;
                int orderType = 2;//LO
                string symbol = "";
                if (MainControl.self.uc4_symbol_link)
                {
                    symbol = MainControl.self.m_symbol;

                }
                else
                {
                    symbol = MainControl.self.underlying_hot;
                }

                NewOrder(MainControl.m_trade_account, symbol, priceStr, side, qty, orderType);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sends a market buy. The order type comes from order_type_market and an empty price
        /// string is passed, so the price box is neither validated nor used.
        /// </summary>
        public void btn_market_buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int qty = intUpDown_qty.Value.Value;
                string priceStr = textBox_price.Text;
                int side = 1;
                int orderType = order_type_market;
                string symbol = "";
                if (MainControl.self.uc4_symbol_link)
                {
                    symbol = MainControl.self.m_symbol;

                }
                else
                {
                    symbol = MainControl.self.underlying_hot;
                }

                NewOrder(MainControl.m_trade_account, symbol, "", side, qty, orderType);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Market sell counterpart of btn_market_buy_Click, with side 2.
        /// </summary>
        public void btn_market_sell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int qty = intUpDown_qty.Value.Value;
                string priceStr = textBox_price.Text;
                int side = 2;
                int orderType = order_type_market;
                string symbol = "";
                if (MainControl.self.uc4_symbol_link)
                {
                    symbol = MainControl.self.m_symbol;

                }
                else
                {
                    symbol = MainControl.self.underlying_hot;
                }

                NewOrder(MainControl.m_trade_account, symbol, "", side, qty, orderType);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Cancels every cancellable order on one side for the active symbol, using the rows of
        /// UserControl3's report grid. A row qualifies when BtnEnable is true, its Side matches and
        /// its Symbol equals the active symbol. The Contains check adds each ReportID only once.
        /// </summary>
        public void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> cancel_list = new List<string>();
                List<string> light_cancel_list = new List<string>();
                Button btn = sender as Button;
                string symbol = MainControl.self.m_symbol;
                if (!MainControl.self.uc4_symbol_link)
                {
                    symbol = MainControl.self.underlying_hot;
                }
                // A Tag of BUY matches Side 1 rows and SELL matches Side 2 rows; any other Tag
                // collects nothing. A sender that is not a Button, or a null Tag, throws, and the
                // catch logs it with nothing cancelled.
                if (btn.Tag.ToString() == "BUY")
                {
                    if (UserControl3.self != null)
                    {
                        foreach (var item in UserControl3.self.dataGrid.Items)
                        {
                            if (((ReportData)item).BtnEnable && ((ReportData)item).Side == 1 && ((ReportData)item).Symbol == symbol
                                && !cancel_list.Contains(((ReportData)item).ReportID))
                            {
                                // Rows with SlicedType above 0 are inserted at the front and other
                                // rows appended; e.g. rows A (plain), B (sliced), C (plain) give
                                // the list [B, A, C].
                                if (((ReportData)item).SlicedType > 0)
                                {
                                    cancel_list.Insert(0, ((ReportData)item).ReportID);
                                }
                                else
                                {
                                    cancel_list.Add(((ReportData)item).ReportID);
                                }
                            }
                        }
                    }
                }
                else if (btn.Tag.ToString() == "SELL")
                {
                    if (UserControl3.self != null)
                    {
                        foreach (var item in UserControl3.self.dataGrid.Items)
                        {
                            if (((ReportData)item).BtnEnable && ((ReportData)item).Side == 2 && ((ReportData)item).Symbol == symbol
                                && !cancel_list.Contains(((ReportData)item).ReportID))
                            {
                                if (((ReportData)item).SlicedType > 0)
                                {
                                    cancel_list.Insert(0, ((ReportData)item).ReportID);
                                }
                                else
                                {
                                    cancel_list.Add(((ReportData)item).ReportID);
                                }
                            }
                        }
                    }
                }
                // Parallel.ForEach gives no ordering guarantee, so putting sliced rows first only
                // affects when they are handed to the loop, not when their cancels finish.
                // CancelReport posts a modal dialog to the UI thread when a cancel returns an
                // error code.
                Parallel.ForEach(cancel_list, reportID =>
                {
                    CancelReport(reportID);
                });
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Cancels one order through TradeAPI.CancelOrder and logs the return code. A negative code
        /// becomes a resource key, e.g. -3 becomes CancelOrder.k-3. When that resource has text, a
        /// modal dialog showing it is posted to the UI thread, because this method may run on
        /// Parallel.ForEach worker threads. Codes of zero or above, and codes with no resource
        /// text, show nothing.
        /// </summary>
        private void CancelReport(string reportID)
        {
            try
            {
                int ret = 0;
                if (MainControl.TradeAPI != null)
                {
                    ret = MainControl.TradeAPI.CancelOrder(reportID, "");//委託編號 報價編號
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, this, new string[] { "[CancelReport] reportID=" + reportID + " return=" + ret });
                    if (ret < 0)
                    {
                        string errorStr = I4Framework.Func.GetResource("CancelOrder.k" + ret, "").ToString();
                        if (errorStr != "")
                        {
                            this.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                (ThreadStart)(() =>
                                {
                                    try
                                    {
                                        TCoreAPI.DialogWindow w_dialog = new TCoreAPI.DialogWindow(false);
                                        w_dialog.Owner = System.Windows.Application.Current.MainWindow;
                                        w_dialog.txtBlock1.Text = errorStr;
                                        // Hiding the No button and zeroing the OK button's margin
                                        // leaves a single OK button in the dialog.
                                        w_dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                                        w_dialog.btn_ok.Margin = new Thickness(0);
                                        w_dialog.ShowDialog();
                                    }
                                    catch (Exception e)
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                                    }
                                }));
                        }
                    }
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, this, new string[] { "[CancelReport] no TradeAPI" });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Builds and submits one order. An empty symbol returns silently, and a null account shows
        /// the k01 dialog. The order type table is refreshed first, so time-in-force choices follow
        /// the current symbol. Symbols starting with TC.S become an NOPStock sent with NewOrder2(8,
        /// ...), and all others become an NOPFutOpt sent with NewOrder2(9, ...).
        /// </summary>
        private void NewOrder(TCTradeWrapperAPILib.ADIAccount account, string symbol, string price, int side, int qty, int orderType)
        {
            try
            {
                if (symbol == "")
                {
                    return;
                }
                if (account == null)
                {
                    MainControl.self.ShowDialogWindow("OrderConfirmWindow.DialogWindow.k01");
                    return;
                }

                GetOrderTypeMatrix();

                if (symbol.StartsWith("TC.S"))
                {
                    TCTradeWrapperAPILib.NOPStock stock = new TCTradeWrapperAPILib.NOPStock() as TCTradeWrapperAPILib.NOPStock;
                    stock.Symbol = symbol;
                    stock.Side = side;
                    // The price string goes through ConvertToTrade and the resulting long is sent
                    // as its text; market orders arrive here with an empty price string.
                    stock.Price = TCoreAPI.Util.ConvertToTrade(symbol, price).ToString();
                    stock.Account = account.Account;
                    stock.BrokerID = account.BrokerID;
                    stock.OrderQty = qty;
                    stock.OrderType = orderType;
                    // In both branches the time-in-force codes are 1 for ROD, 2 for IOC and 3 for
                    // FOK. Limit orders (type 2) always get 1.
                    if (orderType == 2)
                    {
                        stock.TimeInForce = 1;//預設ROD "IOC";"ROD";"FOK";"FAK"
                    }
                    else if (orderType == 1)
                    {
                        // Market orders (type 1) first ask the API for a message about market
                        // orders for the account, keyed as BrokerID-Account, and this symbol. A
                        // non-empty reply is shown in a dialog; an explicit false result drops the
                        // order, while true or a null result continues.
                        string ret = MainControl.TradeAPI.GetNoMarketTrans(account.BrokerID + "-" + account.Account, symbol);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, this, new string[] {
                                "GetNoMarketTrans acc=" + account.BrokerID + "-" + account.Account
                                + " symbol=" + symbol + " ret=" + ret });
                        if (!string.IsNullOrEmpty(ret))
                        {
                            Window marketMessageDialog = TCoreAPI.Util.ShowMarketDialogMessage(ret, null, symbol);
                            if (marketMessageDialog.DialogResult != null
                                && (bool)!marketMessageDialog.DialogResult)
                            {
                                return;
                            }
                        }

                        // For MARKET, the first allowed name in the order IOC, ROD, FOK wins; e.g.
                        // a list of [ROD, FOK] gives 1. With no MARKET entry, or none of the three
                        // names in it, TimeInForce is not assigned here.
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> matrix = dict_orderTypeMatrix["MARKET"];
                            if (matrix.Contains("IOC"))
                            {
                                stock.TimeInForce = 2;
                            }
                            else if (matrix.Contains("ROD"))
                            {
                                stock.TimeInForce = 1;//預設ROD "IOC";"ROD";"FOK";"FAK"
                            }
                            else if (matrix.Contains("FOK"))
                            {
                                stock.TimeInForce = 3;
                            }
                        }
                    }
                    else if (orderType == 22)
                    {
                        // Order type 22 reads the 5LVLMKT entry and prefers ROD, then IOC, then
                        // FOK, so its first two choices are swapped compared with MARKET.
                        if (dict_orderTypeMatrix.ContainsKey("5LVLMKT"))
                        {
                            List<string> matrix = dict_orderTypeMatrix["5LVLMKT"];
                            if (matrix.Contains("ROD"))
                            {
                                stock.TimeInForce = 1;//預設ROD "IOC";"ROD";"FOK";"FAK"
                            }
                            else if (matrix.Contains("IOC"))
                            {
                                stock.TimeInForce = 2;
                            }
                            else if (matrix.Contains("FOK"))
                            {
                                stock.TimeInForce = 3;
                            }
                        }
                    }
                    // Tags the order with the application name resource, the member ID and the
                    // fixed label OrderTicket.
                    stock.Strategy = I4Framework.Func.GetResource("App.Name", "").ToString();
                    stock.UserKey1 = TCoreAPI.Member.MemberID;
                    stock.UserKey3 = "OrderTicket";
                    // The result code is only written to the log; no dialog reports a rejected
                    // order.
                    int result = MainControl.TradeAPI.NewOrder2(8, stock);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, this, new string[] {
                                "[NewOrder] ret=" + result
                                + " ●[Symbol]" + stock.Symbol + " ●[BrokerID]" + stock.BrokerID + " ●[Account]" + stock.Account
                                + " ●[OrderQty]" + stock.OrderQty + " ●[UserKey1]" + stock.UserKey1 + " ●[UserKey2]" + stock.UserKey2
                                + " ●[Side]" + stock.Side + " ●[OrderType]" + stock.OrderType + " ●[TimeInForce]" + stock.TimeInForce
                                + " ●[Price]" + stock.Price + " ●[StopPrice]" + stock.StopPrice + " ●[TouchPrice]" + stock.TouchPrice + " ●[TouchField]" + stock.TouchField + " ●[TouchCondition]" + stock.TouchCondition
                                + " ●[GroupType]" + stock.GroupType + " ●[GroupID]" + stock.GroupID + " ●[ExtCommands]" + stock.ExtCommands + " ●[Synthetic]" + stock.Synthetic + " ●[SlicedType]" + stock.SlicedType + " ●[DiscloseQty]" + stock.DiscloseQty
                    });
                }
                else
                {
                    // Follows the same steps as the stock branch with an NOPFutOpt instead, adding
                    // PositionEffect 4.
                    TCTradeWrapperAPILib.NOPFutOpt futOpt = new TCTradeWrapperAPILib.NOPFutOpt() as TCTradeWrapperAPILib.NOPFutOpt;
                    futOpt.Symbol = symbol;
                    futOpt.Side = side;
                    futOpt.Price = TCoreAPI.Util.ConvertToTrade(symbol, price).ToString();
                    futOpt.PositionEffect = 4;
                    futOpt.Account = account.Account;
                    futOpt.BrokerID = account.BrokerID;
                    futOpt.OrderQty = qty;
                    futOpt.OrderType = orderType;
                    if (orderType == 2)
                    {
                        futOpt.TimeInForce = 1;//預設ROD "IOC";"ROD";"FOK";"FAK"
                    }
                    else if (orderType == 1)
                    {
                        // Same market-message check as the stock branch: an explicit false result
                        // from the dialog drops the order.
                        string ret = MainControl.TradeAPI.GetNoMarketTrans(account.BrokerID + "-" + account.Account, symbol);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, this, new string[] {
                                "GetNoMarketTrans acc=" + account.BrokerID + "-" + account.Account
                                + " symbol=" + symbol + " ret=" + ret });
                        if (!string.IsNullOrEmpty(ret))
                        {
                            Window marketMessageDialog = TCoreAPI.Util.ShowMarketDialogMessage(ret, null, symbol);
                            if (marketMessageDialog.DialogResult != null
                                && (bool)!marketMessageDialog.DialogResult)
                            {
                                return;
                            }
                        }

                        // Same MARKET preference as the stock branch: IOC, then ROD, then FOK.
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> matrix = dict_orderTypeMatrix["MARKET"];
                            if (matrix.Contains("IOC"))
                            {
                                futOpt.TimeInForce = 2;
                            }
                            else if (matrix.Contains("ROD"))
                            {
                                futOpt.TimeInForce = 1;//預設ROD "IOC";"ROD";"FOK";"FAK"
                            }
                            else if (matrix.Contains("FOK"))
                            {
                                futOpt.TimeInForce = 3;
                            }
                        }
                    }
                    else if (orderType == 22)
                    {
                        if (dict_orderTypeMatrix.ContainsKey("5LVLMKT"))
                        {
                            List<string> matrix = dict_orderTypeMatrix["5LVLMKT"];
                            if (matrix.Contains("ROD"))
                            {
                                futOpt.TimeInForce = 1;//預設ROD "IOC";"ROD";"FOK";"FAK"
                            }
                            else if (matrix.Contains("IOC"))
                            {
                                futOpt.TimeInForce = 2;
                            }
                            else if (matrix.Contains("FOK"))
                            {
                                futOpt.TimeInForce = 3;
                            }
                        }
                    }
                    futOpt.Strategy = I4Framework.Func.GetResource("App.Name", "").ToString();
                    futOpt.UserKey1 = TCoreAPI.Member.MemberID;
                    futOpt.UserKey3 = "OrderTicket";
                    // Unlike the stock branch this submits with 9, and its log line adds Side1,
                    // Side2, PositionEffect and SpreadType.
                    int result = MainControl.TradeAPI.NewOrder2(9, futOpt);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, this, new string[] {
                                "[NewOrder] ret=" + result
                                + " ●[Symbol]" + futOpt.Symbol + " ●[BrokerID]" + futOpt.BrokerID + " ●[Account]" + futOpt.Account
                                + " ●[OrderQty]" + futOpt.OrderQty + " ●[UserKey1]" + futOpt.UserKey1 + " ●[UserKey2]" + futOpt.UserKey2
                                + " ●[Side]" + futOpt.Side + " ●[Side1]" + futOpt.Side1 + " ●[Side2]" + futOpt.Side2  + " ●[OrderType]" + futOpt.OrderType + " ●[PositionEffect]" + futOpt.PositionEffect + " ●[TimeInForce]" + futOpt.TimeInForce
                                + " ●[Price]" + futOpt.Price + " ●[StopPrice]" + futOpt.StopPrice + " ●[TouchPrice]" + futOpt.TouchPrice + " ●[TouchField]" + futOpt.TouchField + " ●[TouchCondition]" + futOpt.TouchCondition
                                + " ●[GroupType]" + futOpt.GroupType + " ●[GroupID]" + futOpt.GroupID + " ●[ExtCommands]" + futOpt.ExtCommands + " ●[Synthetic]" + futOpt.Synthetic + " ●[SlicedType]" + futOpt.SlicedType + " ●[DiscloseQty]" + futOpt.DiscloseQty + " ●[SpreadType]" + futOpt.SpreadType
                    });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// MainControl.inInputFocus is true while the price box holds keyboard focus. When focus
        /// moves from the price box to the quantity box, WPF raises LostKeyboardFocus before
        /// GotKeyboardFocus, so the flag ends true.
        /// </summary>
        private void textBox_price_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = true;
        }

        private void textBox_price_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = false;
        }

        /// <summary>
        /// Same flag for the quantity box, so it stays true while either input is focused.
        /// </summary>
        private void intUpDown_qty_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = true;
        }

        private void intUpDown_qty_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = false;
        }

        /// <summary>
        /// Handles a tab switch. Index 1 links to m_symbol and any other tab uses underlying_hot.
        /// The symbol is reapplied, the data cleared and the quote refreshed; when line is
        /// non-null, the field visibility, quantity settings and order type table are also redone.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MainControl.self.uc4_symbol_link = (tabControl.SelectedIndex == 1) ? true : false;
                ChangeSymbol();
                // ClearData runs after ChangeSymbol, so the data is also blanked when switching
                // into unlinked mode, where ChangeSymbol returns without clearing.
                ClearData();
                MainControl.self.UpdateFiveQuote();
                
                if (line != null)
                {
                    textBlock_delta.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;
                    textBlock_vega.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;
                    textBlock_gamma.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;
                    textBlock_theta.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;
                    textBlock_iv30.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                    textBlock_iv60.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                    textBlock_iv90.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                    textBlock_hv10.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                    textBlock_hv20.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                    textBlock_hv30.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                    textBlock_hv60.Visibility = MainControl.self.uc4_symbol_link ? Visibility.Collapsed : Visibility.Visible;
                    dataGrid.Columns[2].Visibility = MainControl.self.uc4_symbol_link ? Visibility.Visible : Visibility.Collapsed;

                    // ChangeSettingByUnderlyingHotType overwrites the quantity box, so switching
                    // tabs discards any quantity entered before.
                    ChangeSettingByUnderlyingHotType();
                    GetOrderTypeMatrix();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Acts only on the OptionSheets_ChangeUnderlyingHot group registered in the constructor:
        /// it refreshes the quantity settings and the order type table for the new underlying.
        /// Other groups are ignored, and a null Group throws in ToString and is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionSheets_ChangeUnderlyingHot")
                {
                    ChangeSettingByUnderlyingHotType();
                    GetOrderTypeMatrix();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sets the quantity box for the active mode. In unlinked mode, with an underlying starting
        /// TC.S., the quantity steps by 100 from a minimum of 100, is set to 100 and gets the k429
        /// label. Otherwise it steps by 1 from a minimum of 1. Either way the current value is
        /// overwritten.
        /// </summary>
        private void ChangeSettingByUnderlyingHotType()
        {
            try
            {
                if (!MainControl.self.uc4_symbol_link &&
                    MainControl.self.underlying_hot.StartsWith("TC.S."))
                {
                    textBlock_qty.Text = I4Framework.Func.GetResource("OptionSheets.k429", "Qty").ToString();
                    intUpDown_qty.Increment = 100;
                    intUpDown_qty.Value = 100;
                    intUpDown_qty.Minimum = 100;
                }
                else
                {
                    textBlock_qty.Text = I4Framework.Func.GetResource("OptionSheets.k419", "Qty").ToString();
                    intUpDown_qty.Increment = 1;
                    intUpDown_qty.Value = 1;
                    intUpDown_qty.Minimum = 1;
                }

                // Unlinked mode splits out_grid's first two columns evenly, while linked mode
                // gives them 1.2 and 1 shares. That is about 55% and 45% of the width the two
                // columns share.
                if (!MainControl.self.uc4_symbol_link)
                {
                    out_grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    out_grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    out_grid.ColumnDefinitions[0].Width = new GridLength(1.2, GridUnitType.Star);
                    out_grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                } 
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Cancels every cancellable order at one price, on both sides, for the active symbol.
        /// Prices are compared as decimals, so 12.5 and 12.50 match; a row whose OrderPrice does
        /// not parse is skipped, and an unparsable price argument cancels nothing. Sliced rows go
        /// first and IDs are deduplicated as in btn_cancel_Click.
        /// </summary>
        public void CancelOrderByPrice(string price)
        {
            try
            {
                List<string> cancel_list = new List<string>();
                List<string> light_cancel_list = new List<string>();
                string symbol = MainControl.self.m_symbol;
                if (!MainControl.self.uc4_symbol_link)
                {
                    symbol = MainControl.self.underlying_hot;
                }

                Decimal priceDecimal = 0;
                if(Decimal.TryParse(price, out priceDecimal))
                {
                    if (UserControl3.self != null)
                    {
                        foreach (var item in UserControl3.self.dataGrid.Items)
                        {
                            if (((ReportData)item).BtnEnable && ((ReportData)item).Symbol == symbol)
                            {
                                Decimal orderPrice = 0;
                                if(Decimal.TryParse(((ReportData)item).OrderPrice, out orderPrice) && priceDecimal == orderPrice 
                                    && !cancel_list.Contains(((ReportData)item).ReportID))
                                {
                                    if (((ReportData)item).SlicedType > 0)
                                    {
                                        cancel_list.Insert(0, ((ReportData)item).ReportID);
                                    }
                                    else
                                    {
                                        cancel_list.Add(((ReportData)item).ReportID);
                                    }
                                }
                            }
                        }
                    }
                    // As with the side cancel, Parallel.ForEach gives no completion order, and
                    // failures surface only through CancelReport's dialogs and log.
                    Parallel.ForEach(cancel_list, reportID =>
                    {
                        CancelReport(reportID);
                    });
                }
                
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The clicked Grid's Tag holds the price whose orders are cancelled; a null Tag throws in
        /// ToString and is logged.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string price = ((Grid)sender).Tag.ToString();
                CancelOrderByPrice(price);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

    }
}
