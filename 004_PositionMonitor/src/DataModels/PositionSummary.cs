/*
 * Holds one row of a position grid as a bindable view model. The constructor copies a Position's
 * identifying fields once, then calls updateSummary; later updates call updateSummary again with a
 * newer Position and pass through notifying setters. Many setters also raise change notices for
 * derived read-only values such as QtyString, TodayQty, YQty and the formatted price and profit
 * strings, which are computed on each read from Digit and a shared global setting. Rows form a
 * tree through Parent and Children: setting bIsExpanded or bIsVisible cascades visibility down the
 * subtree, and VisibleDescendants flattens the rows currently shown. ClearAll zeroes the computed
 * analytics, and NotifyUpdate re-raises their change notices, including for plain auto-properties
 * that raise none themselves.
 */
using Prism.Mvvm;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using PositionMonitor.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using CommonServiceLocator;
namespace PositionMonitor.DataModels
{
    /// <summary>
    /// Implements the hierarchy contract with itself as the node type, so the same class serves as
    /// a leaf row and as a group row.
    /// </summary>
    public class PositionSummary : BindableBase, Puzzle.Predefine.IHierarchyData<PositionSummary>
    {
        /// <summary>
        /// Builds a group or header row by running the copying constructor first and then setting
        /// Title; the row still starts expanded because the chained constructor sets bIsExpanded.
        /// </summary>
        public PositionSummary(Position poss, int level, string title) : this(poss)
        {            
            IsVisibility = false;
            Title = title;
        }
        /// <summary>
        /// Takes its starting values from the given Position. Identity values are copied here, and
        /// the values that change over time are loaded by the updateSummary call at the end.
        /// </summary>
        public PositionSummary(Position poss) 
        {
            // These identity and contract fields, AveragePrice included, are not touched by
            // updateSummary, so they keep the values of the first snapshot for the life of the
            // row.
            Key = poss.Key;
            LoginID = poss.LoginID;
            UserName = poss.UserName;
            BrokerID = poss.BrokerID;
            BrokerName = poss.BrokerName;
            AccountID = poss.AccountID;
            AccountName = poss.AccountName;
            TransactionTimeUTC = poss.TransactionTimeUTC;
            SymbolType = poss.SymbolType;
            Symbol = poss.Symbol;
            SymbolA = poss.SymbolA;
            SymbolB = poss.SymbolB;
            IsMultiLegs = poss.IsMultiLegs;
            ProductShowName = poss.ProductShowName;
            Exchange = poss.Exchange;
            Security = poss.Security;
            Security2 = poss.Security2;
            Month = poss.Month;
            Month2 = poss.Month2;
            CallPut = poss.CallPut;
            CallPut2 = poss.CallPut2;
            Strike = poss.Strike;
            Strike2 = poss.Strike2;
            BSType = poss.BSType;
            BSType1 = poss.BSType1;
            BSType2 = poss.BSType2;
            OpenDateUTC = poss.OpenDateUTC;
            AveragePrice = poss.AveragePrice;
            Currency = poss.Currency;
            Covered = poss.Covered;
            // Setting bIsExpanded runs Expand, but Children is already an empty list from its
            // field initializer, so no child is visited and nothing is null.
            bIsExpanded = true;
            // These three auto-properties raise no change notice; updateSummary below overwrites
            // all of them from poss anyway.
            TdBSPnL = 0;
            TdBSTheoPnL = 0;
            YdOrgTheoPnL = 0;
            Underlying = poss.Underlying;
            // Loads the first snapshot of quantities, prices, profits and Greeks through their
            // notifying setters.
            updateSummary(poss);
            
        }
        private string _section;
        public string Section
        {
            get { return _section; }
            set { SetProperty(ref _section, value); }
        }
        public bool IsVisibility { get; set; }
        /// <summary>
        /// Number of decimal places used by the price strings; they read it on each get, so a new
        /// value shows at their next evaluation.
        /// </summary>
        private int _digit;
        public int Digit
        {
            get { return _digit; }
            set { SetProperty(ref _digit, value); }
        }

        private bool _isBlock = false;
        public bool isBlock
        {
            get { return _isBlock; }
            set { SetProperty(ref _isBlock, value); }
        }
        /// <summary>
        /// Shared by every row; only AveragePriceString reads it, for its extra decimal places.
        /// </summary>
        private static IGobalSetting _gobalSetting;
        private bool _isNeedUpdate = false;
        public bool isNeedUpdate
        {
            get { return _isNeedUpdate; }
            set { SetProperty(ref _isNeedUpdate, value); }
        }
        /// <summary>
        /// Resolves the global setting once, before the first row is created or any static member
        /// is used; if the service locator is not ready at that point, the resolution throws and
        /// the type cannot be initialised.
        /// </summary>
        static PositionSummary()
        {
            _gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();
        }

