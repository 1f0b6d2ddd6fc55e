/*
 * Holds visibility flags as a bindable model. Each setter stores the new value and raises
 * PropertyChanged with the property's name, so bound views refresh. Assigning the current value
 * raises nothing. MyCustomGroup is a plain pair of strings with no change notification.
 */
using System.ComponentModel;
using System.Windows;

namespace Order
{
    public class MyCustomGroup    
        {
            public string Type { get; set; }
            public string DisplayText { get; set; }
        }
    public class UC2Data : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for propName and does nothing when no handler is attached;
        /// propName must match the property name exactly or bindings will not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Has no initializer, so it starts at the enum default, Visible, while the other four
        /// flags start Collapsed.
        /// </summary>
        private Visibility _AllCancelVisibility;
        private Visibility _AllActiveVisibility = Visibility.Collapsed;
        private Visibility _AllParkVisibility = Visibility.Collapsed;
        private Visibility _BuyActiveVisibility = Visibility.Collapsed;
        private Visibility _SellActiveVisibility = Visibility.Collapsed;

        public Visibility AllCancelVisibility
        {
            get { return _AllCancelVisibility; }
            set
            {
                // Returning early on an equal value keeps repeated assignments, such as Collapsed
                // followed by Collapsed, from raising PropertyChanged again.
                if (_AllCancelVisibility == value)
                {
                    return;
                }

                _AllCancelVisibility = value;
                // The string literal has to be kept in step with the property name if the property
                // is renamed.
                Notify("AllCancelVisibility");
            }
        }

        public Visibility AllActiveVisibility
        {
            get { return _AllActiveVisibility; }
            set
            {
                if (_AllActiveVisibility == value)
                {
                    return;
                }

                _AllActiveVisibility = value;
                Notify("AllActiveVisibility");
            }
        }

        public Visibility AllParkVisibility
        {
            get { return _AllParkVisibility; }
            set
            {
                if (_AllParkVisibility == value)
                {
                    return;
                }

                _AllParkVisibility = value;
                Notify("AllParkVisibility");
            }
        }

        public Visibility BuyActiveVisibility
        {
            get { return _BuyActiveVisibility; }
            set
            {
                if (_BuyActiveVisibility == value)
                {
                    return;
                }

                _BuyActiveVisibility = value;
                Notify("BuyActiveVisibility");
            }
        }

        public Visibility SellActiveVisibility
        {
            get { return _SellActiveVisibility; }
            set
            {
                if (_SellActiveVisibility == value)
                {
                    return;
                }

                _SellActiveVisibility = value;
                Notify("SellActiveVisibility");
            }
        }
    }

}
