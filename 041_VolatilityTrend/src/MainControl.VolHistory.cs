/*
 * Turns volatility records and underlying minute bars from the quote service into chart series for
 * a volatility trend view. QuoteAPI_OnVolData reads each record for a subscribed symbol and sends
 * the batch, by symbol and contract month, to one of three update methods. Each update method
 * converts every record's date and time from UTC to local time, draws it with DoDraw and copies
 * the latest values into a shared holder object. It then unsubscribes the symbol and draws the
 * entries already held in a matching in-memory list. UpdateHistoryDataUnderlying does the same for
 * underlying bars, computing a percent change against the best base price it can find, while
 * list_SubVolatility1MK and per-symbol dictionaries carry the state shared across calls.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace VolatilityTrend
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// 波動率趨勢
    /// </summary>
    public partial class MainControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 波動資料處理
        /// </summary>
        private void QuoteAPI_OnVolData(string symbol, int starttime, int endtime, int itemCount)
        {
            // Logged before any guard, so callbacks later dropped by the subscription or count
            // checks still appear in the debug log.
            Func.SystemLogger(LogStatus.DEBUG, this, $"[QuoteAPI_OnVolData] symbol={symbol} starttime={starttime} endtime={endtime} itemCount={itemCount}");
            // Only symbols still in list_SubVolatility1MK are handled; the update methods remove a
            // symbol from that list after drawing its history, so a later callback for the same
            // symbol stops here.
            if (list_SubVolatility1MK.Contains(symbol) == false)
            {
                return;
            }

            // A count of -1 ends the handler with no records read and no chart update.
            if (itemCount == -1)
            {
                return;
            }
            // Records are collected first so the whole batch can be routed to a single update
            // method.
            List<VolData> VolDatas = new List<VolData>();
            for (int i = 0; i < itemCount; i++)
            {
                // Each record is fetched by index within the same symbol and time range; a null
                // result is logged and skipped, so VolDatas can end up shorter than itemCount.
                VolData volData = _quoteServices.GetVolData(symbol, starttime, endtime, i);
                if (volData != null)
                {
                    DateTime dtm;
                    // Only the first record, and only when its date and time convert, triggers
                    // ReplenishData, which gets the still-empty list and that record's local time
                    // before the record itself is added, so anything it adds to the list comes
                    // ahead of that record.
                    if (i == 0 && GetLocalTime(volData.Date, volData.Time, out dtm))
                    {
                        ReplenishData(volData, VolDatas, dtm);
                    }
                    VolDatas.Add(volData);
                    // Per-record logging happens only when m_bIsDebug is set.
                    if (m_bIsDebug)
                    {
                        WriteLog($"QuoteAPI_OnVolData", volData);
                    }
                }
                else
                {
                    WriteLog($"QuoteAPI_OnVolData GetVolData() is null. symbol:{symbol}, {i}", false);
                }
            }



            // Month decides which series the batch belongs to; it is compared below with
            // m_strMonth and m_strMonth2.
            var Month = GetSymbolMonth(symbol);
            // Used only to let an empty batch through; e.g. itemCount 300 against a 300-minute
            // session still reaches the update methods with no records.
            int iTotalTime = GetTotalTradableMins(symbol);
            // An empty batch is still processed when the reported count reaches the session's
            // tradable minutes, so a full-day request always reaches the update methods.
            if (VolDatas.Count > 0 || itemCount >= iTotalTime)
            {
                // Symbols containing "F2" take the cross path and need Month to equal m_strMonth
                // followed by m_strMonth2; all others must match one month. A batch whose month
                // matches nothing is dropped without drawing.
                if ((symbol).Contains("F2"))	//交叉.
                {
                    if (Month == m_strMonth + m_strMonth2)
                        UpdateHistoryDataUnderlyingCrossIV(symbol, VolDatas);
                }
                else    //平行.
                {
                    if (Month == m_strMonth)
                    {
                        UpdateHistoryDataUnderlyingIV(symbol, VolDatas);
                    }
                    else if (Month == m_strMonth2)
                    {
                        UpdateHistoryDataUnderlying2IV(symbol, VolDatas);
                    }

                    // Hidden only on the parallel path, even when neither month matched; the cross
                    // path leaves the progress bar as it is.
                    chartGrid.SetProgressBarVisible("SecondPaneViewModel", false);
                }
            }

            // Cleared at the end of every call that gets past the two early returns, whether or
            // not anything was drawn.
            m_bIsQryVolData = false;
        }
        /// <summary>
        /// 取得交易總時間(分鐘)
        /// </summary>
        /// <param name="symbol">symbol</param>
        /// <returns>交易總時間(分鐘)</returns>
        private int GetTotalTradableMins(string symbol)
        {
            // Sum of minutes over all trading ranges; stays 0 if the instrument info cannot be
            // read.
            int iTotalTime = 0;

            try
            {
                var info = TCoreAPI.Util.GetInstrumentInfo(symbol);
                // TradableTime is split into ranges on ';' and each range into start and end on
                // '~'; e.g. "08:45~13:45" adds 300 minutes.
                var tradeTimes = info.TradableTime.Split(';');
                foreach (var tradeTime in tradeTimes)
                {
                    var times = tradeTime.Split('~');
                    var start = times[0];
                    var end = times[1];
                    var start1 = Convert.ToDateTime(start);
                    var end1 = Convert.ToDateTime(end);
                    var totalMins = end1.Subtract(start1).TotalMinutes;
                    // Both ends parse onto the same day, so a range whose end is earlier than its
                    // start, such as one crossing midnight, gives a negative span and adds
                    // nothing.
                    if (totalMins > 0)
                    {
                        iTotalTime += (int)totalMins;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            // On a lookup or parse failure, the minutes summed before the failure are returned,
            // possibly 0.
            return iTotalTime;
        }
        /// <summary>
        /// 更新標的歷史波動樣式類別
        /// </summary>
        /// <param name="vols">標的歷史波動</param>
        private void UpdateHistoryDataUnderlyingCrossIV(String strSymbol, List<VolData> vols)
        {
            try
            {
                if (vols.Count >= 0)
                {
                    try
                    {
                        foreach (VolData vol in vols)
                        {
                            // A record whose symbol is no longer in list_SubVolatility1MK ends the
                            // method before any point is drawn, skipping the unsubscribe and the
                            // list redraw below.
                            if (list_SubVolatility1MK.Contains(vol.Symbol) == false)
                            {
                                return;
                            }

                            String Date = vol.Date.ToString();
                            String Time = "";
                            if (Date.Length >= 8)
                            {
                                Date = Date.Substring(0, 4) + "/" + Date.Substring(4, 2) + "/" + Date.Substring(6, 2);
                            }
                            Time = String.Format("{0:00}:{1:00}", (vol.Time / 10000 % 100), (vol.Time / 100 % 100));
                            string strTime1 = String.Format("{0:00}:{1:00}", (vol.Time / 10000 % 100), ((vol.Time - 1) / 100 % 100));

                            DateTime VolDate = DateTime.SpecifyKind(DateTime.Parse(Date + " " + Time), DateTimeKind.Utc);
                            DateTime local = VolDate.ToLocalTime();
                        }

                        foreach (VolData vol in vols)
                        {
                            String Date = vol.Date.ToString();
                            String Time = "";
                            if (Date.Length >= 8)
                            {
                                Date = Date.Substring(0, 4) + "/" + Date.Substring(4, 2) + "/" + Date.Substring(6, 2);
                            }
                            // vol.Time packs hours, minutes and seconds as HHmmss digits; e.g.
                            // 134502 gives 13:45:02. vol.Date gets slashes inserted after the
                            // fourth and sixth digit when it has at least eight characters,
                            // otherwise it goes to DateTime.Parse unchanged.
                            Time = String.Format("{0:00}:{1:00}:{2:00}", (vol.Time / 10000 % 100), (vol.Time / 100 % 100), (vol.Time % 100));
                            // The parsed value is marked as UTC and converted to the machine's
                            // local time zone, which is the time used on the chart.
                            DateTime VolDate = DateTime.SpecifyKind(DateTime.Parse(Date + " " + Time), DateTimeKind.Utc);
                            DateTime local = VolDate.ToLocalTime();
                            Double dUnderLyingIV = (Double)vol.IV;


                            // Each iteration overwrites the holder, so it ends with the last
                            // record's time and value.
                            underLyingCrossIV.UnderLyingIVdateTime = local;
                            underLyingCrossIV.dbUnderLyingIV = dUnderLyingIV;
                            DoDraw($"CrossIV", local, 0, dUnderLyingIV, 0d);
                        }

                        // Once the history is drawn, the symbol's 1-minute volatility subscription
                        // is dropped and the symbol leaves list_SubVolatility1MK, so later
                        // callbacks for it return at the guard in QuoteAPI_OnVolData.
                        UnSubVolK(strSymbol, 1);
                        if (list_SubVolatility1MK.Contains(strSymbol))
                        {
                            list_SubVolatility1MK.Remove(strSymbol);
                        }


                        // Entries already in list_IV are drawn after the history in list order;
                        // when there are any, the holder ends with the last of them instead of the
                        // last history record.
                        for (int i = 0; i < list_IV.Count; i++)
                        {
                            DoDraw($"CrossIV", list_IV[i].DatetimeValue, 0, list_IV[i].DoubleValue, 0d);
                            underLyingCrossIV.UnderLyingIVdateTime = list_IV[i].DatetimeValue;
                            underLyingCrossIV.dbUnderLyingIV = list_IV[i].DoubleValue;
                        }

                        // Set only after both passes, so the flag turns true only when the history
                        // and list_IV were drawn without an exception.
                        underLyingCrossIV.bUnderLyingIV = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 更新標的歷史波動樣式類別
        /// </summary>
        /// <param name="vols">標的歷史波動</param>
        private void UpdateHistoryDataUnderlyingIV(String strSymbol, List<VolData> vols)
        {
            try
            {
                if (vols.Count >= 0)
                {
                    try
                    {
                        foreach (VolData vol in vols)
                        {
                            // Same subscription gate as in the cross method: an unsubscribed
                            // record returns before the unsubscribe and list redraw.
                            if (list_SubVolatility1MK.Contains(vol.Symbol) == false)
                            {
                                return;
                            }

                            // Each record has its own try, so a bad date or time logs that record
                            // and moves on instead of ending the batch.
                            try
                            {
                                String Date = vol.Date.ToString();
                                String Time = "";
                                if (Date.Length >= 8)
                                {
                                    Date = Date.Substring(0, 4) + "/" + Date.Substring(4, 2) + "/" + Date.Substring(6, 2);
                                }
                                Time = String.Format("{0:00}:{1:00}:{2:00}", (vol.Time / 10000 % 100), (vol.Time / 100 % 100), (vol.Time % 100));
                                DateTime VolDate = DateTime.SpecifyKind(DateTime.Parse(Date + " " + Time), DateTimeKind.Utc);
                                DateTime local = VolDate.ToLocalTime();
                                // Int64.MinValue marks a missing IV and becomes NaN, which DoDraw
                                // receives as the value.
                                Double dUnderLyingIV = vol.IV == Int64.MinValue ? Double.NaN : (Double)vol.IV;

                                //update highlow.
                                UpdateIVHighLow(local, dUnderLyingIV);

                                DoDraw($"MonthIV", local, 0, dUnderLyingIV, 0d);

                                // A CallD or PutD of -1 marks a missing value and becomes NaN for
                                // drawing.
                                Double dUnderLyingIVCall = vol.CallD == -1 ? Double.NaN : (Double)vol.CallD;
                                Double dUnderLyingIVPut = vol.PutD == -1 ? Double.NaN : (Double)vol.PutD;
                                if (m_bIsDebug)
                                {
                                    WriteLog($"UpdateHistoryDataUnderlyingIV draw:{local}, Call:{dUnderLyingIVCall}, Put:{dUnderLyingIVPut}", false);
                                }
                                // The fifth argument is the call value times IV; if either is NaN
                                // the product is NaN as well.
                                DoDraw($"Calld", local, 0, dUnderLyingIVCall, dUnderLyingIVCall * dUnderLyingIV);
                                DoDraw($"Putd", local, 0, dUnderLyingIVPut, dUnderLyingIVPut * dUnderLyingIV);

                                // The holder stores the raw CallD and PutD, so a -1 marker stays
                                // -1 here while the drawn series gets NaN.
                                underLyingIV.dbUnderLyingIV = dUnderLyingIV;
                                underLyingIV.dbUnderLyingCall = (double)vol.CallD;
                                underLyingIV.dbUnderLyingPut = (double)vol.PutD;
                                underLyingIV.UnderLyingIVdateTime = local;
                            }
                            catch (Exception ex)
                            {
                                WriteLog($"QuoteAPI_OnVolData Error!!", vol);
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }

                        // Same unsubscribe and removal as the cross path, ending callbacks for
                        // this symbol.
                        UnSubVolK(strSymbol, 1);
                        if (list_SubVolatility1MK.Contains(strSymbol))
                        {
                            list_SubVolatility1MK.Remove(strSymbol);
                        }


                        // Entries in list_UnderLyingIV also go through UpdateIVHighLow, so the day
                        // high and low cover both history and these entries.
                        for (int i = 0; i < list_UnderLyingIV.Count; i++)
                        {
                            UpdateIVHighLow(list_UnderLyingIV[i].DatetimeValue, list_UnderLyingIV[i].DoubleValue);
                            DoDraw($"MonthIV", list_UnderLyingIV[i].DatetimeValue, 0, list_UnderLyingIV[i].DoubleValue, 0d);
                            underLyingIV.UnderLyingIVdateTime = list_UnderLyingIV[i].DatetimeValue;
                            underLyingIV.dbUnderLyingIV = list_UnderLyingIV[i].DoubleValue;
                        }

                        // Entries in list_Calld and list_Putd supply their second value from
                        // DoubleValue1 as stored, not recomputed from IV.
                        for (int i = 0; i < list_Calld.Count; i++)
                        {
                            DoDraw($"Calld", list_Calld[i].DatetimeValue, 0, list_Calld[i].DoubleValue, list_Calld[i].DoubleValue1);
                            underLyingIV.dbUnderLyingCall = list_Calld[i].DoubleValue;
                        }

                        for (int i = 0; i < list_Putd.Count; i++)
                        {
                            DoDraw($"Putd", list_Putd[i].DatetimeValue, 0, list_Putd[i].DoubleValue, list_Putd[i].DoubleValue1);
                            underLyingIV.dbUnderLyingPut = list_Putd[i].DoubleValue;
                        }

                        // All three flags are raised together, only when the history and all three
                        // lists were drawn without an exception.
                        underLyingIV.bUnderLyingCall = true;
                        underLyingIV.bUnderLyingPut = true;
                        underLyingIV.bUnderLyingIV = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// update highlow.
        /// </summary>
        /// <param name="dtTime"></param>
        /// <param name="dIV"></param>
        private void UpdateIVHighLow(DateTime dtTime, double dIV)
        {
            // With no open time recorded there is no trading day to compare against, so high and
            // low stay unchanged.
            if (this.m_arrListOpenTime.Count == 0)
                return;

            // Only points whose local calendar day equals the most recent entry of
            // m_arrListOpenTime count toward the range; history from earlier days is ignored.
            string m_sFullOpenTime = this.m_arrListOpenTime[this.m_arrListOpenTime.Count - 1].ToString("yyyyMMdd");
            if (dtTime.ToString("yyyyMMdd") != m_sFullOpenTime)
                return;

            // A NaN IV fails both comparisons, so missing values never move the high or low,
            // though the chart grid is still handed the current pair.
            if (dIV > m_dDayHigh)
                m_dDayHigh = dIV;
            if (dIV < m_dDayLow)
                m_dDayLow = dIV;

            chartGrid.SetDayHighLow(m_dDayHigh, m_dDayLow);
        }

        /// <summary>
        /// 更新標的歷史波動樣式類別
        /// </summary>
        /// <param name="vols">標的歷史波動</param>
        private void UpdateHistoryDataUnderlying2IV(String strSymbol, List<VolData> vols)
        {
            try
            {
                if (vols.Count() >= 0)
                {
                    try
                    {
                        foreach (VolData vol in vols)
                        {
                            String Date = vol.Date.ToString();
                            String Time = "";
                            if (Date.Length >= 8)
                            {
                                Date = Date.Substring(0, 4) + "/" + Date.Substring(4, 2) + "/" + Date.Substring(6, 2);
                            }
                            string strTime1 = $"{(vol.Time / 10000 % 100):00}:{((vol.Time - 1) / 100 % 100):00}";

                            Time = $"{(vol.Time / 10000 % 100):00}:{(vol.Time / 100 % 100):00}";

                            DateTime VolDate = DateTime.SpecifyKind(DateTime.Parse(Date + " " + Time), DateTimeKind.Utc);
                            DateTime local = VolDate.ToLocalTime();
                        }
                        foreach (VolData vol in vols)
                        {
                            // Same gate as the other update methods: an unsubscribed record
                            // returns before any drawing, the unsubscribe or the list redraw.
                            if (list_SubVolatility1MK.Contains(vol.Symbol) == false)
                            {
                                return;
                            }

                            String Date = vol.Date.ToString();
                            String Time = "";
                            if (Date.Length >= 8)
                            {
                                Date = Date.Substring(0, 4) + "/" + Date.Substring(4, 2) + "/" + Date.Substring(6, 2);
                            }

                            // Same HHmmss decoding as the other methods; e.g. 93000 gives
                            // 09:30:00.
                            Time = String.Format("{0:00}:{1:00}:{2:00}", (vol.Time / 10000 % 100), (vol.Time / 100 % 100), (vol.Time % 100));
                            DateTime VolDate = DateTime.SpecifyKind(DateTime.Parse(Date + " " + Time), DateTimeKind.Utc);
                            DateTime local = VolDate.ToLocalTime();
                            Double dUnderLyingIV = double.NaN;
                            // Int64.MinValue marks a missing IV and is drawn as NaN.
                            if (vol.IV == Int64.MinValue)
                            {
                                dUnderLyingIV = double.NaN;
                            }
                            else
                            {
                                dUnderLyingIV = (Double)vol.IV;
                            }


                            // Unlike the first-month path, second-month points do not update the
                            // day high and low.
                            DoDraw($"Month2IV", local, 0, dUnderLyingIV, 0d);
                            underLying2IV.dbUnderLyingIV = dUnderLyingIV;
                            underLying2IV.UnderLyingIVdateTime = local;
                        }

                        // Unsubscribing and removing the symbol here stops further callbacks for
                        // the second month.
                        UnSubVolK(strSymbol, 1);
                        if (list_SubVolatility1MK.Contains(strSymbol))
                        {
                            list_SubVolatility1MK.Remove(strSymbol);
                        }


                        // Held second-month entries are drawn after the history, and the last one
                        // drawn ends up in underLying2IV.
                        for (int i = 0; i < list_UnderLying2IV.Count; i++)
                        {
                            DoDraw($"Month2IV", list_UnderLying2IV[i].DatetimeValue, 0, list_UnderLying2IV[i].DoubleValue, 0d);
                            underLying2IV.UnderLyingIVdateTime = list_UnderLying2IV[i].DatetimeValue;
                            underLying2IV.dbUnderLyingIV = list_UnderLying2IV[i].DoubleValue;
                        }

                        // Raised only when the history and list_UnderLying2IV were drawn without
                        // an exception.
                        underLying2IV.bUnderLyingIV = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取得報價時間
        /// </summary>
        /// <param name="iDate">日期</param>
        /// <param name="iTime">時間</param>
        /// <param name="objDateTime">報價時間</param>
        /// <returns></returns>
        private bool GetLocalTime(int iDate, int iTime, out DateTime objDateTime)
        {
            try
            {
                // A date and time that are both 0 mean no timestamp: the method returns false with
                // DateTime.Now as the out value.
                if (iDate != 0 || iTime != 0)
                {
                    string sDate = iDate.ToString();
                    string sTime = "";
                    if (sDate.Length >= 8)
                    {
                        sDate = sDate.Substring(0, 4) + "/" + sDate.Substring(4, 2) + "/" + sDate.Substring(6, 2);
                    }
                    // HHmmss digits become hours, minutes and seconds, and the result is treated
                    // as UTC before conversion to local time.
                    sTime = string.Format("{0:00}:{1:00}:{2:00}", (iTime / 10000 % 100), (iTime / 100 % 100), (iTime % 100));
                    DateTime VolDate = DateTime.SpecifyKind(DateTime.Parse(sDate + " " + sTime), DateTimeKind.Utc);
                    objDateTime = VolDate.ToLocalTime();
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            // Also reached when DateTime.Parse throws, so callers must check the return value
            // before using objDateTime.
            objDateTime = DateTime.Now;
            return false;
        }
        /// <summary>
        /// 更新標的歷史樣式類別
        /// </summary>
        /// <param name="minkdata">標的歷史資料</param>
        private void UpdateHistoryDataUnderlying(List<MinKData> minkdata)
        {
            try
            {
                String strSymbol = minkdata.FirstOrDefault().Symbol;
                int iPreIndex = 0;

                // Bars for any symbol other than m_strUnderlying are ignored.
                if (m_strUnderlying != strSymbol)
                {
                    return;
                }

                // dic_LastUnderlyingHistoryCount holds how many bars the previous call got for
                // this symbol; starting one before that count processes the last bar again, e.g. a
                // previous count of 120 starts at index 119, and a first call starts at 0.
                if (dic_LastUnderlyingHistoryCount.ContainsKey(strSymbol))
                {
                    iPreIndex = dic_LastUnderlyingHistoryCount[strSymbol];
                }

                if (iPreIndex != 0)
                {
                    iPreIndex--;
                }

                for (int i = iPreIndex; i < minkdata.Count; i++)
                {
                    MinKData data = minkdata[i];

                    // update index line.
                    DateTime localDateTime;
                    // A bar whose time cannot be converted stops the loop and skips the count
                    // update and the merge below.
                    if (GetLocalTime(data.Date, data.Time, out localDateTime) == false)
                    {
                        Func.SystemLogger(LogStatus.WARNING, this,
                            $"UpdateHistoryDataUnderlying() get localDateTime() failed, Date:{data.Date}, Time:{data.Time}");
                        return;
                    }
                    String strChange = "0.00";
                    Int64 llC = data.Close;
                    Boolean bIsFound = false;
                    // The base price is the close stored for the interval that strictly contains
                    // the bar's time, taken from the earlier entry of the pair; a time equal to a
                    // stored time matches no interval.
                    if (dic_Symbol2ClosePriceList.ContainsKey(strSymbol))
                    {
                        for (int k = 1; k < dic_Symbol2ClosePriceList[strSymbol].Count; k++)
                        {
                            if (localDateTime > dic_Symbol2ClosePriceList[strSymbol][(k - 1)].UnderLyingdateTime && localDateTime < dic_Symbol2ClosePriceList[strSymbol][(k - 0)].UnderLyingdateTime)
                            {
                                Int64 llChange = dic_Symbol2ClosePriceList[strSymbol][(k - 1)].lUnderLyingTradingPrice;
                                llC = llC - llChange;
                                // Percent change is (close − base) / base × 100 with two decimals;
                                // e.g. close 10500 against base 10000 gives "5.00".
                                strChange = String.Format("{0:0.00}", (((Double)llC / (Double)llChange) * 100));
                                // A base of 0 or Int64.MinValue turns the text into "-", on which
                                // Double.TryParse fails, so the plotted change becomes 0.
                                if (llChange == 0 || llChange == Int64.MinValue)
                                {
                                    strChange = "-";
                                }
                                bIsFound = true;
                                break;
                            }
                        }
                    }
                    // Without a matching interval, dic_Symbol2ReferencePrice is tried first and
                    // then dic_Symbol2YClosedPrice; if neither has a usable value the change stays
                    // "0.00".
                    if (bIsFound == false)
                    {
                        if (dic_Symbol2ReferencePrice.ContainsKey(strSymbol) && dic_Symbol2ReferencePrice[strSymbol] != Int64.MinValue)
                        {
                            Int64 llChange = dic_Symbol2ReferencePrice[strSymbol];
                            llC = llC - llChange;
                            strChange = String.Format("{0:0.00}", (((Double)llC / (Double)llChange) * 100));
                            if (llChange == 0 || llChange == Int64.MinValue)
                            {
                                strChange = "-";
                            }
                        }
                        else if (dic_Symbol2YClosedPrice.ContainsKey(strSymbol) && dic_Symbol2YClosedPrice[strSymbol] != Int64.MinValue)
                        {
                            Int64 llChange = dic_Symbol2YClosedPrice[strSymbol];
                            llC = llC - dic_Symbol2YClosedPrice[strSymbol];
                            strChange = String.Format("{0:0.00}", (((Double)llC / (Double)llChange) * 100));
                            if (llChange == 0 || llChange == Int64.MinValue)
                            {
                                strChange = "-";
                            }
                        }
                    }
                    Double dchange = 0;
                    Double.TryParse(strChange, out dchange);
                    Double dUpDown = 0;
                    // Direction compares this bar's close with underLying.lUnderLyingTradingPrice,
                    // which the end of each iteration sets to that bar's close; the first bar
                    // compares with whatever the holder held before the call.
                    if (data.Close > underLying.lUnderLyingTradingPrice)
                    {
                        dUpDown = 1;
                    }
                    else if (data.Close < underLying.lUnderLyingTradingPrice)
                    {
                        dUpDown = -1;
                    }
                    else
                    {
                        dUpDown = 0;
                    }
                    // Volume is drawn with the direction (1, -1 or 0) as its extra value; the
                    // percent change is drawn as its own series.
                    DoDraw($"UnderlyingVolumn", localDateTime, data.Volume, 0, dUpDown);
                    DoDraw($"UnderlyingChange", localDateTime, 0, dchange, 0);
                    if (m_bIsDebug)
                    {
                        WriteLog($"UpdateHistoryDataUnderlying draw:{localDateTime}, UpDown:{dUpDown}, ChangePercent:{dchange}", false);
                    }

                    underLying.lUnderLyingVolumn = data.Volume;
                    underLying.UnderLyingdateTime = localDateTime;
                    underLying.dbUnderLyingChange = dchange;
                    underLying.lUnderLyingTradingPrice = data.Close;

                    // Every processed bar is appended to list_Underlying with its local time and
                    // close.
                    UnderLyingDataType objData = new UnderLyingDataType();
                    objData.UnderLyingdateTime = localDateTime;
                    objData.lUnderLyingTradingPrice = data.Close;
                    list_Underlying.Add(objData);
                }
                // add for change history value to avoid highlow not effect.
                dic_LastUnderlyingHistoryCount[strSymbol] = minkdata.Count;

                // Entries in list_UnderLyingChange are merged in index order, reading volume and
                // price from list_UnderLyingVolumn at the same index, so the two lists must be the
                // same length.
                for (int i = 0; i < list_UnderLyingChange.Count; i++)
                {
                    // When IsSameTime matches the holder's time to the entry's time, the entry's
                    // volume is added to the holder and the last price in list_Underlying is
                    // replaced with the entry's LongValue1.
                    if (underLying.UnderLyingdateTime != default(DateTime) && IsSameTime(underLying.UnderLyingdateTime, list_UnderLyingChange[i].DatetimeValue))
                    {
                        underLying.lUnderLyingVolumn = underLying.lUnderLyingVolumn + list_UnderLyingVolumn[i].LongValue;
                        int iPos = list_Underlying.Count;
                        if (iPos <= 0)
                            iPos = 1;
                        DateTime dateTime = list_Underlying[(iPos - 1)].UnderLyingdateTime;
                        list_Underlying[(iPos - 1)].lUnderLyingTradingPrice = list_UnderLyingVolumn[i].LongValue1;
                    }
                    else
                    {
                        // Otherwise the holder takes the entry's volume and time and keeps the
                        // last stored price, and a new list_Underlying entry with the entry's time
                        // and LongValue1 is appended.
                        int iPos = list_Underlying.Count;
                        if (iPos <= 0)
                            iPos = 1;
                        DateTime tmp = list_Underlying[(iPos - 1)].UnderLyingdateTime;
                        Int64 dObj = list_Underlying[(iPos - 1)].lUnderLyingTradingPrice;
                        underLying.lUnderLyingVolumn = list_UnderLyingVolumn[i].LongValue;
                        underLying.UnderLyingdateTime = list_UnderLyingVolumn[i].DatetimeValue;
                        underLying.lUnderLyingTradingPrice = dObj;
                        UnderLyingDataType objData = new UnderLyingDataType();
                        objData.UnderLyingdateTime = list_UnderLyingVolumn[i].DatetimeValue;
                        objData.lUnderLyingTradingPrice = list_UnderLyingVolumn[i].LongValue1;
                        list_Underlying.Add(objData);
                    }
                    // In both branches the holder ends with the entry's time and change, so after
                    // the loop it reflects the last merged entry.
                    underLying.UnderLyingdateTime = list_UnderLyingVolumn[i].DatetimeValue;
                    underLying.dbUnderLyingChange = list_UnderLyingChange[i].DoubleValue;
                }

                // Raised only when the whole method finished without an exception.
                underLying.bUnderLying = true;

                // For an underlying whose symbol starts with "TC.S", the second holder is flagged
                // as well.
                if (m_strUnderlying.StartsWith("TC.S"))
                {
                    underLying2.bUnderLying = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
