/*
 * Code-behind for a WPF control that charts option volatility trends by month and keeps the
 * chart's display toggles in step with bound XAML controls. Each toggle is a notifying bool
 * property plus a RelayCommand; the command flips the property and pushes the new value into
 * chartGrid. StartServices fetches the quote and greeks services once, attaches their event
 * handlers, then builds symbol classifications on the UI thread. StopServices walks the tracked
 * subscription lists to unsubscribe, then clears the cached dictionaries and lists.
 * WriteUserSetting turns the month and cross-month threshold windows into one string and writes it
 * to UserSetting.ini only when it has changed.
 */
using CommonServiceLocator;
using I4Framework;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using VolatilityTrend.Views;
using static TCoreAPI.Util;

namespace VolatilityTrend
{
    public partial class MainControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set to true in the constructor only when the app property VolatilityTrend_DebugMode is
        /// exactly "1".
        /// </summary>
        private bool m_bIsDebug = false;
        private System.Threading.Timer unloadTimer;
        /// <summary>
        /// Unsubscribe delay in milliseconds: 10 * 60 * 1000 = 600000, ten minutes. The constructor
        /// overwrites it from global data "TimeToUnSub".
        /// </summary>
        private int waitTime = 10 * 60 * 1000;//min*60*1000
        /// <summary>
        /// Width of grid column 1, saved when the month toggle is unchecked and restored when it is
        /// checked again. It starts as 1* so the first re-check gets a proportional width.
        /// </summary>
        private GridLength m_objLastColumnWidth = new GridLength(1, GridUnitType.Star);
        public VolatilityTrendView parent;
        public ConcurrentBag<string> list_month = new ConcurrentBag<string>();
        private List<string> list_tmpMonth = new List<string>();
        /// <summary>
        /// Symbols subscribed through the 1-minute K-line path. StopServices passes each one to
        /// UnSubSymbol1MK with interval 1.
        /// </summary>
        private List<string> list_SubSymbol = new List<string>();
        private List<string> list_SubSymbol1MK = new List<string>();
        /// <summary>
        /// Symbols subscribed with UnSubSymbol as their counterpart. StopServices unsubscribes and
        /// clears them.
        /// </summary>
        private List<string> list_SubSymbolSP = new List<string>();
        /// <summary>
        /// Symbols holding a "Volatility" greeks subscription. StopServices releases each with
        /// UnSubGreeks(symbol, "Volatility").
        /// </summary>
        private List<string> list_SubVolatility = new List<string>();
        private List<UnderLyingDataType> list_Underlying = new List<UnderLyingDataType>();
        private List<UnderLyingDataType> list_Underlying2 = new List<UnderLyingDataType>();
        private Stack<ChangeMonthData> Stack_ChangeMonthData = new Stack<ChangeMonthData>();
        private ChangeMonthData lastcmd;
        private ClassTypeInfo m_classTypeInfo;
        /// <summary>
        /// Kept as a HashSet, so adding the same topic twice keeps one entry.
        /// </summary>
        public HashSet<string> list_unSubVolTopic = new HashSet<string>();
        /// <summary>
        /// Call and put symbols grouped by month key. A ConcurrentBag lets several threads add
        /// without locking, but gives no ordering.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentBag<string>> dic_Month2CallSymbolList = new ConcurrentDictionary<string, ConcurrentBag<string>>();
        private ConcurrentDictionary<string, ConcurrentBag<string>> dic_Month2PutSymbolList = new ConcurrentDictionary<string, ConcurrentBag<string>>();
        private ConcurrentDictionary<string, string> dic_Symbol2Month = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> dic_Symbol2ShowMonth = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> dic_Symbol2Exchange = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Prices are stored as long rather than double, keyed by symbol.
        /// </summary>
        private ConcurrentDictionary<string, long> dic_Symbol2ReferencePrice = new ConcurrentDictionary<string, long>();
        private ConcurrentDictionary<string, long> dic_Symbol2YClosedPrice = new ConcurrentDictionary<string, long>();
        private ConcurrentDictionary<string, int> dic_LastUnderlyingHistoryCount = new ConcurrentDictionary<string, int>();
        private ConcurrentDictionary<string, string> dic_UnderlyingNMonth2F2Symbol = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, MonthSettingData> dic_Month2MonthSettingData = new ConcurrentDictionary<string, MonthSettingData>();
        private ConcurrentDictionary<string, CrossMonthSettingData> dic_Month2CrossMonthSettingData = new ConcurrentDictionary<string, CrossMonthSettingData>();

