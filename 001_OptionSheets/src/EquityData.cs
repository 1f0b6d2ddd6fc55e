/*
 * View model for the equity summary. It holds four decimal figures, exposes formatted string
 * versions for display, and raises PropertyChanged so bound views refresh. Int64.MinValue marks a
 * figure as unavailable, and the matching string property then returns "-". Setters return early
 * when the value is unchanged. Otherwise they notify the names of the string properties, because
 * those strings are computed in their getters and never stored.
 */
namespace OptionSheets
{
    using System;
    using System.ComponentModel;
    using System.Windows.Media;

    public class EquityData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for a single property name. When nothing has subscribed, the call
        /// does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Set to white in the constructor and afterwards changed only through the OpenTradeEquity
        /// setter.
        /// </summary>
        private SolidColorBrush _OpenTradeEquityColor;

        //Excess Equity
        private decimal _ExcessEquity = Int64.MinValue;
        //Total Equity
        private decimal _TotalEquity = Int64.MinValue;
        //Open Trade Equity
        private decimal _OpenTradeEquity = Int64.MinValue;
        //Margin Level
        private decimal _Risk = Int64.MinValue;

        public EquityData()
        {
            _ExcessEquity = Int64.MinValue;
            _OpenTradeEquity = Int64.MinValue;
            _Risk = Int64.MinValue;
            _OpenTradeEquityColor = Brushes.White;
        }
        #region public decimal ExcessEquity
        /// <summary>
        /// Excess Equity
        /// </summary>
        public decimal ExcessEquity
        {
            get { return _ExcessEquity; }
            set
            {
                if (_ExcessEquity == value) return;
                _ExcessEquity = value;
                Notify("ExcessEquity");
                Notify("ExcessEquityString");
            }
        }
        #endregion

        public decimal TotalEquity
        {
            get { return _TotalEquity; }
            set
            {
                if (_TotalEquity == value) return;
                _TotalEquity = value;
                Notify("TotalEquity");
                Notify("TotalEquityString");
            }
        }

        #region public decimal OpenTradeEquity
        /// <summary>
        /// Open Trade Equity
        /// </summary>
        public decimal OpenTradeEquity
        {
            get { return _OpenTradeEquity; }
            set
            {
                if (_OpenTradeEquity == value) return;
                _OpenTradeEquity = value;
                // Only "OpenTradeEquityString" is notified, so bindings to the raw OpenTradeEquity
                // decimal are not told about the change.
                Notify("OpenTradeEquityString");
                //依照OpenTradeEquity的正負數決定顏色
                if (_OpenTradeEquity == 0)
                {
                    OpenTradeEquityColor = Brushes.White;
                }
                else if (_OpenTradeEquity > 0)
                {
                    // Positive values select a red brush parsed from "#FF5555" and negative values
                    // a green one. The marker Int64.MinValue is negative, so a missing figure also
                    // selects the green brush.
                    OpenTradeEquityColor = new BrushConverter().ConvertFromString("#FF5555") as SolidColorBrush;
                }
                else if (_OpenTradeEquity < 0)
                {
                    OpenTradeEquityColor = new BrushConverter().ConvertFromString("#55CC55") as SolidColorBrush;
                }
            }
        }
        #endregion

        #region public decimal Risk
        /// <summary>
        /// Risk
        /// </summary>
        public decimal Risk
        {
            get { return _Risk; }
            set
            {
                if (_Risk == value) return;
                _Risk = value;
                // Only "RiskString" is notified, because the view reads the formatted text.
                Notify("RiskString");
            }
        }
        #endregion

        #region public string ExcessEquityString
        /// <summary>
        /// Excess Equity的整理
        /// </summary>
        public string ExcessEquityString
        {
            get
            {
                if (ExcessEquity != Int64.MinValue)
                {
                    // "C0" formats as currency with no decimal places, using the current culture's
                    // symbol and separators.
                    return ExcessEquity.ToString("C0");
                }
                else
                {
                    return "-";
                }
            }
            // The setter is empty, so values written through a binding are discarded and the text
            // always comes from ExcessEquity.
            set
            {

            }
        }
        #endregion

        #region public string TotalEquityString
        /// <summary>
        /// Total Equity的整理
        /// </summary>
        public string TotalEquityString
        {
            get
            {
                if (TotalEquity != Int64.MinValue)
                {
                    return TotalEquity.ToString("C0");
                }
                else
                {
                    return "-";
                }
            }
            set
            {

            }
        }
        #endregion

        #region public string OpenTradeEquityString
        /// <summary>
        /// Open Trade Equity的整理
        /// </summary>
        public string OpenTradeEquityString
        {
            get
            {
                if (OpenTradeEquity != Int64.MinValue)
                {
                    return OpenTradeEquity.ToString("C0");
                }
                else
                {
                    return "-";
                }
            }
            set
            {

            }
        }
        #endregion

        #region public string RiskString
        /// <summary>
        /// Risk的整理
        /// </summary>
        public string RiskString
        {
            get
            {
                if (Risk != Int64.MinValue)
                {
                    if (Risk != 0)
                    {
                        // "N" uses the culture's default number of decimal places, so with two
                        // decimals a Risk of 25 shows as "25.00%". Zero skips formatting and
                        // returns the fixed text "0.00%".
                        return Risk.ToString("N") + "%";
                    }
                    else
                    {
                        return "0.00%";
                    }
                }
                else
                {
                    return "-";
                }
            }
            set
            {

            }
        }
        #endregion

        public SolidColorBrush OpenTradeEquityColor
        {
            get { return _OpenTradeEquityColor; }
            set
            {
                // Brushes are compared by reference. Each positive change parses a new brush, so
                // it always counts as a change and raises a notification.
                if (_OpenTradeEquityColor == value) return;
                _OpenTradeEquityColor = value;
                Notify("OpenTradeEquityColor");                
            }
        }
    }
}
