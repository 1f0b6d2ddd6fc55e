/*
 * Holds one order report as a bindable row for a WPF order grid, raising PropertyChanged whenever
 * a setter stores a different value. The constructor copies the raw report fields. It then asks
 * Common and TCoreAPI.Util for derived values such as product, product name and trade symbol,
 * picks the display ID and the day-trade flag, and maps side and execution type to colour codes.
 * SetBtnEnable turns the current execution type, quantities, order type, group and symbol into the
 * enabled or visible state of the row's action buttons. It runs at construction and again from the
 * setters those rules depend on. Text properties such as BuySell, ShowAccount and
 * ExecTypeTextString are computed on each read from the stored fields, shared dictionaries,
 * localized resources and app settings.
 */
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using I4Framework;

namespace Order
{
    /// <summary>
    /// Row view model whose setters raise PropertyChanged only when the value changes. Several
    /// setters also notify dependent text properties or re-run SetBtnEnable, so a bound grid stays
    /// in step when any single field is updated.
    /// </summary>
    public class ReportData : INotifyPropertyChanged
    {
        #region property
        /// <summary>
        /// Backing fields. Prices are kept as strings, quantities and coded enums as ints. The
        /// constructor fills most of them, and a few are only ever derived.
        /// </summary>
        private string _Date;
        private string _Time;
        private string _BrokerID;
        private string _Account;
        private string _BuySell;
        private int _PositionEffect;
        private int _DayTrade;
        private string _Status;
        private int _OriginalQty;
        private int _SendQty;
        private int _OrderQty;
        private int _OrderQty_Change;
        private int _CumQty;
        /// <summary>
        /// Prices stay as the strings received. No numeric parsing or formatting is done on them
        /// anywhere in this class.
        /// </summary>
        private string _OrderPrice;
        private string _OrderPrice_Change;
        private string _AvgPrice;
        private string _C13;
        private string _C14;
        private string _StopPrice;
        private string _StopPrice_Change;
        private string _ExecTypeText;
        private int _ErrorCode;
        private string _Trader;
        private int _OrderType;
        private int _TimeInForce;
        /// <summary>
        /// Enable flags for the row's buttons. SetBtnEnable writes all of them from the order's
        /// state, so values set directly through the properties are overwritten on its next run.
        /// </summary>
        private bool _BtnEnable;
        private bool _MarketBtnEnable;
        private bool _CancelBtnEnable;
        private bool _ChangeBtnEnable;
        /// <summary>
        /// Activate and Park buttons start hidden. SetBtnEnable shows one of them only for
        /// untriggered or parked orders.
        /// </summary>
        private Visibility _ActivateBtnEnable = Visibility.Collapsed;
        private Visibility _ParkBtnEnable = Visibility.Collapsed;
        /// <summary>
        /// Starts as an empty string so that the ShowID choice, which compares OrderID and ReportID
        /// against "", has a defined value before anything is assigned.
        /// </summary>
        private string _ReportID = "";
        private string _OrderID;
        private string _ShowID;
        private string _COND;
        private string _ItsOdSeq;
        private int _ExecType;
        private int _LeavesQty;
        private string _StrikePrice;
        private string _CallPut;
        private string _Symbol;
        private int _ColorSide;
        private int _ColorExecType;
        private string _TouchCondition;
        private int _SlicedType;
        private string _SetPRIADJ;
        private string _UserKey3;

        private string _Group;
        private string _GroupID;
        private string _StrategyNo;
        private string _Strategy;
        private int _GroupQty;
        private string _UID;
        private string _GroupPrice;

        private string _UserKey1;

        private string _SymbolA;
        private string _SymbolB;
        private string _SpreadType = "";
        private string _SpreadTypeString = "";

        private string _Product = "";
        private string _ProductName = "";

        private Visibility _ChangePriceQtyVisibility;
        private string _TradeSymbol;

        /// <summary>
        /// Child rows of the same type, created empty. Bindings get an empty list rather than null
        /// unless the setter assigns null.
        /// </summary>
        private ObservableCollection<ReportData> _DetailData = new ObservableCollection<ReportData>();

