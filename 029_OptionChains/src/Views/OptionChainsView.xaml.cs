/*
 * Drives an option chain widget for one product (ClassTypeInfo): it derives the product's months
 * and per-month symbol lists and feeds them to tQuoteView and targetQuoteView. A product arrives
 * through SetSettingString, the AddNewTab event, SetNewTabParameter or
 * OnSymbolClassificationsUpdate. Each of these fills list_month and ShowMonth before SetMonth
 * rebuilds the chain and the month dropdown is refilled. Strike count and switches persist in
 * UserSetting.ini, and strike changes are broadcast to views of the same product. Greek updates
 * from a separate channel are summed per account into targetQuoteView, and an unload starts a
 * timer that drops quote subscriptions.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace OptionChains.Views
{
    /// <summary>
    /// Interaction logic for OptionChainsView.xaml
    /// </summary>
    public partial class OptionChainsView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget
    {
        private static readonly ICommonLogs commonLogs = OptionChainsModule.CommonLogs;
        /// <summary>
        /// Guid of the event platform channel this view listens on. It stays Guid.Empty until
        /// SetChannelId runs, and UserControl_Loaded fetches one on demand while it is still empty.
        /// OnEventPlatformMessage ignores messages whose Guid differs.
        /// </summary>
        public Guid channel = Guid.Empty;
        private IMdiWindow mdiWindow;

        public IEventPlatformFactory eventPlatformFactory;

        /// <summary>
        /// Channel platform subscribed to OnEventPlatformMessage. The next field is the fixed
        /// SummaryPositionGreeksUpdate platform. SetChannelId replaces both, and Dispose
        /// unsubscribes both.
        /// </summary>
        private IEventPlatform eventPlatform;
        private IEventPlatform eventPlatformPositionService;
        public IGobalSetting gobalSetting;
        public double total_col_width = 0;
        public Dictionary<string, double> dict_col_width = new Dictionary<string, double>();
        /// <summary>
        /// SetMonth sets this back to true whenever the chain's symbols are requested again.
        /// </summary>
        public bool first_time_quote_coming = true;
        public string HOT = "";

        /// <summary>
        /// These brushes are static, so one set is shared by every instance of the view.
        /// </summary>
        public static SolidColorBrush brush1 = new BrushConverter().ConvertFromString("#E8A420") as SolidColorBrush;
        public static SolidColorBrush brush2 = new BrushConverter().ConvertFromString("#009FE8") as SolidColorBrush;
        public static SolidColorBrush brush3 = (SolidColorBrush)new BrushConverter().ConvertFromString("#CCCCCC");
        public static SolidColorBrush brush4 = (SolidColorBrush)new BrushConverter().ConvertFromString("SkyBlue");


        public static SolidColorBrush OptionTrader_BG_Par = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_Up = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_Down = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_UpperLimit = (SolidColorBrush)new BrushConverter().ConvertFromString("#88FF0000");
        public static SolidColorBrush OptionTrader_BG_LowerLimit = (SolidColorBrush)new BrushConverter().ConvertFromString("#88008000");
        public static SolidColorBrush OptionTrader_BG_UpperLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#D0492D");
        public static SolidColorBrush OptionTrader_BG_LowerLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");
        public static SolidColorBrush OptionTrader_BG_Highlight = Brushes.SteelBlue;

        public static SolidColorBrush OM_FG_Par = (SolidColorBrush)new BrushConverter().ConvertFromString("#d1d1d1");
        public static SolidColorBrush OM_FG_Up = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        public static SolidColorBrush OM_FG_Down = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");
        public static SolidColorBrush OM_FG_UpperLimit = Brushes.White;
        public static SolidColorBrush OM_FG_LowerLimit = Brushes.White;
        public static SolidColorBrush OM_FG_Up_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF6666");
        public static SolidColorBrush OM_FG_Down_Highlight = Brushes.Lime;
        public static SolidColorBrush OM_FG_Buy = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        public static SolidColorBrush OM_FG_Sell = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");
        public static SolidColorBrush OM_FG_Highlight = Brushes.White;
        public static SolidColorBrush Title_Row = (SolidColorBrush)new BrushConverter().ConvertFromString("#854425");
        /// <summary>
        /// Selects which pair of column title resources ChangeTitleString shows.
        /// </summary>
        public bool IsSSE = false;
        /// <summary>
        /// Null until a product is resolved. Most handlers below return early or skip their work
        /// while it is null.
        /// </summary>
        public ClassTypeInfo m_classTypeInfo = null; //当前合约
        private bool isDispose = false;
        /// <summary>
        /// Raw setting string last passed to SetSettingString. GetSettingString returns it
        /// unchanged when no product could be resolved, so a layout saved before the symbol cache
        /// was filled is written back as it was.
        /// </summary>
        private string m_setting = "";
        /// <summary>
        /// Codes are kept from the setting even when the cache lookup fails, so
        /// OnSymbolClassificationsUpdate can retry the lookup later.
        /// </summary>
        private string m_ClassTypeInfo_code = "";
        private string m_ExchangeInfo_code = "";
        /// <summary>
        /// ShowMonth value taken from the saved setting; an empty string means every month.
        /// OnSymbolClassificationsUpdate restores ShowMonth from it after a refresh.
        /// </summary>
        private string m_ShowMonth = "";
        /// <summary>
        /// Number of strikes shown; -1 stands for the "All" combo item. It is set from the combo
        /// box, from UserSetting.ini per product, and from broadcasts sent by other views.
        /// </summary>
        public int m_show_strike_count = 3;
        /// <summary>
        /// One-shot timer started when the view unloads. When it fires, UnSubAll drops the quote
        /// subscriptions, and UserControl_Loaded cancels it if the view comes back first.
        /// </summary>
        private Timer unloadTimer;
        public bool isUnload = false;
        /// <summary>
        /// Deferred request, consumed on the next Loaded, to let tQuoteView reset its scroll bars.
        /// </summary>
        public bool needSetScrollBarVisibility = false;
        /// <summary>
        /// Delay before the unload timer fires, in milliseconds because it is the Timer due time;
        /// 600000 is ten minutes. The constructor overrides it from the TimeToUnSub global value.
        /// </summary>
        private int waitTime = 600000;
        /// <summary>
        /// Holds "1" or "0". It mirrors checkBox_showSetPriADJ and the ShowSetPRIADJ key in
        /// UserSetting.ini.
        /// </summary>
        public string ShowSetPRIADJ = "1";

        public object ResetToDefaultLockObj = new object();
        public bool isFirstResetToDefault = true;

        public Dictionary<string, long> dict_symbol_tradingPrice = new Dictionary<string, long>();
        public Dictionary<string, long> dict_symbol_midPrice = new Dictionary<string, long>();
        public Dictionary<string, string> dict_symbol_tradingPriceString = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_midPriceString = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_ivString = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_StraddleTradingPrice = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_VolatilityString = new Dictionary<string, string>();
        public Dictionary<string, string> dict_symbol_target_ivString = new Dictionary<string, string>();
        /// <summary>
        /// Months the user keeps visible, a subset of list_month. SetMonth prunes entries that are
        /// no longer in list_month and falls back to all months when the list empties.
        /// </summary>
        public List<string> ShowMonth = new List<string>();
        /// <summary>
        /// Text pairs read from widget_menu.txt, keyed by the first field of each line.
        /// </summary>
        public Dictionary<string, string> dict_widget_name = new Dictionary<string, string>();
        /// <summary>
        /// Hot months of the product (HOT and HOT2, each only when set), rebuilt by SetMonth.
        /// </summary>
        public List<string> list_month_hot = new List<string>();
        /// <summary>
        /// All months of the current product, copied from ClassTypeInfo.MonthList or added by
        /// AddMonth and the product handlers.
        /// </summary>
        public List<string> list_month = new List<string>();
        public string month_hot = "";
        public string month_hot2 = "";
        /// <summary>
        /// Comma-joined product symbols containing ".C.", rebuilt by SetMonth.
        /// </summary>
        private string SymbolList = "";
        private bool isFirstLoad = true;
        /// <summary>
        /// Latest greeks per account, then per underlying. Updates that carry no account are filed
        /// under the empty-string account. UpdateSummaryPositionGreeks sums this whole structure.
        /// </summary>
        private Dictionary<string, Dictionary<string, UnderlyingSumPosGreeks>> dict_SummaryPosition = new Dictionary<string, Dictionary<string, UnderlyingSumPosGreeks>>();
        /// <summary>
        /// Whether column 2 of the target montage grid is visible. It is saved in the setting as
        /// "1" or "0".
        /// </summary>
        private bool ShowTodayTrade = true;
        /// <summary>
        /// Menu items handed to the MDI window's settings menu; SetSettingItem builds them once.
        /// </summary>
        private List<MenuItem> list_menuItem = new List<MenuItem>();
        /// <summary>
        /// Only persisted switches and labels are loaded here. Product data arrives later through
        /// SetSettingString, SetNewTabParameter or the event platform.
        /// </summary>
        public OptionChainsView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();

            // A missing UserSetting.ini turns the switch off. A file that exists but lacks the key
            // turns it on, because the read defaults to "1".
            string strFilePath = Prop.AppRootPath + "UserSetting.ini";
            if (File.Exists(strFilePath))
            {
                ShowSetPRIADJ = TCoreAPI.Util.ReadString("OptionChains", "ShowSetPRIADJ", "1", strFilePath);
            }
            else
            {
                ShowSetPRIADJ = "0";
            }
            if (ShowSetPRIADJ == "1")
            {
                checkBox_showSetPriADJ.IsChecked = true;
            }
            else
            {
                checkBox_showSetPriADJ.IsChecked = false;
            }
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;

            tQuoteView.parent = this;
            //禁止鼠标滚动事件
            tQuoteView.PreviewMouseWheel += tQuote_PreviewMouseWheel;
            // A missing or non-numeric TimeToUnSub value keeps the ten-minute default.
            if (!Int32.TryParse(Func.GetAppGlobalPermanentData("TimeToUnSub", "600000"), out waitTime))
            {
                waitTime = 600000;
            }
            // Registers for the strike-count broadcast that comboBox_strike_SelectionChanged
            // sends; incoming broadcasts arrive in OnFrameworkMessageEx.
            Func.RegisterMessage(this, "OptionChains_ChangeShowStrike");
            tQuoteView.SetParent(this);
            targetQuoteView.SetParent(this);

            try
            {
                //获取widget menu名称
                string path = Prop.AppCulturePath + @"widget_menu.txt";
                // Each line is split on commas. A line with at least two fields maps field one to
                // field two, and any button whose current text equals field one is relabelled; for
                // example, a line "A,B" turns a button showing "A" into "B". Extra fields are
                // ignored. Later lines compare against the new text, so a relabelled button can be
                // relabelled again.
                if (File.Exists(path))
                {
                    using (StreamReader sr = new StreamReader(path))
                    {
                        string tempstr = null;
                        while ((tempstr = sr.ReadLine()) != null)
                        {
                            string[] ary = tempstr.Split(',');
                            if (ary.Length > 1)
                            {
                                dict_widget_name[ary[0]] = ary[1];
                                string name = btn_track_vol.Content.ToString();
                                if (ary[0] == name)
                                {
                                    btn_track_vol.Content = ary[1];
                                }

                                name = btn_skew_chart.Content.ToString();
                                if (ary[0] == name)
                                {
                                    btn_skew_chart.Content = ary[1];
                                }

                                name = btn_position_analyzer.Content.ToString();
                                if (ary[0] == name)
                                {
                                    btn_position_analyzer.Content = ary[1];
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Sets the call and put header texts from resources, using keys 52/53 when IsSSE is set
        /// and 20/21 otherwise. The work is queued at ContextIdle, so it runs on the UI thread
        /// after pending work and this method can be called from any thread.
        /// </summary>
        public void ChangeTitleString()
        {
            if (IsSSE)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    text_Call.Text = Func.GetResource("OptionChains.column.52", "Call") + "";
                    text_Put.Text = Func.GetResource("OptionChains.column.53", "Put") + "";
                }));
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                text_Call.Text = Func.GetResource("OptionChains.column.20", "Call") + "";
                text_Put.Text = Func.GetResource("OptionChains.column.21", "Put") + "";
            }));
        }

        /// <summary>
        /// Rebuilds the chain for the current product. It shows the loading banner, reconciles
        /// ShowMonth with list_month, and hides non-hot months in tQuoteView. It then builds one
        /// '|'-joined symbol list per month and passes the lists and months to
        /// tQuoteView.viewModel.SetUnderlying. It touches controls directly, so callers on other
        /// threads go through the dispatcher. With no product it leaves the no-product text and
        /// returns.
        /// </summary>
        public void SetMonth()
        {
            tQuoteView.text_loading.Text = Func.GetResource("OptionChains.column.50", "资料载入中...") + "";
            tQuoteView.border_loading.Visibility = Visibility.Visible;

            if (m_classTypeInfo != null)
            {
                commonLogs.Debug(this, "[SetMonth] " + this.m_classTypeInfo.ExchangeInfo.Code + " " + this.m_classTypeInfo.Code);
            }
            else
            {
                commonLogs.Debug(this, "[SetMonth] classTypeInfo is null");
                tQuoteView.text_loading.Text = Func.GetResource("OptionChains.NoProduct", "未选取品种") + "";
                return;
            }

            List<string> symobol_list_temp = new List<string>();
            List<string> month_list_temp = new List<string>();
            // Iterates over a copy because entries are removed during the loop. Example:
            // list_month {202001,202002} and ShowMonth {202001,201912} leave ShowMonth {202001}.
            // If nothing survives, every month is shown.
            foreach (string key in ShowMonth.ToList<string>())
            {
                if (!list_month.Contains(key))
                {
                    ShowMonth.Remove(key);
                }
            }
            if (ShowMonth.Count == 0)
            {
                ShowMonth = list_month.ToList<string>();
            }
            list_month_hot.Clear();
            if (m_classTypeInfo != null)
            {
                if (!string.IsNullOrEmpty(m_classTypeInfo.HOT))
                {
                    list_month_hot.Add(m_classTypeInfo.HOT);
                }
                if (!string.IsNullOrEmpty(m_classTypeInfo.HOT2))
                {
                    list_month_hot.Add(m_classTypeInfo.HOT2);
                }
                month_hot = m_classTypeInfo.HOT;
                month_hot2 = m_classTypeInfo.HOT2;
                foreach (string month in list_month)
                {
                    // When at least one hot month is set, every other month is hidden in
                    // tQuoteView; when none is set, all months stay visible. The month's symbols
                    // are still collected below in both cases.
                    if (!string.IsNullOrEmpty(month_hot) || !string.IsNullOrEmpty(month_hot2))
                    {
                        if (month != month_hot && month != month_hot2)
                        {
                            tQuoteView.HideMonth(month);
                        }
                    }
                    // SymbolList is rebuilt from the whole SymbolInfoHashSet on each month pass.
                    // Only option symbols containing ".C." are kept.
                    SymbolList = "";

                    foreach (SymbolInfoBase symbolInfoBase in this.m_classTypeInfo.SymbolInfoHashSet)
                    {
                        if (symbolInfoBase.SymbolType == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Options)
                        {
                            OptionSymbolInfo optionSymbolInfo;
                            if ((optionSymbolInfo = symbolInfoBase as OptionSymbolInfo) != null && optionSymbolInfo.Symbol.Contains(".C."))
                            {
                                if (SymbolList.Length > 0)
                                {
                                    SymbolList += ",";
                                }
                                SymbolList += optionSymbolInfo.Symbol;
                            }
                        }
                    }

                    this.Tag = m_classTypeInfo.Name;

                    //取出月份列表
                    string[] sy_arr = SymbolList.Split(',');
                    // Field 4 of a dot-separated symbol is compared with the month. For
                    // "P.Q.C.R.202001.S" the parts are P, Q, C, R, 202001, S, so that symbol joins
                    // the 202001 list. A month with no matching symbol gets an empty string.
                    string sy_list = "";
                    foreach (string item in sy_arr)
                    {
                        string[] item_parts = item.Split('.');
                        if (item_parts.Length > 4 && month == item_parts[4])
                        {
                            if (sy_list.Length > 0)
                            {
                                sy_list += "|";
                            }
                            sy_list += item;
                        }
                    }

                    this.first_time_quote_coming = true; //又重新get quote了所以需要重新排序

                    // The two lists grow together, so entry i of each belongs to the same month.
                    symobol_list_temp.Add(sy_list);
                    month_list_temp.Add(month);
                }
            }
            SetMontageMonth();

            // When list_month is empty no list is built, and the loading banner shows the failure
            // text instead.
            if (symobol_list_temp.Count > 0)
            {
                tQuoteView.viewModel.SetUnderlying(symobol_list_temp, month_list_temp);
            }
            else
            {
                tQuoteView.border_loading.Visibility = Visibility.Visible;
                tQuoteView.text_loading.Text = Func.GetResource("OptionChains.ClassificationError", "取得资料失败") + "";
            }
            ChangeTQuoteColumnHeaderVisibility();
        }

        private void SetMontageMonth()
        {
            targetQuoteView.AddMontageData(list_month.ToList<string>());
        }

        /// <summary>
        /// Keeps ShowMonth and tQuoteView in step with the month dropdown. A null IsChecked (the
        /// third state) changes nothing.
        /// </summary>
        private void CheckBox_month_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                string month = checkBox.Tag.ToString();
                if (checkBox.IsChecked == true)
                {
                    ShowMonth.Add(month);
                    tQuoteView.viewModel.AddMonth(month);
                }
                else if (checkBox.IsChecked == false)
                {
                    ShowMonth.Remove(month);
                    tQuoteView.viewModel.DeleteMonth(month);
                }
            }
        }

        /// <summary>
        /// Unchecks the dropdown checkbox whose item Tag matches the month. Setting IsChecked in
        /// code raises Checked and Unchecked but not Click, so CheckBox_month_Click does not run
        /// and ShowMonth is left as it was.
        /// </summary>
        public void DeleteMonthFromTQuote(string month)
        {
            foreach (ComboBoxItem item in comboBox_month.Items)
            {
                if (item.Tag != null)
                {
                    if (item.Tag.ToString() == month)
                    {
                        CheckBox checkBox = item.Content as CheckBox;
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = false;
                        }
                        break;
                    }
                }
            }
        }

        #region view preprocess

        #endregion view preprocess

        #region view data

        public IMdiWindow MdiWindow
        {
            get { return mdiWindow; }
        }
        #endregion view data

        #region view event

        /// <summary>
        /// Runs on every load, including when the view returns after an unload. It cancels a
        /// pending unsubscribe, resubscribes on later loads, applies deferred scroll bar work and
        /// hands the settings menu to the MDI window again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            isUnload = false;
            if (channel == Guid.Empty)
            {
                SetChannelId(this.TryGetChannel());
            }
            if (unloadTimer != null)
            {
                // Change(-1, -1) stops the timer before it is disposed, so UnSubAll cannot fire
                // once the view is back.
                unloadTimer.Change(-1, -1);
                unloadTimer.Dispose();
                unloadTimer = null;
            }
            // Only the first load hooks mouse-up on the MDI window, which keeps the handler from
            // being added twice. The hook is made only if SetMdiWindow has been called before this
            // load.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                if (mdiWindow != null)
                {
                    FrameworkElement fe = mdiWindow as FrameworkElement;
                    if (fe != null)
                    {
                        fe.PreviewMouseLeftButtonUp += Fe_PreviewMouseLeftButtonUp;
                    }
                }
                if (File.Exists(Prop.AppRootPath + @"DebugMode.txt"))
                {
                    btn_test1.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // SubAll does anything only after an earlier UnSubAll has stored a target symbol.
                SubAll();
            }

            if (needSetScrollBarVisibility)
            {
                needSetScrollBarVisibility = false;
                tQuoteView.SetScrollBarVisibility();
            }

            SetSettingItem();
        }

        /// <summary>
        /// tQuoteView can postpone its resize handling while the mouse is held. This handler
        /// replays it once the left button is released over the MDI window.
        /// </summary>
        private void Fe_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.tQuoteView.needDoSizeChangedAfterMouseUp)
            {
                tQuoteView.UserControl_SizeChanged(null, null);
            }
        }

        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void tQuote_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void tQuote_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Applies a new strike count, tells tQuoteView, and broadcasts "exchange,code,count" so
        /// other views of the same product follow. For example it sends "X,Y,5", or "X,Y,-1" for
        /// the "All" item, whose Tag does not parse. The choice is saved per product even when the
        /// count did not change.
        /// </summary>
        private void comboBox_strike_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selected_item = comboBox_strike.SelectedItem as ComboBoxItem;
            int tag_num = 0;
            if (!Int32.TryParse(selected_item.Tag.ToString(), out tag_num))
            {
                tag_num = -1;
            }
            if (this.m_show_strike_count != tag_num)
            {
                this.m_show_strike_count = tag_num;
                //通知切换档位
                tQuoteView.ChangeShowStrike();

                if (m_classTypeInfo != null)
                {
                    string msg = this.m_classTypeInfo.ExchangeInfo.Code
                         + "," + this.m_classTypeInfo.Code + "," + m_show_strike_count;
                    Func.SendMessage(this, MessageType.Normal, msg, "OptionChains_ChangeShowStrike");
                }
            }
            //更改后保存
            SaveShowStrikeCountByClassType();
        }

        /// <summary>
        /// The selection always snaps back to the first item, so the closed box keeps showing it.
        /// Months are toggled through their checkboxes instead.
        /// </summary>
        private void comboBox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            comboBox_month.SelectedIndex = 0;
        }

        #region IDisposable Support

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Set first, so a later Unloaded disposes the timer instead of starting a new one.
            isDispose = true;
            try
            {
                Func.UnRegisterAllMessage(this);
                targetQuoteView.Dispose();
                tQuoteView.Dispose();
                //取消订阅的委托
                if (eventPlatform != null)
                {
                    eventPlatform.Unsubscribe(OnEventPlatformMessage);
                }
                if (eventPlatformPositionService != null)
                {
                    eventPlatformPositionService.Unsubscribe(SummaryPositionGreeksUpdate);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion IDisposable Support

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        #endregion view event

        #region IViewWidget

        /// <summary>
        /// Serialises Tag, product codes, shown months and ShowTodayTrade to one line of JSON. As a
        /// side effect it saves the strike count to UserSetting.ini. With no product it returns the
        /// raw setting from SetSettingString if there is one. Any exception, for example a null
        /// Tag, is logged and produces an empty string.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            string _setting = "";
            try
            {
                JObject jobject = new JObject();
                jobject["Tag"] = Tag.ToString();
                SaveShowStrikeCountByClassType();
                if (m_classTypeInfo != null)
                {
                    jobject["ClassTypeInfo"] = this.m_classTypeInfo.Code;
                    jobject["ExchangeInfo"] = this.m_classTypeInfo.ExchangeInfo.Code;
                }
                else
                {
                    if (!string.IsNullOrEmpty(m_setting))
                    {
                        return m_setting;
                    }
                }

                // Both lists are sorted in place so that equal sets compare equal as strings.
                // Example: list_month 202002,202001 and ShowMonth 202001,202002 both become
                // "202001,202002", and ShowMonth is saved as "" to mean all months. If ShowMonth
                // held only 202001, the saved value would be "202001".
                list_month.Sort();
                ShowMonth.Sort();
                string list_str = string.Join(",", list_month);
                string show_str = string.Join(",", ShowMonth);

                if (list_str == show_str)
                {
                    jobject["ShowMonth"] = "";
                }
                else
                {
                    jobject["ShowMonth"] = string.Join(",", ShowMonth);
                }

                jobject["ShowTodayTrade"] = ShowTodayTrade ? "1" : "0";

                _setting = jobject.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return _setting;
        }

        /// <summary>
        /// Restores the widget from GetSettingString output. It reads product codes under several
        /// key spellings, resolves the product from the symbol cache, rebuilds the months and fills
        /// the month dropdown. If the cache has no entry yet, the codes are kept for
        /// OnSymbolClassificationsUpdate. Without both codes, the MDI window shows its search mask.
        /// </summary>
        void IMasterWidget.SetSettingString(string setting)
        {
            try
            {
                m_setting = setting;
                commonLogs.Debug(this, "[SetSettingString] setting=" + setting);

                // Invalid JSON throws here and is logged by the outer catch. Valid JSON that is
                // not an object leaves jobject null, so the first indexer below throws into the
                // inner catch.
                JObject jobject = JsonConvert.DeserializeObject(setting) as JObject;
                try
                {
                    // Keys are checked in order and a later hit overwrites an earlier one. For the
                    // class code, _ClassTypeInfoCode wins over _ClassTypeInfo, _ClassTypInfo,
                    // ClassTypeInfo and ClassTypInfo. For the exchange, _ExchangeInfoCode wins
                    // over _ExchangeInfo and ExchangeInfo.
                    string ClassTypeInfoCode = "";
                    string ExchangeInfoCode = "";
                    //兼容旧版键名ClassTypInfo
                    if (jobject["ClassTypInfo"] != null)
                    {
                        ClassTypeInfoCode = jobject["ClassTypInfo"].ToString();
                    }
                    if (jobject["ClassTypeInfo"] != null)
                    {
                        ClassTypeInfoCode = jobject["ClassTypeInfo"].ToString();
                    }
                    if (jobject["ExchangeInfo"] != null)
                    {
                        ExchangeInfoCode = jobject["ExchangeInfo"].ToString();
                    }
                    //兼容旧版格式
                    if (jobject["_ClassTypInfo"] != null)
                    {
                        ClassTypeInfoCode = jobject["_ClassTypInfo"].ToString();
                    }
                    if (jobject["_ClassTypeInfo"] != null)
                    {
                        ClassTypeInfoCode = jobject["_ClassTypeInfo"].ToString();
                    }
                    if (jobject["_ExchangeInfo"] != null)
                    {
                        ExchangeInfoCode = jobject["_ExchangeInfo"].ToString();
                    }
                    //兼容旧版格式
                    if (jobject["_ClassTypeInfoCode"] != null)
                    {
                        ClassTypeInfoCode = jobject["_ClassTypeInfoCode"].ToString();
                    }
                    if (jobject["_ExchangeInfoCode"] != null)
                    {
                        ExchangeInfoCode = jobject["_ExchangeInfoCode"].ToString();
                    }
                    // Only the string "0" turns the switch off, and any other present value turns
                    // it on. A missing key leaves the switch as it was.
                    if (jobject["ShowTodayTrade"] != null)
                    {
                        ShowTodayTrade = jobject["ShowTodayTrade"].ToString() == "0" ? false : true;
                    }

                    // Queued at ContextIdle, this updates only menu items that SetSettingItem has
                    // already created. When the switch is off it also calls Item_Click, so the
                    // grid column is hidden.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (MenuItem menuItem in list_menuItem)
                            {
                                if (menuItem.Tag.ToString() == "ShowTodayTrade")
                                {
                                    menuItem.IsChecked = ShowTodayTrade;
                                    if (!ShowTodayTrade)
                                    {
                                        Item_Click(menuItem, null);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }
                    }));

                    if (!string.IsNullOrEmpty(ClassTypeInfoCode) && !string.IsNullOrEmpty(ExchangeInfoCode))
                    {
                        m_ClassTypeInfo_code = ClassTypeInfoCode;
                        m_ExchangeInfo_code = ExchangeInfoCode;
                        if (jobject["Tag"] != null)
                        {
                            this.Tag = jobject["Tag"].ToString();
                        }

                        //去缓存中取值
                        ClassTypeInfo classTypeInfo = OptionChainsModule.SymbolInfoService.GetClassTypeInfo(ExchangeInfoCode, ClassTypeInfoCode, Puzzle.Predefine.Domains.Services.Quote.SymbolType.Options.ToString());

                        if (classTypeInfo != null)
                        {
                            //查到值就赋值到当前合约
                            m_classTypeInfo = classTypeInfo;

                            // ToList gives list_month its own copy, so later edits to list_month
                            // do not change MonthList.
                            list_month = this.m_classTypeInfo.MonthList.ToList<string>();
                            commonLogs.Debug(this, "1 classTypeInfo.MonthList=" + string.Join(",", this.m_classTypeInfo.MonthList)
                                + " Exchange=" + this.m_classTypeInfo.ExchangeInfo.Code
                                + " Code=" + classTypeInfo.Code);
                            SetShowStrikeCountByClassType();
                            commonLogs.Debug(this, "[SetSettingString] " + this.m_classTypeInfo.ExchangeInfo.Code
                                + " " + this.m_classTypeInfo.Code);
                        }
                        else
                        {
                            commonLogs.Debug(this, "[SetSettingString] classTypeInfo is null");
                        }
                    }
                    else
                    {
                        mdiWindow.ShowSearchMask();
                    }

                    // Without a ShowMonth key, every month is shown. An empty ShowMonth value,
                    // which GetSettingString writes when all months are shown, leaves ShowMonth
                    // untouched, and SetMonth then fills it with every month.
                    string month_show_temp = string.Join(",", list_month);
                    if (jobject["ShowMonth"] != null)
                    {
                        month_show_temp = jobject["ShowMonth"].ToString();
                        m_ShowMonth = month_show_temp;
                    }
                    if (month_show_temp.Length > 0)
                    {
                        ShowMonth = month_show_temp.Split(',').ToList<string>();
                        ShowMonth.Sort();
                    }
                    // SetMonth runs on the calling thread here, before the dropdown is filled.
                    SetMonth();

                    // Adds one checkbox item per month, checked when the month is in ShowMonth.
                    // Items are appended; existing items are not removed.
                    foreach (string month in list_month)
                    {
                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                        CheckBox checkBox = new CheckBox();
                        checkBox.FontSize = 13;
                        checkBox.Click += CheckBox_month_Click;
                        checkBox.Content = month;
                        checkBox.Tag = month;
                        if (ShowMonth.Count > 0 && ShowMonth.Contains(month))
                        {
                            checkBox.IsChecked = true;
                        }
                        else
                        {
                            checkBox.IsChecked = false;
                        }
                        checkBox.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                        comboBoxItem.Tag = month;
                        comboBoxItem.Content = checkBox;
                        comboBox_month.Items.Add(comboBoxItem);
                        commonLogs.Debug(this, "1 combobox add month " + month);
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// Moves the view to another channel. Each old subscription is removed before the new
        /// platform is fetched, so repeated calls leave one handler per platform. The greeks
        /// platform does not depend on the channel but is resubscribed as well.
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);   //先取消原来的监听
            }
            this.channel = channel;
            //根据传进来的guid获取该频道所在平台
            eventPlatform = this.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            //在该平台中订阅自己关心的消息及其对应的处理方法
            eventPlatform.Subscribe(OnEventPlatformMessage);

            if (eventPlatformPositionService != null)
            {
                eventPlatformPositionService.Unsubscribe(SummaryPositionGreeksUpdate);   //先取消原来的监听
            }
            eventPlatformPositionService = this.eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.SummaryPositionGreeksUpdate);
            //在该平台中订阅希腊值消息
            eventPlatformPositionService.Subscribe(SummaryPositionGreeksUpdate);
        }

        /// <summary>
        /// Accepts only FilterAccount arguments that carry a List&lt;string&gt;. The list is
        /// copied, so later changes by the sender do not alter the filter.
        /// </summary>
        private void FilterAccount(object obj)
        {
            EventPlatformArgs args;
            if ((args = obj as EventPlatformArgs) != null)
            {
                List<string> list_account;
                if ((list_account = args.Args as List<string>) != null && args.EventPlatformChannel == EventPlatformChannelEnum.FilterAccount)
                {
                    list_filter_account = list_account.ToList<string>();
                    DoFilterAccount();
                }
            }
        }

        #region 筛选账号
        /// <summary>
        /// Accounts whose greeks are summed; an empty list means all accounts.
        /// </summary>
        public List<string> list_filter_account = new List<string>();

        /// <summary>
        /// Passes empty values to the order and position quantity updates and zeroes the underlying
        /// position and availability. It then recomputes the greek and P&amp;L totals under the new
        /// filter.
        /// </summary>
        private void DoFilterAccount()
        {
            tQuoteView.viewModel.UpdateWorkingOrderQty("");
            tQuoteView.viewModel.UpdatePositionQty("");
            targetQuoteView.viewModel.Position_Underlying = 0;
            targetQuoteView.viewModel.Available_Underlying = 0;
            tQuoteView.viewModel.UpdateUnderlyingPositionQty();
            UpdateSummaryPositionGreeks();
        }
        #endregion

        /// <summary>
        /// Handles messages for this view's channel only and drops other Guids. OpenWidget is
        /// ignored, AddNewTab assigns products, and FilterAccount changes the account filter.
        /// Exceptions are logged and swallowed, so the platform's call into this handler does not
        /// throw.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                EventPlatformArgs args;
                if ((args = obj as EventPlatformArgs) != null && args.Guid == this.channel)
                {
                    switch (args.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.OpenWidget:
                            break;

                        case EventPlatformChannelEnum.AddNewTab:
                            {
                                AddNewTabEventPlatformArgs addNewTabEventPlatformArgs;
                                // This branch runs only for AddNewTabEventPlatformArgs with
                                // IsAddNewTab set. Any other arguments, including plain
                                // EventPlatformArgs, fall through to the replacing branch below.
                                if ((addNewTabEventPlatformArgs = args as AddNewTabEventPlatformArgs) != null && addNewTabEventPlatformArgs.IsAddNewTab)
                                {
                                    IList<ClassTypeInfo> classTypeInfoList;
                                    if ((classTypeInfoList = args.Args as IList<ClassTypeInfo>) != null)
                                    {
                                        for (int i = 0; i < classTypeInfoList.Count; i++)
                                        {
                                            // Example with products A, B and C: an empty view
                                            // keeps A itself and opens B and C as unselected tabs,
                                            // because m_classTypeInfo is set on the first pass and
                                            // later passes reach the final else. A view that
                                            // already has a product opens A as the selected tab
                                            // and B and C unselected.
                                            ClassTypeInfo classTypeInfo = classTypeInfoList[i];
                                            // An empty widget takes the first product itself.
                                            // Every other product opens in its own tab, and the
                                            // first of them becomes the current tab (IMdiWindow
                                            // has no replacing AddTab).
                                            if (list_month.Count == 0 && this.m_classTypeInfo == null)
                                            {
                                                if (classTypeInfoList.IndexOf(classTypeInfo) == 0)
                                                {
                                                    this.m_classTypeInfo = classTypeInfo;
                                                    commonLogs.Debug(this, "2 classTypeInfo.MonthList=" + string.Join(",", this.m_classTypeInfo.MonthList)
                                                        + " Exchange=" + this.m_classTypeInfo.ExchangeInfo.Code
                                                        + " Code=" + classTypeInfo.Code);
                                                    SetShowStrikeCountByClassType();
                                                    foreach (string month in this.m_classTypeInfo.MonthList)
                                                    {
                                                        list_month.Add(month);
                                                        ShowMonth.Add(month);
                                                    }

                                                    // Controls are touched only inside the queued
                                                    // delegate, while list_month and ShowMonth are
                                                    // filled synchronously beforehand.
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                    {
                                                        SetMonth();
                                                        // Every checkbox starts checked because ShowMonth
                                                        // was just filled with every month.
                                                        foreach (string month in list_month)
                                                        {
                                                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                                                            CheckBox checkBox = new CheckBox();
                                                            checkBox.FontSize = 13;
                                                            checkBox.Click += CheckBox_month_Click;
                                                            checkBox.Content = month;
                                                            checkBox.Tag = month;
                                                            checkBox.IsChecked = true;
                                                            checkBox.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                                                            comboBoxItem.Tag = month;
                                                            comboBoxItem.Content = checkBox;
                                                            comboBox_month.Items.Add(comboBoxItem);
                                                            commonLogs.Debug(this, "2 combobox add month " + month);
                                                        }
                                                    }));
                                                }
                                                else
                                                {
                                                    if (i == 0)
                                                    {
                                                        mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name, isSelect: true);
                                                    }
                                                    else
                                                    {
                                                        mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name);
                                                    }
                                                }
                                            }
                                            else if (i == 0)
                                            {
                                                mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name, isSelect: true);
                                            }
                                            else
                                            {
                                                mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // When IsAddNewTab is false, the first product always replaces
                                    // this view's product, and its months replace the existing
                                    // lists.
                                    IList<ClassTypeInfo> classTypeInfoList1;
                                    if ((classTypeInfoList1 = args.Args as IList<ClassTypeInfo>) != null)
                                    {
                                        for (int i = 0; i < classTypeInfoList1.Count; i++)
                                        {
                                            ClassTypeInfo classTypeInfo = classTypeInfoList1[i];
                                            // Example with products A and B: A replaces the
                                            // current product and its months replace both lists,
                                            // while B opens in a new unselected tab.
                                            if (classTypeInfoList1.IndexOf(classTypeInfo) == 0)
                                            {
                                                this.m_classTypeInfo = classTypeInfo;
                                                commonLogs.Debug(this, "3 classTypeInfo.MonthList=" + string.Join(",", this.m_classTypeInfo.MonthList)
                                                    + " Exchange=" + this.m_classTypeInfo.ExchangeInfo.Code
                                                    + " Code=" + classTypeInfo.Code);
                                                SetShowStrikeCountByClassType();
                                                list_month.Clear();
                                                ShowMonth.Clear();
                                                foreach (string month in this.m_classTypeInfo.MonthList)
                                                {
                                                    list_month.Add(month);
                                                    ShowMonth.Add(month);
                                                }
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                {
                                                    SetMonth();
                                                    // After SetMonth, ShowMonth is reset to a copy of
                                                    // all months. Old month items are removed, except
                                                    // any item tagged "title", before new checked items
                                                    // are added.
                                                    ShowMonth = list_month.ToList<string>().GetClone();
                                                    foreach (ComboBoxItem oldItem in comboBox_month.Items.Cast<ComboBoxItem>().ToList())
                                                    {
                                                        if (oldItem.Tag == null || oldItem.Tag.ToString() != "title")
                                                        {
                                                            comboBox_month.Items.Remove(oldItem);
                                                        }
                                                    }
                                                    foreach (string month in list_month)
                                                    {
                                                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                                                        CheckBox checkBox = new CheckBox();
                                                        checkBox.FontSize = 13;
                                                        checkBox.Click += CheckBox_month_Click;
                                                        checkBox.Content = month;
                                                        checkBox.Tag = month;
                                                        checkBox.IsChecked = true;
                                                        checkBox.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                                                        comboBoxItem.Tag = month;
                                                        comboBoxItem.Content = checkBox;
                                                        comboBox_month.Items.Add(comboBoxItem);
                                                        commonLogs.Debug(this, "3 combobox add month " + month);
                                                    }
                                                }));
                                            }
                                            else
                                            {
                                                mdiWindow.AddTab(classTypeInfo, classTypeInfo.Name);
                                            }
                                        }
                                    }
                                }
                                break;
                            }

                        case EventPlatformChannelEnum.FilterAccount:
                            {
                                FilterAccount(obj);
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads ShowStrikeCount_&lt;exchange&gt;_&lt;code&gt; from UserSetting.ini and selects the
        /// matching strike item. The selection handler is detached meanwhile, so restoring a stored
        /// value neither broadcasts nor saves it again. "All" maps to -1, other values are parsed
        /// with 3 as the fallback, and a value matching no item changes nothing.
        /// </summary>
        public void SetShowStrikeCountByClassType()
        {
            if (m_classTypeInfo != null)
            {
                string path = Prop.AppRootPath + @"UserSetting.ini";
                if (File.Exists(path))
                {
                    string ShowStrikeCount = TCoreAPI.Util.ReadString("OptionChains", "ShowStrikeCount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code, "", path);
                    if (!string.IsNullOrEmpty(ShowStrikeCount))
                    {
                        // Wait blocks the caller until the dispatcher has run the delegate, so
                        // m_show_strike_count is current when this method returns.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            comboBox_strike.SelectionChanged -= comboBox_strike_SelectionChanged;

                            foreach (ComboBoxItem comboBoxItem in comboBox_strike.Items)
                            {
                                if (comboBoxItem.Tag.ToString() == ShowStrikeCount)
                                {
                                    comboBox_strike.SelectedItem = comboBoxItem;
                                    if (ShowStrikeCount == "All")
                                    {
                                        this.m_show_strike_count = -1;
                                    }
                                    else
                                    {
                                        if (!Int32.TryParse(ShowStrikeCount, out this.m_show_strike_count))
                                        {
                                            this.m_show_strike_count = 3;
                                        }
                                    }
                                    break;
                                }
                            }

                            comboBox_strike.SelectionChanged += comboBox_strike_SelectionChanged;
                        })).Wait();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the selected strike item's Tag, such as "All" or "5", under the same per-product
        /// key. It waits for the dispatcher, so the write has been issued before the caller
        /// continues. Nothing is written without a product or a selection.
        /// </summary>
        public void SaveShowStrikeCountByClassType()
        {
            if (m_classTypeInfo != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    if (comboBox_strike.SelectedItem != null)
                    {
                        ComboBoxItem comboBoxItem = comboBox_strike.SelectedItem as ComboBoxItem;
                        if (comboBoxItem.Tag != null)
                        {
                            string path = Prop.AppRootPath + @"UserSetting.ini";
                            TCoreAPI.Util.WriteString("OptionChains", "ShowStrikeCount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code, comboBoxItem.Tag.ToString(), path);
                        }
                    }
                })).Wait();
            }
        }

        private void ChangeTQuoteColumnHeaderVisibility()
        {
        }

        /// <summary>
        /// Receives the product for a tab opened through AddTab; any other parameter type is
        /// ignored. Months are appended to list_month without clearing it, and ShowMonth becomes a
        /// separate copy of list_month, so every month starts visible.
        /// </summary>
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            ClassTypeInfo classTypeInfo;
            if ((classTypeInfo = parameter as ClassTypeInfo) != null)
            {
                //到当前合约
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        this.m_classTypeInfo = classTypeInfo;
                        commonLogs.Debug(this, "4 classTypeInfo.MonthList=" + string.Join(",", this.m_classTypeInfo.MonthList)
                            + " Exchange=" + this.m_classTypeInfo.ExchangeInfo.Code
                            + " Code=" + classTypeInfo.Code);

                        SetShowStrikeCountByClassType();
                        foreach (string month in classTypeInfo.MonthList)
                        {
                            list_month.Add(month);
                            ShowMonth.Add(month);
                        }

                        // ToList already creates a new list, so ShowMonth never shares its list
                        // with list_month.
                        ShowMonth = list_month.ToList<string>().GetClone();

                        // The inner queue puts SetMonth and the dropdown build into a later
                        // dispatcher operation that runs after this delegate has finished setting
                        // the product.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            SetMonth();
                            foreach (string month in list_month)
                            {
                                ComboBoxItem comboBoxItem = new ComboBoxItem();
                                CheckBox checkBox = new CheckBox();
                                checkBox.FontSize = 13;
                                checkBox.Click += CheckBox_month_Click;
                                checkBox.Content = month;
                                checkBox.Tag = month;
                                checkBox.IsChecked = true;
                                checkBox.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                                comboBoxItem.Tag = month;
                                comboBoxItem.Content = checkBox;
                                comboBox_month.Items.Add(comboBoxItem);
                                commonLogs.Debug(this, "4 combobox add month " + month);
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        #endregion IViewWidget

        /// <summary>
        /// After Dispose, only the timer is cleaned up. Otherwise the one-shot timer is started, or
        /// restarted with the full delay if one is pending, so quotes stay subscribed while the
        /// view is away for less than waitTime.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            isUnload = true;
            if (isDispose)
            {
                if (unloadTimer != null)
                {
                    unloadTimer.Dispose();
                    unloadTimer = null;
                }
            }
            else
            {
                if (unloadTimer == null)
                {
                    unloadTimer = new Timer(UnSubAll, null, waitTime, 0);
                }
                else
                {
                    unloadTimer.Change(waitTime, 0);
                }
            }
        }

        /// <summary>
        /// Target symbol saved by UnSubAll so SubAll can resubscribe it; empty until the first
        /// UnSubAll.
        /// </summary>
        private string target_symbol = "";

        /// <summary>
        /// Runs on a thread pool thread when called by the timer, and directly when called by
        /// OnSymbolClassificationsUpdate. It stores the target symbol before unsubscribing it, then
        /// drops every chain subscription.
        /// </summary>
        private void UnSubAll(object state)
        {
            target_symbol = targetQuoteView.viewModel.Symbol;
            targetQuoteView.UnSubSymbol();
            tQuoteView.UnSubAll();
        }

        private void SubAll()
        {
            if (string.IsNullOrEmpty(target_symbol))
            {
                return;
            }
            targetQuoteView.SubSymbol(target_symbol);
            tQuoteView.SubAll();
        }

        /// <summary>
        /// Removes the month and queues SetMonth on the UI thread only when the list changed, so it
        /// can be called from other threads. The list is sorted in either case.
        /// </summary>
        public void DeleteMonth(string month)
        {
            bool need_refresh = false;
            if (list_month.Contains(month))
            {
                list_month.Remove(month);
                need_refresh = true;
            }
            list_month.Sort();

            if (need_refresh)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    SetMonth();
                }));
            }
        }

        /// <summary>
        /// Mirrors DeleteMonth. For example, adding 202003 to 202001,202004 gives
        /// 202001,202003,202004 and queues one SetMonth, while adding an existing month only sorts.
        /// </summary>
        public void AddMonth(string month)
        {
            bool need_refresh = false;
            if (!list_month.Contains(month))
            {
                list_month.Add(month);
                need_refresh = true;
            }
            list_month.Sort();

            if (need_refresh)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    SetMonth();
                }));
            }
        }

        /// <summary>
        /// 只处理classtype合约表更新后监听的刷新月份
        /// </summary>
        public void OnSymbolClassificationsUpdate()
        {
            // There are two cases. With no product, codes saved by SetSettingString are looked up
            // again, and a hit always refreshes. With a product, it is looked up again, and the
            // view refreshes only when both month lists are non-empty and differ after sorting,
            // for example 202001,202002 against 202002,202003.
            bool need_refresh = false;
            if (m_classTypeInfo == null)
            {
                if (!string.IsNullOrEmpty(m_ExchangeInfo_code) && !string.IsNullOrEmpty(m_ClassTypeInfo_code))
                {
                    ClassTypeInfo classTypeInfo = OptionChainsModule.SymbolInfoService.GetClassTypeInfo(m_ExchangeInfo_code, m_ClassTypeInfo_code, Puzzle.Predefine.Domains.Services.Quote.SymbolType.Options.ToString());
                    if (classTypeInfo != null)
                    {
                        m_classTypeInfo = classTypeInfo;
                        list_month = this.m_classTypeInfo.MonthList.ToList<string>();
                        commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 1 classTypeInfo.MonthList=" + string.Join(",", this.m_classTypeInfo.MonthList)
                            + " Exchange=" + this.m_classTypeInfo.ExchangeInfo.Code
                            + " Code=" + classTypeInfo.Code);
                        SetShowStrikeCountByClassType();

                        need_refresh = true;
                    }
                    else
                    {
                        commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 1 classTypeInfo is null");
                    }
                }
            }
            else if(!string.IsNullOrEmpty(m_classTypeInfo.ExchangeInfo.Code) && !string.IsNullOrEmpty(m_classTypeInfo.Code))
            {
                ClassTypeInfo classTypeInfo = OptionChainsModule.SymbolInfoService.GetClassTypeInfo(m_classTypeInfo.ExchangeInfo.Code, m_classTypeInfo.Code, Puzzle.Predefine.Domains.Services.Quote.SymbolType.Options.ToString());
                if (classTypeInfo != null)
                {
                    m_classTypeInfo = classTypeInfo;

                    List<string> list_month_new = this.m_classTypeInfo.MonthList.ToList<string>();
                    commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 2 classTypeInfo.MonthList=" + string.Join(",", this.m_classTypeInfo.MonthList)
                        + " Exchange=" + this.m_classTypeInfo.ExchangeInfo.Code
                        + " Code=" + this.m_classTypeInfo.Code);

                    SetShowStrikeCountByClassType();
                    if (list_month.Count > 0 && list_month_new.Count > 0)
                    {
                        list_month.Sort();
                        list_month_new.Sort();
                        string oldMonths = string.Join(",", list_month);
                        string newMonths = string.Join(",", list_month_new);
                        if (oldMonths != newMonths)
                        {
                            UnSubAll(null);
                            
                            list_month.Clear();
                            list_month = list_month_new.ToList<string>();
                            need_refresh = true;
                        }
                    }
                }
                else
                {
                    commonLogs.Debug(this, "[OnSymbolClassificationsUpdate] 2 classTypeInfo is null");
                }

            }
            if(need_refresh)
            {


                // The refresh drops every quote subscription. Then, on the UI thread, it clears
                // the cached chain data in tQuoteView.viewModel so SetMonth rebuilds it from the
                // new product, restores ShowMonth from the saved setting and rebuilds the month
                // dropdown.
                UnSubAll(null);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        tQuoteView.viewModel.list_show_month.Clear();
                        tQuoteView.viewModel.list_sub_symbols.Clear();
                        tQuoteView.viewModel.list_sub_underlyings.Clear();
                        tQuoteView.viewModel.dict_list_price.Clear();
                        tQuoteView.viewModel.strike_strikePrice_map.Clear();
                        tQuoteView.viewModel.dict_symbol.Clear();
                        tQuoteView.viewModel.dict_Underlying.Clear();
                        tQuoteView.viewModel.dict_target_tick_underlying.Clear();
                        tQuoteView.viewModel.dict_leftDay.Clear();
                        tQuoteView.viewModel.dict_endDate.Clear();
                        tQuoteView.viewModel.dict_showPriceList.Clear();
                        tQuoteView.viewModel.list_SetPRIADJ.Clear();
                        tQuoteView.viewModel.dict_priceData.Clear();
                        tQuoteView.viewModel.dict_optionDataC.Clear();
                        tQuoteView.viewModel.dict_optionDataP.Clear();

                        tQuoteView.viewModel.dict_priceData_title.Clear();
                        tQuoteView.viewModel.dict_optionDataC_title.Clear();
                        tQuoteView.viewModel.dict_optionDataP_title.Clear();

                        tQuoteView.viewModel.dict_symbol_setPRIADJ.Clear();

                        ShowMonth.Clear();
                        // An empty saved value leaves ShowMonth empty, so SetMonth shows all
                        // months.
                        if (m_ShowMonth.Length > 0)
                        {
                            ShowMonth = m_ShowMonth.Split(',').ToList<string>();
                            ShowMonth.Sort();
                        }

                        tQuoteView.viewModel.priceDatas.Clear();
                        tQuoteView.viewModel.optionDatasCall.Clear();
                        tQuoteView.viewModel.optionDatasPut.Clear();

                        SetMonth();
                        // Items tagged "title" survive. The rest are removed and re-added, all
                        // checked.
                        if (comboBox_month.Items.Count > 1)
                        {
                            foreach (ComboBoxItem comboBoxItem in comboBox_month.Items.Cast<ComboBoxItem>().ToList())
                            {
                                if(comboBoxItem.Tag == null || comboBoxItem.Tag.ToString() != "title")
                                {
                                    comboBox_month.Items.Remove(comboBoxItem);
                                }
                                
                            }
                        }

                        foreach (string month in list_month)
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            CheckBox checkBox = new CheckBox();
                            checkBox.FontSize = 13;
                            checkBox.Click += CheckBox_month_Click;
                            checkBox.Content = month;
                            checkBox.Tag = month;
                            checkBox.IsChecked = true;
                            checkBox.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            comboBoxItem.Tag = month;
                            comboBoxItem.Content = checkBox;
                            comboBox_month.Items.Add(comboBoxItem);
                            commonLogs.Debug(this, "5 combobox add month "+month);
                        }

                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        private void btn_test1_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_test2_Click(object sender, RoutedEventArgs e)
        {
            // Calls DeleteMonth from a separate thread, which takes the dispatcher path inside
            // DeleteMonth.
            new Thread(() =>
            {
                DeleteMonth("202001");
            }).Start();
        }

        /// <summary>
        /// Persists the switch, rebuilds the price lists, then runs ReSetATM for every symbol key
        /// in dict_list_price, so the chain reflects the new setting.
        /// </summary>
        private void checkBox_showSetPriADJ_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_showSetPriADJ.IsChecked == true)
            {
                ShowSetPRIADJ = "1";
            }
            else
            {
                ShowSetPRIADJ = "0";
            }

            //保存开关状态
            string path = Prop.AppRootPath + @"UserSetting.ini";
            TCoreAPI.Util.WriteString("OptionChains", "ShowSetPRIADJ", ShowSetPRIADJ, path);

            tQuoteView.viewModel.ReSetPriceList();
            
            foreach (string symbol_name in tQuoteView.viewModel.dict_list_price.Keys)
            {
                tQuoteView.viewModel.ReSetATM(symbol_name);
            }
        }
        private void btn_clearSIMQty_Click(object sender, RoutedEventArgs e)
        {
            // Holds the lock on dict_acc_sim_position throughout. Every non-zero simulated
            // position of a symbol in this chain, or of the target symbol, is set to 0. Then the
            // whole dictionary is cleared, including entries for other symbols. Other code that
            // touches this dictionary must take the same lock.
            lock (tQuoteView.viewModel.dict_acc_sim_position)
            {
                foreach (string key in tQuoteView.viewModel.dict_acc_sim_position.Keys)
                {
                    if(tQuoteView.viewModel.dict_acc_sim_position[key] != 0)
                    {
                        if (tQuoteView.viewModel.list_all_symbol.Contains(key) || targetQuoteView.viewModel.Symbol == key)
                        {
                            OptionChainsModule.OrderService.SetSimPosition(key, 0, null);
                            commonLogs.Debug(this, "SetSimPosition symbol=" + key + " qty=0");
                        }
                    }
                }
                tQuoteView.viewModel.dict_acc_sim_position.Clear();
            }
        }

        /// <summary>
        /// Publishes an OpenWidget request for the current product on the OpenWidget platform;
        /// without a product nothing happens. The two buttons below differ only in the menu item
        /// they request.
        /// </summary>
        private void btn_track_vol_Click(object sender, RoutedEventArgs e)
        {
            if (m_classTypeInfo != null)
            {
                OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                args.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.ItemAnalysis_VolatilityTrendView;
                args.ClassTypeInfo = this.m_classTypeInfo;
                args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
            }
        }

        private void btn_skew_chart_Click(object sender, RoutedEventArgs e)
        {
            if (m_classTypeInfo != null)
            {
                OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                args.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.ItemWidget_OptionSkew;
                args.ClassTypeInfo = this.m_classTypeInfo;
                args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
            }
        }

        private void btn_position_analyzer_Click(object sender, RoutedEventArgs e)
        {
            if (m_classTypeInfo != null)
            {
                OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                args.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.ItemAnalysis_PositionAnalyzer;
                args.ClassTypeInfo = this.m_classTypeInfo;
                args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
            }
        }

        /// <summary>
        /// Accepts two shapes: (account, underlying, greeks) and (underlying, greeks), the latter
        /// filed under the empty account. Each update replaces the previous value for that account
        /// and underlying. An empty account or underlying drops the update, and any other object is
        /// ignored.
        /// </summary>
        private void SummaryPositionGreeksUpdate(object obj)
        {
            try
            {
                Tuple<string, string, UnderlyingSumPosGreeks> tuple_account_underlying_greeks;
                if ((tuple_account_underlying_greeks = obj as Tuple<string, string, UnderlyingSumPosGreeks>) != null)
                {
                    string account = tuple_account_underlying_greeks.Item1;
                    string underlying = tuple_account_underlying_greeks.Item2;
                    UnderlyingSumPosGreeks unreg = tuple_account_underlying_greeks.Item3;
                    if (string.IsNullOrEmpty(account))
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(underlying))
                    {
                        return;
                    }
                    if (!dict_SummaryPosition.ContainsKey(account))
                    {
                        dict_SummaryPosition[account] = new Dictionary<string, UnderlyingSumPosGreeks>();
                    }
                    dict_SummaryPosition[account][underlying] = unreg;

                    // Totals are recomputed from all stored entries on every update rather than
                    // adjusted incrementally.
                    UpdateSummaryPositionGreeks();
                }
                else
                {
                    Tuple<string, UnderlyingSumPosGreeks> tuple_underlying_greeks;
                    if ((tuple_underlying_greeks = obj as Tuple<string, UnderlyingSumPosGreeks>) != null)
                    {
                        //不加到account下
                        string account = "";
                        string underlying = tuple_underlying_greeks.Item1;
                        UnderlyingSumPosGreeks unreg = tuple_underlying_greeks.Item2;
                        if (string.IsNullOrEmpty(underlying))
                        {
                            return;
                        }
                        if (!dict_SummaryPosition.ContainsKey(account))
                        {
                            dict_SummaryPosition[account] = new Dictionary<string, UnderlyingSumPosGreeks>();
                        }
                        dict_SummaryPosition[account][underlying] = unreg;

                        UpdateSummaryPositionGreeks();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Blanks every displayed greek and P&amp;L field, then sums the stored entries of accounts
        /// that pass list_filter_account and whose underlying is a prefix of the target symbol. The
        /// sums are written formatted with N0. Fields that nothing contributes to stay blank.
        /// </summary>
        private void UpdateSummaryPositionGreeks()
        {
            //先清空所有值
            foreach (MoneyGreeksData moneyGreeksDataYd in targetQuoteView.dict_totalMoneyGreeksData.Values)
            {
                moneyGreeksDataYd.Delta = "";
                moneyGreeksDataYd.Gamma = "";
                moneyGreeksDataYd.Theta = "";
                moneyGreeksDataYd.Vega = "";
            }
            foreach (MoneyGreeksData moneyGreeksDataTd in targetQuoteView.dict_todayMoneyGreeksData.Values)
            {
                moneyGreeksDataTd.Delta = "";
                moneyGreeksDataTd.Gamma = "";
                moneyGreeksDataTd.Theta = "";
                moneyGreeksDataTd.Vega = "";
            }
            foreach (PLData plData in targetQuoteView.dict_plData.Values)
            {
                plData.PL = "";
                plData.TheoryPL = "";
                plData.FloatingPL = "";
                plData.ClosePL = "";
            }
            //再加总账号
            Dictionary<string, decimal> dict_total_delta = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_total_gamma = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_total_theta = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_total_vega = new Dictionary<string, decimal>();

            Dictionary<string, decimal> dict_total_delta_td = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_total_gamma_td = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_total_theta_td = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_total_vega_td = new Dictionary<string, decimal>();

            Dictionary<string, decimal> dict_pl = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_theorypl = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_pl_td = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_theorypl_td = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_pl_total = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_theorypl_total = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_floatpl_total = new Dictionary<string, decimal>();
            Dictionary<string, decimal> dict_closepl_total = new Dictionary<string, decimal>();

            foreach (string account in dict_SummaryPosition.Keys.ToList<string>())
            {
                // With filter {A1}, only entries of A1 count. Entries stored under the empty
                // account count only when the filter is empty or contains "".
                if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                {
                    foreach (string underlying in dict_SummaryPosition[account].Keys)
                    {
                        // Prefix match: underlying "AB" counts for target symbol "AB2001" and for
                        // any other symbol starting with "AB".
                        if (!string.IsNullOrEmpty(targetQuoteView.viewModel.Symbol) && targetQuoteView.viewModel.Symbol.StartsWith(underlying))
                        {
                            UnderlyingSumPosGreeks unreg = dict_SummaryPosition[account][underlying];
                            foreach (string key in unreg.dctSummmary.Keys)
                            {
                                if (!dict_total_delta.ContainsKey(key))
                                {
                                    dict_total_delta[key] = 0;
                                }
                                if (!dict_total_gamma.ContainsKey(key))
                                {
                                    dict_total_gamma[key] = 0;
                                }
                                if (!dict_total_theta.ContainsKey(key))
                                {
                                    dict_total_theta[key] = 0;
                                }
                                if (!dict_total_vega.ContainsKey(key))
                                {
                                    dict_total_vega[key] = 0;
                                }

                                if (!dict_total_delta_td.ContainsKey(key))
                                {
                                    dict_total_delta_td[key] = 0;
                                }
                                if (!dict_total_gamma_td.ContainsKey(key))
                                {
                                    dict_total_gamma_td[key] = 0;
                                }
                                if (!dict_total_theta_td.ContainsKey(key))
                                {
                                    dict_total_theta_td[key] = 0;
                                }
                                if (!dict_total_vega_td.ContainsKey(key))
                                {
                                    dict_total_vega_td[key] = 0;
                                }

                                if (!dict_pl.ContainsKey(key))
                                {
                                    dict_pl[key] = 0;
                                }
                                if (!dict_theorypl.ContainsKey(key))
                                {
                                    dict_theorypl[key] = 0;
                                }
                                if (!dict_pl_td.ContainsKey(key))
                                {
                                    dict_pl_td[key] = 0;
                                }
                                if (!dict_theorypl_td.ContainsKey(key))
                                {
                                    dict_theorypl_td[key] = 0;
                                }
                                if (!dict_pl_total.ContainsKey(key))
                                {
                                    dict_pl_total[key] = 0;
                                }
                                if (!dict_theorypl_total.ContainsKey(key))
                                {
                                    dict_theorypl_total[key] = 0;
                                }
                                if (!dict_floatpl_total.ContainsKey(key))
                                {
                                    dict_floatpl_total[key] = 0;
                                }
                                if (!dict_closepl_total.ContainsKey(key))
                                {
                                    dict_closepl_total[key] = 0;
                                }

                                // TryParse leaves 0 when a string is empty or not a number, so
                                // such fields add nothing. Example: delta strings "1200.4" and
                                // "300" from two accounts total 1500.4, shown as "1,500" by N0 in
                                // a culture that groups with commas.
                                decimal delta = 0;
                                decimal gamma = 0;
                                decimal theta = 0;
                                decimal vega = 0;
                                decimal.TryParse(unreg.dctSummmary[key].D_DeltaString, out delta);
                                decimal.TryParse(unreg.dctSummmary[key].D_GammaString, out gamma);
                                decimal.TryParse(unreg.dctSummmary[key].D_ThetaString, out theta);
                                decimal.TryParse(unreg.dctSummmary[key].D_VegaString, out vega);
                                dict_total_delta[key] += delta;
                                dict_total_gamma[key] += gamma;
                                dict_total_theta[key] += theta;
                                dict_total_vega[key] += vega;
                                decimal delta_td = 0;
                                decimal gamma_td = 0;
                                decimal theta_td = 0;
                                decimal vega_td = 0;
                                decimal.TryParse(unreg.dctSummmary[key].D_TdDeltaString, out delta_td);
                                decimal.TryParse(unreg.dctSummmary[key].D_TdGammaString, out gamma_td);
                                decimal.TryParse(unreg.dctSummmary[key].D_TdThetaString, out theta_td);
                                decimal.TryParse(unreg.dctSummmary[key].D_TdVegaString, out vega_td);
                                dict_total_delta_td[key] += delta_td;
                                dict_total_gamma_td[key] += gamma_td;
                                dict_total_theta_td[key] += theta_td;
                                dict_total_vega_td[key] += vega_td;

                                // P&L is summed only from the "Total" key; other keys contribute
                                // greeks only.
                                if (key == "Total")
                                {
                                    decimal yd_pl = 0;
                                    decimal yd_theory_pl = 0;
                                    decimal.TryParse(unreg.dctSummmary[key].YdOrgPnLString, out yd_pl);
                                    decimal.TryParse(unreg.dctSummmary[key].YdOrgTheoPnLString, out yd_theory_pl);
                                    dict_pl[key] += yd_pl;
                                    dict_theorypl[key] += yd_theory_pl;
                                    decimal td_bs_pl = 0;
                                    decimal td_bs_theory_pl = 0;
                                    decimal.TryParse(unreg.dctSummmary[key].TdBSPnLString, out td_bs_pl);
                                    decimal.TryParse(unreg.dctSummmary[key].TdBSTheoPnLString, out td_bs_theory_pl);
                                    dict_pl_td[key] += td_bs_pl;
                                    dict_theorypl_td[key] += td_bs_theory_pl;
                                    decimal total_pl = 0;
                                    decimal total_theory_pl = 0;
                                    decimal total_float_pl = 0;
                                    decimal total_close_pl = 0;
                                    decimal.TryParse(unreg.dctSummmary[key].TotalPnLString, out total_pl);
                                    decimal.TryParse(unreg.dctSummmary[key].TotalTheoPnLString, out total_theory_pl);
                                    decimal.TryParse(unreg.dctSummmary[key].TotalFloatPnLString, out total_float_pl);
                                    decimal.TryParse(unreg.dctSummmary[key].TotalClosePnLString, out total_close_pl);
                                    dict_pl_total[key] += total_pl;
                                    dict_theorypl_total[key] += total_theory_pl;
                                    dict_floatpl_total[key] += total_float_pl;
                                    dict_closepl_total[key] += total_close_pl;
                                }
                            }
                        }
                    }

                    // This write-back sits inside the account loop, so it runs after each account
                    // with the running sums, and the last pass leaves the full totals. Rows are
                    // created for keys not seen before.
                    foreach (string key in dict_total_delta.Keys)
                    {
                        MoneyGreeksData moneyGreeksDataYd = null;
                        if (!targetQuoteView.dict_totalMoneyGreeksData.ContainsKey(key))
                        {
                            moneyGreeksDataYd = new MoneyGreeksData(key);
                            targetQuoteView.dict_totalMoneyGreeksData[key] = moneyGreeksDataYd;
                        }
                        else
                        {
                            moneyGreeksDataYd = targetQuoteView.dict_totalMoneyGreeksData[key];
                        }
                        if (moneyGreeksDataYd != null)
                        {
                            moneyGreeksDataYd.Delta = dict_total_delta[key].ToString("N0");
                            moneyGreeksDataYd.Gamma = dict_total_gamma[key].ToString("N0");
                            moneyGreeksDataYd.Theta = dict_total_theta[key].ToString("N0");
                            moneyGreeksDataYd.Vega = dict_total_vega[key].ToString("N0");
                        }
                        MoneyGreeksData moneyGreeksDataTd = null;
                        if (!targetQuoteView.dict_todayMoneyGreeksData.ContainsKey(key))
                        {
                            moneyGreeksDataTd = new MoneyGreeksData(key);
                            targetQuoteView.dict_todayMoneyGreeksData[key] = moneyGreeksDataTd;
                        }
                        else
                        {
                            moneyGreeksDataTd = targetQuoteView.dict_todayMoneyGreeksData[key];
                        }
                        if (moneyGreeksDataTd != null)
                        {
                            moneyGreeksDataTd.Delta = dict_total_delta_td[key].ToString("N0");
                            moneyGreeksDataTd.Gamma = dict_total_gamma_td[key].ToString("N0");
                            moneyGreeksDataTd.Theta = dict_total_theta_td[key].ToString("N0");
                            moneyGreeksDataTd.Vega = dict_total_vega_td[key].ToString("N0");
                        }
                    }
                    // The "Total" sums feed three rows. Yd and Td show PL and TheoryPL with "-"
                    // for floating and close P&L, while Total shows all four.
                    foreach (string key in dict_pl.Keys)
                    {
                        if (key == "Total")
                        {
                            PLData data_yd = null;
                            data_yd = null;
                            if (!targetQuoteView.dict_plData.ContainsKey("Yd"))
                            {
                                data_yd = new PLData();
                                targetQuoteView.dict_plData["Yd"] = data_yd;
                            }
                            else
                            {
                                data_yd = targetQuoteView.dict_plData["Yd"];
                            }
                            if (data_yd != null)
                            {
                                data_yd.PL = dict_pl[key].ToString("N0");
                                data_yd.TheoryPL = dict_theorypl[key].ToString("N0");
                                data_yd.FloatingPL = "-";
                                data_yd.ClosePL = "-";
                            }

                            data_yd = null;
                            if (!targetQuoteView.dict_plData.ContainsKey("Td"))
                            {
                                data_yd = new PLData();
                                targetQuoteView.dict_plData["Td"] = data_yd;
                            }
                            else
                            {
                                data_yd = targetQuoteView.dict_plData["Td"];
                            }
                            if (data_yd != null)
                            {
                                data_yd.PL = dict_pl_td[key].ToString("N0");
                                data_yd.TheoryPL = dict_theorypl_td[key].ToString("N0");
                                data_yd.FloatingPL = "-";
                                data_yd.ClosePL = "-";
                            }

                            data_yd = null;
                            if (!targetQuoteView.dict_plData.ContainsKey("Total"))
                            {
                                data_yd = new PLData();
                                targetQuoteView.dict_plData["Total"] = data_yd;
                            }
                            else
                            {
                                data_yd = targetQuoteView.dict_plData["Total"];
                            }
                            if (data_yd != null)
                            {
                                data_yd.PL = dict_pl_total[key].ToString("N0");
                                data_yd.TheoryPL = dict_theorypl_total[key].ToString("N0");
                                data_yd.FloatingPL = dict_floatpl_total[key].ToString("N0");
                                data_yd.ClosePL = dict_closepl_total[key].ToString("N0");
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies a strike count broadcast as "exchange,code,count". Only a view with the same
        /// exchange and class code reacts, and one whose count already matches does nothing. The
        /// selection handler is detached while the combo item is chosen, so the change is neither
        /// broadcast nor saved again.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionChains_ChangeShowStrike")
                {
                    if (m_classTypeInfo != null)
                    {
                        comboBox_strike.SelectionChanged -= comboBox_strike_SelectionChanged;
                        string[] splited = MsgData.ToString().Split(',');
                        if (splited[0] == this.m_classTypeInfo.ExchangeInfo.Code
                            && splited[1] == this.m_classTypeInfo.Code)
                        {
                            int tag_num = -1;
                            // A count that does not parse becomes -1 and selects the "All" item.
                            if (!Int32.TryParse(splited[2], out tag_num))
                            {
                                tag_num = -1;
                            }
                            if (this.m_show_strike_count != tag_num)
                            {
                                this.m_show_strike_count = tag_num;
                                if (this.m_show_strike_count < 0)
                                {
                                    foreach (ComboBoxItem comboBoxItem in comboBox_strike.Items)
                                    {
                                        if (comboBoxItem.Tag.ToString() == "All")
                                        {
                                            comboBox_strike.SelectedItem = comboBoxItem;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (ComboBoxItem comboBoxItem in comboBox_strike.Items)
                                    {
                                        if (comboBoxItem.Tag.ToString() == m_show_strike_count.ToString())
                                        {
                                            comboBox_strike.SelectedItem = comboBoxItem;
                                            break;
                                        }
                                    }
                                }
                                //通知切换档位
                                tQuoteView.ChangeShowStrike();
                            }
                        }
                        comboBox_strike.SelectionChanged += comboBox_strike_SelectionChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #region 设置

        /// <summary>
        /// Builds the ShowTodayTrade menu item once, starting from the current switch value, and
        /// hands the list to the MDI window on every load.
        /// </summary>
        private void SetSettingItem()
        {
            if (list_menuItem.Count == 0)
            {
                MenuItem menuItem = null;
                menuItem = new MenuItem();
                list_menuItem.Add(menuItem);
                menuItem.IsCheckable = true;
                menuItem.IsChecked = ShowTodayTrade;
                menuItem.Header = Func.GetResource("OptionChains.ShowTodayTrade", "显示当日交易").ToString();
                menuItem.Tag = "ShowTodayTrade";
                menuItem.Click += Item_Click;
            }
            if (mdiWindow != null)
            {
                mdiWindow.SetSettingItem(list_menuItem);
            }
        }

        /// <summary>
        /// When ShowTodayTrade is on, sets columns 0 to 3 of the target montage grid to equal star
        /// widths, which shows column 2. When it is off, column 2 gets width 0. SetSettingString
        /// also calls this with a null event argument.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                if (menuItem.Tag != null)
                {
                    string key = menuItem.Tag.ToString();
                    if (key == "ShowTodayTrade")
                    {
                        ShowTodayTrade = menuItem.IsChecked;
                        if (ShowTodayTrade)
                        {
                            targetQuoteView.grid_montage.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                            targetQuoteView.grid_montage.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                            targetQuoteView.grid_montage.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                            targetQuoteView.grid_montage.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                        }
                        else
                        {
                            targetQuoteView.grid_montage.ColumnDefinitions[2].Width = new GridLength(0);
                        }
                    }
                }
            }
        }
        #endregion 设置
    }
}
