/*
 * Lets the user close all or part of one held position from a small order window, picking a
 * quantity on the long or short side and sending the closing order at the bid, at the ask or at
 * market. The constructor fetches the shared quote and trade clients on background threads,
 * subscribes the position's symbol and wires every input to SetButton, which redraws captions and
 * the tick preview from pdata. Quote snapshots write pdata's Bid and Ask and post a redraw to the
 * dispatcher. An engine-active trade reply loads the broker's order-type matrix into a static
 * dictionary and limits the time-in-force list. A price button runs ClosePosition, which routes by
 * symbol prefix to the stock or future/option builder, sends through NewOrder2 and closes the
 * window.
 */
using TCTradeWrapperAPILib;
using CommonControl;
using I4Framework;
using TCoreAPI;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using FastOrderBox;
using System.Windows.Input;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// ClosePositionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ClosePositionWindow : Window
    {
        /// <summary>
        /// Trade client assigned on a background thread in the constructor; it stays null until
        /// that thread finishes, so a click in the first moments after opening can find it unset.
        /// </summary>
        CTCTradeAPIEx TradeAPI;
        /// <summary>
        /// Quote client, also assigned on a background thread; its snapshot events supply the bid
        /// and ask shown on the buttons and used as order prices.
        /// </summary>
        TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// The position being closed. It is the window's DataContext, and the quote handler
        /// overwrites its Bid and Ask strings, so SetButton and the order builders always read the
        /// latest snapshot from it.
        /// </summary>
        private PositionData pdata;
        /// <summary>
        /// Static, so every open ClosePositionWindow shares one map from order type (such as LIMIT
        /// or MARKET) to the time-in-force codes the broker allows; each load clears or overwrites
        /// entries another window may have filled.
        /// </summary>
        private static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        public ClosePositionWindow(PositionData data)
        {
            // Must come first: every control the constructor touches below is created here.
            InitializeComponent();

            // A new instance's fields are still null, so both threads start; the clients arrive
            // some time after the constructor has returned.
            if (QuoteAPI == null)
            {
                // Handlers are attached before the subscription so snapshots sent in reply to it
                // can be handled.
                Thread threadInit = new Thread(() =>
                {
                    QuoteAPI = TCoreAPI.APIManage.GetQuoteAPI();
                    QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                    QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                    // The shared client is connected before it is handed out: subscribe now, as
                    // on a reconnect.
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, data.Symbol);
                });
                threadInit.Start();
            }

            // The trade handler reacts only to the engine-active reply, which loads the order-type
            // matrix.
            if (TradeAPI == null)
            {
                Thread threadInit = new Thread(() =>
                {
                    TradeAPI = TCoreAPI.APIManage.GetTradeAPI();
                    TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                });
                threadInit.Start();
            }

            pdata = data;
            // pdata is set before SetData and SetButton run, since both read it; as DataContext it
            // also serves the XAML bindings.
            this.DataContext = pdata;

            // The Closed handler detaches this window's handlers from the shared clients and drops
            // the symbol subscription.
            this.Closed += ClosePositionWindow_Closed;

            //公用UI
            this.intUpDown_longQty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_longQty_ValueChanged);
            // Every input below funnels into SetButton so the captions and tick preview match the
            // current side, quantity and tick; they are hooked before SetData so the values it
            // sets also trigger a redraw.
            this.intUpDown_shortQty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_shortQty_ValueChanged);
            this.radioButton_long.Checked += radioButton_long_Checked;
            this.radioButton_short.Checked += radioButton_short_Checked;
            // Click rather than Checked, so both ticking and unticking redraw and enable or
            // disable the tick box and time-in-force list.
            this.checkBox_tick.Click += checkBox_tick_Click;
            this.intUpDown_tick.ValueChanged += intUpDown_tick_ValueChanged;
            this.btn_bid.Click += btn_bid_Click;
            this.btn_ask.Click += btn_ask_Click;
            this.btn_market.Click += btn_market_Click;

            // The dark theme swaps in framework styles for the window and the two price buttons
            // and shows the separator line.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow") as Style;
                line.Visibility = Visibility.Visible;
                btn_bid.Style = I4Framework.Func.GetResource("ButtonSquare") as Style;
                btn_ask.Style = I4Framework.Func.GetResource("ButtonSquare") as Style;
            }

            // Runs after the handlers above exist, so setting a quantity or checking a side inside
            // SetData each fire SetButton.
            SetData();

            // Applied after SetData; a positive CHANGE_QTY becomes the spin step for both boxes,
            // for example 5 makes each click move the quantity by 5.
            int change_qty = TCoreAPI.Util.GetTradePreferenceSetting(pdata.Symbol).CHANGE_QTY;
            if (change_qty > 0)
            {
                intUpDown_longQty.Increment = change_qty;
                intUpDown_shortQty.Increment = change_qty;
            }

            // A positive ORDER_QTY replaces any Minimum of 1 that SetData set on both boxes; zero
            // or negative leaves the boxes as they are.
            int order_qty = TCoreAPI.Util.GetTradePreferenceSetting(pdata.Symbol).ORDER_QTY;
            if (order_qty > 0)
            {
                intUpDown_longQty.Minimum = order_qty;
                intUpDown_shortQty.Minimum = order_qty;
            }
        }

        /// <summary>
        /// SetOrderTypeMatrix posts its control changes through the dispatcher, so this handler
        /// does not need to run on the UI thread.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            try
            {
                // Only the engine-active success reply loads the matrix; every other message type
                // or code is ignored.
                if (nMsgType == (int)CodeInfo.FUNCTION_REPLY && nMsgCode == (int)CodeInfo.R_REQUEST_SUCCSEED__ENGINE_ACTIVE)
                {
                    SetOrderTypeMatrix();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the window stays open and the combo box keeps its
                // previous items.
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resubscribes the position's symbol each time the quote engine reports a successful
        /// connect.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)I4Framework.Define.CodeInfo.FUNCTION_REPLY)
                {
                    switch (MsgCode)
                    {
                        //final connect
                        case (int)I4Framework.Define.CodeInfo.R_REQUEST_SUCCSEED_ENGINE_CONNECT:
                            //CoreAPI 排除斷線在重線後 Symbol 沒有回補的問題
                            new Thread(() =>
                            {
                                try
                                {
                                    // QuoteAPI may still be null if the initialising thread has
                                    // not finished, and pdata is checked before its Symbol is
                                    // read.
                                    if (this.QuoteAPI != null && this.pdata != null)
                                    {
                                        TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, this.pdata.Symbol);
                                    }
                                }
                                catch(Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }).Start();

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the handler itself are logged; those inside the started thread
                // are logged by its own catch.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Quantity changes only redraw the captions; ClosePosition reads the boxes again when a
        /// button is clicked.
        /// </summary>
        private void intUpDown_shortQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }

        private void intUpDown_longQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }

        void ClosePositionWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                // The shared clients outlive the window, so the constructor's handlers come off.
                if (TradeAPI != null)
                {
                    TradeAPI.OnCommandMsg -= TradeAPI_OnCommandMsg;
                }
                if (QuoteAPI != null)
                {
                    QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
                    QuoteAPI.OnCommandMsg -= QuoteAPI_OnCommandMsg;
                }

                if (this.pdata != null)
                {
                    // Uses the same first argument 1 as the SubSymbol calls, for the symbol this
                    // window subscribed.
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, this.pdata.Symbol);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared entry point of the three price buttons; type is the clicked button's
        /// ORDER_PRICE_TYPE. It refreshes the shared order-type map, confirms market orders when
        /// the broker asks for it, reads side and quantity from the form, sends through the stock
        /// or future/option builder and closes the window. Any exception is logged and leaves the
        /// window open.
        /// </summary>
        private void ClosePosition(int type)
        {
            try
            {
                Func.SystemLogger(LogStatus.INFORMATION, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start...");
                // The returned matrix string is parsed into the shared dictionary before any order
                // is built.
                string orderTypeMatrix = TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, 0).ToUpper();
                Func.SystemLogger(LogStatus.INFORMATION, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + orderTypeMatrix);

                orderTypeMatrix = orderTypeMatrix.ToUpper();
                OrderTypeMatrixConver2Dict_OrderTypeMatrix(orderTypeMatrix);

                //Common的值
                int tick = 0; //跳檔
                // The tick offset counts only when the checkbox is ticked; otherwise it stays 0,
                // which makes the builders pick their non-chase order types.
                if (checkBox_tick.IsChecked == true)
                {
                    tick = intUpDown_tick.Value.Value;
                }

                if (type == (int)I4Framework.Define.ORDER_PRICE_TYPE.MARKET)
                {
                    // A non-empty result is a notice the broker wants shown before a market order;
                    // the dialog result decides whether to go on.
                    string no_market_trans = TradeAPI.GetNoMarketTrans(pdata.BrokerID + "-" + pdata.Account, pdata.Symbol);
                    Func.SystemLogger(LogStatus.INFORMATION, this, "[GetNoMarketTrans] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " result=" + no_market_trans);
                    if (no_market_trans != "")
                    {
                        var dialog = TCoreAPI.Util.ShowMarketDialogMessage(no_market_trans, Window.GetWindow(this), pdata.Symbol);
                        Func.SystemLogger(LogStatus.INFORMATION, this, "[dialog.DialogResult] DialogResult=" + dialog.DialogResult);
                        // Only an explicit false cancels: true or a null result lets the order
                        // proceed, and the early return also keeps the window open.
                        if (dialog.DialogResult.HasValue && dialog.DialogResult == false)
                        {
                            return;
                        }
                    }
                }

                //Order的值 
                int price_type = (int)I4Framework.Define.ORDER_PRICE_TYPE.MARKET;
                // Any type other than BID, ASK or MARKET keeps the MARKET default, so price_type
                // is always one of these three.
                if (type == (int)I4Framework.Define.ORDER_PRICE_TYPE.BID)
                {
                    price_type = (int)I4Framework.Define.ORDER_PRICE_TYPE.BID;
                }
                else if (type == (int)I4Framework.Define.ORDER_PRICE_TYPE.ASK)
                {
                    price_type = (int)I4Framework.Define.ORDER_PRICE_TYPE.ASK;
                }
                else if (type == (int)I4Framework.Define.ORDER_PRICE_TYPE.MARKET)
                {
                    price_type = (int)I4Framework.Define.ORDER_PRICE_TYPE.MARKET;
                }

                int qty = 0;

                // The checked radio button picks which box supplies the quantity; with long
                // unchecked the short box is used.
                if (radioButton_long.IsChecked == true)
                {
                    qty = intUpDown_longQty.Value.Value;
                }
                else
                {
                    qty = intUpDown_shortQty.Value.Value;
                }

                // The symbol prefix picks the route: TC.S. goes to the stock builder, TC.F. and
                // TC.O. to the future/option builder; any other symbol sends nothing, yet the
                // window still closes.
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    // Closing a long means selling; the requested quantity is capped at
                    // LongAvailable, so 5 requested with 3 available sends 3.
                    if (radioButton_long.IsChecked == true)
                    {
                        // CancelCloseWorking is 2 on the stock path and 1 on the future/option
                        // path; the builders copy it into ExtCommands unchanged.
                        String extCommands = "CancelCloseWorking=2";

                        int side = (int)I4Framework.Define.OP_SIDE.SELL;
                        if (qty <= pdata.LongAvailable)
                        {
                            CloseStockPosition(pdata, qty, side, price_type, tick, extCommands);
                        }
                        else
                        {
                            CloseStockPosition(pdata, pdata.LongAvailable, side, price_type, tick, extCommands);
                        }
                    }
                    else
                    {
                        String extCommands = "CancelCloseWorking=2";

                        // Closing a short means buying back, capped at ShortAvailable in the same
                        // way.
                        int side = (int)I4Framework.Define.OP_SIDE.BUY;
                        if (qty <= pdata.ShortAvailable)
                        {
                            CloseStockPosition(pdata, qty, side, price_type, tick, extCommands);
                        }
                        else
                        {
                            CloseStockPosition(pdata, pdata.ShortAvailable, side, price_type, tick, extCommands);
                        }
                    }
                }
                else if (pdata.Symbol.StartsWith("TC.F.") || pdata.Symbol.StartsWith("TC.O."))
                {
                    if (radioButton_long.IsChecked == true)
                    {
                        String extCommands = "CancelCloseWorking=1";

                        int side = (int)I4Framework.Define.OP_SIDE.SELL;
                        // Futures and options pass the raw quantity; CloseFutureOptionPosition
                        // caps it itself against the available and covered amounts.
                        CloseFutureOptionPosition(pdata, qty, side, price_type, tick, extCommands);
                    }
                    else
                    {
                        String extCommands = "CancelCloseWorking=1";

                        int side = (int)I4Framework.Define.OP_SIDE.BUY;
                        CloseFutureOptionPosition(pdata, qty, side, price_type, tick, extCommands);
                    }
                }
                // Reached after either builder returns, including after an error dialog, because
                // ShowDialog blocks until dismissed.
                this.Close();
            }
            catch (Exception exx)
            {
                Func.SystemLogger(LogStatus.ERROR, this, exx.Message + Environment.NewLine + exx.StackTrace);
            }
        }

        /// <summary>
        /// Builds one NOPStock and sends it as PRODUCT_TYPE.STOCK_TW. side is the closing side
        /// (SELL closes a long, BUY closes a short); price_type and tick choose the order type,
        /// price, time-in-force and chase settings as traced below. A negative NewOrder2 result is
        /// shown in a dialog owned by the main window, and exceptions are logged.
        /// </summary>
        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick, string extCommands)
        {
            try
            {
                String account = pdata.Account;
                String product = pdata.Product;
                String BrokerID = pdata.BrokerID;

                NOPStock NOP = new NOPStock();
                NOP.Symbol = pdata.Symbol;
                NOP.BrokerID = BrokerID;
                NOP.Account = account;
                NOP.OrderQty = Convert.ToInt32(qty);
                NOP.Strategy = I4Framework.Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                NOP.UserKey1 = TCoreAPI.Member.MemberID;
                NOP.UserKey3 = "OrderTicket";

                // Market orders go out at price 0 with IOC; BID and ASK orders are priced at the
                // current quote and take their time-in-force from the combo box.
                switch (price_type)
                {
                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.MARKET:
                        NOP.OrderType = (int)I4Framework.Define.ORDER_COND.MARKET;
                        NOP.TimeInForce = (int)I4Framework.Define.ORDER_ATTR.IOC;
                        NOP.Price = "0";
                        break;

                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.BID:

                        // SelectedIndex is used directly as the TimeInForce code, so items 1 to 3,
                        // which SetOrderTypeMatrix treats as ROD, IOC and FOK, must keep their
                        // order; index 0 leaves TimeInForce as the new object had it.
                        if (combobox_tif.SelectedIndex > 0)
                            NOP.TimeInForce = combobox_tif.SelectedIndex;

                        // The display Bid string from the latest snapshot is converted back to the
                        // trade format for the order price.
                        NOP.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();

                        // With a tick offset, selling at the bid becomes a chase order, while
                        // buying at the bid becomes a synthetic BBook order that carries no
                        // offset.
                        if (tick != 0)
                        {
                            if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.CHASE;

                                TCoreAPI.Util.InstrumentInfo iInfo = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize;
                                decimal.TryParse(iInfo.TickSize, out tickSize);
                                // Tick size is scaled by 10^10 and truncated to a long: a TickSize
                                // of "0.05" gives 500000000, and with tick 3 the chase string is
                                // "500000000|3|1|M". An unparsable TickSize leaves tickSize 0 and
                                // a step of 0.
                                long step = (long)(tickSize * 10000000000m);

                                string tmpPricechaseEx = step.ToString() + "|" + tick.ToString() + "|1|M";
                                NOP.ChasePrice = tmpPricechaseEx;
                            }
                            else if (side == (int)I4Framework.Define.OP_SIDE.BUY)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.BBook;
                                NOP.Synthetic = 1;
                            }
                        }
                        else
                        {
                            // Without a tick offset, a sell at the bid is a synthetic GO_BLOCK
                            // order and a buy at the bid a synthetic BBook order.
                            if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.GO_BLOCK;
                                NOP.Synthetic = 1;
                            }
                            else
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.BBook;
                                NOP.Synthetic = 1;
                            }
                        }
                        break;

                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.ASK:

                        if (combobox_tif.SelectedIndex > 0)
                            NOP.TimeInForce = combobox_tif.SelectedIndex;

                        NOP.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();

                        // The ask case mirrors the bid case with the sides swapped: with a tick
                        // set, buys become chase orders and sells synthetic BBook orders.
                        if (tick != 0)
                        {
                            if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.BBook;
                                NOP.Synthetic = 1;
                            }
                            else if (side == (int)I4Framework.Define.OP_SIDE.BUY)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.CHASE;
                                TCoreAPI.Util.InstrumentInfo iInfo = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize;
                                decimal.TryParse(iInfo.TickSize, out tickSize);
                                long step = (long)(tickSize * 10000000000m);

                                string tmpPricechaseEx = step.ToString() + "|" + tick.ToString() + "|1|M";
                                NOP.ChasePrice = tmpPricechaseEx;
                            }
                        }
                        else //Tick == 0
                        {
                            // Without ticks, selling at the ask is synthetic BBook and buying at
                            // the ask synthetic GO_BLOCK, the reverse of the bid case.
                            if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.BBook;
                                NOP.Synthetic = 1;
                            }
                            else
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.GO_BLOCK;
                                NOP.Synthetic = 1;
                            }
                        }
                        break;

                    // STOP and STOP_LIMIT go out with IOC and price 0 like market orders; no stop
                    // price is set here.
                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.STOP:
                        NOP.OrderType = (int)I4Framework.Define.ORDER_COND.STOP;
                        NOP.TimeInForce = (int)I4Framework.Define.ORDER_ATTR.IOC;
                        NOP.Price = "0";
                        break;

                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.STOP_LIMIT:
                        NOP.OrderType = (int)I4Framework.Define.ORDER_COND.STOP_LIMIT;
                        NOP.TimeInForce = (int)I4Framework.Define.ORDER_ATTR.IOC;
                        NOP.Price = "0";
                        break;
                }

                //取得下單文字
                String StrategyName = "";
                // side is the side that closes the position in OP_SIDE's codes (SELL 1); the
                // order's Side numbers sell 2, which is OP_SIDE.BUY's value, so a SELL close sends
                // Side 2 and is logged as "Sell".
                if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                {
                    NOP.Side = (int)I4Framework.Define.OP_SIDE.BUY;
                    StrategyName = "Sell";
                }
                else if (side == (int)I4Framework.Define.OP_SIDE.BUY)
                {
                    NOP.Side = (int)I4Framework.Define.OP_SIDE.SELL;
                    StrategyName = "Buy";
                }
                // UserKey2 carries the readable summary as compact JSON, for example {"MSG":"Sell
                // Qty=3"} for a long close of 3.
                StrategyName += " Qty=" + qty;
                JObject jobject = new JObject();
                jobject["MSG"] = StrategyName;
                NOP.UserKey2 = jobject.ToString(Newtonsoft.Json.Formatting.None);//UserKey2存訊息

                NOP.ExtCommands = extCommands;

                // Without a trade client the order object is handed to the framework as a
                // MakeOrder message instead of being sent here; this happens before the quantity
                // check below.
                if (TradeAPI == null)
                {
                    Func.SystemLogger(LogStatus.INFORMATION, this, "[CloseStockPosition] TradeAPI is null");
                    Func.SendMessage(this, Define.MessageType.MakeOrder, NOP, "Order.UserControl4.ClosePosition");
                    return;
                }

                // A quantity of 0 or less, as when the capped available amount is 0, sends nothing
                // and shows no message.
                if (NOP.OrderQty <= 0)
                    return;

                // NewOrder2 returns a negative code on failure; only that sign is checked below.
                int nRet = TradeAPI.NewOrder2((int)I4Framework.Define.PRODUCT_TYPE.STOCK_TW, NOP);
                Func.SystemLogger(LogStatus.INFORMATION, this, "[New Order] " +
                                 "●[Exchange]" + NOP.Exchange.ToString() +
                                 " ●[Security]" + NOP.Security.ToString() +
                                 " ●[Symbol]" + NOP.Symbol.ToString() +
                                 " ●[BrokerID]" + NOP.BrokerID.ToString() +
                                 " ●[Account]" + NOP.Account.ToString() +
                                 " ●[OrderQty]" + NOP.OrderQty.ToString() +
                                 " ●[UserKey1]" + NOP.UserKey1.ToString() +
                                 " ●[UserKey2]" + NOP.UserKey2.ToString() +
                                 " ●[UserKey3]" + NOP.UserKey3.ToString() +
                                 " ●[Side]" + NOP.Side.ToString() +
                                 " ●[OrderType]" + NOP.OrderType.ToString() +
                                 " ●[Price]" + NOP.Price.ToString() +
                                 " ●[ChasePrice]" + NOP.ChasePrice.ToString() +
                                 " ●[StopPrice]" + NOP.StopPrice.ToString() +
                                 " ●[TimeInForce]" + NOP.TimeInForce.ToString() +
                                 " ●[ExtCommands]" + NOP.ExtCommands.ToString() +
                                 " ●[Synthetic]" + NOP.Synthetic.ToString());

                // GetNewOrderErrorMsg turns the code into text, and the product name is added so
                // the user knows which position failed.
                if (nRet < 0)
                {
                    String ErrMsg = TCoreAPI.Util.GetNewOrderErrorMsg(nRet);
                    Func.SystemLogger(LogStatus.INFORMATION, this, "[New Order] error message = " + ErrMsg + " symbol = " + NOP.Symbol);
                    var dialog = new DialogWindow(6, true, "", "");
                    dialog.Owner = I4Framework.Prop.MainWindow;
                    dialog.text1.Text = ErrMsg + Environment.NewLine + "(" + pdata.ProductName + ")";
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builder for futures and options. It can send two orders from one reused NOPFutOpt: a
        /// CLOSE for the part of the position without covered quantity and, when buying back a
        /// short with a Covered amount, a COVERED_CLOSE for the remainder. Both go out as
        /// PRODUCT_TYPE.FUTURE with CANCELALL slicing and no disclosed quantity; a negative result
        /// shows an error dialog.
        /// </summary>
        private void CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick, string extCommands)
        {
            try
            {
                String account = pdata.Account;
                String product = pdata.Product;
                String BrokerID = pdata.BrokerID;

                NOPFutOpt NOP = new NOPFutOpt();
                NOP.Symbol = pdata.Symbol;
                NOP.BrokerID = BrokerID;
                NOP.Account = account;
                NOP.Strategy = I4Framework.Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                NOP.UserKey1 = TCoreAPI.Member.MemberID;
                NOP.UserKey3 = "OrderTicket";

                switch (price_type)
                {
                    // Market orders read the broker's allowed time-in-force list for MARKET and
                    // prefer ROD, then IOC, then FOK; with no MARKET entry TimeInForce is left as
                    // the new object had it.
                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.MARKET:
                        NOP.OrderType = (int)I4Framework.Define.ORDER_COND.MARKET;

                        //TimeInForce
                        Func.SystemLogger(LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + account + " symbol=" + NOP.Symbol + " GetOrderTypeMatrix start...");
                        string orderTypeMatrix = TradeAPI.GetOrderTypeMatrix(BrokerID, account, NOP.Symbol, 0).ToUpper();
                        Func.SystemLogger(LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + account + " symbol=" + NOP.Symbol + " GetOrderTypeMatrix=" + orderTypeMatrix);

                        // Same "TYPE:A,B;TYPE:C" parsing as
                        // OrderTypeMatrixConver2Dict_OrderTypeMatrix but without clearing the
                        // shared dictionary first; for "LIMIT:ROD;MARKET:IOC,FOK" the MARKET list
                        // becomes [IOC, FOK] and IOC is chosen.
                        string[] data = orderTypeMatrix.Split(';');
                        foreach (var d in data)
                        {
                            if (d != "")
                            {
                                string[] d1 = d.Split(':');
                                // Each non-empty entry needs a colon; without one d1[1] throws,
                                // the outer catch logs it and no order is sent.
                                var temp = d1[1].Split(',').ToList();

                                dict_orderTypeMatrix[d1[0]] = temp;
                            }
                        }

                        if (dict_orderTypeMatrix.ContainsKey("MARKET") == true)
                        {
                            var temp = dict_orderTypeMatrix["MARKET"];
                            if (temp.Contains("ROD"))
                                NOP.TimeInForce = (int)I4Framework.Define.ORDER_ATTR.ROD;
                            else if (temp.Contains("IOC"))
                                NOP.TimeInForce = (int)I4Framework.Define.ORDER_ATTR.IOC;
                            else if (temp.Contains("FOK"))
                                NOP.TimeInForce = (int)I4Framework.Define.ORDER_ATTR.FOK;
                        }

                        NOP.Price = "0";
                        break;

                    // The BID, ASK, STOP and STOP_LIMIT cases follow the same rules as in
                    // CloseStockPosition, applied to NOPFutOpt.
                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.BID:

                        if (combobox_tif.SelectedIndex > 0)
                            NOP.TimeInForce = combobox_tif.SelectedIndex;

                        NOP.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();

                        if (tick != 0)
                        {
                            if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.CHASE;

                                TCoreAPI.Util.InstrumentInfo iInfo = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize;
                                decimal.TryParse(iInfo.TickSize, out tickSize);
                                long step = (long)(tickSize * 10000000000m);

                                string tmpPricechaseEx = step.ToString() + "|" + tick.ToString() + "|1|M";
                                NOP.ChasePrice = tmpPricechaseEx;
                            }
                            else if (side == (int)I4Framework.Define.OP_SIDE.BUY)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.BBook;
                                NOP.Synthetic = 1;
                            }
                        }
                        else
                        {
                            if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.GO_BLOCK;
                                NOP.Synthetic = 1;
                            }
                            else
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.BBook;
                                NOP.Synthetic = 1;
                            }
                        }
                        break;

                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.ASK:

                        if (combobox_tif.SelectedIndex > 0)
                            NOP.TimeInForce = combobox_tif.SelectedIndex;

                        NOP.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();

                        if (tick != 0)
                        {
                            if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.BBook;
                                NOP.Synthetic = 1;
                            }
                            else if (side == (int)I4Framework.Define.OP_SIDE.BUY)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.CHASE;
                                TCoreAPI.Util.InstrumentInfo iInfo = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize;
                                decimal.TryParse(iInfo.TickSize, out tickSize);
                                long step = (long)(tickSize * 10000000000m);

                                string tmpPricechaseEx = step.ToString() + "|" + tick.ToString() + "|1|M";
                                NOP.ChasePrice = tmpPricechaseEx;
                            }
                        }
                        else
                        {
                            if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.BBook;
                                NOP.Synthetic = 1;
                            }
                            else
                            {
                                NOP.OrderType = (int)I4Framework.Define.ORDER_COND.GO_BLOCK;
                                NOP.Synthetic = 1;
                            }
                        }
                        break;

                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.STOP:
                        NOP.OrderType = (int)I4Framework.Define.ORDER_COND.STOP;
                        NOP.TimeInForce = (int)I4Framework.Define.ORDER_ATTR.IOC;
                        NOP.Price = "0";
                        break;

                    case (int)I4Framework.Define.ORDER_PRICE_TYPE.STOP_LIMIT:
                        NOP.OrderType = (int)I4Framework.Define.ORDER_COND.STOP_LIMIT;
                        NOP.TimeInForce = (int)I4Framework.Define.ORDER_ATTR.IOC;
                        NOP.Price = "0";
                        break;
                }

                Func.SystemLogger(LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + account + " symbol=" + NOP.Symbol + " GetOrderTypeMatrix break...");

                //取得下單文字
                String StrategyName = "";

                // Same swap of OP_SIDE codes as the stock builder: the closing side picks the
                // label and the opposite code goes into Side.
                if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                {
                    NOP.Side = (int)I4Framework.Define.OP_SIDE.BUY;
                    StrategyName = "Sell";
                }
                else if (side == (int)I4Framework.Define.OP_SIDE.BUY)
                {
                    NOP.Side = (int)I4Framework.Define.OP_SIDE.SELL;
                    StrategyName = "Buy";
                }

                // normal_qty is what a plain close may take; covered_qty applies only when buying
                // back a short.
                int normal_qty = 0;
                int covered_qty = 0;
                if (side == (int)I4Framework.Define.OP_SIDE.SELL)
                {
                    normal_qty = pdata.LongAvailable;
                }
                else
                {
                    // For a short the covered part is kept out of the plain close: ShortAvailable
                    // 5 and Covered 2 give normal_qty 3 and covered_qty 2.
                    normal_qty = pdata.ShortAvailable - pdata.Covered; //淨的-沖銷的
                    covered_qty = pdata.Covered;
                }

                Func.SystemLogger(LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + account + " symbol=" + NOP.Symbol + " side=" + side + " qty_normal=" + normal_qty + " qty_covered=" + covered_qty);

                NOP.PositionEffect = (int)I4Framework.Define.POSITION_EFFECT.CLOSE;
                // The plain close never exceeds normal_qty: with normal_qty 3 it sends 3 for qty 4
                // and 2 for qty 2.
                NOP.OrderQty = Math.Min(normal_qty, qty);

                StrategyName += " Qty=" + NOP.OrderQty;
                JObject jobject = new JObject();
                jobject["MSG"] = StrategyName;
                NOP.UserKey2 = jobject.ToString(Newtonsoft.Json.Formatting.None);//UserKey2存訊息, 避免跟戰略衝突。

                // CANCELALL slicing and DiscloseQty 0 are set here and again before the covered
                // order.
                NOP.SlicedType = (int)I4Framework.Define.SLICEDTYPE.CANCELALL;
                NOP.DiscloseQty = 0;
                NOP.ExtCommands = extCommands;
                // The plain close is skipped when the trade client is missing or the capped
                // quantity is 0, for example a long close with LongAvailable 0; no dialog is shown
                // then.
                if (TradeAPI != null && NOP.OrderQty > 0)
                {
                    Func.SystemLogger(LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + account + " symbol=" + NOP.Symbol + " NewOrder2 start...");
                    int nRet = TradeAPI.NewOrder2((int)I4Framework.Define.PRODUCT_TYPE.FUTURE, NOP);
                    Func.SystemLogger(LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + account + " symbol=" + NOP.Symbol + " NewOrder2 end...");

                    Func.SystemLogger(LogStatus.INFORMATION, this, "[New Order] " +
                                     "●[Symbol]" + NOP.Symbol.ToString() +
                                     " ●[BrokerID]" + NOP.BrokerID.ToString() +
                                     " ●[Account]" + NOP.Account.ToString() +
                                     " ●[OrderQty]" + NOP.OrderQty.ToString() +
                                     " ●[UserKey1]" + NOP.UserKey1.ToString() +
                                     " ●[UserKey2]" + NOP.UserKey2.ToString() +
                                     " ●[UserKey3]" + NOP.UserKey3.ToString() +
                                     " ●[Side]" + NOP.Side.ToString() +
                                     " ●[OrderType]" + NOP.OrderType.ToString() +
                                     " ●[PositionEffect]" + NOP.PositionEffect.ToString() +
                                     " ●[TimeInForce]" + NOP.TimeInForce.ToString() +
                                     " ●[Price]" + NOP.Price.ToString() +
                                     " ●[ChasePrice]" + NOP.ChasePrice.ToString() +
                                     " ●[StopPrice]" + NOP.StopPrice.ToString() +
                                     " ●[TouchPrice]" + NOP.TouchPrice.ToString() +
                                     " ●[TouchField]" + NOP.TouchField.ToString() +
                                     " ●[TouchCondition]" + NOP.TouchCondition.ToString() +
                                     " ●[GroupType]" + NOP.GroupType.ToString() +
                                     " ●[GroupID]" + NOP.GroupID.ToString() +
                                     " ●[ExtCommands]" + NOP.ExtCommands.ToString() +
                                     " ●[Synthetic]" + NOP.Synthetic.ToString());

                    // The error dialog blocks, so any covered order below is sent only after the
                    // user dismisses it.
                    if (nRet < 0)
                    {
                        String ErrMsg = TCoreAPI.Util.GetNewOrderErrorMsg(nRet);
                        Func.SystemLogger(LogStatus.INFORMATION, this, "[New Order] error message = " + ErrMsg + " symbol = " + NOP.Symbol);
                        var dialog = new DialogWindow(6, true, "", "");
                        dialog.Owner = I4Framework.Prop.MainWindow;
                        dialog.text1.Text = ErrMsg + Environment.NewLine + "(" + pdata.ProductName + ")";
                        dialog.ShowDialog();
                    }
                }

                // The covered order reuses NOP, keeping the first order's side, order type, price
                // and time-in-force and changing PositionEffect, OrderQty and UserKey2.
                if (covered_qty > 0)
                {
                    NOP.PositionEffect = (int)I4Framework.Define.POSITION_EFFECT.COVERED_CLOSE;
                    // The covered quantity is the remainder after the plain close: qty 4 with
                    // normal_qty 3 gives 1, while qty 2 with normal_qty 3 gives -1, which the
                    // check below skips.
                    NOP.OrderQty = qty - normal_qty; //下單數量 = 下單總量 - 一般平倉量

                    StrategyName += " Qty=" + NOP.OrderQty;
                    jobject = new JObject();
                    jobject["MSG"] = StrategyName;
                    NOP.UserKey2 = jobject.ToString(Newtonsoft.Json.Formatting.None);//UserKey2存訊息, 避免跟戰略衝突。

                    NOP.SlicedType = (int)I4Framework.Define.SLICEDTYPE.CANCELALL;
                    NOP.DiscloseQty = 0;
                    NOP.ExtCommands = extCommands;
                    // Sent only with a trade client and a positive remainder; here the order is
                    // logged before it is sent.
                    if (TradeAPI != null && NOP.OrderQty > 0)
                    {
                        Func.SystemLogger(LogStatus.INFORMATION, this, "[New Order] " +
                                     "●[Symbol]" + NOP.Symbol.ToString() +
                                     " ●[BrokerID]" + NOP.BrokerID.ToString() +
                                     " ●[Account]" + NOP.Account.ToString() +
                                     " ●[OrderQty]" + NOP.OrderQty.ToString() +
                                     " ●[UserKey1]" + NOP.UserKey1.ToString() +
                                     " ●[UserKey2]" + NOP.UserKey2.ToString() +
                                     " ●[UserKey3]" + NOP.UserKey3.ToString() +
                                     " ●[Side]" + NOP.Side.ToString() +
                                     " ●[OrderType]" + NOP.OrderType.ToString() +
                                     " ●[PositionEffect]" + NOP.PositionEffect.ToString() +
                                     " ●[TimeInForce]" + NOP.TimeInForce.ToString() +
                                     " ●[Price]" + NOP.Price.ToString() +
                                     " ●[ChasePrice]" + NOP.ChasePrice.ToString() +
                                     " ●[StopPrice]" + NOP.StopPrice.ToString() +
                                     " ●[TouchPrice]" + NOP.TouchPrice.ToString() +
                                     " ●[TouchField]" + NOP.TouchField.ToString() +
                                     " ●[TouchCondition]" + NOP.TouchCondition.ToString() +
                                     " ●[GroupType]" + NOP.GroupType.ToString() +
                                     " ●[GroupID]" + NOP.GroupID.ToString() +
                                     " ●[ExtCommands]" + NOP.ExtCommands.ToString() +
                                     " ●[Synthetic]" + NOP.Synthetic.ToString());

                        Func.SystemLogger(LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + account + " symbol=" + NOP.Symbol + " NewOrder2 start...");
                        int nRet = TradeAPI.NewOrder2((int)I4Framework.Define.PRODUCT_TYPE.FUTURE, NOP);
                        Func.SystemLogger(LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + account + " symbol=" + NOP.Symbol + " NewOrder2 end...");

                        if (nRet < 0)
                        {
                            String ErrMsg = TCoreAPI.Util.GetNewOrderErrorMsg(nRet);
                            Func.SystemLogger(LogStatus.INFORMATION, this, "[New Order] error message = " + ErrMsg + " symbol = " + NOP.Symbol);
                            var dialog = new DialogWindow(6, true, "", "");
                            dialog.Owner = I4Framework.Prop.MainWindow;
                            dialog.text1.Text = ErrMsg + Environment.NewLine + "(" + pdata.ProductName + ")";
                            dialog.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each price button passes its ORDER_PRICE_TYPE to ClosePosition, which does all the work.
        /// </summary>
        void btn_market_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition((int)I4Framework.Define.ORDER_PRICE_TYPE.MARKET);
        }

        void btn_ask_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition((int)I4Framework.Define.ORDER_PRICE_TYPE.ASK);
        }

        void btn_bid_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition((int)I4Framework.Define.ORDER_PRICE_TYPE.BID);
        }

        /// <summary>
        /// Tick changes redraw the shifted price preview next to the bid or ask.
        /// </summary>
        void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }

        void checkBox_tick_Click(object sender, RoutedEventArgs e)
        {
            SetButton();
        }


        void radioButton_short_Checked(object sender, RoutedEventArgs e)
        {
            SetButton();
        }

        void radioButton_long_Checked(object sender, RoutedEventArgs e)
        {
            SetButton();
        }

        /// <summary>
        /// Redraws all form-dependent UI from the current inputs and pdata: quantity captions on
        /// both price buttons, the market button text and, when the tick box is ticked, the price
        /// shifted by the tick count. It is called from every input handler, from SetData and,
        /// through the dispatcher, from each quote snapshot, so it must run on the UI thread.
        /// </summary>
        void SetButton()
        {
            try
            {
                int qty = 0;

                if (radioButton_long.IsChecked.Value)
                {
                    qty = intUpDown_longQty.Value.Value;
                }
                else
                {
                    qty = intUpDown_shortQty.Value.Value;
                }

                // A long is closed by selling and a short by buying, so the captions read Sell or
                // Buy with the chosen quantity; each resource key falls back to the English text
                // given.
                if (radioButton_long.IsChecked.Value)
                {
                    text_bidQty.Text = ((string)I4Framework.Func.GetResource("ClosePositionWindow.k18", "Sell")).ToString() + " " + qty;
                    text_bid.Text = "@" + ((string)I4Framework.Func.GetResource("ClosePositionWindow.k15", "Bid ")).ToString() + " " + pdata.Bid;

                    text_askQty.Text = ((string)I4Framework.Func.GetResource("ClosePositionWindow.k18", "Sell")).ToString() + " " + qty;
                    text_ask.Text = "@" + ((string)I4Framework.Func.GetResource("ClosePositionWindow.k16", "Ask ")).ToString() + " " + pdata.Ask;

                    btn_market.Content = ((string)I4Framework.Func.GetResource("ClosePositionWindow.k14", "Sell")).ToString();
                }
                else
                {
                    text_bidQty.Text = ((string)I4Framework.Func.GetResource("ClosePositionWindow.k17", "Buy")).ToString() + " " + qty;
                    text_bid.Text = "@" + ((string)I4Framework.Func.GetResource("ClosePositionWindow.k15", "Bid ")).ToString() + " " + pdata.Bid;

                    text_askQty.Text = ((string)I4Framework.Func.GetResource("ClosePositionWindow.k17", "Buy")).ToString() + " " + qty;
                    text_ask.Text = "@" + ((string)I4Framework.Func.GetResource("ClosePositionWindow.k16", "Ask ")).ToString() + " " + pdata.Ask;

                    btn_market.Content = ((string)I4Framework.Func.GetResource("ClosePositionWindow.k13", "Buy")).ToString();
                }

                // Ticked, the tick box and time-in-force list are enabled; unticked, both are
                // disabled and both previews hidden, matching ClosePosition ignoring the tick
                // value.
                if (checkBox_tick.IsChecked.Value == true)
                {
                    intUpDown_tick.IsEnabled = true;
                    combobox_tif.IsEnabled = true;
                    // The sign is rebuilt from the absolute value because the direction depends on
                    // the position side, not only on the number entered.
                    string tick = Math.Abs(intUpDown_tick.Value.Value).ToString();
                    // For pdata.Side 1 the preview moves down from the bid: tick 3 becomes "-3"
                    // and tick -2 becomes "+2", and GetPriceByTick shifts the parsed Bid by that
                    // many ticks.
                    if (pdata.Side == 1)
                    {
                        if (intUpDown_tick.Value.Value >= 0)
                            tick = "-" + tick;
                        else
                            tick = "+" + tick;
                        decimal dPrice;
                        dPrice = 0;
                        // An empty or unparsable Bid, as after a snapshot with no bid, leaves 0 as
                        // the base price.
                        decimal.TryParse(pdata.Bid, out dPrice);
                        decimal newBid = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, dPrice, int.Parse(tick));
                        text_bidTick.Text = ((string)I4Framework.Func.GetResource("ClosePositionWindow.k12", "")).ToString() + " " + newBid;
                        text_bidTick.Visibility = Visibility.Visible;
                        text_askTick.Visibility = Visibility.Collapsed;
                    }
                    else if (pdata.Side == 2)
                    {
                        if (intUpDown_tick.Value.Value >= 0)
                            tick = "+" + tick;
                        else
                            tick = "-" + tick;
                        decimal dPrice;
                        dPrice = 0;
                        decimal.TryParse(pdata.Ask, out dPrice);
                        decimal newAsk = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, dPrice, int.Parse(tick));
                        text_askTick.Text = ((string)I4Framework.Func.GetResource("ClosePositionWindow.k12", "")).ToString() + " " + newAsk;
                        text_askTick.Visibility = Visibility.Visible;
                        text_bidTick.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    intUpDown_tick.IsEnabled = false;
                    combobox_tif.IsEnabled = false;
                    text_bidTick.Visibility = Visibility.Collapsed;
                    text_askTick.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the form once from pdata when the window opens: the title, and for each side with
        /// an available quantity its panel, a Minimum of 1 and a default quantity of everything
        /// available.
        /// </summary>
        private void SetData()
        {
            try
            {
                if (pdata == null)
                    return;

                try
                {
                    // SetButton runs first on the XAML defaults, then again through the value and
                    // checked events fired below.
                    SetButton();

                    this.Title = I4Framework.Func.GetResource("ClosePositionWindow.k01", "Close Position") + " - " + pdata.Product;

                    // Long wins when both sides hold quantity; short is checked only if long was
                    // not. A side with 0 available keeps its panel as the XAML leaves it.
                    if (pdata.LongAvailable > 0)
                    {
                        this.stackPanel_long.IsEnabled = true;
                        intUpDown_longQty.Minimum = 1;
                        intUpDown_longQty.Value = pdata.LongAvailable;
                        radioButton_long.IsChecked = true;
                    }

                    if (pdata.ShortAvailable > 0)
                    {
                        this.stackPanel_short.IsEnabled = true;
                        intUpDown_shortQty.Minimum = 1;
                        intUpDown_shortQty.Value = pdata.ShortAvailable;
                        if (radioButton_long.IsChecked.Value == false)
                        {
                            radioButton_short.IsChecked = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the shared dictionary from strings like "LIMIT:ROD,IOC;MARKET:IOC": each
        /// non-empty ';' entry splits at ':' into a type and its comma list, giving LIMIT→[ROD,
        /// IOC] and MARKET→[IOC]. An empty string leaves the dictionary empty; an entry without ':'
        /// throws to the caller.
        /// </summary>
        private void OrderTypeMatrixConver2Dict_OrderTypeMatrix(string orderTypeMatrix)
        {
            dict_orderTypeMatrix.Clear();
            string[] data = orderTypeMatrix.Split(';');
            foreach (var d in data)
            {
                if (d != "")
                {
                    string[] d1 = d.Split(':');
                    var temp = d1[1].Split(',').ToList();

                    dict_orderTypeMatrix[d1[0]] = temp;
                }
            }
        }

        /// <summary>
        /// Reloads the matrix when the trade engine becomes active and limits the time-in-force
        /// list to what the broker allows for LIMIT orders. Without a trade client or a LIMIT entry
        /// the combo box is left unchanged.
        /// </summary>
        private void SetOrderTypeMatrix()
        {
            try
            {
                // Cleared first, so a skipped or failed query leaves no entries from an earlier
                // load.
                dict_orderTypeMatrix.Clear();
                String account = pdata.Account;
                String product = pdata.Product;
                String BrokerID = pdata.BrokerID;

                if (TradeAPI != null)
                {
                    Func.SystemLogger(LogStatus.INFORMATION, this, "[SetData] brokerid=" + BrokerID + " account=" + account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start...");
                    string orderTypeMatrix = TradeAPI.GetOrderTypeMatrix(BrokerID, account, pdata.Symbol, 0).ToUpper();
                    Func.SystemLogger(LogStatus.INFORMATION, this, "[SetData] brokerid=" + BrokerID + " account=" + account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + orderTypeMatrix);

                    OrderTypeMatrixConver2Dict_OrderTypeMatrix(orderTypeMatrix);
                }

                if (dict_orderTypeMatrix.ContainsKey("LIMIT") == true)
                {
                    // The allowed list is captured for the posted delegate, which changes the
                    // combo box on the dispatcher thread since this runs from the trade client's
                    // event.
                    var temp = dict_orderTypeMatrix["LIMIT"];
                    //TimeInForce
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // Items 1, 2 and 3 are treated as ROD, IOC and FOK; their indexes
                            // double as TimeInForce codes in the order builders, so the combo
                            // order must stay fixed.
                            var tag_rod = combobox_tif.Items[1] as ComboBoxItem;
                            var tag_ioc = combobox_tif.Items[2] as ComboBoxItem;
                            var tag_fok = combobox_tif.Items[3] as ComboBoxItem;

                            if (temp.Contains("ROD"))
                                tag_rod.Visibility = Visibility.Visible;
                            else
                                tag_rod.Visibility = Visibility.Collapsed;

                            if (temp.Contains("IOC"))
                                tag_ioc.Visibility = Visibility.Visible;
                            else
                                tag_ioc.Visibility = Visibility.Collapsed;

                            if (temp.Contains("FOK"))
                                tag_fok.Visibility = Visibility.Visible;
                            else
                                tag_fok.Visibility = Visibility.Collapsed;

                            // Selects the first visible item; item 0's visibility is not touched
                            // here, so whenever it is visible it is the one selected.
                            foreach (var item in combobox_tif.Items)
                            {
                                if ((item as ComboBoxItem).Visibility == Visibility.Visible)
                                {
                                    (item as ComboBoxItem).IsSelected = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles snapshot data for stocks, futures and options; other data types and security
        /// types are ignored.
        /// </summary>
        void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)CodeInfo.DATA_SNAPSHOT)
                {
                    switch (SecurityType)
                    {
                        case (int)CodeInfo.SECURITY_STOCK:
                            var dataStock = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            // A snapshot for another symbol is unsubscribed and dropped, so only
                            // this position's prices reach pdata.
                            if (dataStock.Symbol != pdata.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, dataStock.Symbol);
                                Func.SystemLogger(LogStatus.INFORMATION, this, "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + dataStock.Symbol + " pdata.Symbol=" + pdata.Symbol);
                                return;
                            }

                            // Int64.MinValue marks a missing price and becomes an empty string;
                            // other values become display text, which the tick preview and
                            // ConvertToTrade later read back.
                            pdata.Bid = dataStock.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(dataStock.Symbol, dataStock.Bid);
                            pdata.Ask = dataStock.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(dataStock.Symbol, dataStock.Ask);
                            // pdata is written on the calling thread, but the redraw is posted to
                            // the dispatcher because SetButton touches controls.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                SetButton();
                            }));

                            break;
                        // Future and option snapshots are handled exactly like the stock case,
                        // with their own data classes.
                        case (int)CodeInfo.SECURITY_FUTURE:
                            var dataFuture = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            if (dataFuture.Symbol != pdata.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, dataFuture.Symbol);
                                Func.SystemLogger(LogStatus.INFORMATION, this, "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + dataFuture.Symbol + " pdata.Symbol=" + pdata.Symbol);
                                return;
                            }

                            pdata.Bid = dataFuture.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, dataFuture.Bid);
                            pdata.Ask = dataFuture.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(dataFuture.Symbol, dataFuture.Ask);
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                SetButton();
                            }));

                            break;
                        case (int)CodeInfo.SECURITY_OPTION:
                            var dataOption = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            if (dataOption.Symbol != pdata.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, dataOption.Symbol);
                                Func.SystemLogger(LogStatus.INFORMATION, this, "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + dataOption.Symbol + " pdata.Symbol=" + pdata.Symbol);
                                return;
                            }

                            pdata.Bid = dataOption.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, dataOption.Bid);
                            pdata.Ask = dataOption.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(dataOption.Symbol, dataOption.Ask);
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                SetButton();
                            }));

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hooks a custom close button and a draggable title bar when the window's template
        /// provides them; a template lacking either part leaves that lookup null and nothing is
        /// hooked for it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btn = this.GetTemplateChild("PART_Close") as Button;
                if (btn != null)
                {
                    btn.Click += new RoutedEventHandler(btn_close_Click);
                }
                Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user move the window by dragging the template's title bar.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Rejects typed text that Common.IsTextAllowed_PosInt does not accept, keeping quantity
        /// input to positive integers.
        /// </summary>
        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Blocks copy, cut and paste so pasted text cannot get past the typed-input filter above.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
    }
}
