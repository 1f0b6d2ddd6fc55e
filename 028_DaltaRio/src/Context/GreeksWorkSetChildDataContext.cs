/*
 * Carries Greeks data through a parent-child event hierarchy. GreeksWorkSetChildDataContext holds
 * a parent key, a GreeksData value, a subgroup name and a hierarchy sub-task delegate. It builds
 * GreeksWorkSetDataToParentContext events, each handed this child and carrying a value toward a
 * parent key.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;

namespace DaltaRio.Context {
	internal class GreeksWorkSetChildDataContext : EPHeirarchySubEventBase {
		public override string ParentKey {
			get {
				return _parentKey;
			}

			set {
				_parentKey = value;
			}
		}

		public override object Value {
			get {
				return _value;
			}
			set {
				// Anything that is not a GreeksData, including null, is stored as null, so Value
				// reads back null after such a set.
				_value = value as GreeksData;
			}
		}

		public override Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask {
			get {
				return _heirarchySubTask;
			}
			set {
				_heirarchySubTask = value;
			}
		}

		public override string SubGroupName {
			get {
				return _subGroupName;
			}
			set {
				_subGroupName = value;
			}
		}

		private GreeksData _value;
		private string _parentKey;
		private Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
		private string _subGroupName;

		public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "") {
			// An empty or null parentKey falls back to this child's own ParentKey; otherwise the
			// given key wins. Either way the new event gets this child and the passed value.
			if (string.IsNullOrEmpty(parentKey)) {
				var result = new GreeksWorkSetDataToParentContext(this);
				result.ParentKey = this.ParentKey;
				result.Value = value;
				return result;
			} else {
				var result = new GreeksWorkSetDataToParentContext(this);
				result.ParentKey = parentKey;
				result.Value = value;
				return result;
			}
		}
	}

	internal class GreeksWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase {
		public override string ParentKey { get; set; }
		public override object Value { get; set; }

		public GreeksWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent) {
		}
	}
}
