/*
 * Fill report layouts: Detail, the zero default, or Summary.
 */
using System;

namespace Puzzle.Predefine.Enum.FilledReport
{
    public enum FilledReportEnum
    {
        Detail = 0,

        Summary = 1,
    }
}
