/*
 * Wraps one exercise record as a bindable row. The constructor stores its string arguments as
 * given, derives BtnEnable from ActionType and ExecStatus, and fills the A/B symbols, product and
 * product name from the symbol through helper and lookup calls. After construction, each plain
 * setter stores its value and raises PropertyChanged only when the value differs, and setters of
 * coded flags also raise the name of the matching ...String property. Those ...String properties
 * are computed from the current code on every read and ignore any assignment. BtnEnable, Product
 * and ProductName are worked out only in the constructor and are not recomputed when the symbol,
 * action or status properties change later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using I4Framework;
using TCoreAPI;

namespace Order
{
    public class ExerciseData : INotifyPropertyChanged
    {
        /// <summary>
        /// Every record field is kept as a string, including numeric-looking ones such as Volume
        /// and RequestID, and is stored without parsing or validation.
        /// </summary>
        private string _LoginID;
        private string _UserName;
        private string _BrokerID;
        private string _BrokerName;
        private string _Account;
        private string _AccountName;
        private string _Symbol;
        private string _SymbolA;
        private string _SymbolB;
        private string _SpreadType;
        private string _SpreadTypeString;
        private string _Product;
        private string _ProductName;
        private string _Volume;
        private string _OffsetFlag;
        private string _HedgeFlag;
        private string _ActionType;
        private string _PosiDirection;
        private string _ReservePositionFlag;
        private string _CloseFlag;
        private string _RequestID;
        private string _ExchangeID;
        private string _ExchangeInstID;
        private string _TradingDay;         
        private string _SettlementID;
        private string _InsertDate;
        private string _InsertTime;
        private string _CancelTime;
        private string _ExecResult;
        private string _StatusMsg;
        /// <summary>
        /// Set by the constructor from ActionType and ExecStatus, or directly through the BtnEnable
        /// property; later changes to ActionType or ExecStatus leave it as it was.
        /// </summary>
        private bool _BtnEnable;
        private string _ExecOrderSysID;
        private string _ExecStatus;
        private string _UpdateTime;
        private string _SetPRIADJ;
        private string _SelfCloseFlag;
        /// <summary>
        /// Points to this instance once the constructor runs; the dataobj property exposes it and
        /// lets callers replace it.
        /// </summary>
        private object _dataobj;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name only if a handler is attached. Setters of
        /// coded flags call it twice, once for their own name and once for the derived ...String
        /// name, so views bound to either refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Arguments are stored with no null or format checks. symbolA and symbolB are stored
        /// first, then passed by reference to the symbol helper, which may replace them before they
        /// are used to derive Product and ProductName.
        /// </summary>
        public ExerciseData(
            string loginID,
            string userName,
            string brokerID,
            string brokerName,
            string account,
            string accountName,
            string symbol,
            string volume,
            string offsetFlag,
            string hedgeFlag,
            string actionType,
            string posiDirection,
            string reservePositionFlag,
            string closeFlag,
            string requestID,
            string exchangeID,
            string exchangeInstID,
            string tradingDay,
            string settlementID,
            string insertDate,
            string insertTime,
            string cancelTime,
            string execResult,
            string statusMsg,
            string execOrderSysID,
            string execStatus,
            string updateTime,
            string setPRIADJ,
            string selfCloseFlag,
            string symbolA, 
            string symbolB, 
            string spreadType, 
            string spreadTypeString
            )
        {
            // From here dataobj reads back this same object until a caller assigns something else.
            _dataobj = this;
            // Fields are assigned directly rather than through the properties, so no
            // PropertyChanged is raised during construction.
            _LoginID            = loginID;
            _UserName           = userName;
            _BrokerID           = brokerID;
            _BrokerName         = brokerName;
            _Account            = account;
            _AccountName        = accountName;
            _Symbol             = symbol;
            _Volume             = volume;
            _OffsetFlag         = offsetFlag;
            _HedgeFlag          = hedgeFlag;
            _ActionType         = actionType;
            _PosiDirection      = posiDirection;
            _ReservePositionFlag= reservePositionFlag;
            _CloseFlag          = closeFlag;
            _RequestID          = requestID;
            _ExchangeID         = exchangeID;
            _ExchangeInstID     = exchangeInstID;
            _TradingDay         = tradingDay;
            _SettlementID       = settlementID;
            _InsertDate         = insertDate;
            _InsertTime         = insertTime;
            _CancelTime         = cancelTime;
            _ExecResult         = execResult;
            _StatusMsg          = statusMsg;
            _ExecOrderSysID     = execOrderSysID;
            _ExecStatus         = execStatus;
            _UpdateTime         = updateTime;
            _SetPRIADJ          = setPRIADJ;
            _SelfCloseFlag      = selfCloseFlag;

            _SymbolA            = symbolA;
            _SymbolB            = symbolB;
            _SpreadType         = spreadType;
            _SpreadTypeString   = spreadTypeString;

			// BtnEnable is true only when ActionType is "1", "2" or "3" and ExecStatus is "1", "2"
			// or "4". ActionType "3" with ExecStatus "4" gives true. ActionType "1" with
			// ExecStatus "3" gives false. Any other ActionType, including null, gives false
			// whatever the status.
			if (_ActionType == "1" || _ActionType == "2")
            {
                if (_ExecStatus == "1" || _ExecStatus == "2" || _ExecStatus == "4")
                {
                    _BtnEnable = true;
                }
                else
                {
                    _BtnEnable = false;
                }
            }
            else if (_ActionType == "3")
            {
                if (_ExecStatus == "1" || _ExecStatus == "2" || _ExecStatus == "4")
                {
                    _BtnEnable = true;
                }
                else
                {
                    _BtnEnable = false;
                }
            }
            else
            {
                _BtnEnable = false;
            }

            // Runs after the fields are assigned because both helpers read _Symbol and the spread
            // fields. _SymbolA and _SymbolB go in by reference, so the values from the constructor
            // arguments can be replaced here before the next line uses them.
            Common.GetSymbolAB(_Symbol, ref _SymbolA, ref _SymbolB);
            // _Product and _ProductName are filled only through these ref arguments; until
            // something assigns them they remain null.
            Common.GetProductAndProductName(_Symbol, _SymbolA, _SymbolB, _SpreadType, _SpreadTypeString, ref _Product, ref _ProductName);

            try
            {
                // The symbol lookup runs after the helper, so a product name it finds overrides
                // the helper's; when it returns nothing usable, the helper's value stays.
                List<string> scheme = TCoreAPI.Util.SymbolLookup(0, _Symbol);
                // Only the first returned entry is used, and only when it is not blank after
                // trimming. It is split on commas and its second field becomes the product name,
                // so an entry "a,b,c" sets ProductName to "b".
                if (scheme.Count > 0 && scheme[0].Trim() != "")
                {
                    _ProductName = scheme[0].Split(new char[] { ',' })[1];
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or the split is logged with its message and stack
                // trace and is not rethrown, for example an entry with no comma, where index 1
                // does not exist. Construction still completes, and _ProductName keeps the
                // helper's value.
                Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Always reads as an empty string and discards any assigned value.
        /// </summary>
        public string RowTitle
        { 
            get
            {
                return "";
            }
            set
            {

            }
        }
        public string LoginID
        {
            get { return _LoginID; }
            set
            {
                if (_LoginID == value)
                {
                    return;
                }
                _LoginID = value;
                Notify("LoginID");
            }
        }
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (_UserName == value)
                {
                    return;
                }
                _UserName = value;
                Notify("UserName");
            }
        }
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value)
                {
                    return;
                }
                _BrokerID = value;
                Notify("BrokerID");
            }
        }
        public string BrokerName
        {
            get { return _BrokerName; }
            set
            {
                if (_BrokerName == value)
                {
                    return;
                }
                _BrokerName = value;
                Notify("BrokerName");
            }
        }
        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value)
                {
                    return;
                }
                _Account = value;
                Notify("Account");
            }
        }
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value)
                {
                    return;
                }
                _AccountName = value;
                Notify("AccountName");
            }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                {
                    return;
                }
                // Changing Symbol after construction updates only this field; Product, ProductName
                // and the A/B symbol fields keep the values derived in the constructor.
                _Symbol = value;
                Notify("Symbol");
            }
        }
        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value)
                {
                    return;
                }
                _Product = value;
                Notify("Product");
            }
        }
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (_ProductName == value)
                {
                    return;
                }
                _ProductName = value;
                Notify("ProductName");
            }
        }
        public string Volume
        {
            get { return _Volume; }
            set
            {
                if (_Volume == value)
                {
                    return;
                }
                _Volume = value;
                Notify("Volume");
            }
        }

        public string OffsetFlag
        {
            get { return _OffsetFlag; }
            set
            {
                if (_OffsetFlag == value)
                {
                    return;
                }
                _OffsetFlag = value;
                Notify("OffsetFlag");
                // OffsetFlagString has no field of its own and is recomputed from OffsetFlag on
                // every read, so it is notified alongside it.
                Notify("OffsetFlagString");
            }
        }
        public string OffsetFlagString
        {
            get
            {
                //1 = Close
                //2 = CloseToday
                //3 = CloseYesterday
                if (OffsetFlag == "1")
                {
                    // The first argument is the resource key and the second is the English text
                    // passed with it; any code other than "1", "2" or "3", including null, yields
                    // an empty string.
                    return I4Framework.Func.GetResource("ExerciseStatus.k11.1", "Close").ToString();
                }
                else if (OffsetFlag == "2")
                {
                    return I4Framework.Func.GetResource("ExerciseStatus.k11.2", "Close Today").ToString();
                }
                else if (OffsetFlag == "3")
                {
                    return I4Framework.Func.GetResource("ExerciseStatus.k11.3", "Close Yesterday").ToString();
                }
                else
                {
                    return "";
                }
            }
            // Assignments are ignored; the text always follows OffsetFlag.
            set
            {
                
            }
        }

        public string HedgeFlag
        {
            get { return _HedgeFlag; }
            set
            {
                if (_HedgeFlag == value)
                {
                    return;
                }
                _HedgeFlag = value;
                Notify("HedgeFlag");
                Notify("HedgeFlagString");
            }
        }
        public string HedgeFlagString
        {
            get
            {
                // Builds the key from the current code, so HedgeFlag "1" looks up "HedgeFlag.1"
                // with the raw code "1" as the second argument.
                return I4Framework.Func.GetResource("HedgeFlag." + HedgeFlag, HedgeFlag).ToString();
            }
            set
            {
                
            }
        }
        public string ActionType
        {
            get { return _ActionType; }
            set
            {
                if (_ActionType == value)
                {
                    return;
                }
                // ActionType drives both ActionTypeString and CancelString, so all three names are
                // raised; BtnEnable, which the constructor derived from ActionType, is neither
                // recomputed nor notified.
                _ActionType = value;
                Notify("ActionType");
                Notify("ActionTypeString");
                Notify("CancelString");
            }              
        }
        public string ActionTypeString
        {
            get
            {
                // Same key pattern as HedgeFlagString: ActionType "2" looks up "ActionType.2",
                // with the raw code as the second argument.
                return I4Framework.Func.GetResource("ActionType." + ActionType, ActionType).ToString();
            }
            set
            {

            }
        }
        public string PosiDirection
        {
            get { return _PosiDirection; }
            set
            {
                if (_PosiDirection == value)
                {
                    return;
                }
                _PosiDirection = value;
                Notify("PosiDirection");
                Notify("PosiDirectionString");
            }
        }
        public string PosiDirectionString
        {
            get
            {
                // Key is "PosiDirection." plus the current code, with the raw code as the second
                // argument.
                return I4Framework.Func.GetResource("PosiDirection." + PosiDirection, PosiDirection).ToString();
            }
            set
            {
                
            }
        }
        public string ReservePositionFlag
        {
            get { return _ReservePositionFlag; }
            set
            {
                if (_ReservePositionFlag == value)
                {
                    return;
                }
                _ReservePositionFlag = value;
                Notify("ReservePositionFlag");
                Notify("ReservePositionFlagString");
            }
        }
        public string ReservePositionFlagString
        {
            get
            {
                // Key is "ReservePositionFlag." plus the current code, with the raw code as the
                // second argument.
                return I4Framework.Func.GetResource("ReservePositionFlag." + ReservePositionFlag, ReservePositionFlag).ToString();
            }
            set
            {
                
            }
        }

        public string CloseFlag
        {
            get { return _CloseFlag; }
            set
            {
                if (_CloseFlag == value)
                {
                    return;
                }
                _CloseFlag = value;
                Notify("CloseFlag");
                Notify("CloseFlagString");
            }
        }
        public string CloseFlagString
        {
            get
            {
                // Key is "CloseFlag." plus the current code, with the raw code as the second
                // argument.
                return I4Framework.Func.GetResource("CloseFlag." + CloseFlag, CloseFlag).ToString();
            }
            set
            {
                
            }
        }

        public string RequestID
        {
            get{return _RequestID; }
            set
            {
                if (_RequestID == value)
                {
                    return;
                }
                _RequestID = value;
                Notify("RequestID");
            }
        }
        public string ExchangeID
        {
            get { return _ExchangeID; }
            set
            {
                if (_ExchangeID == value)
                {
                    return;
                }
                _ExchangeID = value;
                Notify("ExchangeID");
            }
        }
        public string ExchangeInstID
        {
            get { return _ExchangeInstID; }
            set
            {
                if (_ExchangeInstID == value)
                {
                    return;
                }
                _ExchangeInstID = value;
                Notify("ExchangeInstID");
            }
        }
        public string TradingDay
        {
            get { return _TradingDay; }
            set
            {
                if (_TradingDay == value)
                {
                    return;
                }
                _TradingDay = value;
                Notify("TradingDay");
            }
        }
        public string SettlementID
        {
            get { return _SettlementID; }
            set
            {
                if (_SettlementID == value)
                {
                    return;
                }
                _SettlementID = value;
                Notify("SettlementID");
            }
        }
        public string InsertDate
        {
            get { return _InsertDate; }
            set
            {
                if (_InsertDate == value)
                {
                    return;
                }
                _InsertDate = value;
                Notify("InsertDate");
            }
        }
        public string InsertTime
        {
            get { return _InsertTime; }
            set
            {
                if (_InsertTime == value)
                {
                    return;
                }
                _InsertTime = value;
                Notify("InsertTime");
            }                
        }
        public string CancelTime
        {
			get { return _CancelTime; }
            set
            {
                if (_CancelTime == value)
                {
                    return;
                }
                _CancelTime = value;
                Notify("CancelTime");
            }                
        }
        public string ExecResult
        {
            get { return _ExecResult; }
            set
            {
                if (_ExecResult == value)
                {
                    return;
                }
                _ExecResult = value;
                Notify("ExecResult");
            }
        }
        public string StatusMsg
        {
            get { return _StatusMsg; }
            set
            {
                if (_StatusMsg == value)
                {
                    return;
                }
                _StatusMsg = value;
                Notify("StatusMsg");
            }
        }
        /// <summary>
        /// Besides the constructor, this setter is the only way BtnEnable changes, and it notifies
        /// only its own name.
        /// </summary>
        public bool BtnEnable
        {
            get { return _BtnEnable; }
            set
            {
                if (_BtnEnable == value)
                {
                    return;
                }
                _BtnEnable = value;
                Notify("BtnEnable");
            }
        }
        public string ExecOrderSysID
        {
            get { return _ExecOrderSysID; }
            set
            {
                if (_ExecOrderSysID == value)
                {
                    return;
                }
                _ExecOrderSysID = value;
                Notify("ExecOrderSysID");
            }
        }
        /// <summary>
        /// The ExecStatus setter also notifies ExecStatusString, so text bound to
        /// ExecStatusString refreshes too.
        /// </summary>
        public string ExecStatus
        {
            get { return _ExecStatus; }
            set
            {
                if (_ExecStatus == value)
                {
                    return;
                }
                _ExecStatus = value;
                // BtnEnable, derived from ExecStatus in the constructor, is not recomputed here.
                Notify("ExecStatus");
                Notify("ExecStatusString");
            }
        }
        public string  ExecStatusString
        {
            get
            {
                // Always starts with the raw status code and a colon, followed by the resource for
                // "ExecStatus." plus the code with an empty second argument. Status "2" reads as
                // "2:" followed by the text for "ExecStatus.2", and a null status gives a string
                // starting with ":".
                return ExecStatus + ":" + I4Framework.Func.GetResource("ExecStatus." + ExecStatus, "").ToString();
            }
            set
            {
            }
        }
        public string CancelString
        {
            // ActionType
            // 1: CancelExercise
            // 2: CancelWaiver
            get
            {
                if (ActionType == "1")
                {
                    return I4Framework.Func.GetResource("ExerciseStatus.k27", "Cancel Exercise").ToString();
                }
                else if (ActionType == "2")
                {
                    return I4Framework.Func.GetResource("ExerciseStatus.k31", "Cancel Waiver").ToString();
                }
                else if (ActionType == "3")
                {
                    // ActionType "3" gets its own key, k34.
                    return I4Framework.Func.GetResource("ExerciseStatus.k34", "Cancel Self Close").ToString();
                }
                else
                {
                    // Any other ActionType, including null, uses key k27 again, the same key as
                    // "1", with "Cancel" as the second argument.
                    return I4Framework.Func.GetResource("ExerciseStatus.k27", "Cancel").ToString();
                }
            }
            set
            {
            }
        }
		public string UpdateTime
        {
            get { return _UpdateTime; }
            set
            {
                if (_UpdateTime == value)
                {
                    return;
                }
                _UpdateTime = value;
                Notify("UpdateTime");
            }
        }
        public string SetPRIADJ
        {
            get { return _SetPRIADJ; }
            set
            {
                if (_SetPRIADJ == value)
                {
                    return;
                }
                _SetPRIADJ = value;
                Notify("SetPRIADJ");
            }
        }

        public string SelfCloseFlag
        {
            get { return _SelfCloseFlag; }
            set
            {
                if (_SelfCloseFlag == value)
                {
                    return;
                }
                _SelfCloseFlag = value;
                Notify("SelfCloseFlag");
                Notify("SelfCloseFlagString");
            }
        }
        public string SelfCloseFlagString
        {
            get
            {
                // Only codes "1" and "3" are looked up, each under a fixed key with the raw code
                // as the second argument; any other code, including null, is returned unchanged.
                if (SelfCloseFlag == "1")
                {
                    return I4Framework.Func.GetResource("SelfCloseWindow.k02", SelfCloseFlag).ToString();
                }
                else if (SelfCloseFlag == "3")
                {
                    return I4Framework.Func.GetResource("SelfCloseWindow.k03", SelfCloseFlag).ToString();
                }
                else
                {
                    return SelfCloseFlag;
                }
            }
            set
            {

            }
        }
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                // Replaces the reference with no change check and raises no PropertyChanged, so
                // bound views are not told about the new value.
                _dataobj = value;
            }
        }
    }
}
