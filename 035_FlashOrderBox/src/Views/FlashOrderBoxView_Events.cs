/*
 * Keeps a quote grid in step with the trading account's working orders and positions.
 * UpdateBidAskGrid gives each price row its buy and sell order counts, column widths, cursors and
 * background colour codes, either per exact price or by folding nearby order prices into a row.
 * Trading API position, position-removal and margin callbacks return early while isNotReady, are
 * filtered to the trading account (and symbol where given), and write their values into
 * SelectedAccount; HandlerPosition also sets the flat and reverse flags. UpdatePosition and
 * ReLoadMargin only send queries. The rest handles loading the control and editing six quantity
 * preset buttons through hidden text boxes.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.Models;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    public  partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Filled only by the merged pass of UpdateBidAskGrid: maps a grid row's price to every
        /// bid-side order price folded into that row. A price found in more than one source (either
        /// order map or the OCO entries) is added once per source. Cleared at the start of every
        /// update, so it reflects only the latest pass.
        /// </summary>
        Dictionary<decimal, List<decimal>> dict_bid_merge_price = new Dictionary<decimal, List<decimal>>();
        /// <summary>
        /// Ask-side counterpart of the bid merge map, filled by the same merged pass under the ask
        /// range rule and emptied each time the grid is rebuilt.
        /// </summary>
        Dictionary<decimal, List<decimal>> dict_ask_merge_price = new Dictionary<decimal, List<decimal>>();
        /// <summary>
        /// 更新委託委行顯示
        /// </summary>
        private void UpdateBidAskGrid()
        {
            // Key into dict_oco_buy and dict_oco_sell, built as Account,BrokerID,Symbol so OCO
            // lookups only see entries for this account and symbol.
            string temp_key = "";
            if (this.SelectedAccount != null)
            {
                temp_key = $"{SelectedAccount.Account},{SelectedAccount.BrokerID},{Symbol}";
            }
            // Both merge maps are emptied before either branch runs, so after a fast-path update
            // they stay empty.
            dict_bid_merge_price.Clear();
            dict_ask_merge_price.Clear();
            // Fast path: with no compression and one tick per row, each row shows only the orders
            // at its exact price, found by direct lookup. The merged pass further down scans every
            // order price for every row instead.
            if (compressLevel == 0 && nMergeTick == 1)
            {
                for (int i = 0; i < this.QuoteDataGridItemsSource.Count; i++)
                {
                    QuoteDataViewModel item = this.QuoteDataGridItemsSource[i];
                    decimal price = item.Price.ToDecimal();
                    // Rows whose price is zero or below are skipped entirely in this branch and
                    // keep whatever counts, cursors and colours they had.
                    if (price > 0)
                    {
                        // PriceLong is compared with tradingPrice further down to choose the
                        // background code for sides with no orders.
                        long priceLong = item.PriceLong;
                        // Quantities from the report helper's two order maps, read through the L
                        // and S getters, for this exact price on each side.
                        var bidQtyL = reportHelper.GetBidQtyL(price);
                        var askQtyL = reportHelper.GetAskQtyL(price);
                        var bidQtyS = reportHelper.GetBidQtyS(price);
                        var askQtyS = reportHelper.GetAskQtyS(price);
                        int bidOCOQty = 0;
                        int askOCOQty = 0;
                        Dictionary<decimal, int> dict_price = null;
                        // An OCO quantity is counted only when this account's OCO dictionary has
                        // an entry at exactly this price; otherwise it stays 0.
                        if (dict_oco_buy.TryGetValue(temp_key, out dict_price))
                        {
                            if (dict_price.ContainsKey(price))
                            {
                                bidOCOQty = dict_price[price];
                            }
                        }

                        if (dict_oco_sell.TryGetValue(temp_key, out dict_price))
                        {
                            if (dict_price.ContainsKey(price))
                            {
                                askOCOQty = dict_price[price];
                            }
                        }
                        // Here OCO quantities are added into the shown totals, e.g. S 2 + L 3 +
                        // OCO 1 gives a Buy cell of 6; the merged pass does not add them.
                        var BuyTotalQty = bidQtyS + bidQtyL + bidOCOQty;
                        var SellTotalQty = askQtyS + askQtyL + askOCOQty;
                        // A report column is auto-sized when it has a quantity to show and
                        // collapsed to zero width otherwise, per side and per row.
                        if (BuyTotalQty > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(1, GridUnitType.Auto);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        }

                        if (SellTotalQty > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(1, GridUnitType.Auto);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        }
                        // Colour codes are stored as OrderSideEnum integers. When both sides have
                        // quantity the Sell block runs second, so the row-wide Color_OrderBack
                        // ends as Sell while the per-side codes hold Buy and Sell.
                        if (BuyTotalQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Buy = BuyTotalQty.ToString();
                            QuoteDataGridItemsSource[i].BuyCursor = System.Windows.Input.Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)OrderSideEnum.Buy;
                            QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.Buy;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Buy = "";
                        }

                        if (SellTotalQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Sell = SellTotalQty.ToString();
                            QuoteDataGridItemsSource[i].SellCursor = System.Windows.Input.Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)OrderSideEnum.Sell;
                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.Sell;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Sell = "";
                        }
                        // OCO flags are set or cleared on every pass, so a row loses its OCO
                        // marking as soon as its OCO quantity falls to zero.
                        if (bidOCOQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = (int)OrderSideEnum.OCO;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = (int)OrderSideEnum.None;
                        }
                        if (askOCOQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = (int)OrderSideEnum.OCO;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = (int)OrderSideEnum.None;
                        }
                        // A row with no orders on either side gets arrow cursors and all three
                        // background codes reset, using a separate code when the row's PriceLong
                        // equals tradingPrice.
                        if (BuyTotalQty == 0 && SellTotalQty == 0)
                        {
                            QuoteDataGridItemsSource[i].BuyCursor = System.Windows.Input.Cursors.Arrow;
                            QuoteDataGridItemsSource[i].SellCursor = System.Windows.Input.Cursors.Arrow;

                            if (priceLong == tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = (int)OrderSideEnum.BuyEqualToTradingPrice;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.BuyEqualToTradingPrice;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.BuyEqualToTradingPrice;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                            }
                        }
                        else if (BuyTotalQty == 0)
                        {
                            // Only the buy side is empty: just the bid cursor and bid background
                            // are reset, and Color_OrderBack keeps the Sell code set above.
                            QuoteDataGridItemsSource[i].BuyCursor = System.Windows.Input.Cursors.Arrow;
                            if (priceLong == tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.BuyEqualToTradingPrice;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                            }
                        }
                        else if (SellTotalQty == 0)
                        {
                            // Mirror case for an empty sell side; the row-wide code keeps the Buy
                            // code.
                            QuoteDataGridItemsSource[i].SellCursor = System.Windows.Input.Cursors.Arrow;
                            if (priceLong == tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.BuyEqualToTradingPrice;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                            }
                        }
                    }
                }
                // Returning here keeps the merged pass below from overwriting the exact-price
                // results.
                return;
            }

            // Merged pass: each row gathers every order whose price falls between its own price
            // and its neighbour's, so order prices that have no grid row of their own still appear
            // in the row that covers them.
            for (int i = 0; i < this.QuoteDataGridItemsSource.Count; i++)
            {
                QuoteDataViewModel item = this.QuoteDataGridItemsSource[i];
                // The row at i-1 bounds this row's bid range from above and the row at i+1 bounds
                // its ask range from below; at either end of the list the missing neighbour falls
                // back to the row's own price.
                QuoteDataViewModel next_item = null;
                if (i > 0)
                {
                    next_item = this.QuoteDataGridItemsSource[i - 1];
                }
                QuoteDataViewModel pre_item = null;
                if (i < this.QuoteDataGridItemsSource.Count - 1)
                {
                    pre_item = this.QuoteDataGridItemsSource[i + 1];
                }
                // Counts and widths are cleared first, so rows with a price of zero or below end
                // up blank while their cursors and colour codes keep earlier values.
                QuoteDataGridItemsSource[i].Buy = "";
                QuoteDataGridItemsSource[i].Sell = "";
                QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);

                long priceLong = item.PriceLong;
                decimal price = item.Price.ToDecimal();
                decimal next_price = price;
                decimal pre_price = price;
                if (next_item != null)
                {
                    next_price = next_item.Price.ToDecimal();
                }
                if (pre_item != null)
                {
                    pre_price = pre_item.Price.ToDecimal();
                }
                if (price > 0)
                {
                    int bidQty = 0;
                    int askQty = 0;
                    int bidOCOQty = 0;
                    int askOCOQty = 0;


                    // Reference price for this row's ranges, taken from Util.GetPriceByTick at a
                    // tick offset of zero.
                    int temp_tick = 0;
                    decimal temp_price = Util.GetPriceByTick(Symbol, price, temp_tick);
                    // Bid rule: an order price p joins this row when temp_price <= p < next_price.
                    // With temp_price 100 and next_price 105, orders at 100, 102 and 104.5 count
                    // here and 105 belongs to the neighbour. Keys are copied with ToList before
                    // looping.
                    foreach (var priceL in reportHelper.priceMap.Keys.ToList())
                    {
                        if (temp_price <= priceL && priceL < next_price)
                        {
                            // Each matched price is also recorded under this row's price in the
                            // bid merge map, next to its quantity being summed.
                            var qty = reportHelper.GetBidQtyL(priceL);
                            bidQty += qty;
                            if(!dict_bid_merge_price.ContainsKey(price))
                            {
                                dict_bid_merge_price[price] = new List<decimal>();
                            }
                            dict_bid_merge_price[price].Add(priceL);
                        }
                    }

                    // The second order map is matched with the same bid rule, and its quantities
                    // go into the same bidQty total.
                    foreach (var priceS in reportHelper.stopPriceMap.Keys.ToList())
                    {
                        if (temp_price <= priceS && priceS < next_price)
                        {
                            var qty = reportHelper.GetBidQtyS(priceS);
                            bidQty += qty;
                            if (!dict_bid_merge_price.ContainsKey(price))
                            {
                                dict_bid_merge_price[price] = new List<decimal>();
                            }
                            dict_bid_merge_price[price].Add(priceS);

                        }
                    }

                    Dictionary<decimal, int> dict_price = null;
                    // OCO buy quantities in the range only sum into bidOCOQty; they drive the OCO
                    // colour flag but never the shown Buy count.
                    if (dict_oco_buy.TryGetValue(temp_key, out dict_price))
                    {
                        foreach (var priceL in dict_price.Keys.ToList())
                        {
                            if (temp_price <= priceL && priceL < next_price)
                            {
                                var qty = dict_price[priceL];
                                bidOCOQty += qty;
                                if (!dict_bid_merge_price.ContainsKey(price))
                                {
                                    dict_bid_merge_price[price] = new List<decimal>();
                                }
                                dict_bid_merge_price[price].Add(priceL);
                            }
                        }
                    }
                    {
                        // The ask side recomputes the same zero-offset reference and uses the
                        // opposite rule, pre_price < p <= temp_price. With temp_price 100 and
                        // pre_price 95, orders at 96, 98 and 100 count and 95 does not.
                        temp_tick = 0;
                        temp_price = Util.GetPriceByTick(Symbol, price, temp_tick);
                        foreach (var priceL in reportHelper.priceMap.Keys.ToList())
                        {
                            if (temp_price >= priceL && priceL > pre_price)
                            {
                                var qty = reportHelper.GetAskQtyL(priceL);
                                askQty += qty;
                                if (!dict_ask_merge_price.ContainsKey(price))
                                {
                                    dict_ask_merge_price[price] = new List<decimal>();
                                }
                                dict_ask_merge_price[price].Add(priceL);
                            }

                        }

                        // The second order map is matched with the same ask rule and added to
                        // askQty.
                        foreach (var priceS in reportHelper.stopPriceMap.Keys.ToList())
                        {
                            if (temp_price >= priceS && priceS > pre_price)
                            {
                                var qty = reportHelper.GetAskQtyS(priceS);
                                askQty += qty;
                                if (!dict_ask_merge_price.ContainsKey(price))
                                {
                                    dict_ask_merge_price[price] = new List<decimal>();
                                }
                                dict_ask_merge_price[price].Add(priceS);
                            }
                        }

                        dict_price = null;
                        // OCO sell quantities in the ask range only set the OCO ask flag, as on
                        // the bid side.
                        if (dict_oco_sell.TryGetValue(temp_key, out dict_price))
                        {
                            foreach (var priceL in dict_price.Keys.ToList())
                            {
                                if (temp_price >= priceL && priceL > pre_price)
                                {
                                    var qty = dict_price[priceL];
                                    askOCOQty += qty;
                                    if (!dict_ask_merge_price.ContainsKey(price))
                                    {
                                        dict_ask_merge_price[price] = new List<decimal>();
                                    }
                                    dict_ask_merge_price[price].Add(priceL);
                                }
                            }
                        }

                        // From here the row is decorated as in the fast path, but from merged
                        // bidQty and askQty, which leave OCO quantities out.
                        if (bidQty > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(1, GridUnitType.Auto);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        }

                        if (askQty > 0)
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(1, GridUnitType.Auto);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        }
                        if (bidQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Buy = bidQty.ToString();
                            QuoteDataGridItemsSource[i].BuyCursor = System.Windows.Input.Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)OrderSideEnum.Buy;
                            QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.Buy;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Buy = "";
                        }

                        // Sell runs after Buy, so a row with both sides filled ends with
                        // Color_OrderBack set to Sell.
                        if (askQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Sell = askQty.ToString();
                            QuoteDataGridItemsSource[i].SellCursor = System.Windows.Input.Cursors.Hand;
                            QuoteDataGridItemsSource[i].Color_OrderBack = (int)OrderSideEnum.Sell;
                            QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.Sell;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Sell = "";
                        }
                        if (bidOCOQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = (int)OrderSideEnum.OCO;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = (int)OrderSideEnum.None;
                        }
                        if (askOCOQty > 0)
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = (int)OrderSideEnum.OCO;
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = (int)OrderSideEnum.None;
                        }
                        // No orders on either side: same arrow cursors and trading-price
                        // background reset as in the fast path.
                        if (bidQty == 0 && askQty == 0)
                        {
                            QuoteDataGridItemsSource[i].BuyCursor = System.Windows.Input.Cursors.Arrow;
                            QuoteDataGridItemsSource[i].SellCursor = System.Windows.Input.Cursors.Arrow;

                            if (priceLong == tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = (int)OrderSideEnum.BuyEqualToTradingPrice;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.BuyEqualToTradingPrice;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.BuyEqualToTradingPrice;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBack = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                            }
                        }
                        else if (bidQty == 0)
                        {
                            // Only the buy side is empty; the row-wide code keeps Sell from above.
                            QuoteDataGridItemsSource[i].BuyCursor = System.Windows.Input.Cursors.Arrow;
                            if (priceLong == tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.BuyEqualToTradingPrice;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                            }
                        }
                        else if (askQty == 0)
                        {
                            // Only the sell side is empty; the row-wide code keeps Buy from above.
                            QuoteDataGridItemsSource[i].SellCursor = System.Windows.Input.Cursors.Arrow;
                            if (priceLong == tradingPrice)
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.BuyEqualToTradingPrice;
                            }
                            else
                            {
                                QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)OrderSideEnum.BuyNotEqualToTradingPrice;
                            }
                        }                    
                    }
                }                
            }
        }
       
        /// <summary>
        /// 處理委託委行
        /// </summary>
        /// <param name="executionReport"></param>
        private void HandlerReport(ExecutionReport executionReport)
        {
            // Only stores the report in the helper; this method itself does not refresh the grid.
            reportHelper.Add(executionReport);
        }


        private void UpdatePosition()
        {
            // Nothing is queried until both the symbol info and a trading account are set.
            if (symbolInfo != null && m_tradingAccount != null)
            {
                // Position quantity and both flags are cleared before querying and stay cleared
                // until HandlerPosition receives a matching position.
                viewModel.NumberSetterControlViewModel.PositionQty = 0;
                viewModel.EnableFlat = false;
                viewModel.EnableReverse = false;
                // The exchange is the third dot-separated part of Symbol, e.g. A.B.C.D gives C; a
                // symbol with fewer than three parts throws here.
                var exchange = Symbol.Split('.')[2];
                // A group account queries the group position and then every sub-account's position
                // one by one; each query asks for the current symbol only.
                if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                {
                    TradeAPI.QueryGrpAcctPosition(exchange, m_tradingAccount.BrokerId, m_tradingAccount.AccountId, new HashSet<string>() { Symbol }, string.Empty);
                    foreach (var item in m_tradingAccount.SubAccounts)
                    {
                        TradeAPI.QueryPosition(exchange, item.BrokerId, item.AccountId, new HashSet<string>() { Symbol }, string.Empty);
                    }
                }
                else
                {
                    TradeAPI.QueryPosition(exchange, m_tradingAccount.BrokerId, m_tradingAccount.AccountId, new HashSet<string>() { Symbol }, string.Empty);
                }
            }
        }

        /// <summary>
        /// 回補
        /// </summary>
        /// <param name="Exchange"></param>
        /// <param name="BrokerID"></param>
        /// <param name="AccountID"></param>
        /// <param name="Symbols"></param>
        private void TradeAPI_OnGrpAcctPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            // Ignored until the view is ready, and ignored for any account or broker other than
            // the trading account.
            if (isNotReady) return;
            if (AccountID != m_tradingAccount.AccountId || BrokerID != m_tradingAccount.BrokerId)
            {
                return;
            }
            // Only an explicit list holding this view's symbol clears the position; a null list
            // does nothing here, unlike TradeAPI_OnPositionRemove.
            if (Symbols != null)
            {
                foreach (var item in Symbols)
                {
                    if (Symbol == item)
                    {
                        // Prices and profits are cleared to long.MinValue and quantities to 0; the
                        // number setter quantity and the flat and reverse flags are not changed
                        // here.
                        this.SelectedAccount.ShortAvgPrice = long.MinValue;
                        this.SelectedAccount.LongAvgPrice = long.MinValue;
                        this.SelectedAccount.ShortQty = 0;
                        this.SelectedAccount.LongQty = 0;

                        this.SelectedAccount.LongFloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.ShortFloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.FloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.LongFloatProfitByDate = long.MinValue;
                        this.SelectedAccount.ShortFloatProfitByDate = long.MinValue;
                        this.SelectedAccount.FloatProfitByDate = long.MinValue;
                        this.SelectedAccount.TodayProfit = long.MinValue;
                        this.SelectedAccount.TodayBuyQty = 0;
                        this.SelectedAccount.TodaySellQty = 0;

                        this.SelectedAccount.SumQty = 0;
                        this.SelectedAccount.SumAvgPrice = long.MinValue;
                    }
                }
            }
        }

        /// <summary>
        /// 回補
        /// </summary>
        /// <param name="Exchange"></param>
        /// <param name="BrokerID"></param>
        /// <param name="AccountID"></param>
        /// <param name="Symbols"></param>
        private void TradeAPI_OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            // Same readiness and account filters as the group removal handler.
            if (isNotReady) return;
            if (AccountID != m_tradingAccount.AccountId || BrokerID != m_tradingAccount.BrokerId)
            {
                return;
            }
            // A null or empty symbol list counts as removing every position of the account, so
            // this symbol's values are cleared unconditionally.
            if (Symbols == null || Symbols.Count == 0)
            {
                this.SelectedAccount.ShortAvgPrice = long.MinValue;
                this.SelectedAccount.LongAvgPrice = long.MinValue;
                this.SelectedAccount.ShortQty = 0;
                this.SelectedAccount.LongQty = 0;

                this.SelectedAccount.LongFloatProfitByTrade = long.MinValue;
                this.SelectedAccount.ShortFloatProfitByTrade = long.MinValue;
                this.SelectedAccount.FloatProfitByTrade = long.MinValue;
                this.SelectedAccount.LongFloatProfitByDate = long.MinValue;
                this.SelectedAccount.ShortFloatProfitByDate = long.MinValue;
                this.SelectedAccount.FloatProfitByDate = long.MinValue;
                this.SelectedAccount.TodayProfit = long.MinValue;
                this.SelectedAccount.TodayBuyQty = 0;
                this.SelectedAccount.TodaySellQty = 0;

                this.SelectedAccount.SumQty = 0;
                this.SelectedAccount.SumAvgPrice = long.MinValue;
            }
            else
            {
                // Otherwise values are cleared only if this symbol is in the list, stopping at the
                // first match.
                foreach (var item in Symbols)
                {
                    if (Symbol == item)
                    {
                        this.SelectedAccount.ShortAvgPrice = long.MinValue;
                        this.SelectedAccount.LongAvgPrice = long.MinValue;
                        this.SelectedAccount.ShortQty = 0;
                        this.SelectedAccount.LongQty = 0;

                        this.SelectedAccount.LongFloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.ShortFloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.FloatProfitByTrade = long.MinValue;
                        this.SelectedAccount.LongFloatProfitByDate = long.MinValue;
                        this.SelectedAccount.ShortFloatProfitByDate = long.MinValue;
                        this.SelectedAccount.FloatProfitByDate = long.MinValue; 
                        this.SelectedAccount.TodayProfit = long.MinValue; 
                        this.SelectedAccount.TodayBuyQty = 0; 
                        this.SelectedAccount.TodaySellQty = 0; 

                        this.SelectedAccount.SumQty = 0 ;
                        this.SelectedAccount.SumAvgPrice = long.MinValue;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 自己的群組單位的單位倉位
        /// </summary>
        /// <param name="position"></param>
        private void TradeAPI_OnPosition(Position position, string txid, bool isLast)
        {
            if (isNotReady) return;
            if (position.Symbol != Symbol)
            {
                return;
            }
            // Before the trading-account filter, the accountDatas row with the same broker and
            // account gets its net figures. E.g. SumLongQty 5 and SumShortQty 2 give NetPos 3;
            // TodayBuyQty 4 and TodaySellQty 1 give NetQty 3.
            foreach (var item in accountDatas)
            {
                if (item.BrokerID == position.BrokerID && item.Account == position.AccountID)
                {
                    item.NetPos = position.SumLongQty - position.SumShortQty;
                    item.NetQty = position.TodayBuyQty - position.TodaySellQty;
                    break;
                }
            }

            // Only the trading account's own position reaches HandlerPosition and the displayed
            // account fields.
            if (position.AccountID != m_tradingAccount.AccountId || position.BrokerID != m_tradingAccount.BrokerId)
            {
                return;
            }
            HandlerPosition(position);
        }

        private void TradeAPI_OnGrpAcctPosition(Position position, string txid, bool isLast)
        {
            if (isNotReady) return;
            // Group positions update only SelectedAccount through HandlerPosition; unlike
            // TradeAPI_OnPosition they never touch accountDatas.
            if (position.AccountID != m_tradingAccount.AccountId || position.BrokerID != m_tradingAccount.BrokerId)
            {
                return;
            }
            if (position.Symbol != Symbol)
            {
                return;
            }
            HandlerPosition(position);
        }

        private void HandlerPosition(Position position)
        {
            // Copies the position into SelectedAccount field by field; the callers have already
            // matched account, broker and symbol.
            this.SelectedAccount.ShortAvgPrice = position.ShortAvgPrice;
            this.SelectedAccount.LongAvgPrice = position.LongAvgPrice;
            this.SelectedAccount.ShortQty = position.SumShortQty;
            this.SelectedAccount.LongQty = position.SumLongQty;

            this.SelectedAccount.LongFloatProfitByTrade = position.LongFloatProfitByTrade;
            this.SelectedAccount.ShortFloatProfitByTrade = position.ShortFloatProfitByTrade;
            this.SelectedAccount.FloatProfitByTrade = position.FloatProfitByTrade;
            this.SelectedAccount.LongFloatProfitByDate = position.LongFloatProfitByDate;
            this.SelectedAccount.ShortFloatProfitByDate = position.ShortFloatProfitByDate;
            this.SelectedAccount.FloatProfitByDate = position.FloatProfitByDate;
            this.SelectedAccount.TodayProfit = position.TodayProfit;
            this.SelectedAccount.TodayBuyQty = position.TodayBuyQty;
            this.SelectedAccount.TodaySellQty = position.TodaySellQty;

            // position.Quantity feeds both the number setter and SumQty, and the average price is
            // taken as the position's ready-made string.
            viewModel.NumberSetterControlViewModel.PositionQty = position.Quantity;
            this.SelectedAccount.SumQty = position.Quantity;
            this.SelectedAccount.SumAvgPriceString = position.AveragePriceString;
            CheckMarginInfoVisible();
            

            // EnableFlat needs any long or short quantity. EnableReverse also needs a symbol not
            // starting with TC.S and unequal long and short sizes: long 3 and short 3 leave it
            // off, long 3 and short 0 turn it on.
            if (SelectedAccount.LongQty > 0 || SelectedAccount.ShortQty > 0)
            {
                viewModel.EnableFlat = true;
                if (Symbol.StartsWith("TC.S"))
                {
                    viewModel.EnableReverse = false;
                }
                else
                {
                    if (SelectedAccount.LongQty == SelectedAccount.ShortQty)
                    {
                        viewModel.EnableReverse = false;
                    }
                    else
                    {
                        viewModel.EnableReverse = true;
                    }
                }

            }
            else
            {
                viewModel.EnableFlat = false;
                viewModel.EnableReverse = false;
            }
        }

        private void ReLoadMargin()
        {
            // Only sends a margin query for the trading account; nothing is updated here.
            if (m_tradingAccount != null)
            {
                TradeAPI.QueryMargin(m_tradingAccount.BrokerId, m_tradingAccount.AccountId, string.Empty);
            }
            
        }

        private void TradeAPI_OnBalanceMargin(BalanceMargin margin, string txid, bool isLast)
        {
            if (isNotReady) return;
            // Margin for any other account or broker is ignored.
            if (margin.AccountID != m_tradingAccount.AccountId || margin.BrokerID != m_tradingAccount.BrokerId)
            {
                return;
            }
            // The change is posted to the UI dispatcher at ContextIdle priority so SelectedAccount
            // is written on the UI thread; only TryExcessEquity is taken from the margin data
            // before the visibility check reruns.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
            {
                this.SelectedAccount.TryExcessEquity = margin.TryExcessEquity;

                CheckMarginInfoVisible();
            }));
        }

        private static Image GetImageBtn(DependencyObject dep)
        {
            // Depth-first search: each child is tested and, if not an Image, its whole subtree is
            // searched before the next sibling, so the first Image in that order is returned, or
            // null if there is none.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                DependencyObject dp = VisualTreeHelper.GetChild(dep, i);
                if (dp != null && dp is Image)
                {
                    return dp as Image;
                }
                else
                {
                    Image tempBtn = GetImageBtn(dp);
                    if (tempBtn != null)
                    {
                        return tempBtn;
                    }
                }
            }

            return null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The body grid and the data grid are forced visible on every load.
                if (PART_BodyGrid.Visibility != Visibility.Visible)
                {
                    PART_BodyGrid.Visibility = Visibility.Visible;
                }
                if (myDataGrid.Visibility != Visibility.Visible)
                {
                    myDataGrid.Visibility = Visibility.Visible;
                }
                // SetSettingItem runs on every load; font sizing and ResetData run only on the
                // first, since UserControl_Unloaded never clears isFirstLoaded.
                SetSettingItem();
                if (isFirstLoaded == false)
                {
                    isFirstLoaded = true;
                    SettingFontSize();

                    Image ig = GetImageBtn(myDataGrid);
                    
                    ResetData();
                }
                // isLoaded is set before the symbol is applied and cleared again by
                // UserControl_Unloaded.
                isLoaded = true;
                SendSetSyncSymbolMessageToSymbolSearch();
                // Symbols are applied on a thread-pool task: first m_symbolInfoBase through the
                // base class, then any pending temp_symbolInfoBase through this class, which is
                // then cleared so it is applied once. Exceptions thrown inside the task are not
                // caught by the surrounding try block.
                System.Threading.Tasks.Task.Run(() =>
                {
                    if(m_symbolInfoBase != null)
                    {
                        base.ApplySymbol(m_symbolInfoBase);
                    }
                    if(temp_symbolInfoBase != null)
                    {
                        this.ApplySymbol(temp_symbolInfoBase);
                        temp_symbolInfoBase = null;
                    }
                });
                
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only the loaded flag is cleared; no other state is reset, so a later load skips the
            // first-load setup.
            isLoaded = false;
        }


        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            // Deferred to the dispatcher at ContextIdle. The message carries this view, its
            // channel and the SyncSymbol flag, and goes to the event platform, the MDI window,
            // both or neither, depending on which is set.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
            {
                SetSyncSymbolEventPlatformArgs sArg = new SetSyncSymbolEventPlatformArgs(this, channel)
                {
                    IsSync = this.SyncSymbol
                };
                if (eventPlatform != null)
                {
                    eventPlatform.Publish(sArg);
                }
                if (mdiWindow != null)
                {
                    mdiWindow.SendMessage(sArg);
                }
            }));
        }

        private string CheckNumberButtonContent(bool isSet, object obj)
        {
            // Brings a button's content to the current mode: "+5" parses to 5, then shows as "5"
            // in set mode or "+5" otherwise.
            return GetNumberString(GetNumber(obj), isSet);
        }

        private int GetNumber(object obj)
        {
            int number;
            // Trims whitespace and then leading and trailing plus signs before parsing; " +10 "
            // gives 10, "-3" gives -3, and null or unparsable content gives 0.
            if (obj != null && int.TryParse(obj.ToString().Trim().Trim(new char[] { '+', }), out number))
            {
                return number;
            }
            return 0;
        }

        private string GetNumberString(int qty, bool isSet)
        {
            // Set mode shows the bare number; any other mode adds a plus prefix, so 7 becomes "+7"
            // and -3 becomes "+-3".
            if (isSet)
            {
                return qty.ToString();
            }
            else
            {
                return "+" + qty.ToString();
            }
        }

        private void btnQty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                // Tags "1" to "6" pick the matching hidden text box; any other tag leaves it null
                // and nothing opens. A sender that is not a Button leaves btn null, and the
                // exception that follows is logged by the catch.
                if (btn.Tag != null)
                {
                    TextBox textBox = null;
                    switch (btn.Tag.ToString())
                    {
                        case "1":
                            textBox = textBox_qty1;
                            break;
                        case "2":
                            textBox = textBox_qty2;
                            break;
                        case "3":
                            textBox = textBox_qty3;
                            break;
                        case "4":
                            textBox = textBox_qty4;
                            break;
                        case "5":
                            textBox = textBox_qty5;
                            break;
                        case "6":
                            textBox = textBox_qty6;
                            break;
                    }
                    if (textBox != null)
                    {
                        // The box opens holding the button's number without its plus sign, fully
                        // selected so typing replaces it.
                        textBox.Text = GetNumber(btn.Content).ToString();
                        textBox.Visibility = Visibility.Visible;
                        textBox.Focus();
                        textBox.SelectAll();
                    }
                }                
                // Marking the preview event handled stops the right-click from reaching the
                // button's normal mouse handling.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void textBox_qty_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Hides the editor box whenever it loses keyboard focus, whatever its text.
            textBox.Visibility = Visibility.Collapsed;
        }
        private void textBox_qty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                int number;
                // Unparsable text leaves the button as it was; the box is hidden either way.
                if (int.TryParse(textBox.Text, out number))
                {
                    // Whether the plus prefix is added follows the number setter's current
                    // operating mode.
                    bool isSet = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == DataModels.NumberSetterOperatingTypeEnum.Set;
                    // Tags are slot numbers, not quantities: slot 1 writes btn_1, slot 2 btn_5,
                    // slot 3 btn_10, slot 4 btn_20, slot 5 btn_50 and slot 6 btn_100.
                    switch (textBox.Tag.ToString())
                    {
                        case "1":
                            btn_1.Content = GetNumberString(number, isSet);
                            break;
                        case "2":
                            btn_5.Content = GetNumberString(number, isSet);
                            break;
                        case "3":
                            btn_10.Content = GetNumberString(number, isSet);
                            break;
                        case "4":
                            btn_20.Content = GetNumberString(number, isSet);
                            break;
                        case "5":
                            btn_50.Content = GetNumberString(number, isSet);
                            break;
                        case "6":
                            btn_100.Content = GetNumberString(number, isSet);
                            break;
                    }
                }   
                textBox.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void textBox_qty_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter stores the parsed number with no plus prefix, whatever the mode, using the
                // same slot-to-button mapping, then hides the box.
                if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    TextBox textBox = sender as TextBox;
                    int number = 0;
                    if (int.TryParse(textBox.Text, out number))
                    {
                        switch (textBox.Tag.ToString())
                        {
                            case "1":
                                btn_1.Content = number.ToString();
                                break;
                            case "2":
                                btn_5.Content = number.ToString();
                                break;
                            case "3":
                                btn_10.Content = number.ToString();
                                break;
                            case "4":
                                btn_20.Content = number.ToString();
                                break;
                            case "5":
                                btn_50.Content = number.ToString();
                                break;
                            case "6":
                                btn_100.Content = number.ToString();
                                break;
                        }
                    }
                    textBox.Visibility = Visibility.Collapsed;
                }
                else if (e.Key == Key.Escape)
                {
                    // Escape copies the button's current content, plus sign included, back into
                    // the box and hides it; the copy only happens when the typed text parses as a
                    // number, otherwise the box is just hidden with its text unchanged.
                    TextBox textBox = sender as TextBox;
                    int number = 0;
                    if (int.TryParse(textBox.Text, out number))
                    {
                        switch (textBox.Tag.ToString())
                        {
                            case "1":
                                textBox.Text = btn_1.Content.ToString();
                                break;
                            case "2":
                                textBox.Text = btn_5.Content.ToString();
                                break;
                            case "3":
                                textBox.Text = btn_10.Content.ToString();
                                break;
                            case "4":
                                textBox.Text = btn_20.Content.ToString();
                                break;
                            case "5":
                                textBox.Text = btn_50.Content.ToString();
                                break;
                            case "6":
                                textBox.Text = btn_100.Content.ToString();
                                break;
                        }
                    }
                    textBox.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
