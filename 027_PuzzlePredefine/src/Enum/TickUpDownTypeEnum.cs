/*
 * Tick direction; Unknown is -1, so 0 means UpTick, the default.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum TickUpDownTypeEnum
    {
        Unknown = -1,
        UpTick = 0,
        SameTick = 1,
        DownTick = 2,
    }
}
