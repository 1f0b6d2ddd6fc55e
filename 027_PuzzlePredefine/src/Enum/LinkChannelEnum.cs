/*
 * Colour link channels, with None at 0 for no link.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum LinkChannelEnum
    {
        None = 0,

        Green = 1,

        Red = 2,

        Blue = 3
    }
}
