/*
 * Keeps the order box's price ladder in step with market depth and with the subscribed contract.
 * UpdateBidAskList folds the bid and ask volume maps into the rows of QuoteDataGridItemsSource.
 * UpdateBidAskListColor, UpdateListQty and ClearBidAskQty reset row colors and order columns.
 * DoSubSymbol and DoUnSubSymbol switch the quote subscription that feeds those maps. Prices are
 * carried as long values scaled by 10^10, and GetUpPrice and GetDownPrice step them by ticks
 * through TCoreAPI.Util.GetPriceByTick. Every row but the last stands for one price band, and the
 * last row holds total depth; failures are logged through commonLogs and swallowed, leaving rows
 * as far as they were updated.
 */
using Xceed.Wpf.Toolkit;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Threading;
using System.Windows.Documents;
using FlashOrderBox.ViewModels;
using FlashOrderBox.DataModels;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Windows.Threading;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Windows.Input;
using TCoreAPI;
using Puzzle.Predefine.Domains;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Newtonsoft.Json.Linq;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        #region 成员
       
        /// <summary>
        /// DoSubSymbol and DoUnSubSymbol write the subscribed symbol into this view model, and the
        /// queued layout step in DoSubSymbol reads it back to decide whether option columns are
        /// shown.
        /// </summary>
        public AccountDataViewModel SelectedAccount;
        /// <summary>
        /// Cleared and given the new symbol on each new subscription; for symbols starting with
        /// TC.O, its Underlying is also subscribed or unsubscribed.
        /// </summary>
        public QuoteSummaryDataViewModel QuoteSummary;

        /// <summary>
        /// Shown as TradeQuantityString on the row whose PriceLong equals tradingPrice; every other
        /// row gets an empty string.
        /// </summary>
        private long tradingQuantity = 0;
        /// <summary>
        /// Copied into a row's MarketMax when that row receives bid or ask volume; a row with
        /// neither is set back to 0.
        /// </summary>
        public int m_MarketMax = 0;
        /// <summary>
        /// Highest and lowest ask and bid price keys, written only by GetBidAskMaxMinPrice; each is
        /// 0 when its side has no levels.
        /// </summary>
        private long ask_p_max = 0;
        private long ask_p_min = 0;
        private long bid_p_max = 0;
        private long bid_p_min = 0;
        #endregion
        
        #region 函数

        /// <summary>
        /// 计算最大量价格
        /// </summary>
        private void GetBidAskMaxMinPrice()
        {
            // Reads the keys of the member maps AskPriceVolume and BidPriceVolume. The Count
            // checks keep Max and Min off an empty list, where they would throw.
            List<long> ask_price = AskPriceVolume.Keys.ToList();
            ask_p_max = ask_price.Count > 0 ? ask_price.Max() : 0;
            ask_p_min = ask_price.Count > 0 ? ask_price.Min() : 0;

            List<long> bid_price = BidPriceVolume.Keys.ToList();
            bid_p_max = bid_price.Count > 0 ? bid_price.Max() : 0;
            bid_p_min = bid_price.Count > 0 ? bid_price.Min() : 0;
        }
        /// <summary>
        /// 更新报价list及快照区域List
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="askPriceVolume"></param>
        /// <param name="bidPriceVolume"></param>
        private void UpdateBidAskList(string symbol, Dictionary<long, int> askPriceVolume, Dictionary<long, int> bidPriceVolume)
        {
            // The outer catch logs any failure and leaves the ladder as far as it got. The bid and
            // ask passes for each row have their own try blocks, so a failure on one side still
            // lets the other side run.
            try
            {
                // nGridDataCount is refreshed before the null check, so it holds the row count
                // even when the update is skipped for missing depth.
                nGridDataCount = QuoteDataGridItemsSource.Count();
                if (askPriceVolume == null || bidPriceVolume == null)
                {
                    return;
                }
                int qty = 0;
                int oldQty = 0;
                // lastKey_Q is the current row price, nextKey_Q the price nMergeTick ticks above
                // it, and nextKey_Q2 the price nMergeTick ticks below; together they bound the
                // row's bid and ask bands.
                long lastKey_Q = 0;
                long nextKey_Q = 0;
                long nextKey_Q2 = 100000000000000;
                // Stops one row short of the end, because the last row is filled with total depth
                // after this loop.
                for (int i = 0; i < QuoteDataGridItemsSource.Count - 1; i++)
                {
                    // Bid and Ask are cleared first because the passes below accumulate into them
                    // by parsing the current text, and an empty string parses as 0.
                    QuoteDataGridItemsSource[i].Bid = "";
                    QuoteDataGridItemsSource[i].Ask = "";
                    lastKey_Q = QuoteDataGridItemsSource[i].PriceLong;
                    // On the first row nextKey_Q is not computed and keeps its starting value 0.
                    // The bid test k_q < nextKey_Q then cannot hold for a row price of 0 or more,
                    // so that row collects no bid volume.
                    if (i > 0)
                    {
                        nextKey_Q = GetUpPrice(Symbol, lastKey_Q, 1 * nMergeTick);
                    }
                    if (i < QuoteDataGridItemsSource.Count - 1)
                    {
                        nextKey_Q2 = GetDownPrice(Symbol, lastKey_Q, 1 * nMergeTick);
                    }

                    int preTradeVolBid = 0, currTradeVolBid = 0;
                    int preTradeVolAsk = 0, currTradeVolAsk = 0;
                    int.TryParse(QuoteDataGridItemsSource[i].CurrentTradesBid, out preTradeVolBid);
                    int.TryParse(QuoteDataGridItemsSource[i].CurrentTradesAsk, out preTradeVolAsk);

                    // Trade counts are refreshed only for rows that have price text; rows with a
                    // null or empty Price keep their previous CurrentTradesBid and
                    // CurrentTradesAsk.
                    if (QuoteDataGridItemsSource[i].Price != null && QuoteDataGridItemsSource[i].Price != "")
                    {
                        // 成交数量Bid，默认为0
                        QuoteDataGridItemsSource[i].CurrentTradesBid = "0"; // 为"0"表示最新成交价格位置无变化，前导0表示Bid区域为空
                        // dictBidCurrentTrades is keyed by the display price string, not by
                        // PriceLong, so a lookup matches only when both strings are exactly equal.
                        if (dictBidCurrentTrades.ContainsKey(QuoteDataGridItemsSource[i].Price))
                        {
                            QuoteDataGridItemsSource[i].CurrentTradesBid = dictBidCurrentTrades[QuoteDataGridItemsSource[i].Price].ToString();
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].CurrentTradesBid = ""; // 为""表示最新成交价格位置发生转移，前导为空
                        }

                        // 成交数量Ask，默认为0
                        QuoteDataGridItemsSource[i].CurrentTradesAsk = "0"; // 为"0"表示最新成交价格位置无变化，前导0表示Ask区域为空
                        if (dictAskCurrentTrades.ContainsKey(QuoteDataGridItemsSource[i].Price))
                        {
                            QuoteDataGridItemsSource[i].CurrentTradesAsk = dictAskCurrentTrades[QuoteDataGridItemsSource[i].Price].ToString();
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].CurrentTradesAsk = ""; // 为""表示最新成交价格位置发生转移，前导为空
                        }
                    }

                    int.TryParse(QuoteDataGridItemsSource[i].CurrentTradesBid, out currTradeVolBid);
                    int.TryParse(QuoteDataGridItemsSource[i].CurrentTradesAsk, out currTradeVolAsk);
                    var tempPrice = QuoteDataGridItemsSource[i].Price;

                    bool ifAsk2Blank = true;  //为后面区域着色准备的标记
                    bool ifBid2Blank = true;

                    try
                    {
                        #region bid相关，绿色里面的数字
                        // Bid keys are walked from highest to lowest. The order does not change
                        // the sum, since every positive level inside the band is added.
                        List<long> lsKey_bid = BidPriceVolume.Keys.ToList();
                        lsKey_bid.Sort();
                        lsKey_bid.Reverse();

                        foreach (long k_q in lsKey_bid)
                        {
                            int ii = BidPrice.ToList().IndexOf(k_q);
                            int v_q = BidPriceVolume[k_q];

                            int bid_ct = 0;
                            if (BidPriceCount.ContainsKey(k_q))
                            {
                                bid_ct = BidPriceCount[k_q];
                            }
                            // Levels with zero or negative volume are skipped, so such a level
                            // neither adds to a row nor keeps it from being blanked.
                            if (v_q > 0)
                            {
                                string strPrice_q = TCoreAPI.Util.ConvertToDisplay2(symbol, k_q, true, 0);
                                // A row's bid band is [row price, price nMergeTick ticks up).
                                // Example with a tick of 1 and nMergeTick 5: row 100 takes bid
                                // levels 100 to 104, and levels of 3 lots at 101 and 4 lots at 103
                                // make Bid "7".
                                if (k_q < nextKey_Q && k_q >= lastKey_Q)
                                {
                                    int.TryParse(QuoteDataGridItemsSource[i].Bid, out qty);
                                    qty += v_q;
                                    QuoteDataGridItemsSource[i].Bid = qty.ToString();
                                    QuoteDataGridItemsSource[i].MarketMax = m_MarketMax; // 计算最大量
                                    QuoteDataGridItemsSource[i].BidMarketRatio = 0; // 第一次赋值初始化比值为０
                                    ifBid2Blank = false;
                                    // BidCount is overwritten by each matching level, so a merged
                                    // row shows the count of the last level summed, which is the
                                    // lowest bid key in the band.
                                    if (bid_ct > 0)
                                    {
                                        QuoteDataGridItemsSource[i].BidCount = bid_ct.ToString();
                                    }
                                    else
                                    {
                                        QuoteDataGridItemsSource[i].BidCount = "";
                                    }
                                }
                            }

                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure and moves on to the ask pass for the same row.
                        commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);                       
                    }

                    try
                    {
                        #region ask相关，红色里面的数字
                        // Ask keys are walked in ascending order.
                        List<long> lsKey_ask = AskPriceVolume.Keys.ToList();
                        lsKey_ask.Sort();

                        foreach (long k_q in lsKey_ask)
                        {
                            int ii = AskPrice.ToList().IndexOf(k_q);
                            int v_q = AskPriceVolume[k_q];

                            int ask_ct = 0;
                            if (AskPriceCount.ContainsKey(k_q))
                            {
                                ask_ct = AskPriceCount[k_q];
                            }
                            if (v_q > 0)
                            {
                                string strPrice_q = TCoreAPI.Util.ConvertToDisplay2(symbol, k_q, true, 0);
                                // The ask band mirrors the bid band downward: (price nMergeTick
                                // ticks down, row price]. With a tick of 1 and nMergeTick 5, row
                                // 100 takes ask levels 96 to 100.
                                if (k_q <= lastKey_Q && k_q > nextKey_Q2)
                                {
                                    int.TryParse(QuoteDataGridItemsSource[i].Ask, out qty);
                                    qty += v_q;
                                    QuoteDataGridItemsSource[i].Ask = qty.ToString();
                                    QuoteDataGridItemsSource[i].MarketMax = m_MarketMax; // 计算最大量
                                    QuoteDataGridItemsSource[i].AskMarketRatio = 0;// 第一次赋值初始化比值为０
                                    ifAsk2Blank = false;
                                    if (ask_ct > 0)
                                    {
                                        // As on the bid side, AskCount ends up with the count of
                                        // the last matching level, which is the highest ask key in
                                        // the band.
                                        QuoteDataGridItemsSource[i].AskCount = ask_ct.ToString();
                                    }
                                    else
                                    {
                                        QuoteDataGridItemsSource[i].AskCount = "";
                                    }
                                }
                            }


                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    long t_pp_q = QuoteDataGridItemsSource[i].PriceLong;
                    // Snapshot text is cleared for rows whose exact price is not a quoted level;
                    // when AskPrice or BidPrice is null, the matching snapshot is left as it is.
                    if (AskPrice != null && !AskPrice.Contains(t_pp_q))
                    {
                        QuoteDataGridItemsSource[i].AskSnapShot = "";
                    }
                    if (BidPrice != null && !BidPrice.Contains(t_pp_q))
                    {
                        QuoteDataGridItemsSource[i].BidSnapShot = "";
                    }
                    // No ask volume landed in this row's band, so the ask cells and ratios are
                    // reset. The color set here can still be replaced by the highlight block
                    // below.
                    if (ifAsk2Blank == true)
                    {
                        //没有卖，指的是，左下角有卖的数量的那列
                        QuoteDataGridItemsSource[i].Ask = "";
                        QuoteDataGridItemsSource[i].AskCount = "";
                        QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.Red;
                        QuoteDataGridItemsSource[i].AskMarketRatio = 0;
                        QuoteDataGridItemsSource[i].AskMarketRatio2 = 0;

                    }

                    if (ifBid2Blank == true)
                    {
                        //没有买，指的是，右下角有买的数量的那列
                        QuoteDataGridItemsSource[i].Bid = "";
                        QuoteDataGridItemsSource[i].BidCount = "";
                        QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.Green;
                        QuoteDataGridItemsSource[i].BidMarketRatio = 0;
                        QuoteDataGridItemsSource[i].BidMarketRatio2 = 0;
                    }

                    if (ifAsk2Blank == true && ifBid2Blank == true)
                    {
                        // 刷新时，清空上次Ratio,不然上次比较大的比值会一直显示
                        QuoteDataGridItemsSource[i].MarketMax = 0; // 买卖的最大值初始化
                    }

                    // The row at the last trade price gets the darker order background, but only
                    // when it shows neither Buy nor Sell text; rows with order text keep the color
                    // set elsewhere.
                    if (t_pp_q == tradingPrice)
                    {

                        if (string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Buy) && string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Sell))
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)CellColorChangeEnum.DarkGray;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Buy) && string.IsNullOrEmpty(QuoteDataGridItemsSource[i].Sell))
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)CellColorChangeEnum.Gray;
                        }
                    }
                    // MarketHighlightType picks the highlight rule. "0" marks only the best bid
                    // and best ask rows, "1" marks rows whose summed volume reaches
                    // MarketHighlightFilter at a quoted price, and "2" marks every quoted price.
                    // For any other value, the colors from the blank-row reset or the previous
                    // refresh remain.
                    if (MarketHighlightType == "0")
                    {
                        if (bestBid == t_pp_q)
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.DarkGreenInWhite;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.Green;
                        }
                        if (bestAsk == t_pp_q)
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.DarkRedInWhite;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.Red;
                        }
                    }
                    else if (MarketHighlightType == "1")
                    {
                        int t_bid = 0;
                        int.TryParse(QuoteDataGridItemsSource[i].Bid, out t_bid);

                        int t_ask = 0;
                        int.TryParse(QuoteDataGridItemsSource[i].Ask, out t_ask);

                        // Mode 1 tests the merged Bid sum of the row but requires the row's own
                        // price to be a quoted level. Example with a filter of 10: a row summing
                        // 12 at a quoted price is highlighted, while the same sum at a price
                        // between levels is not.
                        if (t_bid >= MarketHighlightFilter && BidPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.DarkGreenInWhite;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.Green;
                        }
                        if (t_ask >= MarketHighlightFilter && AskPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.DarkRedInWhite;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.Red;
                        }
                    }
                    else if (MarketHighlightType == "2")
                    {
                        if (BidPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.DarkGreenInWhite;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.Green;
                        }
                        if (AskPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.DarkRedInWhite;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.Red;
                        }
                    }
                    // Snapshot backgrounds always mark the best ask and best bid, whatever the
                    // highlight mode.
                    if (bestAsk == t_pp_q)
                    {
                        QuoteDataGridItemsSource[i].Color_SnapshotBackAsk = (int)CellColorChangeEnum.DarkRed;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].Color_SnapshotBackAsk = (int)CellColorChangeEnum.LightRed;
                    }
                    if (bestBid == t_pp_q)
                    {
                        QuoteDataGridItemsSource[i].Color_SnapshotBackBid = (int)CellColorChangeEnum.DarkGreen;
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].Color_SnapshotBackBid = (int)CellColorChangeEnum.LightGreen;
                    }
                    // When MarketNoteType is "1", these colors are left unchanged here;
                    // UpdateBidAskListColor sets them per quoted level in that mode.
                    if (MarketNoteType != "1")
                    {
                        QuoteDataGridItemsSource[i].Color_TAsk = (int)CellColorChangeEnum.HighlightRed;
                        QuoteDataGridItemsSource[i].Color_TBid = (int)CellColorChangeEnum.HighlightGreen;
                    }
                }

                // 深度将总和放到Ask或Bid的最后一行
                qty = 0;
                // The last row receives the total depth of each side. If a side has no levels, its
                // total cell keeps its earlier text, since the per-row loop never touches the last
                // row.
                if (AskPriceVolume.Count > 0)
                {
                    // Sums every ask volume; ask levels of 3, 4 and 5 lots give "12".
                    var Values = askPriceVolume.Values.ToList();
                    foreach (int v in Values)
                    {
                        qty += v;
                    }
                    if (QuoteDataGridItemsSource.Count - 1 >= 0)
                    {
                        QuoteDataGridItemsSource[QuoteDataGridItemsSource.Count - 1].Ask = qty.ToString();
                    }
                }

                qty = 0;
                if (BidPriceVolume.Count > 0)
                {
                    var Values = BidPriceVolume.Values.ToList();
                    foreach (int v in Values)
                    {
                        qty += v;
                    }
                    if (QuoteDataGridItemsSource.Count - 1 >= 0)
                    {
                        QuoteDataGridItemsSource[QuoteDataGridItemsSource.Count - 1].Bid = qty.ToString();
                    }
                }

                // 成交量
                for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                {
                    // Unlike the passes above, this loop covers every row, including the total
                    // row.
                    if (QuoteDataGridItemsSource[i].PriceLong == tradingPrice)
                    {
                        QuoteDataGridItemsSource[i].TradeQuantityString = tradingQuantity.ToString();
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].TradeQuantityString = "";
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 刷新list里的量部分
        /// </summary>
        public void UpdateListQty()
        {
            // Resets the order columns of every row, including the last, with Buy and Sell set to
            // "X". UpdateBidAskList recolors the order background only when Buy and Sell are both
            // empty, so rows marked here keep the Gray set below.
            try
            {
                for (int i = 0; i <= QuoteDataGridItemsSource.Count - 1; i++)
                {
                    QuoteDataGridItemsSource[i].Buy = "X";
                    QuoteDataGridItemsSource[i].Sell = "X";
                    QuoteDataGridItemsSource[i].BuyMatch = "";
                    QuoteDataGridItemsSource[i].BuyWork = "";
                    QuoteDataGridItemsSource[i].BuyMatch2 = "";
                    QuoteDataGridItemsSource[i].BuyWork2 = "";
                    QuoteDataGridItemsSource[i].Color_Report = 0;
                    QuoteDataGridItemsSource[i].Color_Report2 = 0;
                    QuoteDataGridItemsSource[i].Color_OrderBack = (int)CellColorChangeEnum.Gray;
                    QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)CellColorChangeEnum.Gray;
                    QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)CellColorChangeEnum.Gray;
                    QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                    QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                    QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                    QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 清空买卖名单的量功能
        /// </summary>
        private void ClearBidAskQty()
        {
            // Applies the same reset as UpdateListQty, except that Buy and Sell become empty
            // strings. There is no catch, so an exception here reaches the caller.
            for (int i = 0; i <= QuoteDataGridItemsSource.Count - 1; i++)
            {
                QuoteDataGridItemsSource[i].BuyMatch = "";
                QuoteDataGridItemsSource[i].BuyWork = "";
                QuoteDataGridItemsSource[i].BuyMatch2 = "";
                QuoteDataGridItemsSource[i].BuyWork2 = "";
                QuoteDataGridItemsSource[i].Color_Report = 0;
                QuoteDataGridItemsSource[i].Color_Report2 = 0;
                QuoteDataGridItemsSource[i].Color_OrderBack = (int)CellColorChangeEnum.Gray;
                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)CellColorChangeEnum.Gray;
                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)CellColorChangeEnum.Gray;
                QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = 0;
                QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = 0;
                QuoteDataGridItemsSource[i].Buy = "";
                QuoteDataGridItemsSource[i].Sell = "";
                QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
            }
        }

        /// <summary>
        /// 订阅合约
        /// </summary>
        /// <param name="symbol"></param>
        private void DoSubSymbol(string symbol)
        {
            try
            {
                // An empty symbol ends the call before anything changes.
                if (string.IsNullOrEmpty(symbol)) return;
                // The rest of the method works with the value ConvertFromHOT returns. SubedSymbol
                // stores that converted form, and DoUnSubSymbol compares against it.
                symbol = ConvertFromHOT(symbol);
                foreach (var vm in QuoteDataGridItemsSource)
                {
                    // Rows receive the Symbol member, not the converted local, and this happens
                    // even when the early return below skips resubscribing.
                    vm.Symbol = Symbol;
                }
                // Asking for the symbol that is already subscribed ends here, after the rows have
                // been updated.
                if (!string.IsNullOrEmpty(SubedSymbol) && SubedSymbol == symbol) return;

                SubedSymbol = symbol;
            
                QuoteSummary.ClearData();
                QuoteSummary.Symbol = SubedSymbol;

                SelectedAccount.Symbol = SubedSymbol;
                // Both quote and greeks subscriptions are taken; DoUnSubSymbol releases both.
                QuoteAPI.SubSymbol(symbol);
                QuoteAPI.SubGreeks(symbol, "");

                // Symbols starting with TC.O also subscribe the underlying named by
                // QuoteSummary.Underlying, if it is nonempty at this point.
                if(symbol.StartsWith("TC.O") && !string.IsNullOrEmpty(QuoteSummary.Underlying))
                {
                    QuoteAPI.SubSymbol(QuoteSummary.Underlying);
                }
               
                bSetScoll = true;              
                // Layout changes are queued on the dispatcher at ContextIdle priority instead of
                // running inline. This method does not wait for them, and exceptions inside the
                // delegate are not caught by this method's catch.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                {
                    #region 套利单不支持持仓方向
                    // Symbols starting with TC.S hide the position-effect choice and collapse its
                    // column.
                    if (symbol.StartsWith("TC.S"))
                    {
                        combobox_PositionEffect.Visibility = Visibility.Collapsed;
                        grid_order_setting.ColumnDefinitions[0].Width = new GridLength(0);
                    }
                    else
                    {
                        combobox_PositionEffect.Visibility = Visibility.Visible;
                        grid_order_setting.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    }
                    #endregion

                    #region 上期所持仓方向过滤
                    // Position-effect items are filtered by Tag. For symbols containing .SHFE. or
                    // .INE., tags "2" and "3" are shown and "1" is hidden; for all other symbols
                    // it is the reverse. Items with other tags are untouched, and a null Tag would
                    // throw inside the delegate.
                    if (symbol.Contains(".SHFE.")|| symbol.Contains(".INE."))
                    {
                        foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                        {
                            if (item.Tag.ToString() == "2" || item.Tag.ToString() == "3")
                            {
                                item.Visibility = Visibility.Visible;
                            }
                            else if (item.Tag.ToString() == "1")
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                        {
                            if (item.Tag.ToString() == "2" || item.Tag.ToString() == "3")
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                            else if (item.Tag.ToString() == "1")
                            {
                                item.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    #endregion

                    #region SSE和SZSE持仓方向过滤
                    // The item tagged "401" is shown only for symbols starting with TC.O.SSE or
                    // TC.O.SZSE.
                    if (symbol.StartsWith("TC.O.SSE") || symbol.StartsWith("TC.O.SZSE"))
                    {
                        foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                        {
                            if (item.Tag.ToString() == "401")
                            {
                                item.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                        {
                            if (item.Tag.ToString() == "401")
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    #endregion

                    #region 期权Quote和Margin column显示
                    // SelectedAccount.Symbol is read when the delegate runs. Option symbols show
                    // quote columns 0, 1, 3 and 5, and open margin columns 3 to 6 only when
                    // FlashOrderBox_ShowPositionGreeks is "1"; otherwise those margin columns keep
                    // their current width. Other symbols collapse all eight columns, so
                    // PART_MarginGrid needs at least seven column definitions and PART_QuoteGrid
                    // at least six.
                    if (SelectedAccount.Symbol.StartsWith("TC.O"))
                    {
                        if (FlashOrderBox_ShowPositionGreeks == "1")
                        {
                            PART_MarginGrid.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                            PART_MarginGrid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);                           
                            PART_MarginGrid.ColumnDefinitions[5].Width = new GridLength(1, GridUnitType.Star);
                            PART_MarginGrid.ColumnDefinitions[6].Width = new GridLength(1, GridUnitType.Star);
                        }
                        PART_QuoteGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        PART_QuoteGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                        PART_QuoteGrid.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                        PART_QuoteGrid.ColumnDefinitions[5].Width = new GridLength(1, GridUnitType.Star);                       
                    }
                    else
                    {
                        PART_MarginGrid.ColumnDefinitions[3].Width = new GridLength(0);
                        PART_MarginGrid.ColumnDefinitions[4].Width = new GridLength(0);
                        PART_MarginGrid.ColumnDefinitions[5].Width = new GridLength(0);
                        PART_MarginGrid.ColumnDefinitions[6].Width = new GridLength(0);
                        PART_QuoteGrid.ColumnDefinitions[0].Width = new GridLength(0);
                        PART_QuoteGrid.ColumnDefinitions[1].Width = new GridLength(0);
                        PART_QuoteGrid.ColumnDefinitions[3].Width = new GridLength(0);
                        PART_QuoteGrid.ColumnDefinitions[5].Width = new GridLength(0);
                    }
                    #endregion

                }));

                // Called with the converted symbol, and reached only for a new symbol because of
                // the early return above.
                GetTradePreferenceSetting(symbol);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Recomputes only the colors of every row but the last from the current quoted prices,
        /// without touching volumes. Its rules follow UpdateBidAskList, except that in mode "0" a
        /// best price counts only if it is also a quoted level, mode "1" also needs nonempty
        /// snapshot and volume text, and MarketNoteType "1" is handled here.
        /// </summary>
        public void UpdateBidAskListColor()
        {
            try
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    // Each color is set to -1 and then to its final value in the same pass;
                    // Color_TBid and Color_TAsk are set a third time further down.
                    QuoteDataGridItemsSource[i].Color_Bid = -1;
                    QuoteDataGridItemsSource[i].Color_Ask = -1;
                    QuoteDataGridItemsSource[i].Color_TBid = -1;
                    QuoteDataGridItemsSource[i].Color_TAsk = -1;

                    QuoteDataGridItemsSource[i].Color_TBid = (int)CellColorChangeEnum.HighlightGreen;
                    QuoteDataGridItemsSource[i].Color_TAsk = (int)CellColorChangeEnum.HighlightRed;


                    long t_pp_q = QuoteDataGridItemsSource[i].PriceLong;

                    if (MarketHighlightType == "0")
                    {
                        if (BidPrice.Contains(t_pp_q))
                        {
                            if (bestBid == t_pp_q)
                            {
                                QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.DarkGreenInWhite;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.Green;
                            }
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.Green;
                        }

                        if (AskPrice.Contains(t_pp_q))
                        {
                            if (bestAsk == t_pp_q)
                            {
                                QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.DarkRedInWhite;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.Red;
                            }
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.Red;
                        }
                    }
                    else if (MarketHighlightType == "1")
                    {
                        // Trim on a null BidSnapShot or Bid throws. The catch then ends the whole
                        // pass, and the rows after this one keep their old colors.
                        if (QuoteDataGridItemsSource[i].BidSnapShot.Trim() != "" && QuoteDataGridItemsSource[i].Bid.Trim() != "")
                        {
                            int t_bid = 0;
                            int.TryParse(QuoteDataGridItemsSource[i].Bid, out t_bid);
                            if (t_bid >= MarketHighlightFilter && BidPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                            {
                                QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.DarkGreenInWhite;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.Green;
                            }
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.Green;
                        }
                        if (QuoteDataGridItemsSource[i].AskSnapShot.Trim() != "" && QuoteDataGridItemsSource[i].Ask.Trim() != "")
                        {
                            int t_ask = 0;
                            int.TryParse(QuoteDataGridItemsSource[i].Ask, out t_ask);

                            if (t_ask >= MarketHighlightFilter && AskPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                            {
                                QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.DarkRedInWhite;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.Red;
                            }
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.Red;
                        }
                    }
                    else if (MarketHighlightType == "2")
                    {
                        if (BidPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.DarkGreenInWhite;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Bid = (int)CellColorChangeEnum.Green;
                        }
                        if (AskPrice.Contains(QuoteDataGridItemsSource[i].PriceLong))
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.DarkRedInWhite;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_Ask = (int)CellColorChangeEnum.Red;
                        }
                    }

                    // With MarketNoteType "1", the T columns are highlighted only at quoted
                    // prices; any other value highlights them on every row.
                    if (MarketNoteType == "1")
                    {
                        if (AskPrice.Contains(t_pp_q))
                        {
                            QuoteDataGridItemsSource[i].Color_TAsk = (int)CellColorChangeEnum.HighlightRed;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_TAsk = (int)CellColorChangeEnum.NoHighlightRed;
                        }
                        if (BidPrice.Contains(t_pp_q))
                        {
                            QuoteDataGridItemsSource[i].Color_TBid = (int)CellColorChangeEnum.HighlightGreen;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_TBid = (int)CellColorChangeEnum.NoHighlightGreen;
                        }
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].Color_TAsk = (int)CellColorChangeEnum.HighlightRed;
                        QuoteDataGridItemsSource[i].Color_TBid = (int)CellColorChangeEnum.HighlightGreen;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="symbol"></param>
        private void DoUnSubSymbol(string symbol)
        {
            // An empty symbol returns before the try block.
            if (string.IsNullOrEmpty(symbol)) return;
            try
            {
                // Only the current subscription is released. The argument must equal SubedSymbol
                // exactly, meaning the form ConvertFromHOT produced in DoSubSymbol, or nothing
                // happens.
                if (string.IsNullOrEmpty(SubedSymbol) || SubedSymbol != symbol) return;
                // SubedSymbol is cleared, so a later DoSubSymbol with the same symbol subscribes
                // again instead of returning early.
                SubedSymbol = "";
                QuoteSummary.Symbol = SubedSymbol;
                SelectedAccount.Symbol = SubedSymbol;
                QuoteAPI.UnSubSymbol(symbol);
                QuoteAPI.UnSubGreeks(symbol, "");

                // Mirrors the subscription: option symbols also release the underlying if
                // QuoteSummary.Underlying is nonempty when read here.
                if (symbol.StartsWith("TC.O") && !string.IsNullOrEmpty(QuoteSummary.Underlying))
                {
                    QuoteAPI.UnSubSymbol(QuoteSummary.Underlying);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 按tick向上取价格
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="price"></param>
        /// <param name="jump"></param>
        /// <returns></returns>
        public long GetUpPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                // long.MinValue is mapped to 0 instead of being stepped.
                if (price == long.MinValue)
                    return 0;

                // Prices are longs scaled by 10^10: 35005000000000 becomes 3500.5m, is moved one
                // tick per loop pass, and is scaled back. The final cast drops any digits beyond
                // the tenth decimal.
                decimal newPrice = price / 10000000000m;
                // A jump of 0 or less skips the loop and returns the price unchanged after the
                // round trip. UpdateBidAskList passes nMergeTick here to reach the edge of a
                // merged band.
                for (int i = 1; i <= jump; i++)
                {
                    newPrice = TCoreAPI.Util.GetPriceByTick(symbol, newPrice, 1);
                }               
                return (long)(newPrice * 10000000000m);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Reached only after an exception, and returns the input price unmoved. The bid band
            // [p, p) that UpdateBidAskList then builds is empty.
            return price;
        }

        /// <summary>
        /// 按tick向下取价格
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="price"></param>
        /// <param name="jump"></param>
        /// <returns></returns>
        public long GetDownPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                    return 0;

                // Uses the same scaling and guards as GetUpPrice but steps with -1 per pass. After
                // an exception the input price comes back, and the ask band (p, p] in
                // UpdateBidAskList is then empty.
                decimal newPrice = price / 10000000000m;
                for (int i = 1; i <= jump; i++)
                {
                    newPrice = TCoreAPI.Util.GetPriceByTick(symbol, newPrice, -1);
                }
                return (long)(newPrice * 10000000000m);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return price;
        }

        /// <summary>
        /// 初始化popup报单记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A click while the popup is open only closes it, and this return skips the
                // e.Handled line at the end.
                if (floatingTipReport.IsOpen)
                {
                    floatingTipReport.IsOpen = false;
                    return;
                }
                Grid grid = sender as Grid;
                decimal price;
                // grid.Tag holds the row price as text. If it does not parse, price stays 0 and
                // the lookups use 0; a null sender or Tag throws and is logged.
                decimal.TryParse(grid.Tag.ToString(), out price);
                listBox.Items.Clear();
                // dict_bid_merge_price maps a merged row price to the prices it covers, and
                // reports at each of those prices are listed. Otherwise only reports at the row
                // price itself are used, and in both cases only reports whose Side is 1 are added.
                if (dict_bid_merge_price.ContainsKey(price))
                {
                    foreach (decimal p in dict_bid_merge_price[price])
                    {
                        foreach (var report in reportHelper.GetExecutionReportList(p))
                        {
                            if (report.Side == 1)
                            {
                                var report_item = new ReportListItem(report);
                                listBox.Items.Add(report_item);
                            }
                        }
                    }

                }
                else
                {
                    foreach (var report in reportHelper.GetExecutionReportList(price))
                    {
                        if (report.Side == 1)
                        {
                            var report_item = new ReportListItem(report);
                            listBox.Items.Add(report_item);
                        }
                    }
                }
                
                // The popup opens only when something was found. It is anchored below the clicked
                // grid and raised by 20 units.
                if (listBox.Items.Count > 0)
                {
                    floatingTipReport.PlacementTarget = grid;
                    floatingTipReport.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    floatingTipReport.VerticalOffset = -20;
                    floatingTipReport.IsOpen = true;
                }              
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Marks the click as handled on every path except the closing click, including after a
            // logged exception.
            e.Handled = true;
        }

        #endregion


    }
}
