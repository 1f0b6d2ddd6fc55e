/*
 * Holds one row of seven untyped string columns, Col0 through Col6, for a bound grid, plus an
 * always-empty RowTitle. Values are stored as the constructor receives them and changed only
 * through the setters. Each setter raises PropertyChanged with its own column name when the value
 * actually changes, and no column is derived from another.
 */
using System.ComponentModel;

namespace Order
{
    public class PositionLimitAmtData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given column name only when a handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Column order follows the constructor parameters: col0 goes to _Col0 and so on up to
        /// col6.
        /// </summary>
        private string _Col0 = "";
        private string _Col1 = "";
        private string _Col2 = "";
        private string _Col3 = "";
        private string _Col4 = "";
        private string _Col5 = "";
        private string _Col6 = "";

        public PositionLimitAmtData(
            string col0,
            string col1,
            string col2,
            string col3,
            string col4,
            string col5,
            string col6)
        {
            this._Col0 = col0;
            this._Col1 = col1;
            this._Col2 = col2;
            this._Col3 = col3;
            this._Col4 = col4;
            this._Col5 = col5;
            this._Col6 = col6;
        }

        # region Columns

        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        public string Col0
        {
            get { return _Col0; }
            set { if (_Col0 == value) return; _Col0 = value; Notify("Col0"); }
        }

        public string Col1
        {
            get { return _Col1; }
            set { if (_Col1 == value) return; _Col1 = value; Notify("Col1"); }
        }

        public string Col2
        {
            get { return _Col2; }            
            // Same guard as the other columns, written over several lines: an equal string returns
            // early, so assigning the current value raises no event.
            set
            {
                if (_Col2 == value) return;
                _Col2 = value;
                Notify("Col2");
            }
        }
        public string Col3
        {
            get { return _Col3; }
            set { if (_Col3 == value) return; _Col3 = value; Notify("Col3"); }
        }
        public string Col4
        {
            get { return _Col4; }
            set { if (_Col4 == value) return; _Col4 = value; Notify("Col4"); }
        }
        public string Col5
        {
            get { return _Col5; }
            set { if (_Col5 == value) return; _Col5 = value; Notify("Col5"); }
        }
        public string Col6
        {
            get { return _Col6; }
            set { if (_Col6 == value) return; _Col6 = value; Notify("Col6"); }
        }
        # endregion;
    }
}