        private CrossMonthSettingWindow crossMonthSettingWindow = new CrossMonthSettingWindow();
        private MonthSettingWindow monthSettingWindow = new MonthSettingWindow();
        public UnderLyingDataType underLying = new UnderLyingDataType();
        public UnderLyingDataType underLying2 = new UnderLyingDataType();
        public UnderLyingIVDataType underLyingIV = new UnderLyingIVDataType();
        public UnderLyingIVDataType underLying2IV = new UnderLyingIVDataType();
        public UnderLyingIVDataType underLyingCrossIV = new UnderLyingIVDataType();
        public SpreadQuoteDataType CustomSymbol = new SpreadQuoteDataType();
        private string m_strHashCode = "";
        private string m_strCustomSymbol = "";
        private string m_strSubCallSymbol = "";
        private string m_strSubCallSymbol2 = "";
        private string m_strUnderlying = "";
        private string m_strUnderlying2 = "";
        private string m_strFuture = "";
        private string m_strFuture2 = "";
        private string m_strHot = "";
        public string m_strMonth = "";
        public string m_strMonth2 = "";
        private DateTime oldDatetime = DateTime.Now;
        public int m_interval = 1;
        public int m_type = 4;
        /// <summary>
        /// Sentinels: any real price is above MinValue and below MaxValue, so the first value
        /// compared replaces both.
        /// </summary>
        private double m_dDayHigh = Double.MinValue;
        private double m_dDayLow = Double.MaxValue;
        /// <summary>
        /// Localized label, with the literal text as fallback when the resource key is missing.
        /// </summary>
        private string strBuy = Func.GetResource("VolatilityTrend.Main.k03", "買入").ToString();
        private string strSell = Func.GetResource("VolatilityTrend.Main.k04", "賣出").ToString();
        /// <summary>
        /// Fetched with "as", so the result is null when the resource is not a SolidColorBrush.
        /// </summary>
        private SolidColorBrush BackRedsolidColorBrush = Func.GetResource("OM_BG_UpperLimit", null) as SolidColorBrush;
        private SolidColorBrush BackGreensolidColorBrush = Func.GetResource("OM_BG_LowerLimit", null) as SolidColorBrush;
        private SolidColorBrush BackTrensolidColorBrush = (SolidColorBrush)Brushes.Transparent;
        /// <summary>
        /// Built by parsing a hex string; "#FFFFFF" is opaque white.
        /// </summary>
        private SolidColorBrush ForeWhitesolidColorBrush = new BrushConverter().ConvertFromString(("#FFFFFF")) as SolidColorBrush;
        /// <summary>
        /// Parsed from the string form of the ForegroundColor resource, so that resource must be
        /// present and parse as a color.
        /// </summary>
        private SolidColorBrush ForeNormalsolidColorBrush = new BrushConverter().ConvertFromString(Func.GetResource("ForegroundColor", null).ToString()) as SolidColorBrush;
        private string strAppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
        private List<DataType> list_UnderLyingVolumn = new List<DataType>();
        private List<DataType> list_UnderLyingChange = new List<DataType>();
        private List<DataType> list_UnderLyingIV = new List<DataType>();
        private List<DataType> list_UnderLying2Volumn = new List<DataType>();
        private List<DataType> list_UnderLying2Change = new List<DataType>();
        private List<DataType> list_UnderLying2IV = new List<DataType>();
        private List<DataType> list_Calld = new List<DataType>();
        private List<DataType> list_Putd = new List<DataType>();
        private List<DataType> list_IV = new List<DataType>();
        private List<DataType> list_CustomSymbol = new List<DataType>();
        /// <summary>
        /// Both fields hold orange, whatever their names say.
        /// </summary>
        private SolidColorBrush DarkRed = Brushes.Orange;
        private Color DarkGreenc = Brushes.Orange.Color;
        private List<DateTime> m_arrListCloseTime = new List<DateTime>();
        private List<DateTime> m_arrListOpenTime = new List<DateTime>();
        private DateTime m_daLastReloadTime = DateTime.Now;
        private ConcurrentDictionary<string, List<UnderLyingDataType>> dic_Symbol2ClosePriceList = new ConcurrentDictionary<string, List<UnderLyingDataType>>();
        private ConcurrentDictionary<string, List<UnderLyingDataType>> dic_Symbol2CloseIVList = new ConcurrentDictionary<string, List<UnderLyingDataType>>();
        private ConcurrentDictionary<string, List<UnderLyingDataType>> dic_Symbol2OpenPriceList = new ConcurrentDictionary<string, List<UnderLyingDataType>>();
        private ConcurrentDictionary<string, List<UnderLyingDataType>> dic_Symbol2OpenIVList = new ConcurrentDictionary<string, List<UnderLyingDataType>>();
        public int iSelectType = 1;
        /// <summary>
        /// DispatcherTimer ticks on the UI thread. The constructor sets its interval to 1000 ms and
        /// attaches the Tick handler.
        /// </summary>
        private DispatcherTimer ChamgeMonthDataTimer = new DispatcherTimer();
        private List<string> list_SubVolatility1MK = new List<string>();
        /// <summary>
        /// Topic string kept as a constant so the same value is used wherever it appears.
        /// </summary>
        private const string C_UnSubVolitlityTopic = "Volatility.Unsub";
        int nDays = 1;
        /// <summary>
        /// Display toggle defaults: all start visible except the time and price grid lines, which
        /// start hidden.
        /// </summary>
        private bool _IsShowPreviousIV = true;
        private bool _IsShowDayHighAndLow = true;
        private bool _IsShowTimeToNextBar = true;
        private bool _IsShowVolume = true;
        private bool _IsShowCallAndPutSkew = true;
        private bool _IsShowSpread = true;
        private bool _IsShowGridTime = false;
        private bool _IsShowGridPrice = false;
        private bool _IsShowCrossHair = true;
        private string _SelectionMonth = "";
        /// <summary>
        /// Last settings string written to the ini. WriteUserSetting compares against it to skip
        /// identical writes. The built string always starts with "IV:", so the first call never
        /// matches the initial "" and always writes.
        /// </summary>
        private string OldUserSetting = "";
        /// <summary>
        /// Readonly command fields are assigned once in the constructor, before DataContext is set,
        /// so bindings always find a non-null command.
        /// </summary>
        private readonly RelayCommand m_objIsShowPreviousIVCommand;
        private readonly RelayCommand m_objIsShowDayHighAndLowCommand;
        private readonly RelayCommand m_objIsShowTimeToNextBarCommand;
        private readonly RelayCommand m_objIsShowVolumeCommand;
        private readonly RelayCommand m_objIsShowCallAndPutSkewCommand;
        private readonly RelayCommand m_objIsShowSpreadCommand;
        private readonly RelayCommand m_objIsShowGridTimeCommand;
        private readonly RelayCommand m_objIsShowGridPriceCommand;
        private readonly RelayCommand m_objIsShowCrossHairCommand;
        private readonly RelayCommand m_objRefreshCommand;
        private string query_key = "";
        public bool m_bIsQryMinKDataCustomSymbol = false;
        public bool m_bIsQryMinKDataUnderlying = false;
        public bool m_bIsQryVolData = false;
        DateTime TmpDatetime = DateTime.Now;
        /// <summary>
        /// Both are fetched lazily in initServices and stay null until StartServices runs.
        /// </summary>
        private IQuoteService _quoteServices;
        private IGreeksService _greekServices;
        /// <summary>
        /// Rebuilt on every WriteUserSetting pass from the settings windows' collections.
        /// </summary>
        private string strIVThreshold = "";
        private string strCallDefault = "";
        private string strPutDefault = "";
        private Dictionary<string, string> dic_Param2Param = new Dictionary<string, string>();


