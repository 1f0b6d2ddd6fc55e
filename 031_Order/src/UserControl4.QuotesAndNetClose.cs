/*
 * Turns raw stock, future and option quote objects into display fields on the shared position
 * list, and handles the position panel's reload and close-all-net-positions buttons. OnQuote casts
 * the quote according to its security type, picks a usable price and converts the fill time,
 * caches the first quote seen per symbol, then updates each position in Common.list_all_position
 * whose account is mapped, either as the quoted symbol itself or as the future linked to that
 * position. Futures discovered this way are subscribed once and recorded in m_subSymbolList, the
 * same list the reload button unsubscribes and clears before requesting fresh positions and arming
 * a one-shot ten-second timeout. The close-all button confirms with the user, warns when any shown
 * product reports a no-market restriction, and then runs ClosePositionNetQty for every grid row in
 * parallel, which chooses an order type from the broker's matrix and a side from the position
 * before sending the close order.
 */
using FastOrderBox;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCoreAPI;
using static I4Framework.Define;
using TCQuoteWrapperAPILib;
using static I4Framework.Define;
using static Order.ToggleButtons;
using logger_type = I4Framework.Define.LogStatus;
using Window = System.Windows.Window;

namespace Order
{
    public partial class UserControl4 : UserControl
    {
        #region OnQuote