        /// <summary>
        /// Default row colours come from static brushes on the view, so all rows share the same
        /// brush instances until a setter replaces one.
        /// </summary>
        private SolidColorBrush _Row_BG = PositionMonitorView.BG_Par;
        public SolidColorBrush Row_BG
        {
            get { return _Row_BG; }
            set
            {
                // Returns early when the same brush instance is assigned again, so no change
                // notice is raised.
                if (_Row_BG == value)
                    return;
                SetProperty(ref _Row_BG, value);
            }
        }
        private SolidColorBrush _Row_FG = PositionMonitorView.FG_Par;
        public SolidColorBrush Row_FG
        {
            get { return _Row_FG; }
            set
            {
                if (_Row_FG == value)
                    return;
                SetProperty(ref _Row_FG, value);
            }
        }
                        
        /// <summary>
        /// Picks a readable text colour from a background by weighted brightness, 0.299 R + 0.587 G
        /// + 0.114 B. For yellow (255,255,0) this gives about 225.9, which is at least 178, so the
        /// text is black. For pure blue (0,0,255) it gives about 29.1, so the text is white.
        /// </summary>
        private SolidColorBrush GetFontColor(Color bg){
            double fontcolor;
            fontcolor = 0.299 * bg.R + 0.587 * bg.G + 0.114 * bg.B;
            if (fontcolor >= 178)
            {
                return PositionMonitorView.Black;
            }
            else
            {
                return PositionMonitorView.White;
            }
        }

        public string Key { get; set; }

        private bool _isMultiLegs = false;
        /// <summary>
        /// 多口
        /// </summary>
        public bool IsMultiLegs
        {
            get { return _isMultiLegs; }
            set { SetProperty(ref _isMultiLegs, value); }
        }

        private string _productShowName;
        public string ProductShowName
        {
            get { return _productShowName; }
            set { SetProperty(ref _productShowName, value); }
        }

        private string _loginID;
        public string LoginID
        {
            get { return _loginID; }
            set { SetProperty(ref _loginID, value); }
        }
        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }
        private string _brokerID;
        public string BrokerID
        {
            get { return _brokerID; }
            set { SetProperty(ref _brokerID, value); }
        }
        private string _brokerName;
        public string BrokerName
        {
            get { return _brokerName; }
            set { SetProperty(ref _brokerName, value); }
        }

        private string _accountID;
        public string AccountID
        {
            get { return _accountID; }
            set { SetProperty(ref _accountID, value); }
        }
        private string _accountName;
        public string AccountName
        {
            get { return _accountName; }
            set { SetProperty(ref _accountName, value); }
        }

        private DateTime _transactionTimeUTC;
        public DateTime TransactionTimeUTC
        {
            get { return _transactionTimeUTC; }
            set { SetProperty(ref _transactionTimeUTC, value); }
        }

        private SymbolType _symbolType;
        public SymbolType SymbolType
        {
            get { return _symbolType; }
            set { SetProperty(ref _symbolType, value); }
        }

        private string _symbol;
        public string Symbol
        {
            get { return _symbol; }
            set { SetProperty(ref _symbol, value); }
        }

        private string _symbolA;
        public string SymbolA
        {
            get { return _symbolA; }
            set { SetProperty(ref _symbolA, value); }
        }

        private string _symbolB;
        public string SymbolB
        {
            get { return _symbolB; }
            set { SetProperty(ref _symbolB, value); }
        }

        private string _spreadType;
        public string SpreadType
        {
            get { return _spreadType; }
            set { SetProperty(ref _spreadType, value); }
        }

        private string _exchange;
        public string Exchange
        {
            get { return _exchange; }
            set { SetProperty(ref _exchange, value); }
        }

        private string _security;
        public string Security
        {
            get { return _security; }
            set { SetProperty(ref _security, value); }
        }

        private string _security2;
        public string Security2
        {
            get { return _security2; }
            set { SetProperty(ref _security2, value); }
        }

        private string _month;
        public string Month
        {
            get { return _month; }
            set { SetProperty(ref _month, value); }
        }

        private string _month2;
        public string Month2
        {
            get { return _month2; }
            set { SetProperty(ref _month2, value); }
        }

