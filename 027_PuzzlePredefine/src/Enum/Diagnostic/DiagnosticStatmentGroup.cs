/*
 * Diagnostic statement groups: Other as the zero default, and EventPlatform.
 */
using System;

namespace Puzzle.Predefine.Enum.Diagnostic
{
    public enum DiagnosticStatmentGroup
    {
        Other = 0,

        EventPlatform = 1,
    }

}
