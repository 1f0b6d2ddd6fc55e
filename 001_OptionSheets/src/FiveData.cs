using System.ComponentModel;
using System.Windows;

namespace OptionSheets
{
    /// <summary>
    /// One row of the five-level box (UserControl4): rows 0-4 are the asks, 5-9 the bids. Setters
    /// raise PropertyChanged only on a change.
    /// </summary>
    public class FiveData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private string _Price = "";
        private string _Volume = "";
        private string _IV = "";
        private int _LeavesQty;
        private Thickness _RowBorderThickness = new Thickness(0);

        public string Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }

        public string Volume
        {
            get { return _Volume; }
            set
            {
                if (_Volume == value) return;
                _Volume = value;
                Notify("Volume");
            }
        }

        public string IV
        {
            get { return _IV; }
            set
            {
                if (_IV == value) return;
                _IV = value;
                Notify("IV");
            }
        }

        /// <summary>Working (resting) quantity of the user's orders at this row's price.</summary>
        public int LeavesQty
        {
            get { return _LeavesQty; }
            set
            {
                if (_LeavesQty == value) return;
                _LeavesQty = value;
                Notify("LeavesQty");
            }
        }

        /// <summary>Border of the row; the first bid row draws the line between asks and bids.</summary>
        public Thickness RowBorderThickness
        {
            get { return _RowBorderThickness; }
            set
            {
                if (_RowBorderThickness == value) return;
                _RowBorderThickness = value;
                Notify("RowBorderThickness");
            }
        }
    }
}
