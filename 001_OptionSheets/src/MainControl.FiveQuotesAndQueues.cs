/*
 * Fills a five-level bid/ask panel on UserControl4.self from per-symbol quote dictionaries, and
 * lays your own working-order quantities over each price row. It also writes option position sizes
 * into the "Position" quote page and takes in trade-API execution reports and account updates.
 * CalcLeavesQty rebuilds dict_five_leaves_qty_buy/sell from list_all_report, and UpdateFiveQuote
 * only reads those maps, so the first must run before the second for the overlay to be current.
 * Execution reports are stored, queued and handed to a worker; DequeueReport drains that queue
 * into SendToReportUC. DequeueOnAccountUpdate drains account events into account, group, margin
 * and position maps. Its position branch ends by calling UpdatePositionData, which redraws the
 * sheet from dict_account_position.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using I4Framework;
using FastOrderBox;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;

namespace OptionSheets
{
    public partial class MainControl : UserControl
    {
        //===================  五檔報價 ====================
        public void UpdateFiveQuote()
        {
            // Works in four steps. It picks a symbol, copies five ask and five bid levels into the
            // ten fiveDatas rows, and copies the summary quote fields into quoteData2. Last, it
            // writes working-order quantities per row and in total. Any exception stops the update
            // at the catch, so rows written before the failure stay changed and later ones keep
            // stale values.
            try
            {
                string symbol = "";
                // When linked, the panel follows the selected option m_symbol; otherwise it
                // follows underlying_hot. An empty symbol returns at once and leaves the panel as
                // it was.
                if (uc4_symbol_link)
                {
                    if (m_symbol == "")
                    {
                        return;
                    }
                    symbol = m_symbol;
                }
                else
                {
                    if (underlying_hot == "")
                    {
                        return;
                    }
                    symbol = underlying_hot;
                }

                // Rows 5 to 9 hold bids, in list order from i=0 to i=4. The bid, bid-volume and IV
                // lists must each have at least five entries, and fiveDatas must have ten rows, or
                // the indexing throws. dict_bidVolume is read without a key check, so it must hold
                // the symbol whenever dict_bid does.
                if (dict_bid.ContainsKey(symbol) && UserControl4.self != null)
                {
                    // ToList makes a separate list, so the loop indexes a fixed snapshot rather
                    // than the live collection.
                    List<string> o_bid_list = dict_bid[symbol].ToList();
                    for (int i = 0; i < 5; i++)
                    {
                        UserControl4.self.fiveDatas[i + 5].Price = o_bid_list[i];
                    }
                    o_bid_list = dict_bidVolume[symbol].ToList();
                    for (int i = 0; i < 5; i++)
                    {
                        UserControl4.self.fiveDatas[i + 5].Volume = o_bid_list[i];
                    }
                    // IV is optional. If the symbol has no bid IV entry, the IV column keeps
                    // whatever value it held before.
                    if (dict_biv.ContainsKey(symbol))
                    {
                        o_bid_list = dict_biv[symbol].ToList();
                        for (int i = 0; i < 5; i++)
                        {
                            UserControl4.self.fiveDatas[i + 5].IV = o_bid_list[i];
                        }
                    }
                }
                // Asks are written in reverse into rows 4 down to 0, so the panel reads from the
                // highest row at the top to the inside rows at the middle. Example: ask list [a0,
                // a1, a2, a3, a4] lands in rows 4, 3, 2, 1, 0, so a0 sits right above the bid at
                // row 5. dict_askVolume is read without a key check, like the bid side.
                if (dict_ask.ContainsKey(symbol) && UserControl4.self != null)
                {
                    List<string> o_ask_list = dict_ask[symbol].ToList();
                    for (int i = 0; i < 5; i++)
                    {
                        UserControl4.self.fiveDatas[4 - i].Price = o_ask_list[i];
                    }
                    o_ask_list = dict_askVolume[symbol].ToList();
                    for (int i = 0; i < 5; i++)
                    {
                        UserControl4.self.fiveDatas[4 - i].Volume = o_ask_list[i];
                    }
                    if (dict_siv.ContainsKey(symbol))
                    {
                        o_ask_list = dict_siv[symbol].ToList();
                        for (int i = 0; i < 5; i++)
                        {
                            UserControl4.self.fiveDatas[4 - i].IV = o_ask_list[i];
                        }
                    }
                }
                // Each summary field is copied only when the symbol has an entry. A missing key
                // leaves the value from the previously shown symbol on the panel rather than
                // blanking it.
                if (UserControl4.self != null)
                {
                    if (dict_change.ContainsKey(symbol))
                    {
                        UserControl4.self.quoteData2.Change = dict_change[symbol];
                    }
                    if (dict_tradingPrice.ContainsKey(symbol))
                    {
                        UserControl4.self.quoteData2.TradingPrice = dict_tradingPrice[symbol];
                    }
                    // An empty change string is skipped as well, so a blank update does not wipe
                    // the last shown change.
                    if (dict_tradingPriceChange.ContainsKey(symbol) && dict_tradingPriceChange[symbol] != "")
                    {
                        UserControl4.self.quoteData2.TradingPriceChange = dict_tradingPriceChange[symbol];
                    }
                    if (dict_high.ContainsKey(symbol))
                    {
                        UserControl4.self.quoteData2.HighPrice = dict_high[symbol];
                    }
                    if (dict_low.ContainsKey(symbol))
                    {
                        UserControl4.self.quoteData2.LowPrice = dict_low[symbol];
                    }
                    if (dict_tradeVolume.ContainsKey(symbol))
                    {
                        UserControl4.self.quoteData2.TradeVolume = dict_tradeVolume[symbol];
                    }
                    // Only color codes of zero or more are applied; a negative code leaves the
                    // current color in place.
                    if (dict_tradingPriceChange_color.ContainsKey(symbol) && dict_tradingPriceChange_color[symbol] >= 0)
                    {
                        UserControl4.self.quoteData2.TradingPriceChange_Color = dict_tradingPriceChange_color[symbol];
                    }
                    if (dict_high_color.ContainsKey(symbol))
                    {
                        UserControl4.self.quoteData2.HighPrice_Color = dict_high_color[symbol];
                    }
                    if (dict_low_color.ContainsKey(symbol))
                    {
                        UserControl4.self.quoteData2.LowPrice_Color = dict_low_color[symbol];
                    }
                    // In linked mode the panel shows the option's Greeks and their colors. In
                    // unlinked mode it shows the underlying's IV30/60/90 and HV10/20/30/60
                    // instead, and never both.
                    if (uc4_symbol_link)
                    {
                        if (dict_delta.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.Delta = dict_delta[symbol];
                        }
                        if (dict_gamma.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.Gamma = dict_gamma[symbol];
                        }
                        if (dict_theta.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.Theta = dict_theta[symbol];
                        }
                        if (dict_vega.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.Vega = dict_vega[symbol];
                        }
                        if (dict_delta_color.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.Delta_Color = dict_delta_color[symbol];
                        }
                        if (dict_gamma_color.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.Gamma_Color = dict_gamma_color[symbol];
                        }
                        if (dict_theta_color.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.Theta_Color = dict_theta_color[symbol];
                        }
                        if (dict_vega_color.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.Vega_Color = dict_vega_color[symbol];
                        }
                    }
                    else
                    {
                        if (dict_iv30.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.IV30 = dict_iv30[symbol];
                        }
                        if (dict_iv60.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.IV60 = dict_iv60[symbol];
                        }
                        if (dict_iv90.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.IV90 = dict_iv90[symbol];
                        }
                        if (dict_hv10.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.HV10 = dict_hv10[symbol];
                        }
                        if (dict_hv20.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.HV20 = dict_hv20[symbol];
                        }
                        if (dict_hv30.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.HV30 = dict_hv30[symbol];
                        }
                        if (dict_hv60.ContainsKey(symbol))
                        {
                            UserControl4.self.quoteData2.HV60 = dict_hv60[symbol];
                        }
                    }
                    if (UserControl4.self != null)
                    {
                        // For each row, the row's price text is parsed to decimal and used to look
                        // up both the buy and the sell working-quantity maps. Example: a row
                        // priced "17500" with buy 3 and sell 2 working at 17500 shows LeavesQty 5.
                        // A row whose price does not parse, such as an empty one, gets 0.
                        foreach (FiveData fiveData in UserControl4.self.fiveDatas)
                        {
                            decimal price = new decimal();
                            int leaves_qty = 0;
                            // Decimal keys compare by value, so "17500.0" on the panel matches an
                            // order whose price parsed as 17500.
                            if (decimal.TryParse(fiveData.Price, out price))
                            {
                                int qty = 0;
                                if (dict_five_leaves_qty_buy.TryGetValue(price, out qty))
                                {
                                    leaves_qty += qty;
                                }
                                qty = 0;
                                if (dict_five_leaves_qty_sell.TryGetValue(price, out qty))
                                {
                                    leaves_qty += qty;
                                }
                            }
                            fiveData.LeavesQty = leaves_qty;
                        }

                        // The totals add every entry in each map. That includes the decimal.Zero
                        // bucket and prices outside the five visible levels, so the totals can be
                        // larger than the sum of the row values.
                        int leaves_qty_buy = 0;
                        int leaves_qty_sell = 0;
                        // Values are copied with ToList before summing, so the loop works on a
                        // snapshot of the map's values.
                        foreach (int qty in dict_five_leaves_qty_buy.Values.ToList())
                        {
                            leaves_qty_buy += qty;
                        }
                        foreach (int qty in dict_five_leaves_qty_sell.Values.ToList())
                        {
                            leaves_qty_sell += qty;
                        }
                        UserControl4.self.quoteData2.LeavesQtyBuy = leaves_qty_buy;
                        UserControl4.self.quoteData2.LeavesQtySell = leaves_qty_sell;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the stack trace and the method returns. There is no
                // retry; the next call repaints from scratch.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Toggles one price-side selection marker. A right border thickness of exactly 2 means
        /// selected: clicking clears it to 0 and removes m_symbol from the side's list. Any other
        /// thickness means unselected: clicking sets 2 and adds the symbol. side 1 uses
        /// list_buy_symbol and any other value uses list_sell_symbol. The Contains checks keep each
        /// list free of duplicates.
        /// </summary>
        private void ShowFiveQuote(Border border, int side)
        {
            try
            {
                // A null border skips the toggle, but the panel is still refreshed below.
                if (border != null)
                {
                    if (border.BorderThickness.Right == 2)
                    {
                        border.BorderThickness = new Thickness(0);
                        if (side == 1)
                        {
                            if (list_buy_symbol.Contains(m_symbol))
                            {
                                list_buy_symbol.Remove(m_symbol);
                            }
                        }
                        else
                        {
                            if (list_sell_symbol.Contains(m_symbol))
                            {
                                list_sell_symbol.Remove(m_symbol);
                            }
                        }
                    }
                    else
                    {
                        border.BorderThickness = new Thickness(2);
                        if (side == 1)
                        {
                            if (!list_buy_symbol.Contains(m_symbol))
                            {
                                list_buy_symbol.Add(m_symbol);
                            }
                        }
                        else
                        {
                            if (!list_sell_symbol.Contains(m_symbol))
                            {
                                list_sell_symbol.Add(m_symbol);
                            }
                        }
                    }
                }

                // The refresh only runs in linked mode, because unlinked the panel shows
                // underlying_hot rather than m_symbol.
                if (uc4_symbol_link)
                {
                    UpdateFiveQuote();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the per-price working-quantity maps that UpdateFiveQuote reads. Both maps are
        /// cleared first, so orders that were filled or cancelled since the last run drop out. When
        /// UserControl4.self is null, the maps are left empty.
        /// </summary>
        private void CalcLeavesQty()
        {
            try
            {
                dict_five_leaves_qty_buy.Clear();
                dict_five_leaves_qty_sell.Clear();

                // Uses the same symbol choice as UpdateFiveQuote, so the overlay matches whichever
                // symbol the panel shows.
                string symbol = m_symbol;
                if (!uc4_symbol_link)
                {
                    symbol = underlying_hot;
                }
                if (UserControl4.self != null)
                {
                    // Iterates a ToList snapshot of the report list. Only reports for the current
                    // symbol with LeavesQty above 0 count.
                    foreach (ReportData reportData in list_all_report.ToList())
                    {
                        if (reportData.Symbol == symbol && reportData.LeavesQty > 0)
                        {
                            decimal order_price = new decimal();
                            // Quantities at the same parsed price add up. Example: two buy reports
                            // at "100.5" with 2 and 3 left give dict_five_leaves_qty_buy[100.5] =
                            // 5. A Side that is neither 1 nor 2 is ignored.
                            if (decimal.TryParse(reportData.OrderPrice, out order_price))
                            {
                                if (reportData.Side == 1)
                                {
                                    if (!dict_five_leaves_qty_buy.ContainsKey(order_price))
                                    {
                                        dict_five_leaves_qty_buy[order_price] = 0;
                                    }
                                    dict_five_leaves_qty_buy[order_price] += reportData.LeavesQty;
                                }
                                else if (reportData.Side == 2)
                                {
                                    if (!dict_five_leaves_qty_sell.ContainsKey(order_price))
                                    {
                                        dict_five_leaves_qty_sell[order_price] = 0;
                                    }
                                    dict_five_leaves_qty_sell[order_price] += reportData.LeavesQty;
                                }
                            }
                            else
                            {
                                //市價單的部位先存在 decimal.Zero
                                if (reportData.Side == 1)
                                {
                                    // Because these sit under key 0, a five-quote row whose price
                                    // parses to 0 would also pick them up. Otherwise they show
                                    // only in the buy and sell totals.
                                    if (!dict_five_leaves_qty_buy.ContainsKey(decimal.Zero))
                                    {
                                        dict_five_leaves_qty_buy[decimal.Zero] = 0;
                                    }
                                    dict_five_leaves_qty_buy[decimal.Zero] += reportData.LeavesQty;
                                }
                                else if (reportData.Side == 2)
                                {
                                    if (!dict_five_leaves_qty_sell.ContainsKey(decimal.Zero))
                                    {
                                        dict_five_leaves_qty_sell[decimal.Zero] = 0;
                                    }
                                    dict_five_leaves_qty_sell[decimal.Zero] += reportData.LeavesQty;
                                }
                            }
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
        /// Redraws position sizes on the "Position" page in two phases. First it blanks the
        /// quantity cells, then it rebuilds per-symbol totals from dict_account_position and writes
        /// them in. If both layouts exist, the horizontal one (dict_quoteTableDatas) is used and
        /// the vertical one is ignored.
        /// </summary>
        public void UpdatePositionData()
        {
            try
            {
                if (dict_quoteTableDatas.ContainsKey("Position"))
                {
                    // In the horizontal layout, each month uses five rows starting at
                    // monthState*5. Offsets +1 to +4 hold call long, call short, put long and put
                    // short, and columns are strike indices.
                    List <QuoteTableData> list_quoteTableData = dict_quoteTableDatas["Position"].ToList();
                    for (int i = 0; i < list_quoteTableData.Count; i++)
                    {
                        QuoteTableData quoteTableData = list_quoteTableData[i];
                        // Rows at indices 0, 5, 10 and so on are the first row of each month's
                        // group and are left untouched. Only the four quantity rows are blanked.
                        // Example: month 1 occupies rows 5 to 9, and rows 6 to 9 are cleared.
                        if (list_quoteTableData.IndexOf(quoteTableData) % 5 != 0)
                            for (int j = 0; j < 50; j++)
                            {
                                // Clears columns 0 to 49 of each quantity row.
                                quoteTableData.SetData(j, "");
                            }
                    }
                }
                else if (dict_quoteTableVerticalDatas.ContainsKey("Position"))
                {
                    // In the vertical layout, each month maps to a list of strike rows. Columns 0
                    // and 1 hold call long and short, and columns 3 and 4 hold put long and short.
                    // Column 2 is not cleared.
                    foreach (ObservableCollection<QuoteTableVerticalData> list_quoteTableVerticalData in dict_quoteTableVerticalDatas["Position"].Values)
                    {
                        foreach (QuoteTableVerticalData quoteTableData in list_quoteTableVerticalData)
                        {
                            quoteTableData.SetData(0, "");
                            quoteTableData.SetData(1, "");
                            quoteTableData.SetData(3, "");
                            quoteTableData.SetData(4, "");
                        }
                    }
                }

                // Works out which account keys to sum. If the current account is a group, each
                // sub-account entry "broker:account" becomes "broker-account" to match
                // dict_account_position keys. Example: "F1:123" becomes "F1-123". Otherwise only
                // the account itself is used. Entries without a ':' would make acct_s[1] throw.
                if (m_trade_account != null)
                {
                    string broker_acc = m_trade_account.BrokerID + "-" + m_trade_account.Account;
                    List<string> list_sub_acc_key = new List<string>();
                    if (accountGroupDetail.ContainsKey(broker_acc))
                    {
                        foreach (string acct in accountGroupDetail[broker_acc])
                        {
                            string[] acct_s = acct.Split(':');
                            list_sub_acc_key.Add(acct_s[0] + "-" + acct_s[1]);
                        }
                    }
                    else
                    {
                        list_sub_acc_key.Add(broker_acc);
                    }
                    // Totals are summed per symbol across all sub-accounts. dict_callLongQty
                    // collects SumLongQty and dict_putLongQty collects SumShortQty for every
                    // option type, calls and puts alike.
                    Dictionary<string, int> dict_callLongQty = new Dictionary<string, int>();
                    Dictionary<string, int> dict_putLongQty = new Dictionary<string, int>();
                    foreach (string acct in list_sub_acc_key)
                    {
                        if (dict_account_position.ContainsKey(acct))
                        {
                            Dictionary<string, ADIPosition> adiPos = dict_account_position[acct];
                            foreach (string symbol in adiPos.Keys.ToList())
                            {
                                // Only symbols in list_sub_symbol that start with "TC.O." count,
                                // so positions in anything not on the sheet are left out.
                                if (list_sub_symbol.Contains(symbol) && symbol.StartsWith("TC.O."))
                                {
                                    //長部位
                                    if (adiPos[symbol].SumLongQty > 0)
                                    {
                                        if (dict_callLongQty.ContainsKey(symbol))
                                        {
                                            dict_callLongQty[symbol] += adiPos[symbol].SumLongQty;
                                        }
                                        else
                                        {
                                            dict_callLongQty[symbol] = adiPos[symbol].SumLongQty;
                                        }
                                    }
                                    //短部位
                                    if (adiPos[symbol].SumShortQty > 0)
                                    {
                                        if (dict_putLongQty.ContainsKey(symbol))
                                        {
                                            dict_putLongQty[symbol] += adiPos[symbol].SumShortQty;
                                        }
                                        else
                                        {
                                            dict_putLongQty[symbol] = adiPos[symbol].SumShortQty;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Long pass. The symbol is split on '.': field 4 is the month, field 5 is "C"
                    // or "P", and fields 6 onward are joined back with '.' to form the strike
                    // text. Example: fields [TC, O, x, y, M1, C, 100, 5] give month "M1", call,
                    // strike text "100.5".
                    foreach (string symbol in dict_callLongQty.Keys)
                    {
                        int qty = dict_callLongQty[symbol];
                        string set = Util.GetInstrumentInfo(symbol).SetPRIADJ;
                        string[] symbol_split = symbol.Split('.');
                        string strikeString = "";
                        for (int i = 6; i < symbol_split.Length; i++)
                        {
                            if (strikeString != "")
                            {
                                strikeString += ".";
                            }
                            strikeString += symbol_split[i];
                        }
                        decimal strikePrice = new decimal();
                        decimal.TryParse(strikeString, out strikePrice);
                        // A known mapping from strike text plus the instrument's SetPRIADJ value
                        // replaces the parsed strike. If parsing fails and there is no mapping,
                        // the strike stays 0 and will usually not be found in list_strike.
                        if (dict_strikeString_to_strikeDecimal.ContainsKey(strikeString + set))
                        {
                            strikePrice = dict_strikeString_to_strikeDecimal[strikeString + set];
                        }
                        // Positions whose strike or month is not on the sheet are skipped. That
                        // makes the later >= 0 check always true at this point.
                        int strikePriceState = list_strike.IndexOf(strikePrice);
                        if (strikePriceState < 0)
                        {
                            continue;
                        }
                        int monthState = list_month.IndexOf(symbol_split[4]);
                        if (monthState < 0)
                        {
                            continue;
                        }

                        // atm_index comes from dict_month_atm_index for the option's underlying.
                        // It stays -1 when unknown, and then no +10 color offset is ever added.
                        int quoteTableNumber = 0;
                        string tmp_underlying = Util.GetUnderlying(symbol);
                        int atm_index = -1;
                        if (dict_month_atm_index.ContainsKey(tmp_underlying))
                        {
                            atm_index = dict_month_atm_index[tmp_underlying];
                        }
                        if (strikePriceState >= 0 && monthState >= 0)
                        {
                            string symbolPage = "";
                            symbolPage = "Position";
                            if (dict_quoteTableDatas.ContainsKey(symbolPage))
                            {
                                // po_type is the color code: base 1 for long, plus 10 when a
                                // call's strike index is above atm_index or a put's is at or below
                                // it. Example: with atm_index 10, a call at index 12 gives 11 and
                                // a put at index 10 gives 11, while a put at index 11 stays 1.
                                int po_type = 1;
                                if (symbol_split[5] == "C")
                                {
                                    // Row number example: a call in month index 2 lands in row
                                    // 2*5+1 = 11, and a put would land in row 13.
                                    quoteTableNumber = monthState * 5 + 1;
                                    if (atm_index >= 0 && strikePriceState > atm_index)
                                    {
                                        po_type += 10;
                                    }
                                }
                                else if (symbol_split[5] == "P")
                                {
                                    quoteTableNumber = monthState * 5 + 3;
                                    if (atm_index >= 0 && strikePriceState <= atm_index)
                                    {
                                        po_type += 10;
                                    }
                                }
                                if (qty > 0)
                                {
                                    // The row must exist; a month beyond the rows built for the
                                    // page is skipped rather than indexed.
                                    if (dict_quoteTableDatas[symbolPage].Count > quoteTableNumber)
                                    {
                                        if (dict_quoteTableDatas[symbolPage].Count > quoteTableNumber)
                                        {
                                            // The cell at column strikePriceState gets "+qty",
                                            // with the color from po_type.
                                            dict_quoteTableDatas[symbolPage][quoteTableNumber].SetData(strikePriceState, "+" + qty);
                                            dict_quoteTableDatas[symbolPage][quoteTableNumber].SetColor(strikePriceState, po_type);
                                        }
                                    }
                                }
                            }
                            else if (dict_quoteTableVerticalDatas.ContainsKey(symbolPage) && dict_quoteTableVerticalDatas[symbolPage].ContainsKey(symbol_split[4]))
                            {
                                // Linear scan for the first row whose StrikePrice equals the
                                // resolved strike. The write goes to column 0 for calls or 3 for
                                // puts, then the search stops. A match whose type is neither C nor
                                // P still stops the search without writing.
                                foreach (QuoteTableVerticalData quoteTableVerticalData in dict_quoteTableVerticalDatas[symbolPage][symbol_split[4]])
                                {
                                    if (quoteTableVerticalData.StrikePrice == strikePrice)
                                    {
                                        int po_type = 1;
                                        if (symbol_split[5] == "C")
                                        {
                                            if (atm_index >= 0 && strikePriceState > atm_index)
                                            {
                                                po_type += 10;
                                            }
                                            quoteTableVerticalData.SetData(0, "+" + qty);
                                            quoteTableVerticalData.SetColor(0, po_type);
                                            break;
                                        }
                                        else if (symbol_split[5] == "P")
                                        {
                                            if (atm_index >= 0 && strikePriceState <= atm_index)
                                            {
                                                po_type += 10;
                                            }
                                            quoteTableVerticalData.SetData(3, "+" + qty);
                                            quoteTableVerticalData.SetColor(3, po_type);
                                            break;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Short pass, same parsing and lookups as the long pass. Here the horizontal
                    // layout uses base color 2 with rows +2 (call) and +4 (put), and the text is
                    // "-qty".
                    foreach (string symbol in dict_putLongQty.Keys)
                    {
                        int qty = dict_putLongQty[symbol];
                        string set = Util.GetInstrumentInfo(symbol).SetPRIADJ;
                        string[] symbol_split = symbol.Split('.');
                        string strikeString = "";
                        for (int i = 6; i < symbol_split.Length; i++)
                        {
                            if (strikeString != "")
                            {
                                strikeString += ".";
                            }
                            strikeString += symbol_split[i];
                        }
                        decimal strikePrice = new decimal();
                        decimal.TryParse(strikeString, out strikePrice);
                        if (dict_strikeString_to_strikeDecimal.ContainsKey(strikeString + set))
                        {
                            strikePrice = dict_strikeString_to_strikeDecimal[strikeString + set];
                        }
                        int strikePriceState = list_strike.IndexOf(strikePrice);
                        if (strikePriceState < 0)
                        {
                            continue;
                        }
                        int monthState = list_month.IndexOf(symbol_split[4]);
                        if (monthState < 0)
                        {
                            continue;
                        }

                        int quoteTableNumber = 0;
                        string tmp_underlying = Util.GetUnderlying(symbol);
                        int atm_index = -1;
                        if (dict_month_atm_index.ContainsKey(tmp_underlying))
                        {
                            atm_index = dict_month_atm_index[tmp_underlying];
                        }
                        if (strikePriceState >= 0 && monthState >= 0)
                        {
                            string symbolPage = "";
                            symbolPage = "Position";
                            if (dict_quoteTableDatas.ContainsKey(symbolPage))
                            {
                                int po_type = 2;
                                if (symbol_split[5] == "C")
                                {
                                    quoteTableNumber = monthState * 5 + 2;
                                    if (atm_index >= 0 && strikePriceState > atm_index)
                                    {
                                        po_type += 10;
                                    }
                                }
                                else if (symbol_split[5] == "P")
                                {
                                    quoteTableNumber = monthState * 5 + 4;
                                    if (atm_index >= 0 && strikePriceState <= atm_index)
                                    {
                                        po_type += 10;
                                    }
                                }
                                if (qty > 0)
                                {
                                    if (dict_quoteTableDatas[symbolPage].Count > quoteTableNumber)
                                    {
                                        dict_quoteTableDatas[symbolPage][quoteTableNumber].SetData(strikePriceState, "-" + qty);
                                        dict_quoteTableDatas[symbolPage][quoteTableNumber].SetColor(strikePriceState, po_type);
                                    }
                                }
                            }
                            else if (dict_quoteTableVerticalDatas.ContainsKey(symbolPage) && dict_quoteTableVerticalDatas[symbolPage].ContainsKey(symbol_split[4]))
                            {
                                // Vertical short writes go to column 1 for calls and 4 for puts.
                                // They use base color 1 with the same +10 rule as the long pass.
                                foreach (QuoteTableVerticalData quoteTableVerticalData in dict_quoteTableVerticalDatas[symbolPage][symbol_split[4]])
                                {
                                    if (quoteTableVerticalData.StrikePrice == strikePrice)
                                    {
                                        int po_type = 1;
                                        if (symbol_split[5] == "C")
                                        {
                                            if (atm_index >= 0 && strikePriceState > atm_index)
                                            {
                                                po_type += 10;
                                            }
                                            quoteTableVerticalData.SetData(1, "-" + qty);
                                            quoteTableVerticalData.SetColor(1, po_type);
                                            break;
                                        }
                                        else if (symbol_split[5] == "P")
                                        {
                                            if (atm_index >= 0 && strikePriceState <= atm_index)
                                            {
                                                po_type += 10;
                                            }
                                            quoteTableVerticalData.SetData(4, "-" + qty);
                                            quoteTableVerticalData.SetColor(4, po_type);
                                            break;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnInstrumentInfoUpdate()
        {
        }

        /// <summary>
        /// Fetches the full report for the given ID into a new object. A return of 1 means success:
        /// the report is stored in reportMap, replacing any earlier entry with the same ID, and
        /// queued. The worker is created and started on the first report and only resumed after
        /// that. Any other return drops a stored entry for that ID and logs the code.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string strReportID)
        {
            try
            {
                string reportKey = strReportID;
                RPTExecutionReport executionReport = new RPTExecutionReport();
                int ret = TradeAPI.GetReportData(0, reportKey, executionReport);
                if (ret == 1)
                {
                    reportMap[reportKey] = executionReport;
                    executionReportQueue.Enqueue(executionReport);
                    if (worker_report == null)
                    {
                        worker_report = new Worker_OnExecutionReport();
                        worker_report.Start();
                    }
                    else
                    {
                        worker_report.Resume();
                    }

                    // An empty SpreadType is shown as "0" in the log only; the report itself is
                    // not changed.
                    string spreadType = executionReport.GetItemData("SpreadType");
                    if (spreadType == "")
                    {
                        spreadType = "0";
                    }
                    // Logs every field of the accepted report at debug level on a single line, as
                    // a trace of what was received.
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TradeAPI_OnExecutionReport]"
                    + " ●ReportID=" + executionReport.ReportID
                    + " ●OrderID=" + executionReport.OrderID
                    + " ●BrokerID=" + executionReport.BrokerID
                    + " ●Account=" + executionReport.Account
                    + " ●Symbol=" + executionReport.Symbol
                    + " ●SymbolA=" + executionReport.SymbolA
                    + " ●SymbolB=" + executionReport.SymbolB
                    + " ●Price=" + executionReport.Price
                    + " ●StopPrice=" + executionReport.StopPrice
                    + " ●AvgPrice=" + executionReport.AvgPrice
                    + " ●Side=" + executionReport.Side
                    + " ●OrderType=" + executionReport.OrderType
                    + " ●OrderQty=" + executionReport.OrderQty
                    + " ●OriginalQty=" + executionReport.OriginalQty
                    + " ●LeavesQty=" + executionReport.LeavesQty
                    + " ●TransactDate=" + executionReport.TransactDate
                    + " ●TransactTime=" + executionReport.TransactTime
                    + " ●ExecType=" + executionReport.ExecType
                    + " ●ExecTypeText=" + executionReport.ExecTypeText
                    + " ●ErrorCode=" + executionReport.ErrorCode
                    + " ●TimeInForce=" + executionReport.TimeInForce
                    + " ●TouchCondition=" + executionReport.TouchCondition
                    + " ●TrailingAmount=" + executionReport.TrailingAmount
                    + " ●TriggeredPrice=" + executionReport.TriggeredPrice
                    + " ●SlicedType=" + executionReport.GetItemData("SlicedType")
                    + " ●UserKey1=" + executionReport.UserKey1
                    + " ●UserKey2=" + executionReport.UserKey2
                    + " ●UserKey3=" + executionReport.UserKey3
                    + " ●SpreadType=" + spreadType);
                }
                else
                {
                    if (reportMap.ContainsKey(reportKey))
                    {
                        reportMap.Remove(reportKey);
                    }
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TradeAPI_OnExecutionReport] (" + ret + ") ReportID = " + strReportID);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Drains the report queue until TryDequeue fails, so reports added while the loop runs are
        /// picked up too. Each report goes to SendToReportUC in arrival order. An exception ends
        /// the drain, and any items not yet taken stay queued for the next call.
        /// </summary>
        public void DequeueReport()
        {
            try
            {
                while (true)
                {
                    RPTExecutionReport executionReport;
                    bool dequeued = executionReportQueue.TryDequeue(out executionReport);
                    if (!dequeued)
                    {
                        break;
                    }

                    SendToReportUC(executionReport, true, DispatcherPriority.Normal, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Drains queued account events. Each event carries a data type, an account mask
        /// ("broker-account" or empty) and a record count, and the switch reads count records of
        /// that type from the trade API. Event types not listed in the switch are dequeued and
        /// dropped.
        /// </summary>
        public void DequeueOnAccountUpdate()
        {
            try
            {
                while (true)
                {
                    OnAccountUpdateStruct queueItem;
                    bool dequeued = onAccountUpdateQueue.TryDequeue(out queueItem);
                    if (!dequeued)
                    {
                        break;
                    }

                    int type = queueItem.nType;
                    string mask = queueItem.AcctMask;
                    int count = queueItem.nCount;
                    switch (type)
                    {
                        // Margin records are keyed by broker-account. When the event has more than
                        // one record, the key also gets "-" plus CurrencyToClient, so each
                        // currency gets its own entry. Example: count 2 stores "B-A-cur1" and
                        // "B-A-cur2", while count 1 stores "B-A".
                        case (int)ADI_ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN:
                            for (int i = 0; i < count; i++)
                            {
                                ADIMargin ADIMargin = new ADIMargin();
                                TradeAPI.GetAccountData(type, i, mask, ADIMargin);
                                
                                if (count > 1)
                                {
                                    dict_accountMargin[ADIMargin.BrokerID + "-" + ADIMargin.Account + "-" + ADIMargin.CurrencyToClient] = ADIMargin;
                                }
                                else
                                {
                                    dict_accountMargin[ADIMargin.BrokerID + "-" + ADIMargin.Account] = ADIMargin;
                                }
                                
                                // A margin refresh message is sent when the mask is the current
                                // trading account, or one of its group members, or the account
                                // itself when it is not a group. These checks run once per record
                                // inside the loop.
                                if (m_trade_account != null && mask == m_trade_account.BrokerID + "-" + m_trade_account.Account)
                                {
                                    Func.SendMessage(this, Define.MessageType.CUSTOM_COMMAND, m_trade_account, "OptionSheets_UpdateMarginData");
                                }
                                
                                if (m_trade_account != null)
                                {
                                    if (accountGroupDetail.ContainsKey(m_trade_account.BrokerID + "-" + m_trade_account.Account))
                                    {
                                        foreach (string acct in accountGroupDetail[m_trade_account.BrokerID + "-" + m_trade_account.Account])
                                        {
                                            string[] acct_s = acct.Split(':');
                                            string sub = acct_s[0] + "-" + acct_s[1];
                                            if (mask == sub)
                                            {
                                                Func.SendMessage(this, Define.MessageType.CUSTOM_COMMAND, m_trade_account, "OptionSheets_UpdateMarginData");
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (mask == m_trade_account.BrokerID + "-" + m_trade_account.Account)
                                        {
                                            Func.SendMessage(this, Define.MessageType.CUSTOM_COMMAND, m_trade_account, "OptionSheets_UpdateMarginData");
                                        }
                                    }
                                }
                            }
                            break;
                        // Rebuilds the group maps from scratch. Each group key maps to its raw
                        // sub-account strings, which UpdatePositionData and the margin branch
                        // later split on ':'. dict_accountName is updated but not cleared, so
                        // names from earlier updates stay.
                        case (int)ADI_ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT_GROUP:
                            {
                                accountGroupMap.Clear();
                                accountGroupDetail.Clear();
                                List<string> list_broker_acc = new List<string>();
                                //這個類型表示下單帳號要配合組帳號下單，ADIAccount.GetSubAccountCount() & ADIAccount.GetSubAccountData(count)會有值
                                for (int i = 0; i < count; i++)
                                {
                                    ADIAccount ADIAccount = new ADIAccount();
                                    int ret = TradeAPI.GetAccountData(type, i, "", ADIAccount);
                                    accountGroupMap[ADIAccount.BrokerID + "-" + ADIAccount.Account] = ADIAccount;
                                    dict_accountName[ADIAccount.BrokerID + "-" + ADIAccount.Account] = ADIAccount.AccountName;
                                    list_broker_acc.Add(ADIAccount.BrokerID + "-" + ADIAccount.Account);
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "(Group) Account=" + ADIAccount.Account + " AccountName=" + ADIAccount.AccountName + " AccountType=" + ADIAccount.AccountType);
                                    int subCount = ADIAccount.GetSubAccountCount();
                                    List<string> list_sub_acct = new List<string>();
                                    for (int j = 0; j < subCount; j++)
                                    {
                                        string sub_acct = ADIAccount.GetSubAccountData(j);
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "(Group) Sub Account=" + sub_acct);
                                        list_sub_acct.Add(sub_acct);
                                    }
                                    accountGroupDetail[ADIAccount.BrokerID + "-" + ADIAccount.Account] = list_sub_acct;
                                }
                                // The combo box is changed through the control's Dispatcher,
                                // asynchronously. The list is captured by the closure and sorted
                                // only when the delegate runs. The combo box index matches the
                                // sorted list index because every key in the list was just added
                                // to accountGroupMap.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    cbx_acct.Items.Clear();
                                    list_broker_acc.Sort();
                                    foreach (string broker_acc in list_broker_acc)
                                    {
                                        if (accountGroupMap.ContainsKey(broker_acc))
                                        {
                                            string name = accountGroupMap[broker_acc].AccountName;
                                            if (name == "")
                                            {
                                                name = broker_acc;
                                            }
                                            cbx_acct.Items.Add(name);

                                            if (broker_acc == CustomConfig.LastSelectedBroker_Account)
                                            {
                                                //重新把原本的 m_trade_account 帳號選回來
                                                cbx_acct.SelectedIndex = list_broker_acc.IndexOf(broker_acc);
                                            }
                                        }
                                    }
                                    
                                    // With no saved match, the first entry is selected; if the
                                    // list is empty, index 0 is set on an empty combo box.
                                    if (cbx_acct.SelectedIndex == -1)
                                    {
                                        cbx_acct.SelectedIndex = 0;
                                    }
                                    UpdateAccounts(list_broker_acc);
                                }));
                            }
                            break;
                        // Rebuilds accountMap from records whose status is login success; other
                        // records are dropped. The first successful account becomes
                        // m_trade_account only when none is set yet, so a later update never
                        // replaces an existing choice here.
                        case (int)ADI_ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT:
                            {
                                accountMap.Clear();
                                List<string> list_broker_acc = new List<string>();
                                for (int i = 0; i < count; i++)
                                {
                                    ADIAccount ADIAccount = new ADIAccount();
                                    TradeAPI.GetAccountData(type, i, "", ADIAccount);
                                    if (ADIAccount.Status == (int)_ADI_ACCOUNT_STATUS.ACCOUNT_STATUS_LOGIN_SUCCESS)
                                    {
                                        if (m_trade_account == null)
                                        {
                                            m_trade_account = ADIAccount;
                                        }
                                        accountMap[ADIAccount.BrokerID + "-" + ADIAccount.Account] = ADIAccount;
                                        dict_accountName[ADIAccount.BrokerID + "-" + ADIAccount.Account] = ADIAccount.AccountName;
                                        list_broker_acc.Add(ADIAccount.BrokerID + "-" + ADIAccount.Account);

                                        // BrokerGroup is read only for the debug log.
                                        var BrokerGroup = ADIAccount.GetStringItem("BrokerGroup");
                                        //如果是以組帳號登入，這裡會告訴你哪幾個成員帳號 ex:成員1-帳號111,成員2-帳號222,成員3-帳號333
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] ACCOUNT_DATA_TYPE_ACCOUNT" 
                                                + " BrokerID=" + ADIAccount.BrokerID
                                                + " Account=" + ADIAccount.Account
                                                + " Status=" + ADIAccount.Status
                                                + " BrokerGroup=" + BrokerGroup);
                                    }
                                } 
                                foreach (string broker_acc in accountMap.Keys)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TradeAPI_OnAccountUpdate] ACCOUNT_DATA_TYPE_ACCOUNT broker_acc=" + broker_acc);
                                }
                                // Same combo box rebuild as the group branch, but driven by
                                // accountMap. It ends with UpdateAccounts2 instead of
                                // UpdateAccounts.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    cbx_acct.Items.Clear();
                                    list_broker_acc.Sort();
                                    foreach (string broker_acc in list_broker_acc)
                                    {
                                        if (accountMap.ContainsKey(broker_acc))
                                        {
                                            string name = accountMap[broker_acc].AccountName;
                                            if (name == "")
                                            {
                                                name = broker_acc;
                                            }
                                            cbx_acct.Items.Add(name);

                                            if (broker_acc == CustomConfig.LastSelectedBroker_Account)
                                            {
                                                //重新把原本的 m_trade_account 帳號選回來
                                                cbx_acct.SelectedIndex = list_broker_acc.IndexOf(broker_acc);
                                            }
                                        }
                                    }
                                    
                                    // If the saved account is not in the list, the first item is
                                    // selected. The trading account is set to the account of the
                                    // first sorted item.
                                    if (cbx_acct.SelectedIndex == -1)
                                    {
                                        cbx_acct.SelectedIndex = 0;
                                        if (list_broker_acc.Count > 0 && accountMap.ContainsKey(list_broker_acc[0]))
                                        {
                                            m_trade_account = accountMap[list_broker_acc[0]];
                                        }
                                    }
                                    UpdateAccounts2(list_broker_acc);
                                }));
                            }
                            break;
                        // Merges a batch of positions for one mask. An empty mask skips every
                        // record, so nothing is stored. Records with no symbol, or with zero long
                        // and zero short quantity, are skipped as well. Each record has its own
                        // try/catch, so one failing record does not stop the rest.
                        case (int)ADI_ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION:
                            {
                                List<string> list_symbol = new List<string>();

                                for (int i = 0; i < count; i++)
                                {
                                    try
                                    {
                                        if (mask == "")
                                        {
                                            continue;
                                        }

                                        ADIPosition ADIPosition = new ADIPosition();
                                        TradeAPI.GetAccountData(type, i, mask, ADIPosition);
                                        if (ADIPosition.Symbol == "")
                                        {
                                            continue;
                                        }

                                        if (ADIPosition.SumLongQty == 0 && ADIPosition.SumShortQty == 0)
                                        {
                                            continue;
                                        }

                                        // Only symbols kept in this batch enter list_symbol, and
                                        // that list drives the pruning step below.
                                        list_symbol.Add(ADIPosition.Symbol);
                                        string symbol = ADIPosition.Symbol;
                                        string broker_account = ADIPosition.BrokerID + "-" + ADIPosition.Account;
                                        // Positions are stored per "broker-account" from the
                                        // record itself. A new symbol replaces the previous entry
                                        // for that symbol.
                                        if (dict_account_position.ContainsKey(broker_account))
                                        {
                                            dict_account_position[broker_account][symbol] = ADIPosition;
                                        }
                                        else
                                        {
                                            Dictionary<string, ADIPosition> dict = new Dictionary<string, ADIPosition>();
                                            dict[symbol] = ADIPosition;
                                            dict_account_position[broker_account] = dict;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                                // Symbols stored under the mask but absent from this batch are
                                // removed. Example: stored {S1, S2} and a batch with only S1
                                // leaves {S1}. This step only finds entries when the mask equals
                                // the records' broker-account key.
                                if (dict_account_position.ContainsKey(mask))
                                {
                                    //移除沒有的部位
                                    foreach (string card in dict_account_position[mask].Keys.ToList())
                                    {
                                        if (!list_symbol.Contains(card))
                                        {
                                            dict_account_position[mask].Remove(card);
                                        }
                                    }
                                }

                                // The sheet is redrawn after every position batch, including
                                // batches that stored nothing, so pruned positions disappear from
                                // the page.
                                UpdatePositionData();
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An error outside a single position record ends this drain; any events still
                // queued wait for the next call.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
