/*
 * Holds the display state of one quote row as a bindable WPF object. Most public properties keep a
 * private backing field and, when the setter receives a value different from the stored one, raise
 * PropertyChanged through Notify with the property name as a literal string. A few setters chain
 * further: Price splits its text into PriceF and PriceB through converttoFB, and BuyCursor and
 * SellCursor also rewrite ChangePriceCursor. Font_Size and Font_Weight also announce their B
 * variants. ini puts the quote text, ratios and some colours back to fixed values, while other
 * colour indexes, widths and fonts start from field initializers.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// Bindings see a change only when a setter passes its equality guard and calls Notify. Any
    /// code that writes a backing field directly, as the constructor does, changes the value
    /// without telling the view. A rename must also update the matching string in Notify, because
    /// the name is not checked at compile time.
    /// </summary>
    public class QuoteDataViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the text cells of the row. They start as null, not "", until ini or a
        /// setter stores a value. The string setters compare by value, so null and "" count as
        /// different and a switch between them still raises a notification.
        /// </summary>
        private string _Symbol;
        private string _BuyMatch;
        private string _BuyWork;
        private string _BuyMatch2;
        private string _BuyWork2;
        /// <summary>
        /// Numeric price kept beside the text fields. It is never derived from Price or written
        /// back into it, so the two can disagree until a caller sets both. ini stores long.MinValue
        /// here as its reset value.
        /// </summary>
        private long _PriceLong;
        /// <summary>
        /// PriceF and PriceB are normally filled by the Price setter from converttoFB. Assigning
        /// them directly works, but the next change of Price overwrites both.
        /// </summary>
        private string _PriceF;
        private string _PriceB;
        private string _Price;
        private string _Ask;
        private string _Bid;
        private string _AskCount;
        private string _BidCount;
        private string _TradeVol;
        private string _PricebyVol;
        /// <summary>
        /// The integer maxima here and below are stored and raised as given. Nothing in this class
        /// computes them or checks them against the string columns they sit beside.
        /// </summary>
        private int _PricebyVolMax;
        private string _PriceVolbyMin;
        private string _PriceVolBid;
        private string _PriceVolAsk;
        private int _PriceVolMax;
        private string _CurrentTradesBid;
        private string _CurrentTradesAsk;
        private int _CurrentTradesMax;
        private string _BidSnapShot;
        private string _AskSnapShot;
        private string _Alert;
        /// <summary>
        /// Set to Collapsed by the constructor through the field, so no notification goes out for
        /// that first value.
        /// </summary>
        private Visibility _AlertInputVisibility;
        private int _AlertInputFontSize;
        private string _Buy;
        private string _BuyL;
        private string _BuyS;
        private string _BuySL;
        private string _Sell;
        private string _SellL;
        private string _SellS;
        private string _SellSL;
        private string _TotalLimit;
        private string _TotalSynthetic;
        private int _TradeQuantity;
        private int _FlagOfBuySell;
        private string _TradeVolume;
        private string _TradeQuantityString;
        /// <summary>
        /// Cursor fields are null until assigned. ini fills only Cursor_TypeR and Cursor_TypeG,
        /// while the buy, sell, centre and change-price cursors wait for their setters.
        /// </summary>
        private Cursor _Cursor_TypeR;
        private Cursor _Cursor_TypeG;
        private Cursor _SellCursor;
        private Cursor _BuyCursor;
        private Cursor _CenterCursor;
        private Cursor _ChangePriceCursor;
        /// <summary>
        /// Colour indexes declared without an initializer start at 0. ini later sets Color_Up,
        /// Color_Down, Color_CenterLine, Color_Price, Color_Bid and Color_Ask, and leaves the
        /// others at 0 until a setter runs.
        /// </summary>
        private int _Color_Ask;
        private int _Color_Bid;
        private int _Color_TAsk;
        private int _Color_TBid;
        private int _Color_Price;
        private int _Color_Position_Long_Price;
        private int _Color_Position_Short_Price;
        private int _Color_Report;
        private int _Color_Report2;
        private int _Color_Bk;
        private int _Color_Up;
        private int _Color_Down;
        private int _Color_Up2;
        private int _Color_Down2;
        private int _Color_Border;
        private int _Color_CenterLine;
        private int _Color_Top;
        private int _Color_Left;
        private int _Color_Right;
        private int _Color_Bottom;
        private int _Color_OrderBackOCOBid;
        private int _Color_OrderBackOCOAsk;
        private int _Color_AlertHighlight;
        /// <summary>
        /// Ratio fields start at 0.0 and are stored exactly as given, with no clamping to any
        /// range. ini resets only the profile and current-trades ratios, and leaves the market
        /// ratios as they were.
        /// </summary>
        private double _PriceVolumeRatio;
        private double _BidProfileRatio;
        private double _AskProfileRatio;
        private double _BidCurrentTradesRatio;
        private double _AskCurrentTradesRatio;
        private double _BidMarketRatio;
        private double _AskMarketRatio;
        private double _ReverseBidAskMarketRatio;
        private double _BidMarketRatio2;
        private double _AskMarketRatio2;
        private double _ReverseBidAskMarketRatio2;
        private int _MarketMax;
        /// <summary>
        /// Refers to the instance itself after construction, and a caller may replace it through
        /// dataobj.
        /// </summary>
        private object _dataobj;

        /// <summary>
        /// Raised by Notify for each property change that passes a setter's guard. One assignment
        /// can raise several events, for example Price raises PriceF, PriceB and then Price.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies no state and checks no name. It builds PropertyChangedEventArgs from the string
        /// it is given, so a misspelt name reaches listeners unchanged.
        /// </summary>
        protected void Notify(string propName)
        {
            // With no subscriber attached, for example before the view binds, the change is stored
            // silently and no event is raised.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Puts the row back to a blank quote. It writes through the public setters, so only values
        /// that actually change raise notifications. It leaves Symbol, TradeVol, AskCount,
        /// BidCount, the Buy and Sell report strings, TradeQuantity, the market ratios, the widths
        /// and most colour indexes untouched.
        /// </summary>
        public void ini()
        {
            // PriceF and PriceB are cleared before Price. If Price already holds "", its setter
            // returns early and would not reach converttoFB, so without these two lines stale
            // front and back text could survive a reset.
            this.PriceF = "";
            this.PriceB = "";
            this.Price = "";
            // long.MinValue is the reset value. A later real price differs from it, so the first
            // price after a reset always raises PriceLong.
            this.PriceLong = long.MinValue;
            // These four ratios go back to 0 so their bound bars shrink. BidMarketRatio,
            // AskMarketRatio and their Reverse and 2 variants are not included here.
            this.BidProfileRatio = 0;
            this.AskProfileRatio = 0;
            this.BidCurrentTradesRatio = 0;
            this.AskCurrentTradesRatio = 0;
            this.BidSnapShot = "";
            this.AskSnapShot = "";
            this.PricebyVol = "";
            this.PriceVolBid = "";
            this.PriceVolAsk = "";
            this.CurrentTradesBid = "";
            this.CurrentTradesAsk = "";
            this.Bid = "";
            this.Ask = "";
            // Cleared with the current-trades columns so the maximum does not carry over from the
            // earlier quote.
            this.CurrentTradesMax = 0;

            // Colour indexes are reset through their setters so bound views recolour. After ini,
            // Color_CenterLine, Color_Up and Color_Down are 0.
            this.Color_CenterLine = 0;
            this.BuyWork = "";
            this.BuyWork2 = "";
            this.BuyMatch = "";
            this.BuyMatch2 = "";
            this.Alert = "";
            // Assigning the same shared Cursors.Hand instance again hits the equality guard, so
            // repeated calls to ini raise nothing for these two cursors.
            this.Cursor_TypeR = System.Windows.Input.Cursors.Hand;
            this.Cursor_TypeG = System.Windows.Input.Cursors.Hand;
            Color_Up = 0;
            Color_Down = 0;

            // Color_Price ends as 16 after ini. The value is written through the setter, so views
            // bound to Color_Price refresh when it differs from the current one.
            Color_Price = 16;

            // After ini, Color_Bid is 3 and Color_Ask is 1. Color_TBid, Color_TAsk and the other
            // per-column colours are not reset.
            Color_Bid = 3;
            Color_Ask = 1;

            Color_Price = 16;
            // Only TradeVolume is blanked here. TradeVol, a separate property with its own field,
            // keeps its old text.
            TradeVolume = "";
        }

        /// <summary>
        /// Colour indexes with preset defaults. ini does not touch them, so each keeps its
        /// initializer until its setter is called, for example Color_TPrice stays 4.
        /// </summary>
        private int _Color_TPrice = 4;
        private int _Color_CurrentTradesAsk = 26;
        private int _Color_CurrentTradesBid = 27;
        private int _Color_CurrentTradesBidBack = 60;
        private int _Color_CurrentTradesBidHistogram = 61;
        private int _Color_CurrentTradesBidHighlight = 62;
        private int _Color_CurrentTradesBidLast = 63;
        private int _Color_CurrentTradesAskBack = 64;
        private int _Color_CurrentTradesAskHistogram = 65;
        private int _Color_CurrentTradesAskHighlight = 66;
        private int _Color_CurrentTradesAskLast = 67;
        private int _Color_MarketBidHistogram = 77;
        private int _Color_MarketAskHistogram = 78;
        private int _Color_SnapshotBackAsk = 28;
        private int _Color_SnapshotBackBid = 29;
        private int _Color_SnapshotFrontAsk = 30;
        private int _Color_SnapshotFrontBid = 31;
        private int _Color_PriceVolumeFront = 34;
        private int _Color_PriceVolumeBack = 49;
        private int _Color_PriceVolumeHistogram = 50;
        private int _Color_PriceVolumeHighlight = 51;
        private int _Color_ProfileAskFront = 36;
        private int _Color_ProfileBidFront = 37;
        private int _Color_ProfileBidBack = 52;
        private int _Color_ProfileBidHistogram = 53;
        private int _Color_ProfileBidHighlight = 54;
        private int _Color_ProfileAskBack = 55;
        private int _Color_ProfileAskHistogram = 56;
        private int _Color_ProfileAskHighlight = 57;
        /// <summary>
        /// The three order-background indexes share the same default, so bid and ask order cells
        /// look the same until one of them is set.
        /// </summary>
        private int _Color_OrderBack = 42;
        private int _Color_OrderBackAsk = 42;
        private int _Color_OrderBackBid = 42;
        private int _Color_OrderFrontAsk = 18;
        private int _Color_OrderFrontBid = 19;
        private int _Color_AlertBack = 68;
        private int _Color_AlertFront = 69;
        private int _Color_AlertHistogramBid = 70;
        private int _Color_AlertHistogramAsk = 71;
        private int _Color_PriceVolumePOC = 72;
        private int _Color_PriceVolumeVA = 73;
        private int _Color_PriceVolumeVWAP = 74;
        /// <summary>
        /// new GridLength(0) is a zero-width column in pixel units. Every position and report
        /// column here starts that way until its setter gives it a width.
        /// </summary>
        private GridLength _Width_Position_Long = new GridLength(0);
        private GridLength _Width_Position_Short = new GridLength(0);
        private GridLength _ReportBuyWidth = new GridLength(0);
        private GridLength _ReportBuyLWidth = new GridLength(0);
        private GridLength _ReportBuySWidth = new GridLength(0);
        private GridLength _ReportBuySLWidth = new GridLength(0);
        private GridLength _ReportSellWidth = new GridLength(0);
        private GridLength _ReportSellLWidth = new GridLength(0);
        private GridLength _ReportSellSWidth = new GridLength(0);
        private GridLength _ReportSellSLWidth = new GridLength(0);
        /// <summary>
        /// Base size for the row text. Font_SizeB adds a configured increment on top of this value
        /// each time it is read.
        /// </summary>
        private double _Font_Size = 14;
        private FontWeight _Font_Weight = FontWeights.Normal;
        /// <summary>
        /// The bold weight has no setter, so it stays ExtraBlack for the life of the object.
        /// </summary>
        private FontWeight _Font_WeightB = FontWeights.ExtraBlack;
        /// <summary>
        /// Count of trailing digits, beyond one, that converttoFB puts in the back part. With the
        /// default 1, the last two characters of the price go to PriceB.
        /// </summary>
        private int highlightdigit = 1;

        /// <summary>
        /// Sets its two fields directly, so nothing is raised during construction even if a
        /// listener were somehow already attached.
        /// </summary>
        public QuoteDataViewModel()
        {
            // Points dataobj at this instance by default, so reading dataobj before any assignment
            // returns the row itself rather than null.
            _dataobj = this;
            // The alert input starts hidden. Later changes through AlertInputVisibility raise a
            // notification.
            _AlertInputVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Cursors are compared with ==, so assigning the same instance twice raises nothing.
        /// </summary>
        public Cursor SellCursor
        {
            get { return _SellCursor; }
            set {
                if (_SellCursor == value) return;
                _SellCursor = value;
                this.ChangePriceCursor = _BuyCursor;
                Notify("SellCursor");
            }
        }
        /// <summary>
        /// Setting the buy cursor also sets ChangePriceCursor to the new buy cursor. The
        /// ChangePriceCursor event is raised before the BuyCursor event.
        /// </summary>
        public Cursor BuyCursor
        {
            get { return _BuyCursor; }
            set
            {
                if (_BuyCursor == value) return;
                _BuyCursor = value;
                // This runs only when the buy cursor actually changed, because an equal value
                // returns at the guard above.
                this.ChangePriceCursor = _BuyCursor;
                Notify("BuyCursor");

            }
        }
        /// <summary>
        /// Stored and raised with no side effect on the other cursors.
        /// </summary>
        public Cursor CenterCursor
        {
            get { return _CenterCursor; }
            set
            {
                if (_CenterCursor == value) return;
                _CenterCursor = value;
                Notify("CenterCursor");

            }
        }
        /// <summary>
        /// Can also be set directly, but the next time BuyCursor or SellCursor passes its guard it
        /// is overwritten with the current buy cursor.
        /// </summary>
        public Cursor ChangePriceCursor
        {
            get { return _ChangePriceCursor; }
            set
            {
                if (_ChangePriceCursor == value) return;
                _ChangePriceCursor = value;
                Notify("ChangePriceCursor");
            }
        }




        /// <summary>
        /// Both type cursors are set to Cursors.Hand by ini, and otherwise stay null until
        /// assigned.
        /// </summary>
        public Cursor Cursor_TypeR
        {
            get { return this._Cursor_TypeR; }
            set {
                if (_Cursor_TypeR == value) return;
                _Cursor_TypeR = value;
                Notify("Cursor_TypeR"); }
        }
        public Cursor Cursor_TypeG
        {
            get { return _Cursor_TypeG; }
            set {
                if (_Cursor_TypeG == value) return;
                _Cursor_TypeG = value;
                Notify("Cursor_TypeG"); }
        }
        /// <summary>
        /// Has no backing field. The getter always returns "" and the setter throws the value away
        /// without raising anything, so a binding on it never shows text.
        /// </summary>
        public string RowTitle
        {
           get { return ""; }
            set { }
        }

        /// <summary>
        /// The symbol is not touched by ini, so a reset row keeps its instrument name.
        /// </summary>
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }
        /// <summary>
        /// An int, so a fractional font size from a caller would have to be rounded before it
        /// reaches here. It starts at 0 until set.
        /// </summary>
        public int AlertInputFontSize
        {
            get { return _AlertInputFontSize; }
            set
            {
                if (_AlertInputFontSize == value) return;
                _AlertInputFontSize = value;
                Notify("AlertInputFontSize");
            }
        }
        /// <summary>
        /// Visibility is an enum, so the guard compares values and only a real switch, such as
        /// Collapsed to Visible, notifies.
        /// </summary>
        public Visibility AlertInputVisibility
        {
            get { return _AlertInputVisibility; }
            set
            {
                if (_AlertInputVisibility == value) return;
                _AlertInputVisibility = value;
                Notify("AlertInputVisibility");
            }
        }
        /// <summary>
        /// ini blanks the alert text, while the colour indexes for the alert column keep their
        /// values.
        /// </summary>
        public string Alert
        {
            get { return _Alert; }
            set
            {
                if (_Alert == value) return;
                _Alert = value;
                Notify("Alert");
            }
        }
        /// <summary>
        /// The bid and ask snapshot strings are independent. Each is cleared by ini and otherwise
        /// replaced as a whole string by callers.
        /// </summary>
        public string AskSnapShot
        {
            get { return _AskSnapShot; }
            set
            {
                if (_AskSnapShot == value) return;
                _AskSnapShot = value;
                Notify("AskSnapShot");
            }
        }
        public string BidSnapShot
        {
            get
            {
                return _BidSnapShot;
            }
            set
            {
                if (_BidSnapShot == value) return;
                _BidSnapShot = value;
                Notify("BidSnapShot");
            }
        }
        /// <summary>
        /// Current-trades text for each side. ini clears both together with CurrentTradesMax and
        /// the two current-trades ratios.
        /// </summary>
        public string CurrentTradesAsk
        {
            get { return _CurrentTradesAsk; }
            set
            {
                if (_CurrentTradesAsk == value) return;
                _CurrentTradesAsk = value;
                Notify("CurrentTradesAsk");
            }
        }
        public string CurrentTradesBid
        {
            get { return _CurrentTradesBid; }
            set
            {
                if (_CurrentTradesBid == value) return;
                _CurrentTradesBid = value;
                Notify("CurrentTradesBid");
            }
        }
        /// <summary>
        /// Price-volume text split by side. Both are cleared by ini, while PriceVolbyMin is not.
        /// </summary>
        public string PriceVolAsk
        {
            get { return _PriceVolAsk; }
            set
            {
                if (_PriceVolAsk == value) return;
                _PriceVolAsk = value;
                Notify("PriceVolAsk");
            }
        }
        public string PriceVolBid
        {
            get { return _PriceVolBid; }
            set {
                if (_PriceVolBid == value) return;
                _PriceVolBid = value;
                Notify("PriceVolBid"); }
        }
        public string PriceVolbyMin
        {
            get { return _PriceVolbyMin; }
            set
            {
                if (_PriceVolbyMin == value) return;
                _PriceVolbyMin = value;
                Notify("PriceVolbyMin");
            }
        }
        /// <summary>
        /// ini clears this text but leaves PricebyVolMax as it was.
        /// </summary>
        public string PricebyVol
        {
            get { return _PricebyVol; }
            set { if (_PricebyVol == value) return;
                _PricebyVol = value;
                Notify("PricebyVol"); }
        }
        /// <summary>
        /// Separate from TradeVolume, with its own field and event. ini clears only TradeVolume.
        /// </summary>
        public string TradeVol
        { get { return _TradeVol; }
            set { if (_TradeVol == value) return;
                _TradeVol = value;
                Notify("TradeVol"); }
        }
        /// <summary>
        /// Numeric price with its own guard. Setting it does not update Price, PriceF or PriceB,
        /// and setting Price does not update it.
        /// </summary>
        public long PriceLong
        {
            get { return _PriceLong; }
            set
            {
                if (_PriceLong == value)
                    return;
                _PriceLong = value;
                Notify("PriceLong");
            }
        }
        /// <summary>
        /// The front part of Price as produced by converttoFB with FB 0, for example "123" from
        /// "12345" when Highlightdigit is 1.
        /// </summary>
        public string PriceF
        {
            get
            {
                return _PriceF;
            }
            set
            {
                if (_PriceF == value) return;
                _PriceF = value;
                Notify("PriceF");
            }
        }
        /// <summary>
        /// The back part of Price as produced by converttoFB with FB 1, for example "45" from
        /// "12345" when Highlightdigit is 1.
        /// </summary>
        public string PriceB
        {
            get {
                return _PriceB;
            }
            set
            {
                if (_PriceB == value) return;
                _PriceB = value;
                Notify("PriceB");
            }
        }
        /// <summary>
        /// The display price. Its setter derives PriceF and PriceB from the new text using the
        /// Highlightdigit current at that moment.
        /// </summary>
        public string Price
        {
            get {
                return _Price;
            }
            set {
                if (_Price == value) return;
                _Price = value;
                // Both halves are computed from the same stored _Price with the same
                // Highlightdigit. For "1234.5", front is "123" and back is "4.5", so PriceF and
                // PriceB are raised before Price itself.
                this.PriceF = converttoFB(_Price, 0);
                this.PriceB = converttoFB(_Price, 1);
                // Price is announced last, after both halves already hold values that match it.
                Notify("Price"); }
        }
        /// <summary>
        /// Two pairs of working and matched strings. Each has its own guard and event, and all four
        /// are cleared by ini.
        /// </summary>
        public string BuyWork
        {
            get
            {
                return _BuyWork;
            }
           set
            {
                if (_BuyWork == value) return;
                _BuyWork = value;
                Notify("BuyWork");
            }
        }
        public string BuyMatch
        {
            get {
                return _BuyMatch;
                 }
            set
            {
                if (_BuyMatch == value) return;
                _BuyMatch =value;
                Notify("BuyMatch");
            }
        }
        public string BuyWork2
        {
            get {
                return _BuyWork2;
            }
            set {
                if (_BuyWork2 == value) return;
                _BuyWork2 = value;
                Notify("BuyWork2");
            }
        }
        public string BuyMatch2
        {
            get {
                return _BuyMatch2;
            }
            set {
                if (_BuyMatch2 == value) return;
                _BuyMatch2 = value;
                Notify("BuyMatch2");
            }
        }
        /// <summary>
        /// The Buy and Sell strings and their L, S and SL variants are plain stored text. ini does
        /// not clear them, and their column widths live in the separate Report...Width properties.
        /// </summary>
        public string Buy
        {
            get { return _Buy; }
            set
            {
                if (_Buy == value) return;
                _Buy = value;
                Notify("Buy");
            }
        }
        public string BuyL
        {
            get { return _BuyL; }
            set {
                if (_BuyL == value) return;
                _BuyL = value;
                Notify("BuyL"); }
        }
        public string BuyS
        {
            get { return _BuyS; }
            set {
                if (_BuyS == value) return;
                _BuyS = value;
                Notify("BuyS"); }
        }
        public string BuySL
        {
            get { return _BuySL; }
            set {
                if (_BuySL == value) return;
                _BuySL = value;
                Notify("BuySL"); }
        }
        public string Sell
        {
            get { return _Sell; }
            set {
                if (_Sell == value) return;
                _Sell = value;
                Notify("Sell"); }
        }
        public string SellL
        {
            get { return _SellL; }
            set { if (_SellL == value) return;
                _SellL = value;
                Notify("SellL"); }
        }
        public string SellS
        {
            get { return _SellS; }
            set
            {
                if (_SellS == value) return;
                _SellS = value;
                Notify("SellS"); }
        }
        public string SellSL
        {
            get { return _SellSL; }
            set {
                if (_SellSL == value) return;
                _SellSL = value;
                Notify("SellSL"); }
        }


        /// <summary>
        /// Totals are stored as given and not computed from the Buy and Sell strings.
        /// </summary>
        public string TotalLimit
        {
            get { return _TotalLimit; }
            set {
                if (_TotalLimit == value) return;
                _TotalLimit = value; Notify("TotalLimit"); }
        }
        public string TotalSynthetic
        {
            get { return _TotalSynthetic; }
            set {
                if (_TotalSynthetic == value) return;
                _TotalSynthetic = value; Notify("TotalSynthetic"); }
        }


        /// <summary>
        /// The integer quantity and TradeQuantityString are not linked. Setting one leaves the
        /// other unchanged.
        /// </summary>
        public int TradeQuantity
        {
            get { return _TradeQuantity; }
            set {
                if (_TradeQuantity == value) return;
                _TradeQuantity = value; Notify("TradeQuantity"); }

        }
        public string TradeQuantityString
        {
            get { return _TradeQuantityString; }
            set
            {
                if (_TradeQuantityString == value) return;
                _TradeQuantityString = value; Notify("TradeQuantityString");
            }
        }
        /// <summary>
        /// Stored as a plain int with no range check, so any value passes the guard and is raised.
        /// </summary>
        public int FlagOfBuySell
        {
            get { return _FlagOfBuySell; }
            set {
                if (_FlagOfBuySell == value) return;
                _FlagOfBuySell = value; Notify("FlagOfBuySell"); }
        }
        /// <summary>
        /// Cleared by ini, unlike TradeVol.
        /// </summary>
        public string TradeVolume
        {
            get { return _TradeVolume; }
            set { 
                if (_TradeVolume == value) return;
                _TradeVolume = value;
                Notify("TradeVolume"); }
        }

        /// <summary>
        /// Bid and Ask text are cleared by ini. AskCount and BidCount are not.
        /// </summary>
        public string Ask
        {
            get
            {
                return _Ask;
            }
            set
            {
                if (_Ask == value) return;
                _Ask = value;
                Notify("Ask");
            }
        }
        public string Bid
        {
            get { return _Bid; }
            set
            {
                if (_Bid == value) return;
                _Bid = value;
                Notify("Bid"); }
        }
        /// <summary>
        /// The counts are text, not numbers, so "0" and "" are different values and switching
        /// between them notifies.
        /// </summary>
        public string AskCount
        {
            get { return _AskCount; }
            set { if (_AskCount == value) return;
                _AskCount = value;
                Notify("AskCount"); }
        }
        public string BidCount
        {
            get { return _BidCount; }
            set { if (_BidCount == value) return;
                _BidCount = value;
                Notify("BidCount"); }
        }

        /// <summary>
        /// Changing the base size also raises Font_SizeB, because that value is computed from this
        /// field and bindings must read it again.
        /// </summary>
        public double Font_Size
        {
            get { return _Font_Size; }
            set
            {
                if (_Font_Size == value) return;
                _Font_Size = value;
                Notify("Font_Size");
                // Font_SizeB has no field of its own. This event is the only signal its bindings
                // get that the computed value moved.
                Notify("Font_SizeB");
            }
        }
        /// <summary>
        /// Read-only and recomputed on every get, so a changed application setting shows up only
        /// when a binding reads again, for example after Font_Size changes.
        /// </summary>
        public double Font_SizeB
        {
            get
            {
                // FontSizeConverter turns a unit string into device-independent pixels. "1pt" is
                // 96/72 ≈ 1.333, so with the default Font_Size 14 this returns about 15.333. A
                // conversion failure is not caught here.
                return _Font_Size + (double)(new FontSizeConverter().ConvertFrom((Func.GetAppCommonProperty("FastOrderBox_DataGridHighLightFontSize", "1pt")).ToString()));
            }
        }
        /// <summary>
        /// Changing the normal weight also raises Font_WeightB, so bound elements read the bold
        /// weight again together with the normal one.
        /// </summary>
        public FontWeight Font_Weight
        {
            get { return _Font_Weight; }
            set
            {
                if (_Font_Weight == value) return;
                _Font_Weight = value;
                Notify("Font_Weight");
                // Font_WeightB itself never changes, so this event only makes bindings refresh it
                // at the same moment.
                Notify("Font_WeightB");
            }
        }
        /// <summary>
        /// Read-only and always returns the ExtraBlack weight from the field initializer.
        /// </summary>
        public FontWeight Font_WeightB
        {
            get {
                { return _Font_WeightB; }
            }
        }

        /// <summary>
        /// Background and border colour indexes start at 0 and are not reset by ini.
        /// </summary>
        public int Color_Bk
        {
            get
            {
                return _Color_Bk;
            }
            set
            {
                if (_Color_Bk == value) return;
                _Color_Bk = value;
                Notify("Color_Bk");
            }
        }
        public int Color_Border
        {
            get
            {
                return _Color_Border;
            }
            set
            {
                if (_Color_Border == value) return;
                _Color_Border = value;
                Notify("Color_Border");
            }
        }
        /// <summary>
        /// The four edge colours are independent indexes, each starting at 0 and changed only by
        /// its own setter.
        /// </summary>
        public int Color_Top
        {
            get
            {
                return _Color_Top;
            }
            set
            {
                if (_Color_Top == value) return;
                _Color_Top = value;
                Notify("Color_Top");
            }
        }
        public int Color_Left
        {
            get
            {
                return _Color_Left;
            }
            set
            {
                if (_Color_Left == value) return;
                _Color_Left = value;
                Notify("Color_Left");
            }
        }
        public int Color_Right
        {
            get
            {
                return _Color_Right;
            }
            set
            {
                if (_Color_Right == value) return;
                _Color_Right = value;
                Notify("Color_Right");
            }
        }
        public int Color_Bottom
        {
            get
            {
                return _Color_Bottom;
            }
            set
            {
                if (_Color_Bottom == value) return;
                _Color_Bottom = value;
                Notify("Color_Bottom");
            }
        }
        /// <summary>
        /// Up and Down are set to 0 by ini. Up2 and Down2 are not reset there.
        /// </summary>
        public int Color_Up
        {
            get
            {
                return _Color_Up;
            }
            set
            {
                if (_Color_Up == value) return;
                _Color_Up = value;
                Notify("Color_Up");
            }
        }
        public int Color_Down
        {
            get
            {
                return _Color_Down;

            }
            set
            {
            if (_Color_Down == value) return;
            _Color_Down = value;
                Notify("Color_Down");
            }
        }
        /// <summary>
        /// Second up and down colour indexes with their own fields, which ini leaves as they are.
        /// </summary>
        public int Color_Up2
        {
            get
            {
                return _Color_Up2;

            }
            set
            {
                if (_Color_Up2 == value) return;
                _Color_Up2 = value;
                Notify("Color_Up2");
            }
        }
        public int Color_Down2
        {
            get
            {
                return _Color_Down2;

            }
            set
            {
                if (_Color_Down2 == value) return;
                _Color_Down2 = value;
                Notify("Color_Down2");
            }
        }

        /// <summary>
        /// ini sets this to 0, so a centre-line colour has to be applied again after each reset.
        /// </summary>
        public int Color_CenterLine
        {
            get
            {
                return _Color_CenterLine;
            }
            set
            {
                if (_Color_CenterLine == value) return;
                _Color_CenterLine = value;
                Notify("Color_CenterLine");
            }
        }
  
        /// <summary>
        /// ini sets Color_Ask to 1 and Color_Bid to 3 on every reset, replacing any value assigned
        /// earlier.
        /// </summary>
        public int Color_Ask
        {
            get
            {
                return _Color_Ask;
            }
            set
            {
                if (_Color_Ask == value) return;
                _Color_Ask = value;
                Notify("Color_Ask");
            }
        }
        public int Color_Bid {
            get
            {
                return _Color_Bid;
            }
            set
            {
                if (_Color_Bid == value) return;
                _Color_Bid = value;
                Notify("Color_Bid");
            }
        }
        /// <summary>
        /// The T ask and bid colours start at 0 and keep their value across ini.
        /// </summary>
        public int Color_TAsk
        {
            get
            {
                return _Color_TAsk;
            }
            set
            {
                if (_Color_TAsk == value) return;
                _Color_TAsk = value;
                Notify("Color_TAsk");
            }
        }
        public int Color_TBid
        {
            get
            {
                return _Color_TBid;
            }
            set
            {
                if (_Color_TBid == value) return;
                _Color_TBid = value;
                Notify("Color_TBid");
            }
        }
        /// <summary>
        /// ini forces this index to 16 on every reset.
        /// </summary>
        public int Color_Price
        {
            get
            {
                return _Color_Price;
            }
            set
            {
                if (_Color_Price == value) return;
                _Color_Price = value;
                Notify("Color_Price");
            }
        }
        /// <summary>
        /// Long and short position price colours start at 0. Their column widths are
        /// Width_Position_Long and Width_Position_Short.
        /// </summary>
        public int Color_Position_Long_Price
        {
            get
            {
                return _Color_Position_Long_Price;
            }
            set
            {
                if (_Color_Position_Long_Price == value) return;
                _Color_Position_Long_Price = value;
                Notify("Color_Position_Long_Price");

            }
        }
        public int Color_Position_Short_Price
        {
            get
            {
                return _Color_Position_Short_Price;
            }
            set
            {
                if (_Color_Position_Short_Price == value) return;
                _Color_Position_Short_Price = value;
                Notify("Color_Position_Short_Price");

            }
        }
        /// <summary>
        /// Starts at 4 from its initializer, and ini does not change it.
        /// </summary>
        public int Color_TPrice
        {
            get
            {
                return _Color_TPrice;
            }
            set
            {
                if (_Color_TPrice == value) return;
                _Color_TPrice = value;
                Notify("Color_TPrice");
            }
        }
        /// <summary>
        /// Two report colour indexes starting at 0, neither of them touched by ini.
        /// </summary>
        public int Color_Report
        {
            get
            {
                return _Color_Report;
            }
            set
            {
                if (_Color_Report == value) return;
                _Color_Report = value;
                Notify("Color_Report");
            }
        }
        public int Color_Report2
        {
            get
            {
                return _Color_Report2;
            }
            set
            {
                if (_Color_Report2 == value) return;
                _Color_Report2 = value;
                Notify("Color_Report2");
            }
        }

        /// <summary>
        /// Default 26 for ask and 27 for bid. Both survive ini.
        /// </summary>
        public int Color_CurrentTradesAsk
        {
            get
            {
                return _Color_CurrentTradesAsk;
            }
            set
            {
                if (_Color_CurrentTradesAsk == value) return;
                _Color_CurrentTradesAsk = value;
                Notify("Color_CurrentTradesAsk");
            }
        }
        public int Color_CurrentTradesBid
        {
            get
            {
                return _Color_CurrentTradesBid;
            }
            set
            {
                if (_Color_CurrentTradesBid == value) return;
                _Color_CurrentTradesBid = value;
                Notify("Color_CurrentTradesBid");
            }
        }
        /// <summary>
        /// Each side of current trades has four more indexes: back, histogram, highlight and last.
        /// The bid side defaults to 60 through 63 and the ask side to 64 through 67.
        /// </summary>
        public int Color_CurrentTradesBidBack
        {
            get
            {
                return _Color_CurrentTradesBidBack;
            }
            set
            {
                if (_Color_CurrentTradesBidBack == value) return;
                _Color_CurrentTradesBidBack = value;
                Notify("Color_CurrentTradesBidBack");
            }
        }
        public int Color_CurrentTradesBidHistogram
        {
            get
            {
                return _Color_CurrentTradesBidHistogram;
            }
            set
            {
                if (_Color_CurrentTradesBidHistogram == value) return;
                _Color_CurrentTradesBidHistogram = value;
                Notify("Color_CurrentTradesBidHistogram");
            }
        }
        public int Color_CurrentTradesBidHighlight
        {
            get
            {
                return _Color_CurrentTradesBidHighlight;
            }
            set
            {
                if (_Color_CurrentTradesBidHighlight == value) return;
                _Color_CurrentTradesBidHighlight = value;
                Notify("Color_CurrentTradesBidHighlight");
            }
        }
        public int Color_CurrentTradesBidLast
        {
            get
            {
                return _Color_CurrentTradesBidLast;
            }
            set
            {
                if (_Color_CurrentTradesBidLast == value) return;
                _Color_CurrentTradesBidLast = value;
                Notify("Color_CurrentTradesBidLast");
            }
        }
        public int Color_CurrentTradesAskBack
        {
            get
            {
                return _Color_CurrentTradesAskBack;
            }
            set
            {
                if (_Color_CurrentTradesAskBack == value) return;
                _Color_CurrentTradesAskBack = value;
                Notify("Color_CurrentTradesAskBack");
            }
        }
        public int Color_CurrentTradesAskHistogram
        {
            get
            {
                return _Color_CurrentTradesAskHistogram;
            }
            set
            {
                if (_Color_CurrentTradesAskHistogram == value) return;
                _Color_CurrentTradesAskHistogram = value;
                Notify("Color_CurrentTradesAskHistogram");
            }
        }
        public int Color_CurrentTradesAskHighlight
        {
            get
            {
                return _Color_CurrentTradesAskHighlight;
            }
            set
            {
                if (_Color_CurrentTradesAskHighlight == value) return;
                _Color_CurrentTradesAskHighlight = value;
                Notify("Color_CurrentTradesAskHighlight");
            }
        }
        public int Color_CurrentTradesAskLast
        {
            get
            {
                return _Color_CurrentTradesAskLast;
            }
            set
            {
                if (_Color_CurrentTradesAskLast == value) return;
                _Color_CurrentTradesAskLast = value;
                Notify("Color_CurrentTradesAskLast");
            }
        }
        /// <summary>
        /// Market histogram colours default to 77 for bid and 78 for ask. They pair with the market
        /// ratio properties further down.
        /// </summary>
        public int Color_MarketBidHistogram
        {
            get
            {
                return _Color_MarketBidHistogram;
            }
            set
            {
                if (_Color_MarketBidHistogram == value) return;
                _Color_MarketBidHistogram = value;
                Notify("Color_MarketBidHistogram");
            }
        }
        public int Color_MarketAskHistogram
        {
            get
            {
                return _Color_MarketAskHistogram;
            }
            set
            {
                if (_Color_MarketAskHistogram == value) return;
                _Color_MarketAskHistogram = value;
                Notify("Color_MarketAskHistogram");
            }
        }
        /// <summary>
        /// Snapshot colours have back and front variants per side, defaulting to 28 and 29 for back
        /// and 30 and 31 for front.
        /// </summary>
        public int Color_SnapshotBackAsk
        {
            get
            {
                return _Color_SnapshotBackAsk;
            }
            set
            {
                if (_Color_SnapshotBackAsk == value) return;
                _Color_SnapshotBackAsk = value;
                Notify("Color_SnapshotBackAsk");
            }
        }
         public int Color_SnapshotBackBid
        {
            get
            {
                return _Color_SnapshotBackBid;
            }
            set
            {
                if (_Color_SnapshotBackBid == value) return;
                _Color_SnapshotBackBid = value;
                Notify("Color_SnapshotBackBid");
            }
        }
          public int Color_SnapshotFrontAsk
        {
            get
            {
                return _Color_SnapshotFrontAsk;
            }
            set
            {
                if (_Color_SnapshotFrontAsk == value) return;
                _Color_SnapshotFrontAsk = value;
                Notify("Color_SnapshotFrontAsk");
            }
        }
          public int Color_SnapshotFrontBid
        {
            get
            {
                return _Color_SnapshotFrontBid;
            }
            set
            {
                if (_Color_SnapshotFrontBid == value) return;
                _Color_SnapshotFrontBid = value;
                Notify("Color_SnapshotFrontBid");
            }
        }
          /// <summary>
          /// Price-volume colours default to 34 front, 49 back, 50 histogram and 51 highlight. None
          /// of them is reset by ini.
          /// </summary>
          public int Color_PriceVolumeFront
        {
            get
            {
                return _Color_PriceVolumeFront;
            }
            set
            {
                if (_Color_PriceVolumeFront == value) return;
                _Color_PriceVolumeFront = value;
                Notify("Color_PriceVolumeFront");
            }
        }
          public int Color_PriceVolumeBack
        {
            get
            {
                return _Color_PriceVolumeBack;
            }
            set
            {
                if (_Color_PriceVolumeBack == value) return;
                _Color_PriceVolumeBack = value;
                Notify("Color_PriceVolumeBack");
            }
        }
          public int Color_PriceVolumeHistogram
        {
            get
            {
                return _Color_PriceVolumeHistogram;
            }
            set
            {
                if (_Color_PriceVolumeHistogram == value) return;
                _Color_PriceVolumeHistogram = value;
                Notify("Color_PriceVolumeHistogram");
            }
        }
          public int Color_PriceVolumeHighlight
        {
            get
            {
                return _Color_PriceVolumeHighlight;
            }
            set
            {
                if (_Color_PriceVolumeHighlight == value) return;
                _Color_PriceVolumeHighlight = value;
                Notify("Color_PriceVolumeHighlight");
            }
        }
          /// <summary>
          /// Profile colours default to 36 and 37 for the fronts, 52 through 54 for the bid back,
          /// histogram and highlight, and 55 through 57 for the ask ones.
          /// </summary>
          public int Color_ProfileAskFront
        {
            get
            {
                return _Color_ProfileAskFront;
            }
            set
            {
                if (_Color_ProfileAskFront == value) return;
                _Color_ProfileAskFront = value;
                Notify("Color_ProfileAskFront");
            }
        }
          public int Color_ProfileBidFront
        {
            get
            {
                return _Color_ProfileBidFront;
            }
            set
            {
                if (_Color_ProfileBidFront == value) return;
                _Color_ProfileBidFront = value;
                Notify("Color_ProfileBidFront");
            }
        }
          public int Color_ProfileBidBack
        {
            get
            {
                return _Color_ProfileBidBack;
            }
            set
            {
                if (_Color_ProfileBidBack == value) return;
                _Color_ProfileBidBack = value;
                Notify("Color_ProfileBidBack");
            }
        }
          public int Color_ProfileBidHistogram
        {
            get
            {
                return _Color_ProfileBidHistogram;
            }
            set
            {
                if (_Color_ProfileBidHistogram == value) return;
                _Color_ProfileBidHistogram = value;
                Notify("Color_ProfileBidHistogram");
            }
        }
          public int Color_ProfileBidHighlight
        {
            get
            {
                return _Color_ProfileBidHighlight;
            }
            set
            {
                if (_Color_ProfileBidHighlight == value) return;
                _Color_ProfileBidHighlight = value;
                Notify("Color_ProfileBidHighlight");
            }
        }
          public int Color_ProfileAskBack
        {
            get
            {
                return _Color_ProfileAskBack;
            }
            set
            {
                if (_Color_ProfileAskBack == value) return;
                _Color_ProfileAskBack = value;
                Notify("Color_ProfileAskBack");
            }
        }
          public int Color_ProfileAskHistogram
        {
            get
            {
                return _Color_ProfileAskHistogram;
            }
            set
            {
                if (_Color_ProfileAskHistogram == value) return;
                _Color_ProfileAskHistogram = value;
                Notify("Color_ProfileAskHistogram");
            }
        }
          public int Color_ProfileAskHighlight
        {
            get
            {
                return _Color_ProfileAskHighlight;
            }
            set
            {
                if (_Color_ProfileAskHighlight == value) return;
                _Color_ProfileAskHighlight = value;
                Notify("Color_ProfileAskHighlight");
            }
        }
          /// <summary>
          /// Color_OrderBack, Color_OrderBackAsk and Color_OrderBackBid all default to 42 but are
          /// separate fields, so setting one does not change the others.
          /// </summary>
          public int Color_OrderBack
        {
            get
            {
                return _Color_OrderBack;
            }
            set
            {
                if (_Color_OrderBack == value) return;
                _Color_OrderBack = value;
                Notify("Color_OrderBack");
            }
        }
          public int Color_OrderBackAsk
        {
            get
            {
                return _Color_OrderBackAsk;
            }
            set
            {
                if (_Color_OrderBackAsk == value) return;
                _Color_OrderBackAsk = value;
                Notify("Color_OrderBackAsk");
            }
        }
          public int Color_OrderBackBid
        {
            get
            {
                return _Color_OrderBackBid;
            }
            set
            {
                if (_Color_OrderBackBid == value) return;
                _Color_OrderBackBid = value;
                Notify("Color_OrderBackBid");
            }
        }
          /// <summary>
          /// Order front colours default to 18 for ask and 19 for bid.
          /// </summary>
          public int Color_OrderFrontAsk
        {
            get
            {
                return _Color_OrderFrontAsk;
            }
            set
            {
                if (_Color_OrderFrontAsk == value) return;
                _Color_OrderFrontAsk = value;
                Notify("Color_OrderFrontAsk");
            }
        }
          public int Color_OrderFrontBid
        {
            get
            {
                return _Color_OrderFrontBid;
            }
            set
            {
                if (_Color_OrderFrontBid == value) return;
                _Color_OrderFrontBid = value;
                Notify("Color_OrderFrontBid");
            }
        }
          /// <summary>
          /// The OCO order colours have no initializer and start at 0, unlike the other order
          /// colours.
          /// </summary>
          public int Color_OrderBackOCOBid
        {
            get
            {
                return _Color_OrderBackOCOBid;
            }
            set
            {
                if (_Color_OrderBackOCOBid == value) return;
                _Color_OrderBackOCOBid = value;
                Notify("Color_OrderBackOCOBid");
            }
        }
          public int Color_OrderBackOCOAsk
        {
            get
            {
                return _Color_OrderBackOCOAsk;
            }
            set
            {
                if (_Color_OrderBackOCOAsk == value) return;
                _Color_OrderBackOCOAsk = value;
                Notify("Color_OrderBackOCOAsk");
            }
        }
          /// <summary>
          /// Alert colours default to 68 back, 69 front, 70 bid histogram and 71 ask histogram.
          /// </summary>
          public int Color_AlertBack
        {
            get
            {
                return _Color_AlertBack;
            }
            set
            {
                if (_Color_AlertBack == value) return;
                _Color_AlertBack = value;
                Notify("Color_AlertBack");
            }
        }
          public int Color_AlertFront
        {
            get
            {
                return _Color_AlertFront;
            }
            set
            {
                if (_Color_AlertFront == value) return;
                _Color_AlertFront = value;
                Notify("Color_AlertFront");
            }
        }
          public int Color_AlertHistogramBid
        {
            get
            {
                return _Color_AlertHistogramBid;
            }
            set
            {
                if (_Color_AlertHistogramBid == value) return;
                _Color_AlertHistogramBid = value;
                Notify("Color_AlertHistogramBid");
            }
        }
          public int Color_AlertHistogramAsk
        {
            get
            {
                return _Color_AlertHistogramAsk;
            }
            set
            {
                if (_Color_AlertHistogramAsk == value) return;
                _Color_AlertHistogramAsk = value;
                Notify("Color_AlertHistogramAsk");
            }
        }
          /// <summary>
          /// No initializer, so this starts at 0, unlike the other alert colours.
          /// </summary>
          public int Color_AlertHighlight
        {
            get
            {
                return _Color_AlertHighlight;
            }
            set
            {
                if (_Color_AlertHighlight == value) return;
                _Color_AlertHighlight = value;
                Notify("Color_AlertHighlight");
            }
        }
          /// <summary>
          /// POC, VA and VWAP default to 72, 73 and 74. They sit beside the other price-volume
          /// colours.
          /// </summary>
          public int Color_PriceVolumePOC
        {
            get
            {
                return _Color_PriceVolumePOC;
            }
            set
            {
                if (_Color_PriceVolumePOC == value) return;
                _Color_PriceVolumePOC = value;
                Notify("Color_PriceVolumePOC");
            }
        }
          public int Color_PriceVolumeVA
        {
            get
            {
                return _Color_PriceVolumeVA;
            }
            set
            {
                if (_Color_PriceVolumeVA == value) return;
                _Color_PriceVolumeVA = value;
                Notify("Color_PriceVolumeVA");
            }
        }
          public int Color_PriceVolumeVWAP
        {
            get
            {
                return _Color_PriceVolumeVWAP;
            }
            set
            {
                if (_Color_PriceVolumeVWAP == value) return;
                _Color_PriceVolumeVWAP = value;
                Notify("Color_PriceVolumeVWAP");
            }
        }

        /// <summary>
        /// PricebyVolMax, PriceVolMax and CurrentTradesMax are set by callers. Only
        /// CurrentTradesMax is zeroed by ini.
        /// </summary>
        public int PricebyVolMax
        {
            get
            {
                return _PricebyVolMax;
            }
            set
            {
                if (_PricebyVolMax == value) return;
                _PricebyVolMax = value;
                Notify("PricebyVolMax");

            }
        }

        public int PriceVolMax
        {
            get
            {
                return _PriceVolMax;
            }
            set
            {
                if (_PriceVolMax == value) return;
                _PriceVolMax = value;
                Notify("PriceVolMax");

            }
        }
        public int CurrentTradesMax
        {
            get
            {
                return _CurrentTradesMax;
            }
            set
            {
                if (_CurrentTradesMax == value) return;
                _CurrentTradesMax = value;
                Notify("CurrentTradesMax");

            }
        }

        /// <summary>
        /// The ratio properties compare doubles with ==. An assigned NaN never equals the stored
        /// NaN, so repeating it raises a notification every time.
        /// </summary>
        public double PriceVolumeRatio {
            get { return _PriceVolumeRatio; }
            set { 
                if (_PriceVolumeRatio == value) return;
                _PriceVolumeRatio = value;   
                Notify("PriceVolumeRatio");
            }
        }

        /// <summary>
        /// BidProfileRatio and AskProfileRatio are reset to 0 by ini. No range is enforced, so
        /// values above 1 or below 0 are stored as given.
        /// </summary>
        public double BidProfileRatio {
            get { return _BidProfileRatio; }
            set
            {
                if (_BidProfileRatio == value) return;
                _BidProfileRatio = value;
                Notify("BidProfileRatio");
            }
        }
        public double AskProfileRatio {
            get { return _AskProfileRatio; }
            set
            {
                if (_AskProfileRatio == value) return;
                _AskProfileRatio = value;
                Notify("AskProfileRatio");
            }
        }
        /// <summary>
        /// BidCurrentTradesRatio and AskCurrentTradesRatio are also reset to 0 by ini.
        /// </summary>
        public double BidCurrentTradesRatio {
            get { return _BidCurrentTradesRatio; }
            set
            {
                if (_BidCurrentTradesRatio == value) return;
                _BidCurrentTradesRatio = value;
                Notify("BidCurrentTradesRatio");
            }
        }
        public double AskCurrentTradesRatio {
            get { return _AskCurrentTradesRatio; }
            set
            {
                if (_AskCurrentTradesRatio == value) return;
                _AskCurrentTradesRatio = value;
                Notify("AskCurrentTradesRatio");
            }
        }
        /// <summary>
        /// The market ratios, the Reverse variants and the 2 variants are not touched by ini, so
        /// they keep their last values across a reset.
        /// </summary>
        public double BidMarketRatio
        {
            get { return _BidMarketRatio; }
            set
            {
                if (_BidMarketRatio == value) return;
                _BidMarketRatio = value;
                Notify("BidMarketRatio");
            }
        }
        public double AskMarketRatio
        {
            get { return _AskMarketRatio; }
            set
            {
                if (_AskMarketRatio == value) return;
                _AskMarketRatio = value;
                Notify("AskMarketRatio");
            }
        }
        public double ReverseBidAskMarketRatio
        {
            get { return _ReverseBidAskMarketRatio; }
            set
            {
                if (_ReverseBidAskMarketRatio == value) return;
                _ReverseBidAskMarketRatio = value;
                Notify("ReverseBidAskMarketRatio");
            }
        }
        public double BidMarketRatio2
        {
            get { return _BidMarketRatio2; }
            set
            {
                if (_BidMarketRatio2 == value) return;
                _BidMarketRatio2 = value;
                Notify("BidMarketRatio2");
            }
        }
        public double AskMarketRatio2
        {
            get { return _AskMarketRatio2; }
            set
            {
                if (_AskMarketRatio2 == value) return;
                _AskMarketRatio2 = value;
                Notify("AskMarketRatio2");
            }
        }
        public double ReverseBidAskMarketRatio2
        {
            get { return _ReverseBidAskMarketRatio2; }
            set
            {
                if (_ReverseBidAskMarketRatio2 == value) return;
                _ReverseBidAskMarketRatio2 = value;
                Notify("ReverseBidAskMarketRatio2");
            }
        }
        /// <summary>
        /// Not reset by ini, unlike CurrentTradesMax.
        /// </summary>
        public int MarketMax
        {
            get { return _MarketMax; }
            set
            {
                if (_MarketMax == value) return;
                _MarketMax = value;
                Notify("MarketMax");
            }
        }


        /// <summary>
        /// Both position widths start as zero-width pixel columns.
        /// </summary>
        public GridLength Width_Position_Long
        {
            get { return _Width_Position_Long; }
            set
            {
                // GridLength equality compares both the number and the unit. Assigning new
                // GridLength(0) again raises nothing, while GridLength.Auto differs and notifies.
                if (_Width_Position_Long == value) return;
                _Width_Position_Long = value;
                Notify("Width_Position_Long");
            }
        }
        public GridLength Width_Position_Short
        {
            get { return _Width_Position_Short; }
            set
            {
                if (_Width_Position_Short == value) return;
                _Width_Position_Short = value;
                Notify("Width_Position_Short");
            }
        }

        // ReportWidth 분리
        public GridLength ReportBuyWidth
        {
            // Each of the eight report columns has its own width, matching the Buy and Sell
            // strings and their L, S and SL variants. All start at zero pixels.
            get { return _ReportBuyWidth; }
            set
            {
                if (_ReportBuyWidth == value) return;
                _ReportBuyWidth = value;
                Notify("ReportBuyWidth");
            }
        }
        public GridLength ReportBuyLWidth
        {
            get { return _ReportBuyLWidth; }
            set
            {
                if (_ReportBuyLWidth == value) return;
                _ReportBuyLWidth = value;
                Notify("ReportBuyLWidth");
            }
        }
        public GridLength ReportBuySWidth
        {
            get { return _ReportBuySWidth; }
            set
            {
                if (_ReportBuySWidth == value) return;
                _ReportBuySWidth = value;
                Notify("ReportBuySWidth");
            }
        }
        public GridLength ReportBuySLWidth
        {
            get { return _ReportBuySLWidth; }
            set
            {
                if (_ReportBuySLWidth == value) return;
                _ReportBuySLWidth = value;
                Notify("ReportBuySLWidth");
            }
        }
        public GridLength ReportSellWidth
        {
            get { return _ReportSellWidth; }
            set
            {
                if (_ReportSellWidth == value) return;
                _ReportSellWidth = value;
                Notify("ReportSellWidth");
            }
        }
        public GridLength ReportSellLWidth
        {
            get { return _ReportSellLWidth; }
            set
            {
                if (_ReportSellLWidth == value) return;
                _ReportSellLWidth = value;
                Notify("ReportSellLWidth");
            }
        }
        public GridLength ReportSellSWidth
        {
            get { return _ReportSellSWidth; }
            set
            {
                if (_ReportSellSWidth == value) return;
                _ReportSellSWidth = value;
                Notify("ReportSellSWidth");
            }
        }
        public GridLength ReportSellSLWidth
        {
            get { return _ReportSellSLWidth; }
            set
            {
                if (_ReportSellSLWidth == value) return;
                _ReportSellSLWidth = value;
                Notify("ReportSellSLWidth");
            }
        }

        /// <summary>
        /// No equality guard and no notification. A binding on dataobj does not see reassignments.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }

        /// <summary>
        /// Feeds converttoFB. The setter neither notifies nor recomputes PriceF and PriceB, so a
        /// new digit count takes effect only when Price next changes to a different string.
        /// </summary>
        public int Highlightdigit
        {
            get { return highlightdigit; }
            set { highlightdigit = value; }
        }
        /// <summary>
        /// Splits a price string at a fixed distance from its end. It returns "" for empty, "-",
        /// strings too short to split, and FB values other than 0 or 1.
        /// </summary>
        private string converttoFB(string price, int FB)//FB에 따라서 알고리즘(0=Front를 취득,1=Back를 취득)
        {
            try
            {
                // "" and "-" return "" before any index arithmetic, so a blank or dash price
                // clears both halves.
                if (price == "")
                    return "";
                if (price == "-")
                    return "";
                // A null price fails on Length below, and the catch then logs it and returns "".
                string front = "";
                string back = "";
                // q is where the back part starts. For "12345" with highlightdigit 1, q = 5 - 2 =
                // 3. For "7", q is -1, Remove throws, and the catch returns "".
                int q = price.Length - (highlightdigit + 1);
                front = price.Remove(q);
                back = price.Remove(0, q);
                // If the back part holds the decimal point, the split moves one place left so the
                // back still shows two digits. For "1234.5", back ".5" becomes "4.5" and front
                // becomes "123".
                if (back.Contains("."))
                {
                    q--;
                    front = price.Remove(q);
                    back = price.Remove(0, q);
                }
                // Both parts are always computed. FB only picks which one to return.
                if (FB == 0)
                    return front;
                else if (FB == 1)
                    return back;
                else return "";

            }
            catch (Exception e)
            {
                // Logs the message and stack trace joined by a newline. The method then falls
                // through to return "".
                FlashOrderBoxModule.CommonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
            // Reached only after an exception, so every failure path yields an empty half.
            return "";
        }
    }
}
