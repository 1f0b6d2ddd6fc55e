/*
 * Bindable state for a settlement view: message and date texts, a selected date with a separate
 * string form, the broker account, window title, info text, and the visibility of info and reload
 * elements. Every setter returns early on an unchanged value, so PropertyChanged fires only on
 * real changes.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows;

namespace APPManager
{
    public class SettlementData : INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        string _Message = "";
        public string Message
        {
            get { return _Message; }
            set
            {
                if (_Message == value) return;
                _Message = value;
                Notify("Message");
            }
        }

        string _DateString = "";
        public string DateString
        {
            get { return _DateString; }
            set
            {
                if (_DateString == value) return;
                _DateString = value;
                Notify("DateString");
            }
        }

        /// <summary>
        /// Holds default(DateTime) until assigned; the setter compares with ==, so assigning the
        /// same moment again raises nothing.
        /// </summary>
        private DateTime _SelectDate;

        public DateTime SelectDate
        {
            get { return _SelectDate; }
            set
            {
                if (_SelectDate == value) return;
                _SelectDate = value;
                Notify("SelectDate");
            }
        }

        /// <summary>
        /// Not derived from SelectDate: setting either one leaves the other unchanged, so both must
        /// be assigned to stay in step.
        /// </summary>
        string _SelectDateString = "";

        public string SelectDateString
        {
            get { return _SelectDateString; }
            set
            {
                if (_SelectDateString == value) return;
                _SelectDateString = value;
                Notify("SelectDateString");
            }
        }


        string _BrokerAccount = "";
        public string BrokerAccount
        {
            get { return _BrokerAccount; }
            set
            {
                if (_BrokerAccount == value) return;
                _BrokerAccount = value;
                Notify("BrokerAccount");
            }
        }

        string _WinTitle = "";
        public string WinTitle
        {
            get { return _WinTitle; }
            set
            {
                if (_WinTitle == value) return;
                _WinTitle = value;
                Notify("WinTitle");
            }
        }

        string _InfoString = "";
        public string InfoString
        {
            get { return _InfoString; }
            set
            {
                if (_InfoString == value) return;
                _InfoString = value;
                Notify("InfoString");
            }
        }

        /// <summary>
        /// Collapsed takes no layout space, so the info area starts both invisible and removed from
        /// layout.
        /// </summary>
        Visibility _InfoVisibility = Visibility.Collapsed;
        public Visibility InfoVisibility
        {
            get { return _InfoVisibility; }
            set
            {
                if (_InfoVisibility == value) return;
                _InfoVisibility = value;
                Notify("InfoVisibility");
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the reload element's layout space while it is invisible.
        /// </summary>
        Visibility _ReloadVisibility = Visibility.Hidden;
        public Visibility ReloadVisibility
        {
            get { return _ReloadVisibility; }
            set
            {
                if (_ReloadVisibility == value) return;
                _ReloadVisibility = value;
                Notify("ReloadVisibility");
            }
        }

    }
}
