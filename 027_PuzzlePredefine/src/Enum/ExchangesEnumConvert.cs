/*
 * Maps exchange names to ExchangesEnum members through a name-to-member dictionary that the static
 * constructor fills once from each enum value's ToString.
 */
using System;
using System.Collections.Generic;


namespace Puzzle.Predefine.Enum
{
    #pragma warning disable 1591

    public static class ExchangesEnumConvert
    {
        private static Dictionary<string, ExchangesEnum> Cache;

        static ExchangesEnumConvert()
        {
            Cache = new Dictionary<string, ExchangesEnum>();
            var list = System.Enum.GetValues(typeof(ExchangesEnum)) as ExchangesEnum[];
            foreach (var item in list)
            {
                Cache.Add(item.ToString(), item);
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive; an unknown name gives Undefined, and a null name
        /// throws from ContainsKey.
        /// </summary>
        public static ExchangesEnum GetEnum(string str)
        {
            if (!Cache.ContainsKey(str))
            {
                return ExchangesEnum.Undefined;
            }
            return Cache[str];
        }
    }

    #pragma warning restore 1591
}