        // notify change
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name. The null check skips raising when nothing
        /// is subscribed, which is always the case while the constructor runs.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Builds a row from one report. Parameters are stored first because the derived steps
        /// further down, and SetBtnEnable, read the fields rather than the arguments. symbol and
        /// group must be non-null: StartsWith and Contains are called on them here and in
        /// SetBtnEnable, and would throw a NullReferenceException otherwise.
        /// </summary>
        public ReportData(string date, string time, string brokerID, string account, string reportID, string product, string buysell, int positioneffect, string c8, int orderqty, int cumqty, string stopprice, string orderprice, string avgprice, string c13, string exectypetext, string trader, int ordertype, int timeinforce, string orderID, string cond, string itsodseq, int exectype, int leavesqty, string strikeprice, string callput, string symbol, string symbola, string symbolb, string group, string touchcondition,
            int originalqty, int errorcode, int slicedtype, string strategy, string userkey1, string spreadtype, string spreadTypeString, string setPRIADJ, string userkey3, int dayTrade, int sendqty)
        {

            _Date = date;
            _Time = time;
            _BrokerID = brokerID;
            _Account = account;
            _ReportID = reportID;
            _Product = product;
            _BuySell = buysell;
            _PositionEffect = positioneffect;
            // The parameter named c8 supplies the status text.
            _Status = c8;
            _OrderQty = orderqty;
            _CumQty = cumqty;
            _OrderPrice = orderprice;
            _AvgPrice = avgprice;
            _C13 = c13;
            _StopPrice = stopprice;
            _ExecTypeText = exectypetext;
            _Trader = trader;
            _OrderType = ordertype;
            _TimeInForce = timeinforce;
            _OrderID = orderID;
            _StrikePrice = strikeprice;
            _CallPut = callput;
            _Symbol = symbol;
            _SymbolA = symbola;
            _SymbolB = symbolb;
            _Group = group;
            _TouchCondition = touchcondition;
            _OriginalQty = originalqty;
            _SendQty = sendqty;
            _ErrorCode = errorcode;
            _SlicedType = slicedtype;
            _SetPRIADJ = setPRIADJ;
            _UserKey3 = userkey3;

            _DayTrade = dayTrade;

            // The _Change fields are seeded from the current order price, stop price and leaves
            // quantity, not from OrderQty. After construction they change only through their own
            // setters, never when the originals change.
            _OrderPrice_Change = orderprice;
            _StopPrice_Change = stopprice;
            _OrderQty_Change = leavesqty;

            // UID, StrategyNo, GroupQty and GroupPrice are not constructor inputs. They start
            // blank or zero and must be filled in through their setters.
            _UID = "";
            _StrategyNo = "";
            _GroupQty = 0;
            _GroupPrice = "";


            _Strategy = strategy;
            _UserKey1 = userkey1;
            _SpreadType = spreadtype;
            _SpreadTypeString = spreadTypeString;

            // Passed by ref, so the symbola and symbolb arguments stored just above may be
            // replaced by whatever Common.GetSymbolAB leaves in the fields.
            Common.GetSymbolAB(_Symbol, ref _SymbolA, ref _SymbolB);
            // Also by ref. The product argument stored earlier can be overwritten here, and
            // _ProductName is filled only by this call. It must run after GetSymbolAB because it
            // reads the legs that call produced.
            Common.GetProductAndProductName(_Symbol, _SymbolA, _SymbolB, _SpreadType, _SpreadTypeString, ref _Product, ref _ProductName);

            _COND = cond;
            _ItsOdSeq = itsodseq;
            _ExecType = exectype;
            _LeavesQty = leavesqty;

            // ShowID is OrderID when that is non-empty, otherwise ReportID. For example, OrderID
            // "" with ReportID "R1" shows "R1". A null OrderID is not equal to "", so ShowID would
            // then be null.
            if (_OrderID == "")
            {
                _ShowID = _ReportID;
            }
            else
            {
                _ShowID = _OrderID;
            }

            // C14 becomes "Y" for day-trade position effect, except on symbols starting with
            // "TC.S.". Otherwise it stays null, since no other branch here assigns it.
            if (!_Symbol.StartsWith("TC.S.") && _PositionEffect == (int)DefineCode.DefineCode.CPosition.CPosition_DayTrade)
            {
                _C14 = "Y";
            }

            // A DayTrade value of YES also sets C14 to "Y", whatever the symbol prefix.
            if (_DayTrade == (int)DefineCode.DefineCode.YNDefine.YNDefine_YES)
            {
                _C14 = "Y";
            }

            // Side colour accepts both numeric and letter codes, "1"/"B" for buy and "2"/"S" for
            // sell. Any other value, including null, gets the normal colour.
            if (_BuySell == "1" || _BuySell == "B")
            {
                _ColorSide = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Buy;
            }
            else if (_BuySell == "2" || _BuySell == "S")
            {
                _ColorSide = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Sell;
            }
            else
            {
                _ColorSide = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Normal;
            }

            // ExecType 2, 7, 10 or 12 gets the fill colour. NEW, CANCELLED and PARKED each have
            // their own colour, and every remaining code falls to the rejected colour. The
            // ExecType setter repeats this mapping, so both must be changed together.
            if (_ExecType == 2 ||
                _ExecType == 7 ||
                _ExecType == 10 ||
                _ExecType == 12
                )
            {
                _ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Fill;
            }
            else if (_ExecType == (int)DefineCode.DefineCode.CExecType.CExecType_NEW)
            {
                _ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_New;
            }
            else if (_ExecType == (int)DefineCode.DefineCode.CExecType.CExecType_CANCELLED)
            {
                _ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Cancel;
            }
            else if (_ExecType == (int)DefineCode.DefineCode.CExecType.CExecType_PARKED)
            {
                _ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Parked;
            }
            else
            {
                _ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Rejected;
            }

            // Runs only after ExecType, LeavesQty, OrderQty, OrderType, Group and Symbol are
            // stored, because every rule in SetBtnEnable reads them. Its property writes go
            // through Notify but reach no subscriber yet.
            SetBtnEnable();

            _ChangePriceQtyVisibility = Visibility.Collapsed;

            // TradeSymbol comes from the instrument lookup on the raw symbol argument. It is
            // computed once here and is not refreshed by the Symbol setter.
            _TradeSymbol = TCoreAPI.Util.GetInstrumentInfo(symbol).Instrument;
        }

