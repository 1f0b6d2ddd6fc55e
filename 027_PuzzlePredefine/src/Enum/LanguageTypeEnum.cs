/*
 * Interface languages; Simplified is 0, so it is the default value.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum LanguageTypeEnum
    {
        Simplified = 0,
        Traditional = 1,
        English = 2
    }
}
