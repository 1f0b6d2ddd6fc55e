/*
 * Holds one order report as a bindable row. Each field setter goes through Prism's SetProperty so
 * bound views update when a value changes. A few read-only getters derive button states and
 * display text from ExecType, the quantities, BSType and WPF resource texts. Reports can also form
 * a tree through Parent and Children: setting bIsExpanded or bIsVisible cascades visibility down
 * the subtree, and VisibleDescendants flattens the visible part in display order. The key builders
 * at the end combine exchange, symbol, broker and account into formatted lookup strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Prism.Mvvm;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// SetProperty stores the value and raises PropertyChanged only when the new value differs from
    /// the old one under the type's default equality, so assigning the same value again is silent.
    /// </summary>
    public class ExecutionReport : BindableBase, IReportTemplate, IHierarchyData<ExecutionReport>
    {
        /// <summary>
        /// Defaults to GroupOrderType.Normal, so a report that never has this set reads as a normal
        /// order.
        /// </summary>
        private GroupOrderType _GroupOrderType = GroupOrderType.Normal;
        public GroupOrderType GroupOrderType
        {
            get { return _GroupOrderType; }
            set
            {
                SetProperty(ref _GroupOrderType, value);
            }
        }
        private string _GroupBrokerId;
        public string GroupBrokerId
        {
            get { return _GroupBrokerId; }
            set
            {
                SetProperty(ref _GroupBrokerId, value);
            }
        }
        private string _GroupAccount;
        public string GroupAccount
        {
            get { return _GroupAccount; }
            set
            {
                SetProperty(ref _GroupAccount, value);
            }
        }
        /// <summary>
        /// Starts true; nothing in this class changes it, so only callers set it.
        /// </summary>
        private bool _IsLast = true;
        public bool IsLast
        {
            get { return _IsLast; }
            set
            {
                SetProperty(ref _IsLast, value);
            }
        }

        private string _TransactDate;
        public string TransactDate
        {
            get { return _TransactDate; }
            set
            {
                SetProperty(ref _TransactDate, value);
            }
        }
        private string _TransactTime;
        public string TransactTime
        {
            get { return _TransactTime; }
            set
            {
                SetProperty(ref _TransactTime, value);
            }
        }
        /// <summary>
        /// Stored on its own; nothing here derives it from TransactDate and TransactTime or keeps
        /// the three in step.
        /// </summary>
        private DateTime _TransactDateTime;
        public DateTime TransactDateTime
        {
            get { return _TransactDateTime; }
            set
            {
                SetProperty(ref _TransactDateTime, value);
            }
        }

        private string _Group;
        public string Group
        {
            get { return _Group; }
            set
            {
                SetProperty(ref _Group, value);
            }
        }

        private string _SlicedType;
        public string SlicedType
        {
            get { return _SlicedType; }
            set
            {
                SetProperty(ref _SlicedType, value);
            }
        }

        private string _DiscloseQty;
        public string DiscloseQty
        {
            get { return _DiscloseQty; }
            set
            {
                SetProperty(ref _DiscloseQty, value);
            }
        }

        private long _TouchPrice;
        public long TouchPrice
        {
            get { return _TouchPrice; }
            set
            {
                SetProperty(ref _TouchPrice, value);
            }
        }

        /// <summary>
        /// Set independently of TouchPrice; the string is not formatted from the number in this
        /// class, and the same holds for the other long and string price pairs below.
        /// </summary>
        private string _TouchPriceString;
        public string TouchPriceString
        {
            get { return _TouchPriceString; }
            set
            {
                SetProperty(ref _TouchPriceString, value);
            }
        }

        /// <summary>
        /// Plain auto-property: unlike the fields around it, changing it raises no PropertyChanged,
        /// so views bound to it won't refresh.
        /// </summary>
        public bool IsRecoveredReport { get; set; }
        #region interface IOrderReport

        private string _OrderID;
        public string OrderID
        {
            get { return _OrderID; }
            set
            {
                SetProperty(ref _OrderID, value);
            }
        }

        private string _key;
        /// <summary>
        /// ToReportKey returns this value unchanged, so it serves as the report's lookup key, and a
        /// null Key gives a null report key.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set
            {
                SetProperty(ref _key, value);
            }
        }

        private string _BrokerID;
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                SetProperty(ref _BrokerID, value);
            }
        }

        private string _Account;
        public string Account
        {
            get { return _Account; }
            set
            {
                SetProperty(ref _Account, value);
            }
        }

        private string _AccountName;
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                SetProperty(ref _AccountName, value);
            }
        }

        private string _ShowAccount;
        public string ShowAccount
        {
            get { return _ShowAccount; }
            set
            {
                SetProperty(ref _ShowAccount, value);
            }
        }


        private string _ReportID;
        public string ReportID
        {
            get { return _ReportID; }
            set
            {
                SetProperty(ref _ReportID, value);
            }
        }

        private string _Symbol;
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                SetProperty(ref _Symbol, value);
            }
        }

        private SymbolType _SymbolType;
        public SymbolType SymbolType
        {
            get { return _SymbolType; }
            set
            {
                SetProperty(ref _SymbolType, value);
            }
        }

        private string _Exchange;
        public string Exchange
        {
            get { return _Exchange; }
            set
            {
                SetProperty(ref _Exchange, value);
            }
        }

        private long _Price;
        public long Price
        {
            get { return _Price; }
            set
            {
                SetProperty(ref _Price, value);
            }
        }

        private string _PriceString;
        public string PriceString
        {
            get { return _PriceString; }
            set
            {
                SetProperty(ref _PriceString, value);
            }
        }

        private long _StrikePrice;
        public long StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                SetProperty(ref _StrikePrice, value);
            }
        }

        private string _StrikePriceString;
        public string StrikePriceString
        {
            get { return _StrikePriceString; }
            set
            {
                SetProperty(ref _StrikePriceString, value);
            }
        }

        private bool _IsBondType;
        public bool IsBondType
        {
            get { return _IsBondType; }
            set
            {
                SetProperty(ref _IsBondType, value);
            }
        }

        /// <summary>
        /// ExecType values for which the change, cancel and market actions are disabled; Contains
        /// does a linear scan over these eleven entries.
        /// </summary>
        private readonly int[] _cantModifystatus = new int[] { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };
        public bool ChangeBtnEnable
        {
            get
            {
                // Example: OrderQty 10 with ExecType 4 gives true, while OrderQty 10 with ExecType
                // 5, or OrderQty 0 with any ExecType, gives false.
                if (OrderQty <= 0 || _cantModifystatus.Contains(ExecType)) return false;
                else return true;
            }
        }

        public bool CancelBtnEnable
        {
            get
            {
                // Same rule as ChangeBtnEnable but tested on LeavesQty, so an order whose
                // remaining quantity is 0 can't be cancelled even when OrderQty is positive.
                if (LeavesQty <= 0 || _cantModifystatus.Contains(ExecType)) return false;
                else return true;
            }
        }

        public bool MarketBtnEnable
        {
            get
            {
                // Computed exactly as CancelBtnEnable; none of these three getters is announced
                // when OrderQty or LeavesQty change.
                if (LeavesQty <= 0 || _cantModifystatus.Contains(ExecType)) return false;
                else return true;
            }
        }

        private OrderType _OrderType;
        public OrderType OrderType
        {
            get { return _OrderType; }
            set
            {
                SetProperty(ref _OrderType, value);
            }
        }

        private BSType _BSType;
        public BSType BSType
        {
            get { return _BSType; }
            set
            {
                SetProperty(ref _BSType, value);
                // BuySell is computed from BSType, so it is announced here for bound views; this
                // line runs even when SetProperty found no change.
                RaisePropertyChanged("BuySell");
            }
        }

        public string BuySell
        {
            // Buy gives the resource text for TradeReport.k30 followed by a full-width space, Sell
            // gives a full-width space followed by the text for TradeReport.k31, and any other
            // side returns an empty string without touching WPF resources.
            get { return (BSType == BSType.Buy) ? FindText("TradeReport.k30") + "　" : (BSType == BSType.Sell) ? "　" + FindText("TradeReport.k31") : ""; }
        }

        public string PositionEffectString
        {
            // Symbol must be set before this is read, because StartsWith is called on the raw
            // field and a null value throws. Symbols with the TC.S. prefix get an empty string.
            // Otherwise a non-negative OpenClose looks up PositionEffect.k plus the PositionEffect
            // number (PositionEffect 2 reads PositionEffect.k2), and a negative one shows a dash.
            get { return _Symbol.StartsWith("TC.S.") ? "" : (OpenClose >= 0) ? FindText("PositionEffect.k" + PositionEffect) : "-"; }
        }

        /// <summary>
        /// The application's resource text for a key (Application.Current.FindResource). Kept in
        /// its own method so that the getters above reach WPF only on the paths that read a text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FindText(string key)
        {
            // FindResource throws when no resource has the key, and Application.Current is null
            // outside a running WPF application, so both must be in place before a text is read.
            return Application.Current.FindResource(key).ToString();
        }


        private string _OrderTypeString;
        public string OrderTypeString
        {
            get { return _OrderTypeString; }
            set
            {
                SetProperty(ref _OrderTypeString, value);
            }
        }

        private int _OrderQty;
        public int OrderQty
        {
            get { return _OrderQty; }
            set
            {
                SetProperty(ref _OrderQty, value);
            }
        }

        private int _SendQty;
        public int SendQty
        {
            get { return _SendQty; }
            set
            {
                SetProperty(ref _SendQty, value);
            }
        }
        private int _CumQty;
        public int CumQty
        {
            get { return _CumQty; }
            set
            {
                SetProperty(ref _CumQty, value);
            }
        }
        /// <summary>
        /// Computed on each read with no change notification, so a view shows a new OrderQty or
        /// SendQty here only when it reads the property again.
        /// </summary>
        public string OrderQtyString { get { return OrderQty.ToString(); } }
        public string SendQtyString { get { return SendQty.ToString(); } }

        private int _LeavesQty;
        public int LeavesQty
        {
            get { return _LeavesQty; }
            set
            {
                SetProperty(ref _LeavesQty, value);
            }
        }


        private int _OriginalQty;
        public int OriginalQty
        {
            get { return _OriginalQty; }
            set
            {
                SetProperty(ref _OriginalQty, value);
            }
        }

        private long _AvgPrice;
        public long AvgPrice
        {
            get { return _AvgPrice; }
            set
            {
                SetProperty(ref _AvgPrice, value);
            }
        }

        private string _AvgPriceString;
        public string AvgPriceString
        {
            get { return _AvgPriceString; }
            set
            {
                SetProperty(ref _AvgPriceString, value);
            }
        }

        private OpenCloseType _OpenClose;
        public OpenCloseType OpenClose
        {
            get { return _OpenClose; }
            set
            {
                SetProperty(ref _OpenClose, value);
            }
        }

        private int _PositionEffect;
        public int PositionEffect
        {
            get { return _PositionEffect; }
            set
            {
                SetProperty(ref _PositionEffect, value);
            }
        }

        private int _TimeInForce;
        public int TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                SetProperty(ref _TimeInForce, value);
            }
        }
        private int _ExecType;
        public int ExecType
        {
            get { return _ExecType; }
            set
            {
                SetProperty(ref _ExecType, value);
                // IsActive depends on ExecType through CancelBtnEnable, so it is announced here;
                // ChangeBtnEnable, CancelBtnEnable and MarketBtnEnable get no such notice.
                RaisePropertyChanged("IsActive");
            }
        }

        private OrderState _OrderState;
        public OrderState OrderState
        {
            get { return _OrderState; }
            set
            {
                SetProperty(ref _OrderState, value);
            }
        }

        private string _Message;
        public string Message
        {
            get { return _Message; }
            set
            {
                SetProperty(ref _Message, value);
            }
        }

        private bool _IsMultiLegs;
        public bool IsMultiLegs
        {
            get { return _IsMultiLegs; }
            set
            {
                SetProperty(ref _IsMultiLegs, value);
            }
        }

        private int _ErrorCode;
        public int ErrorCode
        {
            get { return _ErrorCode; }
            set
            {
                SetProperty(ref _ErrorCode, value);
            }
        }

        private string _ExecTypeText;
        public string ExecTypeText
        {
            get { return _ExecTypeText; }
            set
            {
                SetProperty(ref _ExecTypeText, value);
            }
        }

        private string _ExecTypeTextString;
        public string ExecTypeTextString
        {
            get { return _ExecTypeTextString; }
            set
            {
                SetProperty(ref _ExecTypeTextString, value);
            }
        }

        private string _ProductName;
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                SetProperty(ref _ProductName, value);
            }
        }

        private string _GrpAccOrdType;
        public string GrpAccOrdType
        {
            get { return _GrpAccOrdType; }
            set
            {
                SetProperty(ref _GrpAccOrdType, value);
            }
        }

        private string _GrpAccOrdTypeString;
        public string GrpAccOrdTypeString
        {
            get { return _GrpAccOrdTypeString; }
            set
            {
                SetProperty(ref _GrpAccOrdTypeString, value);
            }
        }

        private string _GrpOrdType;
        public string GrpOrdType
        {
            get { return _GrpOrdType; }
            set
            {
                SetProperty(ref _GrpOrdType, value);
            }
        }

        private string _GrpOrdTypeString;
        public string GrpOrdTypeString
        {
            get { return _GrpOrdTypeString; }
            set
            {
                SetProperty(ref _GrpOrdTypeString, value);
            }
        }
        private string _TouchCondition;
        public string TouchCondition
        {
            get { return _TouchCondition; }
            set
            {
                SetProperty(ref _TouchCondition, value);
            }
        }
        private string _Strategy;
        public string Strategy
        {
            get { return _Strategy; }
            set
            {
                SetProperty(ref _Strategy, value);
            }
        }
        private string _UserKey1;
        public string UserKey1
        {
            get { return _UserKey1; }
            set
            {
                SetProperty(ref _UserKey1, value);
            }
        }
        private string _Status;
        public string Status
        {
            get { return _Status; }
            set
            {
                SetProperty(ref _Status, value);
            }
        }

        private long _StopPrice;
        public long StopPrice
        {
            get { return _StopPrice; }
            set
            {
                SetProperty(ref _StopPrice, value);
            }
        }

        private string _StopPriceString;
        public string StopPriceString
        {
            get { return _StopPriceString; }
            set
            {
                SetProperty(ref _StopPriceString, value);
            }
        }

        private string _Synthetic;
        public string Synthetic
        {
            get { return _Synthetic; }
            set
            {
                SetProperty(ref _Synthetic, value);
            }
        }

        private int _Side;
        public int Side
        {
            get { return _Side; }
            set
            {
                SetProperty(ref _Side, value);
            }
        }

        private bool _IsHidden;
        public bool IsHidden
        {
            get { return _IsHidden; }
            set
            {
                SetProperty(ref _IsHidden, value);
            }
        }
        public bool IsActive
        {
            get
            {
                // Mirrors CancelBtnEnable: true when LeavesQty is positive and ExecType is not in
                // the disabled list.
                if (CancelBtnEnable) return true;
                else return false;
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                SetProperty(ref _IsSelected, value);
            }
        }

        private int _DisplayDigit;
        public int DisplayDigit
        {
            get { return _DisplayDigit; }
            set
            {
                SetProperty(ref _DisplayDigit, value);
            }
        }
        // 拆單 Row 0 標題
        public string RowTitle
        {
            // Always reads as empty and the setter discards the value, so a two-way binding can't
            // store anything here; WorkingQty and ExecutedQty below behave the same way.
            get { return string.Empty; }
            set
            {
            }
        }

        // 拆單 Row 0 委託量
        public string WorkingQty
        {
            get { return string.Empty; }
            set
            {
            }
        }

        // 拆單 Row 0 成交量
        public string ExecutedQty
        {
            get { return string.Empty; }
            set
            {
            }
        }

        private string _TimeInForceString;
        public string TimeInForceString
        {
            get { return _TimeInForceString; }
            set
            {
                SetProperty(ref _TimeInForceString, value);
            }
        }

        /// <summary>
        /// Starts as an empty list rather than null. Adding to or removing from the list raises
        /// nothing; only assigning a different list through the setter does.
        /// </summary>
        private List<string> _SubIds = new List<string>();
        public List<string> SubIds
        {
            get
            {
                return _SubIds;
            }
            set
            {
                SetProperty(ref _SubIds, value);
            }
        }
        #endregion

        #region Hierarchy Data
        /// <summary>
        /// A public field given a fresh Guid when each instance is created, so two reports carrying
        /// the same data still hold different values.
        /// </summary>
        public Guid tempguid = Guid.NewGuid();

        private ObservableCollection<FilledReport> _DetailData = new ObservableCollection<FilledReport>();

        #region 屬性
        private ExecutionReport _parent;
        /// <summary>
        /// Setting Parent does not add this report to the parent's Children; callers keep both
        /// sides in step, and bIsLastChild reads both.
        /// </summary>
        public ExecutionReport Parent
        {
            get { return _parent; }
            set
            {
                SetProperty(ref _parent, value);
            }
        }



        public bool bIsLastChild
        {
            get
            {
                // True only when Parent is set and this report is the first entry of
                // Parent.Children, compared by reference because the class defines no == operator;
                // an empty Children list yields null, so the result is false.
                return Parent != null && Parent.Children.FirstOrDefault() == this;
            }
        }

        private bool _isExpanded;
        public bool bIsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetProperty(ref _isExpanded, value);
                // The cascade runs after SetProperty even when the value didn't change. Expanding
                // makes each direct child visible, and each child's own bIsVisible setter then
                // reveals that child's children only if it is itself expanded. Collapsing hides
                // the whole subtree but leaves every child's own expanded flag alone, so
                // re-expanding restores the earlier shape.
                if (_isExpanded)
                    Expand();
                else
                    Collapse();
            }
        }

        /// <summary>
        /// Rows start visible, so a newly added child shows until a collapse above it hides it.
        /// </summary>
        private bool _isVisible = true;
        public bool bIsVisible
        {
            get { return _isVisible; }
            set
            {
                SetProperty(ref _isVisible, value);
                // As with bIsExpanded, the follow-up runs whether or not the value changed.
                // Becoming visible shows direct children only when this row is expanded, and
                // becoming hidden hides descendants only when this row is collapsed.
                if (_isVisible)
                    ShowChildren();
                else
                    HideChildren();
            }
        }

        private int _level;
        public int iLevel
        {
            get { return _level; }
            set
            {
                SetProperty(ref _level, value);
            }
        }

        public bool bHasChildren
        {
            // Computed from the current list with no notification, so adding children later
            // doesn't refresh bindings to this value.
            get { return Children.Count > 0; }
        }

        private List<ExecutionReport> _children = new List<ExecutionReport>();
        /// <summary>
        /// Children is a plain List, so adding or removing entries raises no change notification;
        /// only replacing the whole list does.
        /// </summary>
        public List<ExecutionReport> Children
        {
            get { return _children; }
            set
            {
                SetProperty(ref _children, value);
            }
        }

        public IEnumerable<ExecutionReport> VisibleDescendants
        {
            get
            {
                // Pre-order walk: each visible child is yielded, then its own visible descendants.
                // An invisible child is skipped together with its whole subtree, even if nodes
                // inside it are marked visible. Example: children B (visible, with visible child
                // C) and D (hidden, with visible child E) yield B, then C. The query is lazy, so
                // it reflects visibility at the time it is enumerated.
                return from x in Children
                       where x.bIsVisible
                       from y in Enumerable.Concat(new[] { x }, x.VisibleDescendants)
                       select y;
            }
        }
        #endregion

        #region 方法
        void Collapse()
        {
            foreach (var child in Children)
            {
                child.bIsVisible = false;
                // This call is needed because HideChildren, triggered by the line above, does
                // nothing for a child that is still expanded; the call hides that child's
                // descendants regardless.
                child.Collapse();
            }
        }

        void Expand()
        {
            foreach (var child in Children)
            {
                child.bIsVisible = true;
            }
        }

        void HideChildren()
        {
            if (!bIsExpanded)
            {
                foreach (var child in Children)
                {
                    // Grandchildren are hidden before the child itself; the child's setter then
                    // calls HideChildren again, which repeats the same walk.
                    child.HideChildren();
                    child.bIsVisible = false;
                }
            }
        }

        void ShowChildren()
        {
            if (bIsExpanded)
            {
                foreach (var child in Children)
                {
                    // Setting a child visible re-enters ShowChildren for that child, so the reveal
                    // continues down each branch for as long as the rows along it are expanded.
                    child.bIsVisible = true;
                }
            }
        }
        #endregion
        #endregion
        #region Predefine Method
        public string ToReportKey()
        {
            return Key;
        }

        public string ToAccountKey()
        {
            // Exchange, BrokerID and Account fill placeholders 0, 1 and 2 of
            // PuzzleConstant.AccountKeyFormat. Null arguments format as empty text, and
            // string.Format throws FormatException if the format refers to a higher index.
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, Account);
        }

        public string ToChannelKey()
        {
            // Built like ToAccountKey with Symbol inserted as the second argument, filling
            // placeholders 0 to 3 of ChannelKeyFormat in the order Exchange, Symbol, BrokerID,
            // Account.
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, Symbol, BrokerID, Account);
        }
        #endregion
    }

}