        private string _callPut;
        public string CallPut
        {
            get { return _callPut; }
            set { SetProperty(ref _callPut, value); }
        }

        private string _callPut2;
        public string CallPut2
        {
            get { return _callPut2; }
            set { SetProperty(ref _callPut2, value); }
        }

        private long _strike;
        public long Strike
        {
            get { return _strike; }
            set { SetProperty(ref _strike, value); }
        }

        private long _strike2;
        public long Strike2
        {
            get { return _strike2; }
            set { SetProperty(ref _strike2, value); }
        }

        private BSType _bSType;
        public BSType BSType
        {
            get { return _bSType; }
            set { SetProperty(ref _bSType, value); }
        }

        private BSType _bSType1;
        public BSType BSType1
        {
            get { return _bSType1; }
            set { SetProperty(ref _bSType1, value); }
        }

        private BSType _bSType2;
        public BSType BSType2
        {
            get { return _bSType2; }
            set { SetProperty(ref _bSType2, value); }
        }

        private int _openDateUTC;
        public int OpenDateUTC
        {
            get { return _openDateUTC; }
            set { SetProperty(ref _openDateUTC, value); }
        }

        /// <summary>
        /// QtyString depends on Quantity, so its notice is raised here even when SetProperty found
        /// the value unchanged.
        /// </summary>
        private int _quantity;
        public int Quantity
        {
            get { return _quantity; }
            set 
            {
                SetProperty(ref _quantity, value);
                RaisePropertyChanged(nameof(QtyString));
            }
        }

        private decimal _openPrice;
        public decimal OpenPrice
        {
            get { return _openPrice; }
            set
            {
                SetProperty(ref _openPrice, value);
                RaisePropertyChanged(nameof(OpenPriceString));
            }
        }

        /// <summary>
        /// Formatted on each read with Digit decimal places. For example, Digit 3 gives format N3,
        /// so 12.5 shows as 12.500, with separators following the current culture. A zero price
        /// shows as a dash.
        /// </summary>
        public string OpenPriceString
        {
            get
            {
                if (OpenPrice != 0)
                {
                    return OpenPrice.ToString("N" + Digit);
                }
                return "-";
            }
        }

        private decimal _averagePrice;
        public decimal AveragePrice
        {
            get { return _averagePrice; }
            set 
            {
                SetProperty(ref _averagePrice, value);
                RaisePropertyChanged(nameof(AveragePriceString));
            }
        }

        public string AveragePriceString
        {
            get
            {
                if (AveragePrice != 0)
                {
                    // Uses Digit plus the global AvgPriceShowDigitLength as the decimal count.
                    // With Digit 2 and a setting of 2 the format is N4, so 101.25 shows as
                    // 101.2500. A zero average shows as a dash.
                    return AveragePrice.ToString("N" + (Digit + _gobalSetting.AvgPriceShowDigitLength));
                }
                return "-";
            }
        }

        private string _currency;
        public string Currency
        {
            get { return _currency; }
            set { SetProperty(ref _currency, value); }
        }

        private int _covered;
        public int Covered
        {
            get { return _covered; }
            set { SetProperty(ref _covered, value); }
        }

        private int _sumYdLongQty;
        public int SumYdLongQty
        {
            get { return _sumYdLongQty; }
            set { SetProperty(ref _sumYdLongQty, value); }
        }

        private int _sumYdShortQty;
        public int SumYdShortQty
        {

            get { return _sumYdShortQty; }
            set { SetProperty(ref _sumYdShortQty, value); }
        }

        /// <summary>
        /// Both the long and the short totals feed QtyString, so each of their setters re-raises
        /// it.
        /// </summary>
        private int _sumLognQty;
        public int SumLongQty
        {
            get { return _sumLognQty; }
            set
            {
                SetProperty(ref _sumLognQty, value);
                RaisePropertyChanged(nameof(QtyString));
            }
        }

        private int _sumShortQty;
        public int SumShortQty
        {
            get { return _sumShortQty; }
            set
            {
                SetProperty(ref _sumShortQty, value);
                RaisePropertyChanged(nameof(QtyString));
            }
        }

        /// <summary>
        /// Feeds TodayQty, which has no field of its own, so that notice is raised alongside.
        /// </summary>
        private int _todayLongQty;
        public int TodayLongQty
        {
            get { return _todayLongQty; }
            set 
            { 
                SetProperty(ref _todayLongQty, value);
                RaisePropertyChanged(nameof(TodayQty));
            }
        }

