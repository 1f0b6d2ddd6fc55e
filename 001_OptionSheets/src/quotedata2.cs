/*
 * Holds one quote row as bindable properties: prices and volume, four Greeks, implied volatility
 * over three windows, historical volatility over seven windows, buy and sell leaves quantities,
 * and int color codes for eight of the displayed values. No value is computed here. Every property
 * stores exactly what it is given. Each setter compares the new value with the backing field and
 * returns early when they are equal. Otherwise it stores the value and calls Notify with the
 * property's own name, which lets bound views refresh only the fields that actually changed.
 */
using System.ComponentModel;

namespace OptionSheets
{
    //報價區
    public class QuoteData2 : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until something subscribes; Notify raises it after each setter stores a new
        /// value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when there are no
        /// subscribers. The string must match the property name exactly, because listeners match on
        /// it, so renaming a property means renaming its Notify argument too.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// String fields start as the empty string, not null, so a fresh row reads as blanks and
        /// assigning "" first raises no notification.
        /// </summary>
        private string _Change = "";
        private string _TradingPrice = "";
        private string _TradingPriceChange = "";
        private string _HighPrice = "";
        private string _LowPrice = "";
        private string _TradeVolume = "";
        /// <summary>
        /// Int fields start at 0, so assigning 0 to a fresh instance is likewise silent.
        /// </summary>
        private int _LeavesQtyBuy;
        private int _LeavesQtySell;
        private string _Delta = "";
        private string _Gamma = "";
        private string _Theta = "";
        private string _Vega = "";
        private string _IV30 = "";
        private string _IV60 = "";
        private string _IV90 = "";
        private string _HV10 = "";
        private string _HV20 = "";
        private string _HV30 = "";
        private string _HV60 = "";
        private string _HV_W4 = "";  //歷史波動率W4/W8/W13
        private string _HV_W8 = "";  //歷史波動率W4/W8/W13
        private string _HV_W13 = ""; //歷史波動率W4/W8/W13
        //改變顏色用
        private int _TradingPrice_Color;
        /// <summary>
        /// Color codes are plain ints stored beside their values. Nothing in this class derives a
        /// color from a price or Greek, so code that updates a value must set its matching _Color
        /// property itself.
        /// </summary>
        private int _TradingPriceChange_Color;
        private int _HighPrice_Color;
        private int _LowPrice_Color;
        private int _Delta_Color;
        private int _Gamma_Color;
        private int _Theta_Color;
        private int _Vega_Color;

        /// <summary>
        /// Takes no arguments; every field keeps its initializer until a setter runs.
        /// </summary>
        public QuoteData2() { }

        public string Change
        {
            set
            {
                // The equality check means repeated identical values raise no event; for strings
                // == compares content, so an equal string from a new tick is still skipped.
                if (_Change == value) return;
                _Change = value;
                Notify("Change");
            }
            get { return (_Change); }
        }
        /// <summary>
        /// Prices are held as preformatted text with no parsing or range checks, so whatever string
        /// arrives is what is shown.
        /// </summary>
        public string TradingPrice
        {
            set
            {
                if (_TradingPrice == value) return;
                _TradingPrice = value;
                Notify("TradingPrice");
            }
            get { return (_TradingPrice); }
        }
        public string TradingPriceChange
        {
            set
            {
                if (_TradingPriceChange == value) return;
                _TradingPriceChange = value;
                Notify("TradingPriceChange");
            }
            get { return (_TradingPriceChange); }
        }
        public string HighPrice
        {
            set
            {
                if (_HighPrice == value) return;
                _HighPrice = value;
                Notify("HighPrice");
            }
            get { return (_HighPrice); }
        }
        public string LowPrice
        {
            set
            {
                if (_LowPrice == value) return;
                _LowPrice = value;
                Notify("LowPrice");
            }
            get { return (_LowPrice); }
        }
        /// <summary>
        /// Volume is text like the prices, unlike the two leaves quantities further down, which are
        /// ints.
        /// </summary>
        public string TradeVolume
        {
            set
            {
                if (_TradeVolume == value) return;
                _TradeVolume = value;
                Notify("TradeVolume");
            }
            get
            {
                return (_TradeVolume);
            }
        }

        /// <summary>
        /// Each of the four Greeks has a separate _Color property; setting the value does not touch
        /// its color.
        /// </summary>
        public string Delta
        {
            set
            {
                if (_Delta == value) return;
                _Delta = value;
                Notify("Delta");
            }
            get { return (_Delta); }
        }
        public string Gamma
        {
            set
            {
                if (_Gamma == value) return;
                _Gamma = value;
                Notify("Gamma");
            }
            get { return (_Gamma); }
        }
        public string Theta
        {
            set
            {
                if (_Theta == value) return;
                _Theta = value;
                Notify("Theta");
            }
            get { return (_Theta); }
        }
        public string Vega
        {
            set
            {
                if (_Vega == value) return;
                _Vega = value;
                Notify("Vega");
            }
            get { return (_Vega); }
        }