        /// <summary>
        /// Recomputes every button flag from the current state. Later blocks override earlier ones:
        /// an order with LeavesQty 0 ends with all four flags false, whatever the ExecType rules
        /// decided first. Keep the final LeavesQty and bond blocks last.
        /// </summary>
        private void SetBtnEnable()
        {
            // exectypeArray lists the execution types that lock trading actions. exectypeArray2
            // holds the single type whose change button depends on the bond lot check below.
            int[] exectypeArray = new int[] { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };
            int[] exectypeArray2 = new int[] { 6 };

            // Locked types disable the general, market and cancel buttons. Every other type
            // enables all three before the later overrides run.
            if (exectypeArray.Contains<int>(this.ExecType))
            {
                this.BtnEnable = false;
                this.MarketBtnEnable = false;
                this.CancelBtnEnable = false;            
            }
            else
            {
                this.BtnEnable = true;
                this.MarketBtnEnable = true;
                this.CancelBtnEnable = true;
            }

            // An untriggered order shows Activate and loses the market button. A parked order
            // shows Park instead. Any other type hides both.
            if (this.ExecType == (int)DefineCode.DefineCode.CExecType.CExecType_UNTRIGGERED)
            {
                this.ActivateBtnEnable = Visibility.Visible;
                this.ParkBtnEnable = Visibility.Collapsed;
                this.MarketBtnEnable = false;
            }
            else if (this.ExecType == (int)DefineCode.DefineCode.CExecType.CExecType_PARKED)
            {
                this.ActivateBtnEnable = Visibility.Collapsed;
                this.ParkBtnEnable = Visibility.Visible;
            }
            else
            {
                this.ActivateBtnEnable = Visibility.Collapsed;
                this.ParkBtnEnable = Visibility.Collapsed;
            }

            // For grouped orders whose Group contains OTO or OCO, only a trace line with the group
            // and ReportID is written here. The group's effect on buttons is handled in the
            // change-button rules below.
            if(this.Group.Contains("OTO") || this.Group.Contains("OCO") || this.Group.Contains("OTOCO"))
            {
                System.Diagnostics.Trace.WriteLine(this.Group + " " + this.ReportID);
            }

            // The change button is governed by an app setting that defaults to "1". Any other
            // value disables it outright, without running the checks below.
            string showChangePriceQtyButton = Func.GetAppCommonProperty("OrderManager_ShowChangePriceQtyButton", "1").ToString();
            if(showChangePriceQtyButton == "1")
            {
                // The first match wins: a non-positive OrderQty, then locked exec types, stop or
                // stop-limit orders and OTO/OCO groups, then ExecType 6 with its lot check.
                // Everything else enables the button.
                if(this.OrderQty <= 0)
                {
                    this.ChangeBtnEnable = false;
                }
                else if (exectypeArray.Contains<int>(this.ExecType) || this.OrderType == (int)DefineCode.DefineCode.COrderType.COrderType_Stop || this.OrderType == (int)DefineCode.DefineCode.COrderType.COrderType_StopLimit || this.Group.Contains("OTO") || this.Group.Contains("OCO") || this.Group.Contains("OTOCO"))
                {
                    // Stop and stop-limit orders and grouped orders can never be changed from this
                    // row.
                    this.ChangeBtnEnable = false;
                }
                else if(exectypeArray2.Contains<int>(this.ExecType))
                {
                    //債券的LeavesQty%債券交易單位不為0時，改價改量按鈕為禁語
                    string bondsType = TCoreAPI.Util.GetBondsType(this.Symbol);
                    // The lot check applies only to symbols starting with "TC.S.". Other symbols
                    // with ExecType 6 keep the change button enabled.
                    if(this.Symbol.StartsWith("TC.S."))
                    {
                        // The unit defaults to 1 and is replaced only when bondsType is non-empty
                        // and the raw side is "1" or "2". Letter sides "B"/"S" keep 1, so every
                        // LeavesQty passes for them.
                        int bondsShortTradingUnit = 1;
                        if(bondsType != "")
                        {
                            int bondsLongTradingUnit = TCoreAPI.Util.GetBondsLongTradingUnit(this.Symbol);
                            int bondsShortTradingUnit2 = TCoreAPI.Util.GetBondsShortTradingUnit(this.Symbol);
                            // Buy side uses the long trading unit, sell side the short trading
                            // unit, both looked up per symbol.
                            if(this._BuySell == "1")
                            {
                                bondsShortTradingUnit = bondsLongTradingUnit;
                            }
                            else if(this._BuySell == "2")
                            {
                                bondsShortTradingUnit = bondsShortTradingUnit2;
                            }
                        }
                        else
                        {
                            // With no bond type the lot size is fixed at 100.
                            bondsShortTradingUnit = 100;
                        }

                        // Example: LeavesQty 250 with unit 100 leaves remainder 50, so the change
                        // button is disabled. LeavesQty 300 enables it. The unit must be non-zero,
                        // since % by zero throws DivideByZeroException.
                        if(this.LeavesQty % bondsShortTradingUnit == 0)
                        {
                            this.ChangeBtnEnable = true;
                        }
                        else
                        {
                            this.ChangeBtnEnable = false;
                        }                        
                    }
                    else
                    {
                        this.ChangeBtnEnable = true;
                    }                    
                }
                else
                {
                    this.ChangeBtnEnable = true;
                }
                
            }
            else
            {
                this.ChangeBtnEnable = false;
            }


            // 避免出錯
            if (this.LeavesQty <= 0)
            {
                // A fully filled or cancelled order, with nothing left to act on, gets every
                // action button disabled, including a change button enabled above.
                this.BtnEnable = false;
                this.MarketBtnEnable = false;
                this.CancelBtnEnable = false;
                this.ChangeBtnEnable = false;
            }

            // 債券單位制
            if(this.Symbol.StartsWith("TC.S."))
            {
                // On "TC.S." symbols the market button is always off for bond types. Otherwise it
                // is off unless LeavesQty is a multiple of 100, for example 150 leaves 50 and
                // disables it.
                string bondsType = TCoreAPI.Util.GetBondsType(this.Symbol);
                if(bondsType != "")
                {
                    this.MarketBtnEnable = false;
                }
                else
                {
                    if((this.LeavesQty % 100) != 0)
                    {
                        this.MarketBtnEnable = false;
                    }
                }
                
            }
        }
        #endregion