        private int _todayShortQty;
        public int TodayShortQty
        {
            get { return _todayShortQty; }
            set 
            { 
                SetProperty(ref _todayShortQty, value);
                RaisePropertyChanged(nameof(TodayQty));
            }
        }

        /// <summary>
        /// Yesterday's long and short quantities feed YQty and YQtyString, so both notices are
        /// raised from each of these setters.
        /// </summary>
        private int _ydLongQty;
        public int YdLongQty
        {
            get { return _ydLongQty; }
            set { 
                SetProperty(ref _ydLongQty, value); 
                RaisePropertyChanged(nameof(YQty));
                RaisePropertyChanged(nameof(YQtyString));
            }
        }

        private int _ydShortQty;
        public int YdShortQty
        {
            get { return _ydShortQty; }
            set 
            { 
                SetProperty(ref _ydShortQty, value); 
                RaisePropertyChanged(nameof(YQty));
                RaisePropertyChanged(nameof(YQtyString));
            }
        }

        private decimal _longAvgPrice;
        public decimal LongAvgPrice
        {
            get { return _longAvgPrice; }
            set { SetProperty(ref _longAvgPrice, value); }
        }

        /// <summary>
        /// Formatted with Digit decimals on each read, like the short-side string below; a zero
        /// price shows as a dash.
        /// </summary>
        public string LongAvgPriceString
        {
            get
            {
                if (LongAvgPrice != 0)
                {
                    return LongAvgPrice.ToString("N" + Digit);
                }
                return "-";
            }
        }

        private decimal _shortAvgPrice;
        public decimal ShortAvgPrice
        {
            get { return _shortAvgPrice; }
            set { SetProperty(ref _shortAvgPrice, value); }
        }

        public string ShortAvgPriceString
        {
            get
            {
                if (ShortAvgPrice != 0)
                {
                    return ShortAvgPrice.ToString("N" + Digit);
                }
                return "-";
            }
        }

        private int _workingLong;
        public int WorkingLong
        {
            get { return _workingLong; }
            set { SetProperty(ref _workingLong, value); }
        }

        private int _workingShort;
        public int WorkingShort
        {
            get { return _workingShort; }
            set { SetProperty(ref _workingShort, value); }
        }

        private int _todayBuyQty;
        public int TodayBuyQty
        {
            get { return _todayBuyQty; }
            set { SetProperty(ref _todayBuyQty, value); }
        }

        private int _todaySellQty;
        public int TodaySellQty
        {
            get { return _todaySellQty; }
            set { SetProperty(ref _todaySellQty, value); }
        }

        private int _todayTotalQty;
        public int TodayTotalQty
        {
            get { return _todayTotalQty; }
            set { SetProperty(ref _todayTotalQty, value); }
        }

        private int _todayNetQty;
        public int TodayNetQty
        {
            get { return _todayNetQty; }
            set { SetProperty(ref _todayNetQty, value); }
        }

        private int _todayFillQty;
        public int TodayFillQty
        {
            get { return _todayFillQty; }
            set { SetProperty(ref _todayFillQty, value); }
        }

        /// <summary>
        /// Returns "0" whenever Quantity is zero, otherwise the net of the summed long and short
        /// quantities. For example, 5 long and 3 short give "2", and 3 long and 5 short give "-2".
        /// </summary>
        public string QtyString
        {
            get
            {
                if (Quantity == 0)
                    return "0";
                return (SumLongQty - SumShortQty).ToString();
            }
        }

        /// <summary>
        /// Net of today's long and short quantities, computed on each read; for example, 4 long and
        /// 6 short give -2.
        /// </summary>
        public int TodayQty
        {
            get { return TodayLongQty - TodayShortQty; }            
        }

        /// <summary>
        /// Same value as YQty under another name; no notice is raised for it by any setter.
        /// </summary>
        public int SumYQty { get { return YQty; } }
        /// <summary>
        /// Net of yesterday's long and short quantities; YQtyString is its text form.
        /// </summary>
        public int YQty
        {
            get { return YdLongQty - YdShortQty; }            
        }
        public string YQtyString
        {
            get { return YQty.ToString(); }
        }

        private decimal _qtyDelta;
        public decimal QtyDelta
        {
            get { return _qtyDelta; }
            set { SetProperty(ref _qtyDelta, value); }
        }

        private decimal _qtyGamma;
        public decimal QtyGamma
        {
            get { return _qtyGamma; }
            set { SetProperty(ref _qtyGamma, value); }
        }

        private decimal _qtyTheta;
        public decimal QtyTheta
        {
            get { return _qtyTheta; }
            set { SetProperty(ref _qtyTheta, value); }
        }

