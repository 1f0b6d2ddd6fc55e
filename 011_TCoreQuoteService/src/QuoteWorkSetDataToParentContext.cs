/*
 * Carries a parent key and an untyped value from a quote child context up to its parent. The
 * constructor only hands the child to the base class.
 */
using Puzzle.Predefine.Domains.Infrastructure;

namespace TCoreQuoteService
{
    public class QuoteWorkSetDataToParentContext : EPHeirarchyChildToParentEventBase
    {
        public QuoteWorkSetDataToParentContext(EPHeirarchySubEventBase subEvent) : base(subEvent)
        {
        }
        public override string ParentKey
        {
            get;
            set;
        }

        public override object Value
        {
            get;
            set;
        }

    }
}
