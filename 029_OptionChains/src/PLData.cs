/*
 * Holds four text values, PL, TheoryPL, FloatingPL and ClosePL, for binding. There is no
 * constructor, so all four start as null. Each setter returns when the value is unchanged;
 * otherwise it stores the value and raises PropertyChanged named after the property.
 */
using System;

namespace OptionChains
{
    using System;
    using System.ComponentModel;

    public class PLData : INotifyPropertyChanged
    {
        private String _PL;
        private String _TheoryPL;
        private String _FloatingPL;
        private String _ClosePL;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Invokes the event only when a handler is attached. The sender is this instance, and the
        /// argument carries a name taken from nameof, so a renamed property still matches its
        /// binding.
        /// </summary>
        protected void Notify(String propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public string PL
        {
            get { return _PL; }
            set
            {
                if (_PL == value)
                    return;
                _PL = value;
                Notify(nameof(PL));
            }
        }
        public string TheoryPL
        {
            get { return _TheoryPL; }
            set
            {
                if (_TheoryPL == value)
                    return;
                _TheoryPL = value;
                Notify(nameof(TheoryPL));
            }
        }
        public string FloatingPL
        {
            get { return _FloatingPL; }
            set
            {
                if (_FloatingPL == value)
                    return;
                _FloatingPL = value;
                Notify(nameof(FloatingPL));
            }
        }
        public string ClosePL
        {
            get { return _ClosePL; }
            set
            {
                if (_ClosePL == value)
                    return;
                _ClosePL = value;
                Notify(nameof(ClosePL));
            }
        }
    }
}