        /// <summary>
        /// Long and short theta exist only as fields. updateSummary fills them, and the Theta_
        /// ratio properties read them.
        /// </summary>
        private decimal _longTheta;

        private decimal _shortTheta;
        private decimal _qtyVega;
        public decimal QtyVega
        {
            get { return _qtyVega; }
            set { SetProperty(ref _qtyVega, value); }
        }

        private decimal _qtyRho;
        public decimal QtyRho
        {
            get { return _qtyRho; }
            set { SetProperty(ref _qtyRho, value); }
        }

        /// <summary>
        /// Charm, Vanna, Vomma, Speed and Zomma are not written by updateSummary; they change only
        /// through their own setters or ClearAll.
        /// </summary>
        private decimal _qtyCharm;
        public decimal QtyCharm
        {
            get { return _qtyCharm; }
            set { SetProperty(ref _qtyCharm, value); }
        }
        private decimal _qtyVanna;
        public decimal QtyVanna
        {
            get { return _qtyVanna; }
            set { SetProperty(ref _qtyVanna, value); }
        }

        private decimal _qtyVomma;
        public decimal QtyVomma
        {
            get { return _qtyVomma; }
            set { SetProperty(ref _qtyVomma, value); }
        }
        private decimal _qtySpeed;
        public decimal QtySpeed
        {
            get { return _qtySpeed; }
            set { SetProperty(ref _qtySpeed, value); }
        }

        private decimal _qtyZomma;
        public decimal QtyZomma
        {
            get { return _qtyZomma; }
            set { SetProperty(ref _qtyZomma, value); }
        }
        private decimal _qtyTimeValue;
        public decimal QtyTimeValue
        {
            get { return _qtyTimeValue; }
            set { SetProperty(ref _qtyTimeValue, value);  }
        }

        private decimal _longTimeValue;
        public decimal LongTimeValue
        {
            get { return _longTimeValue; }
            set { SetProperty(ref _longTimeValue, value);  }
        }
        private decimal _shortTimeValue;
        public decimal ShortTimeValue
        {
            get { return _shortTimeValue; }
            set { SetProperty(ref _shortTimeValue, value);  }
        }

        /// <summary>
        /// Theta per unit of long time value. Returns 0 when either operand is zero, which also
        /// keeps the decimal division from throwing. Example: theta -12 over a time value of 300
        /// gives -0.04.
        /// </summary>
        public decimal Theta_LongTimeValue
        {
            get {
                if (_longTimeValue == 0 || _longTheta == 0)
                    return 0;
                else
                    return _longTheta / _longTimeValue;
            }
        }
        /// <summary>
        /// Same ratio for the short side, with the same zero guard.
        /// </summary>
        public decimal Theta_ShortTimeValue
        {
            get {
                if (_shortTimeValue == 0 || _shortTheta == 0)
                    return 0;
                else
                    return _shortTheta / _shortTimeValue;
            }
        }

        private string _underlying;
        public string Underlying
        {
            get { return _underlying; }
            set { SetProperty(ref _underlying, value); }
        }
        /// <summary>
        /// These three plain properties raise no change notice; TheoyPNLString combines the last
        /// two of them when read.
        /// </summary>
        public decimal TdBSPnL { get; set; }
        public decimal TdBSTheoPnL { get; set; }
        public decimal YdOrgTheoPnL { get; set; }
        /// <summary>
        /// Text columns filled from outside this class; ClearAll empties them and NotifyUpdate
        /// refreshes them.
        /// </summary>
        private string _pnl;
        public string PNL
        {
            get { return _pnl; }
            set { SetProperty(ref _pnl, value); }

        }

        private string _theoPnl;
        public string TheoPNL
        {
            get { return _theoPnl; }
            set { SetProperty(ref _theoPnl, value); }
        }

        private string _callOI;
        public string CallOI
        {
            get { return _callOI; }
            set { SetProperty(ref _callOI, value); }
        }

        private string _putOI;
        public string PutOI
        {
            get { return _putOI; }
            set { SetProperty(ref _putOI, value); }
        }

        private string _netOI;
        public string NetOI
        {
            get { return _netOI; }
            set { SetProperty(ref _netOI, value); }
        }

        private string _ydOrgNetQty;
        public string YdOrgNetQty
        {
            get { return _ydOrgNetQty; }
            set { SetProperty(ref _ydOrgNetQty, value); }
        }

        private string _posFillRatio;
        public string PosFillRatio
        {
            get { return _posFillRatio; }
            set { SetProperty(ref _posFillRatio, value); }
        }
            
