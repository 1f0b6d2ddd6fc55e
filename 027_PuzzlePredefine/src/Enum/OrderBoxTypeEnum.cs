/*
 * Order entry box kind: regular OrderBox at 0, or FlashOrderBox.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum OrderBoxTypeEnum
    {
        OrderBox = 0,
        FlashOrderBox = 1
    }
}