        /// <summary>
        /// Wires events and commands, reads debug mode and the unsubscribe delay, and makes the
        /// control its own binding source.
        /// </summary>
        public MainControl()
        {
            // Must come first: tBtnMonth, bReset, chartGrid and the other named elements exist
            // only after the XAML is loaded.
            InitializeComponent();
            this.tBtnMonth.Click += TBtnMonth_Click;

            m_objIsShowPreviousIVCommand = new RelayCommand(OnPreviousIVClick);
            m_objIsShowDayHighAndLowCommand = new RelayCommand(OnDayHighAndLowClick);
            m_objIsShowTimeToNextBarCommand = new RelayCommand(OnTimeToNextBarClick);
            m_objIsShowVolumeCommand = new RelayCommand(OnVolumeClick);
            m_objIsShowCallAndPutSkewCommand = new RelayCommand(OnCallAndPutSkewClick);
            m_objIsShowSpreadCommand = new RelayCommand(OnSpreadClick);
            m_objIsShowGridTimeCommand = new RelayCommand(OnGridTimeClick);
            m_objIsShowGridPriceCommand = new RelayCommand(OnGridPriceClick);
            m_objIsShowCrossHairCommand = new RelayCommand(OnCrossHairClick);
            m_objRefreshCommand = new RelayCommand(OnRefreshClick);

            // Any other value, including the "" default, leaves debug mode off.
            if (Func.GetAppCommonProperty("VolatilityTrend_DebugMode", "").ToString() == "1")
            {
                this.m_bIsDebug = true;
            }


            // The timer is configured here only; this constructor does not start it.
            ChamgeMonthDataTimer.Interval = TimeSpan.FromMilliseconds(1000);
            ChamgeMonthDataTimer.Tick += new EventHandler(ChamgeMonthDataTimer_tick);


            //20191218 add ResetScale
            this.bReset.MouseLeftButtonUp += ResetScale_MouseLeftButtonUp;

            // XAML binds directly to the IsShow* properties and the *Command getters on this
            // class.
            this.DataContext = this;

            //20200106 幫忙取得退訂時間
            if (!int.TryParse(I4Framework.Func.GetAppGlobalPermanentData("TimeToUnSub", "600000", false), out waitTime))
            {
                waitTime = 10 * 60 * 1000; ;
            }


        }

