/*
 * Holds one row of Greeks calculation settings for a product and month, for WPF data binding. Each
 * stored setting raises PropertyChanged with its own name when assigned, so bound controls
 * refresh. The constructor writes the product and month fields directly, so building a row raises
 * no events. Two computed properties read the static m_symbolType of GreeksSettingWindow2 on every
 * get, so their values follow that field at the moment a binding reads them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    public class GreeksSettingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when there are no
        /// subscribers. Callers pass the property name as a literal string, so renaming a property
        /// means updating its string too.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));

        }
        /// <summary>
        /// Always reads as an empty string, and any assigned value is discarded.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set { }
        }

        private string _Product = "";
        public string Product
        {
            get { return _Product; }
            set
            {
                _Product = value;
                Notify("Product");
            }
        }

        private string _Month = "";
        public string Month
        {
            get { return _Month; }
            set
            {
                _Month = value;
                Notify("Month");
            }
        }

        private int _Model;
        public int Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                Notify("Model");
            }
        }

        private int _UnderlyingType;
        public int UnderlyingType
        {
            get { return _UnderlyingType; }
            set
            {
                _UnderlyingType = value;
                Notify("UnderlyingType");
            }
        }

        private int _AveragedVolatility;
        public int AveragedVolatility
        {
            get { return _AveragedVolatility; }
            set
            {
                _AveragedVolatility = value;
                Notify("AveragedVolatility");
            }
        }

        private int _VolatilityForCalculation;
        public int VolatilityForCalculation
        {
            get { return _VolatilityForCalculation; }
            set
            {
                _VolatilityForCalculation = value;
                Notify("VolatilityForCalculation");
            }
        }

        private double _InterestRate;
        public double InterestRate
        {
            get { return _InterestRate; }
            set
            {
                _InterestRate = value;
                Notify("InterestRate");
            }
        }

        private int _AutoRate;
        public int AutoRate
        {
            get { return _AutoRate; }
            set
            {
                _AutoRate = value;
                Notify("AutoRate");
            }
        }

        private int _UpdateFreq;
        public int UpdateFreq
        {
            get { return _UpdateFreq; }
            set
            {
                _UpdateFreq = value;
                Notify("UpdateFreq");
            }
        }

        /// <summary>
        /// False only when m_symbolType is 1 and true for any other value. The setter ignores its
        /// value and no notification is raised, so a bound control sees a new m_symbolType only
        /// when the binding reads the property again.
        /// </summary>
        public bool UnderlyingTypeIsEnabled {
            get {
                if (GreeksSettingWindow2.m_symbolType == 1)
                    return false;
                else
                    return true;
            }
            set { }
        }

        /// <summary>
        /// Visible only when m_symbolType is 3 and Collapsed otherwise; for example, a value of 2
        /// gives Collapsed.
        /// </summary>
        public Visibility UnderlyingTypeItemVisibility
        {
            get
            {
                if (GreeksSettingWindow2.m_symbolType == 3)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { }
        }

        private object _dataobj;
        /// <summary>
        /// The constructor sets this to the instance itself, and assigning it raises no
        /// notification.
        /// </summary>
        public object dataobj
        {
            get
            {
                return _dataobj;
            }
            set
            {
                _dataobj = value;
            }
        }
        /// <summary>
        /// Assigns backing fields rather than properties, so no PropertyChanged fires here, and the
        /// numeric settings start at 0.
        /// </summary>
        public GreeksSettingData(string month, string product)
        {
            dataobj = this;
            _Month = month;
            _Product = product;

        }
    }
}
