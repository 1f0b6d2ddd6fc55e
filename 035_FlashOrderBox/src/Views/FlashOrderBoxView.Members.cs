/*
 * Holds the ladder view's shared fields: the services, the rows and their prices as scaled longs,
 * the books of working orders and OCO orders, and the settings read from app common properties.
 * The constructor runs in a fixed order. It loads the XAML parts, sets the view model as
 * DataContext, binds both grids, runs the three initializers, hides or shows button groups from
 * the settings, builds the close timer, hooks the quantity setter and subscribes to events. It
 * fetches the two event platforms last. Changing Set or Add in the quantity setter relabels the
 * preset buttons on the dispatcher. A futures tick's display prices reach the quote summary only
 * while the summary still shows that tick's symbol.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using FlashOrderBox.DataModels;
using FlashOrderBox.Report;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// The ladder's state that the other pieces share, its constructor and the few members no piece
    /// holds. The services are the ones FlashOrderBoxModule resolved; the container creates the
    /// view (region FlashOrderBoxView, menu entry ItemOrder_FlashOrders).
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        private const string NoSymbolString = "Select Symbol";

        /// <summary>
        /// These four fields are read once, when the view is constructed, so the module's static
        /// properties must already hold the services by then. A later change to those properties
        /// does not reach a view that already exists.
        /// </summary>
        private readonly ICommonLogs commonLogs = FlashOrderBoxModule.CommonLogs;
        private readonly IOrderService TradeAPI = FlashOrderBoxModule.OrderService;
        private readonly IQuoteService QuoteAPI = FlashOrderBoxModule.QuoteService;
        private readonly IAccountService AccountAPI = FlashOrderBoxModule.AccountService;

        /// <summary>
        /// Internal so that AccountData.CalcOrderQty can read
        /// NumberSetterControlViewModel.CurrentNumber as the base quantity of a group order.
        /// </summary>
        internal readonly FlashOrderBoxViewModel viewModel;
        /// <summary>
        /// Fetched at the end of the constructor. Only the order type matrix platform is subscribed
        /// there, with OnOrderTypeMatrixUpdate.
        /// </summary>
        private readonly IEventPlatform changeSymbolPlatform;
        private readonly IEventPlatform orderTypeMatrixPlatform;
        public OrderSettingViewModel OrderSetting { get; private set; }

        /// <summary>The shown symbol (the applied symbol's code), "" before one is applied.</summary>
        public string Symbol
        {
            // Gives "" both when no symbol info is set and when it carries no symbol, so callers
            // can compare the text without a null check.
            get { return symbolInfo != null && symbolInfo.Symbol != null ? symbolInfo.Symbol : ""; }
        }

        #region Ladder rows and prices (scaled longs, long.MinValue = none)
        /// <summary>
        /// The constructor binds myDataGrid to this instance, so rows must be changed in place.
        /// Assigning a new collection to the field would leave the grid showing the old rows.
        /// SettingFontSize treats the last item as the totals row.
        /// </summary>
        public ObservableCollection<QuoteDataViewModel> QuoteDataGridItemsSource = new ObservableCollection<QuoteDataViewModel>();
        private QuoteDataViewModel m_data;
        private int nGridDataCount;
        private int nGridDataCount_old;
        private double m_rowHeight;
        private double m_fontSize;
        private int highlightdigit = 1;
        private int nMergeTick = 1;
        private int compressLevel = 0;
        private int WheelScrollLine = 1;
        private double max_multiplier = 1;
        /// <summary>
        /// A price still at long.MinValue is "none". Arithmetic on it would wrap around, so code
        /// must test for it before subtracting or offsetting.
        /// </summary>
        private long nCenterPrice = long.MinValue;
        private long tradingPrice = long.MinValue;
        private long midPrice = long.MinValue;
        private long simPrice = long.MinValue;
        private long bestBid = long.MinValue;
        private long bestAsk = long.MinValue;
        private long highPrice = long.MinValue;
        private long lowPrice = long.MinValue;
        private long openingPrice = long.MinValue;
        private long yClosedPrice = long.MinValue;
        private long centerLinePrice = long.MinValue;
        private long last_centerLinePrice = long.MinValue;
        private string strTradePrice = "";
        private string strHighPrice = "";
        private string strLowPrice = "";
        private string strUpperLimitPrice = "";
        private string strLowerLimitPrice = "";
        /// <summary>
        /// Each array has room for ten levels. Unlike the single prices above, a level that was
        /// never set holds 0, not long.MinValue.
        /// </summary>
        private long[] AskPrice = new long[10];
        private long[] BidPrice = new long[10];
        private Dictionary<long, int> AskPriceVolume = new Dictionary<long, int>();
        private Dictionary<long, int> BidPriceVolume = new Dictionary<long, int>();
        private Dictionary<long, int> AskPriceCount = new Dictionary<long, int>();
        private Dictionary<long, int> BidPriceCount = new Dictionary<long, int>();
        private int tradeVolume;
        private long m_tradeVolume;
        private int m_bidQuantity;
        private int m_askQuantity;
        private long m_flagOfBuySell;
        private int m_currentTradesMax;
        private int m_PriceVolMax;
        private int m_PricebyVolMax;
        private string bid_price = "";
        private string ask_price = "";
        private Dictionary<string, int> dictBidCurrentTrades = new Dictionary<string, int>();
        private Dictionary<string, int> dictAskCurrentTrades = new Dictionary<string, int>();
        private Dictionary<string, int> dictBidCurrentTrades_old = new Dictionary<string, int>();
        private Dictionary<string, int> dictAskCurrentTrades_old = new Dictionary<string, int>();
        private Dictionary<long, DateTime> dict_price_time_bid = new Dictionary<long, DateTime>();
        private Dictionary<long, DateTime> dict_price_time_ask = new Dictionary<long, DateTime>();
        private Dictionary<string, long> dict_symbol_flagOfBuySell = new Dictionary<string, long>();
        private List<QuoteData> saveQuoteData = new List<QuoteData>();
        private DateTime yesterdayDate = new DateTime(2000, 1, 1);
        private bool isFirstQuote = true;
        private bool isFirstSetPrice = true;
        private bool SetFirstPrice;
        private bool bSetScoll;
        private bool bPriceUp;
        private bool bPriceDown;
        private bool bOnOrder;
        private bool bUnderOrder;
        #endregion

        #region Orders, reports and accounts
        /// <summary>
        /// ReportHelper files orders under decimal prices (scaled long / 10^10). A lookup for a row
        /// must divide the row's scaled price by the same 10^10, or it finds no orders.
        /// </summary>
        private readonly ReportHelper reportHelper = new ReportHelper();
        private List<ExecutionReport> list_all_report = new List<ExecutionReport>();
        private List<ExecutionReport> tempReportList = new List<ExecutionReport>();
        private Dictionary<string, ExecutionReport> reportMap = new Dictionary<string, ExecutionReport>();
        /// <summary>Working orders by "account,broker,symbol", then price text, then report ID.</summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, ExecutionReport>>> reportMapbyPrice = new Dictionary<string, Dictionary<string, Dictionary<string, ExecutionReport>>>();
        /// <summary>Pending order quantities by "account,symbol", then price text.</summary>
        private Dictionary<string, Dictionary<string, int>> mapBuyQty = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> mapSellQty = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> dict_orderTypeMatrix_synthetic = new Dictionary<string, List<string>>();
        /// <summary>OCO orders held back until sent, by "account,broker,symbol"; their quantities by price.</summary>
        private Dictionary<string, List<OrderData>> dict_oco_order = new Dictionary<string, List<OrderData>>();
        private Dictionary<string, Dictionary<decimal, int>> dict_oco_buy = new Dictionary<string, Dictionary<decimal, int>>();
        private Dictionary<string, Dictionary<decimal, int>> dict_oco_sell = new Dictionary<string, Dictionary<decimal, int>>();
        private string uid = "";
        /// <summary>
        /// Stops trigger on the last side of the book until a setting changes it.
        /// </summary>
        private int StopPriceType = (int)StopPriceTypeVM.TRIGGER_L;
        private TradingAccount m_tradingAccount;
        private ObservableCollection<AccountData> accountDatas = new ObservableCollection<AccountData>();
        private string m_broker = "";
        private string m_account = "";
        private int IncrementQty = 1;
        private bool ShowLongShortProfit;
        public ChangeOrderWindow changeOrderWin;
        public string strRpWinPrice = "";
        public string changeVolumePrice = "";
        public bool enableChangeBuyVolume;
        public bool enableChangeSellVolume;
        private int nRpSide;
        #endregion

        #region Symbol, layout and settings
        private string SubedSymbol = "";
        private SymbolInfoBase m_symbolInfoBase;
        private SymbolInfoBase temp_symbolInfoBase;
        private int IsHOT;
        private bool SyncSymbol;
        private LayoutSave layoutSave = new LayoutSave();
        private string m_setting;
        private bool isLoaded;
        private bool isFirstLoaded;
        private bool isResetData;
        private bool isDisposed;
        private List<MenuItem> list_menuItem = new List<MenuItem>();
        /// <summary>
        /// Built with a one-second interval in the constructor but not started there.
        /// </summary>
        private DispatcherTimer close_timer;
        private double change_offset = 50;
        private string MarketHighlightType = "0";
        private int MarketHighlightFilter = 0;
        private string MarketNoteType = "0";
        /// <summary>The settings menu's choices, kept as app common properties of the same names.</summary>
        private string FlashOrderBox_ShowQuoteInfo = Func.GetAppCommonProperty("FlashOrderBox_ShowQuoteInfo", "1").ToString();
        private string FlashOrderBox_ShowMarketBidAskButton = Func.GetAppCommonProperty("FlashOrderBox_ShowMarketBidAskButton", "1").ToString();
        private string FlashOrderBox_ShowBidAskButton = Func.GetAppCommonProperty("FlashOrderBox_ShowBidAskButton", "1").ToString();
        private string FlashOrderBox_ShowFlatReverseButton = Func.GetAppCommonProperty("FlashOrderBox_ShowFlatReverseButton", "1").ToString();
        private string FlashOrderBox_ShowPositionGreeks = Func.GetAppCommonProperty("FlashOrderBox_ShowPositionGreeks", "0").ToString();
        private string FlashOrderBox_AutoCenterPrice = Func.GetAppCommonProperty("FlashOrderBox_AutoCenterPrice", "0").ToString();
        /// <summary>How much larger the price under the mouse is drawn (a font size text).</summary>
        private string FastOrderBox_DataGridMouseMoveFontSize = Func.GetAppCommonProperty("FastOrderBox_DataGridMouseMoveFontSize", "2").ToString();
        /// <summary>Buffer size of the INI reads; ReadSections and ReadKeys double it as they need.</summary>
        private static int capacity = 1024;
        #endregion

        /// <summary>The theme's plain foreground, which the merge-tick mark starts with.</summary>
        public static SolidColorBrush OM_FG_Par
        {
            // Looked up again on each read, so a theme change is seen. The result is null when the
            // resource is missing or is not a SolidColorBrush.
            get { return Func.GetResource("OM_FG_Par") as SolidColorBrush; }
        }

        /// <summary>
        /// Reads one value into a StringBuilder. The return value is the count of characters
        /// copied, without the closing null.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnString, int size, string filePath);

        /// <summary>
        /// The char[] form keeps the null characters with which the API separates names when the
        /// section or key is null. A StringBuilder would stop at the first of them.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, [In, Out] char[] returnString, int size, string filePath);

        public FlashOrderBoxView(IEventPlatformFactory eventPlatformFactory)
        {
            // Must run first, because every line below reads controls that the XAML creates.
            InitializeComponent();
            viewModel = new FlashOrderBoxViewModel();
            DataContext = viewModel;
            // The grid's designed row height and font size, captured before any layout or setting
            // changes them.
            m_rowHeight = myDataGrid.RowHeight;
            m_fontSize = myDataGrid.FontSize;
            myDataGrid.ItemsSource = QuoteDataGridItemsSource;
            dataGrid_account.ItemsSource = accountDatas;

            // These run before grid_order_setting takes OrderSetting as its DataContext, so the
            // grid gets whatever InitializeOrderSettingViewModel left in that property.
            InitializeAccountDataViewModel();
            InitializeQuoteSummaryDataViewModel();
            InitializeOrderSettingViewModel();
            grid_order_setting.DataContext = OrderSetting;

            // Only the exact text "1" shows a part. Any other stored value, such as "0" or "",
            // collapses it.
            border_quoteSummary.Visibility = FlashOrderBox_ShowQuoteInfo == "1" ? Visibility.Visible : Visibility.Collapsed;
            grid_market_bid_ask_button.Visibility = FlashOrderBox_ShowMarketBidAskButton == "1" ? Visibility.Visible : Visibility.Collapsed;
            grid_buy_sell_button.Visibility = FlashOrderBox_ShowBidAskButton == "1" ? Visibility.Visible : Visibility.Collapsed;
            grid_flat_reverse.Visibility = FlashOrderBox_ShowFlatReverseButton == "1" ? Visibility.Visible : Visibility.Collapsed;

            // Fires every second once started; nothing in the constructor starts it.
            close_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            close_timer.Tick += Close_timer_Tick;

            // Hooked before any restored layout can change the setter's way, so the preset button
            // labels follow every change.
            viewModel.NumberSetterControlViewModel.PropertyChanged += ViewModel_PropertyChanged;
            SubscriptionEvent();

            changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol);
            orderTypeMatrixPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.OrderTypeMatrixUpdate);
            // Updates of the order type matrix reach this view from here on. The symbol change
            // platform is only fetched.
            orderTypeMatrixPlatform.Subscribe(OnOrderTypeMatrixUpdate);
        }

        /// <summary>Draws every row (but the totals row) at the grid's font size.</summary>
        private void SettingFontSize()
        {
            // Refreshed from the grid first, so the rows take the grid's current size and not the
            // one captured in the constructor.
            m_fontSize = myDataGrid.FontSize;
            // Stops before the last item. With 30 rows it sets items 0 to 28. With no rows, Count
            // - 1 is -1 and the loop never runs.
            for (int i = 0; i < QuoteDataGridItemsSource.Count - 1; i++)
            {
                QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
            }
        }

        /// <summary>
        /// The preset buttons follow the setter's way: "5" replaces the quantity, "+5" adds to it.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes of CurrentNumber or PositionQty leave the button labels as they are.
            if (e.PropertyName != nameof(viewModel.NumberSetterControlViewModel.NumberSetterOperatingType))
            {
                return;
            }
            // Queued on the view's dispatcher, so the buttons are changed on its thread after the
            // setter that raised the change has returned.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                bool isSet = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set;
                // The six preset buttons; each keeps its number, and only its Set or Add form
                // changes.
                foreach (Button button in new[] { btn_1, btn_5, btn_10, btn_20, btn_50, btn_100 })
                {
                    button.Content = CheckNumberButtonContent(isSet, button.Content);
                }
            }));
        }

        private sealed partial class DispatchContext
        {
            /// <summary>
            /// Shows the futures tick's bid, ask and last in the symbol's display form (captured
            /// when the tick came) in the quote summary.
            /// </summary>
            public void UpdateQuotePrices()
            {
                QuoteSummaryDataViewModel summary = QuoteArgs.View.QuoteSummary;
                // A tick queued for a symbol the summary no longer shows, for example after the
                // user switched symbols, is dropped so it does not overwrite the new symbol's
                // prices.
                if (summary.Symbol != QuoteArgs.quote.Symbol)
                {
                    return;
                }
                // The texts were formed when the tick came, so the summary shows the tick's prices
                // even if later quotes have changed the ladder's fields since.
                summary.Bid = strBidPrice;
                summary.Ask = strAskPrice;
                summary.Last = strTradingPricePrice;
            }
        }
    }
}
