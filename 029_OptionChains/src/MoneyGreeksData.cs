/*
 * Holds one expiry month's Delta, Gamma, Theta and Vega as preformatted strings for binding. Only
 * the month is set at construction, and the four values start as null. Each setter skips unchanged
 * values; otherwise it stores the new value and raises PropertyChanged under its own name.
 */
using System;

namespace OptionChains
{
    using System;
    using System.ComponentModel;

    public class MoneyGreeksData : INotifyPropertyChanged
    {
        private String _Month;
        private String _Delta;
        /// <summary>
        /// Declared with the lowercase string keyword while the other fields use String. Both name
        /// System.String, so Gamma behaves exactly like the other properties.
        /// </summary>
        private string _Gamma;
        private String _Theta;
        private String _Vega;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(String propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        public MoneyGreeksData(string month)
        {
            _Month = month;
        }
        public String Month
        {
            get { return _Month; }
            set
            {
                if (_Month == value)
                    return;
                _Month = value;
                Notify(nameof(Month));
            }
        }
        public String Delta
        {
            get { return _Delta; }
            set
            {
                // A repeated push of the same text, such as a refresh that yields "0.52" twice,
                // returns here without notifying.
                if (_Delta == value)
                    return;
                _Delta = value;
                Notify(nameof(Delta));
            }
        }
        public String Gamma
        {
            get { return _Gamma; }
            set
            {
                if (_Gamma == value)
                    return;
                _Gamma = value;
                Notify(nameof(Gamma));
            }
        }
        public String Theta
        {
            get { return _Theta; }
            set
            {
                if (_Theta == value)
                    return;
                _Theta = value;
                Notify(nameof(Theta));
            }
        }
        public String Vega
        {
            get { return _Vega; }
            set
            {
                if (_Vega == value)
                    return;
                _Vega = value;
                Notify(nameof(Vega));
            }
        }
    }
}
