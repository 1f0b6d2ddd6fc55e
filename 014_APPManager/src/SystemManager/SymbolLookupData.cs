/*
 * Holds one row of symbol search data for binding. Each setter stores a new value and raises
 * `PropertyChanged` only when the value differs from the old one, so bound views refresh field by
 * field. The constructor sets `ID` and `Name` and derives `ShowID` from the id by stripping three
 * prefixes. The quote fields stay null until a caller assigns them.
 */
using System.ComponentModel;
using I4Framework;
using System;

namespace APPManager.SystemManager
{
    /// <summary>
    /// 商品搜尋資料
    /// </summary>
    public class SymbolLookupData : INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// 建構子
        /// </summary>
        public SymbolLookupData(string id, string name)
        {
            // No handler can be attached yet while the constructor runs, so these assignments
            // notify nobody.
            this.ID = id;
            this.Name = name;

            // `id` must not be null. The prefixes are removed wherever they occur, so "TC.S.ABC"
            // becomes "ABC" and an id without these prefixes is shown unchanged.
            this.ShowID = id.Replace("TC.S.", "").Replace("TC.F.", "").Replace("TC.O.", "");
        }
        #endregion

        #region Event

        /// <summary>
        /// 事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知
        /// </summary>
        protected void Notify(string propName)
        {
            // The null check avoids a `NullReferenceException` when nothing is subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Property
        private string _id;
        public string ID
        {
            get { return _id; }
            set
            {
                // String `!=` compares by value, so assigning equal text raises no event.
                if (_id != value)
                {
                    _id = value;
                    Notify("ID");
                }
            }
        }

        private string _showId;
        public string ShowID
        {
            get { return _showId; }
            set
            {
                if (_showId != value)
                {
                    _showId = value;
                    // `ShowID` is derived only once, in the constructor; later changes to `ID` do
                    // not update it.
                    Notify("ShowID");
                }
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    Notify("Name");
                }
            }
        }

        /// <summary>
        /// The quote fields (`Change`, `High`, `Low`, `Open`, `Volume`) are stored as display
        /// strings and are never parsed here.
        /// </summary>
        private string _change;
        public string Change
        {
            get { return _change; }
            set
            {
                if (_change != value)
                {
                    _change = value;
                    Notify("Change");
                }
            }
        }

        private string _high;
        public string High
        {
            get { return _high; }
            set
            {
                if (_high != value)
                {
                    _high = value;
                    Notify("High");
                }
            }
        }

        private string _low;
        public string Low
        {
            get { return _low; }
            set
            {
                if (_low != value)
                {
                    _low = value;
                    Notify("Low");
                }
            }
        }

        private string _open;
        public string Open
        {
            get { return _open; }
            set
            {
                if (_open != value)
                {
                    _open = value;
                    Notify("Open");
                }
            }
        }

        private string _volume;
        public string Volume
        {
            get { return _volume; }
            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    Notify("Volume");
                }
            }
        }
        #endregion
    }
}
