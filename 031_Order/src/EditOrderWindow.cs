/*
 * Lets the user change the price, stop price or quantity of one working order taken from a
 * ReportData, then sends the change through the trade API as a replace request. The constructor
 * copies the report into an EditOrderData bound as DataContext, chooses the quantity step and
 * price tick, and shows only the fields that the order type uses. Quote callbacks fill in the
 * limit-price fields for the symbol or its two legs. btn_edit_Click reads those fields and the
 * edited values, works out which kind of change was made, and checks the price and quantity. It
 * then calls the static ChangeOrderPriceVolume, which builds the replace order and shows any error
 * the API returns.
 */
namespace Order {
    using System;
    using System.Runtime.CompilerServices;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    /// <summary>
    /// EditOrderWindow
    /// </summary>
    public partial class EditOrderWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Order type codes as they appear in ReportData.OrderType; they drive which fields are
        /// visible and which branch btn_edit_Click takes.
        /// </summary>
        private const int ORDER_TYPE_MARKET = 1;
        
        private const int ORDER_TYPE_LIMIT = 2;
        
        private const int ORDER_TYPE_STOP = 3;
        
        private const int ORDER_TYPE_STOPLIMIT = 4;
        
        private const int ORDER_TYPE_MIT = 7;
        
        private const int ORDER_TYPE_MITLIMIT = 8;
        
        /// <summary>
        /// Bound as the window's DataContext, so the spinners and text boxes read and write these
        /// values; btn_edit_Click compares them against the untouched report.
        /// </summary>
        private EditOrderData editData = new EditOrderData();
        
        /// <summary>
        /// The order being edited, kept unchanged so btn_edit_Click can tell what the user altered;
        /// a null report skips all setup in the constructor.
        /// </summary>
        private ReportData report;
        
        /// <summary>
        /// Limit prices for each leg of a two-leg order, and for the single symbol below; all start
        /// at long.MinValue, and btn_edit_Click skips a limit check while a field still holds that
        /// value.
        /// </summary>
        private decimal SymbolAUpper = new decimal(-9223372036854775808);
        
        private decimal SymbolBUpper = new decimal(-9223372036854775808);
        
        private decimal SymbolALower = new decimal(-9223372036854775808);
        
        private decimal SymbolBLower = new decimal(-9223372036854775808);
        
        private decimal SymbolUpper = new decimal(-9223372036854775808);
        
        private decimal SymbolLower = new decimal(-9223372036854775808);
        
        /// <summary>
        /// Price step used by the price and stop price spinners; it stays 0 when no tick size
        /// parses, and then both spinners do nothing.
        /// </summary>
        private decimal m_priceInterval = 0;

        /// <summary>
        /// Quote connection handle passed to TCoreAPI.Quote.SubSymbol; nothing shown in this class
        /// assigns it.
        /// </summary>
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;

        /// <summary>
        /// Quantity step and lower bound for the quantity spinner: 1 for futures and options, 100
        /// for equities and warrants, or the bond trading unit for the order's side.
        /// </summary>
        private int unit = 1;