        #region 視窗用
        /// <summary>
        /// Always reads as an empty string and ignores writes.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { ; }
        }

        /// <summary>
        /// Most properties below share one pattern: the setter compares, stores, then notifies its
        /// own name plus any derived text property, and skips everything when the value is
        /// unchanged.
        /// </summary>
        public string TradeSymbol
        {
            get { return this._TradeSymbol; }
            set
            {
                if (this._TradeSymbol != value)
                {
                    this._TradeSymbol = value;
                    this.Notify("TradeSymbol");
                }
            }
        }

        public string Date
        {
            get { return _Date; }
            set
            {
                if (this._Date != value)
                {
                    _Date = value;
                    Notify("Date");
                }
            }
        }

        public string Time
        {
            get { return _Time; }
            set
            {
                if (this._Time != value)
                {
                    _Time = value;
                    Notify("Time");
                }
            }
        }

        public string BrokerID
        {
            get { return this._BrokerID; }
            set
            {
                if (this._BrokerID != value)
                {
                    this._BrokerID = value;
                    Notify("BrokerID");
                }
            }
        }

        /// <summary>
        /// Also notifies ShowAccount, whose text is built from Account on every read.
        /// </summary>
        public string Account
        {
            get { return this._Account; }
            set
            {
                if (this._Account != value)
                {
                    this._Account = value;
                    this.Notify("Account");
                    this.Notify("ShowAccount");
                }
            }
        }

        /// <summary>
        /// Looks up the name under the key "BrokerID-Account", for example "B1-12345", and returns
        /// "" when the key is absent. Writes are ignored.
        /// </summary>
        public string AccountName
        {
            get { return Common.dict_accountName.ContainsKey(BrokerID + "-" + Account) ? Common.dict_accountName[BrokerID + "-" + Account] : ""; }
            set
            {
                ;
            }
        }

