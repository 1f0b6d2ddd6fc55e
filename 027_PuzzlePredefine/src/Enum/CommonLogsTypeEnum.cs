/*
 * Log category, system, order or quote, passed to ICommonLogsFactory.GetInstance.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum CommonLogsTypeEnum
    {
        System = 0,
        Order = 1,
        Quote = 2
    }
}