        /// <summary>
        /// Collapses or restores the month panel column. Unchecking saves the current width (say
        /// 2*) and sets Auto; re-checking puts 2* back, so a width the user dragged survives the
        /// round trip.
        /// </summary>
        public void TBtnMonth_Click(object sender, RoutedEventArgs e)
        {
            if (this.tBtnMonth.IsChecked == true)
            {
                this.grid_column.ColumnDefinitions[1].Width = this.m_objLastColumnWidth;
            }
            else
            {
                this.m_objLastColumnWidth = this.grid_column.ColumnDefinitions[1].Width;

                this.grid_column.ColumnDefinitions[1].Width = GridLength.Auto;
            }
        }

        /// <summary>
        /// Pushes the stored toggle values into the chart. Dispatcher.Invoke runs this
        /// synchronously on the control's UI thread, so it can be called from any thread.
        /// </summary>
        public void ResetVisible()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                chartGrid.SetYIVVisible(this.IsShowPreviousIV);
                chartGrid.SetDayHighLowVisible(this.IsShowDayHighAndLow);
                chartGrid.SetDayBarVisible(this.IsShowTimeToNextBar);
                chartGrid.SetVolumeVisible(this.IsShowVolume);
                chartGrid.SetGridTimeVisible(this.IsShowGridTime);
                chartGrid.SetGridPriceVisible(this.IsShowGridPrice);
                chartGrid.SetCrossHairVisible(this.IsShowCrossHair);
                // The skew and spread series are only ever hidden here. A true value leaves
                // whatever state the chart already has.
                if (!this.IsShowCallAndPutSkew)
                {
                    chartGrid.SetCallPutSkewVisible(this.IsShowCallAndPutSkew);
                }
                if (!this.IsShowSpread)
                {
                    chartGrid.SetSpreadVisible(this.IsShowSpread);
                }
            }));

        }

        /// <summary>
        /// Each On*Click handler follows the same order: flip the property first, which raises
        /// PropertyChanged for bound check marks, then apply the new value to chartGrid.
        /// </summary>
        private void OnPreviousIVClick()
        {
            IsShowPreviousIV = !IsShowPreviousIV;
            chartGrid.SetYIVVisible(IsShowPreviousIV);
        }

        private void OnDayHighAndLowClick()
        {
            IsShowDayHighAndLow = !IsShowDayHighAndLow;
            chartGrid.SetDayHighLowVisible(IsShowDayHighAndLow);
        }

        private void OnTimeToNextBarClick()
        {
            IsShowTimeToNextBar = !IsShowTimeToNextBar;
            chartGrid.SetDayBarVisible(IsShowTimeToNextBar);
        }

        private void OnVolumeClick()
        {
            IsShowVolume = !IsShowVolume;
            chartGrid.SetVolumeVisible(IsShowVolume);
        }

        private void OnCallAndPutSkewClick()
        {
            IsShowCallAndPutSkew = !IsShowCallAndPutSkew;
            chartGrid.SetCallPutSkewVisible(IsShowCallAndPutSkew);
        }

        private void OnSpreadClick()
        {
            IsShowSpread = !IsShowSpread;
            chartGrid.SetSpreadVisible(IsShowSpread);
        }

        private void OnGridTimeClick()
        {
            IsShowGridTime = !IsShowGridTime;
            chartGrid.SetGridTimeVisible(IsShowGridTime);
        }

        private void OnGridPriceClick()
        {
            IsShowGridPrice = !IsShowGridPrice;
            chartGrid.SetGridPriceVisible(IsShowGridPrice);
        }

        private void OnCrossHairClick()
        {
            IsShowCrossHair = !IsShowCrossHair;
            chartGrid.SetCrossHairVisible(IsShowCrossHair);
        }

        /// <summary>
        /// Reuses the reset-scale mouse handler with null sender and args, so that handler must not
        /// rely on either argument.
        /// </summary>
        private void OnRefreshClick()
        {
            WriteLog("OnRefreshClick()", false);
            ResetScale_MouseLeftButtonUp(null, null);
        }

        /// <summary>
        /// Plain auto-property: changes raise no PropertyChanged, so bindings will not see updates
        /// to it.
        /// </summary>
        public bool IsDrawerHide { get; set; } = false;

        /// <summary>
        /// Every IsShow* setter returns early when the value is unchanged, so PropertyChanged fires
        /// only on a real change.
        /// </summary>
        public bool IsShowPreviousIV
        {
            get { return _IsShowPreviousIV; }
            set
            {
                if (_IsShowPreviousIV == value)
                    return;
                _IsShowPreviousIV = value;
                OnPropertyChanged("IsShowPreviousIV");
            }
        }

        public bool IsShowDayHighAndLow
        {
            get { return _IsShowDayHighAndLow; }
            set
            {
                if (_IsShowDayHighAndLow == value) return;
                _IsShowDayHighAndLow = value;
                OnPropertyChanged("IsShowDayHighAndLow");
            }
        }

        public bool IsShowTimeToNextBar
        {
            get { return _IsShowTimeToNextBar; }
            set
            {
                if (_IsShowTimeToNextBar == value) return;
                _IsShowTimeToNextBar = value;
                OnPropertyChanged("IsShowTimeToNextBar");
            }
        }

        public bool IsShowVolume
        {
            get { return _IsShowVolume; }
            set
            {
                if(_IsShowVolume == value) return;
                _IsShowVolume = value;
                OnPropertyChanged("IsShowVolume");
            }
        }

        public bool IsShowCallAndPutSkew
        {
            get { return _IsShowCallAndPutSkew; }
            set
            {
                if (_IsShowCallAndPutSkew == value) return;
                _IsShowCallAndPutSkew = value;
                OnPropertyChanged("IsShowCallAndPutSkew");
            }
        }

        public bool IsShowSpread
        {
            get { return _IsShowSpread; }
            set
            {
                if(_IsShowSpread == value) 
                    return;
                _IsShowSpread = value;

                OnPropertyChanged("IsShowSpread");
            }
        }

        public bool IsShowGridTime
        {
            get { return _IsShowGridTime; }
            set
            {
                if(_IsShowGridTime == value)
                    return;
                _IsShowGridTime = value;

                OnPropertyChanged("IsShowGridTime");
            }
        }

        public bool IsShowGridPrice
        {
            get { return _IsShowGridPrice; }
            set
            {
                if (_IsShowGridPrice == value)
                    return;
                _IsShowGridPrice = value;

                OnPropertyChanged("IsShowGridPrice");
            }
        }

        public bool IsShowCrossHair
        {
            get { return _IsShowCrossHair; }
            set
            {
                if(_IsShowCrossHair == value)
                    return;
                _IsShowCrossHair = value;

                OnPropertyChanged("IsShowCrossHair");
            }
        }

        /// <summary>
        /// Exposed as ICommand for XAML binding. Each getter returns the same instance created in
        /// the constructor.
        /// </summary>
        public ICommand IsShowPreviousIVCommand
        {
            get
            {
                return m_objIsShowPreviousIVCommand;
            }
        }

        public ICommand IsShowDayHighAndLowCommand
        {
            get
            {
                return m_objIsShowDayHighAndLowCommand;
            }
        }

        public ICommand IsShowTimeToNextBarCommand
        {
            get
            {
                return m_objIsShowTimeToNextBarCommand;
            }
        }


        public ICommand IsShowVolumeCommand
        {
            get
            {
                return m_objIsShowVolumeCommand;
            }
        }

        public ICommand IsShowCallAndPutSkewCommand
        {
            get
            {
                return m_objIsShowCallAndPutSkewCommand;
            }
        }

        public ICommand IsShowSpreadCommand
        {
            get
            {
                return m_objIsShowSpreadCommand;
            }
        }

        public ICommand IsShowGridTimeCommand
        {
            get
            {
                return m_objIsShowGridTimeCommand;
            }
        }

        public ICommand IsShowGridPriceCommand
        {
            get
            {
                return m_objIsShowGridPriceCommand;
            }
        }

        public ICommand IsShowCrossHairCommand
        {
            get
            {
                return m_objIsShowCrossHairCommand;
            }
        }

        /// <summary>
        /// The binding name is RefreshdCommand as spelled; XAML must use this exact spelling.
        /// </summary>
        public ICommand RefreshdCommand
        {
            get
            {
                return m_objRefreshCommand;
            }
        }

        /// <summary>
        /// Each service is acquired only while its field is null, so repeated StartServices calls
        /// do not attach the quote handlers a second time.
        /// </summary>
        private void initServices()
        {
            if (_quoteServices == null)
            {
                IQuoteServiceFactory quoteServiceFactory = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>();
                _quoteServices = quoteServiceFactory.FetchQuoteService();
                // Handlers are attached while holding a lock on the service object itself.
                lock (_quoteServices)
                {
                    _quoteServices.OnQuoteData += QuoteAPI_OnQuoteData;
                    _quoteServices.OnGreeksData += QuoteAPI_OnGreeksData;
                    _quoteServices.OnMinKData += QuoteAPI_OnMinKData;
                    _quoteServices.OnVolData += QuoteAPI_OnVolData;
                    _quoteServices.OnUserDefineData += QuoteService_OnUserDefineData;
                    _quoteServices.OnSubSecurityClear += QuoteAPI_OnSubSecurityClear;
                }
            }

            if (_greekServices == null)
            {
                _greekServices = ServiceLocator.Current.GetInstance<IGreeksService>();
                JObject greekSetting = new JObject();
                greekSetting["GreeksType"] = "Volatility";
                greekSetting["RequestFunc"] = "Volatility";
                _greekServices.SetCustomGreekSetting(greekSetting);
            }
        }

        /// <summary>
        /// Order matters: services and their handlers are set up before classification starts any
        /// subscriptions. The classification work and chart refresh then run synchronously on the
        /// application dispatcher, which blocks the caller until they finish.
        /// </summary>
        internal void StartServices(ClassTypeInfo classTypeInfo)
        {
            initServices(); 
            m_classTypeInfo = classTypeInfo;
            Application.Current.Dispatcher.Invoke(() =>
            {
                GetSymbolClassifications(classTypeInfo);
                chartGrid.ReFresh();
            }); ;
        }

        /// <summary>
        /// Undoes subscriptions, then drops cached data. If any subscription list has entries,
        /// _quoteServices must already be set by StartServices.
        /// </summary>
        internal void StopServices()
        {

            foreach (string strSymbol in list_SubVolatility1MK)
            {
                UnSubVolK(strSymbol, 1);
            }

            foreach (string strSymbol in list_SubSymbolSP)
            {
                _quoteServices.UnSubSymbol(strSymbol);
            }

            foreach (string strSymbol in list_SubVolatility)
            {
                _quoteServices.UnSubGreeks(strSymbol, "Volatility");
            }

            foreach (string strSymbol in list_SubSymbol1MK)
            {
                UnSubSymbol1MK(strSymbol, 1);
            }

            // The open/close price and IV caches are cleared before UnSubnInit runs on the UI
            // thread.
            dic_Symbol2OpenIVList.Clear();
            dic_Symbol2OpenPriceList.Clear();
            dic_Symbol2CloseIVList.Clear();
            dic_Symbol2ClosePriceList.Clear();

            // Invoke is synchronous, so the list clears below run only after UnSubnInit has
            // returned.
            this.Dispatcher.Invoke(new Action(() =>
            {
                UnSubnInit();
            }));

            // Tracking lists are emptied only after their entries were unsubscribed above, so a
            // later StartServices starts with empty lists.
            list_SubSymbol1MK.Clear();
            list_SubSymbolSP.Clear();
            list_SubVolatility.Clear();

            dic_Symbol2Month.Clear();

            dic_Symbol2ReferencePrice.Clear();
            dic_Symbol2YClosedPrice.Clear();
            dic_UnderlyingNMonth2F2Symbol.Clear();

            dic_Symbol2Month.Clear();

            list_UnderLyingVolumn.Clear();
            list_UnderLyingChange.Clear();
            list_UnderLyingIV.Clear();
            list_UnderLying2Volumn.Clear();
            list_UnderLying2Change.Clear();
            list_UnderLying2IV.Clear();
            list_Underlying.Clear();
            list_Underlying2.Clear();
            list_Calld.Clear();
            list_Putd.Clear();
            list_IV.Clear();
            list_CustomSymbol.Clear();
            m_arrListCloseTime.Clear();
            m_arrListOpenTime.Clear();
            list_tmpMonth.Clear();
            dic_Month2CallSymbolList.Clear();
            dic_Month2PutSymbolList.Clear();

            // Per-month threshold settings are dropped as well, so they must be rebuilt after the
            // next start.
            dic_Month2MonthSettingData.Clear();
            dic_Month2CrossMonthSettingData.Clear();
        }

        /// <summary>
        /// The getter reads the live grid selection and ignores the value stored by the setter. It
        /// returns "" when nothing is selected, or when reading the selected row throws.
        /// </summary>
        public string SelectionMonth
        {
            get
            {
                try
                {
                    if (this.monthAnalysisGrid.Month_DataGrid.SelectedIndex != -1)
                    {
                        return ((MonthData)this.monthAnalysisGrid.Month_DataGrid.SelectedItem).strShowMonth;
                    }
                    else
                        return "";
                }
                catch (Exception ex)
                {

                }
                return "";
            }
            set
            {
                _SelectionMonth = value;
            }
        }


        /// <summary>
        /// When the month settings window becomes hidden, the month button in the analysis grid is
        /// enabled again. Exceptions are logged, not rethrown.
        /// </summary>
        private void monthSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (monthSettingWindow.Visibility == Visibility.Hidden)
                    monthAnalysisGrid.SetbtnMonthEnable(true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(default(I4Framework.Define.LogStatus), this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Queued at ContextIdle priority, so it runs after pending higher-priority UI work. The
        /// caller returns before the file is written.
        /// </summary>
        public void WriteUserSetting()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    // Key is "exchangeCode,classCode". Both ClassTypeInfo and its ExchangeInfo
                    // must be ClassificationsGroupInfo, or the cast throws into the catch below
                    // and nothing is written.
                    string strSec = ((ClassificationsGroupInfo)parent.m_objViewModel.ClassTypeInfo.ExchangeInfo).Code + "," + ((ClassificationsGroupInfo)parent.m_objViewModel.ClassTypeInfo).Code;

                    // Each month adds month@up#down; to its list. For example, a month "M1" with
                    // call bounds 30 and 10 adds "M1@30#10;" after "Call:".
                    strCallDefault = "Call:";
                    strPutDefault = "Put:";
                    if (monthSettingWindow == null)
                        return;
                    foreach (var item in monthSettingWindow.Collection_MonthSettingData)
                    {
                        strCallDefault += item.strMonth + "@" + item.strCalldUp + "#" + item.strCalldDown + ";";
                        strPutDefault += item.strMonth + "@" + item.strPutdUp + "#" + item.strPutdDown + ";";
                    }

                    strIVThreshold = "IV:";
                    // Front and back month are joined with no separator. Front "A" and back "B"
                    // with bounds 5 and 2 add "AB@5#2;".
                    foreach (var item in crossMonthSettingWindow.Collection_CrossMonthSettingData)
                        strIVThreshold += item.strForntMonth + item.strBehindMonth + "@" + item.strIVUp + "#" + item.strIVDown + ";";

                    // Final layout is "IV:...|Call:...|Put:...", three sections separated by "|".
                    string tmpstrB = strIVThreshold + "|" + strCallDefault + "|" + strPutDefault;

                    // Identical content is not rewritten, which avoids a disk write on every call.
                    if (OldUserSetting == tmpstrB)
                        return;

                    string IniPath = Prop.AppRootPath + "UserSetting.ini";
                    // Written under "VolatilityTrend" and the strSec key as UTF-8 to
                    // UserSetting.ini in the app root.
                    TCoreAPI.Util.WriteString("VolatilityTrend", strSec, tmpstrB, IniPath, "utf-8");

                    // Updated only after WriteString returns. If the write throws, the next call
                    // still sees a difference and tries again.
                    OldUserSetting = tmpstrB;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(default(I4Framework.Define.LogStatus), this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
    }
}
