/*
 * Holds one row of the column-settings list: a display name, a visibility flag, and the key used
 * both to store the flag and to pick the matching field on the fund view. Each setter compares the
 * new value with the stored one and raises PropertyChanged only on a real change, so bound check
 * boxes refresh without extra notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace RealtimeFund
{
    public class ColumnData : INotifyPropertyChanged
    {
        private bool _Visible;
        private string _Name;
        private string _Key;
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name. When nothing has subscribed, the
        /// event is null and the call does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        /// <summary>
        /// 列可见
        /// </summary>
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                if (_Visible == value) return;
                _Visible = value;
                Notify("Visible");
            }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value) return;
                _Name = value;
                Notify("Name");
            }
        }

        public string Key
        {
            get { return _Key; }
            set
            {
                if (_Key == value) return;
                _Key = value;
                Notify("Key");
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so building a row raises no change notifications.
        /// </summary>
        public ColumnData(string name, bool visible, string key)
        {
            this._Name = name;
            this._Visible = visible;
            this._Key = key;
        }
    }
}
