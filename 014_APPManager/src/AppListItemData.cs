using System.ComponentModel;

namespace APPManager
{
    /// <summary>An app entry's download progress (0-100), bound to its progress bar.</summary>
    public class AppListItemData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double _Ratio = 0;
        public double Ratio
        {
            get { return _Ratio; }
            set
            {
                if (_Ratio == value) return;
                _Ratio = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Ratio"));
            }
        }
    }
}
