/*
 * Holds one row of option exercise data for a WPF grid. Each string field raises PropertyChanged
 * when set. Read-only display values (ID, the two product names and the hold-type text) are
 * computed on every read from those fields. Setters of a source field also announce the derived
 * values built from it, so bindings refresh them too. The constructor fills the fields directly,
 * so no change events fire while a row is being built.
 */
using I4Framework;
using System;
using System.ComponentModel;

namespace APPManager
{
    public class OptionExerciseData : INotifyPropertyChanged
    {

        #region  INotifyPropertyChanged

        /// <summary>
        /// Backing store for dataobj; the constructor sets it to the row object itself.
        /// </summary>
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
        /// <summary>
        /// All fields start as empty strings, and the derived getters treat an empty string as "not
        /// set".
        /// </summary>
        String _TYPE = "";
        String _BrokerID = "";
        String _InventorID = "";
        String _ShowAccount = "";
        String _OPT_ID = "";
        String _STK_ID = "";
        String _OPTHOLD_TYPE = "";
        String _EXERCISE_PRICE = "";
        String _EXERCISE_AMOUNT = "";
        String _EXEFROZEN_BALANCE = "";
        String _SETTLE_AMOUNT = "";
        String _SETTLE_BALANCE = "";


        /// <summary>
        /// Always reads as an empty string, and assignments are discarded.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }

        public string BrokerID
        {
            get { return _BrokerID; }
            set { _BrokerID = value; Notify("BrokerID"); }
        }

        public string InventorID
        {
            get { return _InventorID; }
            set { _InventorID = value; Notify("InventorID"); }
        }

        public string ShowAccount
        {
            get { return _ShowAccount; }
            set { _ShowAccount = value; Notify("ShowAccount"); }
        }


        public string OPT_ID
        { 
            get { return _OPT_ID; }
            // Also announces PRODUCT_OPT_ID and ID, because both getters are computed from OPT_ID.
            set { _OPT_ID = value; Notify("OPT_ID"); Notify("PRODUCT_OPT_ID"); Notify("ID"); }
        }

        public string STK_ID
        {
            get { return _STK_ID; }
            // Also announces PRODUCT_STK_ID and ID, because both getters are computed from STK_ID.
            set { _STK_ID = value; Notify("STK_ID"); Notify("PRODUCT_STK_ID"); Notify("ID"); }
        }

        public string ID
        {
            // Prefers the option id: with OPT_ID "X" and STK_ID "Y" it yields "X". It falls back
            // to STK_ID only when OPT_ID is empty, and with both empty it returns "". The setter
            // ignores assignments.
            get { if (OPT_ID != "") { return OPT_ID; } else if (STK_ID!="") { return STK_ID; } return "";}
            set { }
        }
        public string OPTHOLD_TYPE
        {
            get { return _OPTHOLD_TYPE; }
            set { _OPTHOLD_TYPE = value; Notify("OPTHOLD_TYPE"); Notify("OPTHOLD_TYPE_string"); }
        }

        public string OPTHOLD_TYPE_string
        {
            get {

                // Builds a resource key from the hold-type code and passes the raw code as the
                // second argument; for example, code "1" gives "OptionExerciseWindow.k04.1". The
                // lookup runs again each time a binding reads the property.
                return I4Framework.Func.GetResource("OptionExerciseWindow.k04."+OPTHOLD_TYPE, OPTHOLD_TYPE).ToString(); }
            set { }
        }

        public string EXERCISE_PRICE
        {
            get { return _EXERCISE_PRICE; }
            set { _EXERCISE_PRICE = value; Notify("EXERCISE_PRICE"); }
        }
        public string EXERCISE_AMOUNT
        {
            get { return _EXERCISE_AMOUNT; }
            set { _EXERCISE_AMOUNT = value; Notify("EXERCISE_AMOUNT"); }
        }
        public string EXEFROZEN_BALANCE
        {
            get { return _EXEFROZEN_BALANCE; }
            set { _EXEFROZEN_BALANCE = value; Notify("EXEFROZEN_BALANCE"); }
        }
        public string SETTLE_AMOUNT
        {
            get { return _SETTLE_AMOUNT; }
            set { _SETTLE_AMOUNT = value; Notify("SETTLE_AMOUNT"); }
        }
        public string SETTLE_BALANCE
        {
            get { return _SETTLE_BALANCE; }
            set { _SETTLE_BALANCE = value; Notify("SETTLE_BALANCE"); }
        }


        public string PRODUCT_OPT_ID
        {
            get {

                string name = "";

                if (OPT_ID != "" )
                {
                    // Only ids that start with TC.S, TC.F or TC.O are sent to the symbol-name
                    // lookup; any other id skips it.
                    if (OPT_ID.StartsWith("TC.S") || OPT_ID.StartsWith("TC.F") || OPT_ID.StartsWith("TC.O"))
                    {
                        name = TCoreAPI.Util.GetSymbolName(OPT_ID);
                    }

                }

                // When the lookup was skipped or returned null or empty, the raw OPT_ID is shown,
                // so the value matches the id rather than going blank.
                if (string.IsNullOrEmpty(name))
                {
                    name = OPT_ID;
                }          

                return name;        

            }
            set { }
        }

        public string PRODUCT_STK_ID
        {
            get
            {
                string name = "";

                if (STK_ID != "")
                {
                    if (STK_ID.StartsWith("TC.S") || STK_ID.StartsWith("TC.F") || STK_ID.StartsWith("TC.O"))
                    {
                        name = TCoreAPI.Util.GetSymbolName(STK_ID);
                    }

                }

                // Same fallback for the stock id: an unresolved or unprefixed STK_ID is shown as
                // it stands.
                if (string.IsNullOrEmpty(name))
                {
                    name = STK_ID;
                }

                return name;

            }
            set { }
        }

        public object dataobj { get { return _dataobj; } set { _dataobj = value; } }


        public OptionExerciseData(String type, String brokerid, String inventorid, String showaccount, String opt_id, String stk_id, 
            String opthold_type, String exercise_price, String exercise_amount, String exefrozen_balance, String settle_amount, String settle_balance)
        {
            // Fields are assigned directly rather than through the setters, so no PropertyChanged
            // events are raised during construction.
            _dataobj = this;
            _TYPE = type;
            _BrokerID = brokerid;
            _InventorID = inventorid;
            _ShowAccount = showaccount;
            _OPT_ID = opt_id;
            _STK_ID = stk_id;
            _OPTHOLD_TYPE = opthold_type;
            _EXERCISE_PRICE = exercise_price;
            _EXERCISE_AMOUNT = exercise_amount;
            _EXEFROZEN_BALANCE = exefrozen_balance;
            _SETTLE_AMOUNT = settle_amount;
            _SETTLE_BALANCE = settle_balance;

        }


    }
}
