using I4Framework;
using Newtonsoft.Json;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using static I4Framework.Define;

namespace VolatilityTrend
{
    /// <summary>
    /// The quote and one-minute bar callbacks of MainControl and the helpers its volatility and
    /// logging code calls.
    /// </summary>
    public partial class MainControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A quote of a watched symbol: its row in the quote grid is updated, its reference and
        /// previous close kept for the change lines, and a quote of the underlying, the second
        /// underlying or the spread adds to the current bar. Until a series' history is drawn
        /// (its b... flag) the points wait in the list its history merge replays.
        /// </summary>
        private void QuoteAPI_OnQuoteData(string symbol, QuoteData quote)
        {
            if (m_bIsDebug)
                WriteLog("QuoteAPI_OnQuoteData", quote);
            try
            {
                foreach (TargetData data in simpleQuoteGrid.Collection_TargerData)
                {
                    if (data.strSymbol != quote.Symbol)
                        continue;
                    // Limits and reference first: the price colours are worked out from them.
                    data.decReferencePrice = ToDecimal(quote.ReferencePrice);
                    data.decUpperLimitPrice = ToDecimal(quote.UpperLimitPrice);
                    data.decLowerLimitPrice = ToDecimal(quote.LowerLimitPrice);
                    data.decTradingPrice = ToDecimal(quote.TradingPrice);
                    data.decBid = ToDecimal(quote.Bid);
                    data.decAsk = ToDecimal(quote.Ask);
                    data.decBidVolume = quote.BidVolume;
                    data.decAskVolume = quote.AskVolume;
                    data.decHighestPrice = ToDecimal(quote.HighPrice);
                    data.decLowestPrice = ToDecimal(quote.LowPrice);
                    data.decTradeVolume = ToDecimal(quote.Volume);
                    data.strChange = quote.ChangeString ?? "";
                    data.strChangePercent = quote.ChangePercentString ?? "-";
                    data.strFilledTime = quote.FilledTimeString ?? "-";
                }

                dic_Symbol2ReferencePrice[quote.Symbol] = quote.ReferencePrice;
                dic_Symbol2YClosedPrice[quote.Symbol] = quote.YClosedPrice;

                if (quote.Symbol != m_strCustomSymbol && quote.Symbol != m_strUnderlying && quote.Symbol != m_strUnderlying2)
                    return;
                DateTime dateTime;
                if (!GetLocalTime(quote.TradeDate, quote.FilledTime, out dateTime))
                    return;
                // Aligned to whole minutes as the Greeks quotes are: 12:58:03 belongs to 12:59.
                dateTime = dateTime.AddMinutes(1);

                if (quote.Symbol == m_strCustomSymbol)
                {
                    double dbPrice = quote.TradingPrice == long.MinValue ? double.NaN : quote.TradingPrice / 10000000000.0;
                    if (CustomSymbol.bSpreadQuote)
                    {
                        DoDraw("CustomSymbol", dateTime, 0, dbPrice, 0.0);
                        CustomSymbol.dbSpreadQuoteTradingPrice = dbPrice;
                        CustomSymbol.DateTime = dateTime;
                    }
                    else
                    {
                        list_CustomSymbol.Add(new DataType { DatetimeValue = dateTime, LongValue = quote.TradingPrice });
                    }
                    return;
                }
                if (quote.Symbol == m_strUnderlying)
                    AddUnderlyingQuote(quote, dateTime, underLying, list_Underlying, list_UnderLyingVolumn, list_UnderLyingChange, "UnderlyingVolumn", "UnderlyingChange");
                else
                    AddUnderlyingQuote(quote, dateTime, underLying2, list_Underlying2, list_UnderLying2Volumn, list_UnderLying2Change, "Underlying2Volumn", "Underlying2Change");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// One trade of an underlying: its quantity adds to the bar of its minute, its price makes
        /// the bar's change from the reference price (else the previous close) in percent, and the
        /// bar is coloured up, down or flat against the close of the bar before.
        /// </summary>
        private void AddUnderlyingQuote(QuoteData quote, DateTime dateTime, UnderLyingDataType last, List<UnderLyingDataType> bars,
            List<DataType> volumes, List<DataType> changes, string strVolumeKey, string strChangeKey)
        {
            if (quote.TradingPrice == long.MinValue)
                return;
            long lBase = quote.ReferencePrice != long.MinValue ? quote.ReferencePrice : quote.YClosedPrice;
            double dbChange = 0;
            if (lBase != 0 && lBase != long.MinValue)
                double.TryParse(String.Format("{0:0.00}", (double)(quote.TradingPrice - lBase) / lBase * 100), out dbChange);
            long lQty = quote.TradeQuantity;

            if (!last.bUnderLying)
            {
                volumes.Add(new DataType { DatetimeValue = dateTime, LongValue = lQty, LongValue1 = quote.TradingPrice });
                changes.Add(new DataType { DatetimeValue = dateTime, DoubleValue = dbChange });
                return;
            }

            bool bIsSameBar = IsSameTime(dateTime, last.UnderLyingdateTime);
            if (bIsSameBar && bars.Count > 0)
            {
                last.lUnderLyingVolumn += lQty;
                bars[bars.Count - 1].lUnderLyingTradingPrice = quote.TradingPrice;
            }
            else
            {
                IsReplenishTime(dateTime, last.UnderLyingdateTime, strChangeKey, 0, last.dbUnderLyingChange);
                last.lUnderLyingVolumn = lQty;
                bars.Add(new UnderLyingDataType { UnderLyingdateTime = dateTime, lUnderLyingTradingPrice = quote.TradingPrice });
            }
            long lPrevClose = bars.Count > 1 ? bars[bars.Count - 2].lUnderLyingTradingPrice : last.lUnderLyingTradingPrice;
            double dbUpDown = quote.TradingPrice > lPrevClose ? 1 : (quote.TradingPrice < lPrevClose ? -1 : 0);

            DoDraw(strVolumeKey, dateTime, last.lUnderLyingVolumn, 0, dbUpDown);
            DoDraw(strChangeKey, dateTime, 0, dbChange, 0);
            last.UnderLyingdateTime = dateTime;
            last.dbUnderLyingChange = dbChange;
            last.lUnderLyingTradingPrice = quote.TradingPrice;
        }

        /// <summary>
        /// A feed price, with its no-value mark (long.MinValue) turned into the grid's
        /// (decimal.MinValue).
        /// </summary>
        private static decimal ToDecimal(long lValue)
        {
            return lValue == long.MinValue ? decimal.MinValue : lValue;
        }

        /// <summary>
        /// One-minute bars of a subscribed symbol: read from the quote service and handed to the
        /// history of the spread, the underlying or the second underlying, whose loading bar then
        /// goes. The underlying stays subscribed, so its later calls carry the growing day.
        /// </summary>
        private void QuoteAPI_OnMinKData(string symbol, int starttime, int endtime, int itemCount)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, $"[QuoteAPI_OnMinKData] symbol={symbol} starttime={starttime} endtime={endtime} itemCount={itemCount}");
            // Replies for symbols no longer subscribed are dropped; -1 comes before any data.
            if (!list_SubSymbol1MK.Contains(symbol) || itemCount == -1)
                return;

            List<MinKData> minkdatas = new List<MinKData>();
            for (int i = 0; i < itemCount; i++)
            {
                MinKData minkData = _quoteServices.GetMinKData(symbol, starttime, endtime, i);
                if (minkData != null)
                    minkdatas.Add(minkData);
                else
                    WriteLog($"QuoteAPI_OnMinKData GetMinKData() is null. symbol:{symbol}, {i}", false);
            }
            // The history methods read the symbol from the first bar.
            if (minkdatas.Count == 0)
                return;

            if (symbol == m_strCustomSymbol)
            {
                UpdateHistoryDatamCustomSymbol(minkdatas);
                chartGrid.SetProgressBarVisible("ThirdPaneViewModel", false);
                m_bIsQryMinKDataCustomSymbol = false;
                return;
            }
            if (symbol == m_strUnderlying)
                UpdateHistoryDataUnderlying(minkdatas);
            else if (symbol == m_strUnderlying2)
                UpdateHistoryDataUnderlying2(minkdatas);
            chartGrid.SetProgressBarVisible("FirstPaneViewModel", false);
            m_bIsQryMinKDataUnderlying = false;
        }

