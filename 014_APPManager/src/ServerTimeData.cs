/*
 * Bindable pair of server and local time strings for display; each setter skips unchanged values
 * and raises PropertyChanged only on a real change.
 */
using I4Framework;
using System.ComponentModel;
using System.Windows;

namespace APPManager
{
    public class ServerTimeData : INotifyPropertyChanged
    {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Stored as ready-made text; no parsing or time conversion happens in this class.
        /// </summary>
        string _ServerTime = "";
        public string ServerTime
        {
            get { return _ServerTime; }
            set
            {
                if (_ServerTime == value) return;
                _ServerTime = value;
                Notify("ServerTime");
            }
        }

        string _LocalTime = "";
        public string LocalTime
        {
            get { return _LocalTime; }
            set
            {
                if (_LocalTime == value) return;
                _LocalTime = value;
                Notify("LocalTime");
            }
        }
    }
}
