/*
 * Serves as one strike-price row of the option chain grid and raises PropertyChanged so WPF
 * bindings redraw it. Each settable property stores a backing field and notifies under its own
 * name only when the value actually changes. The constructor takes the strike, a button height, a
 * digit count and the view model; PriceString later uses that view model to turn Price and Month
 * into the shown strike text. A few properties are computed from others (PriceString,
 * VisibilityDataRow) or have a fixed value (RowTitle); they ignore writes and are never notified
 * themselves.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows.Media;
using OptionChains.ViewModels;
using System.Windows;

namespace OptionChains
{
    public class PriceData : INotifyPropertyChanged
    {
        /// <summary>
        /// Read only by PriceString for the strike text map and the suffix list.
        /// </summary>
        TQuoteViewModel viewModel;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the handler is null and nothing is raised.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private string _IV = null;
        private string _IVChange = null;
        private int _ColorIVChange = 0;
        /// <summary>
        /// Marker visibilities start hidden; code that updates a row has to set them to Visible.
        /// </summary>
        private Visibility _LowVisibility1 = Visibility.Collapsed;
        private Visibility _LowVisibility2 = Visibility.Collapsed;
        private Visibility _HighVisibility1 = Visibility.Collapsed;
        private Visibility _HighVisibility2 = Visibility.Collapsed;
        private SolidColorBrush _RowBGColor = Brushes.Transparent;
        private SolidColorBrush _TitleColor = Brushes.Transparent;
        private long _TradingPriceDiff = 0;

        private decimal _Price = 0;

        private SolidColorBrush _PriceFG = null;
        private SolidColorBrush _PriceBG = null;
        private bool _CheckBuyCall = false;
        private bool _CheckBuyPut = false;
        private bool _CheckSellCall = false;
        private bool _CheckSellPut = false;
        private bool _EnableBuyCall = false;
        private bool _EnableBuyPut = false;
        private bool _EnableSellCall = false;
        private bool _EnableSellPut = false;
        private double _TechButtonHeight = 0;
        private string _EndDate = "";
        private string _EndDateString = "";
        private Visibility _VisibilityTitle = Visibility.Collapsed;
        private Visibility _RowVisibility = Visibility.Visible;
        private string _Month = "";
        private bool _IsTitle = false;
        /// <summary>
        /// Decimal places for PriceString; -1 means the mapped strike text is shown unchanged.
        /// </summary>
        private int digit_len = 0;
        /// <summary>
        /// The brushes come from application resources with "as", so a missing key or a
        /// non-SolidColorBrush resource leaves them null. dataobj is set to the row itself.
        /// </summary>
        public PriceData(decimal price, double techbuttonheight, int digitLen, TQuoteViewModel _viewModel)
        {
            dataobj = this;
            viewModel = _viewModel;
            digit_len = digitLen;
            this._Price = price;
            this._PriceFG = Func.GetResource("OptionTrader.Foreground") as SolidColorBrush;
            this._PriceBG = Func.GetResource("OptionTrader.DataGrid.Price.Background") as SolidColorBrush;
            this._EnableBuyCall = false;
            this._EnableBuyPut = false;
            this._EnableSellCall = false;
            this._EnableSellPut = false;
            this._TechButtonHeight = techbuttonheight;
        }
        private object _dataobj;
        /// <summary>
        /// Always reads as an empty string, and writes are discarded.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set
            {
            }
        }
        public string IV
        {
            get { return this._IV; }
            set
            {
                // The equality test means that reassigning the same value raises no
                // PropertyChanged, so bound cells are not refreshed needlessly.
                if (this._IV == value)
                { return; }
                this._IV = value;
                Notify("IV");
            }
        }
        public string IVChange
        {
            get { return this._IVChange; }
            set
            {
                if (this._IVChange == value)
                { return; }
                this._IVChange = value;
                Notify("IVChange");
            }
        }
        public int ColorIVChange
        {
            get { return this._ColorIVChange; }
            set
            {
                if (this._ColorIVChange == value)
                { return; }
                this._ColorIVChange = value;
                Notify("ColorIVChange");
            }
        }
        public long TradingPriceDiff
        {
            get { return this._TradingPriceDiff; }
            set
            {
                if (this._TradingPriceDiff == value)
                { return; }
                this._TradingPriceDiff = value;
                Notify("TradingPriceDiff");
            }
        }
        public decimal Price
        {
            get
            {
                return this._Price;
            }
            set
            {
                if (this._Price == value)
                {
                    return;
                }
                this._Price = value;
                Notify("Price");
            }
        }
        /// <summary>
        /// Looks up "Month,Price" in the view model's strike map, e.g. Month "M1" and Price 100.5
        /// give key "M1,100.5"; decimal text keeps its scale, so 100.50 would give "M1,100.50", a
        /// different key. Changing Price or Month notifies only those names, so a binding to
        /// PriceString is not refreshed by them.
        /// </summary>
        public string PriceString
        {
            get
            {
                if (viewModel.strike_strikePrice_map.ContainsKey(Month + "," + Price))
                {
                    string setprice = "";
                    string strike = viewModel.strike_strikePrice_map[Month + "," + Price];
                    if (digit_len == -1)
                    {
                        return strike;
                    }
                    // There is no break, so when several suffixes match, the last match in the
                    // list is kept.
                    foreach (var PRIADJ in viewModel.list_SetPRIADJ)
                    {
                        if (strike.EndsWith(PRIADJ))
                        {
                            setprice = PRIADJ;
                        }
                    }
                    Decimal result = 0;
                    // e.g. strike "105A" with "A" in the suffix list and digit_len 1: the parse
                    // fails, "A" is removed, and 105 becomes "105.0" followed by "A" to give
                    // "105.0A". Replace removes every occurrence, not only the trailing one; if no
                    // suffix matches, result stays 0.
                    if (!(Decimal.TryParse(strike, out result)))
                    {
                        foreach (var PRIADJ in viewModel.list_SetPRIADJ)
                        {
                            if (strike.EndsWith(PRIADJ))
                            {
                                Decimal.TryParse(strike.Replace(PRIADJ, ""), out result);
                                break;
                            }
                        }
                    }
                    strike = string.Format("{0:F" + digit_len + "}", result) + setprice;
                    return strike;
                }
                // Without a map entry the numeric strike is formatted to digit_len places.
                return string.Format("{0:F" + digit_len + "}", Price);
            }
            set
            {
            }
        }
        public SolidColorBrush PriceFG
        {
            get
            {
                return this._PriceFG;
            }
            set
            {
                if (this._PriceFG == value)
                { return; }
                this._PriceFG = value;
                Notify("PriceFG");
            }
        }
        public SolidColorBrush PriceBG
        {
            get
            {
                return this._PriceBG;
            }
            set
            {
                if (this._PriceBG == value)
                { return; }
                this._PriceBG = value;
                Notify("PriceBG");
            }
        }
        /// <summary>
        /// Check and Enable flags exist for each of buy call, buy put, sell call and sell put; the
        /// constructor starts all Enable flags false.
        /// </summary>
        public bool CheckBuyCall
        {
            get { return this._CheckBuyCall; }
            set
            {
                if (this._CheckBuyCall == value)
                { return; }
                this._CheckBuyCall = value;
                Notify("CheckBuyCall");
            }
        }
        public bool CheckBuyPut
        {
            get { return this._CheckBuyPut; }
            set
            {
                if (this._CheckBuyPut == value)
                { return; }
                this._CheckBuyPut = value;
                Notify("CheckBuyPut");
            }
        }
        public bool CheckSellCall
        {
            get { return this._CheckSellCall; }
            set
            {
                if (this._CheckSellCall == value)
                { return; }
                this._CheckSellCall = value;
                Notify("CheckSellCall");
            }
        }
        public bool CheckSellPut
        {
            get { return this._CheckSellPut; }
            set
            {
                if (this._CheckSellPut == value)
                { return; }
                this._CheckSellPut = value;
                Notify("CheckSellPut");
            }
        }
        public bool EnableBuyCall
        {
            get { return this._EnableBuyCall; }
            set
            {
                if (this._EnableBuyCall == value)
                { return; }
                this._EnableBuyCall = value;
                Notify("EnableBuyCall");
            }
        }
        public bool EnableBuyPut
        {
            get { return this._EnableBuyPut; }
            set
            {
                if (this._EnableBuyPut == value)
                { return; }
                this._EnableBuyPut = value;
                Notify("EnableBuyPut");
            }
        }
        public bool EnableSellCall
        {
            get { return this._EnableSellCall; }
            set
            {
                if (this._EnableSellCall == value)
                { return; }
                this._EnableSellCall = value;
                Notify("EnableSellCall");
            }
        }
        public bool EnableSellPut
        {
            get { return this._EnableSellPut; }
            set
            {
                if (this._EnableSellPut == value)
                { return; }
                this._EnableSellPut = value;
                Notify("EnableSellPut");
            }
        }
        /// <summary>
        /// Every read is one less than the stored value, while the setter compares and stores the
        /// raw value: a height of 24 from the constructor reads as 23, and writing that 23 back
        /// makes it read 22.
        /// </summary>
        public double TechButtonHeight
        {
            get { return this._TechButtonHeight - 1; }
            set
            {
                if (this._TechButtonHeight == value)
                { return; }
                this._TechButtonHeight = value;
                Notify("TechButtonHeight");
            }
        }
        public string EndDate
        {
            get { return this._EndDate; }
            set
            {
                if (this._EndDate == value)
                { return; }
                this._EndDate = value;
                Notify("EndDate");
            }
        }
        public string EndDateString
        {
            get { return this._EndDateString; }
            set
            {
                if (this._EndDateString == value)
                { return; }
                this._EndDateString = value;
                Notify("EndDateString");
            }
        }
        public Visibility LowVisibility1
        {
            get { return this._LowVisibility1; }
            set
            {
                if (this._LowVisibility1 == value)
                { return; }
                this._LowVisibility1 = value;
                Notify("LowVisibility1");
            }
        }
        public Visibility LowVisibility2
        {
            get { return this._LowVisibility2; }
            set
            {
                if (this._LowVisibility2 == value)
                { return; }
                this._LowVisibility2 = value;
                Notify("LowVisibility2");
            }
        }
        public Visibility HighVisibility1
        {
            get { return this._HighVisibility1; }
            set
            {
                if (this._HighVisibility1 == value)
                { return; }
                this._HighVisibility1 = value;
                Notify("HighVisibility1");
            }
        }
        public Visibility HighVisibility2
        {
            get { return this._HighVisibility2; }
            set
            {
                if (this._HighVisibility2 == value)
                { return; }
                this._HighVisibility2 = value;
                Notify("HighVisibility2");
            }
        }
        public Visibility RowVisibility
        {
            get { return this._RowVisibility; }
            set
            {
                if (this._RowVisibility == value)
                { return; }
                this._RowVisibility = value;
                Notify("RowVisibility");
            }
        }
        public SolidColorBrush RowBGColor
        {
            get { return this._RowBGColor; }
            set
            {
                if (this._RowBGColor == value)
                { return; }
                this._RowBGColor = value;
                Notify("RowBGColor");
            }
        }
        /// <summary>
        /// Month is half of the PriceString lookup key.
        /// </summary>
        public string Month
        {
            get { return this._Month; }
            set
            {
                if (this._Month == value)
                { return; }
                this._Month = value;
                Notify("Month");
            }
        }
        public bool IsTitle
        {
            get { return this._IsTitle; }
            set
            {
                if (this._IsTitle == value)
                { return; }
                this._IsTitle = value;
                Notify("IsTitle");
            }
        }
        public SolidColorBrush TitleColor
        {
            get { return this._TitleColor; }
            set
            {
                if (this._TitleColor == value)
                { return; }
                this._TitleColor = value;
                Notify("TitleColor");
            }
        }
        public Visibility VisibilityTitle
        {
            get { return _VisibilityTitle; }
            set
            {
                if (_VisibilityTitle == value)
                { return; }
                _VisibilityTitle = value;
                Notify("VisibilityTitle");
            }
        }
        /// <summary>
        /// Derived from IsTitle: title rows hide the data cells. Writes are ignored, and setting
        /// IsTitle notifies only "IsTitle".
        /// </summary>
        public Visibility VisibilityDataRow
        {
            get
            {
                if (IsTitle)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            set { }
        }
        /// <summary>
        /// Plain storage with no notification; the constructor points it at the row itself.
        /// </summary>
        public object dataobj
        {
            get { return this._dataobj; }
            set { this._dataobj = value; }
        }
    }
}
