/*
 * Margin rounding choices, with None at -1 leaving 0 for Integer.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum MarginIsIntegerTypeEnum
    {
        None = -1,
        Integer = 0,
        N2 = 1,
        Ceiling = 2,
        Flooring = 3,
        Rounding = 4,
    }
}
