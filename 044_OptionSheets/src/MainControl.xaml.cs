/*
 * Hosts an option quote sheet widget that attaches handlers to the quote, order and symbol-info
 * services when it is built and detaches them in Dispose. A product class can come from a saved
 * layout string, an AddNewTab event-platform message or a new-tab parameter. Each of these ends in
 * GetSymbolClassifications, and a saved layout waits for the symbol-info service's ServiceReady
 * event when that service is not yet ready. An account chosen through a TradingAccountSelected
 * message rebuilds the account filter before greeks are recalculated. Unloading schedules a
 * one-shot unsubscription after a configured delay, and loading again cancels it or resubscribes.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Exceptions;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using OptionQuoteSheets;
using Predefine.Interfaces.Infrastructure.Config;
using Predefine.Domains.Infrastructure.ConfigData;
using System.Windows.Forms;
using I4Framework;
using System.Windows.Forms.Integration;
using System.Windows.Interop;

namespace OptionSheets
{
    /// <summary>
    /// MainControl.xaml 的交互逻辑
    /// </summary>
    public partial class MainControl : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Tag value that GetSettingString saves when no product class is resolved, so the saved
        /// layout carries a title but no exchange or class codes.
        /// </summary>
        private const string NoSymbolString = "Select Symbol";
        /// <summary>
        /// Backing field for ShowBidAskVolume. The constructor writes it directly, so
        /// DoShowBidAskVolume is not run during construction.
        /// </summary>
        private int showBidAskVolume;

        public int ShowBidAskVolume
        {
            get
            {
                return showBidAskVolume;
            }
            set
            {
                // The redraw runs only on a real change: assigning the current value again does
                // nothing.
                if (showBidAskVolume != value)
                {
                    showBidAskVolume = value;
                    this.DoShowBidAskVolume();
                }
            }
        }

        private readonly ICommonLogs logger = OptionQuoteSheetsModule.CommonLogs;

        private bool isSubed;
        /// <summary>
        /// One-shot timer created on Unloaded that unsubscribes symbols after a delay. Loaded and
        /// Dispose dispose it, which cancels a pending unsubscription.
        /// </summary>
        private System.Threading.Timer subSymbolTimer;
        public ClassTypeInfo classTypeInfo = null;
        private AlertSettingData alertSettingData = null;
        /// <summary>
        /// 行情服務
        /// </summary>
        private readonly IQuoteService quoteService;
        /// <summary>
        /// 交易服務
        /// </summary>
        private readonly IOrderService orderService;
        private readonly ISymbolInfoService symbolInfoService;
        private readonly IConfigStore configStore;
        private readonly IGobalSetting gobalSetting;
        private bool quoteReceived;

        public MainControl(IQuoteService quoteService, IOrderService orderService, ISymbolInfoService symbolInfoService, IConfigStore configStore, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.quoteService = quoteService;
            this.quoteService.OnQuoteData += QuoteAPI_OnQuoteData;
            this.quoteService.OnGreeksData += QuoteAPI_OnGreeksData;
            this.orderService = orderService;
            this.orderService.OnPosition += OrderAPI_OnPosition;
            this.orderService.OnWorgingOrderQty += OnWorgingOrderQty;
            this.orderService.OnPositionRemove += OrderAPI_OnPositionRemove;
            this.symbolInfoService = symbolInfoService;
            this.symbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            this.configStore = configStore;
            // Reads the saved app property as text, defaulting to "0". For example, "1" gives 1,
            // while a non-integer such as "abc" fails TryParse and leaves the value at 0.
            if(!Int32.TryParse(I4Framework.Func.GetAppCommonProperty("ShowBidAskVolume", "0").ToString(),out this.showBidAskVolume))
            {
                this.showBidAskVolume = 0;
            }
            this.gobalSetting = gobalSetting;

           // Kept as the raw property string ("0" by default) rather than parsed to a bool.
           this.IsVertical = I4Framework.Func.GetAppCommonProperty("OptionSheet_isVertical", "0").ToString();

            eventPlatformFactory = this.EventPlatformFactory;
        }

        /// <summary>
        /// Resolves the product class lazily. It runs only while classTypeInfo is still null and
        /// both codes are known, and those codes are stored by ApplyLayoutSettingData. Once a class
        /// is resolved, later SymbolInfoUpdate events do nothing here.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            if (null == this.classTypeInfo && !string.IsNullOrEmpty(this.m_ExchangeInfo_code) && !string.IsNullOrEmpty(this.m_ClassTypeInfo_code)) 
            {
                // This lookup always asks for the Options symbol type, whatever type was saved in
                // the layout.
                this.classTypeInfo = this.symbolInfoService.GetClassTypeInfo(this.m_ExchangeInfo_code, this.m_ClassTypeInfo_code, SymbolType.Options.ToString());

                if (null != this.classTypeInfo)
                {
                    // 顯示商品清單
                    this.GetSymbolClassifications(this.classTypeInfo);
                }
            }
        }

        public string m_query_key = "";
        public Dictionary<string, ObservableCollection<QuoteTableData>> dict_quoteTableDatas = new Dictionary<string, ObservableCollection<QuoteTableData>>();//月，table
        public Dictionary<string, Dictionary<string, ObservableCollection<QuoteTableVerticalData>>> dict_quoteTableVerticalDatas = new Dictionary<string, Dictionary<string, ObservableCollection<QuoteTableVerticalData>>>();//月，strike,data

        public Dictionary<string, decimal> dict_alert_iv_up = new Dictionary<string, decimal>();
        public Dictionary<string, decimal> dict_alert_iv_down = new Dictionary<string, decimal>();
        public Dictionary<string, int> dict_alert_volume = new Dictionary<string, int>();

        public Dictionary<string, UserControlQuoteTable> dict_quoteTable = new Dictionary<string, UserControlQuoteTable>();
        public List<string> list_buy_symbol = new List<string>();
        public List<string> list_sell_symbol = new List<string>();
        List<string> list_underlying = new List<string>();


        public string HotMonth = "";//近月合約 例：202306
        public Dictionary<string, string> dict_month_enddate = new Dictionary<string, string>();
        public string IsVertical = "0";
        /// <summary>
        /// Title restored by ClearQuoteData. MainControl_Loaded replaces it with the control's Tag
        /// when that Tag is a string.
        /// </summary>
        private string defaultTitle = "Select Product";

        public Dictionary<string, int> dict_month_atm_index = new Dictionary<string, int>();//0为strike最小，最后一个为strike最大
        private string m_broker = "";
        private string m_account = "";
        private bool needJumpToATM = true;
        /// <summary>
        /// 價格顯示 1:實際價格 2:百分比價格
        /// </summary>
        public int PriceType = 1;
        private string m_symbol = "";
        public Dictionary<string, List<DataGridForVertical>> dic_Month2DGFV = new Dictionary<string, List<DataGridForVertical>>();
        public Dictionary<string, List<string>> dic_Month2ATM = new Dictionary<string, List<string>>();
        public Dictionary<string, decimal> dict_MonthNStrike2iv = new Dictionary<string, decimal>();
        public List<decimal> list_strike = new List<decimal>();
        private Dictionary<string, decimal> dict_strikeString_to_strikeDecimal = new Dictionary<string, decimal>();
        private List<string> list_sub_symbol = new List<string>();//记录所有订阅的symbol
        public List<string> list_month = new List<string>();
        private Dictionary<string, List<decimal>> dict_month_strke = new Dictionary<string, List<decimal>>();
        public string m_SetPRIADJ = "";
        private ReaderWriterLockSlim subSymbolReaderWriterLockSlim = new ReaderWriterLockSlim();

        public Dictionary<decimal, string> strike_strikePrice_map = new Dictionary<decimal, string>();
        public Dictionary<string, string> dict_month_strike_productType = new Dictionary<string, string>();

 

        private Dictionary<TabItem, bool> listQuoteTableDataNeedSetColumn = new Dictionary<TabItem, bool> { };

        /// <summary>
        /// Holds "BrokerId-AccountId" keys for the accounts whose positions are shown. It is filled
        /// by SetAccount only while the filter checkbox is checked, and otherwise stays empty.
        /// </summary>
        public List<string> list_filter_account = new List<string>();

        public Puzzle.Predefine.Domains.Services.Order.TradingAccount SelectTradingAccount;

        public bool inInputFocus = false;


        public SettingWindow settingWin;

        public GeneralSetting generalSetting;
        public AlertSetting alertSetting;
        private bool isUnloaded;

        /// <summary>
        /// These codes are kept separately from classTypeInfo so that a later SymbolInfoUpdate can
        /// retry the lookup if it returned null the first time.
        /// </summary>
        private string m_ExchangeInfo_code = "";
        private string m_ClassTypeInfo_code = "";
        /// <summary>
        /// Layout waiting for the symbol-info service to become ready. Only the most recent
        /// SetSettingString call is kept here.
        /// </summary>
        private LayoutSettingData pendingLayoutSettingData;



        /// <summary>
        /// Re-applies the account filter by rebuilding position data from scratch and then
        /// recomputing the greeks report for all symbols.
        /// </summary>
        public void DoFilterAccount()
        {
            UpdatePositionData(null);
            CalcReportGreeks("");
        }


        public Dictionary<string, long> dict_delta_long = new Dictionary<string, long>();//嚙磅象code delta
        public Dictionary<string, long> dict_gamma_long = new Dictionary<string, long>();
        public Dictionary<string, long> dict_theta_long = new Dictionary<string, long>();
        public Dictionary<string, long> dict_vega_long = new Dictionary<string, long>();

        public Dictionary<string, string> dict_mid = new Dictionary<string, string>();//嚙磅象code bid ask 平均值string

        public Dictionary<string, string> dict_BIVChange = new Dictionary<string, string>();
        public Dictionary<string, string> dict_SIVChange = new Dictionary<string, string>();
        public Dictionary<string, List<string>> dict_bid = new Dictionary<string, List<string>>();//嚙磅象code buy
        public Dictionary<string, List<string>> dict_ask = new Dictionary<string, List<string>>();//嚙磅象code sell
        public Dictionary<string, List<string>> dict_bidVolume = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> dict_askVolume = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> dict_biv = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> dict_siv = new Dictionary<string, List<string>>();
        public Dictionary<string, string> dict_change = new Dictionary<string, string>();//嚙磅象code tradingPriceChange_string

        public Dictionary<string, long> dict_tradingPrice_long = new Dictionary<string, long>();//嚙磅象code tradingPrice long
        public Dictionary<string, long> dict_settlementPrice_long = new Dictionary<string, long>();//嚙磅象code settlementPrice
        public Dictionary<string, long> dict_upperLimitPrice_long = new Dictionary<string, long>();//嚙磅象code 漲停 long
        public Dictionary<string, long> dict_lowerLimitPrice_long = new Dictionary<string, long>();//嚙磅象code 跌停 long
        public Dictionary<string, long> dict_referencePrice_long = new Dictionary<string, long>();//嚙磅象code referencePrice
        public Dictionary<string, int> dict_tradingPriceChange_color = new Dictionary<string, int>();
        public Dictionary<string, int> dict_high_color = new Dictionary<string, int>();
        public Dictionary<string, int> dict_low_color = new Dictionary<string, int>();
        public Dictionary<string, decimal> dict_iv = new Dictionary<string, decimal>();//計算達到該價格的
        public Dictionary<string, decimal> dict_b_iv = new Dictionary<string, decimal>();
        public Dictionary<string, decimal> dict_s_iv = new Dictionary<string, decimal>();
        public Dictionary<string, int> dict_tradQuantity = new Dictionary<string, int>();


        public Dictionary<string, string> dict_timeValueBuy = new Dictionary<string, string>();
        public Dictionary<string, string> dict_timeValueSell = new Dictionary<string, string>();

        public Dictionary<string, decimal> dict_reset_iv = new Dictionary<string, decimal>();//恢復顯示初始計算的iv;

        private Dictionary<string, Dictionary<string, int>> dict_acc_position_buy = new Dictionary<string, Dictionary<string, int>>();//symbol account 組合的倉位 
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_sell = new Dictionary<string, Dictionary<string, int>>();//symbol account 組合的倉位 
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_today_buy = new Dictionary<string, Dictionary<string, int>>();//symbol account 組合的倉位 
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_today_sell = new Dictionary<string, Dictionary<string, int>>();//symbol account 組合的倉位 

        private Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>>();//symbol account 組合的worlingBuyqty
        private Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>>();//symbol account 組合的worlingsell 
        private Queue calc_greeks_queue = new Queue();
        private System.Threading.Timer queueTimer;
        public int m_index = -1;


        /// <summary>
        /// Replaces the selected account and rebuilds list_filter_account from it. The greeks
        /// report is always recalculated at the end, whether or not the filter checkbox is checked.
        /// </summary>
        public void SetAccount(Puzzle.Predefine.Domains.Services.Order.TradingAccount account, Guid guid)
        {

            this.ClearAccountData();
            // SelectTradingAccount is cleared before ApplyTradingAccount runs and is only set
            // afterwards, so code reading it during that call sees null rather than the old
            // account.
            this.SelectTradingAccount = null;

            this.ApplyTradingAccount(account);

            this.SelectTradingAccount = account;
            // The filter list is emptied on every call, so an unchecked or indeterminate checkbox
            // leaves no account filter at all.
            list_filter_account.Clear();
            if (this.uc1.checkBox_filterAccount.IsChecked != null)
            {
                if (this.uc1.checkBox_filterAccount.IsChecked == true)
                {
                    if (this.SelectTradingAccount != null)
                    {
                        // A group account contributes one key per sub-account, while a single
                        // account contributes one key. For example, broker "B1" with account "A9"
                        // gives "B1-A9".
                        if (SelectTradingAccount.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.Group)
                        {
                            foreach (Puzzle.Predefine.Domains.Services.Order.SubAccount subAccount in SelectTradingAccount.SubAccounts)
                            {
                                list_filter_account.Add(subAccount.BrokerId + "-" + subAccount.AccountId);
                            }
                        }
                        else
                        {
                            list_filter_account.Add(SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                        }
                    }
                    // When the filter is on, this already recalculates the greeks once, and the
                    // call below then runs the calculation again.
                    DoFilterAccount();
                }
            }
            CalcReportGreeks("");
        }

        private void ClearAccountData()
        {
            return;
        }

        /// <summary>
        /// Handles event-platform messages only when their Guid matches this control's channel, so
        /// messages meant for other windows are ignored.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            if (obj is EventPlatformArgs eventPlatformArgs && eventPlatformArgs.Guid == this.channel)
            {
                switch (eventPlatformArgs.EventPlatformChannel)
                {

                    case EventPlatformChannelEnum.TradingAccountSelected:
                        // SetAccount touches the filter checkbox, so it is marshalled onto the UI
                        // thread. Invoke blocks the sender until the account change finishes.
                        Dispatcher.Invoke(() =>
                        {
                            if (eventPlatformArgs.Args != null)
                            {
                                // Args that are not a TradingAccount become null through the cast,
                                // and SetAccount then runs with no account.
                                SetAccount(eventPlatformArgs.Args as Puzzle.Predefine.Domains.Services.Order.TradingAccount, this.channel);


                            }
                        });
                        break;
                    // When this control already shows a product and the message asks for new tabs,
                    // every listed class opens in its own tab. Otherwise the first class is loaded
                    // into this control and only the rest get tabs.
                    case EventPlatformChannelEnum.AddNewTab:
                        // 顯示商品清單
                        if (this.classTypeInfo is Puzzle.Predefine.Domains.ClassTypeInfo classTypeInfo && eventPlatformArgs is AddNewTabEventPlatformArgs addNewTabEventPlatformArgs && addNewTabEventPlatformArgs.IsAddNewTab)
                        {
                            // 顯示商品清單
                            IList<ClassTypeInfo> classTypeInfos = eventPlatformArgs.Args as IList<ClassTypeInfo>;
                            // A null or empty class list does nothing in either branch.
                            if (null != classTypeInfos && classTypeInfos.Count > 0)
                            {
                                for (int i = 0; i < classTypeInfos.Count; i++)
                                {
                                    // The third argument is true only for the first class in the
                                    // list.
                                    this.MdiWindow.AddTab(classTypeInfos[i], classTypeInfos[i].Name, i == 0);
                                }
                            }
                        }
                        else
                        {
                            // 顯示商品清單
                            IList<ClassTypeInfo> classTypeInfos = eventPlatformArgs.Args as IList<ClassTypeInfo>;
                            // Example: with three classes and no current product, index 0 is
                            // loaded here, and indexes 1 and 2 become new tabs.
                            if (null != classTypeInfos && classTypeInfos.Count > 0)
                            {
                                // The loading overlay is shown on the UI thread before the product
                                // list loads, since this handler may run on another thread.
                                Dispatcher.Invoke(new System.Action(() =>
                                {
                                    // 同步狀態以及改善體驗
                                    this.PART_OptionQuoteView.border_loading.Visibility = System.Windows.Visibility.Visible;
                                }));
                                // 初始化
                                this.GetSymbolClassifications(classTypeInfos[0]);
                                // 同窗口額外新增一個商品報價
                                for (int i = 1; i < classTypeInfos.Count; i++)
                                {
                                    // The loop starts at index 1 because index 0 has already been
                                    // loaded into this control.
                                    this.MdiWindow.AddTab(classTypeInfos[i], classTypeInfos[i].Name, i == 0);
                                }
                            }
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Tears down in this order: the base widget, the pending unsubscription timer, every
        /// service event handler, and finally the symbol subscriptions. Detaching the handlers
        /// stops quote, position and symbol callbacks from reaching a disposed control.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // 倒數取消訂閱計時器釋放
            if (null != this.subSymbolTimer)
            {
                // Disposing the timer first stops a delayed UnSubSymbol from firing on a pool
                // thread, since UnSubSymbol runs directly at the end of this method.
                this.subSymbolTimer.Dispose();
                this.subSymbolTimer = null;
            }

            if (null != this.quoteService)
            {
                // 取消報價事件訂閱
                this.quoteService.OnQuoteData -= QuoteAPI_OnQuoteData;
                // 取消Greeks事件訂閱
                this.quoteService.OnGreeksData -= QuoteAPI_OnGreeksData;

            }

            if (null != this.orderService)
            {
                // 取消訂單回報
                this.orderService.OnPosition -= OrderAPI_OnPosition;
                this.orderService.OnPositionRemove -= OrderAPI_OnPositionRemove;
                this.orderService.OnWorgingOrderQty -= OnWorgingOrderQty;
            }

            // Both ServiceReady handlers are removed. For ordinary delegate-backed events,
            // removing a handler that was never attached has no effect.
            this.symbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
            this.symbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;
            this.symbolInfoService.ServiceReady -= SymbolInfoService_LayoutReady;

            // 注銷商品
            this.UnSubSymbol();
        }

        /// <summary>
        /// Resets the per-product caches of strikes, months, underlyings, prices, colours, greeks,
        /// IVs and time values before another product is loaded. It does not touch account
        /// positions, working quantities, alert thresholds or the table collections. Any exception
        /// is logged and not rethrown.
        /// </summary>
        private void ClearData()
        {
            try
            {
                this.m_SetPRIADJ = "";
                dict_month_enddate.Clear();
                HotMonth = "";
                list_strike.Clear();
                list_sub_symbol.Clear();//记录所有订阅的symbol
                list_month.Clear();
                dict_month_strke.Clear();
                dict_month_strike_productType.Clear();
                list_underlying.Clear();


                dict_mid.Clear();//code bid ask 平均值string
                dict_BIVChange.Clear();
                dict_SIVChange.Clear();
                dict_bid.Clear();//code buy
                dict_ask.Clear();//code sell
                dict_bidVolume.Clear();
                dict_askVolume.Clear();
                dict_biv.Clear();
                dict_siv.Clear();

                dict_tradingPrice_long.Clear();//code tradingPrice long
                dict_settlementPrice_long.Clear();//code settlementPrice
                dict_upperLimitPrice_long.Clear();//code 漲停 long
                dict_lowerLimitPrice_long.Clear();//code 跌停 long
                dict_referencePrice_long.Clear();//code referencePrice
                dict_tradingPriceChange_color.Clear();
                dict_high_color.Clear();
                dict_low_color.Clear();


                dict_delta_long.Clear();//嚙磅象code delta
                dict_gamma_long.Clear();
                dict_theta_long.Clear();
                dict_vega_long.Clear();


                dict_iv.Clear();

                dict_b_iv.Clear();
                dict_s_iv.Clear();


                dict_reset_iv.Clear();

                dict_tradQuantity.Clear();

                dict_timeValueBuy.Clear();
                dict_timeValueSell.Clear();

                // ATM indexes are cleared together with the strikes, because each index points
                // into that month's strike order.
                dict_month_atm_index.Clear();

            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// 清除行情數據
        /// </summary>
        private void ClearQuoteData()
        {
            // All tab content is WPF UI, so the work is done synchronously on the dispatcher
            // thread.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                // Restores the title captured on Loaded, or "Select Product" if no string Tag was
                // captured.
                this.Tag = this.defaultTitle;
                foreach (TabItem tabItem in this.PART_OptionQuoteView.tabControl.Items)
                {
                    if (null != tabItem.Content)
                    {
                        UserControlQuoteTable userControlQuoteTable = tabItem.Content as UserControlQuoteTable;
                        UserControlQuoteTableVertical userControlQuoteTableVertical = tabItem.Content as UserControlQuoteTableVertical;
                        // Horizontal tables are emptied and removed from their tab. Vertical
                        // tables keep their control and only lose the month-to-data map.
                        if (null != userControlQuoteTable)
                        {
                            userControlQuoteTable.ClearData();
                            userControlQuoteTable.UpdateLayout();
                            tabItem.Content = null;
                            tabItem.UpdateLayout();
                        }
                        else if (null != userControlQuoteTableVertical)
                        {
                            userControlQuoteTableVertical.m_dicMonth2data.Clear();
                        }
                    }
                }
            }));
        }
        /// <summary>
        /// Shows the loading overlay first and then starts loading only if the parameter is a
        /// ClassTypeInfo.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                this.PART_OptionQuoteView.border_loading.Visibility = System.Windows.Visibility.Visible;
            }));
            if (parameter is ClassTypeInfo classTypeInfo)
            {
                this.GetSymbolClassifications(classTypeInfo);
            }
        }

        /// <summary>
        /// 儲存配置
        /// </summary>
        public override string GetSettingString()
        {
            // The serialized layout holds the tab title, the exchange and class codes, the symbol
            // type and an optional alert key. SetSettingString reads these same fields back.
            LayoutSettingData layoutSettingData = new LayoutSettingData();
            // With no product, only the placeholder title is saved. When the layout is restored,
            // its empty codes lead to the search mask.
            if (null == this.classTypeInfo)
            {
                // 空商品分類
                layoutSettingData.Tag = NoSymbolString;
                return layoutSettingData.Serializable();
            }
            layoutSettingData.Tag = this.classTypeInfo.Name;
            layoutSettingData.ExchangeInfoCode = this.classTypeInfo.ExchangeInfo.Code;
            layoutSettingData.ClassTypeInfoCode = this.classTypeInfo.Code;
            layoutSettingData.SymbolType = this.classTypeInfo.SymbolType.ToString();
            // AlertKey stays unset when no alert settings were loaded, so restoring the layout
            // skips the config lookup.
            if (this.alertSettingData != null)
                layoutSettingData.AlertKey = this.alertSettingData.Key;
            return layoutSettingData.Serializable();
        }

        /// <summary>
        /// 讀取配置
        /// </summary>
        public override void SetSettingString(string setting)
        {
            // The new instance is used only to call Deserializable, and its result replaces it.
            OptionQuoteSheets.LayoutSettingData layoutSettingData = new OptionQuoteSheets.LayoutSettingData();
            layoutSettingData = layoutSettingData.Deserializable<OptionQuoteSheets.LayoutSettingData>(setting);
            // 修改標題
            this.ChangeTitle(layoutSettingData.Tag);
            // A missing exchange or class code means no product can be resolved, so the user is
            // shown the search mask to pick one instead.
            if (string.IsNullOrEmpty(layoutSettingData.ExchangeInfoCode) || string.IsNullOrEmpty(layoutSettingData.ClassTypeInfoCode))
            {
                this.mdiWindow.ShowSearchMask();
                return;
            }
            else
            {
                // The overlay is shown before waiting on the service, so the user sees loading
                // while symbol info initializes.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    this.PART_OptionQuoteView.border_loading.Visibility = System.Windows.Visibility.Visible;
                }));
                // 落地商品
                if (this.symbolInfoService.IsSymbolInfoServiceReady)
                {
                    ApplyLayoutSettingData(layoutSettingData);
                }
                else
                {
                    // 等待初始化完成
                    this.pendingLayoutSettingData = layoutSettingData;
                    this.symbolInfoService.ServiceReady -= SymbolInfoService_LayoutReady;
                    this.symbolInfoService.ServiceReady += SymbolInfoService_LayoutReady;
                }
            }
        }

        /// <summary>
        /// One-shot handler: it detaches itself first so a later ServiceReady does not re-apply an
        /// old layout, then applies the stored layout.
        /// </summary>
        private void SymbolInfoService_LayoutReady()
        {
            this.symbolInfoService.ServiceReady -= SymbolInfoService_LayoutReady;
            ApplyLayoutSettingData(this.pendingLayoutSettingData);
        }

        /// <summary>
        /// Stores the codes first so SymbolInfoService_SymbolInfoUpdate can retry if the class
        /// lookup returns null now. It then loads the alert settings by key, and builds the product
        /// list only when the class was found.
        /// </summary>
        private void ApplyLayoutSettingData(LayoutSettingData layoutSettingData)
        {
            this.m_ExchangeInfo_code = layoutSettingData.ExchangeInfoCode;
            this.m_ClassTypeInfo_code = layoutSettingData.ClassTypeInfoCode;

            this.classTypeInfo = this.symbolInfoService.GetClassTypeInfo(layoutSettingData.ExchangeInfoCode, layoutSettingData.ClassTypeInfoCode, layoutSettingData.SymbolType);
            //alert
            if(!string.IsNullOrEmpty(layoutSettingData.AlertKey))
                this.alertSettingData = this.configStore.GetPublicConfig<AlertSettingData>(layoutSettingData.AlertKey);
            if (null != this.classTypeInfo)
            {
                // 顯示商品清單
                this.GetSymbolClassifications(this.classTypeInfo);
            }

        }

        /// <summary>
        /// Cancels any delayed unsubscription left by a previous Unloaded. If that unsubscription
        /// already ran, which sets isUnloaded, it subscribes the recorded symbols again.
        /// </summary>
        private void MainControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Tag != null)
                {
                    if (this.Tag is string temp)
                    {
                        this.defaultTitle = temp;
                    }
                }
                // Disposing the timer here prevents UnSubSymbol from running after the control has
                // returned to the visual tree.
                if (this.subSymbolTimer != null)
                {
                    this.subSymbolTimer.Dispose();
                    this.subSymbolTimer = null;
                }
                // Resubscription needs both a non-empty symbol list and the isUnloaded flag set by
                // the timer callback. If the control was reloaded before the timer fired, the
                // symbols were never dropped and nothing is done.
                if (list_sub_symbol.Count != 0) //如果重连 isunloaded會在unload前改爲true
                {
                    if (this.isUnloaded)
                    {
                        this.isUnloaded = false;
                        this.SubSymbol();
                    }
                }

            }
            catch (Exception ex)
            {
                this.logger.Error(this, ex);
            }
        }


        /// <summary>
        /// Unsubscription is delayed rather than immediate, so a quick unload and reload, for
        /// example when the tab is moved, keeps the existing subscriptions.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The callback runs on a thread-pool thread after gobalSetting.TimeToUnSub
            // milliseconds. A period of -1 means it fires only once.
            this.subSymbolTimer = new System.Threading.Timer((state) =>
            {
                // The flag is set before unsubscribing so the next Loaded knows it has to
                // resubscribe.
                this.isUnloaded = true;
                // 遊離時直接取消訂閱
                this.UnSubSymbol();
            }, null, gobalSetting.TimeToUnSub, -1);//TimeToUnSub后自动退订

        }
    }



}
