/*
 * Holds one grid row as bindable state: each property past Symbol and Price is a private field
 * with a setter that calls Set, and Set writes the field and raises PropertyChanged only when the
 * value differs. Quote, Greeks and change values are kept as display text, with a long beside the
 * prices that need arithmetic or comparison. Colour codes, positions and visibilities are plain
 * ints, bools and WPF values. No property is derived from another inside the class, so whoever
 * writes one value must also write every value that depends on it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace OptionChains
{
    /// <summary>
    /// One row of the call or put grid: an option's quote, Greeks, positions and simulated
    /// quantity, or a month's title row when IsTitle is set (built with an empty symbol). Bound
    /// through PropertyChanged; every setter returns early on an equal value, as PriceData's do.
    /// </summary>
    public class OptionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by Set on the thread that ran the setter, and only after a change; a write from a
        /// feed thread reaches handlers on that thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Symbol and Price have no setters, so a row is tied to one option and strike for its
        /// life; a different strike needs a new row, and neither value ever raises PropertyChanged.
        /// </summary>
        public OptionData(string symbol, decimal price)
        {
            Symbol = symbol;
            Price = price;
        }

        /// <summary>The option's symbol ("" for a title row).</summary>
        public string Symbol { get; }

        /// <summary>The strike the row stands at.</summary>
        public decimal Price { get; }

        /// <summary>
        /// propName is filled by the compiler with the calling property's name, which is why every
        /// setter below passes no name; a call from anywhere other than a property setter must pass
        /// the name explicitly, or the event names the wrong member.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propName = null)
        {
            // The default comparer compares strings by content and value types by value, so
            // writing "12.5" to Bid twice raises one event, and writing long.MinValue to a price
            // long that was never set raises none.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            // The field is written before the event, so handlers that read the property back
            // during PropertyChanged see the new value.
            field = value;
            // With no subscribers the null-conditional call does nothing, so a row can be filled
            // before it is bound.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        #region Quote (set from the quote service's QuoteData: texts as shown, Long = the scaled price)
        private string _Bid;
        public string Bid { get { return _Bid; } set { Set(ref _Bid, value); } }
        /// <summary>
        /// The price longs start at long.MinValue, not 0, so a row that has never been quoted can
        /// be told apart from a quoted zero. Check for it before doing arithmetic: long.MinValue
        /// minus any positive number wraps around in unchecked code.
        /// </summary>
        private long _BidLong = long.MinValue;
        public long BidLong { get { return _BidLong; } set { Set(ref _BidLong, value); } }
        private string _Ask;
        public string Ask { get { return _Ask; } set { Set(ref _Ask, value); } }
        private long _AskLong = long.MinValue;
        public long AskLong { get { return _AskLong; } set { Set(ref _AskLong, value); } }
        private string _TradingPrice;
        public string TradingPrice { get { return _TradingPrice; } set { Set(ref _TradingPrice, value); } }
        private long _TradingPriceLong = long.MinValue;
        public long TradingPriceLong { get { return _TradingPriceLong; } set { Set(ref _TradingPriceLong, value); } }
        private string _MidPrice;
        public string MidPrice { get { return _MidPrice; } set { Set(ref _MidPrice, value); } }
        /// <summary>
        /// Book volumes are ints that start at 0, so an empty book and a row with no quote yet look
        /// the same here.
        /// </summary>
        private int _BidVolume;
        public int BidVolume { get { return _BidVolume; } set { Set(ref _BidVolume, value); } }
        private int _AskVolume;
        public int AskVolume { get { return _AskVolume; } set { Set(ref _AskVolume, value); } }
        private string _TradeVolume;
        public string TradeVolume { get { return _TradeVolume; } set { Set(ref _TradeVolume, value); } }
        private string _ReferencePrice;
        public string ReferencePrice { get { return _ReferencePrice; } set { Set(ref _ReferencePrice, value); } }
        private long _ReferencePriceLong = long.MinValue;
        public long ReferencePriceLong { get { return _ReferencePriceLong; } set { Set(ref _ReferencePriceLong, value); } }
        private string _OpeningPrice;
        public string OpeningPrice { get { return _OpeningPrice; } set { Set(ref _OpeningPrice, value); } }
        private string _HighPrice;
        public string HighPrice { get { return _HighPrice; } set { Set(ref _HighPrice, value); } }
        private string _LowPrice;
        public string LowPrice { get { return _LowPrice; } set { Set(ref _LowPrice, value); } }
        private string _YClosedPrice;
        public string YClosedPrice { get { return _YClosedPrice; } set { Set(ref _YClosedPrice, value); } }
        private string _UpperLimitPrice;
        public string UpperLimitPrice { get { return _UpperLimitPrice; } set { Set(ref _UpperLimitPrice, value); } }
        private long _UpperLimitPriceLong = long.MinValue;
        public long UpperLimitPriceLong { get { return _UpperLimitPriceLong; } set { Set(ref _UpperLimitPriceLong, value); } }
        private string _LowerLimitPrice;
        public string LowerLimitPrice { get { return _LowerLimitPrice; } set { Set(ref _LowerLimitPrice, value); } }
        private long _LowerLimitPriceLong = long.MinValue;
        public long LowerLimitPriceLong { get { return _LowerLimitPriceLong; } set { Set(ref _LowerLimitPriceLong, value); } }
        /// <summary>
        /// Trade and yesterday's volumes are kept only as text; comparing or summing them needs
        /// parsing first.
        /// </summary>
        private string _TradeQuantity;
        public string TradeQuantity { get { return _TradeQuantity; } set { Set(ref _TradeQuantity, value); } }
        private string _YTradeVolume;
        public string YTradeVolume { get { return _YTradeVolume; } set { Set(ref _YTradeVolume, value); } }
        private string _Change;
        public string Change { get { return _Change; } set { Set(ref _Change, value); } }
        private string _ChangePercent;
        public string ChangePercent { get { return _ChangePercent; } set { Set(ref _ChangePercent, value); } }
        /// <summary>
        /// Unlike the price longs, open interest starts at 0, so an unset value and a real zero
        /// cannot be told apart.
        /// </summary>
        private long _OpenInterest;
        public long OpenInterest { get { return _OpenInterest; } set { Set(ref _OpenInterest, value); } }
        private long _YOpenInterest;
        public long YOpenInterest { get { return _YOpenInterest; } set { Set(ref _YOpenInterest, value); } }
        private string _SettlementPrice;
        public string SettlementPrice { get { return _SettlementPrice; } set { Set(ref _SettlementPrice, value); } }
        private string _UpdateTime;
        public string UpdateTime { get { return _UpdateTime; } set { Set(ref _UpdateTime, value); } }
        private string _TradeSymbol;
        public string TradeSymbol { get { return _TradeSymbol; } set { Set(ref _TradeSymbol, value); } }
        private long _SetPRIADJ;
        public long SetPRIADJ { get { return _SetPRIADJ; } set { Set(ref _SetPRIADJ, value); } }
        /// <summary>
        /// Status and StatusString are written independently; setting the code does not refresh the
        /// text, so both must be set together.
        /// </summary>
        private long _Status;
        public long Status { get { return _Status; } set { Set(ref _Status, value); } }
        private string _StatusString;
        public string StatusString { get { return _StatusString; } set { Set(ref _StatusString, value); } }
        #endregion

        #region Colour codes of Common.getColorType2 (0 none, 1 up, 2 down, 3 limit up, 4 limit down) and of the change marks
        /// <summary>
        /// The colour ints start at 0, the "none" code in the region's own scale, so a new row
        /// shows every field uncoloured until it is coloured.
        /// </summary>
        private int _ColorOpeningPrice;
        public int ColorOpeningPrice { get { return _ColorOpeningPrice; } set { Set(ref _ColorOpeningPrice, value); } }
        private int _ColorHighPrice;
        public int ColorHighPrice { get { return _ColorHighPrice; } set { Set(ref _ColorHighPrice, value); } }
        private int _ColorLowPrice;
        public int ColorLowPrice { get { return _ColorLowPrice; } set { Set(ref _ColorLowPrice, value); } }
        private int _ColorYClosedPrice;
        public int ColorYClosedPrice { get { return _ColorYClosedPrice; } set { Set(ref _ColorYClosedPrice, value); } }
        private int _ColorUpperLimitPrice;
        public int ColorUpperLimitPrice { get { return _ColorUpperLimitPrice; } set { Set(ref _ColorUpperLimitPrice, value); } }
        private int _ColorLowerLimitPrice;
        public int ColorLowerLimitPrice { get { return _ColorLowerLimitPrice; } set { Set(ref _ColorLowerLimitPrice, value); } }
        /// <summary>
        /// Each change text and the colour code beside it are separate properties; the class
        /// computes neither from the other or from the prices, so the code that writes the text
        /// must also write the colour.
        /// </summary>
        private string _TradingPriceChange;
        public string TradingPriceChange { get { return _TradingPriceChange; } set { Set(ref _TradingPriceChange, value); } }
        private int _ColorTrade2;
        public int ColorTrade2 { get { return _ColorTrade2; } set { Set(ref _ColorTrade2, value); } }
        private string _MidPriceChange;
        public string MidPriceChange { get { return _MidPriceChange; } set { Set(ref _MidPriceChange, value); } }
        private int _ColorTrade3;
        public int ColorTrade3 { get { return _ColorTrade3; } set { Set(ref _ColorTrade3, value); } }
        /// <summary>
        /// The underlying's price and change are copied into every row as text, so an underlying
        /// tick means one write per row, and the equality check in Set suppresses the event on rows
        /// whose text did not change.
        /// </summary>
        private string _TradingPriceUnderlying;
        public string TradingPriceUnderlying { get { return _TradingPriceUnderlying; } set { Set(ref _TradingPriceUnderlying, value); } }
        private string _TradingPriceUnderlyingChange;
        public string TradingPriceUnderlyingChange { get { return _TradingPriceUnderlyingChange; } set { Set(ref _TradingPriceUnderlyingChange, value); } }
        private int _ColorTrade4;
        public int ColorTrade4 { get { return _ColorTrade4; } set { Set(ref _ColorTrade4, value); } }
        /// <summary>
        /// The straddle price and its change are kept on the row as text with their own colour
        /// code, which is separate from ColorTrade2 to ColorTrade4.
        /// </summary>
        private string _StraddleTradingPrice;
        public string StraddleTradingPrice { get { return _StraddleTradingPrice; } set { Set(ref _StraddleTradingPrice, value); } }
        private string _StraddleTradingPriceChange;
        public string StraddleTradingPriceChange { get { return _StraddleTradingPriceChange; } set { Set(ref _StraddleTradingPriceChange, value); } }
        private int _ColorStraddleTradingPrice;
        public int ColorStraddleTradingPrice { get { return _ColorStraddleTradingPrice; } set { Set(ref _ColorStraddleTradingPrice, value); } }
        #endregion

        #region Greeks (set from the quote service's GreeksData texts)
        /// <summary>
        /// Every Greek and volatility figure is stored as preformatted text, so the digits shown
        /// are fixed by whoever formats them before the write, and sorting or arithmetic on these
        /// columns has to parse them back.
        /// </summary>
        private string _TDTime;
        public string TDTime { get { return _TDTime; } set { Set(ref _TDTime, value); } }
        private string _Delta;
        public string Delta { get { return _Delta; } set { Set(ref _Delta, value); } }
        private string _Gamma;
        public string Gamma { get { return _Gamma; } set { Set(ref _Gamma, value); } }
        private string _Theta;
        public string Theta { get { return _Theta; } set { Set(ref _Theta, value); } }
        private string _Vega;
        public string Vega { get { return _Vega; } set { Set(ref _Vega, value); } }
        private string _Rho;
        public string Rho { get { return _Rho; } set { Set(ref _Rho, value); } }
        private string _IV;
        public string IV { get { return _IV; } set { Set(ref _IV, value); } }
        private string _PreIV;
        public string PreIV { get { return _PreIV; } set { Set(ref _PreIV, value); } }
        private string _CIV;
        public string CIV { get { return _CIV; } set { Set(ref _CIV, value); } }
        private string _PIV;
        public string PIV { get { return _PIV; } set { Set(ref _PIV, value); } }
        private string _MIV;
        public string MIV { get { return _MIV; } set { Set(ref _MIV, value); } }
        private string _TimeValue;
        public string TimeValue { get { return _TimeValue; } set { Set(ref _TimeValue, value); } }
        private string _TV;
        public string TV { get { return _TV; } set { Set(ref _TV, value); } }
        private string _ATV;
        public string ATV { get { return _ATV; } set { Set(ref _ATV, value); } }
        private string _InnerValue;
        public string InnerValue { get { return _InnerValue; } set { Set(ref _InnerValue, value); } }
        private string _HV20;
        public string HV20 { get { return _HV20; } set { Set(ref _HV20, value); } }
        private string _Theory;
        public string Theory { get { return _Theory; } set { Set(ref _Theory, value); } }
        private string _BIV;
        public string BIV { get { return _BIV; } set { Set(ref _BIV, value); } }
        private string _SIV;
        public string SIV { get { return _SIV; } set { Set(ref _SIV, value); } }
        private string _Margin;
        public string Margin { get { return _Margin; } set { Set(ref _Margin, value); } }
        private string _IVChange;
        public string IVChange { get { return _IVChange; } set { Set(ref _IVChange, value); } }
        private string _IVChangePercent;
        public string IVChangePercent { get { return _IVChangePercent; } set { Set(ref _IVChangePercent, value); } }
        private string _Leverage;
        public string Leverage { get { return _Leverage; } set { Set(ref _Leverage, value); } }
        private string _RealLeverage;
        public string RealLeverage { get { return _RealLeverage; } set { Set(ref _RealLeverage, value); } }
        private string _PremiumRate;
        public string PremiumRate { get { return _PremiumRate; } set { Set(ref _PremiumRate, value); } }
        private string _SellNakedRate;
        public string SellNakedRate { get { return _SellNakedRate; } set { Set(ref _SellNakedRate, value); } }
        private string _BreakEvenRate;
        public string BreakEvenRate { get { return _BreakEvenRate; } set { Set(ref _BreakEvenRate, value); } }
        /// <summary>
        /// The Greek colour codes are separate ints; changing Delta's text does not recolour it.
        /// </summary>
        private int _ColorDelta;
        public int ColorDelta { get { return _ColorDelta; } set { Set(ref _ColorDelta, value); } }
        private int _ColorGamma;
        public int ColorGamma { get { return _ColorGamma; } set { Set(ref _ColorGamma, value); } }
        private int _ColorTheta;
        public int ColorTheta { get { return _ColorTheta; } set { Set(ref _ColorTheta, value); } }
        private int _ColorVega;
        public int ColorVega { get { return _ColorVega; } set { Set(ref _ColorVega, value); } }
        private int _ColorRho;
        public int ColorRho { get { return _ColorRho; } set { Set(ref _ColorRho, value); } }
        private string _Charm;
        public string Charm { get { return _Charm; } set { Set(ref _Charm, value); } }
        private string _Vanna;
        public string Vanna { get { return _Vanna; } set { Set(ref _Vanna, value); } }
        private string _Vomma;
        public string Vomma { get { return _Vomma; } set { Set(ref _Vomma, value); } }
        private string _Speed;
        public string Speed { get { return _Speed; } set { Set(ref _Speed, value); } }
        private string _Zomma;
        public string Zomma { get { return _Zomma; } set { Set(ref _Zomma, value); } }
        /// <summary>
        /// The IV change is held twice, as IVChange and IVStringChange, with a colour only for the
        /// second; the class keeps them apart.
        /// </summary>
        private string _IVStringChange;
        public string IVStringChange { get { return _IVStringChange; } set { Set(ref _IVStringChange, value); } }
        private int _ColorIVStringChange;
        public int ColorIVStringChange { get { return _ColorIVStringChange; } set { Set(ref _ColorIVStringChange, value); } }
        #endregion

        #region Positions, working orders and the simulated quantity
        /// <summary>
        /// Position is not computed from BuyPosition and SellPosition here; all three are written
        /// separately, as are the working buy and sell quantities.
        /// </summary>
        private int _Position;
        public int Position { get { return _Position; } set { Set(ref _Position, value); } }
        private int _BuyPosition;
        public int BuyPosition { get { return _BuyPosition; } set { Set(ref _BuyPosition, value); } }
        private int _SellPosition;
        public int SellPosition { get { return _SellPosition; } set { Set(ref _SellPosition, value); } }
        private int _WorkBuyQty;
        public int WorkBuyQty { get { return _WorkBuyQty; } set { Set(ref _WorkBuyQty, value); } }
        private int _WorkSellQty;
        public int WorkSellQty { get { return _WorkSellQty; } set { Set(ref _WorkSellQty, value); } }
        /// <summary>
        /// The simulated quantity is independent of the real positions above; EnableSimPositionEdit
        /// is only a flag and does not check or limit SimQty in this class.
        /// </summary>
        private int _SimQty;
        public int SimQty { get { return _SimQty; } set { Set(ref _SimQty, value); } }
        private bool _EnableSimPositionEdit;
        public bool EnableSimPositionEdit { get { return _EnableSimPositionEdit; } set { Set(ref _EnableSimPositionEdit, value); } }
        #endregion

        #region Month, expiry and the title row
        /// <summary>
        /// The month and expiry texts start at "" rather than null, unlike the quote texts, so
        /// bound text shows empty instead of falling back to a binding's null value.
        /// </summary>
        private string _Month = "";
        public string Month { get { return _Month; } set { Set(ref _Month, value); } }
        /// <summary>
        /// LeftDay starts at 0, so a row whose expiry was never set reads as expiring today.
        /// </summary>
        private int _LeftDay;
        public int LeftDay { get { return _LeftDay; } set { Set(ref _LeftDay, value); } }
        private string _EndDate = "";
        public string EndDate { get { return _EndDate; } set { Set(ref _EndDate, value); } }
        private string _EndDateString = "";
        public string EndDateString { get { return _EndDateString; } set { Set(ref _EndDateString, value); } }
        /// <summary>
        /// Setting IsTitle changes nothing else; VisibilityTitle and the other visibilities start
        /// collapsed and must be switched by the code that builds the title row.
        /// </summary>
        private bool _IsTitle;
        public bool IsTitle { get { return _IsTitle; } set { Set(ref _IsTitle, value); } }
        /// <summary>
        /// Brushes.Transparent is a frozen, shared brush, so changing its Color throws; give a row
        /// a new SolidColorBrush instead of editing this one.
        /// </summary>
        private SolidColorBrush _TitleColor = Brushes.Transparent;
        public SolidColorBrush TitleColor { get { return _TitleColor; } set { Set(ref _TitleColor, value); } }
        private Visibility _VisibilityTitle = Visibility.Collapsed;
        public Visibility VisibilityTitle { get { return _VisibilityTitle; } set { Set(ref _VisibilityTitle, value); } }
        private Visibility _VisibilityHOT = Visibility.Collapsed;
        public Visibility VisibilityHOT { get { return _VisibilityHOT; } set { Set(ref _VisibilityHOT, value); } }
        private Visibility _VisibilityHOT2 = Visibility.Collapsed;
        public Visibility VisibilityHOT2 { get { return _VisibilityHOT2; } set { Set(ref _VisibilityHOT2, value); } }
        private Visibility _Visibility_path1 = Visibility.Collapsed;
        public Visibility Visibility_path1 { get { return _Visibility_path1; } set { Set(ref _Visibility_path1, value); } }
        /// <summary>
        /// Of the two path visibilities, only the second starts visible, so a fresh row shows path2
        /// and hides path1 until one of them is written.
        /// </summary>
        private Visibility _Visibility_path2 = Visibility.Visible;
        public Visibility Visibility_path2 { get { return _Visibility_path2; } set { Set(ref _Visibility_path2, value); } }
        /// <summary>
        /// Starts at 0 and nothing in the class sets it, so its value depends entirely on the row's
        /// owner.
        /// </summary>
        private double _BidAskButtonMaxHeight;
        public double BidAskButtonMaxHeight { get { return _BidAskButtonMaxHeight; } set { Set(ref _BidAskButtonMaxHeight, value); } }
        #endregion
    }
}