        /// <summary>
        /// Setup runs in this order: copy the report into editData, pick the quantity unit, pick
        /// the tick size, then set field visibility; the event handlers are attached only after
        /// InitializeComponent and the copy, so they never see a half-filled editData.
        /// </summary>
        public EditOrderWindow(ReportData rd) {
            this.InitializeComponent();

            this.KeyDown += new KeyEventHandler(EditOrderWindow_KeyDown);
            this.DataContext = editData;

            this.Icon = I4Framework.Prop.MainWindow.Icon;

            report = rd;

            // With a null report none of the fields are set and the window keeps its XAML
            // defaults.
            if (report != null)
            {
                editData.StrikePrice = report.StrikePrice;                  //履約價
                editData.Contract = report.Product;                        //契約
                editData.OrderType = report.OrderType;                      //委託類型
                editData.OrderTypeString = report.OrderTypeString;
                editData.TimeInForce = report.TimeInForce;                  //委託效期
                editData.TimeInForceString = report.TimeInForceString;
                editData.StopPrice = report.StopPrice;                      //觸價
                editData.Price = report.OrderPrice;                          //委託價格
                editData.Qty = report.LeavesQty;                            //委託量

                // Symbols starting with "TC.S." take the bond or equity path; every other symbol
                // uses a unit of 1.
                if (rd.Symbol.StartsWith("TC.S."))      //BONDS
                {
                    string type = TCoreAPI.Util.GetBondsType(rd.Symbol);
                    int longtradeunit = TCoreAPI.Util.GetBondsLongTradingUnit(rd.Symbol);
                    int shortradeunit = TCoreAPI.Util.GetBondsShortTradingUnit(rd.Symbol);
                    // A non-empty bond type means a bond whose unit depends on side: "1" uses the
                    // long unit and "2" the short unit; any other side value leaves unit at 1.
                    if (type != "")
                    {//輸入限制交易單位數值
                        if (report.BuySellForEditOrderWindow == "1")
                        {
                            unit = longtradeunit;
                        }
                        else if (report.BuySellForEditOrderWindow == "2")
                        {
                            unit = shortradeunit;
                        }
                    }
                    else
                    {// Equity / Warrant
                        unit = 100;
                    }
                    // The minimum is 1 even when unit is larger, so a quantity below unit can
                    // still be typed; buttonSpinner_qty_Spin clamps to unit instead.
                    this.intUpDown_qty.Minimum = 1;
                    this.intUpDown_qty.Increment = unit;
                }
                else //(FUTURE, OPTION)
                {
                    unit = 1;
                    this.intUpDown_qty.Minimum = 1;
                    this.intUpDown_qty.Increment = unit;
                }
                // A remaining quantity smaller than one unit cannot be stepped, so the spinner is
                // disabled; for example 50 left with a unit of 100 disables it, while 300 left
                // keeps it on.
                if (editData.Qty < unit)
                {
                    this.buttonSpinner_qty.IsEnabled = false;
                }
                else
                {
                    this.buttonSpinner_qty.IsEnabled = true;
                }

                // Market orders carry no price, so the price entry is disabled as well as hidden
                // further down.
                if (editData.OrderType == ORDER_TYPE_MARKET)
                {
                    this.buttonSpinner_price.IsEnabled = false;
                    this.text_price.IsEnabled = false;
                }

                // An empty strike price means the product is not an option, so the strike price
                // row is hidden.
                if (editData.StrikePrice == "")
                {
                    this.title_strikeprice.Visibility = Visibility.Collapsed;
                    this.text_strikeprice.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.title_strikeprice.Visibility = Visibility.Visible;
                    this.text_strikeprice.Visibility = Visibility.Visible;
                }

                // Single-leg orders take the tick size of the symbol itself; a tick size that does
                // not parse leaves m_priceInterval at 0.
                if (report.SymbolA == "" && report.SymbolB == "")
                {
                    TCoreAPI.Util.InstrumentInfo ii = TCoreAPI.Util.GetInstrumentInfo(report.Symbol);
                    string tsA = ii.TickSize;
                    decimal.TryParse(tsA, out m_priceInterval);
                }
                else
                {
                    // For two-leg orders the smaller positive tick of the two legs is used, so the
                    // spinner can reach every price either leg allows; for example ticks 0.5 and
                    // 0.25 give 0.25, and ticks 0.5 and unparsable give 0.5.
                    string tsA = "";
                    string tsB = "";
                    if (report.SymbolA != "")
                    {
                        TCoreAPI.Util.InstrumentInfo iiA = TCoreAPI.Util.GetInstrumentInfo(report.SymbolA);
                        tsA = iiA.TickSize;                        
                    }
                    if (report.SymbolB != "")
                    {
                        tsB = TCoreAPI.Util.GetInstrumentInfo(report.SymbolB).TickSize;
                    }
                    decimal intervalA = 0;
                    decimal intervalB = 0;
                    decimal.TryParse(tsA, out intervalA);
                    decimal.TryParse(tsB, out intervalB);

                    if (intervalA > 0 && intervalB > 0)
                    {
                        m_priceInterval = Math.Min(intervalA, intervalB);
                    }
                    else if (intervalA > 0)
                    {
                        m_priceInterval = intervalA;
                    }
                    else if (intervalB > 0)
                    {
                        m_priceInterval = intervalB;
                    }
                }

                // Stop and MIT types, with or without a limit, show the trigger price row; its
                // label reads Stop Price for stop types and Touch Price for MIT types.
                if (report.OrderType == ORDER_TYPE_STOP ||
                    report.OrderType == ORDER_TYPE_STOPLIMIT ||
                    report.OrderType == ORDER_TYPE_MIT ||
                    report.OrderType == ORDER_TYPE_MITLIMIT)
                {
                    this.title_stopPrice.Visibility = Visibility.Visible;
                    this.buttonSpinner_stopPrice.Visibility = Visibility.Visible;

                    if (report.OrderType == ORDER_TYPE_STOP || report.OrderType == ORDER_TYPE_STOPLIMIT)
                    {
                        this.title_stopPrice.Text = I4Framework.Func.GetResource("EditOrder.k10", "Stop Price").ToString();
                    }
                    else 
                    {
                        this.title_stopPrice.Text = I4Framework.Func.GetResource("EditOrder.k11", "Touch Price").ToString();
                    }
                }
                else
                {
                    this.title_stopPrice.Visibility = Visibility.Collapsed;
                    this.buttonSpinner_stopPrice.Visibility = Visibility.Collapsed;
                }
                // Only types that carry a limit price show the price row; btn_edit_Click uses the
                // visibility of these spinners to decide which price limits to check.
                if (report.OrderType == ORDER_TYPE_LIMIT ||
                    report.OrderType == ORDER_TYPE_STOPLIMIT ||
                    report.OrderType == ORDER_TYPE_MITLIMIT)
                {
                    this.title_price.Visibility = Visibility.Visible;
                    this.buttonSpinner_price.Visibility = Visibility.Visible;
                }
                else
                {
                    this.title_price.Visibility = Visibility.Collapsed;
                    this.buttonSpinner_price.Visibility = Visibility.Collapsed;
                }
            }
            
            // QuoteAPI is always null here, so a background thread running ConnectQuoteAPI is always started.
            // The limit fields stay at the marker until quote data comes back.
            if (QuoteAPI == null) {
                new Thread(new ThreadStart(this.ConnectQuoteAPI)).Start();
            }
            
            // The buttons and spinners are wired here in code, after the data is loaded.
            this.intUpDown_qty.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_qty_ValueChanged);
            this.btn_edit.Click += new System.Windows.RoutedEventHandler(this.btn_edit_Click);
            this.btn_cancel.Click += new System.Windows.RoutedEventHandler(this.btn_cancel_Click);
            this.buttonSpinner_price.Spin += new System.EventHandler<Xceed.Wpf.Toolkit.SpinEventArgs>(this.buttonSpinner_price_Spin);
            this.buttonSpinner_stopPrice.Spin += new System.EventHandler<Xceed.Wpf.Toolkit.SpinEventArgs>(buttonSpinner_stopPrice_Spin);
            this.buttonSpinner_qty.Spin += new System.EventHandler<Xceed.Wpf.Toolkit.SpinEventArgs>(buttonSpinner_qty_Spin);

