/*
 * Builds, prices and sends multi-leg option orders from the symbols in list_buy_symbol and
 * list_sell_symbol. CalcOrderCost and CalcOrderGreeks read the shared quote dictionaries (ask,
 * bid, mid, delta, vega) and the order quantity from uc1.greeksData, then write formatted strings
 * back into that greeksData for display. NewOrder turns the same two lists into one IOC limit
 * order per leg, can chase the price, and sends them from a separate thread so the caller is not
 * blocked. SetBuySymbol and SetSellSymbol store a symbol and rerun both calculations, greeks first
 * and then cost.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TCoreAPI;

namespace OptionSheets
{
    public partial class MainControl
    {
        public static IEventPlatformFactory eventPlatformFactory = null;

        /// <summary>
        /// Point values per symbol, shared by all instances because the field is static.
        /// CalcOrderGreeks indexes it directly, so a leg whose symbol has no entry throws. The
        /// exception is logged, and none of the four greek displays is updated on that call.
        /// </summary>
        public static Dictionary<string, decimal> dict_pointValue = new Dictionary<string, decimal>();


        /// <summary>
        /// Computes the net premium of all legs and writes it to uc1.greeksData.Order_Cost. Each
        /// buy leg adds price × quantity × point value and each sell leg subtracts it, and then the
        /// total is negated. Example: buying at ask 2.5 and selling at bid 1.0, with quantity 2 and
        /// point value 50, gives 250 − 100 = 150, which is shown as -150.00 in the current
        /// culture's "N" format. The point value here comes from the instrument info, not from
        /// dict_pointValue.
        /// </summary>
        public void CalcOrderCost()
        {
            try
            {
                string sCost = "-";
                decimal cost = 0;
                // This becomes true once any leg has a parsable price. It
                // decides whether a number or "-" is shown.
                bool hasPrice = false;
                // When uc1 is null the quantity stays 0, so every leg contributes 0, and the
                // result is not written anywhere.
                int qty = 0;
                if (uc1 != null)
                {
                    qty = uc1.greeksData.OrderQty;
                }
                foreach(string symbol in list_buy_symbol)
                {
                    string pv = Util.GetInstrumentInfo(symbol).PointValue;
                    decimal pointValue = 0;
                    // A point value that fails to parse stays 0, so that leg adds nothing but
                    // still counts toward "hasPrice".
                    decimal.TryParse(pv, out pointValue);
                    // PriceType 1 prices buys at the first ask entry. Any other value uses the mid
                    // price.
                    if (PriceType == 1)
                    {
                        if (dict_ask.ContainsKey(symbol))
                        {
                            // The ask entry is a sequence, and only its first element is used.
                            string price_s = dict_ask[symbol].ToList()[0];
                            decimal price = 0;
                            if (decimal.TryParse(price_s, out price))
                            {
                                hasPrice = true;
                                cost += price * qty * pointValue;
                            }
                        }
                    }
                    else
                    {
                        if (dict_mid.ContainsKey(symbol))
                        {
                            string price_s = dict_mid[symbol];
                            decimal price = 0;
                            if (decimal.TryParse(price_s, out price))
                            {
                                hasPrice = true;
                                cost += price * qty * pointValue;
                            }
                        }
                    }
                }
                // Mirrors the buy loop with bid instead of ask and subtracts each leg's value.
                foreach(string symbol in list_sell_symbol)
                {
                    string pv = Util.GetInstrumentInfo(symbol).PointValue;
                    decimal pointValue = 0;
                    decimal.TryParse(pv, out pointValue);
                    if (PriceType == 1)
                    {
                        if (dict_bid.ContainsKey(symbol))
                        {
                            string price_s = dict_bid[symbol].ToList()[0];
                            decimal price = 0;
                            if (decimal.TryParse(price_s, out price))
                            {
                                hasPrice = true;
                                cost -= price * qty * pointValue;
                            }
                        }
                    }
                    else
                    {
                        if (dict_mid.ContainsKey(symbol))
                        {
                            string price_s = dict_mid[symbol];
                            decimal price = 0;
                            if (decimal.TryParse(price_s, out price))
                            {
                                hasPrice = true;
                                cost -= price * qty * pointValue;
                            }
                        }
                    }
                }
                // The sign is flipped so that paying premium shows as negative and receiving it
                // shows as positive.
                cost = -cost;
                if (uc1 != null)
                {
                    if (hasPrice)
                    {
                        // Math.Round on a double rounds to a whole number, with midpoints going to
                        // even, so the two decimals that "N" prints are always zero.
                        sCost = Math.Round((double)cost).ToString("N");
                    }
                    uc1.greeksData.Order_Cost = sCost;
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Sums delta and vega separately for the buy legs and the sell legs and writes four
        /// strings to uc1.greeksData. Each raw long from dict_delta_long or dict_vega_long is
        /// scaled down, then multiplied by the leg's point value from dict_pointValue and by the
        /// order quantity. Sell legs are negated. A side shows "-" for a greek when none of its
        /// legs had a usable value, and long.MinValue counts as no value.
        /// </summary>
        public void CalcOrderGreeks()
        {
            try
            {
                string sDelta = "-";
                string sVega = "-";
                string sDelta2 = "-";
                string sVega2 = "-";
                // With no legs at all, all four displays are reset to "-" and nothing else is
                // computed.
                if (list_buy_symbol.Count == 0 && list_sell_symbol.Count == 0)
                {
                    uc1.greeksData.Order_Buy_Delta = sDelta;
                    uc1.greeksData.Order_Buy_Vega = sVega;
                    uc1.greeksData.Order_Sell_Delta = sDelta2;
                    uc1.greeksData.Order_Sell_Vega = sVega2;
                    return;
                }
                decimal deltas = 0;
                decimal vegas = 0;
                decimal deltas2 = 0;
                decimal vegas2 = 0;
                int qty = 0;
                if (uc1 != null)
                {
                    qty = uc1.greeksData.OrderQty;
                }

                // These flags let a side show 0.00 when its values sum to zero, and show "-" only
                // when no leg had data.
                bool buy_delta = false;
                bool buy_vega = false;
                foreach (string symbol in list_buy_symbol)
                {
                    long myDelta = 0;
                    long myVega = 0;
                    if (dict_delta_long.TryGetValue(symbol, out myDelta) && (myDelta != long.MinValue))
                    {
                        buy_delta = true;
                        // Delta is divided by 10^10 and then by 100. Example: a raw
                        // 5,000,000,000,000 becomes 500 and then 5. With point value 50 and
                        // quantity 2, that gives 500.
                        decimal delta = Convert.ToDecimal(myDelta) / 10000000000 / 100 * dict_pointValue[symbol] * qty;
                        deltas += delta;
                    }

                    if (dict_vega_long.TryGetValue(symbol, out myVega) && (myVega != long.MinValue))
                    {
                        buy_vega = true;
                        // Vega uses only the 10^10 divisor, without the further division by 100
                        // that delta gets.
                        decimal vega = Convert.ToDecimal(myVega) / 10000000000 * dict_pointValue[symbol] * qty;
                        vegas += vega;
                    }
                }

                bool sell_delta = false;
                bool sell_vega = false;
                foreach (string symbol in list_sell_symbol)
                {
                    long myDelta = 0;
                    long myVega = 0;
                    if (dict_delta_long.TryGetValue(symbol, out myDelta) && (myDelta != long.MinValue))
                    {
                        sell_delta = true;
                        decimal delta = Convert.ToDecimal(myDelta) / 10000000000 / 100 * dict_pointValue[symbol] * qty;
                        // Sell legs carry the opposite sign, so a positive raw delta lowers the
                        // sell-side total.
                        delta = delta * -1;
                        deltas2 += delta;
                    }

                    if (dict_vega_long.TryGetValue(symbol, out myVega) && (myVega != long.MinValue))
                    {
                        sell_vega = true;
                        decimal vega = Convert.ToDecimal(myVega) / 10000000000 * dict_pointValue[symbol] * qty;
                        vega = vega * -1;
                        vegas2 += vega;
                    }
                }

                if (uc1 != null)
                {
                    if (buy_delta)
                    {
                        // Rounded to two decimals and formatted with group separators for the
                        // current culture.
                        sDelta = Math.Round(deltas, 2).ToString("N");
                    }
                    if (buy_vega)
                    {
                        sVega = Math.Round(vegas, 2).ToString("N");
                    }
                    if (sell_delta)
                    {
                        sDelta2 = Math.Round(deltas2, 2).ToString("N");
                    }
                    if (sell_vega)
                    {
                        sVega2 = Math.Round(vegas2, 2).ToString("N");
                    }
                    uc1.greeksData.Order_Buy_Delta = sDelta;
                    uc1.greeksData.Order_Buy_Vega = sVega;
                    uc1.greeksData.Order_Sell_Delta = sDelta2;
                    uc1.greeksData.Order_Sell_Vega = sVega2;
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Looks up a resource string by key and, when it is not empty, shows it in a modal dialog
        /// owned by the application's main window. A missing resource falls back to "", so nothing
        /// is shown. Collapsing the "no" button leaves a single OK button, and that button's margin
        /// is cleared. The call blocks until the dialog closes, and any error is logged.
        /// </summary>
        public void ShowDialogWindow(string key)
        {
            try
            {
                string msg = I4Framework.Func.GetResource(key, "").ToString();
                if (msg != "")
                {
                    TCoreAPI.DialogWindow dialogWindow = new TCoreAPI.DialogWindow(false);
                    dialogWindow.Owner = System.Windows.Application.Current.MainWindow;
                    dialogWindow.txtBlock1.Text = msg;
                    dialogWindow.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                    dialogWindow.btn_ok.Margin = new System.Windows.Thickness(0);
                    dialogWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Sends one order per leg, buy legs first and then sell legs, each in list order. A null
        /// account shows a resource-keyed message and sends nothing. The work runs on a new thread,
        /// so this method returns before any order is sent. An exception on that thread stops the
        /// remaining legs and is only logged.
        /// </summary>
        public void NewOrder(TradingAccount account, int qty, decimal chase, int orderType = (int)Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT, bool enableSliced = false, int discloseQty = 0, int discloseType = 0, int chaseType = 0)
        {
            try
            {
                if (account == null)
                {
                    ShowDialogWindow("OptionSheets.OrderConfirmWindow.DialogWindow.k01");
                    return;
                }
                Thread t = new Thread(() =>
                {
                    try
                    {
                        // The loop reads list_buy_symbol and the quote dictionaries when each leg
                        // is built, not when NewOrder was called.
                        foreach(string symbol in list_buy_symbol)
                        {
                            Puzzle.Predefine.Domains.Services.Order.OrderData order = new Puzzle.Predefine.Domains.Services.Order.OrderData();
                            order.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Auto;
                            order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                            order.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                            order.AccountId = account.AccountId;
                            order.BrokerId = account.BrokerId;
                            order.OrderQty = qty;
                            order.UserKey3 = "OptionQuoteSheets";
                            // Sliced orders get SlicedType 4 and a disclosed quantity. Unsliced
                            // orders get the FitOrderFreq extended command instead.
                            if (enableSliced)
                            {
                                order.SlicedType = 4;
                                int dQty = 0;
                                // discloseType 0 uses discloseQty as an absolute count.
                                // discloseType 1 treats it as a percentage of qty with integer
                                // division, so qty 7 at 30% gives 210 / 100 = 2. Any other value
                                // leaves 0. A negative result becomes 1, while 0 is kept.
                                if (discloseType == 0)
                                {
                                    dQty = discloseQty;
                                }
                                else if (discloseType == 1)
                                {
                                    dQty = (qty * discloseQty) / 100;
                                }
                                if (dQty < 0)
                                {
                                    dQty = 1;
                                }
                                order.DiscloseQty = dQty;
                            }
                            else
                            {
                                order.ExtCommands = "FitOrderFreq=1";
                            }
                            order.Symbol = symbol;
                            order.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Buy;
                            // If PriceType matches neither branch or no quote is present, the
                            // price stays empty, and a chased leg is then not sent.
                            string price_s = "";
                            // PriceType 0 starts from the mid price and PriceType 1 starts from
                            // the first ask entry.
                            if (PriceType == 0)
                            {
                                if (dict_mid.ContainsKey(symbol))
                                {
                                    price_s = dict_mid[symbol];
                                }
                            }
                            else if (PriceType == 1)
                            {
                                if (dict_ask.ContainsKey(symbol))
                                {
                                    price_s = dict_ask[symbol][0];
                                }
                            }
                            // A chase of 0 or less sends the base price unchanged, even when that
                            // price is empty.
                            if (chase > 0)
                            {
                                // chaseType 0 moves the price by chase ticks, with the decimal
                                // chase truncated toward zero, so 2.7 becomes 2. The result is
                                // converted to trade units so it can be compared with the stored
                                // upper limit. That limit caps the price only when it exists and
                                // is not 0.
                                if (chaseType == 0)
                                {
                                    decimal iPrice = 0;
                                    if (!decimal.TryParse(price_s, out iPrice)) continue;
                                    iPrice = Util.GetPriceByTick(symbol, iPrice, (int)chase);
                                    long price = Util.ConvertToTrade(symbol, iPrice.ToString());
                                    if (dict_upperLimitPrice_long.ContainsKey(symbol) && (dict_upperLimitPrice_long[symbol] != 0) && (dict_upperLimitPrice_long[symbol] < price))
                                    {
                                        price = dict_upperLimitPrice_long[symbol];
                                    }
                                    price_s = Util.ConvertToDisplay(symbol, price);
                                }
                                else if (chaseType == 1)
                                {
                                    // chaseType 1 moves the price by chase percent of the gap
                                    // between the base price and the ask, then snaps it to whole
                                    // ticks. Example: mid 2.00, ask 2.40 and chase 50 give 2.20.
                                    // With tick size 0.05 that is (int)(0.20 / 0.05) = 4 ticks up
                                    // from 2.00. Under PriceType 1 the base is the ask itself, so
                                    // both the gap and the move are 0.
                                    decimal iPrice = 0;
                                    if (!decimal.TryParse(price_s, out iPrice)) continue;
                                    decimal aPrice = 0;
                                    if (dict_ask.ContainsKey(symbol))
                                    {
                                        // If the ask is missing or unparsable, aPrice stays 0 and
                                        // the gap equals the base price itself.
                                        decimal.TryParse(dict_ask[symbol][0], out aPrice);
                                    }
                                    decimal nPrice = iPrice + (Math.Abs(iPrice - aPrice) * chase / 100);
                                    string st_tickSize = Util.GetInstrumentInfo(symbol).TickSize;
                                    decimal tickSize = 0;
                                    // An unparsable tick size leaves the unsnapped percentage
                                    // price in place. A tick size of 0 divides by zero, which ends
                                    // the whole batch through the thread's catch.
                                    if (decimal.TryParse(st_tickSize, out tickSize))
                                    {
                                        // The cast truncates toward zero, so a partial tick is
                                        // dropped.
                                        int ticks = (int)((nPrice - iPrice) / tickSize);
                                        nPrice = Util.GetPriceByTick(symbol, iPrice, ticks);
                                    }
                                    long price = Util.ConvertToTrade(symbol, nPrice.ToString());
                                    if (dict_upperLimitPrice_long.ContainsKey(symbol) && (dict_upperLimitPrice_long[symbol] != 0) && (dict_upperLimitPrice_long[symbol] < price))
                                    {
                                        price = dict_upperLimitPrice_long[symbol];
                                    }
                                    price_s = Util.ConvertToDisplay(symbol, price);
                                }
                            }
                            order.DisplayPrice = price_s;
                            // Sends the order and then logs every field of it.
                            orderService.SendOrder(order);
                            logger.Debug(this, "[NewOrder] ●[Symbol]" + order.Symbol + " ●[BrokerId]" + order.BrokerId + " ●[AccountId]" + order.AccountId + " ●[OrderQty]" + order.OrderQty + " ●[UserKey1]" + order.UserKey1 + " ●[UserKey2]" + order.UserKey2 + " ●[UserKey3]" + order.UserKey3 + " ●[BSType]" + order.BSType + " ●[OrderType]" + order.OrderType + " ●[OpenClose]" + order.OpenClose + " ●[TimeInForce]" + order.TimeInForce + " ●[DisplayPrice]" + order.DisplayPrice + " ●[StopPrice]" + order.StopPrice + " ●[TouchPrice]" + order.TouchPrice + " ●[TouchField]" + order.TouchField + " ●[TouchCondition]" + order.TouchCondition + " ●[GroupType]" + order.GroupType + " ●[GroupID]" + order.GroupID + " ●[ExtCommands]" + order.ExtCommands + " ●[Synthetic]" + order.Synthetic + " ●[SlicedType]" + order.SlicedType + " ●[DiscloseQty]" + order.DiscloseQty);

                        }
                        // Mirrors the buy loop with the Sell side: the bid replaces the ask,
                        // chases move the price down, and the lower limit acts as a floor.
                        foreach (string symbol in list_sell_symbol)
                        {
                            Puzzle.Predefine.Domains.Services.Order.OrderData order = new Puzzle.Predefine.Domains.Services.Order.OrderData();
                            order.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Auto;
                            order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                            order.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                            order.AccountId = account.AccountId;
                            order.BrokerId = account.BrokerId;
                            order.OrderQty = qty;
                            order.UserKey3 = "OptionQuoteSheets";
                            if (enableSliced)
                            {
                                order.SlicedType = 4;
                                int dQty = 0;
                                if (discloseType == 0)
                                {
                                    dQty = discloseQty;
                                }
                                else if (discloseType == 1)
                                {
                                    dQty = (qty * discloseQty) / 100;
                                }
                                if (dQty < 0)
                                {
                                    dQty = 1;
                                }
                                order.DiscloseQty = dQty;
                            }
                            else
                            {
                                order.ExtCommands = "FitOrderFreq=1";
                            }
                            order.Symbol = symbol;
                            order.BSType = Puzzle.Predefine.Domains.Services.Order.BSType.Sell;
                            string price_s = "";
                            if (PriceType == 0)
                            {
                                if (dict_mid.ContainsKey(symbol))
                                {
                                    price_s = dict_mid[symbol];
                                }
                            }
                            else if (PriceType == 1)
                            {
                                if (dict_bid.ContainsKey(symbol))
                                {
                                    price_s = dict_bid[symbol][0];
                                }
                            }
                            if (chase > 0)
                            {
                                if (chaseType == 0)
                                {
                                    decimal iPrice = 0;
                                    if (!decimal.TryParse(price_s, out iPrice)) continue;
                                    // The negated chase moves the sell price down by the same
                                    // number of ticks.
                                    iPrice = Util.GetPriceByTick(symbol, iPrice, (int)(-chase));
                                    long price = Util.ConvertToTrade(symbol, iPrice.ToString());
                                    // Raises the price to the stored lower limit when that limit
                                    // is nonzero and above the chased price.
                                    if (dict_lowerLimitPrice_long.ContainsKey(symbol) && (dict_lowerLimitPrice_long[symbol] != 0) && (dict_lowerLimitPrice_long[symbol] > price))
                                    {
                                        price = dict_lowerLimitPrice_long[symbol];
                                    }
                                    price_s = Util.ConvertToDisplay(symbol, price);
                                }
                                else if (chaseType == 1)
                                {
                                    decimal iPrice = 0;
                                    if (!decimal.TryParse(price_s, out iPrice)) continue;
                                    decimal aPrice = 0;
                                    if (dict_bid.ContainsKey(symbol))
                                    {
                                        decimal.TryParse(dict_bid[symbol][0], out aPrice);
                                    }
                                    // Here the percentage move is subtracted, and the gap is
                                    // measured from the bid.
                                    decimal nPrice = iPrice - (Math.Abs(iPrice - aPrice) * chase / 100);
                                    string st_tickSize = Util.GetInstrumentInfo(symbol).TickSize;
                                    decimal tickSize = 0;
                                    if (decimal.TryParse(st_tickSize, out tickSize))
                                    {
                                        int ticks = (int)((iPrice - nPrice) / tickSize);
                                        // Ticks are counted as a positive distance and then
                                        // negated for the downward move.
                                        nPrice = Util.GetPriceByTick(symbol, iPrice, -ticks);
                                    }
                                    long price = Util.ConvertToTrade(symbol, nPrice.ToString());
                                    if (dict_lowerLimitPrice_long.ContainsKey(symbol) && (dict_lowerLimitPrice_long[symbol] != 0) && (dict_lowerLimitPrice_long[symbol] > price))
                                    {
                                        price = dict_lowerLimitPrice_long[symbol];
                                    }
                                    price_s = Util.ConvertToDisplay(symbol, price);
                                }
                            }
                            order.DisplayPrice = price_s;
                            orderService.SendOrder(order);
                            logger.Debug(this, "[NewOrder] ●[Symbol]" + order.Symbol + " ●[BrokerId]" + order.BrokerId + " ●[AccountId]" + order.AccountId + " ●[OrderQty]" + order.OrderQty + " ●[UserKey1]" + order.UserKey1 + " ●[UserKey2]" + order.UserKey2 + " ●[UserKey3]" + order.UserKey3 + " ●[BSType]" + order.BSType + " ●[OrderType]" + order.OrderType + " ●[OpenClose]" + order.OpenClose + " ●[TimeInForce]" + order.TimeInForce + " ●[DisplayPrice]" + order.DisplayPrice + " ●[StopPrice]" + order.StopPrice + " ●[TouchPrice]" + order.TouchPrice + " ●[TouchField]" + order.TouchField + " ●[TouchCondition]" + order.TouchCondition + " ●[GroupType]" + order.GroupType + " ●[GroupID]" + order.GroupID + " ●[ExtCommands]" + order.ExtCommands + " ●[Synthetic]" + order.Synthetic + " ●[SlicedType]" + order.SlicedType + " ●[DiscloseQty]" + order.DiscloseQty);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(this, ex);
                    }
                });
                t.Start();
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Stores the symbol in m_symbol and recomputes greeks and then cost over the current buy
        /// and sell lists. SetSellSymbol does the same.
        /// </summary>
        public void SetBuySymbol(string symbol)
        {
            try
            {
                m_symbol = symbol;
                CalcOrderGreeks();
                CalcOrderCost();
            }
            catch (Exception ex)
            {
                this.logger.Error(this, ex);
            }
        }

        public void SetSellSymbol(string symbol)
        {
            try
            {
                m_symbol = symbol;
                CalcOrderGreeks();
                CalcOrderCost();
            }
            catch (Exception ex)
            {
                this.logger.Error(this, ex);
            }
        }
    }
}
