/*
 * Holds three integer counts for data binding and raises PropertyChanged with the matching
 * property name whenever a setter changes a value. Each setter compares first and returns early,
 * so assigning the current number fires no event.
 */
using System.ComponentModel;

namespace APPManager
{
    public class FloatingModeData : INotifyPropertyChanged
    {
        #region Notify

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is subscribed; the string passed must match the
        /// property name exactly or bound targets will not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion

        #region val

        private int _OrderCount;
        private int _FillCount;
        private int _WashCount;

        #endregion
        #region def
        public int OrderCount
        {
            get
            {
                return _OrderCount;
            }
            set
            {
                // Equal values are ignored, e.g. setting 5 when the count is already 5 raises
                // nothing.
                if (_OrderCount == value)
                    return;
                // The field is updated before Notify so handlers that read the property see the
                // new count.
                _OrderCount = value;
                Notify("OrderCount");
            }
        }
        public int FillCount
        {
            get
            {
                return _FillCount;
            }
            set
            {
                if (_FillCount == value)
                    return;
                _FillCount = value;
                Notify("FillCount");
            }
        }
        public int WashCount
        {
            get
            {
                return _WashCount;
            }
            set
            {
                if (_WashCount == value)
                    return;
                _WashCount = value;
                Notify("WashCount");
            }
        }
        #endregion
    }
}
