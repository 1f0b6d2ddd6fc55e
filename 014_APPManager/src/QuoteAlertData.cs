/*
 * Holds one quote-alert row for a WPF grid. Its string fields raise PropertyChanged when set, and
 * a Product value is computed from Symbol through the symbol-name lookup. The constructor fills
 * the fields directly, so no events fire while a row is built.
 */
using I4Framework;
using System;
using System.ComponentModel;

namespace APPManager
{
    public class QuoteAlertData : INotifyPropertyChanged
    {

        #region  INotifyPropertyChanged

        private object _dataobj;

        // 資料變更事件
        public event PropertyChangedEventHandler PropertyChanged;
        // 通知介面資料有變更，若有變更則透過事件通知
        protected void Notify(string propName)
        {
            // 事件不為null則引發PropertyChanged事件讓GUI知道資料已經異動
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        String _AlertID = "";
        String _TouchDate = "";
        String _TouchTime = "";
        String _Time = "";
     
        String _Symbol = "";        
        String _Condition = "";
        String _Quote = "";
        /// <summary>
        /// Always reads as an empty string, and assignments are discarded.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public string AlertID
        {
            get { return _AlertID; }
            // The field is written only when the value differs, but Notify runs on every set, so
            // bindings are told of a change even when an equal value is assigned.
            set { if (_AlertID != value) { _AlertID = value; } Notify("AlertID"); }
        }
        public string TouchDate
        {
            get { return _TouchDate; }
            set { if (_TouchDate != value) { _TouchDate = value; } Notify("TouchDate"); }
        }
        public string TouchTime
        {
            get { return _TouchTime; }
            set { if (_TouchTime != value) { _TouchTime = value; } Notify("TouchTime"); }
        }
        public string Time
        {
            get { return _Time; }
            set { if (_Time != value) { _Time = value; } Notify("Time"); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            // Also announces Product, which is computed from Symbol.
            set { if (_Symbol != value) { _Symbol = value; } Notify("Symbol"); Notify("Product"); }
        }
       
        public string Condition
        {
            get { return _Condition; }
            set { if (_Condition != value) { _Condition = value; } Notify("Condition"); }
        }

        public string Quote
        {
            get { return _Quote; }
            set { if (_Quote != value) { _Quote = value; } Notify("Quote"); }
        }



        public string Product 
        { 
          get {           
                // Any non-empty symbol goes through the lookup, with no prefix check; an empty
                // name falls back to the raw Symbol.
                if (Symbol != "")
                {
                    string name = TCoreAPI.Util.GetSymbolName(Symbol);
                    if (name!="")
                    {
                        return name;
                    }                   
                }
                return Symbol;
            } 
            set {     

            }
        }

        public object dataobj { get { return _dataobj; } set { _dataobj = value; } }


        public QuoteAlertData(String alertid, String touchdate, String touchtime, String time, String symbol, String condition, String quote)
        {
            // dataobj refers to the row itself, and the fields are assigned directly, bypassing
            // Notify.
            _dataobj = this;
            _AlertID = alertid;
            _TouchDate = touchdate;
            _TouchTime = touchtime;
            _Time = time;

            _Symbol = symbol;
            _Condition = condition;
            _Quote = quote;


        }


    }
}
