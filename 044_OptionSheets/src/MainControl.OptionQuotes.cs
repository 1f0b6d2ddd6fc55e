/*
 * Turns each incoming option quote into updates of the quote grid and of per-symbol caches. Quotes
 * are queued on one chained task, so their updates run one after another in arrival order, away
 * from the thread that delivered them. Each update compares the trade price with the previous
 * trade of the same symbol, caches limits, mid price, trade quantity and five-level depth, and
 * works out grid colours with GetColorType. It parses the symbol into strike and month to find the
 * cell, then writes the Bid_Ask, TradingPrice_IV, TimeValue, BIV_SIV and BIV_SIV_Change sections
 * into either the per-month column tables or the vertical tables. CalcInnerValue and CalcTimeValue
 * produce the time values, and ResetIV snapshots dict_iv into dict_reset_iv, the baseline that
 * ResetIVAlert compares against.
 */
using Prism.Commands;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : SimpleSymbolWidget
    {
        /// <summary>
        /// Last positive trading price seen per symbol, used to decide the up/down colour and the
        /// changed suffix of the next trade price.
        /// </summary>
        private Dictionary<string, long> dict_symbol_tradingPrice = new Dictionary<string, long>();

        /// <summary>
        /// Quote updates are chained one after another on this task, in arrival order.
        /// </summary>
        private Task quoteTask = Task.FromResult(0);
        /// <summary>
        /// Guards the read-and-replace of quoteTask. Without it, two handlers running at the same
        /// moment could both continue from the same previous task, and their updates could then run
        /// side by side instead of in sequence.
        /// </summary>
        private readonly object quoteTaskLock = new object();


        /// <summary>
        /// Called once per quote. It only appends a continuation and returns, so it takes no time
        /// on the caller's thread and reports nothing back. Every later step, including the
        /// volume-alert reset, runs inside that continuation.
        /// </summary>
        private void OptionQuoteDataHandler(QuoteData quoteData)
        {
            // The whole update runs on a thread-pool task, so this handler returns at once, and
            // the fields below are read and written from those tasks rather than from the caller's
            // thread.
            lock (quoteTaskLock)
            {
            // The continuation is created without options, so it runs whether the previous update
            // finished normally or threw. A quote whose strike lookup fails does not stop the
            // quotes queued after it. The lambda captures this call's quoteData.
            quoteTask = quoteTask.ContinueWith(previous =>
            {
                // Quotes for symbols that are not in the subscription list are dropped before any
                // cache is touched.
                if (!list_sub_symbol.Contains(quoteData.Symbol))
                {
                    // Returning here ends only this quote's update. The chain goes on with the
                    // next quote.
                    return;
                }
                
                // The flag is only ever set to true here and never cleared, so it records that at
                // least one subscribed quote has arrived.
                if (!quoteReceived)
                {
                    quoteReceived = true;
                }

                // 成交價
                string trading_price = quoteData.TradingPriceString;
                // 報價深度更新時，因回復排隊資料而產生成交價格階梯變動的漲/跌幅
                string replayRemaining = "";
                // 報價深度更新時，因回復排隊資料而產生成交價格階梯變動的漲/跌幅(需判別大小，是漲還是跌)
                long replayRemaining_long = 0;

                // The raw long decides the direction of the move, while the display string
                // trading_price is used to find which digits changed. Both come from the same
                // quote.
                long trading_price_long = quoteData.TradingPrice;
                // Stays -1 for the first trade of a symbol, for a non-positive price and for an
                // unchanged price. The grid writes below skip the colour-change call in all three
                // cases.
                int tradingPriceChange_color = -1;
                // Only positive trade prices are compared and remembered. A 0 or negative price
                // leaves the previous value in place, so the next real trade is compared with the
                // last real one.
                if (trading_price_long > 0)
                {
                    // The first positive trade of a symbol has no stored price, so no colour and
                    // no change text are produced for it. Its price is still stored below.
                    if (dict_symbol_tradingPrice.TryGetValue(quoteData.Symbol, out long lastTradingPrice))
                    {
                        // The difference is taken in raw units. Only its sign is used for the
                        // colour, and only whether it is zero decides if the suffix is worked out.
                        long diff = trading_price_long - lastTradingPrice;
                        if (diff > 0)
                        {
                            // 1 = price up and 2 = price down versus the previous trade; -1 means
                            // no comparison was possible or the price was unchanged, and then no
                            // change colour is set.
                            tradingPriceChange_color = 1;
                        }
                        else if (diff < 0)
                        {
                            tradingPriceChange_color = 2;
                        }

                        // An unchanged raw price produces no change text, so the change cell keeps
                        // whatever it showed before.
                        if (diff != 0)
                        {
                            // Works out which trailing part of the displayed trade price changed.
                            // When old and new strings have the same length, the suffix starts at
                            // the first differing character: last "105.5" and new "106.0" differ
                            // first at index 2, giving "6.0". When the lengths differ, the whole
                            // new string is used. When the strings are identical even though the
                            // raw values differ, commonLength stays -1 and no change text is
                            // produced.
                            string last_string = lastTradingPrice == long.MinValue ? "" : Util.ConvertToDisplay2(quoteData.Symbol, lastTradingPrice, true);
                            // The previous price is turned back into text with the same symbol's
                            // display conversion, so that both strings can be compared character
                            // by character.
                            int thisLength = trading_price.Length;
                            int lastLength = last_string.Length;
                            // Holds the length of the unchanged prefix once a difference is found.
                            // A negative value means no position was chosen.
                            int commonLength = -1;
                            // Only strings of the same length are compared digit by digit. A
                            // different length, such as "99.5" becoming "100.0", gives
                            // commonLength 0, so the whole new price is taken as changed.
                            if (thisLength == lastLength)
                            {
                                char[] thisPriceChars = trading_price.ToArray();
                                char[] lastPriceChars = last_string.ToArray();
                                // Stops at the first differing character. Characters after it are
                                // not compared, because everything from that point on counts as
                                // changed.
                                for (int charIndex = 0; charIndex < thisLength; charIndex++)
                                {
                                    char thisC = thisPriceChars[charIndex];
                                    char lastC = lastPriceChars[charIndex];
                                    if (thisC != lastC)
                                    {
                                        // The index of the first difference is the length of the
                                        // part both prices share.
                                        commonLength = charIndex;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                commonLength = 0;
                            }

                            if (commonLength >= 0)
                            {
                                // Takes the tail from the first changed character to the end.
                                // Example: "17450" after "17400" gives "50".
                                replayRemaining = trading_price.Substring(commonLength);
                            }
                        }
                    }

                    // The store happens after the comparison, so the next positive trade is
                    // compared with this one. Non-positive prices never reach this line.
                    dict_symbol_tradingPrice[quoteData.Symbol] = trading_price_long;
                }

                // Keeps the change text only if it is really the tail of the current price string;
                // otherwise the change cell is left untouched.
                if (replayRemaining != "" && !trading_price.EndsWith(replayRemaining))
                {
                    // Clearing it makes the SetDataChange calls below skip this quote.
                    replayRemaining = "";
                }


                // 買價
                string bid = quoteData.BidString;
                string ask = quoteData.AskString;
                // long.MinValue marks a missing limit. It is stored as 0, but GetColorType below
                // still receives the raw values and treats both forms as "no limits".
                long upper = quoteData.UpperLimitPrice == long.MinValue ? 0 : quoteData.UpperLimitPrice;
                // Both limits are cached with missing values stored as 0, whatever branch the grid
                // code below takes.
                long lower = quoteData.LowerLimitPrice == long.MinValue ? 0 : quoteData.LowerLimitPrice;

                dict_upperLimitPrice_long[quoteData.Symbol] = upper;
                dict_lowerLimitPrice_long[quoteData.Symbol] = lower;

                // A negative trade quantity is treated as 0.
                int lastQuantity = quoteData.TradeQuantity < 0 ? 0 : quoteData.TradeQuantity;
                // 中間價
                string mid = Util.CalcMidPrice(quoteData.Symbol, bid, ask, trading_price);

                // The mid price is cached for every accepted quote, even one whose strike or month
                // has no grid cell.
                dict_mid[quoteData.Symbol] = mid;

                // The volume alert is reset only when the last trade quantity differs from the
                // stored one, or on the first quote for the symbol.
                if (!dict_tradQuantity.ContainsKey(quoteData.Symbol) || dict_tradQuantity[quoteData.Symbol] != lastQuantity)
                {
                    // The new quantity is stored before the reset because the single-symbol path
                    // of ResetVolumeAlert reads it from dict_tradQuantity. Calling it first would
                    // compare the old quantity with the limit.
                    dict_tradQuantity[quoteData.Symbol] = lastQuantity;

                    // With a non-empty symbol, ResetVolumeAlert runs inline on this task and
                    // recomputes the volume flags of this one contract in both table layouts.
                    ResetVolumeAlert(quoteData.Symbol);
                }

                // Type 1 lets the limit colours 3 and 4 appear. Example with reference 100, upper
                // 110 and lower 90: a bid of 110 gives 3, 95 gives 2, and 100 gives 0.
                int bid_color = GetColorType(1, quoteData.Bid, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                int ask_color = GetColorType(1, quoteData.Ask, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                // The high and low colours are not drawn here. They are only cached further down,
                // in dict_high_color and dict_low_color.
                int high_color = GetColorType(1, quoteData.HighPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                int low_color = GetColorType(1, quoteData.LowPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);


                // The adjustment coefficient is appended to the strike text to form the strike
                // lookup key below.
                string coefficient = Util.GetInstrumentInfo(quoteData.Symbol).SetPRIADJ; // 調整係數


                // (O,                       TXO/                 Call/            202209/      W1/          11700               )
                // (TXO.Call.202206.W1.10600)
                // (TXO.F.202306.W3.Call.17400.5.0)
                string[] symbol_split = quoteData.Symbol.Split('.');
                // Despite its name, this string collects the strike text of the symbol, the fields
                // from index 6 onward.
                string symbol_prefix = "";
                // Joins the dot-separated parts from index 6 onward back together, e.g. parts
                // "A.B.C.D.E.F.G.H" give "G.H". With seven or fewer parts the prefix is empty, so
                // the lookup key is just the coefficient.
                for (int i = 6; i < symbol_split.Length; i++)
                {
                    // A dot is added only between parts, so the rebuilt text never starts or ends
                    // with one.
                    if (symbol_prefix != "")
                    {
                        symbol_prefix = symbol_prefix + ".";
                    }

                    symbol_prefix = symbol_prefix + symbol_split[i];
                }

                // The indexer throws KeyNotFoundException when the key is absent. That ends this
                // task before any grid cell, depth cache or time value is written for the quote.
                decimal strikeDecimal = dict_strikeString_to_strikeDecimal[symbol_prefix + coefficient];

                // IndexOf returns -1 for a strike or month that is not listed. The grid writes are
                // then skipped, but the per-symbol caches further down are still updated.
                int strike_index = list_strike.IndexOf(strikeDecimal);
                // Field 4 of the symbol is the month. list_month holds the months in column order,
                // so its index also chooses the block of five columns used below.
                int month_index = list_month.IndexOf(symbol_split[4]);
                // The two column indices are shared by all sections below. Each section sets them
                // again from month_index and the side before writing.
                int buy_month_strike_index = 0;
                int sell_month_strike_index = 0;


                // 報價欄位能分為兩種格式
                // 1. 以價平位置區分，左側為Call，右側為Put
                // 2. 以月份區分，C, C, C, C, C, P, P, P, P, P, C ...
                //
                // 可以分為兩種方式呈現
                // 方法1. Dictionary<string, ObservableCollection<QuoteTableData>> dict_quoteTableDatas = 一維陣列，可能性有限，並不符合上韻分類的兩種條件
                // 方法2. Dictionary<string, Dictionary<string, ObservableCollection<QuoteTableVerticalData>>> dict_quoteTableVerticalDatas = 用來處理參數結構多變的報價呈現
                //
                // 屬於方法1的參數
                // - Bid_Ask
                // - TradingPrice_IV
                // - BIV_SIV
                // - BIV_SIV_Change
                // - TimeValue
                // - LatestTradingPrice
                // 
                // 屬於方法2的參數
                // - Bid_Ask
                // - TradingPrice_IV
                // - BIV_SIV
                // - BIV_SIV_Change
                // - TimeValue

                int atm_index = -1;
                // The at-the-money index is stored per underlying; -1 means unknown and disables
                // the band offset.
                string underlying = Util.GetUnderlying(quoteData.Symbol);
                // The dictionary is keyed by the underlying returned from Util.GetUnderlying, so
                // every month of the same underlying reads the same at-the-money index here.
                if (dict_month_atm_index.ContainsKey(underlying))
                {
                    atm_index = dict_month_atm_index[underlying];
                }

                // Bid_Ask and TradingPrice_IV are written only when both the strike and the month
                // are on the sheet. The depth caches and the time values after this block are
                // handled either way.
                if (strike_index >= 0 && month_index >= 0)
                {
                    // Each section name is looked up first in the column-per-month tables and only
                    // then in the vertical tables. A name present in both is written to the column
                    // tables only.
                    string name = "";


                    // ********************************************************************************
                    // Bid Ask

                    name = "Bid_Ask";
                    if (dict_quoteTableDatas.ContainsKey(name))
                    {
                        // 當報價參數被拆分成多個區塊呈現時，以各個月份為一個欄位呈現

                        // 先決定欄位位置
                        if (symbol_split[5] == "C")
                        {
                            // Each month takes five adjacent columns. Offset +1/+2 holds call
                            // bid/ask and +3/+4 holds put bid/ask; offset 0 is not written here.
                            // For example, month_index 2 gives call columns 11 and 12 and put
                            // columns 13 and 14.
                            buy_month_strike_index = (month_index * 5) + 1;
                            // The sell index is always one column to the right of the buy index.
                            sell_month_strike_index = (month_index * 5) + 2;

                            // Adding 10 moves the colour code into a second band for calls whose
                            // strike index is above the at-the-money index. The 0–4 meaning stays
                            // in the last digit. Nothing is added when no at-the-money index is
                            // known (-1).
                            if (atm_index >= 0 && strike_index > atm_index)
                            {
                                // Example: a call bid coloured 1 (up) above the at-the-money row
                                // becomes 11, and an uncoloured one becomes 10.
                                bid_color += 10;
                                ask_color += 10;
                            }
                        }
                        else if (symbol_split[5] == "P")
                        {
                            // Put columns follow the call columns inside the same block of five.
                            buy_month_strike_index = (month_index * 5) + 3;
                            sell_month_strike_index = (month_index * 5) + 4;

                            // Puts use the opposite side, strike index at or below the
                            // at-the-money index, so the at-the-money row itself is banded on the
                            // put side only.
                            if (atm_index >= 0 && strike_index <= atm_index)
                            {
                                // The banding condition is the complement of the call one. Every
                                // strike row is therefore banded on exactly one side when the
                                // at-the-money index is known.
                                bid_color += 10;
                                ask_color += 10;
                            }
                        }

                        // The Count checks skip writes when fewer month columns exist than
                        // month_index implies, instead of throwing ArgumentOutOfRangeException.
                        if (dict_quoteTableDatas[name].Count > buy_month_strike_index)
                        {
                            // Value 1 appends the best-level size in parentheses, so a bid of
                            // "105.5" with size 12 shows as "105.5 (12)". Any other value shows
                            // the price alone.
                            if (ShowBidAskVolume == 1)
                            {
                                dict_quoteTableDatas[name][buy_month_strike_index].SetData(strike_index, bid + " (" + quoteData.BidVolume + ")");
                            }
                            else
                            {
                                dict_quoteTableDatas[name][buy_month_strike_index].SetData(strike_index, bid);
                            }
                            // The colour is written after the text, and it is written whether or
                            // not the size is shown.
                            dict_quoteTableDatas[name][buy_month_strike_index].SetColor(strike_index, bid_color);
                        }

                        // The ask column is checked on its own, so a table that only reaches the
                        // bid column still gets the bid.
                        if (dict_quoteTableDatas[name].Count > sell_month_strike_index)
                        {
                            if (ShowBidAskVolume == 1)
                            {
                                dict_quoteTableDatas[name][sell_month_strike_index].SetData(strike_index, ask + " (" + quoteData.AskVolume + ")");
                            }
                            else
                            {
                                dict_quoteTableDatas[name][sell_month_strike_index].SetData(strike_index, ask);
                            }
                            // The ask colour comes from the same GetColorType rules as the bid,
                            // with the same band offset.
                            dict_quoteTableDatas[name][sell_month_strike_index].SetColor(strike_index, ask_color);
                        }
                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(name))
                    {
                        // The vertical layout is keyed by the month part of the symbol. Inside
                        // each row, slots 0/1 are call bid/ask and 3/4 are put bid/ask; slot 2 is
                        // not written here.
                        if (dict_quoteTableVerticalDatas[name].ContainsKey(symbol_split[4]))
                        {
                            // 當報價參數被拆分成多個區塊呈現時，以平價為一個欄位呈現

                            foreach (QuoteTableVerticalData quoteTableVerticalData in dict_quoteTableVerticalDatas[name][symbol_split[4]])
                            {
                                // Rows are matched by exact decimal strike equality, so the strike
                                // value must match the one used to build the rows. Only the first
                                // matching row is updated because of the break.
                                if (quoteTableVerticalData.StrikePrice == strikeDecimal)
                                {
                                    // The band offset is added inside the matching row. Because of
                                    // the break, it is added at most once per quote.
                                    if (symbol_split[5] == "C")
                                    {
                                        if (atm_index >= 0 && strike_index > atm_index)
                                        {
                                            bid_color += 10;
                                            ask_color += 10;
                                        }

                                        if (ShowBidAskVolume == 1)
                                        {
                                            quoteTableVerticalData.SetData(0, bid + " (" + quoteData.BidVolume + ")");
                                        }
                                        else
                                        {
                                            quoteTableVerticalData.SetData(0, bid);
                                        }
                                        // Slot 0 takes the call bid colour, with the band offset
                                        // already applied.
                                        quoteTableVerticalData.SetColor(0, bid_color);

                                        if (ShowBidAskVolume == 1)
                                        {
                                            quoteTableVerticalData.SetData(1, ask + " (" + quoteData.AskVolume + ")");
                                        }
                                        else
                                        {
                                            quoteTableVerticalData.SetData(1, ask);
                                        }
                                        // Slot 1 takes the call ask.
                                        quoteTableVerticalData.SetColor(1, ask_color);
                                    }
                                    else if (symbol_split[5] == "P")
                                    {
                                        if (atm_index >= 0 && strike_index <= atm_index)
                                        {
                                            bid_color += 10;
                                            ask_color += 10;
                                        }

                                        if (ShowBidAskVolume == 1)
                                        {
                                            quoteTableVerticalData.SetData(3, bid + " (" + quoteData.BidVolume + ")");
                                        }
                                        else
                                        {
                                            quoteTableVerticalData.SetData(3, bid);
                                        }
                                        // Put values go to slots 3 and 4 of the same strike row,
                                        // so calls and puts share one row.
                                        quoteTableVerticalData.SetColor(3, bid_color);

                                        if (ShowBidAskVolume == 1)
                                        {
                                            quoteTableVerticalData.SetData(4, ask + " (" + quoteData.AskVolume + ")");
                                        }
                                        else
                                        {
                                            quoteTableVerticalData.SetData(4, ask);
                                        }
                                        quoteTableVerticalData.SetColor(4, ask_color);
                                    }

                                    // Ends the search once the strike row has been written, so any
                                    // later row with the same strike is not touched.
                                    break;
                                }
                            }
                        }
                    }

                    
                    // ********************************************************************************
                    // Trading Price, IV

                    name = "TradingPrice_IV";
                    // This section has one column per side, +1 for calls and +3 for puts. The +2
                    // and +4 columns are not written here.
                    if (dict_quoteTableDatas.ContainsKey(name))
                    {
                        // 當報價參數被拆分成多個區塊呈現時，以各個月份為一個欄位呈現

                        // 先決定欄位位置
                        if (symbol_split[5] == "C")
                        {
                            // Only the buy index is set. The sell index keeps whatever value the
                            // Bid_Ask section left in it, and it is not used in this section.
                            buy_month_strike_index = (month_index * 5) + 1;
                        }
                        else if (symbol_split[5] == "P")
                        {
                            buy_month_strike_index = (month_index * 5) + 3;
                        }

                        if (dict_quoteTableDatas[name].Count > buy_month_strike_index)
                        {
                            // The trade text is written on every quote, including one whose price
                            // did not change.
                            dict_quoteTableDatas[name][buy_month_strike_index].SetData(strike_index, trading_price);

                            // Without new change text the cell keeps its earlier change text, so
                            // it shows the last digits that moved.
                            if (replayRemaining != "")
                            {
                                dict_quoteTableDatas[name][buy_month_strike_index].SetDataChange(strike_index, replayRemaining);
                            }

                            // Without a direction the earlier change colour stays, so an unchanged
                            // trade does not reset the cell's colour.
                            if (tradingPriceChange_color >= 0)
                            {
                                dict_quoteTableDatas[name][buy_month_strike_index].SetColorChange(strike_index, tradingPriceChange_color);
                            }
                        }
                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(name))
                    {
                        if (dict_quoteTableVerticalDatas[name].ContainsKey(symbol_split[4]))
                        {
                            // 當報價參數被拆分成多個區塊呈現時，以平價為一個欄位呈現

                            foreach (QuoteTableVerticalData quoteTableVerticalData in dict_quoteTableVerticalDatas[name][symbol_split[4]])
                            {
                                // Rows are found by strike value, not by strike_index, so the
                                // vertical tables may list their strikes in a different order from
                                // list_strike.
                                if (quoteTableVerticalData.StrikePrice == strikeDecimal)
                                {
                                    if (symbol_split[5] == "C")
                                    {
                                        // Calls use slot 0, and puts use slot 3 below, for the
                                        // trade price and its change.
                                        quoteTableVerticalData.SetData(0, trading_price);

                                        if (replayRemaining != "")
                                        {
                                            quoteTableVerticalData.SetDataChange(0, replayRemaining);
                                        }

                                        // Leaving the loop early here has the same effect as the
                                        // break below: the row is found, and only the
                                        // colour-change call is skipped when there was no price
                                        // move.
                                        if (tradingPriceChange_color < 0)
                                        {
                                            break;
                                        }

                                        // Reached only for a real up or down move of a call, with
                                        // 1 or 2 as the colour.
                                        quoteTableVerticalData.SetColorChange(0, tradingPriceChange_color);
                                    }
                                    else if (symbol_split[5] == "P")
                                    {
                                        quoteTableVerticalData.SetData(3, trading_price);

                                        if (replayRemaining != "")
                                        {
                                            quoteTableVerticalData.SetDataChange(3, replayRemaining);
                                        }

                                        if (tradingPriceChange_color < 0)
                                        {
                                            break;
                                        }

                                        // Same rule for puts, in slot 3.
                                        quoteTableVerticalData.SetColorChange(3, tradingPriceChange_color);
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }



                // 買價
                string bidPx1 = quoteData.Bid1String;
                // The level strings are read even for symbols with no grid cell, because the depth
                // caches below are filled for every accepted quote.
                string bidPx2 = quoteData.Bid2String;
                string bidPx3 = quoteData.Bid3String;
                string bidPx4 = quoteData.Bid4String;

                // 賣價
                string askPx1 = quoteData.Ask1String;
                string askPx2 = quoteData.Ask2String;
                string askPx3 = quoteData.Ask3String;
                string askPx4 = quoteData.Ask4String;

                // 買價量
                string bidQty = quoteData.BidVolume.ToString();
                // Sizes are turned into text straight from the quote. The checks below blank those
                // whose price level is empty.
                string bidQty1 = quoteData.BidVolume1.ToString();
                string bidQty2 = quoteData.BidVolume2.ToString();
                string bidQty3 = quoteData.BidVolume3.ToString();
                string bidQty4 = quoteData.BidVolume4.ToString();

                // 賣價量
                string askQty = quoteData.AskVolume.ToString();
                string askQty1 = quoteData.AskVolume1.ToString();
                string askQty2 = quoteData.AskVolume2.ToString();
                string askQty3 = quoteData.AskVolume3.ToString();
                string askQty4 = quoteData.AskVolume4.ToString();

                // A blank price level also blanks its size, so an empty level never shows a size
                // of "0".
                if (bid == "")
                {
                    bidQty = "";
                }

                if (bidPx1 == "")
                {
                    bidQty1 = "";
                }

                if (bidPx2 == "")
                {
                    bidQty2 = "";
                }

                if (bidPx3 == "")
                {
                    bidQty3 = "";
                }

                if (bidPx4 == "")
                {
                    bidQty4 = "";
                }



                if (ask == "")
                {
                    askQty = "";
                }

                if (askPx1 == "")
                {
                    askQty1 = "";
                }

                if (askPx2 == "")
                {
                    askQty2 = "";
                }

                if (askPx3 == "")
                {
                    askQty3 = "";
                }

                if (askPx4 == "")
                {
                    askQty4 = "";
                }

                // These per-symbol caches are written on every accepted quote, whether or not the
                // symbol maps to a grid cell.
                dict_tradingPriceChange_color[quoteData.Symbol] = tradingPriceChange_color;
                // The colour of the last trade move is cached per symbol, including -1 when there
                // was no comparison.
                dict_high_color[quoteData.Symbol] = high_color;
                dict_low_color[quoteData.Symbol] = low_color;

                // Each side keeps five entries in a fixed order: index 0 is the quote's main bid,
                // and 1 to 4 are Bid1 to Bid4. The same order is used for the ask and size lists,
                // so one index addresses a price and its size.
                List<string> prices_bid = new List<string>();
                prices_bid.Add(bid);
                prices_bid.Add(bidPx1);
                prices_bid.Add(bidPx2);
                prices_bid.Add(bidPx3);
                prices_bid.Add(bidPx4);

                // A new list is stored on each quote rather than changing the old one, so a list
                // obtained earlier from the cache keeps its old values.
                dict_bid[quoteData.Symbol] = prices_bid;

                List<string> prices_ask = new List<string>();
                prices_ask.Add(ask);
                prices_ask.Add(askPx1);
                prices_ask.Add(askPx2);
                prices_ask.Add(askPx3);
                prices_ask.Add(askPx4);

                // The asks follow the same five-entry order as the bids.
                dict_ask[quoteData.Symbol] = prices_ask;

                List<string> quantity_bid = new List<string>();
                quantity_bid.Add(bidQty);
                quantity_bid.Add(bidQty1);
                quantity_bid.Add(bidQty2);
                quantity_bid.Add(bidQty3);
                quantity_bid.Add(bidQty4);

                // The size lists line up index by index with the price lists, with blanks where
                // the price is blank.
                dict_bidVolume[quoteData.Symbol] = quantity_bid;

                List<string> quantity_ask = new List<string>();
                quantity_ask.Add(askQty);
                quantity_ask.Add(askQty1);
                quantity_ask.Add(askQty2);
                quantity_ask.Add(askQty3);
                quantity_ask.Add(askQty4);

                // The BIV_SIV sections read index 0 of dict_bidVolume and dict_askVolume, which
                // are always present by the time those sections run.
                dict_askVolume[quoteData.Symbol] = quantity_ask;



                // Option價格、履約價、標的物 3.者 => Price
                // 參考價、收盤價(如有) => price
                
                long price = 0;
                // The two results start at 0, so without a reference price for the underlying the
                // baseline used for the time-value colours stays 0.
                long Underlyingprice = 0;


                // This baseline is the option's reference price minus its intrinsic value at the
                // underlying's reference price. It stays 0 when the underlying has no positive
                // reference price, and the buy/sell time values are coloured against it.
                if (dict_referencePrice_long.ContainsKey(underlying))
                {
                    // Reference prices are looked up by the underlying returned from
                    // Util.GetUnderlying, not by the option symbol.
                    Underlyingprice = dict_referencePrice_long[underlying];
                }

                if (Underlyingprice > 0)
                {
                    // Intrinsic value uses the underlying's reference price against the option's
                    // own strike.
                    long innerValue = CalcInnerValue(quoteData.Symbol, Underlyingprice, quoteData.StrikePrice);
                    // Example in raw units: call strike 17400, underlying reference 17500 and
                    // option reference 150 give an intrinsic value of 100 and a baseline of 50.
                    price = CalcTimeValue(quoteData.ReferencePrice, innerValue);
                }


                // ****** 價平時間差 ******

                long underlying_price = 0;

                // The time value shown below is measured against the underlying's current
                // settlement or trade price, not against its reference price.
                if (dict_settlementPrice_long.ContainsKey(underlying))
                {
                    underlying_price = dict_settlementPrice_long[underlying];
                }

                // The settlement price has priority, and the last trading price is used only when
                // settlement is absent or 0. If neither is positive, the else branch fills the
                // time-value cells with "-".
                if (underlying_price == 0 && dict_tradingPrice_long.ContainsKey(underlying))
                {
                    // A trading price of 0 leaves underlying_price at 0, which leads to the "-"
                    // branch.
                    underlying_price = dict_tradingPrice_long[underlying];
                }

                if (underlying_price > 0)
                {
                    // The intrinsic value now uses the current underlying price, while the
                    // baseline above used the reference price. The two can therefore differ for
                    // the same option.
                    long innerValue = CalcInnerValue(quoteData.Symbol, underlying_price, quoteData.StrikePrice);
                    // The bid gives the buy-side time value and the ask the sell side. Example:
                    // bid 130 with intrinsic 100 gives 30. A missing bid passes long.MinValue
                    // through, which shows as "-".
                    long timeBuy = CalcTimeValue(quoteData.Bid, innerValue);
                    long timeSell = CalcTimeValue(quoteData.Ask, innerValue);

                    // Raw time values are divided by 10^10 for display, e.g. 25,000,000,000 shows
                    // as "2.5". long.MinValue means the bid or ask was missing and shows as "-".
                    string timeBuyS = timeBuy == long.MinValue ? "-" : (((decimal)timeBuy) / 10000000000m).ToString();
                    string timeSellS = timeSell == long.MinValue ? "-" : (((decimal)timeSell) / 10000000000m).ToString();

                    // The display strings are cached for every accepted quote, even when no
                    // time-value cell exists for the symbol.
                    dict_timeValueBuy[quoteData.Symbol] = timeBuyS;
                    dict_timeValueSell[quoteData.Symbol] = timeSellS;

                    // Colours stay 0 when the time value equals the baseline.
                    int timeBuy_color = 0;
                    int timeSell_color = 0;

                    // Colour 1 means the time value is above the baseline and 2 means below, the
                    // same codes GetColorType uses for up/down.
                    if (timeBuy > price)
                    {
                        // Example: baseline 50 with a buy time value of 60 gives 1, and with 30
                        // gives 2.
                        timeBuy_color = 1;
                    }
                    else if (timeBuy < price)
                    {
                        timeBuy_color = 2;
                    }

                    if (timeSell > price)
                    {
                        timeSell_color = 1;
                    }
                    else if (timeSell < price)
                    {
                        timeSell_color = 2;
                    }


                    // A missing side ("-") is never coloured, whatever the comparison above gave.
                    if (timeBuyS == "-")
                    {
                        // A missing side carries long.MinValue, which is always below the
                        // baseline, so it would otherwise be coloured 2.
                        timeBuy_color = 0;
                    }

                    if (timeSellS == "-")
                    {
                        timeSell_color = 0;
                    }

                    // Time-value cells use the same column layout and band offset as bid/ask.
                    if (strike_index >= 0 && month_index >= 0)
                    {
                        // This name is local to this block, separate from the one in the Bid_Ask
                        // block.
                        string name = "TimeValue";
                        // The same horizontal-first lookup order applies as for Bid_Ask.
                        if (dict_quoteTableDatas.ContainsKey(name))
                        {
                            // 當報價參數被拆分成多個區塊呈現時，以各個月份為一個欄位呈現

                            // 先決定欄位位置
                            if (symbol_split[5] == "C")
                            {
                                // Columns are the same +1/+2 (call) and +3/+4 (put) offsets within
                                // the month's block.
                                buy_month_strike_index = (month_index * 5) + 1;
                                sell_month_strike_index = (month_index * 5) + 2;

                                if (atm_index >= 0 && strike_index > atm_index)
                                {
                                    // Example: a call time value coloured 2 above the at-the-money
                                    // row becomes 12.
                                    timeBuy_color += 10;
                                    timeSell_color += 10;
                                }
                            }
                            else if (symbol_split[5] == "P")
                            {
                                buy_month_strike_index = (month_index * 5) + 3;
                                sell_month_strike_index = (month_index * 5) + 4;

                                if (atm_index >= 0 && strike_index <= atm_index)
                                {
                                    timeBuy_color += 10;
                                    timeSell_color += 10;
                                }
                            }

                            // The Count guards skip the write when the TimeValue table has fewer
                            // columns than this month needs.
                            if (dict_quoteTableDatas[name].Count > buy_month_strike_index)
                            {
                                if (ShowBidAskVolume == 1)
                                {
                                    // With sizes shown, the time value gets the quote's main bid
                                    // size appended, e.g. "2.5 (12)".
                                    dict_quoteTableDatas[name][buy_month_strike_index].SetData(strike_index, timeBuyS + " (" + quoteData.BidVolume + ")");
                                }
                                else
                                {
                                    dict_quoteTableDatas[name][buy_month_strike_index].SetData(strike_index, timeBuyS);
                                }
                                // The colour is written together with the text on every quote.
                                dict_quoteTableDatas[name][buy_month_strike_index].SetColor(strike_index, timeBuy_color);
                            }

                            if (dict_quoteTableDatas[name].Count > sell_month_strike_index)
                            {
                                if (ShowBidAskVolume == 1)
                                {
                                    dict_quoteTableDatas[name][sell_month_strike_index].SetData(strike_index, timeSellS + " (" + quoteData.AskVolume + ")");
                                }
                                else
                                {
                                    dict_quoteTableDatas[name][sell_month_strike_index].SetData(strike_index, timeSellS);
                                }
                                dict_quoteTableDatas[name][sell_month_strike_index].SetColor(strike_index, timeSell_color);
                            }
                        }
                        else if (dict_quoteTableVerticalDatas.ContainsKey(name))
                        {
                            if (dict_quoteTableVerticalDatas[name].ContainsKey(symbol_split[4]))
                            {
                                // 當報價參數被拆分成多個區塊呈現時，以平價為一個欄位呈現

                                foreach (QuoteTableVerticalData quoteTableVerticalData in dict_quoteTableVerticalDatas[name][symbol_split[4]])
                                {
                                    // The vertical TimeValue rows are matched by exact strike
                                    // value, the same as the other sections.
                                    if (quoteTableVerticalData.StrikePrice == strikeDecimal)
                                    {
                                        if (symbol_split[5] == "C")
                                        {
                                            if (atm_index >= 0 && strike_index > atm_index)
                                            {
                                                timeBuy_color += 10;
                                                timeSell_color += 10;
                                            }

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(0, timeBuyS + " (" + quoteData.BidVolume + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(0, timeBuyS);
                                            }
                                            // Slots 0 and 1 carry call buy and sell time values,
                                            // and slots 3 and 4 carry puts.
                                            quoteTableVerticalData.SetColor(0, timeBuy_color);

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(1, timeSellS + " (" + quoteData.AskVolume + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(1, timeSellS);
                                            }
                                            quoteTableVerticalData.SetColor(1, timeSell_color);
                                        }
                                        else if (symbol_split[5] == "P")
                                        {
                                            if (atm_index >= 0 && strike_index <= atm_index)
                                            {
                                                timeBuy_color += 10;
                                                timeSell_color += 10;
                                            }

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(3, timeBuyS + " (" + quoteData.BidVolume + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(3, timeBuyS);
                                            }
                                            quoteTableVerticalData.SetColor(3, timeBuy_color);

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(4, timeSellS + " (" + quoteData.AskVolume + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(4, timeSellS);
                                            }
                                            quoteTableVerticalData.SetColor(4, timeSell_color);
                                        }

                                        // Only the first row with this strike is written.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // 若權利金流量五檔沒有則先將所有時間價值欄位清空

                    int timeBuy_color = 0;
                    // Both colours start at 0, so the "-" cells are uncoloured unless the band
                    // offset turns them into 10.
                    int timeSell_color = 0;
                    // The "-" fill uses the same cell lookup as the normal branch, so the cell
                    // that would hold a time value is the one that is blanked.
                    if (strike_index >= 0 && month_index >= 0)
                    {
                        string name = "TimeValue";
                        if (dict_quoteTableDatas.ContainsKey(name))
                        {
                            // 當報價參數被拆分成多個區塊呈現時，以各個月份為一個欄位呈現

                            // 先決定欄位位置
                            if (symbol_split[5] == "C")
                            {
                                buy_month_strike_index = (month_index * 5) + 1;
                                sell_month_strike_index = (month_index * 5) + 2;

                                if (atm_index >= 0 && strike_index > atm_index)
                                {
                                    timeBuy_color += 10;
                                    timeSell_color += 10;
                                }
                            }
                            else if (symbol_split[5] == "P")
                            {
                                buy_month_strike_index = (month_index * 5) + 3;
                                sell_month_strike_index = (month_index * 5) + 4;

                                if (atm_index >= 0 && strike_index <= atm_index)
                                {
                                    timeBuy_color += 10;
                                    timeSell_color += 10;
                                }
                            }

                            if (dict_quoteTableDatas[name].Count > buy_month_strike_index)
                            {
                                if (ShowBidAskVolume == 1)
                                {
                                    // The size is still appended to the placeholder when sizes are
                                    // shown, e.g. "- (12)".
                                    dict_quoteTableDatas[name][buy_month_strike_index].SetData(strike_index, "- (" + quoteData.BidVolume + ")");
                                }
                                else
                                {
                                    dict_quoteTableDatas[name][buy_month_strike_index].SetData(strike_index, "-");
                                }
                                // Setting the colour here also clears any up or down colour left
                                // from an earlier quote.
                                dict_quoteTableDatas[name][buy_month_strike_index].SetColor(strike_index, timeBuy_color);
                            }

                            if (dict_quoteTableDatas[name].Count > sell_month_strike_index)
                            {
                                if (ShowBidAskVolume == 1)
                                {
                                    dict_quoteTableDatas[name][sell_month_strike_index].SetData(strike_index, "- (" + quoteData.AskVolume + ")");
                                }
                                else
                                {
                                    dict_quoteTableDatas[name][sell_month_strike_index].SetData(strike_index, "-");
                                }
                                dict_quoteTableDatas[name][sell_month_strike_index].SetColor(strike_index, timeSell_color);
                            }
                        }
                        else if (dict_quoteTableVerticalDatas.ContainsKey(name))
                        {
                            if (dict_quoteTableVerticalDatas[name].ContainsKey(symbol_split[4]))
                            {
                                // 當報價參數被拆分成多個區塊呈現時，以平價為一個欄位呈現

                                foreach (QuoteTableVerticalData quoteTableVerticalData in dict_quoteTableVerticalDatas[name][symbol_split[4]])
                                {
                                    if (quoteTableVerticalData.StrikePrice == strikeDecimal)
                                    {
                                        if (symbol_split[5] == "C")
                                        {
                                            if (atm_index >= 0 && strike_index > atm_index)
                                            {
                                                timeBuy_color += 10;
                                                timeSell_color += 10;
                                            }

                                            if (ShowBidAskVolume == 1)
                                            {
                                                // The vertical layout gets the same "-" placeholders
                                                // in slots 0 and 1 for calls.
                                                quoteTableVerticalData.SetData(0, "- (" + quoteData.BidVolume + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(0, "-");
                                            }
                                            quoteTableVerticalData.SetColor(0, timeBuy_color);

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(1, "- (" + quoteData.AskVolume + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(1, "-");
                                            }
                                            quoteTableVerticalData.SetColor(1, timeSell_color);
                                        }
                                        else if (symbol_split[5] == "P")
                                        {
                                            if (atm_index >= 0 && strike_index <= atm_index)
                                            {
                                                timeBuy_color += 10;
                                                timeSell_color += 10;
                                            }

                                            if (ShowBidAskVolume == 1)
                                            {
                                                // Puts get their placeholders in slots 3 and 4.
                                                quoteTableVerticalData.SetData(3, "- (" + quoteData.BidVolume + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(3, "-");
                                            }
                                            quoteTableVerticalData.SetColor(3, timeBuy_color);

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(4, "- (" + quoteData.AskVolume + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(4, "-");
                                            }
                                            quoteTableVerticalData.SetColor(4, timeSell_color);
                                        }

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }


                // The IV sections are written only when sizes are shown. dict_bidVolume and
                // dict_askVolume were already filled for this symbol earlier in this call, so
                // index 0 (the best level) is present.
                if (ShowBidAskVolume == 1)
                {
                    if (strike_index >= 0 && month_index >= 0)
                    {
                        // The name variable is reused for the two IV sections that follow.
                        string name = "";

                        // ********************************************************************************
                        // BIV SIV

                        name = "BIV_SIV";
                        if (dict_quoteTableDatas.ContainsKey(name))
                        {
                            // 當報價參數被拆分成多個區塊呈現時，以各個月份為一個欄位呈現
                            string biv = "-";
                            // When no IV has been stored for the symbol, "-" is shown; only the
                            // first stored value is displayed.
                            if (dict_biv.ContainsKey(quoteData.Symbol))
                            {
                                // Index 0 of the stored list is read, so a stored list must hold
                                // at least one element or this update throws.
                                biv = dict_biv[quoteData.Symbol][0];
                            }

                            string siv = "-";
                            // The sell-side IV follows the same rule as the buy side: "-" when no
                            // list is stored for the symbol.
                            if (dict_siv.ContainsKey(quoteData.Symbol))
                            {
                                siv = dict_siv[quoteData.Symbol][0];
                            }

                            // 先決定欄位位置
                            if (symbol_split[5] == "C")
                            {
                                // Both IV sections use the usual +1/+2 call and +3/+4 put columns
                                // of the month's block.
                                buy_month_strike_index = (month_index * 5) + 1;
                                sell_month_strike_index = (month_index * 5) + 2;
                            }
                            else if (symbol_split[5] == "P")
                            {
                                buy_month_strike_index = (month_index * 5) + 3;
                                sell_month_strike_index = (month_index * 5) + 4;
                            }

                            if (dict_quoteTableDatas[name].Count > buy_month_strike_index)
                            {
                                // Example: a buy IV of "23.5" with a best bid size of 12 shows as
                                // "23.5 (12)". When the bid price is blank its size is blank too,
                                // giving "23.5 ()".
                                dict_quoteTableDatas[name][buy_month_strike_index].SetData(strike_index, biv + " (" + dict_bidVolume[quoteData.Symbol][0] + ")");
                            }

                            if (dict_quoteTableDatas[name].Count > sell_month_strike_index)
                            {
                                // The sell IV is paired with the best ask size from
                                // dict_askVolume.
                                dict_quoteTableDatas[name][sell_month_strike_index].SetData(strike_index, siv + " (" + dict_askVolume[quoteData.Symbol][0] + ")");
                            }
                        }
                        else if (dict_quoteTableVerticalDatas.ContainsKey(name))
                        {
                            if (dict_quoteTableVerticalDatas[name].ContainsKey(symbol_split[4]))
                            {
                                // 當報價參數被拆分成多個區塊呈現時，以平價為一個欄位呈現

                                foreach (QuoteTableVerticalData quoteTableVerticalData in dict_quoteTableVerticalDatas[name][symbol_split[4]])
                                {
                                    // IV values are written only to the first row whose strike
                                    // equals this quote's strike.
                                    if (quoteTableVerticalData.StrikePrice == strikeDecimal)
                                    {
                                        string biv = "-";
                                        if (dict_biv.ContainsKey(quoteData.Symbol))
                                        {
                                            biv = dict_biv[quoteData.Symbol][0];
                                        }

                                        string siv = "-";
                                        if (dict_siv.ContainsKey(quoteData.Symbol))
                                        {
                                            siv = dict_siv[quoteData.Symbol][0];
                                        }

                                        if (symbol_split[5] == "C")
                                        {
                                            if (ShowBidAskVolume == 1)
                                            {
                                                // Slot 0 takes the call buy IV and slot 1 the call
                                                // sell IV. Puts use slots 3 and 4.
                                                quoteTableVerticalData.SetData(0, biv + " (" + dict_bidVolume[quoteData.Symbol][0] + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(0, biv);
                                            }

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(1, siv + " (" + dict_askVolume[quoteData.Symbol][0] + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(1, siv);
                                            }
                                        }
                                        else if (symbol_split[5] == "P")
                                        {
                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(3, biv + " (" + dict_bidVolume[quoteData.Symbol][0] + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(3, biv);
                                            }

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(4, siv + " (" + dict_askVolume[quoteData.Symbol][0] + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(4, siv);
                                            }
                                        }

                                        // Ends the row search once the IV values have been
                                        // written.
                                        break;
                                    }
                                }
                            }
                        }

                        // ********************************************************************************
                        // BIV SIV Change

                        name = "BIV_SIV_Change";
                        if (dict_quoteTableDatas.ContainsKey(name))
                        {
                            // 當報價參數被拆分成多個區塊呈現時，以各個月份為一個欄位呈現
                            string biv = "-";
                            // The change texts are stored as single strings per symbol, unlike the
                            // IV lists above.
                            if (dict_BIVChange.ContainsKey(quoteData.Symbol))
                            {
                                // The buy change text is read as it is stored, and "-" is used
                                // when nothing is stored for the symbol.
                                biv = dict_BIVChange[quoteData.Symbol];
                            }

                            string siv = "-";
                            if (dict_SIVChange.ContainsKey(quoteData.Symbol))
                            {
                                siv = dict_SIVChange[quoteData.Symbol];
                            }

                            // 先決定欄位位置
                            if (symbol_split[5] == "C")
                            {
                                // The change texts use the same columns as the IV values, so the
                                // two sections share a layout.
                                buy_month_strike_index = (month_index * 5) + 1;
                                sell_month_strike_index = (month_index * 5) + 2;
                            }
                            else if (symbol_split[5] == "P")
                            {
                                buy_month_strike_index = (month_index * 5) + 3;
                                sell_month_strike_index = (month_index * 5) + 4;
                            }

                            if (dict_quoteTableDatas[name].Count > buy_month_strike_index)
                            {
                                // Each change text gets the best-level size appended in the same
                                // way as the IV values.
                                dict_quoteTableDatas[name][buy_month_strike_index].SetData(strike_index, biv + " (" + dict_bidVolume[quoteData.Symbol][0] + ")");
                            }

                            if (dict_quoteTableDatas[name].Count > sell_month_strike_index)
                            {
                                dict_quoteTableDatas[name][sell_month_strike_index].SetData(strike_index, siv + " (" + dict_askVolume[quoteData.Symbol][0] + ")");
                            }
                        }
                        else if (dict_quoteTableVerticalDatas.ContainsKey(name))
                        {
                            if (dict_quoteTableVerticalDatas[name].ContainsKey(symbol_split[4]))
                            {
                                // 當報價參數被拆分成多個區塊呈現時，以平價為一個欄位呈現

                                foreach (QuoteTableVerticalData quoteTableVerticalData in dict_quoteTableVerticalDatas[name][symbol_split[4]])
                                {
                                    // The vertical change rows are matched by exact strike value.
                                    if (quoteTableVerticalData.StrikePrice == strikeDecimal)
                                    {
                                        string biv = "-";
                                        if (dict_BIVChange.ContainsKey(quoteData.Symbol))
                                        {
                                            biv = dict_BIVChange[quoteData.Symbol];
                                        }

                                        string siv = "-";
                                        if (dict_SIVChange.ContainsKey(quoteData.Symbol))
                                        {
                                            siv = dict_SIVChange[quoteData.Symbol];
                                        }

                                        if (symbol_split[5] == "C")
                                        {
                                            if (ShowBidAskVolume == 1)
                                            {
                                                // Call change texts go to slots 0 and 1, and put
                                                // change texts to slots 3 and 4.
                                                quoteTableVerticalData.SetData(0, biv + " (" + dict_bidVolume[quoteData.Symbol][0] + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(0, biv);
                                            }

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(1, siv + " (" + dict_askVolume[quoteData.Symbol][0] + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(1, siv);
                                            }
                                        }
                                        else if (symbol_split[5] == "P")
                                        {
                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(3, biv + " (" + dict_bidVolume[quoteData.Symbol][0] + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(3, biv);
                                            }

                                            if (ShowBidAskVolume == 1)
                                            {
                                                quoteTableVerticalData.SetData(4, siv + " (" + dict_askVolume[quoteData.Symbol][0] + ")");
                                            }
                                            else
                                            {
                                                quoteTableVerticalData.SetData(4, siv);
                                            }
                                        }

                                        // Stops after the first matching row.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            });
            }
        }

        /// <summary>
        /// Returns a colour code: 0 none, 1 up, 2 down, 3 at or above the upper limit, 4 at or
        /// below the lower limit. type 0 compares with the reference only, and type 1 checks the
        /// limits first. A missing value (long.MinValue) or a value of 0 always gives 0.
        /// </summary>
        private int GetColorType(int type, long value, long reference, long upper, long lower)
        {
            try
            {
                // A missing value is checked first, before the limits or the type are looked at.
                if (value == long.MinValue)
                {
                    return 0;
                }

                // Without both limits, the comparison falls back to reference-only, so codes 3 and
                // 4 can appear only when both limits are known.
                if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue)
                {
                    // Example: upper 110 with lower 0 turns type 1 into type 0. A value of 115
                    // against reference 100 then gives 1 instead of 3.
                    type = 0;
                }

                // In the reference-only mode, every non-zero value is coloured only by which side
                // of the reference it is on.
                if (type == 0)
                {
                    // 參考價
                    if (value == 0)
                    {
                        // A value of 0 is treated as no price, so it is not coloured even when the
                        // reference is above 0.
                        return 0; // 無顏色
                    }
                    else if (value == reference)
                    {
                        return 0; // 無顏色
                    }
                    else if (value > reference)
                    {
                        return 1; // 紅色
                    }
                    else if (value < reference)
                    {
                        return 2; // 綠色
                    }
                }
                else if (type == 1)
                {
                    // 漲跌停
                    if (value == 0)
                    {
                        return 0; // 無顏色
                    }
                    else if (value == reference)
                    {
                        // Equality with the reference is tested before the limits, so a value
                        // equal to the reference stays uncoloured even if it also equals a limit.
                        return 0; // 無顏色
                    }
                    else if (value >= upper)
                    {
                        // The upper limit is tested before the lower one and before the plain
                        // up/down checks. Example with reference 100, upper 110 and lower 90: 112
                        // gives 3, 88 gives 4, and 105 gives 1.
                        return 3; // 紫色
                    }
                    else if (value <= lower)
                    {
                        return 4; // 藍色
                    }
                    else if (value > reference)
                    {
                        return 1; // 紅色
                    }
                    else if (value < reference)
                    {
                        return 2; // 綠色
                    }
                }
                else
                {
                    // A type other than 0 or 1 gives no colour.
                    return 0;
                }

                return 0;
            }
            catch (Exception e)
            {
                // Any error is logged and the method falls through to 0, so a colour lookup never
                // stops the quote update.
                logger.Error(this, e);
            }

            return 0;
        }

        /// <summary>
        /// Intrinsic value of a call or put taken from the symbol text; it is never negative.
        /// Example: call strike 17400 with price 17500 gives 100, and a put at the same numbers
        /// gives 0. A symbol containing neither ".C." nor ".P." gives 0, as does a missing price.
        /// </summary>
        private long CalcInnerValue(string symbol, long price, long strikePrice)
        {
            // Starts at 0, so a symbol that is neither a call nor a put, or an error, returns 0.
            long innerValue = 0;

            try
            {
                // A missing underlying price gives an intrinsic value of 0, which makes the time
                // value equal to the whole option price.
                if (price == long.MinValue)
                {
                    return 0;
                }

                // The side is found by searching the whole symbol text for ".C." first. A symbol
                // containing both markers is therefore treated as a call.
                if (symbol.Contains(".C."))
                {
                    // Max(0, Op-S);
                    innerValue = Math.Max(0, price - strikePrice);
                }
                else if (symbol.Contains(".P."))
                {
                    // Max(0, S-Op);
                    innerValue = Math.Max(0, strikePrice - price);
                }
            }
            catch (Exception e)
            {
                // On an error the value already computed, or 0, is returned.
                logger.Error(this, e);
            }

            return innerValue;
        }

        /// <summary>
        /// Time value is the option price minus intrinsic value. It can be negative, e.g. price 80
        /// with intrinsic 100 gives -20. A missing price (long.MinValue) is passed through
        /// unchanged so callers can show "-".
        /// </summary>
        private long CalcTimeValue(long price, long innerValue)
        {
            // Both inputs are in the same raw units as the quote prices, and the result stays in
            // those units. The caller scales it for display.
            long timeValue = 0;

            try
            {
                // The marker is returned unchanged rather than subtracted from, so callers can
                // tell a missing price from a real time value.
                if (price == long.MinValue)
                {
                    return long.MinValue;
                }

                // 時間價值 = 價平 - 內含價值
                timeValue = price - innerValue;
            }
            catch (Exception e)
            {
                // An error leaves the result at 0.
                logger.Error(this, e);
            }

            return timeValue;
        }

        /// <summary>
        /// Takes a snapshot of the current IV values into dict_reset_iv, replacing any earlier
        /// snapshot. Keys are copied to a list first, so the loop does not enumerate dict_iv's key
        /// collection directly.
        /// </summary>
        public void ResetIV()
        {
            try
            {
                // Clearing first drops the baseline of symbols that no longer have an IV.
                // ResetIVAlert reads dict_reset_iv with the indexer, so such symbols are no longer
                // in its bulk scan.
                dict_reset_iv.Clear();

                // Each value is a decimal, so the snapshot holds copies, and later changes to
                // dict_iv do not move the baseline until ResetIV runs again.
                foreach (string symbol in dict_iv.Keys.ToList())
                {
                    // Only the baseline is replaced. The alert flags are recomputed only when
                    // ResetIVAlert is called.
                    dict_reset_iv[symbol] = dict_iv[symbol];
                }
            }
            catch (Exception e)
            {
                // On an error the snapshot can be left partly filled, because the clear has
                // already run.
                logger.Error(this, e);
            }
        }
    }


}
