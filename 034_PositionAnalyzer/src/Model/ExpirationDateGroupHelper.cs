/*
 * Groups positions by the expiration month of their symbols. The symbol-info service supplies the
 * expiration date, which is then formatted as a key.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using PositionAnalyzer.DataStruct;
using System.Collections.Generic;
using Puzzle.Predefine.Domains;

namespace PositionAnalyzer.Model
{
    class ExpirationDateGroupHelper : GroupHelperBase
    {
        /// <summary>
        /// Four-digit year followed by two-digit month, so every date in one month shares one key.
        /// </summary>
        private string format = "yyyyMM";
        public ExpirationDateGroupHelper(ISymbolInfoService symbolInfoService) 
            : base(symbolInfoService)
        {
        }

        public override string GetGrouping(string symbol)
        {
            // Only the year and month are kept, so the day of expiry does not split groups.
            return symbolInfoService.GetExpirationDateByDateTime(symbol).ToString(format);
        }

        public override Dictionary<string, List<PositionCache>> GetGrouping(IEnumerable<PositionCache> list)
        {

            var dictionary = new Dictionary<string, List<PositionCache>>();
            foreach (PositionCache position in list)
            {
                var key = GetGrouping(position.Symbol);
                // Positions whose key is null or empty are left out of the result, unlike
                // SymbolMonthGroupHelper. Each group keeps its positions in input order.
                if (!string.IsNullOrEmpty(key))
                {
                    if (!dictionary.ContainsKey(key))
                    {
                        dictionary.Add(key, new List<PositionCache>());
                    }
                    dictionary[key].Add(position);
                }
            }
            return dictionary;
        }

        public override string GetGrouping(PositionCache position)
        {
            return GetGrouping(position.Symbol);
        }
    }
}
