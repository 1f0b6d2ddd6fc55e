/*
 * Holds order-entry options for binding: stop, OCO and trailing texts, on/off flags for OCO,
 * trailing and chase, and a trailing type code. Setters skip equal values and raise
 * PropertyChanged. The OCO flag, the trailing flag and the trailing type also raise the names of
 * the Visibility properties computed from them, so the view shows or hides the matching inputs
 * without separate state.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace FlashOrderBox.DataModels
{
    public class OrderSettingViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify([CallerMemberName] string propName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string _Stop = "";
        private string _OCO = "";
        private bool _EnableOCO = false;
        private string _Trailing = "";
        private bool _EnableTrailing = false;
        /// <summary>
        /// Starts at 1, so once trailing is enabled the limit text shows and the stop text stays
        /// collapsed.
        /// </summary>
        private int _TrailingType = 1;
        private bool _EnableChase = false;

        #region 來自HO

        #region Const
        public OrderSettingViewModel()
        {
        }
        #endregion

        #region public property
        public string Stop
        {
            get { return _Stop; }
            set
            {
                if (_Stop == value)
                {
                    return;
                }
                _Stop = value;
                Notify("Stop");
            }
        }

        public string OCO
        {
            get { return _OCO; }
            set
            {
                if (_OCO == value)
                {
                    return;
                }
                _OCO = value;
                Notify("OCO");
            }
        }
        
        public string Trailing
        {
            get { return _Trailing; }
            set
            {
                if (_Trailing == value)
                {
                    return;
                }
                _Trailing = value;
                Notify("Trailing");
            }
        }
        /// <summary>
        /// Also notifies GridOCOVisibility, whose getter reads this flag.
        /// </summary>
        public bool EnableOCO
        {
            get { return _EnableOCO; }
            set
            {
                if (_EnableOCO == value)
                {
                    return;
                }
                _EnableOCO = value;
                Notify("EnableOCO");
                //連動可見性
                Notify("GridOCOVisibility");
            }

        }

        public bool EnableTrailing
        {
            get { return _EnableTrailing; }
            set
            {
                if (_EnableTrailing == value)
                {
                    return;
                }
                _EnableTrailing = value;
                Notify("EnableTrailing");
                //連動可見性
                Notify("TrailingLimitTextVisibility");
                Notify("TrailingStopTextVisibility");
            }
        }

        /// <summary>
        /// Both trailing visibility properties read this value, so both are notified along with it.
        /// </summary>
        public int TrailingType
        {
            get { return _TrailingType; }
            set
            {
                if (_TrailingType == value)
                {
                    return;
                }
                _TrailingType = value;
                Notify("TrailingType");
                //連動可見性
                Notify("TrailingLimitTextVisibility");
                Notify("TrailingStopTextVisibility");
            }
        }

        public Visibility GridOCOVisibility
        {
            get
            {
                if (!EnableOCO)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            // The Visibility setters ignore assignments; the value is always computed from the
            // flags.
            set
            {
                ;
            }
        }

        public Visibility TrailingLimitTextVisibility
        {
            get
            {
                // Visible only when trailing is on and the type is 1 or 2; any other type,
                // including 0, collapses it.
                if (!EnableTrailing || (TrailingType != 1 && TrailingType != 2))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            set
            {
                ;
            }
        }

        public Visibility TrailingStopTextVisibility
        {
            get
            {
                // Visible only when trailing is on and the type is 0 or 2, so type 2 shows both
                // texts and type 0 shows only this one.
                if (!EnableTrailing || (TrailingType != 0 && TrailingType != 2))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            set
            {
                ;
            }
        }

        /// <summary>
        /// No other property depends on this flag, so only its own name is notified.
        /// </summary>
        public bool EnableChase
        {
            get
            {
                return _EnableChase;
            }
            set
            {
                if (_EnableChase == value)
                    return;
                _EnableChase = value;
                Notify("EnableChase");
            }
        }
        #endregion
        #endregion


    }
}