        /// <summary>
        /// A display name registered in ToggleButtons.dict_brokerAcc_showName under
        /// "BrokerID-Account" takes priority. Otherwise the account text is derived from Account.
        /// Writes are ignored.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(this.BrokerID + "-" + this.Account))
                {
                    return ToggleButtons.dict_brokerAcc_showName[this.BrokerID + "-" + this.Account];
                }
                else
                {
                    // Accounts prefixed "1998_" or "1999_" are shown whole, without splitting on
                    // '-'.
                    if (this.Account.StartsWith("1998_") || this.Account.StartsWith("1999_"))
                    {
                        return this.Account;
                    }
                    else
                    {
                        // Otherwise the second dash-separated part is shown: "ABC-12345" gives
                        // "12345" and "A-B-C" gives "B". An account with no dash is shown
                        // unchanged.
                        string[] splitResult = this.Account.Split('-');
                        if (splitResult.Length > 1)
                        {
                            return splitResult[1];
                        }
                        else
                        {
                            return this.Account;
                        }
                    }
                }
            }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Normally replaced in the constructor by Common.GetProductAndProductName. LeavesQtyString
        /// reads it to decide when to blank a zero.
        /// </summary>
        public string Product
        {
            get { return this._Product; }
            set
            {
                if (this._Product != value)
                {
                    this._Product = value;
                    Notify("Product");
                }
            }
        }

        public string ProductName
        {
            get { return this._ProductName; }
            set
            {
                if (this._ProductName != value)
                {
                    this._ProductName = value;
                    Notify("ProductName");
                }
            }
        }

        /// <summary>
        /// The read value is display text, not the stored code. RFQ and IOI orders show their order
        /// type text instead of a side. The setter stores the raw code that
        /// BuySellForEditOrderWindow returns unchanged.
        /// </summary>
        public string BuySell
        {
            get
            {
                if (this.OrderType == (int)DefineCode.DefineCode.COrderType.COrderType_RFQ || this.OrderType == (int)DefineCode.DefineCode.COrderType.COrderType_IOI)
                {
                    return TCoreAPI.Util.GetOrderTypeText(this.OrderType);                    
                }
                else
                {
                    // The stored side is compared with the numeric string of CSide_Buy or
                    // CSide_Sell. Letter codes such as "B" therefore display as "" here, even
                    // though the constructor colours them.
                    if (_BuySell == ((int)DefineCode.DefineCode.CSide.CSide_Buy).ToString())
                    {
                        // The localized buy label gets a full-width space after it, and the sell
                        // label one before it. Any other code shows an empty string.
                        return Func.GetResource("TradeReport.k30").ToString() + "　";
                    }
                    else if (_BuySell == ((int)DefineCode.DefineCode.CSide.CSide_Sell).ToString())
                    {
                        return "　" + Func.GetResource("TradeReport.k31").ToString();
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            set
            {
                if (_BuySell != value)
                {
                    _BuySell = value;
                    Notify("BuySell");
                }
            }
        }
        /// <summary>
        /// Exposes the raw side code, for example "1" or "2", rather than the localized text from
        /// BuySell. Writes are ignored.
        /// </summary>
        public string BuySellForEditOrderWindow
        {
            get { return this._BuySell; }
            set { ;}
        }

        public int PositionEffect
        {
            get { return _PositionEffect; }
            set
            {
                if (this._PositionEffect != value)
                {
                    this._PositionEffect = value;

                    // Repeats the constructor's day-trade rule. Setting day-trade position effect
                    // on a non-"TC.S." symbol sets C14 to "Y", but changing it away does not clear
                    // C14.
                    if (!this._Symbol.StartsWith("TC.S.") && this._PositionEffect == (int)DefineCode.DefineCode.CPosition.CPosition_DayTrade)
                    {
                        this._C14 = "Y";
                        this.Notify("C14");
                    }

                    Notify("PositionEffect");
                    Notify("PositionEffectString");
                }
            }
        }

        /// <summary>
        /// A YES value sets C14 to "Y". Other values leave C14 as it was.
        /// </summary>
        public int DayTrade
        {
            get { return _DayTrade; }
            set
            {
                if (this._DayTrade != value)
                {
                    this._DayTrade = value;

                    if (this._DayTrade == (int)DefineCode.DefineCode.YNDefine.YNDefine_YES)
                    {
                        this._C14 = "Y";
                        this.Notify("C14");
                    }

                    Notify("DayTrade");
                }
            }
        }


        /// <summary>
        /// Blank for "TC.S." symbols, "-" for a negative code, and otherwise the localized resource
        /// "PositionEffect.k" plus the code, for example "PositionEffect.k2" for code 2.
        /// </summary>
        public string PositionEffectString
        {
            get
            {
                if (this._Symbol.StartsWith("TC.S."))
                {
                    return "";
                }


                string p = "-";
                if (this.PositionEffect >= 0)
                {
                    p = Func.GetResource("PositionEffect.k" + this.PositionEffect, this.PositionEffect).ToString();
                }

                return p;
            }
            set
            {
                ;
            }
        }


        public string Status
        {
            get { return this._Status; }
            set
            {
                if (this._Status != value)
                {
                    this._Status = value;
                    Notify("Status");
                }
            }
        }

        public int OriginalQty
        {
            get { return this._OriginalQty; }
            set
            {
                if (this._OriginalQty != value)
                {
                    this._OriginalQty = value;
                    Notify("OriginalQty");
                    Notify("OriginalQtyString");
                }
            }
        }        

        /// <summary>
        /// Zero shows as an empty cell. Any other value, including negatives, shows as its number.
        /// </summary>
        public string OriginalQtyString
        {
            get
            {
                if (_OriginalQty != 0)
                {
                    return _OriginalQty.ToString();
                }
                else
                {
                    return "";
                }
            }
            set
            {
                ;
            }
        }

        public int SendQty
        {
            get { return this._SendQty; }
            set
            {
                if (this._SendQty != value)
                {
                    this._SendQty = value;
                    Notify("SendQty");
                    Notify("SendQtyString");
                }
            }
        }

        /// <summary>
        /// Same rule as OriginalQtyString: zero reads as "".
        /// </summary>
        public string SendQtyString
        {
            get
            {
                if (_SendQty != 0)
                {
                    return _SendQty.ToString();
                }
                else
                {
                    return "";
                }

            }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Re-runs SetBtnEnable because a non-positive OrderQty disables the change button.
        /// </summary>
        public int OrderQty
        {
            get { return _OrderQty; }
            set
            {
                if (this._OrderQty != value)
                {
                    this._OrderQty = value;
                    Notify("OrderQty");
                    Notify("OrderQtyString");

                    this.SetBtnEnable();
                }
            }
        }

        /// <summary>
        /// Unlike the other quantity strings, zero is shown as "0". Writes are ignored.
        /// </summary>
        public string OrderQtyString
        {
            get { return _OrderQty.ToString(); }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Seeded from LeavesQty, not OrderQty, in the constructor. Nothing in this class keeps it
        /// in step with either afterwards.
        /// </summary>
        public int OrderQty_Change
        {
            get { return this._OrderQty_Change; }
            set
            {
                if (this._OrderQty_Change != value)
                {
                    this._OrderQty_Change = value;
                    Notify("OrderQty_Change");

                }
            }
        }

        public int CumQty
        {
            get { return this._CumQty; }
            set
            {
                if (this._CumQty != value)
                {
                    this._CumQty = value;
                    Notify("CumQty");
                }
            }
        }

        public string OrderPrice
        {
            get { return this._OrderPrice; }
            set
            {
                if (this._OrderPrice != value)
                {
                    this._OrderPrice = value;
                    Notify("OrderPrice");
                }
            }
        }

        /// <summary>
        /// Starts equal to OrderPrice and changes only through this setter.
        /// </summary>
        public string OrderPrice_Change
        {
            get { return this._OrderPrice_Change; }
            set
            {
                if (this._OrderPrice_Change != value)
                {
                    this._OrderPrice_Change = value;
                    Notify("OrderPrice_Change");
                }
            }
        }

        public string AvgPrice
        {
            get { return this._AvgPrice; }
            set
            {
                if (this._AvgPrice != value)
                {
                    this._AvgPrice = value;
                    Notify("AvgPrice");
                }
            }
        }

        public string C13
        {
            get { return this._C13; }
            set
            {
                if (this._C13 != value)
                {
                    this._C13 = value;
                    Notify("C13");
                }
            }
        }
        /// <summary>
        /// Day-trade marker. The constructor and the PositionEffect and DayTrade setters set it
        /// only to "Y". Other values arrive only through this setter.
        /// </summary>
        public string C14
        {
            get { return this._C14; }
            set
            {
                if (this._C14 != value)
                {
                    this._C14 = value;
                    Notify("C14");
                }
            }
        }

        public string StopPrice
        {
            get { return this._StopPrice; }
            set
            {
                if (this._StopPrice != value)
                {
                    this._StopPrice = value;
                    Notify("StopPrice");
                }
            }
        }

        /// <summary>
        /// Starts equal to StopPrice and changes only through this setter.
        /// </summary>
        public string StopPrice_Change
        {
            get { return this._StopPrice_Change; }
            set
            {
                if (this._StopPrice_Change != value)
                {
                    this._StopPrice_Change = value;
                    Notify("StopPrice_Change");
                }
            }
        }

        public string ExecTypeText
        {
            get { return this._ExecTypeText; }
            set
            {
                if (this._ExecTypeText != value)
                {
                    this._ExecTypeText = value;
                    Notify("ExecTypeText");
                    Notify("ExecTypeTextString");
                }
            }
        }

        /// <summary>
        /// Built on every read from the exec type text and ErrorCode, so both setters notify this
        /// name. Writes are ignored.
        /// </summary>
        public string ExecTypeTextString
        {
            get
            {
                string execTypeString = TCoreAPI.Util.ExecTypeTextToErrorMessage(this._ExecTypeText, this.ErrorCode);
                // Removes CRLF, lone CR and lone LF so the text fits on one line. For example
                // "A\r\nB" becomes "AB".
                execTypeString = System.Text.RegularExpressions.Regex.Replace(execTypeString, @"\r\n?|\n", "");

                return execTypeString;
            }
            set
            {

                ;
            }
        }

        /// <summary>
        /// Also notifies ExecTypeTextString because that text depends on the error code.
        /// </summary>
        public int ErrorCode
        {
            get { return this._ErrorCode; }
            set
            {
                if (this._ErrorCode != value)
                {
                    this._ErrorCode = value;
                    Notify("ErrorCode");
                    Notify("ExecTypeTextString");
                }
            }
        }

        public string Trader
        {
            get { return this._Trader; }
            set
            {
                if (this._Trader != value)
                {
                    this._Trader = value;
                    Notify("Trader");
                }
            }
        }

        /// <summary>
        /// Notifies OrderTypeString and BuySell because both read OrderType, and re-runs
        /// SetBtnEnable because stop and stop-limit types lock the change button.
        /// </summary>
        public int OrderType
        {
            get { return this._OrderType; }
            set
            {
                if (this._OrderType != value)
                {
                    this._OrderType = value;
                    Notify("OrderType");
                    Notify("OrderTypeString");
                    Notify("BuySell");
                    this.SetBtnEnable();
                }
            }
        }

        /// <summary>
        /// Shows "-" for COrderType_NONE and the order type text from TCoreAPI.Util otherwise.
        /// Writes are ignored.
        /// </summary>
        public string OrderTypeString
        {
            get
            {
                string t = "-";
                if (this.OrderType != (int)DefineCode.DefineCode.COrderType.COrderType_NONE)
                {
                    t = TCoreAPI.Util.GetOrderTypeText(this.OrderType);
                }
                return t;
            }
            set
            {
                ;
            }
        }


        public int TimeInForce
        {
            get { return this._TimeInForce; }
            set
            {
                if (this._TimeInForce != value)
                {
                    this._TimeInForce = value;
                    Notify("TimeInForce");
                    Notify("TimeInForceString");
                }
            }
        }

        /// <summary>
        /// Text is looked up on each read, so the TimeInForce setter notifies this name.
        /// </summary>
        public string TimeInForceString
        {
            get
            {
                return TCoreAPI.Util.GetTimeInForceText(this.TimeInForce);
            }
            set
            {
                ;
            }
        }


        /// <summary>
        /// Normally written by SetBtnEnable rather than by callers, and raises its own change so
        /// bound buttons update.
        /// </summary>
        public bool BtnEnable
        {
            get { return this._BtnEnable; }
            set
            {
                if (this._BtnEnable != value)
                {
                    this._BtnEnable = value;
                    this.Notify("BtnEnable");
                }
            }
        }

        public bool MarketBtnEnable
        {
            get { return this._MarketBtnEnable; }
            set
            {
                if (this._MarketBtnEnable != value)
                {
                    this._MarketBtnEnable = value;
                    this.Notify("MarketBtnEnable");
                }
            }
        }

        public bool CancelBtnEnable
        {
            get { return this._CancelBtnEnable; }
            set
            {
                if (this._CancelBtnEnable != value)
                {
                    this._CancelBtnEnable = value;
                    this.Notify("CancelBtnEnable");
                }
            }
        }

        public bool ChangeBtnEnable
        {
            get { return this._ChangeBtnEnable; }
            set
            {
                if (this._ChangeBtnEnable != value)
                {
                    this._ChangeBtnEnable = value;
                    this.Notify("ChangeBtnEnable");
                }
            }
        }

        /// <summary>
        /// Despite the name this is a Visibility, not a bool. SetBtnEnable makes it Visible only
        /// for parked orders.
        /// </summary>
        public Visibility ParkBtnEnable
        {
            get { return this._ParkBtnEnable; }
            set
            {
                if (this._ParkBtnEnable != value)
                {
                    this._ParkBtnEnable = value;
                    this.Notify("ParkBtnEnable");
                }
            }
        }

        public Visibility ActivateBtnEnable
        {
            get { return this._ActivateBtnEnable; }
            set
            {
                if (this._ActivateBtnEnable != value)
                {
                    this._ActivateBtnEnable = value;
                    this.Notify("ActivateBtnEnable");
                }
            }
        }

        /// <summary>
        /// Setting either ReportID or OrderID recomputes ShowID with the same rule as the
        /// constructor and notifies it.
        /// </summary>
        public string ReportID
        {
            get { return this._ReportID; }
            set
            {
                if (this._ReportID != value)
                {
                    this._ReportID = value;
                    Notify("ReportID");

                    // ShowID prefers a non-empty OrderID, so a new ReportID only shows while
                    // OrderID is "".
                    this._ShowID = this._OrderID == "" ? this._ReportID : this._OrderID;
                    Notify("ShowID");
                }
            }
        }

        public string OrderID
        {
            get { return this._OrderID; }
            set
            {
                if (this._OrderID != value)
                {
                    this._OrderID = value;
                    Notify("OrderID");

                    this._ShowID = this._OrderID == "" ? this._ReportID : this._OrderID;
                    Notify("ShowID");
                }
            }
        }

        /// <summary>
        /// The setter ignores the incoming value. It recomputes ShowID from OrderID and ReportID
        /// and always notifies, even when nothing changed.
        /// </summary>
        public string ShowID
        {
            get { return this._ShowID; }
            set
            {
                this._ShowID = this._OrderID == "" ? this._ReportID : this._OrderID;

                Notify("ShowID");
            }
        }

        public string StrikePrice
        {
            get { return this._StrikePrice; }
            set
            {
                if (this._StrikePrice != value)
                {
                    this._StrikePrice = value;
                    Notify("StrikePrice");
                }
            }
        }

        public string CallPut
        {
            get { return this._CallPut; }
            set
            {
                if (this._CallPut != value)
                {
                    this._CallPut = value;
                    Notify("CallPut");
                }
            }
        }

        /// <summary>
        /// Only stores and notifies Symbol. SymbolA, SymbolB, Product, TradeSymbol and the button
        /// flags derived from it keep their old values until their own setters or SetBtnEnable run.
        /// </summary>
        public string Symbol
        {
            get { return this._Symbol; }
            set
            {
                if (this._Symbol != value)
                {
                    this._Symbol = value;
                    Notify("Symbol");
                }
            }
        }

        /// <summary>
        /// Re-runs SetBtnEnable because OTO and OCO groups lock the change button.
        /// </summary>
        public string Group
        {
            get { return this._Group; }
            set
            {
                if (this._Group != value)
                {
                    this._Group = value;
                    Notify("Group");
                    this.SetBtnEnable();
                }
            }
        }

        public string GroupID
        {
            get { return this._GroupID; }
            set
            {
                if (this._GroupID != value)
                {
                    this._GroupID = value;
                    Notify("GroupID");
                }
            }
        }

        public string StrategyNo
        {
            get { return this._StrategyNo; }
            set
            {
                if (this._StrategyNo != value)
                {
                    this._StrategyNo = value;
                    Notify("StrategyNo");
                }
            }
        }

        public string Strategy
        {
            get { return this._Strategy; }
            set
            {
                if (this._Strategy != value)
                {
                    this._Strategy = value;
                    Notify("Strategy");
                }
            }
        }
        public int GroupQty
        {
            get { return this._GroupQty; }
            set
            {
                if (this._GroupQty != value)
                {
                    this._GroupQty = value;
                    Notify("GroupQty");
                }
            }
        }


        public string UID
        {
            get { return this._UID; }
            set
            {
                if (this._UID != value)
                {
                    this._UID = value;
                    Notify("UID");
                }
            }
        }


        public string GroupPrice
        {
            get { return this._GroupPrice; }
            set
            {
                if (this._GroupPrice != value)
                {
                    this._GroupPrice = value;
                    Notify("GroupPrice");
                }
            }
        }

        public string COND
        {
            get { return this._COND; }
            set
            {
                if (this._COND != value)
                {
                    this._COND = value;
                    Notify("COND");
                }
            }
        }

        public string ItsOdSeq
        {
            get { return this._ItsOdSeq; }
            set
            {
                if (this._ItsOdSeq != value)
                {
                    this._ItsOdSeq = value;
                    Notify("ItsOdSeq");
                }
            }
        }

        /// <summary>
        /// On change, updates the colour through ColorExecType, so bound colours are notified, and
        /// re-runs SetBtnEnable, because most button rules depend on the execution type.
        /// </summary>
        public int ExecType
        {
            get { return this._ExecType; }
            set
            {
                if (this._ExecType != value)
                {
                    this._ExecType = value;
                    Notify("ExecType");

                    // Same mapping as the constructor: 2, 7, 10 and 12 are fills, NEW, CANCELLED
                    // and PARKED have their own colours, and all other codes get the rejected
                    // colour.
                    if (_ExecType == 2 ||
                        _ExecType == 7 ||
                        _ExecType == 10 ||
                        _ExecType == 12
                        )
                    {
                        this.ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Fill;
                    }
                    else if (_ExecType == (int)DefineCode.DefineCode.CExecType.CExecType_NEW)
                    {
                        this.ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_New;
                    }
                    else if (_ExecType == (int)DefineCode.DefineCode.CExecType.CExecType_CANCELLED)
                    {
                        this.ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Cancel;
                    }
                    else if (_ExecType == (int)DefineCode.DefineCode.CExecType.CExecType_PARKED)
                    {
                        this.ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Parked;
                    }
                    else
                    {
                        this.ColorExecType = (int)DefineCode.DefineCode.ColorDefine.ColorDefine_Rejected;
                    }

                    this.SetBtnEnable();
                }
            }
        }

        /// <summary>
        /// Re-runs SetBtnEnable because leaves quantity decides the lot checks and the disable-all
        /// rule.
        /// </summary>
        public int LeavesQty
        {
            get { return this._LeavesQty; }
            set
            {
                if (this._LeavesQty != value)
                {
                    this._LeavesQty = value;
                    Notify("LeavesQty");
                    Notify("LeavesQtyString");
                    this.SetBtnEnable();
                }
            }
        }
        /// <summary>
        /// A zero is blanked only when Product is also "". A row with a product shows "0".
        /// </summary>
        public string LeavesQtyString
        {
            get
            {
                if (Product == "" && _LeavesQty == 0)
                {
                    return "";
                }
                else
                {
                    return _LeavesQty.ToString();
                }
            }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Computed only in the constructor from the raw side. The BuySell setter does not update
        /// it.
        /// </summary>
        public int ColorSide
        {
            get { return this._ColorSide; }
            set
            {
                if (this._ColorSide != value)
                {
                    this._ColorSide = value;
                    this.Notify("ColorSide");
                }
            }
        }

        public int ColorExecType
        {
            get { return this._ColorExecType; }
            set
            {
                if (this._ColorExecType != value)
                {
                    this._ColorExecType = value;
                    this.Notify("ColorExecType");
                }
            }
        }



        /// <summary>
        /// Collapsed after construction. Nothing in this class changes it except this setter.
        /// </summary>
        public Visibility ChangePriceQtyVisibility
        {
            get { return this._ChangePriceQtyVisibility; }
            set
            {
                if (this._ChangePriceQtyVisibility != value)
                {
                    this._ChangePriceQtyVisibility = value;
                    this.Notify("ChangePriceQtyVisibility");
                }
            }
        }

        public string TouchCondition
        {
            get { return this._TouchCondition; }
            set
            {
                if (this._TouchCondition != value)
                {
                    this._TouchCondition = value;
                    Notify("TouchCondition");
                }
            }
        }

        public int SlicedType
        {
            get { return this._SlicedType; }
            set
            {
                if (this._SlicedType != value)
                {
                    _SlicedType = value;
                    Notify("SlicedType");
                }
            }
        }

        public string SetPRIADJ
        {
            get { return this._SetPRIADJ; }
            set
            {
                if (this._SetPRIADJ != value)
                {
                    this._SetPRIADJ = value;
                    Notify("SetPRIADJ");
                }
            }
        }

        /// <summary>
        /// Also re-runs SetBtnEnable on each change.
        /// </summary>
        public string UserKey3
        {
            get { return this._UserKey3; }
            set
            {
                if (this._UserKey3 != value)
                {
                    this._UserKey3 = value;
                    Notify("UserKey3");
                    this.SetBtnEnable();
                }
            }
        }


        public string UserKey1
        {
            get { return this._UserKey1; }
            set
            {
                if (this._UserKey1 != value)
                {
                    this._UserKey1 = value;
                    Notify("UserKey1");
                }
            }
        }

        /// <summary>
        /// Usually filled by Common.GetSymbolAB in the constructor. The setter only stores and
        /// notifies, without re-deriving Product or ProductName.
        /// </summary>
        public string SymbolA
        {
            get { return this._SymbolA; }
            set
            {
                if (this._SymbolA != value)
                {
                    this._SymbolA = value;


                    Notify("SymbolA");

                }
            }

        }

        public string SymbolB
        {
            get { return this._SymbolB; }
            set
            {
                if (this._SymbolB != value)
                {
                    this._SymbolB = value;
                    Notify("SymbolB");

                }


            }
        }

        public string SpreadType
        {
            get { return this._SpreadType; }
            set
            {
                if (this._SpreadType != value)
                {
                    this._SpreadType = value;
                    Notify("SpreadType");
                }
            }
        }

        public string SpreadTypeString
        {
            get { return this._SpreadTypeString; }
            set
            {
                if (this._SpreadTypeString != value)
                {
                    this._SpreadTypeString = value;
                    Notify("SpreadTypeString");
                }
            }
        }

        /// <summary>
        /// The setter compares collection references, so assigning the same instance raises
        /// nothing, and edits inside the collection raise only the collection's own events.
        /// </summary>
        public ObservableCollection<ReportData> DetailData
        {
            get { return this._DetailData; }
            set
            {
                if (this._DetailData != value)
                {
                    this._DetailData = value;
                    Notify("DetailData");
                }
            }
        }
        #endregion
    }
}