        /// <summary>
        /// The three implied-volatility windows are independent fields, with no link or consistency
        /// check between them.
        /// </summary>
        public string IV30
        {
            set
            {
                if (_IV30 == value) return;
                _IV30 = value;
                Notify("IV30");
            }
            get { return (_IV30); }
        }
        public string IV60
        {
            set
            {
                if (_IV60 == value) return;
                _IV60 = value;
                Notify("IV60");
            }
            get { return (_IV60); }
        }
        public string IV90
        {
            set
            {
                if (_IV90 == value) return;
                _IV90 = value;
                Notify("IV90");
            }
            get { return (_IV90); }
        }

        /// <summary>
        /// Historical volatility for four day-count windows; the weekly windows follow below as
        /// separate fields.
        /// </summary>
        public string HV10
        {
            set
            {
                if (_HV10 == value) return;
                _HV10 = value;
                Notify("HV10");
            }
            get { return (_HV10); }
        }
        public string HV20
        {
            set
            {
                if (_HV20 == value) return;
                _HV20 = value;
                Notify("HV20");
            }
            get { return (_HV20); }
        }
        public string HV30
        {
            set
            {
                if (_HV30 == value) return;
                _HV30 = value;
                Notify("HV30");
            }
            get { return (_HV30); }
        }
        public string HV60
        {
            set
            {
                if (_HV60 == value) return;
                _HV60 = value;
                Notify("HV60");
            }
            get { return (_HV60); }
        }
        /// <summary>
        /// Weekly historical-volatility windows W4, W8 and W13 behave exactly like the day-count
        /// ones.
        /// </summary>
        public string HV_W4
        {
            set
            {
                if (_HV_W4 == value) return;
                _HV_W4 = value;
                Notify("HV_W4");
            }
            get { return (_HV_W4); }
        }
        public string HV_W8
        {
            set
            {
                if (_HV_W8 == value) return;
                _HV_W8 = value;
                Notify("HV_W8");
            }
            get { return (_HV_W8); }
        }
        public string HV_W13
        {
            set
            {
                if (_HV_W13 == value) return;
                _HV_W13 = value;
                Notify("HV_W13");
            }
            get { return (_HV_W13); }
        }

        /// <summary>
        /// Leaves quantities are ints compared by value, so only an actual change in the count
        /// raises LeavesQtyBuy or LeavesQtySell.
        /// </summary>
        public int LeavesQtyBuy
        {
            set
            {
                if (_LeavesQtyBuy == value) return;
                _LeavesQtyBuy = value;
                Notify("LeavesQtyBuy");
            }
            get { return (_LeavesQtyBuy); }
        }
        public int LeavesQtySell
        {
            set
            {
                if (_LeavesQtySell == value) return;
                _LeavesQtySell = value;
                Notify("LeavesQtySell");
            }
            get { return (_LeavesQtySell); }
        }
        //改變顏色用
        public int TradingPrice_Color
        {
            set
            {
                // A color setter notifies only its own name such as TradingPrice_Color, never the
                // value's name, so a view bound only to the value text is not refreshed by a color
                // change.
                if (_TradingPrice_Color == value) return;
                _TradingPrice_Color = value;
                Notify("TradingPrice_Color");
            }
            get { return (_TradingPrice_Color); }
        }
        public int TradingPriceChange_Color
        {
            set
            {
                if (_TradingPriceChange_Color == value) return;
                _TradingPriceChange_Color = value;
                Notify("TradingPriceChange_Color");
            }
            get { return (_TradingPriceChange_Color); }
        }
        public int HighPrice_Color
        {
            set
            {
                if (_HighPrice_Color == value) return;
                _HighPrice_Color = value;
                Notify("HighPrice_Color");
            }
            get { return (_HighPrice_Color); }
        }
        public int LowPrice_Color
        {
            set
            {
                if (_LowPrice_Color == value) return;
                _LowPrice_Color = value;
                Notify("LowPrice_Color");
            }
            get { return (_LowPrice_Color); }
        }
        public int Delta_Color
        {
            set
            {
                if (_Delta_Color == value) return;
                _Delta_Color = value;
                Notify("Delta_Color");
            }
            get { return (_Delta_Color); }
        }
        public int Gamma_Color
        {
            set
            {
                if (_Gamma_Color == value) return;
                _Gamma_Color = value;
                Notify("Gamma_Color");
            }
            get { return (_Gamma_Color); }
        }
        public int Theta_Color
        {
            set
            {
                if (_Theta_Color == value) return;
                _Theta_Color = value;
                Notify("Theta_Color");
            }
            get { return (_Theta_Color); }
        }
        public int Vega_Color
        {
            set
            {
                if (_Vega_Color == value) return;
                _Vega_Color = value;
                Notify("Vega_Color");
            }
            get { return (_Vega_Color); }
        }
    }
}
