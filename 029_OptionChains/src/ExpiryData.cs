/*
 * Carries the display values for one expiry month for data binding: eight strings and one integer.
 * The constructor sets only the month, so every other string starts as null and the integer starts
 * at zero until assigned. Every setter follows the same pattern. It compares the new value with
 * the stored one and returns if they are equal; otherwise it stores the value and raises
 * PropertyChanged under the property's own name. A binding therefore repaints only when a value
 * really changes.
 */
using System;

namespace OptionChains
{
    using System;
    using System.ComponentModel;

    public class ExpiryData : INotifyPropertyChanged
    {
        private String _Month;
        private String _IV;
        private String _IVChangeString;
        private String _IVChange;
        private String _CIV;
        private String _PIV;
        private String _CSkw;
        private String _PSkw;
        /// <summary>
        /// Unlike the other fields this one is an int, so it is compared by value and starts at 0
        /// rather than null.
        /// </summary>
        private int _ColorIVChangeString;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. The null-conditional call does nothing when
        /// no listener is attached, so setters can run before any view subscribes.
        /// </summary>
        protected void Notify(String propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        public ExpiryData(string month)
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
        public String IV
        {
            get { return _IV; }
            set
            {
                // String == compares contents ordinally, so assigning an equal string held in a
                // different instance raises no event. Assigning null over null is also skipped.
                if (_IV == value)
                    return;
                _IV = value;
                Notify(nameof(IV));
            }
        }
        public String IVChangeString
        {
            get { return _IVChangeString; }
            set
            {
                if (_IVChangeString == value)
                    return;
                _IVChangeString = value;
                Notify(nameof(IVChangeString));
            }
        }
        public String IVChange
        {
            get { return _IVChange; }
            set
            {
                if (_IVChange == value)
                    return;
                _IVChange = value;
                Notify(nameof(IVChange));
            }
        }
        public String CIV
        {
            get { return _CIV; }
            set
            {
                if (_CIV == value)
                    return;
                _CIV = value;
                Notify(nameof(CIV));
            }
        }
        public String PIV
        {
            get { return _PIV; }
            set
            {
                if (_PIV == value)
                    return;
                _PIV = value;
                Notify(nameof(PIV));
            }
        }
        public String CSkw
        {
            get { return _CSkw; }
            set
            {
                if (_CSkw == value)
                    return;
                _CSkw = value;
                Notify(nameof(CSkw));
            }
        }
        public String PSkw
        {
            get { return _PSkw; }
            set
            {
                if (_PSkw == value)
                    return;
                _PSkw = value;
                Notify(nameof(PSkw));
            }
        }
        public int ColorIVChangeString
        {
            get { return _ColorIVChangeString; }
            set
            {
                if (_ColorIVChangeString == value)
                    return;
                _ColorIVChangeString = value;
                Notify(nameof(ColorIVChangeString));
            }
        }
    }
}
