/*
 * Colours the single-month and cross-month grid rows against user thresholds, and rebuilds those
 * grids, their settings and the quote subscriptions when a new symbol classification arrives.
 * GetSymbolClassifications must run first: it fills dic_Month2MonthSettingData and
 * dic_Month2CrossMonthSettingData, which MonthSettingDataUpdate and CrossMonthSettingDataUpdate
 * read. The same settings objects are placed both in those dictionaries and in the settings
 * windows' collections, so edits made in a window are seen by the update methods. Saved thresholds
 * come from a '|'-separated string in dic_Param2Param. The private helpers slice dot-separated
 * symbol strings into segments and cache each result per input string.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace VolatilityTrend
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl, INotifyPropertyChanged
    {

        #region 各種物件宣告
        #region MonthSettingDataUpdate
        /// <summary>
        /// MonthSettingDataUpdate
        /// </summary>
        public void MonthSettingDataUpdate()
        {
            try
            {
                // Each row is recoloured independently. The first exception aborts the loop, skips
                // WriteUserSetting and is logged by the catch below.
                foreach (var item in monthAnalysisGrid.Collection_MonthData)
                {
                    string strMonth = item.strMonth;
                    if (dic_Month2MonthSettingData.ContainsKey(strMonth))
                    {
                        // long.MinValue is the marker for a missing value. It is checked on the
                        // raw decimals, both here and in the colour branches below.
                        decimal decIV = item.decIV;
                        decimal decCalld = item.decCalld;
                        decimal decPutd = item.decPutd;
                        decimal decCallIV = 0;
                        decimal decPutIV = 0;
                        // Ratios stay 0 when IV is zero or missing, so the division never throws.
                        // For example, decCalld 12 and decIV 20 give a call ratio of 0.6.
                        if (decIV != 0 && decIV != long.MinValue)
                        {
                            decCallIV = decCalld / decIV;
                            decPutIV = decPutd / decIV;
                        }
                        double dobCallIV = 0;
                        // Converts the decimal through its string form. A failed parse leaves the
                        // ratio at 0.
                        double.TryParse(decCallIV.ToString(), out dobCallIV);
                        double dobPutIV = 0;
                        double.TryParse(decPutIV.ToString(), out dobPutIV);

                        double dobUp = 0;
                        // Settings are percent strings divided by 100. For example, "55" becomes
                        // 0.55, so a 0.6 ratio counts as above. An empty or unparsable setting
                        // parses as 0.
                        double.TryParse(dic_Month2MonthSettingData[strMonth].strCalldUp, out dobUp);
                        dobUp = dobUp / 100;
                        double dobDown = 0;
                        double.TryParse(dic_Month2MonthSettingData[strMonth].strCalldDown, out dobDown);
                        dobDown = dobDown / 100;
                        // The missing-data test comes first, so a missing IV or call value always
                        // gets the neutral brushes, whatever the thresholds are.
                        if (item.decIV == long.MinValue || item.decCalld == long.MinValue)
                        {
                            item.SGBCallBackGround = BackTrensolidColorBrush;
                            item.SGBCallForeGround = ForeNormalsolidColorBrush;
                        }
                        else if (dobCallIV > dobUp)
                        {
                            item.SGBCallBackGround = BackGreensolidColorBrush;
                            item.SGBCallForeGround = ForeWhitesolidColorBrush;
                        }
                        else if (dobCallIV < dobDown)
                        {
                            item.SGBCallBackGround = BackRedsolidColorBrush;
                            item.SGBCallForeGround = ForeWhitesolidColorBrush;
                        }
                        else
                        {
                            item.SGBCallBackGround = BackTrensolidColorBrush;
                            item.SGBCallForeGround = ForeNormalsolidColorBrush;
                        }
                        // The put thresholds reuse dobUp and dobDown and overwrite the call
                        // values, which are no longer needed at this point.
                        double.TryParse(dic_Month2MonthSettingData[strMonth].strPutdUp, out dobUp);
                        dobUp = dobUp / 100;
                        double.TryParse(dic_Month2MonthSettingData[strMonth].strPutdDown, out dobDown);
                        dobDown = dobDown / 100;

                        if (item.decIV == long.MinValue || item.decPutd == long.MinValue)
                        {
                            item.SGBPutBackGround = BackTrensolidColorBrush;
                            item.SGBPutForeGround = ForeNormalsolidColorBrush;
                        }
                        else if (dobPutIV > dobUp)
                        {
                            item.SGBPutBackGround = BackGreensolidColorBrush;
                            item.SGBPutForeGround = ForeWhitesolidColorBrush;
                        }
                        else if (dobPutIV < dobDown)
                        {
                            item.SGBPutBackGround = BackRedsolidColorBrush;
                            item.SGBPutForeGround = ForeWhitesolidColorBrush;
                        }
                        else
                        {
                            item.SGBPutBackGround = BackTrensolidColorBrush;
                            item.SGBPutForeGround = ForeNormalsolidColorBrush;
                        }
                    }
                    else
                    {
                        // A month with no settings entry gets neutral brushes on both the call and
                        // put cells.
                        item.SGBCallBackGround = BackTrensolidColorBrush;
                        item.SGBCallForeGround = ForeNormalsolidColorBrush;
                        item.SGBPutBackGround = BackTrensolidColorBrush;
                        item.SGBPutForeGround = ForeNormalsolidColorBrush;
                    }
                }

                // Runs once, after every row has been coloured without an exception.
                WriteUserSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        #endregion
        #region crossMonthSettingWindow_IsVisibleChanged
        /// <summary>
        /// crossMonthSettingWindow_IsVisibleChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void crossMonthSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only a transition to Hidden re-enables the month button. Becoming Visible or
                // Collapsed leaves it unchanged.
                if (crossMonthSettingWindow.Visibility == Visibility.Hidden)
                {
                    xMonthAnalysisGrid.SetbtnMonthEnable(true);
                }
            }
            catch (Exception ex)
            { Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        #endregion
        #region CrossMonthSettingDataUpdate
        /// <summary>
        /// CrossMonthSettingDataUpdate
        /// </summary>
        public void CrossMonthSettingDataUpdate()
        {
            try
            {
                foreach (var item in xMonthAnalysisGrid.Collection_CrossMonthData)
                {
                    string stre = item.strForntMonth + item.strBehindMonth;
                    if (dic_Month2CrossMonthSettingData.ContainsKey(stre))
                    {
                        double IV;
                        // Unlike the single-month ratios, IV is compared against strIVUp and
                        // strIVDown as they are, with no division by 100. Unparsable bounds become
                        // 0.
                        double.TryParse(item.decIV.ToString(), out IV);
                        double dblUp;
                        double.TryParse(dic_Month2CrossMonthSettingData[stre].strIVUp, out dblUp);
                        double dblDown;
                        double.TryParse(dic_Month2CrossMonthSettingData[stre].strIVDown, out dblDown);
                        if (item.decIV == long.MinValue)
                        {
                            item.SGBIVBackGround = BackTrensolidColorBrush;
                            item.SGBIVForeGround = ForeNormalsolidColorBrush;
                            item.SGBStrategyBackGround = BackTrensolidColorBrush;
                            item.SGBStrategyForeGround = ForeWhitesolidColorBrush;
                            item.strStrategy = "-";
                        }
                        else if (IV > dblUp)
                        {
                            item.SGBIVBackGround = BackRedsolidColorBrush;
                            item.SGBIVForeGround = ForeWhitesolidColorBrush;
                            item.SGBStrategyBackGround = BackRedsolidColorBrush;
                            item.SGBStrategyForeGround = ForeWhitesolidColorBrush;
                            // The strategy text is strBuy with the front month, a full-width
                            // comma, then strSell with the behind month. The next branch swaps the
                            // two months.
                            item.strStrategy = strBuy + item.strForntMonth + "，" + strSell + item.strBehindMonth;
                        }
                        else if (IV < dblDown)
                        {
                            item.SGBIVBackGround = BackGreensolidColorBrush;
                            item.SGBIVForeGround = ForeWhitesolidColorBrush;
                            item.SGBStrategyBackGround = BackGreensolidColorBrush;
                            item.SGBStrategyForeGround = ForeWhitesolidColorBrush;
                            item.strStrategy = strBuy + item.strBehindMonth + "，" + strSell + item.strForntMonth;
                        }
                        else
                        {
                            item.SGBIVBackGround = BackTrensolidColorBrush;
                            item.SGBIVForeGround = ForeNormalsolidColorBrush;
                            item.SGBStrategyBackGround = BackTrensolidColorBrush;
                            item.SGBStrategyForeGround = ForeWhitesolidColorBrush;
                            item.strStrategy = "-";
                        }
                    }
                    else
                    {
                        // A pair with no settings entry is shown as neutral with strategy "-".
                        item.SGBIVBackGround = BackTrensolidColorBrush;
                        item.SGBIVForeGround = ForeNormalsolidColorBrush;
                        item.SGBStrategyBackGround = BackTrensolidColorBrush;
                        item.SGBStrategyForeGround = ForeWhitesolidColorBrush;
                        item.strStrategy = "-";
                    }
                }

                WriteUserSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        #endregion
        #region TBtn_PreviewMouseDown
        /// <summary>
        /// TBtn_PreviewMouseDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marking the mouse-down on an already checked toggle as handled stops the click
                // from reaching it, so it cannot be unchecked by the mouse. A sender that is not a
                // ToggleButton throws, and the error is logged.
                if ((sender as ToggleButton).IsChecked == true)
                { e.Handled = true; }
            }
            catch (Exception ex)
            { Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        #endregion

        /// <summary>
        /// 平常頁標選擇頁面沒symbol 當登出
        /// </summary>
        /// <param name="classTypeInfo"></param>
        public void GetSymbolClassifications(Puzzle.Predefine.Domains.ClassTypeInfo classTypeInfo)
        {
            // The first block tears down the previous state. Its catch does not return, so the
            // rebuild below still runs after a partial reset.
            try
            {
                // Stops the month-change timer and empties its pending stack before any collection
                // is cleared.
                if (ChamgeMonthDataTimer.IsEnabled) ChamgeMonthDataTimer.Stop();
                Stack_ChangeMonthData.Clear();

                query_key = ((ClassificationsGroupInfo)classTypeInfo.ExchangeInfo).Code + "," + ((ClassificationsGroupInfo)classTypeInfo).Code;
                // Every earlier Volatility subscription is dropped and the list is emptied. The
                // list is rebuilt below and used to skip duplicate subscriptions.
                foreach (string item in list_SubVolatility) { _quoteServices.UnSubGreeks(item, "Volatility"); }
                list_SubVolatility.Clear();

                UnSubnInit();
                InitLine();
                InitLineLast(100);

                // The grids, settings windows and settings dictionaries are emptied. The call and
                // put symbol dictionaries are not cleared; their per-month entries are overwritten
                // below.
                monthAnalysisGrid.Collection_MonthData.Clear();
                xMonthAnalysisGrid.Collection_CrossMonthData.Clear();
                dic_Month2CrossMonthSettingData.Clear();
                crossMonthSettingWindow.Collection_CrossMonthSettingData.Clear();
                monthSettingWindow.Collection_MonthSettingData.Clear();
                dic_Month2MonthSettingData.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            try
            {
                int diffCallIndex;
                int HOTIndex = 0;
                list_tmpMonth = new List<string>();
                foreach (string strMonth in classTypeInfo.MonthList)
                {
                    // Months starting with "HOT" in any case are skipped, so they get no rows,
                    // pairs or subscriptions.
                    if (strMonth.ToUpper().StartsWith("HOT")) continue;
                    list_tmpMonth.Add(strMonth);
                    list_month.Add(strMonth);
                    // Matches on substring: every symbol whose text contains the month string is
                    // taken. The query is evaluated lazily by the loop below.
                    IEnumerable<SymbolInfoBase> infos = classTypeInfo.SymbolInfoHashSet.Where(p => p.Symbol.Contains(strMonth));
                    ConcurrentBag<string> cCall = new ConcurrentBag<string>();
                    ConcurrentBag<string> cPut = new ConcurrentBag<string>();

                    foreach (SymbolInfoBase item in infos)
                    {
                        // A symbol containing ".C." goes into the call bag and ".P." into the put
                        // bag.
                        if (item.Symbol.Contains(".C."))
                        {
                            cCall.Add(item.Symbol);
                        }
                        if (item.Symbol.Contains(".P."))
                        {
                            cPut.Add(item.Symbol);
                        }
                    }
                    // Assigning by indexer replaces any bag left from an earlier classification
                    // for the same month.
                    dic_Month2CallSymbolList[strMonth] = cCall;
                    dic_Month2PutSymbolList[strMonth] = cPut;
                }

                // Each kept month gets one grid row and one MonthSettingData, in list order. That
                // one object is shared by the dictionary and the settings window.
                foreach (var strMonth in list_tmpMonth.ToList())
                {
                    monthAnalysisGrid.Collection_MonthData.Add(new MonthData { strMonth = strMonth });
                    MonthSettingData MonthSettingData = new MonthSettingData();
                    MonthSettingData.strMonth = strMonth;
                    dic_Month2MonthSettingData[strMonth] = MonthSettingData;
                    monthSettingWindow.Collection_MonthSettingData.Add(MonthSettingData);
                }

                // Only the first row whose month is listed in HOT is flagged. HOTIndex stays 0 if
                // none is.
                for (int i = 0; i < monthAnalysisGrid.Collection_MonthData.Count; i++)
                {
                    if (classTypeInfo.HOT.Contains(monthAnalysisGrid.Collection_MonthData[i].strMonth))
                    {
                        monthAnalysisGrid.Collection_MonthData[i].IsHot = true;
                        HOTIndex = i;
                        break;
                    }
                }
                // Restores the earlier selection by matching strShowMonth to _SelectionMonth. When
                // nothing matches, FirstOrDefault gives null and IndexOf returns -1, so the HOT
                // row is selected instead.
                diffCallIndex = monthAnalysisGrid.Collection_MonthData.IndexOf(monthAnalysisGrid.Collection_MonthData.Where(X => X.strShowMonth == _SelectionMonth).FirstOrDefault());
                if (diffCallIndex == -1)
                {
                    diffCallIndex = HOTIndex;
                }
                // On an empty grid ElementAtOrDefault returns null, which clears the selection.
                monthAnalysisGrid.Month_DataGrid.SelectedItem = monthAnalysisGrid.Collection_MonthData.ElementAtOrDefault(diffCallIndex);

                // Pairs each month with the next one: n months give n-1 pairs. For example, months
                // A, B, C give A/B and B/C.
                for (int i = 0; i < list_tmpMonth.Count - 1; i++)
                {
                    int ccI = i + 1;
                    CrossMonthData CrossMonthData = new CrossMonthData();
                    CrossMonthData.strForntMonth = list_tmpMonth[i];
                    CrossMonthData.strBehindMonth = list_tmpMonth[ccI];

                    if (dic_Month2PutSymbolList.ContainsKey(CrossMonthData.strForntMonth))
                    {
                        foreach (var item in dic_Month2PutSymbolList[CrossMonthData.strForntMonth].ToList())
                        {
                            string Underlying = TCoreAPI.Util.GetUnderlying(item);
                            if (!Underlying.StartsWith("TC.S.")) { break; }
                            else
                            {
                                string IDUnderlying = TCoreAPI.Util.GetUnderlying_F(item);
                                break;
                            }
                        }
                    }
                    // The label uses the two characters at index 4 of each month string. For
                    // example, "xxxx06" and "xxxx07" give "F(06月/07月)". A month shorter than 6
                    // characters throws, and the outer catch then ends the whole rebuild.
                    CrossMonthData.strCrossMonth = "F(" + list_tmpMonth[i].Substring(4, 2) + "月/" + list_tmpMonth[ccI].Substring(4, 2) + "月)";

                    CrossMonthSettingData CrossMonthSettingData = new CrossMonthSettingData();
                    CrossMonthSettingData.strForntMonth = list_tmpMonth[i];
                    CrossMonthSettingData.strBehindMonth = list_tmpMonth[ccI];
                    CrossMonthSettingData.strCrossMonth = "F(" + list_tmpMonth[i].Substring(4, 2) + "月/" + list_tmpMonth[ccI].Substring(4, 2) + "月)";
                    // Stored under front+behind, the same key form that
                    // CrossMonthSettingDataUpdate builds and the saved IV entries use.
                    dic_Month2CrossMonthSettingData[list_tmpMonth[i] + list_tmpMonth[ccI]] = CrossMonthSettingData;

                    crossMonthSettingWindow.Collection_CrossMonthSettingData.Add(CrossMonthSettingData);
                    xMonthAnalysisGrid.Collection_CrossMonthData.Add(CrossMonthData);
                }

                // The saved string has the form
                // "IV:key@up#down;...|Call:month@up#down;...|Put:month@up#down;...". Fields keep
                // their previous values when the string has fewer parts.
                if (dic_Param2Param.ContainsKey(query_key))
                {
                    try
                    {
                        string strParams = dic_Param2Param[query_key];
                        if (strParams.Split('|').Length > 0)
                        {
                            strIVThreshold = strParams.Split('|')[0];
                        }
                        if (strParams.Split('|').Length > 1)
                        {
                            strCallDefault = strParams.Split('|')[1];
                        }
                        if (strParams.Split('|').Length > 2)
                        {
                            strPutDefault = strParams.Split('|')[2];
                        }

                        // Strips the prefixes and splits on ';'. Empty segments, such as one left
                        // by a trailing ';', are skipped below.
                        string value = strCallDefault.Replace("Call:", "");
                        string strPutKey = strPutDefault.Replace("Put:", "");
                        string[] Monthvalue = value.Split(';');
                        string[] MonthPutKey = strPutKey.Split(';');
                        // The put entry at the same index is applied to the month named in the
                        // call entry. The put entry's own month text is not compared.
                        for (int i = 0; i < Monthvalue.Length; i++)
                        {
                            if (Monthvalue[i] == "") continue;
                            // Each entry has its own try, so a malformed entry is logged and the
                            // remaining entries are still applied.
                            try
                            {
                                foreach (MonthSettingData month in monthSettingWindow.Collection_MonthSettingData)
                                {
                                    if (month.strMonth == Monthvalue[i].Split('@')[0])
                                    {
                                        // An empty value after '@' leaves that month's call (or
                                        // put) thresholds unchanged. Otherwise the text before '#'
                                        // is the upper bound and the text after it is the lower
                                        // bound.
                                        if (Monthvalue[i].Split('@')[1] != "")
                                        {
                                            month.strCalldUp = Monthvalue[i].Split('@')[1].Split('#')[0];
                                            month.strCalldDown = Monthvalue[i].Split('@')[1].Split('#')[1];
                                        }
                                        if (MonthPutKey[i].Split('@')[1] != "")
                                        {
                                            month.strPutdUp = MonthPutKey[i].Split('@')[1].Split('#')[0];
                                            month.strPutdDown = MonthPutKey[i].Split('@')[1].Split('#')[1];
                                        }
                                        // Stops at the first settings row whose month matches.
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        //處理兩個月價差IV上下線
                        string[] Key = strIVThreshold.Replace("IV:", "").Split(';');
                        for (int i = 0; i < Key.Length; i++)
                        {
                            if (Key[i] == "") continue;
                            try
                            {
                                string strKey = Key[i].Split('@')[0];
                                if (Key[i].Split('@')[1] == "") continue;
                                string strUp = Key[i].Split('@')[1].Split('#')[0];
                                string strDown = Key[i].Split('@')[1].Split('#')[1];
                                if (dic_Month2CrossMonthSettingData.ContainsKey(strKey))
                                {
                                    dic_Month2CrossMonthSettingData[strKey].strIVUp = strUp;
                                    dic_Month2CrossMonthSettingData[strKey].strIVDown = strDown;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If parsing fails outside the per-entry catches, WriteUserSetting is
                        // called before the error is logged.
                        WriteUserSetting();
                        Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                else
                {
                    // With no saved string for this key, WriteUserSetting is called with the
                    // settings just created.
                    WriteUserSetting();
                }
                // Subscribes one F2 spread symbol per adjacent pair. The underlying comes from the
                // front month's first put symbol, replaced by GetUnderlying_F's result when it
                // starts with "TC.S.".
                for (int i = 0; i < list_tmpMonth.Count - 1; i++)
                {
                    int ccI = i + 1;
                    string Underlying = "";
                    if (dic_Month2PutSymbolList.ContainsKey(list_tmpMonth[i]))
                    {
                        foreach (var item in dic_Month2PutSymbolList[list_tmpMonth[i]].ToList())
                        {
                            Underlying = TCoreAPI.Util.GetUnderlying(item);
                            if (!Underlying.StartsWith("TC.S.")) { break; }
                            else
                            {
                                Underlying = TCoreAPI.Util.GetUnderlying_F(item);
                                break;
                            }
                        }
                    }
                    string F2Symbol = GetF2Symbol(Underlying, list_tmpMonth[i], list_tmpMonth[ccI]);
                    // list_SubVolatility prevents subscribing the same symbol twice.
                    if (!list_SubVolatility.Contains(F2Symbol))
                    {
                        _quoteServices.SubGreeks(F2Symbol, "Volatility");
                        list_SubVolatility.Add(F2Symbol);
                    }
                }
                // Each month's underlying is taken from its first put symbol only, because every
                // branch below breaks after the first item.
                foreach (string strMonth in list_tmpMonth.ToList())
                {
                    if (dic_Month2PutSymbolList.ContainsKey(strMonth))
                    {
                        foreach (var item in dic_Month2PutSymbolList[strMonth].ToList())
                        {
                            string Underlying = TCoreAPI.Util.GetUnderlying(item);
                            string strEditlingValid = "";

                            if (!Underlying.StartsWith("TC.S."))
                            {
                                if (Underlying != "")
                                {
                                    // Prefixes the third dot segment with "U_". For example,
                                    // "P.Q.R.S" becomes "P.Q.U_R.S". String.Replace changes every
                                    // occurrence of that text, and with three or fewer segments
                                    // the value stays "".
                                    string[] strs = Underlying.Split('.');
                                    if (strs.Length > 3)
                                    {
                                        string UnderlyingType = strs[2];
                                        string UnderlyingTypeReplace = "U_" + UnderlyingType;
                                        strEditlingValid = Underlying.Replace(UnderlyingType, UnderlyingTypeReplace);
                                    }
                                }

                                // EditSpread is called before the duplicate check, so it runs even
                                // when the underlying is already subscribed.
                                EditSpread(strEditlingValid, Underlying);

                                if (list_SubVolatility.Contains(Underlying)) { break; }
                                _quoteServices.SubGreeks(Underlying, "Volatility");
                                list_SubVolatility.Add(Underlying);

                                break;
                            }
                            else
                            {
                                // For "TC.S." underlyings, the GetUnderlying_F result is both
                                // passed to EditSpread and subscribed.
                                string IDUnderlying = TCoreAPI.Util.GetUnderlying_F(item);
                                EditSpread(IDUnderlying, Underlying);
                                if (list_SubVolatility.Contains(IDUnderlying)) break;
                                _quoteServices.SubGreeks(IDUnderlying, "Volatility");
                                list_SubVolatility.Add(IDUnderlying);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 取得完整合約月
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <returns></returns>
        private string GetSymbolMonth(string strSymbol)
        {
            // Results are cached per symbol in dic_Symbol2Month, including empty ones.
            string res = "";
            if (dic_Symbol2Month.ContainsKey(strSymbol))
            {
                res = dic_Symbol2Month[strSymbol];
            }
            else
            {
                try
                {
                    // Contains matches "F2" anywhere in the symbol. A non-F2 symbol returns its
                    // fifth dot segment, or "" when it has fewer than five segments.
                    if (!strSymbol.Contains("F2"))
                    {
                        string[] strs = strSymbol.Split('.');
                        if (strs.Length > 4)
                        { res = strs[4]; }
                    }
                    else
                    {
                        // For "TC.F2.E.P.M1^P.M2", the segments give "M1^P" and "M2", so the
                        // result is "M1M2", the same form as the cross-month keys. With exactly
                        // five segments strs[5] throws, and the error is logged without caching.
                        string[] strs = strSymbol.Split('.');
                        if (strs.Length > 4)
                        { res = strs[4].Split('^')[0] + strs[5]; }
                    }
                    dic_Symbol2Month[strSymbol] = res;
                }
                catch (Exception ex)
                { Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }
            return res;
        }
        /// <summary>
        /// 取得顯示到達合約月
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <returns></returns>
        private string GetSymbolShowMonth(string strSymbol)
        {
            // Results are cached in dic_Symbol2ShowMonth. F2 symbols always yield "".
            string res = "";
            if (dic_Symbol2ShowMonth.ContainsKey(strSymbol))
            {
                res = dic_Symbol2ShowMonth[strSymbol];
            }
            else
            {
                try
                {
                    if (!strSymbol.Contains("F2"))
                    {
                        string[] strs = strSymbol.Split('.');
                        // Drops the first two characters of the fifth segment. For example,
                        // "abcd06" becomes "cd06". A segment shorter than two characters throws,
                        // and the error is logged without caching.
                        if (strs.Length > 4)
                        { res = strs[4].Remove(0, 2); }
                    }
                    dic_Symbol2ShowMonth[strSymbol] = res;
                }
                catch (Exception ex)
                { Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }
            return res;
        }
        /// <summary>
        /// 取得交易所
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <returns></returns>
        private string GetSymbolExchange(string strSymbol)
        {
            // Returns the third dot segment, or "" when the symbol has fewer than three segments.
            // Results are cached in dic_Symbol2Exchange.
            string res = "";
            if (dic_Symbol2Exchange.ContainsKey(strSymbol))
            {
                res = dic_Symbol2Exchange[strSymbol];
            }
            else
            {
                try
                {
                    string[] strs = strSymbol.Split('.');
                    if (strs.Length >= 3)
                    { res = strs[2]; }
                    dic_Symbol2Exchange[strSymbol] = res;
                }
                catch (Exception ex)
                { Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }
            return res;
        }
        /// <summary>
        /// 取得F2的symbol
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <returns></returns>
        private string GetF2Symbol(string strSymbol, string month, string month2)
        {
            string res = "";
            // The cache key is the underlying and the two months concatenated with no separator.
            if (dic_UnderlyingNMonth2F2Symbol.ContainsKey(strSymbol + month + month2))
            {
                res = dic_UnderlyingNMonth2F2Symbol[strSymbol + month + month2];
            }
            else
            {
                try
                {
                    // Needs at least five segments; otherwise "" is returned and cached. For
                    // example, underlying "a.b.E.P.x" with months M1 and M2 gives
                    // "TC.F2.E.P.M1^P.M2", which GetSymbolMonth turns back into "M1M2".
                    string[] strs = strSymbol.Split('.');
                    if (strs.Length > 4)
                    { res = "TC.F2." + strs[2] + "." + strs[3] + "." + month + "^" + strs[3] + "." + month2; }
                    dic_UnderlyingNMonth2F2Symbol[strSymbol + month + month2] = res;
                }
                catch (Exception ex)
                { Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }
            return res;
        }
        #endregion

    }
}
