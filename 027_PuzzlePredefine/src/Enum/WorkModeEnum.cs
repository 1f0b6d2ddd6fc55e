/*
 * Work mode: Normal as the zero default, or Cache.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum WorkModeEnum
    {
        Normal = 0,
        Cache = 1,
    }
}
