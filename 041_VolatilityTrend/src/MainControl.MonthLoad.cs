/*
 * Handles a month or cross-month selection for the volatility chart. ChamgeMonthData takes the
 * newest queued request and drops the old subscriptions. It then fills the quote-grid rows and
 * chart labels for the chosen underlying, builds the session window and subscribes quotes, greeks,
 * minute K and volatility K. GetListDate and HasNightTrading turn the instrument's TradableTime
 * string into paired open/close lists, which IsDraw reads to decide whether a minute falls inside
 * a session; GetTotalMinutes sizes the line from the same string. IsReplenishTime fills gaps
 * between two bars through DoDraw, and the Sub/UnSub helpers wrap _quoteServices calls, logging
 * exceptions instead of throwing.
 */
using I4Framework;
using CommonServiceLocator;
using Newtonsoft.Json;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using static I4Framework.Define;


namespace VolatilityTrend
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 改月份事件流程
        /// </summary>
        private void ChamgeMonthData()
        {
            // Any exception here, including Pop on an empty stack or a month missing from
            // dic_Month2CallSymbolList, is logged and clears the three query flags; the stack
            // clear and UI re-enable after the try still run.
            try
            {
                // Only the most recently pushed request is handled; the Clear after the try
                // discards any earlier requests still on the stack.
                ChangeMonthData msgData = Stack_ChangeMonthData.Pop();
                UnSubnInit();
                int intTotalMin = 0;
                string strSubSymbol = "";
                string strSubSymbol2 = "";
                string interval = string.Empty;
                // The three query flags are raised before any work so the catch block can lower
                // them again if setup fails part-way.
                m_bIsQryMinKDataCustomSymbol = true;
                m_bIsQryMinKDataUnderlying = true;
                m_bIsQryVolData = true;
                // Starting high at MinValue and low at MaxValue lets the first price received
                // replace both.
                m_dDayHigh = Double.MinValue;
                m_dDayLow = Double.MaxValue;
                // An m_interval outside 1, 3, 5, 10, 15 and 30 leaves interval empty, so the pane
                // labels built below just show an empty segment.
                switch (m_interval)
                {
                    case 1:
                        interval = Func.GetResource("VolatilityTrend.UserControl2.k08", "一分鐘").ToString();
                        break;
                    case 5:
                        interval = Func.GetResource("VolatilityTrend.UserControl2.k11", "五分鐘").ToString();
                        break;
                    case 10:
                        interval = Func.GetResource("VolatilityTrend.UserControl2.k12", "十分鐘").ToString();
                        break;
                    case 15:
                        interval = Func.GetResource("VolatilityTrend.UserControl2.k13", "十五分鐘").ToString();
                        break;
                    case 30:
                        interval = Func.GetResource("VolatilityTrend.UserControl2.k14", "三十分鐘").ToString();
                        break;
                    case 3:
                        interval = Func.GetResource("VolatilityTrend.UserControl2.k10", "三分鐘").ToString();
                        break;
                }
                // Index 3 is the single-month mode, the same value VolatilityTrend_ShowWindow uses
                // to open monthSettingWindow; the cross-month grid's selection is cleared so only
                // one grid shows a selection.
                if (msgData.index == 3)//換月資金
                {
                    xMonthAnalysisGrid.CrossMonth_DataGrid.SelectedIndex = -1;
                    iSelectType = 1;
                    string strMonth = msgData.MsgData.Month;

                    m_strMonth = strMonth;
                    // Takes the first non-empty call symbol for the month; if every entry is
                    // empty, strSubSymbol ends as the last (empty) one and GetTotalMinutes and
                    // GetListDate later return early for it.
                    foreach (var symbol in dic_Month2CallSymbolList[strMonth])
                    {
                        strSubSymbol = symbol;
                        if (strSubSymbol != "")
                            break;
                    }
                    m_strSubCallSymbol = strSubSymbol;

                    #region 許價方式 改變為後台
                    var info = TCoreAPI.Util.GetInstrumentInfo(strSubSymbol);
                    string strFormat = "0";
                    int decimalLen = -1;
                    decimal decimalValue = 0;
                    // The number of decimal places in TickSize sets the third pane's Y format.
                    // Example: "0.05" gives decimalStr "0.05", '.' at index 1, length 4, so
                    // decimalLen = 4 - 1 - 1 = 2 and the format becomes "0.00".
                    if (Decimal.TryParse(info.TickSize, out decimalValue))
                    {
                        // decimal keeps the scale it was parsed with, so a TickSize of "0.50"
                        // still counts as two places.
                        string decimalStr = decimalValue.ToString();
                        if (decimalStr.IndexOf('.') > 0)
                        {
                            decimalLen = decimalStr.Length - decimalStr.IndexOf('.') - 1;
                        }
                        else
                        {
                            decimalLen = 0;
                        }
                    }

                    // A whole-number tick size (decimalLen 0) or an unparsable one (decimalLen -1)
                    // falls back to "0.00" rather than "0".
                    if (decimalLen > 0)
                    {
                        strFormat = strFormat + ".";
                        for (int i = 0; i < decimalLen; i++)
                        {
                            strFormat = strFormat + "0";
                        }
                    }
                    else
                    {
                        strFormat = "0.00";
                    }
                    chartGrid.SetYTextFormatting("ThirdPaneViewModel", strFormat);
                    #endregion

                    // The underlying row is built first but added to simpleQuoteGrid only after
                    // the future or placeholder row, so that row is listed ahead of it.
                    TargetData txdUnderliang = new TargetData();
                    txdUnderliang.strSymbol = TCoreAPI.Util.GetUnderlying(strSubSymbol);
                    txdUnderliang.strKey = "Underlying";
                    m_strUnderlying = txdUnderliang.strSymbol;
                    txdUnderliang.strSymbolName = TCoreAPI.Util.GetProductShowName(m_strUnderlying);
                    txdUnderliang.dtEndDate = GetEndDate(m_strUnderlying);
                    chartGrid.lbl_ProductName.Text = txdUnderliang.strSymbolName;
                    //Future
                    String Future = "";
                    string Str1 = "";
                    // For "TC.S." underlyings the future from GetUnderlying_F gets its own quote
                    // row, its own subscription, and its month appended to the product label.
                    if (m_strUnderlying.StartsWith("TC.S."))
                    {
                        txdUnderliang.strSymbolName = TCoreAPI.Util.GetSymbolName(m_strUnderlying);
                        Future = TCoreAPI.Util.GetUnderlying_F(strSubSymbol);
                        TargetData TargetData_Future = new TargetData();
                        TargetData_Future.strSymbol = Future;
                        TargetData_Future.strKey = "Future";
                        TargetData_Future.strSymbolName = TCoreAPI.Util.GetProductShowName(Future);
                        simpleQuoteGrid.Collection_TargerData.Add(TargetData_Future);
                        TargetData_Future.dtEndDate = GetEndDate(Future);
                        m_strFuture = Future;
                        this.list_SubSymbol.Add(m_strFuture);
                        chartGrid.lbl_ProductName.Text = chartGrid.lbl_ProductName.Text.ToString() + " " + GetSymbolShowMonth(Future);

                        Str1 = Func.GetResource("VolatilityTrend.UserControl2.k05", "合成期貨-標的價差變化").ToString();



                    }
                    else
                    {
                        // Otherwise the future is kept only in m_strFuture and is not subscribed;
                        // a blank "Hot" row holds its place in the grid.
                        Future = TCoreAPI.Util.GetUnderlying_F(strSubSymbol);
                        if (Future != "")
                        {
                            string[] FutureShortName = Future.Split('.');
                            // With four or more dot-separated parts, the third part gets a "U_"
                            // prefix, e.g. "A.B.C.D" becomes "A.B.U_C.D"; String.Replace changes
                            // every occurrence of that text, not only the third part.
                            if (FutureShortName.Length > 3)
                            {
                                string FutureMonth = FutureShortName[2];
                                string newFutureMonth = "U_" + FutureMonth;
                                Future = Future.Replace(FutureMonth, newFutureMonth);
                            }
                        }
                        m_strFuture = Future;
                        TargetData TargetData_Future = new TargetData();
                        TargetData_Future.strSymbol = "";//不顯示遠期
                        TargetData_Future.strSymbolName = "--";
                        TargetData_Future.strKey = "Hot";
                        simpleQuoteGrid.Collection_TargerData.Add(TargetData_Future);
                        Str1 = Func.GetResource("VolatilityTrend.UserControl2.k05", "合成期貨-標的價差變化").ToString();


                    }
                    simpleQuoteGrid.Collection_TargerData.Add(txdUnderliang);



                    // Cleared on each month change so counts from the previous symbol are not
                    // carried over.
                    dic_LastUnderlyingHistoryCount.Clear();
                    // The volatility K source is the underlying itself, or for "TC.S." the future;
                    // the Contains check keeps the list free of duplicates.
                    if (!m_strUnderlying.StartsWith("TC.S."))
                    {
                        if (!list_SubVolatility1MK.Contains(m_strUnderlying))
                        {
                            list_SubVolatility1MK.Add(m_strUnderlying);
                        }
                    }
                    else
                    {
                        if (!list_SubVolatility1MK.Contains(m_strFuture))
                        {
                            list_SubVolatility1MK.Add(m_strFuture);
                        }
                    }
                    // Both the call symbol and the underlying are queued for quote subscription in
                    // the loop after the branches.
                    list_SubSymbol.Add(strSubSymbol);
                    list_SubSymbol.Add(txdUnderliang.strSymbol);

                    // Slot 1 of each pane gets "name exchange ,interval ,VIX" and slot 5 gets the
                    // spread caption chosen above.
                    chartGrid.SetLableContent("FirstPaneViewModel", 1, txdUnderliang.strSymbolName + " " + GetSymbolExchange(txdUnderliang.strSymbol) + " ," + interval + " ," + Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString());
                    chartGrid.SetLableContent("FirstPaneViewModel", 5, Str1);

                    chartGrid.SetLableContent("SecondPaneViewModel", 1, txdUnderliang.strSymbolName + " " + GetSymbolExchange(txdUnderliang.strSymbol) + " ," + interval + " ," + Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString());
                    chartGrid.SetLableContent("SecondPaneViewModel", 5, Str1);

                    chartGrid.SetLableContent("ThirdPaneViewModel", 1, txdUnderliang.strSymbolName + " " + GetSymbolExchange(txdUnderliang.strSymbol) + " ," + interval + " ," + Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString());
                    chartGrid.SetLableContent("ThirdPaneViewModel", 5, Str1);


                    this.chartGrid.ChangeSeriesName("FirstPaneViewModel", "Line4", Func.GetResource("VolatilityTrend.UserControl2.k03", "標的漲幅").ToString());
                    this.chartGrid.ChangeSeriesName("FirstPaneViewModel", "Line1", Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString());
                    this.chartGrid.ChangeSeriesName("FirstPaneViewModel", "Volumn", Func.GetResource("VolatilityTrend.UserControl2.k02", "成交量").ToString());

                    this.chartGrid.ChangeSeriesName("SecondPaneViewModel", "Line1", Func.GetResource("VolatilityTrend.UserControl2.k06", "Calld").ToString());
                    this.chartGrid.ChangeSeriesName("SecondPaneViewModel", "Line4", Func.GetResource("VolatilityTrend.UserControl2.k07", "Putd").ToString());

                    this.chartGrid.ChangeSeriesName("ThirdPaneViewModel", "Line1", Str1);
                }
                else if (msgData.index == (int)WindowMode.Calendarspread)//跨月資金
                {
                    monthAnalysisGrid.Month_DataGrid.SelectedIndex = -1;
                    iSelectType = 2;
                    TCoreService.DataObject msg = msgData.MsgData;
                    // Month is expected as "first-second"; with no '-' the [1] index throws and
                    // the catch handles it.
                    string strMonth = msg.Month.Split('-')[0];
                    string strMonth2 = msg.Month.Split('-')[1];
                    this.m_strMonth = strMonth;
                    this.m_strMonth2 = strMonth2;


                    // Same first-non-empty search as the single-month branch, done once per month.
                    foreach (var symbol in dic_Month2CallSymbolList[strMonth])
                    {
                        strSubSymbol = symbol;
                        if (strSubSymbol != "")
                            break;
                    }
                    foreach (var symbol in dic_Month2CallSymbolList[strMonth2])
                    {
                        strSubSymbol2 = symbol;
                        if (strSubSymbol2 != "")
                            break;
                    }


                    this.m_strSubCallSymbol = strSubSymbol;
                    this.m_strSubCallSymbol2 = strSubSymbol2;

                    #region 報價方式修改為Option Service
                    TargetData txdUnderliang = new TargetData();
                    txdUnderliang.strSymbol = TCoreAPI.Util.GetUnderlying(strSubSymbol);
                    txdUnderliang.strKey = "Underlying";
                    m_strUnderlying = txdUnderliang.strSymbol;
                    txdUnderliang.strSymbolName = TCoreAPI.Util.GetProductShowName(m_strUnderlying);
                    txdUnderliang.dtEndDate = GetEndDate(m_strUnderlying);

                    TargetData txdUnderliang2 = new TargetData();
                    txdUnderliang2.strSymbol = TCoreAPI.Util.GetUnderlying(strSubSymbol2);
                    txdUnderliang2.strKey = "Underlying2";
                    m_strUnderlying2 = txdUnderliang2.strSymbol;
                    txdUnderliang2.strSymbolName = TCoreAPI.Util.GetProductShowName(m_strUnderlying2);
                    txdUnderliang2.dtEndDate = GetEndDate(m_strUnderlying2);
                    chartGrid.lbl_ProductName.Text = txdUnderliang.strSymbolName;
                    chartGrid.lbl_ProductName.Text = chartGrid.lbl_ProductName.Text + " / " + GetSymbolShowMonth(m_strUnderlying2);
                    //Future
                    String Future = "";
                    String Future2 = "";
                    String Str1 = "";
                    // For "TC.S." both futures get quote rows and subscriptions, and the product
                    // label is rebuilt as the symbol name plus both future months.
                    if (m_strUnderlying.StartsWith("TC.S."))
                    {


                        txdUnderliang.strSymbolName = TCoreAPI.Util.GetSymbolName(m_strUnderlying);
                        // Both underlying rows take their name from m_strUnderlying, the first
                        // month's underlying.
                        txdUnderliang2.strSymbolName = TCoreAPI.Util.GetSymbolName(m_strUnderlying);
                        chartGrid.lbl_ProductName.Text = txdUnderliang2.strSymbolName;

                        Future = TCoreAPI.Util.GetUnderlying_F(strSubSymbol);

                        TargetData TargetData_Future = new TargetData();
                        TargetData_Future.strSymbol = Future;
                        TargetData_Future.strKey = "Future";
                        TargetData_Future.strSymbolName = TCoreAPI.Util.GetProductShowName(Future);
                        TargetData_Future.dtEndDate = GetEndDate(Future);
                        m_strFuture = Future;
                        simpleQuoteGrid.Collection_TargerData.Add(TargetData_Future);
                        this.list_SubSymbol.Add(Future);

                        Future2 = TCoreAPI.Util.GetUnderlying_F(strSubSymbol2);
                        TargetData TargetData_Future2 = new TargetData();
                        TargetData_Future2.strSymbol = Future2;
                        TargetData_Future2.strKey = "Future2";
                        TargetData_Future2.strSymbolName = TCoreAPI.Util.GetProductShowName(Future2);
                        TargetData_Future2.dtEndDate = GetEndDate(Future2);
                        m_strFuture2 = Future2;
                        simpleQuoteGrid.Collection_TargerData.Add(TargetData_Future2);
                        this.list_SubSymbol.Add(Future2);
                        //標的期貨
                        chartGrid.lbl_ProductName.Text = chartGrid.lbl_ProductName.Text.ToString() + " " + GetSymbolShowMonth(Future) + " / " + GetSymbolShowMonth(Future2);
                       

                        Str1 = Func.GetResource("VolatilityTrend.UserControl2.k05", "合成期貨-標的價差變化").ToString();

                    }
                    else
                    {
                        // The non-"TC.S." path subscribes no future; only the blank "Hot"
                        // placeholder row is added.
                        TargetData TargetData_Future = new TargetData();
                        TargetData_Future.strSymbol = "";//不顯示遠期
                        TargetData_Future.strSymbolName = "--";
                        TargetData_Future.strKey = "Hot";
                        simpleQuoteGrid.Collection_TargerData.Add(TargetData_Future);
                        Str1 = Func.GetResource("VolatilityTrend.UserControl2.k051", "主力-標的價差變化").ToString();
                      

                    }
                    
                    // Reassigning here means that in the non-"TC.S." path both future fields end
                    // up empty, since Future and Future2 were never set there.
                    m_strFuture = Future;
                    m_strFuture2 = Future2;

                    #region 許價方式 改變為固定
                    // Unlike single-month mode, the third pane's Y format is fixed at two decimals
                    // and not taken from the tick size.
                    chartGrid.SetYTextFormatting("ThirdPaneViewModel", "0.00");
                    #endregion

                    // The spread symbol from GetF2Symbol and both legs are queued for volatility
                    // K: the two underlyings normally, the two futures for "TC.S.". Duplicates are
                    // skipped.
                    if (!m_strUnderlying.StartsWith("TC.S."))
                    {
                        string F2Symbol = GetF2Symbol(m_strUnderlying, m_strMonth, m_strMonth2);
                        if (!list_SubVolatility1MK.Contains(F2Symbol))
                        {
                            list_SubVolatility1MK.Add(F2Symbol);
                        }
                        if (!list_SubVolatility1MK.Contains(m_strUnderlying))
                        {
                            list_SubVolatility1MK.Add(m_strUnderlying);
                        }
                        if (!list_SubVolatility1MK.Contains(m_strUnderlying2))
                        {
                            list_SubVolatility1MK.Add(m_strUnderlying2);
                        }
                    }
                    else
                    {
                        string F2Symbol = GetF2Symbol(m_strFuture, m_strMonth, m_strMonth2);
                        if (!list_SubVolatility1MK.Contains(F2Symbol))
                        {
                            list_SubVolatility1MK.Add(F2Symbol);
                        }
                        if (!list_SubVolatility1MK.Contains(m_strFuture))
                        {
                            list_SubVolatility1MK.Add(m_strFuture);
                        }
                        if (!list_SubVolatility1MK.Contains(m_strFuture2))
                        {
                            list_SubVolatility1MK.Add(m_strFuture2);
                        }
                    }
                    list_SubSymbol.Add(strSubSymbol);
                    list_SubSymbol.Add(txdUnderliang.strSymbol);
                    simpleQuoteGrid.Collection_TargerData.Add(txdUnderliang);
                    // The second underlying gets a quote row and a subscription only outside
                    // "TC.S.", where it differs from the first.
                    if (!m_strUnderlying.StartsWith("TC.S."))
                    {
                        simpleQuoteGrid.Collection_TargerData.Add(txdUnderliang2);
                        list_SubSymbol.Add(txdUnderliang2.strSymbol);
                    }
                    this.chartGrid.SetLableContent("FirstPaneViewModel", 1, txdUnderliang.strSymbolName + " " + GetSymbolExchange(txdUnderliang.strSymbol) + " ," + interval + " ," + Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString());
                    this.chartGrid.SetLableContent("FirstPaneViewModel", 5, Str1);
                   


                    this.chartGrid.SetLableContent("SecondPaneViewModel", 1, txdUnderliang.strSymbolName + " " + GetSymbolExchange(txdUnderliang.strSymbol) + " ," + interval + " ," + Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString());
                    this.chartGrid.SetLableContent("SecondPaneViewModel", 5, Str1);
                 


                    // The third pane is labelled with the second month's underlying while the
                    // first two use the first month's.
                    this.chartGrid.SetLableContent("ThirdPaneViewModel", 1, txdUnderliang2.strSymbolName + " " + GetSymbolExchange(txdUnderliang2.strSymbol) + " ," + interval + " ," + Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString());
                    this.chartGrid.SetLableContent("ThirdPaneViewModel", 5, Str1);

                    this.chartGrid.ChangeSeriesName("FirstPaneViewModel", "Line1", Func.GetResource("VolatilityTrend.UserControl2.k09", "遠期波動率").ToString() + " " + m_strMonth + "/" + m_strMonth2);
                    this.chartGrid.ChangeSeriesName("SecondPaneViewModel", "Line4", Func.GetResource("VolatilityTrend.UserControl2.k03", "標的漲幅").ToString());
                    this.chartGrid.ChangeSeriesName("SecondPaneViewModel", "Line1", Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString());
                    this.chartGrid.ChangeSeriesName("SecondPaneViewModel", "Volumn", Func.GetResource("VolatilityTrend.UserControl2.k02", "成交量").ToString());
                    this.chartGrid.ChangeSeriesName("ThirdPaneViewModel", "Line1", Func.GetResource("VolatilityTrend.UserControl2.k01", "VIX").ToString());
                    this.chartGrid.ChangeSeriesName("ThirdPaneViewModel", "Line4", Func.GetResource("VolatilityTrend.UserControl2.k03", "標的漲幅").ToString());
                    this.chartGrid.ChangeSeriesName("ThirdPaneViewModel", "Volumn", Func.GetResource("VolatilityTrend.UserControl2.k02", "成交量").ToString());

                }

                // The grid's symbol column header names the reference leg: the main contract
                // normally, the synthetic future for "TC.S." underlyings.
                if (!m_strUnderlying.StartsWith("TC.S."))
                {
                    this.simpleQuoteGrid.DataGridTextColumn_SymbolName.Header = Func.GetResource("VolatilityTrend.Underlying.k011", "主力").ToString() + "/" + Func.GetResource("VolatilityTrend.Underlying.k013", "標的").ToString();
                }
                else
                {
                    this.simpleQuoteGrid.DataGridTextColumn_SymbolName.Header = Func.GetResource("VolatilityTrend.Underlying.k012", "合成期貨").ToString() + "/" + Func.GetResource("VolatilityTrend.Underlying.k013", "標的").ToString();
                }
                // 計算本日時間有幾分鐘
                InitLine();
                // GetListDate must run before drawing starts, since IsDraw reads the open/close
                // lists it fills.
                GetListDate();

                // The total from the tradable sessions is passed to InitLineLast.
                intTotalMin = GetTotalMinutes();

                InitLineLast(intTotalMin);
                ResetVisible();

                // Iterates a snapshot because the loop appends user-defined symbols to
                // list_SubSymbol; enumerating the live list while adding would throw. Symbols
                // added here are not visited again in this pass.
                foreach (var strCustomSymbol in this.list_SubSymbol.ToList())
                {
                    string strVolKSymbol = "";
                    _quoteServices.SubSymbol(strCustomSymbol);
                    // Symbols containing ".F." also get a user-defined topic and volatility
                    // greeks; the timestamp in the topic name makes each month change produce a
                    // new name, down to the millisecond.
                    if (strCustomSymbol.Contains(".F."))
                    {
                        strVolKSymbol = String.Format("UD.AEQ.{0}.{1}", strCustomSymbol, DateTime.Now.ToString("yyyyMMddhhmmssfff"));
                        string strUserDefine = String.Format("TargetSymbol={0};RTHV=1,20", strCustomSymbol);
                        _quoteServices.SubUserDefine(strVolKSymbol, strUserDefine);
                        // The generated topic is kept in list_SubSymbol alongside the plain
                        // symbols.
                        this.list_SubSymbol.Add(strVolKSymbol);
                        _quoteServices.SubGreeks(strCustomSymbol, "Volatility");
                    }
                    else
                        _quoteServices.SubGreeks(strCustomSymbol, "");

                    UpdateTargetData(strCustomSymbol);

                    Func.SystemLogger(LogStatus.INFO, this, $"SubSymbol:{strCustomSymbol}, UserDefineSymbol:{strVolKSymbol}");
                }
                // Minute K, spread and volatility K subscriptions are deferred until the
                // dispatcher is idle, after the quote subscriptions above have been sent.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                {
                    SubSymbol1MK(m_strUnderlying, 1);
                    this.list_SubSymbol1MK.Add(m_strUnderlying);

                    // SubSpreadQuote is only requested in single-month mode.
                    if (iSelectType == 1)
                    {
                        SubSpreadQuote(1);
                    }

                    if (!m_strUnderlying.StartsWith("TC.S.") && iSelectType == 2)
                    {
                        SubSymbol1MK(m_strUnderlying2, 1);
                        this.list_SubSymbol1MK.Add(m_strUnderlying2);
                    }
                    // Snapshot again, so SubVolK runs over the list as it stands when this
                    // delegate executes.
                    foreach (var VolSymbol in this.list_SubVolatility1MK.ToList())
                    {
                        SubVolK(VolSymbol, nDays);
                    }

                });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                this.m_bIsQryMinKDataCustomSymbol = false;
                this.m_bIsQryMinKDataUnderlying = false;
                this.m_bIsQryVolData = false;
            }


  

            // Clearing after the Pop drops every request queued while this one was being handled.
            this.Stack_ChangeMonthData.Clear();

            // Re-enables both month grids and the panel at idle priority; this runs even when the
            // try block failed.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
            {
                monthAnalysisGrid.Month_DataGrid.IsHitTestVisible = true;
                xMonthAnalysisGrid.CrossMonth_DataGrid.IsHitTestVisible = true;
                stackPanel.IsEnabled = true;
            });
        }

        private int GetTotalMinutes()
        {
            // With no call symbol there is no TradableTime to read, so a fixed 100 is returned.
            if (m_strSubCallSymbol == "")
                return 100;
            var info = TCoreAPI.Util.GetInstrumentInfo(m_strSubCallSymbol);
            var sessions = info.TradableTime.Split(';');
            int intTotalMin = 0;
            Func.SystemLogger(LogStatus.INFO, this, m_strUnderlying + " info.TradableTime = " + info.TradableTime);

            foreach (var ss in sessions)
            {
                var times = ss.Split('~');
                int open = 0;
                // A session with no "~" leaves times[1] out of range and throws. Nothing in this
                // method catches that.
                int.TryParse(times[0].Replace(":", ""), out open);
                int end = 0;
                int.TryParse(times[1].Replace(":", ""), out end);
                // Each "HH:mm" becomes HHmm and then minutes since midnight. Example:
                // "08:45~13:45" gives open 845 and end 1345, so (13*60+45) - (8*60+45) = 825 - 525
                // = 300 minutes.
                intTotalMin += ((end / 100) * 60 + (end % 100)) - ((open / 100) * 60 + open % 100);
            }
            // The summed session minutes are doubled; 300 above returns 600.
            return intTotalMin * 2;
        }

        /// <summary>
        /// Reports night trading when any session in TradableTime starts after hour 10, read from
        /// the first two characters; e.g. "15:00~05:00" gives 15. A parse failure is logged and
        /// treated as no night trading.
        /// </summary>
        private bool HasNightTrading(string strSymbol)
        {
            try
            {
                var info = TCoreAPI.Util.GetInstrumentInfo(strSymbol);
                var arrSessions = info.TradableTime.Split(';');
                foreach (var objSession in arrSessions)
                {
                    int iHour = int.Parse(objSession.Substring(0, 2));
                    if (iHour > 10)
                    {
                        return true;
                    }
                }
            }
            catch (Exception objExcpetion)
            {
                WriteLog(objExcpetion.ToString(), true);
            }

            return false;
        }

        /// <summary>
        /// 確認交易日
        /// </summary>
        /// <param name="objCurrentDay"></param>
        /// <param name="iDays">下一個交易日為正號,前一個交易日為負號</param>
        /// <returns></returns>
        private DateTime AddTradingDate(DateTime objCurrentDay, int iDays)
        {
            // The first step is always taken, so the result is never objCurrentDay itself; the
            // loop then keeps stepping in the same direction while IsHoliday reports the yyyyMMdd
            // date as a holiday for m_strSubCallSymbol.
            objCurrentDay = objCurrentDay.AddDays(iDays);

            // Dates are passed as Year*10000 + Month*100 + Day, which yields the eight-digit
            // yyyyMMdd form.
            for (var iDate = objCurrentDay.Year * 10000 + objCurrentDay.Month * 100 + objCurrentDay.Day; _quoteServices.IsHoliday(iDate.ToString(), m_strSubCallSymbol);
                iDate = objCurrentDay.Year * 10000 + objCurrentDay.Month * 100 + objCurrentDay.Day)
            {
                objCurrentDay = objCurrentDay.AddDays(iDays);
            }

            return objCurrentDay;
        }

        /// <summary>
        /// Appends open and close times for the sessions of the last two trading days to
        /// m_arrListOpenTime and m_arrListCloseTime, keeping the two lists index-aligned for
        /// IsDraw.
        /// </summary>
        private void GetListDate()
        {
            try
            {
                if (m_strSubCallSymbol == "")
                    return;
                var info = TCoreAPI.Util.GetInstrumentInfo(m_strSubCallSymbol);
                var sessions = info.TradableTime.Split(';');
                var hasNightTrading = HasNightTrading(m_strSubCallSymbol);
                // Number of trading days collected.
                int preDay = 2;
                var curTime = DateTime.Today;
                // DateTime.Parse yields an unspecified-kind value, which ToLocalTime treats as
                // UTC, so resetTime and the session times below are shifted by the local UTC
                // offset.
                var resetTime = DateTime.Parse($"{DateTime.Today:yyyy/MM/dd} {info.ResetTime}:00").ToLocalTime();

                // After the reset time a night-trading product is already on the next trading day;
                // a day-only product before its reset time is still on the previous trading day.
                if (hasNightTrading && (DateTime.Now > resetTime))
                {
                    curTime = AddTradingDate(curTime, 1);
                }
                else if (!hasNightTrading && resetTime > DateTime.Now)
                {
                    curTime = AddTradingDate(curTime, -1);
                }

                for (int i = preDay; i > 0; i--)
                {
                    // The first pass uses curTime as is; each later pass starts one calendar day
                    // earlier, and holidays are skipped below.
                    if (i < preDay)
                        curTime = curTime.AddDays(-1);

                    foreach (var ss in sessions)
                    {
                        var times = ss.Split('~');
                        long iDate = curTime.Year * 10000 + curTime.Month * 100 + curTime.Day;
                        // Walks back over holidays before building each session, so every session
                        // lands on a trading day.
                        while (_quoteServices.IsHoliday(iDate.ToString(), m_strSubCallSymbol))
                        {
                            curTime = curTime.AddDays(-1);
                            iDate = curTime.Year * 10000 + curTime.Month * 100 + curTime.Day;
                        }
                        var openTime = DateTime.Parse($"{curTime:yyyy-MM-dd} {times[0]}:00").ToLocalTime();
                        m_arrListOpenTime.Add(openTime);
                        var closeTime = DateTime.Parse($"{curTime:yyyy-MM-dd} {times[1]}:00").ToLocalTime();
                        m_arrListCloseTime.Add(closeTime);
                    }
                }
                // Sorting puts both lists in time order; the open and close lists are sorted
                // separately.
                m_arrListOpenTime.Sort();
                m_arrListCloseTime.Sort();

                // For night trading the latest open/close pair is moved to the front, re-dated to
                // the trading day before curTime, and the list keeps its length through the paired
                // Insert and RemoveAt.
                if (hasNightTrading)
                {
                    curTime = AddTradingDate(curTime, -1);

                    var yTime = m_arrListOpenTime[m_arrListOpenTime.Count - 1];
                    // TimeSpan.Days truncates toward zero, so this moves yTime by whole days onto
                    // curTime's date while keeping its time of day.
                    yTime = yTime.AddDays((curTime - yTime).Days);
                    m_arrListOpenTime.Insert(0, yTime);
                    m_arrListOpenTime.RemoveAt(m_arrListOpenTime.Count - 1);

                    yTime = m_arrListCloseTime[m_arrListCloseTime.Count - 1];
                    yTime = yTime.AddDays((curTime - yTime).Days);

                    // When the moved close is earlier than the first open, the session runs past
                    // midnight, so the close is pushed to the next day.
                    if (m_arrListOpenTime[0] > yTime)
                    {
                        yTime = yTime.AddDays(1);
                    }

                    m_arrListCloseTime.Insert(0, yTime);
                    m_arrListCloseTime.RemoveAt(m_arrListCloseTime.Count - 1);
                }

                WriteLog($"GetListDate() TradableTime:{info.TradableTime}, ResetTime:{resetTime}");
                // Logs each open/close pair as it will be used by IsDraw.
                for (int i = 0; i < m_arrListOpenTime.Count; i++)
                {
                    WriteLog($"GetListDate() ListOpenTime:{m_arrListOpenTime[i]} -> ListCloseTime:{m_arrListCloseTime[i]}");
                }
            }
            catch (Exception objExcpetion)
            {
                WriteLog(objExcpetion.Message + Environment.NewLine + objExcpetion.StackTrace, true);
            }
        }


        /// <summary>
        /// 系統Log紀錄
        /// </summary>
        /// <param name="strMeg"></param>
        /// <param name="bIsException">是否為例外,true = 例外,false = 訊息</param>
        private void WriteLog(string strMeg, bool bIsException = false)
        {
            I4Framework.Define.LogStatus objLogLevel = LogStatus.INFO;
            if (bIsException)
            {
                objLogLevel = LogStatus.ERROR;
            }

            // A null m_classTypeInfo gives an empty code inside the brackets.
            Func.SystemLogger(objLogLevel, this, $"[{m_classTypeInfo?.Code}]{strMeg}");
        }
        #endregion


        private DateTime GetEndDate(string strSymbol)
        {
            // The default DateTime is returned when the expiration string is empty, too short or
            // unparsable.
            DateTime strEndDate = new DateTime();
            try
            {
                string strEndDateTime = _quoteServices.GetExpirationDate(strSymbol);
                Func.SystemLogger(LogStatus.INFO, this, " GetEndDate Symbol=" + strSymbol + " Enddate = " + strEndDateTime);

                if (strEndDateTime == "")
                    return strEndDate;
                // Expects yyyyMMdd; it is rewritten as yyyy/MM/dd before parsing. Fewer than eight
                // characters makes Substring throw, which the catch logs.
                strEndDateTime = strEndDateTime.Substring(0, 4) + "/" + strEndDateTime.Substring(4, 2) + "/" + strEndDateTime.Substring(6, 2);
                DateTime.TryParse(strEndDateTime, out strEndDate);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return strEndDate;
        }

        #region 訂閱近一個工作天數的1分K
        private void SubSymbol1MK(string strSymbol, int iDays = 1)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, " Hash " + this.GetHashCode().ToString() + " SubSymbol1MK Symbol = " + strSymbol);
                // Both numeric arguments are fixed at 1 whatever iDays is.
                _quoteServices.SubMinK(strSymbol, 1, 1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 訂閱近一個工作天數的VolK
        private void SubVolK(string strSymbol, int iDays = 1)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, " Hash " + this.GetHashCode().ToString() + " SubVolK Symbol = " + strSymbol);
                _quoteServices.SubVolK(strSymbol, 1, 1);
                // The symbol is recorded only after SubVolK returns without throwing, so a failed
                // subscription is not listed.
                this.list_unSubVolTopic.Add(strSymbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 取消無用得訂閱
        private void UnSubSymbol1MK(string strSymbol, int iDays = 1)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, " Hash " + this.GetHashCode().ToString() + " UnSubSubSymbol1MK Symbol = " + strSymbol);
                _quoteServices.UnSubMinK(strSymbol, 1, 1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void UnSubVolK(string strSymbol, int iDays = 1)
        {
            try
            {
                // An empty symbol is ignored without calling the service.
                if (strSymbol == "")
                {
                    return;
                }
                Func.SystemLogger(LogStatus.DEBUG, this, " Hash " + this.GetHashCode().ToString() + " UnSubVolK Symbol = " + strSymbol);
                _quoteServices.UnSubVolK(strSymbol, 1, 1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 開啟視窗

        public void VolatilityTrend_ShowWindow(int nUserControlIndex)
        {
            try
            {

                // 3 opens the single-month settings window and WindowMode.Calendarspread the
                // cross-month one, matching the two branches of ChamgeMonthData; other values do
                // nothing.
                if (nUserControlIndex == 3)
                {
                    monthSettingWindow.Owner = Application.Current.MainWindow;
                    monthSettingWindow.Icon = Application.Current.MainWindow.Icon;
                    monthSettingWindow.Show();
                }
                else if (nUserControlIndex == (int)WindowMode.Calendarspread)
                {
                    crossMonthSettingWindow.Owner = Application.Current.MainWindow;
                    crossMonthSettingWindow.Icon = Application.Current.MainWindow.Icon;
                    crossMonthSettingWindow.Show();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        #endregion
        /// <summary>
        /// 判斷是否要畫線
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        private bool IsDraw(DateTime dateTime)
        {
            bool blDraw = false;
            DateTime newDate = new DateTime();
            // The time is truncated to the minute, then tested against each index-aligned
            // open/close pair. The first minute of a session is excluded and the close is
            // included: open 08:45, close 13:45 draws 08:46 through 13:45.
            if (DateTime.TryParse(dateTime.ToString("yyyy/MM/dd HH:mm"), out newDate))
            {
                for (int i = 0; i < m_arrListOpenTime.Count; i++)
                {
                    if (newDate >= m_arrListOpenTime[i].AddMinutes(1) && newDate <= m_arrListCloseTime[i])
                    {
                        blDraw = true;
                        break;
                    }
                }
            }
            return blDraw;
        }
        /// <summary>
        /// Only when m_type is 4, draws a filler point with the given values at each m_interval
        /// boundary strictly between the two times. A zero m_interval throws in the modulo, and the
        /// catch logs it.
        /// </summary>
        private void IsReplenishTime(DateTime NewdateTime, DateTime OlddateTime, string strKey, Int64 Value = 0, Double dbValue = 0)
        {
            try
            {

                NewdateTime = DateTime.Parse(NewdateTime.ToString("yyyy/MM/dd HH:mm"));
                OlddateTime = DateTime.Parse(OlddateTime.ToString("yyyy/MM/dd HH:mm"));
                TimeSpan ts = NewdateTime - OlddateTime;
                //補上根據時間線補數值
                if (m_type == 4)
                {
                    // The old time is rounded up and the new time down to interval boundaries.
                    // Example: m_interval 5, old 09:02, new 09:18 gives 09:05 and 09:15.
                    int iStart = OlddateTime.Minute % m_interval;
                    if (iStart != 0)//等於0不需補分鐘
                    {
                        OlddateTime = OlddateTime.AddMinutes(m_interval - iStart);
                    }

                    int iEnd = NewdateTime.Minute % m_interval;
                    if (iEnd != 0)//等於0不需補分鐘
                    {
                        NewdateTime = NewdateTime.AddMinutes(-1 * iEnd);
                    }


                    DateTime newDateTime = new DateTime();

                    int addMin = m_interval;
                    // Continuing the example, the loop draws 09:10 and stops at 09:15, because the
                    // new bar's own boundary is not filled here.
                    while (OlddateTime.AddMinutes(addMin) < NewdateTime && newDateTime < NewdateTime)
                    {
                        newDateTime = OlddateTime.AddMinutes(addMin);
                        DoDraw(strKey, newDateTime, Value, dbValue, 0);

                        addMin += m_interval;
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return;
        }
    }
}
