/*
 * Child node of a hierarchy event. It holds a PriceListDataCount, its parent's key, a sub-group
 * name and a sub-task delegate, and it builds the event that carries a value up to a parent.
 * GenChildToParentEvent is the only logic here; the other members are plain storage, and nothing
 * here invokes HeirarchySubTask.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;


namespace TCoreQuoteService
{
    /***********************************************************/
    /*    KEY = null                               */
    /*    Value = ChildValue (T1)                              */
    /*    ParentKeyt                                */
    /***********************************************************/
    public class PriceListWorkSetChildDataContext : EPHeirarchySubEventBase
    {
        private PriceListDataCount _value = null;
        private string _parentKey = null;
        private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask = null;
        private string _subGroupName = null;

        public override string ParentKey
        {
            get
            {
                return _parentKey;
            }

            set
            {
                _parentKey = value;
            }
        }

        public override object Value
        {
            get
            {
                return _value;
            }

            set
            {
                // Anything other than a PriceListDataCount, null included, ends up stored as null
                // through the as cast.
                _value = value as PriceListDataCount;
            }
        }

        public override Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask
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

        public override string SubGroupName
        {
            get
            {
                return _subGroupName;
            }

            set
            {
                _subGroupName = value;
            }
        }

        /// <summary>
        /// Hands this child to the new event's constructor, then sets the target key and the raw
        /// value. That event's Value keeps the value uncast as object. A null or empty parentKey
        /// falls back to this context's own ParentKey: with ParentKey "A", a call with no key
        /// targets "A" and a call with "B" targets "B".
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                PriceListWorkSetDataToParentContext context = new PriceListWorkSetDataToParentContext(this) { ParentKey = this.ParentKey, Value = value };

                return context;
            }
            else
            {
                PriceListWorkSetDataToParentContext context = new PriceListWorkSetDataToParentContext(this) { ParentKey = parentKey, Value = value };
                return context;
            }
        }
    }
}
