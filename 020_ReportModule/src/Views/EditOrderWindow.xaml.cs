/*
 * Lets the user amend a working order's price, stop or touch price and quantity, then sends the
 * amendment through an order service. The constructor copies the given report into bindable
 * properties, sets the quantity step from the symbol prefix, and shows, hides or disables rows
 * depending on order type and strike price. The spin handlers move prices one tick through
 * TCoreAPI.Util conversions and step the quantity by the unit. On OK, btn_edit_Click compares the
 * edited values with the report to choose a replace type, checks lot multiples for buy orders on
 * TC.S. symbols, and calls ChangeOrderPriceVolume before closing.
 */
using I4Framework;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReportModule.Views
{
    public partial class EditOrderWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The report being amended; btn_edit_Click compares the edited properties against its
        /// values, and nothing in this class writes back into it.
        /// </summary>
        ReportData report;
        /// <summary>
        /// rd may be null; then the data setup and row layout are skipped, but the buttons,
        /// spinners and style are still wired below.
        /// </summary>
        public EditOrderWindow(ReportData rd)
        {
            InitializeComponent();
            report = rd;
            this.KeyDown += new KeyEventHandler(EditOrderWindow_KeyDown);//設定熱鍵(Ctrl 無法作用)
            this.DataContext = this;//define binding data source
            #region set icon
            this.Icon = Prop.MainWindow.Icon;
            #endregion  
            // The factory resolved through the common service locator supplies the IOrderService
            // used by ChangeOrderPriceVolume, which skips the send when it is null.
            Puzzle.Predefine.Interfaces.Services.Order.IOrderServiceFactory factory = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = factory.FetchOrderService();

            if (report != null)
            {
                #region initialize data
                StrikePrice = report.StrikePriceString;
                Contract = report.ProductName;
                Symbol = report.Symbol;//商品代碼
                OrderType = report.OrderType;//交易類別
                OrderTypeString = report.OrderTypeString;
                TimeInForce = report.TimeInForce;//委託條件
                TimeInForceString = report.TimeInForceString;//委託條件文字
                StopPrice = report.StopPriceString;//停損價
                Price = report.PriceString;//委託價格
                // Qty starts at the remaining quantity, so an unchanged Qty means no quantity
                // change on OK.
                Qty = report.LeavesQty;//交易數量
                #endregion
                // Symbols starting with "TC.S." step quantity by 100 and others by 1; unit is also
                // the floor the quantity spinner enforces.
                if (rd.Symbol.StartsWith("TC.S."))
                {
                    unit = 100;
                    intUpDown_qty.Minimum = 1;
                    intUpDown_qty.Increment = unit;
                }
                else
                {
                    unit = 1;
                    intUpDown_qty.Minimum = 1;
                    intUpDown_qty.Increment = unit;
                }
                #region disable qty
                // When the remaining quantity is already below one step the spinner is disabled;
                // e.g. a TC.S. order with 50 left and unit 100 cannot be spun.
                if (Qty < unit)
                {
                    buttonSpinner_qty.IsEnabled = false;
                }
                else
                {
                    buttonSpinner_qty.IsEnabled = true;
                }
                #endregion
                #region disable price when OrderType is 市價(M)
                // Market orders have no price to edit, so both the price spinner and its text box
                // are disabled.
                if (OrderType == OrderType.MARKET)
                {
                    this.buttonSpinner_price.IsEnabled = false;
                    this.text_price.IsEnabled = false;
                }
                #endregion
                #region Strike Price
                // A strike price shown as "-" hides the strike price row; any other text shows it.
                if (StrikePrice == "-")
                {
                    title_strikeprice.Visibility = System.Windows.Visibility.Collapsed;
                    text_strikeprice.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    title_strikeprice.Visibility = System.Windows.Visibility.Visible;
                    text_strikeprice.Visibility = System.Windows.Visibility.Visible;
                }
                #endregion
                #region tick size
                // The tick size arrives as text; if it does not parse, m_priceInterval stays 0 and
                // both price spinners do nothing.
                var bRet = decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(report.Symbol).TickSize, out m_priceInterval);
                #endregion
                #region stop price
                // The stop price row is shown for S and CS, and as the touch price for MIT and LIT,
                // the types whose stop price is compared on OK.
                if (report.OrderType == OrderType.STOPLIMIT || report.OrderType == OrderType.STOP || report.OrderType == OrderType.MIT || report.OrderType == OrderType.LIT)
                {
                    title_stopPrice.Visibility = System.Windows.Visibility.Visible;
                    buttonSpinner_stopPrice.Visibility = System.Windows.Visibility.Visible;
                    
                    // STOP and STOPLIMIT label the row as a stop price, while MIT and LIT use the
                    // touch price label.
                    if(report.OrderType == OrderType.STOPLIMIT || report.OrderType == OrderType.STOP)
                    {
                        title_stopPrice.Text = Func.GetResource("EditOrder.k10", "Stop Price").ToString();
                    }
                    else
                    {
                        title_stopPrice.Text = Func.GetResource("EditOrder.k11", "Touch Price").ToString();
                    }
                }
                else
                {
                    title_stopPrice.Visibility = System.Windows.Visibility.Collapsed;
                    buttonSpinner_stopPrice.Visibility = System.Windows.Visibility.Collapsed;
                }
                #endregion
                #region price control visibility
                // Only LIMIT, LIT and STOPLIMIT show the limit price row; STOP and MIT hide it,
                // matching btn_edit_Click, which ignores Price for those types.
                if (report.OrderType == OrderType.LIMIT || report.OrderType == OrderType.LIT || report.OrderType == OrderType.STOPLIMIT)
                {
                    title_price.Visibility = System.Windows.Visibility.Visible;
                    buttonSpinner_price.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    title_price.Visibility = System.Windows.Visibility.Collapsed;
                    buttonSpinner_price.Visibility = System.Windows.Visibility.Collapsed;
                }
                #endregion
            }
            btn_edit.Click += new RoutedEventHandler(btn_edit_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            buttonSpinner_price.Spin += new EventHandler<Xceed.Wpf.Toolkit.SpinEventArgs>(buttonSpinner_price_Spin);
            buttonSpinner_stopPrice.Spin += new EventHandler<Xceed.Wpf.Toolkit.SpinEventArgs>(buttonSpinner_stopPrice_Spin);
            buttonSpinner_qty.Spin += new EventHandler<Xceed.Wpf.Toolkit.SpinEventArgs>(buttonSpinner_qty_Spin);

            #region set style
            // When the app property AppExtendedResources is "Dark" the window takes the
            // BlackWindow style; otherwise the default style stays.
            if (Func.GetAppCommonProperty("AppExtendedResources", string.Empty).ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            #endregion
        }
        /// <summary>
        /// Escape closes the dialog without sending anything; any failure is logged rather than
        /// thrown.
        /// </summary>
        private void EditOrderWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Moves StopPrice one tick up or down: the text is converted to a trade value, scaled
        /// down, stepped by GetPriceByTick, scaled back to a long and turned into display text.
        /// </summary>
        private void buttonSpinner_stopPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int spinMove = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    spinMove = 1;
                }
                else
                {
                    spinMove = -1;
                }
                // A zero tick size means no tick was parsed, so the spin is ignored; a negative
                // value also falls through with no change.
                if (m_priceInterval == 0)
                {
                    return;
                }
                else if (m_priceInterval > 0)
                {
                    try
                    {
                        // The division factor matches the multiplier applied to the stepped value
                        // below, so ConvertToDisplay gets a value on the same scale ConvertToTrade
                        // produced.
                        var op_price = TCoreAPI.Util.ConvertToTrade(report.Symbol, StopPrice) / 10000000000M;
                        //priceInterval 下單跳動點數
                        var ret_value = TCoreAPI.Util.GetPriceByTick(report.Symbol, op_price, spinMove);
                        // The cast to long drops any fraction below the scaled unit.
                        var result = (long)(ret_value * 10000000000);
                        var display = TCoreAPI.Util.ConvertToDisplay(report.Symbol, result);
                        // Setting StopPrice raises PropertyChanged, so the bound field shows the
                        // new value.
                        StopPrice = display;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Parsed in the constructor and used only as a gate for the price spinners; the step size
        /// itself comes from GetPriceByTick.
        /// </summary>
        decimal m_priceInterval;
        /// <summary>
        /// Uses the same tick stepping as the stop price spinner, applied to Price.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int spinMove = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    spinMove = 1;
                }
                else
                {
                    spinMove = -1;
                }
                if (m_priceInterval == 0)
                {
                    return;
                }
                else if (m_priceInterval > 0)
                {
                    try
                    {
                        var op_price = TCoreAPI.Util.ConvertToTrade(report.Symbol, Price) / 10000000000M;
                        //priceInterval 下單跳動點數
                        var ret_value = TCoreAPI.Util.GetPriceByTick(report.Symbol, op_price, spinMove);
                        var result = (long)(ret_value * 10000000000);
                        var display = TCoreAPI.Util.ConvertToDisplay(report.Symbol, result);
                        Price = display;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Steps the quantity by the spinner Increment, which the constructor sets to unit, and
        /// clamps it at unit from below; e.g. unit 100 and value 150 decreased gives 50, which
        /// becomes 100.
        /// </summary>
        private void buttonSpinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int spinMove = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    spinMove = 1;
                }
                else
                {
                    spinMove = -1;
                }
                try
                {
                    intUpDown_qty.Value = intUpDown_qty.Value + (spinMove * intUpDown_qty.Increment);
                    if (intUpDown_qty.Value < unit)
                    {
                        intUpDown_qty.Value = unit;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each property setter here returns early on an equal value, so no PropertyChanged fires;
        /// otherwise it stores the value and raises the event with the property name.
        /// </summary>
        public string StrikePrice
        {
            get { return _strikePrice; }
            set
            {
                if (_strikePrice == value)
                {
                    return;
                }
                _strikePrice = value;
                OnPropertyChanged("StrikePrice");
            }
        }
        private string _strikePrice;

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (_symbol == value)
                {
                    return;
                }
                _symbol = value;
                OnPropertyChanged("Symbol");
            }
        }
        public string Contract
        {
            get { return _contract; }
            set
            {
                if (_contract == value)
                {
                    return;
                }
                _contract = value;
                OnPropertyChanged("Contract");
            }
        }
        public OrderType OrderType
        {
            get { return _orderType; }
            set
            {
                if (_orderType == value)
                {
                    return;
                }
                _orderType = value;
                OnPropertyChanged("OrderType");
            }
        }
        public string OrderTypeString
        {
            get { return _orderTypeString; }
            set
            {
                if(_orderTypeString == value)
                {
                    return;
                }
                _orderTypeString = value;
                OnPropertyChanged("OrderTypeString");
            }
        }
        public int TimeInForce
        {
            get { return _timeInForce; }
            set
            {
                if (_timeInForce == value)
                {
                    return;
                }
                _timeInForce = value;
                OnPropertyChanged("TimeInForce");
            }
        }
        public string TimeInForceString
        {
            get { return _timeInForceString; }
            set
            {
                if (_timeInForceString == value)
                {
                    return;
                }
                _timeInForceString = value;
                OnPropertyChanged("TimeInForceString");
            }
        }
        public string Price
        {
            get { return _price; }
            set
            {
                if (_price == value)
                {
                    return;
                }
                _price = value;
                OnPropertyChanged("Price");
            }
        }
        public string StopPrice
        {
            get { return _stopPrice; }
            set
            {
                if (_stopPrice == value)
                {
                    return;
                }
                _stopPrice = value;
                OnPropertyChanged("StopPrice");
            }
        }
        /// <summary>
        /// Starts at report.LeavesQty; btn_edit_Click compares against that value and derives the
        /// change quantity from it.
        /// </summary>
        public int Qty
        {
            get { return _qty; }
            set
            {
                if (_qty == value)
                {
                    return;
                }
                _qty = value;
                OnPropertyChanged("Qty");
            }
        }
        string _orderTypeString;
        string _timeInForceString;
        string _stopPrice;
        int _qty;
        /// <summary>
        /// The quantity step and minimum: 100 for TC.S. symbols, otherwise 1, as set in the
        /// constructor.
        /// </summary>
        int unit = 1;
        int _timeInForce;
        OrderType _orderType;
        string _price;
        string _contract;

        #region 呼叫下單API
        /// <summary>
        /// Obtained in the constructor; when it is null, amendments are not sent.
        /// </summary>
        IOrderService _orderService;
        private string _symbol;

        /// <summary>
        /// API 改變單 
        /// </summary>
        /// <param name="ReplaceExecType">修改類型</param>
        /// <param name="rpoert">委託回報</param>
        /// <param name="iChangeQty">改變的下單數量</param>
        /// <param name="price">改變後的價格</param>
        /// <param name="stop_price">改變後的停損價</param>
        public void ChangeOrderPriceVolume(int ReplaceExecType, ReportData rpoert, int iChangeQty, decimal price, decimal stop_price)
        {
            #region 從底至上的層次架構
            // The report ID and symbol sent come from the window's report field.
            if (_orderService != null)
            {
                _orderService.ReplaceOrder(ReplaceExecType, report.ReportID, iChangeQty, report.Symbol,price,stop_price);
            }
            #endregion 從底至上的層次架構
        }
        #endregion
        /// <summary>
        /// Works out what changed, validates buy quantities on TC.S. symbols, sends the replace and
        /// closes the window.
        /// </summary>
        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                #region 決定OAReplaceExecType
                // The codes are -1 when nothing changed, 0 for price only, 1 for quantity only and
                // 2 for both, judged by comparing display strings and Qty with the report.
                int OAReplaceExecType = -1;
                switch (report.OrderType)
                {
                    // A market order can only change its quantity.
                    case OrderType.MARKET:
                        if (report.LeavesQty != Qty)
                        {
                            OAReplaceExecType = 1;
                        }
                        break;
                    // For LIMIT only Price and Qty count; e.g. a price edited from "100" to "101"
                    // with the same quantity gives 0.
                    case OrderType.LIMIT:
                        if (report.PriceString != Price && report.LeavesQty != Qty)
                        {
                            OAReplaceExecType = 2;
                        }
                        else if (report.LeavesQty != Qty)
                        {
                            OAReplaceExecType = 1;
                        }
                        else if (report.PriceString != Price)
                        {
                            OAReplaceExecType = 0;
                        }
                        break;
                    // STOP and MIT compare the stop or touch price instead of Price.
                    case OrderType.STOP:
                    case OrderType.MIT:
                        if (report.StopPriceString != StopPrice && report.LeavesQty != Qty)
                        {
                            OAReplaceExecType = 2;
                        }
                        else if (report.LeavesQty != Qty)
                        {
                            OAReplaceExecType = 1;
                        }
                        else if (report.StopPriceString != StopPrice)
                        {
                            OAReplaceExecType = 0;
                        }
                        break;
                    case OrderType.STOPLIMIT:
                    case OrderType.LIT:
                        // For STOPLIMIT and LIT a difference in either price counts as a price
                        // change; together with a quantity change it gives 2 and breaks out,
                        // otherwise the checks below give 1 or 0.
                        if (report.PriceString != Price || report.StopPriceString != StopPrice)
                        {
                            if (report.LeavesQty != Qty)
                            {
                                OAReplaceExecType = 2;
                                break;
                            }
                        }
                        if (report.LeavesQty != Qty)
                        {
                            OAReplaceExecType = 1;
                        }
                        else if (report.PriceString != Price || report.StopPriceString != StopPrice)
                        {
                            OAReplaceExecType = 0;
                        }
                        break;
                }
                #endregion
                // Logged at Critical level before validation, including when nothing changed (-1).
                Func.SystemLogger(I4Framework.Define.LogStatus.Critical, Application.Current, $"[ChangeOrderPriceVolume] ReplaceExecType={OAReplaceExecType} Symbol={report.Symbol}");
                // The lot check applies only when the quantity changes.
                if (OAReplaceExecType == 1 || OAReplaceExecType == 2)
                {
                    string strSymbol = report.Symbol;
                    string type = "";
                    int tradingUnit; //交易單位
                    // For TC.S. symbols the trading unit defaults to 100 and may be replaced by
                    // the buy or sell unit from TCoreAPI, depending on GetBondsType and
                    // report.Side.
                    if (strSymbol.StartsWith("TC.S."))
                    {
                        type = TCoreAPI.Util.GetBondsType(strSymbol); //債券商品類型
                        int longtype = TCoreAPI.Util.GetBondsLongTradingUnit(strSymbol); //取得買委託單位
                        int shorttype = TCoreAPI.Util.GetBondsShortTradingUnit(strSymbol); //取得賣委託單位
                        tradingUnit = 100;
                        int ichangeQty = Qty;
                        // Type "" keeps 100; "0" uses the long unit for Side 1 and the short unit
                        // for Side 2; "1" switches only Side 2 to the short unit.
                        if (type == "")
                        {
                            tradingUnit = 100;
                        }
                        else if (type == "0")
                        {// 可買賣交易 BOND
                            if (report.Side == 1)
                            { // 買股
                                tradingUnit = longtype;
                            }
                            else if (report.Side == 2)
                            { // 賣股
                                tradingUnit = shorttype;
                            }
                        }
                        else if (type == "1")
                        {// 只可買進交易 JB
                            if (report.Side == 2)
                            { // 賣股
                                tradingUnit = shorttype;
                            }
                        }
                        // Only Side 1 is checked; e.g. Qty 150 with unit 100 leaves a remainder of
                        // 50, so the dialog is shown.
                        if (report.Side == 1)
                        {
                            if (ichangeQty % tradingUnit != 0)
                            {
                                // Shows a message with only an OK button; the return leaves the
                                // edit window open so the user can correct the quantity.
                                TCoreAPI.DialogWindow dw = new TCoreAPI.DialogWindow(false);
                                dw.Owner = Application.Current.MainWindow;
                                // The message text depends on whether GetBondsType returned any
                                // text.
                                if (type != "")
                                {
                                    dw.txtBlock1.Text = Func.GetResource("EditOrder.k13", "輸入張數不是最小變動的倍數").ToString();
                                }
                                else
                                {
                                    dw.txtBlock1.Text = Func.GetResource("EditOrder.k14", "輸入股數不是最小變動的倍數").ToString();
                                }
                                dw.btn_no.Visibility = Visibility.Collapsed;
                                dw.btn_ok.Margin = new Thickness(0);
                                dw.ShowDialog();
                                return;
                            }
                        }
                    }
                }
                // Sends only when something changed; Price or StopPrice text that does not parse
                // is sent as 0.
                if (OAReplaceExecType >= 0)
                {
                    decimal newPrice = 0;
                    decimal newstop = 0;
                    var bRet = decimal.TryParse(Price, out newPrice);
                    var bRet1 = decimal.TryParse(StopPrice, out newstop);
                    // The change quantity is the remaining quantity minus the new one; e.g. 5 left
                    // edited to 3 sends 2, and an increase to 7 sends -2.
                    int intChangeQty = report.LeavesQty - Qty;
                    ChangeOrderPriceVolume(OAReplaceExecType, report, intChangeQty, newPrice, newstop);
                }
                // Closes whether or not a replace was sent; only the lot check dialog above keeps
                // the window open.
                this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cancel closes without sending.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #region override
        /// <summary>
        /// Hooks the custom chrome parts from the window template: PART_Close closes the window and
        /// PART_TITLEBAR lets the user drag it. Either part may be missing, in which case its hook
        /// is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button closebutton = this.GetTemplateChild("PART_Close") as Button;
                if (closebutton != null)
                {
                    closebutton.Click += new RoutedEventHandler(btn_close_Click);
                }
                Border myBorder = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (myBorder != null)
                {
                    myBorder.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion


        /// <summary>
        /// DragMove has to be called while the left button is down, which this MouseLeftButtonDown
        /// handler ensures.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// The template close button behaves like Cancel.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        
        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Marks copy, cut and paste as handled before they run, so text boxes wired to this
        /// handler cannot use the clipboard.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == System.Windows.Input.ApplicationCommands.Copy || e.Command == System.Windows.Input.ApplicationCommands.Cut || e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name when it is omitted, though the setters pass it
        /// explicitly. The handler is copied to a local first so an unsubscribe between the null
        /// check and the call cannot leave it null.
        /// </summary>
        void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion INotifyPropertyChanged
    }
}
