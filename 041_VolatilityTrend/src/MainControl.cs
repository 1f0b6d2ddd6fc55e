/*
 * Routes quote-service callbacks into the volatility grids and chart. QuoteAPI_OnGreeksData caches
 * each "Volatility" quote in Global.g_mapGreeksInfo and the target grid. For subscribed symbols it
 * then updates a month row, or a cross-month row for "TC.F2." symbols, colours it against
 * per-month thresholds, and either draws a chart point or buffers it while that series' underLying
 * flag is false. Drawn series share last-value and last-time state in underLyingIV, underLying2IV
 * and underLyingCrossIV for gap filling. Other Greeks types update the Underlying, Underlying2 or
 * Hot quote rows. The other two handlers copy an HV string and reset the chart scale.
 */
using I4Framework;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using TCoreAPI;
using VolatilityTrend.DataStruct;

namespace VolatilityTrend
{
    public partial class MainControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Subscribe GreeksData

        /// <summary>
        /// 當報價更新呼叫
        /// </summary>
        private void QuoteAPI_OnGreeksData(string symbol, GreeksData quote)
        {
            // Debug logging runs for every quote, before any type check or subscription filter.
            if (this.m_bIsDebug)
                this.WriteLog("QuoteAPI_OnGreeksData", quote);

            // 更新監控目標的IV, PreIV
            if (quote.GreeksType != null && quote.GreeksType == "Volatility")
            {
                // 更新 Global.g_mapGreeksInfo
                if (!Global.g_mapGreeksInfo.ContainsKey(quote.Symbol))
                    Global.g_mapGreeksInfo[quote.Symbol] = new DataStruct.GreeksInfo();

                // The cache entry is created the first time a symbol is seen and then overwritten
                // on every quote, so it holds the latest PreImpVol and Volatility, which
                // UpdateTargetData reads next.
                DataStruct.GreeksInfo info = Global.g_mapGreeksInfo[quote.Symbol];
                info.PreImpVol = quote.PreImpVol;
                info.Volatility = quote.Volatility;

                // 更新波動率Grid
                this.UpdateTargetData(quote.Symbol);

                // dateTime is the parsed trading time and dateTime2 is that time plus one minute;
                // both the month and cross-month paths fill them before any chart work.
                DateTime dateTime;
                DateTime dateTime2;
                // DataChangeSymbol is matched against MonthData.strMonth for month quotes and
                // against the front+behind concatenation for cross-month quotes. The cache and
                // target-grid update above run before the list_SubVolatility filter below, and
                // that filter tests the callback's symbol argument rather than quote.Symbol.
                // Unsubscribed volatility quotes therefore still refresh the target grid but never
                // reach the analysis grids or the chart.
                var DataChangeSymbol = GetSymbolMonth(quote.Symbol);
                //只接收2個品種報價
                if (!list_SubVolatility.Contains(symbol))
                    return;
                
                //特別處理跨月
                if (!quote.Symbol.Contains("TC.F2."))
                {
                    // Month path: only the first row whose strMonth equals DataChangeSymbol is
                    // updated, after which the method returns; if no row matches, neither the grid
                    // nor the chart changes.
                    ObservableCollection<MonthData> collection_MonthData = this.monthAnalysisGrid.Collection_MonthData;
                    for (int x = 0; x < collection_MonthData.Count; x++)
                    {
                        if (collection_MonthData[x].strMonth == DataChangeSymbol)
                        {
                            //更新月支波動率Grid
                            long volatility = quote.Volatility;
                            // dbIV defaults to 0 and becomes the IV in display units, or NaN when
                            // the quote has no volatility; it is the value that the MonthIV and
                            // Month2IV series and the high/low tracker receive.
                            double dbIV = 0;

                            // long.MinValue is the "no value" marker for Volatility, CallD and
                            // PutD throughout; the ratios decInV and decInP stay 0 unless both the
                            // numerator and the volatility are usable.
                            decimal decCalld = quote.CallD;
                            decimal decPutd = quote.PutD;
                            decimal decInV = 0;
                            decimal decInP = 0;

                            if (volatility != long.MinValue)
                            {
                                // decIV keeps the raw volatility, while StrIV shows it divided by
                                // Defines.Volatility_Factor with two decimals.
                                collection_MonthData[x].StrIV = (volatility / Defines.Volatility_Factor).ToString("F2") + "%";
                                collection_MonthData[x].decIV = volatility;
                                // The string round trip turns the scaled value into a double; if
                                // parsing failed, dbIV would stay 0.
                                double.TryParse((volatility / Defines.Volatility_Factor).ToString(), out dbIV);

                            }
                            else
                            {
                                collection_MonthData[x].StrIV = "-";
                                collection_MonthData[x].decIV = volatility;
                                volatility = long.MinValue;
                                dbIV = double.NaN;
                            }
                                
                            // Guarding against zero avoids a DivideByZeroException on decimal
                            // division. The ratios are CallD and PutD relative to the raw
                            // volatility and are later shown times 100 as a percentage.
                            if (volatility != 0 && volatility != long.MinValue)
                            {
                                if (decCalld != long.MinValue)
                                    decInV = decCalld / volatility;

                                if (decPutd != long.MinValue)
                                    decInP = decPutd / volatility;
                            }

                            // The decimal ratios are converted to double through their string form
                            // so they can be compared with the double thresholds and drawn.
                            double dbInV = 0.0, dbInP = 0.0;
                            double.TryParse(decInV.ToString(), out dbInV);
                            double.TryParse(decInP.ToString(), out dbInP);

                            // Call colouring happens only when the month has a settings entry;
                            // without one, the call brushes keep whatever they had before this
                            // step.
                            if (dic_Month2MonthSettingData.ContainsKey(DataChangeSymbol))
                            {
                                if (volatility == 0 || volatility == long.MinValue)
                                {
                                    collection_MonthData[x].SGBCallBackGround = BackTrensolidColorBrush;
                                    collection_MonthData[x].SGBCallForeGround = ForeNormalsolidColorBrush;
                                }
                                else
                                {
                                    // Thresholds are stored as percent strings and divided by 100
                                    // to match the ratio. For example, strCalldUp "5" gives 0.05,
                                    // so a ratio of 0.06 turns the cell green, and a ratio below
                                    // the down threshold turns it red. An unparsable string
                                    // becomes 0.
                                    double dbUp = 0;
                                    double dbDown = 0;
                                    double.TryParse(dic_Month2MonthSettingData[DataChangeSymbol].strCalldUp, out dbUp);
                                    dbUp = dbUp / 100;
                                    double.TryParse(dic_Month2MonthSettingData[DataChangeSymbol].strCalldDown, out dbDown);
                                    dbDown = dbDown / 100;
                                    if (dbInV > dbUp)
                                    {
                                        collection_MonthData[x].SGBCallBackGround = BackGreensolidColorBrush;
                                        collection_MonthData[x].SGBCallForeGround = ForeWhitesolidColorBrush;
                                    }
                                    else if (dbInV < dbDown)
                                    {
                                        collection_MonthData[x].SGBCallBackGround = BackRedsolidColorBrush;
                                        collection_MonthData[x].SGBCallForeGround = ForeWhitesolidColorBrush;
                                    }
                                    else
                                    {
                                        collection_MonthData[x].SGBCallBackGround = BackTrensolidColorBrush;
                                        collection_MonthData[x].SGBCallForeGround = ForeNormalsolidColorBrush;
                                    }
                                }
                            }

                            // This text block runs after colouring. In each branch that shows "-",
                            // it resets the call cell to
                            // BackTrensolidColorBrush/ForeNormalsolidColorBrush and sets dbInV to
                            // NaN, which overrides any colour chosen above and makes the chart
                            // receive NaN.
                            if (quote.CallD != long.MinValue && volatility != long.MinValue)
                            {
                                if (volatility != 0 && decCalld != long.MinValue)
                                {
                                    // Example: decInV 0.0523 and decCalld 250000000 display as
                                    // "5.23% (2.50)"; the bracketed amount is CallD divided by
                                    // 100000000.
                                    collection_MonthData[x].strCalld = (decInV * 100).ToString("F2") + "% (" + (decCalld / new decimal(100000000)).ToString("F2") + ")";
                                    collection_MonthData[x].decCalld = decCalld;
                                }
                                else
                                {
                                    dbInV = double.NaN;
                                    // Here volatility is 0 or CallD is missing, so the raw CallD
                                    // is shown unscaled in the brackets.
                                    collection_MonthData[x].strCalld = "- (" + decCalld + ")";
                                    collection_MonthData[x].decCalld = decCalld;
                                    collection_MonthData[x].SGBCallBackGround = BackTrensolidColorBrush;
                                    collection_MonthData[x].SGBCallForeGround = ForeNormalsolidColorBrush;
                                }
                                    
                            }
                            else
                            {
                                dbInV = double.NaN;
                                collection_MonthData[x].strCalld = "-";
                                collection_MonthData[x].decCalld = decCalld;
                                collection_MonthData[x].SGBCallBackGround = BackTrensolidColorBrush;
                                collection_MonthData[x].SGBCallForeGround = ForeNormalsolidColorBrush;
                            }
                                

                            // Put colouring has no guard for zero or missing volatility, so in
                            // those cases dbInP is 0 and is still compared with the thresholds.
                            // The text block below then resets the cell to
                            // BackTrensolidColorBrush/ForeNormalsolidColorBrush in exactly those
                            // cases.
                            if (dic_Month2MonthSettingData.ContainsKey(DataChangeSymbol))
                            {
                                double dbUp = 0;
                                double dbDown = 0;
                                double.TryParse(dic_Month2MonthSettingData[DataChangeSymbol].strPutdUp, out dbUp);
                                dbUp = dbUp / 100;
                                double.TryParse(dic_Month2MonthSettingData[DataChangeSymbol].strPutdDown, out dbDown);
                                dbDown = dbDown / 100;
                                if (dbInP > dbUp)
                                {
                                    collection_MonthData[x].SGBPutBackGround = BackGreensolidColorBrush;
                                    collection_MonthData[x].SGBPutForeGround = ForeWhitesolidColorBrush;
                                }
                                else if (dbInP < dbDown)
                                {
                                    collection_MonthData[x].SGBPutBackGround = BackRedsolidColorBrush;
                                    collection_MonthData[x].SGBPutForeGround = ForeWhitesolidColorBrush;
                                }
                                else
                                {
                                    collection_MonthData[x].SGBPutBackGround = BackTrensolidColorBrush;
                                    collection_MonthData[x].SGBPutForeGround = ForeNormalsolidColorBrush;
                                }
                            }
                            // Like the call block, this checks both PutD and the volatility, so a
                            // missing IV ends in this block's else branch.
                            if (quote.PutD != long.MinValue && volatility != long.MinValue)
                            {
                                if (volatility != 0 && decPutd != long.MinValue)
                                {
                                    collection_MonthData[x].strPutd = (decInP * 100).ToString("F2") + "% (" + (decPutd / new decimal(100000000)).ToString("F2") + ")";
                                    collection_MonthData[x].decPutd = decPutd;
                                }
                                else
                                {
                                    dbInP = double.NaN;
                                    collection_MonthData[x].strPutd = "- (" + decPutd + ")";
                                    collection_MonthData[x].decPutd = decPutd;
                                    collection_MonthData[x].SGBPutBackGround = BackTrensolidColorBrush;
                                    collection_MonthData[x].SGBPutForeGround = ForeNormalsolidColorBrush;
                                }
                                    
                            }
                            else
                            {
                                dbInP = double.NaN;
                                collection_MonthData[x].strPutd = "-";
                                collection_MonthData[x].decPutd = decPutd;
                                collection_MonthData[x].SGBPutBackGround = BackTrensolidColorBrush;
                                collection_MonthData[x].SGBPutForeGround = ForeNormalsolidColorBrush;
                            }
                                
                                                            
                            //更新曲線                            
                            if (!GetLocalTime(quote.TradingDay, quote.TradingHours, out dateTime))
                            {
                                // When the trading time cannot be parsed, the grid row has already
                                // been updated, but no chart point is drawn or buffered.
                                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]
                            {
                                string.Format("Symbol:{0}, TradeDay:{1}, TradingHours:{2}", quote.Symbol, quote.TradingDay, quote.TradingHours),
                            });
                                return;
                            }
                            else
                                dateTime2 = dateTime.AddMinutes(1);//對其整分鐘資料, 因為會有12:58:3之類的時間

                            // Only the two months selected for the chart, m_strMonth and
                            // m_strMonth2, feed series; any other month updates just its grid row.
                            if (this.m_strMonth == DataChangeSymbol)
                            {
                                // PreImpVolString "-" marks a missing previous IV; otherwise the
                                // chart's IV level is set from PreImpVol scaled by
                                // Defines.Volatility_Factor.
                                if (quote.PreImpVolString != "-")
                                    this.chartGrid.SetYIV((double)((decimal)quote.PreImpVol / Defines.Volatility_Factor));
                                
                                // While bUnderLyingCall is false, points are buffered in
                                // list_Calld instead of being drawn; once it is true, each point
                                // is drawn directly after any gap is filled.
                                if (this.underLyingIV.bUnderLyingCall)
                                {
                                    // The gap check compares against UnderLyingIVdateTime, which
                                    // only the MonthIV block advances. The gap is filled with the
                                    // previous call ratio held in dbUnderLyingCall.
                                    if(!IsSameTime(dateTime2, this.underLyingIV.UnderLyingIVdateTime))
                                        this.IsReplenishTime(dateTime2, this.underLyingIV.UnderLyingIVdateTime, "Calld", 0, this.underLyingIV.dbUnderLyingCall);
                                    // DoDraw receives the ratio as the main value and CallD
                                    // divided by 100000000 as the second value; dbUnderLyingCall
                                    // then keeps this ratio for the next gap fill.
                                    this.DoDraw("Calld", dateTime2, 0, dbInV, (double)(decCalld / new decimal(100000000)));
                                    this.underLyingIV.dbUnderLyingCall = dbInV;
                                }
                                else
                                {
                                    // The buffered DataType holds the same time, ratio and scaled
                                    // CallD that DoDraw would have received.
                                    DataType data = new DataType();
                                    data.DatetimeValue = dateTime2;
                                    data.DoubleValue = dbInV;
                                    data.DoubleValue1 = (double)(decCalld / new decimal(100000000));
                                    this.list_Calld.Add(data);
                                }
                                
                                // The put series mirrors the call series, using bUnderLyingPut,
                                // dbUnderLyingPut and list_Putd, but it relies on the same shared
                                // UnderLyingIVdateTime.
                                if (this.underLyingIV.bUnderLyingPut)
                                {
                                    if (!IsSameTime(dateTime2, this.underLyingIV.UnderLyingIVdateTime))
                                        this.IsReplenishTime(dateTime2, this.underLyingIV.UnderLyingIVdateTime, "Putd", 0, this.underLyingIV.dbUnderLyingPut);
                                    this.DoDraw("Putd", dateTime2, 0, dbInP, (double)(decPutd / new decimal(100000000)));
                                    this.underLyingIV.dbUnderLyingPut = dbInP;
                                }
                                else
                                {
                                    DataType data = new DataType();
                                    data.DatetimeValue = dateTime2;
                                    data.DoubleValue = dbInP;
                                    data.DoubleValue1 = (double)(decPutd / new decimal(100000000));
                                    this.list_Putd.Add(data);
                                }
                                // The time is set after the MonthIV check, so the MonthIV gap
                                // fill below also runs while bUnderLyingIV is set.
                                if (this.underLyingIV.bUnderLyingIV)
                                {
                                    // UpdateIVHighLow sees only drawn MonthIV points; points
                                    // buffered in list_UnderLyingIV bypass it here.
                                    if (!IsSameTime(dateTime2, this.underLyingIV.UnderLyingIVdateTime))
                                        this.IsReplenishTime(dateTime2, this.underLyingIV.UnderLyingIVdateTime, "MonthIV", 0, this.underLyingIV.dbUnderLyingIV);

                                    //IV Hight Low
                                    this.UpdateIVHighLow(dateTime2, dbIV);
                                    this.DoDraw("MonthIV", dateTime2, 0, dbIV, 0);
                                    this.underLyingIV.dbUnderLyingIV = dbIV;
                                    this.underLyingIV.UnderLyingIVdateTime = dateTime2;
                                }
                                else
                                {
                                    DataType data = new DataType();
                                    data.DatetimeValue = dateTime2;
                                    data.DoubleValue = dbIV;
                                    this.list_UnderLyingIV.Add(data);
                                }                                    

                            }
                            else if (this.m_strMonth2 == DataChangeSymbol)
                            {
                                // The second month has only an IV series. It keeps its own
                                // underLying2IV state, so its gap filling is independent of the
                                // first month's.
                                if (this.underLying2IV.bUnderLyingIV)
                                {
                                    if (!IsSameTime(dateTime2, this.underLying2IV.UnderLyingIVdateTime))
                                        this.IsReplenishTime(dateTime2, this.underLying2IV.UnderLyingIVdateTime, "Month2IV", 0, this.underLying2IV.dbUnderLyingIV);

                                    this.DoDraw("Month2IV", dateTime2, 0, dbIV, 0);                                    
                                    this.underLying2IV.UnderLyingIVdateTime = dateTime2;
                                    this.underLying2IV.dbUnderLyingIV = dbIV;
                                }
                                else
                                {
                                    DataType data = new DataType();
                                    data.DatetimeValue = dateTime2;
                                    data.DoubleValue = dbIV;
                                    this.list_UnderLying2IV.Add(data);
                                }                                    
                            }
                            // Returning here ends processing after the first matching row.
                            return;
                        }
                    }                 
                    // Reached when no month row matches DataChangeSymbol.
                    return;
                }
                //更新跨月Grid
                //抓取時間
                if (!GetLocalTime(quote.TradingDay, quote.TradingHours, out dateTime))
                {
                    // The cross-month path parses the time before searching the rows, so an
                    // unparsable time aborts even the grid update.
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]
                {
                                    string.Format("Symbol:{0}, TradeDay:{1}, TradingHours:{2}", quote.Symbol, quote.TradingDay, quote.TradingHours),
                });
                    return;
                }
                else
                    dateTime2 = dateTime.AddMinutes(1);//對其整分鐘資料, 因為會有12:58:3之類的時間

                ObservableCollection<CrossMonthData> collection_CrossMonthData = this.xMonthAnalysisGrid.Collection_CrossMonthData;
                for (int x = 0; x < collection_CrossMonthData.Count; x++)
                {
                    // A cross-month row matches when its strForntMonth and strBehindMonth,
                    // concatenated, equal DataChangeSymbol.
                    if (collection_CrossMonthData[x].strForntMonth + collection_CrossMonthData[x].strBehindMonth == DataChangeSymbol)
                    {
                        long volatility = quote.Volatility;
                        // A missing volatility leaves both the row and the chart untouched.
                        if (volatility == long.MinValue)
                            return;

                        double dbIV = double.NaN;
                        // Unlike month rows, decIV here stores the already scaled value, and dbIV
                        // is parsed from it.
                        collection_CrossMonthData[x].StrIV = (volatility / Defines.Volatility_Factor).ToString("F2") + "%";
                        collection_CrossMonthData[x].decIV = volatility / Defines.Volatility_Factor;
                        double.TryParse(collection_CrossMonthData[x].decIV.ToString(), out dbIV);
                        if (dic_Month2CrossMonthSettingData.ContainsKey(DataChangeSymbol))
                        {
                            double dbUp;
                            double dbDown;

                            // These thresholds are compared directly with the scaled IV, without
                            // the division by 100 used for the month call and put thresholds; an
                            // unparsable string gives 0.
                            double.TryParse(dic_Month2CrossMonthSettingData[DataChangeSymbol].strIVUp, out dbUp);
                            double.TryParse(dic_Month2CrossMonthSettingData[DataChangeSymbol].strIVDown, out dbDown);
                            // Above the upper threshold is red with buy-front / sell-behind text,
                            // below the lower is green with buy-behind / sell-front text.
                            if (dbIV > dbUp)
                            {
                                collection_CrossMonthData[x].SGBIVBackGround = BackRedsolidColorBrush;
                                collection_CrossMonthData[x].SGBIVForeGround = ForeWhitesolidColorBrush;

                                collection_CrossMonthData[x].SGBStrategyBackGround = BackRedsolidColorBrush;
                                collection_CrossMonthData[x].SGBStrategyForeGround = ForeWhitesolidColorBrush;
                                collection_CrossMonthData[x].strStrategy = this.strBuy + collection_CrossMonthData[x].strForntMonth + "，" + this.strSell + collection_CrossMonthData[x].strBehindMonth;
                            }
                            else if (dbIV < dbDown)
                            {
                                collection_CrossMonthData[x].SGBIVBackGround = BackGreensolidColorBrush;
                                collection_CrossMonthData[x].SGBIVForeGround = ForeWhitesolidColorBrush;

                                collection_CrossMonthData[x].SGBStrategyBackGround = BackGreensolidColorBrush;
                                collection_CrossMonthData[x].SGBStrategyForeGround = ForeWhitesolidColorBrush;
                                collection_CrossMonthData[x].strStrategy = this.strBuy + collection_CrossMonthData[x].strBehindMonth + "，" + this.strSell + collection_CrossMonthData[x].strForntMonth;
                            }
                            else
                            {
                                collection_CrossMonthData[x].SGBIVBackGround = BackTrensolidColorBrush;
                                collection_CrossMonthData[x].SGBIVForeGround = ForeNormalsolidColorBrush;

                                collection_CrossMonthData[x].SGBStrategyBackGround = BackTrensolidColorBrush;
                                // In this in-range case the strategy cell keeps a white
                                // foreground, unlike the IV cell, which uses
                                // ForeNormalsolidColorBrush.
                                collection_CrossMonthData[x].SGBStrategyForeGround = ForeWhitesolidColorBrush;
                                collection_CrossMonthData[x].strStrategy = "-";
                            }
                        }
                        // Only the pair built from the two chart months feeds the CrossIV series,
                        // which has its own underLyingCrossIV state and list_IV buffer.
                        if (this.m_strMonth + this.m_strMonth2 == DataChangeSymbol)
                        {
                            if (this.underLyingCrossIV.bUnderLyingIV)
                            {
                                if (!IsSameTime(dateTime2, this.underLyingCrossIV.UnderLyingIVdateTime))
                                    this.IsReplenishTime(dateTime2, this.underLyingCrossIV.UnderLyingIVdateTime, "CrossIV", 0, this.underLyingCrossIV.dbUnderLyingIV);

                                this.DoDraw("CrossIV", dateTime2, 0, dbIV, 0);                                
                                this.underLyingCrossIV.dbUnderLyingIV = dbIV;
                                this.underLyingCrossIV.UnderLyingIVdateTime = dateTime2;
                            }
                            else
                            {
                                DataType data = new DataType();
                                data.DatetimeValue = dateTime2;
                                data.DoubleValue = dbIV;
                                this.list_IV.Add(data);
                            }                                
                        }
                        return;
                    }
                }
                // Every Volatility quote returns somewhere in the block above, so the code below
                // handles only other Greeks types.
                return;
            }
            // strListIndex maps the symbol to a grid key, checking m_strUnderlying,
            // m_strUnderlying2 and m_strHot in that order; an unmatched symbol leaves the grid
            // alone.
            string strListIndex = "";
            if (quote.Symbol == this.m_strUnderlying)
                strListIndex = "Underlying";
            else if (quote.Symbol == this.m_strUnderlying2)
                strListIndex = "Underlying2";
            else if (quote.Symbol == this.m_strHot)
                strListIndex = "Hot";
            if (strListIndex != "")
            {
                // There is no break here, so every row with that key is updated.
                foreach (TargetData data in this.simpleQuoteGrid.Collection_TargerData)
                {
                    if (data.strKey == strListIndex)
                    {
                        data.decPreIV = (decimal)quote.PreImpVol;
                        // ImpVol is divided by 100 unless it is the long.MinValue marker, which
                        // passes through unchanged; PreImpVol and HV_W4 are copied without
                        // scaling.
                        data.decIV = (decimal)(quote.ImpVol != long.MinValue ? quote.ImpVol / 100L : quote.ImpVol);
                        data.decHV20 = (decimal)quote.HV_W4;
                    }
                }
            }            
        }


        /// <summary>
        /// 更新監控目標的IV, PreIV
        /// </summary>
        /// <param name="strSymbol"></param>
        private void UpdateTargetData(string strSymbol)
        {
            // Nothing happens for a symbol that is not cached yet; QuoteAPI_OnGreeksData creates
            // the entry before calling this method.
            if (Global.g_mapGreeksInfo.ContainsKey(strSymbol))
            {
                DataStruct.GreeksInfo info = Global.g_mapGreeksInfo[strSymbol];
                foreach (TargetData data in this.simpleQuoteGrid.Collection_TargerData)
                {
                    // 如果是Hot Month
                    string strMonthSymbol;
                    // Rows whose symbol contains ".HOT" are matched through the instrument's
                    // HotMonth, so a hot row picks up the Greeks of its current month contract.
                    if (data.strSymbol.Contains(".HOT"))
                        strMonthSymbol = Util.GetInstrumentInfo(data.strSymbol).HotMonth;
                    else
                        strMonthSymbol = data.strSymbol;

                    if (strMonthSymbol == strSymbol)
                    {
                        // Volatility is copied raw, without the Defines.Volatility_Factor scaling
                        // used in the month grid.
                        data.decPreIV = (decimal)info.PreImpVol;
                        data.decIV = (decimal)info.Volatility;
                        // Only the first matching row is updated.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies RTHV1String into the strHV20 text of the first row whose strSymbol equals
        /// TargetSymbol.
        /// </summary>
        private void QuoteService_OnUserDefineData(string symbol, UserDefineData quoteData)
        { 
            try
            {
                foreach (TargetData data in this.simpleQuoteGrid.Collection_TargerData)
                {
                    if (data.strSymbol == quoteData.TargetSymbol)
                    {                                        
                        data.strHV20 = quoteData.RTHV1String;                        
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged as a warning and swallowed, so this handler does not
                // throw back into the quote service.
                Func.SystemLogger(I4Framework.Define.LogStatus.Warning, this, new string[]
            {
                        string.Format("QuoteService_OnUserDefineData() {0}", ex),
            });
            }
        }

        private void QuoteAPI_OnSubSecurityClear(string symbol)
        {
            this.WriteLog(string.Format("QuoteAPI_OnSubSecurityClear({0})", symbol), false);
            // string.Contains is a substring test, so any symbol contained in m_strUnderlying
            // triggers the reset; the mouse handler is reused with a null sender and null args.
            if (m_strUnderlying.Contains(symbol))
                this.ResetScale_MouseLeftButtonUp(null, null);
        }
        #endregion
    }
}
