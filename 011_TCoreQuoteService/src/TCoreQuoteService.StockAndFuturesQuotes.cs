/*
 * Turns a raw quote from the TCQuoteWrapperAPILib wrapper into the service's QuoteData: one method
 * for stock quotes and one for futures quotes. Each method copies the raw fields, then adds
 * display strings, then adds values read by numeric index through GetValueFromIndex.
 * Int64.MinValue is treated as "no value", giving an empty string, "-" or a default text. The
 * change-percent text, the local-time trade date and fill time, and the localized trade-status
 * text are derived here. Failures are logged and never thrown, so callers always get a QuoteData
 * back, possibly only partly filled.
 */
using System;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using TCQuoteWrapperAPILib;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
		#region 获取股票的最新行情
		/// <summary>
		/// Builds a QuoteData tagged SymbolType.Stock from a stock quote. The returned object
		/// carries raw numbers plus the display strings computed from them, so display code need
		/// not reformat prices.
		/// </summary>
		protected QuoteData GetStockQuote(QuoteDataStock quote, int symbolType)
		{
			// Created before the try block so that the return at the end always has an object to
			// hand back, even when a later step throws.
			QuoteData TuningQuote = new QuoteData(quote.Symbol, SymbolType.Stock);
			// Any exception in here is caught at the end and only traced, so fields assigned
			// before the failure keep their values and the rest stay at QuoteData's defaults.
			try
			{
				// Straight field-by-field copy of the raw quote. Sentinel values such as
				// Int64.MinValue pass through unchanged and are only interpreted by the string
				// steps below.
				TuningQuote.Ask = quote.Ask;
				TuningQuote.Ask1 = quote.Ask1;
				TuningQuote.Ask2 = quote.Ask2;
				TuningQuote.Ask3 = quote.Ask3;
				TuningQuote.Ask4 = quote.Ask4;
				TuningQuote.Ask5 = quote.Ask5;
				TuningQuote.Ask6 = quote.Ask6;
				TuningQuote.Ask7 = quote.Ask7;
				TuningQuote.Ask8 = quote.Ask8;
				TuningQuote.Ask9 = quote.Ask9;
				TuningQuote.AskSize = quote.AskSize;
				TuningQuote.AskVolume = quote.AskVolume;
				TuningQuote.AskVolume1 = quote.AskVolume1;
				TuningQuote.AskVolume2 = quote.AskVolume2;
				TuningQuote.AskVolume3 = quote.AskVolume3;
				TuningQuote.AskVolume4 = quote.AskVolume4;
				TuningQuote.AskVolume5 = quote.AskVolume5;
				TuningQuote.AskVolume6 = quote.AskVolume6;
				TuningQuote.AskVolume7 = quote.AskVolume7;
				TuningQuote.AskVolume8 = quote.AskVolume8;
				TuningQuote.AskVolume9 = quote.AskVolume9;
				TuningQuote.Bid = quote.Bid;
				TuningQuote.Bid1 = quote.Bid1;
				TuningQuote.Bid2 = quote.Bid2;
				TuningQuote.Bid3 = quote.Bid3;
				TuningQuote.Bid4 = quote.Bid4;
				TuningQuote.Bid5 = quote.Bid5;
				TuningQuote.Bid6 = quote.Bid6;
				TuningQuote.Bid7 = quote.Bid7;
				TuningQuote.Bid8 = quote.Bid8;
				TuningQuote.Bid9 = quote.Bid9;
				TuningQuote.BidSize = quote.BidSize;
				TuningQuote.BidVolume = quote.BidVolume;
				TuningQuote.BidVolume1 = quote.BidVolume1;
				TuningQuote.BidVolume2 = quote.BidVolume2;
				TuningQuote.BidVolume3 = quote.BidVolume3;
				TuningQuote.BidVolume4 = quote.BidVolume4;
				TuningQuote.BidVolume5 = quote.BidVolume5;
				TuningQuote.BidVolume6 = quote.BidVolume6;
				TuningQuote.BidVolume7 = quote.BidVolume7;
				TuningQuote.BidVolume8 = quote.BidVolume8;
				TuningQuote.BidVolume9 = quote.BidVolume9;
				TuningQuote.Change = quote.Change;
				TuningQuote.CloseTime = quote.CloseTime;
				TuningQuote.ClosingPrice = quote.ClosingPrice;
				TuningQuote.Exchange = quote.Exchange;
				TuningQuote.ExchangeName = quote.ExchangeName;
				TuningQuote.FilledTime = quote.FilledTime;
				TuningQuote.FlagOfBuySell = quote.FlagOfBuySell;
				TuningQuote.HighPrice = quote.HighPrice;
				TuningQuote.LowerLimitPrice = quote.LowerLimitPrice;
				TuningQuote.LowPrice = quote.LowPrice;
				TuningQuote.OpeningPrice = quote.OpeningPrice;
				TuningQuote.OpenTime = quote.OpenTime;
				TuningQuote.PreciseTime = quote.PreciseTime;
				TuningQuote.ReferencePrice = quote.ReferencePrice;
				TuningQuote.Security = quote.Security;
				TuningQuote.SecurityName = quote.SecurityName;
				TuningQuote.SecurityType = quote.SecurityType;
				TuningQuote.Symbol = quote.Symbol;
				TuningQuote.TotalAskCount = quote.TotalAskCount;
				TuningQuote.TotalAskVolume = quote.TotalAskVolume;
				TuningQuote.TotalBidCount = quote.TotalBidCount;
				TuningQuote.TotalBidVolume = quote.TotalBidVolume;
				TuningQuote.TradeDate = quote.TradeDate;
				TuningQuote.TradeQuantity = quote.TradeQuantity;
				TuningQuote.TradeVolume = quote.TradeVolume;
				TuningQuote.TradingPrice = quote.TradingPrice;
				TuningQuote.UpperLimitPrice = quote.UpperLimitPrice;
				TuningQuote.YClosedPrice = quote.YClosedPrice;
				TuningQuote.YTradeVolume = quote.YTradeVolume;

				// Volumes are shown as plain integers; the Int64.MinValue sentinel becomes an
				// empty string rather than a huge negative number.
				TuningQuote.TradeVolumeString = quote.TradeVolume == Int64.MinValue? "" :quote.TradeVolume.ToString();
				TuningQuote.YTradeVolumeString = quote.YTradeVolume == Int64.MinValue? "":quote.YTradeVolume.ToString();
				// Prices go through TCoreConvertToDisplay with the symbol, so each symbol's own
				// display format applies. The ChangeString set in this block is replaced with the
				// arrow form further down. If an exception stops the method before that, this
				// plain value is the one that remains.
				TuningQuote.AskString = TCoreConvertToDisplay(quote.Symbol, quote.Ask);
				TuningQuote.Ask1String = TCoreConvertToDisplay(quote.Symbol, quote.Ask1);
				TuningQuote.Ask2String = TCoreConvertToDisplay(quote.Symbol, quote.Ask2);
				TuningQuote.Ask3String = TCoreConvertToDisplay(quote.Symbol, quote.Ask3);
				TuningQuote.Ask4String = TCoreConvertToDisplay(quote.Symbol, quote.Ask4);
				TuningQuote.Ask5String = TCoreConvertToDisplay(quote.Symbol, quote.Ask5);
				TuningQuote.Ask6String = TCoreConvertToDisplay(quote.Symbol, quote.Ask6);
				TuningQuote.Ask7String = TCoreConvertToDisplay(quote.Symbol, quote.Ask7);
				TuningQuote.Ask8String = TCoreConvertToDisplay(quote.Symbol, quote.Ask8);
				TuningQuote.Ask9String = TCoreConvertToDisplay(quote.Symbol, quote.Ask9);
				TuningQuote.BidString = TCoreConvertToDisplay(quote.Symbol, quote.Bid);
				TuningQuote.Bid1String = TCoreConvertToDisplay(quote.Symbol, quote.Bid1);
				TuningQuote.Bid2String = TCoreConvertToDisplay(quote.Symbol, quote.Bid2);
				TuningQuote.Bid3String = TCoreConvertToDisplay(quote.Symbol, quote.Bid3);
				TuningQuote.Bid4String = TCoreConvertToDisplay(quote.Symbol, quote.Bid4);
				TuningQuote.Bid5String = TCoreConvertToDisplay(quote.Symbol, quote.Bid5);
				TuningQuote.Bid6String = TCoreConvertToDisplay(quote.Symbol, quote.Bid6);
				TuningQuote.Bid7String = TCoreConvertToDisplay(quote.Symbol, quote.Bid7);
				TuningQuote.Bid8String = TCoreConvertToDisplay(quote.Symbol, quote.Bid8);
				TuningQuote.Bid9String = TCoreConvertToDisplay(quote.Symbol, quote.Bid9);
				TuningQuote.ChangeString = TCoreConvertToDisplay(quote.Symbol, quote.Change);
				TuningQuote.ClosingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.ClosingPrice);
				TuningQuote.HighPriceString = TCoreConvertToDisplay(quote.Symbol, quote.HighPrice);
				TuningQuote.LowerLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
				TuningQuote.LowPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowPrice);
				TuningQuote.OpeningPriceString = TCoreConvertToDisplay(quote.Symbol, quote.OpeningPrice);
				TuningQuote.ReferencePriceString = TCoreConvertToDisplay(quote.Symbol, quote.ReferencePrice);
				TuningQuote.TradingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.TradingPrice);
				TuningQuote.UpperLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
				TuningQuote.YClosedPriceString = TCoreConvertToDisplay(quote.Symbol, quote.YClosedPrice);

             
				// Fields with no named property on the raw quote are read by numeric index; the
				// index used here is 1001.
				TuningQuote.MidPrice = quote.GetValueFromIndex(1001); 
				TuningQuote.MidPriceString =TCoreConvertToDisplay(quote.Symbol, TuningQuote.MidPrice);
				// Amount and, further down, Volume are both read from index 7, so they always hold
				// the same number.
				TuningQuote.Amount = quote.GetValueFromIndex(7); 
				// Stays empty when Change is the Int64.MinValue sentinel or exactly zero, so an
				// unchanged price shows no arrow.
				string change = "";
				if (quote.Change != Int64.MinValue)
				{
					if (quote.Change < 0)
					{
						// Negative changes show ▼ followed by the absolute value. This branch
						// calls TCoreAPI.Util.ConvertToDisplay directly rather than
						// TCoreConvertToDisplay. If the converted text starts with "0 ", that
						// prefix is removed, leaving only what follows the space after the arrow.
						change = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, Math.Abs(quote.Change))).Replace("▼0 ", "▼");
					}
					else if (quote.Change > 0)
					{
						change = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Change)).Replace("▲0 ", "▲");
					}
					else {
						change = "";
					}
				}

				// "0.00%" remains the result whenever Change or ReferencePrice is the sentinel, so
				// missing data reads as no change rather than an error.
				string changePercent = "0.00%";
				if (quote.Change != Int64.MinValue
					&& quote.ReferencePrice != Int64.MinValue)
				{
					// A zero reference price would divide by zero, so "-" is shown instead.
					if (quote.ReferencePrice == 0)
					{
						changePercent = "-";
					}
					else
					{
						// The divisor is cast to double so the division is not an integer one.
						// Example: Change 150 and ReferencePrice 10000 give 0.015 * 100 = 1.5,
						// formatted as "1.50%"; integer division would have produced 0.
						changePercent = string.Format("{0:0.00}%", (quote.Change / (double)quote.ReferencePrice) * 100d);
					}
				}

				// Overwrites the plain converted change string set earlier with the arrow form
				// built above.
				TuningQuote.ChangeString = change;
				TuningQuote.ChangePercentString = changePercent;

				// Both start as the raw numbers' text; they keep that text if the parsing below
				// fails before reassigning them.
				string tradeDate = quote.TradeDate.ToString();
				string filledTime = quote.FilledTime.ToString();
				try
				{
					// An eight-digit value in yyyyMMdd form is split into "yyyy/MM/dd" for
					// DateTime.Parse. Shorter values are left as they are and will most likely
					// fail to parse.
					if (tradeDate.Length >= 8)
					{
						tradeDate = tradeDate.Substring(0, 4) + "/" + tradeDate.Substring(4, 2) + "/" + tradeDate.Substring(6, 2);
					}

					// FilledTime is read as an hhmmss integer. Example: 93005 gives
					// 93005/10000%100 = 9, 93005/100%100 = 30, 93005%100 = 5, i.e. "09:30:05".
					filledTime = string.Format("{0:00}:{1:00}:{2:00}", quote.FilledTime / 10000 % 100, quote.FilledTime / 100 % 100, quote.FilledTime % 100);
	
					// The combined text is taken as UTC and converted to the machine's local zone.
					// The date is then taken from the converted value, so it can differ from the
					// raw trade date when the shift crosses midnight.
					DateTime dt = DateTime.SpecifyKind(DateTime.Parse(tradeDate+" "+filledTime), DateTimeKind.Utc).ToLocalTime();
					// ToShortDateString uses the current culture's pattern, so the displayed date
					// format depends on the machine's settings.
					tradeDate = dt.ToShortDateString();
					filledTime = dt.TimeOfDay.ToString();
				}
				catch (Exception e)
				{
					// On a parse or format failure only the time is blanked; tradeDate keeps
					// whatever text it held when the exception was thrown.
					filledTime = "";
					_logManager.Error(e.Message + Environment.NewLine + e.StackTrace);
				}

				TuningQuote.TradeDateString = tradeDate;
				TuningQuote.FilledTimeString = filledTime;

				#region 从Level1 Quote兼容SimQuote字段
				// Fills the fields kept for SimQuote compatibility (see the region title) from
				// index lookups, like MidPrice above.
				TuningQuote.Volume =quote.GetValueFromIndex(7);
				// Indexes 122, 123 and 124 feed SimPrice, SimVolume and SimChange; only SimPrice
				// also gets a display string.
				TuningQuote.SimPrice = quote.GetValueFromIndex(122);
				TuningQuote.SimPriceString = TCoreConvertToDisplay(quote.Symbol, TuningQuote.SimPrice);
				TuningQuote.SimVolume = quote.GetValueFromIndex(123);
				TuningQuote.SimChange = quote.GetValueFromIndex(124);
				// The ask ladder reads ten consecutive indexes, Level2Ask from 290 up to
				// Level2Ask9 from 299, so depth n is index 290 + n.
				TuningQuote.Level2Ask = quote.GetValueFromIndex(290);
				TuningQuote.Level2Ask1 = quote.GetValueFromIndex(291);
				TuningQuote.Level2Ask2 = quote.GetValueFromIndex(292);
				TuningQuote.Level2Ask3 = quote.GetValueFromIndex(293);
				TuningQuote.Level2Ask4 = quote.GetValueFromIndex(294);
				TuningQuote.Level2Ask5 = quote.GetValueFromIndex(295);
				TuningQuote.Level2Ask6 = quote.GetValueFromIndex(296);
				TuningQuote.Level2Ask7 = quote.GetValueFromIndex(297);
				TuningQuote.Level2Ask8 = quote.GetValueFromIndex(298);
				TuningQuote.Level2Ask9 = quote.GetValueFromIndex(299);
				// The bid ladder mirrors the ask ladder starting at 280: Level2Bid from 280
				// through Level2Bid9 from 289.
				TuningQuote.Level2Bid = quote.GetValueFromIndex(280);
				TuningQuote.Level2Bid1 = quote.GetValueFromIndex(281);
				TuningQuote.Level2Bid2 = quote.GetValueFromIndex(282);
				TuningQuote.Level2Bid3 = quote.GetValueFromIndex(283);
				TuningQuote.Level2Bid4 = quote.GetValueFromIndex(284);
				TuningQuote.Level2Bid5 = quote.GetValueFromIndex(285);
				TuningQuote.Level2Bid6 = quote.GetValueFromIndex(286);
				TuningQuote.Level2Bid7 = quote.GetValueFromIndex(287);
				TuningQuote.Level2Bid8 = quote.GetValueFromIndex(288);
				TuningQuote.Level2Bid9 = quote.GetValueFromIndex(289);

				// Index 121 gives a status code; the branches below turn it into text.
				TuningQuote.TradeStatus = quote.GetValueFromIndex(121);
				// The sentinel gives "-"; zero and every negative code share one resource entry;
				// positive codes look up their own resource key.
				if (TuningQuote.TradeStatus == Int64.MinValue)
				{
					TuningQuote.TradeStatusString = "-";
				}
				else if (TuningQuote.TradeStatus <= 0)
				{
					// All codes of zero or below use the key "TradeStatus.0", passing the literal
					// Chinese text as the second argument.
					TuningQuote.TradeStatusString = I4Framework.Func.GetResource("TradeStatus.0", "连续交易").ToString();
				}
				else
				{
					// A positive code n builds the key "TradeStatus.n", e.g. 3 gives
					// "TradeStatus.3", and passes the code's own text as the second argument.
					TuningQuote.TradeStatusString = I4Framework.Func.GetResource("TradeStatus." + TuningQuote.TradeStatus, TuningQuote.TradeStatus.ToString()).ToString();

				};
				#endregion 

			}
			catch (Exception ex)
			{
				// Errors go to System.Diagnostics.Trace here, not to _logManager as in the date
				// block, and are not rethrown.
				System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}

			// Returned in every case, complete or partly filled.
			return TuningQuote;
		}
		#endregion 获取股票的最新行情

		#region 获取期货的最新行情
		/// <summary>
		/// Futures version of GetStockQuote. It runs the same steps and also copies the
		/// futures-only contract fields and formats four of them for display. It tags the result
		/// SymbolType.Futures.
		/// </summary>
		protected QuoteData GetFuturesQuote(QuoteDataFuture quote, int symbolType)
		{
			// Created outside the try block so a partly filled object can still be returned after
			// an exception.
			QuoteData TuningQuote = new QuoteData(quote.Symbol, SymbolType.Futures);
			try
			{
				// Same field copy as in the stock method; sentinels pass through untouched.
				TuningQuote.Ask = quote.Ask;
				TuningQuote.Ask1 = quote.Ask1;
				TuningQuote.Ask2 = quote.Ask2;
				TuningQuote.Ask3 = quote.Ask3;
				TuningQuote.Ask4 = quote.Ask4;
				TuningQuote.Ask5 = quote.Ask5;
				TuningQuote.Ask6 = quote.Ask6;
				TuningQuote.Ask7 = quote.Ask7;
				TuningQuote.Ask8 = quote.Ask8;
				TuningQuote.Ask9 = quote.Ask9;
				TuningQuote.AskSize = quote.AskSize;
				TuningQuote.AskVolume = quote.AskVolume;
				TuningQuote.AskVolume1 = quote.AskVolume1;
				TuningQuote.AskVolume2 = quote.AskVolume2;
				TuningQuote.AskVolume3 = quote.AskVolume3;
				TuningQuote.AskVolume4 = quote.AskVolume4;
				TuningQuote.AskVolume5 = quote.AskVolume5;
				TuningQuote.AskVolume6 = quote.AskVolume6;
				TuningQuote.AskVolume7 = quote.AskVolume7;
				TuningQuote.AskVolume8 = quote.AskVolume8;
				TuningQuote.AskVolume9 = quote.AskVolume9;
				TuningQuote.Bid = quote.Bid;
				TuningQuote.Bid1 = quote.Bid1;
				TuningQuote.Bid2 = quote.Bid2;
				TuningQuote.Bid3 = quote.Bid3;
				TuningQuote.Bid4 = quote.Bid4;
				TuningQuote.Bid5 = quote.Bid5;
				TuningQuote.Bid6 = quote.Bid6;
				TuningQuote.Bid7 = quote.Bid7;
				TuningQuote.Bid8 = quote.Bid8;
				TuningQuote.Bid9 = quote.Bid9;
				TuningQuote.BidSize = quote.BidSize;
				TuningQuote.BidVolume = quote.BidVolume;
				TuningQuote.BidVolume1 = quote.BidVolume1;
				TuningQuote.BidVolume2 = quote.BidVolume2;
				TuningQuote.BidVolume3 = quote.BidVolume3;
				TuningQuote.BidVolume4 = quote.BidVolume4;
				TuningQuote.BidVolume5 = quote.BidVolume5;
				TuningQuote.BidVolume6 = quote.BidVolume6;
				TuningQuote.BidVolume7 = quote.BidVolume7;
				TuningQuote.BidVolume8 = quote.BidVolume8;
				TuningQuote.BidVolume9 = quote.BidVolume9;
				TuningQuote.Change = quote.Change;
				TuningQuote.CloseTime = quote.CloseTime;
				TuningQuote.ClosingPrice = quote.ClosingPrice;
				TuningQuote.Exchange = quote.Exchange;
				TuningQuote.ExchangeName = quote.ExchangeName;
				TuningQuote.FilledTime = quote.FilledTime;
				TuningQuote.FlagOfBuySell = quote.FlagOfBuySell;
				TuningQuote.HighPrice = quote.HighPrice;
				TuningQuote.LowerLimitPrice = quote.LowerLimitPrice;
				TuningQuote.LowPrice = quote.LowPrice;
				TuningQuote.OpeningPrice = quote.OpeningPrice;
				TuningQuote.OpenTime = quote.OpenTime;
				TuningQuote.PreciseTime = quote.PreciseTime;
				TuningQuote.ReferencePrice = quote.ReferencePrice;
				TuningQuote.Security = quote.Security;
				TuningQuote.SecurityName = quote.SecurityName;
				TuningQuote.SecurityType = quote.SecurityType;
				TuningQuote.Symbol = quote.Symbol;
				TuningQuote.TotalAskCount = quote.TotalAskCount;
				TuningQuote.TotalAskVolume = quote.TotalAskVolume;
				TuningQuote.TotalBidCount = quote.TotalBidCount;
				TuningQuote.TotalBidVolume = quote.TotalBidVolume;
				TuningQuote.TradeDate = quote.TradeDate;
				TuningQuote.TradeQuantity = quote.TradeQuantity;
				TuningQuote.TradeVolume = quote.TradeVolume;
				TuningQuote.TradingPrice = quote.TradingPrice;
				TuningQuote.UpperLimitPrice = quote.UpperLimitPrice;
				TuningQuote.YClosedPrice = quote.YClosedPrice;
				TuningQuote.YTradeVolume = quote.YTradeVolume;

				// Same sentinel handling as for stocks: Int64.MinValue volumes become empty
				// strings.
				TuningQuote.TradeVolumeString = quote.TradeVolume == Int64.MinValue ? "" : quote.TradeVolume.ToString();
				TuningQuote.YTradeVolumeString = quote.YTradeVolume == Int64.MinValue ? "" : quote.YTradeVolume.ToString();


				// From here on the futures-only fields are copied, for contract dates, best and
				// derived quotes, open interest, settlement and tick size.
				TuningQuote.BeginDate = quote.BeginDate;


				TuningQuote.BestAsk = quote.BestAsk;
				TuningQuote.BestAskVolume = quote.BestAskVolume;
				TuningQuote.BestBid = quote.BestBid;
				TuningQuote.BestBidVolume = quote.BestBidVolume;
				TuningQuote.BuyCount = quote.BuyCount;
				TuningQuote.Deposit = quote.Deposit;
				TuningQuote.EndDate = quote.EndDate;
				TuningQuote.ExpiryDate = quote.ExpiryDate;
				TuningQuote.FirstDerivedAsk = quote.FirstDerivedAsk;
				TuningQuote.FirstDerivedAskVolume = quote.FirstDerivedAskVolume;
				TuningQuote.FirstDerivedBid = quote.FirstDerivedBid;
				TuningQuote.FirstDerivedBidVolume = quote.FirstDerivedBidVolume;
				TuningQuote.Month = quote.Month;
				TuningQuote.OpenInterest = quote.OpenInterest;
				TuningQuote.SellCount = quote.SellCount;
				TuningQuote.SettlementPrice = quote.SettlementPrice;
				TuningQuote.TickSize = quote.TickSize;
				TuningQuote.YOpenInterest = quote.YOpenInterest;
				TuningQuote.YTradeDate = quote.YTradeDate;

				// Display strings use the symbol's format. As in the stock method, ChangeString
				// set here is replaced by the arrow form below unless an exception interrupts
				// first.
				TuningQuote.AskString = TCoreConvertToDisplay(quote.Symbol, quote.Ask);
				TuningQuote.Ask1String = TCoreConvertToDisplay(quote.Symbol, quote.Ask1);
				TuningQuote.Ask2String = TCoreConvertToDisplay(quote.Symbol, quote.Ask2);
				TuningQuote.Ask3String = TCoreConvertToDisplay(quote.Symbol, quote.Ask3);
				TuningQuote.Ask4String = TCoreConvertToDisplay(quote.Symbol, quote.Ask4);
				TuningQuote.Ask5String = TCoreConvertToDisplay(quote.Symbol, quote.Ask5);
				TuningQuote.Ask6String = TCoreConvertToDisplay(quote.Symbol, quote.Ask6);
				TuningQuote.Ask7String = TCoreConvertToDisplay(quote.Symbol, quote.Ask7);
				TuningQuote.Ask8String = TCoreConvertToDisplay(quote.Symbol, quote.Ask8);
				TuningQuote.Ask9String = TCoreConvertToDisplay(quote.Symbol, quote.Ask9);
				TuningQuote.BidString = TCoreConvertToDisplay(quote.Symbol, quote.Bid);
				TuningQuote.Bid1String = TCoreConvertToDisplay(quote.Symbol, quote.Bid1);
				TuningQuote.Bid2String = TCoreConvertToDisplay(quote.Symbol, quote.Bid2);
				TuningQuote.Bid3String = TCoreConvertToDisplay(quote.Symbol, quote.Bid3);
				TuningQuote.Bid4String = TCoreConvertToDisplay(quote.Symbol, quote.Bid4);
				TuningQuote.Bid5String = TCoreConvertToDisplay(quote.Symbol, quote.Bid5);
				TuningQuote.Bid6String = TCoreConvertToDisplay(quote.Symbol, quote.Bid6);
				TuningQuote.Bid7String = TCoreConvertToDisplay(quote.Symbol, quote.Bid7);
				TuningQuote.Bid8String = TCoreConvertToDisplay(quote.Symbol, quote.Bid8);
				TuningQuote.Bid9String = TCoreConvertToDisplay(quote.Symbol, quote.Bid9);

				TuningQuote.ChangeString = TCoreConvertToDisplay(quote.Symbol, quote.Change);
				TuningQuote.ClosingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.ClosingPrice);
				TuningQuote.HighPriceString = TCoreConvertToDisplay(quote.Symbol, quote.HighPrice);
				TuningQuote.LowerLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
				TuningQuote.LowPriceString = TCoreConvertToDisplay(quote.Symbol, quote.LowPrice);
				TuningQuote.OpeningPriceString = TCoreConvertToDisplay(quote.Symbol, quote.OpeningPrice);
				TuningQuote.ReferencePriceString = TCoreConvertToDisplay(quote.Symbol, quote.ReferencePrice);
				TuningQuote.TradingPriceString = TCoreConvertToDisplay(quote.Symbol, quote.TradingPrice);
				TuningQuote.UpperLimitPriceString = TCoreConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
				TuningQuote.YClosedPriceString = TCoreConvertToDisplay(quote.Symbol, quote.YClosedPrice);

				// Only these four futures-only values are prices that need symbol-specific display
				// text; the remaining futures fields are left numeric.
				TuningQuote.BestAskString = TCoreConvertToDisplay(quote.Symbol, quote.BestAsk);
				TuningQuote.BestBidString = TCoreConvertToDisplay(quote.Symbol, quote.BestBid);
				TuningQuote.TickSizeString = TCoreConvertToDisplay(quote.Symbol, quote.TickSize);
				TuningQuote.SettlementPriceString = TCoreConvertToDisplay(quote.Symbol, quote.SettlementPrice);

				
				// Same index lookups as in the stock method: index 1001 for MidPrice, and index 7
				// for both Amount and Volume.
				TuningQuote.MidPrice = quote.GetValueFromIndex(1001);
				TuningQuote.MidPriceString = TCoreConvertToDisplay(quote.Symbol, TuningQuote.MidPrice);
				TuningQuote.Amount = quote.GetValueFromIndex(7); // 成交金额
				// Arrow-prefixed change text, empty for a sentinel or zero change. It follows the
				// same rules as in GetStockQuote, including removing a leading "0 " after the
				// arrow.
				string change = "";
				if (quote.Change != Int64.MinValue)
				{
					if (quote.Change < 0)
					{
						change = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, Math.Abs(quote.Change))).Replace("▼0 ", "▼");
					}
					else if (quote.Change > 0)
					{
						change = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Change)).Replace("▲0 ", "▲");
					}
					else
					{
						change = "";
					}
				}

				// Same percentage rule as for stocks: "0.00%" if either input is the sentinel, "-"
				// for a zero reference price, otherwise Change / ReferencePrice * 100 to two
				// decimals.
				string changePercent = "0.00%";
				if (quote.Change != Int64.MinValue
					&& quote.ReferencePrice != Int64.MinValue)
				{
					if (quote.ReferencePrice == 0)
					{
						changePercent = "-";
					}
					else
					{
						changePercent = string.Format("{0:0.00}%", (quote.Change / (double)quote.ReferencePrice) * 100d);
					}
				}

				TuningQuote.ChangeString = change;
				TuningQuote.ChangePercentString = changePercent;

				// Same date and time rebuild as for stocks: yyyyMMdd and hhmmss integers, treated
				// as UTC and shown in local time with the current culture.
				string tradeDate = quote.TradeDate.ToString();
				string filledTime = quote.FilledTime.ToString();
				try
				{
					if (tradeDate.Length >= 8)
					{
						tradeDate = tradeDate.Substring(0, 4) + "/" + tradeDate.Substring(4, 2) + "/" + tradeDate.Substring(6, 2);
					}

					filledTime = string.Format("{0:00}:{1:00}:{2:00}", quote.FilledTime / 10000 % 100, quote.FilledTime / 100 % 100, quote.FilledTime % 100);

					// Parsing can throw on malformed input; the catch below blanks only the time
					// and logs through _logManager.
					DateTime dt = DateTime.SpecifyKind(DateTime.Parse(tradeDate + " " + filledTime), DateTimeKind.Utc).ToLocalTime();
					tradeDate = dt.ToShortDateString();
					filledTime = dt.TimeOfDay.ToString();
				}
				catch (Exception e)
				{
					// tradeDate is not reset here, so it may still be the slash form or the raw
					// number text.
					filledTime = "";
					_logManager.Error(e.Message + Environment.NewLine + e.StackTrace);
				}

				TuningQuote.TradeDateString = tradeDate;
				TuningQuote.FilledTimeString = filledTime;

				#region 从Level1 Quote兼容SimQuote字段
				// Same index as Amount above, so Volume and Amount are equal.
				TuningQuote.Volume = quote.GetValueFromIndex(7);// 成交量
				TuningQuote.SimPrice = quote.GetValueFromIndex(122);
				TuningQuote.SimPriceString = TCoreConvertToDisplay(quote.Symbol, TuningQuote.SimPrice);
				TuningQuote.SimVolume =quote.GetValueFromIndex(123);
				TuningQuote.SimChange = quote.GetValueFromIndex(124);
				// Ask depth from indexes 290 to 299 and bid depth from 280 to 289, the same as in
				// the stock method.
				TuningQuote.Level2Ask = quote.GetValueFromIndex(290);
				TuningQuote.Level2Ask1 = quote.GetValueFromIndex(291);
				TuningQuote.Level2Ask2 = quote.GetValueFromIndex(292);
				TuningQuote.Level2Ask3 = quote.GetValueFromIndex(293);
				TuningQuote.Level2Ask4 = quote.GetValueFromIndex(294);
				TuningQuote.Level2Ask5 = quote.GetValueFromIndex(295);
				TuningQuote.Level2Ask6 = quote.GetValueFromIndex(296);
				TuningQuote.Level2Ask7 = quote.GetValueFromIndex(297);
				TuningQuote.Level2Ask8 = quote.GetValueFromIndex(298);
				TuningQuote.Level2Ask9 = quote.GetValueFromIndex(299);
				TuningQuote.Level2Bid = quote.GetValueFromIndex(280);
				TuningQuote.Level2Bid1 = quote.GetValueFromIndex(281);
				TuningQuote.Level2Bid2 = quote.GetValueFromIndex(282);
				TuningQuote.Level2Bid3 = quote.GetValueFromIndex(283);
				TuningQuote.Level2Bid4 = quote.GetValueFromIndex(284);
				TuningQuote.Level2Bid5 = quote.GetValueFromIndex(285);
				TuningQuote.Level2Bid6 = quote.GetValueFromIndex(286);
				TuningQuote.Level2Bid7 = quote.GetValueFromIndex(287);
				TuningQuote.Level2Bid8 = quote.GetValueFromIndex(288);
				TuningQuote.Level2Bid9 = quote.GetValueFromIndex(289);

				// Status text uses the same three-way mapping as the stock method: "-" for the
				// sentinel, the "TradeStatus.0" key for codes of zero or below, and
				// "TradeStatus.n" otherwise.
				TuningQuote.TradeStatus = quote.GetValueFromIndex(121);
				if (TuningQuote.TradeStatus == Int64.MinValue)
				{
					TuningQuote.TradeStatusString = "-";
				}
				else if (TuningQuote.TradeStatus <= 0)
				{
					TuningQuote.TradeStatusString = I4Framework.Func.GetResource("TradeStatus.0", "连续交易").ToString();
				}
				else
				{
					TuningQuote.TradeStatusString = I4Framework.Func.GetResource("TradeStatus." + TuningQuote.TradeStatus, TuningQuote.TradeStatus.ToString()).ToString();

				};
				#endregion 

			}
			catch (Exception ex)
			{
				// Traced and swallowed; the caller cannot tell a failed conversion from a
				// successful one except by fields left at their defaults.
				System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}

			// Always returns the object created at the start, however far the filling got.
			return TuningQuote;
		}
		#endregion 获取期货的最新行情
	}
}
