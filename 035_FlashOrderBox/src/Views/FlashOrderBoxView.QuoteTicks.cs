/*
 * Processes quote ticks for the order ladder view. A tick must be for the subscribed symbol or its
 * underlying, and it first updates the QuoteSummary panel. Stock, option and futures ticks then
 * become ten-level ask and bid depth maps, per-price running trade totals and formatted price and
 * limit strings, all held in fields of this partial class. Once those fields are set, the handler
 * calls the list and grid update methods, with ToMidPrice or UpdateListColor chosen by the
 * auto-centre setting. The cumulative-volume mark, the ladder centre and the per-price totals
 * carry over between ticks, so each tick builds on what earlier ticks left. The futures path also
 * queues a price refresh on the WPF dispatcher through a small context object that carries
 * preformatted strings.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using FlashOrderBox.DataModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;

namespace FlashOrderBox.Views
{
  /// <summary>
  /// FlashOrderBoxView.xaml 的互動邏輯
  /// </summary>
  public partial class FlashOrderBoxView : SimpleSymbolWidget
  {
    #region 實作方法

    /// <summary>
    /// Handles one quote tick. It refreshes the summary panel, rebuilds the ten-level depth and
    /// traded-size totals, and redraws or re-centres the ladder. Options, futures options and
    /// futures each take their own branch; any other symbol type only refreshes the summary.
    /// </summary>
    private void QuoteAPI_OnQuoteData(string symbol, QuoteData quote)
    {
      // The context is built before the try block on every tick, including ticks that the filter
      // below drops. Only the Futures branch uses it, by wrapping it in a DispatchContext.
      QuoteContext quoteContext = new QuoteContext();
      quoteContext.View = this;
      quoteContext.quote = quote;

      try
      {
        // Only the subscribed symbol or its underlying gets through. A quote for any other symbol
        // is dropped before any state is touched.
        if (quote.Symbol != SubedSymbol)
        {
          // With no underlying recorded, the subscribed symbol is the only one accepted. Example:
          // SubedSymbol "A", an empty Underlying and a tick for "B" return here.
          if (string.IsNullOrEmpty(QuoteSummary.Underlying))
          {
            return;
          }
          else
          {
            // A tick for the underlying passes this guard but later returns at the UnderlyingLast
            // step. So by the time the switch runs, quote.Symbol always equals SubedSymbol.
            if(quote.Symbol != QuoteSummary.Underlying)
            {
              return;
            }
          }
        }        

        // The panel is matched against QuoteSummary.Symbol, a separate test from the SubedSymbol
        // filter. Summary fields change only for ticks whose symbol equals the one the panel
        // holds.
        if (QuoteSummary.Symbol == quote.Symbol)
        {
          // Each summary value is stored twice: a preformatted string for display, and the raw
          // long in the paired l-named member for numeric use.
          QuoteSummary.Last = quote.TradingPriceString;
          QuoteSummary.lLast = quote.TradingPrice;
          // An empty change string leaves Change blank rather than showing " ()".
          if (!string.IsNullOrEmpty(quote.ChangeString))
          {
            // Example: change "+1.5" and percent "0.75%" give "+1.5 (0.75%)". The percent string
            // is appended as given, even when it is empty.
            QuoteSummary.Change = quote.ChangeString + " (" + quote.ChangePercentString + ")";
          }
          else
          {
            QuoteSummary.Change = "";
          }

          // Example: ask 100.5 and bid 100.0 arrive as 1005000000000 and 1000000000000. Their
          // difference of 5000000000 divided by 10^10 shows as 0.5.
          if(quote.Bid!= long.MinValue && quote.Ask != long.MinValue)
          {
            // Prices are fixed-point with 10^10 units per display unit. Dividing by 10000000000
            // gives a decimal for display. If either side is absent, the spread shows "-".
            QuoteSummary.Spread = ((decimal)(quote.Ask - quote.Bid) / 10000000000).ToString();
          }
          else
          {
            QuoteSummary.Spread = "-";
          }
          
          // The remaining values are copied with no absence check, so a long.MinValue in the quote
          // reaches the raw summary members unchanged.
          QuoteSummary.Open = quote.OpeningPriceString;
          QuoteSummary.lOpen = quote.OpeningPrice;
          QuoteSummary.High = quote.HighPriceString;
          QuoteSummary.lHigh = quote.HighPrice;
          QuoteSummary.Low = quote.LowPriceString;
          QuoteSummary.lLow = quote.LowPrice;
          QuoteSummary.PreClose = quote.YClosedPriceString;
          QuoteSummary.TradeVolume = quote.TradeVolumeString;
          QuoteSummary.lReference = quote.ReferencePrice;
          QuoteSummary.lUpper = quote.UpperLimitPrice;
          QuoteSummary.lLower = quote.LowerLimitPrice;          
          QuoteSummary.Bid = quote.BidString;          
          QuoteSummary.Ask = quote.AskString;
          QuoteSummary.lBid = quote.Bid;
          QuoteSummary.lAsk = quote.Ask;
          QuoteSummary.BidVolume = quote.BidVolume;
          QuoteSummary.AskVolume = quote.AskVolume;
        }

        // An underlying quote only sets UnderlyingLast and returns here. The ladder's depth, trade
        // totals and centre are built only from the subscribed symbol's own quotes.
        if (!string.IsNullOrEmpty(QuoteSummary.Underlying) && QuoteSummary.Underlying == quote.Symbol)
        {
          QuoteSummary.UnderlyingLast = quote.TradingPriceString;
          return;
        }

        // Only Stock, Options and Futures have cases. Any other SymbolType leaves the switch with
        // nothing done beyond the summary. The three cases repeat the same steps, with the
        // differences noted in each.
        switch (quote.SymbolType)
        {
          case SymbolType.Stock:
          {
            #region OptQuote


            // tradingPrice, midPrice, simPrice, tradeVolume and tradingQuantity are instance
            // fields, not locals. Their values outlive the tick, other members can read them, and
            // the next tick overwrites them.
            tradingPrice = quote.TradingPrice;

            midPrice = quote.MidPrice;

            // simPrice is reset to 0 first, so a real trade price leaves it at 0 and the volume
            // test below picks TradeVolume. A real trade price of exactly 0 would match it and
            // pick SimVolume.
            simPrice = 0;

            // Fallback chain for the price: trade price, then simulated price, then previous
            // close. The mid price falls back to whatever the trading price ended up as.
            if (tradingPrice == long.MinValue)
            {
              simPrice = quote.SimPrice;
              // Example: no trade (long.MinValue) with SimPrice 1500 gives tradingPrice 1500,
              // which later selects SimVolume. If SimPrice is absent too, YClosedPrice is used,
              // and TradeVolume is picked unless YClosedPrice is also absent.
              tradingPrice = simPrice;
            }

            if (tradingPrice == long.MinValue)
            {
              tradingPrice = quote.YClosedPrice;
            }

            if (midPrice == long.MinValue)
            {
              midPrice = tradingPrice;
            }

            // Simulated volume is used whenever the chosen price equals simPrice, that is,
            // whenever the price came from the simulated value.
            if (tradingPrice == simPrice)
            {
              // The cast to int keeps the low 32 bits, so in an unchecked context a volume above
              // int.MaxValue wraps.
              tradeVolume = (int)quote.SimVolume;
            }
            else
            {
              tradeVolume = (int)quote.TradeVolume;
            }

            // TradeQuantity is the amount booked into the per-price totals. TradeVolume is only
            // compared against the stored mark to detect a new trade.
            tradingQuantity = quote.TradeQuantity;

            // Unlike the depth maps, these arrays keep all ten slots in level order, absent levels
            // included as long.MinValue. Index 0 is always level 0, which the Futures branch
            // relies on.
            AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };

            BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };

            // The depth maps are rebuilt from scratch on every tick. They are keyed by price, so
            // two levels with the same price keep only the later volume. Levels carrying
            // long.MinValue are skipped.
            AskPriceVolume.Clear();
            BidPriceVolume.Clear();
            AskPriceCount.Clear();
            BidPriceCount.Clear();

            if (quote.Ask != long.MinValue)
            {
              // Example: Ask 101 with volume 5 and Ask1 also at 101 with volume 7 leave one entry,
              // 101 → 7.
              AskPriceVolume[quote.Ask] = quote.AskVolume;
            }
            if (quote.Ask1 != long.MinValue)
            {
              AskPriceVolume[quote.Ask1] = quote.AskVolume1;
            }
            if (quote.Ask2 != long.MinValue)
            {
              AskPriceVolume[quote.Ask2] = quote.AskVolume2;
            }
            if (quote.Ask3 != long.MinValue)
            {
              AskPriceVolume[quote.Ask3] = quote.AskVolume3;
            }
            if (quote.Ask4 != long.MinValue)
            {
              AskPriceVolume[quote.Ask4] = quote.AskVolume4;
            }
            if (quote.Ask5 != long.MinValue)
            {
              AskPriceVolume[quote.Ask5] = quote.AskVolume5;
            }
            if (quote.Ask6 != long.MinValue)
            {
              AskPriceVolume[quote.Ask6] = quote.AskVolume6;
            }
            if (quote.Ask7 != long.MinValue)
            {
              AskPriceVolume[quote.Ask7] = quote.AskVolume7;
            }
            if (quote.Ask8 != long.MinValue)
            {
              AskPriceVolume[quote.Ask8] = quote.AskVolume8;
            }
            if (quote.Ask9 != long.MinValue)
            {
              AskPriceVolume[quote.Ask9] = quote.AskVolume9;
            }

            if (quote.Bid != long.MinValue)
            {
              BidPriceVolume[quote.Bid] = quote.BidVolume;
            }

            if (quote.Bid1 != long.MinValue)
            {
              BidPriceVolume[quote.Bid1] = quote.BidVolume1;
            }
            if (quote.Bid2 != long.MinValue)
            {
              BidPriceVolume[quote.Bid2] = quote.BidVolume2;
            }
            if (quote.Bid3 != long.MinValue)
            {
              BidPriceVolume[quote.Bid3] = quote.BidVolume3;
            }
            if (quote.Bid4 != long.MinValue)
            {
              BidPriceVolume[quote.Bid4] = quote.BidVolume4;
            }
            if (quote.Bid5 != long.MinValue)
            {
              BidPriceVolume[quote.Bid5] = quote.BidVolume5;
            }
            if (quote.Bid6 != long.MinValue)
            {
              BidPriceVolume[quote.Bid6] = quote.BidVolume6;
            }
            if (quote.Bid7 != long.MinValue)
            {
              BidPriceVolume[quote.Bid7] = quote.BidVolume7;
            }
            if (quote.Bid8 != long.MinValue)
            {
              BidPriceVolume[quote.Bid8] = quote.BidVolume8;
            }
            if (quote.Bid9 != long.MinValue)
            {
              BidPriceVolume[quote.Bid9] = quote.BidVolume9;
            }

            // Max() throws on an empty sequence. Both sides must have at least one level before
            // the largest volume is taken; otherwise the market scale is 0.
            if (BidPriceVolume.Values.ToList().Count > 0 && AskPriceVolume.Values.ToList().Count > 0)
            {
              // Example: a largest bid volume of 30 and a largest ask volume of 45 give 45 times
              // max_multiplier. With a multiplier of 1.2 that is 54. The int cast drops any
              // fraction.
              m_MarketMax = (int)(Math.Max(BidPriceVolume.Values.ToList().Max(), AskPriceVolume.Values.ToList().Max()) * max_multiplier);
            }
            else
            {
              m_MarketMax = 0;
            }


            // Each of these four fields ends equal to the quote's value, absent values included.
            // After this block, highPrice and lowPrice can hold long.MinValue when the quote has
            // none.
            if (highPrice != quote.HighPrice)
            {
              highPrice = quote.HighPrice;
            }
            if (lowPrice != quote.LowPrice)
            {
              lowPrice = quote.LowPrice;
            }
            if (openingPrice != quote.OpeningPrice)
            {
              openingPrice = quote.OpeningPrice;
            }
            if (yClosedPrice != quote.YClosedPrice)
            {
              yClosedPrice = quote.YClosedPrice;
            }

            // Stocks take the centre line straight from level-0 Ask and Bid. They have no
            // BestAsk/BestBid preference like the other two branches.
            bestAsk = quote.Ask;
            bestBid = quote.Bid;

            // Integer average, so an odd sum truncates. Example: bid 1000 and ask 1003 give 1001.
            centerLinePrice = (bestAsk + bestBid) / 2;

            // These are per-tick amounts. They stay 0 unless this tick is a new trade, so ticks
            // that only move the book leave the per-price totals alone.
            int nbid = 0;
            int nask = 0;

            // A tick counts as a new trade only when cumulative volume has grown. Repeated ticks
            // with the same volume add nothing to the per-price totals. Flag 1 books the trade
            // quantity on the bid side and flag 2 on the ask side. Any other flag books it on
            // neither side.
            if (m_tradeVolume < quote.TradeVolume)
            {
              // m_tradeVolume only ever rises. If the feed's cumulative volume drops, nothing is
              // booked until it climbs past the old mark. Example: mark 500, a tick at 500 adds
              // nothing, and a tick at 503 with quantity 3 and flag 1 books 3 on the bid side and
              // moves the mark to 503.
              m_tradeVolume = quote.TradeVolume;
              m_flagOfBuySell = quote.FlagOfBuySell;
              if (quote.FlagOfBuySell == 1)
              {
                nbid = quote.TradeQuantity;
              }
              else if (quote.FlagOfBuySell == 2)
              {
                nask = quote.TradeQuantity;
              }

              // After these two steps, m_bidQuantity and m_askQuantity hold the latest new trade's
              // split: the booked side has its quantity and the other side 0.
              if (m_bidQuantity != nbid)
              {
                m_bidQuantity = nbid;
              }
              if (m_askQuantity != nask)
              {
                m_askQuantity = nask;
              }

              // The last flag is remembered per symbol, and only a new trade updates it.
              dict_symbol_flagOfBuySell[quote.Symbol] = quote.FlagOfBuySell;
            }

            // The time comes from the local clock when the tick is handled, not from the quote.
            DateTime tTime = DateTime.Now;
            // The per-price totals are keyed by this display string, while the time maps below are
            // keyed by the raw long price. The two kinds of map use different keys for the same
            // price.
            string strPrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);

            // A copy of the previous per-price totals is taken before this tick changes them, so
            // they can be compared against the new ones.
            this.dictBidCurrentTrades_old.Clear();
            foreach (string k in dictBidCurrentTrades.Keys)
            {
              // The values are ints, so each is copied by value. Later changes to
              // dictBidCurrentTrades leave the copy as it was.
              this.dictBidCurrentTrades_old[k] = dictBidCurrentTrades[k];
            }

            this.dictAskCurrentTrades_old.Clear();
            foreach (string k in dictAskCurrentTrades.Keys)
            {
              this.dictAskCurrentTrades_old[k] = dictAskCurrentTrades[k];
            }

            if (nbid > 0)
            {
              // Only the latest time per raw price is kept for the bid side.
              dict_price_time_bid[tradingPrice] = tTime;

              // The bid total is kept only for a run of consecutive trades at the same price. When
              // the price changes, that price's total restarts at 0. Example: 3 then 2 at 100
              // gives 5. Then 4 at 101 gives 4. Back at 100, that total restarts at 0 before the
              // new quantity is added.
              if (bid_price == "")
              {
                // The first bid-side trade only records its price; no total is reset.
                bid_price = strPrice;

              }
              else if (bid_price != strPrice)
              {
                // The reset comes before the ContainsKey step, so the new quantity is added to 0
                // rather than to the older total. Runs are tracked per side, so an ask-side trade
                // in between does not break a bid run.
                this.dictBidCurrentTrades[strPrice] = 0;
                bid_price = strPrice;

              }

              // The running total for this price is added to the new quantity before it is stored.
              if (dictBidCurrentTrades.ContainsKey(strPrice))
              {
                int oldqt = this.dictBidCurrentTrades[strPrice];
                nbid += oldqt;
              }


              // On the first trade at a price this also creates the key, since a missing key adds
              // nothing.
              dictBidCurrentTrades[strPrice] = nbid;

              // m_currentTradesMax only ever rises here. Nothing in this handler lowers it, so the
              // scale keeps the largest total seen.
              if (m_currentTradesMax < (nbid * max_multiplier))
              {
                // Example: a bid total of 5 with max_multiplier 2 raises the scale to 10 if it was
                // lower.
                m_currentTradesMax = (int)(nbid * max_multiplier);
              }
            }

            // The ask side follows the same run-per-price rule as the bid side.
            if (nask > 0)
            {
              // The ask side keeps its own price-to-time map, keyed by the raw price.
              dict_price_time_ask[tradingPrice] = tTime;


              if (ask_price == "")
              {

                // ask_price is tracked apart from bid_price, so a price change on one side resets
                // only that side's total.
                ask_price = strPrice;
              }
              else if (ask_price != strPrice)
              {

                this.dictAskCurrentTrades[strPrice] = 0;
                ask_price = strPrice;
              }


              if (dictAskCurrentTrades.ContainsKey(strPrice))
              {
                int oldqt = this.dictAskCurrentTrades[strPrice];
                nask += oldqt;
              }


              dictAskCurrentTrades[strPrice] = nask;

              if (m_currentTradesMax < (nask * max_multiplier))
              {
                m_currentTradesMax = (int)(nask * max_multiplier);
              }
            }

            // strTradePrice uses the same fallback price as strPrice. With no trade printed, it
            // shows the simulated or previous-close price.
            this.strTradePrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);
            // The high and low strings come from the fields just copied from the quote, absent
            // values included.
            this.strHighPrice = Util.ConvertToDisplay2(quote.Symbol, highPrice);
            this.strLowPrice = Util.ConvertToDisplay2(quote.Symbol, lowPrice);


            // An exchange-supplied limit is used whenever it is present. The tick-based estimate
            // applies only when the quote carries long.MinValue.
            if (quote.LowerLimitPrice != long.MinValue)
            {
              this.strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.LowerLimitPrice);
            }
            else
            {
              // The instrument is looked up by the view's Symbol property, while the display
              // strings use quote.Symbol.
              Util.InstrumentInfo n = Util.GetInstrumentInfo(Symbol);

              decimal ticksize;
              if (decimal.TryParse(n.TickSize, out ticksize))
              {
                // Tick size is parsed into the same 10^10 fixed-point scale as prices. The
                // estimated lower limit is lowPrice / 10 expressed in ticks below the low.
                // Example: low 50 (500000000000) and tick 0.05 (500000000) give 100 ticks, that is
                // 5.00 below. If TickSize does not parse, the previous string is kept.
                long i_tick_size = (long)(ticksize * 10000000000);
                // Both divisions are integer divisions, so fractions drop at each step. A TickSize
                // that parses to 0, or to anything below 10^-10, makes i_tick_size 0. The division
                // then throws, and the outer catch logs it and skips the rest of the tick.
                this.strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetDownPrice(Symbol, lowPrice, (int)(lowPrice / 10 / i_tick_size)));
              }
            }

            if (quote.UpperLimitPrice != long.MinValue)
            {
              this.strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.UpperLimitPrice);
            }
            else
            {
              Util.InstrumentInfo n = Util.GetInstrumentInfo(Symbol);

              decimal ticksize;
              if (decimal.TryParse(n.TickSize, out ticksize))
              {
                long i_tick_size = (long)(ticksize * 10000000000);
                // The upper estimate mirrors the lower one: highPrice / 10 in ticks above the
                // high.
                this.strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetUpPrice(Symbol, highPrice, (int)(highPrice / 10 / i_tick_size)));
              }
            }

            // The ladder centre is seeded only once, from the first usable trading price. Later
            // ticks move it only through the re-centring steps below.
            if (nCenterPrice == long.MinValue)
            {
              // If every fallback was absent, tradingPrice is long.MinValue, the centre stays
              // unseeded and the next tick tries again.
              nCenterPrice = tradingPrice;
            }

            if (bSetScoll)
            {
              // The flag is cleared on every tick that reaches this point, whatever branch set it.
              bSetScoll = false;
            }


            // In this branch isFirstQuote is not cleared, so this block runs on every tick while
            // the flag stays set.
            if (isFirstQuote)
            {
              if (isFirstSetPrice)
              {

                // nCenterPrice was seeded just above, so this call gets long.MinValue only when no
                // price of any kind was available.
                UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                UpdateListQty();
              }
              else
              {
                // When isFirstSetPrice is false, only UpdateListTradePrice runs and UpdateListQty
                // is skipped.
                this.UpdateListTradePrice();
              }
            }

            // Each row's scale is m_currentTradesMax multiplied by max_multiplier again at this
            // point.
            if (m_currentTradesMax >= 0)
            {
              foreach (QuoteDataViewModel t in QuoteDataGridItemsSource)
              {
                // Every row gets the same value. The loop runs for any non-negative scale, 0
                // included, and the int cast drops any fraction.
                t.CurrentTradesMax = (int)(m_currentTradesMax * max_multiplier);
              }
            }

            // 檢查是否要重新定位至報價中心
            if (FlashOrderBox_AutoCenterPrice == "1")
            {
              // ToMidPrice returning true means it has already re-centred and redrawn. Only when
              // it returns false are the depth list and grid refreshed here.
              if (!ToMidPrice())
              {
                // 報價更新
                UpdateBidAskList(quote.Symbol, AskPriceVolume, BidPriceVolume);
                // Depth
                if (compressLevel > 0)
                {
                  // The depth grid is refreshed only for a compressed ladder, and only when
                  // ToMidPrice has not already handled the redraw.
                  UpdateBidAskGrid();
                }
              }
            }
            else
            {
              // Without auto-centring, the list colours are refreshed on every tick as well as the
              // depth.
              UpdateBidAskList(quote.Symbol, AskPriceVolume, BidPriceVolume);
              // Any setting other than the exact string "1", null included, lands in this path,
              // which calls UpdateListColor after UpdateBidAskList.
              UpdateListColor();
              if (compressLevel > 0)
              { 
                UpdateBidAskGrid();
              }
            }

            // Leaving the Stock case ends the tick; later ticks reuse the fields set here.
            break;
            #endregion
          }

          case SymbolType.Options:
          {
            #region OptQuote


            // The Options case repeats the Stock steps for the price fallback, depth maps, market
            // scale, trade booking and limit strings. It differs in the BestBid/BestAsk centre
            // line, a single instrument lookup and when the price rows are rebuilt.
            tradingPrice = quote.TradingPrice;

            midPrice = quote.MidPrice;

            simPrice = 0;

            if (tradingPrice == long.MinValue)
            {
              simPrice = quote.SimPrice;
              tradingPrice = simPrice;
            }

            if (tradingPrice == long.MinValue)
            {
              tradingPrice = quote.YClosedPrice;
            }

            if (midPrice == long.MinValue)
            {
              midPrice = tradingPrice;
            }

            if (tradingPrice == simPrice)
            {
              tradeVolume = (int)quote.SimVolume;
            }
            else
            {
              tradeVolume = (int)quote.TradeVolume;
            }

            tradingQuantity = quote.TradeQuantity;

            AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };

            BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };

            // Clearing before refilling means a level that leaves the book also leaves these maps.
            AskPriceVolume.Clear();
            BidPriceVolume.Clear();
            AskPriceCount.Clear();
            BidPriceCount.Clear();

            if (quote.Ask != long.MinValue)
            {
              AskPriceVolume[quote.Ask] = quote.AskVolume;
            }
            if (quote.Ask1 != long.MinValue)
            {
              AskPriceVolume[quote.Ask1] = quote.AskVolume1;
            }
            if (quote.Ask2 != long.MinValue)
            {
              AskPriceVolume[quote.Ask2] = quote.AskVolume2;
            }
            if (quote.Ask3 != long.MinValue)
            {
              AskPriceVolume[quote.Ask3] = quote.AskVolume3;
            }
            if (quote.Ask4 != long.MinValue)
            {
              AskPriceVolume[quote.Ask4] = quote.AskVolume4;
            }
            if (quote.Ask5 != long.MinValue)
            {
              AskPriceVolume[quote.Ask5] = quote.AskVolume5;
            }
            if (quote.Ask6 != long.MinValue)
            {
              AskPriceVolume[quote.Ask6] = quote.AskVolume6;
            }
            if (quote.Ask7 != long.MinValue)
            {
              AskPriceVolume[quote.Ask7] = quote.AskVolume7;
            }
            if (quote.Ask8 != long.MinValue)
            {
              AskPriceVolume[quote.Ask8] = quote.AskVolume8;
            }
            if (quote.Ask9 != long.MinValue)
            {
              AskPriceVolume[quote.Ask9] = quote.AskVolume9;
            }

            if (quote.Bid != long.MinValue)
            {
              BidPriceVolume[quote.Bid] = quote.BidVolume;
            }

            if (quote.Bid1 != long.MinValue)
            {
              BidPriceVolume[quote.Bid1] = quote.BidVolume1;
            }
            if (quote.Bid2 != long.MinValue)
            {
              BidPriceVolume[quote.Bid2] = quote.BidVolume2;
            }
            if (quote.Bid3 != long.MinValue)
            {
              BidPriceVolume[quote.Bid3] = quote.BidVolume3;
            }
            if (quote.Bid4 != long.MinValue)
            {
              BidPriceVolume[quote.Bid4] = quote.BidVolume4;
            }
            if (quote.Bid5 != long.MinValue)
            {
              BidPriceVolume[quote.Bid5] = quote.BidVolume5;
            }
            if (quote.Bid6 != long.MinValue)
            {
              BidPriceVolume[quote.Bid6] = quote.BidVolume6;
            }
            if (quote.Bid7 != long.MinValue)
            {
              BidPriceVolume[quote.Bid7] = quote.BidVolume7;
            }
            if (quote.Bid8 != long.MinValue)
            {
              BidPriceVolume[quote.Bid8] = quote.BidVolume8;
            }
            if (quote.Bid9 != long.MinValue)
            {
              BidPriceVolume[quote.Bid9] = quote.BidVolume9;
            }

            // Checking both sides keeps Max() off an empty sequence. A one-sided book gives
            // m_MarketMax 0 even when the other side has volume.
            if (BidPriceVolume.Values.ToList().Count > 0 && AskPriceVolume.Values.ToList().Count > 0)
            {
              m_MarketMax = (int)(Math.Max(BidPriceVolume.Values.ToList().Max(), AskPriceVolume.Values.ToList().Max()) * max_multiplier);
            }
            else
            {
              m_MarketMax = 0;
            }

            if (highPrice != quote.HighPrice)
            {
              highPrice = quote.HighPrice;
            }
            if (lowPrice != quote.LowPrice)
            {
              lowPrice = quote.LowPrice;
            }
            if (openingPrice != quote.OpeningPrice)
            {
              openingPrice = quote.OpeningPrice;
            }
            if (yClosedPrice != quote.YClosedPrice)
            {
              yClosedPrice = quote.YClosedPrice;
            }

            // Futures options prefer BestBid and BestAsk. Each falls back to level-0 Bid or Ask
            // independently when it is absent.
            bestBid = quote.BestBid;
            bestAsk = quote.BestAsk;

            //server未送BestBid和BestAsk時改用Bid和Ask
            if (bestBid == long.MinValue)
            {
              bestBid = quote.Bid;
            }
            if (bestAsk == long.MinValue)
            {
              bestAsk = quote.Ask;
            }

            // Example: BestBid absent with Bid 200, and BestAsk 204, give a centre line of (204 +
            // 200) / 2 = 202.
            centerLinePrice = ((bestAsk + bestBid) / 2);

            int nbid = 0;
            int nask = 0;

            // New trades are detected against the same m_tradeVolume mark the other branches use,
            // so a trade is booked once whichever branch handles it.
            if (m_tradeVolume < quote.TradeVolume)
            {
              m_tradeVolume = quote.TradeVolume;
              m_flagOfBuySell = quote.FlagOfBuySell;
              if (quote.FlagOfBuySell == 1)
              {
                nbid = quote.TradeQuantity;
              }
              else if (quote.FlagOfBuySell == 2)
              {
                nask = quote.TradeQuantity;
              }

              if (m_bidQuantity != nbid)
              {
                m_bidQuantity = nbid;
              }
              if (m_askQuantity != nask)
              {
                m_askQuantity = nask;
              }

              dict_symbol_flagOfBuySell[quote.Symbol] = quote.FlagOfBuySell;
            }

            DateTime tTimeO = DateTime.Now;
            // strPriceO is the display key for this branch's per-price totals, built from the
            // fallback trading price.
            string strPriceO = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);

            this.dictBidCurrentTrades_old.Clear();
            foreach (string k in dictBidCurrentTrades.Keys)
            {
              this.dictBidCurrentTrades_old[k] = dictBidCurrentTrades[k];
            }

            this.dictAskCurrentTrades_old.Clear();
            foreach (string k in dictAskCurrentTrades.Keys)
            {
              this.dictAskCurrentTrades_old[k] = dictAskCurrentTrades[k];
            }

            if (nbid > 0)
            {
              // The bid timestamp and the run rule below work as in the Stock branch: a bid trade
              // at a new price restarts that price's bid total at 0.
              dict_price_time_bid[tradingPrice] = tTimeO;

              if (bid_price == "")
              {
                bid_price = strPriceO;

              }
              else if (bid_price != strPriceO)
              {
                this.dictBidCurrentTrades[strPriceO] = 0;
                bid_price = strPriceO;

              }

              if (dictBidCurrentTrades.ContainsKey(strPriceO))
              {
                int oldqt = this.dictBidCurrentTrades[strPriceO];
                nbid += oldqt;
              }


              dictBidCurrentTrades[strPriceO] = nbid;

              if (m_currentTradesMax < (nbid * max_multiplier))
              {
                m_currentTradesMax = (int)(nbid * max_multiplier);
              }
            }

            if (nask > 0)
            {
              // The ask side follows the same timestamp and run rule, tracked in ask_price.
              dict_price_time_ask[tradingPrice] = tTimeO;

              if (ask_price == "")
              {
                ask_price = strPriceO;
              }
              else if (ask_price != strPriceO)
              {
                this.dictAskCurrentTrades[strPriceO] = 0;
                ask_price = strPriceO;
              }

              if (dictAskCurrentTrades.ContainsKey(strPriceO))
              {
                int oldqt = this.dictAskCurrentTrades[strPriceO];
                nask += oldqt;
              }

              dictAskCurrentTrades[strPriceO] = nask;

              if (m_currentTradesMax < (nask * max_multiplier))
              {
                m_currentTradesMax = (int)(nask * max_multiplier);
              }
            }

            // These three strings are formatted from fields, so they reflect the fallback price
            // and the quote's high and low.
            this.strTradePrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);
            this.strHighPrice = Util.ConvertToDisplay2(quote.Symbol, highPrice);
            this.strLowPrice = Util.ConvertToDisplay2(quote.Symbol, lowPrice);

            // The lookup runs once here, even when both limits come from the quote and the result
            // goes unused.
            Util.InstrumentInfo nObj = Util.GetInstrumentInfo(Symbol);

            if (quote.LowerLimitPrice != long.MinValue)
            {
              this.strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.LowerLimitPrice);
            }
            else
            {
              decimal ticksize;
              if (decimal.TryParse(nObj.TickSize, out ticksize))
              {
                long i_tick_size = (long)(ticksize * 10000000000);
                // The lower estimate follows the same tick arithmetic as the Stock branch,
                // throwing into the outer catch if the tick size works out to 0.
                this.strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetDownPrice(Symbol, lowPrice, (int)(lowPrice / 10 / i_tick_size)));
              }
            }

            if (quote.UpperLimitPrice != long.MinValue)
            {
              this.strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.UpperLimitPrice);
            }
            else
            {
              decimal ticksize;
              if (decimal.TryParse(nObj.TickSize, out ticksize))
              {
                long i_tick_size = (long)(ticksize * 10000000000);
                // The upper estimate mirrors the lower one, counted from highPrice.
                this.strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetUpPrice(Symbol, highPrice, (int)(highPrice / 10 / i_tick_size)));
              }
            }

            if (nCenterPrice == long.MinValue)
            {
              // The centre is seeded once from the first usable trading price, as in the other
              // branches.
              nCenterPrice = tradingPrice;
            }

            if (bSetScoll)
            {
              // The flag is cleared on every handled tick.
              bSetScoll = false;
            }


            // With a compressed ladder, the price rows are rebuilt on every tick around the
            // current centre. Otherwise they are built only once, on the first quote, which also
            // clears isFirstQuote.
            if (compressLevel > 0)
            {
              // isFirstQuote stays set while compressLevel is above 0, because only the else path
              // clears it.
              UpdateListPriceUnit(nCenterPrice, quote.Symbol);
            }
            else if (isFirstQuote)
            {
              // Clearing the flag before building means the uncompressed rows are attempted at
              // most once, even if the build throws.
              isFirstQuote = false;
              if (isFirstSetPrice)
              {

                UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                UpdateListQty();
              }
              else
              {
                this.UpdateListTradePrice();
              }
            }

            if (m_currentTradesMax >= 0)
            {
              foreach (QuoteDataViewModel t in QuoteDataGridItemsSource)
              {
                // Every row gets the scale multiplied once more by max_multiplier, as in the Stock
                // branch.
                t.CurrentTradesMax = (int)(m_currentTradesMax * max_multiplier);
              }
            }

            // 檢查是否要重新定位至報價中心
            if (FlashOrderBox_AutoCenterPrice == "1")
            {
              // The auto-centre choice is the same as in the Stock branch: the depth list is
              // refreshed here only when ToMidPrice returns false.
              if (!ToMidPrice())
              {
                // 報價更新
                UpdateBidAskList(quote.Symbol, AskPriceVolume, BidPriceVolume);
                // Depth
                if (compressLevel > 0)
                {
                  UpdateBidAskGrid();
                }
              }
            }
            else
            {
              // Without auto-centring, colours are refreshed on every tick along with the depth
              // list.
              UpdateBidAskList(quote.Symbol, AskPriceVolume, BidPriceVolume);
              UpdateListColor();
              if (compressLevel > 0)
              {
                UpdateBidAskGrid();
              }
            }

            // Leaving the Options case ends the tick.
            break;
            #endregion
          }
          case SymbolType.Futures:
          {
            #region FutDetail
            // Only this branch uses the QuoteContext. It travels in the DispatchContext that the
            // dispatcher call below receives.
            DispatchContext dispatchContext = new DispatchContext();
            dispatchContext.QuoteArgs = quoteContext;

            // The price fallback and volume choice match the Stock branch.
            tradingPrice = quote.TradingPrice;

            midPrice = quote.MidPrice;

            simPrice = 0;

            if (tradingPrice == long.MinValue)
            {
              simPrice = quote.SimPrice;
              tradingPrice = simPrice;
            }

            if (tradingPrice == long.MinValue)
            {
              tradingPrice = quote.YClosedPrice;
            }

            if (midPrice == long.MinValue)
            {
              midPrice = tradingPrice;
            }

            if (tradingPrice == simPrice)
            {
              tradeVolume = (int)quote.SimVolume;
            }
            else
            {
              tradeVolume = (int)quote.TradeVolume;
            }

            tradingQuantity = quote.TradeQuantity;

            AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
            BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };

            AskPriceVolume.Clear();
            BidPriceVolume.Clear();
            AskPriceCount.Clear();
            BidPriceCount.Clear();

            if (quote.Ask != long.MinValue)
            {
              AskPriceVolume[quote.Ask] = quote.AskVolume;
            }
            if (quote.Ask1 != long.MinValue)
            {
              AskPriceVolume[quote.Ask1] = quote.AskVolume1;
            }
            if (quote.Ask2 != long.MinValue)
            {
              AskPriceVolume[quote.Ask2] = quote.AskVolume2;
            }
            if (quote.Ask3 != long.MinValue)
            {
              AskPriceVolume[quote.Ask3] = quote.AskVolume3;
            }
            if (quote.Ask4 != long.MinValue)
            {
              AskPriceVolume[quote.Ask4] = quote.AskVolume4;
            }
            if (quote.Ask5 != long.MinValue)
            {
              AskPriceVolume[quote.Ask5] = quote.AskVolume5;
            }
            if (quote.Ask6 != long.MinValue)
            {
              AskPriceVolume[quote.Ask6] = quote.AskVolume6;
            }
            if (quote.Ask7 != long.MinValue)
            {
              AskPriceVolume[quote.Ask7] = quote.AskVolume7;
            }
            if (quote.Ask8 != long.MinValue)
            {
              AskPriceVolume[quote.Ask8] = quote.AskVolume8;
            }
            if (quote.Ask9 != long.MinValue)
            {
              AskPriceVolume[quote.Ask9] = quote.AskVolume9;
            }

            if (quote.Bid != long.MinValue)
            {
              BidPriceVolume[quote.Bid] = quote.BidVolume;
            }
            if (quote.Bid1 != long.MinValue)
            {
              BidPriceVolume[quote.Bid1] = quote.BidVolume1;
            }
            if (quote.Bid2 != long.MinValue)
            {
              BidPriceVolume[quote.Bid2] = quote.BidVolume2;
            }
            if (quote.Bid3 != long.MinValue)
            {
              BidPriceVolume[quote.Bid3] = quote.BidVolume3;
            }
            if (quote.Bid4 != long.MinValue)
            {
              BidPriceVolume[quote.Bid4] = quote.BidVolume4;
            }
            if (quote.Bid5 != long.MinValue)
            {
              BidPriceVolume[quote.Bid5] = quote.BidVolume5;
            }
            if (quote.Bid6 != long.MinValue)
            {
              BidPriceVolume[quote.Bid6] = quote.BidVolume6;
            }
            if (quote.Bid7 != long.MinValue)
            {
              BidPriceVolume[quote.Bid7] = quote.BidVolume7;
            }
            if (quote.Bid8 != long.MinValue)
            {
              BidPriceVolume[quote.Bid8] = quote.BidVolume8;
            }
            if (quote.Bid9 != long.MinValue)
            {
              BidPriceVolume[quote.Bid9] = quote.BidVolume9;
            }

            if (BidPriceVolume.Values.ToList().Count > 0 && AskPriceVolume.Values.ToList().Count > 0)
            {
              m_MarketMax = (int)(Math.Max(BidPriceVolume.Values.ToList().Max(), AskPriceVolume.Values.ToList().Max()) * max_multiplier);
            }
            else
            {
              m_MarketMax = 0;
            }

            if (highPrice != quote.HighPrice)
            {
              highPrice = quote.HighPrice;
            }

            if (lowPrice != quote.LowPrice)
            {
              lowPrice = quote.LowPrice;
            }

            if (openingPrice != quote.OpeningPrice)
            {
              openingPrice = quote.OpeningPrice;
            }

            if (yClosedPrice != quote.YClosedPrice)
            {
              yClosedPrice = quote.YClosedPrice;
            }

            // As in Options, each best price falls back to its level-0 value on its own.
            bestBid = quote.BestBid;
            bestAsk = quote.BestAsk;

            //server未送BestBid和BestAsk時改用Bid和Ask
            if (bestBid == long.MinValue)
            {
              bestBid = quote.Bid;
            }
            if (bestAsk == long.MinValue)
            {
              bestAsk = quote.Ask;
            }

            centerLinePrice = ((bestAsk + bestBid) / 2);

            int nbid = 0;
            int nask = 0;

            // The cumulative-volume mark is shared with the other branches.
            if (m_tradeVolume < quote.TradeVolume)
            {
              m_tradeVolume = quote.TradeVolume;
              m_flagOfBuySell = quote.FlagOfBuySell;
              if (quote.FlagOfBuySell == 1)
              {
                nbid = quote.TradeQuantity;
              }
              else if (quote.FlagOfBuySell == 2)
              {
                nask = quote.TradeQuantity;
              }

              if (m_bidQuantity != nbid)
              {
                m_bidQuantity = nbid;
              }
              if (m_askQuantity != nask)
              {
                m_askQuantity = nask;
              }

              dict_symbol_flagOfBuySell[quote.Symbol] = quote.FlagOfBuySell;
            }

            DateTime tTime2 = DateTime.Now;
            // strPrice here is this case's display key for the per-price totals.
            string strPrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);

            this.dictBidCurrentTrades_old.Clear();
            foreach (string k in dictBidCurrentTrades.Keys)
            {
              this.dictBidCurrentTrades_old[k] = dictBidCurrentTrades[k];
            }

            this.dictAskCurrentTrades_old.Clear();
            foreach (string k in dictAskCurrentTrades.Keys)
            {
              this.dictAskCurrentTrades_old[k] = dictAskCurrentTrades[k];
            }

            if (nbid > 0)
            {
              // The bid and ask booking below follows the same per-side run rule as the other
              // branches.
              dict_price_time_bid[tradingPrice] = tTime2;

              if (bid_price == "")
              {
                bid_price = strPrice;
              }
              else if (bid_price != strPrice)
              {
                this.dictBidCurrentTrades[strPrice] = 0;
                bid_price = strPrice;
              }

              if (dictBidCurrentTrades.ContainsKey(strPrice))
              {
                int oldqt = this.dictBidCurrentTrades[strPrice];
                nbid += oldqt;
              }

              dictBidCurrentTrades[strPrice] = nbid;

              if (m_currentTradesMax < (nbid * max_multiplier))
              {
                m_currentTradesMax = (int)(nbid * max_multiplier);
              }
            }

            if (nask > 0)
            {
              dict_price_time_ask[tradingPrice] = tTime2;

              if (ask_price == "")
              {
                ask_price = strPrice;
              }
              else if (ask_price != strPrice)
              {
                this.dictAskCurrentTrades[strPrice] = 0;
                ask_price = strPrice;
              }

              if (dictAskCurrentTrades.ContainsKey(strPrice))
              {
                int oldqt = this.dictAskCurrentTrades[strPrice];
                nask += oldqt;
              }

              dictAskCurrentTrades[strPrice] = nask;

              if (m_currentTradesMax < (nask * max_multiplier))
              {
                m_currentTradesMax = (int)(nask * max_multiplier);
              }
            }

            this.strTradePrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);
            this.strHighPrice = Util.ConvertToDisplay2(quote.Symbol, highPrice);
            this.strLowPrice = Util.ConvertToDisplay2(quote.Symbol, lowPrice);

            // These use level-0 Bid and Ask, not the BestBid/BestAsk chosen for the centre line.
            // The trade string comes from the quote's raw TradingPrice, not the fallback
            // tradingPrice, so it can differ from strTradePrice.
            dispatchContext.strBidPrice = Util.ConvertToDisplay2(quote.Symbol, quote.Bid);
            dispatchContext.strAskPrice = Util.ConvertToDisplay2(quote.Symbol, quote.Ask);
            dispatchContext.strTradingPricePrice = Util.ConvertToDisplay2(quote.Symbol, quote.TradingPrice);
            // The price strings are captured on the context now, before the queued call runs.
            // BeginInvoke returns at once, so the UI update happens later on the dispatcher thread
            // with these values even if the fields change meanwhile.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(dispatchContext.UpdateQuotePrices));

            // The limit strings are set after the dispatcher call is queued and are not part of
            // the context it carries.
            if (quote.LowerLimitPrice != long.MinValue)
            {
              this.strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.LowerLimitPrice);
            }
            else
            {
              // This branch looks up the instrument separately for each missing limit.
              Util.InstrumentInfo info = Util.GetInstrumentInfo(Symbol);

              decimal ticksize;
              if (decimal.TryParse(info.TickSize, out ticksize))
              {
                long i_tick_size = (long)(ticksize * 10000000000);
                this.strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetDownPrice(Symbol, lowPrice, (int)(lowPrice / 10 / i_tick_size)));
              }
            }

            if (quote.UpperLimitPrice != long.MinValue)
            {
              this.strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.UpperLimitPrice);
            }
            else
            {
              Util.InstrumentInfo info = Util.GetInstrumentInfo(Symbol);

              decimal ticksize;
              if (decimal.TryParse(info.TickSize, out ticksize))
              {
                long i_tick_size = (long)(ticksize * 10000000000);
                this.strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetUpPrice(Symbol, highPrice, (int)(highPrice / 10 / i_tick_size)));
              }
            }

            // The centre is seeded once, as in the other branches, before any compressed
            // re-centring.
            if (nCenterPrice == long.MinValue)
            {
              nCenterPrice = tradingPrice;
            }

            if (bSetScoll)
            {
              bSetScoll = false;
            }

            // Unlike Options, this branch may move the centre before the compressed rows are
            // rebuilt.
            if (compressLevel > 0)
            {
              // When compressLevel is 2 or more and both sides have a price, the centre is stepped
              // down one tick at a time while it sits strictly between best ask and best bid. The
              // walk stops at the trading price. Example: bid 100, ask 104, centre 103, trade 101,
              // tick 1 gives 103 → 102 → 101, and it stops at the trade price.
              if (compressLevel >= 2 && AskPrice[0] > 0 && BidPrice[0] > 0)
              {
                // Requiring level-0 prices above 0 also excludes long.MinValue, which is negative.
                // The walk also stops once the centre reaches the best bid. Example: bid 100, ask
                // 104, centre 103, trade 106 and tick 1 give 103 → 102 → 101 → 100.
                while (AskPrice[0] > nCenterPrice && BidPrice[0] < nCenterPrice && nCenterPrice != tradingPrice)
                {
                  // Each step moves one tick down through GetDownPrice, called with the handler's
                  // symbol parameter rather than the Symbol property.
                  nCenterPrice = GetDownPrice(symbol, nCenterPrice, 1);
                }
              }

              // The compressed rows are rebuilt on every tick around the centre that may have just
              // moved, and isFirstQuote stays set.
              UpdateListPriceUnit(nCenterPrice, quote.Symbol);
            }
            else if (isFirstQuote)
            {
              // The flag is cleared before building, so the uncompressed rows are attempted at
              // most once.
              isFirstQuote = false;
              if (isFirstSetPrice)
              {
                UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                UpdateListQty();
              }
              else
              {
                this.UpdateListTradePrice();
              }
            }

            // 檢查是否要重新定位至報價中心
            if (FlashOrderBox_AutoCenterPrice == "1")
            {
              // This branch has no CurrentTradesMax loop, so on futures ticks the grid rows keep
              // whatever scale they already had.
              if (!ToMidPrice())
              {
                // 報價更新
                UpdateBidAskList(quote.Symbol, AskPriceVolume, BidPriceVolume);
                // Depth
                if (compressLevel > 0)
                {
                  UpdateBidAskGrid();
                }
              }
            }
            else
            {
              // The non-auto-centre path matches the other branches: list, colours, then the grid
              // for a compressed ladder.
              UpdateBidAskList(quote.Symbol, AskPriceVolume, BidPriceVolume);
              UpdateListColor();
              if (compressLevel > 0)
              {
                UpdateBidAskGrid();
              }
            }

            // Leaving the Futures case ends the tick. The queued dispatcher call may still be
            // pending at this point.
            break;
            #endregion
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception is logged and the rest of this tick is skipped. Fields already assigned
        // earlier in the tick keep their new values.
        commonLogs.Error(this, ex.Message + System.Environment.NewLine + ex.StackTrace);
      }
    }
    #endregion

    /// <summary>
    /// Bundles the view and the quote for this tick so they can be handed to deferred work.
    /// </summary>
    private sealed class QuoteContext
    {
      /// <summary>
      /// The handler fills both fields before its try block, and the Futures branch passes the
      /// object on through DispatchContext.QuoteArgs.
      /// </summary>
      public FlashOrderBoxView View;
      public QuoteData quote;
    }

    private sealed partial class DispatchContext
    {
      /// <summary>
      /// The tick's QuoteContext, attached before the dispatcher call is queued.
      /// </summary>
      public QuoteContext QuoteArgs;
      /// <summary>
      /// The level-0 bid, formatted on the quote thread before queuing, so the queued call sees the
      /// value from that moment.
      /// </summary>
      public string strBidPrice;
      /// <summary>
      /// The level-0 ask, formatted the same way.
      /// </summary>
      public string strAskPrice;
      /// <summary>
      /// Formatted from the quote's raw TradingPrice, not the fallback price used for the ladder.
      /// </summary>
      public string strTradingPricePrice;
    }
  }
}
