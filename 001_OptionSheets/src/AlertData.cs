/*
 * A bindable row for one option month and side (call "C" or put "P") in the alert grid, carrying
 * an enabled flag, implied volatility rise and fall thresholds and a volume threshold. Each
 * settable property raises PropertyChanged only when its value really changes, so the grid gets no
 * redundant events. Contract and RowTitle are display text whose setters discard writes.
 */
using System.ComponentModel;

namespace OptionSheets
{
    public class AlertData : INotifyPropertyChanged
    {
        private bool _IsChecked;
        private object _dataobj;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private string _Month = "";
        private string _CP = "";
        /// <summary>
        /// Fractions, not percents: 0.02 is two percent; the settings window divides its
        /// whole-number spinners by 100 to match, and the fall threshold is kept negative.
        /// </summary>
        private decimal _IVUp = 0.02m;
        private decimal _IVDown = -0.02m;
        private int _Volume = 100;

        public AlertData(string month, string cp)
        {
            // Starts out pointing at the row itself.
            this._dataobj = this;
            this._Month = month;
            this._CP = cp;
        }

        public string Month
        {
            get { return _Month; }
            set
            {
                if (_Month == value) return;
                _Month = value;
                Notify("Month");
            }
        }

        public string CP
        {
            get { return _CP; }
            set
            {
                if (_CP == value) return;
                _CP = value;
                Notify("CP");
            }
        }

        /// <summary>
        /// Takes Month's first four and next two characters, each followed by a localized label,
        /// then adds the localized call or put word; a CP other than "C" or "P" adds nothing. Month
        /// must be at least six characters long or Substring throws.
        /// </summary>
        public string Contract
        {
            get
            {
                string str = "";
                str = str + Month.Substring(0, 4) + I4Framework.Func.GetResource("AlertSettingWindow.k12", " ").ToString();
                str = str + Month.Substring(4, 2) + I4Framework.Func.GetResource("AlertSettingWindow.k13", " ").ToString();

                if (CP == "C")
                {
                    str += I4Framework.Func.GetResource("AlertSettingWindow.k14", "CALL").ToString();
                }
                else if (CP == "P")
                {
                    str += I4Framework.Func.GetResource("AlertSettingWindow.k15", "PUT").ToString();
                }
                return str;
            }
            // Empty so a two-way binding writing back is accepted and ignored.
            set
            {
            }
        }

        public decimal IVUp
        {
            get { return _IVUp; }
            set
            {
                if (_IVUp == value) return;
                _IVUp = value;
                Notify("IVUp");
            }
        }

        public decimal IVDown
        {
            get { return _IVDown; }
            set
            {
                if (_IVDown == value) return;
                _IVDown = value;
                Notify("IVDown");
            }
        }

        public int Volume
        {
            get { return _Volume; }
            set
            {
                if (_Volume == value) return;
                _Volume = value;
                Notify("Volume");
            }
        }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked == value) return;
                _IsChecked = value;
                Notify("IsChecked");
            }
        }

        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }

        public string RowTitle
        {
            get { return ""; }
            set { }
        }
    }
}
