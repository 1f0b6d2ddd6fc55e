/*
 * Window names with Undefined at 0, so an unset value names none.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum WindowsNameEnum
    {
        Undefined = 0,
        OrderAccount = 1,
        QuoteConnection = 2,
        Help = 3,
        RiskSetting = 4,
        ExecAppA00123 = 5,
    }
}
