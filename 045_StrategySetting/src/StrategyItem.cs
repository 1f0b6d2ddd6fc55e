/*
 * Represents one strategy row for data binding. The constructor parses comma-separated symbol and
 * quantity lists into a per-symbol quantity map and fills the backing fields directly, so building
 * an item neither notifies nor saves. Afterwards every property setter ignores an unchanged value
 * and otherwise raises PropertyChanged. Name, Qty, PriceType and EnableSliced also write the item
 * back through Common.SaveStrategy. The Greek and quote fields (Delta, Gamma, Theta, Vega, Bid,
 * Ask, Theory) only notify. A Qty change also asks the owning view model to restart its Greeks and
 * quote timers.
 */
using StrategySetting.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;

namespace StrategySetting
{
    public class StrategyItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Owning view model; it may be null, and then a Qty change skips the timer restart.
        /// </summary>
        private StrategySettingViewModel viewModel;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }
        /// <summary>
        /// Quantity per symbol, filled only in the constructor; if a symbol repeats, its last
        /// parsed quantity replaces the earlier one.
        /// </summary>
        public Dictionary<string, int> dict_SymbolQty = new Dictionary<string, int>();
        public StrategyItem(StrategySettingViewModel viewModel, string guid, string name, string symbols, string qtys, int setqty, int pricetype, string enablesliced)
        {
            this.viewModel = viewModel;
            // dataObj starts out pointing back at the item itself.
            this._dataObj = this;
            this._Guid = guid;
            this._Name = name;
            string[] tempsymbols = symbols.Split(',');
            string[] tempqtys = qtys.Split(',');
            // Lists of unequal length leave the map empty: symbols "A,B" with quantities "1" give
            // no entries. Equal-length lists keep only the parsable quantities: "A,B" with "1,x"
            // gives just A=1.
            if (tempsymbols.Length == tempqtys.Length)
            {
                for (int i = 0; i < tempsymbols.Length; i++)
                {
                    int q;
                    if (int.TryParse(tempqtys[i], out q))
                        dict_SymbolQty[tempsymbols[i]] = q;
                }
            }
            this._Qty = setqty;
            this._PriceType = pricetype;
            // Only the exact string "1" turns slicing on; any other value, including null, gives
            // false.
            this._EnableSliced = (enablesliced == "1" ? true : false);
        }
        /// <summary>
        /// RowTitle always reads as an empty string and discards any value that is set.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        string _Guid;
        public string Guid
        {
            get { return _Guid; }
            set
            {
                if (_Guid == value) { return; }
                _Guid = value;
                Notify("Guid");
            }
        }
        string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value) { return; }
                _Name = value;
                Notify("Name");
                // Saves after notifying; each save writes all four persisted fields from their
                // current values, not only Name.
                Common.SaveStrategy(this);
            }
        }
        int _PriceType = 0;
        public int PriceType
        {
            get { return _PriceType; }
            set
            {
                if (_PriceType == value) { return; }
                _PriceType = value;
                Notify("PriceType");
                Common.SaveStrategy(this);
            }
        }
        int _Qty = 1;
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value) { return; }
                _Qty = value;
                Notify("Qty");
                // The save happens before the timer restart, and the restart happens only when a
                // view model was supplied.
                Common.SaveStrategy(this);
                if (viewModel != null)
                {
                    viewModel.StartGreeksTimer();
                    viewModel.StartQuoteTimer();
                }
            }
        }
        string _Delta;
        public string Delta
        {
            get { return _Delta; }
            set
            {
                // Greek and quote values are held as display strings and are never saved to the
                // file.
                if (_Delta == value) { return; }
                _Delta = value;
                Notify("Delta");
            }
        }
        string _Gamma;
        public string Gamma
        {
            get { return _Gamma; }
            set
            {
                if (_Gamma == value) { return; }
                _Gamma = value;
                Notify("Gamma");
            }
        }
        string _Theta;
        public string Theta
        {
            get { return _Theta; }
            set
            {
                if (_Theta == value) { return; }
                _Theta = value;
                Notify("Theta");
            }
        }
        string _Vega;
        public string Vega
        {
            get { return _Vega; }
            set
            {
                if (_Vega == value) { return; }
                _Vega = value;
                Notify("Vega");
            }
        }
        string _Bid;
        public string Bid
        {
            get { return _Bid; }
            set
            {
                if (_Bid == value) { return; }
                _Bid = value;
                Notify("Bid");
            }
        }
        string _Ask;
        public string Ask
        {
            get { return _Ask; }
            set
            {
                if (_Ask == value) { return; }
                _Ask = value;
                Notify("Ask");
            }
        }
        string _Theory;
        public string Theory
        {
            get { return _Theory; }
            set
            {
                if (_Theory == value) { return; }
                _Theory = value;
                Notify("Theory");
            }
        }
        bool _EnableSliced = false;
        public bool EnableSliced
        {
            get { return _EnableSliced; }
            set
            {
                if (_EnableSliced == value) { return; }
                _EnableSliced = value;
                Notify("EnableSliced");
                Common.SaveStrategy(this);
            }
        }
        /// <summary>
        /// Exposes an object reference for bindings; the constructor sets it to the item itself.
        /// </summary>
        object _dataObj;
        public object dataObj
        {
            get { return _dataObj; }
            set
            {
                if (_dataObj == value) { return; }
                _dataObj = value;
                Notify("dataObj");
            }
        }
    }

}
