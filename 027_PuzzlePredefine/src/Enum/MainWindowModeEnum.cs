/*
 * Main window layout: Full, the zero default, or Compact.
 */
using System;
namespace Puzzle.Predefine.Enum
{
    public enum MainWindowModeEnum
    {
        Full = 0,
        Compact = 1,
    }
}
