/*
 * Text output formats: plain text, CSV, JSON or XML.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum StringFormatTypeEnum
    {
        Txt = 0,
        Csv = 1,
        Json = 2,
        Xml = 3,
    }
}
