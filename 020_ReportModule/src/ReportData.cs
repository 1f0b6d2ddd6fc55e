/*
 * Wraps one order execution report as a bindable grid row. The constructor copies each field of an
 * ExecutionReport. UpdateData later copies a subset from a newer report through the property
 * setters, and because each setter compares before it assigns, only values that actually differ
 * raise PropertyChanged. Enable flags for the cancel, market, park and activate buttons are
 * derived from ExecType, LeavesQty and Symbol by SetButtonEnable. It runs once at construction and
 * again whenever LeavesQty or ExecType changes. The String2 properties return an empty string in
 * place of a formatted price whenever the matching numeric price is zero or negative.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine;

namespace ReportModule
{
    /// <summary>
    /// PropertyChanged is raised by hand with literal property names, so renaming a property means
    /// changing every Notify string that refers to it, including the derived names announced from
    /// other setters.
    /// </summary>
    public class ReportData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name only when something has subscribed; with no
        /// subscribers the call does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Backing fields are assigned directly in the constructor, so building a row raises no
        /// change notifications and does not trigger SetButtonEnable once per field.
        /// </summary>
        private string _BrokerID;
        private string _Account;
        private string _ShowAccount;
        private string _ProductName;
        private string _Exchange;
        private string _Symbol;
        private int _Side;
        private string _BuySell;
        private int _OrderQty;
        private int _SendQty;
        private int _CumQty;
        private int _LeavesQty;
        private int _OriginalQty;
        private long _Price;
        private string _PriceString;
        private long _AvgPrice;
        private string _AvgPriceString;
        private long _StopPrice;
        private string _StopPriceString;
        private long _TouchPrice;
        private string _TouchPriceString;
        private long _StrikePrice;
        private string _StrikePriceString;
        private int _TimeInForce;
        private string _TimeInForceString;
        private OrderType _OrderType;
        private string _OrderTypeString;
        private string _PositionEffectString;
        private string _Status;
        private int _ExecType;
        private string _ExecTypeTextString;
        private string _Date;
        private string _Time;
        private string _ReportID;
        private string _OrderID;
        private string _GrpOrdType;
        private string _GrpOrdTypeString;
        private GroupOrderType _GroupOrderType;
        private bool _CancelBtnEnable;
        private bool _MarketBtnEnable;
        private bool _ParkBtnEnable;
        private bool _ActivateBtnEnable;

        private int _ColorSide; //손익표시색상 구분용

        /// <summary>
        /// Starts as true, so a new row is expanded until the property is set to false.
        /// </summary>
        private bool _bIsExpanded = true;
        public bool bIsExpanded
        {
            get { return this._bIsExpanded; }
            set
            {
                if (this._bIsExpanded == value) return;
                this._bIsExpanded = value;
                Notify("bIsExpanded");
            }
        }

        /// <summary>
        /// Copies every report field into the backing fields before any derived state is computed,
        /// because the steps below read ExecType, LeavesQty, Symbol and Side.
        /// </summary>
        public ReportData(ExecutionReport report)
        {
            this._BrokerID = report.BrokerID;
            this._Account = report.Account;
            this._ShowAccount = report.ShowAccount;
            this._ProductName = report.ProductName;
            this._Exchange = report.Exchange;
            this._Symbol = report.Symbol;
            this._Side = report.Side;
            this._BuySell = report.BuySell;
            this._OrderQty = report.OrderQty;
            this._SendQty = report.SendQty;
            this._CumQty = report.CumQty;
            this._LeavesQty = report.LeavesQty;
            this._OriginalQty = report.OriginalQty;
            this._Price = report.Price;
            this._PriceString = report.PriceString;
            this._AvgPrice = report.AvgPrice;
            this._AvgPriceString = report.AvgPriceString;
            this._StopPrice = report.StopPrice;
            this._StopPriceString = report.StopPriceString;
            this._TouchPrice = report.TouchPrice;
            this._TouchPriceString = report.TouchPriceString;
            this._StrikePrice = report.StrikePrice;
            this._StrikePriceString = report.StrikePriceString;
            this._TimeInForce = report.TimeInForce;
            this._TimeInForceString = report.TimeInForceString;
            this._OrderType = report.OrderType;
            this._OrderTypeString = report.OrderTypeString;
            this._PositionEffectString = report.PositionEffectString;
            this._Status = report.Status;
            this._ExecType = report.ExecType;
            this._ExecTypeTextString = report.ExecTypeTextString;
            this._Date = report.TransactDate;
            this._Time = report.TransactTime;
            this._ReportID = report.ReportID;
            this._OrderID = report.OrderID;
            this._GrpOrdType = report.GrpOrdType;
            this._GrpOrdTypeString = report.GrpOrdTypeString;
            this._GroupOrderType = report.GroupOrderType;

            // When GrpOrdType is exactly "71", five display strings are emptied after being
            // copied; the numeric and enum values they come from are kept. UpdateData does not
            // repeat this check, so a later update assigns these strings from the new report.
            if (this._GrpOrdType == "71")
            {
                this._TimeInForceString = "";
                this._OrderTypeString = "";
                this._BuySell = "";
                this._Status = "";
                this._PositionEffectString = "";
            }
            // Must run after the field copy above, since it reads ExecType, LeavesQty and Symbol
            // through their getters.
            SetButtonEnable();

            // ColorSide is taken from Side only here: Side 1 gives 3, Side 2 gives 4, and any
            // other Side leaves it at 0. UpdateData never changes Side, so ColorSide is not
            // recomputed later.
            if (this._Side == 1) this.ColorSide = 3;
            else if (this._Side == 2) this.ColorSide = 4; 
        }

        public string RowTitle
        {
            get { return null; }
            set
            {
            }
        }
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (this._BrokerID == value) return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        } 
        public string Account
        {
            get { return _Account; }
            set
            {
                if (this._Account == value) return;
                _Account = value;
                Notify("Account");
            }
        } 
        public string ShowAccount
        {
            get { return this._ShowAccount; }
            set
            {
                if (this._ShowAccount == value) return;
                _ShowAccount = value;
                Notify("ShowAccount");
            }
        } 
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (this._ProductName == value) return;
                _ProductName = value;
                Notify("ProductName");
            }
        } 
        public string Exchange
        {
            get { return _Exchange; }
            set
            {
                if (this._Exchange == value) return;
                _Exchange = value;
                Notify("Exchange");
            }
        } 
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (this._Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        } 
        public int Side
        {
            get { return _Side; }
            set
            {
                if (this._Side == value) return;
                _Side = value;
                Notify("Side");
            }
        } 
        public string BuySell
        {
            get { return _BuySell; }
            set
            {
                if (this._BuySell == value) return;
                _BuySell = value;
                Notify("BuySell");
            }
        } 
        public int OrderQty
        {
            get { return _OrderQty; }
            set
            {
                if (this._OrderQty == value) return;
                _OrderQty = value;
                Notify("OrderQty");
            }
        } 
        public int SendQty
        {
            get { return _SendQty; }
            set
            {
                if (this._SendQty == value) return;
                _SendQty = value;
                Notify("SendQty");
            }
        } 
        public int CumQty
        {
            get { return _CumQty; }
            set
            {
                if (this._CumQty == value) return;
                _CumQty = value;
                Notify("CumQty");
            }
        } 
        /// <summary>
        /// Remaining quantity feeds the button rules, so a changed LeavesQty recomputes every
        /// enable flag; an equal value returns early and leaves the flags as they are.
        /// </summary>
        public int LeavesQty
        {
            get { return _LeavesQty; }
            set
            {
                if (this._LeavesQty == value) return;
                _LeavesQty = value;
                Notify("LeavesQty");
                SetButtonEnable();
            }
        } 
        public int OriginalQty
        {
            get { return _OriginalQty; }
            set
            {
                if (this._OriginalQty == value) return;
                _OriginalQty = value;
                Notify("OriginalQty");
            }
        } 
        public long Price
        {
            get { return _Price; }
            set
            {
                if (this._Price == value) return;
                _Price = value;
                Notify("Price");
            }
        } 
        public string PriceString
        {
            get { return _PriceString; }
            set
            {
                if (this._PriceString == value) return;
                _PriceString = value;
                Notify("PriceString");
                // PriceString2 returns this string, so its binding is refreshed here as well. The
                // Price setter announces only Price, so PriceString2 is re-read when PriceString
                // changes.
                Notify("PriceString2");
            }
        } 
        /// <summary>
        /// Hides the formatted price while Price is zero or negative: with Price 0 this returns an
        /// empty string whatever PriceString holds. With a positive Price it returns PriceString
        /// unchanged.
        /// </summary>
        public string PriceString2
        {
            get
            {
                if (this.Price <= 0) return "";
                else return this.PriceString;
            }
            set
            {
            }
        }
        public long AvgPrice
        {
            get { return _AvgPrice; }
            set
            {
                if (this._AvgPrice == value) return;
                _AvgPrice = value;
                Notify("AvgPrice");
                // AvgPriceString2 depends on both AvgPrice and AvgPriceString, so a change to
                // either one announces it.
                Notify("AvgPriceString2");
            }
        } 
        public string AvgPriceString
        {
            get { return _AvgPriceString; }
            set
            {
                if (this._AvgPriceString == value) return;
                _AvgPriceString = value;
                Notify("AvgPriceString");
                Notify("AvgPriceString2");
            }
        }
        /// <summary>
        /// Returns an empty string while AvgPrice is 0 or below, otherwise AvgPriceString.
        /// </summary>
        public string AvgPriceString2
        {
            get
            {
                if (this.AvgPrice <= 0) return "";
                else return AvgPriceString;
            }
            set
            {
            }
        }
        public long StopPrice
        {
            get { return _StopPrice; }
            set
            {
                if (this._StopPrice == value) return;
                _StopPrice = value;
                Notify("StopPrice");
                // StopPriceString2 reads StopPrice, so a changed stop price also announces the
                // derived string.
                Notify("StopPriceString2");
            }
        } 
        public string StopPriceString
        {
            get { return _StopPriceString; }
            set
            {
                if (this._StopPriceString == value) return;
                _StopPriceString = value;
                Notify("StopPriceString");
                Notify("StopPriceString2");
            }
        } 
        /// <summary>
        /// Follows the same rule as AvgPriceString2: StopPrice at or below 0 yields an empty
        /// string.
        /// </summary>
        public string StopPriceString2
        {
            get
            {
                if (this.StopPrice <= 0) return "";
                else return StopPriceString;
            }
            set
            {
            }
        }
        public long TouchPrice
        {
            get { return _TouchPrice; }
            set
            {
                if (this._TouchPrice == value) return;
                _TouchPrice = value;
                Notify("TouchPrice");
            }
        } 
        public string TouchPriceString
        {
            get { return _TouchPriceString; }
            set
            {
                if (this._TouchPriceString == value) return;
                _TouchPriceString = value;
                Notify("TouchPriceString");
            }
        } 
        public long StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                if (this._StrikePrice == value) return;
                _StrikePrice = value;
                Notify("StrikePrice");
            }
        } 
        public string StrikePriceString
        {
            get { return _StrikePriceString; }
            set
            {
                if (this._StrikePriceString == value) return;
                _StrikePriceString = value;
                Notify("StrikePriceString");
            }
        } 
        public int TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (this._TimeInForce == value) return;
                _TimeInForce = value;
                Notify("TimeInForce");
            }
        } 
        public string TimeInForceString
        {
            get { return _TimeInForceString; }
            set
            {
                if (this._TimeInForceString == value) return;
                _TimeInForceString = value;
                Notify("TimeInForceString");
            }
        } 
        public OrderType OrderType
        {
            get { return _OrderType; }
            set
            {
                if (this._OrderType == value) return;
                _OrderType = value;
                Notify("OrderType");
            }
        } 
        public string OrderTypeString
        {
            get { return _OrderTypeString; }
            set
            {
                if (this._OrderTypeString == value) return;
                _OrderTypeString = value;
                Notify("OrderTypeString");
            }
        } 
        public string PositionEffectString
        {
            get { return _PositionEffectString; }
            set
            {
                if (this._PositionEffectString == value) return;
                _PositionEffectString = value;
                Notify("PositionEffectString");
            }
        } 
        public string Status
        {
            get { return _Status; }
            set
            {
                if (this._Status == value) return;
                _Status = value;
                Notify("Status");
            }
        } 
        public int ExecType
        {
            get { return _ExecType; }
            set
            {
                if (this._ExecType == value) return;
                _ExecType = value;
                Notify("ExecType");
                // ExecType drives most of the button rules, so a changed value recomputes all four
                // enable flags right after the change is announced.
                SetButtonEnable();                
            }
        } 
        public string ExecTypeTextString
        {
            get { return _ExecTypeTextString; }
            set
            {
                if (this._ExecTypeTextString == value) return;
                _ExecTypeTextString = value;
                Notify("ExecTypeTextString");
            }
        } 
        public string Date
        {
            get { return _Date; }
            set
            {
                if (this._Date == value) return;
                _Date = value;
                Notify("Date");
            }
        } 
        public string Time
        {
            get { return _Time; }
            set
            {
                if (this._Time == value) return;
                _Time = value;
                Notify("Time");
            }
        } 
        public string ReportID
        {
            get { return _ReportID; }
            set
            {
                if (this._ReportID == value) return;
                _ReportID = value;
                Notify("ReportID");
            }
        } 
        public string OrderID
        {
            get { return _OrderID; }
            set
            {
                if (this._OrderID == value) return;
                _OrderID = value;
                Notify("OrderID");
            }
        } 
        public string GrpOrdType
        {
            get { return _GrpOrdType; }
            set
            {
                if (this._GrpOrdType == value) return;
                _GrpOrdType = value;
                Notify("GrpOrdType");
            }
        } 
        public string GrpOrdTypeString
        {
            get { return _GrpOrdTypeString; }
            set
            {
                if (this._GrpOrdTypeString == value) return;
                _GrpOrdTypeString = value;
                Notify("GrpOrdTypeString");
            }
        } 
        public GroupOrderType GroupOrderType
        {
            get { return _GroupOrderType; }
            set
            {
                if (this._GroupOrderType == value) return;
                _GroupOrderType = value;
                Notify("GroupOrderType");
            }
        } 
        public bool CancelBtnEnable
        {
            get { return _CancelBtnEnable; }
            set
            {
                if (this._CancelBtnEnable == value) return;
                _CancelBtnEnable = value;
                Notify("CancelBtnEnable");
            }
        } 
        public bool MarketBtnEnable
        {
            get { return _MarketBtnEnable; }
            set
            {
                if (this._MarketBtnEnable == value) return;
                _MarketBtnEnable = value;
                Notify("MarketBtnEnable");
            }
        } 
        public bool ParkBtnEnable
        {
            get { return _ParkBtnEnable; }
            set
            {
                if (this._ParkBtnEnable == value) return;
                _ParkBtnEnable = value;
                Notify("ParkBtnEnable");
            }
        } 
        public bool ActivateBtnEnable
        {
            get { return _ActivateBtnEnable; }
            set
            {
                if (this._ActivateBtnEnable == value) return;
                _ActivateBtnEnable = value;
                Notify("ActivateBtnEnable"); 
            }
        }
        public Int32 ColorSide
        {
            get { return _ColorSide; }
            set
            {
                if (this._ColorSide == value) return;
                _ColorSide = value;
                Notify("ColorSide");
            }
        }

        /// <summary>
        /// Not filled from ExecutionReport by the constructor or by UpdateData; it changes only
        /// through this setter.
        /// </summary>
        string _GroupSymbol;
        public string GroupSymbol
        {
            get { return _GroupSymbol; }
            set
            {
                if (this._GroupSymbol == value) return;
                _GroupSymbol = value;
                Notify("GroupSymbol");
            }
        } 

        bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (this._IsSelected == value) return;
                _IsSelected = value;
                Notify("IsSelected");
            }
        } 


        /// <summary>
        /// While true, UpdateData leaves GroupOrderType as it is instead of taking the value from
        /// the incoming report.
        /// </summary>
        bool _IsChanged;
        public bool IsChanged
        {
            get { return _IsChanged; }
            set
            {
                if (this._IsChanged == value) return;
                _IsChanged = value;
                Notify("IsChanged");
            }
        }


        //종목 그룹핑 자동매매
        string _GroupMaster;
        public string GroupMaster
        {
            get { return _GroupMaster; }
            set {
                if (this._GroupMaster == value) return;
                _GroupMaster = value;
                Notify("GroupMaster");
            }
        }

        string _GroupSlaver;
        public string GroupSlaver
        {
            get { return _GroupSlaver; }
            set
            {
                if (this._GroupSlaver == value) return;
                _GroupSlaver = value;
                Notify("GroupSlaver");
            }
        }

        /// <summary>
        /// Recomputes the four button flags in a fixed order. The first step sets Market and Cancel
        /// both ways, and the later steps mostly switch flags off, so moving a step can change the
        /// result. Each assignment goes through a setter, so only flags that actually change are
        /// announced.
        /// </summary>
        private void SetButtonEnable()
        {
            // An ExecType in this list turns Market and Cancel off; any other value turns both on.
            // For example, ExecType 31 is not in the list, so both start as true before the next
            // step.
            if ((new int[] { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 }).Contains(this.ExecType))
            {
                this.MarketBtnEnable = false;
                this.CancelBtnEnable = false;
            }
            else
            {
                this.MarketBtnEnable = true;
                this.CancelBtnEnable = true;
            }

            // ExecType 31 then enables Activate and turns Park and Market off, leaving Cancel as
            // set above. ExecType 13 enables Park and keeps Market from the previous step. Any
            // other value turns Activate and Park off.
            if (this.ExecType == 31)//parked 주문은 Activate 버튼 표시
            {
                this.ActivateBtnEnable = true;
                this.ParkBtnEnable = false;
                this.MarketBtnEnable = false;
            }
            else if (this.ExecType == 13)//대기 주문은 Parking 버튼 표시
            {
                this.ActivateBtnEnable = false;
                this.ParkBtnEnable = true;
            }
            else
            {
                this.ActivateBtnEnable = false;
                this.ParkBtnEnable = false;
            }

            // Overrides the steps above: with nothing left, Market and Cancel are off. For
            // example, ExecType 13 with LeavesQty 0 ends with Park true but Market and Cancel
            // false.
            if (this.LeavesQty <= 0)
            {
                this.MarketBtnEnable = false;
                this.CancelBtnEnable = false;
            }

            // Applies only to symbols with this prefix. If GetBondsType returns a non-empty
            // string, Market is turned off and the method returns before the quantity check.
            // Otherwise a LeavesQty that is not a multiple of 100 turns Market off: 250 leaves 50,
            // so Market goes off, while 300 leaves Market as set earlier.
            if (this.Symbol.StartsWith("TC.S."))
            {
                if (TCoreAPI.Util.GetBondsType(this.Symbol) != "")
                {
                    this.MarketBtnEnable = false;
                    return;
                }
                if (this.LeavesQty % 100 != 0)
                {
                    this.MarketBtnEnable = false;
                }
            }
        }

        /// <summary>
        /// Refreshes the changeable fields from a newer report through the setters. BrokerID,
        /// Account, ShowAccount, ProductName, Exchange, Symbol, Side, StrikePrice, ReportID and
        /// GrpOrdType are not refreshed here. LeavesQty is assigned before ExecType, and each
        /// reruns SetButtonEnable only when its own value changes. If both change, the second run
        /// already sees the new LeavesQty, so the flags end up matching both new values.
        /// </summary>
        public void UpdateData(ExecutionReport report)
        {
            this.OrderQty = report.OrderQty;
            this.SendQty = report.SendQty;
            this.CumQty = report.CumQty;
            this.LeavesQty = report.LeavesQty;
            this.OriginalQty = report.OriginalQty;
            this.Price = report.Price;
            this.PriceString = report.PriceString;
            this.AvgPrice = report.AvgPrice;
            this.AvgPriceString = report.AvgPriceString;
            this.StopPrice = report.StopPrice;
            this.StopPriceString = report.StopPriceString;
            this.TouchPrice = report.TouchPrice;
            this.TouchPriceString = report.TouchPriceString;

            this.TimeInForce = report.TimeInForce;
            this.TimeInForceString = report.TimeInForceString;
            this.OrderType = report.OrderType;
            this.OrderTypeString = report.OrderTypeString;
            this.PositionEffectString = report.PositionEffectString;
            this.Status = report.Status;
            this.ExecType = report.ExecType;
            this.ExecTypeTextString = report.ExecTypeTextString;
            this.Date = report.TransactDate;
            this.Time = report.TransactTime;
            this.OrderID = report.OrderID;

            // A GroupOrderType changed on the row is kept while IsChanged is true; only an
            // unchanged row takes the report's value.
            if (!IsChanged) this.GroupOrderType = report.GroupOrderType;

            this.GrpOrdTypeString = report.GrpOrdTypeString;
        }
    }
}
