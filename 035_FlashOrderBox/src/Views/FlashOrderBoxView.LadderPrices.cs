/*
 * Builds and scrolls the price ladder shown in the flash order grid. UpdateListPriceUnit writes a
 * center price into the middle row and fills the rows above and below by stepping price by price,
 * asking CheckCompressLevel whether each price earns a row under the current compression mode. It
 * then calls UpdateListTradePrice, which pins the last trade price and its neighbours near the top
 * or bottom edge when trading has reached there, shifting them by one row when working orders lie
 * beyond. ResetDatagrid, driven by the mouse wheel handler, moves the shared nCenterPrice, keeps
 * it within the limit prices and redraws the ladder. The methods share the limit strings, the
 * bid/ask arrays and volume maps, compressLevel, nGridDataCount and the row collection.
 */
using FlashOrderBox.DataModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using static TCoreAPI.Util;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Rewrites every row's Price and PriceLong around centerPrice. Prices are longs scaled by
        /// 10^10 (a long of 10000000000 is a price of 1), which is why each is divided by
        /// 10000000000m before it is compared with the decimal limits. Rows above the center get
        /// rising prices and rows below get falling ones, always stepping nMergeTick at a time.
        /// </summary>
        private void UpdateListPriceUnit(long centerPrice, string symbol)
        {
            try
            {
                // nCount bounds the downward fill, while the center row comes from nGridDataCount,
                // so the two counts are expected to match.
                int nCount = QuoteDataGridItemsSource.Count();
                // long.MinValue is the "no price" marker used throughout; with no center price the
                // ladder is left untouched.
                if (centerPrice == long.MinValue)
                    return;

                isFirstSetPrice = false;

                var sdenter = centerPrice;
                // long.MinValue here means "no limit", so a limit that fails to parse puts no
                // bound on the fill loops.
                decimal upper = long.MinValue;
                decimal lower = long.MinValue;
                string strShow = "";
                int nCenterPos = 0;
                long lower_long = long.MinValue;
                //原本的上下限價
                if (strUpperLimitPrice.IndexOf("/") >= 0 || strLowerLimitPrice.IndexOf("/") >= 0)
                {
                    // A slash in either limit string sends both limits through ConvertToTrade
                    // instead of decimal parsing, and the results are scaled back to decimals.
                    long upper_long = TCoreAPI.Util.ConvertToTrade(Symbol, strUpperLimitPrice);
                    lower_long = TCoreAPI.Util.ConvertToTrade(Symbol, strLowerLimitPrice);

                    upper = upper_long / 10000000000m;
                    lower = lower_long / 10000000000m;

                }
                else
                {
                    // On a failed parse the scaled value becomes long.MinValue, and the next two
                    // lines copy that marker into the decimal so the bound checks skip it.
                    lower_long = decimal.TryParse(strLowerLimitPrice, out lower) ? (long)(lower * 10000000000m) : long.MinValue;
                    long upper_long = decimal.TryParse(strUpperLimitPrice, out upper) ? (long)(upper * 10000000000m) : long.MinValue;
                    if (upper_long == long.MinValue) upper = long.MinValue;
                    if (lower_long == long.MinValue) lower = long.MinValue;
                }

                string upperdisplay = TCoreAPI.Util.ConvertToDisplay2(Symbol, sdenter, true, 0);

                //取出報價最小單位
                Util.InstrumentInfo model = Util.GetInstrumentInfo(symbol);
                // accuracy counts the decimal places of the tick size and is passed to
                // ConvertToDisplay2 as the display precision; it stays -1 if TickSize does not
                // parse.
                int accuracy = -1;
                decimal ticksize;

                if (decimal.TryParse(model.TickSize, out ticksize))
                {
                    string format = ticksize.ToString();
                    if (format.IndexOf('.') > 0)
                    {
                        // Example: a tick size of 0.25 gives the string "0.25", length 4 with the
                        // dot at index 1, so accuracy is 4 - 1 - 1 = 2.
                        accuracy = format.Length - format.IndexOf('.') - 1;
                    }
                    else
                    {
                        accuracy = 0;
                    }                  
                }

                // Zero-based center row: 20 rows give 20 / 2 - 1 = 9, and 21 rows give (21 + 1) /
                // 2 - 1 = 10, so on an even count the center sits just above the midpoint.
                if (nGridDataCount % 2 == 0)
                { nCenterPos = nGridDataCount / 2; }
                else
                { nCenterPos = (nGridDataCount + 1) / 2; }
                nCenterPos = nCenterPos - 1;

                // Refreshes ask_p_max, ask_p_min, bid_p_max and bid_p_min, which
                // CheckCompressLevel reads for every candidate price below.
                GetBidAskMaxMinPrice();

                decimal _CenterPrice = sdenter / 10000000000m;

                // With a center row of 0 (a grid of one or two rows) nothing is filled; only
                // UpdateListTradePrice runs.
                if (nCenterPos > 0)
                {
                    int nModCount = 0;
                    QuoteDataGridItemsSource[nCenterPos].Price = Util.ConvertToDisplay2(symbol, sdenter, true, accuracy);
                    QuoteDataGridItemsSource[nCenterPos].PriceLong = sdenter;

                    long price = sdenter;
                    // The row index is not stepped in the for header. It moves only when a price
                    // is accepted, so each pass tries the next higher price until enough accepted
                    // prices fill rows nCenterPos-1 down to 0.
                    for (int i = nCenterPos - 1; i >= 0;)
                    {
                        nModCount++;
                        price = GetUpPrice(symbol, price, nMergeTick);
                        strShow = TCoreAPI.Util.ConvertToDisplay2(symbol, price, true, accuracy);

                        decimal pricenow = price / 10000000000m;

                        // Prices that CheckCompressLevel rejects are skipped without taking a row,
                        // so neighbouring rows can be several steps apart.
                        if (CheckCompressLevel(price))
                        {

                            // An accepted price beyond the upper or lower limit still uses up its
                            // row but is shown blank, with PriceLong set to long.MinValue, so the
                            // row carries no price.
                            if (pricenow == long.MinValue || ((upper != long.MinValue && pricenow > upper) || (lower != long.MinValue && pricenow < lower)))
                            {
                                QuoteDataGridItemsSource[i].Price = "";
                                QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Price = strShow;
                                QuoteDataGridItemsSource[i].PriceLong = price;
                            }

                            i--;
                        }
                    }
                    // The downward pass starts again from the center price and fills rows
                    // nCenterPos+1 through nCount-1 the same way.
                    price = sdenter;
                    nModCount = 0;
                    for (int i = nCenterPos + 1; i <= nCount - 1;)
                    {
                        nModCount++;
                        price = GetDownPrice(symbol, price, nMergeTick);
                        strShow =TCoreAPI.Util.ConvertToDisplay2(symbol, price, true, accuracy);
                        decimal pricenow = price / 10000000000m;

                        if (CheckCompressLevel(price))
                        {
                            if (pricenow == long.MinValue || ((upper != long.MinValue && pricenow > upper) || (lower != long.MinValue && pricenow < lower)))
                            {
                                QuoteDataGridItemsSource[i].Price = "";
                                QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Price = strShow;
                                QuoteDataGridItemsSource[i].PriceLong = price;
                            }

                            i++;
                        }
                    }
                }
                // Runs after the full fill because it reads row prices, such as row 1 and row
                // nGridDataCount-3, that were just written.
                UpdateListTradePrice();
            }
            catch (Exception ex)
            {

                // Any exception ends the redraw part-way, leaving some rows with new prices and
                // others with old ones; it is only logged.
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides whether price p_long gets a ladder row under compressLevel: 0 shows every price,
        /// 1 keeps only book levels with volume, 2 hides prices strictly inside the spread, and 3
        /// needs both the level-1 and level-2 tests. The last trade price is always shown. Returns
        /// false if an exception is caught.
        /// </summary>
        private bool CheckCompressLevel(long p_long)
        {
            bool bRet = false;
            try
            {
                // bask turns false only when the second ask and second bid are both 0 or
                // long.MinValue; then the volume maps alone decide, without also requiring the
                // price to be in the AskPrice or BidPrice arrays. With an empty AskPrice it stays
                // true.
                bool bask = true;
                if (AskPrice.Length > 0)
                {
                    if (AskPrice[1] == 0 || AskPrice[1] == long.MinValue)
                    {
                        if (BidPrice.Length > 0)
                        {
                            if (BidPrice[1] == 0 || BidPrice[1] == long.MinValue)
                            {
                                bask = false;
                            }
                        }
                    }
                }

                if (compressLevel == 0)
                {
                    bRet = true;
                }
                //一律顯示N檔有價單
                else if (compressLevel == 1)
                {
                    // The level-1 filter applies only when all four book extremes are positive;
                    // otherwise every price is shown.
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        // Only prices inside the ask range or the bid range are filtered, and
                        // there a price needs positive volume on some side. Example: with asks 101
                        // to 105 and no volume at 103, 103 is hidden, while 110 lies outside both
                        // ranges and is shown.
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            if (bask)
                            {
                                if (AskPrice.Contains(p_long) && AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0
                                || BidPrice.Contains(p_long) && BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0)
                                {
                                    bRet = true;
                                }
                            }
                            else
                            {
                                if (AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0
                                    || BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0)
                                {
                                    bRet = true;
                                }
                            }
                        }
                        else
                        {
                            // Prices outside both book ranges are shown, so the ladder continues
                            // past the depth of the book.
                            bRet = true;
                        }
                    }
                    else
                    {
                        bRet = true;
                    }
                }
                //一律顯示成交價格
                else if (compressLevel == 2)
                {
                    if (ask_p_min > 0 && bid_p_max > 0)
                    {
                        // Shown when at or above the best ask (AskPrice[0]), at or below the best
                        // bid (BidPrice[0]), or equal to the last trade. Example: bid 100 and ask
                        // 103 hide 101 and 102 unless one of them traded last.
                        if (p_long >= AskPrice[0] || p_long <= BidPrice[0] || p_long == tradingPrice)
                        {
                            bRet = true;
                        }
                    }
                    else
                    {
                        // Without a positive best ask and best bid there is no spread to compress,
                        // so every price is shown.
                        bRet = true;
                    }
                }
                else if (compressLevel == 3) //檔數＋成交價
                {
                    // Level 3 runs the same two tests as levels 1 and 2 and shows the price only
                    // if both pass.
                    bool bBidAsk = false;
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            if (bask)
                            {
                                if (AskPrice.Contains(p_long) && AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0
                                    || BidPrice.Contains(p_long) && BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0)
                                {
                                    bBidAsk = true;
                                }
                            }
                            else
                            {
                                if (AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0
                                    || BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0)
                                {
                                    bBidAsk = true;
                                }
                            }
                        }
                        else
                        {
                            bBidAsk = true;
                        }
                    }
                    else
                    {
                        bBidAsk = true;
                    }

                    bool bLastP = false;
                    if (ask_p_min > 0 && bid_p_max > 0)
                    {
                        if (p_long >= AskPrice[0] || p_long <= BidPrice[0] || p_long == tradingPrice)
                        {
                            bLastP = true;
                        }
                    }
                    else
                    {
                        bLastP = true;
                    }

                    bRet = bBidAsk & bLastP;
                }

                // Applied after every mode so the last trade price can never be dropped from the
                // ladder.
                if(p_long == tradingPrice)
                {
                    bRet = true;
                }


            }
            catch (Exception e)
            {
                commonLogs.Error(this, e.Message + Environment.NewLine + e.StackTrace);
            }
            return bRet;
        }

        /// <summary>
        /// Pins the last trade price and one step on each side into fixed rows near the bottom
        /// (when trading is at or below row nGridDataCount-3) or near the top (when it is at or
        /// above row 1). Working orders beyond the trade move those rows one further in. It also
        /// sets the bPriceUp, bPriceDown, bOnOrder and bUnderOrder fields and the
        /// Color_Up/Color_Down marks.
        /// </summary>
        private void UpdateListTradePrice()
        {
            try
            {
                // Both the center and a trade price are needed; without them the rows keep what
                // UpdateListPriceUnit wrote.
                if (nCenterPrice == long.MinValue || tradingPrice == long.MinValue)
                    return;

                // These flags are rebuilt from the order maps on every call, so a cleared order
                // stops shifting the pinned rows on the next redraw.
                bOnOrder = false;
                bUnderOrder = false;
                long upper = long.MinValue;
                long lower = long.MinValue;
                long tradePrice = long.MinValue;
                long upperlimit = long.MinValue;
                long lowerlimit = long.MinValue;

                long price_up = long.MinValue;
                long price_down = long.MinValue;
                string strShow = "";

                int nCount = QuoteDataGridItemsSource.Count();

                //漲停
                upperlimit = TCoreAPI.Util.ConvertToTrade(Symbol, strUpperLimitPrice);
                //跌停
                lowerlimit = TCoreAPI.Util.ConvertToTrade(Symbol, strLowerLimitPrice);

                int nCenterPos = 0;

                if (nGridDataCount % 2 == 0)
                { nCenterPos = nGridDataCount / 2; }
                else
                { nCenterPos = (nGridDataCount + 1) / 2; }
                nCenterPos = nCenterPos - 1;

                // lower and upper are the prices reached by stepping from the center to the bottom
                // and top edges. Example with 20 rows: the center row is 9, so lower is 20 - 9 - 2
                // = 9 steps down and upper is 9 steps up.
                lower = GetDownPrice(Symbol, nCenterPrice, nGridDataCount - nCenterPos - 1 - 1);
                upper = GetUpPrice(Symbol, nCenterPrice, (nCenterPos - 1 + 1));

                bool bShowLowPriceUI = false;
                bool bShowUpPriceUI = false;

                //解決秒跳盤密集問題
                if (tradingPrice != long.MinValue)
                {
                    TCoreAPI.Util.ConvertToDisplay2(Symbol, tradingPrice, true,0);
                    tradePrice = tradingPrice;

                    // Trade at or above the row 1 price, which must be set, means it has reached
                    // the top of the ladder.
                    if (QuoteDataGridItemsSource[1].PriceLong <= tradePrice && QuoteDataGridItemsSource[1].PriceLong != long.MinValue)
                    {
                        bShowUpPriceUI = true;
                    }

                    // Trade at or below the price in row nGridDataCount-3 means it has reached the
                    // bottom rows.
                    if (QuoteDataGridItemsSource[nGridDataCount - 3].PriceLong >= tradePrice)
                    {
                        bShowLowPriceUI = true;
                    }
                }
                Dictionary<string, int> map_SQty = null;

                // One step past the trade on each side; only orders beyond these count as being
                // outside the pinned rows.
                price_down = GetDownPrice(Symbol, tradingPrice, 1);
                price_up = GetUpPrice(Symbol, tradingPrice, 1);
                // bPriceDown and bPriceUp record whether the trade lies at or beyond the edge
                // prices; the order scan below acts only on these.
                if (tradePrice <= lower)
                {
                    bPriceDown = true;
                }
                else
                {
                    bPriceDown = false;
                }

                if (tradePrice >= upper)
                {
                    bPriceUp = true;
                }
                else
                {
                    bPriceUp = false;
                }

                // The maps are keyed by account and symbol joined with a comma, and each inner map
                // is keyed by the order price as a display string, which ConvertToTrade turns back
                // into a scaled long.
                if (mapBuyQty != null && SelectedAccount != null && mapBuyQty.TryGetValue(SelectedAccount.Account + "," + Symbol, out map_SQty))
                {
                    foreach (string priceret in map_SQty.Keys.ToList())
                    {
                        long qtyprice = TCoreAPI.Util.ConvertToTrade(Symbol, priceret);
                        //有委賣單/停損買單
                        if (qtyprice > price_up && bPriceUp)
                        {
                            // An order above the trade while trading is at the top edge reserves
                            // one extra row: bOnOrder later moves the pinned top rows down by one.
                            upper = GetUpPrice(Symbol, nCenterPrice, nCenterPos - 1 - 1);
                            bOnOrder = true;
                        }

                        //有委買單/停損賣單
                        if (qtyprice < price_down && bPriceDown)
                        {
                            lower = GetDownPrice(Symbol, nCenterPrice, nGridDataCount - nCenterPos - 1 - 1);
                            bUnderOrder = true;
                        }
                    }
                }
                // The second map is scanned only if the first did not already set both flags.
                if (!bUnderOrder || !bOnOrder)
                {
                    if (mapBuyQty != null && SelectedAccount != null && mapSellQty.TryGetValue(SelectedAccount.Account + "," + Symbol, out map_SQty))
                    {
                        foreach (string priceret in map_SQty.Keys.ToList())
                        {
                            long qtyprice = TCoreAPI.Util.ConvertToTrade(Symbol, priceret);

                            //有委賣單
                            if (qtyprice > price_up && bPriceUp)
                            {
                                upper = GetUpPrice(Symbol, nCenterPrice, nCenterPos - 1 - 1);
                                bOnOrder = true;
                            }

                            //有委買/停損賣單
                            if (qtyprice < price_down && bPriceDown)
                            {
                                lower = GetDownPrice(Symbol, nCenterPrice, nGridDataCount - nCenterPos - 1 - 1);
                                bUnderOrder = true;
                            }
                        }
                    }
                }

                // The fixed-index writes below assume at least five rows, for example rows 2 and 3
                // and nCount-5.
                if (QuoteDataGridItemsSource.Count == 0)
                    return;
                //重置
                if (QuoteDataGridItemsSource.Count - 4 >= 0)
                {
                    // Clears the marks left by the previous call before this call places new ones;
                    // the marks may sit on either of two rows depending on the order offset.
                    QuoteDataGridItemsSource[QuoteDataGridItemsSource.Count - 4].Color_Up = 0;
                }
                if (QuoteDataGridItemsSource.Count - 5 >= 0)
                {
                    QuoteDataGridItemsSource[QuoteDataGridItemsSource.Count - 5].Color_Up = 0;
                }

                if (QuoteDataGridItemsSource.Count > 0)
                {
                    QuoteDataGridItemsSource[2].Color_Down = 0;
                    QuoteDataGridItemsSource[3].Color_Down = 0;
                }

                //解決秒跳盤密集問題
                if (bShowLowPriceUI)
                {
                    // With an order below the trade, the three pinned rows move up one so the
                    // bottom row stays free for it.
                    int nOffsetWhenOrder = 0;
                    if (bUnderOrder)
                    {
                        nOffsetWhenOrder = 1;
                    }

                    // Normal case, with nCount 20 and no offset: row 18 gets one step below the
                    // trade, row 17 the trade and row 16 one step above. With an offset they
                    // become rows 17, 16 and 15.
                    if (tradePrice > lowerlimit)
                    {
                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, GetDownPrice(Symbol,tradingPrice,nMergeTick), true,0);
                        QuoteDataGridItemsSource[nCount - 2 - nOffsetWhenOrder].Price = strShow;
                        QuoteDataGridItemsSource[nCount - 2 - nOffsetWhenOrder].PriceLong = GetDownPrice(Symbol, tradingPrice, nMergeTick);

                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, tradePrice, true,0);
                        QuoteDataGridItemsSource[nCount - 3 - nOffsetWhenOrder].Price = strShow;
                        QuoteDataGridItemsSource[nCount - 3 - nOffsetWhenOrder].PriceLong = tradePrice;

                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, GetUpPrice(Symbol, tradingPrice, nMergeTick), true,0);
                        QuoteDataGridItemsSource[nCount - 4 - nOffsetWhenOrder].Price = strShow;
                        QuoteDataGridItemsSource[nCount - 4 - nOffsetWhenOrder].PriceLong = GetUpPrice(Symbol, tradingPrice, nMergeTick);
                    }
                    else
                    {
                        // At or below the lower limit nothing can trade lower, so the trade takes
                        // row nCount-2 and the next two rows hold higher prices.
                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, tradePrice, true,0);
                        QuoteDataGridItemsSource[nCount - 2].Price = strShow;
                        QuoteDataGridItemsSource[nCount - 2].PriceLong = tradePrice;

                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, GetUpPrice(Symbol, tradingPrice, nMergeTick), true,0);
                        QuoteDataGridItemsSource[nCount - 3].Price = strShow;
                        QuoteDataGridItemsSource[nCount - 3].PriceLong = GetUpPrice(Symbol, tradingPrice, nMergeTick);

                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, GetUpPrice(Symbol, tradingPrice, nMergeTick * 2), true,0);
                        QuoteDataGridItemsSource[nCount - 4].Price = strShow;
                        QuoteDataGridItemsSource[nCount - 4].PriceLong = GetUpPrice(Symbol, tradingPrice, nMergeTick * 2);
                    }

                    //有低於現價的委賣單（停損買單)
                    if (lower > lowerlimit)
                    {
                        // Color_Up 40 marks the row above the pinned trade when the bottom-edge
                        // price is still above the lower limit.
                        QuoteDataGridItemsSource[nCount - 4 - nOffsetWhenOrder].Color_Up = 40;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[nCount - 4 - nOffsetWhenOrder].Color_Up = 0;
                    }

                    // Set again here because the pinned bottom layout is now in effect, whatever
                    // the earlier comparison with lower gave.
                    bPriceDown = true;
                }
                else
                {
                    // When trading is not at the bottom, clears the Color_Up mark in whichever row
                    // it would occupy.
                    if (bUnderOrder)
                    {
                        QuoteDataGridItemsSource[nCount - 5].Color_Up = 0;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[nCount - 4].Color_Up = 0;
                    }
                    bPriceDown = false;
                }

                //解決秒跳盤密集問題
                if (bShowUpPriceUI)
                {
                    // With an order above the trade, the pinned top rows move down one to leave
                    // row 0 for it.
                    int nOffsetWhenOrder = 0;
                    if (bOnOrder)
                    {
                        nOffsetWhenOrder = 1;
                    }

                    // Normal case: row 0 (or 1) holds one step above, the next row the trade and
                    // the next one step below.
                    if (tradePrice < upperlimit)
                    {
                        QuoteDataGridItemsSource[0 + nOffsetWhenOrder].PriceLong = GetUpPrice(Symbol, tradingPrice, nMergeTick);
                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, GetUpPrice(Symbol, tradingPrice, nMergeTick), true,0);
                        QuoteDataGridItemsSource[0 + nOffsetWhenOrder].Price = strShow;


                        QuoteDataGridItemsSource[1 + nOffsetWhenOrder].PriceLong = tradingPrice;
                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, tradePrice, true,0);
                        QuoteDataGridItemsSource[1 + nOffsetWhenOrder].Price = strShow;


                        QuoteDataGridItemsSource[2 + nOffsetWhenOrder].PriceLong = GetDownPrice(Symbol, tradingPrice, nMergeTick);
                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, GetDownPrice(Symbol, tradingPrice, nMergeTick), true,0);
                        QuoteDataGridItemsSource[2 + nOffsetWhenOrder].Price = strShow;
                    }
                    else
                    {
                        // At or above the upper limit the trade takes row 0 and rows 1 and 2 hold
                        // one and two steps below it.
                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, tradePrice, true,0);
                        QuoteDataGridItemsSource[0].Price = strShow;
                        QuoteDataGridItemsSource[0].PriceLong = tradePrice;


                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, GetDownPrice(Symbol, tradingPrice, nMergeTick), true,0);
                        QuoteDataGridItemsSource[1].Price = strShow;
                        QuoteDataGridItemsSource[1].PriceLong = GetDownPrice(Symbol, tradingPrice, nMergeTick);

                        strShow = TCoreAPI.Util.ConvertToDisplay2(Symbol, GetDownPrice(Symbol, tradingPrice, nMergeTick * 2), true,0);
                        QuoteDataGridItemsSource[2].Price = strShow;
                        QuoteDataGridItemsSource[2].PriceLong = GetDownPrice(Symbol, tradingPrice, nMergeTick * 2);
                    }


                    //有高於現價的委買單/停損賣單
                    if (upper < upperlimit)
                    {
                        // Color_Down 40 marks the row below the pinned trade while the top-edge
                        // price is still under the upper limit.
                        QuoteDataGridItemsSource[2 + nOffsetWhenOrder].Color_Down = 40;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[2 + nOffsetWhenOrder].Color_Down = 0;
                    }

                    bPriceUp = true;

                }
                else
                {
                    // When trading is not at the top, clears the Color_Down mark from row 3 or row
                    // 2 depending on bOnOrder.
                    if (bOnOrder)
                    {
                        QuoteDataGridItemsSource[3].Color_Down = 0;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[2].Color_Down = 0;
                    }
                    bPriceUp = false;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Sets Color_CenterLine to 41 on the row where last_centerLinePrice falls and to 0
        /// elsewhere. Rows hold falling prices from top to bottom, so each row is compared with the
        /// row below it.
        /// </summary>
        private void ShowCenterLine(bool useNewPrice)
        {
            try
            {
                // A zero last_centerLinePrice is treated as unset and takes centerLinePrice.
                if (last_centerLinePrice == 0)
                {
                    last_centerLinePrice = centerLinePrice;
                }

                // The loop stops at Count-2, so the last two rows are never marked and the i + 1
                // lookup stays inside the list.
                for (int i = 0; i < QuoteDataGridItemsSource.Count - 2; i++)
                {
                    QuoteDataViewModel now = QuoteDataGridItemsSource[i];
                    QuoteDataViewModel behind = QuoteDataGridItemsSource[i + 1];
                    if (now.PriceLong == long.MinValue || last_centerLinePrice == long.MinValue)
                    {
                        now.Color_CenterLine = 0;
                    }
                    else
                    {
                        long nnow = now.PriceLong;
                        long nb = behind.PriceLong;
                        // Marked when the row price equals the line, or when the line falls
                        // strictly between this row and the next. Example: rows at 104 and 103
                        // with the line at 103.5 mark the 104 row.
                        if (nnow == last_centerLinePrice)
                        {
                            now.Color_CenterLine = 41;
                        }
                        else
                        {
                            if (nnow > last_centerLinePrice && nb < last_centerLinePrice)
                            {
                                now.Color_CenterLine = 41;
                            }
                            else
                            {
                                now.Color_CenterLine = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }




        /// <summary>
        /// Wheel scrolling moves the ladder instead of the grid's own scroll. The selection is
        /// cleared and any open change order window is closed first, since the rows under them are
        /// about to change price.
        /// </summary>
        private void myDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                myDataGrid.SelectedIndex = -1;
                if (Symbol == "" || TradeAPI == null || nCenterPrice == long.MinValue)
                { return; }
                if (changeOrderWin != null)
                {
                    changeOrderWin.Close();
                }
                // ResetDatagrid returns false only on its own guard, which matches the check
                // above, so once past that check the event is marked handled and the grid does not
                // scroll itself.
                if (ResetDatagrid(e.Delta))
                {
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shifts nCenterPrice by WheelScrollLine * nMergeTick steps, down when nCount is negative
        /// and up when it is positive, then rebuilds the ladder. A zero nCount redraws around the
        /// current center. With compression on, the new center keeps moving in the same direction
        /// until it lands on a price the mode would show.
        /// </summary>
        private bool ResetDatagrid(int nCount = 0)
        {
            try
            {
                if (Symbol == "" || TradeAPI == null || nCenterPrice == long.MinValue)
                { return false; }

                // A lower limit that fails to parse comes back from TryParse as 0, so lower_long
                // becomes 0 and downward scrolling is clamped at zero.
                decimal lower = -1m;
                // TryParse overwrites these defaults; an unparsable upper limit becomes
                // long.MinValue, which the checks below treat as "no upper limit".
                decimal upper = 100000m;

                int nCenterPos = 0;

                long lower_long = 0;
                long upper_long = 0;

                //原本的上下限價
                if (strUpperLimitPrice.IndexOf("/") >= 0 || strLowerLimitPrice.IndexOf("/") >= 0)
                {
                    upper_long = TCoreAPI.Util.ConvertToTrade(Symbol, strUpperLimitPrice);
                    lower_long = TCoreAPI.Util.ConvertToTrade(Symbol, strLowerLimitPrice);

                    upper = upper_long / 10000000000m;
                    lower = lower_long / 10000000000m;
                }
                else
                {
                    if (!decimal.TryParse(strUpperLimitPrice, out upper)) upper = long.MinValue;
                    decimal.TryParse(strLowerLimitPrice, out lower);
                    lower_long = (long)(lower * 10000000000m);
                    // upper_long is set to -1 when there is no upper limit so the upward clamp,
                    // which needs upper_long >= 0, is skipped.
                    upper_long = upper == long.MinValue ? -1 : (long)(upper * 10000000000m);
                }

                // Same zero-based center row as in UpdateListPriceUnit: 20 rows give row 9.
                if (nGridDataCount % 2 == 0)
                { nCenterPos = nGridDataCount / 2; }
                else
                { nCenterPos = (nGridDataCount + 1) / 2; }

                nCenterPos = nCenterPos - 1;

                // The compression searches below read the book extremes this refreshes.
                GetBidAskMaxMinPrice();

                decimal _CenterPrice = nCenterPrice / 10000000000m;

                // A negative wheel delta scrolls toward lower prices. Nothing moves once the
                // center is at or below the lower limit, unless no limit is set.
                if (nCount < 0)
                {
                    if (_CenterPrice > lower || lower == long.MinValue)
                    {
                        nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);

                        // bask is computed as in CheckCompressLevel but reads AskPrice[1] and
                        // BidPrice[1] with no length check, so a book array with fewer than two
                        // entries throws here and the exception is logged.
                        bool bask = true;
                        if (AskPrice[1] == 0 || AskPrice[1] < 0)
                        {
                            if (BidPrice[1] == 0 || BidPrice[1] < 0)
                            {
                                bask = false;
                            }
                        }

                        if (compressLevel == 1)
                        {
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                // Level 1: keeps stepping down while inside a book range at a
                                // price with no volume. It stops at a price with volume, or on
                                // leaving both ranges.
                                while (nCenterPrice != long.MinValue)
                                {
                                    if ((ask_p_max >= nCenterPrice && ask_p_min <= nCenterPrice) || (bid_p_max >= nCenterPrice && bid_p_min <= nCenterPrice))
                                    {
                                        if (bask)
                                        {
                                            if (AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0
                                                || BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                        }
                                        else
                                        {
                                            if (AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0
                                                || BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                        }
                                    }
                                    else {
                                        break;
                                    }
                                }
                            }
                        }
                        //一律顯示成交價格
                        else if (compressLevel == 2)
                        {
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    // Level 2: stops once the center is at or above the best ask,
                                    // at or below the best bid, or on the last trade, so it never
                                    // rests inside the spread.
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                }
                            }
                        }
                        else if (compressLevel == 3) //檔數＋成交價
                        {
                            // Level 3 runs the level-1 search and then the level-2 search, so the
                            // center ends where both filters would show a row.
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    if ((ask_p_max >= nCenterPrice && ask_p_min <= nCenterPrice) || (bid_p_max >= nCenterPrice && bid_p_min <= nCenterPrice))
                                    {
                                        if (bask)
                                        {
                                            if (AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0
                                                || BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                        }
                                        else
                                        {
                                            if (AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0
                                                || BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                            {
                                                break;
                                            }
                                            nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                        }
                                    }
                                    else {
                                        break;
                                    }
                                }
                            }

                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    nCenterPrice = GetDownPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                }
                            }
                        }
                        // Keeps the center from scrolling below the lower limit. A negative
                        // lower_long turns this clamp off.
                        if (lower_long >= 0 && nCenterPrice < lower_long)
                        {
                            nCenterPrice = lower_long;
                        }
                        // Rebuilds the row prices around the new center before the quantity and
                        // colour passes below.
                        UpdateListPriceUnit(nCenterPrice, Symbol);
                    }
                }
                else if (nCount > 0)
                {
                    // A positive delta scrolls up, stopping at the upper limit unless none is set
                    // (upper holds long.MinValue).
                    if (_CenterPrice < upper || upper == long.MinValue)
                    {
                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);

                        bool bask = true;
                        if (AskPrice[1] == 0 || AskPrice[1] < 0)
                        {
                            if (BidPrice[1] == 0 || BidPrice[1] < 0)
                            {
                                bask = false;
                            }
                        }

                        // Mirror of the downward search. It stops when the price lies outside both
                        // book ranges or has volume on a side; otherwise it steps up again.
                        if (compressLevel == 1)
                        {
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                int nInstantCount = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nInstantCount > 100)
                                    {
                                        break;
                                    }
                                    if (bask)
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice)
                                            || AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0
                                            || BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                    else
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice)
                                            || AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0
                                            || BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }
                        }
                        //一律顯示成交價格
                        else if (compressLevel == 2)
                        {
                            // Level 2 upward: stops at or above the best ask, at or below the best
                            // bid, or on the last trade.
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                int nInstantCount = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nInstantCount > 100)
                                    {
                                        break;
                                    }
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                }
                            }
                        }
                        else if (compressLevel == 3) //檔數＋成交價
                        {
                            // Level 3 upward runs the level-1 search and then the level-2 search,
                            // as on the way down.
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                            {
                                int nInstantCount = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nInstantCount > 100)
                                    {
                                        break;
                                    }
                                    if (bask)
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice)
                                            || AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0
                                            || BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                    else
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice)
                                            || AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0
                                            || BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)
                                        {
                                            break;
                                        }
                                        nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                    }
                                }
                            }

                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                int nInstantCount = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nInstantCount > 100)
                                    {
                                        break;
                                    }
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                    {
                                        break;
                                    }
                                    nCenterPrice = GetUpPrice(Symbol, nCenterPrice, WheelScrollLine * nMergeTick);
                                }
                            }
                        }
                        // Keeps the center at or below the upper limit, unless upper_long is -1
                        // (no limit).
                        if (upper_long >= 0 && nCenterPrice > upper_long)
                        {
                            nCenterPrice = upper_long;
                        }
                        UpdateListPriceUnit(nCenterPrice, Symbol);
                    }
                }
                else
                {
                    // Zero delta: redraws around the current center with no shift, for example
                    // after the compression mode changes.
                    UpdateListPriceUnit(nCenterPrice, Symbol);
                }

                // Quantities, book volumes and colours are refreshed in this order after the row
                // prices change.
                UpdateListQty();
                UpdateBidAskList(Symbol, AskPriceVolume, BidPriceVolume);
                // nGridDataCount is refreshed from the rows, and the next center-row calculation
                // uses it.
                nGridDataCount = QuoteDataGridItemsSource.Count();
                UpdateListColor(false);
                UpdateBidAskGrid();
                return true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Also reached after a caught exception, so the wheel handler still marks the event
            // handled.
            return true;
        }
    }
}
