/*
 * Turns minute-bar history and buffered snapshots for the second underlying and for a custom
 * symbol into points on three chart panes. Both history methods convert each bar's numeric date
 * and time from UTC to local time, derive the value to plot and pass it to DoDraw. DoDraw drops
 * times that IsDraw rejects, snaps the time to a whole minute (or to the next interval boundary
 * when m_type is 4), and routes the point to a pane and series chosen by iSelectType and the draw
 * type. When every bar matches the expected symbol, each history method then replays its list_
 * buffers and sets bUnderLying or bSpreadQuote to true. InitLineLast has to run first, because it
 * creates the state objects and lists that the other methods read and write.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace VolatilityTrend
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Draws second-underlying bars incrementally and then merges the buffered snapshot points.
        /// It processes bars from the previous call's count minus one onward, so a later call with
        /// a longer list redraws the last bar it drew and appends the new ones. Between iterations,
        /// underLying2 carries the latest close, which sets the colour of each next volume bar.
        /// </summary>
        private void UpdateHistoryDataUnderlying2(List<MinKData> minkdatas)
        {
            try 
            { 
                int count = minkdatas.Count;
                if (count >= 0) 
                { 
                    try 
                    { 
                        int lastCount = 0;
                        // The key for the stored count comes from the first bar, falling back to
                        // m_strUnderlying2 on an empty list. With an empty list the loop does not
                        // run and the stored count becomes 0.
                        string symbol = minkdatas.FirstOrDefault()?.Symbol ?? m_strUnderlying2;
                        if (dic_LastUnderlyingHistoryCount.ContainsKey(symbol))
                        {
                            lastCount = dic_LastUnderlyingHistoryCount[symbol];
                        }
                        // Stepping back one bar re-processes the final bar of the previous call.
                        // For example, after 30 bars and now 32, indices 29 to 31 are drawn. A
                        // stored 0 starts at index 0.
                        if (lastCount != 0)
                        {
                            lastCount--;
                        }
                        for (int i = lastCount; i < count; i++)
                        {
                            var minkData = minkdatas[i];
                            // A bar of another symbol ends the whole method at once, skipping the
                            // stored count, the snapshot replay and bUnderLying.
                            if (m_strUnderlying2 != minkData.Symbol)
                            {
                                return;
                            }
                            // Date holds yyyyMMdd digits, which are rebuilt here as yyyy/MM/dd for
                            // parsing. A shorter string is passed through unchanged.
                            string ticks = minkData.Date.ToString();
                            string timeStr = "";
                            if (ticks.Length >= 8)
                            {
                                ticks = ticks.Substring(0, 4) + "/" + ticks.Substring(4, 2) + "/" + ticks.Substring(6, 2);
                            }
                            // Time is an hhmmss integer split by division and modulo: 93015
                            // becomes 09:30:15 and 1500 becomes 00:15:00.
                            timeStr = string.Format("{0:00}:{1:00}:{2:00}", (minkData.Time / 10000) % 100, (minkData.Time / 100) % 100, (minkData.Time) % 100);
                            // The parsed wall time is marked as UTC and converted to local time,
                            // so bar times are read as UTC.
                            var datetimeLocalTime = DateTime.SpecifyKind(DateTime.Parse(ticks + " " + timeStr), DateTimeKind.Utc);
                            var dateTime = datetimeLocalTime.ToLocalTime();
                            // This "0.00" remains only when none of the three base-price sources
                            // applies, which plots a change of 0.
                            string strpercent2 = "0.00";
                            long differenceOfClose = minkData.Close;
                            bool isFoundConverPrice = false;
                            // 算振幅
                            if (dic_Symbol2ClosePriceList.ContainsKey(minkData.Symbol))
                            {
                                // Looks for the consecutive pair of close-price entries that
                                // strictly brackets the bar time and uses the earlier entry's
                                // price as the base. With entries at 10:00 and 11:00, a 10:30 bar
                                // uses the 10:00 price. A time equal to an entry, or outside all
                                // entries, falls through to the fallbacks below.
                                for (int j = 1; j < dic_Symbol2ClosePriceList[minkData.Symbol].Count; j++)
                                {
                                    if (dateTime > dic_Symbol2ClosePriceList[minkData.Symbol][j - 1].UnderLyingdateTime && dateTime < dic_Symbol2ClosePriceList[minkData.Symbol][j].UnderLyingdateTime)
                                    {
                                        long convertClosePrice = dic_Symbol2ClosePriceList[minkData.Symbol][j - 1].lUnderLyingTradingPrice;
                                        differenceOfClose -= convertClosePrice;
                                        // Percent change is (close - base) / base * 100: a close
                                        // of 10500 on a base of 10000 gives "5.00". A zero base
                                        // yields infinity or NaN in double arithmetic without
                                        // throwing, and the check below replaces the text with
                                        // "-".
                                        strpercent2 = String.Format("{0:0.00}", (double)differenceOfClose / (double)convertClosePrice * 100);
                                        if (convertClosePrice == 0 || convertClosePrice == long.MinValue)
                                        {
                                            strpercent2 = "-";
                                        }
                                        isFoundConverPrice = true;
                                        break;
                                    }
                                }
                            }
                            // The fallback order is the reference price first, then yesterday's
                            // close, each skipped when absent or long.MinValue.
                            if (!isFoundConverPrice)
                            {
                                if (dic_Symbol2ReferencePrice.ContainsKey(minkData.Symbol) && dic_Symbol2ReferencePrice[minkData.Symbol] != long.MinValue)
                                {
                                    long reference = dic_Symbol2ReferencePrice[minkData.Symbol];
                                    differenceOfClose -= reference;
                                    strpercent2 = String.Format("{0:0.00}", (double)differenceOfClose / (double)reference * 100);
                                    if (reference == 0 || reference == long.MinValue)
                                    {
                                        strpercent2 = "-";
                                    }
                                }
                                else if (dic_Symbol2YClosedPrice.ContainsKey(minkData.Symbol) && dic_Symbol2YClosedPrice[minkData.Symbol] != long.MinValue)
                                {
                                    long yClosed = dic_Symbol2YClosedPrice[minkData.Symbol];
                                    differenceOfClose -= dic_Symbol2YClosedPrice[minkData.Symbol];
                                    strpercent2 = String.Format("{0:0.00}", (double)differenceOfClose / (double)yClosed * 100);
                                    if (yClosed == 0 || yClosed == long.MinValue)
                                    {
                                        strpercent2 = "-";
                                    }
                                }
                            }
                            double percent = 0.0;
                            // "-" fails to parse and leaves percent at 0, so an unusable base
                            // plots as zero change.
                            double.TryParse(strpercent2.Replace("%", ""), out percent);
                            double dbTradingPriceVolumeType = 0.0;
                            // 紅綠柱狀圖使用的顏色
                            if (minkData.Close > underLying2.lUnderLyingTradingPrice)
                            {
                                dbTradingPriceVolumeType = 1.0;
                            }
                            else if (minkData.Close < underLying2.lUnderLyingTradingPrice)
                            {
                                dbTradingPriceVolumeType = -1.0;
                            }
                            else
                            {
                                dbTradingPriceVolumeType = 0.0;
                            }
                            DoDraw("Underlying2Volumn", dateTime, minkData.Volume, 0.0, dbTradingPriceVolumeType);
                            DoDraw("Underlying2Change", dateTime, 0, percent, 0.0);
                            // Records this bar as the latest state; its close feeds the next bar's
                            // colour and the snapshot merge below.
                            underLying2.lUnderLyingVolumn = minkData.Volume;
                            underLying2.UnderLyingdateTime = dateTime;
                            underLying2.dbUnderLyingChange = percent;
                            underLying2.lUnderLyingTradingPrice = minkData.Close;
                        }
                        // Storing the full count makes the next call resume at count - 1.
                        dic_LastUnderlyingHistoryCount[symbol] = minkdatas.Count;
                        // Replays the buffered snapshots. Index i also reads
                        // list_UnderLying2Volumn, so both buffers are expected to hold the same
                        // number of entries in matching order.
                        for (int i = 0; i < list_UnderLying2Change.Count; i++)
                        {
                            // A snapshot in the same minute as the latest state merges into that
                            // bar; any other snapshot adds a new entry to list_Underlying2.
                            if (underLying2.UnderLyingdateTime != default(DateTime) && IsSameTime(underLying2.UnderLyingdateTime, list_UnderLying2Volumn[i].DatetimeValue))
                            {
                                // 一樣的時間，將量相加上去，這代表同個時間領到了多筆即時快照，這時 改更新現有的
                                underLying2.lUnderLyingVolumn = underLying2.lUnderLyingVolumn + list_UnderLying2Volumn[i].LongValue;
                                int lastIndex = list_Underlying2.Count;
                                if (lastIndex == 0)
                                {
                                    lastIndex = 1;
                                }
                                var time = list_Underlying2[lastIndex - 1].UnderLyingdateTime;
                                // The snapshot price overwrites the close of the last kept entry,
                                // which is the bar for the same minute.
                                list_Underlying2[lastIndex - 1].lUnderLyingTradingPrice = list_UnderLying2Volumn[i].LongValue1; 
                            }
                            else
                            {
                                // For a new minute, the last entry's close is read before the new
                                // entry is added. underLying2 keeps that close as the comparison
                                // price for the colour below.
                                int lastIndex = list_Underlying2.Count;
                                if (lastIndex == 0)
                                {
                                    lastIndex = 1;
                                }
                                var time = list_Underlying2[lastIndex - 1].UnderLyingdateTime;
                                var close = list_Underlying2[lastIndex - 1].lUnderLyingTradingPrice; 
                                // The volume restarts from the snapshot's own volume instead of
                                // accumulating.
                                underLying2.lUnderLyingVolumn = list_UnderLying2Volumn[i].LongValue;
                                underLying2.UnderLyingdateTime = list_UnderLying2Volumn[i].DatetimeValue;
                                underLying2.lUnderLyingTradingPrice = close;
                                UnderLyingDataType addedUnderlying2 = new UnderLyingDataType();
                                addedUnderlying2.UnderLyingdateTime = list_UnderLying2Volumn[i].DatetimeValue;
                                addedUnderlying2.lUnderLyingTradingPrice = list_UnderLying2Volumn[i].LongValue1;
                                list_Underlying2.Add(addedUnderlying2);
                            }
                            double color = 0;
                            // Same up, down and flat colour rule as the history bars, comparing
                            // the snapshot price with the close of the bar before.
                            if (list_UnderLying2Volumn[i].LongValue1 > underLying2.lUnderLyingTradingPrice)
                            {
                                color = 1.0;
                            }
                            else if (list_UnderLying2Volumn[i].LongValue1 < underLying2.lUnderLyingTradingPrice)
                            {
                                color = -1.0;
                            }
                            else
                            {
                                color = 0.0;
                            }
                            // The change point uses the snapshot's time. The volume point uses
                            // underLying2's time, which in the same-minute branch is the existing
                            // minute with the summed volume.
                            DoDraw("Underlying2Change", list_UnderLying2Change[i].DatetimeValue, 0, list_UnderLying2Change[i].DoubleValue, 0.0);
                            DoDraw("Underlying2Volumn", underLying2.UnderLyingdateTime, underLying2.lUnderLyingVolumn, 0.0, color);
                            // After drawing, the snapshot time becomes the latest time, so the
                            // next snapshot's IsSameTime check compares against it.
                            underLying2.UnderLyingdateTime = list_UnderLying2Volumn[i].DatetimeValue;
                            underLying2.dbUnderLyingChange = list_UnderLying2Change[i].DoubleValue;
                        }
                        // Reached only when the history and the replay finish without an exception
                        // or an early return.
                        underLying2.bUnderLying = true;
                    } catch (Exception ex) { Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); } } } catch (Exception ex) { Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); } }

        /// <summary>
        /// Draws a NaN custom-symbol point for every minute of each session, from its open to its
        /// close inclusive, before any history is drawn. Open and close times are paired by index.
        /// The points appear only when iSelectType is 1, because DoDraw ignores CustomSymbol
        /// otherwise.
        /// </summary>
        private void PreSetEmptyHistoryData()
        {
            for (int i = 0; i < m_arrListOpenTime.Count; i++)
            {
                for (var dateTime = m_arrListOpenTime[i]; dateTime <= m_arrListCloseTime[i]; dateTime = dateTime.AddMinutes(1))
                {
                    DoDraw("CustomSymbol", dateTime, 0, double.NaN, 0.0);
                }
            }
        }

        /// <summary>
        /// Draws the whole custom-symbol history on every call, with no stored count, then
        /// unsubscribes its 1-minute bars and replays the buffered points in list_CustomSymbol.
        /// </summary>
        private void UpdateHistoryDatamCustomSymbol(List<MinKData> minkdatas)
        { 
            try
            { 
                int count = minkdatas.Count;
                // Runs before the count check, so even an empty list produces the NaN
                // placeholders.
                PreSetEmptyHistoryData();
                if (count >= 0)
                { 
                    try
                    { 
                        for (int i = 0; i < count; i++)
                        {
                            var minkData = minkdatas[i];
                            // A bar of another symbol returns at once, skipping the unsubscribe,
                            // the replay and bSpreadQuote.
                            if (m_strCustomSymbol != minkData.Symbol)
                            {
                                return;
                            }
                            // Each bar has its own handler, so a failing bar is logged together
                            // with the bar itself and the loop moves on to the next one.
                            try
                            {
                                string ticks = minkData.Date.ToString();
                                string timeStr = "";
                                if (ticks.Length >= 8)
                                {
                                    ticks = ticks.Substring(0, 4) + "/" + ticks.Substring(4, 2) + "/" + ticks.Substring(6, 2);
                                }
                                timeStr = string.Format("{0:00}:{1:00}:{2:00}", (minkData.Time / 10000) % 100, (minkData.Time / 100) % 100, (minkData.Time) % 100);
                                var datetimeLocalTime = DateTime.SpecifyKind(DateTime.Parse(ticks + " " + timeStr), DateTimeKind.Utc);
                                var dateTime = datetimeLocalTime.ToLocalTime();
                                // Close is scaled by 10^10: 12345000000000 becomes 1234.5.
                                var closed = minkData.Close / 10000000000.0;
                                // Only iSelectType 1 draws and tracks the price;
                                // CustomSymbol.DateTime below is updated for any type.
                                if (iSelectType == 1)
                                {
                                    if (m_bIsDebug)
                                    {
                                        WriteLog(string.Format("UpdateHistoryDatamCustomSymbol draw:{0}, {1}", dateTime, closed), false);
                                    }
                                    // long.MinValue marks a bar without a price, which is plotted
                                    // as NaN.
                                    if (minkData.Close == long.MinValue)
                                    {
                                        DoDraw("CustomSymbol", dateTime, 0, double.NaN, 0.0);
                                        CustomSymbol.dbSpreadQuoteTradingPrice = closed;
                                    }
                                    else
                                    {
                                        DoDraw("CustomSymbol", dateTime, 0, closed, 0.0);
                                        CustomSymbol.dbSpreadQuoteTradingPrice = closed;
                                    }
                                }
                                CustomSymbol.DateTime = dateTime;
                            }
                            catch (Exception ex)
                            {
                                WriteLog("QuoteAPI_OnMinKData Error!!", minkData);
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        // With the history loaded, the 1-minute subscription for this symbol is
                        // dropped and list_SubSymbol1MK is kept in step.
                        UnSubSymbol1MK(m_strCustomSymbol, 1);
                        if (list_SubSymbol1MK.Contains(m_strCustomSymbol))
                        {
                            list_SubSymbol1MK.Remove(m_strCustomSymbol);
                        }
                        // Replays the buffered points with the same scaling and long.MinValue
                        // rule. Here, unlike in the history loop, a missing value also sets the
                        // tracked price to NaN.
                        for (int i = 0; i < list_CustomSymbol.Count; i++)
                        {
                            if (list_CustomSymbol[i].LongValue != long.MinValue)
                            {
                                double closed = list_CustomSymbol[i].LongValue / 10000000000.0;
                                DoDraw("CustomSymbol", list_CustomSymbol[i].DatetimeValue, 0, closed, 0.0);
                                CustomSymbol.dbSpreadQuoteTradingPrice = closed;
                            }
                            else
                            {
                                DoDraw("CustomSymbol", list_CustomSymbol[i].DatetimeValue, 0, double.NaN, 0.0);
                                CustomSymbol.dbSpreadQuoteTradingPrice = double.NaN;
                            }
                            CustomSymbol.DateTime = list_CustomSymbol[i].DatetimeValue;
                        }
                        // Reached only after the history and the replay complete without an early
                        // return or exception.
                        CustomSymbol.bSpreadQuote = true;
                    }
                    catch (Exception ex) { Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); } }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); } }

        /// <summary>
        /// Routes one value to a chart series. lValue carries volumes, dbValue carries lines and
        /// dbValue2 carries the volume colour or a second value. Draw types that match no branch
        /// plot nothing.
        /// </summary>
        private void DoDraw(string strDrawType, DateTime dateTime ,long lValue = 0, double dbValue = 0, double dbValue2 = 0)
        {
            try
            {
                // A time that IsDraw rejects is dropped before any drawing or the
                // CheckScichartValue call.
                if (!IsDraw(dateTime))
                {
                    return;
                }
                DateTime dateTime1 = dateTime;
                // With m_type 4 the minute moves forward to the next multiple of m_interval: with
                // an interval of 5, 10:32 becomes 10:35 and 10:35 stays. An m_interval of 0 throws
                // DivideByZeroException here, which the handler below logs.
                int mod = dateTime1.Minute % m_interval;
                if (m_type == 4 && mod != 0)
                {
                    dateTime1 = dateTime1.AddMinutes((double)(m_interval - mod));
                }
                // Formatting and reparsing drop the seconds, so 10:35:42 becomes 10:35:00.
                dateTime1 = DateTime.Parse(dateTime1.ToString("yyyy/MM/dd HH:mm:00"));
                // Layout 1 puts CustomSymbol on the third pane, the underlying's volume, change
                // and MonthIV on the first pane, and Calld and Putd on the second pane.
                if (iSelectType == 1)
                {
                    if (strDrawType == "CustomSymbol")
                    {
                        chartGrid.DoDraw("ThirdPaneViewModel", "Line1", dateTime1, dbValue);
                    }
                    else if (strDrawType == "UnderlyingVolumn")
                    {
                        // Integer division by 100 for underlyings containing "TC.S.SSE" truncates
                        // the volume: 250 becomes 2.
                        if(m_strUnderlying.Contains("TC.S.SSE"))
                        {
                            lValue /= 100;
                        }
                        chartGrid.DoDraw("FirstPaneViewModel", "Volumn", dateTime1, lValue, dbValue2);
                    }
                    else if (strDrawType == "UnderlyingChange")
                    {
                        // The F2 round trip rounds to two decimals: 3.14159 becomes 3.14.
                        double.TryParse(dbValue.ToString("F2"), out dbValue);
                        chartGrid.DoDraw("FirstPaneViewModel", "Line4", dateTime1, dbValue);
                    }
                    else if (strDrawType == "Calld")
                    {
                        // Calld and Putd are scaled by 100 before rounding: 0.123456 becomes
                        // 12.35.
                        dbValue *= 100;
                        double.TryParse(dbValue.ToString("F2"), out dbValue);
                        chartGrid.DoDraw("SecondPaneViewModel", "Line1", dateTime1, dbValue, dbValue2);
                    }
                    else if (strDrawType == "Putd")
                    {
                        dbValue *= 100;
                        double.TryParse(dbValue.ToString("F2"), out dbValue);
                        chartGrid.DoDraw("SecondPaneViewModel", "Line4", dateTime1, dbValue, dbValue2);
                    }
                    else if (strDrawType == "MonthIV")
                    {
                        double.TryParse(dbValue.ToString("F2"), out dbValue);
                        chartGrid.DoDraw("FirstPaneViewModel", "Line1", dateTime1, dbValue);
                    }
                }
                else if (iSelectType == 2)
                {
                    // Layout 2 puts the second underlying on the third pane and the first
                    // underlying on the second pane. CrossIV, MonthIV and Month2IV go to Line1 of
                    // panes one, two and three.
                    if (strDrawType == "Underlying2Change")
                    {
                        double.TryParse(dbValue.ToString("F2"), out dbValue);
                        chartGrid.DoDraw("ThirdPaneViewModel", "Line4", dateTime1, dbValue);
                    }
                    else if (strDrawType == "Underlying2Volumn")
                    {
                        chartGrid.DoDraw("ThirdPaneViewModel", "Volumn", dateTime1, lValue, dbValue2);
                    }
                    else if (strDrawType == "UnderlyingChange")
                    {
                        double.TryParse(dbValue.ToString("F2"), out dbValue);
                        chartGrid.DoDraw("SecondPaneViewModel", "Line4", dateTime1, dbValue);
                        // The value, already rounded, is drawn again as Underlying2Change with the
                        // original dateTime, so the recursive call filters and snaps the time
                        // again.
                        if (m_strUnderlying.Contains("TC.S."))
                        {
                            // 為小台或航指
                            DoDraw("Underlying2Change", dateTime, 0, dbValue);
                        }
                    }
                    else if (strDrawType == "UnderlyingVolumn")
                    {
                        if (m_strUnderlying.Contains("TC.S.SSE"))
                        {
                            lValue /= 100;
                        }
                        chartGrid.DoDraw("SecondPaneViewModel", "Volumn", dateTime1, lValue, dbValue2);
                        // The mirrored volume is the value after any division by 100 above.
                        if (m_strUnderlying.Contains("TC.S."))
                        {
                            // 為小台或航指
                            DoDraw("Underlying2Volumn", dateTime, lValue, 0, dbValue2);
                        }
                    }
                    else if (strDrawType == "CrossIV")
                    {
                        double.TryParse(dbValue.ToString("F2"), out dbValue);
                        chartGrid.DoDraw("FirstPaneViewModel", "Line1", dateTime1, dbValue);
                    }
                    else if (strDrawType == "MonthIV")
                    {
                        double.TryParse(dbValue.ToString("F2"), out dbValue);
                        chartGrid.DoDraw("SecondPaneViewModel", "Line1", dateTime1, dbValue);
                    }
                    else if (strDrawType == "Month2IV")
                    {
                        double.TryParse(dbValue.ToString("F2"), out dbValue);
                        chartGrid.DoDraw("ThirdPaneViewModel", "Line1", dateTime1, dbValue);
                    }
                }
                // Called after each point that passes IsDraw, but only while the mouse is outside
                // the chart.
                if (!chartGrid.IsMouseInChart)
                {
                    chartGrid.CheckScichartValue(null, false);
                }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); } }

        /// <summary>
        /// Resets all drawing state: new state objects, the visible index range of each pane set to
        /// totalMinutes, and empty buffers. The update methods read and write these fields, so this
        /// must run before them.
        /// </summary>
        private void InitLineLast(int totalMinutes)
        { 
            try 
            { 
                underLyingCrossIV = new UnderLyingIVDataType();
                underLyingIV = new UnderLyingIVDataType();
                underLying2IV = new UnderLyingIVDataType();
                underLying = new UnderLyingDataType();
                underLying2 = new UnderLyingDataType();
                CustomSymbol = new SpreadQuoteDataType();
                // DateTime.Today is local midnight, so every state starts at the beginning of
                // today until a bar replaces it.
                DateTime lastDate = DateTime.Today;
                underLying.UnderLyingdateTime = lastDate;
                underLying2.UnderLyingdateTime = lastDate;
                underLying2IV.UnderLyingIVdateTime = lastDate;
                underLyingIV.UnderLyingIVdateTime = lastDate;
                underLyingCrossIV.UnderLyingIVdateTime = lastDate;
                CustomSymbol.DateTime = lastDate;
                chartGrid.SetVisibleIndexRange("FirstPaneViewModel", totalMinutes);
                chartGrid.SetVisibleIndexRange("SecondPaneViewModel", totalMinutes);
                chartGrid.SetVisibleIndexRange("ThirdPaneViewModel", totalMinutes);
                list_UnderLyingVolumn = new List<DataType>();
                list_UnderLyingChange = new List<DataType>();
                list_UnderLyingIV = new List<DataType>();
                list_UnderLying2Volumn = new List<DataType>();
                list_UnderLying2Change = new List<DataType>();
                list_UnderLying2IV = new List<DataType>();
                list_Calld = new List<DataType>();
                list_Putd = new List<DataType>();
                list_IV = new List<DataType>();
                list_CustomSymbol = new List<DataType>();
                list_Underlying = new List<UnderLyingDataType>();
                list_Underlying2 = new List<UnderLyingDataType>();
            } 
            catch (Exception ex) 
            { 
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
