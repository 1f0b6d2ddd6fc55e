/*
 * Handles quotes for the underlying stock and futures symbols held in list_underlying. Each
 * handler records the latest prices in shared dictionaries, works out which trailing part of the
 * displayed price changed since the previous tick, and searches list_strike for the at-the-money
 * strike. When the price equals a strike or lies between two neighbouring strikes, the handler
 * stores that strike index in dict_month_atm_index. It then queues a Background-priority pass on
 * the dispatcher that recolors the option tables on every tab, calls UpdateMonthATM with the
 * bracketing strikes, and may request a scroll. JumpToATM queues its scroll at ContextIdle, a
 * lower priority than Background, so a recolor pass already queued runs before the scroll.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;
using System.Windows.Controls;

namespace OptionSheets
{
    public partial class MainControl : SimpleSymbolWidget
    {
        /// <summary>
        /// Handles a stock underlying quote. Any symbol not in list_underlying returns at once, so
        /// quotes for other instruments never touch the price dictionaries or the ATM state.
        /// </summary>
        private void StockQuoteDataHandler(QuoteData quoteData)
        {
            if (!list_underlying.Contains(quoteData.Symbol))
                return;

            // A trading price of zero or below, which includes the long.MinValue no-value marker,
            // shows the reference price string instead. displayPrice is also the text that is
            // parsed later as the price for the ATM search.
            string displayPrice = string.Empty;
            if (quoteData.TradingPrice <= 0)
            {
                displayPrice = quoteData.ReferencePriceString;
            }
            else
            {
                displayPrice = quoteData.TradingPriceString;
            }

            // percent and upDown are set below from the change against the previous trading price.
            // upDown becomes 1 for a rise and 2 for a fall, and stays -1 when the price is
            // unchanged or there is no earlier price.
            string percent = "";
            long lastTradingPrice = 0;
            long tradingPrice = quoteData.TradingPrice;
            int upDown = -1;

            // Only a positive trading price is compared and remembered, so this handler never
            // writes a zero or negative entry into dict_symbol_tradingPrice.
            if (tradingPrice > 0)
            {
                // On the first quote for a symbol there is no earlier entry, so no comparison is
                // made and the price is only stored at the end of this block.
                if (dict_symbol_tradingPrice.TryGetValue(quoteData.Symbol, out lastTradingPrice))
                {
                    long diff = tradingPrice - lastTradingPrice;
                    if (diff > 0)
                        upDown = 1;
                    else if (diff < 0)
                        upDown = 2;

                    if (diff != 0)
                    {
                        // Formats the previous price with Util.ConvertToDisplay2 so it can be
                        // compared character by character with displayPrice. A long.MinValue entry
                        // gives an empty string, whose length differs and so selects the whole new
                        // text.
                        string strTemp = lastTradingPrice == long.MinValue ? "" : Util.ConvertToDisplay2(quoteData.Symbol, lastTradingPrice);
                        var l1 = displayPrice.Length;
                        var l2 = strTemp.Length;

                        // diffIndex marks the first changed character of displayPrice. Example:
                        // previous "101.10" and new "101.25" are both 6 long and first differ at
                        // index 4, so percent becomes "25". From "99.95" to "100.05" the lengths
                        // differ, so diffIndex is 0 and percent is the whole new string.
                        int diffIndex = -1;
                        // 길이가 같을 때 비교
                        if (l1 == l2)
                        {
                            var arrA = displayPrice.ToArray();
                            var arrB = strTemp.ToArray();
                            // If both strings are identical even though the raw prices differ, no
                            // index is found, diffIndex stays -1 and percent stays empty.
                            for (var i = 0; i < l1; i++)
                            {
                                if (arrA[i] != arrB[i])
                                {
                                    diffIndex = i;
                                    break;
                                }
                            }
                        }
                        else // 길이가 다르면 가장 긴 쪽에서 0부터 시작함.
                        {
                            diffIndex = 0;
                        }

                        if (diffIndex >= 0)
                        {
                            percent = displayPrice.Substring(diffIndex);
                        }
                    }
                }

                // Stores the current price after the comparison, so the next quote for this symbol
                // is compared against this one.
                dict_symbol_tradingPrice[quoteData.Symbol] = tradingPrice;
            }

            // percent is cut from displayPrice by Substring to its end, so it is kept only while
            // it is a trailing part of displayPrice.
            if (percent != "")
            {
                if (!displayPrice.EndsWith(percent))
                {
                    percent = "";
                }
            }

            if (list_underlying.Contains(quoteData.Symbol))
            {
                // Stores the raw trading price and turns the long.MinValue marker into 0. The
                // futures handler fills the same dictionary.
                dict_tradingPrice_long[quoteData.Symbol] = quoteData.TradingPrice == long.MinValue ? 0 : quoteData.TradingPrice;
            }
            // The reference price is stored even when there was a trade, with the same
            // long.MinValue-to-0 conversion.
            dict_referencePrice_long[quoteData.Symbol] = quoteData.ReferencePrice == long.MinValue ? 0 : quoteData.ReferencePrice;

            decimal price;
            // If displayPrice does not parse as a decimal, this quote sets no ATM index, queues no
            // recoloring and makes no UpdateMonthATM call.
            if (Decimal.TryParse(displayPrice, out price))
            {
                // Walks list_strike from index 0 and takes it as ascending. The first strike equal
                // to price, or the lower strike of the first pair that brackets price, becomes the
                // ATM index. Example: with strikes 95, 100 and 105, price 102.5 stops at i = 1 and
                // price 105 stops at i = 2. A price below the first strike or above the last one
                // matches nothing.
                for (int i = 0; i < list_strike.Count; i++)
                {
                    if (list_strike[i] == price)
                    {
                        // Keeps the ATM strike index under the underlying's symbol.
                        dict_month_atm_index[quoteData.Symbol] = i;

                        // The rows belong to WPF controls, so the recoloring is posted to the
                        // Dispatcher at Background priority and runs later. The closure reads i
                        // and price, and both stay fixed because the method returns right after
                        // this branch.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            // Any exception in the pass is logged and ends the pass for the
                            // remaining tabs. Examples are a tab item that is not a TabItem, or a
                            // row group with fewer than five rows.
                            try
                            {
                                foreach (var tabItem in PART_OptionQuoteView.tabControl.Items)
                                {
                                    // A tab holds either a horizontal UserControlQuoteTable or a
                                    // vertical UserControlQuoteTableVertical. A tab with any other
                                    // content matches neither check and is skipped.
                                    var viewer = (tabItem as TabItem).Content as UserControlQuoteTable;
                                    var viewer2 = (tabItem as TabItem).Content as UserControlQuoteTableVertical;

                                    if (viewer != null)
                                    {
                                        // datas is read in groups of five rows. A group starts at
                                        // each index divisible by 5, and the four rows after it
                                        // are recolored, so datas.Count must be a multiple of 5 or
                                        // the j + 4 access throws.
                                        for (int j = 0; j < viewer.datas.Count; j++)
                                        {
                                            if (j % 5 == 0)
                                            {
                                                // For each of 50 positions, rows j+1 and j+2 get
                                                // colour 0 at positions up to and including the ATM
                                                // index and colour 1 after it. Rows j+3 and j+4 get
                                                // the opposite. Example: with i = 1, positions 0 and
                                                // 1 of rows j+1 and j+2 get 0, and positions 2 to 49
                                                // get 1.
                                                for (int x = 0; x < 50; x++)
                                                {
                                                    if (x <= i)
                                                    {
                                                        viewer.datas[j + 1].SetColor2(x, 0);
                                                        viewer.datas[j + 2].SetColor2(x, 0);
                                                        viewer.datas[j + 3].SetColor2(x, 1);
                                                        viewer.datas[j + 4].SetColor2(x, 1);
                                                    }
                                                    else
                                                    {
                                                        viewer.datas[j + 1].SetColor2(x, 1);
                                                        viewer.datas[j + 2].SetColor2(x, 1);
                                                        viewer.datas[j + 3].SetColor2(x, 0);
                                                        viewer.datas[j + 4].SetColor2(x, 0);
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    else if(viewer2 != null)
                                    {
                                        // Each month has its own list of rows, and every month
                                        // list is recolored against the same underlying price.
                                        foreach (ObservableCollection<QuoteTableVerticalData> list in viewer2.m_dicMonth2data.Values)
                                        {
                                            // after becomes true at the first row whose strike is
                                            // above price, and the rule assumes rows run in rising
                                            // strike order. A row with StrikePrice 0 takes the
                                            // colours of the side it sits on: before that row it
                                            // matches strikes at or below price, after it it
                                            // matches strikes above.
                                            var after = false;
                                            foreach (var data in list)
                                            {
                                                if (data.StrikePrice == 0)
                                                {
                                                    if (!after)
                                                    {
                                                        data.SetColor2(0, 0);
                                                        data.SetColor2(1, 0);
                                                        data.SetColor2(3, 1);
                                                        data.SetColor2(4, 1);
                                                    }
                                                    else
                                                    {
                                                        data.SetColor2(0, 1);
                                                        data.SetColor2(1, 1);
                                                        data.SetColor2(3, 0);
                                                        data.SetColor2(4, 0);
                                                    }
                                                }
                                                else if (data.StrikePrice <= price)
                                                {
                                                    // For a strike at or below price, columns 0 and 1
                                                    // get colour 0 and columns 3 and 4 get colour 1.
                                                    // Column 2 is not changed.
                                                    data.SetColor2(0, 0);
                                                    data.SetColor2(1, 0);
                                                    data.SetColor2(3, 1);
                                                    data.SetColor2(4, 1);
                                                }
                                                else
                                                {
                                                    // A strike above price flips both colour pairs and
                                                    // sets after, so later zero-strike rows follow this
                                                    // side.
                                                    after = true;
                                                    data.SetColor2(0, 1);
                                                    data.SetColor2(1, 1);
                                                    data.SetColor2(3, 0);
                                                    data.SetColor2(4, 0);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ee)
                            {
                                // Errors are logged with this control as the source instead of
                                // escaping into the dispatcher.
                                logger.Error(this, ee);
                            }
                        }));

                        // Passes the ATM strike and the next strike up. At the last index there is
                        // no next strike, so the same strike is passed twice: with strikes 95, 100
                        // and 105 and price 105, both are 105. This handler always passes an empty
                        // month string.
                        UpdateMonthATM(list_strike[i], i + 1 >= list_strike.Count ? list_strike[i] : list_strike[i + 1], price, "");

                        // This branch does not clear needJumpToATM itself. JumpToATM's queued
                        // action clears it when a horizontal table tab exists, so until that
                        // action runs, each further exact-match quote queues another jump.
                        if (needJumpToATM)
                        {
                            JumpToATM(i);
                        }

                        // Returns after the first match, so each quote produces one ATM index and
                        // one recolor pass.
                        return;
                    }
                    else if (i < list_strike.Count - 1 && list_strike[i] < price && price < list_strike[i + 1])
                    {
                        // The price lies strictly between two strikes. The lower strike's index
                        // becomes the ATM index, and the recoloring below is the same as for an
                        // exact match.
                        dict_month_atm_index[quoteData.Symbol] = i;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            try
                            {
                                foreach (var tabItem in PART_OptionQuoteView.tabControl.Items)
                                {
                                    var viewer = (tabItem as TabItem).Content as UserControlQuoteTable;
                                    var viewer2 = (tabItem as TabItem).Content as UserControlQuoteTableVertical;

                                    if (viewer != null)
                                    {
                                        for (int j = 0; j < viewer.datas.Count; j++)
                                        {
                                            if (j % 5 == 0)
                                            {
                                                for (int x = 0; x < 50; x++)
                                                {
                                                    if (x <= i)
                                                    {
                                                        viewer.datas[j + 1].SetColor2(x, 0);
                                                        viewer.datas[j + 2].SetColor2(x, 0);
                                                        viewer.datas[j + 3].SetColor2(x, 1);
                                                        viewer.datas[j + 4].SetColor2(x, 1);
                                                    }
                                                    else
                                                    {
                                                        viewer.datas[j + 1].SetColor2(x, 1);
                                                        viewer.datas[j + 2].SetColor2(x, 1);
                                                        viewer.datas[j + 3].SetColor2(x, 0);
                                                        viewer.datas[j + 4].SetColor2(x, 0);
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    else if (viewer2 != null)
                                    {
                                        foreach (ObservableCollection<QuoteTableVerticalData> list in viewer2.m_dicMonth2data.Values)
                                        {
                                            var after = false;
                                            foreach (var data in list)
                                            {
                                                if (data.StrikePrice == 0)
                                                {
                                                    if (!after)
                                                    {
                                                        data.SetColor2(0, 0);
                                                        data.SetColor2(1, 0);
                                                        data.SetColor2(3, 1);
                                                        data.SetColor2(4, 1);
                                                    }
                                                    else
                                                    {
                                                        data.SetColor2(0, 1);
                                                        data.SetColor2(1, 1);
                                                        data.SetColor2(3, 0);
                                                        data.SetColor2(4, 0);
                                                    }
                                                }
                                                else if (data.StrikePrice <= price)
                                                {
                                                    data.SetColor2(0, 0);
                                                    data.SetColor2(1, 0);
                                                    data.SetColor2(3, 1);
                                                    data.SetColor2(4, 1);
                                                }
                                                else
                                                {
                                                    after = true;
                                                    data.SetColor2(0, 1);
                                                    data.SetColor2(1, 1);
                                                    data.SetColor2(3, 0);
                                                    data.SetColor2(4, 0);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ee)
                            {
                                logger.Error(this, ee);
                            }
                        }));

                        // The bracketing test required i < Count - 1, so i + 1 always exists here,
                        // and the strikes just below and above price are passed.
                        UpdateMonthATM(list_strike[i], i + 1 >= list_strike.Count ? list_strike[i] : list_strike[i + 1], price, "");

                        if (needJumpToATM)
                        {
                            // Clears the flag before jumping, so later quotes do not queue more
                            // jumps.
                            needJumpToATM = false;
                            JumpToATM(i);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a futures underlying quote. It follows the stock handler's steps, but builds the
        /// display text itself, also stores the settlement price, and recolors only the tables that
        /// belong to this future.
        /// </summary>
        private void FutureQuoteDataHandler(QuoteData quoteData)
        {
            if (!list_underlying.Contains(quoteData.Symbol))
                return;

            // Formats the price with Util.ConvertToDisplay2 and uses "-" for the long.MinValue
            // marker. A trading price of zero or below falls back to the reference price. A "-"
            // text later fails Decimal.TryParse, so that quote does no ATM work.
            string displayPrice = quoteData.TradingPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(quoteData.Symbol, quoteData.TradingPrice);
            if (quoteData.TradingPrice <= 0)
                displayPrice = quoteData.ReferencePrice == long.MinValue ? "-" : Util.ConvertToDisplay2(quoteData.Symbol, quoteData.ReferencePrice);

            string percent = ""; ;
            long lastTradingPrice = 0;
            long tradingPrice = quoteData.TradingPrice;
            int upDown = -1;

            if (tradingPrice > 0)
            {
                // Same previous-price comparison as the stock handler. A first quote only stores
                // the price, and a changed price puts the changed trailing part of displayPrice
                // into percent.
                if (dict_symbol_tradingPrice.TryGetValue(quoteData.Symbol, out lastTradingPrice))
                {
                    long diff = tradingPrice - lastTradingPrice;
                    if (diff > 0)
                        upDown = 1;
                    else if (diff < 0)
                        upDown = 2;

                    if (diff != 0)
                    {
                        // Both strings come from Util.ConvertToDisplay2 here, so unchanged
                        // characters line up position by position when the lengths are equal.
                        string strTemp = lastTradingPrice == long.MinValue ? "" : Util.ConvertToDisplay2(quoteData.Symbol, lastTradingPrice);
                        var l1 = displayPrice.Length;
                        var l2 = strTemp.Length;

                        int diffIndex = -1;
                        // 길이가 같을 때 비교
                        if (l1 == l2)
                        {
                            var arrA = displayPrice.ToArray();
                            var arrB = strTemp.ToArray();
                            for (var i = 0; i < l1; i++)
                            {
                                if (arrA[i] != arrB[i])
                                {
                                    diffIndex = i;
                                    break;
                                }
                            }
                        }
                        else // 길이가 다르면 가장 긴 쪽에서 0부터 시작함.
                        {
                            diffIndex = 0;
                        }

                        if (diffIndex >= 0)
                        {
                            percent = displayPrice.Substring(diffIndex);
                        }
                    }
                }

                // Stores the price after the comparison, so the next tick for this future compares
                // against it.
                dict_symbol_tradingPrice[quoteData.Symbol] = tradingPrice;
            }

            if (percent != "")
            {
                if (!displayPrice.EndsWith(percent))
                {
                    percent = "";
                }
            }
            // The method already returned for symbols outside list_underlying, so the trading
            // price is stored with no further check. The settlement price is stored only by this
            // handler.
            dict_tradingPrice_long[quoteData.Symbol] = quoteData.TradingPrice == long.MinValue ? 0 : quoteData.TradingPrice;
            dict_settlementPrice_long[quoteData.Symbol] = quoteData.SettlementPrice == long.MinValue ? 0 : quoteData.SettlementPrice;
            dict_referencePrice_long[quoteData.Symbol] = quoteData.ReferencePrice == long.MinValue ? 0 : quoteData.ReferencePrice;

            decimal price;
            // A "-" or other unparsable text ends the handler here, with no ATM index, recoloring
            // or jump.
            if (Decimal.TryParse(displayPrice, out price))
            {
                // Same ascending-strike search as the stock handler: an exact strike, or the lower
                // strike of a bracketing pair, becomes the ATM index.
                for (int i = 0; i < list_strike.Count; i++)
                {
                    if (list_strike[i] == price)
                    {
                        dict_month_atm_index[quoteData.Symbol] = i;

                        // Queues the recolor pass at Background priority. The closure reads the
                        // fixed i, price and quoteData, because the method returns right after
                        // this branch.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            try
                            {
                                foreach (var tabItem in PART_OptionQuoteView.tabControl.Items)
                                {
                                    var viewer = (tabItem as TabItem).Content as UserControlQuoteTable;
                                    var viewer2 = (tabItem as TabItem).Content as UserControlQuoteTableVertical;

                                    if (viewer != null)
                                    {
                                        for (int j = 0; j < viewer.datas.Count; j++)
                                        {
                                            if (j % 5 == 0)
                                            {
                                                // Finds the first subscribed symbol that starts with
                                                // "TC.O." and contains the group's Month text from
                                                // row j+1. This ties the group to the option symbols
                                                // it shows.
                                                var date = viewer.datas[j + 1].Month;
                                                var symbol = "";
                                                foreach (var s in list_sub_symbol)
                                                {
                                                    if (s.StartsWith("TC.O.") && s.Contains(date))
                                                    {
                                                        symbol = s;
                                                        break;
                                                    }
                                                }

                                                // Recolors the group only when Util.GetUnderlying of
                                                // that option symbol equals this future's symbol.
                                                // When no subscription matched, the empty string is
                                                // passed instead, and the group is recolored only if
                                                // that result equals the symbol.
                                                if (Util.GetUnderlying(symbol) == quoteData.Symbol)
                                                {
                                                    for (int x = 0; x < 50; x++)
                                                    {
                                                        if (x <= i)
                                                        {
                                                            viewer.datas[j + 1].SetColor2(x, 0);
                                                            viewer.datas[j + 2].SetColor2(x, 0);
                                                            viewer.datas[j + 3].SetColor2(x, 1);
                                                            viewer.datas[j + 4].SetColor2(x, 1);
                                                        }
                                                        else
                                                        {
                                                            viewer.datas[j + 1].SetColor2(x, 1);
                                                            viewer.datas[j + 2].SetColor2(x, 1);
                                                            viewer.datas[j + 3].SetColor2(x, 0);
                                                            viewer.datas[j + 4].SetColor2(x, 0);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if(viewer2 != null)
                                    {
                                        // Takes the fifth dot-separated part of the symbol (index
                                        // 4) as its month key; for "p0.p1.p2.p3.p4" the key is
                                        // "p4". A symbol with fewer than five parts, or whose
                                        // fifth part contains "HOT", recolors no vertical list.
                                        var tmp = quoteData.Symbol.Split('.');
                                        if (tmp.Length > 4 && !tmp[4].Contains("HOT"))
                                        {
                                            // Only the month list whose key equals that part is
                                            // recolored, with the same after-flag rule as the
                                            // stock handler.
                                            foreach (var key in viewer2.m_dicMonth2data.Keys)
                                            {
                                                if (key == tmp[4])
                                                {
                                                    var after = false;
                                                    foreach (var data in viewer2.m_dicMonth2data[key])
                                                    {
                                                        if (data.StrikePrice == 0)
                                                        {
                                                            if (!after)
                                                            {
                                                                data.SetColor2(0, 0);
                                                                data.SetColor2(1, 0);
                                                                data.SetColor2(3, 1);
                                                                data.SetColor2(4, 1);
                                                            }
                                                            else
                                                            {
                                                                data.SetColor2(0, 1);
                                                                data.SetColor2(1, 1);
                                                                data.SetColor2(3, 0);
                                                                data.SetColor2(4, 0);
                                                            }
                                                        }
                                                        else if (data.StrikePrice <= price)
                                                        {
                                                            data.SetColor2(0, 0);
                                                            data.SetColor2(1, 0);
                                                            data.SetColor2(3, 1);
                                                            data.SetColor2(4, 1);
                                                        }
                                                        else
                                                        {
                                                            after = true;
                                                            data.SetColor2(0, 1);
                                                            data.SetColor2(1, 1);
                                                            data.SetColor2(3, 0);
                                                            data.SetColor2(4, 0);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ee)
                            {
                                logger.Error(this, ee);
                            }
                        }));

                        // The jump is tied to HotMonth. The flag is cleared and JumpToATM is
                        // called only when HotMonth is set, equals this symbol's fifth part, and a
                        // jump is pending.
                        if (HotMonth != "")
                        {
                            var tmp = quoteData.Symbol.Split('.');
                            if (tmp.Length > 4 && HotMonth == tmp[4])
                            {
                                if (needJumpToATM)
                                {
                                    needJumpToATM = false;
                                    JumpToATM(i);
                                }
                            }
                        }

                        // Only symbols with a fifth part that does not contain "HOT" are passed to
                        // UpdateMonthATM. The other symbols have still stored their ATM index and
                        // queued horizontal recoloring above.
                        var tmpSymbol = quoteData.Symbol.Split('.');
                        if (tmpSymbol.Length > 4 && !tmpSymbol[4].Contains("HOT"))
                        {
                            // Passes the month part, the ATM strike and the next strike up. At the
                            // end of list_strike, the last strike is passed twice.
                            UpdateMonthATM(list_strike[i], i + 1 >= list_strike.Count ? list_strike[i] : list_strike[i + 1], price, tmpSymbol[4]);
                        }

                        // Returns after the first match, so each quote gives one ATM index and at
                        // most one recolor pass and one jump.
                        return;
                    }
                    else if (i < list_strike.Count - 1 && list_strike[i] < price && price < list_strike[i + 1])
                    {
                        // The price lies strictly between strikes i and i + 1. The lower index is
                        // stored, and the rest repeats the exact-match steps.
                        dict_month_atm_index[quoteData.Symbol] = i;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            try
                            {
                                foreach (var tabItem in PART_OptionQuoteView.tabControl.Items)
                                {
                                    var viewer = (tabItem as TabItem).Content as UserControlQuoteTable;
                                    var viewer2 = (tabItem as TabItem).Content as UserControlQuoteTableVertical;

                                    if (viewer != null)
                                    {
                                        for (int j = 0; j < viewer.datas.Count; j++)
                                        {
                                            if (j % 5 == 0)
                                            {
                                                // The same option-symbol lookup by the group's Month
                                                // text decides whether this horizontal group belongs
                                                // to the future.
                                                var symbol = "";
                                                var date = viewer.datas[j + 1].Month;
                                                foreach (var s in list_sub_symbol)
                                                {
                                                    if (s.StartsWith("TC.O.") && s.Contains(date))
                                                    {
                                                        symbol = s;
                                                        break;
                                                    }
                                                }

                                                if (Util.GetUnderlying(symbol) == quoteData.Symbol)
                                                {
                                                    for (int x = 0; x < 50; x++)
                                                    {
                                                        if (x <= i)
                                                        {
                                                            viewer.datas[j + 1].SetColor2(x, 0);
                                                            viewer.datas[j + 2].SetColor2(x, 0);
                                                            viewer.datas[j + 3].SetColor2(x, 1);
                                                            viewer.datas[j + 4].SetColor2(x, 1);
                                                        }
                                                        else
                                                        {
                                                            viewer.datas[j + 1].SetColor2(x, 1);
                                                            viewer.datas[j + 2].SetColor2(x, 1);
                                                            viewer.datas[j + 3].SetColor2(x, 0);
                                                            viewer.datas[j + 4].SetColor2(x, 0);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (viewer2 != null)
                                    {
                                        // The same fifth-part rule picks the single vertical month
                                        // list to recolor.
                                        var tmp = quoteData.Symbol.Split('.');
                                        if (tmp.Length > 4 && !tmp[4].Contains("HOT"))
                                        {
                                            foreach (var key in viewer2.m_dicMonth2data.Keys)
                                            {
                                                if (key == tmp[4])
                                                {
                                                    var after = false;
                                                    foreach (var data in viewer2.m_dicMonth2data[key])
                                                    {
                                                        if (data.StrikePrice == 0)
                                                        {
                                                            if (!after)
                                                            {
                                                                data.SetColor2(0, 0);
                                                                data.SetColor2(1, 0);
                                                                data.SetColor2(3, 1);
                                                                data.SetColor2(4, 1);
                                                            }
                                                            else
                                                            {
                                                                data.SetColor2(0, 1);
                                                                data.SetColor2(1, 1);
                                                                data.SetColor2(3, 0);
                                                                data.SetColor2(4, 0);
                                                            }
                                                        }
                                                        else if (data.StrikePrice <= price)
                                                        {
                                                            data.SetColor2(0, 0);
                                                            data.SetColor2(1, 0);
                                                            data.SetColor2(3, 1);
                                                            data.SetColor2(4, 1);
                                                        }
                                                        else
                                                        {
                                                            after = true;
                                                            data.SetColor2(0, 1);
                                                            data.SetColor2(1, 1);
                                                            data.SetColor2(3, 0);
                                                            data.SetColor2(4, 0);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ee)
                            {
                                logger.Error(this, ee);
                            }
                        }));

                        // The same HotMonth condition decides whether this bracketing match
                        // requests the pending jump.
                        if (HotMonth != "")
                        {
                            var tmp = quoteData.Symbol.Split('.');
                            if (tmp.Length > 4 && HotMonth == tmp[4])
                            {
                                if (needJumpToATM)
                                {
                                    needJumpToATM = false;
                                    JumpToATM(i);
                                }
                            }
                        }

                        // Here list_strike[i + 1] always exists, so UpdateMonthATM gets the
                        // strikes just below and above price for the month part.
                        var tmpSymbol = quoteData.Symbol.Split('.');
                        if (tmpSymbol.Length > 4 && !tmpSymbol[4].Contains("HOT"))
                        {
                            UpdateMonthATM(list_strike[i], i + 1 >= list_strike.Count ? list_strike[i] : list_strike[i + 1], price, tmpSymbol[4]);
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls every horizontal quote table to a strike index. The default -1 reuses the index
        /// already kept in m_index, so a caller can repeat the last jump without knowing it.
        /// </summary>
        private void JumpToATM(int index = -1)
        {
            if (index >= 0)
            {
                // Stores a non-negative index so later calls without an argument scroll to it.
                m_index = index;
            }
            // Posted at ContextIdle, which runs after Background work, so recolor passes already
            // queued finish first. m_index is read when the action runs, so an index set by a
            // later call before then is the one used.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                foreach (var tabItem in PART_OptionQuoteView.tabControl.Items)
                {
                    var tab = (tabItem as TabItem);
                    // Tabs whose content has not been created are skipped.
                    if (tab.Content != null)
                    {
                        var viewer = tab.Content as UserControlQuoteTable;
                        if (viewer != null)
                        {
                            // The flag is cleared only when at least one horizontal table exists.
                            // With only vertical tables the jump request stays pending.
                            needJumpToATM = false;
                            // Each horizontal table gets the same strike index. Vertical tables
                            // are not scrolled by this method.
                            viewer.JumpToATM(m_index);
                        }
                    }
                }
            }));
        }
    }
}
