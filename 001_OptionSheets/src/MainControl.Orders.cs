/*
 * Sums delta and vega for the sheet's buy and sell symbol lists and for live report rows, nets the
 * sheet's premium, and writes the formatted results into UserControl1.self.greeksData. It also
 * sends one order for each listed symbol. The calculations share the greek and quote dictionaries
 * (dict_delta_long, dict_vega_long, dict_tradingPrice_long, dict_pointValue, dict_ask, dict_bid,
 * dict_mid), and they read the sheet quantity and price type from greeksData. SetBuySymbol and
 * SetSellSymbol run a fixed refresh sequence: CalcLeavesQty, ShowFiveQuote, order greeks, order
 * cost, then the report filter. NewOrder submits from a new thread, and header and report-list
 * changes are queued onto the UI dispatcher. Each method logs caught exceptions through
 * Func.SystemLogger instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using I4Framework;
using pr = OptionSheets.Properties;


namespace OptionSheets
{
    public partial class MainControl : UserControl
    {
        #region Member variables

        #endregion

        #region Calculate greeks
        /// <summary>
        /// 計算Report委託的總Greeks
        /// </summary>
        private void CalcReportGreeks()
        {
            // Any exception, such as a symbol missing from dict_pointValue, jumps to the catch
            // below. None of the four report fields is updated on that pass, so they keep their
            // previous text.
            try
            {

                // Each total starts as "-" and is replaced only if at least one row contributed to
                // it. A side with no usable greek therefore shows a dash rather than 0.00.
                string str_buy_delta = "-";
                string str_buy_vega = "-";
                string str_sell_delta = "-";
                string str_sell_vega = "-";
                decimal buy_delta = 0;
                decimal buy_vega = 0;
                decimal sell_delta = 0;
                decimal sell_vega = 0;
                // These flags record whether any value was found, separately from the sums,
                // because a real total can legitimately be zero.
                bool calcBuyDeltaSuccess = false;
                bool calcBuyVegaSuccess = false;
                bool calcSellDeltaSuccess = false;
                bool calcSellVegaSuccess = false;
                // ToList takes a snapshot, so the loop runs over a fixed copy of list_all_report
                // even if the shared list changes while the totals are built.
                var copyItems = list_all_report.ToList();
                foreach (ReportData row in copyItems)
                {
                    // Only rows whose symbol is in list_sub_symbol or list_underlying are counted;
                    // every other report row is ignored.
                    if (list_sub_symbol.Contains(row.Symbol) || list_underlying.Contains(row.Symbol))
                    {
                        // Rows whose ExecType is not in list_execType1 contribute nothing.
                        if (list_execType1.Contains(row.ExecType))
                        {
                            decimal cuPrice = 0;
                            // The underlying's trade price scales delta into money terms. If the
                            // underlying has no price yet, cuPrice stays 0: the row's delta adds 0
                            // but still marks the side as calculated, so the total shows 0.00
                            // rather than a dash.
                            string underlying = Util.GetUnderlying(row.Symbol);
                            if (dict_tradingPrice_long.ContainsKey(underlying))
                            {
                                // Stored prices are longs divided by 10,000,000,000 to get the
                                // decimal value, e.g. 180,000,000,000,000 becomes 18000.
                                cuPrice = (decimal)dict_tradingPrice_long[underlying] / 10000000000;
                            }
                            // LeavesQty weights each row, so a row with nothing left open adds 0
                            // to every total.
                            int qty = row.LeavesQty;
                            long delta_long = 0, vega_long = 0;
                            // Side 1 rows feed the buy totals and Side 2 rows the sell totals; a
                            // row with any other Side value is skipped.
                            if (row.Side == 1)
                            {
                                // A greek that is missing, or equal to long.MinValue, is skipped
                                // without setting the flag.
                                if (dict_delta_long.TryGetValue(row.Symbol, out delta_long) && delta_long != long.MinValue)
                                {
                                    calcBuyDeltaSuccess = true;
                                    // Delta is divided by 10^10 and then by a further 100, then
                                    // multiplied by point value, quantity and underlying price.
                                    // For example, delta_long 5,500,000,000 gives 0.55, then
                                    // 0.0055; with point value 50, qty 2 and price 18000 the row
                                    // adds 0.0055 × 50 × 2 × 18000 = 9900. A symbol absent from
                                    // dict_pointValue throws here.
                                    decimal Delta = ((decimal)delta_long / 10000000000 / 100) * dict_pointValue[row.Symbol] * qty * cuPrice;
                                    buy_delta += Delta;
                                }

                                if (dict_vega_long.TryGetValue(row.Symbol, out vega_long) && vega_long != long.MinValue)
                                {
                                    calcBuyVegaSuccess = true;
                                    // Vega is divided by 10^10 and multiplied by point value and
                                    // quantity, with no price factor. For example, vega_long
                                    // 123,000,000,000 is 12.3, and with point value 50 and qty 2
                                    // it adds 1230.
                                    decimal Vega = ((decimal)vega_long / 10000000000) * dict_pointValue[row.Symbol] * qty;
                                    buy_vega += Vega;
                                }
                            }
                            else if (row.Side == 2)
                            {
                                // The sell branch repeats the buy arithmetic and then flips the
                                // sign, so positive greeks on sell rows total to a negative
                                // number.
                                if (dict_delta_long.TryGetValue(row.Symbol, out delta_long) && delta_long != long.MinValue)
                                {
                                    calcSellDeltaSuccess = true;
                                    decimal Delta = ((decimal)delta_long / 10000000000 / 100) * dict_pointValue[row.Symbol] * qty * cuPrice;
                                    // The 9900 from the buy example would be added here as -9900.
                                    Delta *= -1;
                                    sell_delta += Delta;
                                }

                                if (dict_vega_long.TryGetValue(row.Symbol, out vega_long) && vega_long != long.MinValue)
                                {
                                    calcSellVegaSuccess = true;
                                    decimal Vega = ((decimal)vega_long / 10000000000) * dict_pointValue[row.Symbol] * qty;
                                    // Sell vega is negated the same way, so 1230 becomes -1230.
                                    Vega *= -1;
                                    sell_vega += Vega;
                                }
                            }
                        }
                    }
                }

                // When UserControl1.self is null nothing is written, and the sums computed above
                // are discarded.
                if (UserControl1.self != null)
                {
                    if (calcBuyDeltaSuccess)
                    {
                        // Math.Round to two places uses the decimal default midpoint rule (to
                        // even). "N" then adds group separators and the culture's default decimal
                        // digits, e.g. 9900 becomes "9,900.00" under an en-US culture.
                        str_buy_delta = Math.Round(buy_delta, 2).ToString("N");
                    }

                    if (calcBuyVegaSuccess)
                    {
                        str_buy_vega = Math.Round(buy_vega, 2).ToString("N");
                    }

                    if (calcSellDeltaSuccess)
                    {
                        str_sell_delta = Math.Round(sell_delta, 2).ToString("N");
                    }

                    if (calcSellVegaSuccess)
                    {
                        str_sell_vega = Math.Round(sell_vega, 2).ToString("N");
                    }

                    // All four fields are assigned on every successful pass, so a side that lost
                    // its data reverts to "-".
                    UserControl1.self.greeksData.Report_Buy_Delta = str_buy_delta;
                    UserControl1.self.greeksData.Report_Buy_Vega = str_buy_vega;
                    UserControl1.self.greeksData.Report_Sell_Delta = str_sell_delta;
                    UserControl1.self.greeksData.Report_Sell_Vega = str_sell_vega;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 計算OrderSheet委託的總Greeks
        /// </summary>
        public void CalcOrderGreeks()
        {
            // The catch works as in the report totals: a thrown exception leaves the four order
            // fields as they were.
            try
            {
                string str_buy_delta = "-";
                string str_buy_vega = "-";
                string str_sell_delta = "-";
                string str_sell_vega = "-";

                // With no symbols on either side, all four order fields are reset to "-" and the
                // method returns before touching the dictionaries.
                if (list_buy_symbol.Count == 0 && list_sell_symbol.Count == 0)
                {
                    UserControl1.self.greeksData.Order_Buy_Delta = str_buy_delta;
                    UserControl1.self.greeksData.Order_Buy_Vega = str_buy_vega;
                    UserControl1.self.greeksData.Order_Sell_Delta = str_sell_delta;
                    UserControl1.self.greeksData.Order_Sell_Vega = str_sell_vega;
                    return;
                }

                decimal buy_delta = 0;
                decimal buy_vega = 0;
                decimal sell_delta = 0;
                decimal sell_vega = 0;
                // One quantity from greeksData.OrderQty applies to every leg on both sides. It
                // stays 0 when UserControl1.self is null, and then every contribution is 0.
                int QTY = 0;
                if (UserControl1.self != null)
                {
                    QTY = UserControl1.self.greeksData.OrderQty;
                }
                bool calcBuyDeltaSuccess = false;
                bool calcBuyVegaSuccess = false;
                bool calcSellDeltaSuccess = false;
                bool calcSellVegaSuccess = false;
                // Each entry counts once at QTY, so a symbol listed twice is counted twice.
                foreach (string symbol in list_buy_symbol)
                {
                    // The underlying price lookup and its 10^10 scaling work as in the report
                    // totals.
                    decimal cuPrice = 0;
                    string underlying = Util.GetUnderlying(symbol);
                    if (dict_tradingPrice_long.ContainsKey(underlying))
                    {
                        cuPrice = (decimal)dict_tradingPrice_long[underlying] / 10000000000;
                    }
                    long delta_long = 0, vega_long = 0;
                    if (dict_delta_long.TryGetValue(symbol, out delta_long) && delta_long != long.MinValue)
                    {
                        // Buy delta counts only when the underlying has a positive price, so an
                        // unpriced underlying leaves buy delta at "-" unless another leg is
                        // priced. The sell loop has no such check and adds 0 instead.
                        if (cuPrice > 0)
                        {
                            calcBuyDeltaSuccess = true;
                            // The formula matches the report totals, with QTY in place of each
                            // row's leaves quantity.
                            decimal Delta = ((decimal)delta_long / 10000000000 / 100) * dict_pointValue[symbol] * QTY * cuPrice;
                            buy_delta += Delta;
                        }
                    }

                    if (dict_vega_long.TryGetValue(symbol, out vega_long) && vega_long != long.MinValue)
                    {
                        calcBuyVegaSuccess = true;
                        // Vega needs no underlying price, so it is counted even when cuPrice is 0.
                        decimal Vega = ((decimal)vega_long / 10000000000) * dict_pointValue[symbol] * QTY;
                        buy_vega += Vega;
                    }
                }
                // Sell legs reuse the buy arithmetic and negate each result; an unpriced
                // underlying there still marks sell delta as calculated.
                foreach (string symbol in list_sell_symbol)
                {
                    decimal cuPrice = 0;
                    string underlying = Util.GetUnderlying(symbol);
                    if (dict_tradingPrice_long.ContainsKey(underlying))
                    {
                        cuPrice = (decimal)dict_tradingPrice_long[underlying] / 10000000000;
                    }

                    long delta_long = 0, vega_long = 0;
                    if (dict_delta_long.TryGetValue(symbol, out delta_long) && delta_long != long.MinValue)
                    {
                        calcSellDeltaSuccess = true;
                        decimal Delta = ((decimal)delta_long / 10000000000 / 100) * dict_pointValue[symbol] * QTY * cuPrice;
                        Delta *= -1;
                        sell_delta += Delta;
                    }

                    if (dict_vega_long.TryGetValue(symbol, out vega_long) && vega_long != long.MinValue)
                    {
                        calcSellVegaSuccess = true;
                        decimal Vega = ((decimal)vega_long / 10000000000) * dict_pointValue[symbol] * QTY;
                        Vega *= -1;
                        sell_vega += Vega;
                    }
                }

                // Formatting matches the report totals: two-place rounding, "N" format, and "-"
                // for any side with no contribution.
                if (UserControl1.self != null)
                {
                    if (calcBuyDeltaSuccess)
                    {
                        str_buy_delta = Math.Round(buy_delta, 2).ToString("N");
                    }

                    if (calcBuyVegaSuccess)
                    {
                        str_buy_vega = Math.Round(buy_vega, 2).ToString("N");
                    }

                    if (calcSellDeltaSuccess)
                    {
                        str_sell_delta = Math.Round(sell_delta, 2).ToString("N");
                    }

                    if (calcSellVegaSuccess)
                    {
                        str_sell_vega = Math.Round(sell_vega, 2).ToString("N");
                    }

                    UserControl1.self.greeksData.Order_Buy_Delta = str_buy_delta;
                    UserControl1.self.greeksData.Order_Buy_Vega = str_buy_vega;
                    UserControl1.self.greeksData.Order_Sell_Delta = str_sell_delta;
                    UserControl1.self.greeksData.Order_Sell_Vega = str_sell_vega;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 計算OrderSheet報單 (Buy) - (Sell) 的差額(用最新價報價)
        /// </summary>
        public void CalcOrderCost()
        {
            // Exceptions, including a symbol whose ask or bid collection is empty, end the whole
            // pass and are logged; Order_Cost then keeps its old text.
            try
            {
                // cost stays "-" unless at least one leg found a parseable price.
                string cost = "-";
                decimal decCost = 0;
                bool hasPrice = false;

                // QTY is the sheet-wide order quantity from greeksData, and every leg is priced at
                // that same quantity.
                int QTY = 0;
                if (UserControl1.self != null)
                {
                    QTY = UserControl1.self.greeksData.OrderQty;
                }

                foreach (string symbol in list_buy_symbol)
                {
                    // 找出這個合約的pointValue
                    string point_value = Util.GetInstrumentInfo(symbol).PointValue;
                    // A point value that fails to parse leaves decPointValue at 0, so that leg
                    // adds 0 yet still sets hasPrice.
                    decimal decPointValue = 0;
                    decimal.TryParse(point_value, out decPointValue);
                    // PriceType 1 prices buys at the ask, and any other value uses the mid. A
                    // symbol with no entry in the chosen dictionary adds nothing.
                    if (UserControl1.self.greeksData.PriceType == 1)
                    {
                        if (dict_ask.ContainsKey(symbol))
                        {
                            // Only the first element of the symbol's ask collection is used.
                            string ask = dict_ask[symbol].ToList()[0];
                            decimal decAsk = 0;
                            if (decimal.TryParse(ask, out decAsk))
                            {
                                hasPrice = true;
                                // Buy legs add price × quantity × point value, e.g. ask 120, QTY 2
                                // and point value 50 add 12,000.
                                decCost += decAsk * QTY * decPointValue;
                            }
                        }
                    }
                    else
                    {
                        if (dict_mid.ContainsKey(symbol))
                        {
                            string mid = dict_mid[symbol];
                            decimal decMid = 0;
                            if (decimal.TryParse(mid, out decMid))
                            {
                                hasPrice = true;
                                decCost += decMid * QTY * decPointValue;
                            }
                        }
                    }
                }

                foreach (string symbol in list_sell_symbol)
                {
                    // 找出這個合約的pointValue
                    string point_value = Util.GetInstrumentInfo(symbol).PointValue;
                    decimal decPointValue = 0;
                    decimal.TryParse(point_value, out decPointValue);
                    // Sells use the bid under PriceType 1 and the mid otherwise, mirroring the buy
                    // loop.
                    if (UserControl1.self.greeksData.PriceType == 1)
                    {
                        if (dict_bid.ContainsKey(symbol))
                        {
                            string bid = dict_bid[symbol].ToList()[0];
                            decimal decBid = 0;
                            if (decimal.TryParse(bid, out decBid))
                            {
                                hasPrice = true;
                                // Sell legs subtract, e.g. bid 80 at QTY 2 and point value 50
                                // removes 8,000, leaving 4,000 after the buy example.
                                decCost -= decBid * QTY * decPointValue;
                            }
                        }
                    }
                    else
                    {
                        if (dict_mid.ContainsKey(symbol))
                        {
                            string mid = dict_mid[symbol];
                            decimal decMid = 0;
                            if (decimal.TryParse(mid, out decMid))
                            {
                                hasPrice = true;
                                decCost -= decMid * QTY * decPointValue;
                            }
                        }
                    }
                }

                // The sign is flipped so the shown figure is positive when sells bring in more
                // than buys cost. The example's 4,000 net outlay shows as -4,000.
                decCost = -decCost;

                if (UserControl1.self != null)
                {
                    if (hasPrice)
                    {
                        // Unlike the greek totals, this rounds to a whole number through double,
                        // using Math.Round's default to-even midpoint rule, so 2.5 becomes 2. "N"
                        // then adds separators and the culture's default decimals.
                        cost = Math.Round((double)decCost).ToString("N");
                    }

                    UserControl1.self.greeksData.Order_Cost = cost;
                }
            }
            catch (Exception ex)
            {
                // This catch passes null rather than this as the logger's source object.
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 方法(Methods)

        /// <summary>
        /// 產生左邊(B)數值欄位
        /// </summary>
        /// <param name="symbol">合約</param>
        /// <param name="row">Row</param>
        /// <param name="column">Column</param>
        /// <param name="uc_quote">差价工具UserControl物件</param>
        /// <param name="side">Buy or Sell</param>
        /// <returns></returns>
        private TextBlock AddValueText(string symbol, int row, int column, UserControlQuote uc_quote, int side)
        {
            //產生一個TextBlock物件
            TextBlock b = new TextBlock();
            // The TextBlock is created before the try, so a failure while styling or adding it
            // still returns the same element, possibly not in the grid, rather than null.
            try
            {
                b.Tag = symbol;    //給一個識別symbol
                b.Style = (Style)Func.GetResource("ValueTextBlock");    //TextBlock的Style樣式(在Style.xaml檔案中)
                Grid.SetRow(b, row);    //第几行
                Grid.SetColumn(b, column);    //第几列
                uc_quote.grid.Children.Add(b);    //add到Grid中
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return b;
        }

        /// <summary>
        /// 產生警示Rectangle
        /// </summary>
        /// <param name="symbol">合約</param>
        /// <param name="row">Row</param>
        /// <param name="column">Column</param>
        /// <param name="uc_quote">差价工具UserControl物件</param>
        /// <returns></returns>
        private System.Windows.Shapes.Rectangle AddAlertRect(string symbol, int row, int column, UserControlQuote uc_quote)
        {
            // Builds the alert rectangle the same way as a value cell: tagged with the symbol,
            // styled, placed in the given grid cell, and returned even if a step fails.
            System.Windows.Shapes.Rectangle r = new System.Windows.Shapes.Rectangle();
            try
            {
                r.Tag = symbol;
                // The as cast gives a null Style when the resource is not a Style, whereas
                // AddValueText's direct cast would throw in that case.
                r.Style = Func.GetResource("AlertRectangle") as Style;
                Grid.SetRow(r, row);    //第几行
                Grid.SetColumn(r, column);    //第几列
                uc_quote.grid.Children.Add(r);    //add到Grid中
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return r;
        }

        /// <summary>
        /// 新單
        /// </summary>
        public void NewOrder(ADIAccount account, int qty, decimal chase, int orderType = 2, bool enableSliced = false, int discloseQty = 0, int discloseType = 0, int chaseType = 0)
        {
            try
            {
                // Without an account no order is built; a dialog is shown and the method returns.
                if (account == null)
                {
                    ShowDialogWindow("OrderConfirmWindow.DialogWindow.k01");
                    return;
                }
                // One order object is shared by every leg. Account, quantity, type and slicing are
                // set once here, and the loops below change only Symbol, Side and Price before
                // each submission.
                NOPFutOpt Order = new NOPFutOpt();
                Order.PositionEffect = 4;
                Order.OrderType = orderType;    //市價 orderType == 1, 限價 orderType == 2
                Order.TimeInForce = 1;    //ROD

                Order.Account = account.Account;
                Order.BrokerID = account.BrokerID;
                Order.OrderQty = qty;
                Order.Strategy = Func.GetResource("App.Name", "").ToString();

                Order.UserKey1 = Member.MemberID;
                Order.UserKey3 = "Blocktrader";

                // With slicing on, DiscloseQty is either an absolute count (discloseType 0) or a
                // percentage of qty (discloseType 1); any other discloseType leaves it 0.
                if (enableSliced)
                {
                    Order.SlicedType = 4;
                    int disclose = 0;
                    if (discloseType == 0)
                    {
                        disclose = discloseQty;
                    }
                    else if (discloseType == 1)
                    {
                        // Integer arithmetic truncates: qty 10 at 30 gives 3, and qty 3 at 30
                        // gives 0.
                        disclose = qty * discloseQty / 100;
                    }
                    // Only a negative result is raised to 1; a zero disclose quantity is passed
                    // through unchanged.
                    if (disclose < 0)
                    {
                        disclose = 1;
                    }
                    Order.DiscloseQty = disclose;
                }
                else
                {
                    // Unsliced orders carry the FitOrderFreq=1 extended command instead of a
                    // disclose quantity.
                    Order.ExtCommands = "FitOrderFreq=1";
                }

                // Submission runs on a new thread, so NewOrder returns at once. The symbol lists,
                // price dictionaries and greeksData.PriceType are read when the thread runs, not
                // when NewOrder is called. Every buy leg is sent before any sell leg.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        foreach (string symbol in list_buy_symbol)
                        {
                            // Symbol, Side and Price are overwritten on the shared order on each
                            // iteration.
                            Order.Symbol = symbol;
                            Order.Side = 1;

                            string price = "";
                            // PriceType 0 starts from the mid and 1 from the first ask entry. For
                            // any other PriceType, or a missing quote, price stays empty.
                            if (UserControl1.self.greeksData.PriceType == 0)
                            {
                                if (dict_mid.ContainsKey(symbol))
                                {
                                    price = dict_mid[symbol];
                                }
                            }
                            else
                            {
                                if (UserControl1.self.greeksData.PriceType == 1)
                                {
                                    if (dict_ask.ContainsKey(symbol))
                                    {
                                        price = dict_ask[symbol][0];
                                    }
                                }
                            }

                            // A chase of zero or less sends the quote converted to the trade
                            // format. A positive chase first moves the buy price upward.
                            if (chase > 0)
                            {
                                // chaseType 0 treats chase as a tick count, passing its truncated
                                // integer part to GetPriceByTick, so 2.7 moves 2 ticks.
                                if (chaseType == 0)
                                {
                                    decimal decPrice = 0;
                                    // An empty or unparseable starting price skips this leg, and
                                    // no order is sent for it.
                                    if (!decimal.TryParse(price, out decPrice)) continue;
                                    decPrice = Util.GetPriceByTick(symbol, decPrice, (int)chase);
                                    long price_long = Util.ConvertToTrade(symbol, decPrice.ToString());
                                    // If the symbol has a non-zero upper limit and the chased
                                    // price exceeds it, the limit is sent instead. A limit of 0,
                                    // or no entry, means no cap.
                                    if (dict_upperLimitPrice_long.ContainsKey(symbol))
                                    {
                                        if (dict_upperLimitPrice_long[symbol] != 0)
                                        {
                                            if (dict_upperLimitPrice_long[symbol] < price_long)
                                            {
                                                price_long = dict_upperLimitPrice_long[symbol];
                                            }
                                        }
                                    }
                                    // price now holds the long trade-format value as a string, not
                                    // the decimal quote.
                                    price = price_long.ToString();
                                }
                                else if (chaseType == 1)
                                {
                                    // chaseType 1 treats chase as a percentage of the gap between
                                    // the start price and the ask. For example, start 100, ask 102
                                    // and chase 50 give 100 + 2 × 50 / 100 = 101. Math.Abs makes
                                    // the move upward even when the ask is below the start.
                                    decimal decBegin = 0;
                                    if (!decimal.TryParse(price, out decBegin)) continue;
                                    decimal decAsk = 0;
                                    // With no ask entry, or one that does not parse, decAsk stays
                                    // 0 and the gap becomes the start price itself, so chase 50
                                    // from 100 targets 150.
                                    if (dict_ask.ContainsKey(symbol))
                                    {
                                        decimal.TryParse(dict_ask[symbol][0], out decAsk);
                                    }
                                    decimal decChaseLast = decBegin + Math.Abs(decBegin - decAsk) * chase / 100;
                                    string tickSize = TCoreAPI.Util.GetInstrumentInfo(symbol).TickSize;
                                    decimal decTickSize = 0;
                                    // The target is snapped to the tick grid by counting whole
                                    // ticks from the start: with tick size 0.5, (101 - 100) / 0.5
                                    // = 2 ticks from 100. The cast truncates, so a 0.7 move counts
                                    // as 1 tick. If the tick size does not parse, the unsnapped
                                    // target is used.
                                    if (decimal.TryParse(tickSize, out decTickSize))
                                    {
                                        int tick = (int)((decChaseLast - decBegin) / decTickSize);
                                        decChaseLast = Util.GetPriceByTick(symbol, decBegin, tick);
                                    }
                                    // The same upper-limit cap as in the tick chase applies to the
                                    // converted price.
                                    long price_long = Util.ConvertToTrade(symbol, decChaseLast.ToString());
                                    if (dict_upperLimitPrice_long.ContainsKey(symbol))
                                    {
                                        if (dict_upperLimitPrice_long[symbol] != 0)
                                        {
                                            if (dict_upperLimitPrice_long[symbol] < price_long)
                                            {
                                                price_long = dict_upperLimitPrice_long[symbol];
                                            }
                                        }
                                    }
                                    price = price_long.ToString();
                                }
                            }
                            else
                            {
                                // Without chase, the quote string goes straight to ConvertToTrade.
                                price = Util.ConvertToTrade(symbol, price).ToString();
                            }
                            Order.Price = price;

                            // The return code goes only into the debug log line below, together
                            // with every field of the order as sent.
                            int ret = TradeAPI.NewOrder2(9, Order);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[NewOrder] ret=" + ret
                               + " ●[Symbol]" + Order.Symbol.ToString()
                               + " ●[BrokerID]" + Order.BrokerID.ToString()
                               + " ●[Account]" + Order.Account.ToString()
                               + " ●[OrderQty]" + Order.OrderQty.ToString()
                               + " ●[UserKey1]" + Order.UserKey1.ToString()
                               + " ●[UserKey2]" + Order.UserKey2.ToString()
                               + " ●[Side]" + Order.Side.ToString()
                               + " ●[Side1]" + Order.Side1.ToString()
                               + " ●[Side2]" + Order.Side2.ToString()
                               + " ●[OrderType]" + Order.OrderType.ToString()
                               + " ●[PositionEffect]" + Order.PositionEffect.ToString()
                               + " ●[TimeInForce]" + Order.TimeInForce.ToString()
                               + " ●[Price]" + Order.Price.ToString()
                               + " ●[StopPrice]" + Order.StopPrice.ToString()
                               + " ●[TouchPrice]" + Order.TouchPrice.ToString()
                               + " ●[TouchField]" + Order.TouchField.ToString()
                               + " ●[TouchCondition]" + Order.TouchCondition.ToString()
                               + " ●[GroupType]" + Order.GroupType.ToString()
                               + " ●[GroupID]" + Order.GroupID.ToString()
                               + " ●[ExtCommands]" + Order.ExtCommands.ToString()
                               + " ●[Synthetic]" + Order.Synthetic.ToString()
                               + " ●[SlicedType]" + Order.SlicedType.ToString()
                               + " ●[DiscloseQty]" + Order.DiscloseQty.ToString()
                               + " ●[SpreadType]" + Order.SpreadType.ToString());
                        }
                        // Sell legs mirror the buy loop: the bid replaces the ask, chase moves the
                        // price down, and the lower limit acts as a floor.
                        foreach (string symbol in list_sell_symbol)
                        {
                            Order.Symbol = symbol;
                            Order.Side = 2;
                            string price = "";
                            // PriceType 0 starts from the mid and 1 from the first bid entry; any
                            // other PriceType, or a missing quote, leaves price empty.
                            if (UserControl1.self.greeksData.PriceType == 0)
                            {
                                if (dict_mid.ContainsKey(symbol))
                                {
                                    price = dict_mid[symbol];
                                }
                            }
                            else
                            {
                                if (UserControl1.self.greeksData.PriceType == 1)
                                {
                                    if (dict_bid.ContainsKey(symbol))
                                    {
                                        price = dict_bid[symbol][0];
                                    }
                                }
                            }

                            if (chase > 0)
                            {
                                if (chaseType == 0)
                                {
                                    decimal decPrice = 0;
                                    if (!decimal.TryParse(price, out decPrice)) continue;
                                    // The tick count is negated so the sell price steps down, e.g.
                                    // chase 3 moves 3 ticks below the start.
                                    decPrice = Util.GetPriceByTick(symbol, decPrice, (int)-chase);
                                    long price_long = Util.ConvertToTrade(symbol, decPrice.ToString());
                                    // A chased sell price below a non-zero lower limit is raised
                                    // to that limit; a limit of 0, or no entry, means no floor.
                                    if (dict_lowerLimitPrice_long.ContainsKey(symbol))
                                    {
                                        if (dict_lowerLimitPrice_long[symbol] != 0)
                                        {
                                            if (dict_lowerLimitPrice_long[symbol] > price_long)
                                            {
                                                price_long = dict_lowerLimitPrice_long[symbol];
                                            }
                                        }
                                    }
                                    price = price_long.ToString();
                                }
                                else if (chaseType == 1)
                                {
                                    decimal decBegin = 0;
                                    if (!decimal.TryParse(price, out decBegin)) continue;
                                    decimal decBid = 0;
                                    if (dict_bid.ContainsKey(symbol))
                                    {
                                        decimal.TryParse(dict_bid[symbol][0], out decBid);
                                    }
                                    // Percentage chase for sells subtracts: start 100, bid 98 and
                                    // chase 50 give 100 - 2 × 50 / 100 = 99. A missing bid leaves
                                    // decBid 0, so the same chase would target 50.
                                    decimal decChaseLast = decBegin - Math.Abs(decBegin - decBid) * chase / 100;
                                    string tickSize = TCoreAPI.Util.GetInstrumentInfo(symbol).TickSize;
                                    decimal decTickSize = 0;
                                    if (decimal.TryParse(tickSize, out decTickSize))
                                    {
                                        // Ticks are counted downward from the start and passed
                                        // negated, so a 1-point drop with tick size 0.5 steps -2
                                        // ticks from 100.
                                        int tick = (int)((decBegin - decChaseLast) / decTickSize);
                                        decChaseLast = Util.GetPriceByTick(symbol, decBegin, -tick);
                                    }
                                    long price_long = Util.ConvertToTrade(symbol, decChaseLast.ToString());
                                    if (dict_lowerLimitPrice_long.ContainsKey(symbol))
                                    {
                                        if (dict_lowerLimitPrice_long[symbol] != 0)
                                        {
                                            if (dict_lowerLimitPrice_long[symbol] > price_long)
                                            {
                                                price_long = dict_lowerLimitPrice_long[symbol];
                                            }
                                        }
                                    }
                                    price = price_long.ToString();
                                }
                            }
                            else
                            {
                                // Without chase the quote string is converted directly, as on the
                                // buy side.
                                price = Util.ConvertToTrade(symbol, price).ToString();
                            }
                            Order.Price = price;

                            // As with buys, the return code is only logged along with the order's
                            // fields.
                            int ret = TradeAPI.NewOrder2(9, Order);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[NewOrder] ret=" + ret
                               + " ●[Symbol]" + Order.Symbol.ToString()
                               + " ●[BrokerID]" + Order.BrokerID.ToString()
                               + " ●[Account]" + Order.Account.ToString()
                               + " ●[OrderQty]" + Order.OrderQty.ToString()
                               + " ●[UserKey1]" + Order.UserKey1.ToString()
                               + " ●[UserKey2]" + Order.UserKey2.ToString()
                               + " ●[Side]" + Order.Side.ToString()
                               + " ●[Side1]" + Order.Side1.ToString()
                               + " ●[Side2]" + Order.Side2.ToString()
                               + " ●[OrderType]" + Order.OrderType.ToString()
                               + " ●[PositionEffect]" + Order.PositionEffect.ToString()
                               + " ●[TimeInForce]" + Order.TimeInForce.ToString()
                               + " ●[Price]" + Order.Price.ToString()
                               + " ●[StopPrice]" + Order.StopPrice.ToString()
                               + " ●[TouchPrice]" + Order.TouchPrice.ToString()
                               + " ●[TouchField]" + Order.TouchField.ToString()
                               + " ●[TouchCondition]" + Order.TouchCondition.ToString()
                               + " ●[GroupType]" + Order.GroupType.ToString()
                               + " ●[GroupID]" + Order.GroupID.ToString()
                               + " ●[ExtCommands]" + Order.ExtCommands.ToString()
                               + " ●[Synthetic]" + Order.Synthetic.ToString()
                               + " ●[SlicedType]" + Order.SlicedType.ToString()
                               + " ●[DiscloseQty]" + Order.DiscloseQty.ToString()
                               + " ●[SpreadType]" + Order.SpreadType.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception here ends the thread. Legs not yet sent are never
                        // submitted, while legs already sent stay sent.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    return;
                });
                // The thread is started and not tracked. The outer catch covers only building the
                // order and starting the thread, not the submissions.
                t.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// 設定Buy symbol
        /// </summary>
        /// <param name="symbol">合約</param>
        public void SetBuySymbol(string symbol)
        {
            try
            {
                // Both SetBuySymbol and SetSellSymbol store into this same m_symbol field, so
                // whichever ran last sets it.
                m_symbol = symbol;
                if (UserControl4.self != null)
                {
                    // The display name is looked up on the calling thread and captured for the
                    // queued header update.
                    string name = TCoreAPI.Util.GetSymbolName(m_symbol);
                    // BeginInvoke queues the header change without waiting, so ChangeSymbol below
                    // can run before the header text actually changes.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()    //更改TabHeader
                      {
                          try
                          {
                              UserControl4.self.tabItem_header.Header = Func.GetResource("OptionSheets.k402", "") + "：" + name;
                          }
                          catch (Exception ex)
                          {
                              Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                          }
                          return;
                      });
                    // ChangeSymbol is called directly on the current thread, not through the
                    // dispatcher.
                    UserControl4.self.ChangeSymbol();
                }

                // The refresh runs in sequence. The greeks, cost and report filter each read
                // list_buy_symbol and list_sell_symbol as they stand at that moment.
                CalcLeavesQty();
                ShowFiveQuote(null, 2);
                CalcOrderGreeks();
                CalcOrderCost();
                FilterReport();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定Sell symbol
        /// </summary>
        /// <param name="symbol">合約</param>
        public void SetSellSymbol(string symbol)
        {
            try
            {
                // This body is the same as SetBuySymbol's: it sets the same m_symbol, updates the
                // same tab header and runs the same refresh sequence, with nothing that differs by
                // side.
                m_symbol = symbol;
                if (UserControl4.self != null)
                {
                    string name = TCoreAPI.Util.GetSymbolName(m_symbol);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()    //更改TabHeader
                    {
                        try
                        {
                            UserControl4.self.tabItem_header.Header = Func.GetResource("OptionSheets.k402", "") + "：" + name;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        return;
                    });
                    UserControl4.self.ChangeSymbol();
                }

                CalcLeavesQty();
                ShowFiveQuote(null, 2);
                CalcOrderGreeks();
                CalcOrderCost();
                FilterReport();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 過濾Report的合約
        /// </summary>
        public void FilterReport()
        {
            try
            {
                // Filtering happens only while uc3_symbol_link is set; otherwise the report list
                // is left as it is.
                if (uc3_symbol_link)
                {
                    // The combined list is copied now, buy symbols first, so the queued UI call
                    // sees this moment's symbols even if the shared lists change before it runs. A
                    // symbol on both sides appears twice.
                    List<string> list_symbol = new List<string>();
                    foreach (string symbol in list_buy_symbol)
                    {
                        list_symbol.Add(symbol);
                    }
                    foreach (string symbol in list_sell_symbol)
                    {
                        list_symbol.Add(symbol);
                    }
                    // UpdateListBySymbol runs later on the dispatcher thread, and it is skipped if
                    // UserControl3.self is null by then.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                    {
                        try
                        {
                            if (UserControl3.self != null)
                            {
                                UserControl3.self.UpdateListBySymbol(list_symbol);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        return;
                    });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
