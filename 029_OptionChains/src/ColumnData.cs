/*
 * Holds one row of the column-settings grid: a column name plus two flags for showing it on the
 * Call side and on the Put side. Each setter returns early when the value is unchanged; otherwise
 * it stores the value and raises PropertyChanged with the property's name, so bound check boxes
 * refresh only on real changes.
 */
using System;

namespace OptionChains
{
    using System;
    using System.ComponentModel;

    public class ColumnData : INotifyPropertyChanged
    {
        private bool _Call;
        private bool _Put;
        private String _Name;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(String propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        public ColumnData(string name, bool call, bool put)
        {
            _Name = name;
            _Call = call;
            _Put = put;
        }
        /// <summary>
        /// Always reads as an empty string and discards any value assigned to it, without raising a
        /// change event.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public bool Call
        {
            get { return _Call; }
            set
            {
                if (_Call == value)
                    return;
                _Call = value;
                Notify(nameof(Call));
            }
        }
        public bool Put
        {
            get { return _Put; }
            set
            {
                if (_Put == value)
                    return;
                _Put = value;
                Notify(nameof(Put));
            }
        }
        public String Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                Notify(nameof(Name));
            }
        }
    }
}
