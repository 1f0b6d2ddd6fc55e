/*
 * Converts between market letter codes and MarketsEnum flags: letters are mapped one at a time and
 * combined with bitwise OR, and Split breaks a combined value back into its single flags through
 * SplitEnum.
 */
using System.Collections.Generic;

using Puzzle.Predefine.Utilities;


namespace Puzzle.Predefine.Enum
{
    #pragma warning disable 1591

    public static class MarketsEnumConvert
    {
        public static HashSet<MarketsEnum> Split(MarketsEnum marketsEnums)
        {
            return marketsEnums.SplitEnum<MarketsEnum>();
        }

        /// <summary>
        /// Example: "So" ORs Stock and Option; an empty string returns Undefined, and null throws
        /// when enumerated.
        /// </summary>
        public static MarketsEnum GetEnum(string str)
        {
            var mkt = MarketsEnum.Undefined;
            foreach (var item in str)
            {
                mkt |= GetEnum(item);
            }
            return mkt;
        }

        public static MarketsEnum GetEnum(char c)
        {
            switch (c)
            {
                case 'S':
                case 's':
                    return MarketsEnum.Stock;
                case 'F':
                case 'f':
                    return MarketsEnum.Futures;
                case 'O':
                case 'o':
                    return MarketsEnum.Option;
                default:
                    return MarketsEnum.Undefined;
            }
        }
    }

    #pragma warning restore 1591
}
