/*
 * Child node of a hierarchy event that holds a UserDefineData, its parent's key, a sub-group name
 * and a sub-task delegate. It also builds the event that carries a value to a parent.
 * GenChildToParentEvent holds the only logic; every other member is plain storage, and
 * HeirarchySubTask is not invoked here.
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
    public class UserDefineWorkSetChildDataContext : EPHeirarchySubEventBase
    {
        private UserDefineData _value = null;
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
                // Anything other than a UserDefineData, null included, is stored as null through
                // the as cast.
                _value = value as UserDefineData;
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
        /// Passes this child into the new event's constructor, then fills in the target key and the
        /// value, which that event stores uncast as object. A null or empty parentKey falls back to
        /// this context's ParentKey. With ParentKey "U", omitting the key targets "U", while
        /// passing "V" targets "V".
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                UserDefineWorkSetDataToParentContext context = new UserDefineWorkSetDataToParentContext(this) { ParentKey = this.ParentKey, Value = value };

                return context;
            }
            else
            {
                UserDefineWorkSetDataToParentContext context = new UserDefineWorkSetDataToParentContext(this) { ParentKey = parentKey, Value = value };
                return context;
            }
        }
    }
}
