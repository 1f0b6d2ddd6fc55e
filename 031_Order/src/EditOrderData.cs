/*
 * Holds the editable fields of one order (contract, strike, order type, time in force, prices and
 * quantity) as bindable properties that raise PropertyChanged only when a value actually changes.
 * Each setter stores into its own backing field and calls Notify with its own name. No property
 * reads or updates another, so the caller must set each numeric code and its display string
 * (OrderType with OrderTypeString, TimeInForce with TimeInForceString) separately.
 */
using System.ComponentModel;

namespace Order
{
    public class EditOrderData : INotifyPropertyChanged
    {
        private string _StrikePrice;
        private string _Contract;
        private int _OrderType;
        private string _OrderTypeString;
        private int _TimeInForce;
        private string _TimeInForceString;
        private string _Price;
        private string _StopPrice;
        private int _Qty;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is subscribed;
        /// with no subscribers a setter just stores its value.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Leaves every field at its default until the properties are set: the string fields are
        /// null, and OrderType, TimeInForce and Qty are zero.
        /// </summary>
        public EditOrderData()
        {
        }
        public string StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                // Assigning the value already held returns early, so bound views get no event;
                // strings compare by value here, so an equal but distinct string counts as
                // unchanged.
                if (_StrikePrice == value)
                {
                    return;
                }
                _StrikePrice = value;
                Notify("StrikePrice");
            }
        }
        public string Contract
        {
            get { return _Contract; }
            set
            {
                if (_Contract == value)
                {
                    return;
                }
                _Contract = value;
                Notify("Contract");
            }
        }
        public int OrderType
        {
            get { return _OrderType; }
            set
            {
                if (_OrderType == value)
                {
                    return;
                }
                // OrderTypeString is not notified or updated here; it changes only through its own
                // setter.
                _OrderType = value;
                Notify("OrderType");
            }
        }

        public string OrderTypeString
        {
            get { return _OrderTypeString; }
            set
            {
                if (_OrderTypeString == value)
                {
                    return;
                }
                _OrderTypeString = value;
                Notify("OrderTypeString");
            }
        }
        public int TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (_TimeInForce == value)
                {
                    return;
                }
                _TimeInForce = value;
                Notify("TimeInForce");
            }
        }
        public string TimeInForceString
        {
            get { return _TimeInForceString; }
            set
            {
                if (_TimeInForceString == value)
                {
                    return;
                }
                _TimeInForceString = value;
                Notify("TimeInForceString");
            }
        }
        public string Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value)
                {
                    return;
                }
                // Price and StopPrice are kept as text and stored exactly as assigned, with no
                // parsing or range check; Qty is an int with no bounds check.
                _Price = value;
                Notify("Price");
            }
        }
        public string StopPrice
        {
            get { return _StopPrice; }
            set
            {
                if (_StopPrice == value)
                {
                    return;
                }
                _StopPrice = value;
                Notify("StopPrice");
            }
        }
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value)
                {
                    return;
                }
                _Qty = value;
                Notify("Qty");
            }
        }
    }
}
