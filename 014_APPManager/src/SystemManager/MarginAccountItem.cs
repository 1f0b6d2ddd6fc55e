/*
 * Row model for a margin-account grid that raises PropertyChanged through Notify from each setter.
 * The type and status getters turn stored codes into localized display text through
 * Func.GetResource. The constructor writes the backing fields directly, so no notifications fire
 * during construction, and RowTitle always reads empty.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Management;
using System.Text.RegularExpressions;
using TCMemberLoginAPILib;

namespace APPManager.SystemManager
{
    public class MarginAccountItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            // With no subscriber attached, the notification is simply skipped.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        string _tradeAccount;
        string _tradeAccountName;
        string _type;
        string _status;

        public string type
        {
            // A null _type makes Regex.Replace throw, so this getter needs a non-null code.
            get
            {
                //S -> 股票
                //F -> 期貨
                //O -> 選擇權

                string _revder = Regex.Replace(_type, ".{1}", "$0／").Trim();
                // Trace: "SF" becomes "S／F／", and Trim leaves the full-width slash, so Substring
                // drops it to give "S／F". An empty _type gives length -1 here, and Substring
                // throws.
                _revder = _revder.Substring(0, _revder.Length - 1);

                // Letters are replaced in order, so an S resource text containing a capital F or O
                // would be rewritten by the next two calls.
                _revder = _revder.Replace("S", Func.GetResource("SM.k118.S", "Stock").ToString());
                _revder = _revder.Replace("F", Func.GetResource("SM.k118.F", "Future").ToString());
                _revder = _revder.Replace("O", Func.GetResource("SM.k118.O", "Option").ToString());

                return _revder;
            }
            // Stores the raw code; the translation happens on each read.
            set { _type = value; Notify("type"); }
        }

        public string tradeAccount
        {
            get { return _tradeAccount; }
            set
            {
                _tradeAccount = value; Notify("tradeAccount");
            }
        }

        public string tradeAccountName
        {
            get { return _tradeAccountName; }
            set { _tradeAccountName = value; Notify("tradeAccountName"); }
        }

        public string status
        {
            get
            {
                // Only "2" maps to SM.k1191; any other value, including null, maps to SM.k1192.
                if (_status == "2")
                    return Func.GetResource("SM.k1191", null).ToString();
                else
                    return Func.GetResource("SM.k1192", null).ToString();
            }
            set { _status = value; Notify("status"); }
        }


        public MarginAccountItem(string s_tradeAccount, string s_tradeAccountName, string s_type, string s_status)
        {
            _tradeAccount = s_tradeAccount;
            _tradeAccountName = s_tradeAccountName;
            _type = s_type;
            _status = s_status;
        }
    }
}