        /// <summary>
        /// These counts are auto-properties without notification; after changing them, call
        /// NotifyUpdate so bound views see the new values.
        /// </summary>
        public int RightQty { get; set; }
        public int TotalQty { get; set; }
        public int OpenQty { get; set; }

        private decimal _floatProfitByDate;
        public decimal FloatProfitByDate
        {
            get { return _floatProfitByDate; }
            set 
            { 
                // Besides its own value, the formatted string and the colour code derived from it
                // are re-raised.
                SetProperty(ref _floatProfitByDate, value);
                RaisePropertyChanged(nameof(FloatProfitByDateString));
                RaisePropertyChanged(nameof(ColorFloatProfitByDate));
            }
        }
        /// <summary>
        /// Always two decimals regardless of Digit, as with the other profit strings below; zero
        /// shows as a dash.
        /// </summary>
        public string FloatProfitByDateString
        {
            get
            {
                if (FloatProfitByDate != 0)
                {
                    return FloatProfitByDate.ToString("N" + 2);
                }
                return "-";
            }
        }

        /// <summary>
        /// Colour code for the view: 0 for zero, 1 for a gain and 2 for a loss.
        /// </summary>
        public int ColorFloatProfitByDate
        {
            get 
            {
                if (FloatProfitByDate == 0)
                {
                    return 0;
                }
                if (FloatProfitByDate > 0)
                {
                    return 1;
                }    
                if (FloatProfitByDate < 0)
                {
                    return 2;
                } 
                return 0;
            }
        }

        private decimal _floatProfitByTrade = 0;
        public decimal FloatProfitByTrade
        {
            get { return _floatProfitByTrade; }
            set 
            { 
                SetProperty(ref _floatProfitByTrade, value);
                RaisePropertyChanged(nameof(FloatProfitByTradeString));
                // This setter re-raises the colour code, which is computed from FloatProfitByDate,
                // not from this value.
                RaisePropertyChanged(nameof(ColorFloatProfitByDate));
            }
        }
        public string FloatProfitByTradeString
        {
            get
            {
                if (FloatProfitByTrade != 0)
                {
                    return FloatProfitByTrade.ToString("N" + 2);
                }
                return "-";
            }
        }

        private decimal _todayProfit = 0;
        public decimal TodayProfit
        {
            get { return _todayProfit; }
            set 
            { 
                SetProperty(ref _todayProfit, value);
                RaisePropertyChanged(nameof(TodayProfitString));
            }
        }
        public string TodayProfitString
        {
            get
            {
                if (TodayProfit != 0)
                {
                    return TodayProfit.ToString("N" + 2);
                }
                return "-";
            }
        }

        private decimal _closeProfitByDate = 0;
        public decimal CloseProfitByDate
        {
            get { return _closeProfitByDate; }
            set 
            { 
                SetProperty(ref _closeProfitByDate, value);
                RaisePropertyChanged(nameof(CloseProfitByDateString));
            }
        }
        public string CloseProfitByDateString
        {
            get 
            {
                if (CloseProfitByDate != 0)
                {
                    return CloseProfitByDate.ToString("N" + 2);
                }
                return "-";
            }
        }

        private decimal _closeProfitByTrade = 0;
        public decimal CloseProfitByTrade
        {
            get { return _closeProfitByTrade; }
            set 
            { 
                SetProperty(ref _closeProfitByTrade, value);
                RaisePropertyChanged(nameof(CloseProfitByTradeString));
            }
        }
        public string CloseProfitByTradeString
        {
            get 
            {
                if (CloseProfitByTrade != 0)
                {
                    return CloseProfitByTrade.ToString("N" + 2);
                }
                return "-";
            }
        }

        /// <summary>
        /// Sums TdBSTheoPnL and YdOrgTheoPnL at read time; for example, 120.5 and -20 give 100.50.
        /// A zero total shows as a dash.
        /// </summary>
        public string TheoyPNLString
        {
            get 
            {
                var pnl =  TdBSTheoPnL + YdOrgTheoPnL;
                if (pnl != 0)
                {
                    return pnl.ToString("N" + 2);
                }
                return "-";
            }
        }

