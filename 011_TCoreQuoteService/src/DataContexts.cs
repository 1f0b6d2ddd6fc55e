/*
 * Holds one child-to-parent context and six dedicated contexts, in work-set and store pairs for
 * UserDefineData, VolDataCount and HistoryTickDataCount. Each dedicated context holds a string
 * Key, a typed Value and a DedicateTask delegate taking a key, a value and two string-keyed
 * dictionaries. The child-to-parent context hands its sub-event to its base and carries a
 * ParentKey and an untyped Value.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;

namespace TCoreQuoteService
{
    // The work-set and store contexts of user-defined quotes, volume bars and history ticks, as the
    // other kinds have theirs. Each Value setter keeps only its own type ("as"); anything else is
    // stored as null.

    public class UserDefineWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        /// <summary>
        /// ParentKey and Value are plain auto-properties with no type check, so any object is kept
        /// as given.
        /// </summary>
        public override string ParentKey { get; set; }
        public override object Value { get; set; }

        /// <summary>
        /// The constructor only passes the sub-event to the base; every other member is set through
        /// its property.
        /// </summary>
        public UserDefineWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent)
        {
        }
    }

    public class UserDefineWorkSetDataContext : EPDedicatedEventBase
    {
        /// <summary>
        /// The backing field has the concrete type, so reading Value back gives a UserDefineData or
        /// null.
        /// </summary>
        private UserDefineData _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as UserDefineData; }
        /// <summary>
        /// The delegate is only stored here, never invoked by this class, and it stays null until
        /// assigned.
        /// </summary>
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// The store context has the same members as the work-set context; the two differ only as
    /// types.
    /// </summary>
    public class UserDefineStoreDataContext : EPDedicatedEventBase
    {
        private UserDefineData _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as UserDefineData; }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// The VolDataCount work-set context has the same shape as the user-defined one, with
    /// VolDataCount as its kept type.
    /// </summary>
    public class VolWorkSetDataContext : EPDedicatedEventBase
    {
        private VolDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as VolDataCount; }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class VolStoreDataContext : EPDedicatedEventBase
    {
        private VolDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as VolDataCount; }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>History ticks (HistoryTickDataCount) on their way to the work set.</summary>
    public class VolTWorkSetDataContext : EPDedicatedEventBase
    {
        private HistoryTickDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        /// <summary>
        /// Assigning a VolDataCount here reads back as null, so the VolT contexts cannot stand in
        /// for the Vol contexts.
        /// </summary>
        public override object Value { get => _value; set => _value = value as HistoryTickDataCount; }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>History ticks (HistoryTickDataCount) on their way to the store.</summary>
    public class VolTStoreDataContext : EPDedicatedEventBase
    {
        private HistoryTickDataCount _value;
        private string _key;
        /// <summary>
        /// Key accepts any string, including null, without a check.
        /// </summary>
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as HistoryTickDataCount; }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }
}
