/*
 * Holds one grid column's name and visibility flag for data binding, and raises PropertyChanged
 * through Notify only when either value actually changes. The constructor writes the fields
 * directly and raises no event, and assigning a value equal to the stored one is ignored.
 */
namespace FuturesMarketGrid
{
    using System.ComponentModel;

    public class ColumnData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        private bool _bVisible;
        private string _Name;
        public ColumnData(string name, bool bVisible)
        {
            this._Name = name;
            this._bVisible = bVisible;
        }
        public bool BVisible
        {
            get => _bVisible;
            set
            {
                if (_bVisible == value) return;
                _bVisible = value;
                Notify(nameof(BVisible));
            }
        }
        public string Name
        {
            get => _Name;
            set
            {
                if (_Name == value) return;
                _Name = value;
                Notify(nameof(Name));
            }
        }
    }
}
