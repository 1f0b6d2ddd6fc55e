using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Infrastructure
{
    /// <summary>
    /// An event of a hierarchy event service: parent events are handed to child groups as sub
    /// events, whose results come back to the parent as child-to-parent events.
    /// </summary>
    public abstract class EPHeirarchyEventBase
    {
        public abstract string ParentKey { get; set; }

        public abstract object Value { get; set; }
    }

    public abstract class EPHeirarchyParentEventBase : EPHeirarchyEventBase
    {
        public abstract Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> HeirarchyTask { get; set; }
    }

    public abstract class EPHeirarchySubEventBase : EPHeirarchyEventBase
    {
        public abstract Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask { get; set; }

        public abstract string SubGroupName { get; set; }

        /// <summary>
        /// The event that carries value back to the parent of parentKey (this event's own parent
        /// when empty).
        /// </summary>
        public abstract EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "");
    }

    public abstract class EPHeirarchyChildToParentEventBase : EPHeirarchyEventBase
    {
        protected EPHeirarchyChildToParentEventBase(EPHeirarchySubEventBase subEvent)
        {
            SubEvent = subEvent;
        }

        /// <summary>
        /// The sub event whose result this carries.
        /// </summary>
        public EPHeirarchySubEventBase SubEvent { get; }
    }

    /// <summary>
    /// Registration arguments handed to a hierarchy event service when it is created.
    /// </summary>
    public class EPHeirarchyServiceRegArgs
    {
    }
}
