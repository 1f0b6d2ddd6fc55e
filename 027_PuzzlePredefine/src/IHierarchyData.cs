/*
 * Tree node contract where T is the node type itself, so Parent and Children are typed as the
 * implementing class.
 */
using System.Collections.Generic;

namespace Puzzle.Predefine
{
    public interface IHierarchyData<T>
        where T : IHierarchyData<T>
    {
        bool bIsExpanded { get; set; }
        bool bIsVisible { get; set; }
        bool bHasChildren { get; }
        bool bIsLastChild { get; }
        int iLevel { get; set; }

        T Parent { get; set; }
        List<T> Children { get; set; }
    }
}
