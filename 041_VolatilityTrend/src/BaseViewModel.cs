using System.ComponentModel;

namespace VolatilityTrend
{
    /// <summary>
    /// Base of the chart view models: raises PropertyChanged for the property named.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
