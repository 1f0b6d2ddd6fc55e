/*
 * Bit flags: Stock|Option is 5, and HasFlag tests each market.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    [Flags]
    public enum MarketsEnum
    {
        Undefined = 0,
        Stock = 1,
        Futures = 2,
        Option = 4,
    }
}
