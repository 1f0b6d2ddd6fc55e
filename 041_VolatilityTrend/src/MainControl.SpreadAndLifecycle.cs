/*
 * Builds the spread-quote subscriptions and manages the control's load, unload and reload
 * lifecycle. SubSpreadQuote and EditSpread use the same "TC.SP.Algo.volatilitytrend." symbol
 * naming. SubSpreadQuote records each symbol in list_unSubVolTopic, and Dispose, ResetScale and
 * TopicPublish later drain that list by publishing an unsubscribe topic for each entry. Unloading
 * does not stop services at once: it starts a one-shot timer. A Loaded event that arrives before
 * the timer fires cancels it and skips re-initialisation. ChangeTab rebuilds the per-month call
 * and put symbol sets that the month-change timer works from.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;
using IQuoteService = Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService;
using static I4Framework.Define;
namespace VolatilityTrend
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region 變數定義
        /// <summary>
        /// Static brushes, so every MainControl instance shares one brush per series.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush brush_vix = new System.Windows.Media.BrushConverter().ConvertFromString("#368cbf") as System.Windows.Media.SolidColorBrush;
        private static System.Windows.Media.SolidColorBrush brush_underlyingChange = new System.Windows.Media.BrushConverter().ConvertFromString("#e0474c") as System.Windows.Media.SolidColorBrush;
        private static System.Windows.Media.SolidColorBrush brush_calld = new System.Windows.Media.BrushConverter().ConvertFromString("#F15A57") as System.Windows.Media.SolidColorBrush;
        private static System.Windows.Media.SolidColorBrush brush_putd = new System.Windows.Media.BrushConverter().ConvertFromString("#63b931") as System.Windows.Media.SolidColorBrush;
        private static System.Windows.Media.SolidColorBrush brush_priceChange = new System.Windows.Media.BrushConverter().ConvertFromString("#F7B733") as System.Windows.Media.SolidColorBrush;

        /// <summary>
        /// Returns true when both times fall in the same bar of m_interval minutes. This only
        /// happens when m_type is 4; any other type, or an exception, gives false.
        /// </summary>
        private bool IsSameTime(DateTime NewdateTime, DateTime OlddateTime)
        {
            bool bIsSameTime = false;
            try
            {
                // A time exactly on :00 seconds is moved back one minute, so a tick stamped
                // 10:05:00 counts toward the bar that closes at 10:05 and not the next one.
                if (NewdateTime.Second == 0)
                {
                    NewdateTime = NewdateTime.AddMinutes(-1);
                }
                if (OlddateTime.Second == 0)
                {
                    OlddateTime = OlddateTime.AddMinutes(-1);
                }
                // Formatting to minutes and parsing back drops the seconds. 10:03:30 becomes
                // 10:03.
                string strDateTimeN = NewdateTime.ToString("yyyy-MM-dd HH:mm");
                string strDateTimeO = OlddateTime.ToString("yyyy-MM-dd HH:mm");

                DateTime DtN = DateTime.Parse(strDateTimeN);
                DateTime DtO = DateTime.Parse(strDateTimeO);

                if (m_type == 4)
                {
                    if (m_interval == 1)
                    {
                        if (DtN == DtO)
                        {
                            bIsSameTime = true;
                        }
                    }
                    else
                    {
                        // Times more than m_interval minutes apart are rejected before the slot
                        // test. The slot test compares only minutes within the hour, so without
                        // this check 10:03 and 11:03 would match.
                        TimeSpan ts = DtO - DtN;
                        if (Math.Abs(ts.TotalMinutes) > m_interval)
                        {
                            bIsSameTime = false;
                            return bIsSameTime;
                        }
                        // Slot index is minute / m_interval, lowered by one on an exact multiple,
                        // so each slot covers (k*n, (k+1)*n]. With m_interval 5, minutes 3 and 5
                        // both give slot 0, minute 6 gives slot 1, and minute 0 gives the last
                        // slot of the prior hour.
                        int DtNminute = DtN.Minute / m_interval;
                        int DtOminute = DtO.Minute / m_interval;
                        // Example with m_interval 5: New 10:05:00 becomes 10:04 and slot 0, and
                        // Old 10:03:30 becomes 10:03 and slot 0, so the result is true.
                        if (DtN.Minute % m_interval == 0)
                        {
                            DtNminute = (DtN.Minute + 59) % 60 / m_interval;
                        }
                        if (DtO.Minute % m_interval == 0)
                        {
                            DtOminute = (DtO.Minute + 59) % 60 / m_interval;
                        }
                        if (DtNminute == DtOminute)
                        {
                            bIsSameTime = true;
                        }
                        else
                        {
                            bIsSameTime = false;
                        }
                    }
                   
                }
                
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return bIsSameTime;
        }

        /// <summary>
        /// Queued on the dispatcher at ContextIdle priority, so the subscription runs later on the
        /// UI thread, after the caller has returned.
        /// </summary>
        private void SubSpreadQuote(int iType)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    string strSubSymbol = "TC.SP.Algo.volatilitytrend.";
                    // iType 1 appends m_strFuture and 2 appends m_strHot. Any other value
                    // subscribes the bare prefix plus nothing, without m_strUnderlying.
                    if (iType == 1)
                    {
                        strSubSymbol += m_strFuture + m_strUnderlying;
                    }
                    else if (iType == 2)
                    {
                        strSubSymbol += m_strHot + m_strUnderlying;
                    }
                    // The symbol goes into three lists. list_unSubVolTopic is the one that
                    // Dispose, ResetScale and TopicPublish drain to send the unsubscribe topic.
                    m_strCustomSymbol = strSubSymbol;
                    SubSymbol1MK(strSubSymbol, 1);
                    list_SubSymbol1MK.Add(strSubSymbol);
                    _quoteServices.SubSymbol(strSubSymbol);
                    list_SubSymbolSP.Add(strSubSymbol);
                    list_unSubVolTopic.Add(strSubSymbol);
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Defines the spread as A's price minus B's price under the same symbol name
        /// SubSpreadQuote subscribes to. If _greekServices is null, nothing is sent.
        /// </summary>
        private void EditSpread(string strSymbolA, string strSymbolB)
        {
            try
            {
                SpreadSetting newSpread = new SpreadSetting();
                newSpread.Symbol = string.Format("TC.SP.Algo.volatilitytrend.{0}{1}", strSymbolA, strSymbolB);
                newSpread.SymbolName = newSpread.Symbol;
                newSpread.SymbolA = strSymbolA;
                newSpread.SymbolB = strSymbolB;
                newSpread.Formula = "(A.Price)-(B.Price)";

                if (_greekServices != null)
                {
                    _greekServices.EditSpread(newSpread);
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
        #region UI事件    
        private void btn_AddUnderLying_Click(object sender, RoutedEventArgs e)
        {

        }
        private void btn_ColumnSetting_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// If StopTimer cancelled a pending unload, the control was unloaded and reloaded within
        /// waitTime and its services never stopped, so initialisation is skipped.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (StopTimer())
                {
                    return;
                }
                string strLayoutFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                string[] arr_Param = TCoreAPI.Util.ReadKeyValuePairs("VolatilityTrend", strLayoutFile);

                if (arr_Param != null)
                {
                    foreach (string strParam in arr_Param)
                    {
                        // Lines without '=' are ignored, and a repeated key keeps the last value.
                        // Split also cuts at any later '=', so only the text up to the next '=' is
                        // stored as the value.
                        string[] arr_ParamA = strParam.Split('=');
                        if (arr_ParamA.Length > 1)
                        {
                            dic_Param2Param[arr_ParamA[0]] = arr_ParamA[1];
                        }
                    }
                }

                // The hash code is kept as a string identifier for this instance.
                m_strHashCode = this.GetHashCode().ToString();
                simpleQuoteGrid.SetParent(this);
                xMonthAnalysisGrid.SetParent(this);
                monthAnalysisGrid.SetParent(this);
                chartGrid.SetParent(this);
                crossMonthSettingWindow.SetParent(this);
                monthSettingWindow.SetParent(this);
                crossMonthSettingWindow.IsVisibleChanged += crossMonthSettingWindow_IsVisibleChanged;
                monthSettingWindow.IsVisibleChanged += monthSettingWindow_IsVisibleChanged;
                // Services start here only when m_classTypeInfo has already been assigned.
                if (m_classTypeInfo != null)
                {
                    StartServices(m_classTypeInfo);
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 建構

        /// <summary>
        /// Teardown order: cancel any pending unload, unregister framework messages, send an
        /// unsubscribe topic for every recorded symbol, then detach the quote event handlers.
        /// </summary>
        public void Dispose()
        {

            WriteLog("Dispose()");

            StopTimer();
            I4Framework.Func.UnRegisterAllMessage(this);
            foreach (string s in list_unSubVolTopic)
            {
                _quoteServices.TopicPublish(C_UnSubVolitlityTopic, 0, s);
                WriteLog(string.Format("TopicPublish() {0}",s));
            }
            list_unSubVolTopic.Clear();

            if (_quoteServices != null)
            {
                // Handlers are removed while holding a lock on the service object itself.
                lock (_quoteServices)
                {                    
                    _quoteServices.OnQuoteData -= QuoteAPI_OnQuoteData;
                    _quoteServices.OnGreeksData -= QuoteAPI_OnGreeksData;
                    _quoteServices.OnMinKData -= QuoteAPI_OnMinKData;
                    _quoteServices.OnVolData -= QuoteAPI_OnVolData;
                    _quoteServices.OnUserDefineData -= QuoteService_OnUserDefineData;                    
                }
            }
        }
        #endregion
        #region 方法
        /// <summary>
        /// Teardown is delayed by waitTime milliseconds. A period of -1 makes the timer fire once.
        /// The callback runs on a thread-pool thread, not the UI thread.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            unloadTimer = new Timer(_ =>
            {
                // Calling StopTimer from inside the callback clears unloadTimer, so a later Loaded
                // event does not treat this finished teardown as still pending.
                StopTimer();
                try
                {
                    StopServices();
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }, null, waitTime, -1);
        }

        /// <summary>
        /// Returns true only when a pending unload timer existed and was disposed.
        /// </summary>
        private bool StopTimer()
        {
            if (unloadTimer != null)
            {
                unloadTimer.Dispose();
                unloadTimer = null;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
        #region 事件
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. The handler is copied to a local
        /// so it cannot become null between the check and the call.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region method
        /// <summary>
        /// Month entries starting with "HOT" in any case are skipped. Each remaining month collects
        /// every symbol containing the month text, sorted into calls (".C.") and puts (".P.").
        /// </summary>
        public void ChangeTab(ClassTypeInfo classTypeInfo)
        {
            // list_tmpMonth is cleared in place, while the other three collections are replaced
            // with new instances.
            list_tmpMonth.Clear();
            list_month = new ConcurrentBag<string>();
            dic_Month2CallSymbolList = new ConcurrentDictionary<string, ConcurrentBag<string>>();
            dic_Month2PutSymbolList = new ConcurrentDictionary<string, ConcurrentBag<string>>();
            foreach (string strMonth in classTypeInfo.MonthList)
            {
                if(strMonth.ToUpper().StartsWith("HOT"))
                {
                    continue;
                }
                list_tmpMonth.Add(strMonth);
                list_month.Add(strMonth);
                var lsit_ContainsSymbolInfo = classTypeInfo.SymbolInfoHashSet.Where(p => p.Symbol.Contains(strMonth));
                ConcurrentBag<string> bag_PutSymbolInfo = new ConcurrentBag<string>();
                ConcurrentBag<string> bag_CallSymbolInfo = new ConcurrentBag<string>();
                foreach (SymbolInfoBase s in lsit_ContainsSymbolInfo)
                {
                    if (s.Symbol.Contains(".C."))
                    {
                        bag_CallSymbolInfo.Add(s.Symbol);
                    }
                    if (s.Symbol.Contains(".P."))
                    {
                        bag_PutSymbolInfo.Add(s.Symbol);
                    }
                }
                dic_Month2CallSymbolList[strMonth] = bag_CallSymbolInfo;
                dic_Month2PutSymbolList[strMonth] = bag_PutSymbolInfo;
            }

            // Removing the handler before adding it keeps exactly one Tick subscription however
            // often ChangeTab runs. The timer is only configured here, not started.
            ChamgeMonthDataTimer.Interval = TimeSpan.FromMilliseconds(1000);
            ChamgeMonthDataTimer.Tick -= ChamgeMonthDataTimer_tick;
            ChamgeMonthDataTimer.Tick += ChamgeMonthDataTimer_tick;
        }

        public void Drawer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Toggles the quote grid between visible and collapsed and swaps the arrow image to
            // match.
            if (IsDrawerHide == true)
            {
                simpleQuoteGrid.Visibility = Visibility.Visible;
                IsDrawerHide = false;
                img_Drawer.Source = Global.GetImageSouce(@"/VolatilityTrend;component/image/up-arrow.png");
            }
            else
            {
                simpleQuoteGrid.Visibility = Visibility.Collapsed;
                IsDrawerHide = true;
                img_Drawer.Source = Global.GetImageSouce(@"/VolatilityTrend;component/image/down-arrow.png");
            }
        }
        #endregion

        private void ResetScale_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WriteLog(string.Format("ResetScale_MouseLeftButtonUp(), {0}, {1}, {2}, {3}", m_bIsQryMinKDataCustomSymbol, m_bIsQryMinKDataUnderlying, m_bIsQryVolData, m_daLastReloadTime));
            TimeSpan ts = DateTime.Now - m_daLastReloadTime;            
            // A reload is allowed when no minute-K or volatility query is pending, or when the
            // last reload was more than 10 seconds ago. The time check lets a stuck query be
            // retried.
            if((m_bIsQryMinKDataCustomSymbol==false && m_bIsQryMinKDataUnderlying==false && m_bIsQryVolData==false) || ts.TotalSeconds>10)
            {
                m_daLastReloadTime = DateTime.Now;
                // The reload time and lastcmd are recorded even when the timer is already running.
                // In that case the unsubscribe and restart below are skipped.
                Stack_ChangeMonthData.Push(lastcmd);
                if (ChamgeMonthDataTimer.IsEnabled == false)
                {
                    WriteLog("reload");
                    foreach (string s in list_unSubVolTopic)
                    {
                        _quoteServices.TopicPublish(C_UnSubVolitlityTopic, 0, s);
                        WriteLog(string.Format("TopicPublish() {0}", s));
                    }
                    list_unSubVolTopic.Clear();
                    // Blocks the calling thread for one second after the unsubscribe topics go out
                    // and before the month-change timer starts.
                    Thread.Sleep(1000);
                    ChamgeMonthDataTimer.Start();
                }
            }
        }

        /// <summary>
        /// Sends the unsubscribe topic for every recorded symbol and empties the list, which is the
        /// same drain Dispose performs.
        /// </summary>
        public void TopicPublish()
        {
            WriteLog("TopicPublish()");
            foreach (string s in list_unSubVolTopic)
            {
                _quoteServices.TopicPublish(C_UnSubVolitlityTopic, 0, s);
                WriteLog(string.Format("TopicPublish() {0}", s));
            }
            list_unSubVolTopic.Clear();
        }
    }
}
