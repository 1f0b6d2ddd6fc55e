/*
 * Holds per-month settings for a WPF view: the month text, lower and upper bounds for put and call
 * values in decimal and string form, and the call and put symbols. Each setter returns early on an
 * unchanged value; otherwise it stores the value and raises PropertyChanged named after the
 * property. Each decimal and its string twin are separate fields, so callers must set both to keep
 * them matching.
 */
using I4Framework;
using Predefine;
using System.ComponentModel;

namespace VolatilityTrend
{
    public class MonthSettingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no handler is attached, but the property values still change.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// 關注月份
        /// </summary>
        string _strMonth = "";
        /// <summary>
        /// Always returns an empty string, and no setter exists.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
        }
        public string strMonth
        {
            // Sets strShowMonth to the value minus its first two characters, notifying
            // strShowMonth before strMonth: "XY07" becomes "07". A value shorter than two
            // characters makes Substring throw ArgumentOutOfRangeException, and null throws
            // NullReferenceException, both after _strMonth has been stored.
            set
            {
                if (_strMonth == value) { return; }
                _strMonth = value;
                strShowMonth = strMonth.Substring(2, strMonth.Length - 2);
                Notify("strMonth");
            }
            get
            {
                return _strMonth;
            }
        }
        string _strShowMonth = "";
        public string strShowMonth
        {
            set
            {
                if (_strShowMonth == value) return;
                _strShowMonth = value;
                Notify("strShowMonth");
            }
            get
            {
                return _strShowMonth;
            }
        }
        /// <summary>
        /// Lower bounds start at -1 with the strings "-1.00", and upper bounds start at 1 with
        /// "1.00". A new row therefore shows a default range of -1 to 1 for both puts and calls.
        /// </summary>
        decimal _decPutdDown = -1;
        public decimal decPutdDown
        {
            set
            {
                if (_decPutdDown == value) return;
                _decPutdDown = value;
                Notify("decPutdDown");
            }
            get
            {
                return _decPutdDown;
            }
        }
        /// <summary>
        /// The default strings match their decimals at two decimal places, but nothing here keeps
        /// them matched after a change.
        /// </summary>
        string _strPutdDown = "-1.00" ;
        public string strPutdDown
        {
            set
            {
                if (_strPutdDown == value) return;
                _strPutdDown = value;
                Notify("strPutdDown");
            }
            get
            {
                return _strPutdDown;
            }
        }
        decimal _decCalldDown = -1;
        public decimal decCalldDown
        {
            set
            {
                if (_decCalldDown == value) return;
                _decCalldDown = value;
                Notify("decCalldDown");
            }
            get
            {
                return _decCalldDown;
            }
        }
        string _strCalldDown = "-1.00";
        public string strCalldDown
        {
            set
            {
                if (_strCalldDown == value) return;
                _strCalldDown = value;
                Notify("strCalldDown");
            }
            get
            {
                return _strCalldDown;
            }
        }
        decimal _decPutdUp = 1;
        public decimal decPutdUp
        {
            set
            {
                if (_decPutdUp == value) return;
                _decPutdUp = value;
                Notify("decPutdUp");
            }
            get
            {
                return _decPutdUp;
            }
        }
        string _strPutdUp = "1.00";
        public string strPutdUp
        {
            set
            {
                if (_strPutdUp == value) return;
                _strPutdUp = value;
                Notify("strPutdUp");
            }
            get
            {
                return _strPutdUp;
            }
        }
        decimal _decCalldUp = 1;
        public decimal decCalldUp
        {
            set
            {
                if (_decCalldUp == value) return;
                _decCalldUp = value;
                Notify("decCalldUp");
            }
            get
            {
                return _decCalldUp;
            }
        }
        string _strCalldUp = "1.00";
        public string strCalldUp
        {
            set
            {
                if (_strCalldUp == value) return;
                _strCalldUp = value;
                Notify("strCalldUp");
            }
            get
            {
                return _strCalldUp;
            }
        }
        /// <summary>
        /// Both symbols default to an empty string and, like every field here, are independent of
        /// strMonth.
        /// </summary>
        string _strCallSymbol = "";
        public string strCallSymbol
        {
            set
            {
                if (_strCallSymbol == value) return;
                _strCallSymbol = value;
                Notify("strCallSymbol");
            }
            get
            {
                return _strCallSymbol;
            }
        }
        string _strPutSymbol = "";
        public string strPutSymbol
        {
            set
            {
                if (_strPutSymbol == value) return;
                _strPutSymbol = value;
                Notify("strPutSymbol");
            }
            get
            {
                return _strPutSymbol;
            }
        }
    }
}
