/*
 * Holds one row of cover-quantity data for a bound grid: a broker account key, a symbol, two
 * integer quantities and their preformatted text forms. The constructor also looks up ProductName
 * and Product for the symbol through TCoreAPI.Util. These are fetched only there, so setting
 * Symbol afterwards leaves them unchanged. Each settable column raises PropertyChanged only when
 * the new value differs from the stored one.
 */
using System.Web;
using System.ComponentModel;

namespace Order
{
    public class CoverQtyData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached; no event is
        /// raised otherwise.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string _BrokerAccount = "";
        private string _Symbol = "";
        /// <summary>
        /// The integer and string forms of each quantity are stored separately and never derived
        /// from one another, so updating one leaves the other as it was.
        /// </summary>
        private int _EnableCoverQty = 0;
        private string _EnableCoverQtyString = "";
        private int _EnableStk = 0;
        private string _EnableStkString = "";
        private string _ProductName = "";
        private string _Product = "";

        public CoverQtyData(
            string brokerAcc,
            string symbol,
            int enableCoverQty,
            int enableStk,
            string enableCoverQtyString,
            string enableStkString)
        {
            this._BrokerAccount = brokerAcc;
            this._Symbol = symbol;
            this._EnableCoverQty = enableCoverQty;
            this._EnableStk = enableStk;
            this._EnableCoverQtyString = enableCoverQtyString;
            this._EnableStkString = enableStkString;
            this._ProductName = TCoreAPI.Util.GetSymbolName(this._Symbol);
            this._Product = TCoreAPI.Util.GetProductShowName(this._Symbol);
        }

        # region Columns

        /// <summary>
        /// Always empty; writes are ignored.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }
        public string BrokerAccount
        {
            get { return _BrokerAccount; }
            set { if (_BrokerAccount == value) return; _BrokerAccount = value; Notify("BrokerAccount"); }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set { if (_Symbol == value) return; _Symbol = value; Notify("Symbol"); }
        }
        public int EnableCoverQty
        {
            get { return _EnableCoverQty; }
            set { if (_EnableCoverQty == value) return; _EnableCoverQty = value; Notify("EnableCoverQty"); }
        }
        public string EnableCoverQtyString
        {
            get { return _EnableCoverQtyString; }
            set { if (_EnableCoverQtyString == value) return; _EnableCoverQtyString = value; Notify("EnableCoverQtyString"); }
        }
        public int EnableStk
        {
            get { return _EnableStk; }
            set { if (_EnableStk == value) return; _EnableStk = value; Notify("EnableStk"); }
        }
        public string EnableStkString
        {
            get { return _EnableStkString; }
            set { if (_EnableStkString == value) return; _EnableStkString = value; Notify("EnableStkString"); }
        }
        /// <summary>
        /// Uses BrokerAccount directly as the key into the shared display-name dictionary, unlike
        /// the report rows, which join broker and account with a hyphen. Without an entry, the raw
        /// BrokerAccount is shown. It is computed on every read and never notified.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(this.BrokerAccount))
                    return ToggleButtons.dict_brokerAcc_showName[this.BrokerAccount];
                else
                    return this.BrokerAccount;
            }
            set { }
        }
        public string ProductName
        {
            get { return _ProductName; }
            set { if (_ProductName == value) return; _ProductName = value; Notify("ProductName"); }
        }
        public string Product
        {
            get { return _Product; }
            set { if (_Product == value) return; _Product = value; Notify("Product"); }
        }
        # endregion;
    }
}