        /// <summary>
        /// Back-fills a volatility history that starts after the chart's first session open: each
        /// minute from that open up to the first record gets a copy of the first record, so the
        /// line starts at the left edge as a full history does. Minutes outside the sessions are
        /// left out; the copies carry the feed's UTC date and time.
        /// </summary>
        private void ReplenishData(VolData first, List<VolData> vols, DateTime firstLocalTime)
        {
            if (m_arrListOpenTime.Count == 0)
                return;
            for (DateTime dateTime = m_arrListOpenTime[0].AddMinutes(1); dateTime < firstLocalTime; dateTime = dateTime.AddMinutes(1))
            {
                if (!IsDraw(dateTime))
                    continue;
                DateTime utc = dateTime.ToUniversalTime();
                vols.Add(new VolData(first.Symbol, first.Close, utc.Year * 10000 + utc.Month * 100 + utc.Day, first.ItemIndex,
                    utc.Hour * 10000 + utc.Minute * 100 + utc.Second, first.CallD, first.PutD, first.IV));
            }
        }

        /// <summary>
        /// A message with the data it is about, written as JSON.
        /// </summary>
        private void WriteLog(string strMeg, object objData)
        {
            WriteLog(strMeg + " " + JsonConvert.SerializeObject(objData), false);
        }
    }
}