        /// <summary>
        /// Entry point for one quote update. QuoteData must be the quote class matching
        /// SecurityType, or the cast inside that case throws, is logged, and leaves symbol empty so
        /// nothing is cached or updated. When positionData is non-null, only the symbol cache is
        /// touched and the position loop is skipped. Every failure is caught and logged, so a bad
        /// quote never propagates to the caller.
        /// </summary>
        private void OnQuote(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                // These defaults survive whenever a case fails part way or a field is absent:
                // empty strings stay empty and prices stay 0. The empty symbol in particular is
                // what gates all later work.
                string exchange = "";
                string security = "";
                string securityName = "";
                string symbol = "";
                long price = 0;
                long ref_price = 0;
                long uppperLimitPrice = 0;
                long lowerLimitPrice = 0;
                long settlement_price = 0;
                long prev_settlement_price = 0;
                long bidPrice1 = 0;
                long askPrice1 = 0;
                long change = 0;
                string callPut = "";
                string endDate = "";
                decimal tradingprice;
                tradingprice = 0;
                int bidQty1 = 0;
                int askQty1 = 0;
                string strikePrice = "";
                string future = "";
                string underlying = "";
                string optionstyle = "";
                // Today's local date is prefixed to the HH:mm:ss fill time so DateTime.Parse gets
                // a full timestamp to shift from UTC to local time.
                string today = DateTime.Now.ToString("yyyy/MM/dd");
                string filledTime = "";
                string priceAdj = "";

                // Only the three listed security types are handled; any other value returns at
                // once without caching the quote or touching positions.
                switch (SecurityType)
                {
                    case (int)CodeInfo.SECURITY_STOCK:
                        try
                        {
                            QuoteDataStock stock_data = (QuoteDataStock)QuoteData;
                            exchange = stock_data.Exchange;
                            security = stock_data.Security;
                            securityName = stock_data.SecurityName;
                            symbol = stock_data.Symbol;
                            // tradingprice keeps the raw feed value for ShowTradingPrice, while
                            // price below may fall back to other fields, so the two can differ for
                            // the same quote.
                            tradingprice = (decimal)stock_data.TradingPrice;
                            // For symbols containing either of these two substrings, the raw
                            // trading price used for ShowTradingPrice is replaced by this fixed
                            // constant; price and all other fields still come from the feed.
                            if (symbol.Contains("SHRQ88") || symbol.Contains("SZRQ88"))
                                tradingprice = 1000000000000;
                            
                            // Fallback chain for the working price: trading price, then reference
                            // price, then yesterday's close, each tried only while the current
                            // value is zero or negative (long.MinValue counts too). Example:
                            // TradingPrice 0 and ReferencePrice 1520 gives price 1520.
                            price = stock_data.TradingPrice;
                            if (price <= 0)
                                price = stock_data.ReferencePrice;
                            if (price <= 0)
                                price = stock_data.YClosedPrice;

                            ref_price = stock_data.ReferencePrice;
                            uppperLimitPrice = stock_data.UpperLimitPrice;
                            lowerLimitPrice = stock_data.LowerLimitPrice;
                            bidPrice1 = stock_data.Bid;
                            askPrice1 = stock_data.Ask;
                            change = stock_data.Change;
                            bidQty1 = stock_data.BidVolume;
                            askQty1 = stock_data.AskVolume;
                            try
                            {
                                // FilledTime is an integer of the form HHMMSS. For 93015:
                                // 93015/10000%100 = 9, 93015/100%100 = 30, 93015%100 = 15,
                                // formatted as "09:30:15". That value is then treated as UTC and
                                // converted to local time.
                                filledTime = string.Format("{0:00}:{1:00}:{2:00}", ((stock_data.FilledTime) / 10000) % 100, ((stock_data.FilledTime) / 100) % 100, (stock_data.FilledTime) % 100);
                                filledTime = DateTime.SpecifyKind(DateTime.Parse(today + " " + filledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                // A malformed time only clears filledTime; the rest of the quote
                                // is still applied, and positions keep their previous Time.
                                filledTime = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed cast or field read is logged here. Because symbol is
                            // usually still empty at that point, the update below is skipped.
                            Func.SystemLogger(logger_type.ERROR, this, ex.Message
                                        + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case (int)CodeInfo.SECURITY_FUTURE:
                        try
                        {
                            QuoteDataFuture future_data = (QuoteDataFuture)QuoteData;
                            exchange = future_data.Exchange;
                            security = future_data.Security;
                            securityName = future_data.SecurityName;
                            symbol = future_data.Symbol;
                            tradingprice = (decimal)future_data.TradingPrice;
                            price = future_data.TradingPrice;
                            // Same trading, reference, yesterday-close fallback as for stocks.
                            if (price <= 0)
                                price = future_data.ReferencePrice;
                            if (price <= 0)
                                price = future_data.YClosedPrice;

                            ref_price = future_data.ReferencePrice;
                            uppperLimitPrice = future_data.UpperLimitPrice;
                            lowerLimitPrice = future_data.LowerLimitPrice;
                            bidPrice1 = future_data.Bid;
                            askPrice1 = future_data.Ask;
                            change = future_data.Change;
                            bidQty1 = future_data.BidVolume;
                            askQty1 = future_data.AskVolume;
                            settlement_price = future_data.SettlementPrice;
                            // For futures and options the previous settlement price is taken from
                            // ReferencePrice rather than from a separate field.
                            prev_settlement_price = future_data.ReferencePrice;
                            try
                            {
                                // Same HHMMSS-to-local-time conversion as the stock case.
                                filledTime = string.Format("{0:00}:{1:00}:{2:00}", ((future_data.FilledTime) / 10000) % 100, ((future_data.FilledTime) / 100) % 100, (future_data.FilledTime) % 100);
                                filledTime = DateTime.SpecifyKind(DateTime.Parse(today + " " + filledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                filledTime = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(logger_type.ERROR, this, ex.Message
                                        + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case (int)CodeInfo.SECURITY_OPTION:
                        try
                        {
                            QuoteDataOption option_data = (QuoteDataOption)QuoteData;
                            exchange = option_data.Exchange;
                            security = option_data.Security;
                            securityName = option_data.SecurityName;
                            symbol = option_data.Symbol;
                            tradingprice = (decimal)option_data.TradingPrice;
                            price = option_data.TradingPrice;
                            // Same price fallback as the other security types.
                            if (price <= 0)
                                price = option_data.ReferencePrice;
                            if (price <= 0)
                                price = option_data.YClosedPrice;

                            ref_price = option_data.ReferencePrice;
                            uppperLimitPrice = option_data.UpperLimitPrice;
                            lowerLimitPrice = option_data.LowerLimitPrice;
                            bidPrice1 = option_data.Bid;
                            askPrice1 = option_data.Ask;
                            change = option_data.Change;
                            bidQty1 = option_data.BidVolume;
                            askQty1 = option_data.AskVolume;
                            
                            priceAdj = Util.GetInstrumentInfo(symbol).SetPRIADJ;
                            // The expiration string is expected as eight characters, yyyyMMdd, and
                            // is split 4/2/2 with slashes into yyyy/MM/dd. An empty result leaves
                            // endDate empty. A shorter non-empty string throws and is caught by
                            // the option case's handler.
                            if (Util.GetExpirationDate(option_data.Symbol) == "")
                            {
                                endDate = "";
                            }
                            else
                            {
                                string date = Util.GetExpirationDate(option_data.Symbol);
                                endDate = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                            }
                            callPut = option_data.CallPut;
                            // long.MinValue marks a missing strike and becomes an empty string;
                            // any other value is converted to display units for the symbol.
                            strikePrice = option_data.StrikePrice == long.MinValue ? "" : Util.ConvertToDisplay(option_data.Symbol, option_data.StrikePrice);
                            settlement_price = option_data.SettlementPrice;
                            prev_settlement_price = option_data.ReferencePrice;
                            future = option_data.Future;
                            underlying = option_data.Underlying;
                            // optionstyle is overwritten only by a non-empty style, so a
                            // position's existing OptionStyle is kept when the feed omits it.
                            if (option_data.OptionStyle != "")
                            {
                                optionstyle = option_data.OptionStyle;
                            }
                            try
                            {
                                // Same HHMMSS-to-local-time conversion as the other cases.
                                filledTime = string.Format("{0:00}:{1:00}:{2:00}", ((option_data.FilledTime) / 10000) % 100, ((option_data.FilledTime) / 100) % 100, (option_data.FilledTime) % 100);
                                filledTime = DateTime.SpecifyKind(DateTime.Parse(today + " " + filledTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                filledTime = "";
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(logger_type.ERROR, this, ex.Message
                                        + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    default:
                        return;
                }

                // An empty symbol means the cast or read failed or the feed sent no symbol; in
                // that case nothing is cached and no position changes.
                if (symbol != "")
                {
                    // Only the first quote object for a symbol is stored; later quotes for the
                    // same symbol do not replace it.
                    if (!dict_quoteData.ContainsKey(symbol))
                    {
                        dict_quoteData[symbol] = QuoteData;
                    }

                    // The position refresh runs only when no specific position is passed in. The
                    // list is copied with ToList so the loop is not affected if the shared list
                    // changes while it runs.
                    if (positionData == null)
                    {
                        // 更新BindUI裡面的Data
                        foreach (PositionData item in Common.list_all_position.ToList())
                        {
                            // Each position has its own try block, so an exception on one row,
                            // such as a symbol with fewer than three dot-separated parts, is
                            // logged with the SecurityType and the loop continues with the next
                            // row.
                            try
                            {
                                // 因為QueryPosition是async，可能會在未正確設定Common.accountMap時，便開始更新PositionData，導致無法讀取Common.dict_account_info的資訊。這邊需等待Common.accountMap設定正確後
                                // 如果不判斷，會導致啟動程式後，可能會卡在重新送出查詢QueryPosition，一直發送
                                if (!Common.accountMap.Keys.ToList().Contains(item.BrokerID + "-" + item.Account))
                                    continue;

                                // A position matches in one of two ways: its own symbol equals the
                                // quote's symbol, or its linked future equals it. The first match
                                // wins, so the future branch never runs for a position holding the
                                // quoted symbol itself.
                                if (item.Symbol == symbol)
                                {
                                    #region set trade price
                                    // The position keeps the first quote object it received; later
                                    // quotes do not overwrite it.
                                    if (item.QuoteData == null)
                                        item.QuoteData = QuoteData;

                                    // The time is only overwritten when the fill time converted
                                    // successfully.
                                    if (filledTime != "")
                                    {
                                        item.Time = filledTime;
                                    }

                                    #region 抓futureSymbol資訊
                                    // The linked future is resolved once per position and then
                                    // kept. For symbols whose third dot-separated part is SSE,
                                    // SZSE or CFFEX, the option's Underlying is used; for all
                                    // others its Future field. For stock and future quotes both
                                    // values are empty, so Future stays empty.
                                    if (item.Future == null || item.Future == "")
                                    {
                                        if ((item.Symbol.Split('.')[2] == "SSE" || item.Symbol.Split('.')[2] == "SZSE" || item.Symbol.Split('.')[2] == "CFFEX"))
                                            item.Future = underlying;
                                        else
                                            item.Future = future;

                                        if (item.Future != "")
                                        {
                                            // The first time a linked future is seen, it is
                                            // subscribed and recorded so later quotes for it reach
                                            // the future branch below. If it is already
                                            // subscribed, the future fields are copied at once
                                            // from another row instead of waiting for the next
                                            // future quote.
                                            if (!m_subSymbolList.Contains(item.Future))
                                            {
                                                Quote.SubSymbol(QuoteAPI, 1, item.Future);
                                                m_subSymbolList.Add(item.Future);
                                            }
                                            else
                                            {
                                                // The copy source is the first row that either holds
                                                // the future symbol itself with its change fields
                                                // filled, or shares the same linked future with its
                                                // future change fields filled. If neither exists,
                                                // the fields stay unset until that future's next
                                                // quote.
                                                foreach (PositionData item_2 in Common.list_all_position.ToList())
                                                {
                                                    if (item_2.Symbol == item.Future && item_2.Change != null && item_2.ChangePercent != null)
                                                    {
                                                        item.FutureName = item_2.ProductName;

                                                        item.FutureTradingPrice = item_2.TradingPrice;
                                                        item.FutureSettlementPrice = item_2.SettlementPrice;
                                                        item.FuturePrevSettlementPrice = item_2.PrevSettlementPrice;
                                                        item.FutureChange = item_2.Change;
                                                        item.FutureChangePercent = item_2.ChangePercent;
                                                        item.ColorFuture = item_2.ColorTrade;
                                                        if (item.SecurityName == null || item.SecurityName == "")
                                                            item.SecurityName = item_2.SecurityName;
                                                        break;
                                                    }
                                                    else if (item_2.Future == item.Future && item_2.FutureChange != null && item_2.FutureChangePercent != null)
                                                    {
                                                        item.FutureName = item_2.FutureName;
                                                        item.FutureTradingPrice = item_2.FutureTradingPrice;
                                                        item.FutureSettlementPrice = item_2.FutureSettlementPrice;
                                                        item.FuturePrevSettlementPrice = item_2.FuturePrevSettlementPrice;
                                                        item.FutureChange = item_2.FutureChange;
                                                        item.FutureChangePercent = item_2.FutureChangePercent;
                                                        item.ColorFuture = item_2.ColorFuture;
                                                        if (item.SecurityName == null || item.SecurityName == "")
                                                            item.SecurityName = item_2.SecurityName;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    #endregion
                                    // All display prices are converted from raw feed units with
                                    // the position's own symbol, so each instrument's formatting
                                    // is applied.
                                    item.TradingPrice = Util.ConvertToDisplay(item.Symbol, price);
                                    item.UpperLimitPrice = Util.ConvertToDisplay(item.Symbol, uppperLimitPrice);
                                    item.LowerLimitPrice = Util.ConvertToDisplay(item.Symbol, lowerLimitPrice);

                                    item.ReferencePrice = Util.ConvertToDisplay(item.Symbol, ref_price);
                                    item.SettlementPrice = Util.ConvertToDisplay(item.Symbol, settlement_price);
                                    item.PrevSettlementPrice = Util.ConvertToDisplay(item.Symbol, prev_settlement_price);
                                    // Profit and loss is recalculated after the prices are set,
                                    // then the account total is pushed using the same
                                    // BrokerID-Account key as accountMap.
                                    CalculatePL(item);
                                    SendTotalPLToMargin(item.BrokerID + "-" + item.Account);

                                    // tradingprice holds a whole number taken from a long, so its
                                    // string form parses back to the same long. dt becomes 0 if
                                    // parsing fails.
                                    long.TryParse(tradingprice.ToString(), out long dt);
                                    // The presence check is on price, but the value shown is the
                                    // raw trading price dt, not the fallback price.
                                    if (price != long.MinValue)
                                    {
                                        item.ShowTradingPrice = Util.ConvertToDisplay2(symbol, dt, true);
                                    }
                                    else
                                    {
                                        item.ShowTradingPrice = "";
                                    }

                                    //成交價Change不動
                                    var TradingPrice = item.ShowTradingPrice;
                                    var val_delta = "";
                                    long ltp = long.MinValue;
                                    var tp_now = dt;
                                    var color_trade2 = -1;
                                    // Only a positive current trading price is compared with the
                                    // last one stored for the symbol. A rise sets red, a fall sets
                                    // green, and no change leaves color_trade2 at -1 so
                                    // ColorTrade2 keeps its previous value.
                                    if (tp_now > 0)
                                    {
                                        if (Common.dict_symbol_tradingPrice.TryGetValue(item.Symbol, out ltp))
                                        {
                                            var val = (tp_now - ltp);
                                            if (val > 0)
                                            {
                                                color_trade2 = (int)FontColor.Red;
                                            }
                                            else if (val < 0)
                                            {
                                                color_trade2 = (int)FontColor.Green;
                                            }

                                            // When the price moved, the new and previous formatted
                                            // prices are compared character by character to find
                                            // where they first differ. "1523.5" against "1521.5"
                                            // differs at index 3, giving "3.5". Strings of
                                            // different length count as fully changed (index 0).
                                            if (val != 0)
                                            {
                                                string tempLTP = ltp == long.MinValue ? "" : Util.ConvertToDisplay2(item.Symbol, ltp, true);
                                                var l1 = TradingPrice.Length;
                                                var l2 = tempLTP.Length;
                                                var diffInt = -1;
                                                if (l1 == l2)
                                                {
                                                    var a1 = TradingPrice.ToArray();
                                                    var a2 = tempLTP.ToArray();
                                                    for (var i = 0; i < l1; i++)
                                                    {
                                                        if (a1[i] != a2[i])
                                                        {
                                                            diffInt = i;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    diffInt = 0;
                                                }

                                                if (diffInt >= 0)
                                                {
                                                    val_delta = TradingPrice.Substring(diffInt);
                                                }
                                            }
                                        }

                                        // The current price is stored after the comparison so the
                                        // next quote for this symbol compares against it.
                                        // Non-positive prices are never stored.
                                        Common.dict_symbol_tradingPrice[item.Symbol] = tp_now;
                                    }

                                    if (val_delta != "" && !TradingPrice.EndsWith(val_delta))
                                    {
                                        val_delta = "";
                                    }
                                    else
                                    {
                                        // 暫時不显示
                                        val_delta = "";
                                    }
                                    if (val_delta != "")
                                    {
                                        item.TradingPriceChange = val_delta;

                                        for (int i = 0; i < Common.positionDatas.Count; i++)
                                        {
                                            var p = Common.positionDatas[i];
                                            if (p.Symbol == item.Symbol && p != item)
                                            {
                                                p.TradingPriceChange = val_delta;
                                                if (color_trade2 >= 0)
                                                    p.ColorTrade2 = color_trade2;

                                                if (p.ShowTradingPrice != "" && p.TradingPriceChange != "")
                                                {
                                                    var a1 = p.ShowTradingPrice;
                                                    var a2 = p.TradingPriceChange;
                                                    if (!a1.EndsWith(a2))
                                                    {
                                                        p.TradingPriceChange = "";
                                                    }
                                                }
                                                else
                                                {
                                                    p.TradingPriceChange = "";
                                                }
                                            }
                                        }
                                    }
                                    // A per-character change suffix is kept only if it still
                                    // matches the end of the shown trading price; otherwise, or
                                    // when either string is empty, it is cleared.
                                    if (item.ShowTradingPrice != "" && item.TradingPriceChange != "")
                                    {
                                        var a1 = item.ShowTradingPrice;
                                        var a2 = item.TradingPriceChange;
                                        if (!a1.EndsWith(a2))
                                        {
                                            item.TradingPriceChange = "";
                                        }
                                    }
                                    else
                                    {
                                        // 暫時不显示
                                        item.TradingPriceChange = "";
                                    }

                                    // The change shows as an arrow plus its absolute value in
                                    // display units: -25 becomes "▼" followed by the display of
                                    // 25. A zero change or the long.MinValue marker gives an empty
                                    // string.
                                    string change_str = "";
                                    if (change != long.MinValue)
                                    {
                                        change_str = change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(change))) :
                                                change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(symbol, change)) : "";
                                    }
                                    item.Change = change_str;
                                    // The percentage stays "0.00%" when change or reference is
                                    // missing (long.MinValue), and becomes a full-width dash when
                                    // the reference is 0, which avoids dividing by zero. Example:
                                    // change 50 over ref_price 1000 gives "5.00%".
                                    string change_percent = "0.00%";
                                    if (change != long.MinValue && ref_price != long.MinValue)
                                    {
                                        if (ref_price == 0)
                                        {
                                            change_percent = "－";
                                        }
                                        else
                                        {
                                            change_percent = string.Format("{0:0.00}%", (((double)change / (double)ref_price) * 100));
                                        }
                                    }
                                    item.ChangePercent = change_percent;

                                    // When no bid arrives (long.MinValue), the Bid text keeps its
                                    // last value but its colour resets to 0. The ask below works
                                    // the same way.
                                    int color_bid = 0;
                                    if (bidPrice1 != long.MinValue)
                                    {
                                        item.Bid = Util.ConvertToDisplay(item.Symbol, bidPrice1);
                                        color_bid = Common.getColorType(1, bidPrice1, ref_price, uppperLimitPrice, lowerLimitPrice);
                                    }
                                    item.ColorBid = color_bid;

                                    int color_ask = 0;
                                    if (askPrice1 != long.MinValue)
                                    {
                                        item.Ask = Util.ConvertToDisplay(item.Symbol, askPrice1);
                                        color_ask = Common.getColorType(1, askPrice1, ref_price, uppperLimitPrice, lowerLimitPrice);
                                    }
                                    item.ColorAsk = color_ask;

                                    // The trade colour uses the fallback price, compared against
                                    // the reference and limit prices.
                                    int color_trade = Common.getColorType(1, price, ref_price, uppperLimitPrice, lowerLimitPrice);
                                    item.ColorTrade = color_trade;
                                    if (color_trade2 >= 0)
                                        item.ColorTrade2 = color_trade2;

                                    int color_mid = 0;
                                    // The mid price is computed only when bid, ask and price are
                                    // all present. It is built from the display strings just set,
                                    // then converted back to feed units so it can be coloured on
                                    // the same scale as the other prices.
                                    if (askPrice1 != long.MinValue && bidPrice1 != long.MinValue && price != long.MinValue)
                                    {
                                        string mid = Util.CalcMidPrice(item.Symbol, item.Bid.ToString(), item.Ask.ToString(), item.TradingPrice.ToString());
                                        item.Mid = mid;

                                        long midPriceInline = Util.ConvertToTrade(symbol, mid);
                                        color_mid = Common.getColorType(1, midPriceInline, ref_price, uppperLimitPrice, lowerLimitPrice);
                                    }
                                    item.ColorMid = color_mid;

                                    int color_settle = 0;
                                    // Settlement fields are filled only when a settlement display
                                    // value exists and is not "-" or empty. The change is
                                    // settlement minus reference: 0 shows "-", otherwise an arrow
                                    // and absolute value. The percent uses the same zero-reference
                                    // dash as the trade change.
                                    if (item.SettlementPrice != null && (item.SettlementPrice != "-" && item.SettlementPrice != ""))
                                    {
                                        color_settle = Common.getColorType(1, settlement_price, ref_price, uppperLimitPrice, lowerLimitPrice);
                                        string chg_str_1 = "";
                                        var change_1 = settlement_price - ref_price;
                                        if (change_1 == 0)
                                        {
                                            chg_str_1 = "-";
                                        }
                                        else if (change_1 != long.MinValue)
                                        {
                                            chg_str_1 = change_1 < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(change_1))) :
                                                    change_1 > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(symbol, change_1)) : "";
                                        }
                                        item.SettlementPriceChange = chg_str_1;

                                        string chg_percent_1 = "0.00%";
                                        if (ref_price == 0)
                                        {
                                            chg_percent_1 = "－";
                                        }
                                        else
                                        {
                                            chg_percent_1 = string.Format("{0:0.00}%", (((double)change_1 / (double)ref_price) * 100));
                                        }
                                        item.SettlementPriceChangePercent = chg_percent_1;
                                    }
                                    item.ColorSettlementPrice = color_settle;
                                    // Upper and lower limit colours are fixed and do not depend on
                                    // the quote.
                                    item.ColorUpper = (int)FontColor.Blue;
                                    item.ColorLower = (int)FontColor.BrightGreen;

                                    // The average price is truncated to a whole number and
                                    // coloured against this quote's reference and limit prices.
                                    long avgPrice = (long)item.AvgPrice;

                                    int color_avgPrice = Common.getColorType(1, avgPrice, ref_price, uppperLimitPrice, lowerLimitPrice);
                                    item.ColorAvgPrice = color_avgPrice;
                                    item.CallPut = callPut;
                                    // The expiry is filled only once, when the position has none.
                                    // The other view is then refreshed on the dispatcher at
                                    // background priority, since this handler may run off the UI
                                    // thread; a failure there is logged on the UI thread.
                                    if (item.EndDate == null || item.EndDate == "")
                                    {
                                        item.EndDate = endDate;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                        {
                                            try
                                            {
                                                if (UserControl5.view != null)
                                                {
                                                    UserControl5.view.Refresh();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(logger_type.ERROR, this, ex.Message
                                                    + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }

                                    item.BidVolume = bidQty1;
                                    item.AskVolume = askQty1;
                                    item.StrikePrice = strikePrice;
                                    item.Security = security;

                                    // Security name and option style only replace existing values
                                    // when the quote supplied non-empty ones.
                                    if (securityName != "")
                                        item.SecurityName = securityName;
                                    if (optionstyle != "")
                                        item.OptionStyle = optionstyle;

                                    #endregion
                                }
                                else if (item.Future != null && item.Future == symbol)
                                {
                                    #region set future price
                                    // This position's linked future was quoted: future price,
                                    // settlement, change and colour are refreshed from this quote,
                                    // using the same arrow, percentage and zero-reference rules as
                                    // the main branch. The security name is only filled in if it
                                    // is missing.
                                    item.FutureName = Util.GetProductShowName(symbol);
                                    item.FutureTradingPrice = Util.ConvertToDisplay(symbol, price);
                                    item.FutureSettlementPrice = Util.ConvertToDisplay(symbol, settlement_price);
                                    item.FuturePrevSettlementPrice = Util.ConvertToDisplay(symbol, prev_settlement_price);

                                    if (item.SecurityName == null || item.SecurityName == "")
                                        item.SecurityName = securityName;

                                    string future_change_str = "";
                                    if (change != long.MinValue)
                                    {
                                        future_change_str = change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(change))) :
                                                change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(symbol, change)) : "";
                                    }
                                    item.FutureChange = future_change_str;
                                    string future_change_percent = "0.00%";
                                    if (change != long.MinValue && ref_price != long.MinValue)
                                    {
                                        if (ref_price == 0)
                                        {
                                            future_change_percent = "－";
                                        }
                                        else
                                        {
                                            future_change_percent = string.Format("{0:0.00}%", (((double)change / (double)ref_price) * 100));
                                        }
                                    }
                                    item.FutureChangePercent = future_change_percent;
                                    int color_future = Common.getColorType(1, price, ref_price, uppperLimitPrice, lowerLimitPrice);
                                    item.ColorFuture = color_future;
                                    #endregion
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(logger_type.ERROR, this, "SecurityType=" + SecurityType + " " + ex.Message
                                    + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(logger_type.ERROR, this, ex.Message
                                        + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region CalculatePL

        public void CalculatePL(PositionData data)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Func.SystemLogger(logger_type.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 重新查詢
        /// <summary>
        /// Forces a full re-query of positions: drops every quote subscription this control made,
        /// asks for positions to be reloaded, and locks the button until the reload timeout handler
        /// or the failure dialog re-enables it.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(logger_type.DEBUG, this, "[btn_reload_Click] start");

                // Unsubscribing runs in parallel over m_subSymbolList. The list is cleared only
                // after the loop finishes, so the symbols are enumerated before removal, and the
                // next quotes subscribe futures afresh.
                Parallel.ForEach(m_subSymbolList, symbol => {
                    Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                    Quote.UnSubGreeks(QuoteAPI, symbol, "");
                });
                m_subSymbolList.Clear();
                list_log_quote_symbol.Clear();

                // The reload message carries flag 10 instead of 6 when the broker service reports
                // BrokerMode "1".
                int reload_flag = 6;
                string brokerMode = TradeAPI.GetGeneralService("BrokerMode");
                if (brokerMode == "1")
                {
                    reload_flag = 10;
                }
                Func.SendMessage(this, MessageType.NOTIFY_SUB, reload_flag, "ReloadPositionData");
                btn_reload.IsEnabled = false;
                btn_reload.Content = Func.GetResource("PositionReport.k003", "Reloading...").ToString();

                // A one-shot timer: due in 10000 ms with period 0, so it fires once. A timer still
                // pending from an earlier click is reused rather than replaced, so repeated clicks
                // do not stack timeouts.
                if (reloadTimer == null)
                    reloadTimer = new System.Threading.Timer(ReloadTimeOut, null, 10000, 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(logger_type.ERROR, this, ex.Message
                                       + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the reload timer fires. It first disposes and clears
        /// the timer so the next reload click can arm a new one.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                if (reloadTimer != null)
                {
                    reloadTimer.Dispose();
                    reloadTimer = null;
                }
                // Accounts still waiting for positions after ten seconds are logged one by one and
                // the waiting list is cleared. The timeout dialog is shown only in this case; if
                // the list is already empty, the reload is treated as finished and nothing is
                // shown.
                if (ToggleButtons.list_showLoading_position.Count > 0)
                {
                    foreach (var acc in ToggleButtons.list_showLoading_position)
                    {
                        Func.SystemLogger(logger_type.DEBUG, this, "[ReloadTimeOut] position reload timeout acc=" + acc);
                    }
                    ToggleButtons.list_showLoading_position.Clear();
                    Func.SystemLogger(logger_type.DEBUG, this, "重新查詢持倉超過 10000 ms -> 顯示查詢逾時");
                    ShowQueryFaileMessageWindow(8);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(logger_type.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Marshals to the UI thread because callers such as the timer callback run off it. The
        /// dialog is modal to the main window, and only after the user closes it are the reload
        /// button and loading overlay restored.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // 若在單機連線，造成 [btn_reload_Click] 沒有往下執行，這邊則把相關項目解除
                    DialogWindow dialog = new DialogWindow(msg_type, true,"","");
                    dialog.Owner = Application.Current.MainWindow;
                    dialog.ShowDialog();

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(logger_type.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        #endregion

        #region 單筆全平倉
        /// <summary>
        /// Closes the net quantity of every position in the grid after a confirmation. The dialog
        /// text says pending close and exercise orders are cancelled first and closes go out at
        /// market price, with no guarantee of a fill.
        /// </summary>
        private void btn_allNetQtyclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogWindow window = new DialogWindow(false);
                window.Owner = Application.Current.MainWindow;
                window.Width = 320;
                window.Height = 180;
                window.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k17", "是否要将画面上的净持仓全数平仓！？").ToString() + Environment.NewLine
                    + Func.GetResource("OrderManager.DialogWindow.k18", "此操作将撤销平仓挂单和行权挂单，再以市价发出平仓指令，但不确保成交。").ToString();
                window.ShowDialog();

                // A null DialogResult, such as the window being closed without a choice, counts as
                // not confirmed.
                if (window.DialogResult != null && window.DialogResult.Value == true)
                {
                    bool has_no_market = false;
                    // Only rows with IsShow set are checked for no-market restrictions. The scan
                    // stops at the first product whose restriction string is non-empty, and the
                    // broker key is BrokerID-Account.
                    foreach (PositionData data in myDataGrid.Items.Cast<PositionData>().ToList())
                    {
                        if (data.IsShow)
                        {
                            string no_market = TradeAPI.GetNoMarketTrans(data.BrokerID + "-" + data.Account, data.Symbol);
                            Func.SystemLogger(logger_type.DEBUG, this, "[btn_allclose_Click] BrokerID=" + data.BrokerID + " Account=" + data.Account + " Symbol=" + data.Symbol + " GetNoMarketTrans=" + no_market);

                            if (no_market != "")
                            {
                                has_no_market = true;
                                break;
                            }
                        }
                    }
                    if (has_no_market)
                    {
                        string tmpStr_1 = Func.GetResource("PositionReport.k95", "Some Products").ToString();
                        Window tmp_window = Util.ShowDialogMessage(4, tmpStr_1);
                        // Only an explicit false result aborts. A true or null result continues
                        // with the close.
                        if (tmp_window.DialogResult != null && tmp_window.DialogResult.Value == false)
                        {
                            return;
                        }
                    }

                    // Close orders for all grid rows are sent concurrently on a snapshot of the
                    // items. Each row has its own try block, so one failing close does not stop
                    // the others.
                    Parallel.ForEach(myDataGrid.Items.Cast<PositionData>().ToList(), data =>
                    {
                        try
                        {
                            ClosePositionNetQty(data);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(logger_type.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(logger_type.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// price_type 0 means choose the order type from the broker's matrix; any other value is
        /// used as given. A stock row with zero quantity, or a future or option row with equal long
        /// and short totals, sends nothing.
        /// </summary>
        private void ClosePositionNetQty(PositionData pdata, int price_type = 0, int tick = 0)
        {
            try
            {
                Func.SystemLogger(logger_type.DEBUG, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start...");
                // The matrix string is upper-cased so the keyword checks below ignore case; the
                // second ToUpper is repeated on the already upper-cased value.
                string matrix_double = TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol).ToUpper();

                Func.SystemLogger(logger_type.DEBUG, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + matrix_double);
                matrix_double = matrix_double.ToUpper();

                int orderTypeMatrix = price_type;
                if (price_type == 0)
                {
                    // The checks run in this order and the first match wins: MARKET gives 0,
                    // 5LVLMKT gives 3, BST gives 4. A matrix containing both MARKET and BST
                    // therefore uses 0. With none of the three, the row is logged and skipped
                    // without sending.
                    if (matrix_double.Contains("MARKET"))
                    {
                        orderTypeMatrix = 0;
                    }
                    else if (matrix_double.Contains("5LVLMKT"))
                    {
                        orderTypeMatrix = 3;
                    }
                    else if (matrix_double.Contains("BST"))
                    {
                        orderTypeMatrix = 4;
                    }
                    else
                    {
                        Func.SystemLogger(logger_type.DEBUG, this, pdata.Symbol + " 平倉支援單別找不到 OrderTypeMatrix=" + matrix_double);
                        return;
                    }

                }

                // Stock positions are identified by the symbol prefix. They are always closed with
                // a sell of the absolute quantity.
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    string cancelCloseWorking = "CancelCloseWorking=2";//0:無，1:全部，2:僅同一商品
                    int qty = Math.Abs(pdata.Qty);
                    if (qty > 0)
                    {
                        //1: 多頭部位送出賣出平倉單 2: 空頭部位送出買進平倉單

                        CloseStockPositionNetQty(pdata, Math.Abs(qty), (int)OP_SIDE.SELL, orderTypeMatrix, tick, cancelCloseWorking);
                    }

                }
                else if (pdata.Symbol.StartsWith("TC.F.") || pdata.Symbol.StartsWith("TC.O."))
                {
                    // For futures and options the side comes from comparing the long and short
                    // totals, not from the sign of Qty. The quantity sent is the absolute value of
                    // Qty: with SumLongQty 2, SumShortQty 5 and Qty -3, a buy of 3 is sent.
                    int qty = pdata.Qty; // 與前端顯示方式一致。
                    bool isSell = false;
                    bool isBuy = false;
                    if (pdata.SumLongQty > pdata.SumShortQty)
                        isSell = true;
                    else if (pdata.SumLongQty < pdata.SumShortQty)
                        isBuy = true;

                    // isSell:多單結餘 送出賣出單平倉, isBuy( 淨倉:0) 送出買進單平倉
                    if (isSell)
                    {

                        string cancelCloseWorking = "CancelCloseWorking=2";//0:無，1:全部，2:僅同一商品
                        //1: 多頭部位送出賣出平倉單 2: 空頭部位送出買進平倉單
                        CloseFutureOptionPositionNetQty(pdata, Math.Abs(qty), (int)OP_SIDE.SELL, orderTypeMatrix, tick, cancelCloseWorking);
                    }
                    else if (isBuy)
                    {

                        string cancelCloseWorking = "CancelCloseWorking=2";//0:無，1:全部，2:僅同一商品

                        //1: 多頭部位送出賣出平倉單 2: 空頭部位送出買進平倉單
                        CloseFutureOptionPositionNetQty(pdata, Math.Abs(qty), (int)OP_SIDE.BUY, orderTypeMatrix, tick, cancelCloseWorking);
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(logger_type.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
