/*
 * Converts one options quote object from TCQuoteWrapperAPILib into the service's QuoteData model,
 * as part of the TCoreQuoteService partial class. The single method copies the raw numeric fields
 * one to one. It then builds display strings: prices through TCoreConvertToDisplay, change and
 * percent text, a local trade date and time, and a trade-status label looked up as a resource. It
 * also pulls extra values by numeric index through GetValueFromIndex. Int64.MinValue is treated
 * throughout as "no value", and most such cases produce an empty string or "-" instead of a
 * number.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Timers;
using TCQuoteWrapperAPILib;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Builds a QuoteData tagged SymbolType.Options from a wrapper option quote and always
        /// returns that object once it is constructed. If any step inside the try throws, the
        /// fields set before the failure keep their values, the rest keep whatever the QuoteData
        /// constructor gave them, and the partly filled object is still returned.
        /// </summary>
        protected QuoteData GetOptionsQuote(TCQuoteWrapperAPILib.QuoteDataOption quote, int symbolType)
        {
            // This line sits outside the try, so a failure here, such as a null quote, propagates
            // to the caller instead of being traced.
            QuoteData rtn = new QuoteData(quote.Symbol, SymbolType.Options);
            try
            {
                // Raw values are copied unchanged, including any Int64.MinValue "no value"
                // markers; only the *String fields further down interpret those markers.
                rtn.Ask = quote.Ask;
                rtn.Ask1 = quote.Ask1;
                rtn.Ask2 = quote.Ask2;
                rtn.Ask3 = quote.Ask3;
                rtn.Ask4 = quote.Ask4;
                rtn.Ask5 = quote.Ask5;
                rtn.Ask6 = quote.Ask6;
                rtn.Ask7 = quote.Ask7;
                rtn.Ask8 = quote.Ask8;
                rtn.Ask9 = quote.Ask9;
                rtn.AskVolume = quote.AskVolume;
                rtn.AskVolume1 = quote.AskVolume1;
                rtn.AskVolume2 = quote.AskVolume2;
                rtn.AskVolume3 = quote.AskVolume3;
                rtn.AskVolume4 = quote.AskVolume4;
                rtn.AskVolume5 = quote.AskVolume5;
                rtn.AskVolume6 = quote.AskVolume6;
                rtn.AskVolume7 = quote.AskVolume7;
                rtn.AskVolume8 = quote.AskVolume8;
                rtn.AskVolume9 = quote.AskVolume9;
                rtn.Bid = quote.Bid;
                rtn.Bid1 = quote.Bid1;
                rtn.Bid2 = quote.Bid2;
                rtn.Bid3 = quote.Bid3;
                rtn.Bid4 = quote.Bid4;
                rtn.Bid5 = quote.Bid5;
                rtn.Bid6 = quote.Bid6;
                rtn.Bid7 = quote.Bid7;
                rtn.Bid8 = quote.Bid8;
                rtn.Bid9 = quote.Bid9;
                rtn.BidVolume = quote.BidVolume;
                rtn.BidVolume1 = quote.BidVolume1;
                rtn.BidVolume2 = quote.BidVolume2;
                rtn.BidVolume3 = quote.BidVolume3;
                rtn.BidVolume4 = quote.BidVolume4;
                rtn.BidVolume5 = quote.BidVolume5;
                rtn.BidVolume6 = quote.BidVolume6;
                rtn.BidVolume7 = quote.BidVolume7;
                rtn.BidVolume8 = quote.BidVolume8;
                rtn.BidVolume9 = quote.BidVolume9;
                rtn.Change = quote.Change;
                rtn.CloseTime = quote.CloseTime;
                rtn.ClosingPrice = quote.ClosingPrice;
                rtn.Exchange = quote.Exchange;
                rtn.ExchangeName = quote.ExchangeName;
                rtn.FilledTime = quote.FilledTime;
                rtn.HighPrice = quote.HighPrice;
                rtn.LowerLimitPrice = quote.LowerLimitPrice;
                rtn.LowPrice = quote.LowPrice;
                rtn.OpeningPrice = quote.OpeningPrice;
                rtn.OpenTime = quote.OpenTime;
                rtn.PreciseTime = quote.PreciseTime;
                rtn.ReferencePrice = quote.ReferencePrice;
                rtn.Security = quote.Security;
                rtn.SecurityName = quote.SecurityName;
                rtn.SecurityType = quote.SecurityType;
                rtn.Symbol = quote.Symbol;
                rtn.TotalAskCount = quote.TotalAskCount;
                rtn.TotalAskVolume = quote.TotalAskVolume;
                rtn.TotalBidCount = quote.TotalBidCount;
                rtn.TotalBidVolume = quote.TotalBidVolume;
                rtn.TradeDate = quote.TradeDate;
                rtn.TradeQuantity = quote.TradeQuantity;
                rtn.TradeVolume = quote.TradeVolume;
                rtn.TradingPrice = quote.TradingPrice;
                rtn.UpperLimitPrice = quote.UpperLimitPrice;
                rtn.YClosedPrice = quote.YClosedPrice;
                rtn.YTradeVolume = quote.YTradeVolume;
                // HOT is read through the generic string-item lookup by key rather than through a
                // typed property.
                rtn.HOT = quote.GetStringItem("HOT");
                // The two volume strings show nothing for a missing value rather than the text of
                // Int64.MinValue.
                rtn.TradeVolumeString = (quote.TradeVolume == Int64.MinValue ? "" : quote.TradeVolume.ToString());//成交数量
                rtn.YTradeVolumeString = (quote.YTradeVolume == Int64.MinValue ? "" : quote.YTradeVolume.ToString());

                rtn.BeginDate = quote.BeginDate;
                rtn.BestAsk = quote.BestAsk;
                rtn.BestAskVolume = quote.BestAskVolume;
                rtn.BestBid = quote.BestBid;
                rtn.BestBidVolume = quote.BestBidVolume;
                rtn.BuyCount = quote.BuyCount;
                rtn.Deposit = quote.Deposit;
                rtn.EndDate = quote.EndDate;
                rtn.Month = quote.Month;
                rtn.OpenInterest = quote.OpenInterest;
                rtn.SellCount = quote.SellCount;
                rtn.SettlementPrice = quote.SettlementPrice;
                rtn.TickSize = quote.TickSize;
                rtn.YOpenInterest = quote.YOpenInterest;
                rtn.YTradeDate = quote.YTradeDate;
                rtn.AskImpliedVolatility = quote.AskImpliedVolatility;
                rtn.BidImpliedVolatility = quote.BidImpliedVolatility;
                rtn.CallPut = quote.CallPut;
                rtn.Delta = quote.Delta;
                rtn.Future = quote.Future;
                rtn.Gamma = quote.Gamma;
                rtn.OptionStyle = quote.OptionStyle;
                rtn.Rho = quote.Rho;
                rtn.SetPRIADJ = quote.SetPRIADJ;
                rtn.StrikePrice = quote.StrikePrice;
                rtn.Theory = quote.Theory;
                rtn.Theta = quote.Theta;
                rtn.TimeValue = quote.TimeValue;
                rtn.TradeSymbol = quote.TradeSymbol;
                rtn.Underlying = quote.Underlying;
                rtn.Vega = quote.Vega;
                // Each price gets a display string from TCoreConvertToDisplay keyed by the symbol,
                // so formatting follows that symbol's own display rules rather than a fixed
                // decimal format.
                rtn.AskString = TCoreConvertToDisplay(quote.Symbol, quote.Ask);
                rtn.Ask1String = TCoreConvertToDisplay(quote.Symbol, quote.Ask1);
                rtn.Ask2String = TCoreConvertToDisplay(quote.Symbol, quote.Ask2);
                rtn.Ask3String = TCoreConvertToDisplay(quote.Symbol, quote.Ask3);
                rtn.Ask4String = TCoreConvertToDisplay(quote.Symbol, quote.Ask4);
                rtn.Ask5String = TCoreConvertToDisplay(quote.Symbol, quote.Ask5);
                rtn.Ask6String = TCoreConvertToDisplay(quote.Symbol, quote.Ask6);
                rtn.Ask7String = TCoreConvertToDisplay(quote.Symbol, quote.Ask7);
                rtn.Ask8String = TCoreConvertToDisplay(quote.Symbol, quote.Ask8);
                rtn.Ask9String = TCoreConvertToDisplay(quote.Symbol, quote.Ask9);
                rtn.BidString = TCoreConvertToDisplay(quote.Symbol, quote.Bid);
                rtn.Bid1String = TCoreConvertToDisplay(quote.Symbol, quote.Bid1);
                rtn.Bid2String = TCoreConvertToDisplay(quote.Symbol, quote.Bid2);
                rtn.Bid3String = TCoreConvertToDisplay(quote.Symbol, quote.Bid3);
                rtn.Bid4String = TCoreConvertToDisplay(quote.Symbol, quote.Bid4);
                rtn.Bid5String = TCoreConvertToDisplay(quote.Symbol, quote.Bid5);
                rtn.Bid6String = TCoreConvertToDisplay(quote.Symbol, quote.Bid6);
                rtn.Bid7String = TCoreConvertToDisplay(quote.Symbol, quote.Bid7);
                rtn.Bid8String = TCoreConvertToDisplay(quote.Symbol, quote.Bid8);
                rtn.Bid9String = TCoreConvertToDisplay(quote.Symbol, quote.Bid9);
                rtn.ClosingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.ClosingPrice);
                rtn.HighPriceString = TCoreConvertToDisplay(quote.Symbol, quote.HighPrice);
                rtn.LowerLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                rtn.LowPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowPrice);
                rtn.OpeningPriceString = TCoreConvertToDisplay(quote.Symbol, quote.OpeningPrice);
                rtn.ReferencePriceString = TCoreConvertToDisplay(quote.Symbol, quote.ReferencePrice);
                rtn.TradingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.TradingPrice);
                rtn.UpperLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                rtn.YClosedPriceString = TCoreConvertToDisplay(quote.Symbol, quote.YClosedPrice);
                rtn.BestAskString = TCoreConvertToDisplay(quote.Symbol, quote.BestAsk);
                rtn.BestBidString = TCoreConvertToDisplay(quote.Symbol, quote.BestBid);
                rtn.TickSizeString = TCoreConvertToDisplay(quote.Symbol, quote.TickSize);
                rtn.SettlementPriceString = TCoreConvertToDisplay(quote.Symbol, quote.SettlementPrice);
                rtn.StrikePriceString = TCoreConvertToDisplay(quote.Symbol, quote.StrikePrice);
                rtn.TheoryString = TCoreConvertToDisplay(quote.Symbol, quote.Theory);
                rtn.MidPrice = quote.GetValueFromIndex(1001); //中间价;
                // The mid price is formatted from the value just stored on rtn, so the 1001 read
                // above must come first.
                rtn.MidPriceString = TCoreConvertToDisplay(quote.Symbol, rtn.MidPrice);
                // Amount reads the same index 7 that Volume reads further down, so both fields end
                // up holding the same value.
                rtn.Amount = quote.GetValueFromIndex(7);
                string changeStr = "";
                // A missing change leaves the text empty, as does an exact zero change in the
                // branch below.
                if (quote.Change != Int64.MinValue)
                {
                    // Negative changes are shown as a down arrow with the absolute value and
                    // positive ones with an up arrow. In both cases a "0 " directly after the
                    // arrow is removed from the converted text.
                    if (quote.Change < 0)
                        changeStr = String.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol,
                            (Math.Abs(quote.Change)))).Replace("▼0 ", "▼");
                    else if (quote.Change > 0)
                        changeStr = String.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, (quote.Change)))
                            .Replace("▲0 ", "▲");
                    else
                        changeStr = "";
                }
                // "0.00%" is the fallback when either the change or the reference price is
                // missing.
                string changePercentStr = "0.00%";
                if (quote.Change != Int64.MinValue && quote.ReferencePrice != Int64.MinValue)
                {
                    // A zero reference price would divide by zero, so "-" is shown instead.
                    if (quote.ReferencePrice == 0)
                    {
                        changePercentStr = "-";
                    }
                    else
                    {
                        // Both values are cast to double first to avoid integer division. For
                        // example, Change 25 and ReferencePrice 1000 give 2.5, formatted as
                        // "2.50%", and Change -25 gives "-2.50%".
                        changePercentStr = String.Format("{0:0.00}%", ((double)quote.Change / (double)(quote.ReferencePrice) * 100));
                    }
                }
                rtn.ChangeString = changeStr;
                rtn.ChangePercentString = changePercentStr;
                // These start as the plain digit text; if the conversion below throws, the date
                // string keeps whatever form it had reached and the time string is cleared.
                String tradeDateStr = quote.TradeDate.ToString();
                String filedTimeStr = quote.FilledTime.ToString();
                try
                {
                    // An eight-or-more-digit trade date is split after its fourth and sixth digits
                    // and rejoined with slashes. A shorter value is passed to the parse unchanged,
                    // and if DateTime.Parse rejects it the catch below runs.
                    if (tradeDateStr.Length >= 8)
                    {
                        tradeDateStr = tradeDateStr.Substring(0, 4) + "/" + tradeDateStr.Substring(4, 2) + "/" +
                                       tradeDateStr.Substring(6, 2);
                    }
                    // FilledTime is an integer packed as hhmmss. For example, 93005 gives
                    // 93005/10000%100 = 9, 93005/100%100 = 30 and 93005%100 = 5, formatted as
                    // "09:30:05".
                    filedTimeStr = string.Format("{0:00}:{1:00}:{2:00}", quote.FilledTime / 10000 % 100, quote.FilledTime / 100 % 100, quote.FilledTime % 100);
                    // The combined date and time are parsed with the current culture's rules and
                    // then marked as UTC, so the next line shifts them to the machine's local time
                    // zone.
                    DateTime d = DateTime.SpecifyKind(DateTime.Parse(tradeDateStr + " " + filedTimeStr), DateTimeKind.Utc);
                    DateTime localTime = d.ToLocalTime();
                    // After a successful conversion, the date uses the current culture's
                    // short-date pattern and the time comes from TimeSpan.ToString, which gives
                    // "hh:mm:ss".
                    tradeDateStr = localTime.ToShortDateString();
                    filedTimeStr = localTime.TimeOfDay.ToString();
                }
                catch (Exception eee)
                {
                    // A failed parse clears only the time and logs the exception, then the mapping
                    // carries on; the outer catch is not reached.
                    filedTimeStr = "";
                    _logManager.Error(eee.Message + Environment.NewLine + eee.StackTrace);
                }

                rtn.TradeDateString = tradeDateStr;
                rtn.FilledTimeString = filedTimeStr;
                rtn.Volume = quote.GetValueFromIndex(7); //总量

                #region 模拟合约

                // The simulated-contract price is formatted like the other prices; SimVolume and
                // SimChange stay raw numbers with no display string.
                rtn.SimPrice = quote.GetValueFromIndex(122);  //价格  
                rtn.SimPriceString = TCoreConvertToDisplay(quote.Symbol, rtn.SimPrice);
                rtn.SimVolume = quote.GetValueFromIndex(123);  //数量
                rtn.SimChange = quote.GetValueFromIndex(124);  //涨跌

                #endregion 模拟合约

                #region 二档报价
                // The ten level-two ask prices come from the consecutive indexes 290 to 299, and
                // the bids below from 280 to 289, each filled in order. No display strings are
                // built for them.
                rtn.Level2Ask = quote.GetValueFromIndex(290);  //二档ASK价格1
                rtn.Level2Ask1 = quote.GetValueFromIndex(291);  //二档ASK价格2
                rtn.Level2Ask2 = quote.GetValueFromIndex(292);  //二档ASK价格3
                rtn.Level2Ask3 = quote.GetValueFromIndex(293);  //二档ASK价格4
                rtn.Level2Ask4 = quote.GetValueFromIndex(294);  //二档ASK价格5
                rtn.Level2Ask5 = quote.GetValueFromIndex(295);  //二档ASK价格6
                rtn.Level2Ask6 = quote.GetValueFromIndex(296);  //二档ASK价格7
                rtn.Level2Ask7 = quote.GetValueFromIndex(297);  //二档ASK价格8
                rtn.Level2Ask8 = quote.GetValueFromIndex(298);  //二档ASK价格9
                rtn.Level2Ask9 = quote.GetValueFromIndex(299);  //二档ASK价格10

                rtn.Level2Bid = quote.GetValueFromIndex(280);  //二档Bid价格1
                rtn.Level2Bid1 = quote.GetValueFromIndex(281);  //二档Bid价格2
                rtn.Level2Bid2 = quote.GetValueFromIndex(282);  //二档Bid价格3
                rtn.Level2Bid3 = quote.GetValueFromIndex(283);  //二档Bid价格4
                rtn.Level2Bid4 = quote.GetValueFromIndex(284);  //二档Bid价格5
                rtn.Level2Bid5 = quote.GetValueFromIndex(285);  //二档Bid价格6
                rtn.Level2Bid6 = quote.GetValueFromIndex(286);  //二档Bid价格7
                rtn.Level2Bid7 = quote.GetValueFromIndex(287);  //二档Bid价格8
                rtn.Level2Bid8 = quote.GetValueFromIndex(288);  //二档Bid价格9
                rtn.Level2Bid9 = quote.GetValueFromIndex(289);  //二档Bid价格10
                #endregion

                // Trade status is looked up by index and turned into a label: "-" when missing,
                // otherwise a resource entry.
                rtn.TradeStatus = quote.GetValueFromIndex(121);   //交易状态    
                if (rtn.TradeStatus == Int64.MinValue)
                {
                    rtn.TradeStatusString = "-";
                }
                else
                {
                    // Any zero or negative status shares the "TradeStatus.0" resource with its
                    // built-in Chinese fallback text. A positive status N looks up "TradeStatus.N"
                    // and falls back to the number's own text when no resource exists.
                    if (rtn.TradeStatus <= 0)
                        rtn.TradeStatusString = (I4Framework.Func.GetResource("TradeStatus.0", "连续交易")).ToString();
                    else
                        rtn.TradeStatusString = (I4Framework.Func.GetResource("TradeStatus." + rtn.TradeStatus, rtn.TradeStatus.ToString())).ToString();
                }
            }
            catch (Exception e)
            {
                // Errors here go only to Trace output, not to _logManager as the date-parse errors
                // above do.
                Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
            }
            // Reached on both the success and the failure path, so callers get no signal that the
            // mapping stopped early.
            return rtn;
        }
    }
}
