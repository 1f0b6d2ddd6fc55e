/*
 * Builds and submits orders that close the positions listed in myDataGrid. btn_allclose_Click asks
 * for confirmation, checks GetNoMarketTrans for the visible rows, and then runs ClosePosition on
 * every grid row in parallel. btn_close_Click instead opens a ClosePositionWindow for the selected
 * row. ClosePosition reads the order type matrix to pick a price type, then branches on the symbol
 * prefix: stock symbols go to CloseStockPosition, which fills a NOPStock, and future or option
 * symbols go to CloseFutureOptionPosition. The NetQty helpers build NOPStock or NOPFutOpt orders
 * and send them through ToggleButtons.TradeAPI.NewOrder2; the stock helpers fall back to
 * Func.SendMessage when no API is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Threading.Tasks;
using TCTradeWrapperAPILib;
using TCoreAPI;
using I4Framework;
using System.Diagnostics;
using CommonControl;
using Newtonsoft.Json.Linq;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Sends one NOPStock order that closes qty units of pdata's position. side describes the
        /// position being closed: 1 (long) becomes order Side 2 with remark "Sell", and 2 (short)
        /// becomes Side 1 with remark "Buy". price_type 0 to 4 sets OrderType, TimeInForce and
        /// Price. The body is line-for-line the same as CloseStockPosition's.
        /// </summary>
        private void CloseStockPositionNetQty(PositionData pdata, int qty, int side, int price_type, int tick, string extCommands)
        {

            try
            {
                string account = pdata.Account;
                string product = pdata.Product;
                string brokerid = pdata.BrokerID;
                var no1 = new NOPStock();
                no1.Symbol = pdata.Symbol;
                no1.BrokerID = brokerid;
                no1.Account = account;
                // qty is stored as given. A zero or negative value is stopped only later, inside
                // the TradeAPI branch.
                no1.OrderQty = Convert.ToInt32(qty);
                no1.Strategy = Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                no1.UserKey1 = Member.MemberID;
                no1.UserKey3 = "OrderTicket";


                // There is no default case, so a price_type outside 0 to 4 leaves OrderType,
                // TimeInForce and Price at whatever a new NOPStock holds.
                switch (price_type)
                {
                    // ClosePosition chooses type 0 when the order type matrix contains "MARKET".
                    // TimeInForce 2 is the value the future path assigns when a matrix lists
                    // "IOC".
                    case 0:
                        no1.OrderType = 1;
                        no1.TimeInForce = 2;
                        no1.Price = "0";
                        break;
                    // Type 1 is a limit order at the opposite quote. Closing a long sells at
                    // pdata.Bid and closing a short buys at pdata.Ask, after Util.ConvertToTrade
                    // converts the price for the symbol.
                    case 1:
                        //soap
                        no1.OrderType = 2;
                        no1.TimeInForce = 1;
                        if (side == 1)
                            no1.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        else
                            no1.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        break;
                    // Type 2 is a limit order offset from the average fill price by tick ticks. It
                    // goes down when closing a long and up when closing a short, so tick 3 with
                    // side 1 passes -3 to Util.GetPriceByTick.
                    case 2:
                        {
                            //repost
                            no1.OrderType = 2;
                            no1.TimeInForce = 1;
                            decimal price = 0;
                            // If TradingPrice fails to parse, TryParse sets price to 0, and the
                            // tick offset is then applied from zero.
                            decimal.TryParse(pdata.TradingPrice, out price);//取成交均價
                            if (side == 1)
                            {
                                price = Util.GetPriceByTick(pdata.Symbol, price, (-1) * (tick));
                            }
                            else
                            {
                                price = Util.GetPriceByTick(pdata.Symbol, price, tick);
                            }
                            no1.Price = Util.ConvertToTrade(pdata.Symbol, price.ToString()).ToString();
                            break;
                        }
                    // ClosePosition maps a matrix containing "5LVLMKT" (and not "MARKET") to type
                    // 3.
                    case 3:
                        no1.OrderType = 22;
                        no1.TimeInForce = 2;
                        no1.Price = "0";
                        break;
                    // ClosePosition maps a matrix containing "BST" (and neither "MARKET" nor
                    // "5LVLMKT") to type 4.
                    case 4:
                        no1.OrderType = 20;
                        no1.TimeInForce = 2;
                        no1.Price = "0";
                        break;
                }
                var remark = "";
                // A side other than 1 or 2 leaves no1.Side unset, and the remark is then just "
                // Qty=n".
                if (side == 1)
                {
                    no1.Side = 2;
                    remark = "Sell";
                }
                else if (side == 2)
                {
                    no1.Side = 1;
                    remark = "Buy";
                }
                remark = remark + " Qty=" + qty;
                // UserKey2 carries the remark as compact JSON, for example {"MSG":"Sell Qty=5"}.
                JObject jObject = new JObject();
                jObject["MSG"] = remark;
                no1.UserKey2 = jObject.ToString(Newtonsoft.Json.Formatting.None);
                no1.ExtCommands = extCommands;
                // With a TradeAPI the order is sent directly. Without one it is handed to
                // Func.SendMessage as an ORDER message, and the quantity guard below does not
                // apply on that path.
                if (ToggleButtons.TradeAPI != null)
                {
                    if (no1.OrderQty <= 0)
                    {
                        return;
                    }
                    // The stock path passes 8 as the first argument of NewOrder2; the
                    // future/option path passes 9. A negative return is treated as a rejection.
                    var num = ToggleButtons.TradeAPI.NewOrder2(8, no1);
                    // The order has already been submitted when this log line is built. If any of
                    // these fields is null, its ToString call throws, and the outer catch logs the
                    // exception.
                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[New Order]" + "[Exchange]" + no1.Exchange.ToString() + "[Security]" + no1.Security.ToString() + "[Symbol]" + no1.Symbol.ToString() + "[BrokerID]" + no1.BrokerID.ToString() + "[Account]" + no1.Account.ToString() + "[OrderQty]" + no1.OrderQty.ToString() + "[UserKey1]" + no1.UserKey1.ToString() + "[UserKey2]" + no1.UserKey2.ToString() + "[Side]" + no1.Side.ToString() + "[OrderType]" + no1.OrderType.ToString() + "[Price]" + no1.Price.ToString() + "[StopPrice]" + no1.StopPrice.ToString() + "[TimeInForce]" + no1.TimeInForce.ToString() + "[ExtCommands]" + no1.ExtCommands.ToString() });
                    // A rejection is only logged, at INFO level with the text from
                    // Util.GetNewOrderErrorMsg. There is no retry and no message to the user.
                    if (num < 0)
                    {
                        var NewName = Util.GetSymbolName(no1.Symbol);
                        var text = Util.GetNewOrderErrorMsg(num);
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[New Order] error message = " + text + " symbol = " + no1.Symbol });
                    }
                }
                else
                {
                    Func.SendMessage(this, Define.MessageType.ORDER, no1, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so callers such as ClosePosition and the
                // parallel loop carry on with the next order.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes one side of a future or option position with up to two NOPFutOpt orders. The
        /// first has PositionEffect 1 for the normal quantity. The second has PositionEffect 11 for
        /// the rest of qty, and is sent only when the position has a covered part. Orders go out
        /// only through TradeAPI; there is no message fallback.
        /// </summary>
        private void CloseFutureOptionPositionNetQty(PositionData pdata, int qty, int side, int price_type, int tick, string ExtCommands)
        {

            try
            {
                string account = pdata.Account;
                string product = pdata.Product;
                string brokerid = pdata.BrokerID;
                TCTradeWrapperAPILib.NOPFutOpt no1 = new TCTradeWrapperAPILib.NOPFutOpt();
                no1.Symbol = pdata.Symbol;
                no1.BrokerID = brokerid;
                no1.Account = account;
                no1.Strategy = Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                no1.UserKey1 = Member.MemberID;
                no1.UserKey3 = "OrderTicket";

                switch (price_type)
                {
                    // Unlike the stock path, the market case takes TimeInForce from the order type
                    // matrix. TradeAPI is called without a null check, so when it is absent the
                    // exception lands in the catch and nothing is sent.
                    case 0:
                        //市價
                        no1.OrderType = 1;
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CloseFutureOptionPosition] brokerid=" + brokerid + " account=" + account + " symbol=" + no1.Symbol + " GetOrderTypeMatrix start..." });
                        var otm = ToggleButtons.TradeAPI.GetOrderTypeMatrix(brokerid, account, no1.Symbol, 0).ToUpper();
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CloseFutureOptionPosition] brokerid=" + brokerid + " account=" + account + " symbol=" + no1.Symbol + " GetOrderTypeMatrix=" + otm });
                        // The matrix text is parsed as ';'-separated entries of "TYPE:TIF1,TIF2".
                        // For example, "MARKET:IOC,FOK;LIMIT:ROD" gives MARKET → [IOC, FOK] and
                        // LIMIT → [ROD]. Empty entries from a trailing ';' are skipped.
                        string[] arr = otm.Split(';');
                        foreach (string v in arr)
                        {
                            if (v != "")
                            {
                                string[] kv = v.Split(':');
                                // An entry with no ':' makes kv[1] throw IndexOutOfRangeException,
                                // which aborts the whole close through the outer catch.
                                var o = kv[1].Split(',').ToList();
                                // ToggleButtons.dict_orderTypeMatrix is shared and is only
                                // overwritten key by key, never cleared here. A "MARKET" entry
                                // left from an earlier symbol can therefore still decide
                                // TimeInForce when this symbol's matrix has none.
                                ToggleButtons.dict_orderTypeMatrix[kv[0]] = o;
                            }
                        }
                        // The preference order is ROD (1), then IOC (2), then FOK (3); a list of
                        // [IOC, FOK] gives 2. If there is no MARKET key or none of these values,
                        // TimeInForce keeps its default.
                        if (ToggleButtons.dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> _timeInForce = ToggleButtons.dict_orderTypeMatrix["MARKET"];
                            if (_timeInForce.Contains("ROD"))
                                no1.TimeInForce = 1;
                            else if (_timeInForce.Contains("IOC"))
                                no1.TimeInForce = 2;
                            else if (_timeInForce.Contains("FOK"))
                                no1.TimeInForce = 3;
                        }
                        no1.Price = "0";
                        break;
                    // Type 1 works as in the stock path: sell at Bid when closing a long, buy at
                    // Ask when closing a short.
                    case 1:
                        //soap
                        no1.OrderType = 2;
                        no1.TimeInForce = 1;
                        if (side == 1)
                            no1.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        else
                            no1.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        break;
                    // Type 2 works as in the stock path: TradingPrice is shifted by -tick for a
                    // long and +tick for a short, and is 0 if parsing fails.
                    case 2:
                        {
                            //repost
                            no1.OrderType = 2;
                            no1.TimeInForce = 1;
                            decimal price = 0;
                            decimal.TryParse(pdata.TradingPrice, out price);//取成交均價
                            if (side == 1)
                            {
                                price = Util.GetPriceByTick(pdata.Symbol, price, (-1) * (tick));
                            }
                            else
                            {
                                price = Util.GetPriceByTick(pdata.Symbol, price, tick);
                            }
                            no1.Price = Util.ConvertToTrade(pdata.Symbol, price.ToString()).ToString();
                            break;
                        }
                    // Types 3 and 4 use the same fixed OrderType and TimeInForce values as the
                    // stock path, with Price "0".
                    case 3:
                        no1.OrderType = 22;
                        no1.TimeInForce = 2;
                        no1.Price = "0";
                        break;
                    case 4:
                        no1.OrderType = 20;
                        no1.TimeInForce = 2;
                        no1.Price = "0";
                        break;
                }

                var remark = "";
                if (side == 1)
                {
                    no1.Side = 2;
                    remark = "Sell";
                }
                else if (side == 2)
                {
                    no1.Side = 1;
                    remark = "Buy";
                }
                // The fixed fields set here are set again before each send below, because no1 is
                // reused for the second order.
                no1.ExtCommands = ExtCommands;
                no1.PositionEffect = 1;
                no1.SlicedType = 0;
                no1.DiscloseQty = 0;

                // Closing a long treats all of SumLongQty as normal quantity. Closing a short
                // splits it, so SumShortQty 10 with Covered 4 gives qty_normal 6 and qty_covered
                // 4.
                int qty_normal = 0;
                int qty_covered = 0;
                if (side == 1)
                {
                    qty_normal = pdata.SumLongQty;
                }
                else
                {
                    qty_normal = pdata.SumShortQty - pdata.Covered;
                    qty_covered = pdata.Covered;
                }
                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CloseFutureOptionPositionNetQty] brokerid=" + brokerid + " account=" + account + " symbol=" + no1.Symbol + " side=" + side + " qty_normal=" + qty_normal + " qty_covered=" + qty_covered });
                no1.PositionEffect = 1;
                // The first order is capped at the normal quantity: with qty 10 and qty_normal 6
                // it sends 6.
                no1.OrderQty = Math.Min(qty_normal, qty);
                remark = remark + " Qty=" + no1.OrderQty;
                JObject jObject = new JObject();
                jObject["MSG"] = remark;
                no1.UserKey2 = jObject.ToString(Newtonsoft.Json.Formatting.None);

                no1.SlicedType = 0;
                no1.DiscloseQty = 0;
                // This order is sent only when TradeAPI exists and the capped quantity is
                // positive. Without an API, nothing is sent on this path.
                if (ToggleButtons.TradeAPI != null && no1.OrderQty > 0)
                {
                    var num = ToggleButtons.TradeAPI.NewOrder2(9, no1);
                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CloseFutureOptionPositionNetQty] [New Order] " + "●[Symbol]" + no1.Symbol.ToString() + " ●[BrokerID]" + no1.BrokerID.ToString() + " ●[Account]" + no1.Account.ToString() + " ●[OrderQty]" + no1.OrderQty.ToString() + " ●[UserKey1]" + no1.UserKey1.ToString() + " ●[UserKey2]" + no1.UserKey2.ToString() + " ●[UserKey3]" + no1.UserKey3.ToString() + " ●[Side]" + no1.Side.ToString() + " ●[OrderType]" + no1.OrderType.ToString() + " ●[PositionEffect]" + no1.PositionEffect.ToString() + " ●[TimeInForce]" + no1.TimeInForce.ToString() + " ●[Price]" + no1.Price.ToString() + " ●[ChasePrice]" + no1.ChasePrice.ToString() + " ●[StopPrice]" + no1.StopPrice.ToString() + " ●[TouchPrice]" + no1.TouchPrice.ToString() + " ●[TouchField]" + no1.TouchField.ToString() + " ●[TouchCondition]" + no1.TouchCondition.ToString() + " ●[GroupType]" + no1.GroupType.ToString() + " ●[GroupID]" + no1.GroupID.ToString() + " ●[ExtCommands]" + no1.ExtCommands.ToString() + " ●[Synthetic]" + no1.Synthetic.ToString() });
                    if (num < 0)
                    {
                        var NewName = Util.GetSymbolName(no1.Symbol);
                        var text = Util.GetNewOrderErrorMsg(num);
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CloseFutureOptionPositionNetQty] [New Order] error message = " + text + " symbol = " + no1.Symbol });
                    }
                }

                // The second order reuses the same no1 object. Only PositionEffect, OrderQty,
                // UserKey2 and the slicing fields change; price, side and order type carry over.
                if (qty_covered > 0)
                {
                    no1.PositionEffect = 11;//Sell CoveredDate=0 就用 DefaultOrderRule Position effect = 11
                    // The remainder is qty minus qty_normal, so qty 10 with qty_normal 6 gives 4.
                    // If qty is below qty_normal the result is zero or negative, and the check
                    // below skips the send.
                    no1.OrderQty = qty - qty_normal;
                    // remark still holds the first order's text, so MSG becomes for example "Buy
                    // Qty=6 Qty=4".
                    remark = remark + " Qty=" + no1.OrderQty;
                    jObject = new JObject();
                    jObject["MSG"] = remark;
                    no1.UserKey2 = jObject.ToString(Newtonsoft.Json.Formatting.None);
                    no1.SlicedType = 0;
                    no1.DiscloseQty = 0;

                    // Same send-and-log sequence as the first order, with the same NewOrder2
                    // argument 9 and the same handling of a negative return.
                    if (ToggleButtons.TradeAPI != null && no1.OrderQty > 0)
                    {
                        var num = ToggleButtons.TradeAPI.NewOrder2(9, no1);
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CloseFutureOptionPositionNetQty] [New Order] " + "●[Symbol]" + no1.Symbol.ToString() + " ●[BrokerID]" + no1.BrokerID.ToString() + " ●[Account]" + no1.Account.ToString() + " ●[OrderQty]" + no1.OrderQty.ToString() + " ●[UserKey1]" + no1.UserKey1.ToString() + " ●[UserKey2]" + no1.UserKey2.ToString() + " ●[UserKey3]" + no1.UserKey3.ToString() + " ●[Side]" + no1.Side.ToString() + " ●[OrderType]" + no1.OrderType.ToString() + " ●[PositionEffect]" + no1.PositionEffect.ToString() + " ●[TimeInForce]" + no1.TimeInForce.ToString() + " ●[Price]" + no1.Price.ToString() + " ●[ChasePrice]" + no1.ChasePrice.ToString() + " ●[StopPrice]" + no1.StopPrice.ToString() + " ●[TouchPrice]" + no1.TouchPrice.ToString() + " ●[TouchField]" + no1.TouchField.ToString() + " ●[TouchCondition]" + no1.TouchCondition.ToString() + " ●[GroupType]" + no1.GroupType.ToString() + " ●[GroupID]" + no1.GroupID.ToString() + " ●[ExtCommands]" + no1.ExtCommands.ToString() + " ●[Synthetic]" + no1.Synthetic.ToString() });
                        if (num < 0)
                        {
                            var NewName = Util.GetSymbolName(no1.Symbol);
                            var text = Util.GetNewOrderErrorMsg(num);
                            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CloseFutureOptionPositionNetQty] [New Order] error message = " + text + " symbol = " + no1.Symbol });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging here covers both orders. An exception after the first send leaves that
                // order in place and skips the second.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the "close all" button. The confirmation text comes from resources k04 and k18
        /// (the fallback for k18 says close and exercise working orders are cancelled, then market
        /// close orders are sent with no guarantee of a fill).
        /// </summary>
        private void btn_allclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogWindow confirm = new DialogWindow(false);
                confirm.Owner = System.Windows.Application.Current.MainWindow;
                confirm.Width = 320;
                confirm.Height = 180;
                confirm.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k04", "").ToString() + System.Environment.NewLine + Func.GetResource("OrderManager.DialogWindow.k18", "此操作将撤销平仓挂单和行权挂单，再以市价发出平仓指令，但不确保成交。").ToString();
                confirm.ShowDialog();
                var result = confirm.DialogResult;
                // DialogResult is a nullable bool; the handler proceeds only on an explicit true.
                if (!(result == null) && result == true)
                {
                    bool isHit = false;
                    // Scans a snapshot of the grid rows. Only rows with IsShow set are checked,
                    // and GetNoMarketTrans is keyed by "BrokerID-Account" plus the symbol. The
                    // first non-empty answer sets isHit and ends the scan.
                    foreach (PositionData rd in myDataGrid.Items.Cast<PositionData>().ToList())
                    {
                        if (rd.IsShow)
                        {
                            string waitTime = ToggleButtons.TradeAPI.GetNoMarketTrans(rd.BrokerID + "-" + rd.Account, rd.Symbol);
                            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[btn_allclose_Click] BrokerID=" + rd.BrokerID + " Account=" + rd.Account + " Symbol=" + rd.Symbol + " GetNoMarketTrans=" + waitTime });
                            if (waitTime != "")
                            {
                                isHit = true;
                                break;
                            }
                        }
                    }
                    // When any checked row had a non-empty GetNoMarketTrans result, a second
                    // dialog (type 4) appears. Only an explicit false cancels; a null or true
                    // result goes on to close.
                    if (isHit)
                    {
                        string text = Func.GetResource("PositionReport.k95", "Some Products").ToString();
                        var result2 = Util.ShowDialogMessage(4, text, null);
                        result = result2.DialogResult;
                        if (!(result == null) && result == false)
                        {
                            return;
                        }
                    }

                    // Closes every row in the snapshot, including those with IsShow false, using
                    // ClosePosition's defaults (price_type 0, tick 0). The rows run on thread-pool
                    // threads, and Parallel.ForEach blocks this UI handler until all have
                    // finished.
                    Parallel.ForEach(myDataGrid.Items.Cast<PositionData>().ToList(), (data) => {
                        try
                        {
                            // ClosePosition catches its own exceptions, so this inner catch only
                            // sees failures that escape that method.
                            ClosePosition(data);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the close dialog for the selected grid row. SelectedItem is cast with "as", so a
        /// missing selection or a non-PositionData item passes null to ClosePositionWindow.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PositionData pdata = myDataGrid.SelectedItem as PositionData;
                ClosePositionWindow win = new ClosePositionWindow(pdata);
                System.Windows.Window w = Window.GetWindow(this);
                // When the control is not hosted in a window, the application main window becomes
                // the owner instead.
                if (w == null)
                {
                    win.Owner = System.Windows.Application.Current.MainWindow;
                }
                else
                {
                    win.Owner = w;
                }
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes every open part of one position row. With price_type 0, the order type matrix is
        /// searched by substring in the order MARKET → 0, 5LVLMKT → 3, BST → 4; for example
        /// "LIMIT:ROD;BST:IOC" gives 4. If none matches, the method logs and sends nothing. Any
        /// non-zero price_type is passed through without consulting the matrix, although the matrix
        /// is still fetched and logged.
        /// </summary>
        private void ClosePosition(PositionData pdata, int price_type = 0, int tick = 0)
        {

            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start..." });
                string otm = ToggleButtons.TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, 0).ToUpper();
                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + otm });
                otm = otm.ToUpper();
                int price_type_val = price_type;
                if (price_type == 0)
                {
                    if (otm.Contains("MARKET")) //市價
                    {
                        price_type_val = 0;
                    }
                    else if (otm.Contains("5LVLMKT")) //最優五檔即時成交剩餘轉限價
                    {
                        price_type_val = 3;
                    }
                    else if (otm.Contains("BST")) //最優價格即時成交剩餘轉限價
                    {
                        price_type_val = 4;
                    }
                    else //找不到Ordertypematrix
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { pdata.Symbol + " 平倉支援單別找不到 OrderTypeMatrix=" + otm });
                        //不下單
                        return;
                    }
                }

                // Stock symbols start with "TC.S.". Net long is LongAvailable + WorkingShort, so 5
                // available and 3 working short gives a sell of 8. Net short is ShortAvailable +
                // WorkingLong. Both can be positive, which sends two orders.
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    int NetLongQty = pdata.LongAvailable + pdata.WorkingShort;
                    int NetShortQty = pdata.ShortAvailable + pdata.WorkingLong;

                    string ExtCommands = "CancelCloseWorking=2";
                    if (NetLongQty > 0)
                    {
                        CloseStockPosition(pdata, Math.Abs(NetLongQty), 1, price_type_val, tick, ExtCommands);
                    }
                    if (NetShortQty > 0)
                    {
                        CloseStockPosition(pdata, Math.Abs(NetShortQty), 2, price_type_val, tick, ExtCommands);
                    }
                }
                else if (pdata.Symbol.StartsWith("TC.F.") || pdata.Symbol.StartsWith("TC.O."))
                {
                    //如果多空兩邊都有才分兩筆出
                    //個股選擇權 新股和原股需要平兩次倉才清倉 期貨則不需要
                    bool hasLong = false;
                    // Only "TC.F." and "TC.O." symbols reach this block; any other prefix sends
                    // nothing and logs nothing. Long and short are decided from SumLongQty and
                    // SumShortQty, not from the available quantities used for stocks.
                    bool hasShort = false;
                    if (pdata.SumLongQty > 0)
                    {
                        hasLong = true;
                    }
                    if (pdata.SumShortQty > 0)
                    {
                        hasShort = true;
                    }

                    // With both sides open, the ExtCommands value is "CancelCloseWorking=1"
                    // instead of "=2". The short side goes out as separate orders for the
                    // uncovered part and the covered part: SumShortQty 10 with Covered 4 calls
                    // once with 6 and once with 4.
                    if (hasLong && hasShort)
                    {
                        string ExtCommands = "CancelCloseWorking=1";
                        CloseFutureOptionPosition(pdata, Math.Abs(pdata.SumLongQty), 1, price_type_val, tick, ExtCommands);
                        if (pdata.SumShortQty - pdata.Covered > 0)
                        {
                            CloseFutureOptionPosition(pdata, Math.Abs(pdata.SumShortQty - pdata.Covered), 2, price_type_val, tick, ExtCommands);
                        }
                        if (pdata.Covered > 0)
                        {
                            CloseFutureOptionPosition(pdata, Math.Abs(pdata.Covered), 2, price_type_val, tick, ExtCommands);
                        }
                    }
                    else if (hasLong && !hasShort)
                    {
                        string ExtCommands = "CancelCloseWorking=2";
                        CloseFutureOptionPosition(pdata, Math.Abs(pdata.SumLongQty), 1, price_type_val, tick, ExtCommands);
                    }
                    else if (!hasLong && hasShort)
                    {
                        // Short-only positions are split the same way into uncovered and covered
                        // calls, each skipped when its quantity is not positive.
                        string ExtCommands = "CancelCloseWorking=2";
                        if (pdata.SumShortQty - pdata.Covered > 0)
                        {
                            CloseFutureOptionPosition(pdata, Math.Abs(pdata.SumShortQty - pdata.Covered), 2, price_type_val, tick, ExtCommands);
                        }
                        if (pdata.Covered > 0)
                        {
                            CloseFutureOptionPosition(pdata, Math.Abs(pdata.Covered), 2, price_type_val, tick, ExtCommands);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends one NOPStock order that closes qty units. ClosePosition calls it once for net long
        /// (side 1) and once for net short (side 2). Its body matches CloseStockPositionNetQty.
        /// </summary>
        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick, string extCommands)
        {

            try
            {
                string account = pdata.Account;
                string product = pdata.Product;
                string brokerid = pdata.BrokerID;
                var no1 = new NOPStock();
                no1.Symbol = pdata.Symbol;
                no1.BrokerID = brokerid;
                no1.Account = account;
                no1.OrderQty = Convert.ToInt32(qty);
                no1.Strategy = Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                no1.UserKey1 = Member.MemberID;
                no1.UserKey3 = "OrderTicket";


                // Without a default case, an unknown price_type leaves the order type, time in
                // force and price at the defaults of a new NOPStock.
                switch (price_type)
                {
                    case 0:
                        no1.OrderType = 1;
                        no1.TimeInForce = 2;
                        no1.Price = "0";
                        break;
                    case 1:
                        //soap
                        no1.OrderType = 2;
                        no1.TimeInForce = 1;
                        if (side == 1)
                            no1.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        else
                            no1.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        break;
                    case 2:
                        {
                            //repost
                            no1.OrderType = 2;
                            no1.TimeInForce = 1;
                            decimal price = 0;
                            decimal.TryParse(pdata.TradingPrice, out price);//取成交均價
                            if (side == 1)
                            {
                                price = Util.GetPriceByTick(pdata.Symbol, price, (-1) * (tick));
                            }
                            else
                            {
                                price = Util.GetPriceByTick(pdata.Symbol, price, tick);
                            }
                            no1.Price = Util.ConvertToTrade(pdata.Symbol, price.ToString()).ToString();
                            break;
                        }
                    case 3:
                        no1.OrderType = 22;
                        no1.TimeInForce = 2;
                        no1.Price = "0";
                        break;
                    case 4:
                        no1.OrderType = 20;
                        no1.TimeInForce = 2;
                        no1.Price = "0";
                        break;
                }
                var remark = "";
                if (side == 1)
                {
                    no1.Side = 2;
                    remark = "Sell";
                }
                else if (side == 2)
                {
                    no1.Side = 1;
                    remark = "Buy";
                }
                // The remark records the requested qty, for example "Sell Qty=8", and becomes the
                // MSG value in UserKey2.
                remark = remark + " Qty=" + qty;
                JObject jObject = new JObject();
                jObject["MSG"] = remark;
                no1.UserKey2 = jObject.ToString(Newtonsoft.Json.Formatting.None);
                no1.ExtCommands = extCommands;
                // Zero or negative quantities are dropped only when TradeAPI exists. The message
                // path below forwards the order as built.
                if (ToggleButtons.TradeAPI != null)
                {
                    if (no1.OrderQty <= 0)
                    {
                        return;
                    }
                    // A negative result from NewOrder2 is logged at INFO with its error text, and
                    // there is no retry.
                    var num = ToggleButtons.TradeAPI.NewOrder2(8, no1);
                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[New Order]" + "[Exchange]" + no1.Exchange.ToString() + "[Security]" + no1.Security.ToString() + "[Symbol]" + no1.Symbol.ToString() + "[BrokerID]" + no1.BrokerID.ToString() + "[Account]" + no1.Account.ToString() + "[OrderQty]" + no1.OrderQty.ToString() + "[UserKey1]" + no1.UserKey1.ToString() + "[UserKey2]" + no1.UserKey2.ToString() + "[Side]" + no1.Side.ToString() + "[OrderType]" + no1.OrderType.ToString() + "[Price]" + no1.Price.ToString() + "[StopPrice]" + no1.StopPrice.ToString() + "[TimeInForce]" + no1.TimeInForce.ToString() + "[ExtCommands]" + no1.ExtCommands.ToString() });
                    if (num < 0)
                    {
                        var NewName = Util.GetSymbolName(no1.Symbol);
                        var text = Util.GetNewOrderErrorMsg(num);
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[New Order] error message = " + text + " symbol = " + no1.Symbol });
                    }
                }
                else
                {
                    // With no TradeAPI, the order object is handed to Func.SendMessage as an ORDER
                    // message tagged "Order.UserControl4.ClosePosition".
                    Func.SendMessage(this, Define.MessageType.ORDER, no1, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so when ClosePosition makes its two calls, a failure on
                // the long side does not stop the short-side order.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
