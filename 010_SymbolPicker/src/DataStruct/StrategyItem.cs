/*
 * Holds one bindable strategy row built from a symbol's info. The constructor copies the symbol,
 * looks up its product show name and symbol name through Util, and picks a starting quantity and
 * step from the symbol prefix. Each property setter raises PropertyChanged through Notify, and
 * only when the value actually changes. A zero quantity is replaced by the current step.
 */
using System;
using System.ComponentModel;
using Puzzle.Predefine.Domains;
using TCoreAPI;

namespace SymbolPicker.DataStruct
{
    public class StrategyItem : INotifyPropertyChanged
    {
        /// <summary>
        ///  PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 触发PropertyChanged
        /// </summary>
        /// <param name="propName"></param>
        protected void Notify(string propName)
        {
            // With no subscriber the event field is null, so raising is skipped rather than
            // throwing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        string _Symbol;
        string _Product;
        string _ProductName;
        /// <summary>
        /// Default quantity and step are 1; the constructor raises both to 100 for symbols starting
        /// with "TC.S".
        /// </summary>
        int _Qty = 1;
        int _QtyIncrement = 1;

        /// <summary>
        /// Starts out pointing at the item itself; the dataobj setter can replace it without
        /// raising a notification.
        /// </summary>
        object _dataobj;

        public StrategyItem(SymbolInfoBase symbolInfo)
        {
            _dataobj = this;
            _Symbol = symbolInfo.Symbol;
            // Both display texts are computed once from the symbol; later changes to Symbol do not
            // recompute Product or ProductName.
            _Product = Util.GetProductShowName2(_Symbol);
            _ProductName = Util.GetSymbolName(_Symbol);
            // The prefix check is case-sensitive, so "tc.s..." keeps the default of 1.
            if (_Symbol.StartsWith("TC.S")) //股票期权
            {
                _Qty = 100;
                _QtyIncrement = 100;
            }
        }

        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (_Symbol == value)
                {
                    return;
                }
                _Symbol = value;
                Notify("Symbol");
            }
        }

        public string Product
        {
            get
            {
                return _Product;
            }
            set
            {
                if (_Product == value)
                {
                    return;
                }
                _Product = value;
                Notify("Product");
            }
        }

        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                if (_ProductName == value)
                {
                    return;
                }
                _ProductName = value;
                Notify("ProductName");
            }
        }

        public int Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                // Assigning the current value returns early, so no notification is raised.
                if (_Qty == value)
                {
                    return;
                }
                _Qty = value;
                // Zero becomes the current step; for example, with QtyIncrement 100, setting Qty
                // to 0 leaves Qty at 100. Negative values pass through unchanged.
                if (_Qty == 0)
                {
                    _Qty = QtyIncrement;
                }
                Notify("Qty");
            }
        }

        public int QtyIncrement
        {
            get
            {
                return _QtyIncrement;
            }
            set
            {
                if (_QtyIncrement == value)
                {
                    return;
                }
                _QtyIncrement = value;
                Notify("QtyIncrement");
            }
        }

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
        /// Always reads as an empty string, and assignments are ignored.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set
            {
            }
        }
    }
}
