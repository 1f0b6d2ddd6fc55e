/*
 * Four data provider status values, with Idle as the zero default.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum DataProviderStatusEnum
    {
        Idle     = 0,
        OrderData = 1,
        Reviced   = 2,
        Making    = 3,
    }
}