        /// <summary>
        /// Refreshes every changing value from a newer Position. Each notifying setter raises a
        /// notice when its value changes, and the derived-value notices fire from the setters
        /// regardless. Identity fields and AveragePrice are not refreshed here.
        /// </summary>
        public void updateSummary(Position pos)
        {
            // Quantity is set before the long and short sums, and each of those raises QtyString
            // again, so the final notice reflects all three new values.
            Quantity = pos.Quantity; 
            FloatProfitByDate = pos.FloatProfitByDate; 
            FloatProfitByTrade = pos.FloatProfitByTrade; 
            CloseProfitByDate = pos.CloseProfitByDate; 
            CloseProfitByTrade = pos.CloseProfitByTrade; 
            TodayProfit = pos.TodayProfit;                
            YdLongQty = pos.YdLongQty; 
            YdShortQty = pos.YdShortQty;
            SumLongQty = pos.SumLongQty; 
            SumShortQty = pos.SumShortQty; 
            TodayBuyQty = pos.TodayBuyQty;
            TodaySellQty = pos.TodaySellQty; 
            TodayTotalQty = pos.TodayTotalQty; 
            TodayNetQty = pos.TodayNetQty;
            WorkingLong = pos.WorkingLong;         
            WorkingShort = pos.WorkingShort;
            LongAvgPrice = pos.LongAvgPrice;
            ShortAvgPrice = pos.ShortAvgPrice;
            OpenPrice = pos.OpenPrice;
            TodayLongQty = pos.TodayLongQty;
            TodayShortQty = pos.TodayShortQty;
            QtyDelta = pos.DDelta;
            QtyGamma = pos.DGamma;
            QtyRho = pos.DRho;
            QtyVega = pos.DVega;
            QtyTheta = pos.DTheta;
            // Assigned to the fields directly rather than through a setter; the Theta_ ratios pick
            // the values up on their next read.
            _longTheta = pos.DLongTheta;
            _shortTheta = pos.DShortTheta;
            QtyTimeValue = pos.TimeValue;
            LongTimeValue = pos.LongTimeValue;
            ShortTimeValue = pos.ShortTimeValue;
            // Plain properties, so these assignments raise no notice; TheoyPNLString reflects them
            // at its next read.
            TdBSPnL = pos.TdBSPnL;
            TdBSTheoPnL = pos.TdBSTheoPnL;
            YdOrgTheoPnL = pos.YdTheoPnL;
        }

        /// <summary>
        /// Re-raises change notices in one batch for the Greeks, time values, text columns and
        /// counts. This includes RightQty, TotalQty and OpenQty, which raise nothing when they are
        /// set.
        /// </summary>
        public void NotifyUpdate()
        {
            RaisePropertyChanged(nameof(QtyDelta)); 
            RaisePropertyChanged(nameof(QtyGamma));
            RaisePropertyChanged(nameof(QtyVega));
            RaisePropertyChanged(nameof(QtyTheta));
            RaisePropertyChanged(nameof(QtyRho));
            RaisePropertyChanged(nameof(QtyCharm));
            RaisePropertyChanged(nameof(QtyVanna));
            RaisePropertyChanged(nameof(QtyVomma));
            RaisePropertyChanged(nameof(QtySpeed));
            RaisePropertyChanged(nameof(QtyZomma));
            RaisePropertyChanged(nameof(QtyTimeValue));
            RaisePropertyChanged(nameof(LongTimeValue));
            RaisePropertyChanged(nameof(ShortTimeValue));
            RaisePropertyChanged(nameof(PNL));
            RaisePropertyChanged(nameof(TheoPNL));
            RaisePropertyChanged(nameof(CallOI));
            RaisePropertyChanged(nameof(PutOI));
            RaisePropertyChanged(nameof(TodayNetQty));
            RaisePropertyChanged(nameof(TodayFillQty));
            RaisePropertyChanged(nameof(NetOI));
            RaisePropertyChanged(nameof(YdOrgNetQty));
            RaisePropertyChanged(nameof(RightQty));
            RaisePropertyChanged(nameof(TotalQty));
            RaisePropertyChanged(nameof(OpenQty));           
            RaisePropertyChanged(nameof(PosFillRatio));
        }