            // The dark theme swaps in the BlackWindow style from resources and shows the separator
            // line.
            if (Common.AppExtendedResources == "Dark") {
                Style myDefinedStyle = I4Framework.Func.GetResource("BlackWindow", null) as Style;
                this.Style = myDefinedStyle;
                this.line.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Connection status callback: message type 2 with code 1 is logged as connected, and only
        /// then are the symbols subscribed, so limit prices can arrive.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if ( MsgType == 2 && MsgCode !=0 && MsgCode == 1 ) {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] {"CONNECT_STATUS_CONNECTED "});
                this.SubSymbol();
            }
        }

        /// <summary>
        /// Quote callback that records the lower and upper limit prices; only data type 1 is used,
        /// and security types 1, 2 and 3 are read as stock, future and option quotes.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 1)
                {
                    switch (SecurityType)
                    {
                        case 1:
                            {
                                TCQuoteWrapperAPILib.QuoteDataStock pQuoteInfo = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                                string symbol = pQuoteInfo.Symbol;
                                // The checks for Symbol, SymbolA and SymbolB are independent, so
                                // one quote can fill more than one set of limit fields if the
                                // symbols match.
                                if (report.Symbol == symbol)
                                {
                                    SymbolLower = (decimal)(pQuoteInfo.LowerLimitPrice);
                                    SymbolUpper = (decimal)(pQuoteInfo.UpperLimitPrice);
                                }

                                if (report.SymbolA == symbol)
                                {
                                    SymbolALower = (decimal)(pQuoteInfo.LowerLimitPrice);
                                    SymbolAUpper = (decimal)(pQuoteInfo.UpperLimitPrice);
                                }
                                if (report.SymbolB == symbol)
                                {
                                    SymbolBLower = (decimal)(pQuoteInfo.LowerLimitPrice);
                                    SymbolBUpper = (decimal)(pQuoteInfo.UpperLimitPrice);
                                }
                            }
                            break;
                        case 2:
                            {
                                TCQuoteWrapperAPILib.QuoteDataFuture pQuoteInfo = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                                string symbol = pQuoteInfo.Symbol;
                                if (report.Symbol == symbol)
                                {
                                    SymbolLower = (decimal)(pQuoteInfo.LowerLimitPrice);
                                    SymbolUpper = (decimal)(pQuoteInfo.UpperLimitPrice);
                                }
                                if (report.SymbolA == symbol)
                                {
                                    SymbolALower = (decimal)(pQuoteInfo.LowerLimitPrice);
                                    SymbolAUpper = (decimal)(pQuoteInfo.UpperLimitPrice);
                                }
                                if (report.SymbolB == symbol)
                                {
                                    SymbolBLower = (decimal)(pQuoteInfo.LowerLimitPrice);
                                    SymbolBUpper = (decimal)(pQuoteInfo.UpperLimitPrice);
                                }
                            }
                            break;
                        case 3:
                            {
                                TCQuoteWrapperAPILib.QuoteDataOption pQuoteInfo = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                                string symbol = pQuoteInfo.Symbol;
                                if (report.Symbol == symbol)
                                {
                                    SymbolLower = (decimal)(pQuoteInfo.LowerLimitPrice);
                                    SymbolUpper = (decimal)(pQuoteInfo.UpperLimitPrice);
                                }
                                if (report.SymbolA == symbol)
                                {
                                    SymbolALower = (decimal)(pQuoteInfo.LowerLimitPrice);
                                    SymbolAUpper = (decimal)(pQuoteInfo.UpperLimitPrice);
                                }
                                if (report.SymbolB == symbol)
                                {
                                    SymbolBLower = (decimal)(pQuoteInfo.LowerLimitPrice);
                                    SymbolBUpper = (decimal)(pQuoteInfo.UpperLimitPrice);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Subscribes the single symbol, or both legs when either leg name is set, matching how the
        /// constructor chose the tick size.
        /// </summary>
        private void SubSymbol()
        {
            if (report.SymbolA == "" && report.SymbolB == "")
            {
                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, report.Symbol);
            }
            else
            {
                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, report.SymbolA);
                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, report.SymbolB);
            }
        }

        /// <summary>
        /// Escape closes the window without sending any change.
        /// </summary>
        private void EditOrderWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape) { this.Close(); }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void intUpDown_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Moves the trigger price one step in the spin direction and writes the new display text
        /// back to editData.StopPrice.
        /// </summary>
        private void buttonSpinner_stopPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int direction = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    direction = 1;
                }
                else
                {
                    direction = -1;
                }
                // With no tick size found the spin is ignored rather than stepping by zero.
                if (m_priceInterval == 0) { return; }
                if (m_priceInterval > 0)
                {
                    try
                    {
                        // Single-leg orders step through GetPriceByTick, which takes the price as
                        // a decimal; the trade value is divided by 10000000000 going in and
                        // multiplied back coming out, so for example 1005000000000 becomes 100.5
                        // and back.
                        if (report.SymbolA == "" && report.SymbolB == "")
                        {
                            decimal price = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.StopPrice);
                            decimal price_double = price / 10000000000;
                            price_double = TCoreAPI.Util.GetPriceByTick(report.Symbol, price_double, direction);
                            Int64 price_long = (Int64)(price_double * 10000000000);
                            string price_string = TCoreAPI.Util.ConvertToDisplay(report.Symbol, price_long);
                            editData.StopPrice = price_string;
                        }
                        else
                        {
                            // Two-leg orders add one fixed step of m_priceInterval scaled by
                            // 10000000000; with a 0.25 tick each click adds or subtracts
                            // 2500000000 before converting back to display text.
                            Int64 price = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.StopPrice);
                            Int64 interval = (Int64)(m_priceInterval * 10000000000);
                            price += (direction * interval);
                            string price_string = TCoreAPI.Util.ConvertToDisplay(report.Symbol, price);
                            editData.StopPrice = price_string;
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same stepping as buttonSpinner_stopPrice_Spin, applied to the limit price in
        /// editData.Price.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int direction = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    direction = 1;
                }
                else
                {
                    direction = -1;
                }
                if (m_priceInterval == 0) { return; }
                if (m_priceInterval > 0)
                {
                    try
                    {
                        if (report.SymbolA == "" && report.SymbolB == "")//單一商品
                        {
                            // The trade value is cast to decimal before dividing so the fraction
                            // below one unit of price is kept.
                            long price = TCoreAPI.Util.ConvertToTrade(report.Symbol,editData.Price);
                            decimal price_double = (decimal)price / 10000000000;
                            price_double = TCoreAPI.Util.GetPriceByTick(report.Symbol, price_double, direction);
                            Int64 price_long = (Int64)(price_double * 10000000000);
                            string price_string = TCoreAPI.Util.ConvertToDisplay(report.Symbol, price_long);
                            editData.Price = price_string;
                        }
                        else
                        {
                            Int64 price = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);
                            Int64 interval = (Int64)(m_priceInterval * 10000000000);
                            price += (direction * interval);
                            string price_string = TCoreAPI.Util.ConvertToDisplay(report.Symbol, price);
                            editData.Price = price_string;
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Steps the quantity by the spinner's Increment, which the constructor set to unit.
        /// </summary>
        private void buttonSpinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int direction = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    direction = 1;
                }
                else
                {
                    direction = -1;
                }

                try
                {
                    this.intUpDown_qty.Value += direction * this.intUpDown_qty.Increment;
                    // A decrease below one unit is clamped to unit, so for example 100 minus 100
                    // gives 0 and becomes 100; a quantity can never be spun below one unit.
                    if (this.intUpDown_qty.Value < unit)
                    {
                        this.intUpDown_qty.Value = unit;
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Closes without sending a change.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // 1. 組立ChangeOrderPriceVolume函數參數
        // 2. 呼叫ChangeOrderPriceVolume
        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            // Any exception in the checks or the send is logged and the window stays open; every
            // check that fails shows a dialog and returns, also leaving the window open.
            try
            {
                // -1 means nothing changed; the other codes are those of ChangeOrderPriceVolume: 0
                // price only, 1 quantity only, 2 both.
                int ChangeOrderType = -1;
                // The quantity sent is the amount to take off the remaining quantity, not the new
                // total; for example 10 left edited to 6 sends 4.
                int ChangeOrderQty = report.LeavesQty - editData.Qty;
                long ChangeOrderPrice = 0;
                long ChangeOrderStopPrice = 0;

                // Each order type compares only the fields it uses; prices are taken from the
                // edited display values and compared with the report's values as they were copied.
                switch (report.OrderType)
                {
                    // Market orders have no price field, so only a quantity change counts.
                    case ORDER_TYPE_MARKET:
                        {
                            if (report.LeavesQty != editData.Qty)
                            {
                                ChangeOrderType = 1;
                            }
                        }
                        break;
                    // Stop and MIT orders compare the trigger price; the limit price stays 0.
                    case ORDER_TYPE_STOP:
                    case ORDER_TYPE_MIT:
                        {
                            ChangeOrderStopPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.StopPrice);
                            if (report.StopPrice != editData.StopPrice && report.LeavesQty != editData.Qty)
                            {
                                ChangeOrderType = 2;
                            }
                            else if (report.LeavesQty != editData.Qty)
                            {
                                ChangeOrderType = 1;
                            }
                            else if (report.StopPrice != editData.StopPrice)
                            {
                                ChangeOrderType = 0;
                            }
                        }
                        break;
                    // Stop-limit and MIT-limit orders count either a price or a trigger price
                    // change as a price change; the inner break leaves the switch with type 2 when
                    // both a price and the quantity changed.
                    case ORDER_TYPE_STOPLIMIT:
                    case ORDER_TYPE_MITLIMIT:
                        {
                            ChangeOrderPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);
                            ChangeOrderStopPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.StopPrice);
                            if (report.OrderPrice != editData.Price || report.StopPrice != editData.StopPrice)
                            {
                                if (report.LeavesQty != editData.Qty)
                                {
                                    ChangeOrderType = 2;
                                    break;
                                }
                            }
                            if (report.LeavesQty != editData.Qty)
                            {
                                ChangeOrderType = 1;
                            }
                            else if (report.OrderPrice != editData.Price || report.StopPrice != editData.StopPrice)
                            {
                                ChangeOrderType = 0;
                            }
                        }
                        break;
                    // Limit orders and any other type compare the limit price only; for example
                    // price changed and quantity equal gives 0.
                    default:
                        {
                            ChangeOrderPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);
                            if (report.OrderPrice != editData.Price && report.LeavesQty != editData.Qty)
                            {
                                ChangeOrderType = 2;
                            }
                            else if (report.LeavesQty != editData.Qty)
                            {
                                ChangeOrderType = 1;
                            }
                            else if (report.OrderPrice != editData.Price)
                            {
                                ChangeOrderType = 0;
                            }
                        }
                        break;
                }

                // The chosen change type is logged before any check, so rejected edits are also
                // recorded.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "[ChangeOrderPriceVolume] ReplaceExecType=" + ChangeOrderType + " Symbol=" + report.Symbol + " SymbolA=" + report.SymbolA + " SymbolB=" + report.SymbolB });

                // Price limits and tick size are checked only when a price is part of the change.
                if (ChangeOrderType == 0 || ChangeOrderType == 2)
                {
                    if (report.SymbolA == "" && report.SymbolB == "")
                    {
                        // Checks the limit price, or the trigger price, against the lower limit
                        // only for the fields whose spinner is shown, and only once a quote has
                        // replaced the long.MinValue marker.
                        if (SymbolLower != new decimal(long.MinValue) &&
                            ((SymbolLower > (decimal)ChangeOrderPrice && this.buttonSpinner_price.Visibility == Visibility.Visible) ||
                            (SymbolLower > (decimal)ChangeOrderStopPrice && this.buttonSpinner_stopPrice.Visibility == Visibility.Visible)))
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "[ChangeOrderPriceVolume] 1隻腳 SymbolLower=" + SymbolLower + " Price=" + ChangeOrderPrice + " StopPrice=" + ChangeOrderStopPrice });
                            TCoreAPI.DialogWindow d_upper = new TCoreAPI.DialogWindow(false);
                            d_upper.Owner = Application.Current.MainWindow;
                            d_upper.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                            d_upper.btn_no.Visibility = Visibility.Collapsed;
                            d_upper.btn_ok.Margin = new Thickness(0);
                            d_upper.ShowDialog();
                            return;
                        }
                        // The same check against the upper limit; both use the same out-of-limit
                        // message.
                        if (SymbolUpper != new decimal(long.MinValue) &&
                            ((SymbolUpper < (decimal)ChangeOrderPrice && this.buttonSpinner_price.Visibility == Visibility.Visible) ||
                            (SymbolUpper < (decimal)ChangeOrderStopPrice && this.buttonSpinner_stopPrice.Visibility == Visibility.Visible)))
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "[ChangeOrderPriceVolume] 1隻腳  SymbolUpper=" + SymbolUpper + " Price=" + ChangeOrderPrice + " StopPrice=" + ChangeOrderStopPrice });
                            TCoreAPI.DialogWindow d_lower = new TCoreAPI.DialogWindow(false);
                            d_lower.Owner = Application.Current.MainWindow;
                            d_lower.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                            d_lower.btn_no.Visibility = Visibility.Collapsed;
                            d_lower.btn_ok.Margin = new Thickness(0);
                            d_lower.ShowDialog();
                            return;
                        }
                        // A zero or negative visible price is refused with the same message, even
                        // without quote data.
                        if ((0 >= ChangeOrderPrice && this.buttonSpinner_price.Visibility == Visibility.Visible) ||
                            (0 >= ChangeOrderStopPrice && this.buttonSpinner_stopPrice.Visibility == Visibility.Visible))
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "[ChangeOrderPriceVolume] 1隻腳 Price<=0 or StopPrice<=0 Price=" + ChangeOrderPrice + " StopPrice=" + ChangeOrderStopPrice });
                            TCoreAPI.DialogWindow d_zero = new TCoreAPI.DialogWindow(false);
                            d_zero.Owner = Application.Current.MainWindow;
                            d_zero.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                            d_zero.btn_no.Visibility = Visibility.Collapsed;
                            d_zero.btn_ok.Margin = new Thickness(0);
                            d_zero.ShowDialog();
                            return;
                        }

                        // The tick size is looked up for the new price itself, in display units,
                        // then scaled by 10000000000 to match ChangeOrderPrice; for example a 0.5
                        // tick becomes 5000000000, so 1005000000000 passes and 1002500000000 does
                        // not.
                        decimal m_dInterval = TCoreAPI.Util.GetPriceTickSize(report.Symbol, ((decimal)ChangeOrderPrice / 10000000000));
                        m_dInterval *= 10000000000;
                        if (((decimal)ChangeOrderPrice % m_dInterval) != 0)//m_dInterval 最小單位
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "[ChangeOrderPriceVolume] 1隻腳  m_dInterval=" + m_dInterval + " Price=" + ChangeOrderPrice });
                            TCoreAPI.DialogWindow d_ts1 = new TCoreAPI.DialogWindow(false);
                            d_ts1.Owner = Application.Current.MainWindow;
                            d_ts1.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k15", "输入价格不是最小变动价位的倍数").ToString();
                            d_ts1.btn_no.Visibility = Visibility.Collapsed;
                            d_ts1.btn_ok.Margin = new Thickness(0);
                            d_ts1.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        // Only spread types "2" and "7" get a range check, and only when both legs
                        // have received the matching limit.
                        if (report.SpreadType == "2" ||
                            report.SpreadType == "7")
                        {
                            if (SymbolALower != new decimal(long.MinValue) && SymbolBLower != new decimal(long.MinValue))
                            {
                                // The lowest spread is the lowest price of leg A minus the highest
                                // price of leg B; for example A limits 90 to 110 and B limits 40
                                // to 60 give a range of 30 to 70.
                                decimal lowerprice = SymbolALower - SymbolBUpper;
                                if ((lowerprice > (decimal)ChangeOrderPrice && this.buttonSpinner_price.Visibility == Visibility.Visible) ||
                                    (lowerprice > (decimal)ChangeOrderStopPrice && this.buttonSpinner_stopPrice.Visibility == Visibility.Visible))//超下限
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "[ChangeOrderPriceVolume] 2隻腳  SymbolALower = " + SymbolALower + " SymbolBLower = " + SymbolBLower + " lowerprice=" + lowerprice + " Price=" + ChangeOrderPrice + " Price=" + ChangeOrderStopPrice });
                                    TCoreAPI.DialogWindow d_lmtp1 = new TCoreAPI.DialogWindow(false);
                                    d_lmtp1.Owner = Application.Current.MainWindow;
                                    d_lmtp1.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                                    d_lmtp1.btn_no.Visibility = Visibility.Collapsed;
                                    d_lmtp1.btn_ok.Margin = new Thickness(0);
                                    d_lmtp1.ShowDialog();
                                    return;
                                }
                            }
                            if (SymbolAUpper != new decimal(long.MinValue) && SymbolBUpper != new decimal(long.MinValue))
                            {
                                // The highest spread is the highest price of leg A minus the
                                // lowest price of leg B.
                                decimal upperprice = SymbolAUpper - SymbolBLower;
                                if ((upperprice < (decimal)ChangeOrderPrice && this.buttonSpinner_price.Visibility == Visibility.Visible) ||
                                    (upperprice < (decimal)ChangeOrderStopPrice && this.buttonSpinner_stopPrice.Visibility == Visibility.Visible))//超上限
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "[ChangeOrderPriceVolume] 2隻腳  SymbolAUpper = " + SymbolAUpper + " SymbolBUpper = " + SymbolBUpper + " upperprice=" + upperprice + " Price=" + ChangeOrderPrice + " Price=" + ChangeOrderStopPrice });
                                    TCoreAPI.DialogWindow d_lmtp2 = new TCoreAPI.DialogWindow(false);
                                    d_lmtp2.Owner = Application.Current.MainWindow;
                                    d_lmtp2.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                                    d_lmtp2.btn_no.Visibility = Visibility.Collapsed;
                                    d_lmtp2.btn_ok.Margin = new Thickness(0);
                                    d_lmtp2.ShowDialog();
                                    return;
                                }
                            }
                        }

                        // Both leg tick sizes are scaled by 10000000000 to match ChangeOrderPrice.
                        decimal m_dIntervalA = TCoreAPI.Util.GetPriceTickSize(report.SymbolA, (decimal)(ChangeOrderPrice / 10000000000));
                        m_dIntervalA *= 10000000000;

                        decimal m_dIntervalB = TCoreAPI.Util.GetPriceTickSize(report.SymbolB, (decimal)(ChangeOrderPrice / 10000000000));
                        m_dIntervalB *= 10000000000;

                        // The price is refused only when it is a multiple of neither leg's tick,
                        // so fitting either leg is enough.
                        if (((decimal)ChangeOrderPrice % m_dIntervalA) != 0 && ((decimal)ChangeOrderPrice % m_dIntervalB) != 0)//m_dInterval 最小單位
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "[ChangeOrderPriceVolume] 2隻腳  m_dIntervalA=" + m_dIntervalA + " m_dIntervalB=" + m_dIntervalB + " Price=" + ChangeOrderPrice });
                            TCoreAPI.DialogWindow d_ts2 = new TCoreAPI.DialogWindow(false);
                            d_ts2.Owner = Application.Current.MainWindow;
                            d_ts2.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k15", "输入价格不是最小变动价位的倍数").ToString();
                            d_ts2.btn_no.Visibility = Visibility.Collapsed;
                            d_ts2.btn_ok.Margin = new Thickness(0);
                            d_ts2.ShowDialog();
                            return;
                        }
                    }
                }

                // Quantity checks apply only when the quantity is part of the change, and only to
                // symbols starting with "TC.S.".
                if (ChangeOrderType == 1 || ChangeOrderType == 2)
                {
                    string symbol = report.Symbol;

                    if (symbol.StartsWith("TC.S.")) //BONDS
                    {
                        string type = TCoreAPI.Util.GetBondsType(symbol);
                        Int64 longtradeunit = TCoreAPI.Util.GetBondsLongTradingUnit(symbol);
                        Int64 shortradeunit = TCoreAPI.Util.GetBondsShortTradingUnit(symbol);
                        // Chooses the step the new quantity must be a multiple of, using the same
                        // bond type and side rules as the spinner; it stays 100 for equities and
                        // warrants and for any case no branch matches.
                        int inputqty = 100;
                        int q = editData.Qty;

                        if (type == "")
                        {// Equity / Warrant
                            inputqty = 100;
                        }
                        else if (type == "0") //公司債
                        {
                            if (report.BuySellForEditOrderWindow == "1")
                            {
                                inputqty = (int)longtradeunit;
                            }
                            else if (report.BuySellForEditOrderWindow == "2")
                            {
                                inputqty = (int)shortradeunit;
                            }
                        }
                        else if (type == "1" && report.BuySellForEditOrderWindow == "2")//賣出公債
                        {
                            inputqty = (int)shortradeunit;
                        }
                        else if (report.BuySellForEditOrderWindow == "1")//買進公債及其他債券: long unit, as the spinner
                        {
                            inputqty = (int)longtradeunit;
                        }
                        // Only the buy side is checked; for example 250 with a step of 100 leaves
                        // 50 and is refused, with the lots message for bonds and the shares
                        // message otherwise.
                        if (report.BuySellForEditOrderWindow == "1")
                        {
                            if ((q) % inputqty != 0)
                            {
                                TCoreAPI.DialogWindow d_longqty = new TCoreAPI.DialogWindow(false);
                                d_longqty.Owner = Application.Current.MainWindow;

                                if (type != "")
                                {
                                    d_longqty.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k13", "輸入張數不是最小變動的倍數").ToString();
                                }
                                else
                                {
                                    d_longqty.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k14", "輸入股數不是最小變動的倍數").ToString();
                                }
                                d_longqty.btn_no.Visibility = Visibility.Collapsed;
                                d_longqty.btn_ok.Margin = new Thickness(0);
                                d_longqty.ShowDialog();
                                return;
                            }
                        }
                    }
                }

                // A change type of -1 sends nothing, but the window still closes below.
                if (ChangeOrderType >= 0)
                {
                    EditOrderWindow.ChangeOrderPriceVolume(ChangeOrderType, report.ReportID, ChangeOrderQty, ChangeOrderPrice, ChangeOrderStopPrice);
                }
                // Reached only after every check passed, whether or not a request was sent.
                this.Close();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        //ReplaceExecType 0:更改價格 1:更改數量 2:價格+數量
        public static void ChangeOrderPriceVolume(int ReplaceExecType, string report_id, int qty, long price, long stop_price)
        {
            // Static so it can be called without a window; ReplaceExecType picks which values are
            // copied into the request, and the result of the API call decides whether an error
            // dialog is shown.
            try
            {
                TCTradeWrapperAPILib.NOPReplaceOrder m_ReplaceOrder = new TCTradeWrapperAPILib.NOPReplaceOrder();
                m_ReplaceOrder.ReplaceExecType = ReplaceExecType;
                m_ReplaceOrder.ReportID = report_id;
                // Quantity is copied only for types 1 and 2 and price only for types 0 and 2; the
                // other fields keep whatever NOPReplaceOrder starts with.
                if (ReplaceExecType == 1 || ReplaceExecType == 2)
                {
                    m_ReplaceOrder.OrderQty = qty;
                }
                if (ReplaceExecType == 0 || ReplaceExecType == 2)
                {
                    m_ReplaceOrder.Price = price;
                }
                // A stop price of 0 means none, so it is copied only when non-zero, whatever the
                // change type.
                if (stop_price != 0)
                {
                    m_ReplaceOrder.StopPrice = stop_price;
                }
                
                // A negative return is an error code, turned into a message by GetNewOrderErrorMsg
                // and shown in a dialog; the request is logged first either way.
                int err = ToggleButtons.TradeAPI.ReplaceOrder(m_ReplaceOrder);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "[ChangeOrderPriceVolume] ReportID=" + m_ReplaceOrder.ReportID + " ReplaceExecType=" + m_ReplaceOrder.ReplaceExecType + " OrderQty=" + m_ReplaceOrder.OrderQty + " Price=" + m_ReplaceOrder.Price + " StopPrice=" + m_ReplaceOrder.StopPrice });
                if (err < 0)
                {
                    string tempErrMsg = TCoreAPI.Util.GetNewOrderErrorMsg(err);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, Application.Current, new string[] { "ReplaceOrder error message = " + tempErrMsg + " ReportID = " + m_ReplaceOrder.ReportID });
                    TCoreAPI.DialogWindow d_err = new TCoreAPI.DialogWindow(false);
                    d_err.Owner = Application.Current.MainWindow;
                    d_err.txtBlock1.Text = tempErrMsg;
                    d_err.btn_no.Visibility = Visibility.Collapsed;
                    d_err.btn_ok.Margin = new Thickness(0);
                    d_err.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Hooks the close button and title bar from the window template; a template without those
        /// parts is simply not hooked, since each lookup is null-checked.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button templateRoot = this.GetTemplateChild("PART_Close") as Button;
                if (templateRoot != null) {
                    templateRoot.Click += new RoutedEventHandler(this.btn_close_Click);
                }
                Border templateRoot2 = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (templateRoot2 != null) {
                    templateRoot2.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Lets the window be dragged by the template's title bar.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Refuses typed text that Common.IsTextAllowed_PosInt rejects, so only allowed quantity
        /// characters reach the box.
        /// </summary>
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Same filter for price boxes, using Common.IsTextAllowed_PosNum.
        /// </summary>
        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// Copy, cut and paste are marked handled so they do nothing, meaning text can only arrive
        /// by typing through the filters above.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == System.Windows.Input.ApplicationCommands.Copy || e.Command == System.Windows.Input.ApplicationCommands.Cut || e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
    }
}
