/*
 * Backs one month row of a WPF view. It holds the month text, the implied volatility and the call
 * and put values in decimal and string form, the two option symbols and four brushes for cell
 * colors. Every notifying setter returns early when the value is unchanged; otherwise it stores
 * the value and raises PropertyChanged with the property's own name, so bound controls refresh
 * only on real changes. The decimal and string forms are separate fields, and setting one never
 * updates the other.
 */
using I4Framework;
using Predefine;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace VolatilityTrend
{
    public class MonthData :  INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. The name passed must match the
        /// property name exactly, or bindings on that property will not refresh.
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
        /// Always returns an empty string and has no setter, so it never changes.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
        }
        /// <summary>
        /// This is an auto-property, so changing IsHot raises no PropertyChanged and bindings to it
        /// do not see later changes.
        /// </summary>
        public bool IsHot { get; set; }
        public string strMonth
        {
            // Stores the value first, then derives strShowMonth, which raises its own notification
            // before strMonth is announced. The derived text drops the first two characters:
            // "XY07" gives "07", and a two-character value gives "". A value shorter than two
            // characters makes Substring throw ArgumentOutOfRangeException, and null throws
            // NullReferenceException. In both cases _strMonth has already been changed.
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
        /// 隱波
        /// </summary>

        decimal _decIV = decimal.MinValue;
        /// <summary>
        /// decimal.MinValue marks an IV not yet received, distinct from a real zero. The same holds
        /// for decPutd and decCalld.
        /// </summary>
        public decimal decIV
        {
            set
            {
                if (_decIV == value) return;
                _decIV = value;
                Notify("decIV");
            }
            get
            {
                return _decIV;
            }
        }
        string _strIV = "";
        public string StrIV
        {
            set
            {
                if (_strIV == value) return;
                _strIV = value;
                Notify("StrIV");
            }
            get
            {
                return _strIV;
            }
        }
        decimal _decPutd = decimal.MinValue;
        public decimal decPutd
        {
            set
            {
                if (_decPutd == value) return;
                _decPutd = value;
                Notify("decPutd");
            }
            get
            {
                return _decPutd;
            }
        }
        string _strPutd = "";
        public string strPutd
        {
            set
            {
                if (_strPutd == value) return;
                _strPutd = value;
                Notify("strPutd");
            }
            get
            {
                return _strPutd;
            }
        }
        decimal _decCalld = decimal.MinValue;
        public decimal decCalld
        {
            set
            {
                if (_decCalld == value) return;
                _decCalld = value;
                Notify("decCalld");
            }
            get
            {
                return _decCalld;
            }
        }
        string _strCalld = "";
        public string strCalld
        {
            set
            {
                if (_strCalld == value) return;
                _strCalld = value;
                Notify("strCalld");
            }
            get
            {
                return _strCalld;
            }
        }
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
        /// <summary>
        /// SolidColorBrush does not overload ==, so these setters compare references. Assigning a
        /// new brush with the same color still stores it and notifies.
        /// </summary>
        SolidColorBrush _SGBPutBackGround = Brushes.Transparent;
        public SolidColorBrush SGBPutBackGround
        {
            set
            {
                if (_SGBPutBackGround == value) return;
                _SGBPutBackGround = value;
                Notify("SGBPutBackGround");
            }
            get
            {
                return _SGBPutBackGround;
            }
        }
        /// <summary>
        /// Each instance builds its own foreground brush from the "ForegroundColor" resource text
        /// through BrushConverter. If the lookup result is null, ToString throws. If the conversion
        /// yields no SolidColorBrush, the as cast leaves the field null.
        /// </summary>
        SolidColorBrush _SGBPutForeGround = new BrushConverter().ConvertFromString(Func.GetResource("ForegroundColor", null).ToString()) as SolidColorBrush;
        public SolidColorBrush SGBPutForeGround
        {
            set
            {
                if (_SGBPutForeGround == value) return;
                _SGBPutForeGround = value;
                Notify("SGBPutForeGround");
            }
            get
            {
                return _SGBPutForeGround;
            }
        }
        SolidColorBrush _SGBCallBackGround = Brushes.Transparent;
        public SolidColorBrush SGBCallBackGround
        {
            set
            {
                if (_SGBCallBackGround == value) return;
                _SGBCallBackGround = value;
                Notify("SGBCallBackGround");
            }
            get
            {
                return _SGBCallBackGround;
            }
        }
        SolidColorBrush _SGBCallForeGround = new BrushConverter().ConvertFromString(Func.GetResource("ForegroundColor", null).ToString()) as SolidColorBrush;
        public SolidColorBrush SGBCallForeGround
        {
            set
            {
                if (_SGBCallForeGround == value) return;
                _SGBCallForeGround = value;
                Notify("SGBCallForeGround");
            }
            get
            {
                return _SGBCallForeGround;
            }
        }
    }
}