        /// <summary>
        /// Resets every Greek, time value, text column and count to zero or empty, then calls
        /// NotifyUpdate so the plain auto-properties also refresh in the view. Quantities, prices
        /// and profit figures are left as they are.
        /// </summary>
        public void ClearAll()
        {
            QtyDelta = 0.0m;
            QtyGamma = 0.0m;
            QtyVega = 0.0m;
            QtyTheta = 0.0m;
            QtyRho = 0.0m;
            QtyCharm = 0.0m;
            QtyVanna = 0.0m;
            QtyVomma = 0.0m;
            QtySpeed = 0.0m;
            QtyZomma = 0.0m;
            QtyTimeValue = 0.0m;
            LongTimeValue = 0.0m;
            ShortTimeValue = 0.0m;
            PNL = "";
            TheoPNL = "";
            CallOI = "";
            PutOI = "";
            NetOI = "";
            YdOrgNetQty = "";
            TodayNetQty = 0;
            TodayFillQty = 0;
            RightQty = 0;
            TotalQty = 0;
            OpenQty = 0;
            PosFillRatio = "";
            NotifyUpdate();
        }
        /// <summary>
        /// Nothing in this class sets Parent when a row is added to Children, so whoever builds the
        /// tree must keep both sides in step.
        /// </summary>
        private PositionSummary _parent;
        public PositionSummary Parent
        {
            get { return _parent; }
            set { SetProperty(ref _parent, value); }
        }                
        /// <summary>
        /// True only when this row has a parent and is the first entry of that parent's Children,
        /// compared by reference; a row with no parent always gives false.
        /// </summary>
        public bool bIsLastChild 
        {
            get
            {
                return Parent != null ? Parent.Children.FirstOrDefault() == this ? true : false : false;
            }
        }
        private bool _isExpanded;
        /// <summary>
        /// Every assignment cascades into the subtree, even when the value is unchanged. True makes
        /// each direct child visible, and false hides the whole subtree.
        /// </summary>
        public bool bIsExpanded 
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                SetProperty(ref _isExpanded, value);
                if (_isExpanded)
                {
                    Expand();
                }
                else
                {
                    Collapse();
                }
            }
        }
        private bool _isVisible = true;
        /// <summary>
        /// Every assignment also runs ShowChildren or HideChildren, so a change on one row spreads
        /// down to its descendants as far as their own expansion state allows.
        /// </summary>
        public bool bIsVisible 
        {
            get
            {
                return _isVisible;
            }
            set
            {
                SetProperty(ref _isVisible, value);
                if (_isVisible)
                {
                    ShowChildren();
                }
                else
                {
                    HideChildren();
                }
            }
        }
        public int iLevel { get; set; }
        private string _title;
        public string Title 
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }
        /// <summary>
        /// Reads Children.Count, so it depends on Children never having been set to null.
        /// </summary>
        public bool bHasChildren 
        {
            get
            {
                return Children.Count > 0;
            }
        }
        /// <summary>
        /// A plain List: adding or removing rows raises no change notice; only replacing the whole
        /// list through the setter does.
        /// </summary>
        private List<PositionSummary> _children = new List<PositionSummary>();
        public List<PositionSummary> Children
        {
            get { return _children; }
            set { SetProperty(ref _children, value); }
        }                
        /// <summary>
        /// Flattens the visible subtree in pre-order. Each visible child is followed by its own
        /// visible descendants, and a hidden child's whole subtree is skipped. Example: with child
        /// A (visible, with visible child A1) and child B (hidden, with visible child B1), the
        /// sequence is A, A1.
        /// </summary>
        public IEnumerable<PositionSummary> VisibleDescendants
        {
            get
            {
                return Children.Where(x => x.bIsVisible).SelectMany(x => new[] { x }.Concat(x.VisibleDescendants));
            }
        }        
        /// <summary>
        /// Hides every child and then recurses into it, so grandchildren are hidden too. Each
        /// child's bIsVisible setter also calls its HideChildren, which acts only if that child is
        /// collapsed.
        /// </summary>
        void Collapse()
        {            
            foreach( var p in Children)
            {
                p.bIsVisible = false;
                p.Collapse();
            }
        }
        /// <summary>
        /// Shows only the direct children. Setting each child visible calls its ShowChildren, which
        /// shows grandchildren only when that child is itself expanded, so deeper rows come back in
        /// line with each level's expansion state.
        /// </summary>
        void Expand()
        {
            foreach( var p in Children)
            {
                p.bIsVisible = true;
            }
        }             
        /// <summary>
        /// Acts only on a collapsed row and hides its subtree bottom-up, recursing before hiding
        /// each child. An expanded row leaves its children's flags untouched.
        /// </summary>
        void HideChildren()
        {           
            if (!bIsExpanded)
            {
                foreach(var p in Children)
                {
                    p.HideChildren();
                    p.bIsVisible = false;
                }
            }
        }        
        /// <summary>
        /// Acts only on an expanded row, making its direct children visible; their setters carry
        /// the cascade further down.
        /// </summary>
        void ShowChildren()
        {
            if (bIsExpanded)
            {
                foreach( var p in Children)
                {
                    p.bIsVisible = true;
                }
            }
        }
    }
}
