/*
 * Defines the event-context wrappers, commands and requests that carry fills, execution reports,
 * orders, margins, positions and report requests through the EP dedicated and hierarchy event
 * bases. Dedicated contexts hold a Key, a Value limited by an as-cast to one payload type, and a
 * stored DedicateTask delegate. Hierarchy sub contexts turn a result object into a child-to-parent
 * reply through GenChildToParentEvent, picking the reply type by the value's exact runtime type
 * and falling back to their own ParentKey. Command and request types build broker/account key
 * strings for lookup. Alongside these are a worker thread that calls
 * TCoreOrderService.FireLeavesQty whenever it is resumed, a parser that splits a dotted symbol
 * into type, exchange, contract and option fields, and a factory that caches one order service per
 * channel behind a static reader-writer lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using TCTradeWrapperAPILib;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;

namespace TCoreOrderService
{
    /// <summary>
    /// repeatedly being used when children production is needed within proper (sub)group was created
    /// Do not use this class to be element in loop statement.
    /// </summary>
    public class FilledReportWorkSetChildDataContext : EPHeirarchySubEventBase
    {
        /// <summary>
        /// Fill payload for this sub event; the Value setter uses an as-cast, so assigning anything
        /// that is not a FilledReport stores null instead of throwing.
        /// </summary>
        private FilledReport _value;
        private string _parentKey;
        /// <summary>
        /// Delegate that takes this sub event and two dictionaries and returns the child-to-parent
        /// events it produced; this class only stores and returns it.
        /// </summary>
        private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
        private string _subGroupName;

        override public string ParentKey
        {
            get { return _parentKey; }
            set { _parentKey = value; }
        }

        override public object Value
        {
            get { return _value; }
            set { _value = value as FilledReport; }
        }

        override public Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
        {
            get
            {
                return _heirarchySubTask;
            }
            set
            {
                _heirarchySubTask = value;
            }
        }

        override public string SubGroupName
        {
            get { return _subGroupName; }
            set { _subGroupName = value; }
        }

        /// <summary>
        /// Wraps a result for the parent by exact runtime type: an ExecutionReport becomes an
        /// ExecutionReportWorkSetDataToParentContext, a FilledReport becomes a
        /// FilledReportWorkSetDataToParentContext, and null or any other type returns null. A null
        /// or empty parentkey falls back to this context's ParentKey, so passing "P2" addresses the
        /// reply to P2 while passing "" uses whatever ParentKey holds.
        /// </summary>
        override public EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentkey = "")
        {
            if (value == null)
            {
                return null;
            }

            // Type equality rather than an is-check, so a subclass of ExecutionReport or
            // FilledReport matches neither branch and ends in the final null.
            if (typeof(ExecutionReport).Equals(value.GetType()))
            {
                if (string.IsNullOrEmpty(parentkey))
                {
                    return new ExecutionReportWorkSetDataToParentContext(this) { ParentKey = ParentKey, Value = value };
                }
                return new ExecutionReportWorkSetDataToParentContext(this) { ParentKey = parentkey, Value = value };
            }

            if (typeof(FilledReport).Equals(value.GetType()))
            {
                if (string.IsNullOrEmpty(parentkey))
                {
                    return new FilledReportWorkSetDataToParentContext(this) { ParentKey = ParentKey, Value = value };
                }
                return new FilledReportWorkSetDataToParentContext(this) { ParentKey = parentkey, Value = value };
            }

            return null;
        }
    }

    /// <summary>
    /// Class for replying result to main context
    /// </summary>
    public class FilledReportWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        /// <summary>
        /// Plain auto properties, so Value accepts any object; GenChildToParentEvent is where a
        /// FilledReport is put in.
        /// </summary>
        public override string ParentKey { get; set; }
        public override object Value { get; set; }

        /// <summary>
        /// Takes the sub event that produced this reply; every GenChildToParentEvent in this
        /// document passes itself here.
        /// </summary>
        public FilledReportWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent) { }
    }

    /// <summary>
    /// repeatedly being used when consumed by Dedicated thread.
    /// Use this class to put inside loop statement.
    /// </summary>
    public class FilledReportWorkSetDataContext : EPDedicatedEventBase
    {
        /// <summary>
        /// Same as-cast rule as the child context: a non-FilledReport value is stored as null.
        /// </summary>
        private FilledReport _value;
        private string _key;

        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            set { _value = value as FilledReport; }
        }

        /// <summary>
        /// Delegate taking the key, the value and two dictionaries; it is only stored here and
        /// nothing in this class calls it.
        /// </summary>
        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// Has the same members and casting rule as FilledReportWorkSetDataContext but is a separate
    /// type, so code that dispatches on type can tell the two apart.
    /// </summary>
    public class FilledReportStoreDataContext : EPDedicatedEventBase
    {
        private FilledReport _value;
        private string _key;

        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            set { _value = value as FilledReport; }
        }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class OrderCommandWorkSetParentContext : EPHeirarchySubEventBase
    {
        /// <summary>
        /// Order payload; the as-cast in the setter turns any non-OrderData value into null.
        /// </summary>
        private OrderData _value;
        private string _parentKey;
        private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
        private string _subGroupName;

        override public string ParentKey
        {
            get { return _parentKey; }
            set { _parentKey = value; }
        }

        override public object Value
        {
            get { return _value; }
            set { _value = value as OrderData; }
        }

        override public Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
        {
            get
            {
                return _heirarchySubTask;
            }
            set
            {
                _heirarchySubTask = value;
            }
        }

        override public string SubGroupName
        {
            get { return _subGroupName; }
            set { _subGroupName = value; }
        }

        /// <summary>
        /// Like the fill sub context's version, except that only an exact ExecutionReport produces
        /// a reply; a FilledReport, null or any other type returns null.
        /// </summary>
        override public EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentkey = "")
        {
            if (value == null)
            {
                return null;
            }

            if (typeof(ExecutionReport).Equals(value.GetType()))
            {
                if (string.IsNullOrEmpty(parentkey))
                {
                    return new ExecutionReportWorkSetDataToParentContext(this) { ParentKey = ParentKey, Value = value };
                }
                return new ExecutionReportWorkSetDataToParentContext(this) { ParentKey = parentkey, Value = value };
            }

            return null;
        }
    }

    /// <summary>
    /// Unlike the other dedicated contexts, Value is an untyped auto property, so whatever object
    /// is assigned is kept as is.
    /// </summary>
    public class OrderCommandWorkSetContext : EPDedicatedEventBase
    {
        override public string Key { get; set; }

        override public object Value { get; set; }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class RemoveAccountMarginsCommand : MarginCommand
    {
        /// <summary>
        /// Fixed by the getter; there is no setter, so every instance reports RemoveAccountMargins.
        /// </summary>
        public MarginCommandType CommandType { get { return MarginCommandType.RemoveAccountMargins; } }

        public string AccountID { get; set; }

        public string BrokerID { get; set; }

        /// <summary>
        /// Joins broker and account with a hyphen: BrokerID "B1" and AccountID "A9" give "B1-A9";
        /// interpolation turns null into empty text, so both unset gives "-".
        /// </summary>
        public string ToAccountKey()
        {
            return $"{BrokerID}-{AccountID}";
        }
    }

    public class AddAccountMarginCommand : MarginCommand
    {
        public MarginCommandType CommandType { get { return MarginCommandType.AddAccountMargin; } }

        /// <summary>
        /// Public field, not a property; it stays null until the creator assigns it.
        /// </summary>
        public BalanceMargin Margin;
    }

    public class MarginRequestCommand : MarginCommand
    {
        /// <summary>
        /// Unlike the other command types, CommandType has a setter, so whoever builds the request
        /// decides which margin request it is.
        /// </summary>
        public MarginCommandType CommandType { get; set; }

        public string TxID { get; set; }

        /// <summary>
        /// Broker and account default to empty strings, so an untouched request yields the key "-".
        /// </summary>
        public string AccountID { get; set; } = string.Empty;

        public string BrokerID { get; set; } = string.Empty;

        /// <summary>
        /// Back to client 比對查詢key
        /// </summary>
        public Action<object> Callback { get; set; }

        /// <summary>
        /// ToChannelKey and ToAccountKey build the identical "BrokerID-AccountID" string, so a
        /// value from either can be matched against the other.
        /// </summary>
        public string ToChannelKey()
        {
            return $"{BrokerID}-{AccountID}";
        }

        public string ToAccountKey()
        {
            return $"{BrokerID}-{AccountID}";
        }

        /// <summary>
        /// True for null, empty, or a value equal to PuzzleConstant.EmptyAccountKey; string.Equals
        /// here is ordinal and case-sensitive, so a value that differs only in letter case counts
        /// as not empty.
        /// </summary>
        public static bool IsEmptyAccountAccountKey(string accountKey)
        {
            if (string.IsNullOrEmpty(accountKey))
            {
                return true;
            }

            if (accountKey.Equals(PuzzleConstant.EmptyAccountKey))
            {
                return true;
            }

            return false;
        }
    }

    internal class RemoveAccountPositionsCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.RemoveAccountPositions; } }

        public string AccountID { get; set; }

        public string BrokerID { get; set; }
        public string Exchange { get; set; }
        /// <summary>
        /// Symbols is not initialised, so it stays null until assigned.
        /// </summary>
        public List<string> Symbols { get; set; }

        public bool IsGroupAccount { get; set; }

        public string ToAccountKey()
        {
            // Puts the exchange in parentheses before the broker/account pair: Exchange "X",
            // BrokerID "B1", AccountID "A9" give "(X)B1-A9". This differs from
            // PositionRequestCommand.ToAccountKey, which formats through
            // PuzzleConstant.AccountKeyFormat.
            return $"({Exchange}){BrokerID}-{AccountID}";
        }
    }

    internal class AddAccountPositionCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.AddAccountPosition; } }

        public Position Position;
        /// <summary>
        /// Public fields; isLast is false unless the creator sets it.
        /// </summary>
        public bool isLast;
    }

    internal class AccountUpdateCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.AccountUpdate; } }

        public string AccountID { get; set; }

        public string BrokerID { get; set; }

    }

    internal class PositionRequestCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.PositionRequest; } }

        public string TxID { get; set; }

        public string AccountID { get; set; } = string.Empty;

        public string BrokerID { get; set; } = string.Empty;
        /// <summary>
        /// Exchange defaults to empty like broker and account, while Symbols is left null until
        /// assigned.
        /// </summary>
        public string Exchange { get; set; } = string.Empty;
        public HashSet<string> Symbols { get; set; }

        public bool IsGroupAccount { get; set; }

        public string ToChannelKey()
        {
            // Fills PuzzleConstant.ChannelKeyFormat with Exchange, an empty second argument,
            // BrokerID and AccountID in that order; the format string decides which of them show
            // up and where.
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, "", BrokerID, AccountID);
        }

        public string ToAccountKey()
        {
            // Same inputs as ToChannelKey minus the empty argument, formatted through
            // PuzzleConstant.AccountKeyFormat.
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, AccountID);
        }

        /// <summary>
        /// Same rule as MarginRequestCommand.IsEmptyAccountAccountKey: null, empty, or exactly
        /// PuzzleConstant.EmptyAccountKey.
        /// </summary>
        public static bool IsEmptyAccountAccountKey(string accountKey)
        {
            if (string.IsNullOrEmpty(accountKey))
            {
                return true;
            }

            if (accountKey.Equals(PuzzleConstant.EmptyAccountKey))
            {
                return true;
            }

            return false;
        }
    }

    internal class UpdatePositionTrackerCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.UpdatePositionTracker; } }

        /// <summary>
        /// Public field holding the tracker object; null until assigned.
        /// </summary>
        public adiPositionTracker ObjPositionTracker;
    }

    /// <summary>
    /// repeatedly being used when children production is needed within proper (sub)group was created
    /// Do not use this class to be element in loop statement.
    /// </summary>
    public class MarginCommandWorkSetParentContext : EPHeirarchyParentEventBase
    {
        private MarginCommand _value;
        /// <summary>
        /// Stored delegate taking this event and two dictionaries; this context only keeps it next
        /// to the parent key and the margin payload.
        /// </summary>
        override public Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> HeirarchyTask { get; set; }

        private string _parentKey;
        override public string ParentKey
        {
            get { return _parentKey; }
            set { _parentKey = value; }
        }

        override public object Value
        {
            get { return _value; }
            // As-cast, so a value that is not a MarginCommand is stored as null.
            set { _value = value as MarginCommand; }
        }
    }

    /// <summary>
    /// repeatedly being used when consumed by Dedicated thread.
    /// Use this class to put inside loop statement.
    /// </summary>
    public class MarginCommandWorkSetContext : EPDedicatedEventBase
    {
        private MarginCommand _value;
        private string _key;
        /// <summary>
        /// Backing field for DedicateTask; the property getter and setter pass it through
        /// unchanged.
        /// </summary>
        private Action<string, object, Dictionary<string, object>, Dictionary<string, object>> _dedicateTask;

        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            set { _value = value as MarginCommand; }
        }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask
        {
            get
            {
                return _dedicateTask;
            }
            set
            {
                _dedicateTask = value;
            }
        }

    }

    /// <summary>
    /// Same members and casting rule as MarginCommandWorkSetContext, kept as a distinct type.
    /// </summary>
    public class MarginCommandStoreContext : EPDedicatedEventBase
    {
        private MarginCommand _value;
        private string _key;
        private Action<string, object, Dictionary<string, object>, Dictionary<string, object>> _dedicateTask;

        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            set { _value = value as MarginCommand; }
        }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask
        {
            get
            {
                return _dedicateTask;
            }
            set
            {
                _dedicateTask = value;
            }
        }
    }

    /// <summary>
    /// repeatedly being used when children production is needed within proper (sub)group was created
    /// Do not use this class to be element in loop statement.
    /// </summary>
    internal class PositionCommandWorkSetParentContext : EPHeirarchyParentEventBase
    {
        private PositionCommand _value;
        override public Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> HeirarchyTask { get; set; }

        private string _parentKey;
        override public string ParentKey
        {
            get { return _parentKey; }
            set { _parentKey = value; }
        }

        override public object Value
        {
            get { return _value; }
            // As-cast to PositionCommand; other values become null.
            set { _value = value as PositionCommand; }
        }
    }

    /// <summary>
    /// repeatedly being used when consumed by Dedicated thread.
    /// Use this class to put inside loop statement.
    /// </summary>
    internal class PositionCommandWorkSetContext : EPDedicatedEventBase
    {
        private PositionCommand _value;
        private string _key;
        private Action<string, object, Dictionary<string, object>, Dictionary<string, object>> _dedicateTask;

        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            // Same rule as the parent context: only a PositionCommand survives the setter.
            set { _value = value as PositionCommand; }
        }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask
        {
            get
            {
                return _dedicateTask;
            }
            set
            {
                _dedicateTask = value;
            }
        }
    }

    /// <summary>
    /// repeatedly being used when consumed by Dedicated thread.
    /// Use this class to put inside loop statement.
    /// </summary>
    internal class PositionCommandStoreContext : EPDedicatedEventBase
    {
        /// <summary>
        /// Same shape as PositionCommandWorkSetContext, kept as a distinct type.
        /// </summary>
        private PositionCommand _value;
        private string _key;
        private Action<string, object, Dictionary<string, object>, Dictionary<string, object>> _dedicateTask;

        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            set { _value = value as PositionCommand; }
        }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask
        {
            get
            {
                return _dedicateTask;
            }
            set
            {
                _dedicateTask = value;
            }
        }
    }

    public class ReportCommandContext : EPDedicatedEventBase
    {
        /// <summary>
        /// Carries a ReportRequest; the Value setter nulls out anything else.
        /// </summary>
        private ReportRequest _value;
        private string _key;
        private Action<string, object, Dictionary<string, object>, Dictionary<string, object>> _dedicateTask;

        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            set { _value = value as ReportRequest; }
        }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask
        {
            get
            {
                return _dedicateTask;
            }
            set
            {
                _dedicateTask = value;
            }
        }
    }

    /// <summary>
    /// repeatedly being used when children production is needed within proper (sub)group was created
    /// Do not use this class to be element in loop statement.
    /// </summary>
    public class ExecutionReportWorkSetChildDataContext : EPHeirarchySubEventBase
    {
        private ExecutionReport _value;
        private string _parentKey;
        private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
        private string _subGroupName;

        override public string ParentKey
        {
            get { return _parentKey; }
            set { _parentKey = value; }
        }

        override public object Value
        {
            get { return _value; }
            set { _value = value as ExecutionReport; }
        }

        override public Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
        {
            get
            {
                return _heirarchySubTask;
            }
            set
            {
                _heirarchySubTask = value;
            }
        }

        override public string SubGroupName
        {
            get { return _subGroupName; }
            set { _subGroupName = value; }
        }

        /// <summary>
        /// Unlike the other GenChildToParentEvent overrides, there is no null or type check here:
        /// every value, null included, is wrapped in an ExecutionReportWorkSetDataToParentContext,
        /// with the same empty-parentKey fallback to this context's ParentKey.
        /// </summary>
        override public EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new ExecutionReportWorkSetDataToParentContext(this) { ParentKey = ParentKey, Value = value };
            }
            return new ExecutionReportWorkSetDataToParentContext(this) { ParentKey = parentKey, Value = value };
        }
    }

    /// <summary>
    /// Class for replying result to main context
    /// </summary>
    public class ExecutionReportWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }
        public override object Value { get; set; }

        public ExecutionReportWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent) { }
    }

    /// <summary>
    /// repeatedly being used when consumed by Dedicated thread.
    /// Use this class to put inside loop statement.
    /// </summary>
    public class ExecutionReportWorkSetDataContext : EPDedicatedEventBase
    {
        private ExecutionReport _value;
        private string _key;

        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            // As-cast: a non-ExecutionReport value is stored as null.
            set { _value = value as ExecutionReport; }
        }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }


    }

    public class ExecutionReportStoreDataContext : EPDedicatedEventBase
    {
        private ExecutionReport _value;
        private string _key;
        private bool _isLast = true;
        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            // Same as-cast rule as ExecutionReportWorkSetDataContext.
            set { _value = value as ExecutionReport; }
        }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }

    }

    public class ReportRequest
    {
        public ReportCommand Command { get; set; }

        public string BrokerID { get; set; }

        public string Account { get; set; }

        public SymbolType SymbolType { get; set; }

        /// <summary>
        /// Null until assigned, like the Symbols sets on the position commands.
        /// </summary>
        public HashSet<string> Symbols { get; set; }

        public string Exchange { get; set; }

        public string TxID { get; set; }

        public string ToChannelKey()
        {
            // Same argument order as PositionRequestCommand.ToChannelKey, with Account in place of
            // AccountID.
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, "", BrokerID, Account);
        }

        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, Account);
        }

        /// <summary>
        /// Besides null, empty and PuzzleConstant.EmptyAccountKey, it also treats
        /// PuzzleConstant.EmptyAccountKey_dash as empty, so it accepts one more form than the
        /// command classes' checks. All comparisons are ordinal and case-sensitive.
        /// </summary>
        public static bool IsEmptyAccountAccountKey(string accountKey)
        {
            if (string.IsNullOrEmpty(accountKey))
            {
                return true;
            }

            if (accountKey.Equals(PuzzleConstant.EmptyAccountKey))
            {
                return true;
            }

            if (accountKey.Equals(PuzzleConstant.EmptyAccountKey_dash))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Back to client 比對查詢key
        /// </summary>
        public Action<object> Callback { get; set; }


        /// <summary>
        /// Free-form identifiers stored with the request; nothing in this class reads them.
        /// </summary>
        public string StrategyGuid { get; set; }
        public string OrderGuid { get; set; }

    }


    public class ReportReset
    {
        /// <summary>
        /// Only payload of a reset; ReportResetContext carries it through the dedicated queue.
        /// </summary>
        public string ServiceGUID { get; set; }
    }


    public class ReportResetContext : EPDedicatedEventBase
    {
        private ReportReset _value;
        private string _key;
        private Action<string, object, Dictionary<string, object>, Dictionary<string, object>> _dedicateTask;

        override public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        override public object Value
        {
            get { return _value; }
            // As-cast: any value that is not a ReportReset is stored as null.
            set { _value = value as ReportReset; }
        }

        override public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask
        {
            get
            {
                return _dedicateTask;
            }
            set
            {
                _dedicateTask = value;
            }
        }
    }


    internal class LeavesQtyWorker
    {
        /// <summary>
        /// Service passed to FireLeavesQty on every pass of the loop.
        /// </summary>
        private TCoreOrderService pParent;

        Thread _thread;
        /// <summary>
        /// Manual reset: once Stop sets it, it stays set, so the non-blocking check at the end of
        /// every later pass sees shutdown.
        /// </summary>
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset and created signalled: the first pass of Job runs at once, and each later
        /// pass waits for one Resume. Several Resume calls made before the thread is waiting
        /// collapse into a single run, because the event only holds one signal.
        /// </summary>
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public LeavesQtyWorker(TCoreOrderService p)
        {
            pParent = p;
        }

        /// <summary>
        /// Runs on the worker thread: wait for the pause event, call FireLeavesQty with the parent,
        /// then poll shutdown with a zero timeout. Shutdown is only checked after a call, so the
        /// loop never exits while blocked in the wait.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                TCoreOrderService.FireLeavesQty(pParent);
            }
            while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            // Each call creates and starts a new thread and overwrites _thread; Stop only joins
            // the thread from the latest call.
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            // Lets exactly one more pass of Job run, or releases the one already waiting.
            _pauseEvent.Set();
        }
        /// <summary>
        /// Shutdown is set before the pause event, so the thread woken from WaitOne runs
        /// FireLeavesQty once more and then sees shutdown and leaves. Join then blocks until that
        /// pass ends. Start must come first, since _thread is null until then, and calling Stop
        /// from the worker thread itself would make it wait on its own exit.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    public class SimpleTCSymbol
    {
        public SimpleTCSymbol(string symbol)
        {
            // Reads fixed positions from the dotted text: index 1 is the category, 2 the exchange,
            // 3 the contract. A symbol with fewer than four parts throws IndexOutOfRangeException,
            // and a null symbol throws before the split.
            var splits = symbol.Split('.');
            var arrayLen = splits.Count();

            var category = splits[1];
            Exchange = splits[2];
            Contract = splits[3];
            // Category letters are tested with Contains in the order S, then F, then O, so any
            // category containing S is a stock no matter what other letters it has.
            if (category.Contains("S"))
            {
                SymbolType = SymbolType.Stock;
                return;
            }
            if (category.Contains("F"))
            {
                // Futures need at least five parts; with fewer, SymbolType stays at its default
                // value.
                if (arrayLen >= 5)
                {
                    SymbolType = SymbolType.Futures;
                    var tmpTry = 0;
                    int.TryParse(splits[4], out tmpTry);
                    return;
                }
            }
            else if (category.Contains("O"))
            {
                // Options need at least seven parts: index 4 is the month, 5 the call/put flag,
                // and 6, plus 7 when present, the strike.
                if (arrayLen >= 7)
                {
                    SymbolType = SymbolType.Options;
                    var tmpTry = 0;
                    int.TryParse(splits[4], out tmpTry);
                    // A failed TryParse leaves tmpTry at 0, so a non-numeric month gives Month 0.
                    Month = tmpTry;
                    // Only exactly "C" means Call; anything else, including lowercase "c", becomes
                    // Put.
                    CallPut = splits[5] == "C" ? CallPutTypeEnum.Call : CallPutTypeEnum.Put;
                    decimal sTmp;
                    // With seven parts the strike is splits[6] alone; with more, splits[6] and
                    // splits[7] are rejoined with a dot because the split on '.' cut a decimal
                    // strike in two. For example "A.O.B.C.5.C.100.5" gives eight parts, Month 5,
                    // Call and Strike 100.5, while "A.O.B.C.5.P.100" gives Put and Strike 100. Any
                    // parts after index 7 are ignored.
                    if (arrayLen == 7)
                    {
                        decimal.TryParse(splits[6], out sTmp);
                    }
                    else
                    {
                        decimal.TryParse(splits[6]+'.'+splits[7], out sTmp);
                    }
                    
                    // A failed decimal parse leaves sTmp at 0, so the strike becomes 0.
                    Strike = sTmp;
                }
            }

            return;
        }

        /// <summary>
        /// Not set by the constructor; it stays null unless the caller assigns it.
        /// </summary>
        public string TC { get; set; }

        public SymbolType SymbolType { get; set; }

        public string Exchange { get; set; }

        public string Contract { get; set; }

        public CallPutTypeEnum CallPut { get; set; }

        public int Month { get; set; }

        public decimal Strike { get; set; }
    }

    public class TCoreOrderServiceFactory : Puzzle.Predefine.Interfaces.Services.Order.IOrderServiceFactory {
        /// <summary>
        /// Static, so every factory instance shares one channel-to-service map, and every access
        /// goes through _osfLock.
        /// </summary>
        private static Dictionary<string, Puzzle.Predefine.Interfaces.Services.Order.IOrderService> _mapBackGroundServices = new Dictionary<string, Puzzle.Predefine.Interfaces.Services.Order.IOrderService>();
        private static ReaderWriterLock _osfLock = new ReaderWriterLock();

        /// <summary>
        /// Returns the single instance cached for a channel, creating it on first request. The
        /// cache and its lock are static, so all factory instances share them.
        /// </summary>
        public Puzzle.Predefine.Interfaces.Services.Order.IOrderService FetchOrderService<T>(string channel) where T : Puzzle.Predefine.Interfaces.Services.Order.IOrderService
        {
            try
            {
                // Fast path under the shared reader lock; when the channel is already cached, no
                // writer lock is ever taken.
                _osfLock.AcquireReaderLock(Timeout.Infinite);
                // A null channel makes ContainsKey throw ArgumentNullException; the finally block
                // still releases the reader lock.
                if (_mapBackGroundServices.ContainsKey(channel))
                {
                    return _mapBackGroundServices[channel];
                }
            }
            finally
            {
                _osfLock.ReleaseReaderLock();
            }

            try
            {
                // The reader lock is released before the writer lock is taken, so another thread
                // may add the channel in between. The recheck below avoids a second Add, which
                // would throw ArgumentException for a duplicate key.
                _osfLock.AcquireWriterLock(Timeout.Infinite);
                if (!_mapBackGroundServices.ContainsKey(channel))
                {
                    // Reflection needs T to have a public parameterless constructor; without one,
                    // GetConstructor returns null and Invoke throws NullReferenceException. The
                    // cache is keyed only by channel, so a later call with a different T for the
                    // same channel gets the instance built first.
                    var instance = (Puzzle.Predefine.Interfaces.Services.Order.IOrderService)typeof(T).GetConstructor(new Type[] { }).Invoke(new object[] { });
                    _mapBackGroundServices.Add(channel, instance);
                }
                return _mapBackGroundServices[channel];
            }
            finally
            {
                _osfLock.ReleaseWriterLock();
            }
        }

        public Puzzle.Predefine.Interfaces.Services.Order.IOrderService FetchOrderService(string service)
        {
            // The type argument is fixed to TCoreOrderService, so this overload always creates or
            // returns that service type for the given name.
            return this.FetchOrderService<TCoreOrderService>(service);
        }

        public Puzzle.Predefine.Interfaces.Services.Order.IOrderService FetchOrderService()
        {
            // Uses PuzzleConstant.OrderServiceName_Default as the channel, so every call shares
            // one cached instance.
            return this.FetchOrderService(PuzzleConstant.OrderServiceName_Default);
        }
    }
}
